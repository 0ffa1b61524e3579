/*
 * Lets the operator choose the output type, resolution, rendering backend, language and time
 * formats, restores these from PriroNexConfig registry values and writes them back, and starts or
 * stops playout. Starting creates each PlayWindow, and one shared PreviewWindow, on its own STA
 * thread with its own WPF dispatcher, so the code mostly reaches those windows through their
 * Dispatcher.BeginInvoke. When a new play window reports itself through OnNewPlayWindow, the
 * PlayWindow property setter starts a spooler thread for the DeckLink and emulator test-rendering
 * outputs. Stop sets the shared closeThread event, joins every spooler, and can then close all
 * windows. The initForm flag keeps most selection handlers quiet while Configuration_Loaded and
 * ml_UpdateControls2 fill the controls.
 */
using DeckLinkCard;
using PriroNex.Class;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Label = System.Windows.Controls.Label;
using Size = System.Windows.Size;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Timers.Timer;
using UserControl = System.Windows.Controls.UserControl;

namespace PriroNex.Controls
{
	/// <summary>
	/// Interaction logic for Configuration.xaml
	/// </summary>
	public partial class Configuration : UserControl
	{
		#region Public Members
		/// <summary>
		/// The three delegate types share one signature. The On... raisers pass the affected window
		/// as sender, and pass null after a window closes.
		/// </summary>
		public delegate void NewPlayWindowHandler(object sender, EventArgs e);
		
		public delegate void NewPreviewWindowHandler(object sender, EventArgs e);
		
		public delegate void ChangePlayWindowHandler(object sender, EventArgs e);

		public event NewPlayWindowHandler NewPlayWindow;
		/// <summary>
		/// Declared with the NewPlayWindowHandler type. OnNewOtherPlayWindow raises it without
		/// touching the PlayWindow property.
		/// </summary>
		public event NewPlayWindowHandler NewOtherPlayWindow;
		public event ChangePlayWindowHandler ChangePlayWindow;
		public event NewPreviewWindowHandler NewPreviewWindow;

		/// <summary>
		/// Toggled by buttonStart_Click. It is true while playout runs, so the same button
		/// alternates between Start and Stop.
		/// </summary>
		private bool startPlayout;

		//Play
		private PlayWindow _playWindow;
		
		//Preview
		private PreviewWindow _previewWindow;

		//Menu Settings
		private int width;
		private int height;

		//Resolution Settings
		private int totalFrames;
		/// <summary>
		/// Copied from the checkboxes on the UI thread, so spooler and window code can use them
		/// without reading controls.
		/// </summary>
		private bool useExternalKey;
		private bool useMaxFrameRate;
		/// <summary>
		/// Selected card format. CreatePlayWindow, CreatePreviewWindow and checkShowUseMaxFrameRate
		/// fill it from the resolution combo, and the DeckLink spooler reads it.
		/// </summary>
		private DecklinkInfo decklinkInfo;

		/// <summary>
		/// Monitor ID the user types in multi-monitor emulator mode. A value of 0 lets the new
		/// window take the zoom slider scale; any other value skips ResetResolution.
		/// </summary>
		public int PlayWindowMonitor;
		/// <summary>
		/// The spooler started most recently. Stop treats a non-null value as the sign that there
		/// are spoolers to signal.
		/// </summary>
		private Thread deckLinkThread;
		private List<Thread> deckLinkThreads = new List<Thread>(); // every spooler started: one each time a play window is set
		private Size defaultSizeView;
		/// <summary>
		/// GetResolutionFromString reads each entry as width, 'x', height, a space, then a rate
		/// followed by fps; the trailing label is ignored. comboBoxResolution_SelectionChanged
		/// halves rates of 50 or more before storing them in App.FPS.
		/// </summary>
		private string[] emulatorTestRenderingResolution = new []
		{"1024x768 30fps DISPLAY", "1280x720 30fps DISPLAY", "1920x1080 30fps DISPLAY", "1920x1080 50fps DISPLAY",
			"1920x1080 60fps DISPLAY", "720x486 29.97fps NTSC", "720x576 25fps PAL", "1280x720 50fps HD",
			"1280x720 59.94fps HD", "1280x720 60fps HD", "1920x1080 23.98fps HD", "1920x1080 24fps HD",
			"1920x1080 25fps HD", "1920x1080 29.97fps HD", "1920x1080 30fps HD", "1920x1080 50fps HD",
			"1920x1080 59.94fps HD", "1920x1080 60fps HD", "2048x1080 23.98fps 2K", "2048x1080 24fps 2K",
			"2048x1080 25fps 2K", "3840x2160 23.98fps 4K", "3840x2160 24fps 4K", "3840x2160 25fps 4K",
			"3840x2160 29.97fps 4K", "3840x2160 30fps 4K", "3840x2160 50fps 4K", "3840x2160 59.94fps 4K",
			"3840x2160 60fps 4K", "4096x2160 23.98fps 4K", "4096x2160 24fps 4K", "4096x2160 25fps 4K",
			"4096x2160 29.97fps 4K", "4096x2160 30fps 4K", "4096x2160 50fps 4K", "4096x2160 59.94fps 4K",
			"4096x2160 60fps 4K"};
		/// <summary>
		/// comboBoxResolution_SelectionChanged handles index 0, DEFAULT, as width, height and FPS
		/// of 0. The other entries have no rate part, so parsing gives 0 fps.
		/// </summary>
		private string[] emulatorMultiMonitorResolution = new[]
		{"DEFAULT", "720x486", "720x576", "1024x768", "1280x720", "1920x1080", "2048x1080", "3840x2160", "4096x2160" };

		/// <summary>
		/// Plain WxH entries for the basic emulator, so GetResolutionFromString sets App.FPS to 0
		/// for them.
		/// </summary>
		private string[] emulatorResolution = new[]
		{"720x486", "720x576", "1024x768", "1280x720", "1920x1080", "2048x1080", "3840x2160", "4096x2160"};
		/// <summary>
		/// Set by checkShowUseMaxFrameRate, by CreatePlayWindow and CreatePreviewWindow for
		/// DeckLink, and by StartEmulator. It is passed to PlayWindow.SetResolution.
		/// </summary>
		private bool interlaced;
		public bool loaded;
		/// <summary>
		/// Resolution text restored from the registry. Configuration_Loaded compares it with each
		/// item's ToString to select it again.
		/// </summary>
		public string savedResolution;
		/// <summary>
		/// Passed to every new play and preview window. It stays true unless DemoMode is set.
		/// </summary>
		private bool _demoMode = true;

		//Form
		private bool initForm = true;
		
		/// <summary>
		/// Number used in play window titles, where 1 means only the first window exists. Stop
		/// resets it only when the windows are actually closed.
		/// </summary>
		private int playWindowCounter = 1;
        /// <summary>
        /// Two-letter code of the language ChangeLanguage last applied, used to skip applying the
        /// same language twice.
        /// </summary>
        public string currentCulture = "en";
		private ManualResetEvent closeThread = new ManualResetEvent(false); // one Set wakes every spooler
		#endregion

