/*
 * Shows one value from a data source (DataElab) as the panel's Text, and hides or shows the panel
 * depending on whether that value is empty or meets a condition. New data arrives through
 * DataElab_ValueChanged, ExtractDataRequestList, AddToList or a property change, and each path is
 * moved onto the dispatcher thread before it reaches SetText(string, bool, bool). SetText caches
 * the text in lastText and stops there while an update block is active. Otherwise it parses the
 * text: for grid-style sources it picks one cell by Row and Column. It then sets Text and
 * _isEmpty, swaps in the "best" background for Gap cells, and finally calls
 * CheckDataForVisibility. Block and unblock calls replay lastText with reset set, so an update
 * that arrived while blocked is shown once the block is lifted.
 */
using PriroNex.BaseClass;
using PriroNex.Class;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace PriroNex
{
    /// <summary>
    /// DataElab, lastText, Text, the block flags and the Show/Hide helpers used below come from
    /// SVPanel or its ancestors, since the class is not partial.
    /// </summary>
    public class SVDataControlPanel : SVPanel
    {
        /// <summary>
        /// Chains to the parameterless constructor first, so Title, SourceReference and the
        /// DataElab resource binding are in place before firstTime is stored.
        /// </summary>
        public SVDataControlPanel(bool setFirstTime) : this()
        {
            firstTime = setFirstTime;
        }
        private bool firstTime;
        #region Dependency Properties	
        /// <summary>
        /// One-based row selector. For TextFileCell/DatabaseCell text, Row 1 is the first line. For
        /// ranking and start-list text, Row is compared with line index minus 2, so Row 1 is the
        /// line after the header line. Each change clears lastText and re-parses.
        /// </summary>
        public static DependencyProperty RowProperty = DependencyProperty.Register("Row", typeof(int), typeof(SVDataControlPanel), new FrameworkPropertyMetadata(1, new PropertyChangedCallback(Row_PropertyChanged)));
        /// <summary>
        /// One-based column selector. When MiSpeakerType is not FromRowColumn, SetText overwrites
        /// this value with the header column that matches the requested data type.
        /// </summary>
        public static DependencyProperty ColumnProperty = DependencyProperty.Register("Column", typeof(int), typeof(SVDataControlPanel), new FrameworkPropertyMetadata(1, new PropertyChangedCallback(Column_PropertyChanged)));
        /// <summary>
        /// Its integer value is compared with the header cells of the ranking text to choose the
        /// column, for ranking cells other than the start-list ones.
        /// </summary>
        public static DependencyProperty MiSpeakerDataTypeProperty = DependencyProperty.Register("MiSpeakerDataType", typeof(MiSpeakerDataTypeEnum), typeof(SVDataControlPanel), new FrameworkPropertyMetadata(MiSpeakerDataTypeEnum.INFO_POSIZIONE, new PropertyChangedCallback(MiSpeakerDataType_PropertyChanged)));
        /// <summary>
        /// Same header matching as MiSpeakerDataType, but used for StartListCell and
        /// StartListHeatCell.
        /// </summary>
        public static DependencyProperty MiSpeakerDataListTypeProperty = DependencyProperty.Register("MiSpeakerDataListType", typeof(MiSpeakerDataListTypeEnum), typeof(SVDataControlPanel), new FrameworkPropertyMetadata(MiSpeakerDataListTypeEnum.CODE_FIELD_ORDER, new PropertyChangedCallback(MiSpeakerDataListType_PropertyChanged)));
        /// <summary>
        /// FromRowColumn takes Row and Column as given. Any other value makes SetText search the
        /// header line for the column that matches the data type.
        /// </summary>
        public static DependencyProperty MiSpeakerTypeProperty = DependencyProperty.Register("MiSpeakerType", typeof(MiSpeakerTypeEnum), typeof(SVDataControlPanel), new FrameworkPropertyMetadata(MiSpeakerTypeEnum.FromDataType, new PropertyChangedCallback(MiSpeakerType_PropertyChanged)));
        /// <summary>
        /// Converted to a WPF Color and stored in backgroundBest, which Gap cells show when their
        /// value counts as first.
        /// </summary>
        public static DependencyProperty BackgroundBestColorProperty = DependencyProperty.Register("BackgroundBestColor", typeof(System.Drawing.Color), typeof(SVDataControlPanel), new FrameworkPropertyMetadata(System.Drawing.Color.Transparent, new PropertyChangedCallback(BackgroundBestColor_PropertyChanged)));
        /// <summary>
        /// Path of an image used as backgroundBest. A leading ".." makes it relative to the panel's
        /// file path or the executable's folder.
        /// </summary>
        public static DependencyProperty BackgroundBestImageSourceStringProperty = DependencyProperty.Register("BackgroundBestImageSourceString", typeof(string), typeof(SVDataControlPanel), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(BackgroundBestImageSourceString_PropertyChanged)));
        /// <summary>
        /// XAML template that builds backgroundBestElement, the element alternative to
        /// backgroundBest.
        /// </summary>
        public static DependencyProperty BackgroundBestFileXamlTemplateProperty = DependencyProperty.Register("BackgroundBestFileXamlTemplate", typeof(string), typeof(SVDataControlPanel), new PropertyMetadata(string.Empty, new PropertyChangedCallback(BackgroundBestFileXamlTemplate_PropertyChanged)));

        private const int	CAMPO_ORDINE							=	0;	//ORDINE_EXCEL
        private const int	CAMPO_PETTORALE							=	1;	
        private const int	CAMPO_CODICE_INT						=	2;	//CODICE	
        private const int	CAMPO_COGNOME							=	3;	
        private const int	CAMPO_NOME								=	4;	
        private const int	CAMPO_NAZIONE							=	5;	
        private const int	CAMPO_DISCIPLINA						=	6;	//RAGGRUPPAMENTO
        private const int	CAMPO_SECONDONOME						=	7;	
        private const int	CAMPO_SESSO								=	8;	
        private const int	CAMPO_DATANASCITA						=	9;	
        private const int	CAMPO_GRUPPO							=	10;	//SOTTORAGGRUPPAMENTO
        private const int	CAMPO_CATEGORIA							=	11;	
        private const int	CAMPO_PUNTI								=	12;	
        private const int	CAMPO_SOCIETA							=	13;	
        private const int	CAMPO_IDSOCIETA							=	14;	
        private const int	CAMPO_MANCHE							=	15;	
        private const int	CAMPO_CORSIA							=	16;	
        private const int	CAMPO_TEMPORIFERIMENTO					=	17;
        private const int	CAMPO_ORADIPARTENZA						=	18;	
        private const int	CAMPO_DATADIPARTENZA					=	19;	
        private const int	CAMPO_COMITATO_REG						=	20;
        private const int	CAMPO_PETTORALE_VISUALIZZATO			=	21;
        private const int	CAMPO_CODICE_NAZ						=	22;
        private const int	CAMPO_CODICE_CHIP_1						=	23;
        private const int	CAMPO_CODICE_CHIP_2						=	24;
        private const int	CAMPO_CODICE_CHIP_3						=	25;
        private const int	CAMPO_CODICE_CHIP_4						=	26;
        private const int	CAMPO_CAMPO_1							=	27;
        private const int	CAMPO_CAMPO_2							=	28;
        private const int	CAMPO_CAMPO_3							=	29;
        private const int	CAMPO_CAMPO_4							=	30;
        private const int	CAMPO_CAMPO_5							=	31;

        private const int	CAMPO_BATTERIA							=	32;	
        private const int	CAMPO_NOME_ESERCIZIO					=	33;	
        private const int	CAMPO_CODICE_ESERCIZIO					=	34;	
        private const int	CAMPO_COEFF_ESERCIZIO					=	35;	

        private const int   CAMPO_TELEFONO							=	36;
		private const int	CAMPO_MAIL								=	37;




        #endregion
        /// <summary>
        /// Assigned to Background when a Gap cell's text counts as first. It holds a WPF Color or
        /// an SKImage, depending on which property set it last.
        /// </summary>
        private object backgroundBest = null;
        /// <summary>
        /// Element shown in place of backgroundElement while a Gap cell counts as first; its
        /// visibility is toggled against backgroundElement.
        /// </summary>
        private FrameworkElement backgroundBestElement = null;
        /// <summary>
        /// When it is not empty after an unblock, SetBlockUpdate moves it into lastText before
        /// replaying it.
        /// </summary>
        private string blockedText = string.Empty;
        /// <summary>
        /// Reset to int.MaxValue at the start of a TextFileCell/DatabaseCell parse and whenever a
        /// header cell fails to convert to an integer.
        /// </summary>
        private int _gridDataType = int.MaxValue;
        /// <summary>
        /// Stays true until one SetText call runs all the way to the end. Until then a temporary
        /// block does not stop SetText, and SetBlockUpdateTemp does not replay anything.
        /// </summary>
        private bool firstUpdate = true;

        /// <summary>
        /// LinkDataToVisibility makes an empty value hide the panel. The resource reference binds
        /// DataElab to the resource keyed by SourceReference, and UpdateTree rebinds it to an
        /// ancestor's key.
        /// </summary>
        public SVDataControlPanel()
        {
            Title = MultiLang.ml.ml_string(633, "Data Panel");

            LinkDataToVisibility = true;
            SourceReference = "Number";
            SetResourceReference(SVDataControlPanel.DataElabProperty, SourceReference);
        }

        /// <summary>
        /// Uses BeginInvoke, so the refresh runs later on the UI thread and the thread that raised
        /// the event does not wait for it; it does nothing if the application is closing by then.
        /// </summary>
        private void SVDataControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(()=>
            {
                if (App.Closing)
                    return;

                ExtractDataRequestList();

            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Fetches the shared RequestList and shows the text of the entry whose Number matches. The
        /// number to match is taken from the list's last entry when that entry is a test element,
        /// and otherwise from the panel's own Number; a Number of 0 stops the method. Any
        /// exception, such as a non-numeric Number in int.Parse, is swallowed and leaves the
        /// display unchanged.
        /// </summary>
        public void ExtractDataRequestList()
        {
            try
            {
                CaptionElements list = (CaptionElements)App.ResourceData["RequestList"];
                // Locking the list itself serializes this lookup with any other code that locks
                // the same list instance.
                lock (list)
                {
                    int ResNumber;
                    // Only caption-type data sources are served from the request list.
                    if (DataElab == null || !DataElab.CaptionData)
                        return;

                    if (list.Count > 0 && list[list.Count - 1].TestElement)
                    {
                        ResNumber = int.Parse(list[list.Count - 1].Number);
                    }
                    else
                    {
                        if (Number == 0)
                            return;

                        ResNumber = Number;
                    }
                    // LastOrDefault picks the most recent entry when several share the number. The
                    // comparison is on strings, so for ResNumber 5 only an entry whose Number is
                    // exactly "5" matches.
                    var item = list.Where(x => x.Number == ResNumber.ToString()).LastOrDefault();
                    if (item == null)
                    {
                        // No matching entry clears the panel, which can then hide it through
                        // CheckDataForVisibility.
                        SetText(string.Empty, false, true);
                    }
                    else
                    {
                        SetText(item.GetText(DataElab.Name), false, true);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reacts only to changes of DataElab's "Text" property. Invoke blocks the raising thread
        /// until the UI update finishes. Time-formatted data uses Send priority so it runs ahead of
        /// other queued work; other data uses Render.
        /// </summary>
        internal override void DataElab_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
            {
                try
                {
                    // Disposal is checked both here and inside the delegate, because the panel can
                    // be disposed while the call waits for the dispatcher.
                    if (disposed)
                        return;

                    if (Dispatcher.HasShutdownStarted)
                        return;

                    Dispatcher.Invoke(() =>
                    {// binding a cella
                        if (disposed)
                            return;

                        // When RankingControl is set, these ranking and list cells are not
                        // refreshed from this event; other calls to SetText, such as AddToList,
                        // update them.
                        if (!_rankingControl || (DataElab.Name != "RankingCell" && DataElab.Name != "RankingLapCell" && DataElab.Name != "StartListCell" && DataElab.Name != "TextListCell"))
                            SetText();

                    }, sender is DataElabItem && ((DataElabItem)sender).DataFormat == DataFormatType.Time ? DispatcherPriority.Send : DispatcherPriority.Render);
                }
                catch
                {
                }
            }
        }

        

        /// <summary>
        /// True when the last parse produced a blank value or found no cell. Text holds a single
        /// space in that case, not an empty string.
        /// </summary>
        public bool IsEmpty
        {
            get { return _isEmpty; }
        }

        /// <summary>
        /// Written only through the write-only RankingControl property and read in
        /// DataElab_ValueChanged.
        /// </summary>
        private bool _rankingControl = false;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(false)]
        public bool RankingControl
        {
            set
            {
                _rankingControl = value;
            }
        }

        /// <summary>
        /// Does nothing if the flag does not change or the panel is disposed. It replays lastText
        /// with reset set only after the first update, only when updateData is true, and only when
        /// neither block is active, which means only when a temporary block is being removed.
        /// </summary>
        public override void SetBlockUpdateTemp(bool block, bool updateData, bool canShow)
        {
            if (block == _isBlockUpdateTemp || disposed)
                return;

            _isBlockUpdateTemp = block;

            if (!firstUpdate && updateData && !_isBlockUpdate && !_isBlockUpdateTemp)
            {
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
        /// Always replays lastText afterwards unless a temporary block is active. While the
        /// permanent block is on, that replay only stores lastText again, because SetText returns
        /// early.
        /// </summary>
        public override void SetBlockUpdate(bool block)
        {
            base.SetBlockUpdate(block);
            
            if(!_isBlockUpdate && blockedText != string.Empty)
            {
                lastText = blockedText;
                blockedText = string.Empty;
            }

            if (!_isBlockUpdateTemp)
            {
                if (!Dispatcher.CheckAccess())
                    Dispatcher.Invoke(() =>
                    {
                        SetText(lastText, true, true);

                    }, DispatcherPriority.Normal);
                else
                    SetText(lastText, true, true);
            }
        }

        /// <summary>
        /// Re-reads DataElab.Text without reset, so text equal to lastText is skipped. Calls from
        /// other threads are marshalled synchronously to the dispatcher.
        /// </summary>
        public void SetText(bool canShow = true)
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() =>
                {
                    if (DataElab != null)
                        SetText(DataElab.Text, false, canShow);
                    
                }, DispatcherPriority.Normal);
                return;
            }
            if (DataElab != null)
                SetText(DataElab.Text, false, canShow);
        }
        /// <summary>
        /// Reset forces the update even when lastText is already empty, so Text becomes a single
        /// space and the panel can be hidden.
        /// </summary>
        public void ResetText()
        {
            SetText(string.Empty, true, true);
        }
        /// <summary>
        /// lastText is stored before the block checks, so text that arrives while blocked is
        /// remembered and shown on unblock. The branch used depends on DataElab's format and name:
        /// TextFileCell/DatabaseCell grids, ranking or start-list grids, or plain text. Early
        /// returns skip both the visibility check and the clearing of firstUpdate.
        /// </summary>
        public void SetText(string text, bool reset, bool canShow = true)
        {
            if (lastText == text && !reset)
                return;

            lastText = text;

            // The first update gets through a temporary block, but never through the permanent
            // one.
            if(_isBlockUpdate || (_isBlockUpdateTemp && !firstUpdate))
            {
                return;
            }

            if (App.Closing)
                return;

            // Time values are not parsed and Text is not assigned here; only the empty flag is
            // updated from the trimmed text.
            if (DataElab != null && DataElab.DataFormat == DataFormatType.Time)
            {
                _isEmpty = text.Trim().Length == 0;
            }
            else
            {
                // Empty text or a single space skips the grid parsing and falls through to the
                // plain-text branch, which blanks the panel.
                if (text != string.Empty && text != " " && DataElab != null && (DataElab.Name == "TextFileCell" || DataElab.Name.StartsWith("DatabaseCell")))
                {
                    List<string> textData = new List<string>();
                    
					bool foundData = false;
					_gridDataType = int.MaxValue;

					// Separators are normalised: SEPARATOR_CHAR and newlines end a row, ';'
					// separates columns, and '\r' is removed. textData then lists every cell in
					// reading order, so position is a running cell index across rows. For example,
					// "a;b\nc;d" becomes "a\tb\nc\td" and textData is [a, b, c, d]; with Row 2 and
					// Column 2 the scan stops at position 3, giving "d".
					try
					{
						// Replacare tutti i valori standard di carattere di Seperazione
						text = text.Replace(SEPARATOR_CHAR, "\n").Replace(";", "\t").Replace("\r", "");

						// Splittare la griglia per enter o per tab
						textData.InsertRange(0, text.Split(new char[]{'\n','\t'}));

						if (text.Trim() != string.Empty)
						{
							int row		= 0;
							int column	= 0;
							int position= 0;
	
							// The scan checks one cell at the first character of each row and at
							// each tab; other characters are skipped until the newline that resets
							// column and advances row.
							for (int i=0; i < text.Length; i++)
							{
								char currentChar = text[i];
                                if (column != 0 && currentChar != '\t')
                                {
                                    if (currentChar == '\n')
                                    {
                                        column = 0;
                                        row++;
                                    }
                                    continue;
                                }

                                // A NUL character ends the scan, and everything after it is
                                // treated as missing.
                                if (currentChar == '\0')
                                    break;
								
								// A tab at column 0 means the first cell is empty. Stepping i back
								// makes the same tab be read again as the start of the second
								// cell, which keeps position in step with textData.
								if (column == 0 && currentChar == '\t')
								{
									i--;
								}

								// Row and Column are one-based here, so the first line and first
								// cell are Row 1, Column 1.
								if (column + 1 == Column && row + 1 == Row )
								{
									foundData = true;

                                    // A blank cell is shown as a single space and flagged empty,
                                    // so visibility logic treats it as no data.
                                    if (textData[position].Trim() == string.Empty)
									{
										Text = " ";
										_isEmpty = true;
									}
									else
									{
										_isEmpty = false;
										Text = textData[position].Trim();
									}

									break;
								}


								position++;
								column++;
							}
						}
					}
					catch
					{
						// Any exception, such as position running past textData, counts as cell
						// not found.
						foundData = false;
					}

					// A missing cell blanks the panel the same way a blank cell does.
					if (!foundData)
                    {
                        Text = " ";
                        _isEmpty = true;
                    }
                }
                else if (text != string.Empty && text != " " && DataElab != null && (DataElab.Name == "RankingCell" || DataElab.Name == "RankingLapCell" || DataElab.Name == "StartListCell" ||
					DataElab.Name == "RankingHeatCell" || DataElab.Name == "RankingLapHeatCell" || DataElab.Name == "StartListHeatCell"))
                {
                    // The first 8 characters are dropped as a prefix before parsing. Text shorter
                    // than that throws, and the catch below blanks the panel. Only SEPARATOR_CHAR
                    // becomes a row break here; ';' is not treated as a column separator.
                    List<string> textData = new List<string>();
                    try
                    {
                        text = text.Substring(8).Replace(SEPARATOR_CHAR, "\n");
                        textData.InsertRange(0, text.Split(new char[] { '\n' , '\t'}));
                        
						if (text.Trim() != string.Empty)
						{
							int row		= 0;
							int column	= 0;
							int position= 0;
    
							bool foundData = false;

							// FromRowColumn uses Row and Column as given. If the requested cell is
							// never reached in this branch, Text and _isEmpty keep their earlier
							// values.
							if (this.MiSpeakerType == MiSpeakerTypeEnum.FromRowColumn || this.DataElab.Name == "TextListCell")
							{
								for (int i=0; i < text.Length; i++)
								{
									char currentChar = text[i];
									if (currentChar == '\r') 
										break;
                                    if (column != 0 && currentChar != '\t')
                                    {
                                        if (currentChar == '\n')
                                        {
                                            column = 0;
                                            row++;
                                            // A header line that ends the text with a newline
                                            // means there are no data lines, so the panel is
                                            // blanked.
                                            if (row == 3 && i + 1 >= text.Length)
                                            {
                                                Text = " ";
                                                _isEmpty = true;
                                            }
                                        }
                                        continue;
                                    }

                                    if (currentChar == '\0')
                                        break;

                                    if (row != 0 && row != 1)
                                    {
                                        if (row == 2) // su riga 2 ci stanno o gli heat o il datatype del grid
                                        {
                                            if (column + 1 == Column)
                                            {
                                                try
                                                {
                                                    // The header cell in the requested column is read as
                                                    // an integer; a non-numeric header gives
                                                    // int.MaxValue.
                                                    _gridDataType = Convert.ToInt32(textData[position]);
                                                }
                                                catch
                                                {
                                                    _gridDataType = int.MaxValue;
                                                }

                                            }
                                        }
                                        else
                                        {
                                            //per fare un controllo dalla riga 3 (row - 2)
                                            if (column == 0 && currentChar == '\t')
                                            {
                                                // Same empty-first-cell correction as in the
                                                // TextFileCell scan; it is applied only on data
                                                // lines.
                                                i--;
                                            }

                                            if (column + 1 == Column && row-2 == Row)
                                            {
                                                foundData = true;

                                                if (textData[position].Trim() == string.Empty)
                                                {
                                                    Text = " ";
                                                    _isEmpty = true;
                                                }
                                                else
                                                {
                                                    _isEmpty = false;
                                                    Text = textData[position].Trim();
                                                }
                                                break;
                                            }
                                        }
                                    }

									position++;
									column++;
								}
							}
							else
							{
								// Searches the header line for the first cell whose integer equals
								// the requested type, and makes that cell's index the Column. For
								// example, if the enum's integer value is 3 and the header is
								// "0\t5\t3", Column becomes 3.
								for (int i=0; i < text.Length; i++)
								{
									char currentChar = text[i];
									if (currentChar == '\r') 
										break;

                                    if (column != 0 && currentChar != '\t')
                                    {
                                        if (currentChar == '\n')
                                        {
                                            column = 0;
                                            row++;
                                            if (row == 3 && i + 1 >= text.Length)
                                            {
                                                Text = " ";
                                                _isEmpty = true;
                                            }
                                        }
                                        continue;
                                    }

                                    if (currentChar == '\0')
                                        break;

                                    if (row != 0 && row != 1)
                                    {
                                        if (row == 2) // su riga 2 ci stanno o gli heat o il datatype del grid
                                        {
                                            if (DataElab.Name == "StartListCell" || DataElab.Name == "StartListHeatCell") // header "Heat"
                                            {
                                                try
                                                {
                                                    if (!foundData && (int)this.MiSpeakerDataListType == Convert.ToInt32(textData[position]))
                                                    {
                                                        // Setting Column raises Column_PropertyChanged. When
                                                        // the value actually changes and events are set up,
                                                        // that callback clears lastText and runs SetText
                                                        // again from DataElab.Text.
                                                        this.Column = column+1;
                                                        foundData = true;
                                                        _isEmpty = false;
                                                    } 
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            else // product type
                                            {
                                                try
                                                {
                                                    if (!foundData && (int)this.MiSpeakerDataType == Convert.ToInt32(textData[position]))
                                                    {
                                                        this.Column = column + 1;
                                                        foundData = true;
                                                        _isEmpty = false;
                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Reaching a data line without a header match means
                                            // the type is not in this grid, so the panel is
                                            // blanked and the scan stops.
                                            if (!foundData)
                                            {
                                                _isEmpty = true;
                                                Text = " ";
                                                break;
                                            }

                                            //per fare un controllo dalla riga 3 (row - 2)
                                            if (column == 0 && currentChar == '\t')
                                            {
                                                i--;
                                            }

                                            // Once the header match has fixed Column, the cell is
                                            // looked up exactly as in the FromRowColumn branch.
                                            if (column + 1 == Column && row - 2 == Row)
                                            {
                                                if (textData[position].Trim() == string.Empty)
                                                {
                                                    Text = " ";
                                                    _isEmpty = true;
                                                }
                                                else
                                                {
                                                    _isEmpty = false;
                                                    Text = textData[position].Trim();
                                                }

                                                break;
                                            }
                                        }
                                    }

									position++;
									column++;
								}
							}
						}
                    }
                    catch
                    {
                        // Any failure, including a too-short prefix, blanks the panel.
                        Text = " ";
                        _isEmpty = true;
                    }
                }
                else
                {
                    // Plain text is shown as it is. Whitespace-only text becomes a single space
                    // and is flagged empty.
                    if (text.Trim() == string.Empty)
                    {
                        Text = " ";
                        _isEmpty = true;
                    }
                    else
                    {
                        _isEmpty = false;
                        // Assigning only on change avoids a redundant property update.
                        if (text != Text)
                            Text = text;
                    }

                }
            }

            // The "first" test uses the incoming text string, not Text. A value counts as first if
            // it contains '-' or has only spaces, zeros, '.', ':' and ','. So "0.00" and "-" count
            // as first, while "+1.23" does not, because '+' and '1' are outside that set.
            if (DataElab != null && DataElab.Name.Contains("Gap") && !_isEmpty)
            {
                if (backgroundBest != null || backgroundBestElement != null)
                {
                    bool isfirst = false;

					if (text.Contains('-'))
						isfirst = true;
					else
					{
						bool containRank = false;
						foreach (char letter in text)
						{
							if (letter == ' ' || letter == '0' || letter == '.' || letter == ':' || letter == ',')
								continue;

							containRank = true;
							break;
						}

						isfirst = !containRank;
					}


                    if (isfirst)
                    {
                        // The element swap happens only when backgroundBestElement exists and its
                        // visibility actually has to change; Background is assigned in either
                        // case.
                        if (backgroundBestElement != null && backgroundBestElement.Visibility == Visibility.Collapsed)
                        {
                            backgroundElement.Visibility = Visibility.Collapsed;
                            backgroundBestElement.Visibility = Visibility.Visible;
                        }

                        Background = backgroundBest;
                    }
                    else
                    {
                        if (backgroundBestElement != null && backgroundBestElement.Visibility == Visibility.Visible)
                        {
                            backgroundBestElement.Visibility = Visibility.Collapsed;
                            backgroundElement.Visibility = Visibility.Visible;
                        }

                        Background = defaultBackground;
                    }
                }
            }

            // Visibility is evaluated after every completed parse, and only then is the first
            // update marked as done.
            CheckDataForVisibility();
            firstUpdate = false;
        }

        /// <summary>
        /// Does nothing while events are still being set up. A condition takes priority over
        /// LinkDataToVisibility. The condition is given an empty string when the value is empty,
        /// because Text holds a single space then. A passing condition shows the panel only if its
        /// parent is shown, while the linked path shows it unconditionally.
        /// </summary>
        protected override void CheckDataForVisibility()
        {
            if (firstTimeSetEvents)
                return;

            if (!string.IsNullOrEmpty(_condition))
            {
                if (ChechCondition(_isEmpty ? string.Empty : Text))
                {
                    if (IsParentShown())
                        ShowAll();
                }
                else
                {
                    HideAll();
                }

            }
            else if (_linkDataToVisibility)
            {
                if (_isEmpty)
                {
                    HideAll();
                }
                else
                {
                    ShowAll();
                }
            }

        }

        /// <summary>
        /// A template path starting with ".." is resolved against the file path, so it is applied
        /// again here once that path is known. The image path of BackgroundBestImageSourceString is
        /// not re-applied here.
        /// </summary>
        internal override void SetFilePath(string filePath)
        {
            base.SetFilePath(filePath);

            if (this.BackgroundBestFileXamlTemplate != string.Empty && BackgroundBestFileXamlTemplate.StartsWith(".."))
                SetBackgroundBest(BackgroundBestFileXamlTemplate);
        }

        /// <summary>
        /// A new data source clears lastText so that SetText re-reads it even if its text equals
        /// the old value.
        /// </summary>
        internal override void DataElabPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null && !firstTimeSetEvents)
            {
                lastText = string.Empty;
                SetText();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue(1)]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public int Column
        {
            get { return (int)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }
        /// <summary>
        /// Clearing lastText first makes SetText re-parse the same DataElab.Text for the new column
        /// instead of skipping it as unchanged. Row, MiSpeakerDataType, MiSpeakerDataListType and
        /// MiSpeakerType use the same pattern.
        /// </summary>
        static void Column_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            var sender = dobj as SVDataControlPanel;
            if (sender != null)
            {
                if (!sender.firstTimeSetEvents)
                {
                    sender.lastText = string.Empty;
                    sender.SetText();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue(1)]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public int Row
        {
            get { return (int)GetValue(RowProperty); }
            set { SetValue(RowProperty, value); }
        }
        static void Row_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            var sender = dobj as SVDataControlPanel;
            if (sender != null)
            {
                if (!sender.firstTimeSetEvents)
                {
                    sender.lastText = string.Empty;
                    sender.SetText();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue(MiSpeakerDataTypeEnum.INFO_POSIZIONE)]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public MiSpeakerDataTypeEnum MiSpeakerDataType
        {
            get { return (MiSpeakerDataTypeEnum)GetValue(MiSpeakerDataTypeProperty); }
            set { SetValue(MiSpeakerDataTypeProperty, value); }
        }
        static void MiSpeakerDataType_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            var sender = dobj as SVDataControlPanel;
            if (sender != null)
            {
                if (!sender.firstTimeSetEvents)
                {
                    sender.lastText = string.Empty;
                    sender.SetText();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue(MiSpeakerDataListTypeEnum.CODE_FIELD_ORDER)]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public MiSpeakerDataListTypeEnum MiSpeakerDataListType
        {
            get { return (MiSpeakerDataListTypeEnum)GetValue(MiSpeakerDataListTypeProperty); }
            set { SetValue(MiSpeakerDataListTypeProperty, value); }
        }
        static void MiSpeakerDataListType_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            var sender = dobj as SVDataControlPanel;
            if (sender != null)
            {
                if (!sender.firstTimeSetEvents)
                {
                    sender.lastText = string.Empty;
                    sender.SetText();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue(MiSpeakerTypeEnum.FromDataType)]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public MiSpeakerTypeEnum MiSpeakerType
        {
            get { return (MiSpeakerTypeEnum)GetValue(MiSpeakerTypeProperty); }
            set { SetValue(MiSpeakerTypeProperty, value); }
        }
        static void MiSpeakerType_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            var sender = dobj as SVDataControlPanel;
            if (sender != null)
            {
                if (!sender.firstTimeSetEvents)
                {
                    sender.lastText = string.Empty;
                    sender.SetText();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "Transparent")]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public System.Drawing.Color BackgroundBestColor
        {
            get { return (System.Drawing.Color)GetValue(BackgroundBestColorProperty); }
            set { SetValue(BackgroundBestColorProperty, value); }
        }
        /// <summary>
        /// Replaces any image held in backgroundBest. It re-runs SetText with reset set so a Gap
        /// cell re-evaluates its background at once. Conversion errors are swallowed.
        /// </summary>
        static void BackgroundBestColor_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            var sender = dobj as SVDataControlPanel;
            if (sender != null)
            {
                System.Drawing.Color color = (System.Drawing.Color)e.NewValue;

                try
                {
                    sender.backgroundBest = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);

                    if (!sender.firstTimeSetEvents && sender.DataElab != null)
                        sender.SetText(sender.DataElab.Text, true);
                    
                }
                catch
                {

                }
            }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public string BackgroundBestImageSourceString
        {
            get { return (string)GetValue(BackgroundBestImageSourceStringProperty); }
            set { SetValue(BackgroundBestImageSourceStringProperty, value); }
        }
        /// <summary>
        /// A leading ".." is dropped together with the following separator (the first 3
        /// characters), and the remainder is combined with _filePath or the executable's folder;
        /// for example "..\img\best.png" becomes "img\best.png" under that base. Loaded images are
        /// cached in application resources under GetResource(path) and reused by other panels. An
        /// empty path selects Transparent, and a missing file leaves backgroundBest unchanged.
        /// </summary>
        static void BackgroundBestImageSourceString_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            var sender = dobj as SVDataControlPanel;
            if (sender != null)
            {
                string fileFullPath = (string)e.NewValue;

                try
                {
                    if (fileFullPath.StartsWith(".."))
                        fileFullPath = Path.Combine(sender._filePath != string.Empty ? sender._filePath : Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), fileFullPath.Substring(3));

                    if (fileFullPath == string.Empty)
                        sender.backgroundBest = System.Windows.Media.Colors.Transparent;
                    else if (Application.Current.Resources[sender.GetResource(fileFullPath)] != null)
                        sender.backgroundBest = (SKImage)Application.Current.Resources[sender.GetResource(fileFullPath)];
                    else if (File.Exists(fileFullPath))
                        Application.Current.Resources[sender.GetResource(fileFullPath)] = sender.backgroundBest = sender.GetSKImage(fileFullPath, true);

                    if (!sender.firstTimeSetEvents && sender.DataElab != null)
                        sender.SetText(sender.DataElab.Text, true);
                    
                }
                catch
                {

                }
            }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public string BackgroundBestFileXamlTemplate
        {
            get { return (string)GetValue(BackgroundBestFileXamlTemplateProperty); }
            set { SetValue(BackgroundBestFileXamlTemplateProperty, value); }
        }
        /// <summary>
        /// Every template change rebuilds the best-background element through SetBackgroundBest.
        /// </summary>
        static void BackgroundBestFileXamlTemplate_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            var sender = dobj as SVDataControlPanel;
            if (sender != null)
            {
                string fileXamlTemplateName = (string)e.NewValue;
                sender.SetBackgroundBest(fileXamlTemplateName);
            }
        }

        /// <summary>
        /// If a child object named with the "BestBackground" prefix exists, the field is cleared
        /// before SetBackground runs. SetBackground takes the field by ref and can assign it.
        /// Exceptions are swallowed, which leaves the previous state.
        /// </summary>
        public void SetBackgroundBest(string fileXamlTemplateName)
        {
            try
            {
                if (HasObjects)
                {
                    lock (Objects)
                    {
                        for (int j = 0; j < Objects.Count; j++)
                        {
                            if (Objects[j].Name.StartsWith("BestBackground"))
                            {
                                backgroundBestElement = null;
                                break;
                            }
                        }
                    }
                }

                SetBackground(fileXamlTemplateName, ref backgroundBestElement, "BestBackground");
            }
            catch
            {

            }
            
        }

        /// <summary>
        /// FindResource throws if the named template is not defined in the application resources.
        /// </summary>
        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)System.Windows.Application.Current.FindResource("SVDataControlPanelItemTemplate");
        }

        /// <summary>
        /// Created on first request and reused; Dispose releases it.
        /// </summary>
        private SVDataControlPanelProperty property;
        public override object GetProperty()
        {
            if (property == null)
                property = new SVDataControlPanelProperty(this);

            return property;
        }

        /// <summary>
        /// Set once by Dispose; update paths check it so that late dispatcher callbacks do nothing.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// After the base update, the parent panel is asked to refresh its block-update display.
        /// The data binding then moves to the SourceReference of the nearest SVDB ancestor, if
        /// there is one.
        /// </summary>
        public override void UpdateTree()
        {
            if (disposed)
                return;

            base.UpdateTree();

            if (SVParent is SVPanel)
                ((SVPanel)SVParent).ShowBlockUpdate();

            SVUserControl elem = GetSVDBParent();
            if (elem != null)
            {
                base.SourceReference = elem.SourceReference;
                SetResourceReference(SVUserControl.DataElabProperty, SourceReference);
            }
        }

        #region INotifyToolBoxCommand

        /// <summary>
        /// Block and unblock are always offered. The rank-row commands are added only for ranking
        /// and start-list cells.
        /// </summary>
        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);
            commands.Add(CommandIndex.SVDataControl_BlockUpdate);
            commands.Add(CommandIndex.SVDataControl_UnblockUpdate);

            if (DataElab != null)
            {
                if (DataElab.Name == "RankingCell" || DataElab.Name == "RankingLapCell" || DataElab.Name == "StartListCell" ||
					DataElab.Name == "RankingHeatCell" || DataElab.Name == "RankingLapHeatCell" || DataElab.Name == "StartListHeatCell")
                {
                    commands.Add(CommandIndex.SVDataControl_SetRankRow);
                    commands.Add(CommandIndex.SVDataControl_UsePreviousRankRow);
                }

            }
        }
        
        /// <summary>
        /// The base class gets the first chance to handle a command. SetRankRow changes Row only if
        /// the value parses as an integer, which triggers a re-parse. It reports the command as
        /// handled even when parsing fails.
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
                    int rank;
                    if (int.TryParse(value, out rank))
                        Row = rank;
                    return true;
                }
                

            }
            else
                return true;
            return false;
        }
        
        #endregion

        /// <summary>
        /// Re-reads DataElab.Text after the base call. This is one of the paths that refresh
        /// ranking cells when RankingControl suppresses DataElab_ValueChanged.
        /// </summary>
        public override void AddToList(int rowRank, bool setShow, TimeSpan time)
        {
            if (disposed)
                return;

            base.AddToList(rowRank, setShow, time);

            SetText();
        }

        /// <summary>
        /// Safe to call repeatedly, since only the first call does any work. The button handler is
        /// removed asynchronously on the tree item's dispatcher, so removal may happen after
        /// Dispose returns.
        /// </summary>
        public override void Dispose()
        {
            if (disposed)
                return;

            disposed = true;

            if (_treeViewItem != null)
            {
                _treeViewItem.Dispatcher.BeginInvoke(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", this.BlockUpdate);
                    buttonBlockUpdate = null;
                });
            }
            if (property!= null)
                property.Dispose();

            property = null;

            base.Dispose();
        }
    }
}
