/*
 * Implements a WPF button that runs a configured list of commands against one play or preview
 * window, or against all of them at once. A left click goes through OnMouseDown to ExecuteCommand,
 * which either forwards the caption to other running instances and starts a run, or stops a run
 * already in progress. StartExecution copies the configured commands, prompts for any numbers,
 * text or values they need, sends immediate commands through OnCommand on the dispatcher, and
 * hands delayed or repeating ones to a one-shot timer per window. TimerCallback fires the commands
 * that are due, shifts the others, and re-arms the same timer until nothing is left, while the
 * button background shows whether a run is active. The static helpers map macro enum values to the
 * key or word text used for captions and shortcut matching, and back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PriroNex
{
    /// <summary>
    /// Button whose state is kept separately for each WindowType, in parallel lists indexed by the
    /// enum's integer value, so one button can run independently in several windows at the same
    /// time.
    /// </summary>
    [Serializable]
    public class SVCommandButton : Button
    {
        /// <summary>
        /// Signature of OnCommand; the object arrays built in StartExecution and TimerCallback hold
        /// the arguments in this same order: control name, command, window type, value.
        /// </summary>
        public delegate void CommandDelegate(string controlName, CommandIndex command, WindowType windowType, string value);
        /// <summary>
        /// Backing dependency property for ListCommandEvent, the configured template commands that
        /// each run copies before it touches them.
        /// </summary>
        public static DependencyProperty ListCommandEventProperty = DependencyProperty.Register("ListCommandEvent", typeof(List<CommandEvent>), typeof(SVCommandButton));

        /// <summary>
        /// When set, this brush replaces the DeactiveItemBackground resource whenever a run ends or
        /// the button is found idle; the constructor still starts with the resource brush.
        /// </summary>
        private Brush _forcedBackground;
        public System.Windows.Media.Brush ForcedBackground { get => _forcedBackground; set => _forcedBackground = value; }
        private Brush _forcedBorder;
        public System.Windows.Media.Brush ForcedBorder { get => _forcedBorder; set => _forcedBorder = value; }

        /// <summary>
        /// One flag per WindowType, true while a run with delayed or repeating commands is active
        /// in that window; ExecuteCommand uses it to choose between starting and stopping.
        /// </summary>
        private List<bool> inExecution = new List<bool>();
        /// <summary>
        /// One timer slot per WindowType, null until the first delayed run in that window creates
        /// it.
        /// </summary>
        private List<System.Threading.Timer> listTimer = new List<System.Threading.Timer>();
        /// <summary>
        /// These accessors index by the enum value, so they rely on WindowType values running from
        /// 0 up to the number of names, which is how the constructor sizes every list.
        /// </summary>
        public Timer GetTimer(WindowType windowType) { return listTimer[(int)windowType]; }
        public Timer SetTimer(WindowType windowType, Timer timer) { return listTimer[(int)windowType] = timer; }
        public bool GetInExecution(WindowType windowType) { return inExecution[(int)windowType]; }
        private bool SetInExecution(WindowType windowType, bool value) { return inExecution[(int)windowType] = value; }
        private List<CommandEvent> GetListCommandEvent(WindowType windowType) { return listCommandEvent[(int)windowType]; }
        /// <summary>
        /// Per-window working copies of the timed commands; the inner list is passed as timer state
        /// and is rewritten by TimerCallback, which is why StartExecution clears it only after
        /// stopping the timer.
        /// </summary>
        private List<List<CommandEvent>> listCommandEvent = new List<List<CommandEvent>>();
        /// <summary>
        /// Written while copying commands, once per timed or immediate command, so it ends holding
        /// the value for the last such command in the run.
        /// </summary>
        private List<bool> repetition = new List<bool>();
        private bool GetRepetition(WindowType windowType) { return repetition[(int)windowType]; }
        private bool SetRepetition(WindowType windowType, bool value) { return repetition[(int)windowType] = value; }
        /// <summary>
        /// Guards creating, re-arming and stopping timers, since StartExecution and StopExecution
        /// run on the UI thread while TimerCallback runs on a thread-pool thread.
        /// </summary>
        private object lockTimer = new object();

        /// <summary>
        /// Raised through the dispatcher for each command that is due; when it has no handler,
        /// immediate commands are not even queued.
        /// </summary>
        public event CommandDelegate OnCommand;
        public List<CommandEvent> ListCommandEvent { get => (List<CommandEvent>)GetValue(ListCommandEventProperty); set => SetValue(ListCommandEventProperty, value); }
        private bool disposed = false;

        /// <summary>
        /// Sizes every per-window list to the number of WindowType names before anything can index
        /// into them.
        /// </summary>
        public SVCommandButton()
        {
            // Counts names rather than values, which gives the same count as long as no two names
            // share a value.
            int lenght = Enum.GetNames(typeof(WindowType)).Length;
            for (int i = 0; i < lenght; i++)
            {
                listCommandEvent.Add(new List<CommandEvent>());
                listTimer.Add(null);
                inExecution.Add(false);
                repetition.Add(false);
            }
            // Gives each button its own empty command list, since the dependency property is
            // registered without a default.
            ListCommandEvent = new List<CommandEvent>();
            // Starts with the idle brush from application resources; a ForcedBackground set later
            // only matters once a run ends.
            Background = (Brush)System.Windows.Application.Current.Resources["DeactiveItemBackground"];
            // Subscribes to Unloaded so that removing the button from the visual tree stops all
            // its timers through Dispose.
            ThreadedWeakEventManager.AddHandler<SVCommandButton, RoutedEventArgs>(this, this, "Unloaded", SVUnloaded);
        }
        private void SVUnloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }
        /// <summary>
        /// Stops every run and detaches the Unloaded handler; the disposed flag makes later calls
        /// do nothing.
        /// </summary>
        public virtual void Dispose()
        {
            // Unloaded can be raised more than once, so the second and later calls return here.
            if (disposed)
                return;
            disposed = true;
            ThreadedWeakEventManager.RemoveHandler<SVCommandButton, RoutedEventArgs>(this, this, "Unloaded", SVUnloaded);
            // Each play window and the preview window is stopped in turn; AllPlayWindows is not
            // stopped, as it only selects the other windows in OnMouseDown.
            StopExecution(WindowType.PlayWindow1);
            StopExecution(WindowType.PlayWindow2);
            StopExecution(WindowType.PlayWindow3);
            StopExecution(WindowType.PlayWindow4);
            StopExecution(WindowType.PlayWindow5);
            StopExecution(WindowType.PlayWindow6);
            StopExecution(WindowType.PlayWindow7);
            StopExecution(WindowType.PlayWindow8);
            StopExecution(WindowType.PlayWindow9);
            StopExecution(WindowType.PlayWindow10);
            StopExecution(WindowType.PreviewWindow);
        }

        /// <summary>
        /// Tests whether a key press matches this button's shortcut by comparing it with the full
        /// text from GetSpeech; for example, a shortcut of CtrlF5 gives "Ctrl + F5", which matches
        /// Key.F5 with only Ctrl held but not with Shift also held.
        /// </summary>
        public bool IsShortCut(Key key, bool isShift, bool isAlt, bool isCtrl)
        {
            // A shortcut with no text, including zero, gives null here, so such a button never
            // matches.
            string speech = GetSpeech((MacroEnum)_shortCut, true);
            if (String.IsNullOrEmpty(speech))
                return false;
            // The separator includes the spaces, so "Shift + Ctrl + F3" splits into Shift, Ctrl
            // and F3.
            string[] split = speech.Split(new string[] { " + " }, StringSplitOptions.RemoveEmptyEntries);
            // Each modifier must match exactly in both directions, so holding an extra modifier
            // that is not part of the shortcut makes the test fail.
            return (isShift == split.Contains("Shift") &&
                    isAlt == split.Contains("Alt") &&
                    isCtrl == split.Contains("Ctrl") &&
                    split.Contains(key.ToString()));
        }

        private int _shortCut;
        private bool _sendToOtherInstances;
        private bool _macroVisibility;

        /// <summary>
        /// Stores the shortcut as the integer value of a MacroEnum and rebuilds the caption so the
        /// shortcut text stays in sync.
        /// </summary>
        public int ShortCut
        {
            get { return _shortCut; }
            set
            {
                _shortCut = value;
                SetContent();
            }
        }
        public bool SendToOtherInstances { get => _sendToOtherInstances; set => _sendToOtherInstances = value; }
        public bool MacroVisibility { get => _macroVisibility; set => _macroVisibility = value; }

        /// <summary>
        /// The caption text; ExecuteCommand also sends this string to other instances, so it has to
        /// be identical across them for a forwarded click to mean the same thing.
        /// </summary>
        private string _text = String.Empty;
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                SetContent();
            }
        }
        /// <summary>
        /// Builds the caption from the text and, when a shortcut is set, its full key text in
        /// brackets; for example, Text "Start" with ShortCut CtrlF5 gives "Start (Ctrl + F5)".
        /// </summary>
        private void SetContent()
        {
            Content = _text + ((_shortCut != 0) ? " (" + GetSpeech((MacroEnum)_shortCut, true) + ")" : String.Empty);
        }
        
        /// <summary>
        /// Only a left press starts or stops anything; the other buttons still reach the base
        /// handler first.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // One list is shared by every window handled in this click, so values the user types
            // for the first window are reused by later windows instead of asking again.
            List<string> list = new List<string>();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // In the all-windows mode each window is toggled on its own through
                // ExecuteCommand, in enum order.
                if (App.WindowType == WindowType.AllPlayWindows)
                {
                    // AllPlayWindows is skipped because it is a selector, not a window with its
                    // own state.
                    foreach (WindowType windowType in (WindowType[])Enum.GetValues(typeof(WindowType)))
                    {
                        if (windowType != WindowType.AllPlayWindows)
                        {
                            // The preview window is always included; holding Alt keeps the click
                            // from being forwarded to other instances.
                            if (windowType == WindowType.PreviewWindow)
                            {
                                // A false result means the user cancelled or entered an invalid
                                // value, so the windows after this one are left untouched.
                                if (!ExecuteCommand(windowType, ref list, !Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)))
                                    return;
                            }
                            else
                            {
                                // Play windows map onto App.PlayWindowList by their offset from
                                // PlayWindow1; for example, PlayWindow3 gives index 2 and runs
                                // only when the list has at least three entries and the third one
                                // is not null.
                                if ((int)windowType - (int)WindowType.PlayWindow1 < App.PlayWindowList.Count)
                                {
                                    if (App.PlayWindowList[(int)windowType - (int)WindowType.PlayWindow1] != null)
                                    {
                                        if (!ExecuteCommand(windowType, ref list, !Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)))
                                            return;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With a single target window the result is not checked and forwarding to
                    // other instances is always allowed.
                    ExecuteCommand(App.WindowType, ref list, true);
                }
            }
        }
        
        /// <summary>
        /// Forwards the caption to other instances if enabled, then toggles the run for the window:
        /// starts it when idle, stops it when active; returns false only when StartExecution was
        /// cancelled.
        /// </summary>
        public bool ExecuteCommand(WindowType windowType, ref List<string> list, bool canSendToOtherInstance = true)
        {
            if (canSendToOtherInstance)
            {
                if (_sendToOtherInstances)
                {
                    // Other instances are found by process name, which includes this process, so
                    // its own handle is filtered out below.
                    Process[] processes = Process.GetProcessesByName("PriroNex");
                    foreach (Process process in processes)
                    {
                        // Compares main window handles to skip the current instance.
                        if (process.MainWindowHandle != new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle)
                        {
                            // Sends the caption text, with this instance's main window handle, to
                            // the other instance's main window.
                            SMS.SendMessageClass.SendMessageWithData(process.MainWindowHandle, _text, new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle);
                        }
                    }
                }
            }

            // Start and stop share one click, so a second click on an active window ends its run.
            if (!GetInExecution(windowType))
            {
                // A null list means nothing is started and the method reports success.
                if (list != null)
                    return StartExecution(windowType, ref list);
            }
            else
            {
                // Stopping here does not run any command; it only suspends the timer and resets
                // the background.
                StopExecution(windowType);
            }
            return true;
        }
        /// <summary>
        /// Repaints the button from the execution flag for a window, on the UI thread, so it can be
        /// called from any thread.
        /// </summary>
        public void CheckButtonState(WindowType windowType)
        {
            // BeginInvoke queues the update, so the background reflects the flag as it is when the
            // dispatcher runs this, not at the call.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (!GetInExecution(windowType))
                {
                    if (_forcedBackground != null)
                    {
                        Background = _forcedBackground;
                        return;
                    }
                    Background = (Brush)System.Windows.Application.Current.Resources["DeactiveItemBackground"];
                }
                else
                {
                    Background = (Brush)System.Windows.Application.Current.Resources["ActiveItemBackground"];
                }
            }));
        }
        /// <summary>
        /// Copies the configured commands for one window, resolves the values they need, dispatches
        /// immediate commands and schedules timed ones; returns false as soon as a prompt is
        /// cancelled or a counter value is not an integer, before anything queued is dispatched or
        /// any timer is created.
        /// </summary>
        private bool StartExecution(WindowType windowType, ref List<string> list)
        {
            // Position of the next value to take from the shared list when values are replayed for
            // a later window.
            int listIndex = 0;
            // Commands to raise through OnCommand once the loop ends, each as control name,
            // command, window type and value; it also serves as the history that "use previous"
            // commands search.
            List<object[]> OnCommandList = new List<object[]>();
            // An empty list means this is the first window of the click, so values are gathered
            // from the user; a non-empty list means they are replayed in order.
            bool reuseMode = (list.Count == 0);
            // Any earlier run in this window is stopped before its working list is cleared, so its
            // timer does not fire on the new list.
            StopExecution(windowType);
            GetListCommandEvent(windowType).Clear();
            // Each command is copied so that changing its value, command or start time during the
            // run never touches the configured template.
            foreach (CommandEvent obj in ListCommandEvent)
            {
                CommandEvent commandEvent = new CommandEvent();
                commandEvent.Command = obj.Command;
                commandEvent.ControlName = obj.ControlName;
                commandEvent.LastValue = obj.LastValue;
                commandEvent.RepetitionTime = obj.RepetitionTime;
                commandEvent.StartTime = obj.StartTime;
                commandEvent.WindowType = windowType;
                // Number commands: a "use previous" command takes the value of the most recent
                // matching insert from the same kind of control, otherwise the user is asked.
                if (commandEvent.Command == CommandIndex.SVRequestList_InsertNumber ||
                    commandEvent.Command == CommandIndex.SVDBPanel_InsertNumber ||
                    commandEvent.Command == CommandIndex.SVRequestList_UsePreviousNumber ||
                    commandEvent.Command == CommandIndex.SVDBPanel_UsePreviousNumber)
                {
                    bool handledByReuse = false;
                    // Reuse lookups only happen while gathering; in replay mode the recorded value
                    // already sits at the right position in the list.
                    if (reuseMode)
                    {
                        if (commandEvent.Command == CommandIndex.SVRequestList_UsePreviousNumber || 
                            commandEvent.Command == CommandIndex.SVDBPanel_UsePreviousNumber)
                        {
                            if (OnCommandList.Count > 0)
                            {
                                // The search runs backwards so the most recent matching insert
                                // wins; for example, with two earlier inserts of 5 and 7, a
                                // following "use previous" takes 7.
                                for (int i = OnCommandList.Count - 1; i >= 0; i--)
                                {
                                    var prevObj = OnCommandList[i];
                                    if (prevObj.Length >= 4)
                                    {
                                        if ((commandEvent.Command == CommandIndex.SVRequestList_UsePreviousNumber && (CommandIndex)prevObj[1] == CommandIndex.SVRequestList_InsertNumber) ||
                                            (commandEvent.Command == CommandIndex.SVDBPanel_UsePreviousNumber && (CommandIndex)prevObj[1] == CommandIndex.SVDBPanel_InsertNumber))
                                        {
                                            // The earlier value is copied and the command becomes
                                            // a plain insert, so the handler receives an ordinary
                                            // insert with that value.
                                            commandEvent.LastValue = (string)prevObj[3];
                                            if (commandEvent.Command == CommandIndex.SVRequestList_UsePreviousNumber)
                                            {
                                                commandEvent.Command = CommandIndex.SVRequestList_InsertNumber;
                                            }
                                            else if (commandEvent.Command == CommandIndex.SVDBPanel_UsePreviousNumber)
                                            {
                                                commandEvent.Command = CommandIndex.SVDBPanel_InsertNumber;
                                            }
                                            // The resolved value is both queued and appended to
                                            // the list, keeping list positions aligned with these
                                            // commands for the later windows of the same click.
                                            OnCommandList.Add(new object[] { commandEvent.ControlName, commandEvent.Command, windowType, commandEvent.LastValue });
                                            list.Add(commandEvent.LastValue);
                                            handledByReuse = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Reached for inserts, and for "use previous" commands with no earlier match
                    // or when values are replayed.
                    if (!handledByReuse)
                    {
                        // The user is asked when gathering, or when replaying but the list has run
                        // out of values.
                        if (reuseMode || list.Count < listIndex + 1)
                        {
                            // The dialog is prefilled with the last value from the template
                            // command and owned by the main window.
                            var inputBox = new InputBox(commandEvent.ControlName, MultiLang.ml.ml_string(393, "Insert valid numbers"), commandEvent.LastValue) { Owner = System.Windows.Application.Current.MainWindow };
                            if (inputBox.ShowDialog().Value == true)
                            {
                                commandEvent.LastValue = inputBox.Text;
                                OnCommandList.Add(new object[] { commandEvent.ControlName, commandEvent.Command, windowType, commandEvent.LastValue });
                            }
                            else
                            {
                                // Cancelling aborts the whole run; queued commands are not
                                // dispatched.
                                return false;
                            }
                            // The typed value is recorded even if it is empty, so later windows
                            // find the same positions.
                            list.Add(inputBox.Text);
                        }
                        else
                        {
                            // Replay takes the next recorded value and turns a "use previous"
                            // command into an insert, as it was resolved for the first window.
                            commandEvent.LastValue = list[listIndex];
                            if (commandEvent.Command == CommandIndex.SVRequestList_UsePreviousNumber)
                            {
                                commandEvent.Command = CommandIndex.SVRequestList_InsertNumber;
                            }
                            else if (commandEvent.Command == CommandIndex.SVDBPanel_UsePreviousNumber)
                            {
                                commandEvent.Command = CommandIndex.SVDBPanel_InsertNumber;
                            }
                            // An empty recorded value still uses up its position but sends no
                            // command.
                            if (!String.IsNullOrEmpty(list[listIndex]))
                            {
                                OnCommandList.Add(new object[] { commandEvent.ControlName, commandEvent.Command, windowType, commandEvent.LastValue });
                            }
                            // Advanced for every replayed value, empty or not, so later commands
                            // stay aligned with what was recorded.
                            listIndex++;
                        }
                    }
                }
                else if (commandEvent.Command == CommandIndex.SVText_InsertText || commandEvent.Command == CommandIndex.SVText_UsePreviousText)
                {
					bool handledByReuse = false;
                    // Text commands follow the same gather and replay rules as numbers, with only
                    // SVText_InsertText as a source for a "use previous" text.
                    if (reuseMode && commandEvent.Command == CommandIndex.SVText_UsePreviousText && OnCommandList.Count > 0)
                    {
                        for (int i = OnCommandList.Count - 1; i >= 0; i--)
                        {
                            var prevObj = OnCommandList[i];
                            if (prevObj.Length >= 4 && (CommandIndex)prevObj[1] == CommandIndex.SVText_InsertText)
                            {
                                commandEvent.LastValue = (string)prevObj[3];
                                commandEvent.Command = CommandIndex.SVText_InsertText;
                                OnCommandList.Add(new object[] { commandEvent.ControlName, commandEvent.Command, windowType, commandEvent.LastValue });
                                list.Add(commandEvent.LastValue);
                                handledByReuse = true;
                                break;
                            }
                        }
                    }
                    if (!handledByReuse)
                    {
                        if (reuseMode || list.Count < listIndex + 1)
                        {
                            var inputBox = new InputBox(commandEvent.ControlName, MultiLang.ml.ml_string(392, "Insert a valid text"), commandEvent.LastValue) { Owner = System.Windows.Application.Current.MainWindow };
                            if (inputBox.ShowDialog().Value == true)
                            {
                                commandEvent.LastValue = inputBox.Text;
                                OnCommandList.Add(new object[] { commandEvent.ControlName, commandEvent.Command, windowType, commandEvent.LastValue });
                            }
                            else
                            {
                                return false;
                            }
                            list.Add(inputBox.Text);
                        }
                        else
                        {
                            commandEvent.LastValue = list[listIndex];
                            if(commandEvent.Command == CommandIndex.SVText_UsePreviousText)
                            {
                                commandEvent.Command = CommandIndex.SVText_InsertText;
                            }
                            if (!String.IsNullOrEmpty(list[listIndex]))
                            {
                                OnCommandList.Add(new object[] { commandEvent.ControlName, commandEvent.Command, windowType, commandEvent.LastValue });
                            }
                            listIndex++;
                        }
                    }
                }
                else if (commandEvent.Command == CommandIndex.SVCounter_InsertValue || commandEvent.Command == CommandIndex.SVCounter_UsePreviousValue ||
                         commandEvent.Command == CommandIndex.SVDataControl_SetRankRow || commandEvent.Command == CommandIndex.SVDataControl_UsePreviousRankRow)
                {
                    // Counter values and data rank rows follow the same rules, each "use previous"
                    // kind matching only its own insert kind, and typed values must parse as
                    // integers.
                    bool handledByReuse = false;
                    if (reuseMode)
                    {
                        if (commandEvent.Command == CommandIndex.SVCounter_UsePreviousValue ||
                            commandEvent.Command == CommandIndex.SVDataControl_UsePreviousRankRow)
                        {
                            if (OnCommandList.Count > 0)
                            {
                                for (int i = OnCommandList.Count - 1; i >= 0; i--)
                                {
                                    var prevObj = OnCommandList[i];
                                    if (prevObj.Length >= 4)
                                    {
                                        if ((commandEvent.Command == CommandIndex.SVCounter_UsePreviousValue && (CommandIndex)prevObj[1] == CommandIndex.SVCounter_InsertValue) ||
                                            (commandEvent.Command == CommandIndex.SVDataControl_UsePreviousRankRow && (CommandIndex)prevObj[1] == CommandIndex.SVDataControl_SetRankRow))
                                        {
                                            commandEvent.LastValue = (string)prevObj[3];
                                            if (commandEvent.Command == CommandIndex.SVCounter_UsePreviousValue)
                                            {
                                                commandEvent.Command = CommandIndex.SVCounter_InsertValue;
                                            }
                                            else if (commandEvent.Command == CommandIndex.SVDataControl_UsePreviousRankRow)
                                            {
                                                commandEvent.Command = CommandIndex.SVDataControl_SetRankRow;
                                            }
                                            OnCommandList.Add(new object[] { commandEvent.ControlName, commandEvent.Command, windowType, commandEvent.LastValue });
                                            list.Add(commandEvent.LastValue);
                                            handledByReuse = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (!handledByReuse)
                    {
                        if (reuseMode || list.Count < listIndex + 1)
                        {
                            var inputBox = new InputBox(commandEvent.ControlName, MultiLang.ml.ml_string(391, "Insert a valid value"), commandEvent.LastValue) { Owner = System.Windows.Application.Current.MainWindow };
                            if (inputBox.ShowDialog().Value == true)
                            {
                                // Only integers are accepted, for example "12" or "-3"; anything
                                // else shows a message and aborts the run.
                                if (int.TryParse(inputBox.Text, out _))
                                {
                                    commandEvent.LastValue = inputBox.Text;
                                    OnCommandList.Add(new object[] { commandEvent.ControlName, commandEvent.Command, windowType, commandEvent.LastValue });
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show(MultiLang.ml.ml_string(653, "This is not a valid number"));
                                    return false;
                                }

                            }
                            else
                            {
                                return false;
                            }
                            list.Add(inputBox.Text);
                        }
                        else
                        {
                            // Replayed values are not parsed again, as they passed the integer
                            // check when they were typed for the first window.
                            commandEvent.LastValue = list[listIndex];
                            if (commandEvent.Command == CommandIndex.SVCounter_UsePreviousValue)
                            {
                                commandEvent.Command = CommandIndex.SVCounter_InsertValue;
                            }
                            else if (commandEvent.Command == CommandIndex.SVDataControl_UsePreviousRankRow)
                            {
                                commandEvent.Command = CommandIndex.SVDataControl_SetRankRow;
                            }
                            if (!String.IsNullOrEmpty(list[listIndex]))
                            {
                                OnCommandList.Add(new object[] { commandEvent.ControlName, commandEvent.Command, windowType, commandEvent.LastValue });
                            }
                            listIndex++;
                        }
                    }
                }
                else
                {
                    // Every other command is either immediate or timed, depending on its start and
                    // repetition times.
                    SetRepetition(windowType, commandEvent.RepetitionTime != TimeSpan.Zero);
                    // A command with a start delay or a repetition period is kept for the timer
                    // and marks the window as running; this branch sets the background directly on
                    // the calling thread.
                    if (commandEvent.RepetitionTime != TimeSpan.Zero || commandEvent.StartTime != TimeSpan.Zero)
                    {
                        SetInExecution(windowType, true);
                        Background = (Brush)System.Windows.Application.Current.Resources["ActiveItemBackground"];
                        // Timed commands keep their relative start times, which TimerCallback
                        // shifts after each firing.
                        GetListCommandEvent(windowType).Add(commandEvent);
                    }
                    else if (OnCommand != null)
                    {
                        // A command with neither delay nor repetition is queued to be sent right
                        // after the loop, in its configured order.
                        OnCommandList.Add(new object[] { commandEvent.ControlName, commandEvent.Command, windowType, commandEvent.LastValue });
                    }
                }
            }
            // Commands are raised through the dispatcher in the order they were queued, after all
            // prompts have succeeded.
            if (OnCommand != null)
            {
                foreach (object[] par in OnCommandList)
                {
                    // Each array supplies the four delegate arguments positionally.
                    Dispatcher.BeginInvoke(OnCommand, par);
                }
            }
            // A timer is only needed when at least one timed command was kept.
            if (GetListCommandEvent(windowType).Count > 0)
            {
                // Sorting by start time puts the earliest command first, which both the first due
                // time here and TimerCallback depend on.
                GetListCommandEvent(windowType).Sort(delegate (CommandEvent x, CommandEvent y) { return x.StartTime.CompareTo(y.StartTime); });
                lock (lockTimer)
                {
                    // The earliest start time is the first due time; the list is not empty at this
                    // point.
                    TimeSpan firstTS = GetListCommandEvent(windowType).Select(x => x.StartTime).FirstOrDefault();
                    // The period of zero makes the timer fire once; TimerCallback re-arms it for
                    // the next due time, and the working list itself is passed as state.
                    SetTimer(windowType, new Timer(new TimerCallback(TimerCallback), GetListCommandEvent(windowType), firstTS, TimeSpan.Zero));
                }
            }
            return true;
        }
        /// <summary>
        /// Runs on a thread-pool thread when the earliest timed commands are due: raises them,
        /// removes one-shot ones, shifts the rest to be relative to now, then re-arms for the next
        /// one or stops the run.
        /// </summary>
        private void TimerCallback(object o)
        {
            List<CommandEvent> listCommandEvent = (o as List<CommandEvent>);
            // The list is sorted by start time, so the first entry holds the time that has just
            // elapsed.
            CommandEvent setActiveState = listCommandEvent.Select(x => x).FirstOrDefault();
            // An empty list means nothing is left to run, so the button goes back to its idle look
            // through the dispatcher.
            if (setActiveState == null)
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (_forcedBackground != null)
                    {
                        Background = _forcedBackground;
                        return;
                    }
                    Background = (Brush)System.Windows.Application.Current.Resources["DeactiveItemBackground"];
                }));
            if (setActiveState == null)
                return;
            // Every command with this start time is due now; every window type in the list is the
            // same, as StartExecution set it on each copy.
            TimeSpan tmpTS = setActiveState.StartTime;
            WindowType windowType = setActiveState.WindowType;
            for (int i = 0; i < listCommandEvent.Count; i++)
            {
                var item = listCommandEvent[i];
                // Timed commands are raised with a null value, unlike the immediate ones that
                // carry their resolved value.
                if (item.StartTime == tmpTS)
                {
                    if (OnCommand != null)
                    {
                        Dispatcher.BeginInvoke(OnCommand, new object[] { item.ControlName, item.Command, item.WindowType, null });
                    }
                    // One-shot commands are removed, and the index steps back so the item that
                    // slid into this slot is not skipped.
                    if (item.RepetitionTime == TimeSpan.Zero)
                    {
                        listCommandEvent.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        // A repeating command's next start is its period, measured from now;
                        // adding the period and subtracting the elapsed time keeps it relative to
                        // this firing. For example, a command due at 2 s with a 5 s period becomes
                        // 2 + 5 - 2 = 5 s.
                        item.StartTime += item.RepetitionTime - tmpTS;
                    }
                }
                else
                {
                    // Commands not yet due lose the elapsed time; one due at 4 s becomes 2 s after
                    // a firing at 2 s, so it runs next, at 4 s overall.
                    item.StartTime -= tmpTS;
                }
            }
            if (listCommandEvent.Count > 0)
            {
                // Re-sorting restores the order that the next firing relies on.
                listCommandEvent.Sort(delegate (CommandEvent x, CommandEvent y) { return x.StartTime.CompareTo(y.StartTime); });
                lock (lockTimer)
                {
                    // The timer is re-armed only if this window still has one; Change reuses it
                    // for the next one-shot delay.
                    if (GetTimer(windowType) != null)
                    {
                        TimeSpan firstTS = listCommandEvent.Select(x => x.StartTime).FirstOrDefault();
                        GetTimer(windowType).Change(firstTS, TimeSpan.Zero);
                    }
                }
            }
            else
            {
                // When every command was one-shot and has been fired, the run ends as if the user
                // had stopped it.
                StopExecution(windowType);
            }
        }
        /// <summary>
        /// Ends a run in a window: clears the execution flag and, if a timer exists, suspends it
        /// and queues the idle background.
        /// </summary>
        public void StopExecution(WindowType windowType)
        {
            // The flag is cleared first, so a click during stopping already starts a new run.
            SetInExecution(windowType, false);
            lock (lockTimer)
            {
                Timer timer = GetTimer(windowType);
                if (timer != null)
                {
                    // The timer is suspended rather than removed, so the slot stays filled for the
                    // next StartExecution to replace.
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                    // The background is reset through the dispatcher because this method is also
                    // reached from the timer thread.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (_forcedBackground != null)
                        {
                            Background = _forcedBackground;
                            return;
                        }
                        Background = (Brush)System.Windows.Application.Current.Resources["DeactiveItemBackground"];
                    }));
                }
            }
        }
        
        /// <summary>
        /// Maps a spoken or typed word to its macro value by exact, case-sensitive match; any other
        /// string, including empty, gives NoMacro.
        /// </summary>
        public static MacroEnum CheckSpeech(string speech)
        {
            switch (speech)
            {
                case "Blue":
                    return MacroEnum.Blue;
                case "Gray":
                    return MacroEnum.Gray;
                case "Gold":
                    return MacroEnum.Gold;
                case "Green":
                    return MacroEnum.Green;
                case "Orange":
                    return MacroEnum.Orange;
                case "Red":
                    return MacroEnum.Red;
                case "White":
                    return MacroEnum.White;
                case "Silver":
                    return MacroEnum.Silver;
                case "Yellow":
                    return MacroEnum.Yellow;
                case "One":
                    return MacroEnum.One;
                case "Two":
                    return MacroEnum.Two;
                case "Three":
                    return MacroEnum.Three;
                case "Four":
                    return MacroEnum.Four;
                case "Five":
                    return MacroEnum.Five;
                case "Six":
                    return MacroEnum.Six;
                case "Seven":
                    return MacroEnum.Seven;
                case "Eight":
                    return MacroEnum.Eight;
                case "Nine":
                    return MacroEnum.Nine;
                case "Ten":
                    return MacroEnum.Ten;
                default:
                    return MacroEnum.NoMacro;
            }
        }
        /// <summary>
        /// Returns the display text for a macro value; with complete set, function key combinations
        /// give their key text, joined by " + ", and every other value falls through to the word
        /// table.
        /// </summary>
        public static string GetSpeech(MacroEnum macro, bool complete = false)
        {
            // Values not matched here fall through to the word switch below rather than returning.
            if(complete)
            {
                switch (macro)
                {
                    case MacroEnum.F1: return "F1";
                    case MacroEnum.F2: return "F2";
                    case MacroEnum.F3: return "F3";
                    case MacroEnum.F4: return "F4";
                    case MacroEnum.F5: return "F5";
                    case MacroEnum.F6: return "F6";
                    case MacroEnum.F7: return "F7";
                    case MacroEnum.F8: return "F8";
                    case MacroEnum.F9: return "F9";
                    case MacroEnum.F10: return "F10";
                    case MacroEnum.F11: return "F11";

                    case MacroEnum.CtrlF1: return "Ctrl + F1";
                    case MacroEnum.CtrlF2: return "Ctrl + F2";
                    case MacroEnum.CtrlF3: return "Ctrl + F3";
                    case MacroEnum.CtrlF4: return "Ctrl + F4";
                    case MacroEnum.CtrlF5: return "Ctrl + F5";
                    case MacroEnum.CtrlF6: return "Ctrl + F6";
                    case MacroEnum.CtrlF7: return "Ctrl + F7";
                    case MacroEnum.CtrlF8: return "Ctrl + F8";
                    case MacroEnum.CtrlF9: return "Ctrl + F9";
                    case MacroEnum.CtrlF10: return "Ctrl + F10";
                    case MacroEnum.CtrlF11: return "Ctrl + F11";

                    case MacroEnum.AltF1: return "Alt + F1";
                    case MacroEnum.AltF2: return "Alt + F2";
                    case MacroEnum.AltF3: return "Alt + F3";
                    case MacroEnum.AltF5: return "Alt + F5";
                    case MacroEnum.AltF6: return "Alt + F6";
                    case MacroEnum.AltF7: return "Alt + F7";
                    case MacroEnum.AltF8: return "Alt + F8";
                    case MacroEnum.AltF9: return "Alt + F9";
                    case MacroEnum.AltF10: return "Alt + F10";
                    case MacroEnum.AltF11: return "Alt + F11";

                    case MacroEnum.CtrlAltF1: return "Ctrl + Alt + F1";
                    case MacroEnum.CtrlAltF2: return "Ctrl + Alt + F2";
                    case MacroEnum.CtrlAltF3: return "Ctrl + Alt + F3";
                    case MacroEnum.CtrlAltF4: return "Ctrl + Alt + F4";
                    case MacroEnum.CtrlAltF5: return "Ctrl + Alt + F5";
                    case MacroEnum.CtrlAltF6: return "Ctrl + Alt + F6";
                    case MacroEnum.CtrlAltF7: return "Ctrl + Alt + F7";
                    case MacroEnum.CtrlAltF8: return "Ctrl + Alt + F8";
                    case MacroEnum.CtrlAltF9: return "Ctrl + Alt + F9";
                    case MacroEnum.CtrlAltF10: return "Ctrl + Alt + F10";
                    case MacroEnum.CtrlAltF11: return "Ctrl + Alt + F11";

                    case MacroEnum.ShiftF1: return "Shift + F1";
                    case MacroEnum.ShiftF2: return "Shift + F2";
                    case MacroEnum.ShiftF3: return "Shift + F3";
                    case MacroEnum.ShiftF4: return "Shift + F4";
                    case MacroEnum.ShiftF5: return "Shift + F5";
                    case MacroEnum.ShiftF6: return "Shift + F6";
                    case MacroEnum.ShiftF7: return "Shift + F7";
                    case MacroEnum.ShiftF8: return "Shift + F8";
                    case MacroEnum.ShiftF9: return "Shift + F9";
                    case MacroEnum.ShiftF10: return "Shift + F10";
                    case MacroEnum.ShiftF11: return "Shift + F11";

                    case MacroEnum.ShiftCtrlF1: return "Shift + Ctrl + F1";
                    case MacroEnum.ShiftCtrlF2: return "Shift + Ctrl + F2";
                    case MacroEnum.ShiftCtrlF3: return "Shift + Ctrl + F3";
                    case MacroEnum.ShiftCtrlF4: return "Shift + Ctrl + F4";
                    case MacroEnum.ShiftCtrlF5: return "Shift + Ctrl + F5";
                    case MacroEnum.ShiftCtrlF6: return "Shift + Ctrl + F6";
                    case MacroEnum.ShiftCtrlF7: return "Shift + Ctrl + F7";
                    case MacroEnum.ShiftCtrlF8: return "Shift + Ctrl + F8";
                    case MacroEnum.ShiftCtrlF9: return "Shift + Ctrl + F9";
                    case MacroEnum.ShiftCtrlF10: return "Shift + Ctrl + F10";
                    case MacroEnum.ShiftCtrlF11: return "Shift + Ctrl + F11";

                    case MacroEnum.ShiftAltF1: return "Shift + Alt + F1";
                    case MacroEnum.ShiftAltF2: return "Shift + Alt + F2";
                    case MacroEnum.ShiftAltF3: return "Shift + Alt + F3";
                    case MacroEnum.ShiftAltF4: return "Shift + Alt + F4";
                    case MacroEnum.ShiftAltF5: return "Shift + Alt + F5";
                    case MacroEnum.ShiftAltF6: return "Shift + Alt + F6";
                    case MacroEnum.ShiftAltF7: return "Shift + Alt + F7";
                    case MacroEnum.ShiftAltF8: return "Shift + Alt + F8";
                    case MacroEnum.ShiftAltF9: return "Shift + Alt + F9";
                    case MacroEnum.ShiftAltF10: return "Shift + Alt + F10";
                    case MacroEnum.ShiftAltF11: return "Shift + Alt + F11";

                    case MacroEnum.ShiftCtrlAltF1: return "Shift + Ctrl + Alt + F1";
                    case MacroEnum.ShiftCtrlAltF2: return "Shift + Ctrl + Alt + F2";
                    case MacroEnum.ShiftCtrlAltF3: return "Shift + Ctrl + Alt + F3";
                    case MacroEnum.ShiftCtrlAltF4: return "Shift + Ctrl + Alt + F4";
                    case MacroEnum.ShiftCtrlAltF5: return "Shift + Ctrl + Alt + F5";
                    case MacroEnum.ShiftCtrlAltF6: return "Shift + Ctrl + Alt + F6";
                    case MacroEnum.ShiftCtrlAltF7: return "Shift + Ctrl + Alt + F7";
                    case MacroEnum.ShiftCtrlAltF8: return "Shift + Ctrl + Alt + F8";
                    case MacroEnum.ShiftCtrlAltF9: return "Shift + Ctrl + Alt + F9";
                    case MacroEnum.ShiftCtrlAltF10: return "Shift + Ctrl + Alt + F10";
                    case MacroEnum.ShiftCtrlAltF11: return "Shift + Ctrl + Alt + F11";
                }
            }
            // This table is the reverse of CheckSpeech, so a word produced here maps back to the
            // same value.
            switch (macro)
            {
                case MacroEnum.Blue: return "Blue";
                case MacroEnum.Gray: return "Gray";
                case MacroEnum.Gold: return "Gold";
                case MacroEnum.Green: return "Green";
                case MacroEnum.Orange: return "Orange";
                case MacroEnum.Red: return "Red";
                case MacroEnum.White: return "White";
                case MacroEnum.Silver: return "Silver";
                case MacroEnum.Yellow: return "Yellow";
                case MacroEnum.One: return "One";
                case MacroEnum.Two: return "Two";
                case MacroEnum.Three: return "Three";
                case MacroEnum.Four: return "Four";
                case MacroEnum.Five: return "Five";
                case MacroEnum.Six: return "Six";
                case MacroEnum.Seven: return "Seven";
                case MacroEnum.Eight: return "Eight";
                case MacroEnum.Nine: return "Nine";
                case MacroEnum.Ten: return "Ten";
                // Values with no text, including NoMacro, give null, which IsShortCut treats as no
                // shortcut.
                default: return null;
            }
        }
    }
}