        #region Initialization

        public Configuration()
        {
            this.InitializeComponent();
        }
       

        /// <summary>
        /// Fills the controls from stored settings. initForm stays true until the end, so the
        /// selection and slider handlers fired while indices are set here return early. The
        /// comboBoxLanguage and comboBoxConfiguration handlers do not check initForm and still run.
        /// </summary>
        private void Configuration_Loaded(object sender, RoutedEventArgs e)
        {
            // Returns at once when the running Application object is not App, leaving the controls
            // unfilled.
            if (!(System.Windows.Application.Current is App))
                return;

            // -1 means no language is stored. An Italian UI culture then selects item 1 and any
            // other culture item 0; setting the index runs ChangeLanguage.
            if (PriroNexConfig.Instance.GetRegistryValue<int>("Language") == -1)
            {
                if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "it")
                    comboBoxLanguage.SelectedIndex = 1;
                else
                    comboBoxLanguage.SelectedIndex = 0;
            }
            else
                comboBoxLanguage.SelectedIndex = PriroNexConfig.Instance.GetRegistryValue<int>("Language");
			
            // The shared application resources receive the stored formats directly, because the
            // combo handlers that would otherwise copy them are silenced by initForm.
            var precisionItem = (TimePrecisionItem)System.Windows.Application.Current.Resources["TimePrecision"];
            precisionItem.TimePrecision = PriroNexConfig.Instance.GetRegistryValue<TimePrecision>("TimePrecision");
			
			var timeModeItem = (TimeModeItem)System.Windows.Application.Current.Resources["TimeMode"];
            timeModeItem.TimeMode = PriroNexConfig.Instance.GetRegistryValue<TimeMode>("TimeMode");

			var pointItem = (PointPrecisionItem)System.Windows.Application.Current.Resources["PointPrecision"];
			pointItem.PointPrecision = PriroNexConfig.Instance.GetRegistryValue<PointPrecision>("PointPrecision");
			var runningTimeItem = (RunningTimePrecisionItem)System.Windows.Application.Current.Resources["RunningTimePrecision"];
			runningTimeItem.RunningTimePrecision = PriroNexConfig.Instance.GetRegistryValue<RunningTimePrecision>("RunningTimePrecision");

			comboBoxTimePrecision.SelectedIndex = (int)PriroNexConfig.Instance.GetRegistryValue<TimePrecision>("TimePrecision");
            comboBoxTimeMode.SelectedIndex = (int)PriroNexConfig.Instance.GetRegistryValue<TimeMode>("TimeMode");
            comboBoxPointPrecision.SelectedIndex = (int)PriroNexConfig.Instance.GetRegistryValue<PointPrecision>("PointPrecision");
            textBoxTextFontFolder.Text = PriroNexConfig.Instance.GetRegistryValue<string>("FontFolder");
            textBoxTextFlagFolder.Text = PriroNexConfig.Instance.GetRegistryValue<string>("FlagFolder");
            checkBoxUseExternalKey.IsChecked = PriroNexConfig.Instance.GetRegistryValue<bool>("UseExternalKey");
            checkBoxUseMaxFramRate.IsChecked = PriroNexConfig.Instance.GetRegistryValue<bool>("UseMaxFrameRate");

			// Items are added in the order of the OutputType values, since SelectedIndex is cast
			// straight to OutputType everywhere. ml_UpdateControls2 rebuilds this same list.
			comboBoxOutputType.Items.Add(MultiLang.ml.ml_string(146, "Emulator"));
            comboBoxOutputType.Items.Add(MultiLang.ml.ml_string(447, "Emulator(" + "Test rendering" + ")"));
            comboBoxOutputType.Items.Add(MultiLang.ml.ml_string(448, "Emulator(" + "Multi monitor" + ")"));
            comboBoxOutputType.Items.Add("DeckLink");
			
            // Setting the index fires comboBoxOutputType_SelectionChanged, which returns during
            // init, so the resolution list is filled explicitly next.
            comboBoxOutputType.SelectedIndex = PriroNexConfig.Instance.GetRegistryValue<int>("OutputType");
            savedResolution = PriroNexConfig.Instance.GetRegistryValue<string>("Resolution");
            SetComboBoxResolution();

            // Selects the stored resolution again by its text. For example, a stored '1920x1080'
            // under Emulator matches item index 4. With no match the first item is taken; an empty
            // list keeps no selection.
            var i = 0;
            for (; i < comboBoxResolution.Items.Count; i++)
            {
                if (comboBoxResolution.Items[i].ToString() == savedResolution)
                {
                    comboBoxResolution.SelectedIndex = i;
                    break;
                }
            }

            if (i == comboBoxResolution.Items.Count)
            {
                if (comboBoxResolution.Items.Count != 0)
                    comboBoxResolution.SelectedIndex = 0;
            }

			// Backend items also follow the BackendType order, since SelectedIndex is cast to
			// BackendType.
			comboBoxBackendType.Items.Add("Standard");
			comboBoxBackendType.Items.Add("OpenGL");

			comboBoxBackendType.Items.Add("Vulkan (Beta)");


			// The stored backend is restored only for test rendering and DeckLink; other outputs
			// start on Standard. The combo stays enabled in both branches.
			if (comboBoxOutputType.SelectedIndex == (int)OutputType.EmulatorTestRendering || comboBoxOutputType.SelectedIndex == (int)OutputType.DeckLink)
            {
                comboBoxBackendType.SelectedIndex = PriroNexConfig.Instance.GetRegistryValue<int>("BackendType");
                comboBoxBackendType.IsEnabled = true;
            }
			else
			{
				comboBoxBackendType.SelectedIndex = (int)BackendType.Standard;
				comboBoxBackendType.IsEnabled = true;
			}

			// The slider ValueChanged handlers return during init, so no window is rescaled here.
			treeViewScalePreviewWindowSlider.Value = PriroNexConfig.Instance.GetRegistryValue<double>("PreviewZoom");
            treeViewScalePlayWindowSlider.Value = PriroNexConfig.Instance.GetRegistryValue<double>("PlayZoom");
            labelCurrentPlayWindow.Visibility = Visibility.Hidden;
            comboBoxCurrentPlayWindow.Visibility = Visibility.Hidden;

			// Chooses the configuration entry from the Globals flags, checked in this order.
			// Setting the index runs comboBoxConfiguration_SelectionChanged, which writes the same
			// flags back.
			if (Globals.Instance.FalconVersion)
                comboBoxConfiguration.SelectedIndex = 1;
            else if (Globals.Instance.DivingVersion)
                comboBoxConfiguration.SelectedIndex = 2;
            else if (Globals.Instance.ShootingVersion)
                comboBoxConfiguration.SelectedIndex = 3;
            else comboBoxConfiguration.SelectedIndex = 0;
			// Rebuilds the localized combo items on each language change. Configuration_Closed
			// removes this subscription.
			MLRuntime.MLRuntime.LanguageChanged += ml_UpdateControls2;

