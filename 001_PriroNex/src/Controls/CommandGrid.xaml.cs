/*
 * Lets the user edit a list of timed command events and pick a keyboard, color or number shortcut
 * in a modal window. The caller passes in the events and the available controls through
 * SetListCommandEvent, which fills one grid row per event. Each row pairs a control combo box with
 * a command combo box that is refilled whenever the control changes. Rows can be inserted or
 * removed by position through input boxes, and the Index column is renumbered after loading and
 * after inserts. On confirm, the chosen shortcut is checked against the main window's command
 * buttons, then GetRows rebuilds the caller's event list from the grid and the dialog closes with
 * a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PriroNex.Controls
{
    public partial class CommandGrid : Window
    {
        /// <summary>
        /// Controls offered in the Control name column, kept as a copy sorted by ElementName. It
        /// stays null until SetListCommandEvent runs, and both SetRow and the selection handler
        /// iterate it.
        /// </summary>
        List<CommandList> _listCommand;
        List<string> commandName = new List<string>();
        List<string> controlName = new List<string>();
        /// <summary>
        /// Starts empty but is replaced by the caller's own list in SetListCommandEvent. GetRows
        /// clears and refills that same list instance, so the caller sees the edited events after
        /// the dialog returns.
        /// </summary>
        List<CommandEvent> _listCommandEvent = new List<CommandEvent>();
        /// <summary>
        /// Shortcut kept at confirm time; 0 when the combo is on its first entry or has no
        /// selection.
        /// </summary>
        int _shortCut;

        /// <summary>
        /// Values 0 to 4 are used as column positions in GetControl, GetColumn and the row data
        /// arrays, so their order must match the AddColumn calls in the constructor.
        /// </summary>
        private enum ColumnTypeEnum { Index, ControlName, Command, StartTime, RepetitionTime };

        public CommandGrid()
        {
            InitializeComponent();

            // The order of these calls fixes the column indexes that ColumnTypeEnum names.
            MyPerDataGrid.AddColumn(MultiLang.ml.ml_string(560, "Index"), ColumnType.Index, 50);
            MyPerDataGrid.AddColumn(MultiLang.ml.ml_string(344, "Control name"), ColumnType.ComboBox, 480);
            MyPerDataGrid.AddColumn(MultiLang.ml.ml_string(340, "Command name"), ColumnType.ComboBox, 200);
            MyPerDataGrid.AddColumn(MultiLang.ml.ml_string(246, "Start time"), ColumnType.MaskedTextBox, 110);
            MyPerDataGrid.AddColumn(MultiLang.ml.ml_string(702, "Repetition time"), ColumnType.MaskedTextBox, 110);

            Closed += new EventHandler(CommandGrid_Closed);

            // Entry 0 is None, which buttonConfirm_Click treats as no shortcut through its
            // SelectedIndex <= 0 check.
            shortCut.Items.Add(new Item("None", MacroEnum.NoMacro));
            // Incrementing the enum adds every value from F1 through ShiftCtrlAltF11, so those
            // members need contiguous values; each is labelled by SVCommandButton.GetSpeech.
            for (MacroEnum index = MacroEnum.F1; index <= MacroEnum.ShiftCtrlAltF11; index++)
            {
                shortCut.Items.Add(new Item(SVCommandButton.GetSpeech(index, true), index));
            }
            // Color and number entries follow the function keys, each carrying its own MacroEnum
            // value.
            shortCut.Items.Add(new Item("Blue", MacroEnum.Blue));
            shortCut.Items.Add(new Item("Green", MacroEnum.Green));
            shortCut.Items.Add(new Item("Gray", MacroEnum.Gray));
            shortCut.Items.Add(new Item("Gold", MacroEnum.Gold));
            shortCut.Items.Add(new Item("Orange", MacroEnum.Orange));
            shortCut.Items.Add(new Item("Red", MacroEnum.Red));
            shortCut.Items.Add(new Item("White", MacroEnum.White));
            shortCut.Items.Add(new Item("Silver", MacroEnum.Silver));
            shortCut.Items.Add(new Item("Yellow", MacroEnum.Yellow));
            shortCut.Items.Add(new Item("One", MacroEnum.One));
            shortCut.Items.Add(new Item("Two", MacroEnum.Two));
            shortCut.Items.Add(new Item("Three", MacroEnum.Three));
            shortCut.Items.Add(new Item("Four", MacroEnum.Four));
            shortCut.Items.Add(new Item("Five", MacroEnum.Five));
            shortCut.Items.Add(new Item("Six", MacroEnum.Six));
            shortCut.Items.Add(new Item("Seven", MacroEnum.Seven));
            shortCut.Items.Add(new Item("Eight", MacroEnum.Eight));
            shortCut.Items.Add(new Item("Nine", MacroEnum.Nine));
            shortCut.Items.Add(new Item("Ten", MacroEnum.Ten));
        }

        /// <summary>
        /// Setting the value also moves the shortcut combo's selection to that position in its item
        /// list, so the value is used as an item index there.
        /// </summary>
        public int ShortCut
        {
            get
            {
                return _shortCut;
            }

            set
            {
                shortCut.SelectedIndex = value;
                _shortCut = value;
            }
        }

        /// <summary>
        /// This flag and MacroVisibility read and write their check boxes directly and keep no
        /// state of their own.
        /// </summary>
        public bool SendToOtherInstances
        {
            get
            {
                return chkSendToOtherInstances.IsChecked.Value;
            }

            set
            {
                chkSendToOtherInstances.IsChecked = value;
            }
        }

        public bool MacroVisibility
        {
            get
            {
                return chkMacroVisibility.IsChecked.Value;
            }

            set
            {
                chkMacroVisibility.IsChecked = value;
            }
        }

        /// <summary>
        /// Must run before the dialog is shown: it keeps a reference to the caller's event list,
        /// takes a sorted copy of the command list, and adds one row per event.
        /// </summary>
        public void SetListCommandEvent(List<CommandEvent> listCommandEvent, List<CommandList> listCommand)
        {
            _listCommandEvent = listCommandEvent;
            _listCommand = listCommand.OrderBy(x => x.ElementName).ToList();

            SetRows();
        }

        /// <summary>
        /// Confirm keeps the dialog open only when the user refuses a shortcut clash. Otherwise it
        /// stores the shortcut, copies the grid back into the event list and closes with a true
        /// DialogResult.
        /// </summary>
        private void buttonConfirm_Click(object sender, RoutedEventArgs e)
        {
            // A selection of None, or no selection at all, clears the shortcut without any clash
            // check.
            if (shortCut.SelectedIndex <= 0)
            {
                _shortCut = 0;
            }
            else if (_shortCut != (int)((Item)shortCut.SelectedItem).Value)
            {
                // Reached only when the selection differs from the current shortcut, so confirming
                // an unchanged shortcut never prompts.
                int newShortCut = (int)((Item)shortCut.SelectedItem).Value;
                // Scans the main window's command button panel for an SVCommandButton already
                // holding this shortcut; children of other types are skipped.
                foreach (object button in ((MainWindow)Application.Current.MainWindow).commandButton.buttonsPanel.Children)
                {
                    if (button is SVCommandButton && ((SVCommandButton)button).ShortCut == newShortCut)
                    {
                        // Yes leaves the loop and accepts the clash after the first match. No
                        // returns with the dialog still open and nothing saved.
                        if (MessageBox.Show(MultiLang.ml.ml_string(624, "Shortcut is already used. Continue anyway?"), "", MessageBoxButton.YesNo) != MessageBoxResult.No)
                        {
                            break;
                        }
                        return;
                    }
                }

                _shortCut = newShortCut;
            }

            // GetRows runs only here, so the caller's event list is untouched when the dialog is
            // cancelled or a clash is refused.
            GetRows();
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, and the event
            // list and shortcut are left as they were.
            Close();
        }

        private void buttonAddRow_Click(object sender, RoutedEventArgs e)
        {
            // The suggested position is one past the last row, counted from 1, so accepting the
            // default appends a row.
            InputBox inputBox = new InputBox(MultiLang.ml.ml_string(584, "Add row"), MultiLang.ml.ml_string(585, "Add row at potition"), (MyPerDataGrid.RowCount() + 1).ToString(), false);
            int rowIndex;
            // A cancelled box or non-numeric text adds nothing.
            if (inputBox.ShowDialog().Value && int.TryParse(inputBox.Text, out rowIndex))
            {
                MyPerDataGrid.AddRow(rowIndex);
                // Positions count from 1. With 3 rows, entering 2 gives a count of 4 after the
                // add, so the new row at index 1 is wired up. Any position outside 1 to the new
                // count wires up the last row instead.
                if (rowIndex - 1 >= 0 && rowIndex <= MyPerDataGrid.RowCount())
                {
                    SetRow(rowIndex - 1, null);
                }
                else
                {
                    SetRow(MyPerDataGrid.GetRowCount(0) - 1, null);
                }

                // Renumbering is needed because an insert shifts the position of every later row.
                SetRowIndex();
            }
        }

        private void buttonRemoveRow_Click(object sender, RoutedEventArgs e)
        {
            // Defaults to the last row's position counted from 1; the entered number is passed to
            // RemoveRow unchanged.
            InputBox inputBox = new InputBox(MultiLang.ml.ml_string(586, "Remove row"), MultiLang.ml.ml_string(587, "Remove row at potition"), MyPerDataGrid.RowCount().ToString(), false);
            int rowIndex;
            if (inputBox.ShowDialog().Value && int.TryParse(inputBox.Text, out rowIndex))
            {
                MyPerDataGrid.RemoveRow(rowIndex);
            }
        }

        /// <summary>
        /// Builds one row per event in list order: the index text, control name, localized command
        /// text, and both times formatted as hours, minutes, seconds and milliseconds. For example,
        /// 1 minute 30.5 seconds becomes 00:01:30.500.
        /// </summary>
        private void SetRows()
        {
            for (int index = 0; index < _listCommandEvent.Count; index++)
            {
                CommandEvent ce = _listCommandEvent[index];
                object[] data = new Object[] {
                    (index + 1).ToString(),
                    ce.ControlName,
                    Conversion(ce.Command),
                    ce.StartTime.ToString(@"hh\:mm\:ss\.fff"),
                    ce.RepetitionTime.ToString(@"hh\:mm\:ss\.fff")
                };
                // The row is added and its combos filled before SetRowDetails writes the values,
                // so the control combo already holds the control names and that control's
                // commands.
                MyPerDataGrid.AddRow(null);
                SetRow(index, ce.ControlName);
                MyPerDataGrid.SetRowDetails(index, data);
            }

            SetRowIndex();
        }

        /// <summary>
        /// Wires one row's editors. It hooks the control combo so it can refill the command combo,
        /// fills the control list, and sets both time masks. A null controlName, as passed from
        /// buttonAddRow_Click, leaves the command combo empty until a control is picked.
        /// </summary>
        private void SetRow(int index, string controlName)
        {
            ComboBox controlCombo = (ComboBox)MyPerDataGrid.GetControl(index, (int)ColumnTypeEnum.ControlName);
            ComboBox commandCombo = (ComboBox)MyPerDataGrid.GetControl(index, (int)ColumnTypeEnum.Command);
            MaskedTextBox startMaskedTextBox = (MaskedTextBox)MyPerDataGrid.GetControl(index, (int)ColumnTypeEnum.StartTime);
            MaskedTextBox repetitionMaskedTextBox = (MaskedTextBox)MyPerDataGrid.GetControl(index, (int)ColumnTypeEnum.RepetitionTime);

            controlCombo.SelectionChanged += commandCombo_SelectionChanged;
            // The Tag links each control combo to the command combo in its own row, which is how
            // commandCombo_SelectionChanged finds the list to refill.
            controlCombo.Tag = commandCombo;

            bool foundControl = false;
            foreach (CommandList cl in _listCommand)
            {
                // Only controls flagged MacroVisibility are offered; hidden ones never appear in
                // the combo, even if an event names them.
                if (cl.MacroVisibility)
                {
                    controlCombo.Items.Add(cl.ElementName);
                    // Only the first visible entry whose name matches loads its commands. A
                    // duplicate ElementName adds a second combo item but does not replace the
                    // command list.
                    if (foundControl == false && cl.ElementName == controlName)
                    {
                        foundControl = true;
                        commandCombo.Items.Clear();
                        foreach (CommandIndex com in cl.Commands)
                        {
                            commandCombo.Items.Add(new Item(Conversion(com), com));
                        }
                    }
                }
            }

            // Both time boxes get the same mask, matching the text that SetRows writes and GetRows
            // parses.
            startMaskedTextBox.InputMask = "ii:ii:ii.iii";
            repetitionMaskedTextBox.InputMask = "ii:ii:ii.iii";
        }

        /// <summary>
        /// Walks rows from 0 until GetControl returns null for the Index column, writing numbers
        /// that count from 1. The loop depends on that null result past the last row to end.
        /// </summary>
        private void SetRowIndex()
        {
            for (int index = 0;; index++)
            {
                Label l = (Label)MyPerDataGrid.GetControl(index, (int)ColumnTypeEnum.Index);
                if (l == null)
                {
                    break;
                }

                l.Content = (index + 1).ToString();
            }
        }

        /// <summary>
        /// Runs when a row's control combo changes selection. It finds the CommandList whose
        /// ElementName equals the selected control and replaces the paired command combo's items
        /// with that control's commands.
        /// </summary>
        private void commandCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox controlCombo = sender as ComboBox;
            ComboBox commandCombo = controlCombo.Tag as ComboBox;

            foreach (CommandList cl in _listCommand)
            {
                if (cl.ElementName == (string)controlCombo.SelectedItem)
                {
                    commandCombo.Items.Clear();
                    foreach (CommandIndex com in cl.Commands)
                    {
                        commandCombo.Items.Add(new Item(Conversion(com), com));
                    }
                    // Stops at the first match; if no name matches, the command combo keeps its
                    // previous items.
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the event list from the grid in row order, skipping rows with no data or an
        /// empty control name.
        /// </summary>
        private void GetRows()
        {
            // Clearing first makes rows removed in the grid drop out of the caller's list.
            _listCommandEvent.Clear();

            for (int index = 0; index < MyPerDataGrid.GetRowCount(0); index++)
            {
                object[] data;
                MyPerDataGrid.GetRowDetails(index, out data);
                if (data != null)
                {
                    if (data[(int)ColumnTypeEnum.ControlName] != null && (string)data[(int)ColumnTypeEnum.ControlName] != string.Empty)
                    {
                        CommandEvent se = new CommandEvent();
                        se.ControlName = (string)data[(int)ColumnTypeEnum.ControlName];
                        if (data[(int)ColumnTypeEnum.Command] != null)
                        {
                            // The command cell holds the Item built by SetRow or the selection
                            // handler, and its Value is the CommandIndex. An empty cell becomes
                            // NoCommand.
                            se.Command = (CommandIndex)((Item)data[(int)ColumnTypeEnum.Command]).Value;
                        }
                        else
                        {
                            se.Command = CommandIndex.NoCommand;
                        }

                        // Missing times default to zero. Present ones are parsed as TimeSpan text,
                        // so 00:00:05.250 becomes 5.25 seconds, and TimeSpan.Parse throws a
                        // FormatException on text it cannot read.
                        if (data[(int)ColumnTypeEnum.StartTime] == null)
                        {
                            se.StartTime = TimeSpan.Zero;
                        }
                        else
                        {
                            se.StartTime = TimeSpan.Parse((string)data[(int)ColumnTypeEnum.StartTime]);
                        }

                        if (data[(int)ColumnTypeEnum.RepetitionTime] == null)
                        {
                            se.RepetitionTime = TimeSpan.Zero;
                        }
                        else
                        {
                            se.RepetitionTime = TimeSpan.Parse((string)data[(int)ColumnTypeEnum.RepetitionTime]);
                        }

                        _listCommandEvent.Add(se);
                    }
                }
            }
        }

        /// <summary>
        /// Maps each command to its localized label. Commands from different controls share text
        /// ids, such as every Block Update entry. Counter and path plus and minus are literal
        /// symbols, and any command not listed returns an empty string.
        /// </summary>
        private string Conversion(CommandIndex command)
        {
            switch (command)
            {
                case CommandIndex.SVUserControl_Show:
                    return MultiLang.ml.ml_string(279, "Show");
                case CommandIndex.SVUserControl_Hide:
                    return MultiLang.ml.ml_string(144, "Hide");
                case CommandIndex.SVList_Refresh:
                    return MultiLang.ml.ml_string(133, "Refresh");
                case CommandIndex.SVList_BlockUpdate:
                    return MultiLang.ml.ml_string(47, "Block Update");
                case CommandIndex.SVList_UnblockUpdate:
                    return MultiLang.ml.ml_string(328, "Unblock Update");
                case CommandIndex.SVCounter_Plus:
                    return "+";
                case CommandIndex.SVCounter_Minus:
                    return "-";
                case CommandIndex.SVCounter_InsertValue:
                    return MultiLang.ml.ml_string(380, "Insert Value");
                case CommandIndex.SVScrollingControl_StartScroll:
                    return MultiLang.ml.ml_string(282, "Start Scroll");
                case CommandIndex.SVScrollingControl_StopScroll:
                    return MultiLang.ml.ml_string(281, "Stop Scroll");
                case CommandIndex.SVTimer_Start:
                    return MultiLang.ml.ml_string(16, "Start");
                case CommandIndex.SVTimer_Stop:
                    return MultiLang.ml.ml_string(280, "Stop");
                case CommandIndex.SVTimer_Reset:
                    return MultiLang.ml.ml_string(17, "Reset");
                case CommandIndex.SVTimer_Split:
                    return MultiLang.ml.ml_string(134, "Split");
                case CommandIndex.SVRequestList_Update:
                    return MultiLang.ml.ml_string(145, "Update");
                case CommandIndex.SVRequestList_InsertNumber:
                    return MultiLang.ml.ml_string(381, "Insert Number");
                case CommandIndex.SVPanel_BlockUpdate:
                    return MultiLang.ml.ml_string(47, "Block Update");
                case CommandIndex.SVPanel_UnblockUpdate:
                    return MultiLang.ml.ml_string(328, "Unblock Update");
                case CommandIndex.SVDataControl_BlockUpdate:
                    return MultiLang.ml.ml_string(47, "Block Update");
                case CommandIndex.SVDataControl_UnblockUpdate:
                    return MultiLang.ml.ml_string(328, "Unblock Update");
                case CommandIndex.SVListBase_Clear:
                    return MultiLang.ml.ml_string(46, "Clear");
                case CommandIndex.SVListBase_NextPage:
                    return MultiLang.ml.ml_string(283, "Next Page");
                case CommandIndex.SVText_InsertText:
                    return MultiLang.ml.ml_string(382, "Insert Text");
                case CommandIndex.SVUserControl_Activate:
                    return MultiLang.ml.ml_string(408, "Activate");
                case CommandIndex.SVUserControl_Deactivate:
                    return MultiLang.ml.ml_string(409, "Deactivate");
                case CommandIndex.SVVideo_Start:
                    return MultiLang.ml.ml_string(16, "Start");
                case CommandIndex.SVVideo_Stop:
                    return MultiLang.ml.ml_string(280, "Stop");
                case CommandIndex.SVAudio_Start:
                    return MultiLang.ml.ml_string(16, "Start");
                case CommandIndex.SVAudio_Stop:
                    return MultiLang.ml.ml_string(280, "Stop");
                case CommandIndex.SVDatabase_Refresh:
                    return MultiLang.ml.ml_string(133, "Refresh");
                case CommandIndex.SVDataControl_SetRankRow:
                    return MultiLang.ml.ml_string(561, "Set row");
                case CommandIndex.SVDatabase_BlockUpdate:
                    return MultiLang.ml.ml_string(47, "Block Update");
                case CommandIndex.SVDatabase_UnblockUpdate:
                    return MultiLang.ml.ml_string(328, "Unblock Update");
                case CommandIndex.SVPath_Plus:
                    return "+";
                case CommandIndex.SVPath_Minus:
                    return "-";
                case CommandIndex.SVPath_Reset:
                    return MultiLang.ml.ml_string(17, "Reset");
                case CommandIndex.SVPath_Refresh:
                    return MultiLang.ml.ml_string(133, "Refresh");
                case CommandIndex.SVPath_BlockUpdate:
                    return MultiLang.ml.ml_string(47, "Block Update");
                case CommandIndex.SVPath_UnblockUpdate:
                    return MultiLang.ml.ml_string(328, "Unblock Update");
                case CommandIndex.SVPanel_Refresh:
                    return MultiLang.ml.ml_string(133, "Refresh");
                case CommandIndex.SVDBPanel_InsertNumber:
                    return MultiLang.ml.ml_string(381, "Insert Number");
                case CommandIndex.SVCounter_UsePreviousValue:
                    return MultiLang.ml.ml_string(717, "Use previuos Value");
                case CommandIndex.SVRequestList_UsePreviousNumber:
                    return MultiLang.ml.ml_string(719, "Use previuos Number");
                case CommandIndex.SVText_UsePreviousText:
                    return MultiLang.ml.ml_string(718, "Use previuos Text");
                case CommandIndex.SVDBPanel_UsePreviousNumber:
                    return MultiLang.ml.ml_string(719, "Use previuos Number");
                case CommandIndex.SVDataControl_UsePreviousRankRow:
                    return MultiLang.ml.ml_string(720, "Use previuos row");
                case CommandIndex.StartMacroCommand:
                    return MultiLang.ml.ml_string(482, "Start Macro Execution");
                case CommandIndex.StopMacroCommand:
                    return MultiLang.ml.ml_string(483, "Stop Macro Execution");
                default:
                    return string.Empty;
            }
        }

        public void CommandGrid_Closed(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Keeps the grid's columns as wide as the matching header cells, addressed by
        /// ColumnTypeEnum position, so the headers and columns must stay in the same order.
        /// </summary>
        private void Header_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MyPerDataGrid.GetColumn((int)ColumnTypeEnum.Index).Width = HeaderOrder.Width;
            MyPerDataGrid.GetColumn((int)ColumnTypeEnum.ControlName).Width = HeaderControlName.Width;
            MyPerDataGrid.GetColumn((int)ColumnTypeEnum.Command).Width = HeaderCommandName.Width;
            MyPerDataGrid.GetColumn((int)ColumnTypeEnum.StartTime).Width = HeaderStartTime.Width;
            MyPerDataGrid.GetColumn((int)ColumnTypeEnum.RepetitionTime).Width = HeaderRepetitionTime.Width;
        }
    }
}
