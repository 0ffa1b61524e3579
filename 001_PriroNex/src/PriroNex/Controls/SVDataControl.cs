/*
 * Shows one value from a shared data item (DataElab) as text and reformats it by the item's kind.
 * Time values are padded to the configured precision and laid out with fixed digit and separator
 * widths. Text-file, database, ranking and start-list values are parsed as tab and newline grids,
 * and one cell is picked by Row and Column, or by a header code. Nation and image values can be
 * swapped for a picture background cached in Application.Current.Resources. Every path ends in
 * SetText, which records lastText, honours the permanent and temporary update blocks, sets Text,
 * _isEmpty and the backgrounds, then drives visibility. Dispose removes the handlers added in the
 * constructor and SetEvents.
 */
using PriroNex.BaseClass;
using PriroNex.Class;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace PriroNex
{
    public class SVDataControl : SVUserControl
    {
        /// <summary>
        /// Lookup read from the "FlagsConversion" application resource. When a text has no flag
        /// file of its own, CheckFlags uses it to turn the text into another file name under
        /// App.FlagFolder.
        /// </summary>
        private FlagDictionary nationFlagDictionary;
        /// <summary>
        /// Cleared at the start of every SetText and set by CheckFlags only when a flag picture
        /// replaced the text. While it is true, text formatting is skipped and the flag background
        /// is kept; when it ends false, any flag background left over is removed.
        /// </summary>
        private bool nationFlagView = false;
        /// <summary>
        /// Same role as nationFlagView, for CheckImage and for base64 grid cells. When it ends a
        /// SetText call false, any dataControlImage still in the background is swapped back to
        /// defaultBackground.
        /// </summary>
        private bool imageView = false;
        /// <summary>
        /// Local copy of the shared TimePrecision resource, refreshed by
        /// TimePrecision_PropertyChanged. SetText uses it for how far a time is padded, and
        /// SetIndices uses it for how many fraction glyphs to lay out.
        /// </summary>
        private TimePrecision _timePrecision = TimePrecision.Decimals;
        /// <summary>
        /// Set only through the constructor overload. While true, the next time layout in
        /// SetIndices sets Width to the computed time width, and then the flag is cleared, so this
        /// happens once.
        /// </summary>
        private bool firstTime = false;
        /// <summary>
        /// 1-based data row used by the grid branches of SetText. A change clears lastText and
        /// renders again through Row_PropertyChanged, except while firstTimeSetEvents is set.
        /// </summary>
        public static DependencyProperty RowProperty = DependencyProperty.Register("Row", typeof(int), typeof(SVDataControl),
               new FrameworkPropertyMetadata(1, Row_PropertyChanged));

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(0), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(false)]
        public new int Number { get { return _number; } set { _number = value; } }
        private int _number = 0;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(0), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(false)]
        public int Manche { get { return _manche; } set { _manche = value; } }
        private int _manche = 0;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(false), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(false)]
        public bool RankingControl { set { _rankingControl = value; } }
        private bool _rankingControl = false;

        /// <summary>
        /// 1-based column for the grid branches. In header-code mode SetText itself writes the
        /// matching column here, which fires Column_PropertyChanged if the value differs.
        /// </summary>
        public static DependencyProperty ColumnProperty = DependencyProperty.Register("Column", typeof(int), typeof(SVDataControl),
               new FrameworkPropertyMetadata(1, Column_PropertyChanged));

        /// <summary>
        /// Header code looked for in grid row 2 by ranking cells when MiSpeakerType is
        /// FromDataType. Its flag and nation values also decide whether CheckFlags runs on the
        /// selected cell.
        /// </summary>
        public static DependencyProperty MiSpeakerDataTypeProperty = DependencyProperty.Register("MiSpeakerDataType", typeof(MiSpeakerDataTypeEnum), typeof(SVDataControl),
               new FrameworkPropertyMetadata(MiSpeakerDataTypeEnum.INFO_POSIZIONE, MiSpeakerDataType_PropertyChanged));

        /// <summary>
        /// Header code looked for in grid row 2 by StartListCell and StartListHeatCell in
        /// FromDataType mode. CODE_FIELD_NATION also turns on flag lookup for those cells.
        /// </summary>
        public static DependencyProperty MiSpeakerDataListTypeProperty = DependencyProperty.Register("MiSpeakerDataListType", typeof(MiSpeakerDataListTypeEnum), typeof(SVDataControl),
               new FrameworkPropertyMetadata(MiSpeakerDataListTypeEnum.CODE_FIELD_ORDER, MiSpeakerDataListType_PropertyChanged));

        /// <summary>
        /// Picks how the grid column is found: FromRowColumn uses Column as given, while the
        /// default FromDataType searches the header codes in row 2 and overwrites Column.
        /// </summary>
        public static DependencyProperty MiSpeakerTypeProperty = DependencyProperty.Register("MiSpeakerType", typeof(MiSpeakerTypeEnum), typeof(SVDataControl),
               new FrameworkPropertyMetadata(MiSpeakerTypeEnum.FromDataType, MiSpeakerType_PropertyChanged));

        /// <summary>
        /// Converted to a WPF colour and stored in backgroundBest. Gap items use it as
        /// TemplateBackground when their value counts as best and no best template element exists.
        /// </summary>
        public static DependencyProperty BackgroundBestColorProperty = DependencyProperty.Register("BackgroundBestColor", typeof(System.Drawing.Color), typeof(SVDataControl),
               new FrameworkPropertyMetadata(System.Drawing.Color.Transparent, BackgroundBestColor_PropertyChanged));
        /// <summary>
        /// Picture path that, like the colour, fills backgroundBest. Whichever of the two was set
        /// last wins, because both callbacks overwrite the same field.
        /// </summary>
        public static DependencyProperty BackgroundBestImageSourceStringProperty = DependencyProperty.Register("BackgroundBestImageSourceString", typeof(string), typeof(SVDataControl),
               new FrameworkPropertyMetadata(string.Empty, BackgroundBestImageSourceString_PropertyChanged));
        /// <summary>
        /// Template file loaded into backgroundBestElement by SetBackgroundBest. A path starting
        /// with ".." is loaded again in SetFilePath, once the file path it depends on is known.
        /// </summary>
        public static DependencyProperty BackgroundBestFileXamlTemplateProperty = DependencyProperty.Register("BackgroundBestFileXamlTemplate", typeof(string), typeof(SVDataControl),
               new PropertyMetadata(string.Empty, BackgroundBestFileXamlTemplate_PropertyChanged));

        /// <summary>
        /// Auto lets the data item's alignment, or the alignment codes in grid row 1, choose the
        /// alignment; any other value overrides both.
        /// </summary>
        public static DependencyProperty ForcedTextAlignmentProperty = DependencyProperty.Register("ForcedTextAlignment", typeof(Alignment), typeof(SVDataControl),
                   new FrameworkPropertyMetadata(Alignment.Auto, ForcedTextAlignment_PropertyChanged));
        /// <summary>
        /// When false, CheckFlags returns at once with no flag, so nation values stay as text.
        /// </summary>
        public static DependencyProperty UseNationFlagProperty = DependencyProperty.Register("UseNationFlag", typeof(bool), typeof(SVDataControl),
               new FrameworkPropertyMetadata(false, UseNationFlag_PropertyChanged));
        /// <summary>
        /// Folder under the application base directory that CheckImage searches. It has no change
        /// callback, so a new value is only read on a later SetText.
        /// </summary>
        public static DependencyProperty ImageDirectoryProperty = DependencyProperty.Register("ImageDirectory", typeof(string), typeof(SVDataControl),
               new PropertyMetadata(string.Empty));
        /// <summary>
        /// Last text given to CheckFlags; a repeat call with the same text skips the cache and file
        /// lookups while the flag background is still in place.
        /// </summary>
        private string nationFlagText = string.Empty;
        /// <summary>
        /// Last text given to CheckImage, used the same way as nationFlagText.
        /// </summary>
        private string imageText = string.Empty;
        private string blockedText = string.Empty;
        /// <summary>
        /// Header code read from grid row 2 at the current column of a ranking grid. int.MaxValue
        /// means that no code was read or that it was not a number.
        /// </summary>
        private int _gridDataType = int.MaxValue;
        /// <summary>
        /// True until the first SetText finishes. That first value passes a temporary block, and
        /// SetBlockUpdateTemp only replays text once it has been cleared.
        /// </summary>
        private bool firstUpdate = true;

        /// <summary>
        /// Chains to the default constructor first, so the resource setup is done before firstTime
        /// is stored.
        /// </summary>
        public SVDataControl(bool setFirstTime) : this()
        {
            firstTime = setFirstTime;
        }

        public SVDataControl()
        {
            // The localized title falls back to the given English text when no translation exists
            // for id 333.
            Title = MultiLang.ml.ml_string(333, "Data Control");

            // Both resources are read straight from Application.Current.Resources, so they must be
            // registered before any instance is built; a missing key makes the cast or the
            // property access throw.
            nationFlagDictionary = (PriroNex.Class.FlagDictionary)Application.Current.Resources["FlagsConversion"];
            _timePrecision = ((PriroNex.Class.TimePrecisionItem)Application.Current.Resources["TimePrecision"]).TimePrecision;
            // The weak subscription keeps _timePrecision in step with later changes without the
            // shared item holding this control alive; Dispose removes it.
            ThreadedWeakEventManager.AddHandler<PriroNex.Class.TimePrecisionItem, PropertyChangedEventArgs>(this, (PriroNex.Class.TimePrecisionItem)Application.Current.Resources["TimePrecision"], "PropertyChanged", TimePrecision_PropertyChanged);

            // Every change to the shared caption request list calls ExtractDataRequestList through
            // the dispatcher.
            ThreadedWeakEventManager.AddHandler<CaptionElements, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(this, (CaptionElements)App.ResourceData["RequestList"], "CollectionChanged", SVDataControl_CollectionChanged);

            // DataElab starts bound to the resource key "Number" through a resource reference;
            // UpdateTree replaces this key with the SourceReference of a data-source parent.
            SourceReference = nameof(Number);
            SetResourceReference(DataElabProperty, SourceReference);
        }

        /// <summary>
        /// The collection can change on any thread, so the work is queued on this control's
        /// dispatcher without blocking the thread that changed it. App.Closing is checked inside
        /// the queued call because closing may begin before that call runs.
        /// </summary>
        private void SVDataControl_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (App.Closing)
                    return;
                ExtractDataRequestList();
            }, DispatcherPriority.Normal);
        }
        private string stackTrace = String.Empty;

        /// <summary>
        /// Chooses the caption for this control. If the list's last element is a test element, its
        /// Number is copied into this control first, so a test entry redirects the control to
        /// itself. The method stops when there is no DataElab, the item is not caption data, or
        /// Number is 0. Otherwise it shows the text of the last element with the same number for
        /// DataElab.Name, or an empty text if none matches. Example: the list ends with a test
        /// element numbered "7", so Number becomes 7 and that element's text for this item is
        /// shown.
        /// </summary>
        public void ExtractDataRequestList()
        {
            try
            {
                CaptionElements cel = (CaptionElements)App.ResourceData["RequestList"];

                // The lock is held through the lookup and through SetText, so other code locking
                // the same list waits until the text is set.
                lock (cel)
                {
                    if (cel.Count > 0 && cel[^1].TestElement)
                        Number = int.Parse(cel[^1].Number);

                    if (DataElab == null || DataElab.CaptionData == false || Number == 0)
                        return;

                    CaptionElement? ce = cel.Where(x => x.Number == Number.ToString()).LastOrDefault();

                    // reset is false here, so a caption equal to lastText causes no redraw.
                    if (ce == null)
                        SetText(String.Empty, false);
                    else
                        SetText(ce.GetText(DataElab.Name), false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Only changes to the item's Text lead to a render. The call is synchronous on the UI
        /// thread, at Send priority for time items and at Render priority for others, so time
        /// values are drawn ahead of queued work. disposed is checked again inside the delegate
        /// because disposal can happen between the check and the run, and exceptions from a
        /// dispatcher that is shutting down are swallowed.
        /// </summary>
        internal override void DataElab_ValueChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Text")
                return;
            try
            {
                if (disposed)
                    return;
                if (Dispatcher.HasShutdownStarted)
                    return;
                Dispatcher.Invoke(() =>
                {
                    if (disposed)
                        return;
                    // A control in ranking mode skips list-cell items, which are refreshed through
                    // AddToList and the property callbacks.
                    if (!_rankingControl || (DataElab.Name != "RankingCell" && DataElab.Name != "RankingLapCell" && DataElab.Name != "StartListCell" && DataElab.Name != "TextListCell"))
                        SetText();
                }, sender is DataElabItem && ((DataElabItem)sender).DataFormat == DataFormatType.Time ? DispatcherPriority.Send : DispatcherPriority.Render);
            }
            catch
            { }
        }

        /// <summary>
        /// True when the last render produced a blank or space-only text, or no grid cell was
        /// found; the visibility rules read it.
        /// </summary>
        public bool IsEmpty { get { return _isEmpty; } }
        /// <summary>
        /// Turns the temporary block on or off; a call that repeats the current state, or comes
        /// after Dispose, does nothing. SetText keeps storing lastText while blocked, so when the
        /// block is cleared (updateData set, a first update done, no permanent block) the newest
        /// value is drawn with reset true. Setting the block never redraws, because
        /// _isBlockUpdateTemp is then true.
        /// </summary>
        public void SetBlockUpdateTemp(bool block, bool updateData, bool canShow)
        {
            if (block == _isBlockUpdateTemp | disposed)
                return;
            _isBlockUpdateTemp = block;

            if (!firstUpdate && updateData && !_isBlockUpdate && !_isBlockUpdateTemp)
            {
                // The redraw must run on the UI thread, so calls from other threads wait for it
                // through Invoke.
                if (!Dispatcher.CheckAccess())
                    Dispatcher.Invoke(() =>
                    {
                        SetText(lastText, true, canShow);
                    }, DispatcherPriority.Normal);
                else
                    SetText(lastText, true, canShow);
            }
        }

        /// <summary>
        /// Sets the permanent block, then redraws lastText with reset unless a temporary block is
        /// active. When blocking, that SetText returns at its block check, so the display stays
        /// frozen. When unblocking, the value received most recently while frozen is drawn. The
        /// toggle button is updated last so it shows the new state.
        /// </summary>
        public void SetBlockUpdate(bool block)
        {
            IsBlockUpdate = block;

            if (!_isBlockUpdate && blockedText != string.Empty)
            {
                lastText = blockedText;
                blockedText = string.Empty;
            }

            if (!_isBlockUpdateTemp)
            {
                if (!Dispatcher.CheckAccess())
                    Dispatcher.Invoke(() =>
                    {
                        SetText(lastText, true);
                    }, DispatcherPriority.Normal);
                else
                    SetText(lastText, true);
            }

            UpdateButtonBlockUpdate();
        }

        /// <summary>
        /// Reads the current DataElab.Text and calls the main SetText with reset false, so an
        /// unchanged text is skipped. This is why the property callbacks clear lastText before
        /// calling it.
        /// </summary>
        public void SetText(bool canShow = true)
        {
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(() =>
                {
                    if (DataElab != null)
                        SetText(DataElab.Text, false, canShow);
                }, DispatcherPriority.Normal);
            else
            {
                if (DataElab != null)
                    SetText(DataElab.Text, false, canShow);
            }
        }

        /// <summary>
        /// Forces an empty render; reset true makes it run even when lastText is already empty.
        /// </summary>
        public void ResetText()
        {
            SetText(string.Empty, true);
        }

        /// <summary>
        /// Main render. The duplicate check comes first, then lastText is stored before the block
        /// checks, so an unblock later replays the newest value. After that it runs the flag check,
        /// the image check or the text formatting, then the Gap best-background choice, the cleanup
        /// of stale backgrounds, and finally visibility.
        /// </summary>
        public void SetText(string text, bool reset, bool canShow = true)
        {
            // Same text without reset is ignored; reset forces a full pass, for example after Row,
            // Column or the alignment changed.
            if (lastText == text & !reset)
                return;
            lastText = text;
            // The temporary block does not stop the very first value, so a control that starts
            // blocked still shows something.
            if (_isBlockUpdate || (_isBlockUpdateTemp && !firstUpdate))
                return;

            if (App.Closing)
                return;

            if (DataElab == null)
                return;

            // Both view flags are reset on every call, so only the checks in this call can keep a
            // flag or image background; the cleanup near the end depends on this.
            nationFlagView = false;
            imageView = false;
            // Names whose value is a nation code; in the shooting version the Field3 and Field4
            // items, plain and Blue, count as well.
            if (DataElab.Name == "Nation" || DataElab.Name == "CaptionNation" || DataElab.Name == "NationBlue" || DataElab.Name == "BestTimeNazione" || DataElab.Name == "PrevNazione" || DataElab.Name == "NextNazione" || DataElab.Name == "Flag1" || DataElab.Name == "Flag2" ||
                (Globals.Instance.ShootingVersion && (DataElab.Name == "Field3" || DataElab.Name == "Field4" || DataElab.Name == "Field3Blue" || DataElab.Name == "Field4Blue")))
            {
                CheckFlags(text);
            }

            // Image items take only the CheckImage path; none of the text formatting below runs
            // for them.
            if (DataElab.Name == "Image" || DataElab.Name == "ImageBlue" || DataElab.Name == "CaptionImage")
            {
                CheckImage(text);
            }
            else
            {
                // When a flag replaced the text, formatting, resizing and glyph layout are all
                // skipped for this call.
                if (nationFlagView == false)
                {
                    if (DataElab != null && DataElab.DataFormat == DataFormatType.Time)
                    {
                        // Padding applies only when the text holds something other than letters
                        // and white space; a text made only of letters and spaces keeps its
                        // length.
                        if (!text.All(c => (char.IsWhiteSpace(c) || char.IsLetter(c))))
                        {
                            // Target length for each precision: Seconds 8, Decimals 10, Cents 11,
                            // Millliseconds 12, and 0 (no padding) for any other value. Example:
                            // with Decimals, "1:02.3" has 6 characters and gets 4 spaces, giving
                            // 10.
                            int timePrecision = 0;
                            if (_timePrecision == TimePrecision.Seconds)
                                timePrecision = 8;
                            else if (_timePrecision == TimePrecision.Decimals)
                                timePrecision = 10;
                            if (_timePrecision == TimePrecision.Cents)
                                timePrecision = 11;
                            if (_timePrecision == TimePrecision.Millliseconds)
                                timePrecision = 12;

                            // Longer text is not cut here; SetIndices trims it to the same length
                            // once the text counts as a time.
                            if (text.Length < timePrecision)
                                text += "                 ".Substring(0, timePrecision - text.Length);
                        }

                        // Text is never set to an empty string: an empty value becomes one space
                        // and is marked empty.
                        if (text == string.Empty)
                            text = " ";
                        Text = text;
                        if (text.Trim().Length == 0)
                            _isEmpty = true;
                        else
                            _isEmpty = false;
                        // Times are right-aligned by default so their digits line up with the
                        // fixed layout from SetIndices.
                        if (ForcedTextAlignment == Alignment.Auto)
                            TextAlignment = Alignment.Right;
                        else
                            TextAlignment = ForcedTextAlignment;
                    }
                    else
                    {
                        // Grid for text-file and database cells. SEPARATOR_CHAR becomes a row
                        // break, ';' becomes a column tab and CR is removed. ll then lists all
                        // cells in reading order, and the loop walks the characters counting row,
                        // column and indice, so ll[indice] is the cell at the current position.
                        // Example: "A;B" then a separator then "C;D" gives ll = [A,B,C,D], and Row
                        // 2, Column 2 selects D.
                        if (text != string.Empty && text != " " && (DataElab.Name == "TextFileCell" || DataElab.Name.StartsWith("DatabaseCell")))
                        {
                            List<string> ll = new List<string>();
                            bool found = false;
                            // The ranking header code has no meaning for these cells, so it is
                            // reset to "none".
                            _gridDataType = int.MaxValue;
                            try
                            {
                                text = text.Replace(SEPARATOR_CHAR, "\n").Replace(";", "\t").Replace("\r", "");
                                ll.InsertRange(0, text.Split(new char[] { (char)ASCII.LF, (char)ASCII.HT }));
                                if (text.Trim() != string.Empty)
                                {
                                    int row = 0, column = 0;
                                    int indice = 0;
                                    for (int x = 0; x < text.Length; x++)
                                    {
                                        char c = text[x];
                                        // At column 0 every character starts a cell, otherwise
                                        // only a tab does; characters inside a cell are passed
                                        // over.
                                        if (column == 0 || c == (char)ASCII.HT)
                                        {
                                            if (c == (char)ASCII.NUL)
                                                break;
                                            // A row that starts with a tab has an empty first
                                            // cell: that cell is counted here and x steps back so
                                            // the same tab is read again as the start of the
                                            // second cell. Example: for a row "\tB", Column 1
                                            // gives an empty cell and Column 2 gives B.
                                            if (column == 0 && c == (char)ASCII.HT)
                                                x--;
                                            if (column + 1 == Column && row + 1 == Row)
                                            {
                                                found = true;
                                                // A cell longer than 1000 characters is read only as
                                                // base64 picture data and becomes the background,
                                                // with imageView set. The loop stops after it
                                                // whether or not decoding worked.
                                                if (ll[indice].Length > 1000)
                                                {
                                                    try
                                                    {
                                                        using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(ll[indice])))
                                                            Background = dataControlImage = GetSKImage(ms, true);
                                                        imageView = true;
                                                    }
                                                    catch { }
                                                    break;
                                                }

                                                string textApp;
                                                // A blank cell becomes empty; any other cell goes
                                                // through Arabization.Arabize before the flag check
                                                // and the width clipping.
                                                if (ll[indice].Trim() == string.Empty)
                                                    textApp = string.Empty;
                                                else
                                                    textApp = Arabization.Arabize(ll[indice]);

                                                // A cell holding a nation code may turn into a flag,
                                                // in which case the text below is not set.
                                                CheckFlags(textApp);
                                                if (nationFlagView == false)
                                                {
                                                    CheckTextWidth(ref textApp);

                                                    if (textApp == string.Empty)
                                                    {
                                                        Text = " ";
                                                        _isEmpty = true;
                                                    }
                                                    else
                                                    {
                                                        if (textApp == " ")
                                                            _isEmpty = true;
                                                        else
                                                            _isEmpty = false;
                                                        if (Text != textApp)
                                                            Text = textApp;
                                                    }
                                                }

                                                // The selected cell is not a flag, so a flag from an
                                                // earlier value is replaced by the normal
                                                // background.
                                                if (nationFlagView == false && nationFlagImage != null)
                                                {
                                                    Background = defaultBackground;
                                                    nationFlagImage = null;
                                                }
                                                break;
                                            }
                                            indice++;
                                            column++;
                                        }
                                        else if (c == (char)ASCII.LF)
                                        {
                                            column = 0;
                                            row++;

                                        }
                                    }
                                }
                            }
                            catch
                            {
                                found = false;
                            }
                            // A Row or Column beyond the grid, or any parsing exception, leaves
                            // found false and shows a blank marked empty.
                            if (found == false)
                            {
                                Text = " ";
                                _isEmpty = true;
                            }
                        }
                        else if (text != string.Empty && text != " " && (DataElab.Name == "RankingCell" || DataElab.Name == "RankingLapCell" || DataElab.Name == "StartListCell" || DataElab.Name == "RankingHeatCell" || DataElab.Name == "RankingLapHeatCell" || DataElab.Name == "StartListHeatCell"))
                        {
                            // Ranking and start-list grid. The first eight characters are not part
                            // of the grid and are dropped; a shorter text throws and the catch
                            // shows a blank. In the grid, row 0 is skipped, row 1 holds one
                            // alignment code per column, row 2 holds one header code per column,
                            // and data starts at row 3, so Row 1 is grid row 3 (row - 2 == Row).
                            List<string> ll = new List<string>();
                            try
                            {
                                text = text.Substring(8).Replace(SEPARATOR_CHAR, "\n");
                                ll.InsertRange(0, text.Split(new char[] { (char)ASCII.LF, (char)ASCII.HT }));
                                if (text.Trim() != string.Empty)
                                {
                                    int row = 0, column = 0;
                                    int indice = 0;
                                    bool found = false;
                                    // Fixed addressing: Column is used as given and row 2 only
                                    // provides _gridDataType for the selected column.
                                    if (MiSpeakerType == MiSpeakerTypeEnum.FromRowColumn || DataElab.Name == "TextListCell")
                                    {
                                        for (int x = 0; x < text.Length; x++)
                                        {
                                            char c = text[x];
                                            // A CR ends the grid; any characters after it are
                                            // ignored.
                                            if (c == (char)ASCII.CR)
                                                break;
                                            if (column == 0 || c == (char)ASCII.HT)
                                            {
                                                if (c == (char)ASCII.NUL)
                                                    break;
                                                // Cells of row 0 are never read, but they still move
                                                // indice forward so later cells line up with ll.
                                                if (row > 0)
                                                {
                                                    if (row == 1)
                                                    {
                                                        // read time align
                                                        if (column + 1 == Column)
                                                        {
                                                            try
                                                            {
                                                                // Alignment codes apply only when no alignment is
                                                                // forced: 0 left, 1 centre, 2 right. Other numbers
                                                                // are ignored, and a cell that is not a number
                                                                // throws and is ignored by the catch.
                                                                if (ForcedTextAlignment == Alignment.Auto)
                                                                {
                                                                    switch (Convert.ToInt32(ll[indice]))
                                                                    {
                                                                        case 0:
                                                                            if (TextAlignment != Alignment.Left)
                                                                                TextAlignment = Alignment.Left;
                                                                            break;
                                                                        case 1:
                                                                            if (TextAlignment != Alignment.Center)
                                                                                TextAlignment = Alignment.Center;
                                                                            break;
                                                                        case 2:
                                                                            if (TextAlignment != Alignment.Right)
                                                                                TextAlignment = Alignment.Right;
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                            catch { }
                                                        }
                                                    }
                                                    else
                                                    if (row == 2)
                                                    {
                                                        // read data type
                                                        if (column + 1 == Column)
                                                        {
                                                            try
                                                            {
                                                                // Header code of the selected column, used below to
                                                                // decide whether the data cell is passed to
                                                                // CheckFlags.
                                                                _gridDataType = Convert.ToInt32(ll[indice]);
                                                            }
                                                            catch
                                                            {
                                                                _gridDataType = int.MaxValue;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (column == 0 && c == (char)ASCII.HT)
                                                            x--;

                                                        // read data
                                                        if (column + 1 == Column && row - 2 == Row)
                                                        {
                                                            string textApp;
                                                            if (ll[indice].Trim() == string.Empty)
                                                                textApp = string.Empty;
                                                            else
                                                                textApp = Arabization.Arabize(ll[indice]);

                                                            // Flags are checked for ranking names when the
                                                            // column's header code is 5 or the data type is a
                                                            // flag type, and for start-list names when the
                                                            // header code equals CODE_FIELD_NATION.
                                                            if ((DataElab.Name == "RankingCell" || DataElab.Name == "RankingLapCell" || DataElab.Name == "RankingHeatCell" || DataElab.Name == "RankingLapHeatCell") &&
                                                                ((_gridDataType == 5 || MiSpeakerDataType == MiSpeakerDataTypeEnum.INFO_FLAG_1 || MiSpeakerDataType == MiSpeakerDataTypeEnum.INFO_FLAG_2)) ||
                                                                ((DataElab.Name == "StartListCell" || DataElab.Name == "StartListHeatCell") && _gridDataType == (int)MiSpeakerDataListTypeEnum.CODE_FIELD_NATION))
                                                            {
                                                                CheckFlags(textApp);
                                                            }

                                                            if (nationFlagView == false)
                                                            {
                                                                CheckTextWidth(ref textApp);

                                                                if (textApp == string.Empty)
                                                                {
                                                                    Text = " ";
                                                                    _isEmpty = true;
                                                                }
                                                                else
                                                                {
                                                                    if (textApp == " ")
                                                                        _isEmpty = true;
                                                                    else
                                                                        _isEmpty = false;
                                                                    if (Text != textApp)
                                                                        Text = textApp;
                                                                }
                                                            }

                                                            if (nationFlagView == false && nationFlagImage != null)
                                                            {
                                                                Background = defaultBackground;
                                                                nationFlagImage = null;
                                                            }
                                                            found = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                                indice++;
                                                column++;
                                            }
                                            else if (c == (char)ASCII.LF)
                                            {
                                                column = 0;
                                                row++;

                                                // Reaching row 3 at the very end of the text means
                                                // the grid has headers but no data rows, so a blank
                                                // is shown.
                                                if (row == 3 && x + 1 >= text.Length)
                                                {
                                                    Text = " ";
                                                    _isEmpty = true;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Header-code addressing: in row 2 the first column whose
                                        // code equals the wanted type becomes Column, and data
                                        // rows are read only after that.
                                        for (int x = 0; x < text.Length; x++)
                                        {
                                            char c = text[x];
                                            if (c == (char)ASCII.CR)
                                                break;
                                            if (column == 0 || c == (char)ASCII.HT)
                                            {
                                                if (c == (char)ASCII.NUL)
                                                    break;
                                                if (row > 0)
                                                {
                                                    if (row == 1)
                                                    {
                                                        // read time align
                                                        if (column + 1 == Column)
                                                        {
                                                            try
                                                            {
                                                                if (ForcedTextAlignment == Alignment.Auto)
                                                                {
                                                                    switch (Convert.ToInt32(ll[indice]))
                                                                    {
                                                                        case 0:
                                                                            if (TextAlignment != Alignment.Left)
                                                                                TextAlignment = Alignment.Left;
                                                                            break;
                                                                        case 1:
                                                                            if (TextAlignment != Alignment.Center)
                                                                                TextAlignment = Alignment.Center;
                                                                            break;
                                                                        case 2:
                                                                            if (TextAlignment != Alignment.Right)
                                                                                TextAlignment = Alignment.Right;
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                            catch { }
                                                        }
                                                    }
                                                    else
                                                    if (row == 2)
                                                    {
                                                        if ((DataElab.Name == "StartListCell" || DataElab.Name == "StartListHeatCell"))
                                                        {
                                                            try
                                                            {
                                                                // Writing Column fires Column_PropertyChanged when
                                                                // the value changes, which clears lastText and runs
                                                                // SetText again with the new column before this loop
                                                                // goes on.
                                                                if (found == false && (int)MiSpeakerDataListType == Convert.ToInt32(ll[indice]))
                                                                {
                                                                    Column = column + 1;
                                                                    found = true;
                                                                }
                                                            }
                                                            catch { }
                                                        }
                                                        else
                                                            try
                                                            {
                                                                if (found == false && (int)MiSpeakerDataType == Convert.ToInt32(ll[indice]))
                                                                {
                                                                    Column = column + 1;
                                                                    found = true;
                                                                }
                                                            }
                                                            catch { }
                                                    }
                                                    else
                                                    {
                                                        // If no header code matched by the time the first
                                                        // data row is reached, the control shows a blank and
                                                        // stops scanning.
                                                        if (found)
                                                        {
                                                            if (column == 0 && c == (char)ASCII.HT)
                                                                x--;

                                                            // read data
                                                            if (column + 1 == Column && row - 2 == Row)
                                                            {
                                                                string textApp;
                                                                if (ll[indice].Trim() == string.Empty)
                                                                    textApp = string.Empty;
                                                                else
                                                                    textApp = Arabization.Arabize(ll[indice]);

                                                                // Unlike fixed addressing, the flag choice here
                                                                // depends on the configured data type (nation or
                                                                // flag types), on CODE_FIELD_NATION for start lists,
                                                                // or on the item being TextListCell, not on the code
                                                                // read from the grid.
                                                                if ((DataElab.Name == "RankingCell" || DataElab.Name == "RankingLapCell" || DataElab.Name == "RankingHeatCell" || DataElab.Name == "RankingLapHeatCell") &&
                                                                    (MiSpeakerDataType == MiSpeakerDataTypeEnum.INFO_NAZIONE || MiSpeakerDataType == MiSpeakerDataTypeEnum.INFO_FLAG_1 || MiSpeakerDataType == MiSpeakerDataTypeEnum.INFO_FLAG_2) ||
                                                                    ((DataElab.Name == "StartListCell" || DataElab.Name == "StartListHeatCell") && MiSpeakerDataListType == MiSpeakerDataListTypeEnum.CODE_FIELD_NATION) || DataElab.Name == "TextListCell")
                                                                {
                                                                    CheckFlags(textApp);
                                                                }

                                                                if (nationFlagView == false)
                                                                {
                                                                    CheckTextWidth(ref textApp);

                                                                    if (textApp == string.Empty)
                                                                    {
                                                                        Text = " ";
                                                                        _isEmpty = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (textApp == " ")
                                                                            _isEmpty = true;
                                                                        else
                                                                            _isEmpty = false;
                                                                        if (Text != textApp)
                                                                            Text = textApp;
                                                                    }
                                                                }

                                                                if (nationFlagView == false && nationFlagImage != null)
                                                                {
                                                                    Background = defaultBackground;
                                                                    nationFlagImage = null;
                                                                }
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            _isEmpty = true;
                                                            Text = " ";
                                                            break;
                                                        }
                                                    }
                                                }
                                                indice++;
                                                column++;
                                            }
                                            else if (c == (char)ASCII.LF)
                                            {
                                                column = 0;
                                                row++;

                                                if (row == 3 && x + 1 >= text.Length)
                                                {
                                                    Text = " ";
                                                    _isEmpty = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Any failure while parsing, including text shorter than eight
                                // characters or a cell index past ll, shows a blank marked empty.
                                Text = " ";
                                _isEmpty = true;
                            }
                        }
                        else
                        {
                            // Plain text: it is clipped to the control width first, then a blank
                            // becomes one space marked empty, and other text is passed through
                            // Arabization.Arabize and set only if it differs.
                            CheckTextWidth(ref text);
                            if (text.Trim() == string.Empty)
                            {
                                Text = " ";
                                _isEmpty = true;
                            }
                            else
                            {
                                _isEmpty = false;
                                text = Arabization.Arabize(text);
                                if (text != Text)
                                    Text = text;
                            }
                        }
                    }

                    // Size and glyph positions are computed again for the new Text whenever the
                    // text path ran, so time layout and padding stay in step with the value.
                    ResizeOnString();
                    SetIndices();
                }
            }

            // Items whose name contains "Gap" swap TemplateBackground between the best and the
            // normal look, if any best background is set. A value counts as best when it contains
            // '-' or has only spaces, zeros, '.', ':' and ','. Example: "-0.35" and "00:00.0"
            // count as best, while "+1.2" does not.
            if (DataElab.Name.Contains("Gap") && _isEmpty == false)
            {
                if (backgroundBest != null || backgroundBestElement != null)
                {
                    bool isBestGap = false;
                    // check se is sec.dec in gap (303', 317'...)
                    if (text.Contains('-'))
                    {
                        isBestGap = true;
                    }
                    else
                    {
                        bool bestTimeFound = false;
                        // check null time (00:00 )
                        foreach (char c in text)
                        {
                            if (c == ' ' || c == '0' || c == '.' || c == ':' || c == ',')
                                continue;
                            bestTimeFound = true;
                            break;
                        }
                        isBestGap = !bestTimeFound;
                    }

                    if (isBestGap)
                    {
                        // A best template element takes precedence over the best colour or
                        // picture. Leaving the best state restores backgroundElement when a
                        // template is in use, and clears TemplateBackground otherwise.
                        if (backgroundBestElement != null)
                        {
                            if (TemplateBackground != backgroundBestElement)
                                TemplateBackground = backgroundBestElement;
                        }
                        else
                            TemplateBackground = backgroundBest;
                    }
                    else
                    {
                        if (backgroundBestElement != null)
                        {
                            if (TemplateBackground != backgroundElement)
                                TemplateBackground = backgroundElement;
                        }
                        else
                            TemplateBackground = null;
                    }
                }
            }

            // A flag or picture background that this call did not confirm is replaced by
            // defaultBackground and dropped.
            if (nationFlagView == false && nationFlagImage != null)
            {
                Background = defaultBackground;
                nationFlagImage = null;
            }

            if (imageView == false && dataControlImage != null)
            {
                Background = defaultBackground;
                dataControlImage = null;
            }

            // Callers that pass canShow false only update the text and leave visibility as it is.
            if (canShow)
                CheckDataForVisibility();
            firstUpdate = false;
        }

        /// <summary>
        /// Does nothing during setup (firstTimeSetEvents). With a condition, the text is tested,
        /// with an empty string standing in for an empty value: a failure hides the control at
        /// once, and a success shows it only when the parent is shown. Without a condition, linking
        /// data to visibility hides the control when empty and shows it otherwise. When neither
        /// rule is set, visibility is left alone.
        /// </summary>
        protected override void CheckDataForVisibility()
        {
            if (firstTimeSetEvents)
                return;

            if (!string.IsNullOrEmpty(_condition))
            {
                if (!ChechCondition(_isEmpty ? string.Empty : Text))
                {
                    Hide(TimeSpan.Zero, GetTime(), false);
                    return;
                }

                if (!IsParentShown())
                    return;

                Show(TimeSpan.Zero, GetTime());
            }
            else if (_linkDataToVisibility)
            {
                if (_isEmpty)
                    Hide(TimeSpan.Zero, GetTime(), false);
                else
                    Show(TimeSpan.Zero, GetTime());
            }
        }

        /// <summary>
        /// Clips only left-aligned text with a clip transition and a loaded typeface. Widths are
        /// added glyph by glyph, and at the first glyph where the margins, the width so far, the
        /// width of a dot and this glyph reach Width, the text is cut before that glyph. A dot is
        /// then added unless the cut is at the start or after a space. Example: Width 100, no
        /// margins, dot 4, glyphs 10 each: glyph 9 would need 90+4+10=104, so nine characters plus
        /// "." remain, using 94.
        /// </summary>
        private void CheckTextWidth(ref string text)
        {
            if (skFont.Typeface != null && ClipTransition && TextAlignment == Alignment.Left)
            {
                double width = 0;
                double dotSize = 0;
                float[] w = skFont.GetGlyphWidths(text);
                dotSize = skFont.GetGlyphWidths(".")[0];

                for (int i = 0; i < text.Length; i++)
                {
                    if (TextMargin.Left + TextMargin.Right + width + dotSize + w[i] >= Width)
                    {
                        text = text.Substring(0, i);
                        if (i != 0 && text[i - 1] != ' ')
                            text += ".";
                        break;
                    }
                    width += w[i];
                }
            }
        }

        /// <summary>
        /// Tries to show a flag for the text. The order is: the cached resource for
        /// FlagFolder/text.png, that file on disk (loaded and cached), then the same two steps for
        /// the name from nationFlagDictionary. On success Background becomes the picture, Text
        /// becomes a space and nationFlagView is set. An empty text, a missing file or any
        /// exception leaves nationFlagView false.
        /// </summary>
        private void CheckFlags(string text)
        {
            if (!UseNationFlag)
            {
                nationFlagView = false;
                return;
            }

            // The lookup runs again when the text changed, or when a non-empty text finds no
            // background, or only a plain colour, in place (for example after a reset to
            // defaultBackground). Otherwise an unchanged text with a flag still held keeps the
            // flag.
            if (nationFlagText != text || (text != "" && (Background == null || Background is System.Windows.Media.Color || Background is System.Windows.Media.SolidColorBrush)))
            {
                nationFlagText = text;
                if (text == string.Empty)
                {
                    nationFlagView = false;
                    return;
                }
                try
                {
                    string path = Path.Combine(App.FlagFolder, nationFlagText + ".png");
                    if (Application.Current.Resources[GetResource(path)] != null)
                    {
                        Background = nationFlagImage = (SkiaSharp.SKImage)Application.Current.Resources[GetResource(path)];
                        Text = " ";
                        nationFlagView = true;
                    }
                    else
                    {
                        if (File.Exists(path))
                        {
                            nationFlagImage = GetSKImage(path, true);
                            Application.Current.Resources[GetResource(path)] = Background = nationFlagImage;
                            Text = " ";
                            nationFlagView = true;
                        }
                        else
                        {
                            // A single space is never translated through the dictionary, so a
                            // blank value cannot map to a flag.
                            if (nationFlagText != " " && nationFlagDictionary.ContainsKey(nationFlagText))
                                path = nationFlagDictionary[nationFlagText];
                            else
                                path = null;
                            if (path != null)
                            {
                                path = Path.Combine(App.FlagFolder, path + ".png");
                                if (Application.Current.Resources[GetResource(path)] != null)
                                {
                                    Background = nationFlagImage = (SkiaSharp.SKImage)Application.Current.Resources[GetResource(path)];
                                    Text = " ";
                                    nationFlagView = true;
                                }
                                else
                                {
                                    if (File.Exists(path))
                                    {
                                        nationFlagImage = GetSKImage(path, true);
                                        Application.Current.Resources[GetResource(path)] = Background = nationFlagImage;
                                        Text = " ";
                                        nationFlagView = true;
                                    }
                                    else
                                        nationFlagView = false;
                                }
                            }
                            else
                                nationFlagView = false;
                        }
                    }
                }
                catch
                {
                    nationFlagView = false;
                }
            }
            else if (nationFlagText != string.Empty && nationFlagImage != null)
            {
                nationFlagView = true;
            }
        }

        /// <summary>
        /// Same pattern as CheckFlags for picture items. The path is ImageDirectory under the
        /// application base directory, with .png tried before .jpg, each first in the resource
        /// cache and then on disk; there is no dictionary step. An exception leaves imageView as
        /// SetText reset it, which is false.
        /// </summary>
        private void CheckImage(string text)
        {
            if (imageText != text || (text != "" && (Background == null || Background is System.Windows.Media.Color || Background is System.Windows.Media.SolidColorBrush)))
            {
                imageText = text;
                if (text == string.Empty)
                {
                    imageView = false;
                    return;
                }
                try
                {
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(ImageDirectory, imageText + ".png"));
                    if (Application.Current.Resources[GetResource(path)] != null)
                    {
                        Background = dataControlImage = (SkiaSharp.SKImage)Application.Current.Resources[GetResource(path)];
                        Text = " ";
                        imageView = true;
                    }
                    else
                    {
                        if (File.Exists(path))
                        {
                            dataControlImage = GetSKImage(path, true);
                            Application.Current.Resources[GetResource(path)] = Background = dataControlImage;
                            Text = " ";
                            imageView = true;
                        }
                        else
                        {
                            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(ImageDirectory, imageText + ".jpg"));
                            if (Application.Current.Resources[GetResource(path)] != null)
                            {
                                Background = dataControlImage = (SkiaSharp.SKImage)Application.Current.Resources[GetResource(path)];
                                Text = " ";
                                imageView = true;
                            }
                            else
                            {
                                if (File.Exists(path))
                                {
                                    dataControlImage = GetSKImage(path, true);
                                    Application.Current.Resources[GetResource(path)] = Background = dataControlImage;
                                    Text = " ";
                                    imageView = true;
                                }
                                else
                                    imageView = false;
                            }
                        }
                    }
                }
                catch
                { }
            }
            else if (imageText != string.Empty && dataControlImage != null)
            {
                imageView = true;
            }
        }

        /// <summary>
        /// Like the other layout callbacks below, it runs only on a real value change and not
        /// during setup. It clears lastText so the following SetText is not skipped as a duplicate,
        /// then renders the current data item again.
        /// </summary>
        private static void Column_PropertyChanged(DependencyObject? dobj, DependencyPropertyChangedEventArgs e)
        {
            SVDataControl? txt = dobj as SVDataControl;
            if (txt != null && !txt.firstTimeSetEvents)
            {
                txt.lastText = string.Empty;
                txt.SetText(true);
            }
        }

        private static void Row_PropertyChanged(DependencyObject? dobj, DependencyPropertyChangedEventArgs e)
        {
            SVDataControl? txt = dobj as SVDataControl;

            if (txt != null && !txt.firstTimeSetEvents)
            {
                txt.lastText = string.Empty;
                txt.SetText(true);
            }
        }

        private static void MiSpeakerDataType_PropertyChanged(DependencyObject? dobj, DependencyPropertyChangedEventArgs e)
        {
            SVDataControl? txt = dobj as SVDataControl;

            if (txt != null && !txt.firstTimeSetEvents)
            {
                txt.lastText = string.Empty;
                txt.SetText(true);
            }
        }

        private static void MiSpeakerDataListType_PropertyChanged(DependencyObject? dobj, DependencyPropertyChangedEventArgs e)
        {
            SVDataControl? txt = dobj as SVDataControl;

            if (txt != null && !txt.firstTimeSetEvents)
            {
                txt.lastText = string.Empty;
                txt.SetText(true);
            }
        }

        private static void MiSpeakerType_PropertyChanged(DependencyObject? dobj, DependencyPropertyChangedEventArgs e)
        {
            SVDataControl? txt = dobj as SVDataControl;

            if (txt != null && !txt.firstTimeSetEvents)
            {
                txt.lastText = string.Empty;
                txt.SetText(true);
            }
        }

        /// <summary>
        /// May be raised off the UI thread. The new precision is read at once, and SetIndices is
        /// queued on the dispatcher, where it pads or trims Text to the new length and rebuilds the
        /// fraction glyphs.
        /// </summary>
        private void TimePrecision_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            _timePrecision = ((PriroNex.Class.TimePrecisionItem)Application.Current.Resources["TimePrecision"]).TimePrecision;
            Dispatcher.BeginInvoke(() =>
            {
                SetIndices();
            });
        }

        /// <summary>
        /// A best template path starting with ".." depends on the file path, so it is loaded again
        /// once the base class has stored that path.
        /// </summary>
        internal override void SetFilePath(string filePath)
        {
            base.SetFilePath(filePath);

            if (BackgroundBestFileXamlTemplate != string.Empty && BackgroundBestFileXamlTemplate.StartsWith(".."))
                SetBackgroundBest(BackgroundBestFileXamlTemplate);
        }

        /// <summary>
        /// A new data item brings its own alignment unless one is forced, and is rendered at once
        /// outside setup; a null item changes nothing.
        /// </summary>
        internal override void DataElabPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            DataElabItem? d = e.NewValue as DataElabItem;
            if (d != null)
            {
                if (ForcedTextAlignment == Alignment.Auto)
                    TextAlignment = d.Alignment;
                if (!firstTimeSetEvents)
                {
                    lastText = String.Empty;
                    SetText();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(1), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(true)]
        public int Column
        {
            get { return (int)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(1), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(true)]
        public int Row
        {
            get { return (int)GetValue(RowProperty); }
            set { SetValue(RowProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(MiSpeakerDataTypeEnum.INFO_POSIZIONE), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(true)]
        public MiSpeakerDataTypeEnum MiSpeakerDataType
        {
            get { return (MiSpeakerDataTypeEnum)GetValue(MiSpeakerDataTypeProperty); }
            set { SetValue(MiSpeakerDataTypeProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(MiSpeakerDataListTypeEnum.CODE_FIELD_ORDER), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(true)]
        public MiSpeakerDataListTypeEnum MiSpeakerDataListType
        {
            get { return (MiSpeakerDataListTypeEnum)GetValue(MiSpeakerDataListTypeProperty); }
            set { SetValue(MiSpeakerDataListTypeProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(MiSpeakerTypeEnum.FromDataType), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(true)]
        public MiSpeakerTypeEnum MiSpeakerType
        {
            get { return (MiSpeakerTypeEnum)GetValue(MiSpeakerTypeProperty); }
            set { SetValue(MiSpeakerTypeProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(typeof(System.Drawing.Color), "Transparent"), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(true)]
        public System.Drawing.Color BackgroundBestColor
        {
            get { return (System.Drawing.Color)GetValue(BackgroundBestColorProperty); }
            set { SetValue(BackgroundBestColorProperty, value); }
        }

        /// <summary>
        /// Converts the System.Drawing colour, alpha included, into a WPF colour stored in
        /// backgroundBest, then renders with reset so the Gap background is chosen again.
        /// Exceptions are swallowed.
        /// </summary>
        private static void BackgroundBestColor_PropertyChanged(DependencyObject? dobj, DependencyPropertyChangedEventArgs e)
        {
            SVDataControl? p = dobj as SVDataControl;
            if (p != null)
            {
                System.Drawing.Color d = (System.Drawing.Color)e.NewValue;
                try
                {
                    p.backgroundBest = System.Windows.Media.Color.FromArgb(d.A, d.R, d.G, d.B);
                    if (!p.firstTimeSetEvents && p.DataElab != null)
                        p.SetText(p.DataElab.Text, true);
                }
                catch
                { }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(""), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(true)]
        public string BackgroundBestImageSourceString
        {
            get { return (string)GetValue(BackgroundBestImageSourceStringProperty); }
            set { SetValue(BackgroundBestImageSourceStringProperty, value); }
        }

        private static void BackgroundBestImageSourceString_PropertyChanged(DependencyObject? dobj, DependencyPropertyChangedEventArgs e)
        {
            SVDataControl? p = dobj as SVDataControl;
            if (p != null)
            {
                string d = (string)e.NewValue;
                try
                {
                    // The first three characters of a ".." path are dropped and the rest is joined
                    // to _filePath, or to the entry assembly's folder when no file path is set.
                    // Example: "..\best.png" with _filePath "dir" gives "dir\best.png".
                    if (d.StartsWith(".."))
                    {
                        string? directory;
                        if (p._filePath != string.Empty)
                            directory = p._filePath;
                        else
                            directory = Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location);

                        d = Path.Combine(directory!, d.Substring(3));
                    }
                    // An empty path sets transparent, a cached picture is reused, and an existing
                    // file is loaded and cached; a missing file leaves backgroundBest unchanged.
                    if (d == string.Empty)
                        p.backgroundBest = System.Windows.Media.Colors.Transparent;
                    else if (Application.Current.Resources[p.GetResource(d)] != null)
                        p.backgroundBest = (SkiaSharp.SKImage)Application.Current.Resources[p.GetResource(d)];
                    else
                    {
                        if (File.Exists(d))
                            Application.Current.Resources[p.GetResource(d)] =
                                (p.backgroundBest = p.GetSKImage(d, true));
                    }

                    if (!p.firstTimeSetEvents && p.DataElab != null)
                        p.SetText(p.DataElab.Text, true);
                }
                catch
                { }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(""), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(true)]
        public string BackgroundBestFileXamlTemplate
        {
            get { return (string)GetValue(BackgroundBestFileXamlTemplateProperty); }
            set { SetValue(BackgroundBestFileXamlTemplateProperty, value); }
        }

        private static void BackgroundBestFileXamlTemplate_PropertyChanged(DependencyObject? dobj, DependencyPropertyChangedEventArgs e)
        {
            SVDataControl? p = dobj as SVDataControl;
            if (p != null)
            {
                string? d = (string)e.NewValue;
                p.SetBackgroundBest(d);
            }
        }

        /// <summary>
        /// If Objects already holds an element whose name starts with "BestBackground", the stored
        /// element reference is dropped first. The file name is then passed to SetBackground, which
        /// updates backgroundBestElement by reference under that name. Exceptions are swallowed.
        /// </summary>
        public void SetBackgroundBest(string fileXamlTemplateName)
        {
            try
            {
                if (HasObjects)
                {
                    // Objects is locked while it is scanned, so other code locking the same list
                    // waits.
                    lock (Objects)
                    {
                        for (int i = 0; i < Objects.Count; i++)
                            if (Objects[i].Name.StartsWith("BestBackground"))
                            {
                                backgroundBestElement = null;
                                break;
                            }
                    }
                }

                SetBackground(fileXamlTemplateName, ref backgroundBestElement, "BestBackground");
            }
            catch
            { }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(""), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(true)]
        public Alignment ForcedTextAlignment
        {
            get { return (Alignment)GetValue(ForcedTextAlignmentProperty); }
            set { SetValue(ForcedTextAlignmentProperty, value); }
        }

        /// <summary>
        /// Auto returns to the data item's own alignment (DataElab must be set here), and any other
        /// value is applied as given. In both cases the control renders again only when the
        /// alignment actually changed, and never during setup.
        /// </summary>
        private static void ForcedTextAlignment_PropertyChanged(DependencyObject? dobj, DependencyPropertyChangedEventArgs e)
        {
            SVDataControl? p = dobj as SVDataControl;
            if (p != null)
            {
                Alignment d = (Alignment)e.NewValue;
                if (d == Alignment.Auto)
                {
                    if (p.TextAlignment != (p.DataElab.Alignment))
                    {
                        p.TextAlignment = p.DataElab.Alignment;
                        if (!p.firstTimeSetEvents)
                        {
                            p.lastText = string.Empty;
                            p.SetText();
                        }
                    }
                }
                else if (p.TextAlignment != d)
                {
                    p.TextAlignment = d;
                    if (!p.firstTimeSetEvents)
                    {
                        p.lastText = string.Empty;
                        p.SetText();
                    }
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(false), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(true)]
        public bool UseNationFlag
        {
            get { return (bool)GetValue(UseNationFlagProperty); }
            set { SetValue(UseNationFlagProperty, value); }
        }

        /// <summary>
        /// A change forces a full render, so nation values switch between flag and text at once.
        /// </summary>
        private static void UseNationFlag_PropertyChanged(DependencyObject? dobj, DependencyPropertyChangedEventArgs e)
        {
            SVDataControl? p = dobj as SVDataControl;
            if (p != null && !p.firstTimeSetEvents)
            {
                p.lastText = string.Empty;
                p.SetText();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(""), System.ComponentModel.MergableProperty(false), System.ComponentModel.Bindable(true)]
        public string ImageDirectory
        {
            get { return (string)GetValue(ImageDirectoryProperty); }
            set { SetValue(ImageDirectoryProperty, value); }
        }

        /// <summary>
        /// A full render follows the change, so the new rule is applied to the current value
        /// straight away.
        /// </summary>
        internal override void SetLinkDataToVisibility(bool value)
        {
            base.SetLinkDataToVisibility(value);
            if (!firstTimeSetEvents)
            {
                lastText = string.Empty;
                SetText();
            }
        }

        /// <summary>
        /// For time text, fills GlyphWidths with fixed slots: the width of '0' for digits and of
        /// '.' for separators, whatever the real characters are, so times line up. The first eight
        /// slots depend on whether the characters at index 2 and index 5 are separators. The
        /// fraction slots follow _timePrecision, and then Text is padded or trimmed to the matching
        /// length l. Text that is not a time uses the base layout.
        /// </summary>
        protected override void SetIndices()
        {
            double w = 0;
            int l = 0;
            if (skFont.Typeface == null)
                GetGlyphTypeface();

            GlyphWidths.Clear();
            if (IsTime())
            {
                string ss = this.Text;
                float[] gw = skFont.GetGlyphWidths("0.");
                float width = gw[0];
                float dotWidth = gw[1];
                // Example: "01:23:45.6" has separators at both positions, so none of the three
                // special patterns apply and it takes the default digit, digit, dot, digit, digit,
                // dot, digit, digit slots; with Decimals a dot and a digit slot follow, ten in
                // all.
                if (ss.Length > 8 && ss[2] != ' ' && ss[2] != ':' && ss[5] != ' ' && ss[5] != ':')
                {
                    GlyphWidths.Add(dotWidth);
                    GlyphWidths.Add(width);
                    GlyphWidths.Add(width);
                    GlyphWidths.Add(width);
                    GlyphWidths.Add(width);
                    GlyphWidths.Add(width);
                    GlyphWidths.Add(width);
                }
                else
                {
                    if (ss.Length > 8 && (ss[2] == ' ' || ss[2] == ':') && (ss[5] != ' ' && ss[5] != ':'))
                    {
                        GlyphWidths.Add(dotWidth);
                        GlyphWidths.Add(width);
                        GlyphWidths.Add(dotWidth);
                        GlyphWidths.Add(width);
                        GlyphWidths.Add(width);
                        GlyphWidths.Add(width);
                        GlyphWidths.Add(width);
                        GlyphWidths.Add(width);
                    }
                    else
                    {
                        if (ss.Length > 8 && ss[2] != ' ' && ss[2] != ':' && (ss[5] == ' ' || ss[5] == ':'))
                        {
                            GlyphWidths.Add(dotWidth);
                            GlyphWidths.Add(width);
                            GlyphWidths.Add(width);
                            GlyphWidths.Add(width);
                            GlyphWidths.Add(width);
                            GlyphWidths.Add(dotWidth);
                            GlyphWidths.Add(width);
                            GlyphWidths.Add(width);
                        }
                        else
                        {
                            GlyphWidths.Add(width);
                            GlyphWidths.Add(width);
                            GlyphWidths.Add(dotWidth);
                            GlyphWidths.Add(width);
                            GlyphWidths.Add(width);
                            GlyphWidths.Add(dotWidth);
                            GlyphWidths.Add(width);
                            GlyphWidths.Add(width);
                        }
                    }
                }

                // w always counts six digits and two dots for the first part, whichever pattern
                // was used, and then adds the fraction. Example: digit 10, dot 4, Decimals: w =
                // 60+8+4+10 = 82 and l = 10.
                w = (width * 6) + (dotWidth * 2);
                if (_timePrecision == TimePrecision.Decimals)
                {
                    GlyphWidths.Add(dotWidth);
                    GlyphWidths.Add(width);
                    w += dotWidth + width;
                    l = 10;
                }
                else if (_timePrecision == TimePrecision.Cents)
                {
                    GlyphWidths.Add(dotWidth);
                    GlyphWidths.Add(width);
                    GlyphWidths.Add(width);
                    w += width * 2 + dotWidth;
                    l = 11;
                }
                else if (_timePrecision == TimePrecision.Millliseconds)
                {
                    GlyphWidths.Add(dotWidth);
                    GlyphWidths.Add(width);
                    GlyphWidths.Add(width);
                    GlyphWidths.Add(width);
                    w += width * 3 + dotWidth;
                    l = 12;
                }
                else
                    l = 8;

                // l is never 0 at this point, so the text always ends up exactly l characters
                // long, with spaces padded or the tail cut off.
                if (l != 0)
                {
                    if (l > ss.Length)
                        ss += "                     ".Substring(0, l - ss.Length);
                    else
                    if (l < ss.Length)
                        ss = ss.Substring(0, l);
                }

                if (ss != Text)
                    Text = ss;
                if (firstTime)
                    Width = w;
                // Right-aligns the fixed-width block. Example: Width 200, w 82, right margin 5
                // gives textX 113.
                if (textX != Width - w - TextMargin.Right)
                    textX = Width - w - TextMargin.Right;
                firstTime = false;
            }
            else
                base.SetIndices();
        }

        /// <summary>
        /// The tree view template comes from the application resource "SVDataControlItemTemplate";
        /// FindResource throws if it is missing.
        /// </summary>
        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVDataControlItemTemplate");
        }

        /// <summary>
        /// Created on first request by GetProperty and disposed in Dispose.
        /// </summary>
        SVDataControlProperty property;

        public override object GetProperty()
        {
            if (property == null)
                property = new SVDataControlProperty(this);

            return property;
        }

        /// <summary>
        /// A null presenter returns before base setup. Otherwise the BlockUpdateButton is found in
        /// the presenter's visual tree and its Click is hooked weakly to toggle the permanent
        /// block; Dispose removes it on the tree item's dispatcher.
        /// </summary>
        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            if (contentPresenter == null)
                return;

            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);

            buttonBlockUpdate = GenericFunctions.FindVisualChild<Button>(contentPresenter, "BlockUpdateButton");

            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", BlockUpdate);
        }

        /// <summary>
        /// Once the tree is built, a panel parent refreshes its block button. If a data-source
        /// parent exists, DataElab is rebound to that parent's SourceReference, replacing the
        /// "Number" key set in the constructor.
        /// </summary>
        public override void UpdateTree()
        {
            if (disposed)
                return;
            base.UpdateTree();
            if (SVParent is SVPanel)
                ((SVPanel)SVParent).ShowBlockUpdate();

            SVUserControl? p = GetSVDBParent();
            if (p != null)
            {
                SourceReference = p.SourceReference;
                SetResourceReference(DataElabProperty, SourceReference);
            }
        }

        /// <summary>
        /// Block and unblock are always offered; the rank row commands are added only for ranking
        /// and start-list cell items.
        /// </summary>
        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);
            commands.Add(CommandIndex.SVDataControl_BlockUpdate);
            commands.Add(CommandIndex.SVDataControl_UnblockUpdate);
            if (DataElab != null)
            {
                if (DataElab.Name == "RankingCell" || DataElab.Name == "RankingLapCell" || DataElab.Name == "StartListCell" || DataElab.Name == "RankingHeatCell" || DataElab.Name == "RankingLapHeatCell" || DataElab.Name == "StartListHeatCell")
                {
                    commands.Add(CommandIndex.SVDataControl_SetRankRow);
                    commands.Add(CommandIndex.SVDataControl_UsePreviousRankRow);
                }
            }
        }

        /// <summary>
        /// The base class gets the first chance and a handled command returns true. SetRankRow sets
        /// Row only when the value parses as an integer, but reports the command as handled either
        /// way. Other commands return false.
        /// </summary>
        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            if (!base.ExecuteCommand(command, value))
            {
                if (command == CommandIndex.SVDataControl_BlockUpdate)
                {
                    BlockUpdate();
                    return true;
                }
                else if (command == CommandIndex.SVDataControl_UnblockUpdate)
                {
                    UnblockUpdate();
                    return true;
                }
                else if (command == CommandIndex.SVDataControl_SetRankRow)
                {
                    int r;
                    if (int.TryParse(value, out r))
                        Row = r;
                    return true;
                }
            }
            else
                return true;
            return false;
        }

        /// <summary>
        /// After the base adds the control for the given rank row, the current data item is
        /// rendered; reset is false, so unchanged text is skipped.
        /// </summary>
        public override void AddToList(int rowRank, bool setShow, TimeSpan time)
        {
            if (disposed)
                return;
            base.AddToList(rowRank, setShow, time);
            SetText();
        }

        /// <summary>
        /// Button handler: each click flips the permanent block.
        /// </summary>
        public void BlockUpdate(object sender, EventArgs e)
        {
            SetBlockUpdate(!_isBlockUpdate);
        }

        /// <summary>
        /// Command form: blocks only when not already blocked, so repeating the command changes
        /// nothing.
        /// </summary>
        private void BlockUpdate()
        {
            if (!_isBlockUpdate)
            {
                SetBlockUpdate(!_isBlockUpdate);
            }
        }

        /// <summary>
        /// Command form: unblocks only when blocked.
        /// </summary>
        private void UnblockUpdate()
        {
            if (_isBlockUpdate)
            {
                SetBlockUpdate(!_isBlockUpdate);
            }
        }

        /// <summary>
        /// Skipped during a transition; otherwise font size, then size, then glyph positions are
        /// computed again in that order.
        /// </summary>
        protected override void SetDimension()
        {
            if (!inTransition)
            {
                CalculateFontSize();
                ResizeOnString();
                SetIndices();
            }
        }

        /// <summary>
        /// A time item counts as a time only while its text holds just digits, white space and ': ,
        /// . + -'. Example: "1:02.3" is a time; "1:02.3 X" is not and gets the base layout.
        /// </summary>
        public bool IsTime()
        {
            if (DataElab != null && DataElab.DataFormat == DataFormatType.Time)
                return this.Text.All(c => (char.IsWhiteSpace(c) || c == ':' || c == ',' || c == '.' || c == '+' || c == '-' || ('0' <= c && c <= '9')));
            return false;
        }

        /// <summary>
        /// Returns the enum's underlying integer, not the padded length.
        /// </summary>
        public int GetTimePrecision()
        {
            return (int)_timePrecision;
        }

        /// <summary>
        /// Clearing lastText makes the following SetText a full render with the newly computed font
        /// size.
        /// </summary>
        protected override void SetResizeFontOnString()
        {
            lastText = string.Empty;
            CalculateFontSize();
            SetText();
            CheckUpdateLayer();
        }

        /// <summary>
        /// Holds either a WPF colour or an SKImage, depending on which best-background property was
        /// set last; it is used only for Gap items.
        /// </summary>
        private object? backgroundBest = null;
        /// <summary>
        /// Best-state template element; when present it takes precedence over backgroundBest.
        /// </summary>
        private FrameworkElement? backgroundBestElement = null;


        /// <summary>
        /// Set first thing in Dispose; the handlers check it, so callbacks that arrive late do
        /// nothing.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Runs once. The shared resource handlers are removed only while the application is not
        /// closing and the resources still exist. The button handler is removed on the tree item's
        /// dispatcher, where the button lives. Cached references are then cleared and the property
        /// object disposed before base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            if (!App.Closing && Application.Current.Resources["TimePrecision"] != null)
                ThreadedWeakEventManager.RemoveHandler<PriroNex.Class.TimePrecisionItem, PropertyChangedEventArgs>(this, (PriroNex.Class.TimePrecisionItem)Application.Current.Resources["TimePrecision"], "PropertyChanged", TimePrecision_PropertyChanged);
            if (!App.Closing && App.ResourceData["RequestList"] != null)
                ThreadedWeakEventManager.RemoveHandler<CaptionElements, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(this, (CaptionElements)App.ResourceData["RequestList"], "CollectionChanged", SVDataControl_CollectionChanged);

            if (_treeViewItem != null)
            {
                _treeViewItem.Dispatcher.BeginInvoke(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", BlockUpdate);
                    buttonBlockUpdate = null;
                });
            }

            nationFlagImage = null;
            nationFlagDictionary = null;
            backgroundBest = null;
            backgroundBestElement = null;
            if (property != null)
                property.Dispose();
            property = null;
            base.Dispose();
        }
    }
}