			initForm = false;
			loaded = true;
		}

		#endregion

		#region Properties
		/// <summary>
		/// Assigning a non-null window starts a spooler thread for it, for the DeckLink and
		/// test-rendering outputs only. Assigning null starts nothing and stops nothing.
		/// </summary>
		public PlayWindow PlayWindow
		{
			get { return _playWindow; }
			set
			{
				_playWindow = value;
				if (_playWindow != null)
					StartAcquisitionThread();
			}
        }

		public PreviewWindow PreviewWindow
		{
			get { return _previewWindow; }
			set { _previewWindow = value; }
		}

		public bool DemoMode
		{
			get { return _demoMode; }
			set { _demoMode = value; }
		}
		#endregion

		#region Private Methods

        /// <summary>
        /// Runs on the UI thread and reads the checkbox states into fields that StartDecklink uses
        /// later. The choice follows App.OutputTypeGT, which Start sets; other output types start
        /// no thread. Each thread is kept in deckLinkThreads so Stop can join all of them.
        /// </summary>
        private void StartAcquisitionThread()
        {
            useExternalKey = checkBoxUseExternalKey.IsChecked.Value;
            useMaxFrameRate = checkBoxUseMaxFramRate.IsChecked.Value;
            switch (App.OutputTypeGT)
            {
                case OutputType.EmulatorTestRendering:
                    {
                        deckLinkThread = new Thread(StartEmulator);
                        deckLinkThread.SetApartmentState(ApartmentState.MTA);
                        deckLinkThread.Name = "Emulator spooler";
                        deckLinkThread.Priority = ThreadPriority.Lowest;
                        deckLinkThread.Start();
                        deckLinkThreads.Add(deckLinkThread);
                        break;
                    }

                case OutputType.DeckLink:
                    {
                        deckLinkThread = new Thread(StartDecklink);
                        deckLinkThread.SetApartmentState(ApartmentState.MTA);
                        deckLinkThread.Name = "DeckLink spooler";
                        deckLinkThread.Priority = ThreadPriority.Lowest;
                        deckLinkThread.Start();
                        deckLinkThreads.Add(deckLinkThread);
                        break;
                    }
            }
        }

        /// <summary>
        /// DeckLink spooler body. It opens the card with the format held in decklinkInfo, feeds
        /// acquisition into the current play window, then blocks until Stop sets closeThread, and
        /// only then stops acquisition.
        /// </summary>
        private void StartDecklink()
        {
            var deck = new DeckLink(decklinkInfo);
            deck.SetExternalKey(useExternalKey);

            deck.StartAcquisition(_playWindow);

            // WaitAny on a one-element array returns 0 as soon as the event is set, so the loop
            // ends on the first signal.
            var shutDown = new[] { closeThread };
            while (WaitHandle.WaitAny(shutDown) != 0) ;

            deck.StopAcquisition();
            deck = null;
        }

		/// <summary>
		/// Emulator spooler. It derives interlacing from App.FPS (29.97 gives false, 50 gives true)
		/// and then waits for closeThread as StartDecklink does. The selection handler has already
		/// halved rates of 50 or more, so a 60fps test item arrives here as 30 and gives false.
		/// </summary>
		private void StartEmulator()
		{
			interlaced = App.FPS > 30;

			var shutDown = new[] { closeThread };
			while (WaitHandle.WaitAny(shutDown) != 0) ;
			// After the signal the thread sleeps 100 ms, so Stop's Join waits at least that long
			// for each emulator spooler.
			Thread.Sleep(100);
        }

		/// <summary>
		/// Copies the current selections into PriroNexConfig. It is skipped when no resolution is
		/// selected or in template-creation mode. Unlike the folder and checkbox handlers, it does
		/// not call SaveRegistryValue.
		/// </summary>
		public void SaveSettings()
		{
			if (comboBoxResolution.SelectedItem == null || App.IsForCreateTemplate)
				return;
			PriroNexConfig.Instance.SetRegistryValue("OutputType", comboBoxOutputType.SelectedIndex);
			PriroNexConfig.Instance.SetRegistryValue("BackendType", comboBoxBackendType.SelectedIndex);
			// Stored as the item's text so Configuration_Loaded can match it again through
			// ToString.
			PriroNexConfig.Instance.SetRegistryValue("Resolution", comboBoxResolution.SelectedItem.ToString());
			PriroNexConfig.Instance.SetRegistryValue("Language", comboBoxLanguage.SelectedIndex);
			PriroNexConfig.Instance.SetRegistryValue("PreviewZoom", treeViewScalePreviewWindowSlider.Value);
            PriroNexConfig.Instance.SetRegistryValue("PlayZoom", treeViewScalePlayWindowSlider.Value);
			PriroNexConfig.Instance.SetRegistryValue("TimePrecision", (TimePrecision)comboBoxTimePrecision.SelectedIndex);
            PriroNexConfig.Instance.SetRegistryValue("TimeMode", (TimeMode)comboBoxTimeMode.SelectedIndex);
            PriroNexConfig.Instance.SetRegistryValue("PointPrecision", (PointPrecision)comboBoxPointPrecision.SelectedIndex);
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Ignored during init and during the language rebuild. Otherwise it refills the
		/// resolutions and forces the Standard backend for outputs other than test rendering and
		/// DeckLink.
		/// </summary>
		private void comboBoxOutputType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (initForm)
				return;
			SetComboBoxResolution();
			if (comboBoxOutputType.SelectedIndex == (int)OutputType.EmulatorTestRendering || comboBoxOutputType.SelectedIndex == (int)OutputType.DeckLink)
				comboBoxBackendType.IsEnabled = true;
			else
			{
				comboBoxBackendType.SelectedIndex = (int)BackendType.Standard;
				comboBoxBackendType.IsEnabled = true;
			}
		}

		/// <summary>
		/// Replaces the resolution list for the selected output type and shows the external-key box
		/// only for test rendering and DeckLink. Clearing fires comboBoxResolution_SelectionChanged
		/// on an empty list, which returns early.
		/// </summary>
		private void SetComboBoxResolution()
		{
			comboBoxResolution.Items.Clear();
			var outputType = (OutputType)(comboBoxOutputType.SelectedIndex);
			switch (outputType)
			{
				case OutputType.EmulatorTestRendering:
					foreach (var resolution in emulatorTestRenderingResolution)
					{
						comboBoxResolution.Items.Add(resolution);
					}

					checkBoxUseExternalKey.Visibility = Visibility.Visible;

					break;
					
				case OutputType.EmulatorMultiWindow:
                    foreach (var resolution in emulatorMultiMonitorResolution)
                    {
                        comboBoxResolution.Items.Add(resolution);
                    }

                    checkBoxUseExternalKey.Visibility = Visibility.Hidden;

					break;
				
				case OutputType.Emulator:
					foreach (var resolution in emulatorResolution)
					{
						comboBoxResolution.Items.Add(resolution);
					}

					checkBoxUseExternalKey.Visibility = Visibility.Hidden;

					break;
				
				case OutputType.DeckLink:
				{
					// If no card formats are listed in template-creation mode, the output falls
					// back to Emulator and its list. savedResolution is set to 1920x1080 for
					// Configuration_Loaded to select.
					DeckLink.FillComboBoxVideoFormat(comboBoxResolution);
					if (comboBoxResolution.Items.Count == 0 && App.IsForCreateTemplate)
					{
						comboBoxOutputType.SelectedIndex = (int)OutputType.Emulator;
						foreach (var resolution in emulatorResolution)
						{
							comboBoxResolution.Items.Add(resolution);
						}
						checkBoxUseExternalKey.Visibility = Visibility.Hidden;
						savedResolution = "1920x1080";
					}
					else
					{
						checkBoxUseExternalKey.Visibility = Visibility.Visible;
					}
				}
						break;
			}
			// During init, Configuration_Loaded picks the item itself from savedResolution;
			// otherwise the first item is selected.
			if (!initForm)
				comboBoxResolution.SelectedIndex = 0;
		}

