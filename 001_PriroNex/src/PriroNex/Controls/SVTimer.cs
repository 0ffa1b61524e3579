/*
 * Implements a timer control that counts up from a start value or down to zero and shows the time
 * as formatted text, driven by the Tick event of one shared multimedia timer. Each dependency
 * property callback copies its value into a private field that the timing code reads, and the
 * format and precision callbacks redraw the last value shown. Start, Stop, Split and Reset come
 * either from template buttons wired in SetEvents or from ExecuteCommand. Start arms a tick
 * counter; each tick that runs the counter down reads the Stopwatch, checks limits and split
 * pauses, and passes the time to ShowTime, which formats it on the control's dispatcher thread.
 * SVTimerProperty exposes the same settings by forwarding each one to the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;


using System.Windows.Controls.Ribbon;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using Multimedia;
using PriroNex.BaseClass;
using PriroNex.Class;
using MultiLang;
using SkiaSharp;

namespace PriroNex
{
	public class SVTimer : SVUserControl
	{
        #region Properties
        /// <summary>
        /// Start value in whole seconds. It is where counting up begins and where a countdown
        /// starts from, and the callback shows it as stopped right away.
        /// </summary>
        public static DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime", typeof(int), typeof(SVTimer), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(StartTime_PropertyChanged)));
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[DefaultValue(0)]
		[MergableProperty(false)]
		[Bindable(true)]
		public int StartTime
		{
			get
			{
				return (int)GetValue(StartTimeProperty);
			}

			set
			{
				SetValue(StartTimeProperty, value);
			}
		}

		private static void StartTime_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
		{
            SVTimer newSVTimer = dobj as SVTimer;
			if (newSVTimer != null)
			{
                // Example: a value of 90 becomes 00:01:30 and is displayed at once, even while the
                // stopwatch runs, until the next tick redraws.
                TimeSpan time = TimeSpan.FromSeconds((int)e.NewValue);
                newSVTimer.startTimeTimeSpan = time;
                newSVTimer.ShowTime(time, RunningState.Stopped);
			}
		}

        /// <summary>
        /// Upper limit in seconds for counting up. Zero, the default, means no limit, because
        /// CheckTime only compares against a nonzero value.
        /// </summary>
        public static DependencyProperty MaxTimeProperty = DependencyProperty.Register("MaxTime", typeof(int), typeof(SVTimer), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(MaxTime_PropertyChanged)));
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(0)]
        [MergableProperty(false)]
        [Bindable(true)]
        public int MaxTime
        {
            get
            {
                return (int)GetValue(MaxTimeProperty);
            }

            set
            {
                SetValue(MaxTimeProperty, value);
            }
        }

        private static void MaxTime_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVTimer newSVTimer = dobj as SVTimer;
            if (newSVTimer != null)
            {
                int time = (int)e.NewValue;
                newSVTimer.maxTimeTimeSpan = TimeSpan.FromSeconds(time);
            }
        }

        /// <summary>
        /// Seconds the display stays frozen after a split. The field default matches the metadata
        /// default of 3 because the callback only runs on a change, and zero makes Split do
        /// nothing.
        /// </summary>
        public static DependencyProperty PauseTimeProperty = DependencyProperty.Register("PauseTime", typeof(int), typeof(SVTimer), new FrameworkPropertyMetadata(3, new PropertyChangedCallback(PauseTime_PropertyChanged)));
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(3)]
        [MergableProperty(false)]
        [Bindable(true)]
        public int PauseTime
        {
            get
            {
                return (int)GetValue(PauseTimeProperty);
            }

            set
            {
                SetValue(PauseTimeProperty, value);
            }
        }

        private static void PauseTime_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVTimer newSVTimer = dobj as SVTimer;
            if (newSVTimer != null)
            {
                int time = (int)e.NewValue;
                newSVTimer.pauseTimeTimeSpan = TimeSpan.FromSeconds(time);
            }
        }

        /// <summary>
        /// Changing the format rebuilds the glyph width list and redraws lastTime in its last
        /// running state, so the new layout shows without waiting for a tick.
        /// </summary>
        public static DependencyProperty TimeFormatProperty = DependencyProperty.Register("TimeFormat", typeof(TimeFormat), typeof(SVTimer), new FrameworkPropertyMetadata(TimeFormat.HH_MM_SS, new PropertyChangedCallback(TimeFormat_PropertyChanged)));
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(TimeFormat.HH_MM_SS)]
        [MergableProperty(false)]
        [Bindable(true)]
        public TimeFormat TimeFormat
        {
            get
            {
                return (TimeFormat)GetValue(TimeFormatProperty);
            }

            set
            {
                SetValue(TimeFormatProperty, value);
            }
        }

        private static void TimeFormat_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVTimer newSVTimer = dobj as SVTimer;
            if (newSVTimer != null)
            {
                var newValue = (TimeFormat)e.NewValue;
                newSVTimer.timeFormat = newValue;
                newSVTimer.SetIndices();
                newSVTimer.ShowTime(newSVTimer.lastTime, newSVTimer.lastRunningState);
            }
        }

        public static DependencyProperty TimePrecisionProperty = DependencyProperty.Register("TimePrecision", typeof(TimePrecision), typeof(SVTimer), new FrameworkPropertyMetadata(TimePrecision.Cents, new PropertyChangedCallback(TimePrecision_PropertyChanged)));
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(TimePrecision.Cents)]
        [MergableProperty(false)]
        [Bindable(true)]
        public TimePrecision TimePrecision
        {
            get
            {
                return (TimePrecision)GetValue(TimePrecisionProperty);
            }

            set
            {
                SetValue(TimePrecisionProperty, value);
            }
        }

        private static void TimePrecision_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVTimer newSVTimer = dobj as SVTimer;
            if (newSVTimer != null)
            {
                var newValue = (TimePrecision)e.NewValue;
                newSVTimer.timePrecision = newValue;
                // Millliseconds is coerced to Cents here and in the constructor, so the private
                // field never holds it after either runs, while the dependency property keeps the
                // value that was set.
                if (newSVTimer.timePrecision == TimePrecision.Millliseconds)
                    newSVTimer.timePrecision = TimePrecision.Cents;
                newSVTimer.SetIndices();
                newSVTimer.ShowTime(newSVTimer.lastTime, newSVTimer.lastRunningState);
            }
        }

        /// <summary>
        /// Decides whether GetTimerTime subtracts elapsed time from the start value or adds it; a
        /// change takes effect on the next tick or command.
        /// </summary>
        public static DependencyProperty CountdownProperty = DependencyProperty.Register("Countdown", typeof(bool), typeof(SVTimer), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(Countdown_PropertyChanged)));
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(false)]
        [MergableProperty(false)]
        [Bindable(true)]
        public bool Countdown
        {
            get
            {
                return (bool)GetValue(CountdownProperty);
            }

            set
            {
                SetValue(CountdownProperty, value);
            }
        }

        private static void Countdown_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVTimer newSVTimer = dobj as SVTimer;
            if (newSVTimer != null)
            {
                var newValue = (bool)e.NewValue;
                newSVTimer._countdown = newValue;
            }
        }

        /// <summary>
        /// On change, font size and glyph widths are recomputed and the base class is asked to
        /// refresh its layer; the bool itself is not read here.
        /// </summary>
        public static DependencyProperty MaxSizeProperty = DependencyProperty.Register("MaxSize", typeof(bool), typeof(SVTimer), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(MaxSize_PropertyChanged)));
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(false)]
        [MergableProperty(false)]
        [Bindable(true)]
        public bool MaxSize
        {
            get
            {
                return (bool)GetValue(MaxSizeProperty);
            }

            set
            {
                SetValue(MaxSizeProperty, value);
            }
        }

        private static void MaxSize_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVTimer newSVTimer = dobj as SVTimer;
            if (newSVTimer != null)
            {
                newSVTimer.CalculateFontSize();
                newSVTimer.SetIndices();
                newSVTimer.CheckUpdateLayer();
            }
        }
        #endregion
        /// <summary>
        /// Tick countdown. Null means ticks are ignored; otherwise each Tick subtracts one, and
        /// when it reaches zero the display updates and the counter is reloaded from startTimer.
        /// </summary>
        private System.Int32? timer = null;
		/// <summary>
		/// Keeps its elapsed value across Stop and Start and is cleared only by Reset.
		/// </summary>
		private Stopwatch stopwatch = new Stopwatch();
		private bool _countdown = false;
		/// <summary>
		/// Time recorded by the last Split; zero means no freeze is pending.
		/// </summary>
		private TimeSpan lastSplit = TimeSpan.Zero;
		private TimeSpan startTimeTimeSpan = TimeSpan.Zero;
		private TimeSpan maxTimeTimeSpan = TimeSpan.Zero;
		private TimeSpan runningAdder = TimeSpan.Zero;
        private TimeSpan pauseTimeTimeSpan = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Reload value for timer, set by Start from the precision: 10 ticks for seconds or tenths,
        /// 1 tick for hundredths.
        /// </summary>
        int startTimer = 10;
		private TimeFormat timeFormat = TimeFormat.HH_MM_SS;
		/// <summary>
		/// Last values passed to ShowTime, kept so format and precision changes can redraw without
		/// a tick.
		/// </summary>
		private RunningState lastRunningState;
		private TimeSpan lastTime = TimeSpan.Zero;
		/// <summary>
		/// Created on the first GetProperty call and reused after that.
		/// </summary>
		private SVTimerProperty property;
		private Button startButton;
		private Button stopButton;
		private Button resetButton;
		private Button splitButton;

		/// <summary>
		/// True until the first SetIndices call, which sizes the control; later calls only move the
		/// text.
		/// </summary>
		private bool firstTime = true;
		/// <summary>
		/// Overwritten in the constructor from the application-wide TimePrecision resource.
		/// </summary>
		private TimePrecision timePrecision = TimePrecision.Decimals;

		private delegate void ShowTimeDelegate(TimeSpan time, RunningState runningState);

		#region Constructors/Initialization
		public SVTimer()
		{
            Title = ml.ml_string(377, "Timer");
			// Every SVTimer instance subscribes weakly to the same Globals.Instance.MMTimer, so
			// each one receives every tick and filters ticks through its own timer counter.
			ThreadedWeakEventManager.AddHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", new EventHandler<EventArgs>(mmTimer_Tick));
			// The resource must exist as a TimePrecisionItem, or this lookup fails.
			timePrecision = ((TimePrecisionItem)Application.Current.Resources["TimePrecision"]).TimePrecision;
			if (timePrecision == TimePrecision.Millliseconds)
				timePrecision = TimePrecision.Cents;
			SetDimension();
			ShowTime(TimeSpan.Zero, RunningState.Stopped);
		}

		/// <summary>
		/// Returns the underlying integer of the precision enum.
		/// </summary>
		public int GetTimePrecision()
		{
			return (int)timePrecision;
		}

		/// <summary>
		/// Example: with a start of 60 s and 12.5 s elapsed, a countdown gives 47.5 s and a
		/// count-up gives 72.5 s. A countdown can go below zero; CheckTime handles that case.
		/// </summary>
		private TimeSpan GetTimerTime()
		{
			if (_countdown)
				return startTimeTimeSpan - stopwatch.Elapsed;
			else
				return startTimeTimeSpan + stopwatch.Elapsed;
		}

		/// <summary>
		/// Returns true when the time has hit a limit and the final value is already shown, so
		/// callers must not display the time themselves. Counting up past a nonzero maxTimeTimeSpan
		/// also clears timer, so later ticks are ignored.
		/// </summary>
		private bool CheckTime(TimeSpan time)
		{
			if (!_countdown && maxTimeTimeSpan != TimeSpan.Zero && time > maxTimeTimeSpan)
			{
				StopMMTimer();
				ShowTime(maxTimeTimeSpan, RunningState.Stopped);
				return true;
			}
			else if (_countdown && time <= TimeSpan.Zero)
			{
				ShowTime(TimeSpan.Zero, RunningState.Stopped);
				return true;
			}
			return false;
		}
		private void StopMMTimer()
		{
			timer = null;
		}

		private bool disposed = false;
		/// <summary>
		/// Runs for every shared tick. It returns at once while the app is closing, before the
		/// control has a tree view item, after disposal, or while timer is null after Reset or a
		/// maximum stop.
		/// </summary>
		private void mmTimer_Tick(Object sender, EventArgs e)
		{  
            if (App.Closing || _treeViewItem == null || disposed)
				return;

            if (!timer.HasValue)
                return;

			// Example at tenths precision: Start sets timer to 10, so nine ticks pass without work
			// and the tenth reads the stopwatch and reloads the counter to 10.
			timer -= 1;
			if (timer == 0)
			{
				timer = startTimer;
				TimeSpan time = GetTimerTime();
				// The reading is moved 10 ms further in the direction of travel before it is
				// checked and shown.
				if (_countdown)
					time -= TimeSpan.FromMilliseconds(10);
				else
					time += TimeSpan.FromMilliseconds(10);

				// While a split is pending, updates are skipped until the time is at least
				// PauseTime seconds from the split value; the first tick past that clears the
				// split. Example: a split at 20.0 s with a 3 s pause keeps 20.0 on screen until
				// the time reaches 23.0 s.
				if (lastSplit != TimeSpan.Zero)
				{
					if (Math.Abs(time.TotalSeconds - lastSplit.TotalSeconds) < pauseTimeTimeSpan.TotalSeconds)
						return;
					else
						lastSplit = TimeSpan.Zero;
				}

				if (CheckTime(time))
					return;

				// Drops odd milliseconds after the int cast cuts off the fraction: 1235.7 ms
				// becomes 1235 and then 1234, while 1234 stays 1234.
				time = TimeSpan.FromMilliseconds(
					((int)time.TotalMilliseconds) - ((int)time.TotalMilliseconds) % 2
					);

				ShowTime(time, RunningState.Running);
			}
		}

		public void Start(Object sender, EventArgs e)
		{
			Start();
		}

		/// <summary>
		/// Starts or resumes the stopwatch and arms the tick counter. Calling it while already
		/// running leaves the stopwatch going and reloads the counter.
		/// </summary>
		private void Start()
		{
			stopwatch.Start();

			if (timePrecision == TimePrecision.Seconds || timePrecision == TimePrecision.Decimals)
				timer = startTimer = 10;
			else if (timePrecision == TimePrecision.Cents)
				timer = startTimer = 1;

			if (stopwatch.ElapsedMilliseconds % (startTimer * 10) < startTimer)
				runningAdder = TimeSpan.FromMilliseconds(startTimer);
			else
				runningAdder = TimeSpan.Zero;
		}

		public void Stop(Object sender, EventArgs e)
		{
			Stop();
		}

		/// <summary>
		/// Freezes the stopwatch and shows its time as stopped, unless CheckTime has already shown
		/// a limit value.
		/// </summary>
		private void Stop()
		{
			stopwatch.Stop();
			TimeSpan time = GetTimerTime();    
			if (CheckTime(time))
				return;

			ShowTime(time, RunningState.Stopped);
		}

		public void Split(Object sender, EventArgs e)
		{
			Split();
		}

		/// <summary>
		/// Shows the current time as stopped and records it in lastSplit, which makes the tick
		/// handler hold that display for PauseTime seconds while the stopwatch keeps running. With
		/// PauseTime zero, nothing is recorded or shown.
		/// </summary>
		private void Split()
		{
			TimeSpan time = GetTimerTime();
			if (CheckTime(time))
				return;
            if (pauseTimeTimeSpan != TimeSpan.Zero)
			{
				lastSplit = time;
				ShowTime(time, RunningState.Stopped);
			}
		}

		public void Reset(Object sender, EventArgs e)
		{
			Reset();
		}

		/// <summary>
		/// Clears timer first so ticks stop updating, then zeroes the stopwatch and shows the start
		/// value; a later Start counts from there.
		/// </summary>
		private void Reset()
		{
			StopMMTimer();
			stopwatch.Reset();
			ShowTime(startTimeTimeSpan, RunningState.Stopped);
		}

		/// <summary>
		/// Stores the value before marshalling, so redraws after a format change use it. The text
		/// is then formatted synchronously on the control's dispatcher thread, which lets the tick
		/// handler call this from its own thread.
		/// </summary>
		private void ShowTime(TimeSpan time, RunningState runningState)
		{
            lastTime = time;
            lastRunningState = runningState;
            if (Dispatcher.Thread.IsAlive)
            {
                Dispatcher.Invoke(
                new Action(
                () =>
                {
                    // A running update that arrives after Reset or a limit stop has cleared timer
                    // is dropped, so it cannot overwrite the stopped value.
                    if (runningState == RunningState.Running && timer == null)
                        return;
                    this.Text = DisplayTime(time, runningState, false);
                }
                )
                );
            }
        }
        #endregion

        /// <summary>
        /// Builds GlyphWidths with one entry per character of the formatted time, using the width
        /// of "0" (sep) for digit positions and of "." (point) for separators, and sums them into
        /// fixWidth. Example: sep 10 and point 4 in HH_MM_SS with Cents give 6*10 + 2*4 + 2*10 + 4
        /// = 92.
        /// </summary>
        protected override void SetIndices()
        {
            var glyphWidths = skFont.GetGlyphWidths("0.", null);
            float sep = glyphWidths[0];
            float point = glyphWidths[1];
            GlyphWidths.Clear();
            double fixWidth;
            // Clock and HH_MM_SS are measured as eight characters in the pattern digit, digit,
            // separator, three times minus the last separator; other formats as five.
            if (this.timeFormat == TimeFormat.Clock || this.timeFormat == TimeFormat.HH_MM_SS)
            {
                GlyphWidths.Add(sep);
                GlyphWidths.Add(sep);
                GlyphWidths.Add(point);
                GlyphWidths.Add(sep);
                GlyphWidths.Add(sep);
                GlyphWidths.Add(point);
                GlyphWidths.Add(sep);
                GlyphWidths.Add(sep);
                fixWidth = sep * 6 + point * 2;
            }
            else
            {
                GlyphWidths.Add(sep);
                GlyphWidths.Add(sep);
                GlyphWidths.Add(point);
                GlyphWidths.Add(sep);
                GlyphWidths.Add(sep);
                fixWidth = sep * 4 + point * 1;
            }

            // The fraction adds its separator plus one digit for tenths or two for hundredths.
            if (timePrecision == TimePrecision.Decimals)
            {
                GlyphWidths.Add(point);
                GlyphWidths.Add(sep);
                fixWidth += point + sep;
            }
            else if (timePrecision == TimePrecision.Cents)
            {
                GlyphWidths.Add(point);
                GlyphWidths.Add(sep);
                GlyphWidths.Add(sep);
                fixWidth += sep * 2 + point;
            }
            else if (timePrecision == TimePrecision.Millliseconds)
            {
                GlyphWidths.Add(point);
                GlyphWidths.Add(sep);
                GlyphWidths.Add(sep);
                GlyphWidths.Add(sep);
                fixWidth += sep * 3 + point;
            }

            // Initialize to fix width max.
            if (firstTime)
                Width = fixWidth;
            else
                textX = (Width - fixWidth) - TextMargin.Right;
            firstTime = false;
        }

        /// <summary>
        /// Only timeFormat and timePrecision shape the text; runningState does not appear in it.
        /// With reset true, Clock falls through to the HH:MM:SS branch.
        /// </summary>
        public string DisplayTime(TimeSpan time, RunningState runningState, bool reset)
        {
            string ret;
            // Clock replaces leading zero fields with three spaces so the length stays fixed: 0 h
            // 5 min 7 s gives four spaces then 5:07.
            if (timeFormat == TimeFormat.Clock && !reset)
            {
                ret =
                    (time.Hours != 0
                        ? string.Format("{0,2}:", time.Hours)
                        : "   ")
                    +
                    (time.Hours != 0
                        ? string.Format("{0:00}:", Math.Abs(time.Minutes))
                        : time.Minutes != 0
                        ? string.Format("{0,2}:", time.Minutes)
                        : "   ")
                    +
                    (time.Hours != 0 || time.Minutes != 0
                        ? string.Format("{0:00}", Math.Abs(time.Seconds))
                        : string.Format("{0,2}", time.Seconds));
            }
            else if (timeFormat == TimeFormat.MM_SS)
            {
                // Hours are passed but the format skips index 0, so 1 h 2 min 3 s shows as 02:03.
                ret = string.Format("{1:00}:{2:00}",
                        time.Hours,
                        time.Minutes,
                        time.Seconds);
            }
            else if (timeFormat == TimeFormat.M_SS)
            {
                // Minutes are padded to two characters with a space instead of a zero, so 5 min 7
                // s gives a space followed by 5:07.
                ret = string.Format("{1,2:0}:{2:00}",
                        time.Hours,
                        time.Minutes,
                        time.Seconds);
            }
            else
            {
                ret = string.Format("{0:00}:{1:00}:{2:00}",
                        time.Hours,
                        time.Minutes,
                        time.Seconds);
            }

            string retTime;
            // The fraction comes from the millisecond component: 1234 ms gives .2 for tenths and
            // .23 for hundredths, and Math.Abs keeps a minus sign out of the fraction.
            if (timePrecision == TimePrecision.Decimals)
                retTime = ret + "." + string.Format("{0:0}", Math.Abs(time.Milliseconds) / 100);
            else if (timePrecision == TimePrecision.Cents)
                retTime = ret + "." + string.Format("{0:00}", Math.Abs(time.Milliseconds) / 10);
            else
                retTime = ret;
            return retTime;
        }

        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            // The item template must be defined in application resources; FindResource throws if
            // it is missing.
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVTimerItemTemplate");
        }

        /// <summary>
        /// Creates the SVTimerProperty wrapper on the first request and returns the same one until
        /// Dispose clears it.
        /// </summary>
        public override object GetProperty() 
        {
			if (property == null)
				property = new SVTimerProperty(this);
			return property;
		}

        /// <summary>
        /// Does nothing for a null presenter. Otherwise it runs the base wiring, finds the four
        /// buttons by name in the presenter's visual tree, and attaches their Click events weakly
        /// to the command methods.
        /// </summary>
        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
			if (contentPresenter == null)
				return;

            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);

            startButton = GenericFunctions.FindVisualChild<Button>(contentPresenter, "StartButton");
            stopButton = GenericFunctions.FindVisualChild<Button>(contentPresenter, "StopButton");
            resetButton = GenericFunctions.FindVisualChild<Button>(contentPresenter, "ResetButton");
            splitButton = GenericFunctions.FindVisualChild<Button>(contentPresenter, "SplitButton");

            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, startButton, "Click", new EventHandler<EventArgs>(Start));
            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, stopButton, "Click", new EventHandler<EventArgs>(Stop));
            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, resetButton, "Click", new EventHandler<EventArgs>(Reset));
            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, splitButton, "Click", new EventHandler<EventArgs>(Split));
        }

        /// <summary>
        /// Shows the start value as stopped before the base reset; the stopwatch and tick counter
        /// are left unchanged.
        /// </summary>
        public override void ResetControl(Visual containerVisual, bool updateText, bool isPlayWindow, bool fromFile)
		{
            ShowTime(startTimeTimeSpan, RunningState.Stopped);
			base.ResetControl(containerVisual, updateText, isPlayWindow, fromFile);
		}

		/// <summary>
		/// Appends the four timer commands after the base commands.
		/// </summary>
		public override void GetCommands(List<CommandIndex> commands)
		{
			base.GetCommands(commands);
			commands.Add(CommandIndex.SVTimer_Start);
			commands.Add(CommandIndex.SVTimer_Stop);
			commands.Add(CommandIndex.SVTimer_Reset);
			commands.Add(CommandIndex.SVTimer_Split);
		}

		/// <summary>
		/// The base class gets the first chance, and a command it handles returns true. Otherwise
		/// the four timer commands run without using value, and any other command returns false.
		/// </summary>
		public override bool ExecuteCommand(CommandIndex command, String value)
		{
			if (!base.ExecuteCommand(command,value))
			{
				if (command == CommandIndex.SVTimer_Start)
				{
					Start();
					return true;
				}
				else if (command == CommandIndex.SVTimer_Stop)
				{
					Stop();
					return true;
				}
				else if (command == CommandIndex.SVTimer_Reset)
				{
					Reset();
					return true;
				}
				else if (command == CommandIndex.SVTimer_Split)
				{
					Split();
					return true;
				}
			}
			else
				return true;
			return false;
		}

        /// <summary>
        /// Does nothing while a transition is in progress. Otherwise the font size is recalculated
        /// before SetIndices, which measures glyphs with skFont.
        /// </summary>
        protected override void SetDimension()
        {
            if (!inTransition)
            {
                CalculateFontSize();
                SetIndices();
            }
        }

		/// <summary>
		/// Runs only once. The disposed flag and the cleared timer make any further tick return
		/// early, and the thread then waits 50 ms before the tick handler is removed.
		/// </summary>
		public override void Dispose()
		{
            if (disposed)
                return;

            disposed = true;
            timer = null;
            Thread.Sleep(50);
            ThreadedWeakEventManager.RemoveHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", new EventHandler<EventArgs>(mmTimer_Tick));

            if (_treeViewItem != null)
			{
				// Button handlers are removed asynchronously on the tree view item's dispatcher,
				// so the button fields may still be set when Dispose returns.
				_treeViewItem.Dispatcher.BeginInvoke(new Action(() => 
					{
						ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, startButton, "Click", new EventHandler<EventArgs>(Start));
						ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, stopButton, "Click", new EventHandler<EventArgs>(Stop));
						ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, resetButton, "Click", new EventHandler<EventArgs>(Reset));
						ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, splitButton, "Click", new EventHandler<EventArgs>(Split));
						startButton = null;
						stopButton = null;
						resetButton = null;
						splitButton = null;
					}
				));
            }
			// The stopwatch is dropped only after the tick guards are in place; the property
			// wrapper is disposed and released before base disposal.
			stopwatch = null;
			if (property != null)
				property.Dispose();
			property = null;
			base.Dispose();
		}
    }

	/// <summary>
	/// Exposes the timer's text and settings by reading and writing the control's own properties,
	/// so every change goes through the same dependency property callbacks.
	/// </summary>
	public class SVTimerProperty : SVProperty
	{
		private SVTimer _SVTimer;
        public SVTimerProperty(SVTimer SVTimer)
            : base(SVTimer)
		{
			_SVTimer = SVTimer;
		}

		public override void Dispose()
		{
			// Drops the control reference; every accessor below dereferences it, so none may be
			// used after Dispose.
			_SVTimer = null;
			base.Dispose();
		}

		public String Text
		{
			get { return _SVTimer.Text; }
			set { _SVTimer.Text = value; }
		}

		public int StartTime
		{
			get{ return _SVTimer.StartTime;}
			set{ _SVTimer.StartTime = value;}
		}

		public int MaxTime
		{
			get{ return _SVTimer.MaxTime;}
			set{ _SVTimer.MaxTime = value;}
		}

        public int PauseTime
        {
            get { return _SVTimer.PauseTime; }
            set { _SVTimer.PauseTime = value; }
        }

        public TimeFormat TimeFormat
        {
            get { return _SVTimer.TimeFormat; }
            set { _SVTimer.TimeFormat = value; }
        }

        public TimePrecision TimePrecision
        {
            get { return _SVTimer.TimePrecision; }
            set { _SVTimer.TimePrecision = value; }
        }

        public bool Countdown
        {
            get { return _SVTimer.Countdown; }
            set { _SVTimer.Countdown = value; }
        }

        public bool MaxSize
        {
            get { return _SVTimer.MaxSize; }
            set { _SVTimer.MaxSize = value; }
        }
    }
}
