/*
 * Implements the Designer control's undo button, its undo tooltip, a few toolbar buttons and
 * property-grid dialogs. Undo entries come from App.UndoList: buttonUndo_Click pops the top entry
 * and replays it on the preview window's dispatcher. CheckUndo then rebuilds the tooltip panel
 * from whatever entry is now on top. OnDataChanged calls CheckUndo before raising DataChanged, so
 * the button and tooltip track each change. GetTypeName maps control types to localized display
 * names, and TestData2 fills the data resources with generated grid text.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Windows.Diagnostics;
using System.ComponentModel;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using System.IO;
using System.Collections.Generic;
using MultiLang;
using SVPropertyGrid;
using System.Text.Json;
using Newtonsoft.Json;

namespace PriroNex.Controls
{
    /// <summary>
    /// Description for Designer.xaml
    /// </summary>
    public partial class Designer : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Builds one block of tab-separated grid text on a background thread and stores it, under
        /// six different prefixes, in six DataElabItem resources; the test database is set on the
        /// calling thread without waiting for that thread.
        /// </summary>
        private void TestData2()
        {
            Thread _test = new Thread(delegate ()
            {
                // Accumulates 40 blocks, one per col, each holding 30 entries (row 0 to 29), so
                // the text grows by col-major order.
                string colHeader = string.Empty;
                for (int col = 0; col < 40; col++)
                {
                    for (int row = 0; row < 30; row++)
                    {
                        // Entry rules by column: col 0 is always "Header ", col 1 always "2", col
                        // 2 the row index, and later columns a label such as col 3, row 0 giving
                        // "Test(1,1)".
                        if (col == 0)
                            colHeader += "Header ";
                        else if (col == 1)
                            colHeader += (2).ToString();
                        else if (col == 2)
                            colHeader += row.ToString();
                        else
                            colHeader += "Test(" + (col - 2).ToString() + "," + (row + 1).ToString() + ")";
                        // The " \t" separator is skipped after row 29, so each block has 29
                        // separators between its 30 entries.
                        if (row != 29)
                            colHeader += " \t";
                    }
                    // "#$#" ends every block, including the last one, so the text ends with that
                    // marker.
                    colHeader += "#$#";
                }

                // All six strings share the same body and differ only in their leading prefix.
                string _testDataRanking = "$STARTT0" + colHeader;
                string _testDataRankingLap = "$STARTT1" + colHeader;
                string _testDataStartList = "$STARTL0" + colHeader;
                string _testDataRankingHeat = "$STARTT2" + colHeader;
                string _testDataRankingLapHeat = "$STARTT3" + colHeader;
                string _testDataStartListHeat = "$STARTL1" + colHeader;

                ((Class.DataElabItem)App.ResourceData["RankingCell"]).Text = _testDataRanking;
                ((Class.DataElabItem)App.ResourceData["RankingLapCell"]).Text = _testDataRankingLap;
                ((Class.DataElabItem)App.ResourceData["StartListCell"]).Text = _testDataStartList;

                ((Class.DataElabItem)App.ResourceData["RankingHeatCell"]).Text = _testDataRankingHeat;
                ((Class.DataElabItem)App.ResourceData["RankingLapHeatCell"]).Text = _testDataRankingLapHeat;
                ((Class.DataElabItem)App.ResourceData["StartListHeatCell"]).Text = _testDataStartListHeat;
            });
            // A background thread does not keep the process alive if the application exits before
            // it finishes.
            _test.IsBackground = true;
            _test.Start();

            // Runs right after Start, so it may run before the resources above have been filled.
            App.DatabaseView.SetTestDB("Test DB");
        }

        /// <summary>
        /// Static, so one no-op action instance is shared by every Designer.
        /// </summary>
        private static System.Action EmptyDelegate = delegate () { };

        /// <summary>
        /// Refreshes the undo state only while a preview window exists, then raises DataChanged.
        /// </summary>
        private void OnDataChanged(EventArgs e)
        {
            if (_previewWindow != null)
                CheckUndo();

            // Copying the delegate to a local keeps the null test and the call on the same
            // instance, even if a handler is removed in between.
            EventHandler handler = DataChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Requests large-object-heap compaction for the next blocking collection; the runtime
        /// resets this mode to its default after that collection runs.
        /// </summary>
        private void buttonCompactMemory_Click(object sender, RoutedEventArgs e)
        {
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            // Waiting for finalizers before and after the collection lets objects released by
            // finalizers be reclaimed as well.
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Passing true makes GetTotalMemory run a collection before it measures.
            long tot = GC.GetTotalMemory(true);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        public void RefreshSize()
        {
        }

        private void buttonGetData_Click(object sender, RoutedEventArgs e)
        {
            // The "ClientSocket" application resource may be absent, in which case the cast yields
            // null and nothing is sent.
            CClientSocket clientSocket = ((CClientSocket)Application.Current.Resources["ClientSocket"]);
            if (clientSocket != null)
            {
                clientSocket.SendUserText("$STARTF0");
            }
        }

        /// <summary>
        /// Undoes the most recent entry; a null from Pop means there is nothing to undo.
        /// </summary>
        private void buttonUndo_Click(object sender, RoutedEventArgs e)
        {
            var item = App.UndoList.Pop();
            if (item == null)
                return;

            // Closes any open editor in the property grid before the elements underneath it are
            // replaced or changed.
            propertyGrid.HideInputControls();

            switch (item.Operation)
            {
                // Add and Remove are undone the same way: the whole layout is cleared and reloaded
                // from the snapshot string held in item.Data.
                case UndoOperation.Add:
                case UndoOperation.Remove:
                    if (_previewWindow != null)
                    {
                        // The reload is queued on the preview window's dispatcher, so it runs
                        // after this handler, including its CheckUndo call, has returned.
                        _previewWindow.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                            {
                                _previewWindow.ClearControls();
                                _previewWindow.LoadFromString(item.Data);
                            }));
                    }
                    break;

                case UndoOperation.Update:
                    if (_previewWindow != null)
                    {
                        _previewWindow.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                            {
                                // The selection handler is detached while the target control is
                                // selected, so this selection does not fire
                                // PreviewWindowSelectedElementChanged.
                                _previewWindow.SelectedElementChanged -= new ShowWindow.SelectedElementChangedHandler(PreviewWindowSelectedElementChanged);
                                // Looks the control up by its stored name; if it is not found,
                                // SelectedElement becomes null and no values are restored.
                                _previewWindow.SelectedElement = GenericFunctions.FindVisualChild<BaseClass.SVUserControl>(_previewWindow, item.ControlName);
                                _previewWindow.SelectedElementChanged += new ShowWindow.SelectedElementChangedHandler(PreviewWindowSelectedElementChanged);

                                if (_previewWindow.SelectedElement != null)
                                {
                                    // Each saved property item is routed by its runtime type to
                                    // the matching setter; an item that matches none of the checks
                                    // is skipped.
                                    foreach (var val in item.Items)
                                    {
                                        if (val is PropertyItemDropDownList)
                                            SetCmbItem(val as PropertyItemDropDownList, false);
                                        else if (val is PropertyItemInt32)
                                            SetIntItem(val as PropertyItemInt32, false);
                                        else if (val is PropertyItemBoolean)
                                            SetBoolItem(val as PropertyItemBoolean, false);
                                        else if (val is PropertyItemColor)
                                            SetColItem(val as PropertyItemColor, false);
                                        else if (val is PropertyItemImage)
                                            SetImgItem(val as PropertyItemImage, false);
                                        else if (val is PropertyItemDouble)
                                            SetDoubleItem(val as PropertyItemDouble, false);
                                        else if (val is PropertyItemFile)
                                            SetFileItem(val as PropertyItemFile, false);
                                        else if (val is PropertyItemDirectory)
                                            SetDirItem(val as PropertyItemDirectory, false);
                                        else if (val is PropertyItemString)
                                            SetStringItem(val as PropertyItemString, false);
                                    }

                                }
                                // The property grid refresh is queued on the Designer's own
                                // dispatcher, so it runs after the values above have been applied.
                                this.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                                    {
                                        RefreshProperies(true, false);
                                        RefreshSize();
                                    }));
                            }));
                    }
                    break;
            }
            // Updates the button and tooltip to the entry now on top of the list after the pop.
            CheckUndo();

            // Opens the tooltip only while more entries remain, so it shows the next step that can
            // be undone.
            redoTooltip.IsOpen = buttonUndo.IsEnabled;
        }

        #region GetTypeName

        /// <summary>
        /// Compares exact types, so a subclass of a listed control gets no name; an unlisted type
        /// returns an empty string. Each name comes from ml_string with a numeric key and English
        /// fallback text.
        /// </summary>
        public static string GetTypeName(System.Type type)
        {
            if (type == typeof(SVTimer))
                return MultiLang.ml.ml_string(377, "Timer");
            else if (type == typeof(SVDataControl))
                return MultiLang.ml.ml_string(333, "Data Control");
            else if (type == typeof(SVDataControlPanel))
                return MultiLang.ml.ml_string(633, "Data Panel");
            else if (type == typeof(SVPanel))
                return MultiLang.ml.ml_string(335, "Panel");
            else if (type == typeof(SVDBPanel))
                return MultiLang.ml.ml_string(632, "DB Panel");
            else if (type == typeof(SVPanel3D))
                return MultiLang.ml.ml_string(360, "Panel 3D");
            else if (type == typeof(SVText))
                return MultiLang.ml.ml_string(261, "Text");
            else if (type == typeof(SVList))
                return MultiLang.ml.ml_string(334, "List");
            else if (type == typeof(SVRequestList))
                return MultiLang.ml.ml_string(331, "Request List");
            else if (type == typeof(SVCounter))
                return MultiLang.ml.ml_string(378, "Counter");
            else if (type == typeof(SVPath))
                return MultiLang.ml.ml_string(510, "Path");
            else if (type == typeof(SVImage))
                return MultiLang.ml.ml_string(209, "Image");
            else if (type == typeof(SVVideo))
                return MultiLang.ml.ml_string(523, "Video");
            else if (type == typeof(SVAudio))
                return MultiLang.ml.ml_string(699, "Audio");
            else if (type == typeof(SVDockPanel))
                return MultiLang.ml.ml_string(332, "DockPanel");
            else if (type == typeof(SVDBImage))
                return MultiLang.ml.ml_string(521, "DB Image");
            else if (type == typeof(SVDBList))
                return MultiLang.ml.ml_string(519, "DB List");
            else if (type == typeof(SVDBRequestList))
                return MultiLang.ml.ml_string(520, "DB Request List");
            else if (type == typeof(SVDBText))
                return MultiLang.ml.ml_string(518, "DB Text");
            else if (type == typeof(SVLottie))
                return MultiLang.ml.ml_string(639, "Lottie Object");
            else if (type == typeof(SVCaptureImage))
                return MultiLang.ml.ml_string(715, "Capture Image");
            else
                return string.Empty;
        }

        #endregion

        /// <summary>
        /// Enables the undo button only when App.UndoList has entries. When the list is empty, the
        /// tooltip panel keeps its previous content; otherwise it is rebuilt from the top entry.
        /// </summary>
        private void CheckUndo()
        {
            buttonUndo.IsEnabled = !App.UndoList.IsEmpty();

            if (buttonUndo.IsEnabled)
            {
                stackPanelUndo.Children.Clear();
                var item = App.UndoList.Peek();
                if (item != null)
                {
                    var header = new TextBlock();
                    var lines = new List<TextBlock>();

                    header.FontWeight = FontWeights.Bold;
                    string text = string.Empty;
                    switch (item.Operation)
                    {
                        // An Add entry with an empty title is labeled as added "from file".
                        case UndoOperation.Add:
                            text = MultiLang.ml.ml_string(693, "Added");
                            if (item.ControlTitle != string.Empty)
                                text += " " + item.ControlTitle;
                            else
                                text += " " + MultiLang.ml.ml_string(688, "from file");
                            break;
                        // A Remove entry with an empty title is labeled as removing "all".
                        case UndoOperation.Remove:
                            text = MultiLang.ml.ml_string(694, "Removed");
                            if (item.ControlTitle != string.Empty)
                                text += " " + item.ControlTitle;
                            else
                                text += " " + MultiLang.ml.ml_string(689, "all");
                            break;
                        // For Update, each saved property becomes its own line, for example the
                        // label text, then "Value: ", then the saved value string.
                        case UndoOperation.Update:
                            text = MultiLang.ml.ml_string(695, "Updated") + " " + item.ControlTitle;
                            foreach (var val in item.Items)
                            {
                                var line = new TextBlock();
                                line.Text = val.Text + " " + MultiLang.ml.ml_string(690, "Value: ") + val.ValueString;
                                lines.Add(line);
                            }
                            break;
                    }
                    // The bold header goes first, followed by the per-property lines in their
                    // saved order.
                    header.Text = text;
                    stackPanelUndo.Children.Add(header);
                    foreach (var val in lines)
                        stackPanelUndo.Children.Add(val);
                }
            }
        }

        /// <summary>
        /// Shows adorners on the other objects in the preview window; it does nothing if no preview
        /// window is open.
        /// </summary>
        private void checkBoxShowOtherAdorners_Checked(object sender, RoutedEventArgs e)
        {
            if (_previewWindow != null)
                _previewWindow.AdornerOtherObjectsVisible = true;
        }

        /// <summary>
        /// Hides adorners on the other objects in the preview window; it does nothing if no preview
        /// window is open.
        /// </summary>
        private void checkBoxShowOtherAdorners_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_previewWindow != null)
                _previewWindow.AdornerOtherObjectsVisible = false;
        }

        /// <summary>
        /// Opens a modal text editor seeded with the item's current value. On OK, it stores the
        /// text and passes it through strItem_ValueChanged like any other edit, then queues a
        /// property grid refresh.
        /// </summary>
        private void propertyGrid_ExpandButtonPressed(object sender, PropertyItemString item)
        {
            InputBox inputBox = new InputBox(MultiLang.ml.ml_string(392, "Insert a valid text"), item.Value, true);
            // Setting the owner to the main window keeps the dialog above it.
            inputBox.Owner = Application.Current.MainWindow;
            if (inputBox.ShowDialog() == true)
            {
                item.Value = inputBox.Text;
                strItem_ValueChanged(item, inputBox.Text);

                base.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                    {
                        RefreshProperies(true, true);
                    }));
            }
        }

        private void propertyGrid_OpenTemplateButtonPressed(object sender, PropertyItemTemplate item)
        {
            // Starts a new instance of the running executable, passing "1" and the template item's
            // string value as its arguments.
            Process.Start(Process.GetCurrentProcess().MainModule.FileName, new string[] { "1", ((PropertyItemString)item).Value });
        }
    }
}
