/*
 * Builds and re-times the show and hide transitions of an SVUserControl, and tears the control
 * down when it leaves the UI. SetStoryboardProperties finds the clipping frame by walking up the
 * SVParent chain, or falls back to the main window. It then rebuilds the Storyboard of each visual
 * state from showStoyboard or hideStoyboard: animations are cloned and timed, and their From/To
 * values come from the transition direction. SetStoryboardDelay only re-times the children a
 * previous SetStoryboardProperties call already placed in those storyboards. Both methods keep
 * _maxTimeToShow and _maxTimeToHide as the latest end time of the show and hide animations.
 * Dispose unhooks events, releases shared and heavy resources, and drops references before calling
 * base.Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DynloadXaml;
using PriroNex.Class;
using SkiaSharp;

namespace PriroNex.BaseClass
{
    public abstract partial class SVUserControl : SVBaseControl
    {
        protected void SetStoryboardProperties(TimeSpan delay, Boolean hideImmediatly = false)
        {
            // The delay and the hide-immediately flag are stored only for a play window or a
            // control with no tree view item; the rebuild below runs either way.
            if (_isPlayWindow || _treeViewItem == null)
            {
                delayStoryboardProperty = delay;
                hideImmedialtyStoryboardProperty = hideImmediatly;
            }

            // The two maxima are cleared here so that the loop below can raise them from zero. A
            // hide-immediately call keeps the previous values, and the loop does not update them
            // in that case.
            if (!hideImmediatly)
            {
                _maxTimeToHide = TimeSpan.Zero;
                _maxTimeToShow = TimeSpan.Zero;
            }

            // Both visual states are rebuilt only when a show storyboard exists. With
            // showStoyboard null, the hide state is left as it was, even if hideStoyboard is set.
            if (showStoyboard != null)
            {
                #region Find parent clip per traslazione

                SVUserControl clonecontrol = this;
                SVUserControl successivo = this;

                // x starts as the Canvas.Left value that puts this control's right edge on its
                // parent's left edge. Skew widens the control by Height·tan(angle), with degrees
                // turned into radians by ·2π/360. Example: width 200, Height 100, AngleX 45° gives
                // x = -200 - 100 = -300.
                var x = -GetWidth() - (UseRealWidthWithSkew ? Math.Abs(clonecontrol.Height * Math.Tan(clonecontrol.SkewTransform.AngleX * 2
                                       * Math.PI / 360)) : 0);
                var y = -GetHeight() - (UseRealHeightWithSkew ? Math.Abs(clonecontrol.Width * Math.Tan(clonecontrol.SkewTransform.AngleY * 2
                                        * Math.PI / 360)) : 0);

                var width = 0D;
                var height = 0D;

                // Walks up the parent chain, converting x/y and width/height into this control's
                // Canvas coordinates relative to the clipping ancestor. Each SVParent is cast
                // directly to SVUserControl. The walk stops at the first ancestor whose
                // ClipTransition is true, or when the parent is null.
                while ((clonecontrol = (SVUserControl)clonecontrol.SVParent) != null)
                {
                    // After the first step, x/y subtract the offset of the level just passed.
                    // width/height add the room left to the right of that level, or below it,
                    // inside the next ancestor. Example: ancestor 1000 wide, parent at Left 300
                    // and 400 wide, so the parent's own width is replaced by 1000 - 300, and width
                    // becomes 700. Placing this control at Canvas.Left 700 puts it at ancestor x
                    // 1000, just past the right edge.
                    if (successivo != this)
                    {
                        x += -(double)successivo.GetValue(Canvas.LeftProperty);
                        y += -(double)successivo.GetValue(Canvas.TopProperty);

                        width += clonecontrol.GetWidth() - (double)successivo.GetValue(Canvas.LeftProperty) - successivo.GetWidth();
                        height += clonecontrol.GetHeight() - (double)successivo.GetValue(Canvas.TopProperty) - successivo.GetHeight();
                    }
                    else
                    {
                        // On the first step there is no offset to undo, so the immediate parent's
                        // full size is the Canvas.Left/Top that puts the control just outside that
                        // parent's right or bottom edge.
                        width += clonecontrol.GetWidth();
                        height += clonecontrol.GetHeight();
                    }

                    // successivo always trails one level behind clonecontrol, so the next step can
                    // read the Canvas offset of the level it just came from.
                    successivo = clonecontrol;

                    if (clonecontrol.ClipTransition == true)
                    {
                        break;
                    }
                }

                // A null clonecontrol means no ancestor clips. In that case the main window
                // becomes the frame, and the last level walked is measured against the window's
                // size.
                if (clonecontrol == null)
                {
                    ShowWindow MainWindow = GetMainWindow();
                    Window wnd = MainWindow;
                    if (MainWindow != null)
                    {
                        double wndWidth, wndHeight;

                        if (wnd is ShowWindow)
                        {
                            // For a ShowWindow, the frame is its default size divided by its
                            // scale. Example: DefaultWidth 1920 with Sclx 2 gives a frame 960
                            // wide.
                            wndWidth = (wnd as ShowWindow).DefaultWidth / (wnd as ShowWindow).Sclx;
                            wndHeight = (wnd as ShowWindow).DefaultHeight / (wnd as ShowWindow).Scly;
                        }
                        else
                        {
                            // Width and Height are NaN when not set explicitly, so the laid-out
                            // ActualWidth/ActualHeight are used instead.
                            if (!Double.IsNaN(wnd.Width))
                                wndWidth = wnd.Width;
                            else
                                wndWidth = wnd.ActualWidth;

                            if (!Double.IsNaN(wnd.Height))
                                wndHeight = wnd.Height;
                            else
                                wndHeight = wnd.ActualHeight;
                        }

                        // Uses the same step as inside the loop, with the window as the outer
                        // ancestor. Here the skew overhang of this control is also added to width
                        // and height. If the main window is null, x/y/width/height stay as the
                        // loop left them.
                        if (successivo != this)
                        {
                            x += -(double)successivo.GetValue(Canvas.LeftProperty);
                            y += -(double)successivo.GetValue(Canvas.TopProperty);

                            width += wndWidth - (double)successivo.GetValue(Canvas.LeftProperty) - successivo.GetWidth() + Math.Abs(Height * Math.Tan(SkewTransform.AngleX * 2
                        * Math.PI / 360));
                            height += wndHeight - (double)successivo.GetValue(Canvas.TopProperty) - successivo.GetHeight() + Math.Abs(Height * Math.Tan(SkewTransform.AngleY * 2
                       * Math.PI / 360));
                        }
                        else
                        {
                            width += wndWidth;
                            height += wndHeight;
                        }
                    }
                }

                #endregion

                // Each visual state's Storyboard is emptied and refilled. The transition
                // storyboards are the source, and the state storyboards are what actually plays.
                foreach (VisualState s in visualStateGroup.States)
                {
                    // With no running Application, the rebuild stops at once and any states not
                    // reached yet are left unchanged.
                    if (Application.Current == null) return;

                    SVTranslationStoryboard transition;
                    SVTranslationStoryboardInOut inOut;
                    bool customGridIndex;

                    // Only a state named "ShowState" gets the show transition; every other state
                    // is treated as the hide side.
                    if (s.Name == "ShowState")
                    {
                        inOut = SVTranslationStoryboardInOut.In;
                        transition = showStoyboard;
                        // CustomIndex means the transition's timelines are used as authored,
                        // without retiming, cloning or direction values.
                        customGridIndex = (showStoyboard != null && showStoyboard.Index == SVTranslationStoryboardIndex.CustomIndex) ? true : false;
                    }
                    else
                    {
                        inOut = SVTranslationStoryboardInOut.Out;
                        transition = hideStoyboard;
                        customGridIndex = (hideStoyboard != null && hideStoyboard.Index == SVTranslationStoryboardIndex.CustomIndex) ? true : false;
                    }

                    // obj_Completed is detached before the children are cleared, so that keyframe
                    // animations added earlier do not stay subscribed when the storyboard is
                    // refilled.
                    foreach (var d in s.Storyboard.Children)
                    {
                        d.Completed -= new EventHandler(obj_Completed);
                    }

                    s.Storyboard.Children.Clear();

                    if (transition != null)
                    {
                        foreach (Timeline i in transition.Children)
                        {
                            TransitionDirection direction;

                            // Showing always uses TransitionDirection. Hiding uses it too when
                            // TransitionIndexOut is 0; otherwise it uses TransitionDirectionOut.
                            if (inOut == SVTranslationStoryboardInOut.In || (inOut == SVTranslationStoryboardInOut.Out && TransitionIndexOut == 0))
                            {
                                direction = TransitionDirection;
                            }
                            else
                            {
                                direction = TransitionDirectionOut;
                            }

                            if (customGridIndex == true)
                            {
                                // In the custom case, the transition's own Timeline instances are
                                // added, not copies.
                                s.Storyboard.Children.Add(i);
                            }
                            else if (i is SVDoubleAnimation)
                            {
                                // The source animation stays untouched in the transition. The
                                // clone becomes the real animation, and the second clone may
                                // become a holding animation that covers the wait before it
                                // starts.
                                var sWrapperAnim = (i as SVDoubleAnimation).Clone();
                                var sWrapperAnimCopy = (i as SVDoubleAnimation).Clone();

                                if (inOut == SVTranslationStoryboardInOut.In)
                                {
                                    // The show animation waits for TimeToShow plus the caller's
                                    // delay plus _delayTimeToShow, and runs for
                                    // ShowTransitionDuration.
                                    sWrapperAnim.BeginTime = (TimeToShow + delay + _delayTimeToShow);
                                    sWrapperAnim.Duration = ShowTransitionDuration;
                                }
                                else
                                {
                                    if (hideImmediatly == true)
                                    {
                                        // Hiding immediately collapses the animation to zero
                                        // length at the delay, so the control jumps straight to
                                        // its end value.
                                        sWrapperAnim.BeginTime = delay;
                                        sWrapperAnim.Duration = TimeSpan.Zero;
                                    }
                                    else
                                    {
                                        sWrapperAnim.BeginTime = TimeToHide + delay;
                                        sWrapperAnim.Duration = HideTransitionDuration;
                                    }
                                }

                                // The end time is begin plus duration. Example: begin 0.5 s with
                                // duration 1 s gives 1.5 s, which becomes the new maximum if it is
                                // larger. A Duration with no TimeSpan (Automatic or Forever) adds
                                // nothing.
                                TimeSpan maxtimetoadd = TimeSpan.Zero;

                                if (sWrapperAnim.BeginTime != null)
                                    maxtimetoadd = maxtimetoadd + (TimeSpan)(sWrapperAnim.BeginTime);

                                if (sWrapperAnim.Duration.HasTimeSpan)
                                    maxtimetoadd = maxtimetoadd + sWrapperAnim.Duration.TimeSpan;

                                if (hideImmediatly == false)
                                {
                                    if (inOut == SVTranslationStoryboardInOut.In)
                                    {
                                        if (maxtimetoadd > _maxTimeToShow)
                                            _maxTimeToShow = maxtimetoadd;
                                    }
                                    else
                                    {
                                        if (maxtimetoadd > _maxTimeToHide)
                                            _maxTimeToHide = maxtimetoadd;
                                    }
                                }

                                // SetTimeline is called once BeginTime and Duration are final, but
                                // before From/To are set below.
                                sWrapperAnim.SetTimeline();

                                // "Direction" animations slide the control in from outside the
                                // frame computed above. This is skipped when x is NaN, which is
                                // the case when GetWidth returned NaN.
                                if (sWrapperAnim.IDString == "Direction" && !double.IsNaN(x))
                                {
                                    string tproperty = string.Empty;
                                    double dvalue;

                                    // Top uses y (above the frame), Down uses height (below it),
                                    // the Right family uses width (past the right edge), and
                                    // everything else uses x (past the left edge). The diagonal
                                    // directions therefore slide horizontally only.
                                    switch (direction)
                                    {
                                        case TransitionDirection.Top:
                                            {
                                                tproperty = "(Canvas.Top)";
                                                dvalue = y;
                                            }
                                            break;
                                        case TransitionDirection.Down:
                                            {
                                                tproperty = "(Canvas.Top)";
                                                dvalue = height;
                                            }
                                            break;
                                        case TransitionDirection.Right:
                                        case TransitionDirection.TopRight:
                                        case TransitionDirection.DownRight:
                                            {
                                                tproperty = "(Canvas.Left)";
                                                dvalue = width;
                                            }
                                            break;
                                        case TransitionDirection.Left:
                                        case TransitionDirection.TopLeft:
                                        case TransitionDirection.DownLeft:
                                        default:
                                            {
                                                tproperty = "(Canvas.Left)";
                                                dvalue = x;
                                            }
                                            break;
                                    }

                                    if (!double.IsNaN(dvalue))
                                    {
                                        // Showing moves from off-frame with To unset; hiding moves
                                        // to off-frame with From unset. In each case the other end
                                        // is left to the animation's own null handling.
                                        if (inOut == SVTranslationStoryboardInOut.In)
                                        {
                                            sWrapperAnim.From = dvalue;
                                            sWrapperAnim.To = null;
                                        }
                                        else
                                        {
                                            sWrapperAnim.To = dvalue;
                                            sWrapperAnim.From = null;
                                        }

                                        if (!string.IsNullOrEmpty(tproperty))
                                        {
                                            Storyboard.SetTargetProperty(sWrapperAnim, new PropertyPath(tproperty));
                                            // The copy gets the same target property, so a holding
                                            // animation made from it drives the same Canvas
                                            // property.
                                            Storyboard.SetTargetProperty(sWrapperAnimCopy, new PropertyPath(tproperty));
                                        }

                                    }
                                }
                                else if (sWrapperAnim.IDString == "ScaleX")
                                {
                                    double defaultvalue = 1;
                                    double newvalue = 1;
                                    // Horizontal and diagonal directions grow the scale from 0 to
                                    // 1. Top, Down and any other value animate 1 to 1, so there is
                                    // no visible scaling.
                                    switch (direction)
                                    {
                                        case TransitionDirection.Left:
                                        case TransitionDirection.Right:
                                        case TransitionDirection.TopRight:
                                        case TransitionDirection.TopLeft:
                                        case TransitionDirection.DownRight:
                                        case TransitionDirection.DownLeft:
                                            {
                                                defaultvalue = 0;
                                                newvalue = 1;
                                            }
                                            break;
                                        default:
                                            {
                                                defaultvalue = 1;
                                                newvalue = 1;
                                            }
                                            break;
                                    }

                                    // Hiding swaps the two ends, so the same values run in
                                    // reverse.
                                    if (inOut == SVTranslationStoryboardInOut.In)
                                    {
                                        sWrapperAnim.From = defaultvalue;
                                        sWrapperAnim.To = newvalue;
                                    }
                                    else
                                    {
                                        sWrapperAnim.To = defaultvalue;
                                        sWrapperAnim.From = newvalue;
                                    }
                                }
                                else if (sWrapperAnim.IDString == "ScaleY")
                                {
                                    double defaultvalue = 1;
                                    double newvalue = 1;

                                    // This is the vertical counterpart of ScaleX: the Top, Down
                                    // and diagonal directions scale Y from 0; the others hold at
                                    // 1.
                                    switch (direction)
                                    {

                                        case TransitionDirection.Top:
                                        case TransitionDirection.Down:
                                        case TransitionDirection.TopRight:
                                        case TransitionDirection.DownRight:
                                        case TransitionDirection.TopLeft:
                                        case TransitionDirection.DownLeft:
                                            {
                                                defaultvalue = 0;
                                                newvalue = 1;
                                            }
                                            break;
                                        default:
                                            {
                                                defaultvalue = 1;
                                                newvalue = 1;
                                            }
                                            break;
                                    }

                                    if (inOut == SVTranslationStoryboardInOut.In)
                                    {
                                        sWrapperAnim.From = defaultvalue;
                                        sWrapperAnim.To = newvalue;
                                    }
                                    else
                                    {
                                        sWrapperAnim.To = defaultvalue;
                                        sWrapperAnim.From = newvalue;
                                    }
                                }
                                else if (sWrapperAnim.IDString == "TranslateX")
                                {
                                    double defaultvalue = 0;
                                    double newvalue = 0;

                                    // The Left family starts half the control's Width to the left,
                                    // and the Right family half to the right. Example: Width 200
                                    // gives -100 or 100, ending at 0. Other directions leave both
                                    // ends at 0.
                                    switch (direction)
                                    {
                                        case TransitionDirection.Left:
                                        case TransitionDirection.TopLeft:
                                        case TransitionDirection.DownLeft:
                                            {
                                                defaultvalue = -Width / 2;
                                                newvalue = 0;

                                            }
                                            break;
                                        case TransitionDirection.Right:
                                        case TransitionDirection.TopRight:
                                        case TransitionDirection.DownRight:
                                            {
                                                defaultvalue = Width / 2;
                                                newvalue = 0;
                                            }
                                            break;
                                    }


                                    if (inOut == SVTranslationStoryboardInOut.In)
                                    {
                                        sWrapperAnim.From = defaultvalue;
                                        sWrapperAnim.To = newvalue;
                                    }
                                    else
                                    {
                                        sWrapperAnim.To = defaultvalue;
                                        sWrapperAnim.From = newvalue;
                                    }
                                }
                                else if (sWrapperAnim.IDString == "TranslateY")
                                {
                                    double defaultvalue = 0;
                                    double newvalue = 0;

                                    // This uses GetHeight, not Height. The Top family starts half
                                    // the height above, and the Down family half below, ending at
                                    // 0.
                                    switch (direction)
                                    {
                                        case TransitionDirection.Top:
                                        case TransitionDirection.TopLeft:
                                        case TransitionDirection.TopRight:
                                            {
                                                defaultvalue = -GetHeight() / 2;
                                                newvalue = 0;

                                            }
                                            break;
                                        case TransitionDirection.Down:
                                        case TransitionDirection.DownLeft:
                                        case TransitionDirection.DownRight:
                                            {
                                                defaultvalue = GetHeight() / 2;
                                                newvalue = 0;
                                            }
                                            break;
                                    }


                                    if (inOut == SVTranslationStoryboardInOut.In)
                                    {
                                        sWrapperAnim.From = defaultvalue;
                                        sWrapperAnim.To = newvalue;
                                    }
                                    else
                                    {
                                        sWrapperAnim.To = defaultvalue;
                                        sWrapperAnim.From = newvalue;
                                    }
                                }
                                else if (sWrapperAnim.IDString == "Rotation")
                                {
                                    // Showing rotates from RotationDegree back to 0; hiding
                                    // rotates from 0 to RotationDegree.
                                    double defaultvalue = RotationDegree;
                                    double newvalue = 0;

                                    if (inOut == SVTranslationStoryboardInOut.In)
                                    {
                                        sWrapperAnim.From = defaultvalue;
                                        sWrapperAnim.To = newvalue;
                                    }
                                    else
                                    {
                                        sWrapperAnim.To = defaultvalue;
                                        sWrapperAnim.From = newvalue;
                                    }
                                }

                                // When the animation starts at frame 0 but after a nonzero
                                // BeginTime, the copy holds the From value for the whole wait.
                                // Example: BeginTime 2 s makes a 2 s copy from From to From, so
                                // the property sits at its start value instead of its base value
                                // until the real animation begins.
                                if (sWrapperAnim.BeginFrame == 0)
                                {
                                    if (sWrapperAnim.BeginTime != TimeSpan.Zero)
                                    {
                                        sWrapperAnimCopy.From = sWrapperAnim.From;
                                        sWrapperAnimCopy.To = sWrapperAnim.From;
                                        sWrapperAnimCopy.Duration = new Duration((TimeSpan)sWrapperAnim.BeginTime);
                                        // The holding copy starts at delay plus _delayTimeToShow,
                                        // for both show and hide. IsAuto marks it so that
                                        // SetStoryboardDelay re-times it by the same rule and
                                        // leaves it out of the maxima.
                                        sWrapperAnimCopy.BeginTime = delay + _delayTimeToShow;
                                        sWrapperAnimCopy.IsAuto = true;
                                        sWrapperAnimCopy.SetTimeline();

                                        // The copy is added before the real animation, so both
                                        // target the same property and the later child takes over
                                        // once it begins.
                                        s.Storyboard.Children.Add(sWrapperAnimCopy);
                                    }
                                }

                                s.Storyboard.Children.Add(sWrapperAnim);

                            }
                            else if (i is ObjectAnimationUsingKeyFrames)
                            {
                                var vguiAnimation = i as ObjectAnimationUsingKeyFrames;
                                // obj_Completed is attached to the shared source animation itself,
                                // not a clone. That is why the detach loops, here and in Dispose,
                                // run over the storyboard children.
                                vguiAnimation.Completed += new EventHandler(obj_Completed);

                                TimeSpan begintime;

                                if (inOut == SVTranslationStoryboardInOut.In)
                                {
                                    // If this is the transition's only child, a show keyframe
                                    // animation fires after the show duration has elapsed.
                                    // Otherwise it fires when the show begins. When hiding, it
                                    // fires after the hide duration, or at the delay alone when
                                    // hiding immediately.
                                    if (transition.Children.Count == 1)
                                        begintime = TimeToShow + ShowTransitionDuration + delay + _delayTimeToShow;
                                    else
                                        begintime = TimeToShow + delay + _delayTimeToShow;
                                }
                                else
                                {
                                    if (hideImmediatly == true)
                                        begintime = delay;
                                    else
                                        begintime = TimeToHide + HideTransitionDuration + delay;
                                }

                                if (hideImmediatly == false)
                                {
                                    if (inOut == SVTranslationStoryboardInOut.In)
                                    {
                                        // A keyframe time only raises a maximum that is already
                                        // nonzero. With no double animations in the transition,
                                        // the maximum stays zero.
                                        if (_maxTimeToShow != TimeSpan.Zero && begintime > _maxTimeToShow)
                                            _maxTimeToShow = begintime;
                                    }
                                    else
                                    {
                                        if (_maxTimeToHide != TimeSpan.Zero && begintime > _maxTimeToHide)
                                            _maxTimeToHide = begintime;
                                    }
                                }

                                // Only the first keyframe is moved, so each such animation needs
                                // at least one keyframe.
                                vguiAnimation.KeyFrames[0].KeyTime = KeyTime.FromTimeSpan(begintime);

                                s.Storyboard.Children.Add(vguiAnimation);
                            }
                            else
                            {
                                // Any other timeline type is added unchanged and shared with the
                                // transition.
                                s.Storyboard.Children.Add(i);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies new timing to the children already in each state's Storyboard without cloning
        /// anything or changing From/To. It depends on an earlier SetStoryboardProperties call
        /// having filled those storyboards.
        /// </summary>
        protected void SetStoryboardDelay(TimeSpan delay, Boolean hideImmediatly = false)
        {
            // As in SetStoryboardProperties, the maxima are recomputed from zero unless hiding
            // immediately, in which case they keep their old values.
            if (hideImmediatly == false)
            {
                _maxTimeToHide = TimeSpan.Zero;
                _maxTimeToShow = TimeSpan.Zero;
            }

            TimeSpan maxtimetoadd;

            foreach (VisualState s in visualStateGroup.States)
            {
                if (Application.Current == null) return;

                SVTranslationStoryboardInOut custominOut;

                if (s.Name == "ShowState")
                {
                    custominOut = SVTranslationStoryboardInOut.In;
                }
                else
                {
                    custominOut = SVTranslationStoryboardInOut.Out;
                }

                foreach (Timeline i in s.Storyboard.Children)
                {
                    if (i is SVDoubleAnimation)
                    {
                        var vguiAnimation = i as SVDoubleAnimation;

                        // Holding copies only move their start to the delay. Their duration, which
                        // equals the wait they cover, is left as it is.
                        if (vguiAnimation.IsAuto == true)
                            vguiAnimation.BeginTime = delay + _delayTimeToShow;
                        else
                        {
                            // Real animations get the same begin times as in
                            // SetStoryboardProperties, but keep the Duration they were given
                            // there. A hide-immediately rebuild leaves a zero duration; a later
                            // call does not restore it.
                            if (custominOut == SVTranslationStoryboardInOut.In)
                            {
                                vguiAnimation.BeginTime = (TimeToShow + delay + _delayTimeToShow);
                            }
                            else
                            {
                                if (hideImmediatly == true)
                                {
                                    vguiAnimation.BeginTime = delay;
                                }
                                else
                                {
                                    vguiAnimation.BeginTime = TimeToHide + delay;
                                }
                            }


                            // Only non-holding animations count towards the maxima, using begin
                            // plus duration as before.
                            maxtimetoadd = TimeSpan.Zero;
                            if (vguiAnimation.BeginTime != null)
                                maxtimetoadd = maxtimetoadd + (TimeSpan)(vguiAnimation.BeginTime);

                            if (vguiAnimation.Duration.HasTimeSpan)
                                maxtimetoadd = maxtimetoadd + vguiAnimation.Duration.TimeSpan;

                            if (hideImmediatly == false)
                            {
                                if (custominOut == SVTranslationStoryboardInOut.In)
                                {
                                    if (maxtimetoadd > _maxTimeToShow)
                                        _maxTimeToShow = maxtimetoadd;
                                }
                                else
                                {
                                    if (maxtimetoadd > _maxTimeToHide)
                                        _maxTimeToHide = maxtimetoadd;
                                }
                            }
                        }

                        vguiAnimation.SetTimeline();
                    }
                    else if (i is ObjectAnimationUsingKeyFrames)
                    {
                        ObjectAnimationUsingKeyFrames vguiAnimation = i as ObjectAnimationUsingKeyFrames;

                        TimeSpan begintime;

                        if (custominOut == SVTranslationStoryboardInOut.In)
                        {
                            // This counts the state storyboard's current children, holding copies
                            // included, whereas SetStoryboardProperties counts the transition's
                            // children.
                            if (s.Storyboard.Children.Count == 1)
                                begintime = TimeToShow + ShowTransitionDuration + delay + _delayTimeToShow;
                            else
                                begintime = TimeToShow + delay + _delayTimeToShow;
                        }
                        else
                        {
                            if (hideImmediatly == true)
                                begintime = delay;
                            else
                                begintime = TimeToHide + HideTransitionDuration + delay;
                        }

                        if (hideImmediatly == false)
                        {
                            if (custominOut == SVTranslationStoryboardInOut.In)
                            {
                                // As before, a keyframe time only raises a maximum that is already
                                // nonzero.
                                if (_maxTimeToShow != TimeSpan.Zero && begintime > _maxTimeToShow)
                                    _maxTimeToShow = begintime;
                            }
                            else
                            {
                                if (_maxTimeToHide != TimeSpan.Zero && begintime > _maxTimeToHide)
                                    _maxTimeToHide = begintime;
                            }
                        }

                        // Only the first keyframe's time is changed.
                        vguiAnimation.KeyFrames[0].KeyTime = KeyTime.FromTimeSpan(begintime);
                    }
                }
            }
        }

        private void OnStartAnimation(EventArgs e)
        {
            // The handler is copied to a local first, so that an unsubscribe between the null
            // check and the call cannot leave a null to invoke.
            EventHandler handler = StartAnimation;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnEndAnimation(EventArgs e)
        {
            EventHandler handler = EndAnimation;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnVisibilityChanged(VisibilityEventArgs e)
        {
            // The VisibilityEventArgs are passed through the plain EventHandler signature.
            EventHandler handler = VisibilityChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public virtual void SVUnloaded(Object sender, RoutedEventArgs e)
        {
            // The control is disposed only when it has no logical parent. An unload while it is
            // still attached leaves it intact, so it can be loaded again.
            if (LogicalTreeHelper.GetParent(this) == null)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Kept out of designer serialization, so the read-only state is not written into generated
        /// code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsDisposed
        {
            get
            {
                return disposed;
            }
        }

        public override void Dispose()
        {
            // The disposed flag is set before any cleanup, so repeated or re-entrant calls return
            // straight away.
            if (disposed) return;

            disposed = true;

            // A data source reference means an app-wide resource keyed by
            // getDataElabItemName(null) may exist. It is removed, and DataElabProperty is
            // re-pointed at the now empty key.
            if (this.SourceReference != "")
            {
                if (Application.Current.Resources.Contains(getDataElabItemName(null)))
                {
                    Application.Current.Resources.Remove(getDataElabItemName(null));
                }

                this.SourceReference = "";
                this.SetResourceReference(DataElabProperty, this.SourceReference);
            }


            // Database-bound controls are subscribed to the app-wide App.DatabaseView. Those nine
            // events and its ControlList would keep this instance reachable unless they are
            // unhooked here.
            if (this is IDBControl)
            {
                App.DatabaseView.Connected -= new EventHandler(DatabaseView_Connected);
                App.DatabaseView.Disconnected -= new EventHandler(DatabaseView_Disconnected);
                App.DatabaseView.MainDataChanged -= new EventHandler(DatabaseView_MainDataChanged);
                App.DatabaseView.DataSelectionChanged -= new EventHandler(DatabaseView_DataSelectionChanged);
                App.DatabaseView.BibNumberChanged -= new EventHandler(DatabaseView_BibNumberChanged);
                App.DatabaseView.BibNumberBlueChanged -= new EventHandler(DatabaseView_BibNumberBlueChanged);
                App.DatabaseView.RankChanged -= new EventHandler(DatabaseView_RankChanged);
                App.DatabaseView.RankBlueChanged -= new EventHandler(DatabaseView_RankBlueChanged);
                App.DatabaseView.RunChanged -= new EventHandler(DatabaseView_RunChanged);

                App.DatabaseView.ControlList.Remove(this);
            }

            // Unloaded and the shared multimedia timer ticks are removed through
            // ThreadedWeakEventManager, the same manager that is given these handlers.
            ThreadedWeakEventManager.RemoveHandler<SVUserControl, RoutedEventArgs>(this, this, "Unloaded", new EventHandler<RoutedEventArgs>(SVUnloaded));
            ThreadedWeakEventManager.RemoveHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", new EventHandler<EventArgs>(mmTimerVisible_Tick));
            ThreadedWeakEventManager.RemoveHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", new EventHandler<EventArgs>(mmTimerShowGlyph_Tick));

            // timerUpdateImage_Tick is removed only when IsToRedrawAll returns false.
            if (!IsToRedrawAll())
            {
                ThreadedWeakEventManager.RemoveHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", new EventHandler<EventArgs>(timerUpdateImage_Tick));
            }

            if (_treeViewItem != null)
            {
                // The button cleanup is queued on the tree view item's dispatcher, so it runs on
                // that UI thread and only after this method has returned.
                _treeViewItem.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, playDestroyButton, "Click", new EventHandler<EventArgs>(Destroy));
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, playDestroyButton, "Click", new EventHandler<EventArgs>(Play));
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, visibleButton, "Click", new EventHandler<EventArgs>(Visible));

                    visibleButton.Tag = null;
                    visibleButton = null;
                    playDestroyButton.Tag = null;
                    playDestroyButton = null;
                }));
            }

        // For the emulator and DeckLink outputs, a play window removes its clock groups from the
        // shared App.ListClockGroup. The lock on that list is taken first, so other threads never
        // see it half updated.
        if (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink)
            {
                if (_isPlayWindow)
                {
                    lock (App.ListClockGroup)
                    {
                        if (clockGroupShow != null && App.ListClockGroup.Contains(clockGroupShow))
                            App.ListClockGroup.Remove(clockGroupShow);

                        if (clockGroupHide != null && App.ListClockGroup.Contains(clockGroupHide))
                            App.ListClockGroup.Remove(clockGroupHide);
                    }
                }
            }

            clockGroupShow = null;
            clockGroupHide = null;

            // States[0] is taken to be the show state and States[1] the hide state. Their
            // storyboard handlers are detached before the storyboards are dropped.
            VisualState showVisualState = visualStateGroup.States[0] as VisualState;
            showVisualState.Storyboard.Completed -= new EventHandler(ShowStoryboard_Completed);
            showVisualState.Storyboard.CurrentStateInvalidated -= new EventHandler(ShowStoryboard_CurrentStateInvalidated);
            showVisualState.Storyboard.RemoveRequested -= new EventHandler(ShowStoryboard_RemoveRequested);

            VisualState hideVisualState = visualStateGroup.States[1] as VisualState;
            hideVisualState.Storyboard.Completed -= new EventHandler(HideStoryboard_Completed);
            hideVisualState.Storyboard.CurrentStateInvalidated -= new EventHandler(HideStoryboard_CurrentStateInvalidated);
            hideVisualState.Storyboard.RemoveRequested -= new EventHandler(HideStoryboard_RemoveRequested);

            this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(SVIsVisibleChanged);

            this.RemoveBackground();

            // The attached VisualStateGroups collection is cleared before the group's own states
            // are taken apart.
            VisualStateManager.GetVisualStateGroups(this).Clear();

            // Each storyboard child is detached from obj_Completed, cleared and dropped. This cuts
            // the link to the shared transition timelines added to these storyboards.
            foreach (VisualState s in visualStateGroup.States)
            {
                if (s.Storyboard != null)
                {
                    foreach (Timeline t in s.Storyboard.Children)
                    {
                        t.Completed -= new EventHandler(obj_Completed);
                    }

                    s.Storyboard.Children.Clear();
                    s.Storyboard = null;
                }

            }

            visualStateGroup.States.Clear();
            visualStateGroup = null;



            utility = null;
            _containerVisual = null;
            _isEmpty = true;
            labelItemName = null;
            defaultBackground = null;
            defaultListBackground = null;
            backgroundElement = null;
            viewport3D = null;

            // The visual hosted in the 3D viewport is cleared before the reference is dropped.
            if (viewport2DVisual3D != null)
            {
                viewport2DVisual3D.Visual = null;
            }

            viewport2DVisual3D = null;
            meshControl = null;
            mesh = null;
            _treeViewItem = null;
            _contentPresenter = null;
            showStoyboard = null;
            hideStoyboard = null;
            showState = null;
            hideState = null;

            // The image lists are emptied before being dropped.
            if (inListSKImage != null)
            {
                inListSKImage.Clear();
                inListSKImage = null;
            }

            if (activeListSKImage != null)
            {
                activeListSKImage.Clear();
                activeListSKImage = null;
            }

            if (outListSKImage != null)
            {
                outListSKImage.Clear();
                outListSKImage = null;
            }


            inStoryboardTransitionOut = null;
            inStoryboardTransition = null;
            nationFlagImage = null;
            dataControlImage = null;

            // The PropertyChanged handler is removed while DataElab is still reachable; nulling it
            // first would leave the subscription in place.
            if (this.DataElab != null)
                this.DataElab.PropertyChanged -= new PropertyChangedEventHandler(DataElab_ValueChanged);

            this.DataElab = null;
            dataElabItem = null;

            this.Resources.Clear();
            this.DataContext = null;
            this.OpacityMask = null;

            // The Lottie objects are disposed explicitly, not just dropped.
            if (lottieAnimation != null)
            {
                lottieAnimation.Dispose();
                lottieAnimation = null;
            }

            if (lottieVisualization != null)
            {
                lottieVisualization.Dispose();
                lottieVisualization = null;
            }

            // The base class cleanup runs last, after every reference held at this level has been
            // released.
            base.Dispose();
        }

        /// <summary>
        /// Reloads this control's content, binds it to itself, and then does the same for every
        /// nested SVUserControl. A disposed control does nothing.
        /// </summary>
        public void ResetContent()
        {
            if (disposed) return;

            GetContent();

            this.DataContext = this;

            // Objects stays locked during the recursive calls, so each nested control takes its
            // own lock while the parent's is still held.
            lock (Objects)
            {
                foreach (FrameworkElement i in Objects)
                {
                    if (i is SVUserControl)
                    {
                        (i as SVUserControl).ResetContent();
                    }
                }
            }
        }
    }
}