		/// <summary>
		/// Parses 'WxH' or 'WxH rate fps label'. For '1920x1080 29.97fps HD' it finds 'x' at 4, the
		/// space at 9 and 'fps' at 15, giving 1920, 1080 and 29.97. For '1280x720' the height is
		/// the rest of the string and fps becomes 0. Null, empty, or text without 'x' leaves all
		/// three references unchanged. The invariant culture keeps '.' as the decimal point under
		/// the Italian culture.
		/// </summary>
		private void GetResolutionFromString(string str, ref int width, ref int height, ref double fps)
		{
			if (str != null && str != string.Empty)
			{
				var heightStart = str.IndexOf('x');
				var heightEnd = str.IndexOf(' ');
				var frameRateEnd = str.IndexOf("fps");
				if (heightStart != -1)
				{
					width = int.Parse(str.Substring(0, heightStart));
					if (heightEnd != -1)
						height = int.Parse(str.Substring(heightStart + 1, heightEnd - heightStart - 1));
					else
						height = int.Parse(str.Substring(heightStart + 1));
					if (frameRateEnd != -1)
						fps = double.Parse(str.Substring(heightEnd + 1, frameRateEnd - heightEnd - 1), CultureInfo.InvariantCulture);
					else
						fps = 0;
				}
			}
		}

