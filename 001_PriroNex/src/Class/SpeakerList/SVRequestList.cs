/*
 * Lets the user type request numbers, sends each one to a server through the shared client socket,
 * and keeps the ones the server confirms. Typing into the bound text box stores the text in
 * numbersToSet and restarts a 2 second one-shot timer. When that timer fires, when Return is
 * pressed or when the control is shown, the text is committed to DataText. A DataText change syncs
 * the text box and, unless the control is hidden, runs SetNumbers, which parses the text on a
 * worker thread, calls SendRequest for each entry and rebuilds numbers, manches and ItemCount on
 * the UI thread.
 */
using PriroNex.BaseClass;
using PriroNex.Class;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
 
namespace PriroNex
{
    public class SVRequestList : SVList
    {
        /// <summary>
        /// Text typed by the user but not yet committed to DataText; the timer callback, the Return
        /// key and SetShow copy it over.
        /// </summary>
        private string numbersToSet = string.Empty;
        /// <summary>
        /// One-shot debounce timer, created without a due time so it stays idle until the first
        /// TextChanged arms it.
        /// </summary>
        private System.Threading.Timer waitConfirm;
        /// <summary>
        /// Set by the collection handler when the awaited number shows up in RequestList;
        /// SendRequest resets it before each send and waits on it.
        /// </summary>
        private System.Threading.ManualResetEvent response = new System.Threading.ManualResetEvent(false);

        private TextBox textBox;
        private SVRequestListProperty property;

        private System.Windows.Controls.Button refreshButton;
        private bool disposed = false;

        /// <summary>
        /// The number SendRequest is currently waiting for; the collection handler compares element
        /// numbers against it as a string.
        /// </summary>
        private int numberToWait;
        private int mancheToWait;

        /// <summary>
        /// Guards the DataText commit and the whole parse-and-request pass, so a commit can't
        /// change the text while SetNumbers is reading it.
        /// </summary>
        object lckObj = new object();

        public SVRequestList()
            : base()
        {
            Title = MultiLang.ml.ml_string(331, "Request List");

            // Inizializza il timer
            waitConfirm = new System.Threading.Timer(WaitConfirmCallback);

            // Iscriviti all'evento PropertyChanged della classe corrente
            ThreadedWeakEventManager.AddHandler<SVRequestList, PropertyChangedEventArgs>(this, this, "PropertyChanged", SVRequestList_PropertyChanged);
            // Confirmation comes from this shared collection: each change is checked for the
            // number that SendRequest is waiting on.
            ThreadedWeakEventManager.AddHandler<CaptionElements, NotifyCollectionChangedEventArgs>(this, (CaptionElements)App.ResourceData["RequestList"], "CollectionChanged", SVRequestList_CollectionChanged);

        }

