/*
 * Hosts a panel of macro buttons, header labels and line breaks, lets the user build, reorder,
 * color, save and load them, and runs them against a preview window and up to ten play windows.
 * Right-clicking an item stores it in a selected field and opens a popup; the popup's handlers act
 * on that item and then clear the selection. Buttons raise their commands through
 * button_OnCommand, which runs other macros directly and forwards everything else to OnCommand
 * subscribers. Persistence uses a versioned binary record format written by
 * SerializeInMemoryStream and read back by Unserialize, which also performs duplication. Shortcut
 * keys, voice recognition and name lookups all execute buttons for the window target chosen in the
 * combo box and mirrored in App.WindowType.
 */
using ColorPicker;
using FastSerializer;
using Microsoft.Win32;
using PriroNex.Class;
using MultiLang;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Speech.Recognition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PriroNex.Controls;

/// <summary>
/// Interaction logic for CommandButtons.xaml
/// </summary>
public partial class CommandButtons : UserControl
{
    /// <summary>
    /// Button the right-click popup acts on; set in button_MouseDown and cleared by each popup
    /// handler once it has run.
    /// </summary>
    SVCommandButton selectedButton;
    /// <summary>
    /// Header label targeted by popupHeader, set in label_MouseDown.
    /// </summary>
    TextBlock selectedHeader;
    /// <summary>
    /// Line break targeted by popupNewLine, set in NewLine_MouseDown.
    /// </summary>
    NewLine selectedNewLine;
    private PreviewWindow _previewWindow;
    /// <summary>
    /// Raised with a button as sender; the constructor subscribes EditCommandButton, so raising it
    /// is how a button reaches the editor dialog.
    /// </summary>
    public event EventHandler ModifyCommandButton;
    /// <summary>
    /// Raised after buttons are added, removed, loaded or edited; StartSpeech hooks it to rebuild
    /// the voice grammar.
    /// </summary>
    public event EventHandler CommandCountChanged;

    public CommandButtons()
    {
        InitializeComponent();
        // Cleared only after InitializeComponent, so SelectionChanged events fired while the XAML
        // loads are ignored. The registry restore below does run the handler, which updates
        // highlights, App.WindowType and the registry.
        initialize = false;
        try
        {
            // Default highlight for all-windows mode; the SelectionChanged handler repaints these
            // three buttons whenever the index changes.
            buttonAllWindows.Background = new SolidColorBrush(Colors.LightGreen);
            buttonPlayWindow.ClearValue(Button.BackgroundProperty);
            buttonPreviewWindow.ClearValue(Button.BackgroundProperty);

            // A failing registry read lands in the empty catch and keeps the XAML default
            // selection.
            comboBoxWindowType.SelectedIndex = PriroNexConfig.Instance.GetRegistryValue<int>("LastWindowsType");

        }
        catch { }
        // With this subscription, OnModifyCommandButton, used by the add and modify actions, ends
        // in the editor dialog.
        ModifyCommandButton += EditCommandButton;
        // Runs after the event subscription and adds its own CommandCountChanged handler for the
        // grammar.
        StartSpeech();
    }

    /// <summary>
    /// Assigned from outside; EditCommandButton and SetMacroVisibility skip their preview work
    /// while it is null.
    /// </summary>
    public PreviewWindow PreviewWindow { get => _previewWindow; set => _previewWindow = value; }

    private void ChangeNameButton_Click(object sender, RoutedEventArgs e)
    {
        // The input box starts with the current text; only Text is changed on OK.
        InputBox ib = new(ml.ml_string(353, "Insert a valid name"), selectedButton.Text);
        ib.Owner = Application.Current.MainWindow;
        // The popup is closed before the modal dialog opens.
        popup.IsOpen = false;

        if (ib.ShowDialog().Value)
        {
            selectedButton.Text = ib.Text;
        }

        // The selection is cleared whether or not the rename was confirmed.
        selectedButton = null;
    }

