/*
 * Editor panel that drives a preview window holding a XAML layout: it offers a catalogue of
 * control types to add, loads and saves layout files, removes one or all controls, and keeps the
 * property grid in step with the selection. Each edit first snapshots the preview's current layout
 * as a string into App.UndoList, then asks the preview window to make the change, then queues
 * DataChanged on this control's Dispatcher. Work on the preview's controls goes through the
 * preview window's own Dispatcher, and the preview's events are brought back onto this control's
 * Dispatcher with BeginInvoke. The PreviewWindow property must be set before any edit, and the
 * button handlers show a prompt when it is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Windows.Threading;
using PriroNex.BaseClass;
using PriroNex.Class;
using SVPropertyGrid;
using Microsoft.Win32;
using System.IO.Packaging;
using System.Windows.Interop;
using DataAccess;
using System.Security.Cryptography;
using MLRuntime;
using MultiLang;
using SkiaSharp;
using DynloadXaml;

namespace PriroNex.Controls
{
    /// <summary>
    /// Logica di interazione per Designer.xaml
    /// </summary>
    public partial class Designer : UserControl
    {
        public event ShowWindow.SelectedElementChangedHandler SelectedElementChanged;
        public event TestEventHandler TestEvent;
        public event EventHandler DataChanged;
        public delegate void TestEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Lets OnDataChanged be queued with Dispatcher.BeginInvoke at a chosen priority, which
        /// needs a delegate type rather than a method group.
        /// </summary>
        private delegate void EventRaiser(EventArgs e);


        PlayWindow _playWindow;
        private PreviewWindow _previewWindow = null;
        ObservableCollection<SVControl> listSVControls = new ObservableCollection<SVControl>();
        List<System.Collections.DictionaryEntry> listDataElabItem = new List<System.Collections.DictionaryEntry>();
        string dataElabItemString = string.Empty;
        /// <summary>
        /// Layout text captured just before a load, so EndLoadingControls can record it as the undo
        /// entry once loading finishes; an empty value means no load is pending.
        /// </summary>
        private XamlUtility utility = new XamlUtility();
        bool _demoMode = true;
        List<StringBuilder> redoList = new List<StringBuilder>();

        int ROW_COUNT = 3;
        object _property;
        string xamlStringBeforeLoad = string.Empty;
        string fileName = string.Empty;
        List<PropertyItemGeneric> items = new List<PropertyItemGeneric>();
        /// <summary>
        /// The list order is significant: the inline numbers give each entry's position from 0 to
        /// 48, so inserting or removing an entry shifts the position of every later entry,
        /// including the unnumbered ones at the end.
        /// </summary>
        List<MiSpeakerDataTypeEnum> MiSpeakerDataTypeConv = new List<MiSpeakerDataTypeEnum>
        {
            MiSpeakerDataTypeEnum.INFO_POSIZIONE, //0
            MiSpeakerDataTypeEnum.INFO_TEMPO, //1
            MiSpeakerDataTypeEnum.INFO_TEMPO_GAP, //2
			MiSpeakerDataTypeEnum.INFO_INTERMEDIO_SPLIT, //3
			MiSpeakerDataTypeEnum.INFO_INTERMEDIO_LAP, //4
			MiSpeakerDataTypeEnum.INFO_TEMPO_MANCHE, //5
			MiSpeakerDataTypeEnum.INFO_TEMPO_TOTALE, //6
			MiSpeakerDataTypeEnum.INFO_BEST_INTERMEDIO_LAP, //7
			MiSpeakerDataTypeEnum.INFO_CORREZIONE_TEMPO, //8
			MiSpeakerDataTypeEnum.INFO_NUMERO, //9
			MiSpeakerDataTypeEnum.INFO_CODICE_INTERNAZIONALE, //10
			MiSpeakerDataTypeEnum.INFO_NOME, //11
			MiSpeakerDataTypeEnum.INFO_NAZIONE, //12
			MiSpeakerDataTypeEnum.INFO_SECONDO_NOME, //13
			MiSpeakerDataTypeEnum.INFO_CATEGORIA, //14
			MiSpeakerDataTypeEnum.INFO_SOCIETA, //15
			MiSpeakerDataTypeEnum.INFO_CORSIA, //16
			MiSpeakerDataTypeEnum.INFO_CAMPO1, //17
			MiSpeakerDataTypeEnum.INFO_CAMPO2, //18
			MiSpeakerDataTypeEnum.INFO_CAMPO3, //19
			MiSpeakerDataTypeEnum.INFO_CAMPO4, //20
			MiSpeakerDataTypeEnum.INFO_CAMPO5, //21
			MiSpeakerDataTypeEnum.INFO_NOTA, //22
			MiSpeakerDataTypeEnum.INFO_GAP, //23
			MiSpeakerDataTypeEnum.INFO_VELOCITA_MEDIA, //24
			MiSpeakerDataTypeEnum.INFO_VELOCITA_MEDIA_STSP, //25
			MiSpeakerDataTypeEnum.INFO_VELOCITA_RADIO, //26
			MiSpeakerDataTypeEnum.INFO_VELOCITA_MEDIA_STSP_PRIMO, //27
            MiSpeakerDataTypeEnum.INFO_VELOCITA_MEDIA_PRIMO, //28
            MiSpeakerDataTypeEnum.INFO_VELOCITA_KM_MIN, //29
            MiSpeakerDataTypeEnum.INFO_PENALITA_TOTALE, //30
            MiSpeakerDataTypeEnum.INFO_PUNTI_GARA, //31
            MiSpeakerDataTypeEnum.INFO_MEDIA_PENALITA_ESTERNE, //32
            MiSpeakerDataTypeEnum.INFO_MEDIA_PENALITA_ESTERNE_MAX_MIN, //33
            MiSpeakerDataTypeEnum.INFO_PENALITA_ESTERNE_GIUDICE_1, //34
            MiSpeakerDataTypeEnum.INFO_PENALITA_ESTERNE_GIUDICE_2, //35
            MiSpeakerDataTypeEnum.INFO_PENALITA_ESTERNE_GIUDICE_3, //36
            MiSpeakerDataTypeEnum.INFO_PENALITA_ESTERNE_GIUDICE_4, //37
            MiSpeakerDataTypeEnum.INFO_PENALITA_ESTERNE_GIUDICE_5, //38
            MiSpeakerDataTypeEnum.INFO_PENALITA_ESTERNE_GIUDICE_6, //39
            MiSpeakerDataTypeEnum.INFO_PENALITA_ESTERNE_GIUDICE_7, //40
            MiSpeakerDataTypeEnum.INFO_PENALITA_ESTERNE_GIUDICE_8, //41
            MiSpeakerDataTypeEnum.INFO_PENALITA_ESTERNE_GIUDICE_9, //42
            MiSpeakerDataTypeEnum.INFO_PENALITA_ESTERNE_GIUDICE_10, //43
            MiSpeakerDataTypeEnum.INFO_FLAG_1, //44
            MiSpeakerDataTypeEnum.INFO_FLAG_2, //45
			MiSpeakerDataTypeEnum.INFO_GAP_BETWEEN, //46
			MiSpeakerDataTypeEnum.INFO_PENALTY_IMP, //47
			MiSpeakerDataTypeEnum.INFO_PENALTY_TMAX, //48
            MiSpeakerDataTypeEnum.INFO_BIB_ID,
			MiSpeakerDataTypeEnum.INFO_CATEGORY,
			MiSpeakerDataTypeEnum.INFO_AGE_CATEGORY,
			MiSpeakerDataTypeEnum.INFO_OWNER_NAME,
			MiSpeakerDataTypeEnum.INFO_TRAINER_NAME,
			MiSpeakerDataTypeEnum.INFO_TEAM_NAME,
			MiSpeakerDataTypeEnum.INFO_PILOT_NAME,
            //new common info messages
            MiSpeakerDataTypeEnum.INFO_IMAGE
		};



        public CommandButtons CmdButtons;

        public Designer()
        {
            InitializeComponent();
            // Builds the catalogue of addable controls as display name plus type; the names come
            // from ml.ml_string with the English text as fallback, and the first entry, Timer, is
            // preselected below.
            listSVControls.Add(new SVControl(ml.ml_string(377, "Timer"), typeof(SVTimer)));
            listSVControls.Add(new SVControl(ml.ml_string(333, "Data Control"), typeof(SVDataControl)));
            listSVControls.Add(new SVControl(ml.ml_string(335, "Panel"), typeof(SVPanel)));
            listSVControls.Add(new SVControl(ml.ml_string(261, "Text"), typeof(SVText)));
            listSVControls.Add(new SVControl(ml.ml_string(334, "List"), typeof(SVList)));
            listSVControls.Add(new SVControl(ml.ml_string(331, "Request List"), typeof(SVRequestList)));
            listSVControls.Add(new SVControl(ml.ml_string(209, "Image"), typeof(SVImage)));
            listSVControls.Add(new SVControl(ml.ml_string(523, "Video"), typeof(SVVideo)));
            listSVControls.Add(new SVControl(ml.ml_string(378, "Counter"), typeof(SVCounter)));
            listSVControls.Add(new SVControl(ml.ml_string(332, "DockPanel"), typeof(SVDockPanel)));
            listSVControls.Add(new SVControl(ml.ml_string(360, "Panel 3D"), typeof(SVPanel3D)));
            listSVControls.Add(new SVControl(ml.ml_string(510, "Path"), typeof(SVPath)));
            listSVControls.Add(new SVControl(ml.ml_string(633, "Data Panel"), typeof(SVDataControlPanel)));
            listSVControls.Add(new SVControl(ml.ml_string(518, "DB Text"), typeof(SVDBText)));
            listSVControls.Add(new SVControl(ml.ml_string(519, "DB List"), typeof(SVDBList)));
            listSVControls.Add(new SVControl(ml.ml_string(520, "DB Request List"), typeof(SVDBRequestList)));
            listSVControls.Add(new SVControl(ml.ml_string(521, "DB Image"), typeof(SVDBImage)));
            listSVControls.Add(new SVControl(ml.ml_string(632, "DB Panel"), typeof(SVDBPanel)));
            listSVControls.Add(new SVControl(ml.ml_string(639, "Lottie Object"), typeof(SVLottie)));
            listSVControls.Add(new SVControl(ml.ml_string(699, "Audio"), typeof(SVAudio)));
            listSVControls.Add(new SVControl(ml.ml_string(711, "Capture window"), typeof(SVCaptureImage)));


			comboBoxSVControls.ItemsSource = listSVControls;
            comboBoxSVControls.SelectedIndex = 0;
			comboBoxSVControls.MaxDropDownHeight = 500;

            checkBoxShowAdorner.Visibility = Visibility.Hidden;

            propertyGrid.HelpVisible = false;
            propertyGrid.TextVisible = true;
            // The grid is bound to the same items list instance that this class keeps in a field.
            propertyGrid.ItemsSource = items;
			// Subscribed to a static event, so the handler keeps a reference to this control for
			// as long as the subscription stays in place.
			MLRuntime.MLRuntime.LanguageChanged += ml_UpdateControls_2;
		}

		public PlayWindow PlayWindow
        {
            get { return _playWindow; }
            set { _playWindow = value; }

        }

        /// <summary>
        /// Setting a non-null window attaches the four preview handlers; setting null detaches them
        /// from the current window before clearing the field. Assigning the same window again does
        /// nothing, so handlers are not attached twice. Detaching with a freshly created delegate
        /// works because delegate equality compares target and method.
        /// </summary>
        public PreviewWindow PreviewWindow
        {
            get { return _previewWindow; }
            set {
                if (_previewWindow != value)
                {
                    if (value != null)
                    {
                        _previewWindow = value;
                        _previewWindow.SelectedElementChanged += new ShowWindow.SelectedElementChangedHandler(PreviewWindowSelectedElementChanged);
                        _previewWindow.RefreshProperty += new ShowWindow.RefreshPropertyHandler(RefreshProperty);
                        _previewWindow.EndLoadingControls += new ShowWindow.EndLoadingControlsHandler(EndLoadingControls);
                        _previewWindow.ControlRemoved += new ShowWindow.ControlRemovedHandler(ControlRemoved);
                    }
                    else
                    {
                        if (_previewWindow != null)
                        {
                            _previewWindow.SelectedElementChanged -= new ShowWindow.SelectedElementChangedHandler(PreviewWindowSelectedElementChanged);
                            _previewWindow.RefreshProperty -= new ShowWindow.RefreshPropertyHandler(RefreshProperty);
                            _previewWindow.EndLoadingControls -= new ShowWindow.EndLoadingControlsHandler(EndLoadingControls);
                            _previewWindow.ControlRemoved -= new ShowWindow.ControlRemovedHandler(ControlRemoved);
                        }
                        _previewWindow = null;
                    }
                }
            }
        }

        /// <summary>
        /// The event can arrive through the preview window's Dispatcher, so the undo check is
        /// queued onto this control's Dispatcher, where its UI lives.
        /// </summary>
        private void ControlRemoved(object sender, EventArgsControlRemoved e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                CheckUndo();
            }));
        }

        /// <summary>
        /// An undo entry is added only when both a file name and a pre-load snapshot exist.
        /// Clearing the snapshot afterwards means a second end-of-load notification for the same
        /// load adds no duplicate entry. Because LoadXaml sets only the snapshot, a load through it
        /// records undo only if an earlier dialog load left fileName set.
        /// </summary>
        private void EndLoadingControls(object sender, EventArgsFileLoaded e)
        {
            if (fileName != String.Empty && xamlStringBeforeLoad != String.Empty )
            {
                App.UndoList.AddItemAdd(xamlStringBeforeLoad, "");
                xamlStringBeforeLoad = String.Empty;
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    CheckUndo();
                }));
            }
        }

        /// <summary>
        /// The adorner checkbox is shown only outside demo mode; the constructor hides it to match
        /// the default value of true.
        /// </summary>
        public bool DemoMode
        {
            get { return _demoMode; }
            set { 
                _demoMode = value;
                if (_demoMode)
                {
                    checkBoxShowAdorner.Visibility = Visibility.Hidden;
                }
                else
                {
                    checkBoxShowAdorner.Visibility = Visibility.Visible;
                }
            
            }
        }

        /// <summary>
        /// The grid is refreshed first, and DataChanged is then queued from inside that work item,
        /// so listeners are notified only after the properties have been reloaded.
        /// </summary>
        void RefreshProperty(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                propertyGrid.HideInputControls();
                RefreshProperies(true, true);
                Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), DispatcherPriority.Send, EventArgs.Empty);
            }));
       }

        void PlayWindowSelectedElementChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
				propertyGrid.HideInputControls();
				RefreshProperies(true, true);
            }));
		}

        /// <summary>
        /// Same as the play-window handler, but also calls RefreshSize after the properties are
        /// reloaded.
        /// </summary>
        void PreviewWindowSelectedElementChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
				propertyGrid.HideInputControls();
				RefreshProperies(true, true);
				RefreshSize();
			}));
		}


        private void buttonLoad_Click(object sender, RoutedEventArgs e)
        {

            if (_previewWindow != null)
            {
                // Both fields are reset before the dialog opens, so a cancelled dialog leaves no
                // stale snapshot that EndLoadingControls could record later.
                fileName = string.Empty;
                xamlStringBeforeLoad = string.Empty;
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "XAML Files|*.xaml";
                // The dialog opens at the path last stored in the registry, and that value is
                // overwritten only when the user confirms.
                ofd.FileName = PriroNexConfig.Instance.GetRegistryValue<string>("LastLoadedFile");
                bool? result = ofd.ShowDialog();
                if (result != null && result == true)
                {
                    fileName = ofd.FileName;
                    PriroNexConfig.Instance.SetRegistryValue<string>("LastLoadedFile", ofd.FileName);
                    PriroNexConfig.Instance.SaveRegistryValue();
                    // The snapshot must be taken before Load replaces the layout, because it is
                    // the state that undo restores once the load completes.
                    xamlStringBeforeLoad = _previewWindow.SaveToStringBuilder().ToString();
                    _previewWindow.Load(fileName);
                }
                // DataChanged is queued even when the dialog was cancelled.
                Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), DispatcherPriority.Send, EventArgs.Empty);
            }
            else
            {
                MessageBox.Show(ml.ml_string(418, "Press START button in Configuration menu"));
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            if (_previewWindow != null)
            {
                // The command buttons are embedded in the saved file only when some exist and the
                // user agrees; otherwise the canvas value is set to null, so the file is saved
                // without them.
                if (CmdButtons != null && !CmdButtons.IsEmpty() && MessageBox.Show(ml.ml_string(485, "Save also command button togheter?"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    String tmp = CmdButtons.SaveToString();
                    // Invoke is synchronous, so the canvas holds the new value before Save runs
                    // below; the null check inside the lambda covers the field being cleared
                    // before the call runs.
                    this._previewWindow.Dispatcher.Invoke(() =>
                    {
                        if (this._previewWindow != null)
                            this._previewWindow.xCanvas.CommandButtons = tmp;
                    });
                }
                else
                {
                    this._previewWindow.Dispatcher.Invoke(() =>
                    {
                        if (this._previewWindow != null)
                            this._previewWindow.xCanvas.CommandButtons = null;
                    });
                }

                _previewWindow.Save();

            }
            else
            {
                MessageBox.Show(ml.ml_string(418, "Press START button in Configuration menu"));
            }
        }

        private void buttonAddControl_Click(object sender, RoutedEventArgs e)
        {
            if (_previewWindow != null)
            {
                // SelectedValue is cast directly to Type, so the combo must yield the control type
                // as its value, or this cast throws.
                Type T = (Type)comboBoxSVControls.SelectedValue;
                // The undo entry stores the layout as it was before the add, together with the
                // type name of the control being added.
                App.UndoList.AddItemAdd(_previewWindow.SaveToStringBuilder().ToString(), GetTypeName(T));
                // The semaphore starts at zero with a maximum of one and is passed to AddControl
                // and then to GenericFunctions.Wait, so DataChanged is queued only after that wait
                // returns; the using block disposes the semaphore afterwards.
                using (var semaphore = new SemaphoreSlim(0, 1))
                {
                    _previewWindow.AddControl(T, semaphore);
                    GenericFunctions.Wait(semaphore);
                    Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), DispatcherPriority.Send, EventArgs.Empty);
                }
            }
            else
            {
                MessageBox.Show(ml.ml_string(418, "Press START button in Configuration menu"));
            }

        }

        /// <summary>
        /// Unlike the load button, this requires PreviewWindow to be set and leaves fileName
        /// unchanged, so whether EndLoadingControls records undo depends on a file name left by an
        /// earlier dialog load.
        /// </summary>
        public void LoadXaml(string fileName)
        {
            xamlStringBeforeLoad = _previewWindow.SaveToStringBuilder().ToString();
            _previewWindow.Load(fileName);
            Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), DispatcherPriority.Send, EventArgs.Empty);
		}

		/// <summary>
		/// Runs in three hops: the selected title is read on the preview's Dispatcher, the
		/// confirmation is shown on this control's Dispatcher with the main window brought to front
		/// as owner, and the removal runs back on the preview's Dispatcher. Nothing happens when no
		/// element is selected.
		/// </summary>
		public void Remove()
		{
			if (_previewWindow != null)
			{
				_previewWindow.Dispatcher.BeginInvoke((Action)(() =>
				{
					if (_previewWindow.SelectedElement != null)
					{
						// A direct cast, so a selected element that is not an SVUserControl throws
						// here.
						String name = ((SVUserControl)_previewWindow.SelectedElement).Title;

						this.Dispatcher.BeginInvoke((Action)(() =>
						{
							GenericFunctions.BringWindowToFront(System.Windows.Application.Current.MainWindow);
							if (MessageBox.Show(System.Windows.Application.Current.MainWindow, String.Format(ml.ml_string(361, "Delete item {0}?"), name), string.Empty, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
							{
								_previewWindow.Dispatcher.BeginInvoke((Action)(() =>
								{
									// Checked again because the preview window can be set to null
									// while the confirmation dialog is open.
									if (_previewWindow != null)
									{
										// The snapshot and the removed control are recorded before
										// RemoveSelected, so undo can restore the layout as it was
										// before the deletion.
										App.UndoList.AddItemRemove(_previewWindow.SaveToStringBuilder().ToString(), _previewWindow.SelectedElement as SVUserControl);
										_previewWindow.RemoveSelected();
										Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), DispatcherPriority.Send, EventArgs.Empty);

										// Forces finalizers and a full collection after the
										// removal, so memory held by the removed control is
										// reclaimed right away rather than at a later collection.
										System.GC.WaitForPendingFinalizers();
										System.GC.Collect();
										System.GC.WaitForPendingFinalizers();
										System.GC.GetTotalMemory(true);
									}
								}));
							}
						}));
					}
				}));
			}
			else
			{
				MessageBox.Show(ml.ml_string(418, "Press START button in Configuration menu"));
			}
		}

		private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            Remove();
        }

        private void buttonRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation is shown even when no preview window is set; in that case only the
            // window title is reset.
            if (MessageBox.Show(ml.ml_string(187, "Delete all items?"), string.Empty, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (_previewWindow != null)
                {
                    // Recorded with a null control, which marks the entry as covering every
                    // control in the layout rather than a single one.
                    App.UndoList.AddItemRemove(_previewWindow.SaveToStringBuilder().ToString(), null);
                    _previewWindow.ClearControls();
                    // Called directly rather than queued, since this click handler already runs on
                    // this control's Dispatcher.
                    CheckUndo();
                }
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // The title is rebuilt from the major, minor and build parts of the executing
                // assembly's file version, followed by App.PriroNexInstance.
                System.Windows.Application.Current.MainWindow.Title = "PriroNex V" + fvi.FileMajorPart.ToString() + "." + fvi.FileMinorPart.ToString() + "." + fvi.FileBuildPart.ToString() + App.PriroNexInstance;
            }
        }

        /// <summary>
        /// Formats the current index as K plus at least two digits and then advances the caller's
        /// counter, so a counter at 3 yields "K03" and is left at 4, and a counter at 100 yields
        /// "K100".
        /// </summary>
        string GetK(ref int index)
        {
            return String.Format("K{0:00}", index++);
        }

    }
}
