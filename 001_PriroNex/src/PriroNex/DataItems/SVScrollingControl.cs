/*
 * Scrolls a control's content horizontally as a ticker, using a WPF storyboard with a single
 * DoubleAnimation whose speed comes from ScrollingRate and whose direction comes from Direction.
 * UpdateAnimationDetails measures the content, places it at its start position and sets the
 * animation's From, To and Duration. StartScrolling, PauseScrolling, ResumeScrolling and
 * StopScrolling then drive the storyboard, and IsScrollingStarted and IsScrollingPaused record its
 * state. The content width is either the measured text width or, for SVListBase, the span of its
 * item canvas. In a play window rendering to EmulatorTestRendering or DeckLink output, each active
 * storyboard clock is paused and kept in the shared, locked App.ListClockGroup, and it is removed
 * again when it stops, completes, is replaced or is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using PriroNex.BaseClass;
using SkiaSharp;
using System.Threading;
using SkiaSharp.Views.WPF;

namespace PriroNex
{
    /// <summary>
    /// Base for scrolling elements. Changes to rate, direction or size, the start and stop buttons,
    /// and the command interface all go through UpdateAnimationDetails and the storyboard it
    /// configures.
    /// </summary>
    public class SVScrollingControl : SVUserControl
    {
        /// <summary>
        /// scrolling rate in pixel per second
        /// </summary>
        public static DependencyProperty ScrollingRateProperty = DependencyProperty.Register("ScrollingRate",
           typeof(double),
           typeof(SVScrollingControl),
           new FrameworkPropertyMetadata(0.0, ScrollingRate_PropertyChanged));
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(0.0)]
        [MergableProperty(false)]
        [Bindable(true)]
        public double ScrollingRate
        {
            get { return (double)GetValue(ScrollingRateProperty); }
            set { SetValue(ScrollingRateProperty, value); }
        }
        /// <summary>
        /// Pushes the new rate into the animation. For SVText instances that have template buttons,
        /// it also shows or hides the start and stop buttons on the buttons' own dispatcher: a rate
        /// of zero hides both. It then caches the result in startScrollingVisible so GetCommands
        /// can read it without touching the buttons.
        /// </summary>
        private static void ScrollingRate_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (dobj is SVScrollingControl svsc)
            {
                double scrollingRate = (double)e.NewValue;
                svsc.SetScrollingRate(scrollingRate);
                if (svsc is SVText svt && svsc.buttonStartScrolling != null)
                {
                    svsc.buttonStartScrolling.Dispatcher.BeginInvoke(() =>
                    {
                        // Checked again inside the queued action because Dispose may have cleared
                        // the buttons before this runs.
                        if (svsc.buttonStartScrolling != null)
                        {
                            if (scrollingRate == 0)
                            {
                                svsc.buttonStartScrolling.Visibility = Visibility.Hidden;
                                svsc.buttonStopScrolling.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                svsc.buttonStartScrolling.Visibility = Visibility.Visible;
                                svsc.buttonStopScrolling.Visibility = Visibility.Visible;
                            }
                            svsc.startScrollingVisible = svsc.buttonStartScrolling.Visibility == Visibility.Visible;
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Returns early while firstTimeSetEvents is set. A running scroll goes through
        /// StartScrolling, which, once started, only recalculates details; an SVListBase that is
        /// still building its controls is deferred there. A stopped scroll just repositions and
        /// recalculates.
        /// </summary>
        public virtual void SetScrollingRate(double scrollingRate)
        {
            if (firstTimeSetEvents) return;
            if (IsScrollingStarted)
                StartScrolling();
            else
                UpdateAnimationDetails(scrollingRate);
        }
        /// <summary>
        /// Created lazily by SetAnimation and cleared in Dispose. Every start, pause, resume, seek
        /// and stop uses this control as the containing object, so they all address the same clock.
        /// </summary>
        private Storyboard tickerStoryboard = null;

        /// <summary>
        /// if false will scroll once, if true will cycle scrolling
        /// </summary>
        public static DependencyProperty ScrollingContinuousProperty = DependencyProperty.Register("ScrollingContinuous",
           typeof(bool),
           typeof(SVScrollingControl),
           new FrameworkPropertyMetadata(true, ScrollingContinuous_PropertyChanged));
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(true)]
        [MergableProperty(false)]
        [Bindable(true)]
        public bool ScrollingContinuous
        {
            get { return (bool)GetValue(ScrollingContinuousProperty); }
            set { SetValue(ScrollingContinuousProperty, value); }
        }
        /// <summary>
        /// Only updates a storyboard that already exists. SetAnimation applies the same rule when
        /// the storyboard is created or retargeted. The change affects the next Begin, or the new
        /// clock created when UpdateAnimationDetails restarts a running scroll.
        /// </summary>
        private static void ScrollingContinuous_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (dobj is SVScrollingControl svsc && svsc.tickerStoryboard != null)
            {
                if ((bool)e.NewValue)
                    svsc.tickerStoryboard.RepeatBehavior = RepeatBehavior.Forever;
                else
                    svsc.tickerStoryboard.RepeatBehavior = new RepeatBehavior(1.0);
            }
        }
        /// <summary>
        /// EndAnimation is subscribed through the weak event manager and stops the scroll. Loaded
        /// sizes the control and then builds the animation.
        /// </summary>
        public SVScrollingControl()
        {
            ThreadedWeakEventManager.AddHandler<SVScrollingControl, EventArgs>(this, this, "EndAnimation", SVListBase_EndAnimation);
            Loaded += SVScrollingControl_Loaded;
        }
        private void SVScrollingControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetDimension();
            SetAnimation();
        }
        /// <summary>
        /// The element argument is not used; this only rebuilds or retargets the animation.
        /// </summary>
        public void SetScrollingControl(FrameworkElement fwElement)
        {
            SetAnimation();
        }
        /// <summary>
        /// Does nothing until HasObjects is true. On first use it builds the storyboard, hooks its
        /// three clock events and adds the one DoubleAnimation. On every call it re-chooses the
        /// target. An SVListBase outside the special play-window output animates Canvas.Left of the
        /// first VirtualCanvas child, and only when such a child exists. Every other case animates
        /// this control's XScrollProperty.
        /// </summary>
        private void SetAnimation()
        {
            if (!HasObjects) return;
            if (tickerStoryboard == null)
            {
                tickerStoryboard = new Storyboard();
                tickerStoryboard.Name = "Scrolling";
                tickerStoryboard.Completed += Storyboard_Completed;
                tickerStoryboard.CurrentStateInvalidated += Storyboard_CurrentStateInvalidated;
                tickerStoryboard.RemoveRequested += Storyboard_RemoveRequested;
                tickerAnimation = new DoubleAnimation();
                tickerStoryboard.Children.Add(tickerAnimation);
            }
            if (this is SVListBase svlb)
            {
                if (!_isPlayWindow || App.OutputTypeGT == OutputType.None ||
                    (App.OutputTypeGT != OutputType.EmulatorTestRendering && App.OutputTypeGT != OutputType.DeckLink))
                {
                    var vcDesktop = Objects as VirtualCanvas;
                    if (vcDesktop.Children.Count > 0)
                    {
                        Storyboard.SetTarget(tickerAnimation, vcDesktop.Children[0]);
                        Storyboard.SetTargetProperty(tickerAnimation, new PropertyPath(Canvas.LeftProperty));
                    }
                }
                else
                {
                    Storyboard.SetTarget(tickerAnimation, this);
                    Storyboard.SetTargetProperty(tickerAnimation, new PropertyPath(SVBaseControl.XScrollProperty));
                }
            }
            else
            {
                Storyboard.SetTarget(tickerAnimation, this);
                Storyboard.SetTargetProperty(tickerAnimation, new PropertyPath(SVBaseControl.XScrollProperty));
            }
            if (ScrollingContinuous) tickerStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            else tickerStoryboard.RepeatBehavior = new RepeatBehavior(1.0);
        }
        /// <summary>
        /// Most recent clock seen in the storyboard events. In the play-window output modes, this
        /// is the entry to take out of App.ListClockGroup.
        /// </summary>
        private ClockGroup clockGroup = null;
        /// <summary>
        /// Runs whenever the storyboard clock changes state. When scrolling is not started in a
        /// play window, the clock is taken out of the shared list and rewound to zero. When
        /// scrolling is started and the clock is active at progress 0 or has no predecessor, the
        /// clock is paused and swapped into the list in place of the previous one. CheckUpdateLayer
        /// runs for every ClockGroup sender, whatever the output mode.
        /// </summary>
        private void Storyboard_CurrentStateInvalidated(object sender, EventArgs e)
        {
            if (sender is ClockGroup)
            {
                var clockGroupBefore = clockGroup;
                clockGroup = sender as ClockGroup;
                if (App.OutputTypeGT != OutputType.None && (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink))
                {
                    if (!IsScrollingStarted)
                    {
                        if (_isPlayWindow)
                        {
                            lock (App.ListClockGroup)
                            {
                                if (App.ListClockGroup.Contains(clockGroup))
                                {
                                    App.ListClockGroup.Remove(clockGroup);
                                    clockGroup.Controller.SeekAlignedToLastTick(TimeSpan.Zero,TimeSeekOrigin.BeginTime);
                                }
                            }
                            clockGroup = null;
                        }
                    }
                    else
                    {
                        if (App.OutputTypeGT != OutputType.None && (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink))
                        {
                            if (clockGroup.CurrentState == ClockState.Active)
                            {
                                // The predecessor is read before clockGroup is overwritten, so the
                                // old clock can be removed in the same locked step that adds the
                                // new one.
                                if (clockGroup.CurrentProgress == 0 || clockGroupBefore == null) // that's the situation where we change the text so remove the old clockGroup from the list of clockgroup and add the new created one. 
                                {
                                    if (_isPlayWindow)
                                    {
                                        clockGroup.Controller.Pause();
                                        lock (App.ListClockGroup)
                                        {
                                            if (clockGroupBefore != null)
                                                App.ListClockGroup.Remove(clockGroupBefore);
                                            App.ListClockGroup.Add(clockGroup);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                CheckUpdateLayer();
            }
        }
        /// <summary>
        /// Treats the run as finished only at progress 1.0. A storyboard with
        /// RepeatBehavior.Forever never completes, so this path is reached only with
        /// ScrollingContinuous false. It clears inTransition, drops the clock from the shared list
        /// and marks scrolling as not started, so the next StartScrolling begins a fresh run.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            if (sender is ClockGroup)
            {
                clockGroup = sender as ClockGroup;
                if (clockGroup.CurrentProgress == 1.0)
                {
                    inTransition = false;
                    if (App.OutputTypeGT != OutputType.None && (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink))
                    {
                        if (_isPlayWindow)
                        {
                            lock (App.ListClockGroup)
                            {
                                App.ListClockGroup.Remove(clockGroup);
                            }
                            clockGroup = null;
                        }
                    }
                    IsScrollingStarted = false;
                }
            }
        }
        /// <summary>
        /// When WPF asks for the storyboard's clock to be removed, the clock is also taken out of
        /// App.ListClockGroup in the play-window output modes, so the list holds no removed clocks.
        /// </summary>
        private void Storyboard_RemoveRequested(object sender, EventArgs e)
        {
            if (sender is ClockGroup)
            {
                clockGroup = sender as ClockGroup;
                if (App.OutputTypeGT != OutputType.None && (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink))
                {
                    if (_isPlayWindow)
                    {
                        lock (App.ListClockGroup)
                        {
                            App.ListClockGroup.Remove(clockGroup);
                        }
                        clockGroup = null;
                    }
                }
            }
        }

        /// <summary>
        /// Event-handler form used by the start button and by the delayed retry below. It always
        /// marshals onto this control's dispatcher, because Task continuations and threaded weak
        /// events may arrive on other threads.
        /// </summary>
        public virtual void StartScrolling(Object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                StartScrolling();
            });
        }
        /// <summary>
        /// For an SVListBase still inside inSetShowPageControls or inSetShowControls, it retries
        /// every 100 ms until both flags clear. A stopped scroll begins only if
        /// UpdateAnimationDetails reports a usable animation. A scroll that is already running, or
        /// has no storyboard yet, only gets its details recalculated.
        /// </summary>
        public virtual void StartScrolling()
        {
            if (this is SVListBase svlb)
            {
                if (svlb.inSetShowPageControls || svlb.inSetShowControls)
                {
                    Task.Delay(100).ContinueWith(t => { StartScrolling(this, new EventArgs()); });
                    return;
                }
            }
            if (tickerStoryboard != null && !IsScrollingStarted)
            {
                if (UpdateAnimationDetails(ScrollingRate))
                {
                    // Begin with isControllable true is required so that the later Pause, Resume,
                    // Seek and Stop calls on this same object can control the clock.
                    tickerStoryboard.Begin(this, true);
                    IsScrollingStarted = true;
                }
            }
            else UpdateAnimationDetails(ScrollingRate);
        }
        /// <summary>
        /// pause the scrolling
        /// </summary>
        public void PauseScrolling()
        {
            // Pauses only a running, unpaused scroll, so repeated calls are harmless.
            // IsScrollingStarted stays true while paused.
            if (IsScrollingStarted && !IsScrollingPaused && tickerStoryboard != null)
            {
                tickerStoryboard.Pause(this);
                IsScrollingPaused = true;
            }
        }
        /// <summary>
        /// resume the scrolling if paused
        /// </summary>
        public void ResumeScrolling()
        {
            // Resumes only when a pause was recorded by PauseScrolling.
            if (IsScrollingPaused && tickerStoryboard != null)
            {
                tickerStoryboard.Resume(this);
                IsScrollingPaused = false;
            }
        }

        /// <summary>
        /// Button and event form of StopScrolling; it defers the work to the control's dispatcher.
        /// </summary>
        public virtual void StopScrolling(Object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                StopScrolling();
            });
        }

        /// <summary>
        /// Seeks to the beginning before stopping so the target property returns to the animation's
        /// start value. Without a storyboard, or when not started, nothing happens.
        /// </summary>
        public void StopScrolling()
        {
            if (tickerStoryboard != null && IsScrollingStarted)
            {
                tickerStoryboard.SeekAlignedToLastTick(this, TimeSpan.Zero, TimeSeekOrigin.BeginTime);
                tickerStoryboard.Stop(this);
                IsScrollingStarted = false;
            }
        }
        public bool IsScrollingStarted { get; private set; }
        public bool IsScrollingPaused { get; private set; }
        /// <summary>
        /// Direction picks the From/To pair and the start position in UpdateAnimationDetails. Only
        /// East and West are handled there; any other value leaves the position and endpoints
        /// unchanged.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
        DependencyProperty.Register
        (
            "Direction",
            typeof(TickerDirection),
            typeof(SVScrollingControl),
            new FrameworkPropertyMetadata(TickerDirection.West, Direction_PropertyChanged)
        );
        public TickerDirection Direction
        {
            get { return (TickerDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }
        /// <summary>
        /// Changing direction stops the scroll. The new endpoints are applied on the next start or
        /// recalculation.
        /// </summary>
        private static void Direction_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (dobj is SVScrollingControl svsc)
            {
                svsc.StopScrolling();
            }
        }
        /// <summary>
        /// Registered in SetEvents. A resize changes the width used for the endpoints, so the
        /// animation is recalculated. When running, this goes through StartScrolling, which
        /// restarts the clock at its current time.
        /// </summary>
        private void Content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsScrollingStarted)
                StartScrolling();
            else
                UpdateAnimationDetails(ScrollingRate);
        }
        private DoubleAnimation tickerAnimation = null;
        /// <summary>
        /// Public entry point to recalculate positions and timing with the current ScrollingRate.
        /// </summary>
        public void UpdateHorizontalAnimationDetails()
        {
            UpdateAnimationDetails(ScrollingRate);
        }
        /// <summary>
        /// Returns true only when HasObjects holds, a storyboard exists, ScrollingRate is non-zero
        /// and the adjusted rate is non-zero. It measures the content into horizontalDimension,
        /// places the content at its start position if not started, then sets From, To and
        /// Duration. If already running, it re-creates the clock at the same elapsed time.
        /// borderDimension is the control's Width and is the right edge the scroll enters from or
        /// leaves through.
        /// </summary>
        private bool UpdateAnimationDetails(double scrollingRate)
        {
            double horizontalDimension;
            double borderDimension = (double)GetValue(WidthProperty);
            if (!HasObjects) return false;
            var vcDesktop = Objects as VirtualCanvas;
            if (this is SVListBase svlb)
            {
                // Only the first CurrentItemCount children of the inner canvas are measured. If
                // the count is zero or larger than the canvas holds, the width is 0.
                int maxItemCount = svlb.CurrentItemCount;
                if (vcDesktop.Children.Count > 0 && maxItemCount != 0)
                {
                    if (vcDesktop.Children[0] is Canvas cnv)
                    {
                        if (maxItemCount != 0 && maxItemCount <= cnv.Children.Count)
                        {
                            if (
                                !_isPlayWindow || App.OutputTypeGT == OutputType.None ||
                                (App.OutputTypeGT != OutputType.EmulatorTestRendering && App.OutputTypeGT != OutputType.DeckLink)
                               )
                            {
                                SVUserControl first = cnv.Children[0] as SVUserControl;
                                var firstPoint = first.TranslatePoint(new Point(0, 0), cnv);
                                SVUserControl last = cnv.Children[maxItemCount - 1] as SVUserControl;
                                var lastPoint = last.TranslatePoint(new Point(0, 0), cnv);
                                // Before the start, width is either panel width plus margin times
                                // the count, or the first-to-last offset plus the last item's
                                // width. For example, first at X 0 and last at X 300 with Width
                                // 120 gives 420.
                                if (!IsScrollingStarted)
                                {
                                    if (last is SVPanel pnl)
                                    {
                                        horizontalDimension = (svlb.PanelWidth(pnl) + svlb.MarginElement) * maxItemCount;
                                    }
                                    else
                                    {
                                        horizontalDimension = lastPoint.X - firstPoint.X;
                                        if (horizontalDimension < 0) horizontalDimension = -horizontalDimension;
                                        horizontalDimension += (double)cnv.Children[maxItemCount - 1].GetValue(WidthProperty);
                                    }
                                }
                                else
                                    horizontalDimension = lastPoint.X + (Direction == TickerDirection.East ? 0 : (double)cnv.Children[maxItemCount - 1].GetValue(WidthProperty));
                            }
                            else
                            {
                                var lastPoint = (cnv.Children[maxItemCount - 1] as SVUserControl).TranslatePoint(new Point(0, 0), cnv);
                                horizontalDimension = lastPoint.X + (Direction == TickerDirection.East ? 0 : (double)cnv.Children[maxItemCount - 1].GetValue(WidthProperty));
                            }
                        }
                        else
                            horizontalDimension = 0;
                    }
                    else
                        horizontalDimension = 0;
                }
                else
                    horizontalDimension = 0;
            }
            else
                horizontalDimension = skFont.MeasureText(Text);
            // Start positions are applied only when not running; a running scroll keeps its place
            // and only its timing changes. With a rate of zero, the content is reset to position
            // 0.
            if (!IsScrollingStarted)
            {
                if (scrollingRate != 0)
                {
                    if (this is SVListBase)
                    {
                        if (!_isPlayWindow || App.OutputTypeGT == OutputType.None ||
                            (App.OutputTypeGT != OutputType.EmulatorTestRendering && App.OutputTypeGT != OutputType.DeckLink))
                        {
                            if (vcDesktop.Children.Count > 0)
                            {
                                switch (Direction)
                                {
                                    case TickerDirection.East:
                                        vcDesktop.Children[0].SetValue(Canvas.LeftProperty, 0.0);
                                        break;
                                    case TickerDirection.West:
                                        // West in desktop mode puts the item canvas past the right
                                        // edge: Width + 50 + content width. For example, 1920 + 50
                                        // + 420 = 2390.
                                        vcDesktop.Children[0].SetValue(Canvas.LeftProperty, borderDimension + 50 + horizontalDimension);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            switch (Direction)
                            {
                                case TickerDirection.East:
                                    SetValue(XScrollProperty, 0.0);
                                    break;
                                case TickerDirection.West:
                                    SetValue(XScrollProperty, borderDimension + 50);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        switch (Direction)
                        {
                            case TickerDirection.East:
                                // Here the control is never an SVListBase, so East starts with the
                                // text fully off the left edge at minus its width.
                                SetValue(XScrollProperty, this is SVListBase ? 0.0 : -horizontalDimension);
                                break;
                            case TickerDirection.West:
                                SetValue(XScrollProperty, borderDimension + 50);
                                break;
                        }
                    }
                }
                else
                {
                    if (this is SVListBase)
                    {
                        if (!_isPlayWindow || App.OutputTypeGT == OutputType.None ||
                            (App.OutputTypeGT != OutputType.EmulatorTestRendering && App.OutputTypeGT != OutputType.DeckLink))
                        {
                            if (vcDesktop.Children.Count > 0)
                            {
                                vcDesktop.Children[0].SetValue(Canvas.LeftProperty, 0.0);
                            }
                        }
                        else
                        {
                            SetValue(XScrollProperty, 0.0);
                        }
                    }
                    else
                    {
                        SetValue(XScrollProperty, 0.0);
                    }
                }
            }

            // Note that this tests the ScrollingRate property, not the parameter. A zero property
            // value skips the animation and returns false even if a non-zero rate was passed in.
            if (tickerStoryboard != null && ScrollingRate != 0)
            {
                SetAnimation();
                // Snaps the rate to a whole multiple of the rounded App.Frequency, with one
                // multiple as the minimum. With Frequency 50: rate 120 gives Round(2.4)=2, so 100;
                // rate 20 gives Round(0.4)=0, so 50; rate 125 gives Round(2.5), which is 2 under
                // banker's rounding, so 100.
                if (App.Frequency != 0)
                {
                    double X = Math.Round(App.Frequency);
                    if (Math.Round(scrollingRate / X) == 0)
                        scrollingRate = X;
                    else
                        scrollingRate = Math.Round(scrollingRate / X) * X;
                }
                if (tickerAnimation != null && scrollingRate != 0)
                {

                    if (this is SVListBase)
                    {
                        if (!_isPlayWindow || App.OutputTypeGT == OutputType.None ||
                            (App.OutputTypeGT != OutputType.EmulatorTestRendering && App.OutputTypeGT != OutputType.DeckLink))
                        {
                            switch (Direction)
                            {
                                case TickerDirection.East:
                                    tickerAnimation.From = 0.0;
                                    tickerAnimation.To = borderDimension + 50 + horizontalDimension;
                                    break;
                                case TickerDirection.West:
                                    tickerAnimation.From = borderDimension + 50;
                                    tickerAnimation.To = -horizontalDimension;
                                    break;
                            }
                        }
                        else
                        {
                            switch (Direction)
                            {
                                case TickerDirection.East:
                                    tickerAnimation.From = 0;
                                    tickerAnimation.To = borderDimension - horizontalDimension + 50;
                                    break;
                                case TickerDirection.West:
                                    tickerAnimation.From = borderDimension + 50;
                                    tickerAnimation.To = -horizontalDimension;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        switch (Direction)
                        {
                            case TickerDirection.East:
                                if (this is SVListBase)
                                {
                                    tickerAnimation.From = 0;
                                    tickerAnimation.To = borderDimension - horizontalDimension + 50;
                                }
                                else
                                {
                                    tickerAnimation.From = -horizontalDimension;
                                    tickerAnimation.To = borderDimension + 50;
                                }
                                break;
                            case TickerDirection.West:
                                tickerAnimation.From = borderDimension + 50;
                                tickerAnimation.To = -horizontalDimension;
                                break;
                        }
                    }
                    // Duration is the travel distance divided by the adjusted rate. West text with
                    // Width 1920 and width 1000 runs from 1970 to -1000, which is 2970 px; at 100
                    // px/s that takes 29.7 s.
                    TimeSpan scrollingDuration = TimeSpan.FromSeconds(Math.Abs(tickerAnimation.To.Value - tickerAnimation.From.Value) / scrollingRate);
                    tickerAnimation.Duration = new Duration(scrollingDuration);
                    // Changing Duration has no effect on a clock that already exists. So the
                    // running storyboard is paused, its elapsed time is read, the old clock is
                    // dropped from the shared list, and the storyboard is begun again and seeked
                    // to that time. This new clock then reaches
                    // Storyboard_CurrentStateInvalidated. If no time is available, the scroll
                    // simply resumes.
                    if (IsScrollingStarted)
                    {
                        tickerStoryboard.Pause(this);
                        var currentTime = tickerStoryboard.GetCurrentTime(this);
                        if (currentTime != null)
                        {
                            if (App.OutputTypeGT != OutputType.None && (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink))
                            {
                                if (_isPlayWindow)
                                {
                                    lock (App.ListClockGroup)
                                    {
                                        if (clockGroup != null && App.ListClockGroup.Contains(clockGroup))
                                        {
                                            App.ListClockGroup.Remove(clockGroup);
                                        }
                                    }
                                }
                            }
                            clockGroup = null;
                            tickerStoryboard.Stop(this);
                            tickerStoryboard.Begin(this, true);
                            tickerStoryboard.SeekAlignedToLastTick(this, (TimeSpan)currentTime,System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);
                        }
                        else
                            tickerStoryboard.Resume(this);
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Handler for the EndAnimation event registered in the constructor. It stops the scroll on
        /// the control's dispatcher.
        /// </summary>
        private void SVListBase_EndAnimation(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                StopScrolling();
            });
        }
        public override System.Windows.HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            // FindResource throws if the template key is not present in the application resources.
            return (System.Windows.HierarchicalDataTemplate)System.Windows.Application.Current.FindResource("SVScrollingControlItemTemplate");
        }
        private SVScrollingControlProperty property;
        /// <summary>
        /// Creates the property wrapper once and reuses it until Dispose releases it.
        /// </summary>
        public override object GetProperty()
        {
            if (property == null) property = new SVScrollingControlProperty(this);
            return property;
        }
        /// <summary>
        /// Nothing happens if the control is already hidden, unless force is set. After the base
        /// hide, the scroll is stopped only for an immediate hide or when TransitionIndex is 0.
        /// </summary>
        public override void SetHide(TimeSpan delay, TimeSpan hideTime, bool force, bool hideImmediatly = false)
        {
            if (IsAlreadyHidden(force)) return;
            base.SetHide(delay, hideTime, force, hideImmediatly);
            if (hideImmediatly || TransitionIndex == 0)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    StopScrolling();
                });
            }
        }

        /// <summary>
        /// Found by name in the content presenter's visual tree in SetEvents. Either button may be
        /// null if the template lacks it.
        /// </summary>
        internal Button buttonStartScrolling;
        internal Button buttonStopScrolling;
        /// <summary>Whether buttonStartScrolling is visible, for the element's own thread (the button belongs to the UI thread).</summary>
        internal bool startScrollingVisible = true;
        /// <summary>
        /// Returns without wiring anything when there is no presenter. It registers the resize
        /// handler before the base setup, then finds both buttons and connects their Click events
        /// to the dispatching start and stop handlers.
        /// </summary>
        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            if (contentPresenter == null) return;
            ThreadedWeakEventManager.AddHandler<SVScrollingControl, SizeChangedEventArgs>(this, this, "SizeChanged", Content_SizeChanged);
            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);
            buttonStartScrolling = GenericFunctions.FindVisualChild<Button>(contentPresenter, "StartScrollingButton");
            if (buttonStartScrolling != null)
                ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, buttonStartScrolling, "Click", StartScrolling);

            buttonStopScrolling = GenericFunctions.FindVisualChild<Button>(contentPresenter, "StopScrollingButton");
            if (buttonStopScrolling != null)
                ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, buttonStopScrolling, "Click", StopScrolling);
        }
        private bool disposed = false;

        /// <summary>
        /// Skipped after Dispose. It syncs the buttons' visibility with ScrollingRate in the same
        /// way as the property callback, reading the rate first so the queued action uses that
        /// value. It then registers the label and both buttons with every SVPanel found up the
        /// SVParent chain, not just the nearest one.
        /// </summary>
        public override void UpdateTree()
        {
            if (disposed) return;
            base.UpdateTree();
            if (buttonStartScrolling != null)
            {
                var scrollingRate = ScrollingRate;
                buttonStartScrolling.Dispatcher.BeginInvoke(() =>
                {
                    if (scrollingRate == 0)
                    {
                        buttonStartScrolling.Visibility = Visibility.Hidden;
                        buttonStopScrolling.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        buttonStartScrolling.Visibility = Visibility.Visible;
                        buttonStopScrolling.Visibility = Visibility.Visible;
                    }
                    startScrollingVisible = buttonStartScrolling.Visibility == Visibility.Visible;
                });
                DependencyObject fwe = null;
                fwe = this;
                while ((fwe = (fwe as SVUserControl).SVParent) != null)
                {
                    if (fwe is SVPanel svPanel)
                        svPanel.AddControlToGrid(this, labelItemName, null,  new List<Button>() { buttonStartScrolling, buttonStopScrolling });
                }
            }
        }
        /// <summary>
        /// The start and stop commands are offered only when the start button exists and was last
        /// recorded as visible, which means a non-zero rate.
        /// </summary>
        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);
            if (buttonStartScrolling != null && startScrollingVisible)
            {
                commands.Add(CommandIndex.SVScrollingControl_StartScroll);
                commands.Add(CommandIndex.SVScrollingControl_StopScroll);
            }
        }

        /// <summary>
        /// The base class handles the command first; its true result is passed through. Only
        /// unhandled commands are checked against the two scroll commands, and any other command
        /// returns false.
        /// </summary>
        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            if (!base.ExecuteCommand(command, value))
            {
                if (command == CommandIndex.SVScrollingControl_StartScroll)
                {
                    StartScrolling();
                    return true;
                }
                if (command == CommandIndex.SVScrollingControl_StopScroll)
                {
                    StopScrolling();
                    return true;
                }
            }
            else return true;
            return false;
        }

        /// <summary>
        /// Font sizing is skipped while inTransition is set. Storyboard_Completed clears that flag
        /// when a run finishes.
        /// </summary>
        protected override void SetDimension()
        {
            if (inTransition) return;
            CalculateFontSize();
        }
        /// <summary>
        /// Runs once; later calls return immediately. It removes the clock from the shared list
        /// first, so the list does not keep a clock for a disposed control. It detaches the
        /// storyboard's targets and events unless the application is closing, and removes the weak
        /// handlers. Button handlers are removed on the tree view item's dispatcher, which owns the
        /// buttons, so the buttons are nulled inside that queued action. Finally it releases the
        /// cached property wrapper before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Loaded -= SVScrollingControl_Loaded;
            if (App.OutputTypeGT != OutputType.None && (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink))
            {
                if (_isPlayWindow)
                {
                    lock (App.ListClockGroup)
                    {
                        if (clockGroup != null && App.ListClockGroup.Contains(clockGroup))
                        {
                            App.ListClockGroup.Remove(clockGroup);
                        }
                    }
                }
            }
            clockGroup = null;
            if (!App.Closing && tickerStoryboard != null)
            {
                tickerStoryboard.Stop(this);
                foreach (var timeline in tickerStoryboard.Children)
                {
                    Storyboard.SetTarget(timeline, null);
                }
                tickerStoryboard.Children.Clear();
                tickerStoryboard.Completed -= Storyboard_Completed;
                tickerStoryboard.CurrentStateInvalidated -= Storyboard_CurrentStateInvalidated;
                tickerStoryboard.RemoveRequested -= Storyboard_RemoveRequested;
            }
            ThreadedWeakEventManager.RemoveHandler<SVScrollingControl, SizeChangedEventArgs>(this, this, "SizeChanged", Content_SizeChanged);
            ThreadedWeakEventManager.RemoveHandler<SVScrollingControl, EventArgs>(this, this, "EndAnimation", SVListBase_EndAnimation);

            if (this._treeViewItem != null)
            {
                this._treeViewItem.Dispatcher.BeginInvoke(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, buttonStartScrolling, "Click", StartScrolling);
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, buttonStopScrolling, "Click", StopScrolling);
                    buttonStartScrolling = null;
                    buttonStopScrolling = null;
                });
            }
            tickerStoryboard = null;
            tickerAnimation = null;
            if (property != null) property.Dispose();
            property = null;
            base.Dispose();
        }
    }
}