    private void buttonLoad_Click(object sender, RoutedEventArgs e)
    {
        // The file dialog is queued on the dispatcher at Normal priority, so it opens after this
        // click handler has returned.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            OpenFileDialog fd = new();
            fd.Filter = ml.ml_string(352, "Button Files|*.btn");
            if (fd.ShowDialog() == true)
            {
                // Load passes the file through Unserialize, which may ask whether to delete the
                // existing items first.
                Load(fd.FileName);
            }
        }), System.Windows.Threading.DispatcherPriority.Normal);
    }

    private void buttonSave_Click(object sender, RoutedEventArgs e)
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            SaveFileDialog fd = new();
            fd.Filter = ml.ml_string(352, "Button Files|*.btn");
            if (fd.ShowDialog() == true)
            {
                // FileMode.Create in Save overwrites an existing file of that name.
                Save(fd.FileName);
            }
        }), System.Windows.Threading.DispatcherPriority.Normal);
    }

    private void buttonAddControl_Click(object sender, RoutedEventArgs e)
    {
        InputBox ib = new(ml.ml_string(619, "Insert a valid macro name"));
        ib.Owner = Application.Current.MainWindow;

        if (ib.ShowDialog().Value)
        {
            // The new button is appended at the end of the panel before the editor opens, and it
            // stays there whatever the editor result.
            SVCommandButton button = NewSVCommandButton(ib.Text);
            // Goes through the dispatcher-queued event, so the editor opens after this handler
            // returns.
            OnModifyCommandButton(button);
        }
    }

    private SVCommandButton NewSVCommandButton(string name)
    {
        // Buttons are created only here, both by the add action and by Unserialize, so each one
        // gets the right-click popup and the command routing.
        SVCommandButton button = new SVCommandButton();
        button.Text = name;
        button.MouseDown += button_MouseDown;
        // Every command a button emits arrives in button_OnCommand with the button's own
        // arguments.
        button.OnCommand += new SVCommandButton.CommandDelegate(button_OnCommand);
        buttonsPanel.Children.Add(button);
        return button;
    }

    /// <summary>
    /// Routes one command from a button: names carrying the macro suffix run another button of this
    /// panel, all others go to OnCommand. The work is queued on the dispatcher, so it runs after
    /// the emitting call returns.
    /// </summary>
    private void button_OnCommand(string controlName, CommandIndex command, WindowType windowType, string value)
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // Fresh list per call, passed by reference to ExecuteCommand.
            List<string> list = new List<string>();

            // Macro entries carry the macro suffix on their control name, because
            // EditCommandButton appends it. Names without it belong to elements of the preview and
            // are forwarded.
            if (controlName.Contains(ml.ml_string(605, " (MACRO)")))
            {
                // The name is cut at the first occurrence of the suffix, e.g. "Intro (MACRO)"
                // becomes "Intro", which is the Text of the button to run.
                controlName = controlName.Remove(controlName.IndexOf(ml.ml_string(605, " (MACRO)")));

                foreach (object child in buttonsPanel.Children)
                {
                    if (child is SVCommandButton)
                    {
                        SVCommandButton button = child as SVCommandButton;
                        if (button.Text == controlName)
                        {
                            // Start runs only when the target is not executing in that window, and
                            // Stop only when it is. A Start on a running macro or a Stop on an
                            // idle one does nothing; any other command calls ExecuteCommand
                            // unconditionally.
                            if (command == CommandIndex.StartMacroCommand)
                            {
                                if (!button.GetInExecution(windowType))
                                    button.ExecuteCommand(windowType, ref list, true);
                            }
                            else if (command == CommandIndex.StopMacroCommand)
                            {
                                if (button.GetInExecution(windowType))
                                    button.ExecuteCommand(windowType, ref list, true);
                            }
                            else
                                button.ExecuteCommand(windowType, ref list, true);
                            // Only the first button with a matching Text is run; with no match
                            // nothing happens.
                            return;

                        }
                    }
                }
            }
            else
            {
                // Without subscribers, element commands are dropped.
                if (OnCommand != null)
                {
                    // Forwarded through a second dispatcher post with the original four arguments.
                    Dispatcher.BeginInvoke(OnCommand, System.Windows.Threading.DispatcherPriority.Normal, controlName, command, windowType, value);
                }
            }
        }), System.Windows.Threading.DispatcherPriority.Normal);
    }

    /// <summary>
    /// Argument order is the same as SVCommandButton.CommandDelegate: control name, command index,
    /// target window and a value string.
    /// </summary>
    public delegate void CommandDelegate(string controlName, CommandIndex command, WindowType windowType, string value);
    public event CommandDelegate OnCommand;



    public void Reset(WindowType windowType, bool force = false)
    {
        // Without force, a reset for a window other than the one selected in the combo box is
        // ignored; e.g. resetting PlayWindow2 while Preview is selected returns at once.
        if (!force && windowType != (WindowType)comboBoxWindowType.SelectedIndex)
            return;

        foreach (object child in buttonsPanel.Children)
        {
            // Separators, headers and line breaks are skipped; only buttons have execution state.
            if (child is SVCommandButton)
            {
                var button = child as SVCommandButton;
                button.StopExecution(windowType);
            }
        }
    }

    private void button_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Right)
        {
            // The popup opens only for buttons; headers and line breaks have their own handlers
            // and popups.
            if (sender is SVCommandButton)
            {
                // An already open popup is closed first so it can move to the newly clicked
                // button.
                if (popup.IsOpen)
                    popup.IsOpen = false;
                // Remembered so the popup's menu handlers know which button to act on.
                selectedButton = sender as SVCommandButton;
                popup.PlacementTarget = selectedButton;
                popup.IsOpen = true;
            }
        }
    }

    private void buttonRemoveAll_Click(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show(ml.ml_string(187, "Delete all items?"), string.Empty, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
            DeleteAllItems();
        }
    }

    public void DeleteAllItems()
    {
        // Index 0 is always removed, so separators, headers and line breaks go too; the loop ends
        // when the panel is empty.
        while (buttonsPanel.Children.Count > 0)
        {
            SVCommandButton button = buttonsPanel.Children[0] as SVCommandButton;
            buttonsPanel.Children.RemoveAt(0);
            // Non-button children come back as null from the cast and are only removed.
            if (button != null)
            {
                // Each removed button is stopped in the eleven window targets listed: the ten play
                // windows and the preview.
                button.StopExecution(WindowType.PlayWindow1);
                button.StopExecution(WindowType.PlayWindow2);
                button.StopExecution(WindowType.PlayWindow3);
                button.StopExecution(WindowType.PlayWindow4);
                button.StopExecution(WindowType.PlayWindow5);
                button.StopExecution(WindowType.PlayWindow6);
                button.StopExecution(WindowType.PlayWindow7);
                button.StopExecution(WindowType.PlayWindow8);
                button.StopExecution(WindowType.PlayWindow9);
                button.StopExecution(WindowType.PlayWindow10);
                button.StopExecution(WindowType.PreviewWindow);
            }
        }
        // Raised once at the end, which also rebuilds the speech grammar.
        OnCommandCountChanged(this);
    }

    private void RemoveButton_Click(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show(ml.ml_string(411, "Remove button?"), string.Empty, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
            // The button is removed from the panel first and then stopped in every window target.
            buttonsPanel.Children.Remove(selectedButton);
            selectedButton.StopExecution(WindowType.PlayWindow1);
            selectedButton.StopExecution(WindowType.PlayWindow2);
            selectedButton.StopExecution(WindowType.PlayWindow3);
            selectedButton.StopExecution(WindowType.PlayWindow4);
            selectedButton.StopExecution(WindowType.PlayWindow5);
            selectedButton.StopExecution(WindowType.PlayWindow6);
            selectedButton.StopExecution(WindowType.PlayWindow7);
            selectedButton.StopExecution(WindowType.PlayWindow8);
            selectedButton.StopExecution(WindowType.PlayWindow9);
            selectedButton.StopExecution(WindowType.PlayWindow10);
            selectedButton.StopExecution(WindowType.PreviewWindow);
            // On No the popup stays open and the selection is kept.
            popup.IsOpen = false;
            selectedButton = null;
            // A removed button can carry a voice shortcut, so the grammar is refreshed through
            // this event.
            OnCommandCountChanged(this);
        }
    }


    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        popup.IsOpen = false;
        selectedButton = null;
    }

    /// <summary>
    /// Queued rather than raised directly; the sender, normally a button, reaches EditCommandButton
    /// unchanged.
    /// </summary>
    public void OnModifyCommandButton(object sender)
    {
        if (ModifyCommandButton != null)
        {
            // A fresh EventArgs is passed with each post.
            Dispatcher.BeginInvoke(ModifyCommandButton, System.Windows.Threading.DispatcherPriority.Normal, sender, new EventArgs());
        }
    }

    public void OnCommandCountChanged(object sender)
    {
        if (CommandCountChanged != null)
        {
            // Also queued, so CommandCountChanged subscribers run after the current handler has
            // finished.
            Dispatcher.BeginInvoke(CommandCountChanged, System.Windows.Threading.DispatcherPriority.Normal, sender, new EventArgs());
        }
    }

    private void ModifyButton_Click(object sender, RoutedEventArgs e)
    {
        // The popup closes before the editor opens; the button is handed to the event before the
        // selection is cleared.
        popup.IsOpen = false;
        OnModifyCommandButton(selectedButton);
        selectedButton = null;
    }

    /// <summary>
    /// Counts every child, so a panel holding only a header or a line break is not empty.
    /// </summary>
    public bool IsEmpty()
    {
        return buttonsPanel.Children.Count == 0;
    }

    /// <summary>
    /// Base64 of the same bytes Save writes to a file; LoadFromString reverses it.
    /// </summary>
    public string SaveToString()
    {
        using (MemoryStream stream = SerializeInMemoryStream())
        {
            return Convert.ToBase64String(stream.ToArray());
        }
    }

    public void LoadFromString(string s)
    {
        // Unserialize seeks the base stream to 0 itself, so the position of this stream does not
        // matter.
        using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(s)))
        {
            using (SerializationReader sr = new SerializationReader(stream))
            {
                // Uses the default askDeleteExist, so it may prompt when the panel already has
                // children.
                Unserialize(sr);
            }
        }
    }

    private void Save(string fileName)
    {
        using (MemoryStream ms = SerializeInMemoryStream())
        {
            using FileStream file = new FileStream(fileName, FileMode.Create, System.IO.FileAccess.Write);
            byte[] bytes = new byte[ms.Length];
            // SerializeInMemoryStream returns the stream rewound to 0, so this read copies every
            // byte from the start.
            ms.Read(bytes, 0, (int)ms.Length);
            file.Write(bytes, 0, bytes.Length);
            ms.Close();
            file.Close();
        }
    }

    private void Load(string fileName)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                Byte[] bytes = new Byte[fs.Length];
                fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
                // After this write the memory stream sits at its end; the read still works because
                // Unserialize seeks back to 0 before reading.
                ms.Write(bytes, 0, Convert.ToInt32(fs.Length));
                fs.Close();
            }

            using (SerializationReader sr = new SerializationReader(ms))
            {
                Unserialize(sr);
            }
        }
    }

    public byte[] Serialize()
    {
        using (MemoryStream ms = SerializeInMemoryStream())
        {
            // Seeks to the start again before copying, so the read begins at the first byte.
            ms.Seek(0, SeekOrigin.Begin);

            byte[] bytes = new byte[ms.Length];
            ms.Read(bytes, 0, (int)ms.Length);
            return bytes;
        }
    }

    /// <summary>
    /// Writes format version 5: an Int32 version, an Int32 record count, then one record per
    /// button, header or line break. Each record holds the name, background and border as uint (0
    /// for none), the shortcut, two booleans (send to other instances, macro visibility) and a
    /// command count. Each command then adds its Int32 index, control name, and start and
    /// repetition times as Int64 ticks.
    /// </summary>
    public MemoryStream SerializeInMemoryStream()
    {
        MemoryStream ms = new MemoryStream();
        SerializationWriter writer = new SerializationWriter(ms);

        //version
        writer.Write(5);

        //number of controls
        int n = 0;
        // Separator children are not counted or written; a header record rebuilds both of its
        // separators on load through AddSeparator.
        foreach (UIElement control in buttonsPanel.Children)
        {
            if (control is SVCommandButton)
                n++;
            else if (control is TextBlock)
                n++;
            else if (control is NewLine)
                n++;
        }
        writer.Write(n);

        //controls
        foreach (UIElement control in buttonsPanel.Children)
        {
            if (control is SVCommandButton)
            {
                SVCommandButton button = control as SVCommandButton;
                writer.Write(button.Text);

                // ForcedBackground is saved, not Background, so only colors chosen by the user or
                // loaded from a file persist.
                if (button.ForcedBackground == null)
                    writer.Write((uint)0);
                else
                    writer.Write(((SolidColorBrush)button.ForcedBackground).Color.ColorToUInt());

                if (button.ForcedBorder == null)
                    writer.Write((uint)0);
                else
                    writer.Write(((SolidColorBrush)button.ForcedBorder).Color.ColorToUInt());

                // Shortcut and the two flags follow the colors, in the order Unserialize reads
                // them for versions 3, 4 and 5.
                writer.Write(button.ShortCut);
                writer.Write(button.SendToOtherInstances);
                writer.Write(button.MacroVisibility);

                writer.Write(button.ListCommandEvent.Count);
                foreach (var commandEvent in button.ListCommandEvent)
                {
                    writer.Write((int)commandEvent.Command);
                    writer.Write(commandEvent.ControlName);
                    // Times are stored as raw ticks and rebuilt with TimeSpan.FromTicks on load.
                    writer.Write(commandEvent.StartTime.Ticks);
                    writer.Write(commandEvent.RepetitionTime.Ticks);
                }
            }
            else if (control is TextBlock)
            {
                // Header record: name and background, then one command that is only a NoCommand
                // index, with no name or ticks; that index is all Unserialize reads for it.
                TextBlock header = control as TextBlock;
                writer.Write(header.Text);
                // A header still using the shared HeaderBackground resource brush is saved as 0,
                // so on load AddSeparator assigns the resource again instead of a fixed color.
                writer.Write((header.Background == null || ((SolidColorBrush)header.Background) == ((SolidColorBrush)Application.Current.Resources["HeaderBackground"])) ? 0 : ((SolidColorBrush)header.Background).Color.ColorToUInt());
                writer.Write(0);//border color
                writer.Write(0);//shortcut
                writer.Write(false);//send other instances
                writer.Write(false);//macro visibility
                writer.Write(1);//numer of commands
                writer.Write((int)CommandIndex.NoCommand);
            }
            else if (control is NewLine)
            {
                // Line-break record: an empty name and one command that is only a NewLineCommand
                // index, again with nothing after it.
                writer.Write("");
                writer.Write(0);//background color
                writer.Write(0);//border color
                writer.Write(0);//shortcut
                writer.Write(false);//send other instances
                writer.Write(false);//macro visibility
                writer.Write(1);//numer of commands
                writer.Write((int)CommandIndex.NewLineCommand);
            }
        }

        // Rewound so callers can read it or hand it to a SerializationReader straight away.
        ms.Seek(0, SeekOrigin.Begin);
        return ms;
    }

    /// <summary>
    /// Same version and record layout as the panel overload, but for one control and a fixed count
    /// of 1. For a control of any other type, only the version and count are written.
    /// DuplicateButton_Click feeds the result back into Unserialize.
    /// </summary>
    public MemoryStream SerializeInMemoryStream(UIElement control)
    {
        MemoryStream ms = new MemoryStream();
        SerializationWriter writer = new SerializationWriter(ms);

        //version
        writer.Write(5);

        //number of controls
        writer.Write(1);

        //control
        if (control is SVCommandButton)
        {
            SVCommandButton button = control as SVCommandButton;
            writer.Write(button.Text);

            if (button.ForcedBackground == null)
                writer.Write((uint)0);
            else
                writer.Write(((SolidColorBrush)button.ForcedBackground).Color.ColorToUInt());

            if (button.ForcedBorder == null)
                writer.Write((uint)0);
            else
                writer.Write(((SolidColorBrush)button.ForcedBorder).Color.ColorToUInt());

            writer.Write(button.ShortCut);
            writer.Write(button.SendToOtherInstances);
            writer.Write(button.MacroVisibility);

            writer.Write(button.ListCommandEvent.Count);
            foreach (var commandEvent in button.ListCommandEvent)
            {
                writer.Write((int)commandEvent.Command);
                writer.Write(commandEvent.ControlName);
                writer.Write(commandEvent.StartTime.Ticks);
                writer.Write(commandEvent.RepetitionTime.Ticks);
            }
        }
        else if (control is TextBlock)
        {
            TextBlock header = control as TextBlock;
            writer.Write(header.Text);
            writer.Write((header.Background == null || ((SolidColorBrush)header.Background) == ((SolidColorBrush)Application.Current.Resources["HeaderBackground"])) ? 0 : ((SolidColorBrush)header.Background).Color.ColorToUInt());
            writer.Write(0);//border color
            writer.Write(0);//shortcut
            writer.Write(false);//send other instances
            writer.Write(false);//macro visibility
            writer.Write(1);//numer of commands
            writer.Write((int)CommandIndex.NoCommand);
        }
        else if (control is NewLine)
        {
            writer.Write("");
            writer.Write(0);//background color
            writer.Write(0);//border color
            writer.Write(0);//shortcut
            writer.Write(false);//send other instances
            writer.Write(false);//macro visibility
            writer.Write(1);//numer of commands
            writer.Write((int)CommandIndex.NewLineCommand);
        }

        ms.Seek(0, SeekOrigin.Begin);
        return ms;
    }

    /// <summary>
    /// Rebuilds items from a serialized stream and appends them to the panel. askDeleteExist offers
    /// to clear the panel first. isCopy adds a copy suffix to names and leaves out the shortcut and
    /// flags.
    /// </summary>
    public void Unserialize(SerializationReader sr, bool askDeleteExist = true, bool isCopy = false)
    {
        try
        {
            //read commands without state
            List<string> commandsWithoutState = new List<string>();

            // Reading always starts from the beginning of the base stream, whatever its position.
            sr.BaseStream.Seek(0, SeekOrigin.Begin);

            // This first Int32 is the format version (1 to 5), not the item count; the count
            // follows it.
            int n = sr.ReadInt32();

            if (askDeleteExist)
            {
                if (buttonsPanel.Children.Count > 0)
                {
                    if (MessageBox.Show(ml.ml_string(501, "Delete previous macro?"), string.Empty, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // On No the loaded items are appended after the existing ones.
                        buttonsPanel.Children.Clear();
                    }
                }
            }

            // Version 1 records hold only a name, a command count and the commands, with no
            // colors, shortcut or flags.
            if (n == 1)
            {
                int i = sr.ReadInt32();
                for (int m = 0; m < i; ++m)
                {
                    string name = sr.ReadString();

                    SVCommandButton button = null;

                    int c = sr.ReadInt32();

                    if (c == 0) //no commands, is a separator
                    {
                        // In version 1 a commandless record whose name begins with "----" stands
                        // for a line break; any other commandless record becomes an empty button.
                        if (name.StartsWith("----"))
                            AddNewLine();
                        else if (button == null)
                            button = NewSVCommandButton(name + (isCopy ? " - " + ml.ml_string(34, "Copy") : string.Empty));
                    }
                    else
                    {
                        for (int j = 0; j < c; ++j)
                        {
                            CommandEvent commandEvent = new CommandEvent();
                            CommandIndex command = (CommandIndex)sr.ReadInt32();
                            // A NoCommand index marks a header: nothing more is read for it, and
                            // the record name becomes the header text.
                            if (command == CommandIndex.NoCommand)
                            {
                                AddSeparator(name);
                            }
                            else
                            {
                                commandEvent.Command = command;
                                commandEvent.ControlName = sr.ReadString();
                                commandEvent.StartTime = TimeSpan.FromTicks(sr.ReadInt64());
                                commandEvent.RepetitionTime = TimeSpan.FromTicks(sr.ReadInt64());

                                // Each referenced control name is collected once for
                                // SetMacroVisibility at the end.
                                if (!commandsWithoutState.Contains(commandEvent.ControlName))
                                    commandsWithoutState.Add(commandEvent.ControlName);

                                // The button is created on the first real command, so a record
                                // holding only NoCommand produces no button.
                                if (button == null)
                                    button = NewSVCommandButton(name + (isCopy ? " - " + ml.ml_string(34, "Copy") : string.Empty));

                                button.ListCommandEvent.Add(commandEvent);
                            }
                        }
                    }
                }
            }
            else if (n == 2 || n == 3 || n == 4 || n == 5)
            {
                int count = sr.ReadInt32();
                for (int m = 0; m < count; ++m)
                {
                    string name = sr.ReadString();

                    SVCommandButton button = null;

                    uint colorBackground = 0;
                    uint colorBorder = 0;
                    // Read as Int32 and cast; 0 means no forced color, and the button keeps its
                    // default brushes.
                    colorBackground = (uint)sr.ReadInt32();
                    colorBorder = (uint)sr.ReadInt32();

                    // Streams older than version 3 have no shortcut field, so nothing is read and
                    // 0 is used.
                    int shortCut = n >= 3 ? sr.ReadInt32() : 0;
                    bool sendToOtherInstances = false;
                    bool macroVisibility = false;
                    if (n >= 4)
                    {
                        sendToOtherInstances = sr.ReadBoolean();
                    }
                    if (n >= 5)
                    {
                        macroVisibility = sr.ReadBoolean();
                    }

                    int c = sr.ReadInt32();

                    if (c == 0) //no commands, is a separator
                    {
                        // Commandless records in versions 2 to 5: "----" names again give a line
                        // break, any other name an empty button with colors but without shortcut
                        // or flags.
                        if (name.StartsWith("----"))
                            AddNewLine();
                        else if (button == null)
                        {
                            button = NewSVCommandButton(name + (isCopy ? " - " + ml.ml_string(34, "Copy") : string.Empty));
                            if (colorBackground != 0)
                            {
                                button.ForcedBackground = new SolidColorBrush(colorBackground.UIntToColor());
                                button.Background = new SolidColorBrush(colorBackground.UIntToColor());
                            }
                            if (colorBorder != 0)
                            {
                                button.ForcedBorder = new SolidColorBrush(colorBorder.UIntToColor());
                                button.BorderBrush = new SolidColorBrush(colorBorder.UIntToColor());
                                // The border width of 2 matches what BorderColor_Click applies.
                                button.BorderThickness = new Thickness(2);
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0; j < c; ++j)
                        {
                            CommandEvent commandEvent = new CommandEvent();
                            CommandIndex command = (CommandIndex)sr.ReadInt32();
                            if (command == CommandIndex.NoCommand)
                            {
                                // The header keeps the record's background; 0 gives the
                                // HeaderBackground resource in AddSeparator.
                                AddSeparator(name, colorBackground);
                            }
                            else if (n >= 3 && command == CommandIndex.NewLineCommand)
                            {
                                AddNewLine();
                            }
                            else
                            {
                                commandEvent.Command = command;
                                commandEvent.ControlName = sr.ReadString();
                                commandEvent.StartTime = TimeSpan.FromTicks(sr.ReadInt64());
                                commandEvent.RepetitionTime = TimeSpan.FromTicks(sr.ReadInt64());

                                if (!commandsWithoutState.Contains(commandEvent.ControlName))
                                    commandsWithoutState.Add(commandEvent.ControlName);

                                if (button == null)
                                {
                                    button = NewSVCommandButton(name + (isCopy ? " - " + ml.ml_string(34, "Copy") : string.Empty));
                                    // Copies keep the colors but not the shortcut,
                                    // send-to-other-instances or macro-visibility settings, so a
                                    // duplicate does not answer the original's shortcut or voice
                                    // phrase.
                                    if (n >= 3 && !isCopy)
                                    {
                                        button.ShortCut = shortCut;
                                        button.SendToOtherInstances = sendToOtherInstances;
                                        button.MacroVisibility = macroVisibility;
                                    }
                                    if (colorBackground != 0)
                                    {
                                        button.ForcedBackground = new SolidColorBrush(colorBackground.UIntToColor());
                                        button.Background = new SolidColorBrush(colorBackground.UIntToColor());
                                    }
                                    if (colorBorder != 0)
                                    {
                                        button.ForcedBorder = new SolidColorBrush(colorBorder.UIntToColor());
                                        button.BorderBrush = new SolidColorBrush(colorBorder.UIntToColor());
                                        button.BorderThickness = new Thickness(2);
                                    }
                                }

                                // Commands keep the order they had in the stream.
                                button.ListCommandEvent.Add(commandEvent);
                            }
                        }
                    }
                }
            }

            //set macros visibility for Preview
            SetMacroVisibility(commandsWithoutState);

        }
        catch (Exception)
        {
        }

        // Raised even when reading failed partway; the exception is swallowed, and whatever was
        // added before it stays in the panel.
        OnCommandCountChanged(this);
    }

    public void CommandButtons_Closed(object sender, EventArgs e)
    {
    }

    private void buttonAddSeparator_Click(object sender, RoutedEventArgs e)
    {
        // The entered text becomes the header label, added at the end of the panel.
        InputBox ib = new(ml.ml_string(353, "Insert a valid name"));
        ib.Owner = Application.Current.MainWindow;

        if (ib.ShowDialog().Value)
        {
            AddSeparator(ib.Text);
        }
    }

    private void buttonAddNewLine_Click(object sender, RoutedEventArgs e)
    {
        AddNewLine();
    }

    /// <summary>
    /// Adds three children in a fixed order: a Separator, a bold 16-point TextBlock with the text,
    /// and another Separator. RemoveHeader_Click and the serializer depend on that triple.
    /// </summary>
    private void AddSeparator(string text, uint colorBackground = 0)
    {
        Separator sep = new Separator();
        buttonsPanel.Children.Add(sep);

        TextBlock label = new();
        label.Text = text;
        label.FontSize = 16;
        label.FontWeight = FontWeights.Bold;
        // Right-clicking the label, not the separators, opens the header popup.
        label.MouseDown += label_MouseDown;

        // 0 selects the shared HeaderBackground resource, which the serializer recognizes and
        // writes back as 0.
        if (colorBackground == 0)
            label.Background = (SolidColorBrush)Application.Current.Resources["HeaderBackground"];
        else
            label.Background = new SolidColorBrush(colorBackground.UIntToColor());

        buttonsPanel.Children.Add(label);

        sep = new Separator();
        buttonsPanel.Children.Add(sep);
    }

    private void AddNewLine()
    {
        // Line breaks are NewLine controls with their own right-click popup; serialization writes
        // them as NewLineCommand records.
        NewLine newLine = new NewLine();
        newLine.MouseDown += NewLine_MouseDown;
        buttonsPanel.Children.Add(newLine);
    }

    private void NewLine_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Right)
        {
            if (popupHeader.IsOpen)
                popupHeader.IsOpen = false;
            // Remembered for the popupNewLine handlers, which clear it again.
            selectedNewLine = sender as NewLine;
            popupNewLine.PlacementTarget = selectedNewLine;
            popupNewLine.IsOpen = true;
        }
    }

    private void label_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Right)
        {
            if (popupHeader.IsOpen)
                popupHeader.IsOpen = false;
            // Remembered for the popupHeader handlers, which clear it again.
            selectedHeader = sender as TextBlock;
            popupHeader.PlacementTarget = selectedHeader;
            popupHeader.IsOpen = true;
        }
    }

    /// <summary>
    /// Moves the button one slot up, but a run of non-button children just above it, such as a
    /// header triple or line breaks, is jumped over as a whole. Example: in [B0, Sep, Hdr, Sep, B4]
    /// with B4 selected, index walks back from 4 to 1 and is raised to 2; after removal B4 is
    /// inserted at 1, giving [B0, B4, Sep, Hdr, Sep].
    /// </summary>
    private void MoveUpButton_Click(object sender, RoutedEventArgs e)
    {
        popup.IsOpen = false;
        if (selectedButton != null)
        {
            int index = -1;

            for (int i = 0; i < buttonsPanel.Children.Count; ++i)
            {
                if (buttonsPanel.Children[i] == selectedButton)
                    index = i;
            }

            // The first child, or a button not found, stays where it is.
            if (index != -1 && index != 0)
            {
                if (!(buttonsPanel.Children[index - 1] is SVCommandButton))
                {
                    //control before is a separator, move to the begining
                    while (index != 0 && !(buttonsPanel.Children[index - 1] is SVCommandButton))
                    {
                        index--;
                    }
                    // The loop stops with index just after the previous button; the increment
                    // makes the insert at index - 1 land exactly there once the button is removed.
                    // With no button above, index stops at 0 and becomes 1, so the button goes to
                    // the top.
                    index++;
                }

                buttonsPanel.Children.Remove(selectedButton);
                // The button sits below the insert point, so removing it first does not shift the
                // target index.
                buttonsPanel.Children.Insert(index - 1, selectedButton);
            }
        }
        selectedButton = null;
    }

    private void MoveDownButton_Click(object sender, RoutedEventArgs e)
    {
        popup.IsOpen = false;
        // Shared with MoveToButton_Click, which calls it repeatedly.
        MoveButtonDown();
        selectedButton = null;
    }

    /// <summary>
    /// Mirror of the move-up step: a run of non-button children below is jumped over. Example: in
    /// [B0, Sep, Hdr, Sep, B4] with B0 selected, index walks from 0 to 3 and is lowered to 2; after
    /// removal B0 is inserted at 3, giving [Sep, Hdr, Sep, B0, B4]. With no button below, the
    /// button ends at the very end.
    /// </summary>
    private void MoveButtonDown()
    {
        if (selectedButton != null)
        {
            int index = -1;

            for (int i = 0; i < buttonsPanel.Children.Count; ++i)
            {
                if (buttonsPanel.Children[i] == selectedButton)
                    index = i;
            }

            // The last child cannot move further down.
            if (index != -1 && index < buttonsPanel.Children.Count - 1)
            {
                if (!(buttonsPanel.Children[index + 1] is SVCommandButton))
                {
                    //control after is a separator, move to the end
                    while (index < (buttonsPanel.Children.Count - 1) && !(buttonsPanel.Children[index + 1] is SVCommandButton))
                    {
                        index++;
                    }
                    index--;
                }
                buttonsPanel.Children.Remove(selectedButton);
                // After the removal every later child shifts up by one, which the index + 1 insert
                // accounts for.
                buttonsPanel.Children.Insert(index + 1, selectedButton);
            }
        }
    }


    private void ChangeNameHeader_Click(object sender, RoutedEventArgs e)
    {
        popupHeader.IsOpen = false;
        // A null selection skips the dialog, and the selection is cleared either way.
        if (selectedHeader != null)
        {
            InputBox ib = new(ml.ml_string(353, "Insert a valid name"), selectedHeader.Text);
            ib.Owner = Application.Current.MainWindow;

            if (ib.ShowDialog().Value)
            {
                selectedHeader.Text = ib.Text;
            }
        }
        selectedHeader = null;
    }

    private void ChangeColorHeader_Click(object sender, RoutedEventArgs e)
    {
        popupHeader.IsOpen = false;
        if (selectedHeader != null)
        {
            using (ColorPickerDialog dialog = new())
            {
                // The picker starts from the current color; the cast assumes a SolidColorBrush,
                // which AddSeparator and this handler assign.
                if (selectedHeader.Background != null)
                {
                    Color color = ((SolidColorBrush)selectedHeader.Background).Color;
                    dialog.SelectedColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                }
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // WPF and System.Drawing colors are converted channel by channel (A, R, G, B)
                    // in both directions.
                    selectedHeader.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(dialog.SelectedColor.A, dialog.SelectedColor.R, dialog.SelectedColor.G, dialog.SelectedColor.B));
                }
            }
        }
        selectedHeader = null;
    }

    private void RemoveHeader_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Removing at index - 1 three times takes the separator before, the label and the
            // separator after, as each removal shifts the next child into that slot. Example: [B0,
            // Sep, Hdr, Sep, B4] with Hdr at 2 leaves [B0, B4]. A null or missing selection makes
            // IndexOf return -1, RemoveAt throws, and the empty catch ends the attempt.
            int index = buttonsPanel.Children.IndexOf(selectedHeader);
            buttonsPanel.Children.RemoveAt(index - 1);
            buttonsPanel.Children.RemoveAt(index - 1);
            buttonsPanel.Children.RemoveAt(index - 1);
        }
        catch { }
        popupHeader.IsOpen = false;
        selectedHeader = null;
    }

    private void RemoveNewLine_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            int index = buttonsPanel.Children.IndexOf(selectedNewLine);
            // A missing line break gives -1, and the throw is swallowed by the catch.
            buttonsPanel.Children.RemoveAt(index);
        }
        catch { }
        popupNewLine.IsOpen = false;
        selectedNewLine = null;
    }

    private void CancelHeader_Click(object sender, RoutedEventArgs e)
    {
        popupHeader.IsOpen = false;
        selectedHeader = null;
    }

    private void CancelNewLine_Click(object sender, RoutedEventArgs e)
    {
        popupNewLine.IsOpen = false;
        selectedNewLine = null;
    }

    private void MoveToButton_Click(object sender, RoutedEventArgs e)
    {
        popup.IsOpen = false;
        if (selectedButton != null)
        {
            InputBox ib = new(ml.ml_string(438, "Insert a valid position"));
            ib.Owner = Application.Current.MainWindow;
            if (ib.ShowDialog().Value)
            {
                int n;
                // Non-numeric input and positions below 1 are ignored; the entered position is
                // 1-based and n becomes zero-based here.
                if (int.TryParse(ib.Text, out n))
                {
                    n--;
                    if (n >= 0)
                    {
                        //do in two time is fastest more than move one by one with MoveButtonDown

                        int i = 0;
                        // The button is first parked at the first button slot, after any leading
                        // header triples or line breaks, then moved down n times with
                        // MoveButtonDown. Each step jumps a whole run of non-buttons, so entering
                        // 3 puts it past two neighbouring buttons.
                        if (!(buttonsPanel.Children[i] is SVCommandButton))
                        {
                            //control before is a separator, move to the begining
                            while (i < (buttonsPanel.Children.Count) && !(buttonsPanel.Children[i] is SVCommandButton))
                            {
                                i++;
                            }
                        }
                        buttonsPanel.Children.Remove(selectedButton);
                        buttonsPanel.Children.Insert(i, selectedButton);

                        // A position past the end stops at the last slot, because MoveButtonDown
                        // does nothing for the last child.
                        for (i = 0; i < n; ++i)//move n-1 position
                            MoveButtonDown();
                    }
                }
            }
        }
        selectedButton = null;
    }

    private void BackgroundColor_Click(object sender, RoutedEventArgs e)
    {
        popup.IsOpen = false;
        if (selectedButton != null)
        {
            using (ColorPickerDialog dialog = new())
            {
                // The picker starts from the shown background, cast as a SolidColorBrush.
                if (selectedButton.Background != null)
                {
                    Color color = ((SolidColorBrush)selectedButton.Background).Color;
                    dialog.SelectedColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                }
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // ForcedBackground is what serialization saves; Background is what is shown.
                    // Both get the same color.
                    selectedButton.ForcedBackground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(dialog.SelectedColor.A, dialog.SelectedColor.R, dialog.SelectedColor.G, dialog.SelectedColor.B));
                    selectedButton.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(dialog.SelectedColor.A, dialog.SelectedColor.R, dialog.SelectedColor.G, dialog.SelectedColor.B));
                }
            }
        }
        selectedButton = null;
    }

    private void BorderColor_Click(object sender, RoutedEventArgs e)
    {
        popup.IsOpen = false;
        if (selectedButton != null)
        {
            using (ColorPickerDialog dialog = new ColorPickerDialog())
            {
                if (selectedButton.BorderBrush != null)
                {
                    System.Windows.Media.Color color = ((SolidColorBrush)selectedButton.BorderBrush).Color;
                    dialog.SelectedColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                }
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Same split as the background: ForcedBorder is saved, BorderBrush is shown.
                    selectedButton.ForcedBorder = new SolidColorBrush(System.Windows.Media.Color.FromArgb(dialog.SelectedColor.A, dialog.SelectedColor.R, dialog.SelectedColor.G, dialog.SelectedColor.B));
                    selectedButton.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(dialog.SelectedColor.A, dialog.SelectedColor.R, dialog.SelectedColor.G, dialog.SelectedColor.B));
                    // Border width 2 matches what Unserialize applies to loaded border colors.
                    selectedButton.BorderThickness = new Thickness(2);
                }
            }
        }
        selectedButton = null;
    }

    /// <summary>
    /// True until the constructor has run InitializeComponent; comboBoxWindowType_SelectionChanged
    /// returns early while it is set.
    /// </summary>
    private bool initialize = true;
    List<CommandList> listCommand = new List<CommandList>();

    private void comboBoxWindowType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (initialize)
        {
            return;
        }
        // Only the three quick-select buttons (all windows, preview, first play window) carry a
        // highlight; selecting a later play window leaves them as they were.
        if (comboBoxWindowType.SelectedIndex == (int)WindowType.AllPlayWindows)
        {
            buttonAllWindows.Background = new SolidColorBrush(Colors.LightGreen);
            buttonPlayWindow.ClearValue(Button.BackgroundProperty);
            buttonPreviewWindow.ClearValue(Button.BackgroundProperty);
        }
        else if (comboBoxWindowType.SelectedIndex == (int)WindowType.PreviewWindow)
        {
            buttonAllWindows.ClearValue(Button.BackgroundProperty);
            buttonPlayWindow.ClearValue(Button.BackgroundProperty);
            buttonPreviewWindow.Background = new SolidColorBrush(Colors.LightGreen);
        }
        else if (comboBoxWindowType.SelectedIndex == (int)WindowType.PlayWindow1)
        {
            buttonAllWindows.ClearValue(Button.BackgroundProperty);
            buttonPlayWindow.Background = new SolidColorBrush(Colors.LightGreen);
            buttonPreviewWindow.ClearValue(Button.BackgroundProperty);
        }

        // The cast relies on the combo items being in WindowType order.
        App.WindowType = (WindowType)comboBoxWindowType.SelectedIndex;

        // In all-windows mode buttons refresh their state from the preview only; otherwise they
        // refresh from the selected window.
        if (App.WindowType == WindowType.AllPlayWindows)
        {
            foreach (object child in buttonsPanel.Children)
            {
                if (child is SVCommandButton)
                {
                    var button = child as SVCommandButton;
                    button.CheckButtonState(WindowType.PreviewWindow);//force check only in Preview, because PreviewWindows 1-10 are off
                }
            }
        }
        else
        {
            foreach (object child in buttonsPanel.Children)
            {
                if (child is SVCommandButton)
                {
                    var button = child as SVCommandButton;
                    button.CheckButtonState(App.WindowType);
                }
            }
        }

        // The choice is persisted and read back by the constructor under the same key.
        PriroNexConfig.Instance.SetRegistryValue<int>("LastWindowsType", (int)App.WindowType);
        PriroNexConfig.Instance.SaveRegistryValue();
    }

    public bool ExecuteShortcut(Key key, bool isShift, bool isAlt, bool isCtrl)
    {
        bool executed = false;

        // Ctrl+F1, Ctrl+F2 and Ctrl+F3 without Alt or Shift only switch the target window and
        // return true before any button is checked.
        if (key == Key.F1 && isCtrl && !isAlt && !isShift)
        {
            //select all windows
            comboBoxWindowType.SelectedIndex = (int)WindowType.AllPlayWindows;
            return true;
        }
        else if (key == Key.F2 && isCtrl && !isAlt && !isShift)
        {
            //select preview
            comboBoxWindowType.SelectedIndex = (int)WindowType.PreviewWindow;
            return true;
        }
        else if (key == Key.F3 && isCtrl && !isAlt && !isShift)
        {
            //select play window
            comboBoxWindowType.SelectedIndex = (int)WindowType.PlayWindow1;
            return true;
        }

        // Every button whose shortcut matches is run, so several buttons can fire for one key.
        for (int i = 0; i < buttonsPanel.Children.Count; ++i)
        {
            if (buttonsPanel.Children[i] is SVCommandButton)
            {
                var button = buttonsPanel.Children[i] as SVCommandButton;
                if (button.IsShortCut(key, isShift, isAlt, isCtrl))
                {
                    List<string> list = new List<string>();
                    // In all-windows mode every WindowType value except AllPlayWindows is tried:
                    // the preview always, a play window only when it is open.
                    if (App.WindowType == WindowType.AllPlayWindows)
                    {
                        //execute in all enabled PlayWindows
                        foreach (WindowType wt in (WindowType[])Enum.GetValues(typeof(WindowType)))
                        {
                            if (wt != WindowType.AllPlayWindows)
                            {
                                if (wt == WindowType.PreviewWindow)
                                {
                                    //execute Preview
                                    button.ExecuteCommand(wt, ref list, true);
                                }
                                else if ((int)wt - (int)WindowType.PlayWindow1 < App.PlayWindowList.Count)
                                {
                                    // The offset from PlayWindow1 indexes App.PlayWindowList, e.g.
                                    // PlayWindow3 gives 2. Play windows beyond the list, or with a
                                    // null entry, are skipped.
                                    if (App.PlayWindowList[(int)wt - (int)WindowType.PlayWindow1] != null)
                                    {
                                        //execute play window
                                        button.ExecuteCommand(wt, ref list, true);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //only in selected
                        button.ExecuteCommand(App.WindowType, ref list, true);
                    }

                    // Set per matching button, so the result says whether any button matched, not
                    // whether its commands succeeded.
                    executed = true;
                }
            }
        }
        return executed;
    }

    public bool ExecuteShortcut(MacroEnum macro)
    {
        // NoMacro never matches a button.
        if (macro == MacroEnum.NoMacro)
            return false;
        bool executed = false;
        for (int i = 0; i < buttonsPanel.Children.Count; ++i)
        {
            if (buttonsPanel.Children[i] is SVCommandButton)
            {
                var button = buttonsPanel.Children[i] as SVCommandButton;
                // Buttons are matched by comparing their stored shortcut with the enum's integer
                // value.
                if (button.ShortCut == (int)macro)
                {
                    List<string> list = new List<string>();
                    if (App.WindowType == WindowType.AllPlayWindows)
                    {
                        //execute in all enabled PlayWindows
                        foreach (WindowType wt in (WindowType[])Enum.GetValues(typeof(WindowType)))
                        {
                            if (wt != WindowType.AllPlayWindows)
                            {
                                if (wt == WindowType.PreviewWindow)
                                {
                                    //execute Preview
                                    if (!button.ExecuteCommand(wt, ref list, true))
                                    {
                                        // In all-windows mode, a false result from ExecuteCommand
                                        // in any window ends the whole call with false, and later
                                        // windows and buttons are not run. In single-window mode
                                        // the result is ignored.
                                        executed = true;
                                        return false;
                                    }
                                }
                                else if ((int)wt - (int)WindowType.PlayWindow1 < App.PlayWindowList.Count)
                                {
                                    if (App.PlayWindowList[(int)wt - (int)WindowType.PlayWindow1] != null)
                                    {
                                        //execute play window
                                        if (!button.ExecuteCommand(wt, ref list, true))
                                        {
                                            executed = true;
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //only in selected
                        button.ExecuteCommand(App.WindowType, ref list, true);
                    }

                    executed = true;
                }
            }
        }
        return executed;
    }

    /// <summary>
    /// Collects the phrases SVCommandButton.GetSpeech returns for each button's shortcut. Buttons
    /// without a shortcut, and shortcuts without a phrase, are skipped. Duplicates are kept here
    /// and removed in LoadSpeechGrammar.
    /// </summary>
    public List<string> GetGrammar()
    {
        List<string> gs = new List<string>();

        foreach (UIElement uie in buttonsPanel.Children)
        {
            if (uie is SVCommandButton)
            {
                int sc = (uie as SVCommandButton).ShortCut;

                string spc = SVCommandButton.GetSpeech((MacroEnum)sc, false);

                if (sc != (int)MacroEnum.NoMacro && spc != null)
                {
                    gs.Add(spc);
                }
            }
        }

        return gs;
    }

    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (Visibility == Visibility.Visible)
        {
            // For DeckLink and emulator test output the list is trimmed to 3 items; otherwise it
            // grows to 12 by appending labels from "Play Window 2" on. Starting from 3 items, this
            // adds labels 2 to 10. The check runs on every show, so the count stays fixed.
            if (App.OutputTypeGT == OutputType.DeckLink || App.OutputTypeGT == OutputType.EmulatorTestRendering)
            {
                while (comboBoxWindowType.Items.Count != 3)
                    comboBoxWindowType.Items.RemoveAt(comboBoxWindowType.Items.Count - 1);
            }
            else
            {
                int i = 2;
                while (comboBoxWindowType.Items.Count != 12)
                {
                    ListBoxItem item = new ListBoxItem();
                    item.Content = "Play Window " + (i++);
                    comboBoxWindowType.Items.Add(item);
                }
            }
        }
    }

    private void DuplicateButton_Click(object sender, RoutedEventArgs e)
    {
        popup.IsOpen = false;
        if (selectedButton != null)
        {
            // The selected button is written as a one-record stream and read straight back with no
            // delete prompt and isCopy set. This appends a copy, named with the copy suffix, at
            // the end of the panel.
            using (SerializationReader sr = new SerializationReader(SerializeInMemoryStream(selectedButton)))
            {
                Unserialize(sr, false, true);
            }
        }
        selectedButton = null;
    }

    private void MoveToNewLine_Click(object sender, RoutedEventArgs e)
    {
        popupNewLine.IsOpen = false;
        if (selectedNewLine != null)
        {
            InputBox ib = new(ml.ml_string(438, "Insert a valid position"));
            ib.Owner = Application.Current.MainWindow;
            if (ib.ShowDialog().Value)
            {
                int n;
                if (int.TryParse(ib.Text, out n))
                {
                    n--;
                    if (n >= 0)
                    {
                        int start = 0;
                        // The line break is removed first, so the indices below refer to the panel
                        // without it.
                        buttonsPanel.Children.Remove(selectedNewLine);
                        // start lands on the first button, past any leading headers or line
                        // breaks; it is 0 when the panel starts with a button.
                        if (start < buttonsPanel.Children.Count && !(buttonsPanel.Children[start] is SVCommandButton))
                        {
                            //control before is a separator, move to the begining
                            while (start < (buttonsPanel.Children.Count) && !(buttonsPanel.Children[start] is SVCommandButton))
                            {
                                start++;
                            }
                        }
                        // Unlike MoveToButton, the position counts raw children from the first
                        // button and is clamped to the end. Example: [Sep, Hdr, Sep, B3, B4] after
                        // removal gives start 3; entering 2 gives n = 1 and an insert at 4,
                        // between B3 and B4.
                        buttonsPanel.Children.Insert(Math.Min(n + start, buttonsPanel.Children.Count), selectedNewLine);
                    }
                }
            }
        }
        selectedNewLine = null;
    }


    /// <summary>
    /// True when any command event of any button targets this control name; header and line-break
    /// text is not consulted.
    /// </summary>
    public bool ExistsName(string name)
    {
        for (int i = 0; i < buttonsPanel.Children.Count; ++i)
        {
            if (buttonsPanel.Children[i] is SVCommandButton)
            {
                var button = buttonsPanel.Children[i] as SVCommandButton;
                foreach (var commandEvent in button.ListCommandEvent)
                {
                    if (name == commandEvent.ControlName)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Rewrites every matching ControlName in every button, so the commands keep pointing at a
    /// renamed element.
    /// </summary>
    public void ChangeName(string oldName, string newName)
    {
        for (int i = 0; i < buttonsPanel.Children.Count; ++i)
        {
            if (buttonsPanel.Children[i] is SVCommandButton)
            {
                var button = buttonsPanel.Children[i] as SVCommandButton;
                foreach (var commandEvent in button.ListCommandEvent)
                {
                    if (oldName == commandEvent.ControlName)
                        commandEvent.ControlName = newName;
                }
            }
        }
    }

    private void buttonAllWindows_Click(object sender, RoutedEventArgs e)
    {
        comboBoxWindowType.SelectedIndex = (int)WindowType.AllPlayWindows;
    }

    /// <summary>
    /// Sets MacroVisibility on each button whose Text plus the macro suffix appears among the
    /// names; the flag is never cleared here. The preview receives the same list asynchronously on
    /// its own dispatcher.
    /// </summary>
    public void SetMacroVisibility(List<string> controlNames)
    {
        foreach (var child in buttonsPanel.Children)
        {
            if (child is SVCommandButton && controlNames.Contains((child as SVCommandButton).Text + ml.ml_string(605, " (MACRO)")))
            {
                (child as SVCommandButton).MacroVisibility = true;
            }
        }
        if (_previewWindow != null)
        {
            _previewWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                _previewWindow.SetMacroVisibility(controlNames);
            }));
        }
    }

    private void buttonPreviewWindow_Click(object sender, RoutedEventArgs e)
    {
        comboBoxWindowType.SelectedIndex = (int)WindowType.PreviewWindow;
    }

    private void buttonPlayWindow_Click(object sender, RoutedEventArgs e)
    {
        comboBoxWindowType.SelectedIndex = (int)WindowType.PlayWindow1;
    }

    /// <summary>
    /// Same dispatch as ExecuteShortcut(MacroEnum), but buttons are matched on Text, and
    /// canSendToOtherInstance is passed through to ExecuteCommand. An empty name returns false at
    /// once.
    /// </summary>
    public bool ExecuteByName(string name, bool canSendToOtherInstance)
    {
        if (name == string.Empty)
            return false;
        bool executed = false;
        for (int i = 0; i < buttonsPanel.Children.Count; ++i)
        {
            if (buttonsPanel.Children[i] is SVCommandButton)
            {
                var button = buttonsPanel.Children[i] as SVCommandButton;
                if (button.Text == name)
                {
                    List<string> list = new List<string>();
                    if (App.WindowType == WindowType.AllPlayWindows)
                    {
                        //execute in all enabled PlayWindows
                        foreach (WindowType wt in (WindowType[])Enum.GetValues(typeof(WindowType)))
                        {
                            if (wt != WindowType.AllPlayWindows)
                            {
                                if (wt == WindowType.PreviewWindow)
                                {
                                    //execute Preview
                                    if (!button.ExecuteCommand(wt, ref list, canSendToOtherInstance))
                                    {
                                        // As with shortcuts, one failing window ends the call with
                                        // false in all-windows mode.
                                        executed = true;
                                        return false;
                                    }
                                }
                                else if ((int)wt - (int)WindowType.PlayWindow1 < App.PlayWindowList.Count)
                                {
                                    if (App.PlayWindowList[(int)wt - (int)WindowType.PlayWindow1] != null)
                                    {
                                        //execute play window
                                        if (!button.ExecuteCommand(wt, ref list, canSendToOtherInstance))
                                        {
                                            executed = true;
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //only in selected
                        button.ExecuteCommand(App.WindowType, ref list, canSendToOtherInstance);
                    }

                    executed = true;
                }
            }
        }
        return executed;
    }
    /// <summary>The macro editor: CommandGrid over the preview's element commands (and the macros offered to other macros).</summary>
    private void EditCommandButton(object sender, EventArgs e)
    {
        SVCommandButton button = sender as SVCommandButton;
        // Editing needs the preview's element list, so without a preview nothing opens.
        if (button == null || _previewWindow == null)
            return;
        // Invoke blocks until the preview's own dispatcher returns its element command list; macro
        // entries are appended to that list below.
        List<CommandList> commands = _previewWindow.Dispatcher.Invoke(() => _previewWindow.GetCommandList());
        foreach (object child in buttonsPanel.Children)
        {
            // Each macro-visible button, the edited one included, is offered as a pseudo element
            // named with the macro suffix and carrying only start and stop commands.
            // button_OnCommand strips that suffix again when such a command runs.
            if (child is SVCommandButton macro && macro.MacroVisibility)
            {
                commands.Add(new CommandList { ElementName = macro.Text + ml.ml_string(605, " (MACRO)"), MacroVisibility = true, Commands = { CommandIndex.StartMacroCommand, CommandIndex.StopMacroCommand } });
            }
        }
        // The grid opens with the button's current shortcut and flags.
        CommandGrid grid = new() { Owner = Application.Current.MainWindow, ShortCut = button.ShortCut, SendToOtherInstances = button.SendToOtherInstances, MacroVisibility = button.MacroVisibility };
        // The button's command list is handed to the grid together with the offered element and
        // macro commands.
        grid.SetListCommandEvent(button.ListCommandEvent, commands);
        // Only on OK are the shortcut and flags copied back; the change event then rebuilds the
        // speech grammar.
        if (grid.ShowDialog() == true)
        {
            button.ShortCut = grid.ShortCut;
            button.SendToOtherInstances = grid.SendToOtherInstances;
            button.MacroVisibility = grid.MacroVisibility;
            OnCommandCountChanged(this);
        }
    }

    /// <summary>
    /// Null when no recognizer could be created; later uses run only through the
    /// CommandCountChanged hook, which is added only after a successful setup.
    /// </summary>
    private SpeechRecognitionEngine speech;
    /// <summary>
    /// Guards RecognizeAsync so continuous recognition starts only once.
    /// </summary>
    private bool speechStarted;
    /// <summary>
    /// Non-null while a confirmation box is open; further recognitions are dropped until it closes.
    /// </summary>
    private MacroBox macroBox;

    /// <summary>Voice macros: listens for the spoken shortcuts (GetGrammar); nothing happens where no recognizer is installed.</summary>
    private void StartSpeech()
    {
        try
        {
            // Creating the engine or attaching the default audio device can throw; the catch
            // leaves speech null and skips the grammar hook.
            speech = new SpeechRecognitionEngine();
            speech.SetInputToDefaultAudioDevice();
            speech.SpeechRecognized += Speech_Recognized;
            // The grammar is rebuilt after each count change, which the add, remove, load and edit
            // paths all raise.
            CommandCountChanged += (s, e) => LoadSpeechGrammar();
        }
        catch { speech = null; }
    }

    private void LoadSpeechGrammar()
    {
        try
        {
            List<string> words = GetGrammar();
            // Old phrases are dropped first. With no phrases the method returns with no grammar
            // loaded, and a running recognition continues with nothing to match.
            speech.UnloadAllGrammars();
            if (words.Count == 0)
                return;
            // Distinct removes repeated phrases, since several buttons may share one shortcut.
            speech.LoadGrammar(new Grammar(new GrammarBuilder(new Choices(words.Distinct().ToArray()))));
            // Multiple mode keeps recognizing after each result, so the start is needed only once.
            if (!speechStarted)
                speech.RecognizeAsync(RecognizeMode.Multiple);
            speechStarted = true;
        }
        catch { }
    }

    private void Speech_Recognized(object sender, SpeechRecognizedEventArgs e)
    {
        // The recognized text is copied before the work moves to this control's dispatcher, where
        // the box is shown and the macro runs.
        string word = e.Result.Text;
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // Only one confirmation box at a time; phrases heard while it is open are ignored.
            if (macroBox != null)
                return;
            // The phrase is mapped back to a macro with SVCommandButton.CheckSpeech and shown for
            // confirmation; only a positive Result runs ExecuteShortcut with the box's Macro.
            macroBox = new MacroBox(SVCommandButton.CheckSpeech(word), word) { Owner = Application.Current.MainWindow };
            macroBox.ShowDialog();
            if (macroBox.Result)
                ExecuteShortcut(macroBox.Macro);
            // Cleared after the modal box closes, so the next recognized phrase can open a new
            // one.
            macroBox = null;
        }));
    }
}
