/*
 * A scrolling text control that keeps its DataText and an editable TextBox from its template in
 * step in both directions. SetEvents must run first; it finds the TextBox and hooks typing and
 * Enter. Typing restarts a one-second one-shot timer, and the text is copied into DataText when
 * that timer fires or when Enter is pressed. In the other direction, a DataText change raised
 * through PropertyChanged is written back into the box. The copying runs on the box's dispatcher.
 * Dispose stops the timer and unhooks handlers on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using PriroNex.BaseClass;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Windows.Input;
using System.Windows;
using System.Web;
using System.Threading;
using SkiaSharp;

namespace PriroNex
{
    public class SVText : SVScrollingControl
    {
        private TextBox textBox;
        /// <summary>
        /// One-shot debounce timer for committing typed text; it is stopped and rearmed only
        /// through Change.
        /// </summary>
        private Timer waitConfirm;
        SVTextProperty property;
        private Button refreshButton;
        private bool disposed = false;
        private bool firstTime = true;

        public SVText()
            : base()
        {
            Title = MultiLang.ml.ml_string(261, "Text");

            // Built without a due time, so it stays idle until textBox_TextChanged arms it.
            waitConfirm = new Timer(WaitConfirmCallback);

            // Listens to its own PropertyChanged so that a DataText set from code or a command
            // reaches the TextBox.
            ThreadedWeakEventManager.AddHandler<SVText, PropertyChangedEventArgs>(this, this, "PropertyChanged", SVText_PropertyChanged);
        }

        public override void SetScrollingRate(double scrollingRate)
        {
            if (firstTime)
            {
                firstTime = false;
            }

            base.SetScrollingRate(scrollingRate);
        }

        private void SVText_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DataText")
            {
                if (textBox != null)
                {
                    // The event may come from any thread, so the box is touched only through its
                    // dispatcher. The equality check avoids a needless Text write, which would
                    // raise TextChanged again.
                    textBox.Dispatcher.BeginInvoke(new Action(delegate
                                {
                                    if (DataText != textBox.Text)
                                    {
                                        textBox.Text = DataText;
                                    }
                                }
                            ), System.Windows.Threading.DispatcherPriority.Normal);
                }
            }
        }

        private void WaitConfirmCallback(object o)
        {
            // Copies the fields to locals because Dispose on another thread may null them while
            // this callback runs.
            var timer = waitConfirm;
            var box = textBox;
            if (disposed || timer == null || box == null)
                return;
            if (!timer.Change(Timeout.Infinite, Timeout.Infinite))
                return;

            // The box text can only be read on its UI thread. disposed is checked again because
            // Dispose may run between queuing and execution.
            box.Dispatcher.BeginInvoke(new Action(delegate
                        {
                            if (!disposed && DataText != box.Text)
                            {
                                DataText = box.Text;
                            }
                        }
                    ), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Left empty and wired to the refresh button's Click in SetEvents; derived controls
        /// override it to react.
        /// </summary>
        public virtual void Update(object sender, EventArgs e)
        {

        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(" "), MergableProperty(false), Bindable(true)]
        public override string DataText
        {
            get
            {
                return base.DataText;
            }
            set
            {
                base.DataText = value;
            }
        }

        public override System.Windows.HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVTextItemTemplate");
        }

        public override object GetProperty()
        {
            // Created once and cached; the same instance is disposed in Dispose.
            if (property == null)
            {
                property = new SVTextProperty(this);
            }

            return property;
        }

        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            // With no presenter, nothing is hooked and the base SetEvents is not called.
            if (contentPresenter == null)
            {
                return;
            }

            object objTextBox = contentPresenter.ContentTemplate.FindName("TextBox", contentPresenter);
            if (objTextBox != null)
            {
                textBox = objTextBox as TextBox;
                // The box is filled before the TextChanged handler is attached, so this first fill
                // does not arm the timer.
                textBox.Text = DataText;
                ThreadedWeakEventManager.AddHandler<TextBox, TextChangedEventArgs>(this, textBox, "TextChanged", textBox_TextChanged);
                ThreadedWeakEventManager.AddHandler<TextBox, KeyEventArgs>(this, textBox, "KeyDown", textBox_KeyDown);
            }

            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);

            refreshButton = GenericFunctions.FindVisualChild<Button>(contentPresenter, "RefreshButton");
            if (refreshButton != null)
            {
                ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, refreshButton, "Click", Update);
            }
        }

        public override void UpdateTree()
        {
            if (disposed)
                return;

            base.UpdateTree();

            DependencyObject p = null;
            p = this;
            // Walks the whole SVParent chain and registers with every SVPanel ancestor, not only
            // the nearest one. For example, text inside panel A, which sits in panel B, is added
            // to both grids.
            while (p != null)
            {
                if (p is SVPanel)
                {
                    (p as SVPanel).AddControlToGrid(this, labelItemName, textBox, new List<Button>() { buttonStartScrolling, buttonStopScrolling });
                }
                p = (p as SVUserControl).SVParent;
            }
        }

        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);
            commands.Add(CommandIndex.SVText_InsertText);
            commands.Add(CommandIndex.SVText_UsePreviousText);
        }


        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            // The base class handles the command first; true from it ends processing here.
            if (!base.ExecuteCommand(command, value))
            {
                switch (command)
                {
                    case CommandIndex.SVText_InsertText:
                        {
                            if (value != null)
                            {
                                DataText = value;
                            }
                        }
                        // InsertText reports handled even when value is null and nothing changes;
                        // any other command returns false.
                        return true;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter cancels the pending debounce and commits the text at once instead of
                // waiting the second.
                waitConfirm.Change(Timeout.Infinite, Timeout.Infinite);

                textBox.Dispatcher.BeginInvoke(new Action(delegate
                            {
                                if (DataText != textBox.Text)
                                {
                                    DataText = textBox.Text;
                                }
                            }
                         ), System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (disposed)
            {
                return;
            }

            // No timer is armed when the box already matches DataText, such as after the
            // PropertyChanged handler wrote it.
            if (DataText != textBox.Text)
            {
                waitConfirm.Change(Timeout.Infinite, Timeout.Infinite);

                // Rearms a single 1000 ms shot with no period, so every keystroke pushes the
                // commit back. Typing "abc" with 300 ms gaps commits once, one second after the
                // "c".
                waitConfirm.Change(1000, Timeout.Infinite);
            }
        }


        protected override void SetDimension()
        {
            // Font and index recalculation is skipped while a transition is running.
            if (!inTransition)
            {
                CalculateFontSize();
                SetIndices();
            }
        }

        protected override void SetResizeFontOnString()
        {
            CalculateFontSize();
            CheckUpdateLayer();
        }

        public override void Dispose()
        {
            if (disposed)
                return;

            // Set first so that timer callbacks and queued dispatcher actions that check it do
            // nothing from here on.
            disposed = true;

            if (waitConfirm != null)
            {
                waitConfirm.Change(Timeout.Infinite, Timeout.Infinite);
                waitConfirm.Dispose();
                waitConfirm = null;
            }
            ThreadedWeakEventManager.RemoveHandler<SVText, PropertyChangedEventArgs>(this, this, "PropertyChanged", SVText_PropertyChanged);

            if (_treeViewItem != null)
            {
                // The handlers are removed on the tree item's dispatcher because the box and
                // button belong to the UI thread. textBox and refreshButton are nulled only when
                // this queued action runs, not before Dispose returns.
                _treeViewItem.Dispatcher.BeginInvoke(new Action(delegate
                        {
                            if (textBox != null)
                            {
                                ThreadedWeakEventManager.RemoveHandler<TextBox, TextChangedEventArgs>(this, textBox, "TextChanged", textBox_TextChanged);
                                ThreadedWeakEventManager.RemoveHandler<TextBox, KeyEventArgs>(this, textBox, "KeyDown", textBox_KeyDown);
                            }

                            if (refreshButton != null)
                            {
                                ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, refreshButton, "Click", Update);
                            }

                            textBox = null;
                            refreshButton = null;
                        }
                    ));
            }

            if (property != null)
            {
                property.Dispose();
            }
            property = null;

            base.Dispose();
        }
    }
}
