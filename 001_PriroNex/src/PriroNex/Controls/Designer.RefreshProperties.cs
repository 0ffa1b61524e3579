/*
 * Fills the property grid with rows for the element selected in the preview window, and writes
 * boolean, image and color edits from the grid back to that element's property object.
 * RefreshProperies queues its work on the preview window's dispatcher and reads the selection
 * under a lock. It then moves the RefreshProperty subscription to the new property object and
 * builds rows for that object's exact runtime type. Finally this control's dispatcher swaps the
 * rows into items, rebuilding the grid only if the row count or tag order changed. The
 * ValueChanged handlers route each edit by its Tag text to a Set method, record undo from items,
 * then raise OnDataChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using PriroNex.BaseClass;
using PriroNex.Class;
using MultiLang;
using SVPropertyGrid;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Windows.Media.Media3D;

namespace PriroNex.Controls
{
    /// <summary>
    /// Logica di interazione per Designer.xaml
    /// </summary>
    public partial class Designer : UserControl
    {
        /// <summary>
        /// Rebuilds the rows for the current selection. When a preview window exists, the method
        /// only queues work and returns before the grid changes. repaint is forwarded to ItemsClear
        /// and RefreshControl on the grid. handleUndo decides whether a snapshot of the new rows is
        /// sent to App.UndoList. It is forwarded to the grid only when the selection yields no
        /// rows; the reload and no-selection paths always pass false. Callers that refresh in
        /// response to an event, such as svTextProperty_RefreshProperty, use the default true.
        /// </summary>
        private void RefreshProperies(bool repaint, bool handleUndo = true)
        {
            // Category entries for the selected type. Branches add a category here just before the
            // first row that uses the same "NN - " prefixed CategoryKey text. The list is handed
            // to SetDefaultProperties together with localItems, so that method can add its own
            // categories and rows.
            List<PropertyItemCategory> catItems = new List<PropertyItemCategory>();
            // Rows built for this refresh. They are not shown directly: the final dispatcher step
            // compares them with items by count and by Tag at each position, then copies them into
            // items. The order of the Add calls in the branches below is therefore part of what
            // decides whether the grid is reloaded.
            List<PropertyItemGeneric> localItems = new List<PropertyItemGeneric>();
            string controlName = string.Empty, displayName = string.Empty;

            // Every enum dropdown below gets a pipe-separated option string plus a parallel list.
            // Its current value is chosen by casting the stored enum to int and indexing that
            // list, so the list order must match both the option string and the enum's numbering.
            // For example, a TimePrecision whose integer value is 1 selects the second list entry,
            // the Tenth text, which is also the second option in timePrecisionString.
            string timePrecisionString = ml.ml_string(215, "Seconds|Tenth|Hundredth");
            List<string> timePrecisionList = new List<string> { ml.ml_string(216, "Seconds"), ml.ml_string(217, "Tenth"), ml.ml_string(218, "Hundredth") };
            // Time format options are plain literals rather than ml.ml_string results.
            // p.TimeFormat cast to int picks from the four-entry list below, so a value of 2 shows
            // MM:SS.
            string timeFormatString = "hh:mm:ss|HH:MM:SS|MM:SS|MM:S";
            List<string> timeFormatList = new List<string> { "hh:mm:ss", "HH:MM:SS", "MM:SS", "M:SS" };
            string listTypeString = ml.ml_string(224, "Ranking|Ranking Lap|Start List|Ranking for Lane|Ranking Lap for Lane|Start List for Lane|Excel/Text File");
            List<string> listTypeList = new List<string> { ml.ml_string(225, "Ranking"), ml.ml_string(226, "Ranking Lap"), ml.ml_string(227, "Start List"), ml.ml_string(320, "Ranking for Lane"), ml.ml_string(321, "Ranking Lap for Lane"), ml.ml_string(322, "Start List for Lane"), ml.ml_string(522, "Excel/Text File") };
            // The option string is joined from two ml.ml_string results. The second result starts
            // with a pipe, so the join gives one flat string of eight options matching the eight
            // entries of listDisplayModeList; index 7 reaches the PageAutoSize entry.
            string listDisplayModeString = ml.ml_string(228, "Stack|StackFirstInFirstOut|Wrap|WrapFirstInFirstOut|Page|ScrollingLeft|OneScroll") + ml.ml_string(634, "|PageAutoSize");
            List<string> listDisplayModeList = new List<string> { ml.ml_string(229, "Stack"), ml.ml_string(230, "StackFirstInFirstOut"), ml.ml_string(231, "Wrap"), ml.ml_string(232, "WrapFirstInFirstOut"), ml.ml_string(233, "Page"), ml.ml_string(234, "ScrollingLeft"), ml.ml_string(235, "OneScroll"), ml.ml_string(635, "PageAutoSize") };
            string listTextAligmentString = ml.ml_string(236, "Left|Center|Right");
            List<string> listTextAligmentList = new List<string> { ml.ml_string(237, "Left"), ml.ml_string(616, "Center"), ml.ml_string(474, "Right") };
            string listForcedTextAligmentString = ml.ml_string(432, "Left|Center|Right|Auto");
            List<string> listForcedTextAligmentList = new List<string> { ml.ml_string(237, "Left"), ml.ml_string(616, "Center"), ml.ml_string(474, "Right"), ml.ml_string(433, "Auto") };
            string listControDockString = ml.ml_string(240, "Left|Top|Right|Bottom");
            List<string> listControDockList = new List<string> { ml.ml_string(237, "Left"), ml.ml_string(241, "Top"), ml.ml_string(474, "Right"), ml.ml_string(242, "Bottom") };
            string listLaneBackgroundString = ml.ml_string(383, "No Lanes|Lanes 8|Lanes 10");
            List<string> listLaneBackgroundList = new List<string> { ml.ml_string(384, "No Lanes"), ml.ml_string(385, "Lanes 8"), ml.ml_string(386, "Lanes 10") };
            string listInsertDirectionString = ml.ml_string(658, "Top - Bottom|Bottom - Top|Left - Right|Right - Left");
            List<string> listInsertDirectionList = new List<string> { ml.ml_string(449, "Top - Bottom"), ml.ml_string(659, "Bottom - Top"), ml.ml_string(660, "Left - Right"), ml.ml_string(661, "Right - Left") };
            string listMiSpeakerTypeString = ml.ml_string(613, "MiSpeaker Data Type|MiSpeaker Row/Column");
            List<string> listMiSpeakerTypeList = new List<string> { ml.ml_string(451, "MiSpeaker Data Type"), ml.ml_string(452, "MiSpeaker Row/Column") };

            // The data type options are built from several ml.ml_string pieces. Each piece except
            // the last ends in a pipe, so the result is one flat pipe list. The fourth piece
            // depends on FalconVersion: with the default texts it swaps two flag options for two
            // time options without changing the count. The later options such as Gap between
            // therefore keep their positions in both setups.
            string listMiSpeakerDataTypeString = ml.ml_string(458, "Rank|Time|Time/Gap|Split Intermediate|Lap Intermediate|Run Time|Total Time|Best Lap|Time correction|Number|Athelte Code|Name|Nation|Second Name|")
                + ml.ml_string(459, "Category|Club|Lane|Field1|Field2|Field3|Field4|Field5|Note|Gap|Average Speed|Average START-STOP Speed|Radio Speed|Average Speed First|Average START-STOP Speed First|")
                + ml.ml_string(460, "Km/Min|Penalty|Race Points|Average Ext. Penalty|Average Ext. Penalty without Min/Max|Judges1|Judges2|Judges3|Judges4|Judges5|Judges6|Judges7|Judges8|Judges9|Judges10|")
                + (Globals.Instance.FalconVersion ? ml.ml_string(592, "Gold Time|Silver Time|") : ml.ml_string(591, "Flag 1|Flag 2|"))
                + ml.ml_string(562, "Gap between|")
                + ml.ml_string(708, "Penalty Imposed|Penalty TMax");
            // Falcon setups append seven further options with a leading pipe, so they land after
            // Penalty TMax, which has no trailing pipe. The position that
            // MiSpeakerDataTypeConv.IndexOf returns for a stored value is used to index this list,
            // so both must agree.
            if (Globals.Instance.FalconVersion)
                listMiSpeakerDataTypeString += "|Falcon Ring|Falcon Category|Falcon Age Category|Falcon Owner|Falcon Trainer|Falcon Team|Falcon Pilot";
            // Splitting the very string that is later given to the dropdown keeps the lookup list
            // and the shown options aligned one to one. The index guards at the data type rows
            // depend on that alignment.
            List<string> listMiSpeakerDataTypeList = new List<string>(listMiSpeakerDataTypeString.Split('|'));
            // This string ends with a pipe, so whatever is appended next becomes further options:
            // the Falcon block in Falcon setups, otherwise the single Previous Run Time option.
            string listMiSpeakerDataListTypeString = ml.ml_string(461, "Order|Bib|Athl.ID|Surname|Name|Nation|Discipline|Second Name|Sex|Date of birth|Group|Category|Points|Club|Club ID|Run|Lane|Reference time|Start Time|Start Date|Regional Committee|Bib|National Code|Chip1 Code|Chip2 Code|Chip3 Code|Chip4 Code|Generic Field 1|Generic Field 2|Generic Field 3|Generic Field 4|Generic Field 5|Heat|Exercise|Code Exercise|Coeff. Exercise|Phone|Mail|");
            if (Globals.Instance.FalconVersion)
                listMiSpeakerDataListTypeString += ml.ml_string(462, "Falcon MG Ring|Falcon Ring Number|Falcon Owner|Falcon Trainer|Falcon Category|Falcon Age Category|Falcon Owner Type|Falcon Team");
            else
                listMiSpeakerDataListTypeString += "Previous Run Time";
            List<string> listMiSpeakerDataListTypeList = new List<string>(listMiSpeakerDataListTypeString.Split('|'));
            string listScrollingDirectionString = ml.ml_string(650, "Right|Left");
            List<string> listScrollingDirectionList = new List<string> { ml.ml_string(474, "Right"), ml.ml_string(237, "Left") };
            string listStretchModeString = ml.ml_string(539, "None|Fill|Uniform|Uniform to fill");
            List<string> listStretchModeList = new List<string> { ml.ml_string(422, "None"), ml.ml_string(535, "Fill"), ml.ml_string(536, "Uniform"), ml.ml_string(537, "Uniform to fill") };
            string listResizeFontOnStringModeString = ml.ml_string(687, "Change Font|Stretch|Wrap");
            List<string> listResizeFontOnStringModeList = new List<string> { ml.ml_string(564, "Change Font"), ml.ml_string(565, "Stretch"), ml.ml_string(231, "Wrap") };

            // Passed by reference to every SetDefaultProperties call below, so that method can
            // change it between branches of the same refresh.
            int index = 1;

            // Without a preview window there is no selection to show. The grid is emptied right
            // here on the calling thread and the method ends, with no undo entry recorded and no
            // property subscription touched.
            if (_previewWindow == null)
            {
                items.Clear();
                propertyGrid.SuspendLayout();
                propertyGrid.CurrentControl = null;
                propertyGrid.ItemsClear(repaint, false);
                propertyGrid.Text = String.Empty;
                propertyGrid.RefreshControl(repaint, false);
                propertyGrid.ResumeLayout();
                propertyGrid.Refresh();
            }
            else
                _previewWindow.Dispatcher.BeginInvoke(new Action(delegate()
                {
                    // Everything from here runs later on the preview window's dispatcher, because
                    // the selection and its property object are read from there. valitem is
                    // captured by the nested lambdas below, so the grid step sees the element
                    // assigned under the lock.
                    FrameworkElement valitem = null;
            // The preview window is checked again inside the queued work, because the field can
            // change between queuing and running. If it is gone, the grid is cleared through this
            // control's dispatcher, since propertyGrid and items belong to this control; valitem
            // is still null at this point.
            if (_previewWindow == null)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    items.Clear();
                    propertyGrid.SuspendLayout();
                    propertyGrid.CurrentControl = valitem;
                    propertyGrid.ItemsClear(repaint, false);
                    propertyGrid.Text = string.Empty;
                    propertyGrid.RefreshControl(repaint, false);
                    propertyGrid.ResumeLayout();
                    propertyGrid.Refresh();
                });

                return;
            }
            // The lock on the preview window keeps the selection read, the subscription swap and
            // the row building together. This holds against any other code that locks the same
            // object.
            lock (_previewWindow)
            {
                valitem = _previewWindow.SelectedElement;
                // No rows are built when the selection is missing, is not an SVUserControl, or is
                // already disposed. The grid is cleared on this control's dispatcher, and the
                // current property object loses its handler before _property is reset. A property
                // that belongs to a dropped selection therefore stops triggering refreshes.
                if (valitem == null || !(valitem is SVUserControl) || (valitem as SVUserControl).IsDisposed)
                {
                    Dispatcher.BeginInvoke(() =>
                {
                    items.Clear();
                    propertyGrid.SuspendLayout();
                    propertyGrid.CurrentControl = null;
                    propertyGrid.ItemsClear(repaint, false);
                    propertyGrid.Text = string.Empty;
                    propertyGrid.RefreshControl(repaint, false);
                    propertyGrid.ResumeLayout();
                    propertyGrid.Refresh();
                });
                    if (_property != null)
                        switch (_property)
                        {
                            case SVRequestListProperty:
                                (_property as SVRequestListProperty).RefreshProperty -= svTextProperty_RefreshProperty;
                                break;
                            case SVTextProperty:
                                (_property as SVTextProperty).RefreshProperty -= svTextProperty_RefreshProperty;
                                break;
                            case SVCounterProperty:
                                (_property as SVCounterProperty).RefreshProperty -= svTextProperty_RefreshProperty;
                                break;
                        }
                    _property = null;
                    return;
                }
                controlName = (valitem as SVUserControl).Title;
                displayName = GetTypeName(valitem.GetType());

                // The handler is moved from the old property object to the new one before the rows
                // are built. Removing it first keeps one RefreshProperty subscription per
                // selection. Reselecting the same element removes and then re-adds the handler, so
                // it still fires once per event rather than twice.
                if (_property != null)
                    switch (_property)
                    {
                        case SVRequestListProperty:
                            (_property as SVRequestListProperty).RefreshProperty -= svTextProperty_RefreshProperty;
                            break;
                        case SVTextProperty:
                            (_property as SVTextProperty).RefreshProperty -= svTextProperty_RefreshProperty;
                            break;
                        case SVCounterProperty:
                            (_property as SVCounterProperty).RefreshProperty -= svTextProperty_RefreshProperty;
                            break;
                        case SVPathProperty:
                            (_property as SVPathProperty).RefreshProperty -= svTextProperty_RefreshProperty;
                            break;
                    }
                // The selected control supplies the property object that every row below reads and
                // every Set method later writes. _property keeps this object so the next refresh
                // can detach the handler from it.
                _property = (valitem as SVUserControl).GetProperty();
                if (_property != null)
                    switch (_property)
                    {
                        case SVRequestListProperty:
                            (_property as SVRequestListProperty).RefreshProperty += svTextProperty_RefreshProperty;
                            break;
                        case SVTextProperty:
                            (_property as SVTextProperty).RefreshProperty += svTextProperty_RefreshProperty;
                            break;
                        case SVCounterProperty:
                            (_property as SVCounterProperty).RefreshProperty += svTextProperty_RefreshProperty;
                            break;
                        case SVPathProperty:
                            (_property as SVPathProperty).RefreshProperty += svTextProperty_RefreshProperty;
                            break;
                    }
                // Branch selection compares exact runtime types with ==. A property type not
                // listed below, including a derived one, matches no branch and gets no rows at
                // all. localItems then stays empty, and the grid is cleared by the empty-list path
                // at the end.
                Type type = _property.GetType();
                lock (catItems)
                {
                    SVPropertyGrid.PropertyItemDropDownList cmbItem;
                    SVPropertyGrid.PropertyItemColor colItem;
                    SVPropertyGrid.PropertyItemString strItem;
                    SVPropertyGrid.PropertyItemInt32 intItem;
                    SVPropertyGrid.PropertyItemBoolean boolItem;
                    SVPropertyGrid.PropertyItemDouble doubleItem;
                    SVPropertyGrid.PropertyItemDirectory dirItem;
                    SVPropertyGrid.PropertyItemImage imgItem;
                    SVPropertyGrid.PropertyItemFile fileItem;
                    SVPropertyGrid.PropertyItemMemo memoItem;
                    SVPropertyGrid.PropertyItemTemplate templateItem;
                    catItems.Clear();
                    localItems.Clear();
                    if (type == typeof(SVTimerProperty))
                    {
                        SVTimerProperty p = _property as SVTimerProperty;
                        // SetDefaultProperties is called before any type-specific row in every
                        // branch except audio. Anything it adds therefore comes first in
                        // localItems. The final tag-by-position comparison treats a change in its
                        // output like any other change in row order.
                        SetDefaultProperties(p, ref index, catItems, localItems);
                        // Font, color and margin rows are hidden when IsLottieChild returns true.
                        // The same property type can therefore show fewer rows depending on that
                        // check, and the reload test sees a different count.
                        if (!p.IsLottieChild())
                        {
                            // The font dropdown takes its option string from the property itself
                            // through FontNames, unlike the enum dropdowns that use the pipe
                            // strings above, and shows FontName as the current value.
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(192, "Font"), p.FontName, p.FontNames));
                            cmbItem.Tag = MultiLang.ml.ml_string(192, "Font");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(colItem = new(MultiLang.ml.ml_string(193, "Color"), p.ForeColor));
                            colItem.Tag = MultiLang.ml.ml_string(193, "Color");
                            colItem.ValueChanged += colItem_ValueChanged;
                            colItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            // The label uses id 243 while the Tag uses id 244. Setters match on
                            // the Tag, so the label text can differ from the routing key without
                            // changing which member an edit reaches.
                            localItems.Add(strItem = new(MultiLang.ml.ml_string(243, "Margin(Left, Top, Right, Bottom)"), p.MarginElement));
                            strItem.Tag = MultiLang.ml.ml_string(244, "Margin");
                            strItem.ValueChanged += strItem_ValueChanged;
                            strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        // The Secondary category is registered before the first row whose
                        // CategoryKey carries the same "03 - " prefixed text.
                        catItems.Add(new("03 - " + MultiLang.ml.ml_string(399, "Secondary")));
                        // Labels carry the unit while Tags drop it. The three integer rows share
                        // intItem_ValueChanged and are told apart only by their Tag text.
                        localItems.Add(intItem = new(MultiLang.ml.ml_string(245, "Start time[s]"), p.StartTime));
                        intItem.Tag = MultiLang.ml.ml_string(246, "Start time");
                        intItem.ValueChanged += intItem_ValueChanged;
                        intItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                        localItems.Add(intItem = new(MultiLang.ml.ml_string(247, "Max time[s]"), p.MaxTime));
                        intItem.Tag = MultiLang.ml.ml_string(248, "Max time");
                        intItem.ValueChanged += intItem_ValueChanged;
                        intItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                        localItems.Add(intItem = new(MultiLang.ml.ml_string(249, "Pause time[s]"), p.PauseTime));
                        intItem.Tag = MultiLang.ml.ml_string(250, "Pause time");
                        intItem.ValueChanged += intItem_ValueChanged;
                        intItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(251, "Countdown"), p.Countdown));
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.Tag = MultiLang.ml.ml_string(251, "Countdown");
                        boolItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                        // Time format and precision are picked by the enum's integer value, so a
                        // stored TimeFormat of 2 shows MM:SS. A value outside the list range makes
                        // the list indexer throw ArgumentOutOfRangeException. The MiSpeaker data
                        // rows below clamp out-of-range values instead.
                        localItems.Add(cmbItem = new(MultiLang.ml.ml_string(252, "Time format"), timeFormatList[(int)p.TimeFormat], timeFormatString));
                        cmbItem.Tag = MultiLang.ml.ml_string(252, "Time format");
                        cmbItem.ValueChanged += cmbItem_ValueChanged;
                        cmbItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                        localItems.Add(cmbItem = new(MultiLang.ml.ml_string(253, "Time precision"), timePrecisionList[(int)p.TimePrecision], timePrecisionString));
                        cmbItem.Tag = MultiLang.ml.ml_string(253, "Time precision");
                        cmbItem.ValueChanged += cmbItem_ValueChanged;
                        cmbItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(315, "Max size"), p.MaxSize));
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.Tag = MultiLang.ml.ml_string(315, "Max size");
                        boolItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                    }
                    else if (type == typeof(SVDataControlProperty))
                    {
                        // Data controls get font and layout rows, resize-font rows and the
                        // data-source Type dropdown. They then get rows that depend on the kind of
                        // data bound to the control, which is found through the cached
                        // listDataElabItem.
                        SVDataControlProperty pd = _property as SVDataControlProperty;
                        SetDefaultProperties(pd, ref index, catItems, localItems);
                        if (!pd.IsLottieChild())
                        {
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(192, "Font"), pd.FontName, pd.FontNames));
                            cmbItem.Tag = MultiLang.ml.ml_string(192, "Font");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(colItem = new(MultiLang.ml.ml_string(193, "Color"), pd.ForeColor));
                            colItem.Tag = MultiLang.ml.ml_string(193, "Color");
                            colItem.ValueChanged += colItem_ValueChanged;
                            colItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(strItem = new(MultiLang.ml.ml_string(254, "Margin(Left, Top, Right, Bottom)"), pd.MarginElement));
                            strItem.Tag = MultiLang.ml.ml_string(244, "Margin");
                            strItem.ValueChanged += strItem_ValueChanged;
                            strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(319, "Limit text"), pd.ClipTransition));
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.Tag = MultiLang.ml.ml_string(319, "Limit text");
                            boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        SVPropertyGrid.PropertyItemBoolean boolItemResizeFontOnString;
                        localItems.Add(boolItemResizeFontOnString = new(MultiLang.ml.ml_string(488, "Resize font on string"), pd.ResizeFontOnString));
                        boolItemResizeFontOnString.ValueChanged += boolItem_ValueChanged;
                        boolItemResizeFontOnString.Tag = MultiLang.ml.ml_string(488, "Resize font on string");
                        boolItemResizeFontOnString.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        // The mode dropdown exists only while ResizeFontOnString is true. Toggling
                        // that flag goes through SetBoolItem, which queues another
                        // RefreshProperies. The row count then changes, and the grid is reloaded
                        // to show or hide this row.
                        if (pd.ResizeFontOnString)
                        {
                            SVPropertyGrid.PropertyItemDropDownList cmbItemResizeFontOnString;
                            localItems.Add(cmbItemResizeFontOnString = new(MultiLang.ml.ml_string(566, "Resize font on string mode"), listResizeFontOnStringModeList[(int)pd.ResizeFontOnStringMode], listResizeFontOnStringModeString));
                            cmbItemResizeFontOnString.ValueChanged += cmbItem_ValueChanged;
                            cmbItemResizeFontOnString.Tag = MultiLang.ml.ml_string(566, "Resize font on string mode");
                            cmbItemResizeFontOnString.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(487, "Use nation flag"), pd.UseNationFlag));
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.Tag = MultiLang.ml.ml_string(487, "Use nation flag");
                        boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        // listDataElabItem and dataElabItemString are fields filled only on the
                        // first refresh that finds the list empty; later refreshes reuse both. The
                        // data control panel branch shares the same cache, so whichever branch
                        // runs first builds it.
                        if (listDataElabItem.Count == 0)
                        {
                            // Create List of Element Viewable on Designer
                            foreach (var del in App.ResourceData)
                            {
                                // Only DictionaryEntry items whose value is exactly a DataElabItem
                                // qualify. An item marked OnlyFalcon is kept only in Falcon
                                // setups, one marked OnlyDiving only in Diving setups, and one
                                // marked OnlyAuxsiliary is never kept.
                                if (del.GetType() == typeof(DictionaryEntry))
                                {
                                    DictionaryEntry entry = (DictionaryEntry)del;
                                    if (entry.Value.GetType() == typeof(DataElabItem))
                                    {
                                        entry = (DictionaryEntry)del;
                                        DataElabItem elabItem = entry.Value as DataElabItem;
                                        if (Globals.Instance.FalconVersion || !elabItem.OnlyFalcon)
                                        {
                                            if (Globals.Instance.DivingVersion || !elabItem.OnlyDiving)
                                            {
                                                if (!elabItem.OnlyAuxsiliary)
                                                {
                                                    listDataElabItem.Add((DictionaryEntry)del);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The cached list is stored sorted by Order, and the Type option
                            // string is built in that same order by joining each DataName with a
                            // pipe. With two items of Order 2 and 1 named B and A, the string
                            // becomes A|B and the list holds A's entry first.
                            listDataElabItem = listDataElabItem.OrderBy(x => (x.Value as DataElabItem).Order).ToList();
                            foreach (DictionaryEntry key in listDataElabItem.OrderBy(x => (x.Value as DataElabItem).Order))
                            {
                                dataElabItemString += (dataElabItemString == string.Empty ? "" : "|") + (key.Value as DataElabItem).DataName;
                            }
                        }
                        // Data controls use the four-entry forced alignment list, so Auto is
                        // offered here, while text and counter controls use the three-entry list.
                        if (!pd.IsLottieChild())
                        {
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(262, "Text aligment"), listForcedTextAligmentList[(int)pd.ForcedTextAlignment], listForcedTextAligmentString));
                            cmbItem.Tag = MultiLang.ml.ml_string(262, "Text aligment");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        // The current data source is found by key. A SourceReference equal to an
                        // entry's key matches directly. One that only begins with the DatabaseCell
                        // name matches the single DatabaseCell entry, so every database reference
                        // shows that one Type option. If nothing matches, FirstOrDefault yields a
                        // default DictionaryEntry with a null Value.
                        DictionaryEntry kV = listDataElabItem.Where(x => pd.SourceReference == x.Key.ToString() ||
                                                                                               (pd.SourceReference.StartsWith(DataElab.DataType.DatabaseCell.ToString()) && x.Key.ToString() == DataElab.DataType.DatabaseCell.ToString()))
                                                                                               .FirstOrDefault();
                        // With no matching entry dI is null. The Type dropdown and all
                        // source-dependent rows are then skipped, and the Condition label gets no
                        // unit suffix.
                        DataElabItem dI = kV.Value as DataElabItem;
                        if (dI != null)
                        {
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(256, "Type"), dI.DataName, dataElabItemString));
                            cmbItem.Tag = MultiLang.ml.ml_string(256, "Type");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            // These eight cell kinds get position rows. Every other kind falls
                            // through to the image and gap checks below.
                            if (dI.DataType == DataElab.DataType.RankingCell ||
                                dI.DataType == DataElab.DataType.RankingLapCell ||
                                dI.DataType == DataElab.DataType.StartListCell ||
                                dI.DataType == DataElab.DataType.RankingHeatCell ||
                                dI.DataType == DataElab.DataType.RankingLapHeatCell ||
                                dI.DataType == DataElab.DataType.StartListHeatCell ||
                                dI.DataType == DataElab.DataType.TextFileCell ||
                                dI.DataType == DataElab.DataType.DatabaseCell
                                )
                            {
                                // The MiSpeaker Type choice applies only to ranking and start list
                                // cells. Text file and database cells skip it and always go to the
                                // Row and Column rows below.
                                if (dI.DataType != DataElab.DataType.TextFileCell && dI.DataType != DataElab.DataType.DatabaseCell)
                                {
                                    localItems.Add(cmbItem = new(MultiLang.ml.ml_string(463, "MiSpeaker Type"), listMiSpeakerTypeList[(int)pd.MiSpeakerType], listMiSpeakerTypeString));
                                    cmbItem.Tag = MultiLang.ml.ml_string(463, "MiSpeaker Type");
                                    cmbItem.ValueChanged += cmbItem_ValueChanged;
                                    cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                                }
                                // Two layouts follow. With FromRowColumn, or for text file and
                                // database cells, both Row and Column are shown. Otherwise a
                                // MiSpeaker data dropdown takes the place of Column and only Row
                                // remains, so the stored MiSpeakerType decides the row set at each
                                // refresh.
                                if (pd.MiSpeakerType == MiSpeakerTypeEnum.FromRowColumn || dI.DataType == DataElab.DataType.TextFileCell || dI.DataType == DataElab.DataType.DatabaseCell)
                                {
                                    catItems.Add(new("03 - " + MultiLang.ml.ml_string(399, "Secondary")));
                                    // The label reads Lane for the three heat cell kinds and Row
                                    // otherwise. The Tag is always the Row text, so both labels
                                    // reach intItem_ValueChanged under the same key.
                                    localItems.Add(intItem = new(dI.DataType == DataElab.DataType.RankingHeatCell || dI.DataType == DataElab.DataType.RankingLapHeatCell || dI.DataType == DataElab.DataType.StartListHeatCell ? MultiLang.ml.ml_string(316, "Lane") : MultiLang.ml.ml_string(257, "Row"), pd.Row));
                                    intItem.Tag = MultiLang.ml.ml_string(257, "Row");
                                    intItem.ValueChanged += intItem_ValueChanged;
                                    intItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                                    localItems.Add(intItem = new(MultiLang.ml.ml_string(258, "Column"), pd.Column));
                                    intItem.Tag = MultiLang.ml.ml_string(258, "Column");
                                    intItem.ValueChanged += intItem_ValueChanged;
                                    intItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                                }
                                else
                                {
                                    // Start list cells choose from the data list options; every
                                    // other cell kind in this path chooses from the data type
                                    // options.
                                    if (dI.DataType == DataElab.DataType.StartListCell || dI.DataType == DataElab.DataType.StartListHeatCell)
                                    {
                                        // The stored enum value is cast directly to a position. A
                                        // value of -1, or any position past the end, falls back to
                                        // 0, so an unknown value shows the first option instead of
                                        // throwing. A stored value of 99 would display the first
                                        // entry.
                                        int miSpeakerDataListTypeValue = (int)pd.MiSpeakerDataListType;
                                        if (miSpeakerDataListTypeValue == -1 || miSpeakerDataListTypeValue >= listMiSpeakerDataListTypeList.Count)
                                        {
                                            miSpeakerDataListTypeValue = 0;
                                        }

                                        localItems.Add(cmbItem = new(MultiLang.ml.ml_string(464, "MiSpeaker Data List Type"), listMiSpeakerDataListTypeList[miSpeakerDataListTypeValue], listMiSpeakerDataListTypeString));
                                        cmbItem.Tag = MultiLang.ml.ml_string(464, "MiSpeaker Data List Type");
                                        cmbItem.ValueChanged += cmbItem_ValueChanged;
                                        cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                                    }
                                    else
                                    {
                                        // Here the position comes from
                                        // MiSpeakerDataTypeConv.IndexOf rather than from the
                                        // enum's own number, so the options need not follow the
                                        // enum order. A result of -1 or one past the list shows
                                        // the first option.
                                        int miSpeakerDataTypeValue = MiSpeakerDataTypeConv.IndexOf(pd.MiSpeakerDataType);
                                        if (miSpeakerDataTypeValue == -1 || miSpeakerDataTypeValue >= listMiSpeakerDataTypeList.Count)
                                        {
                                            miSpeakerDataTypeValue = 0;
                                        }

                                        localItems.Add(cmbItem = new(MultiLang.ml.ml_string(451, "MiSpeaker Data Type"), listMiSpeakerDataTypeList[miSpeakerDataTypeValue], listMiSpeakerDataTypeString));
                                        cmbItem.Tag = MultiLang.ml.ml_string(451, "MiSpeaker Data Type");
                                        cmbItem.ValueChanged += cmbItem_ValueChanged;
                                        cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                                    }
                                    catItems.Add(new("03 - " + MultiLang.ml.ml_string(399, "Secondary")));
                                    localItems.Add(intItem = new(dI.DataType == DataElab.DataType.RankingHeatCell || dI.DataType == DataElab.DataType.RankingLapHeatCell || dI.DataType == DataElab.DataType.StartListHeatCell ? MultiLang.ml.ml_string(316, "Lane") : MultiLang.ml.ml_string(257, "Row"), pd.Row));
                                    intItem.Tag = MultiLang.ml.ml_string(257, "Row");
                                    intItem.ValueChanged += intItem_ValueChanged;
                                    intItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                                }
                            }
                            else if (dI.DataType == DataElab.DataType.Image || dI.DataType == DataElab.DataType.ImageBlue || dI.DataType == DataElab.DataType.CaptionImage)
                            {
                                // Image kinds get a folder row instead of position rows. The panel
                                // branch gives these kinds no extra rows.
                                catItems.Add(new("03 - " + MultiLang.ml.ml_string(399, "Secondary")));
                                localItems.Add(dirItem = new(MultiLang.ml.ml_string(505, "Image Directory"), pd.ImageDirectory));
                                dirItem.Tag = MultiLang.ml.ml_string(505, "Image Directory");
                                dirItem.ShowExpandButton = true;
                                dirItem.ValueChanged += dirItem_ValueChanged;
                                dirItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                            }
                            else if (dI.DataName.Contains(MultiLang.ml.ml_string(86, "Gap")))
                            {
                                // Gap kinds are detected by text: the DataName must contain the
                                // ml.ml_string result for id 86. The three best-time rows
                                // therefore depend on the entry's name rather than on its
                                // DataType.
                                if (!pd.IsLottieChild())
                                {
                                    catItems.Add(new("03 - " + MultiLang.ml.ml_string(399, "Secondary")));
                                    // The image row receives null as its second argument and the
                                    // stored path as its third. Its edits go through
                                    // imgItem_ValueChanged, which for data controls writes
                                    // BackgroundBestImage.
                                    localItems.Add(imgItem = new(MultiLang.ml.ml_string(363, "Background image best time"), null, pd.BackgroundBestImage));
                                    imgItem.Tag = MultiLang.ml.ml_string(363, "Background image best time");
                                    imgItem.ShowExpandButton = true;
                                    imgItem.ValueChanged += imgItem_ValueChanged;
                                    imgItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                                    localItems.Add(colItem = new(MultiLang.ml.ml_string(364, "Background color best time"), pd.BackgroundBestColor));
                                    colItem.Tag = MultiLang.ml.ml_string(364, "Background color best time");
                                    colItem.ValueChanged += colItem_ValueChanged;
                                    colItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                                    // The template file row shares strItem_ValueChanged with plain
                                    // text rows, so it is told apart from them only by its Tag.
                                    localItems.Add(fileItem = new(MultiLang.ml.ml_string(365, "Background template best time"), pd.BackgroundBestFileXamlTemplate));
                                    fileItem.Tag = MultiLang.ml.ml_string(365, "Background template best time");
                                    fileItem.ValueChanged += strItem_ValueChanged;
                                    fileItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                                }
                            }
                        }
                        // Link data exists is filed under the Transition category with prefix 11,
                        // while Condition stays in Main, so these two rows appear in different
                        // groups.
                        if (!pd.IsLottieChild())
                        {
                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(259, "Link data exists"), pd.LinkDataToVisibility));
                            boolItem.Tag = MultiLang.ml.ml_string(259, "Link data exists");
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.CategoryKey = "11 - " + MultiLang.ml.ml_string(400, "Transition");
                            // The Condition label gets a [ms] suffix when the bound data is time
                            // formatted. The Tag never carries the suffix, so routing is the same
                            // either way.
                            localItems.Add(strItem = new(MultiLang.ml.ml_string(662, "Condition") + (dI != null && dI.DataFormat == DataFormatType.Time ? "[ms]" : string.Empty), pd.Condition));
                            strItem.Tag = MultiLang.ml.ml_string(662, "Condition");
                            strItem.ValueChanged += strItem_ValueChanged;
                            strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                    }
                    else if (type == typeof(SVDataControlPanelProperty))
                    {
                        // Data control panels reuse the same cache and dropdowns but differ in
                        // four ways. The source lookup needs an exact key match with no
                        // DatabaseCell prefix rule. No IsLottieChild check applies, and no font or
                        // color rows are added. Image kinds get no extra rows.
                        SVDataControlPanelProperty pd = _property as SVDataControlPanelProperty;
                        SetDefaultProperties(pd, ref index, catItems, localItems);
                        if (listDataElabItem.Count == 0)
                        {
                            // Create List of Element Viewable on Designer
                            foreach (var del in App.ResourceData)
                            {
                                if (del.GetType() == typeof(DictionaryEntry))
                                {
                                    DictionaryEntry entry = (DictionaryEntry)del;
                                    if (entry.Value.GetType() == typeof(DataElabItem))
                                    {
                                        entry = (DictionaryEntry)del;
                                        DataElabItem elabItem = entry.Value as DataElabItem;
                                        if (Globals.Instance.FalconVersion || !elabItem.OnlyFalcon)
                                        {
                                            if (Globals.Instance.DivingVersion || !elabItem.OnlyDiving)
                                            {
                                                if (!elabItem.OnlyAuxsiliary)
                                                {
                                                    listDataElabItem.Add((DictionaryEntry)del);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            listDataElabItem = listDataElabItem.OrderBy(x => (x.Value as DataElabItem).Order).ToList();
                            foreach (DictionaryEntry key in listDataElabItem.OrderBy(x => (x.Value as DataElabItem).Order))
                            {
                                dataElabItemString += (dataElabItemString == string.Empty ? "" : "|") + (key.Value as DataElabItem).DataName;
                            }
                        }
                        // Exact match only: a reference that merely starts with the DatabaseCell
                        // name finds nothing here. That leaves dI null and skips every
                        // source-dependent row.
                        DictionaryEntry kV = listDataElabItem.Where(x => x.Key.ToString() == pd.SourceReference).FirstOrDefault();
                        DataElabItem dI = kV.Value as DataElabItem;
                        if (dI != null)
                        {
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(256, "Type"), dI.DataName, dataElabItemString));
                            cmbItem.Tag = MultiLang.ml.ml_string(256, "Type");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            if (dI.DataType == DataElab.DataType.RankingCell ||
                                dI.DataType == DataElab.DataType.RankingLapCell ||
                                dI.DataType == DataElab.DataType.StartListCell ||
                                dI.DataType == DataElab.DataType.RankingHeatCell ||
                                dI.DataType == DataElab.DataType.RankingLapHeatCell ||
                                dI.DataType == DataElab.DataType.StartListHeatCell ||
                                dI.DataType == DataElab.DataType.TextFileCell ||
                                dI.DataType == DataElab.DataType.DatabaseCell)
                            {
                                if (dI.DataType != DataElab.DataType.TextFileCell && dI.DataType != DataElab.DataType.DatabaseCell)
                                {
                                    localItems.Add(cmbItem = new(MultiLang.ml.ml_string(463, "MiSpeaker Type"), listMiSpeakerTypeList[(int)pd.MiSpeakerType], listMiSpeakerTypeString));
                                    cmbItem.Tag = MultiLang.ml.ml_string(463, "MiSpeaker Type");
                                    cmbItem.ValueChanged += cmbItem_ValueChanged;
                                    cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                                }
                                if (pd.MiSpeakerType == MiSpeakerTypeEnum.FromRowColumn || dI.DataType == DataElab.DataType.TextFileCell || dI.DataType == DataElab.DataType.DatabaseCell)
                                {
                                    catItems.Add(new("03 - " + MultiLang.ml.ml_string(399, "Secondary")));
                                    localItems.Add(intItem = new(dI.DataType == DataElab.DataType.RankingHeatCell || dI.DataType == DataElab.DataType.RankingLapHeatCell || dI.DataType == DataElab.DataType.StartListHeatCell ? MultiLang.ml.ml_string(316, "Lane") : MultiLang.ml.ml_string(257, "Row"), pd.Row));
                                    intItem.Tag = MultiLang.ml.ml_string(257, "Row");
                                    intItem.ValueChanged += intItem_ValueChanged;
                                    intItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                                    localItems.Add(intItem = new(MultiLang.ml.ml_string(258, "Column"), pd.Column));
                                    intItem.Tag = MultiLang.ml.ml_string(258, "Column");
                                    intItem.ValueChanged += intItem_ValueChanged;
                                    intItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                                }
                                else
                                {
                                    if (dI.DataType == DataElab.DataType.StartListCell || dI.DataType == DataElab.DataType.StartListHeatCell)
                                    {
                                        int miSpeakerDataListTypeValue = (int)pd.MiSpeakerDataListType;
                                        if (miSpeakerDataListTypeValue == -1 || miSpeakerDataListTypeValue >= listMiSpeakerDataListTypeList.Count)
                                        {
                                            miSpeakerDataListTypeValue = 0;
                                        }

                                        localItems.Add(cmbItem = new(MultiLang.ml.ml_string(464, "MiSpeaker Data List Type"), listMiSpeakerDataListTypeList[miSpeakerDataListTypeValue], listMiSpeakerDataListTypeString));
                                        cmbItem.Tag = MultiLang.ml.ml_string(464, "MiSpeaker Data List Type");
                                        cmbItem.ValueChanged += cmbItem_ValueChanged;
                                        cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                                    }
                                    else
                                    {
                                        int miSpeakerDataTypeValue = MiSpeakerDataTypeConv.IndexOf(pd.MiSpeakerDataType);
                                        if (miSpeakerDataTypeValue == -1 || miSpeakerDataTypeValue >= listMiSpeakerDataTypeList.Count)
                                        {
                                            miSpeakerDataTypeValue = 0;
                                        }

                                        localItems.Add(cmbItem = new(MultiLang.ml.ml_string(451, "MiSpeaker Data Type"), listMiSpeakerDataTypeList[miSpeakerDataTypeValue], listMiSpeakerDataTypeString));
                                        cmbItem.Tag = MultiLang.ml.ml_string(451, "MiSpeaker Data Type");
                                        cmbItem.ValueChanged += cmbItem_ValueChanged;
                                        cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                                    }
                                    catItems.Add(new("03 - " + MultiLang.ml.ml_string(399, "Secondary")));
                                    localItems.Add(intItem = new(dI.DataType == DataElab.DataType.RankingHeatCell || dI.DataType == DataElab.DataType.RankingLapHeatCell || dI.DataType == DataElab.DataType.StartListHeatCell ? MultiLang.ml.ml_string(316, "Lane") : MultiLang.ml.ml_string(257, "Row"), pd.Row));
                                    intItem.Tag = MultiLang.ml.ml_string(257, "Row");
                                    intItem.ValueChanged += intItem_ValueChanged;
                                    intItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                                }
                            }
                            else if (dI.DataType == DataElab.DataType.Image || dI.DataType == DataElab.DataType.ImageBlue || dI.DataType == DataElab.DataType.CaptionImage)
                            {
                                // => Not necessary for control panel
                            }
                            else if (dI.DataName.Contains(MultiLang.ml.ml_string(86, "Gap")))
                            {
                                catItems.Add(new("03 - " + MultiLang.ml.ml_string(399, "Secondary")));
                                localItems.Add(imgItem = new(MultiLang.ml.ml_string(363, "Background image best time"), null, pd.BackgroundBestImage));
                                imgItem.Tag = MultiLang.ml.ml_string(363, "Background image best time");
                                imgItem.ShowExpandButton = true;
                                imgItem.ValueChanged += imgItem_ValueChanged;
                                imgItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                                localItems.Add(colItem = new(MultiLang.ml.ml_string(364, "Background color best time"), pd.BackgroundBestColor));
                                colItem.Tag = MultiLang.ml.ml_string(364, "Background color best time");
                                colItem.ValueChanged += colItem_ValueChanged;
                                colItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                                localItems.Add(fileItem = new(MultiLang.ml.ml_string(365, "Background template best time"), pd.BackgroundBestFileXamlTemplate));
                                fileItem.Tag = MultiLang.ml.ml_string(365, "Background template best time");
                                fileItem.ValueChanged += strItem_ValueChanged;
                                fileItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                            }
                        }
                        // Link data exists and Condition are added for panels whether or not a
                        // source entry was found.
                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(259, "Link data exists"), pd.LinkDataToVisibility));
                        boolItem.Tag = MultiLang.ml.ml_string(259, "Link data exists");
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.CategoryKey = "11 - " + MultiLang.ml.ml_string(400, "Transition");
                        localItems.Add(strItem = new(MultiLang.ml.ml_string(662, "Condition") + (dI != null && dI.DataFormat == DataFormatType.Time ? "[ms]" : string.Empty), pd.Condition));
                        strItem.Tag = MultiLang.ml.ml_string(662, "Condition");
                        strItem.ValueChanged += strItem_ValueChanged;
                        strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                    }
                    else if (type == typeof(SVDockPanelProperty))
                    {
                        SVDockPanelProperty p = _property as SVDockPanelProperty;
                        SetDefaultProperties(p, ref index, catItems, localItems);

                        // Dock panels add only the alignment dropdown, indexed by ControlDock's
                        // integer value into Left, Top, Right, Bottom.
                        localItems.Add(cmbItem = new(MultiLang.ml.ml_string(260, "Alignment"), listControDockList[(int)p.ControlDock], listControDockString));
                        cmbItem.Tag = MultiLang.ml.ml_string(260, "Alignment");
                        cmbItem.ValueChanged += cmbItem_ValueChanged;
                        cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                    }
                    else if (type == typeof(SVPanelProperty) || type == typeof(SVDBPanelProperty))
                    {
                        // Plain and database panels are both read through SVPanelProperty for the
                        // shared rows; the database panel rows follow in the nested check.
                        SVPanelProperty p = _property as SVPanelProperty;
                        SetDefaultProperties(p, ref index, catItems, localItems);

                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(194, "Limit transition"), p.ClipTransition));
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.Tag = MultiLang.ml.ml_string(194, "Limit transition");
                        boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(524, "Animate items"), p.AnimateChildren));
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.Tag = MultiLang.ml.ml_string(524, "Animate items");
                        boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                        if (type == typeof(SVDBPanelProperty))
                        {
                            SVDBPanelProperty pd = _property as SVDBPanelProperty;

                            // The SQL row uses the literal Tag SQLString instead of an
                            // ml.ml_string result. Every SQL row in this method uses the same
                            // literal, and every one goes to memoItem_ValueChanged.
                            localItems.Add(memoItem = new(MultiLang.ml.ml_string(525, "SQL String"), pd.SQLString));
                            memoItem.Tag = "SQLString";
                            memoItem.ShowExpandButton = true;
                            memoItem.ValueChanged += memoItem_ValueChanged;
                            memoItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                            // The label carries the unit in seconds; the Tag is the unitless
                            // Refresh Time text.
                            localItems.Add(intItem = new(MultiLang.ml.ml_string(549, "Refresh Time[s]"), pd.PollingTime));
                            intItem.ValueChanged += intItem_ValueChanged;
                            intItem.Tag = MultiLang.ml.ml_string(506, "Refresh Time");
                            intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(259, "Link data exists"), pd.LinkDataToVisibility));
                            boolItem.Tag = MultiLang.ml.ml_string(259, "Link data exists");
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.CategoryKey = "11 - " + MultiLang.ml.ml_string(400, "Transition");
                            localItems.Add(strItem = new(MultiLang.ml.ml_string(662, "Condition"), pd.Condition));
                            strItem.Tag = MultiLang.ml.ml_string(662, "Condition");
                            strItem.ValueChanged += strItem_ValueChanged;
                            strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                            localItems.Add(strItem = new(MultiLang.ml.ml_string(272, "Numbers"), pd.DataText));
                            strItem.Tag = MultiLang.ml.ml_string(272, "Numbers");
                            strItem.ValueChanged += strItem_ValueChanged;
                            strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(709, "Refresh on stop tick event"), pd.RefreshOnTickStopEvent));
                            boolItem.Tag = MultiLang.ml.ml_string(709, "Refresh on stop tick event");
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                    }
                    else if (type == typeof(SVPanel3DProperty))
                    {
                        SVPanel3DProperty p = _property as SVPanel3DProperty;
                        SetDefaultProperties(p, ref index, catItems, localItems);

                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(194, "Limit transition"), p.ClipTransition));
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.Tag = MultiLang.ml.ml_string(194, "Limit transition");
                        boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                        // 3D rows use the literal category 04 - 3D, not an ml.ml_string result.
                        catItems.Add(new("04 - 3D"));
                        // Internal width and height are shown rounded to whole numbers. Math.Round
                        // by default rounds halves to even, so 12.5 shows as 12 and 13.5 as 14.
                        localItems.Add(doubleItem = new(MultiLang.ml.ml_string(387, "Internal width"), Math.Round(p.InternalWidth)));
                        doubleItem.Tag = MultiLang.ml.ml_string(387, "Internal width");
                        doubleItem.ValueChanged += doubleItem_ValueChanged;
                        doubleItem.CategoryKey = "04 - 3D";

                        localItems.Add(doubleItem = new(MultiLang.ml.ml_string(388, "Internal height"), Math.Round(p.InternalHeight)));
                        doubleItem.Tag = MultiLang.ml.ml_string(388, "Internal height");
                        doubleItem.ValueChanged += doubleItem_ValueChanged;
                        doubleItem.CategoryKey = "04 - 3D";
                        // Lane background picks from No Lanes, Lanes 8 and Lanes 10 by
                        // LaneVisible's integer value.
                        localItems.Add(cmbItem = new(MultiLang.ml.ml_string(389, "Lane background"), listLaneBackgroundList[(int)p.LaneVisible], listLaneBackgroundString));
                        cmbItem.Tag = MultiLang.ml.ml_string(389, "Lane background");
                        cmbItem.ValueChanged += cmbItem_ValueChanged;
                        cmbItem.CategoryKey = "04 - 3D";
                    }
                    else if (type == typeof(SVLottieProperty))
                    {
                        // Lottie elements show their layers as one multi-line memo. No
                        // ValueChanged handler is attached, so text typed into this row is not
                        // written back by any handler here.
                        SVLottieProperty p = _property as SVLottieProperty;
                        SetDefaultProperties(p, ref index, catItems, localItems);

                        catItems.Add(new("02 - Layers"));
                        // Each entry from GetLottieLayersNameWithInfo becomes one line, joined
                        // with Environment.NewLine.
                        localItems.Add(memoItem = new("Layers", string.Join(Environment.NewLine, p.GetLottieLayersNameWithInfo().ToArray())));
                        memoItem.Tag = "Layers";
                        memoItem.ShowExpandButton = true;
                        memoItem.CategoryKey = "02 - Layers";
                    }
                    else if (type == typeof(SVTextProperty) || type == typeof(SVDBTextProperty))
                    {
                        // Text and database text share this branch. Database text swaps the plain
                        // Text row for SQL, polling, nation flag, data link, condition and
                        // tick-stop rows.
                        SVTextProperty p = _property as SVTextProperty;
                        SetDefaultProperties(p, ref index, catItems, localItems);

                        if (type == typeof(SVDBTextProperty))
                        {
                            SVDBTextProperty pd = _property as SVDBTextProperty;

                            localItems.Add(memoItem = new(MultiLang.ml.ml_string(525, "SQL String"), pd.SQLString));
                            memoItem.Tag = "SQLString";
                            memoItem.ShowExpandButton = true;
                            memoItem.ValueChanged += memoItem_ValueChanged;
                            memoItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                            localItems.Add(intItem = new(MultiLang.ml.ml_string(549, "Refresh Time[s]"), pd.PollingTime));
                            intItem.ValueChanged += intItem_ValueChanged;
                            intItem.Tag = MultiLang.ml.ml_string(506, "Refresh Time");
                            intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(487, "Use nation flag"), pd.UseNationFlag));
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.Tag = MultiLang.ml.ml_string(487, "Use nation flag");
                            boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(259, "Link data exists"), pd.LinkDataToVisibility));
                            boolItem.Tag = MultiLang.ml.ml_string(259, "Link data exists");
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.CategoryKey = "11 - " + MultiLang.ml.ml_string(400, "Transition");
                            localItems.Add(strItem = new(MultiLang.ml.ml_string(662, "Condition"), pd.Condition));
                            strItem.Tag = MultiLang.ml.ml_string(662, "Condition");
                            strItem.ValueChanged += strItem_ValueChanged;
                            strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(709, "Refresh on stop tick event"), pd.RefreshOnTickStopEvent));
                            boolItem.Tag = MultiLang.ml.ml_string(709, "Refresh on stop tick event");
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        else
                        {
                            localItems.Add(strItem = new(MultiLang.ml.ml_string(261, "Text"), p.DataText));
                            strItem.Tag = MultiLang.ml.ml_string(261, "Text");
                            strItem.ValueChanged += strItem_ValueChanged;
                            strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(488, "Resize font on string"), p.ResizeFontOnString));
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.Tag = MultiLang.ml.ml_string(488, "Resize font on string");
                        boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        if (p.ResizeFontOnString)
                        {
                            SVPropertyGrid.PropertyItemDropDownList cmbItemResizeFontOnString;
                            localItems.Add(cmbItemResizeFontOnString = new(MultiLang.ml.ml_string(566, "Resize font on string mode"), listResizeFontOnStringModeList[(int)p.ResizeFontOnStringMode], listResizeFontOnStringModeString));
                            cmbItemResizeFontOnString.ValueChanged += cmbItem_ValueChanged;
                            cmbItemResizeFontOnString.Tag = MultiLang.ml.ml_string(566, "Resize font on string mode");
                            cmbItemResizeFontOnString.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        // When IsLottieChild returns true, text keeps its Text and resize rows but
                        // loses font, color, margin, alignment and scrolling rows.
                        if (!p.IsLottieChild())
                        {
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(192, "Font"), p.FontName, p.FontNames));
                            cmbItem.Tag = MultiLang.ml.ml_string(192, "Font");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(colItem = new(MultiLang.ml.ml_string(193, "Color"), p.ForeColor));
                            colItem.Tag = MultiLang.ml.ml_string(193, "Color");
                            colItem.ValueChanged += colItem_ValueChanged;
                            colItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(strItem = new(MultiLang.ml.ml_string(243, "Margin(Left, Top, Right, Bottom)"), p.MarginElement));
                            strItem.Tag = MultiLang.ml.ml_string(244, "Margin");
                            strItem.ValueChanged += strItem_ValueChanged;
                            strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(262, "Text aligment"), listTextAligmentList[(int)p.TextAligment], listTextAligmentString));
                            cmbItem.Tag = MultiLang.ml.ml_string(262, "Text aligment");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            // The scrolling rate label gives 1/ms as its unit, and ScrollingRate
                            // is shown as stored.
                            localItems.Add(doubleItem = new(MultiLang.ml.ml_string(263, "Scrolling speed[1/ms]"), p.ScrollingRate));
                            doubleItem.Tag = MultiLang.ml.ml_string(264, "Scrolling speed");
                            doubleItem.ValueChanged += doubleItem_ValueChanged;
                            doubleItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(265, "Continuous scrolling"), p.ScrollingContinuous));
                            boolItem.Tag = MultiLang.ml.ml_string(265, "Continuous scrolling");
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(489, "Scrolling Direction"), listScrollingDirectionList[(int)p.ScrollingDirection], listScrollingDirectionString));
                            cmbItem.Tag = MultiLang.ml.ml_string(489, "Scrolling Direction");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(390, "Limit scroll"), p.ClipTransition));
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.Tag = MultiLang.ml.ml_string(390, "Limit scroll");
                            boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                    }
                    else if (type == typeof(SVListProperty) || type == typeof(SVRequestListProperty) || type == typeof(SVDBListProperty) || type == typeof(SVDBRequestListProperty))
                    {
                        // Four list types share this branch. The request variants lose Template
                        // First, First always visible, Max number of elements and From row, and
                        // the two database variants lose List type. Every variant gets the
                        // template, alternate template, display mode, margin, insert time, limit
                        // and Rows Image rows.
                        SVListProperty p = _property as SVListProperty;

                        SetDefaultProperties(p, ref index, catItems, localItems);
                        // Template rows are edited through strItem_ValueChanged, so they are told
                        // apart from other string rows only by Tag.
                        localItems.Add(templateItem = new(MultiLang.ml.ml_string(212, "Template"), p.FileXamlTemplate));
                        templateItem.Tag = MultiLang.ml.ml_string(212, "Template");
                        templateItem.ValueChanged += strItem_ValueChanged;
                        templateItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        if (type != typeof(SVDBRequestListProperty) && type != typeof(SVRequestListProperty))
                        {
                            localItems.Add(templateItem = new(MultiLang.ml.ml_string(273, "Template First"), p.FileXamlTemplateFirst));
                            templateItem.Tag = MultiLang.ml.ml_string(273, "Template First");
                            templateItem.ValueChanged += strItem_ValueChanged;
                            templateItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        localItems.Add(templateItem = new(MultiLang.ml.ml_string(651, "Template Alternate"), p.FileXamlTemplateAlternate));
                        templateItem.Tag = MultiLang.ml.ml_string(651, "Template Alternate");
                        templateItem.ValueChanged += strItem_ValueChanged;
                        templateItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        if (type != typeof(SVDBListProperty) && type != typeof(SVDBRequestListProperty))
                        {
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(274, "List type"), listTypeList[(int)p.ListType], listTypeString));
                            cmbItem.Tag = MultiLang.ml.ml_string(274, "List type");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        SVPropertyGrid.PropertyItemDropDownList cmbItem2;
                        // The display mode dropdown is indexed by ListDisplayMode's integer value.
                        // The rows after it depend on the stored mode, so the row set follows that
                        // mode at each refresh.
                        localItems.Add(cmbItem2 = new(MultiLang.ml.ml_string(266, "Visualization"), listDisplayModeList[(int)p.ListDisplayMode], listDisplayModeString));
                        cmbItem2.Tag = MultiLang.ml.ml_string(266, "Visualization");
                        cmbItem2.ValueChanged += cmbItem_ValueChanged;
                        cmbItem2.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        // First always visible and Inverse hide rows are left out for the
                        // LeftScrolling and OneByOne modes.
                        if (p.ListDisplayMode != ListDisplayModeEnum.LeftScrolling && p.ListDisplayMode != ListDisplayModeEnum.OneByOne)
                        {
                            if (type != typeof(SVDBRequestListProperty) && type != typeof(SVRequestListProperty))
                            {
                                localItems.Add(boolItem = new(MultiLang.ml.ml_string(275, "First always visible"), p.FirstVisible));
                                boolItem.Tag = MultiLang.ml.ml_string(275, "First always visible");
                                boolItem.ValueChanged += boolItem_ValueChanged;
                                boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            }
                            SVPropertyGrid.PropertyItemBoolean boolItem2;
                            localItems.Add(boolItem2 = new(MultiLang.ml.ml_string(472, "Inverse hide rows"), p.InverseHideRows));
                            boolItem2.Tag = MultiLang.ml.ml_string(472, "Inverse hide rows");
                            boolItem2.ValueChanged += boolItem_ValueChanged;
                            boolItem2.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        // At most one of these mode rows appears: PageAutoSize gets a page size
                        // limit, LeftScrolling the scrolling trio, Page a page time and OneByOne a
                        // cyclic time. OneByOne's Cyclic time row edits PageRate under the Page
                        // time Tag, so both modes reach the same key.
                        if (p.ListDisplayMode == ListDisplayModeEnum.PageAutoSize)
                        {
                            localItems.Add(intItem = new(MultiLang.ml.ml_string(637, "Max number of elements for page"), p.MaxItemsForPage));
                            intItem.Tag = MultiLang.ml.ml_string(637, "Max number of elements for page");
                            intItem.ValueChanged += intItem_ValueChanged;
                            intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        else if (p.ListDisplayMode == ListDisplayModeEnum.LeftScrolling)
                        {
                            localItems.Add(doubleItem = new(MultiLang.ml.ml_string(263, "Scrolling speed[1/ms]"), p.ScrollingRate));
                            doubleItem.Tag = MultiLang.ml.ml_string(264, "Scrolling speed");
                            doubleItem.ValueChanged += doubleItem_ValueChanged;
                            doubleItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(265, "Continuous scrolling"), p.ScrollingContinuous));
                            boolItem.Tag = MultiLang.ml.ml_string(265, "Continuous scrolling");
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(489, "Scrolling Direction"), listScrollingDirectionList[(int)p.ScrollingDirection], listScrollingDirectionString));
                            cmbItem.Tag = MultiLang.ml.ml_string(489, "Scrolling Direction");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        else if (p.ListDisplayMode == ListDisplayModeEnum.Page)
                        {
                            localItems.Add(doubleItem = new(MultiLang.ml.ml_string(267, "Page time[ms]"), p.PageRate));
                            doubleItem.Tag = MultiLang.ml.ml_string(268, "Page time");
                            doubleItem.ValueChanged += doubleItem_ValueChanged;
                            doubleItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        else if (p.ListDisplayMode == ListDisplayModeEnum.OneByOne)
                        {
                            localItems.Add(doubleItem = new(MultiLang.ml.ml_string(269, "Cyclic time[ms]"), p.PageRate));
                            doubleItem.Tag = MultiLang.ml.ml_string(268, "Page time");
                            doubleItem.ValueChanged += doubleItem_ValueChanged;
                            doubleItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        if (type != typeof(SVDBRequestListProperty) && type != typeof(SVRequestListProperty))
                        {
                            localItems.Add(intItem = new(MultiLang.ml.ml_string(270, "Max number of elements"), p.MaxItemCount));
                            intItem.Tag = MultiLang.ml.ml_string(270, "Max number of elements");
                            intItem.ValueChanged += intItem_ValueChanged;
                            intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(intItem = new(MultiLang.ml.ml_string(465, "From row"), p.FromRow));
                            intItem.Tag = MultiLang.ml.ml_string(465, "From row");
                            intItem.ValueChanged += intItem_ValueChanged;
                            intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        SVPropertyGrid.PropertyItemDouble doubleItem2;


                        // List margin goes into a double row. Text and counter controls put their
                        // MarginElement into a string row labelled with four sides.
                        localItems.Add(doubleItem2 = new(MultiLang.ml.ml_string(244, "Margin"), p.MarginElement));
                        doubleItem2.Tag = MultiLang.ml.ml_string(244, "Margin");
                        doubleItem2.ValueChanged += doubleItem_ValueChanged;
                        doubleItem2.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        // The insert delay is stored as a TimeSpan and shown as total
                        // milliseconds, so 1.5 seconds shows as 1500.
                        localItems.Add(doubleItem2 = new(MultiLang.ml.ml_string(547, "Time to insert element[ms]"), p.TimeInsertControl.TotalMilliseconds));
                        doubleItem2.Tag = MultiLang.ml.ml_string(271, "Time to insert element");
                        doubleItem2.ValueChanged += doubleItem_ValueChanged;
                        doubleItem2.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        SVPropertyGrid.PropertyItemBoolean boolItem3;
                        localItems.Add(boolItem3 = new(MultiLang.ml.ml_string(194, "Limit transition"), p.ClipTransition));
                        boolItem3.ValueChanged += boolItem_ValueChanged;
                        boolItem3.Tag = MultiLang.ml.ml_string(194, "Limit transition");
                        boolItem3.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        // Insert direction applies only to Page mode.
                        if (p.ListDisplayMode == ListDisplayModeEnum.Page)
                        {
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(440, "Insert direction"), listInsertDirectionList[(int)p.InsertDirection], listInsertDirectionString));
                            cmbItem.Tag = MultiLang.ml.ml_string(440, "Insert direction");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        // Both request list variants get a Numbers row bound to DataText.
                        if (type == typeof(SVDBRequestListProperty))
                        {
                            SVDBRequestListProperty pd = _property as SVDBRequestListProperty;
                            localItems.Add(strItem = new(MultiLang.ml.ml_string(272, "Numbers"), pd.DataText));
                            strItem.Tag = MultiLang.ml.ml_string(272, "Numbers");
                            strItem.ValueChanged += strItem_ValueChanged;
                            strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        else if (type == typeof(SVRequestListProperty))
                        {
                            SVRequestListProperty pd = _property as SVRequestListProperty;
                            localItems.Add(strItem = new(MultiLang.ml.ml_string(272, "Numbers"), pd.DataText));
                            strItem.Tag = MultiLang.ml.ml_string(272, "Numbers");
                            strItem.ValueChanged += strItem_ValueChanged;
                            strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }

                        localItems.Add(imgItem = new(MultiLang.ml.ml_string(614, "Rows Image"), null, p.BackgroundListImage));
                        imgItem.Tag = MultiLang.ml.ml_string(614, "Rows Image");
                        imgItem.ShowExpandButton = true;
                        imgItem.ValueChanged += imgItem_ValueChanged;
                        imgItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        // Database list variants add SQL, polling, tick-stop refresh and data link
                        // rows. As in the other branches, the data link row goes to the Transition
                        // category.
                        if (type == typeof(SVDBListProperty))
                        {
                            SVDBListProperty pd = _property as SVDBListProperty;

                            localItems.Add(memoItem = new(MultiLang.ml.ml_string(525, "SQL String"), pd.SQLString));
                            memoItem.Tag = "SQLString";
                            memoItem.ShowExpandButton = true;
                            memoItem.ValueChanged += memoItem_ValueChanged;
                            memoItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                            localItems.Add(intItem = new(MultiLang.ml.ml_string(549, "Refresh Time[s]"), pd.PollingTime));
                            intItem.ValueChanged += intItem_ValueChanged;
                            intItem.Tag = MultiLang.ml.ml_string(545, "Refresh Time");
                            intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(709, "Refresh on stop tick event"), pd.RefreshOnTickStopEvent));
                            boolItem.Tag = MultiLang.ml.ml_string(709, "Refresh on stop tick event");
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(259, "Link data exists"), pd.LinkDataToVisibility));
                            boolItem.Tag = MultiLang.ml.ml_string(259, "Link data exists");
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.CategoryKey = "11 - " + MultiLang.ml.ml_string(400, "Transition");
                        }
                        else if (type == typeof(SVDBRequestListProperty))
                        {
                            SVDBRequestListProperty pd = _property as SVDBRequestListProperty;

                            localItems.Add(memoItem = new(MultiLang.ml.ml_string(525, "SQL String"), pd.SQLString));
                            memoItem.Tag = "SQLString";
                            memoItem.ShowExpandButton = true;
                            memoItem.ValueChanged += memoItem_ValueChanged;
                            memoItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                            localItems.Add(intItem = new(MultiLang.ml.ml_string(549, "Refresh Time[s]"), pd.PollingTime));
                            intItem.ValueChanged += intItem_ValueChanged;
                            intItem.Tag = MultiLang.ml.ml_string(506, "Refresh Time");
                            intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(709, "Refresh on stop tick event"), pd.RefreshOnTickStopEvent));
                            boolItem.Tag = MultiLang.ml.ml_string(709, "Refresh on stop tick event");
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(259, "Link data exists"), pd.LinkDataToVisibility));
                            boolItem.Tag = MultiLang.ml.ml_string(259, "Link data exists");
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.CategoryKey = "11 - " + MultiLang.ml.ml_string(400, "Transition");
                        }
                        // AlwaysVisible gets an insert animation duration, and FIFOStack and
                        // FIFOWrap get a move animation duration; the other modes get neither.
                        if (p.ListDisplayMode == ListDisplayModeEnum.AlwaysVisible)
                        {
                            localItems.Add(intItem = new(MultiLang.ml.ml_string(673, "Insert animation duration[ms]"), p.InsertAnimationDuration));
                            intItem.Tag = MultiLang.ml.ml_string(663, "Insert animation duration");
                            intItem.ValueChanged += intItem_ValueChanged;
                            intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        else if (p.ListDisplayMode == ListDisplayModeEnum.FIFOStack || p.ListDisplayMode == ListDisplayModeEnum.FIFOWrap)
                        {
                            localItems.Add(intItem = new(MultiLang.ml.ml_string(664, "Move animation duration[ms]"), p.MoveAnimationDuration));
                            intItem.Tag = MultiLang.ml.ml_string(665, "Move animation duration");
                            intItem.ValueChanged += intItem_ValueChanged;
                            intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                        // Condition is offered only for the plain and database list, not for the
                        // request variants.
                        if (type == typeof(SVDBListProperty) || type == typeof(SVListProperty))
                        {
                            localItems.Add(strItem = new(MultiLang.ml.ml_string(662, "Condition"), p.Condition));
                            strItem.Tag = MultiLang.ml.ml_string(662, "Condition");
                            strItem.ValueChanged += strItem_ValueChanged;
                            strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        }
                    }
                    else if (type == typeof(SVCounterProperty))
                    {
                        // Counters always show their text. The font, layout, alignment and Max
                        // size rows, and the Secondary category, appear only when IsLottieChild
                        // returns false.
                        SVCounterProperty p = _property as SVCounterProperty;
                        SetDefaultProperties(p, ref index, catItems, localItems);

                        localItems.Add(strItem = new(MultiLang.ml.ml_string(261, "Text"), p.DataText));
                        strItem.Tag = MultiLang.ml.ml_string(261, "Text");
                        strItem.ValueChanged += strItem_ValueChanged;
                        strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        if (!p.IsLottieChild())
                        {
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(192, "Font"), p.FontName, p.FontNames));
                            cmbItem.Tag = MultiLang.ml.ml_string(192, "Font");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(colItem = new(MultiLang.ml.ml_string(193, "Color"), p.ForeColor));
                            colItem.Tag = MultiLang.ml.ml_string(193, "Color");
                            colItem.ValueChanged += colItem_ValueChanged;
                            colItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(strItem = new(MultiLang.ml.ml_string(243, "Margin(Left, Top, Right, Bottom)"), p.MarginElement));
                            strItem.Tag = MultiLang.ml.ml_string(244, "Margin");
                            strItem.ValueChanged += strItem_ValueChanged;
                            strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            localItems.Add(cmbItem = new(MultiLang.ml.ml_string(262, "Text aligment"), listTextAligmentList[(int)p.TextAligment], listTextAligmentString));
                            cmbItem.Tag = MultiLang.ml.ml_string(262, "Text aligment");
                            cmbItem.ValueChanged += cmbItem_ValueChanged;
                            cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                            catItems.Add(new("03 - " + MultiLang.ml.ml_string(399, "Secondary")));
                            localItems.Add(boolItem = new(MultiLang.ml.ml_string(315, "Max size"), p.MaxSize));
                            boolItem.ValueChanged += boolItem_ValueChanged;
                            boolItem.Tag = MultiLang.ml.ml_string(315, "Max size");
                            boolItem.CategoryKey = "03 - " + MultiLang.ml.ml_string(399, "Secondary");
                        }
                    }
                    else if (type == typeof(SVDBImageProperty))
                    {
                        // Database images get SQL, polling, stretch mode and data link rows
                        // instead of a file row.
                        SVDBImageProperty p = _property as SVDBImageProperty;
                        SetDefaultProperties(p, ref index, catItems, localItems);

                        localItems.Add(memoItem = new(MultiLang.ml.ml_string(525, "SQL String"), p.SQLString));
                        memoItem.Tag = "SQLString";
                        memoItem.ShowExpandButton = true;
                        memoItem.ValueChanged += memoItem_ValueChanged;
                        memoItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                        localItems.Add(intItem = new(MultiLang.ml.ml_string(549, "Refresh Time[s]"), p.PollingTime));
                        intItem.ValueChanged += intItem_ValueChanged;
                        intItem.Tag = MultiLang.ml.ml_string(506, "Refresh Time");
                        intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                        // Stretch mode picks from None, Fill, Uniform and Uniform to fill by
                        // StretchMode's integer value; image, path and capture rows use the same
                        // list.
                        localItems.Add(cmbItem = new(MultiLang.ml.ml_string(538, "Stretch Mode"), listStretchModeList[(int)p.StretchMode], listStretchModeString));
                        cmbItem.Tag = MultiLang.ml.ml_string(538, "Stretch Mode");
                        cmbItem.ValueChanged += cmbItem_ValueChanged;
                        cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(259, "Link data exists"), p.LinkDataToVisibility));
                        boolItem.Tag = MultiLang.ml.ml_string(259, "Link data exists");
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.CategoryKey = "11 - " + MultiLang.ml.ml_string(400, "Transition");
                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(709, "Refresh on stop tick event"), p.RefreshOnTickStopEvent));
                        boolItem.Tag = MultiLang.ml.ml_string(709, "Refresh on stop tick event");
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                    }
                    else if (type == typeof(SVImageProperty))
                    {
                        SVImageProperty p = _property as SVImageProperty;
                        SetDefaultProperties(p, ref index, catItems, localItems);

                        // The image row is created with null as its second argument and the
                        // current FileName as its third. SetImgItem writes FileName back when this
                        // row's Tag arrives.
                        localItems.Add(imgItem = new(MultiLang.ml.ml_string(209, "Image"), null, p.FileName));
                        imgItem.Tag = MultiLang.ml.ml_string(209, "Image");
                        imgItem.ShowExpandButton = true;
                        imgItem.ValueChanged += imgItem_ValueChanged;
                        imgItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(dirItem = new(MultiLang.ml.ml_string(505, "Image Directory"), p.DirectoryName));
                        dirItem.Tag = MultiLang.ml.ml_string(505, "Image Directory");
                        dirItem.ShowExpandButton = true;
                        dirItem.ValueChanged += dirItem_ValueChanged;
                        dirItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");

                        localItems.Add(cmbItem = new(MultiLang.ml.ml_string(538, "Stretch Mode"), listStretchModeList[(int)p.StretchMode], listStretchModeString));
                        cmbItem.Tag = MultiLang.ml.ml_string(538, "Stretch Mode");
                        cmbItem.ValueChanged += cmbItem_ValueChanged;
                        cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                    }
                    else if (type == typeof(SVVideoProperty))
                    {
                        // Video refresh time is labelled in milliseconds with id 716, while the
                        // database rows label theirs in seconds. Both use the same Refresh Time
                        // Tag.
                        SVVideoProperty p = _property as SVVideoProperty;
                        SetDefaultProperties(p, ref index, catItems, localItems);
                        localItems.Add(fileItem = new(MultiLang.ml.ml_string(523, "Video"), p.FileName));
                        fileItem.Tag = MultiLang.ml.ml_string(523, "Video");
                        fileItem.ValueChanged += strItem_ValueChanged;
                        fileItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(intItem = new(MultiLang.ml.ml_string(716, "Refresh Time[ms]"), p.RefreshTime));
                        intItem.ValueChanged += intItem_ValueChanged;
                        intItem.Tag = MultiLang.ml.ml_string(506, "Refresh Time");
                        intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(526, "Continuous"), p.VideoContinuos));
                        boolItem.Tag = MultiLang.ml.ml_string(526, "Continuous");
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                    }
                    else if (type == typeof(SVAudioProperty))
                    {
                        // Audio does not call SetDefaultProperties, so it adds its own Name row
                        // and Main category. The Name row writes through strItem_ValueChanged.
                        SVAudioProperty p = _property as SVAudioProperty;
                        localItems.Add(strItem = new(MultiLang.ml.ml_string(175, "Name"), p.Title));
                        strItem.Tag = MultiLang.ml.ml_string(175, "Name");
                        strItem.ValueChanged += strItem_ValueChanged;
                        strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        catItems.Add(new("01 - " + MultiLang.ml.ml_string(362, "Main")));
                        localItems.Add(fileItem = new(MultiLang.ml.ml_string(699, "Audio"), p.FileName));
                        // The dialog filter uses description and pattern pairs separated by pipes:
                        // MP3 files first, then all files.
                        fileItem.Filter = MultiLang.ml.ml_string(700, "MP3 files (*.mp3)|*.mp3|All files (*.*)|*.*");
                        fileItem.FilterIndex = 0;
                        fileItem.Tag = MultiLang.ml.ml_string(699, "Audio");
                        fileItem.ValueChanged += strItem_ValueChanged;
                        fileItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(526, "Continuous"), p.AudioContinuos));
                        boolItem.Tag = MultiLang.ml.ml_string(526, "Continuous");
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                    }
                    else if (type == typeof(SVPathProperty))
                    {
                        SVPathProperty p = _property as SVPathProperty;
                        SetDefaultProperties(p, ref index, catItems, localItems);
                        localItems.Add(intItem = new(MultiLang.ml.ml_string(676, "Max Percentage"), p.MaxPerc));
                        intItem.Tag = MultiLang.ml.ml_string(676, "Max Percentage");
                        intItem.ValueChanged += intItem_ValueChanged;
                        intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        // The Percentage row parses DataText as an int. Text that is not a whole
                        // number makes int.Parse throw FormatException, which stops this queued
                        // build before the grid is updated.
                        localItems.Add(intItem = new(MultiLang.ml.ml_string(627, "Percentage"), int.Parse(p.DataText)));
                        intItem.Tag = MultiLang.ml.ml_string(627, "Percentage");
                        intItem.ValueChanged += intItem_ValueChanged;
                        intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(boolItem = new(MultiLang.ml.ml_string(675, "Connect to running time"), p.ConnectRunningTime));
                        boolItem.Tag = MultiLang.ml.ml_string(675, "Connect to running time");
                        boolItem.ValueChanged += boolItem_ValueChanged;
                        boolItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(intItem = new(MultiLang.ml.ml_string(89, "Max time") + "[ms]", p.MaxTime));
                        intItem.ValueChanged += intItem_ValueChanged;
                        intItem.Tag = MultiLang.ml.ml_string(89, "Max time");
                        intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(intItem = new(MultiLang.ml.ml_string(628, "Increment"), p.Increment));
                        intItem.Tag = MultiLang.ml.ml_string(628, "Increment");
                        intItem.ValueChanged += intItem_ValueChanged;
                        intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(dirItem = new(MultiLang.ml.ml_string(505, "Image Directory"), p.DirectoryName));
                        dirItem.Tag = MultiLang.ml.ml_string(505, "Image Directory");
                        dirItem.ShowExpandButton = true;
                        dirItem.ValueChanged += dirItem_ValueChanged;
                        dirItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        // The Lottie file row is the only file row here routed to
                        // fileItem_ValueChanged; the other file rows go to strItem_ValueChanged.
                        localItems.Add(fileItem = new(MultiLang.ml.ml_string(642, "Lottie file"), p.LottieFileSourceString));
                        fileItem.Tag = MultiLang.ml.ml_string(642, "Lottie file");
                        fileItem.ShowExpandButton = true;
                        fileItem.ValueChanged += fileItem_ValueChanged;
                        fileItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(cmbItem = new(MultiLang.ml.ml_string(538, "Stretch Mode"), listStretchModeList[(int)p.StretchMode], listStretchModeString));
                        cmbItem.Tag = MultiLang.ml.ml_string(538, "Stretch Mode");
                        cmbItem.ValueChanged += cmbItem_ValueChanged;
                        cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                    }
                    else if (type == typeof(SVCaptureImageProperty))
                    {
                        // Capture rows use the literal Tags WindowsName, Crop and RemoveColor
                        // rather than ml.ml_string results. Going by their labels, Crop takes
                        // Left, Top, Width, Height and RemoveColor takes an rgb text.
                        SVCaptureImageProperty p = _property as SVCaptureImageProperty;
                        SetDefaultProperties(p, ref index, catItems, localItems);
                        localItems.Add(strItem = new(MultiLang.ml.ml_string(712, "Windows name"), p.WindowName));
                        strItem.Tag = "WindowsName";
                        strItem.ValueChanged += strItem_ValueChanged;
                        strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(intItem = new(MultiLang.ml.ml_string(716, "Refresh Time[ms]"), p.RefreshTime));
                        intItem.ValueChanged += intItem_ValueChanged;
                        intItem.Tag = MultiLang.ml.ml_string(506, "Refresh Time");
                        intItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(cmbItem = new(MultiLang.ml.ml_string(538, "Stretch Mode"), listStretchModeList[(int)p.StretchMode], listStretchModeString));
                        cmbItem.Tag = MultiLang.ml.ml_string(538, "Stretch Mode");
                        cmbItem.ValueChanged += cmbItem_ValueChanged;
                        cmbItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(strItem = new(MultiLang.ml.ml_string(713, "Crop(Left, Top, Width, Height)"), p.CropRect));
                        strItem.Tag = "Crop";
                        strItem.ValueChanged += strItem_ValueChanged;
                        strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                        localItems.Add(strItem = new(MultiLang.ml.ml_string(714, "Remove color (rgb)"), p.RemoveColor));
                        strItem.Tag = "RemoveColor";
                        strItem.ValueChanged += strItem_ValueChanged;
                        strItem.CategoryKey = "01 - " + MultiLang.ml.ml_string(362, "Main");
                    }

                    // When handleUndo is true, the new rows are recorded with the selected control
                    // in App.UndoList before the grid update is queued.
                    if (handleUndo)
                    {
                        App.UndoList.AddItemWithProperties(valitem as SVUserControl, localItems);
                    }
                    // The grid and items belong to this control, so the final step is queued on
                    // its dispatcher rather than run on the preview window's thread. It runs after
                    // this lock is released.
                    Dispatcher.BeginInvoke(() =>
                    {
                        // Check need to reload property grid
                        bool needToReLoad = !(items.Count == localItems.Count);
                        // A reload is needed when the row count differs or any position holds a
                        // different Tag. With items tagged A, B and new rows tagged A, B, no
                        // reload happens. Turning on Resize font on string adds the mode row, the
                        // count goes from N to N+1, and the grid is rebuilt.
                        if (needToReLoad == false)
                        {
                            for (int i = 0; i < items.Count; i++)
                            {
                                if (items[i].Tag.ToString() != localItems[i].Tag.ToString())
                                {
                                    needToReLoad = true;
                                    break;
                                }
                            }
                        }

                        // items is replaced in every case, even without a reload. A refresh that
                        // keeps the same tags still puts the new row objects and their current
                        // values into the shared collection.
                        items.Clear();
                        foreach (SVPropertyGrid.PropertyItemGeneric p in localItems)
                        {
                            items.Add(p);
                        }

                        // Rows are grouped by their CategoryKey through PropertyCategoryConverter.
                        // The group descriptions are cleared first, so repeated refreshes do not
                        // stack groupings.
                        var view = CollectionViewSource.GetDefaultView(items);
                        view.GroupDescriptions.Clear();
                        view.GroupDescriptions.Add(new PropertyGroupDescription("CategoryKey", new PropertyCategoryConverter()));
                        propertyGrid.IsExpandedInCategoryGroup = true;
                        // With no rows the grid is cleared and handleUndo is forwarded; this is
                        // the only place the method passes it to the grid.
                        if (localItems.Count == 0)
                        {
                            propertyGrid.SuspendLayout();
                            propertyGrid.CurrentControl = null;
                            propertyGrid.ItemsClear(repaint, handleUndo);
                            propertyGrid.Text = string.Empty;
                            propertyGrid.RefreshControl(repaint, handleUndo);
                            propertyGrid.ResumeLayout();
                            propertyGrid.Refresh();
                        }
                        else if (needToReLoad)
                        {
                            // A reload binds the grid to the selected control and rebuilds it
                            // without undo handling. When the tags are unchanged, the grid is not
                            // touched and only the contents of items change.
                            propertyGrid.SuspendLayout();
                            propertyGrid.CurrentControl = valitem;
                            propertyGrid.ItemsClear(repaint, false);
                            propertyGrid.Text = string.Empty;
                            propertyGrid.RefreshControl(repaint, false);
                            propertyGrid.ResumeLayout();
                            propertyGrid.Refresh();
                        }
                    });
                }
            }
                }));
        }
        /// <summary>
        /// Handles RefreshProperty from the current property object. The rebuild is queued on this
        /// dispatcher and skipped while a focused editor with a Tag is open, so a value being typed
        /// is not replaced. With a focused, tagged editor nothing happens; once focus leaves, the
        /// next event rebuilds.
        /// </summary>
        private void svTextProperty_RefreshProperty(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(delegate()
            {
                if (propertyGrid.EditingControl == null || !propertyGrid.EditingControl.Focused || (propertyGrid.EditingControl.Tag == null))
                {
                    propertyGrid.HideInputControls();
                    // Uses the default handleUndo, so a refresh raised by the property object also
                    // records an undo snapshot.
                    RefreshProperies(true);
                }
            }));
        }
        /// <summary>
        /// Applies a checkbox edit on the preview window's dispatcher, where the selection lives.
        /// The new value is read from the row rather than from the value argument. After the setter
        /// runs, items is recorded for undo and OnDataChanged is raised on this control's
        /// dispatcher at Normal priority.
        /// </summary>
        private void boolItem_ValueChanged(object sender, bool value)
        {
            _previewWindow.Dispatcher.BeginInvoke(new Action(delegate()
            {
                PropertyItemBoolean boolItem = sender as PropertyItemBoolean;
                // If the selection was cleared between the edit and this queued call, the edit is
                // dropped.
                if (_previewWindow.SelectedElement == null) return;
                SetBoolItem(boolItem, true);

                // The undo entry uses items, the collection the edited row belongs to, so it
                // already holds this edit's value.
                App.UndoList.AddItemWithProperties((SVUserControl)_previewWindow.SelectedElement, items);

                this.Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), System.Windows.Threading.DispatcherPriority.Normal, new object[] { EventArgs.Empty });
            }));
        }

        /// <summary>
        /// Routes a checkbox by comparing its Tag with ml.ml_string results that use the same ids
        /// and defaults as the builder; a Tag built with another id reaches no member. Tags shared
        /// by every SVProperty are tested first, and the else-if chain stops at the first match.
        /// canRefreshProperties true lets the resize-font toggle queue a rebuild.
        /// </summary>
        private void SetBoolItem(PropertyItemBoolean boolItem, bool canRefreshProperties)
        {
            Object Prop = ((SVUserControl)_previewWindow.SelectedElement).GetProperty();
            Type t = Prop.GetType();

            SVProperty p = Prop as SVProperty;
            if ((string)boolItem.Tag == ml.ml_string(722, "Macro visibility")) p.MacroVisibility = boolItem.Value;
            else if ((string)boolItem.Tag == ml.ml_string(208, "Inverse out direction")) p.InverseOutTransitionDirection = boolItem.Value;
            else if ((string)boolItem.Tag == ml.ml_string(630, "Use real width with skew")) p.UseRealWidthWithSkew = boolItem.Value;
            else if ((string)boolItem.Tag == ml.ml_string(631, "Use real height with skew")) p.UseRealHeightWithSkew = boolItem.Value;
            else if ((string)boolItem.Tag == ml.ml_string(709, "Refresh on stop tick event")) p.RefreshOnTickStopEvent = boolItem.Value;
            else if (t == typeof(SVTimerProperty))
            {
                // Timers accept only Countdown and Max size here; any other tag on a timer changes
                // nothing.
                SVTimerProperty timerProp = Prop as SVTimerProperty;
                if ((string)boolItem.Tag == ml.ml_string(251, "Countdown")) timerProp.Countdown = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(315, "Max size")) timerProp.MaxSize = boolItem.Value;
            }
            else if (t == typeof(SVDataControlProperty))
            {
                SVDataControlProperty dCtrlProp = Prop as SVDataControlProperty;
                // Data controls take data link, text limit, nation flag and resize flags. Only the
                // resize flag changes which rows exist, so only it queues RefreshProperies.
                if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) dCtrlProp.LinkDataToVisibility = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(319, "Limit text")) dCtrlProp.ClipTransition = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(487, "Use nation flag")) dCtrlProp.UseNationFlag = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(488, "Resize font on string"))
                {
                    dCtrlProp.ResizeFontOnString = boolItem.Value;
                    if (canRefreshProperties)
                        this.Dispatcher.BeginInvoke(new Action(delegate()
                        {
                            RefreshProperies(true);
                        }));
                }
            }
            else if (t == typeof(SVDataControlPanelProperty))
            {
                if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) (Prop as SVDataControlPanelProperty).LinkDataToVisibility = boolItem.Value;
            }
            else if ((t == typeof(SVPanelProperty)) || (t == typeof(SVDBPanelProperty)))
            {
                // Limit transition and Animate items apply to both panel types. The nested check
                // for database panels runs after them, since its tag is different.
                SVPanelProperty panelProp = Prop as SVPanelProperty;
                if ((string)boolItem.Tag == ml.ml_string(194, "Limit transition")) panelProp.ClipTransition = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(524, "Animate items")) panelProp.AnimateChildren = boolItem.Value;
                if (t == typeof(SVDBPanelProperty))
                {
                    SVDBPanelProperty dbPanelProp = Prop as SVDBPanelProperty;
                    if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) dbPanelProp.LinkDataToVisibility = boolItem.Value;
                }
            }
            else if (t == typeof(SVPanel3DProperty))
            {
                SVPanel3DProperty panelProp = Prop as SVPanel3DProperty;
                if ((string)boolItem.Tag == ml.ml_string(194, "Limit transition")) panelProp.ClipTransition = boolItem.Value;
            }
            else if ((t == typeof(SVTextProperty)) || (t == typeof(SVDBTextProperty)))
            {
                // Nation flag and data link tags are cast to SVDBTextProperty. The builder creates
                // those rows only for database text, so only database text rows reach this cast.
                SVTextProperty stringProp = Prop as SVTextProperty;
                if ((string)boolItem.Tag == ml.ml_string(265, "Continuous scrolling")) stringProp.ScrollingContinuous = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(390, "Limit scroll")) stringProp.ClipTransition = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(487, "Use nation flag")) (Prop as SVDBTextProperty).UseNationFlag = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) (Prop as SVDBTextProperty).LinkDataToVisibility = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(488, "Resize font on string"))
                {
                    stringProp.ResizeFontOnString = boolItem.Value;
                    if (canRefreshProperties)
                        this.Dispatcher.BeginInvoke(new Action(delegate()
                        {
                            RefreshProperies(true);
                        }));
                }
            }
            else if ((t == typeof(SVListProperty)) || (t == typeof(SVRequestListProperty)))
            {
                // Plain and request lists share these four flags. The database list types have
                // their own branches below, which also accept Link data exists.
                SVListProperty listProp = Prop as SVListProperty;
                if ((string)boolItem.Tag == ml.ml_string(265, "Continuous scrolling")) listProp.ScrollingContinuous = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(275, "First always visible")) listProp.FirstVisible = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(472, "Inverse hide rows")) listProp.InverseHideRows = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(194, "Limit transition")) listProp.ClipTransition = boolItem.Value;
            }
            else if (t == typeof(SVDBListProperty))
            {
                SVDBListProperty listProp = Prop as SVDBListProperty;
                if ((string)boolItem.Tag == ml.ml_string(265, "Continuous scrolling")) listProp.ScrollingContinuous = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(275, "First always visible")) listProp.FirstVisible = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(472, "Inverse hide rows")) listProp.InverseHideRows = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(194, "Limit transition")) listProp.ClipTransition = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) listProp.LinkDataToVisibility = boolItem.Value;
            }
            else if (t == typeof(SVDBRequestListProperty))
            {
                SVDBRequestListProperty requestListProp = Prop as SVDBRequestListProperty;
                if ((string)boolItem.Tag == ml.ml_string(265, "Continuous scrolling")) requestListProp.ScrollingContinuous = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(275, "First always visible")) requestListProp.FirstVisible = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(472, "Inverse hide rows")) requestListProp.InverseHideRows = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(194, "Limit transition")) requestListProp.ClipTransition = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) requestListProp.LinkDataToVisibility = boolItem.Value;
            }
            else if (t == typeof(SVCounterProperty))
            {
                SVCounterProperty cntProp = Prop as SVCounterProperty;
                if ((string)boolItem.Tag == ml.ml_string(315, "Max size")) cntProp.MaxSize = boolItem.Value;
            }
            else if (t == typeof(SVVideoProperty))
            {
                SVVideoProperty videoProp = Prop as SVVideoProperty;
                if ((string)boolItem.Tag == ml.ml_string(526, "Continuous")) videoProp.VideoContinuos = boolItem.Value;
            }
            else if (t == typeof(SVAudioProperty))
            {
                SVAudioProperty audioProp = Prop as SVAudioProperty;
                if ((string)boolItem.Tag == ml.ml_string(526, "Continuous")) audioProp.AudioContinuos = boolItem.Value;
            }
            else if (t == typeof(SVDBImageProperty))
            {
                SVDBImageProperty imageProp = Prop as SVDBImageProperty;
                if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) imageProp.LinkDataToVisibility = boolItem.Value;
            }
            else if (t == typeof(SVPathProperty))
            {
                SVPathProperty pathProp = Prop as SVPathProperty;
                if ((string)boolItem.Tag == ml.ml_string(675, "Connect to running time")) pathProp.ConnectRunningTime = boolItem.Value;
            }
        }
        /// <summary>
        /// Applies an image pick with the same queued pattern as the checkbox handler. It drops the
        /// edit if nothing is selected, writes through SetImgItem, records undo from items and
        /// raises OnDataChanged.
        /// </summary>
        private void imgItem_ValueChanged(object sender, string fileName)
        {
            _previewWindow.Dispatcher.BeginInvoke(new Action(delegate()
            {
                PropertyItemImage imgItem = sender as PropertyItemImage;
                if (_previewWindow.SelectedElement == null) return;
                SetImgItem(imgItem, true);

                App.UndoList.AddItemWithProperties((SVUserControl)_previewWindow.SelectedElement, items);

                this.Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), System.Windows.Threading.DispatcherPriority.Normal, new object[] { EventArgs.Empty });
            }));
        }

        /// <summary>
        /// Unlike the checkbox router, this method runs three separate chains one after the other:
        /// common tags, list rows, then type-specific rows. An image row is tested against each
        /// chain.
        /// </summary>
        private void SetImgItem(PropertyItemImage imgItem, bool canRefreshProperties)
        {
            Object Prop = ((SVUserControl)_previewWindow.SelectedElement).GetProperty();
            Type t = Prop.GetType();

            SVProperty p = Prop as SVProperty;
            if ((string)imgItem.Tag == ml.ml_string(210, "Background image"))
            {
                // Before the background image is replaced, the application resource stored under
                // the old path is set to null and the property is emptied. The new FileName is
                // then assigned; an empty old path skips the release.
                if (p.BackgroundImage != String.Empty)
                {
                    Application.Current.Resources[p.BackgroundImage] = null;
                    p.BackgroundImage = String.Empty;
                }
                p.BackgroundImage = imgItem.FileName;
                if (canRefreshProperties)
                    this.Dispatcher.BeginInvoke(new Action(delegate()
                    {
                        RefreshProperies(true);
                    }));
            }
            else if ((string)imgItem.Tag == ml.ml_string(638, "Opacity mask"))
            {
                if (p.OpacityMask != String.Empty)
                {
                    Application.Current.Resources[p.OpacityMask] = null;
                    p.OpacityMask = String.Empty;
                }
                p.OpacityMask = imgItem.FileName;
                if (canRefreshProperties)
                    this.Dispatcher.BeginInvoke(new Action(delegate()
                    {
                        RefreshProperies(true);
                    }));
            }

            // Rows Image is handled for all four list types in a chain of its own. It releases the
            // old resource the same way as the background image.
            if ((t == typeof(SVListProperty)) || (t == typeof(SVDBListProperty)) || (t == typeof(SVRequestListProperty)) || (t == typeof(SVDBRequestListProperty)))
            {
                if ((string)imgItem.Tag == ml.ml_string(614, "Rows Image"))
                {
                    SVListBaseProperty lbProp = Prop as SVListBaseProperty;
                    if (lbProp.BackgroundListImage != String.Empty)
                    {
                        Application.Current.Resources[lbProp.BackgroundListImage] = null;
                        lbProp.BackgroundListImage = String.Empty;
                    }
                    lbProp.BackgroundListImage = imgItem.FileName;
                }
            }
            if (t == typeof(SVTimerProperty))
            {
            }
            else if (t == typeof(SVDataControlProperty))
            {
                SVDataControlProperty dCtrlProp = Prop as SVDataControlProperty;
                if ((string)imgItem.Tag == ml.ml_string(363, "Background image best time"))
                {
                    if (dCtrlProp.BackgroundBestImage != String.Empty)
                    {
                        Application.Current.Resources[dCtrlProp.BackgroundBestImage] = null;
                        dCtrlProp.BackgroundBestImage = String.Empty;
                    }
                    dCtrlProp.BackgroundBestImage = imgItem.FileName;
                }
            }
            else if (t == typeof(SVDataControlPanelProperty))
            {
                SVDataControlPanelProperty dCtrlPanelProp = Prop as SVDataControlPanelProperty;
                if ((string)imgItem.Tag == ml.ml_string(363, "Background image best time"))
                {
                    if (dCtrlPanelProp.BackgroundBestImage != String.Empty)
                    {
                        Application.Current.Resources[dCtrlPanelProp.BackgroundBestImage] = null;
                        dCtrlPanelProp.BackgroundBestImage = String.Empty;
                    }
                    dCtrlPanelProp.BackgroundBestImage = imgItem.FileName;
                }
            }
            else if ((t == typeof(SVPanelProperty)) || (t == typeof(SVPanel3DProperty)))
            {
            }
            else if ((t == typeof(SVTextProperty)) || (t == typeof(SVDBTextProperty)) || (t == typeof(SVRequestListProperty)))
            {
            }
            else if (t == typeof(SVCounterProperty))
            {
            }
            else if (t == typeof(SVImageProperty))
            {
                SVImageProperty imageProp = Prop as SVImageProperty;
                // The image file is written when the Tag is the Image text. It is also written for
                // any other tag that is neither the opacity mask nor the background image, if the
                // row reports Changed.
                if (((string)imgItem.Tag == ml.ml_string(209, "Image")) || (((string)imgItem.Tag != ml.ml_string(638, "Opacity mask")) && ((string)imgItem.Tag != ml.ml_string(210, "Background image")) && imgItem.Changed))
                    imageProp.FileName = imgItem.FileName;
            } 
        }

        /// <summary>
        /// Applies a color edit with the same queued pattern as the other handlers: drop it without
        /// a selection, set, record undo from items, raise OnDataChanged.
        /// </summary>
        private void colItem_ValueChanged(object sender, System.Drawing.Color value)
        {
            _previewWindow.Dispatcher.BeginInvoke(new Action(delegate()
            {
                PropertyItemColor colorItem = sender as PropertyItemColor;
                if (_previewWindow.SelectedElement == null) return;
                SetColItem(colorItem, true);

                App.UndoList.AddItemWithProperties((SVUserControl)_previewWindow.SelectedElement, items);

                this.Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), System.Windows.Threading.DispatcherPriority.Normal, new object[] { EventArgs.Empty });
            }));
        }

        /// <summary>
        /// Background color applies to every SVProperty and is tested on its own line before the
        /// type chain. The chain then handles foreground and best-time colors, and types with empty
        /// branches accept only the background color.
        /// </summary>
        private void SetColItem(PropertyItemColor colorItem, bool canRefreshProperties)
        {
            Object Prop = ((SVUserControl)_previewWindow.SelectedElement).GetProperty();
            Type t = Prop.GetType();

            SVProperty p = Prop as SVProperty;
            if ((string)colorItem.Tag == ml.ml_string(211, "Background color")) p.BackgroundColor = colorItem.Value;
            if (t == typeof(SVTimerProperty))
            {
                SVTimerProperty timerProp = Prop as SVTimerProperty;
                if ((string)colorItem.Tag == ml.ml_string(193, "Color")) timerProp.ForeColor = colorItem.Value;
            }
            else if (t == typeof(SVDataControlProperty))
            {
                SVDataControlProperty dCtrlProp = Prop as SVDataControlProperty;
                if ((string)colorItem.Tag == ml.ml_string(193, "Color")) dCtrlProp.ForeColor = colorItem.Value;
                else if ((string)colorItem.Tag == ml.ml_string(364, "Background color best time")) dCtrlProp.BackgroundBestColor = colorItem.Value;
            }
            else if (t == typeof(SVDataControlPanelProperty))
            {
                SVDataControlPanelProperty dCtrlPanelProp = Prop as SVDataControlPanelProperty;
                if ((string)colorItem.Tag == ml.ml_string(193, "Color")) dCtrlPanelProp.ForeColor = colorItem.Value;
                else if ((string)colorItem.Tag == ml.ml_string(364, "Background color best time")) dCtrlPanelProp.BackgroundBestColor = colorItem.Value;
            }
            else if ((t == typeof(SVPanelProperty)) || (t == typeof(SVPanel3DProperty)))
            {
            }
            else if ((t == typeof(SVTextProperty)) || (t == typeof(SVDBTextProperty)))
            {
                SVTextProperty stringProp = Prop as SVTextProperty;
                if ((string)colorItem.Tag == ml.ml_string(193, "Color")) stringProp.ForeColor = colorItem.Value;
            }
            else if (t == typeof(SVRequestListProperty))
            {
            }
            else if (t == typeof(SVCounterProperty))
            {
                SVCounterProperty cntProp = Prop as SVCounterProperty;
                if ((string)colorItem.Tag == ml.ml_string(193, "Color")) cntProp.ForeColor = colorItem.Value;
            }
        }
    }
}
