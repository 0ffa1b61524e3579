using PriroNex.BaseClass;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PriroNex
{
    // Request list fed by its SQL query (through DatabaseView, like SVDBList): of the rows the query returns
    // (first column = number) it shows, in the order asked, those of the numbers in DataText ("12 34.2 56": number[.manche]).
    public class SVDBRequestList : SVDBList
    {
        SVDBRequestListProperty property = null;
        TextBox textBox = null;

        public SVDBRequestList()
        {
            Title = MultiLang.ml.ml_string(520, "DB Request List");
            ThreadedWeakEventManager.AddHandler<SVDBRequestList, PropertyChangedEventArgs>(this, this, "PropertyChanged", SVDBRequestList_PropertyChanged);
        }

        void SVDBRequestList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "DataText")
                return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsDisposed)
                    return;
                TextBox box = textBox; // the tree's text box lives on the main window's thread
                box?.Dispatcher.BeginInvoke(new Action(() => { if (box.Text.Trim() != DataText.Trim()) box.Text = DataText.Trim(); }));
                RefreshItems(this, EventArgs.Empty);
            }));
        }

        public override void SetUpdateDB(bool forceUpdate)
        {
            if (_isBlockUpdate || dataElabItem == null)
                return;
            if (!forceUpdate && (!IsParentShown() || (_visibilityState != VisibilityState.Showed && _condition == string.Empty && !_linkDataToVisibility)))
                return;

            Dictionary<string, string> rows = new Dictionary<string, string>();
            string sql = GetSQLString();
            IDbCommand dbCommand = null;
            IDataReader reader = null;
            if (sql != string.Empty && App.DatabaseView != null && App.DatabaseView.ExecuteReader(sql, ref dbCommand, ref reader))
            {
                while (reader != null && reader.Read())
                {
                    object[] rec = new object[reader.FieldCount];
                    reader.GetValues(rec);
                    string key = rec[0].ToString().Trim();
                    if (!rows.ContainsKey(key))
                        rows[key] = string.Join("\t", rec.Select(o => o is byte[] b ? Convert.ToBase64String(b) : o.ToString()));
                }
                if (reader != null) reader.Dispose();
                if (dbCommand != null) dbCommand.Dispose();
            }

            List<string> result = new List<string>();
            numbers.Clear();
            manches.Clear();
            foreach (string item in (DataText ?? string.Empty).Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] str = item.Split('.');
                int number, manche;
                if (!int.TryParse(str[0], out number) || !rows.ContainsKey(number.ToString()) || (_maxItemCount != 0 && result.Count >= _maxItemCount))
                    continue;
                if (str.Length < 2 || !int.TryParse(str[1], out manche))
                    manche = 0;
                result.Add(rows[number.ToString()]);
                numbers.Add(number);
                manches.Add(manche);
            }

            string text = string.Join(SEPARATOR_CHAR, result);
            if (forceUpdate || lastText != text.Trim())
            {
                lastText = text.Trim();
                _isEmpty = text == string.Empty;
                if (forceUpdate)
                    dataElabItem.ResetValue();
                dataElabItem.Text = text;
                CheckDataForVisibility();
            }
        }

        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, System.Threading.SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            if (contentPresenter == null)
                return;
            textBox = contentPresenter.ContentTemplate.FindName("TextBox", contentPresenter) as TextBox;
            if (textBox != null)
            {
                textBox.Text = DataText;
                ThreadedWeakEventManager.AddHandler<TextBox, KeyEventArgs>(this, textBox, "KeyDown", TextBox_KeyDown);
            }
            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);
        }

        void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && DataText.Trim() != textBox.Text.Trim())
                DataText = textBox.Text.Trim();
        }

        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVDBRequestListItemTemplate");
        }

        public override object GetProperty()
        {
            if (property == null)
                property = new SVDBRequestListProperty(this);
            return property;
        }

        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            if (command == CommandIndex.SVRequestList_InsertNumber)
            {
                if (value != null && DataText != value.Trim())
                    DataText = value.Trim();
                return true;
            }
            return base.ExecuteCommand(command, value);
        }

        public override void Dispose()
        {
            ThreadedWeakEventManager.RemoveHandler<SVDBRequestList, PropertyChangedEventArgs>(this, this, "PropertyChanged", SVDBRequestList_PropertyChanged);
            textBox = null;
            if (property != null)
                property.Dispose();
            property = null;
            base.Dispose();
        }
    }
}
