/*
 * Drives the show and hide life cycle of these controls, and loads their background, opacity-mask
 * and frame-sequence images. SetShow and SetHide update _visibilityState, compute the showTime and
 * hideTime deadlines, and pick the in, active or out frame sequence. When TransitionIndex is zero
 * they switch Visibility directly; otherwise they run the ShowState or HideState visual states.
 * Hide reaches SetHide and first moves the call onto the control's dispatcher, and both mirror
 * their result into the linked tree item on that item's dispatcher. The path-string callbacks
 * rebase paths that start with "..", decode SkiaSharp images, cache them in the application
 * resources and set the frame maximums that SetShow and SetHide later test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace PriroNex.BaseClass
{
    public abstract partial class SVUserControl
    {

        #region public SetShow(TimeSpan showTime)

        /// <summary>
        /// Puts the control into the Showed state and starts whichever frame sequence exists. It
        /// returns without effect when disposed or when IsAlreadyShown() is true. Every exception
        /// inside is caught and only its message traced, so steps done before a failure stay in
        /// effect (for example _visibilityState already set to Showed).
        /// </summary>
        public virtual void SetShow(TimeSpan delay, TimeSpan showTime)
        {
            if (disposed)
                return;

            // Already shown
            if (IsAlreadyShown())
                return;

            try
            {
                // Restores the normal per-frame time, because the immediate-hide path of SetHide
                // can replace currentSpriteTimeLapse with a different value.
                currentSpriteTimeLapse = spriteTimeLapse;

                // Kept so the layer is refreshed further down only when the control is coming back
                // from Hidden.
                VisibilityState previousVisibilityState = _visibilityState;

                _visibilityState = VisibilityState.Showed;

                // Show deadline: showTime 2 s, TimeToShow 0.5 s and delay 1 s give 3.5 s. hideTime
                // is cleared so no earlier hide deadline remains.
                this.showTime = showTime + TimeToShow + delay;
                hideTime = null;
                // Makes bindings on this control resolve against its own properties.
                DataContext = this;

                // Children of an SVLottie only record the Showed state and update the tree item;
                // frames, storyboards and Visibility are left alone.
                if (IsSVLottieChild)
                {
                    SetControlVisible(true);
                    return;
                }

                // Invoke at Send priority runs OnVisibilityChanged synchronously, before the rest
                // of SetShow continues.
                if (_treeViewItem != null)
                    Dispatcher.Invoke(new VisibilityEventRaiser(OnVisibilityChanged), DispatcherPriority.Send, new VisibilityEventArgs(Visibility.Visible));

                // With delayed glyphs the text starts hidden; timerShowGlyph, set below, governs
                // the delay.
                if (glyphShowDelayed)
                    TextVisible = false;

                // Both transition storyboards are stopped so a running in or out transition does
                // not continue over the new show.
                if (inStoryboardTransition != null)
                    inStoryboardTransition.Stop();
                if (inStoryboardTransitionOut != null)
                    inStoryboardTransitionOut.Stop();
                // The out flag is cleared, and the in flag goes false before true, so its final
                // assignment is always a change from false even when it was already true.
                StartBackgroundStoryboardEndTransitionOut = false;
                StartBackgroundStoryboardEndTransition = false;
                StartBackgroundStoryboardEndTransition = true;
                // The glyph delay count is the in-transition duration in milliseconds divided by
                // 10 with integer division, so 500 ms gives 50; without an in storyboard it is 1.
                if (glyphShowDelayed)
                    timerShowGlyph = inStoryboardTransition != null ? (int)inStoryboardTransition.Duration.TimeSpan.TotalMilliseconds / 10 : 1;
                inTransition = TransitionIndex != 0;

                // All three frame positions are cleared. At most one of in or active is restarted
                // below; the out sequence is only started by SetHide.
                inFrameIndex = activeFrameIndex = outFrameIndex = null;

                // In frames take precedence: when an in sequence exists the active sequence is not
                // started here, even if it exists too. Frame timing restarts from the show
                // deadline, and lastNextFrame is reset.
                if (maximumInFrameIndex != null)
                {
                    inFrameIndex = 0;
                    updateSpriteTime = this.showTime;
                    lastNextFrame = null;

                    // The Lottie animation is rewound to frame 0 only when it is on another frame.
                    if (lottieAnimation != null && (lottieAnimation.Frame != 0))
                        lottieAnimation.Frame = 0;

                    // When IsToRedrawAll() is true no tick handler is registered here. Otherwise
                    // timerUpdateImage_Tick is attached to the Tick event of
                    // Globals.Instance.MMTimer through ThreadedWeakEventManager.
                    if (!IsToRedrawAll())
                    {
                        ThreadedWeakEventManager.AddHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", timerUpdateImage_Tick);
                    }
                }
                else if (maximumActiveFrameIndex != null)
                {
                    // Reached only when there are no in frames; the active sequence starts at
                    // frame 0, with the same timing reset and timer registration.
                    activeFrameIndex = 0;
                    updateSpriteTime = this.showTime;
                    lastNextFrame = null;

                    if (lottieAnimation != null && (lottieAnimation.Frame != 0))
                        lottieAnimation.Frame = 0;

                    if (!IsToRedrawAll())
                    {
                        ThreadedWeakEventManager.AddHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", timerUpdateImage_Tick);
                    }
                }

                // Controls other than SVLottie have Background cleared whenever any of the three
                // frame sequences is loaded.
                if (!(this is SVLottie))
                {
                    if ((maximumInFrameIndex != null) || (maximumOutFrameIndex != null) || (maximumActiveFrameIndex != null))
                    {
                        Background = null;
                    }
                }

                // TransitionIndex 0 means no visual-state transition, so the control becomes
                // Visible at once. Otherwise SetStoryboardProperties gets the delay, with false
                // for immediate, before the ShowState visual state starts.
                if (TransitionIndex == 0)
                {
                    Visibility = Visibility.Visible;
                }
                else
                {
                    SetStoryboardProperties(delay, false);
                    VisualStateManager.GoToElementState(this, "ShowState", false);
                }

                // CheckUpdateLayer runs only when the control was Hidden before this call or
                // IsToRedrawAll() is true.
                if (((previousVisibilityState == VisibilityState.Hidden) || IsToRedrawAll()))
                    CheckUpdateLayer();

                // A non-zero VisibilityDuration arms timerVisible with its milliseconds divided by
                // 10, so 3 s gives 300; a zero duration leaves timerVisible unchanged.
                if (VisibilityDuration != TimeSpan.Zero)
                {
                    timerVisible = (int)VisibilityDuration.TotalMilliseconds / 10;
                }

                // The tree item is updated last, after all state changes; SetControlVisible posts
                // the update asynchronously.
                SetControlVisible(true);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message);
            }
        }

        #endregion public SetShow(TimeSpan showTime)

        #region CheckControlVisible()

        /// <summary>
        /// Recursively jumps visual-state storyboards to their end. For this control, when
        /// HasTransition is true, the storyboard of the second state in visualStateGroup is skipped
        /// to its fill. Recursion follows only direct SVUserControl children in Objects and the
        /// SVUserControl items enumerated from IVirtualPanel children; other element types are not
        /// searched further.
        /// </summary>
        private void HideChildren()
        {
            if (HasTransition)
            {
                VisualState visualState = visualStateGroup.States[1] as VisualState;
                visualState.Storyboard.SkipToFill(this);
            }
            foreach (FrameworkElement child in Objects)
            {
                if (child is SVUserControl)
                {
                    (child as SVUserControl).HideChildren();
                }
                else if (child is IVirtualPanel)
                {
                    foreach (FrameworkElement vChild in (child as IVirtualPanel))
                    {
                        if (vChild is SVUserControl)
                            (vChild as SVUserControl).HideChildren();
                    }
                }
            }
        }

        /// <summary>
        /// Re-syncs the tree item's IsControlVisible flag. The check is queued on this control's
        /// dispatcher, and the update is queued again on the tree item's dispatcher, so nothing
        /// changes before this method returns.
        /// </summary>
        public void CheckControlVisible()
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                // Syncs in three cases. The control is Showed. Or no condition is set, data is
                // linked to visibility and there is no data. Or a condition is set and
                // ChechCondition fails for the current text, which is the empty string when
                // _isEmpty.
                if (_visibilityState == VisibilityState.Showed
                    || (string.IsNullOrEmpty(_condition) && _linkDataToVisibility && _isEmpty)
                    || (!string.IsNullOrEmpty(_condition) && !ChechCondition(_isEmpty ? string.Empty : DataText)))
                {
                    if (_treeViewItem != null)
                    {
                        _treeViewItem.Dispatcher.BeginInvoke(() =>
                        {
                            // The flag is true for every state except Hidden. In this path the
                            // button always receives the string for 144 with "Hide".
                            _treeViewItem.IsControlVisible = !(_visibilityState == VisibilityState.Hidden);
                            if (visibleButton != null)
                                visibleButton.Content = MultiLang.ml.ml_string(144, "Hide");
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Posts the visible flag and the matching Hide or Show button label to the tree item's
        /// dispatcher. Does nothing without a tree item or while the application is closing.
        /// </summary>
        private void SetControlVisible(bool visible)
        {
            if (_treeViewItem != null && !App.Closing)
            {
                _treeViewItem.Dispatcher.BeginInvoke(() =>
                {
                    _treeViewItem.IsControlVisible = visible;
                    if (visibleButton != null)
                        if (visible)
                            visibleButton.Content = MultiLang.ml.ml_string(144, "Hide");
                        else
                            visibleButton.Content = MultiLang.ml.ml_string(279, "Show");
                });
            }
        }

        #endregion CheckControlVisible()

        #region HideElement(Duration showTime, Duration hideTime)

        /// <summary>
        /// Can be called from any thread. From another thread, SetHide is queued with BeginInvoke
        /// and this method returns before the hide happens. On the control's own thread, SetHide
        /// runs synchronously.
        /// </summary>
        public void Hide(TimeSpan delay, TimeSpan hideTime, bool force, bool hideImmediatly = false)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke( (Action)(() => { SetHide(delay, hideTime, force, hideImmediatly); }));
                return;
            }

            this.SetHide(delay, hideTime, force, hideImmediatly);
        }

        /// <summary>
        /// Returns true when SetHide must not proceed: the control is disposed, the application is
        /// closing, the state is already Hidden, or the data rules keep it visible (unless force is
        /// set). A true result from the data rules does not mean the control is hidden, only that
        /// the hide is refused.
        /// </summary>
        public bool IsAlreadyHidden(bool force)
        {
            if (disposed || App.Closing)
                return true;

            // Already hidden
            if ((_visibilityState == VisibilityState.Hidden)
                || (!force && ((string.IsNullOrEmpty(_condition) && _linkDataToVisibility && !_isEmpty)
                || (!string.IsNullOrEmpty(_condition) && ChechCondition(_isEmpty ? string.Empty : DataText)))))
            {
                // On any refusal the tree item is resynced to the real state. The lambda checks
                // _treeViewItem again because it runs later, on the item's dispatcher.
                if (_treeViewItem != null && !App.Closing)
                {
                    _treeViewItem.Dispatcher.BeginInvoke(() =>
                    {
                        if (_treeViewItem != null)
                            _treeViewItem.IsControlVisible = !(_visibilityState == VisibilityState.Hidden);
                    });
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves the control to Hidden and starts the out frames or the HideState transition.
        /// hideImmediatly zeroes the hide deadline and suppresses out frames. Exceptions are caught
        /// and only their message traced, so steps already taken stay in place.
        /// </summary>
        public virtual void SetHide(TimeSpan delay, TimeSpan hideTime, bool force, bool hideImmediatly = false)
        {
            if (disposed || App.Closing)
                return;

            // Already hidden
            if (IsAlreadyHidden(force))
                return;

            if (App.Closing)
                return;

            try
            {
                DataContext = this;

                // With delay 1 s, hideTime 2 s and TimeToHide 0.5 s the deadline is 3.5 s; with
                // hideImmediatly it is zero.
                this.hideTime = hideImmediatly ? TimeSpan.Zero : delay + hideTime + TimeToHide;

                // SVLottie children only update the tree item and record the Hidden state.
                if (IsSVLottieChild)
                {
                    SetControlVisible(false);
                    _visibilityState = VisibilityState.Hidden;
                    return;
                }

                // For an SVLottie still playing its in frames, the hide adjusts that playback
                // rather than starting out frames.
                if (this is SVLottie)
                {
                    if (!hideImmediatly)
                    {
                        if ((inFrameIndex != null) && (maximumInFrameIndex != null) && (lottieAnimation != null))
                        {
                            // With a first breakpoint there are two outcomes. If playback has not
                            // reached it, the animation jumps to the last in frame, the layer is
                            // refreshed and the in sequence ends. If playback is past it and there
                            // is no second breakpoint, frame timing restarts Breakpoint1 frames'
                            // worth of spriteTimeLapse before the hide deadline.
                            if (lottieAnimation.Breakpoint1 != null)
                            {
                                if (inFrameIndex < lottieAnimation.Breakpoint1)
                                {
                                    lottieAnimation.Frame = maximumInFrameIndex.Value - 1;
                                    CheckUpdateLayer();
                                    inFrameIndex = null;
                                }
                                else if (lottieAnimation.Breakpoint2 == null)
                                {
                                    // With hideTime 10 s, Breakpoint1 30 and spriteTimeLapse 40
                                    // ms: 10000 - 1200 = 8800 ms.
                                    updateSpriteTime = this.hideTime - TimeSpan.FromMilliseconds(lottieAnimation.Breakpoint1.Value * spriteTimeLapse);
                                    CheckUpdateLayer();
                                }
                            }
                        }
                    }
                    else if ((inFrameIndex != null) && (inFrameIndex < maximumInFrameIndex) && (maximumInFrameIndex != null))
                    {
                        // Immediate hide of an SVLottie midway through its in frames: the
                        // remaining frames are squeezed into HideTransitionDuration. For 300 ms,
                        // maximum 20 and frame 5: 300 / 15 = 20 ms per frame, with integer
                        // division. The inFrameIndex < maximumInFrameIndex test keeps the divisor
                        // positive.
                        currentSpriteTimeLapse = (int)(HideTransitionDuration.TotalMilliseconds / (maximumInFrameIndex.Value - inFrameIndex.Value));
                        // updateSpriteTime shifts by maximumInFrameIndex × (spriteTimeLapse -
                        // currentSpriteTimeLapse). With 20 frames, 40 ms and 20 ms, that adds 800
                        // ms and subtracts 400 ms, a net +400 ms.
                        updateSpriteTime += TimeSpan.FromMilliseconds(maximumInFrameIndex.Value * spriteTimeLapse);
                        updateSpriteTime -= TimeSpan.FromMilliseconds(maximumInFrameIndex.Value * currentSpriteTimeLapse);
                    }
                }

                // In the Hidden state the control is collapsed directly, with no storyboard or
                // frame handling.
                if (_visibilityState == VisibilityState.Hidden)
                {
                    if (glyphShowDelayed)
                        TextVisible = false;
                    _visibilityState = VisibilityState.Hidden;
                    _delayTimeToShow = TimeSpan.Zero;
                    Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Mirrors SetShow. Both storyboards stop, the in flag is cleared, and the out
                    // flag goes false then true, so its final assignment is always a change.
                    if (inStoryboardTransition != null)
                        inStoryboardTransition.Stop();
                    if (inStoryboardTransitionOut != null)
                        inStoryboardTransitionOut.Stop();
                    StartBackgroundStoryboardEndTransition = false;
                    StartBackgroundStoryboardEndTransitionOut = false;
                    StartBackgroundStoryboardEndTransitionOut = true;
                    if (glyphShowDelayed)
                        if (TextVisible)
                            TextVisible = false;
                    // The state becomes Hidden before the out sequence and the transition start,
                    // and any pending show delay is cleared.
                    _visibilityState = VisibilityState.Hidden;
                    _delayTimeToShow = TimeSpan.Zero;
                    inTransition = TransitionIndex != 0;

                    if (!(this is SVLottie))
                    {
                        // Out frames play only when the control is not collapsed and the hide is
                        // not immediate. In and active positions are cleared so only the out
                        // sequence advances, timed from the hide deadline.
                        if ((Visibility != Visibility.Collapsed) && !hideImmediatly)
                        {
                            outFrameIndex = null;
                            if (maximumOutFrameIndex != null)
                            {
                                inFrameIndex = activeFrameIndex = null;
                                outFrameIndex = 0;
                                lastNextFrame = updateSpriteTime = this.hideTime;

                                // SetShow registers timerUpdateImage_Tick whenever in or active
                                // frames exist. The handler is added here only when out frames are
                                // the sole sequence and IsToRedrawAll() is false.
                                if ((maximumInFrameIndex == null) && (maximumActiveFrameIndex == null))
                                {
                                    if (!IsToRedrawAll())
                                    {
                                        ThreadedWeakEventManager.AddHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", timerUpdateImage_Tick);
                                    }
                                }
                            }
                        }
                    }

                    // Without a transition, the control is collapsed only when its SVParent is an
                    // SVUserControl that is an SVListBase or is itself showed. In every other case
                    // Visibility is left unchanged here.
                    if (TransitionIndex == 0)
                    {
                        if (((SVParent is SVUserControl)) && ((SVParent is SVListBase) || ((SVParent as SVUserControl).IsShowed)))
                            Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // With a transition, hideImmediatly is passed to SetStoryboardProperties
                        // before the HideState visual state starts.
                        SetStoryboardProperties(delay, hideImmediatly);
                        VisualStateManager.GoToElementState(this, "HideState", false);
                    }
                }

                // With a transition, the tree item also gets the Show label through
                // SetControlVisible. Without one, only IsControlVisible is cleared and the button
                // label is untouched.
                if (_treeViewItem != null)
                    if (TransitionIndex != 0)
                    {
                        SetControlVisible(false);
                    }
                    else
                    {
                        _treeViewItem.Dispatcher.BeginInvoke(() =>
                        {
                            _treeViewItem.IsControlVisible = false;
                        });
                    }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message);
            }
        }
        #endregion HideElement(Duration showTime, Duration hideTime)

        #region BackgroundColor property

        /// <summary>Property Color Background</summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        DefaultValue(typeof(System.Drawing.Color), "Transparent"),
        MergableProperty(false),
        Bindable(true)
        ]
        public System.Drawing.Color BackgroundColor
        {
            get
            {
                return (System.Drawing.Color)GetValue(BackgroundColorProperty);
            }
            set
            {
                SetValue(BackgroundColorProperty, value);
            }
        }

        /// <summary>
        /// Converts the new System.Drawing.Color to a WPF Color component by component (alpha, red,
        /// green, blue) and stores it as defaultBackground. Background is replaced only when no
        /// nation-flag image, data-control image or list background is set, so those keep
        /// precedence. Any exception during the update is swallowed.
        /// </summary>
        private static void BackgroundColor_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing)
                return;

            SVUserControl SVUserControl = dobj as SVUserControl;
            System.Drawing.Color c;
            if (SVUserControl != null)
            {
                c = (System.Drawing.Color)e.NewValue;
                try
                {
                    SVUserControl.defaultBackground = System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
                    if ((SVUserControl.nationFlagImage == null)
                        && (SVUserControl.dataControlImage == null)
                        && (SVUserControl.defaultListBackground == null))
                        SVUserControl.Background = SVUserControl.defaultBackground;
                }
                catch
                {
                }
            }
        }

        /// <summary>Property string Background</summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        DefaultValue(""),
        MergableProperty(false),
        Bindable(true)
        ]
        public string BackgroundImageSourceString
        {
            get
            {
                return (string)GetValue(BackgroundImageSourceStringProperty);
            }
            set
            {
                SetValue(BackgroundImageSourceStringProperty, value);
            }
        }

        /// <summary>
        /// Forwards the new string unless the application is closing or the object is not an
        /// SVUserControl.
        /// </summary>
        private static void BackgroundImageSourceString_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing)
                return;

            SVUserControl SVUserControl = dobj as SVUserControl;
            if (SVUserControl != null)
                SVUserControl.SetBackgroundImageSourceString((string)e.NewValue);
        }

        /// <summary>
        /// Resolves the path, then loads or reuses a cached SKImage as defaultBackground. It falls
        /// back to BackgroundColor when the string is empty, the file is missing or anything
        /// throws. SVLottie controls are left untouched.
        /// </summary>
        internal void SetBackgroundImageSourceString(string backgroundImageSourceString)
        {
            if (this is SVLottie)
                return;

            try
            {
                // A path starting with ".." is rebased: its first three characters are dropped and
                // the rest is joined to _filePath, or to the entry assembly's directory when
                // _filePath is empty. With _filePath "show", "..\img\bg.png" becomes
                // "show\img\bg.png".
                if (backgroundImageSourceString.StartsWith(".."))
                {
                    string directory;
                    if (!string.IsNullOrEmpty(this._filePath))
                        directory = this._filePath;
                    else
                        directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    backgroundImageSourceString = System.IO.Path.Combine(directory, backgroundImageSourceString.Substring(3));
                }
                // Images are cached in Application.Current.Resources under the key GetResource
                // returns for the path. When the entry is missing or is not an SKImage, the file
                // is decoded and its image replaces that entry.
                if (!string.IsNullOrEmpty(backgroundImageSourceString))
                    if (((System.Windows.Application.Current.Resources[GetResource(backgroundImageSourceString)] == null)
                        || !(System.Windows.Application.Current.Resources[GetResource(backgroundImageSourceString)] is SkiaSharp.SKImage)))
                    {
                        if (File.Exists(backgroundImageSourceString))
                        {
                            defaultBackground = GetSKImage(backgroundImageSourceString, true);
                            System.Windows.Application.Current.Resources[GetResource(backgroundImageSourceString)] = defaultBackground;
                        }
                        else
                        {
                            defaultBackground = System.Windows.Media.Color.FromArgb(BackgroundColor.A, BackgroundColor.R, BackgroundColor.G, BackgroundColor.B);
                        }
                    }
                    else
                    {
                        // Sometimes files don't exists in resources
                        try
                        {
                            // If the cached entry's cast fails, the image is reloaded from disk
                            // and recached, or the color is used when the file is gone.
                            defaultBackground = (SkiaSharp.SKImage)System.Windows.Application.Current.Resources[GetResource(backgroundImageSourceString)];
                        }
                        catch
                        {
                            if (File.Exists(backgroundImageSourceString))
                            {
                                defaultBackground = GetSKImage(backgroundImageSourceString, true);
                                System.Windows.Application.Current.Resources[GetResource(backgroundImageSourceString)] = defaultBackground;
                            }
                            else
                            {
                                defaultBackground = System.Windows.Media.Color.FromArgb(BackgroundColor.A, BackgroundColor.R, BackgroundColor.G, BackgroundColor.B);
                            }
                        }
                    }
                else
                {
                    defaultBackground = System.Windows.Media.Color.FromArgb(BackgroundColor.A, BackgroundColor.R, BackgroundColor.G, BackgroundColor.B);
                }

            }
            catch
            {
                // Any failure, including a null string reaching StartsWith, falls back to the
                // BackgroundColor value.
                defaultBackground = System.Windows.Media.Color.FromArgb(BackgroundColor.A, BackgroundColor.R, BackgroundColor.G, BackgroundColor.B);
                backgroundImageSourceString = string.Empty;
            }

            // Same precedence as the color callback: flag, data and list images keep priority over
            // defaultBackground.
            if ((this.nationFlagImage == null)
                       && (this.dataControlImage == null)
                       && (this.defaultListBackground == null))
                this.Background = this.defaultBackground;
        }

        /// <summary>Property string OpacityMask</summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        DefaultValue(""),
        MergableProperty(false),
        Bindable(true)
        ]
        public string OpacityMaskSourceString
        {
            get
            {
                return (string)GetValue(OpacityMaskSourceStringProperty);
            }
            set
            {
                SetValue(OpacityMaskSourceStringProperty, value);
            }
        }

        /// <summary>
        /// Forwards the new string together with the current OpacityMaskStretchMode.
        /// </summary>
        private static void OpacityMaskSourceString_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing)
                return;

            SVUserControl SVUserControl = dobj as SVUserControl;
            if (SVUserControl != null)
                SVUserControl.SetOpacityMaskSourceString((string)e.NewValue, SVUserControl.OpacityMaskStretchMode);
        }

        /// <summary>
        /// Loads the mask the same way as the background image, but with no color fallback and
        /// without excluding SVLottie. A missing file, an empty string or any exception leaves the
        /// local image null. OpacityObjectMask is assigned unconditionally at the end, so in those
        /// cases any earlier mask is cleared.
        /// </summary>
        internal void SetOpacityMaskSourceString(string opacityMaskSourceString, Stretch stretchMode)
        {
            SkiaSharp.SKImage opacityMaskSKImage = null;

            try
            {
                if (opacityMaskSourceString.StartsWith(".."))
                {
                    string directory;
                    if (!string.IsNullOrEmpty(this._filePath))
                        directory = this._filePath;
                    else
                        directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    opacityMaskSourceString = System.IO.Path.Combine(directory, opacityMaskSourceString.Substring(3));
                }
                if (!string.IsNullOrEmpty(opacityMaskSourceString))
                    if (((System.Windows.Application.Current.Resources[GetResource(opacityMaskSourceString)] == null)
                        || !(System.Windows.Application.Current.Resources[GetResource(opacityMaskSourceString)] is SkiaSharp.SKImage)))
                    {
                        if (File.Exists(opacityMaskSourceString))
                        {
                            opacityMaskSKImage = GetSKImage(opacityMaskSourceString, true);
                            System.Windows.Application.Current.Resources[GetResource(opacityMaskSourceString)] = opacityMaskSKImage;
                        }
                    }
                    else
                    {
                        // Sometimes files don't exists in resources
                        try
                        {
                            opacityMaskSKImage = (SkiaSharp.SKImage)System.Windows.Application.Current.Resources[GetResource(opacityMaskSourceString)];
                        }
                        catch
                        {
                            if (File.Exists(opacityMaskSourceString))
                            {
                                opacityMaskSKImage = GetSKImage(opacityMaskSourceString, true);
                                System.Windows.Application.Current.Resources[GetResource(opacityMaskSourceString)] = opacityMaskSKImage;
                            }
                        }
                    }
            }
            catch
            {
            }

            OpacityObjectMask = opacityMaskSKImage;
        }
        #endregion BackgroundColor property

        #region BackgroundList property
        /// <summary>
        /// Crops a strip of this control's width and height from a shared image, starting at row
        /// position. With Width 200, Height 50 and position 100 the rectangle runs from (0,100) to
        /// (200,150). Once defaultListBackground is non-null, later color and image-string changes
        /// no longer replace Background.
        /// </summary>
        internal void SetBackgroundListImage(SkiaSharp.SKImage original, int position)
        {
            SkiaSharp.SKImage target = original.Subset(new SkiaSharp.SKRectI(0, position, (int)this.Width, position + (int)this.Height));
            defaultListBackground = defaultBackground = target;
            Background = defaultBackground;
        }
        #endregion BackgroundList property

        #region InDirSourceString property

        /// <summary>Property string InDirSource</summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        DefaultValue(""),
        MergableProperty(false),
        Bindable(true)
        ]
        public string InDirSourceString
        {
            get
            {
                return (string)GetValue(InDirSourceStringProperty);
            }
            set
            {
                SetValue(InDirSourceStringProperty, value);
            }
        }

        /// <summary>
        /// Forwards the new directory string unless the application is closing.
        /// </summary>
        private static void InDirSourceString_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing)
                return;

            SVUserControl SVUserControl = dobj as SVUserControl;
            if (SVUserControl != null)
                SVUserControl.SetInDirSourceString((string)e.NewValue);
        }

        /// <summary>
        /// Loads the in frame sequence from a directory into inListSKImage and sets
        /// maximumInFrameIndex to its count, or to null when nothing loads. The list is cached
        /// under the directory's resource key, so another load of the same directory reuses it.
        /// </summary>
        private void SetInDirSourceString(string inDirSourceString)
        {
            try
            {
                if (inDirSourceString.StartsWith(".."))
                {
                    string directory;
                    if (!string.IsNullOrEmpty(this._filePath))
                        directory = this._filePath;
                    else
                        directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    inDirSourceString = System.IO.Path.Combine(directory, inDirSourceString.Substring(3));
                }
                // On a cache miss the directory is scanned for .jpg, .jpeg, .png, .gif and .bmp
                // files only. Frame order follows that pattern order first, then the order
                // Directory.GetFiles returns within each pattern.
                if (!string.IsNullOrEmpty(inDirSourceString))
                    if ((System.Windows.Application.Current.Resources[GetResource(inDirSourceString)] == null))
                    {
                        if (Directory.Exists(inDirSourceString))
                        {
                            inListSKImage = new List<SkiaSharp.SKImage>();
                            bool _imagesExist = false;
                            foreach (string _imageType in new string[] { "*.jpg", "*.jpeg", "*.png", "*.gif", "*.bmp" })
                            {
                                foreach (var imageFile in Directory.GetFiles(inDirSourceString, _imageType))
                                {
                                    try
                                    {
                                        // Unless a MemoryStream is cached for the file, it is
                                        // decoded and its SKImage cached; the cached entry is then
                                        // cast and appended. A file that fails to decode or cast
                                        // is skipped by the empty catch and does not stop the
                                        // scan.
                                        if ((System.Windows.Application.Current.Resources[GetResource(imageFile)] == null)
                                        || !(System.Windows.Application.Current.Resources[GetResource(imageFile)] is System.IO.MemoryStream))
                                        {
                                            if (Directory.Exists(inDirSourceString))
                                                System.Windows.Application.Current.Resources[GetResource(imageFile)] = GetSKImage(imageFile, false);
                                        }
                                        inListSKImage.Add((SkiaSharp.SKImage)System.Windows.Application.Current.Resources[GetResource(imageFile)]);
                                        _imagesExist = true;
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            // The cache gets its own list instance, so later changes to
                            // inListSKImage do not alter the cached list; the SKImage objects are
                            // shared. A directory with no loadable image caches nothing.
                            if (_imagesExist)
                            {
                                System.Windows.Application.Current.Resources[GetResource(inDirSourceString)]
                                    = new List<SkiaSharp.SKImage>(inListSKImage);
                            }
                            else
                            {
                                inListSKImage = null;
                            }
                        }
                        else
                        {
                            inListSKImage = null;
                        }
                    }
                    else
                    {
                        // Sometimes files don't exists in resources
                        try
                        {
                            // A cache hit is copied into a new list. If the cached entry is not
                            // such a list, the directory is rescanned taking every file, not only
                            // the image patterns, and failing files are skipped.
                            inListSKImage = new List<SkiaSharp.SKImage>((List<SkiaSharp.SKImage>)System.Windows.Application.Current.Resources[GetResource(inDirSourceString)]);
                        }
                        catch
                        {
                            if (Directory.Exists(inDirSourceString))
                            {
                                inListSKImage = new List<SkiaSharp.SKImage>();
                                bool _imagesExist = false;
                                foreach (var imageFile in Directory.GetFiles(inDirSourceString))
                                {
                                    try
                                    {
                                        inListSKImage.Add(GetSKImage(imageFile, false));
                                        _imagesExist = true;
                                    }
                                    catch
                                    {
                                    }
                                }
                                if (_imagesExist)
                                {
                                    System.Windows.Application.Current.Resources[GetResource(inDirSourceString)]
                                        = new List<SkiaSharp.SKImage>(inListSKImage);
                                }
                                else
                                {
                                    inListSKImage = null;
                                }
                            }
                            else
                            {
                                inListSKImage = null;
                            }
                        }
                    }
                else
                    if (inListSKImage != null)
                {
                    // An empty source that previously had frames drops them and rebuilds the
                    // background from BackgroundFileXamlTemplate and the image string. This
                    // restores what SetShow cleared while frames existed.
                    inListSKImage = null;
                    this.SetBackground(this.BackgroundFileXamlTemplate);
                    SetBackgroundImageSourceString(this.BackgroundImageSourceString);
                }

            }
            catch
            {
            }
            // The frame count becomes maximumInFrameIndex; 12 loaded images give 12, which SetShow
            // tests to start the in sequence. With no list the maximum is null and SetShow skips
            // in frames. A null source string throws inside the try, so the previous list and its
            // count are kept.
            if (inListSKImage != null)
            {
                if ((maximumInFrameIndex == null) && (maximumOutFrameIndex == null) && (maximumActiveFrameIndex == null))
                {
                    maximumInFrameIndex = inListSKImage.Count;
                }
                else
                {
                    maximumInFrameIndex = inListSKImage.Count;
                }
            }
            else
            {
                maximumInFrameIndex = null;
            }
        }
        #endregion InDirSourceString property

        #region ActiveDirSourceString property

        /// <summary>Property string ActiveDirSource</summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        DefaultValue(""),
        MergableProperty(false),
        Bindable(true)
        ]
        public string ActiveDirSourceString
        {
            get
            {
                return (string)GetValue(ActiveDirSourceStringProperty);
            }
            set
            {
                SetValue(ActiveDirSourceStringProperty, value);
            }
        }

        /// <summary>
        /// Forwards the new directory string unless the application is closing.
        /// </summary>
        private static void ActiveDirSourceString_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing)
                return;

            SVUserControl SVUserControl = dobj as SVUserControl;
            if (SVUserControl != null)
                SVUserControl.SetActiveDirSourceString((string)e.NewValue);
        }

        /// <summary>
        /// Works like the in-directory loader but fills activeListSKImage and
        /// maximumActiveFrameIndex. Its cache-miss scan takes every file in the directory rather
        /// than only image extensions.
        /// </summary>
        private void SetActiveDirSourceString(string activeDirSourceString)
        {
            try
            {
                if (activeDirSourceString.StartsWith(".."))
                {
                    string directory;
                    if (!string.IsNullOrEmpty(this._filePath))
                        directory = this._filePath;
                    else
                        directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    activeDirSourceString = System.IO.Path.Combine(directory, activeDirSourceString.Substring(3));
                }
                if (!string.IsNullOrEmpty(activeDirSourceString))
                    if ((System.Windows.Application.Current.Resources[GetResource(activeDirSourceString)] == null))
                    {
                        if (Directory.Exists(activeDirSourceString))
                        {
                            activeListSKImage = new List<SkiaSharp.SKImage>();
                            bool _imagesExist = false;
                            // Each file is decoded and cached unless a MemoryStream is cached for
                            // it; a decode or cast failure skips that file.
                            foreach (var imageFile in Directory.GetFiles(activeDirSourceString))
                            {
                                try
                                {
                                    if ((System.Windows.Application.Current.Resources[GetResource(imageFile)] == null)
                                        || !(System.Windows.Application.Current.Resources[GetResource(imageFile)] is System.IO.MemoryStream))
                                    {
                                        if (Directory.Exists(activeDirSourceString))
                                        {
                                            SkiaSharp.SKImage BMP = GetSKImage(imageFile, false);
                                            System.Windows.Application.Current.Resources[GetResource(imageFile)] = BMP;
                                        }
                                    }
                                    activeListSKImage.Add((SkiaSharp.SKImage)System.Windows.Application.Current.Resources[GetResource(imageFile)]);
                                    _imagesExist = true;
                                }
                                catch
                                {
                                }
                            }
                            // The cached list is a separate instance, as for the in frames.
                            if (_imagesExist)
                            {
                                System.Windows.Application.Current.Resources[GetResource(activeDirSourceString)]
                                     = new List<SkiaSharp.SKImage>(activeListSKImage);
                            }
                            else
                            {
                                activeListSKImage = null;
                            }
                        }
                        else
                        {
                            activeListSKImage = null;
                        }
                    }
                    else
                    {
                        // Sometimes files don't exists in resources
                        try
                        {
                            // On a cache hit the cached list is copied; a failed cast triggers a
                            // rescan of every file.
                            activeListSKImage = new List<SkiaSharp.SKImage>((List<SkiaSharp.SKImage>)System.Windows.Application.Current.Resources[GetResource(activeDirSourceString)]);
                        }
                        catch
                        {
                            if (Directory.Exists(activeDirSourceString))
                            {
                                activeListSKImage = new List<SkiaSharp.SKImage>();
                                bool _imagesExist = false;
                                foreach (var imageFile in Directory.GetFiles(activeDirSourceString))
                                {
                                    try
                                    {
                                        activeListSKImage.Add(GetSKImage(imageFile, false));
                                        _imagesExist = true;
                                    }
                                    catch
                                    {
                                    }
                                }
                                if (_imagesExist)
                                {
                                    System.Windows.Application.Current.Resources[GetResource(activeDirSourceString)]
                                        = new List<SkiaSharp.SKImage>(activeListSKImage);
                                }
                                else
                                {
                                    activeListSKImage = null;
                                }
                            }
                            else
                            {
                                activeListSKImage = null;
                            }
                        }
                    }
                else
                    if (activeListSKImage != null)
                {
                    // Clearing the source after frames existed restores the template and image
                    // background.
                    activeListSKImage = null;
                    this.SetBackground(this.BackgroundFileXamlTemplate);
                    SetBackgroundImageSourceString(this.BackgroundImageSourceString);
                }

            }
            catch
            {
            }
            // The image count becomes maximumActiveFrameIndex, which SetShow uses only when there
            // are no in frames; null disables the active sequence.
            if (activeListSKImage != null)
            {
                if ((maximumInFrameIndex == null) && (maximumOutFrameIndex == null) && (maximumActiveFrameIndex == null))
                {
                    maximumActiveFrameIndex = activeListSKImage.Count;
                }
                else
                {
                    maximumActiveFrameIndex = activeListSKImage.Count;
                }
            }
            else
            {
                maximumActiveFrameIndex = null;
            }
        }
        #endregion ActiveDirSourceString property

        #region OutDirSourceString property

        /// <summary>Property string OutDirSource</summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        DefaultValue(""),
        MergableProperty(false),
        Bindable(true)
        ]
        public string OutDirSourceString
        {
            // Backed by OutDirSourceStringProperty like the other path properties. SetHide starts
            // out frames only when maximumOutFrameIndex is non-null.
            get
            {
                return (string)GetValue(OutDirSourceStringProperty);
            }
            set
            {
                SetValue(OutDirSourceStringProperty, value);
            }
        }
        #endregion OutDirSourceString property
    }
}
