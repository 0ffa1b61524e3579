using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MultiLang;
using PriroNex.Class;

namespace PriroNex
{
    /// <summary>
    /// The operator's window: the licence gate, and behind it the work pages, which it joins to each other.
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int WM_COPYDATA = 0x004A;

        public MainWindow()
        {
            InitializeComponent();
            mainGrid.Children.Remove(pages); // the pages enter the tree, and load, only behind the licence gate (OpenPages)
            Title += App.PriroNexInstance;
            configuration.NewPlayWindow += Configuration_NewPlayWindow;
            configuration.ChangePlayWindow += Configuration_NewPlayWindow;
            configuration.NewPreviewWindow += Configuration_NewPreviewWindow;
            commandButton.OnCommand += CommandButton_OnCommand;
            controls.CopyControl += (sender, e) => designer.Copy();
            controls.PasteControl += (sender, e) => designer.Paste();
            controls.DeleteControl += (sender, e) => designer.Remove();
            controls.HideAllControls += Controls_HideAllControls;
            connection.Message += Connection_Message;
            designer.CmdButtons = commandButton;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
            bool correct = false;
            try
            {
                correct = checkPassword.IsPasswordCorrect();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            if (correct)
                OpenPages();
        }

        private void CheckPassword_PasswordCorrect(object sender, EventArgs e)
        {
            OpenPages();
        }

        private void CheckPassword_TimeoutUSBKey(object sender, EventArgs e)
        {
            // raised off the UI thread: the next failed check closes the program
            Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(this, ml.ml_string(750, "USB key not found"))));
        }

        /// <summary>
        /// Only the licence gate calls this: it leaves the demo mode and shows the work pages.
        /// </summary>
        private void OpenPages()
        {
            configuration.DemoMode = false;
            designer.DemoMode = false;
            checkPassword.Visibility = Visibility.Collapsed;
            pages.Visibility = Visibility.Visible;
            mainGrid.Children.Add(pages);
            if (App.IsForCreateTemplate)
            {
                controls.ShowOnlyPreview();
                configuration.Loaded += StartTemplate;
            }
        }

        // once the Config page has filled its output settings (its Loaded); through the Start button, so that the page
        // knows its output is running
        private void StartTemplate(object sender, RoutedEventArgs e)
        {
            configuration.Loaded -= StartTemplate;
            configuration.buttonStart.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent, configuration.buttonStart));
        }

        // the tab headers show one page and leave the others Hidden, so that they stay laid out and loaded
        private void PageHeaders_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            for (int i = 0; i < pageHost.Children.Count; i++)
                pageHost.Children[i].Visibility = i == pageHeaders.SelectedIndex ? Visibility.Visible : Visibility.Hidden;
        }

        // raised on the new window's own thread
        private void Configuration_NewPlayWindow(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                PlayWindow playWindow = sender as PlayWindow;
                if (playWindow != null)
                {
                    playWindow.CopyData -= ShowWindow_CopyData;
                    playWindow.CopyData += ShowWindow_CopyData;
                }
                controls.PlayWindow = playWindow;
                designer.PlayWindow = playWindow;
                controls.CreateTreeViewRoot();
            }));
        }

        private void Configuration_NewPreviewWindow(object sender, EventArgs e)
        {
            // still on the preview's thread: Controls hides the window here when its check box is off
            controls.PreviewWindow = sender as PreviewWindow;
            if (sender is PreviewWindow newPreview)
            {
                newPreview.CopyData += ShowWindow_CopyData;
                newPreview.EndLoadingControls += PreviewWindow_EndLoadingControls;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                PreviewWindow previewWindow = sender as PreviewWindow;
                commandButton.PreviewWindow = previewWindow;
                designer.PreviewWindow = previewWindow;
                controls.CreateTreeViewRoot();
                if (previewWindow != null && App.TemplateFile != null)
                {
                    string file = App.TemplateFile;
                    App.TemplateFile = null;
                    previewWindow.Dispatcher.BeginInvoke(new Action(() => previewWindow.Load(file)));
                }
            }));
        }

        // a loaded page that holds its macro set (SVBasicCanvas.CommandButtons): on the preview's thread
        private void PreviewWindow_EndLoadingControls(object sender, EventArgsFileLoaded e)
        {
            PreviewWindow previewWindow = (PreviewWindow)sender;
            string macros = previewWindow.xCanvas.CommandButtons;
            previewWindow.xCanvas.CommandButtons = null;
            if (!string.IsNullOrEmpty(macros))
                Dispatcher.BeginInvoke(new Action(() => commandButton.LoadFromString(macros)));
        }

        // WM_COPYDATA that another instance sent to an output window of this one
        private void ShowWindow_CopyData(object sender, EventArgsText e)
        {
            Dispatcher.BeginInvoke(new Action(() => commandButton.ExecuteByName(e.Text, false)));
        }

        // a window's "Hide All" stops the macros running on that window
        private void Controls_HideAllControls(object sender, EventArgs e)
        {
            if (sender is PreviewWindow)
                commandButton.Reset(WindowType.PreviewWindow, true);
            else
                commandButton.Reset((WindowType)(App.PlayWindowList.IndexOf(sender as PlayWindow) + (int)WindowType.PlayWindow1), true);
        }

        // the timing server's and the operators' lines: raised on a socket thread
        private void Connection_Message(object sender, Controls.MessageEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => textBlockStatus.Text = e.Message));
        }

        private void CommandButton_OnCommand(string controlName, CommandIndex command, WindowType windowType, string value)
        {
            ShowWindow window = null;
            if (windowType == WindowType.PreviewWindow)
                window = configuration.PreviewWindow;
            else if ((int)windowType - (int)WindowType.PlayWindow1 < App.PlayWindowList.Count)
                window = App.PlayWindowList[(int)windowType - (int)WindowType.PlayWindow1];
            window?.Dispatcher.BeginInvoke(new Action(() => window.ExecuteCommand(controlName, command, value)));
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (pages.Visibility != Visibility.Visible || e.OriginalSource is System.Windows.Controls.TextBox)
                return;
            e.Handled = commandButton.ExecuteShortcut(e.Key == Key.System ? e.SystemKey : e.Key,
                Keyboard.Modifiers.HasFlag(ModifierKeys.Shift), Keyboard.Modifiers.HasFlag(ModifierKeys.Alt), Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
        }

        // a macro name sent by another instance ("Send to other instances")
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA && pages.Visibility == Visibility.Visible)
            {
                ShowWindow.COPYDATASTRUCT data = Marshal.PtrToStructure<ShowWindow.COPYDATASTRUCT>(lParam);
                // after the message returns, so that the sending instance does not wait on the macro
                Dispatcher.BeginInvoke(new Action(() => commandButton.ExecuteByName(data.lpData, false)));
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>SVRequestList: a caption request has been sent.</summary>
        public void SetRequestInfo()
        {
            textBlockStatus.Text = ml.ml_string(751, "Request sent...");
        }

        /// <summary>SVRequestList: the answer to the caption request.</summary>
        public void SetRequestResult(bool isOk)
        {
            textBlockStatus.Text = isOk ? ml.ml_string(752, "Request received") : ml.ml_string(753, "Request failed");
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            App.Closing = true;
            configuration.Stop(true);
            configuration.SaveSettings();
            if (pages.Visibility == Visibility.Visible) // closed at the licence gate, the pages never read their settings: they save none
            {
                connection.SaveSettings();
                controls.SaveSettings();
            }
            PriroNexConfig.Instance.SaveRegistryValue();
            configuration.Configuration_Closed(this, e);
            connection.Connection_Closed(this, e);
            controls.Controls_Closed(this, e);
            commandButton.CommandButtons_Closed(this, e);
            designer.Designer_Closed(this, e);
            dbViewer.DBViewer_Closed(this, e);
            checkPassword.CheckPassword_Closed(this, e);
        }
    }
}