        void SVRequestList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Controlla se la proprietà modificata è DataText
            if (e.PropertyName == "DataText")
            {
                if (textBox != null)
                {
                    // Posted to the text box's dispatcher because DataText may be set from the
                    // timer thread.
                    textBox.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (disposed) return;

                        // Trimmed comparison avoids rewriting an equal text, which would raise
                        // TextChanged and reset the caret for no reason.
                        if (DataText.Trim() != textBox.Text.Trim())
                            textBox.Text = DataText.Trim();
                    }), null);
                }

                // A hidden control keeps the new text but does not send requests until it is
                // refreshed or shown.
                if (_visibilityState != BaseClass.SVUserControl.VisibilityState.Hidden)
                    SetNumbers(false, TimeSpan.Zero, GetTime());
            }
        }

        private void WaitConfirmCallback(object o)
        {
            // Copied to a local because Dispose can set the field to null between the check and
            // the use.
            var timer = waitConfirm;
            if (disposed || timer == null)
                return;
            // Stops the timer first; if that fails the callback gives up without committing.
            if (!timer.Change(Timeout.Infinite, Timeout.Infinite))
                return;
            lock (lckObj)
            {
                if (DataText.Trim() != numbersToSet.Trim())
                    DataText = numbersToSet.Trim();
            }
        }

        /// <summary>
        /// Entry point for a refresh; show selects whether base.SetShow runs with delay and
        /// showTime after the list is rebuilt.
        /// </summary>
        void SetNumbers(bool show, TimeSpan delay, TimeSpan showTime)
        {
            SetNumbersFun(show, delay, showTime);
        }

        void SetNumbersFun(bool show, TimeSpan delay, TimeSpan showTime)
        {
            if (disposed) return;

            // A dedicated thread is required because SendRequest can block for up to 2 seconds per
            // number. Its confirmation arrives through a Dispatcher.BeginInvoke, so waiting on the
            // UI thread would always time out.
            new System.Threading.Thread(() =>
            {
                if (disposed) return;

                System.Threading.Thread.CurrentThread.Name = "SetNumbersFun";

                lock (lckObj)
                {
                    // Empty text clears the panels and resets ItemCount straight away; no requests
                    // are sent in that case.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (DataText.Trim() == string.Empty)
                        {
                            ClearAllPanels();

                            if (show)
                                base.SetShow(delay, showTime);

                            ItemCount = 0;
                        }
                    }), null);

                    // Example: "12.3, 7 x" splits into "12.3", "", "7" and "x". The empty token
                    // and "x" fail the number parse and are skipped. "12.3" yields number 12 with
                    // manche 3, and "7" yields number 7 with manche 0.
                    string[] texts = DataText.Split(new char[] { ' ', ',' });

                    // These lists are rebuilt from scratch on each pass, so they hold only the
                    // entries confirmed this time.
                    numbers.Clear();
                    manches.Clear();

                    for (int i = 0; i < texts.Length; i++)
                    {
                        int number, manche;
                        string[] str = texts[i].Split('.');

                        if (int.TryParse(str[0], out number))
                        {
                            if (str.Length > 1)
                            {
                                // A missing or unparsable part after the dot, as in "12.a", falls
                                // back to manche 0.
                                if (!int.TryParse(str[1], out manche))
                                    manche = 0;
                            }
                            else
                                manche = 0;
                            // Requests go out one after another while the lock is held. Only
                            // entries the server confirms within the timeout are kept.
                            if (SendRequest(number, manche))
                            {
                                numbers.Add(number);
                                manches.Add(manche);
                            }

                        }
                    }

                    // Runs after every request has finished. ItemCount is only assigned when it
                    // differs, to avoid a needless change notification.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ClearAllPanels();

                        if (show)
                            base.SetShow(delay, showTime);
                        else
                        {
                            if (ItemCount != numbers.Count)
                                ItemCount = numbers.Count;
                        }
                    }), null);
                }
            }).Start();
        }

        public bool SendRequest(int number, int manche)
        {
            // Zero is never sent and counts as not confirmed.
            if (number == 0)
                return false;

            CClientSocket client = (CClientSocket)App.Current.Resources["ClientSocket"];

            if (client != null && client.Connected)
            {
                // Locking the shared client serialises requests from every list using the same
                // socket, since response and numberToWait hold only one pending request.
                lock (client)
                {
                    // Reset before sending so a signal left over from an earlier request can't
                    // confirm this one.
                    response.Reset();
                    numberToWait = number;
                    mancheToWait = manche;
                    // UI notifications go through a task so this worker thread doesn't block on
                    // Dispatcher.Invoke.
                    Task.Factory.StartNew(new Action(() =>
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    ((MainWindow)Application.Current.MainWindow).SetRequestInfo();
                                }));
                        }));

                    // For number 12 and manche 3 the text is "$STARTXC", a new GUID, then the
                    // fields 12, 3 and 0, each preceded by a separator, and finally five more
                    // separators around four empty fields.
                    client.SendUserText(string.Format("$STARTXC{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}{12}{13}{14}{15}",
                            Guid.NewGuid().ToString(),
                            SEPARATOR_CHAR,
                            number,
                            SEPARATOR_CHAR,
                            manche,
                            SEPARATOR_CHAR,
                            0,
                            SEPARATOR_CHAR,
                            string.Empty,
                            SEPARATOR_CHAR,
                            string.Empty,
                            SEPARATOR_CHAR,
                            string.Empty,
                            SEPARATOR_CHAR,
                            string.Empty,
                            SEPARATOR_CHAR));

                    // Blocks for up to 2000 ms; false means no matching element appeared in
                    // RequestList within that time.
                    bool isOk = response.WaitOne(2000);

                    Task.Factory.StartNew(new Action(() =>
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                ((MainWindow)Application.Current.MainWindow).SetRequestResult(isOk);
                                }));
                        }));

                    return isOk;
                }
            }

            else
            {
                // With no connected client the main window is still told the request failed.
                Task.Factory.StartNew(new Action(() =>
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        ((MainWindow)Application.Current.MainWindow).SetRequestResult(false);
                                    }));
                            }));
                return false;
            }
        }

        void SVRequestList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The check runs on the dispatcher, and any exception, such as the collection changing
            // during the scan, is swallowed.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (App.Closing) return;

                try
                {
                    CaptionElements captionElements = (CaptionElements)App.ResourceData["RequestList"];

                    lock (captionElements)
                        if (captionElements.Where(x => x.Number == numberToWait.ToString()).LastOrDefault() != null)
                        {
                            response.Set();
                        }
              }
                catch { }
            }), null);
        }

        public new void Update(object sender, EventArgs e)
        {
            SetNumbers(false, TimeSpan.Zero, GetTime());
        }

        public new void Update()
        {
            SetNumbers(false, TimeSpan.Zero, GetTime());
        }

        /// <summary>
        /// Pending typed text is committed at once and the timer cancelled, so the list is shown
        /// with what the user last entered.
        /// </summary>
        public override void SetShow(TimeSpan delay, TimeSpan showTime)
        {
            if (IsAlreadyShown()) return;

            waitConfirm.Change(Timeout.Infinite, Timeout.Infinite);
            if (DataText.Trim() != numbersToSet.Trim())
                DataText = numbersToSet.Trim();

            SetNumbers(true, delay, showTime);
        }

        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVRequestListItemTemplate");
        }


        public override object GetProperty()
        {
            if (property == null)
                property = new SVRequestListProperty(this);
            return property;
        }

        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, System.Threading.SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            if (contentPresenter == null)
                return;

            object o;
            // The initial text is set before the handlers are attached, so this assignment doesn't
            // arm the debounce timer.
            if ((o = contentPresenter.ContentTemplate.FindName("TextBox", contentPresenter)) != null)
            {
                textBox = o as TextBox;
                textBox.Text = DataText;

                ThreadedWeakEventManager.AddHandler<TextBox, TextChangedEventArgs>(this, textBox, "TextChanged", textBox_TextChanged);
                ThreadedWeakEventManager.AddHandler<TextBox, System.Windows.Input.KeyEventArgs>(this, textBox, "KeyDown", textBox_KeyDown);
            }
            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);

            refreshButton = GenericFunctions.FindVisualChild<System.Windows.Controls.Button>(contentPresenter, "RefreshButton");
            // A refresh-button click reuses Update(object, EventArgs) and resends every number in
            // DataText.
            ThreadedWeakEventManager.AddHandler<System.Windows.Controls.Button, EventArgs>(this, refreshButton, "Click", Update);
        }

        public override void UpdateTree()
        {
            if (disposed) return;

            base.UpdateTree();

            DependencyObject parent = null;
            parent = this;
            // Walks up the SVParent chain and registers the label, text box and buttons with every
            // SVPanel ancestor, not just the nearest.
            while ((parent = (parent as SVUserControl).SVParent) != null)
            {
                if (parent is SVPanel)
                    (parent as SVPanel).AddControlToGrid(this, labelItemName, textBox, new System.Collections.Generic.List<Button> { refreshButton, buttonClear, buttonNextPage });
            }
        }

        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);

            commands.Add(CommandIndex.SVRequestList_Update);
            commands.Add(CommandIndex.SVRequestList_InsertNumber);
            commands.Add(CommandIndex.SVRequestList_UsePreviousNumber);
        }

        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            // The base class gets the first chance; if it handles the command, true is returned at
            // once.
            if (!base.ExecuteCommand(command, value))
            {
                if (command == CommandIndex.SVRequestList_Update)
                {
                    Update();
                    return true;
                }
                if (command == CommandIndex.SVRequestList_InsertNumber)
                {
                    if (value != null)
                        if (DataText != value.Trim())
                            DataText = numbersToSet = value.Trim();
                    return true;
                }
            }
            else
                return true;
            // Returned for any command that neither the base class nor the two branches above
            // handled.
            return false;
        }

        void textBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return commits the typed text immediately instead of waiting for the timer.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                waitConfirm.Change(Timeout.Infinite, Timeout.Infinite);
                lock (lckObj)
                {
                    if (DataText.Trim() != numbersToSet.Trim())
                        DataText = numbersToSet.Trim();
                }
            }
        }

        void textBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (disposed) return;

            // Text equal to DataText, for example after the property handler synced it, does not
            // arm the timer.
            if (DataText.Trim() != textBox.Text.Trim())
            {
                waitConfirm.Change(Timeout.Infinite, Timeout.Infinite);
                // Restarts the 2 second countdown on each keystroke, so the commit happens only
                // after typing pauses.
                waitConfirm.Change(2000, Timeout.Infinite);
                numbersToSet = textBox.Text.Trim();
            }
        }

        public override void StopTimers()
        {
            waitConfirm.Change(Timeout.Infinite, Timeout.Infinite);
            base.StopTimers();
        }

        public override void Dispose()
        {
            if (disposed) return;

            // Set first so pending thread starts, timer callbacks and dispatcher actions see it
            // and return early.
            disposed = true;

            if (waitConfirm != null)
            {
                waitConfirm.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                waitConfirm.Dispose();
                waitConfirm = null;
            }

            // The shared collection is only unsubscribed while the application is still running
            // and the resource exists.
            if (!App.Closing && ((CaptionElements)App.ResourceData["RequestList"]) != null)
                ThreadedWeakEventManager.RemoveHandler<CaptionElements, NotifyCollectionChangedEventArgs>(this, (CaptionElements)App.ResourceData["RequestList"], "CollectionChanged", SVRequestList_CollectionChanged);

            ThreadedWeakEventManager.RemoveHandler<SVRequestList, PropertyChangedEventArgs>(this, this, "PropertyChanged", SVRequestList_PropertyChanged);

            if (_treeViewItem != null)
                _treeViewItem.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<TextBox, TextChangedEventArgs>(this, textBox, "TextChanged", textBox_TextChanged);
                    ThreadedWeakEventManager.RemoveHandler<TextBox, System.Windows.Input.KeyEventArgs>(this, textBox, "KeyDown", textBox_KeyDown);
                    ThreadedWeakEventManager.RemoveHandler<System.Windows.Controls.Button, EventArgs>(this, refreshButton, "Click", Update);

                    textBox = null;
                    refreshButton = null;
                }));

            if (property != null)
                property.Dispose();
            property = null;

            base.Dispose();
        }
    }
}
