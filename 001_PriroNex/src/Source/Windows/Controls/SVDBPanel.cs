using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace PriroNex
{
    /// <summary>
    /// A panel fed by a query: the first row of SQLString (where "@Numbers" stands for the numbers in DataText) goes,
    /// tab-separated, to its "DatabaseCell" data cells, and the panel shows or hides itself from that result by
    /// Condition or LinkDataToVisibility, as SVDBText does for its text.
    /// </summary>
    public class SVDBPanel : SVPanel, IDBControl
    {
        private bool disposed = false;
        private SVDBPanelProperty property;

        public SVDBPanel()
        {
            Title = MultiLang.ml.ml_string(632, "DB Panel");
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(" ")]
        [MergableProperty(false)]
        [Bindable(true)]
        public override string DataText
        {
            get { return base.DataText; }
            set
            {
                if (base.DataText == value)
                    return;
                base.DataText = value;
                UpdateDB(true);
            }
        }

        public override void UpdateDB(bool forceUpdate)
        {
            if (firstTimeSetEvents)
                return;

            SetUpdateDB(forceUpdate);
        }

        public override void SetUpdateDB(bool forceUpdate)
        {
            if (_isBlockUpdate || disposed)
                return;
            if (!forceUpdate)
            {
                if (!IsParentShown())
                    return;
                if (_visibilityState != VisibilityState.Showed && _condition == string.Empty && !_linkDataToVisibility)
                    return;
            }

            string result = string.Empty;
            string numbers = DataText;
            string query = GetSQLString().Replace("@Numbers", NumbersForQuery(numbers));
            if (query != string.Empty && App.DatabaseView != null)
            {
                IDbCommand dbcmd = null;
                IDataReader reader = null;

                if (App.DatabaseView.ExecuteReader(query, ref dbcmd, ref reader))
                {
                    try
                    {
                        if ((reader != null) && (reader.Read()))
                        {
                            object[] rec = new object[reader.FieldCount];
                            reader.GetValues(rec);
                            result = string.Join("\t", Array.ConvertAll(rec, v => v is byte[] ? Convert.ToBase64String((byte[])v) : v.ToString()));
                        }
                    }
                    catch
                    {
                        result = string.Empty;
                    }
                }

                if (reader != null)
                    reader.Dispose();
                if (dbcmd != null)
                    dbcmd.Dispose();
            }

            Dispatcher.BeginInvoke(() => SetData(result, forceUpdate));
        }

        private static string NumbersForQuery(string numbers)
        {
            string trimmed = (numbers ?? string.Empty).Trim();
            if (trimmed == string.Empty)
                return trimmed;
            foreach (string part in trimmed.Split(','))
            {
                decimal d;
                if (!decimal.TryParse(part.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out d))
                    return string.Empty;
            }
            return trimmed;
        }

        public override void SetTestDB(string text)
        {
            Dispatcher.BeginInvoke(() => SetData(text ?? string.Empty, true));
        }

        /// <summary>Hands the row to the data cells and shows or hides the panel from it.</summary>
        private void SetData(string text, bool forceUpdate)
        {
            if (disposed || (!forceUpdate && lastText == text.Trim()))
                return;

            lastText = text.Trim();
            _isEmpty = string.IsNullOrEmpty(lastText);
            if (dataElabItem != null)
                dataElabItem.Text = text;
            SetAllDBDataElabText(text);
            CheckDataForVisibility();
        }

        protected override void CheckDataForVisibility()
        {
            if (firstTimeSetEvents)
                return;

            if (!string.IsNullOrEmpty(_condition))
            {
                if (!ChechCondition(_isEmpty ? string.Empty : lastText))
                {
                    Hide(TimeSpan.Zero, GetTime(), false);
                }
                else
                {
                    if (!IsParentShown())
                        return;

                    Show(TimeSpan.Zero, GetTime());
                }
            }
            else if (_linkDataToVisibility)
            {
                if (_isEmpty)
                    Hide(TimeSpan.Zero, GetTime(), false);
                else
                    Show(TimeSpan.Zero, GetTime());
            }
        }

        public override void SetShow(TimeSpan delay, TimeSpan showTime)
        {
            if (IsAlreadyShown())
                return;

            if ((_condition == string.Empty) && (!_linkDataToVisibility) && App.DatabaseView != null)
                App.DatabaseView.ControlList.Add(this);

            base.SetShow(delay, showTime);
        }

        public override void SetHide(TimeSpan delay, TimeSpan hideTime, bool force, bool hideImmediatly = false)
        {
            if (IsAlreadyHidden(force))
                return;

            if ((_condition == string.Empty) && (!_linkDataToVisibility) && App.DatabaseView != null)
                App.DatabaseView.ControlList.Remove(this);

            base.SetHide(delay, hideTime, force, hideImmediatly);
        }

        public override void Update()
        {
            UpdateDB(true);
            base.Update();
        }

        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVDBPanelItemTemplate");
        }

        public override object GetProperty()
        {
            if (property == null)
                property = new SVDBPanelProperty(this);
            return property;
        }

        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<BaseClass.SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);
            if (buttonBlockUpdate != null)
                buttonBlockUpdate.Visibility = Visibility.Visible;
        }

        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);
            commands.Add(CommandIndex.SVDatabase_Refresh);
            commands.Add(CommandIndex.SVDBPanel_InsertNumber);
            commands.Add(CommandIndex.SVDBPanel_UsePreviousNumber);
        }

        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            if (base.ExecuteCommand(command, value))
                return true;

            if (command == CommandIndex.SVDatabase_Refresh)
            {
                UpdateDB(true);
                return true;
            }
            if (command == CommandIndex.SVDBPanel_InsertNumber)
            {
                if (value != null)
                    DataText = value;
                return true;
            }
            return false;
        }

        public override void Dispose()
        {
            if (disposed)
                return;

            disposed = true;
            if (App.DatabaseView != null)
                App.DatabaseView.ControlList.Remove(this);

            if (property != null)
                property.Dispose();
            property = null;

            base.Dispose();
        }
    }
}
