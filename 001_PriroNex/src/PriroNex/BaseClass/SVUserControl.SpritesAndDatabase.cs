/*
 * Declares the dependency properties that configure a control's timing, transitions, background,
 * query text, path strings and Lottie source, and holds the per-tick sprite stepping and database
 * refresh logic. UpdateSprite takes a frame counter and moves the control through three sprite
 * phases (in, active and out), tracked by the nullable inFrameIndex, activeFrameIndex and
 * outFrameIndex fields. The active phase loops by pushing updateSpriteTime forward, and Lottie
 * controls take a separate branch driven by breakpoints. The DatabaseView_* handlers call UpdateDB
 * when an event matters to _SQLString or to the visible control, and UpdateDB forwards to the
 * overridable SetUpdateDB, which is empty here. ShowHideRankAction bundles a ranking row with a
 * show or hide request and applies both to a control in one Execute call.
 */
using Microsoft.Win32;
using PriroNex.Class;
using MultiLang;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using SVPropertyGrid;
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PriroNex.BaseClass
{
    public abstract partial class SVUserControl : SVBaseControl
    {
        /// <summary>
        /// Visibility phase that UpdateSprite reads through _visibilityState; Showed keeps a Lottie
        /// animation holding or looping at its breakpoints.
        /// </summary>
        internal enum VisibilityState
        {
            Undefined,
            Showed,
            Hidden
        }

        // Using a DependencyProperty as the backing store for ZIndex.  This enables animation, styling, binding, etc...
        public static DependencyProperty ZIndexProperty =
            DependencyProperty.Register("ZIndex", typeof(int), typeof(SVUserControl), new PropertyMetadata(0, new PropertyChangedCallback(ZIndex_PropertyChanged)));

        /// <summary>
        /// Registered without a change callback, so a new value takes effect only where other code
        /// reads it.
        /// </summary>
        public static DependencyProperty VisibilityDurationProperty =
        DependencyProperty.Register("VisibilityDuration", typeof(TimeSpan), typeof(SVUserControl), new FrameworkPropertyMetadata(TimeSpan.Zero));

        /// <summary>
        /// TimeToShow and TimeToHide both default to zero, and each change runs its own callback.
        /// </summary>
        public static DependencyProperty TimeToShowProperty =
        DependencyProperty.Register("TimeToShow", typeof(TimeSpan), typeof(SVUserControl), new FrameworkPropertyMetadata(TimeSpan.Zero, new PropertyChangedCallback(TimeToShow_PropertyChanged)));

        public static DependencyProperty TimeToHideProperty =
        DependencyProperty.Register("TimeToHide", typeof(TimeSpan), typeof(SVUserControl), new FrameworkPropertyMetadata(TimeSpan.Zero, new PropertyChangedCallback(TimeToHide_PropertyChanged)));


        /// <summary>
        /// Defaults to fully transparent; the type is System.Drawing.Color, not a WPF color.
        /// </summary>
        public static DependencyProperty BackgroundColorProperty =
        DependencyProperty.Register("BackgroundColor", typeof(System.Drawing.Color), typeof(SVUserControl), new FrameworkPropertyMetadata(System.Drawing.Color.Transparent, new PropertyChangedCallback(BackgroundColor_PropertyChanged)));

        /// <summary>
        /// Background image and opacity mask sources are plain strings, empty by default.
        /// </summary>
        public static DependencyProperty BackgroundImageSourceStringProperty =
        DependencyProperty.Register("BackgroundImageSourceString", typeof(string), typeof(SVUserControl), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(BackgroundImageSourceString_PropertyChanged)));

        public static DependencyProperty OpacityMaskSourceStringProperty =
        DependencyProperty.Register("OpacityMaskSourceString", typeof(string), typeof(SVUserControl), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OpacityMaskSourceString_PropertyChanged)));

        /// <summary>
        /// In and out transition indices, both zero by default.
        /// </summary>
        public static DependencyProperty TransitionIndexProperty =
        DependencyProperty.Register("TransitionIndex", typeof(int), typeof(SVUserControl), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(TransitionIndex_PropertyChanged)));

        public static DependencyProperty TransitionIndexOutProperty =
        DependencyProperty.Register("TransitionIndexOut", typeof(int), typeof(SVUserControl), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(TransitionIndexOut_PropertyChanged)));

        /// <summary>
        /// Show and hide transition durations both default to three seconds.
        /// </summary>
        public static DependencyProperty ShowTransitionDurationProperty =
        DependencyProperty.Register("ShowTransitionDuration", typeof(TimeSpan), typeof(SVUserControl), new FrameworkPropertyMetadata(TimeSpan.FromSeconds(3), new PropertyChangedCallback(ShowTransitionDuration_PropertyChanged)));

        public static DependencyProperty HideTransitionDurationProperty =
        DependencyProperty.Register("HideTransitionDuration", typeof(TimeSpan), typeof(SVUserControl), new FrameworkPropertyMetadata(TimeSpan.FromSeconds(3), new PropertyChangedCallback(HideTransitionDuration_PropertyChanged)));

        /// <summary>
        /// Both transition directions default to Left; GetTransitionDirectionString turns a value
        /// into display text.
        /// </summary>
        public static DependencyProperty TransitionDirectionProperty =
        DependencyProperty.Register("TransitionDirection", typeof(TransitionDirection), typeof(SVUserControl), new FrameworkPropertyMetadata(TransitionDirection.Left, new PropertyChangedCallback(TransitionDirection_PropertyChanged)));

        public static DependencyProperty TransitionDirectionOutProperty =
        DependencyProperty.Register("TransitionDirectionOut", typeof(TransitionDirection), typeof(SVUserControl), new FrameworkPropertyMetadata(TransitionDirection.Left, new PropertyChangedCallback(TransitionDirectionOut_PropertyChanged)));


        public static DependencyProperty InverseOutTransitionDirectionProperty =
        DependencyProperty.Register("InverseOutTransitionDirection", typeof(bool), typeof(SVUserControl), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(InverseOutTransitionDirection_PropertyChanged)));


        /// <summary>
        /// Defaults to -180 degrees.
        /// </summary>
        public static DependencyProperty RotationDegreeProperty =
            DependencyProperty.Register("RotationDegree", typeof(double), typeof(SVUserControl), new FrameworkPropertyMetadata(-180.0, new PropertyChangedCallback(RotationDegree_PropertyChanged)));


        public static DependencyProperty ClipTransitionProperty =
            DependencyProperty.Register("ClipTransition", typeof(bool), typeof(SVUserControl), new PropertyMetadata(false, new PropertyChangedCallback(ClipTransition_PropertyChanged)));

        public static DependencyProperty BackgroundFileXamlTemplateProperty =
            DependencyProperty.Register("BackgroundFileXamlTemplate", typeof(string), typeof(SVUserControl), new PropertyMetadata(string.Empty, new PropertyChangedCallback(BackgroundFileXamlTemplate_PropertyChanged)));

        public static DependencyProperty LinkDataToVisibilityProperty =
            DependencyProperty.Register("LinkDataToVisibility", typeof(bool), typeof(SVUserControl), new PropertyMetadata(false, new PropertyChangedCallback(LinkDataToVisibility_PropertyChanged)));

        public static DependencyProperty StartBackgroundStoryboardEndTransitionProperty =
        DependencyProperty.Register("StartBackgroundStoryboardEndTransition", typeof(bool), typeof(SVUserControl), new UIPropertyMetadata(false, new PropertyChangedCallback(StartBackgroundStoryboardEndTransition_PropertyChanged)));

        public static DependencyProperty StartBackgroundStoryboardEndTransitionOutProperty =
        DependencyProperty.Register("StartBackgroundStoryboardEndTransitionOut", typeof(bool), typeof(SVUserControl), new UIPropertyMetadata(false, new PropertyChangedCallback(StartBackgroundStoryboardEndTransitionOut_PropertyChanged)));

        public static DependencyProperty SQLStringProperty =
        DependencyProperty.Register("SQLString", typeof(string), typeof(SVUserControl), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(SQLString_PropertyChanged)));

        public static DependencyProperty PollingTimeProperty =
        DependencyProperty.Register("PollingTime", typeof(int), typeof(SVUserControl), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(PollingTime_PropertyChanged)));

        /// <summary>
        /// Three path strings, each defaulting to empty and each with its own change callback.
        /// </summary>
        public static DependencyProperty InDirSourceStringProperty =
        DependencyProperty.Register("InDirSourceString", typeof(string), typeof(SVUserControl), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(InDirSourceString_PropertyChanged)));

        public static DependencyProperty ActiveDirSourceStringProperty =
        DependencyProperty.Register("ActiveDirSourceString", typeof(string), typeof(SVUserControl), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(ActiveDirSourceString_PropertyChanged)));

        public static DependencyProperty OutDirSourceStringProperty =
        DependencyProperty.Register("OutDirSourceString", typeof(string), typeof(SVUserControl), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OutDirSourceString_PropertyChanged)));

        /// <summary>
        /// Defaults to 20. UpdateSprite multiplies currentSpriteTimeLapse by frame counts and
        /// treats the product as milliseconds.
        /// </summary>
        public static DependencyProperty SpriteTimeLapseProperty =
        DependencyProperty.Register("SpriteTimeLapse", typeof(int), typeof(SVUserControl), new FrameworkPropertyMetadata(20, new PropertyChangedCallback(SpriteTimeLapse_PropertyChanged)));

        /// <summary>
        /// Defaults to true, unlike every other boolean property registered here, which defaults to
        /// false.
        /// </summary>
        public static DependencyProperty AnimateChildrenProperty =
            DependencyProperty.Register("AnimateChildren", typeof(bool), typeof(SVUserControl), new PropertyMetadata(true, new PropertyChangedCallback(AnimateChildren_PropertyChanged)));

        public static DependencyProperty SourceReferenceProperty =
            DependencyProperty.Register("SourceReference", typeof(string), typeof(SVUserControl), new FrameworkPropertyMetadata("", new PropertyChangedCallback(SourceReference_PropertyChanged)));

        /// <summary>
        /// DataElab and Condition default to null rather than to an empty string.
        /// </summary>
        public static DependencyProperty DataElabProperty =
        DependencyProperty.Register("DataElab", typeof(DataElabItem), typeof(SVUserControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(DataElab_PropertyChanged)));

        public static DependencyProperty ConditionProperty =
        DependencyProperty.Register("Condition", typeof(string), typeof(SVUserControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(Condition_PropertyChanged)));

        public static DependencyProperty LottieFileSourceStringProperty =
        DependencyProperty.Register("LottieFileSourceString", typeof(string), typeof(SVUserControl), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(LottieFileSourceString_PropertyChanged)));


        /// <summary>
        /// Like UseRealHeightWithSkew and MacroVisibility, this is registered with no change
        /// callback.
        /// </summary>
        public static DependencyProperty UseRealWidthWithSkewProperty =
            DependencyProperty.Register("UseRealWidthWithSkew", typeof(bool), typeof(SVUserControl), new FrameworkPropertyMetadata(false));

        public static DependencyProperty UseRealHeightWithSkewProperty =
            DependencyProperty.Register("UseRealHeightWithSkew", typeof(bool), typeof(SVUserControl), new FrameworkPropertyMetadata(false));


        /// <summary>
        /// Custom in and out transition strings, empty by default.
        /// </summary>
        public static DependencyProperty CustomTransitionInProperty =
            DependencyProperty.Register("CustomTransitionIn", typeof(string), typeof(SVUserControl), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(CustomTransitionIn_PropertyChanged)));

        public static DependencyProperty CustomTransitionOutProperty =
            DependencyProperty.Register("CustomTransitionOut", typeof(string), typeof(SVUserControl), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(CustomTransitionOut_PropertyChanged)));

        public static DependencyProperty MacroVisibilityProperty =
            DependencyProperty.Register("MacroVisibility", typeof(bool), typeof(SVUserControl), new PropertyMetadata(false));


        /// <summary>
        /// Advances sprite playback to frame currentIndex and sets Background, or the Lottie frame,
        /// for the phase in progress. Each phase index is nullable: null means that phase is not
        /// running, and setting it to null ends the phase. The in phase can hand over to the active
        /// phase within the same call, and a negative currentIndex changes nothing.
        /// </summary>
        public void UpdateSprite(int currentIndex)
        {
            if (currentIndex < 0)
            {
                return;
            }

            // With no phase running and neither nationFlagImage nor dataControlImage set, there is
            // nothing to step. If either image is set the method goes on, but the blocks below act
            // only on the phase indices.
            if (!inFrameIndex.HasValue && !activeFrameIndex.HasValue && !outFrameIndex.HasValue && nationFlagImage == null && dataControlImage == null)
            {
                return;
            }

            // Lottie controls use only inFrameIndex and return inside this branch in every case,
            // so the active and out blocks below never run for them.
            if (this is SVLottie)
            {
                if (lottieAnimation == null)
                {
                    return;
                }

                if (inFrameIndex.HasValue)
                {
                    // With a second breakpoint, the segment from Breakpoint1 to Breakpoint2 loops
                    // while the control is shown or hideTime has not passed. Breakpoint1 is read
                    // with .Value here, so it must be set whenever Breakpoint2 is.
                    if (lottieAnimation.Breakpoint2.HasValue)
                    {
                        if ((_visibilityState == VisibilityState.Showed) || (hideTime.HasValue && GetTime() <= hideTime))
                        {
                            // breakpoint2 != NULL && ((stato == Showed) o (hideTime != NULL && Time <= hideTime))
                            if (currentIndex >= lottieAnimation.Breakpoint2.Value)
                            {
                                // Loop back: with Breakpoint1 30, Breakpoint2 60 and a lapse of 20
                                // ms, the frame returns to 30 and updateSpriteTime moves forward
                                // by 600 ms, the length of the looped segment.
                                inFrameIndex = lottieAnimation.Breakpoint1.Value;
                                updateSpriteTime = updateSpriteTime + TimeSpan.FromMilliseconds((lottieAnimation.Breakpoint2.Value - lottieAnimation.Breakpoint1.Value) * currentSpriteTimeLapse);
                            }
                            else
                            {
                                inFrameIndex = currentIndex;
                            }
                        }
                        else if ((inFrameIndex < (maximumInFrameIndex - 1)) && (currentIndex >= maximumInFrameIndex))
                        {
                            // Once currentIndex passes the end, the index is set to the last
                            // frame, so that frame is shown once before the range check below ends
                            // the phase. With 90 frames and currentIndex 95, frame 89 is used.
                            inFrameIndex = maximumInFrameIndex - 1;
                        }
                        else
                        {
                            inFrameIndex = currentIndex;
                        }
                    }
                    else if (lottieAnimation.Breakpoint1.HasValue)
                    {
                        // With only Breakpoint1, the animation holds on that frame until hideTime
                        // passes. While the control is shown it plays up to Breakpoint1 and stops
                        // there.
                        if (hideTime.HasValue && GetTime() <= hideTime)
                        {
                            inFrameIndex = lottieAnimation.Breakpoint1.Value;
                        }
                        else if (_visibilityState == VisibilityState.Showed)
                        {
                            if (currentIndex >= lottieAnimation.Breakpoint1.Value)
                            {
                                inFrameIndex = lottieAnimation.Breakpoint1.Value;
                            }
                            else
                            {
                                inFrameIndex = currentIndex;
                            }
                        }
                        else if (currentIndex >= lottieAnimation.Breakpoint1.Value)
                        {
                            // Neither shown nor before hideTime: playback resumes only once
                            // currentIndex reaches Breakpoint1, and below it inFrameIndex keeps
                            // its value.
                            if ((inFrameIndex < (maximumInFrameIndex - 1)) && (currentIndex >= maximumInFrameIndex))
                            {
                                inFrameIndex = maximumInFrameIndex - 1;
                            }
                            else
                            {
                                inFrameIndex = currentIndex;
                            }
                        }
                    }
                    else if ((inFrameIndex < (maximumInFrameIndex - 1)) && (currentIndex >= maximumInFrameIndex))
                    {
                        // Without breakpoints the animation plays straight through, with the same
                        // last-frame clamp.
                        inFrameIndex = maximumInFrameIndex - 1;
                    }
                    else
                    {
                        inFrameIndex = currentIndex;
                    }

                    // If maximumInFrameIndex is null, or the index has reached it, execution falls
                    // through and the in phase ends with inFrameIndex set to null.
                    if (maximumInFrameIndex.HasValue)
                    {
                        if (inFrameIndex < maximumInFrameIndex)
                        {
                            // A negative index leaves the phase running but sets no frame.
                            if (inFrameIndex.Value < 0)
                            {
                                return;
                            }

                            if (lottieVisualBrush != lottieAnimation)
                            {
                                lottieVisualBrush = lottieAnimation;
                            }

                            // Setting the same frame again is skipped, so CheckUpdateLayer runs
                            // only when the frame actually changes.
                            if (lottieAnimation.Frame == inFrameIndex.Value)
                            {
                                return;
                            }

                            lottieAnimation.Frame = inFrameIndex.Value;
                            CheckUpdateLayer();

                            return;
                        }
                    }

                    inFrameIndex = null;

                    return;
                }

                // With no in phase running, the Lottie frame stays as it is.
                return;
            }

            // Bitmap in phase: frames come from inListSKImage.
            if (inFrameIndex.HasValue)
            {
                // inFrameIndex < maximumInFrameIndex

                if (maximumInFrameIndex.HasValue && inFrameIndex < maximumInFrameIndex)
                {
                    if (inFrameIndex.Value >= 0)
                    {
                        if (currentIndex >= maximumInFrameIndex.Value)
                        {
                            // Raggiungimento della fine dell'animazione

                            inFrameIndex = null;

                            // Se esiste un'activeFrameIndex, continua a visualizzare la figura in direzione attiva.
                            // Altrimenti viene visualizzato l'ultimo elemento della lista inListSKImage.
                            if (maximumActiveFrameIndex.HasValue)
                            {
                                // Hand-over to the active phase. With 12 in frames, currentIndex
                                // 14 and a lapse of 20 ms, updateSpriteTime moves forward by 240
                                // ms, activeFrameIndex becomes 2, and currentIndex is reset to 2,
                                // so the active block below draws its frame in this same call.
                                updateSpriteTime = updateSpriteTime + TimeSpan.FromMilliseconds(maximumInFrameIndex.Value * currentSpriteTimeLapse);
                                activeFrameIndex = currentIndex - maximumInFrameIndex.Value;
                                currentIndex = activeFrameIndex.Value;
                            }
                            else if (inListSKImage != null && inListSKImage.Count > 0)
                            {
                                Background = inListSKImage[inListSKImage.Count - 1];
                            }
                        }
                        else
                        {
                            inFrameIndex = currentIndex;
                        }

                        // After a hand-over inFrameIndex is null and this is skipped. Indices
                        // beyond the list length draw nothing while the phase keeps running.
                        if (inFrameIndex.HasValue && inListSKImage != null && inFrameIndex.Value < inListSKImage.Count)
                        {
                            Background = inListSKImage[inFrameIndex.Value];
                        }
                    }
                }
                else
                {
                    // Without a maximum, or with an index already at or past it, the in phase is
                    // dropped.
                    inFrameIndex = null;
                }
            }

            // Active phase: frames come from activeListSKImage. In this method the phase ends only
            // when maximumActiveFrameIndex is missing.
            if (activeFrameIndex.HasValue)
            {
                if (maximumActiveFrameIndex.HasValue)
                {
                    if (currentIndex >= maximumActiveFrameIndex.Value)
                    {
                        activeFrameIndex = currentIndex % maximumActiveFrameIndex.Value;
                        // updateSpriteTime moves forward by whole cycles through integer division.
                        // With currentIndex 25, a cycle length of 10 and a lapse of 20 ms, 25 / 10
                        // * 10 gives 20 frames, or 400 ms.
                        updateSpriteTime = updateSpriteTime + TimeSpan.FromMilliseconds(currentIndex / maximumActiveFrameIndex.Value * maximumActiveFrameIndex.Value * currentSpriteTimeLapse);
                        activeFrameIndex = currentIndex - maximumActiveFrameIndex.Value;
                    }
                    else
                    {
                        activeFrameIndex = currentIndex;
                    }

                    // A negative index, or one past the list length, leaves Background unchanged.
                    if (activeFrameIndex >= 0 && activeListSKImage != null && activeFrameIndex < activeListSKImage.Count)
                    {
                        Background = activeListSKImage[activeFrameIndex.Value];
                    }
                }
                else
                {
                    activeFrameIndex = null;
                }
            }

            // Out phase: plays outListSKImage once and then ends.
            if (outFrameIndex.HasValue)
            {
                if (maximumOutFrameIndex.HasValue && outFrameIndex < maximumOutFrameIndex)
                {
                    // Same last-frame clamp as the in phase. With 10 out frames, outFrameIndex 5
                    // and currentIndex 12, frame 9 is drawn. On the next call 9 is no longer below
                    // 9, so the index takes currentIndex, and the call after that finds it past
                    // the maximum and clears it.
                    if ((outFrameIndex < (maximumOutFrameIndex - 1)) && (currentIndex >= maximumOutFrameIndex.Value))
                    {
                        outFrameIndex = maximumOutFrameIndex.Value - 1;
                    }
                    else
                    {
                        outFrameIndex = currentIndex;
                    }

                    if (outListSKImage != null && outFrameIndex < outListSKImage.Count)
                    {
                        Background = outListSKImage[outFrameIndex.Value];
                        return;
                    }
                }
                else
                {
                    outFrameIndex = null;
                }
            }
        }

        /// <summary>
        /// Plain get and set over refreshOnTickStopEvent, with no side effects.
        /// </summary>
        public bool RefreshOnTickStopEvent
        {
            get
            {
                return refreshOnTickStopEvent;
            }
            set
            {
                refreshOnTickStopEvent = value;
            }
        }

        /// <summary>
        /// Refresh entry used by the DatabaseView handlers. It only forwards forceUpdate to
        /// SetUpdateDB, and both SetUpdateDB here and SetTestDB below are empty, so a refresh does
        /// nothing unless a derived class overrides them.
        /// </summary>
        public virtual void UpdateDB(bool forceUpdate)
        {
            SetUpdateDB(forceUpdate);
        }

        public virtual void SetUpdateDB(bool forceUpdate)
        {
        }
        public virtual void SetTestDB(string text)
        {
        }

        private void DatabaseView_RunChanged(object sender, EventArgs e)
        {
            if (_SQLString.Contains("@Run") || _SQLString.Contains("@GTRun"))
            {
                UpdateDB(false);
            }
        }

        private void DatabaseView_BibNumberBlueChanged(object sender, EventArgs e)
        {
            if (_SQLString.Contains("@NumberBlue"))
            {
                UpdateDB(false);
            }
        }

        private void DatabaseView_BibNumberChanged(object sender, EventArgs e)
        {
            if (_SQLString.Contains("@Number"))
            {
                UpdateDB(false);
            }
        }

        private void DatabaseView_RankBlueChanged(object sender, EventArgs e)
        {
            if (_SQLString.Contains("@RankBlue"))
            {
                UpdateDB(false);
            }
        }

        private void DatabaseView_RankChanged(object sender, EventArgs e)
        {
            if (_SQLString.Contains("@Rank"))
            {
                UpdateDB(false);
            }
        }

        private void DatabaseView_MainDataChanged(object sender, EventArgs e)
        {
            // When raised off the UI thread, the handler queues itself on the control's Dispatcher
            // with the same arguments and returns. The queued call passes this check and
            // continues.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => DatabaseView_MainDataChanged(sender, e)));
                return;
            }

            // Hidden or Collapsed controls skip the refresh.
            if (Visibility != Visibility.Visible)
            {
                return;
            }

            UpdateDB(false);
        }
        private void DatabaseView_DataSelectionChanged(object sender, EventArgs e)
        {
            // Same thread hand-off and visibility rule as DatabaseView_MainDataChanged.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => DatabaseView_DataSelectionChanged(sender, e)));
                return;
            }

            if (Visibility != Visibility.Visible)
            {
                return;
            }
            UpdateDB(false);
        }

        /// <summary>
        /// A disconnect triggers nothing.
        /// </summary>
        private void DatabaseView_Disconnected(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A connection refreshes at once, with no visibility check.
        /// </summary>
        private void DatabaseView_Connected(object sender, EventArgs e)
        {
            UpdateDB(false);
        }

        private delegate void EventRaiser(EventArgs e);

        private delegate void VisibilityEventRaiser(VisibilityEventArgs e);

        /// <summary>
        /// Returns what ml.ml_string gives for a fixed number and English word for each direction.
        /// Any value outside the eight named directions gives an empty string.
        /// </summary>
        public static string GetTransitionDirectionString(TransitionDirection transitionDirection)
        {
            switch (transitionDirection)
            {
                case TransitionDirection.Top:
                    return ml.ml_string(612, "Top");

                case TransitionDirection.Down:
                    return ml.ml_string(607, "Down");

                case TransitionDirection.Left:
                    return ml.ml_string(141, "Left");

                case TransitionDirection.Right:
                    return ml.ml_string(474, "Right");

                case TransitionDirection.TopLeft:
                    return ml.ml_string(608, "TopLeft");

                case TransitionDirection.TopRight:
                    return ml.ml_string(609, "TopRight");

                case TransitionDirection.DownLeft:
                    return ml.ml_string(610, "DownLeft");

                case TransitionDirection.DownRight:
                    return ml.ml_string(611, "DownRight");

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Empty drawing hook. OnPaintSurface passes its canvas, width and height straight to it,
        /// so derived classes draw by overriding it.
        /// </summary>
        protected virtual void Draw(SKCanvas canvas, int width, int height)
        {

        }

        private void OnPaintSurface(SKCanvas canvas, int width, int height)
        {
            Draw(canvas, width, height);
        }

        /// <summary>
        /// Queues the label change on the button's own Dispatcher, so this can be called from any
        /// thread; without a button it does nothing.
        /// </summary>
        internal void UpdateButtonBlockUpdate()
        {
            if (buttonBlockUpdate != null)
            {
                buttonBlockUpdate.Dispatcher.BeginInvoke(new Action(() =>
                {

                    // buttonBlockUpdate is read again when the queued action runs, because it may
                    // have been set to null in the meantime.
                    if (buttonBlockUpdate == null)
                    {
                        return;
                    }

                    // The label names the opposite action: while updates are blocked it reads
                    // Unblock Update.
                    if (_isBlockUpdate)
                    {
                        buttonBlockUpdate.Content = ml.ml_string(328, "Unblock Update");
                    }
                    else
                    {
                        buttonBlockUpdate.Content = ml.ml_string(47, "Block Update");
                    }
                }));
            }
        }

        /// <summary>
        /// Empty hook taking an index; it does nothing unless overridden.
        /// </summary>
        public virtual void SetUpdateFieldOptions(int forceIndex)
        {

        }

        /// <summary>
        /// Joins a fixed prefix, then Play or Preview from _isPlayWindow, then forceName or else
        /// Name. A play window with Name Title1 gives DatabaseCellPlayTitle1. An empty forceName is
        /// not null, so it replaces Name.
        /// </summary>
        internal string getDataElabItemName(string forceName = null)
        {
            return "DatabaseCell" + (_isPlayWindow ? "Play" : "Preview") + (forceName ?? Name);
        }

        /// <summary>
        /// Deferred ranking step: holds the target control, a row, whether to show or hide, and a
        /// time, and applies them together in Execute.
        /// </summary>
        private sealed class ShowHideRankAction
        {
            public SVUserControl control;
            public int rowRank;
            public bool setShow;
            public TimeSpan time;

            public ShowHideRankAction()
            {
            }

            internal void Execute()
            {
                // A disposed control is left untouched.
                if (control.disposed)
                {
                    return;
                }

                control.BorderBrush = null;
                // Exact type comparison: classes derived from SVDataControl or SVDataControlPanel
                // match neither branch and get no RankingControl or Row.
                if (control.GetType() == typeof(SVDataControl))
                {
                    ((SVDataControl)control).RankingControl = true;
                    ((SVDataControl)control).Row = rowRank;
                }
                else if (control.GetType() == typeof(SVDataControlPanel))
                {
                    ((SVDataControlPanel)control).RankingControl = true;
                    ((SVDataControlPanel)control).Row = rowRank;
                }
                // The row is set before the show or hide call, which gets TimeSpan.Zero as its
                // first argument and time as its second.
                if (setShow)
                {
                    control.SetShow(TimeSpan.Zero, time);
                }
                else
                {
                    control.SetHide(TimeSpan.Zero, time, true, false);
                }
            }
        }
    }
}
