/*
 * List control whose items come from a SQL query. Each row is turned into tab-separated text, rows
 * are joined with SEPARATOR_CHAR, and the result is written to dataElabItem.Text. UpdateDB checks
 * the visibility gates and moves the work to the UI thread. SetUpdateDB then runs the query,
 * limits the number of rows by _maxItemCount, and writes text only when forced or changed.
 * CheckDataForVisibility then shows or hides the list, by condition first and by data link second.
 * Show and hide add and remove the list in App.DatabaseView.ControlList in the same way as the
 * other database controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;

namespace PriroNex
{
    public class SVDBList : SVList, IDBControl
    {
        SVDBListProperty property = null;

        // Costruttore dell'oggetto
        public SVDBList()
        {
            // Localized title, with "DB List" as the fallback text.
            Title = MultiLang.ml.ml_string(519, "DB List");
            ListType = ListTypeEnum.Database;
            SourceReference = "";
            // DataElabProperty is bound as a dynamic resource keyed by SourceReference.
            SetResourceReference(DataElabProperty, SourceReference);
        }

        // Imposta il testo letto dal database (se c'è)
        public override void UpdateDB(bool forceUpdate)
        {
            // Nothing is loaded while firstTimeSetEvents is still true.
            if (firstTimeSetEvents)
            {
                return;
            }

            // Same gate as SetUpdateDB, checked here before anything is queued on the dispatcher.
            if (!forceUpdate && _visibilityState != VisibilityState.Showed && _condition == string.Empty && !_linkDataToVisibility)
            {
                return;
            }

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetUpdateDB(forceUpdate);
                }));
            }
            else
            {
                SetUpdateDB(forceUpdate);
            }
        }

        /// <summary>
        /// Backed by the ListTypeProperty dependency property; the attributes keep it out of
        /// designer serialization and property merging.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(ListTypeEnum.Ranking)]
        [MergableProperty(false)]
        [Bindable(true)]
        public override ListTypeEnum ListType
        {
            get { return (ListTypeEnum)GetValue(ListTypeProperty); }
            set { SetValue(ListTypeProperty, value); }
        }

        public override void SetUpdateDB(bool forceUpdate)
        {
            if (_isBlockUpdate)
            {
                return;
            }

            // Se non è forzato l'update, verifica se ricalcolarlo
            if (!forceUpdate)
            {
                if (!IsParentShown())
                {
                    return;
                }

                if (_visibilityState != VisibilityState.Showed && _condition == string.Empty && !_linkDataToVisibility)
                {
                    return;
                }
            }

            // Without a data item there is nowhere to put the text, so the query is not run.
            if (dataElabItem == null)
            {
                return;
            }

            string sql = GetSQLString();
            string result = string.Empty;

            if (sql != string.Empty)
            {
                if (App.DatabaseView != null)
                {
                    IDbCommand dbCommand = null;
                    IDataReader reader = null;

                    if (App.DatabaseView.ExecuteReader(sql, ref dbCommand, ref reader))
                    {
                        // A zero _maxItemCount means no limit. For 3, the pre-decrement gives 2, 1
                        // and 0, which pass, then -1 stops the loop after three rows; the limit is
                        // checked before Read, so no extra row is read.
                        int maxItemCount = _maxItemCount;
                        bool maxItemCountactive = maxItemCount != 0;
                        while ((!maxItemCountactive || (--maxItemCount) >= 0) && reader != null && reader.Read())
                        {

                            try
                            {
                                // GetValues copies every column of the current row into rec.
                                object[] rec = new object[reader.FieldCount];
                                reader.GetValues(rec);

                                if (result != string.Empty)
                                {
                                    result += SEPARATOR_CHAR;
                                }

                                for (int i = 0; i < rec.Length; i++)
                                {
                                    if (i != 0)
                                    {
                                        result += "\t";
                                    }

                                    // Binary columns are encoded as Base64 so they fit in the
                                    // text; all other values use ToString.
                                    if (rec[i].GetType() == typeof(byte[]))
                                    {
                                        result += Convert.ToBase64String((byte[])rec[i]);
                                    }
                                    else
                                    {
                                        result += rec[i].ToString();
                                    }
                                }
                            }
                            catch
                            {
                                // Any failure throws away all rows collected so far and stops
                                // reading, so partial text is never shown.
                                result = string.Empty;
                                break;
                            }
                        }

                        // Disposed only when ExecuteReader returned true.
                        if (reader != null) reader.Dispose();
                        if (dbCommand != null) dbCommand.Dispose();
                    }
                }
            }

            // Ne si forza o vi sono differenze
            if (forceUpdate || lastText != result.Trim())
            {
                lastText = result.Trim();
                // Tested on the untrimmed result, so text made only of whitespace counts as not
                // empty.
                _isEmpty = string.IsNullOrEmpty(result);

                if (forceUpdate)
                {
                    // A forced update resets the item before the new text is written.
                    dataElabItem.ResetValue();
                }
                dataElabItem.Text = result;
                CheckDataForVisibility();
            }
        }

        /// <summary>
        /// A condition takes priority over the data link. The condition is tested on Text, or on an
        /// empty string when the list is empty. A passing condition shows the list only if the
        /// parent is shown; a failing one always hides it.
        /// </summary>
        protected override void CheckDataForVisibility()
        {
            if (firstTimeSetEvents)
            {
                return;
            }

            if (!string.IsNullOrEmpty(_condition))
            {
                if (!ChechCondition(_isEmpty ? string.Empty : Text))
                {
                    Hide(TimeSpan.Zero, GetTime(), false);
                }
                else
                {
                    if (!IsParentShown())
                    {
                        return;
                    }

                    Show(TimeSpan.Zero, GetTime());
                }
            }
            else if (_linkDataToVisibility)
            {
                if (_isEmpty)
                {
                    Hide(TimeSpan.Zero, GetTime(), false);
                }
                else
                {
                    Show(TimeSpan.Zero, GetTime());
                }
            }
        }

        /// <summary>
        /// Controls with neither condition nor data link are in ControlList only while shown; the
        /// early return stops a second Add.
        /// </summary>
        public override void SetShow(TimeSpan delay, TimeSpan showTime)
        {
            if (IsAlreadyShown())
            {
                return;
            }

            if (_condition == string.Empty && !_linkDataToVisibility)
            {
                App.DatabaseView.ControlList.Add(this);
            }
            base.SetShow(delay, showTime);
        }

        /// <summary>
        /// Mirrors SetShow: the control is removed from ControlList before the base hide, unless it
        /// is already hidden.
        /// </summary>
        public override void SetHide(TimeSpan delay, TimeSpan hideTime, bool force, bool hideImmediatly = false)
        {
            if (IsAlreadyHidden(force))
            {
                return;
            }

            if (_condition == string.Empty && !_linkDataToVisibility)
            {
                App.DatabaseView.ControlList.Remove(this);
            }
            base.SetHide(delay, hideTime, force, hideImmediatly);
        }

        /// <summary>
        /// Passes this list's data item name to the panel before the base class does its own part.
        /// </summary>
        internal override void SetAllDBSource(SVPanel svPanel)
        {
            svPanel.SetAllDBSource(getDataElabItemName(null));
            base.SetAllDBSource(svPanel);
        }

        /// <summary>
        /// Reloads the data with a forced update, then rebuilds the items, on the UI thread in both
        /// branches.
        /// </summary>
        public override void RefreshItems(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetUpdateDB(true);
                    RefreshItems();
                }));
            }
            else
            {
                SetUpdateDB(true);
                RefreshItems();
            }
        }

        // Restituisce il template associato alle caratteristiche di questo tipo
        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)System.Windows.Application.Current.FindResource("SVDBListItemTemplate");
        }

        // Restituisce l'oggetto proprietà associato alle caratteristiche di questo tipo
        public override object GetProperty()
        {
            if (property == null)
            {
                property = new SVDBListProperty(this);
            }
            return property;
        }

        // Esegue un comando predefinito
        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            if (!base.ExecuteCommand(command, value))
            {
                if (command == CommandIndex.SVDatabase_Refresh)
                {
                    UpdateDB(false);
                }
            }
            else
                return true;
            return false;
        }
    }
}