		/// <summary>
		/// Turns the chosen item into width, height and App.FPS. The multi-monitor DEFAULT item
		/// gives zeros. Test rendering and multi-monitor halve rates of 50 or more, so 59.94
		/// becomes 29.97 and 50 becomes 25. DeckLink instead takes its values from DecklinkInfo
		/// when windows are created.
		/// </summary>
		private void comboBoxResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (comboBoxResolution.Items.Count == 0)
				return;
			switch ((OutputType)(comboBoxOutputType.SelectedIndex))
			{
				case OutputType.EmulatorMultiWindow:
					if (comboBoxResolution.SelectedIndex == 0)
					{
						width = 0;
						height = 0;
						App.FPS = 0;
					}
					else
					{
						GetResolutionFromString(comboBoxResolution.SelectedItem.ToString(), ref width, ref height,
							ref App.FPS);
						if (App.FPS >= 50)
							App.FPS = App.FPS / 2;
					}
					break;
				case OutputType.EmulatorTestRendering:
					GetResolutionFromString(comboBoxResolution.SelectedItem.ToString(), ref width, ref height, ref App.FPS);
					if (App.FPS >= 50)
						App.FPS = App.FPS / 2;
					break;
				case OutputType.Emulator:
					GetResolutionFromString(comboBoxResolution.SelectedItem.ToString(), ref width, ref height, ref App.FPS);
					break;
				case OutputType.DeckLink:
					break;
				// Any index that is not one of the four output types disables Start and skips the
				// max-frame-rate check.
				default:
                    buttonStart.IsEnabled = false;
					return;
			}
			buttonStart.IsEnabled = true;
			checkShowUseMaxFrameRate();
		}

		/// <summary>
		/// The assignment inside the condition flips startPlayout and tests the new value. A failed
		/// Start flips it back, so the next click tries again.
		/// </summary>
		private void buttonStart_Click(object sender, RoutedEventArgs e)
		{
			if (startPlayout = !startPlayout)
			{
				if (Start() == false)
				{
					startPlayout = false;
					return;
				}
			}
			else
				Stop(false);
		}

		/// <summary>
		/// Builds one play window on a new STA thread with its own dispatcher. It returns false
		/// only when the multi-monitor prompt is cancelled or its text is not an integer. Control
		/// values are captured here on the UI thread because the window thread cannot read WPF
		/// controls it does not own.
		/// </summary>
		private bool CreatePlayWindow(string title)
		{
			if (App.OutputTypeGT == OutputType.EmulatorMultiWindow)
			{
				var inputBox = new InputBox(MultiLang.ml.ml_string(446, "Insert the Monitor ID"), false)
				{
					Owner = System.Windows.Application.Current.MainWindow
				};
				var result = inputBox.ShowDialog();
				// A ShowDialog result of false cancels; a null result falls through to the integer
				// check.
				if ((!result.GetValueOrDefault() && result != null) || int.TryParse(inputBox.Text, out PlayWindowMonitor) == false)
					return false;
			}

			var emulator = false;
			var testRendering = false;
			var multiMonitor = false;

			// The title is added before the window exists. _playWindow_Closing removes entries by
			// their index in App.PlayWindowList, so the combo and that list must stay in the same
			// order.
			comboBoxCurrentPlayWindow.Items.Add(title);
			comboBoxCurrentPlayWindow.SelectedIndex = comboBoxCurrentPlayWindow.Items.Count - 1;

			switch (App.OutputTypeGT)

			{
				case OutputType.EmulatorTestRendering:
					testRendering = true;
					emulator = true;
					totalFrames = 1;
					break;
				case OutputType.EmulatorMultiWindow:
					multiMonitor = true;
					emulator = true;
					totalFrames = 1;
					break;
				case OutputType.Emulator:
                    emulator = true;
					totalFrames = 1;
					break;
				// DeckLink takes size, interlacing, frame count and rate from the selected
				// DecklinkInfo. The emulator modes keep the width and height set by the resolution
				// handler.
				case OutputType.DeckLink:
                    decklinkInfo = (DecklinkInfo) comboBoxResolution.SelectedItem;
				    width = decklinkInfo.FrameWidth;
			        height = decklinkInfo.FrameHeight;
			        interlaced = decklinkInfo.Interlaced;
			        totalFrames = decklinkInfo.TotalFrames;
			        App.FPS = decklinkInfo.FramesPerSecond;
                    break;
			}

			defaultSizeView = new Size(width, height);

			// A copy of the UI culture is handed to the new window through SetCurrentCulture.
			var info = (CultureInfo)Thread.CurrentThread.CurrentUICulture.Clone();
		    var playScale = treeViewScalePlayWindowSlider.Value;
		    var backendType = (BackendType)comboBoxBackendType.SelectedIndex;

		    useExternalKey = checkBoxUseExternalKey.IsChecked.Value;
		    useMaxFrameRate = checkBoxUseMaxFramRate.IsChecked.Value;

			// The play zoom controls apply only to emulator windows and are hidden for DeckLink.
			if (emulator)
            {
                treeViewScalePlayWindowSlider.Visibility = Visibility.Visible;
                TextZoomPlayWindow.Visibility = Visibility.Visible;
                buttonResetZoomPlayWindow.Visibility = Visibility.Visible;
			}
            else
            {
                treeViewScalePlayWindowSlider.Visibility = Visibility.Hidden;
                TextZoomPlayWindow.Visibility = Visibility.Hidden;
                buttonResetZoomPlayWindow.Visibility = Visibility.Hidden;
			}

            // Emulator modes create another window every time; DeckLink creates one only while
            // there is no current window.
            if (emulator || _playWindow == null)
			{
				var isUseMasFrameRate = (checkBoxUseMaxFramRate.Visibility == Visibility.Visible && useMaxFrameRate);
				_playWindow = new PlayWindow(emulator, _demoMode, false, multiMonitor, useExternalKey, backendType, isUseMasFrameRate);
				_playWindow.Close();
				var thRun = new Thread(() =>
				{
					// Create the synchronization context and assign it.
					SynchronizationContext.SetSynchronizationContext(new
						DispatcherSynchronizationContext(System.Windows.Threading.Dispatcher.CurrentDispatcher));
					// Get the dispatcher.

					System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
					{
						// Runs on the new thread once Dispatcher.Run starts. The window is
						// registered in App.PlayWindowList and titled with the instance suffix,
						// and the whole process is raised to real-time priority.
						App.PlayWindowList.Add(_playWindow = new PlayWindow(emulator, _demoMode, testRendering, multiMonitor, useExternalKey, backendType, isUseMasFrameRate));
						_playWindow.SetCurrentCulture(info);
						_playWindow.Title = title + App.PriroNexInstance;

						Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.RealTime;

						// Closing the window shuts down this thread's dispatcher, so
						// Dispatcher.Run returns and the background thread ends.
						_playWindow.Closed += (s, e) => System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Normal);

						_playWindow.Closing += _playWindow_Closing;

						_playWindow.SetResolution(defaultSizeView, App.FPS, interlaced);
                        // Emulator windows are shown and started, and get the zoom scale unless a
                        // nonzero monitor was chosen in multi-monitor mode. DeckLink without
                        // external key is shown and started. DeckLink with external key is shown,
                        // then hidden, and is not started here.
                        if (emulator)
						{
							if (!multiMonitor || PlayWindowMonitor == 0)
                                _playWindow.ResetResolution(playScale, playScale);
                            _playWindow.Show();
                            _playWindow.Start();
                        }
                        else if(!useExternalKey)
                        {
                            _playWindow.Show();
                            _playWindow.Start();
                        }
						else
						{
							_playWindow.Show();
                            _playWindow.Hide();
						}


                        // Raised from the window thread. It leads to the PlayWindow setter on the
                        // UI thread, and from there to the spooler start.
                        OnNewPlayWindow(_playWindow, new EventArgs());
					}));
					// Create and run the dispatcher.
					System.Windows.Threading.Dispatcher.Run();
				});
				// WPF windows need an STA thread, and a background thread does not keep the
				// process alive.
				thRun.SetApartmentState(ApartmentState.STA);
				thRun.IsBackground = true;
				thRun.Name = "PlayWindow Thread";
				thRun.Start();
			}

			return true;
		}

		/// <summary>
		/// Creates the single preview window on its own STA thread, and only when none exists, so
		/// later play windows share it. For DeckLink output it refreshes the frame values from
		/// DecklinkInfo as CreatePlayWindow does.
		/// </summary>
		private void CreatePreviewWindow()
		{
			var emulator = false;
			switch (App.OutputTypeGT)
			{
				case OutputType.EmulatorTestRendering:
				case OutputType.EmulatorMultiWindow:
				case OutputType.Emulator:
					emulator = true;
					break;
				case OutputType.DeckLink:
                    decklinkInfo = (DecklinkInfo)comboBoxResolution.SelectedItem;
				    width = decklinkInfo.FrameWidth;
			        height = decklinkInfo.FrameHeight;
			        interlaced = decklinkInfo.Interlaced;
			        totalFrames = decklinkInfo.TotalFrames;
			        App.FPS = decklinkInfo.FramesPerSecond;
					break;
			}
			defaultSizeView = new Size(width, height);

			var info = (CultureInfo)Thread.CurrentThread.CurrentUICulture.Clone();
		    var previewScale = treeViewScalePreviewWindowSlider.Value;

			if(_previewWindow == null)
			{
				_previewWindow = new PreviewWindow(emulator, _demoMode);
				_previewWindow.SetCurrentCulture(Thread.CurrentThread.CurrentUICulture);
				_previewWindow.Close();

				var thRun = new Thread(() =>
				{
					// Create the synchronization context and assign it.
					SynchronizationContext.SetSynchronizationContext(new
						DispatcherSynchronizationContext(System.Windows.Threading.Dispatcher.CurrentDispatcher));
					// Get the dispatcher.
					
					System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
					{
						_previewWindow = new PreviewWindow(emulator, _demoMode);
						_previewWindow.SetCurrentCulture(info);

						// As with play windows, closing the preview ends this thread's dispatcher
						// loop.
						_previewWindow.Closed += (s, e) => System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Normal);

						_previewWindow.Closing += _previewWindow_Closing;

						_previewWindow.SetResolution(defaultSizeView);
						_previewWindow.ResetResolution(previewScale, previewScale);
						_previewWindow.Show();

                        OnNewPreviewWindow(_previewWindow, new EventArgs());

					}));
					// Create and run the dispatcher.
					System.Windows.Threading.Dispatcher.Run();
				});
				thRun.SetApartmentState(ApartmentState.STA);
				thRun.IsBackground = true;
				thRun.Name = "Preview Thread";
				thRun.Start();
			}
		}

		/// <summary>
		/// Begins playout. It records App.OutputTypeGT, creates the first or next play window and
		/// then the preview, and locks the settings controls until Stop. The current-window
		/// selection handler is detached while the combo changes and reattached on both exits.
		/// </summary>
		public bool Start()
		{
			comboBoxCurrentPlayWindow.SelectionChanged -= comboBoxCurrentPlayWindow_SelectionChanged;

			if (playWindowCounter == 1)
				comboBoxCurrentPlayWindow.Items.Clear();

			App.OutputTypeGT = (OutputType)comboBoxOutputType.SelectedIndex;
			// With playWindowCounter at 1 the title is 'PlayWindow' and the counter stays 1. A
			// counter of 3 left by an earlier Stop gives 'PlayWindow 4'.
			var name = playWindowCounter == 1 ? "PlayWindow" : "PlayWindow " + ++playWindowCounter;
			if (!CreatePlayWindow(name))
			{
				playWindowCounter--;
				comboBoxCurrentPlayWindow.SelectionChanged += comboBoxCurrentPlayWindow_SelectionChanged;
				return false;
			}

			buttonStart.Content = MultiLang.ml.ml_string(280, "Stop");

			if (playWindowCounter != 1)
			{
				labelCurrentPlayWindow.Visibility = Visibility.Visible;
				comboBoxCurrentPlayWindow.Visibility = Visibility.Visible;
			}

			CreatePreviewWindow();
			

			comboBoxTimePrecision.IsEnabled = false;
			comboBoxTimeMode.IsEnabled = false;
			comboBoxPointPrecision.IsEnabled = false;
			comboBoxOutputType.IsEnabled = false;
			comboBoxBackendType.IsEnabled = false;
			comboBoxResolution.IsEnabled = false;
			comboBoxLanguage.IsEnabled = false;
			comboBoxConfiguration.IsEnabled = false;
			checkBoxUseExternalKey.IsEnabled = false;
			checkBoxUseMaxFramRate.IsEnabled = false;
			comboBoxCurrentPlayWindow.SelectionChanged += comboBoxCurrentPlayWindow_SelectionChanged;

			// Tells the client socket resource, when one exists, that playout has started.
			var socket = (CClientSocket)System.Windows.Application.Current.Resources["ClientSocket"];
			socket?.SendUserText("$STARTF0");

            // Extra play windows are offered for the emulator outputs only.
            if (comboBoxOutputType.SelectedIndex != (int)OutputType.DeckLink)
                buttonAddPlayWindow.IsEnabled = true;
			return true;
		}

		/// <summary>
		/// Runs on the closing window's thread and does nothing while the application shuts down.
		/// Otherwise it clears the current window and reports null through OnNewPlayWindow. It then
		/// removes the window from App.PlayWindowList, and from the combo at the same index, on the
		/// UI thread.
		/// </summary>
		private void _playWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (App.Closing)
				return;
			_playWindow = null;

			OnNewPlayWindow(null, new EventArgs());

			comboBoxCurrentPlayWindow.Dispatcher.BeginInvoke(() =>
			{
				var playWindow = (PlayWindow) sender;
				var i = App.PlayWindowList.IndexOf(playWindow);
				if (i != -1)
				{
					App.PlayWindowList.Remove(playWindow);
					comboBoxCurrentPlayWindow.Items.RemoveAt(i);
				}
			});
		}

		/// <summary>
		/// Same as _playWindow_Closing for the single preview window, with no list to update.
		/// </summary>
		private void _previewWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (App.Closing)
				return;
			_previewWindow = null;
			OnNewPreviewWindow(null, new EventArgs());
		}

        /// <summary>
        /// Stops playout. It wakes and joins every spooler on the calling thread, stops the current
        /// play window, and closes all windows when closing is true or the user answers Yes. The
        /// settings controls are re-enabled either way.
        /// </summary>
        public void Stop(bool closing)
        {
			buttonStart.Content = MultiLang.ml.ml_string(16, "Start");

			// Join waits for DeckLink acquisition to stop and for the emulator spooler's 100 ms
			// sleep.
			if (deckLinkThread != null)
            {
			    closeThread.Set();
			    foreach (var thread in deckLinkThreads)
			        thread.Join();
			    deckLinkThreads.Clear();
			    closeThread.Reset(); // once every spooler has ended, so that none misses the signal
		        deckLinkThread = null;
            }

		    if (_playWindow != null)
		    {
		        _playWindow.Stop();
			}

			// Answering No leaves the windows open and playWindowCounter unchanged, so a later
			// Start continues the numbering.
			if (closing ||
		        System.Windows.MessageBox.Show(MultiLang.ml.ml_string(308, "Close all windows?"), string.Empty, MessageBoxButton.YesNo) ==
		        MessageBoxResult.Yes)
		    {
				CloseWindows();
                playWindowCounter = 1;
				(System.Windows.Application.Current.MainWindow as MainWindow).commandButton.DeleteAllItems();
			}
            
			comboBoxTimePrecision.IsEnabled = true;
			comboBoxTimeMode.IsEnabled = true;
			comboBoxPointPrecision.IsEnabled = true;
			comboBoxOutputType.IsEnabled = true;
			comboBoxBackendType.IsEnabled = true;
			comboBoxResolution.IsEnabled = true;
			comboBoxLanguage.IsEnabled = true;
			comboBoxConfiguration.IsEnabled = true;
            checkBoxUseExternalKey.IsEnabled = true;
			checkBoxUseMaxFramRate.IsEnabled = true;


			buttonAddPlayWindow.IsEnabled = false;
			labelCurrentPlayWindow.Visibility = Visibility.Hidden;
			comboBoxCurrentPlayWindow.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Stops timers on each window, then posts Close to that window's own dispatcher, since
		/// each window belongs to its own thread. The list and the play window field are cleared at
		/// once, before those posted closes run; the preview field is cleared inside its posted
		/// action. Any exception is swallowed, and the earlier cursor is restored afterwards.
		/// </summary>
		public void CloseWindows()
		{
			var cursors = Mouse.OverrideCursor;
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;

				foreach (var playWindow in App.PlayWindowList)
				{
					if (playWindow != null)
					{
						playWindow.StopTimers();
						playWindow.Dispatcher.BeginInvoke(() =>
						{
							playWindow.Close();
						});
					}
				}

				App.PlayWindowList.Clear();
				_playWindow = null;

				if (_previewWindow != null)
				{
					_previewWindow.StopTimers();
						_previewWindow.Dispatcher.BeginInvoke(() =>
						{
							_previewWindow.Close();
							_previewWindow = null;
						});
				}
			}
			catch
			{
			}
			Mouse.OverrideCursor = cursors;
		}

		/// <summary>
		/// Invokes the subscribers asynchronously on the calling thread's dispatcher, which is the
		/// play window thread when called from CreatePlayWindow or a Closing handler. It then sets
		/// the PlayWindow property on this control's thread. The property is updated only when the
		/// event has subscribers.
		/// </summary>
		public void OnNewPlayWindow(object sender, EventArgs e)
		{
			if (NewPlayWindow != null)
			{
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(NewPlayWindow, sender, e);
                Dispatcher.BeginInvoke(() => { PlayWindow = (PlayWindow) sender; });
            }
		}

		/// <summary>
		/// Only forwards the event and leaves the PlayWindow property unchanged.
		/// </summary>
		public void OnNewOtherPlayWindow(object sender, EventArgs e)
		{
			if (NewOtherPlayWindow != null)
			{
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(NewOtherPlayWindow, sender, e);
			}
        }

		/// <summary>
		/// Like OnNewPlayWindow but for switching the current window; it also reassigns the
		/// PlayWindow property, which runs its setter.
		/// </summary>
		public void OnChangePlayWindow(object sender, EventArgs e)
		{
			if (ChangePlayWindow != null)
			{
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(ChangePlayWindow, sender, e);
				Dispatcher.BeginInvoke(() => { PlayWindow = (PlayWindow)sender; });
            }
		}

		/// <summary>
		/// Same pattern for the preview: subscribers run on the calling thread's dispatcher, and
		/// PreviewWindow is set on this control's thread.
		/// </summary>
		public void OnNewPreviewWindow(object sender, EventArgs e)
		{
			if (NewPreviewWindow != null)
			{
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(NewPreviewWindow, sender, e);
				Dispatcher.BeginInvoke(() => { PreviewWindow = (PreviewWindow)sender; });
            }
		}

		/// <summary>
		/// Pushes the chosen format into the shared resource at once. It is skipped during init,
		/// where Configuration_Loaded sets the resource from the registry.
		/// </summary>
		private void comboBoxTimePrecision_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (initForm)
				return;
			var precisionItem = (TimePrecisionItem)System.Windows.Application.Current.Resources["TimePrecision"];
			precisionItem.TimePrecision = (TimePrecision)comboBoxTimePrecision.SelectedIndex;
		}
		
		/// <summary>
		/// Same as the time precision handler, for the time mode resource.
		/// </summary>
		private void comboBoxTimeMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (initForm)
				return;
			var precisionItem = (TimeModeItem)System.Windows.Application.Current.Resources["TimeMode"];
			precisionItem.TimeMode = (TimeMode)comboBoxTimeMode.SelectedIndex;
		}

		/// <summary>
		/// Same as the time precision handler, for the point precision resource.
		/// </summary>
		private void comboBoxPointPrecision_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (initForm)
				return;
			var precisionItem = (PointPrecisionItem)System.Windows.Application.Current.Resources["PointPrecision"];
			precisionItem.PointPrecision = (PointPrecision)comboBoxPointPrecision.SelectedIndex;
		}
		/// <summary>
		/// Rescales the preview on its own thread. It is ignored during init and while no preview
		/// exists.
		/// </summary>
		private void treeViewScalePreviewWindowSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (initForm)
				return;
			if (_previewWindow != null)
					_previewWindow.Dispatcher.BeginInvoke(() => { _previewWindow.ResetResolution(e.NewValue, e.NewValue); });
		}

		/// <summary>
		/// Rescales the current play window on its own thread. It is ignored during init and while
		/// no window is current.
		/// </summary>
		private void treeViewScalePlayWindowSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (initForm)
				return;
			if (_playWindow != null)
				_playWindow.Dispatcher.BeginInvoke(() => { _playWindow.ResetResolution(e.NewValue, e.NewValue); });

        }

		/// <summary>
		/// Setting 1 fires the ValueChanged handler, which rescales the open preview.
		/// </summary>
		private void buttonResetZoomPreviewWindow_Click(object sender, RoutedEventArgs e)
		{
			treeViewScalePreviewWindowSlider.Value = 1;
		}

		/// <summary>
		/// Setting 1 fires the ValueChanged handler, which rescales the current play window.
		/// </summary>
		private void buttonResetZoomPlayWindow_Click(object sender, RoutedEventArgs e)
		{
			treeViewScalePlayWindowSlider.Value = 1;
		}

		#endregion

		/// <summary>
		/// Rebuilds the output-type and backend items with the new language's texts while keeping
		/// the selected indices. initForm is forced true meanwhile, so clearing and reselecting
		/// does not refill the resolutions or reset the backend. Its earlier value is restored
		/// afterwards.
		/// </summary>
		protected void ml_UpdateControls2()
		{
			var wasInitForm = initForm;
			initForm = true;
			var currentIndex = comboBoxOutputType.SelectedIndex;
			comboBoxOutputType.Items.Clear();
			comboBoxOutputType.Items.Add(MultiLang.ml.ml_string(146, "Emulator"));
			comboBoxOutputType.Items.Add(MultiLang.ml.ml_string(447, "Emulator(" + "Test rendering" + ")"));
			comboBoxOutputType.Items.Add(MultiLang.ml.ml_string(448, "Emulator(" + "Multi monitor" + ")"));
			comboBoxOutputType.Items.Add("DeckLink");
			comboBoxOutputType.SelectedIndex = currentIndex;

			currentIndex = comboBoxBackendType.SelectedIndex;
			comboBoxBackendType.Items.Clear();
			comboBoxBackendType.Items.Add("Standard");
			comboBoxBackendType.Items.Add("OpenGL");
			comboBoxBackendType.Items.Add("Vulkan (Beta)");

			comboBoxBackendType.SelectedIndex = currentIndex;
			initForm = wasInitForm;

		}


		public void Configuration_Closed(object sender, EventArgs e)
		{
			MLRuntime.MLRuntime.LanguageChanged -= ml_UpdateControls2;
		}
		
		private void comboBoxLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ChangeLanguage();
		}

		/// <summary>
		/// Item 0 applies English and item 1 applies Italian to this thread. The change is
		/// broadcast only when the language differs from currentCulture. Any other index changes
		/// nothing, but still reapplies the control language and pushes the culture to open
		/// windows.
		/// </summary>
		public void ChangeLanguage()
		{
			if (comboBoxLanguage.SelectedIndex == 0)
			{
				//Anyways, if we changing to the same language there's no reason to reset the MLRuntime
				if (currentCulture != "en")
				{
					Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
					Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
					MLRuntime.MLRuntime.BroadcastLanguageChanged();
					currentCulture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
				}
			}
			else if (comboBoxLanguage.SelectedIndex == 1)
			{
				if (currentCulture != "it")
				{
					Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT");
					Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
					MLRuntime.MLRuntime.BroadcastLanguageChanged();
					currentCulture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
				}
			}

			// The XAML language follows the current formatting culture. Each open window gets a
			// copy of the UI culture on its own thread.
			Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
			var info = (CultureInfo)Thread.CurrentThread.CurrentUICulture.Clone();
			if(_previewWindow != null)
				_previewWindow.Dispatcher.BeginInvoke(() => { _previewWindow.SetCurrentCulture(info); });

			if (_playWindow != null)
				_playWindow.Dispatcher.BeginInvoke(() => { _playWindow.SetCurrentCulture(info); });

		}

		/// <summary>
		/// In the emulator and multi-monitor outputs, picking an entry makes that window current
		/// and raises ChangePlayWindow; DeckLink and test rendering ignore the selection. The index
		/// is read later on the UI dispatcher and used only when it is below the list count, so an
		/// entry whose window is not yet registered is skipped.
		/// </summary>
		private void comboBoxCurrentPlayWindow_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (App.OutputTypeGT == OutputType.DeckLink || App.OutputTypeGT == OutputType.EmulatorTestRendering)
				return;

			comboBoxCurrentPlayWindow.Dispatcher.BeginInvoke(() =>
			{
                if(App.PlayWindowList.Count != 0 && comboBoxCurrentPlayWindow.SelectedIndex < App.PlayWindowList.Count)
				{
					if (comboBoxCurrentPlayWindow.SelectedIndex == -1)
                        _playWindow = null;
					else
					{
                        _playWindow = App.PlayWindowList[comboBoxCurrentPlayWindow.SelectedIndex];
					}
					
					OnChangePlayWindow(_playWindow, new EventArgs());
				}
			});
		}

		/// <summary>
		/// Adds one more play window titled with the incremented counter, so a counter of 1 gives
		/// 'PlayWindow 2'. A cancelled monitor prompt rolls the counter back.
		/// </summary>
		private void buttonAddPlayWindow_Click(object sender, RoutedEventArgs e)
		{
			if (!CreatePlayWindow("PlayWindow " + ++playWindowCounter))
			{
				playWindowCounter--;
				return;
			}

			labelCurrentPlayWindow.Visibility = Visibility.Visible;
			comboBoxCurrentPlayWindow.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Maps the entry to exactly one of the three Globals flags, or to none for entry 0. Other
		/// indices, such as -1, leave the flags unchanged.
		/// </summary>
		private void comboBoxConfiguration_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			switch (comboBoxConfiguration.SelectedIndex)
			{
				case 0:
					Globals.Instance.FalconVersion = false;
					Globals.Instance.DivingVersion = false;
					Globals.Instance.ShootingVersion = false;
					break;
				case 1:
					Globals.Instance.FalconVersion = true;
					Globals.Instance.DivingVersion = false;
					Globals.Instance.ShootingVersion = false;
					break;
				case 2:
					Globals.Instance.FalconVersion = false;
					Globals.Instance.DivingVersion = true;
					Globals.Instance.ShootingVersion = false;
					break;
				case 3:
					Globals.Instance.FalconVersion = false;
					Globals.Instance.DivingVersion = false;
					Globals.Instance.ShootingVersion = true;
					break;

			}
		}

		

		/// <summary>
		/// Lets the user pick the font folder, starting from the stored one when set. On OK the
		/// folder is stored and saved at once, and the font list is reloaded.
		/// </summary>
		private void BrowseFontFolderButton_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new System.Windows.Forms.FolderBrowserDialog();
			if (PriroNexConfig.Instance.GetRegistryValue<string>("FontFolder") != string.Empty)
			{
				dlg.SelectedPath = PriroNexConfig.Instance.GetRegistryValue<string>("FontFolder");
			}

			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				textBoxTextFontFolder.Text = dlg.SelectedPath;
				PriroNexConfig.Instance.SetRegistryValue("FontFolder", dlg.SelectedPath);
				PriroNexConfig.Instance.SaveRegistryValue();
				GenericFunctions.GetFonts();
			}
		}

		/// <summary>
		/// Clearing the folder is saved at once, and GetFonts runs again.
		/// </summary>
		private void DeleteFontFolderButton_Click(object sender, RoutedEventArgs e)
		{
			textBoxTextFontFolder.Text = string.Empty;
			PriroNexConfig.Instance.SetRegistryValue("FontFolder", string.Empty);
			PriroNexConfig.Instance.SaveRegistryValue();
			GenericFunctions.GetFonts();
		}

		/// <summary>
		/// Works like the font folder picker, but the chosen folder also becomes App.FlagFolder
		/// right away.
		/// </summary>
		private void BrowseFlagFolderButton_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new System.Windows.Forms.FolderBrowserDialog();
			if (PriroNexConfig.Instance.GetRegistryValue<string>("FlagFolder") != string.Empty)
			{
				dlg.SelectedPath = PriroNexConfig.Instance.GetRegistryValue<string>("FlagFolder");
			}

			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				textBoxTextFlagFolder.Text = dlg.SelectedPath;
				PriroNexConfig.Instance.SetRegistryValue("FlagFolder", dlg.SelectedPath);
				PriroNexConfig.Instance.SaveRegistryValue();
                App.FlagFolder = dlg.SelectedPath;
            }
		}

		/// <summary>
		/// Removing the stored folder points App.FlagFolder back to the Flags folder under the
		/// application directory.
		/// </summary>
		private void DeleteFlagFolderButton_Click(object sender, RoutedEventArgs e)
		{
			textBoxTextFlagFolder.Text = string.Empty;
			PriroNexConfig.Instance.SetRegistryValue("FlagFolder", string.Empty);
			PriroNexConfig.Instance.SaveRegistryValue();
            App.FlagFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Flags\");
        }

		/// <summary>
		/// Stores and saves the box state immediately, except in template-creation mode.
		/// </summary>
		private void checkBoxUseMaxFrameRate_Checked(object sender, RoutedEventArgs e)
		{
			if (App.IsForCreateTemplate)
				return;
			PriroNexConfig.Instance.SetRegistryValue("UseMaxFrameRate", (bool)checkBoxUseMaxFramRate.IsChecked);
			PriroNexConfig.Instance.SaveRegistryValue();
		}

		/// <summary>
		/// Stores and saves the box state immediately, except in template-creation mode.
		/// </summary>
		private void checkBoxUseExternalKey_Checked(object sender, RoutedEventArgs e)
		{
			if (App.IsForCreateTemplate)
				return;
			PriroNexConfig.Instance.SetRegistryValue("UseExternalKey", (bool)checkBoxUseExternalKey.IsChecked);
			PriroNexConfig.Instance.SaveRegistryValue();
		}

		/// <summary>
		/// Decides whether to offer the max frame rate option, which appears only for the OpenGL or
		/// Vulkan backend with interlaced output. Test rendering judges interlacing from the item's
		/// own rate without halving, so '1920x1080 50fps DISPLAY' gives 50 and counts as
		/// interlaced. Plain emulator outputs are never interlaced. The local fps leaves App.FPS
		/// untouched, although width and height are rewritten.
		/// </summary>
		private void checkShowUseMaxFrameRate()
		{
			var backendType = (BackendType)comboBoxBackendType.SelectedIndex;

			switch ((OutputType)comboBoxOutputType.SelectedIndex)
			{
				case OutputType.Emulator:
				case OutputType.EmulatorMultiWindow:
					interlaced = false;
					break;
				case OutputType.EmulatorTestRendering:
					if (comboBoxResolution.SelectedItem != null)
					{
						double fps = 0;
						GetResolutionFromString(comboBoxResolution.SelectedItem.ToString(), ref width, ref height, ref fps);
						interlaced = fps > 30;
					}
					break;
				case OutputType.DeckLink:
					decklinkInfo = (DecklinkInfo)comboBoxResolution.SelectedItem;
					if (decklinkInfo != null)
                        interlaced = decklinkInfo.Interlaced;
					else
						interlaced = false;
					break;
			}
			checkBoxUseMaxFramRate.Visibility = ((backendType == BackendType.OpenGL || backendType == BackendType.Vulkan) && interlaced) ? Visibility.Visible : Visibility.Hidden;
		}

        /// <summary>
        /// A backend change can show or hide the max frame rate box.
        /// </summary>
        private void comboBoxBackendType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			checkShowUseMaxFrameRate();
		}
    }
}
