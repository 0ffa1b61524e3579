/*
 * Wraps one SVUserControl as a flat set of get/set properties, most of which read or write one
 * member of the control, so callers can read and edit the control through a single object. A few
 * members convert or compute instead. Left and Top go through the Canvas attached properties, and
 * ForeColor converts between System.Drawing and WPF colours. FontName maps the control's FontUri
 * to an entry of App.FontList. The constructor subscribes weakly to the control's Unloaded event,
 * and once the control has left the logical tree, Dispose unsubscribes and drops the reference.
 */
using PriroNex.BaseClass;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;
using System.Linq;

namespace PriroNex
{
    public class SVProperty
    {
        /// <summary>
        /// Every property and method below dereferences this field, so after Dispose sets it to
        /// null any further access throws NullReferenceException; the wrapper must not be used once
        /// it is disposed.
        /// </summary>
        private SVUserControl _control;

        public delegate void RefreshPropertyHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised only through OnRefreshProperty; nothing in this class raises it by itself when a
        /// control value changes.
        /// </summary>
        public event RefreshPropertyHandler RefreshProperty;

        /// <summary>
        /// Subscribes through ThreadedWeakEventManager, which passes the handler to the WPF
        /// WeakEventManager, so the control's Unloaded event does not keep this wrapper alive. A
        /// null control makes that helper return without subscribing.
        /// </summary>
        public SVProperty(SVUserControl control)
        {
            _control = control;
            ThreadedWeakEventManager.AddHandler<SVUserControl, RoutedEventArgs>(this, _control, "Unloaded", SVUnloaded);
        }

        /// <summary>
        /// Unloaded can also fire while the control still has a logical parent; in that case the
        /// wrapper stays subscribed and usable, and it is disposed only once the control is
        /// detached from the logical tree.
        /// </summary>
        public virtual void SVUnloaded(object sender, RoutedEventArgs e)
        {
            // only remove event if control is deleted
            if (_control != null && LogicalTreeHelper.GetParent(_control) == null)
            {
                Dispose();
            }
        }


        /// <summary>
        /// A second call does nothing because of the null check. The handler is removed before the
        /// field is cleared because RemoveHandler needs the control as the event source.
        /// </summary>
        public virtual void Dispose()
        {
            if (_control != null)
            {
                ThreadedWeakEventManager.RemoveHandler<SVUserControl, RoutedEventArgs>(this, _control, "Unloaded", SVUnloaded);
                _control = null;
            }
        }

        /// <summary>
        /// These queries forward straight to the control and describe where it sits (inside a dock
        /// panel or a Lottie host); nothing is stored in this class.
        /// </summary>
        public bool IsDockPanelChild()
        {
            return _control.IsSVDockPanelChild;
        }

        public bool IsLottieChild()
        {
            return _control.IsSVLottieChild;
        }

        public SVLottie GetSVLottieParent()
        {
            return _control.GetSVLottieParent();
        }

        /// <summary>
        /// Both layer-name methods pass through whatever list the control builds; this class
        /// neither caches nor copies it.
        /// </summary>
        public List<string> GetLottieLayersName()
        {
            return _control.GetLottieLayersName();
        }

        public List<string> GetLottieLayersNameWithInfo()
        {
            return _control.GetLottieLayersNameWithInfo();
        }

        /// <summary>
        /// From here on, each property without its own comment reads and writes one member of the
        /// control directly, so any validation or side effects are the control's.
        /// </summary>
        public bool AdornerVisible
        {
            get
            { 
                return _control.AdornerVisible; 
            }
            set 
            { 
                _control.AdornerVisible = value; 
            }
        }

        public TimeSpan VisibilityDuration
        {
            get
            { 
                return _control.VisibilityDuration; 
            }
            set 
            { 
                _control.VisibilityDuration = value; 
            }
        }

        public TimeSpan TimeToHide
        {
            get
            { 
                return _control.TimeToHide; 
            }
            set 
            { 
                _control.TimeToHide = value; 
            }
        }

        public TimeSpan TimeToShow
        {
            get
            { 
                return _control.TimeToShow; 
            }
            set 
            { 
                _control.TimeToShow = value; 
            }
        }

        public string Title
        {
            get
            {
                return _control.Title;
            }
            set
            {
                _control.Title = value;
            }
        }

        /// <summary>
        /// Left and Top are the Canvas.Left and Canvas.Top attached values rather than control
        /// members; if the control was never positioned, the getter returns the WPF default,
        /// double.NaN.
        /// </summary>
        public double Left
        {
            get
            {
                return (double)_control.GetValue(Canvas.LeftProperty);
            }
            set
            {
                _control.SetValue(Canvas.LeftProperty, value);
            }
        }

        public double Top
        {
            get
            {
                return (double)_control.GetValue(Canvas.TopProperty);
            }
            set
            {
                _control.SetValue(Canvas.TopProperty, value);
            }
        }

        public int ZIndex
        {
            get
            { 
                return  _control.ZIndex; 
            }
            set 
            { 
                _control.ZIndex = value; 
            }
        }

        public int TabOrder
        {
            get
            { 
                return  _control.TabOrder; 
            }
            set 
            { 
                _control.TabOrder = value; 
            }
        }

        public double Width
        {
            get
            { 
                return _control.Width; 
            }
            set 
            { 
                _control.Width = value; 
            }
        }

        public double Height
        {
            get
            { 
                return _control.Height; 
            }
            set 
            { 
                _control.Height = value; 
            }
        }

        /// <summary>
        /// Exposed as System.Drawing.Color while the control's Foreground is read as A, R, G, B
        /// channels, so each direction rebuilds the colour from its four bytes. For example, ARGB
        /// (255, 0, 128, 255) round-trips unchanged, but a named System.Drawing colour set here
        /// comes back as an unnamed one.
        /// </summary>
        public System.Drawing.Color ForeColor
        {
            get
            { 
                return System.Drawing.Color.FromArgb(_control.Foreground.A, _control.Foreground.R, _control.Foreground.G, _control.Foreground.B);
            }
            set 
            { 
                _control.Foreground = Color.FromArgb(value.A, value.R, value.G, value.B); 
            }
        }

        /// <summary>
        /// Passed through as is, without the per-channel rebuild that ForeColor does.
        /// </summary>
        public System.Drawing.Color BackgroundColor
        {
            get
            { 
               return _control.BackgroundColor;
            }
            set 
            { 
               _control.BackgroundColor = value;
            }
        }

        /// <summary>
        /// BackgroundImage and OpacityMask carry the control's source strings, not loaded images.
        /// </summary>
        public string BackgroundImage
        {
            get
            { 
               return _control.BackgroundImageSourceString;
            }
            set 
            { 
               _control.BackgroundImageSourceString = value;
            }
        }

        public string OpacityMask
        {
            get
            { 
               return _control.OpacityMaskSourceString;
            }
            set 
            { 
               _control.OpacityMaskSourceString = value;
            }
        }

        public string BackgroundFileXamlTemplate
        {
            get
            { 
               return _control.BackgroundFileXamlTemplate;
            }
            set 
            { 
               _control.BackgroundFileXamlTemplate = value;
            }
        }

        public string FontUri
        {
            get
            {
                return _control.FontUri;
            }
            set
            {
                _control.FontUri = value;
            }
        }

        /// <summary>
        /// Read-only display name for FontUri, found in App.FontList by case-insensitive URI match;
        /// an unmatched URI yields string.Empty rather than null.
        /// </summary>
        public string FontName
        {
            get
            {
                int index = -1;
                for (int i = 0; i < App.FontList.Count; i++)
                {
                    if (App.FontList[i].FontUri.ToLowerInvariant() == FontUri.ToLowerInvariant())
                    {
                        index = i;
                        break;
                    }
                }
                if (index == -1)
                {
                    // The test posUnderscore > Length - 7 only accepts an underscore with at most
                    // one character between it and the last four characters, which are kept as the
                    // extension. For "Arial_2.ttf" (length 11), the underscore is at 5, 5 > 4
                    // passes, and the search retries with "Arial.ttf". For "Arial_12.ttf", 5 > 5
                    // fails and no retry is made.
                    int posUnderscore = FontUri.LastIndexOf('_');
                    if (posUnderscore != -1 && posUnderscore > (FontUri.Length - ".ttf".Length - 3))
                    {
                        // Remove the “_number” part
                        string newUri = FontUri.Substring(0, posUnderscore) + FontUri.Substring(FontUri.Length - ".ttf".Length);

                        // Search again in your font list
                        for (int i = 0; i < App.FontList.Count; i++)
                        {
                            if (App.FontList[i].FontUri.ToLowerInvariant() == newUri.ToLowerInvariant())
                            {
                                index = i;
                                break;
                            }
                        }
                    }
                }
                // A miss on both the exact URI and the trimmed URI ends here with an empty name.
                if (index == -1 || index >= App.FontList.Count)
                    return string.Empty;
                return App.FontList[index].FontName;
            }
        }

        /// <summary>
        /// Joins every font name from App.FontList with '|' in list order: names A, B and C give
        /// "A|B|C", and an empty list gives an empty string.
        /// </summary>
        public string FontNames
        {
            get
            {
                string FontList = string.Empty;
                foreach (FontData fontData in App.FontList)
                {
                    if (FontList != string.Empty)
                        FontList += "|";
                    FontList += fontData.FontName;
                }
                return FontList;
            }
        }


        /// <summary>
        /// TransitionName and TransitionNameOut have no setter here; only TransitionIndex and
        /// TransitionIndexOut are writable, and the names are whatever the control reports.
        /// </summary>
        public string TransitionName
        {
            get
            {
                return _control.TransitionName;
            }
        }

        public string TransitionNameOut
        {
            get
            {
                return _control.TransitionNameOut;
            }
        }

        public int TransitionIndex
        {
            get
            {
                return _control.TransitionIndex;
            }
            set
            {   
                _control.TransitionIndex = value;
            }
        }

        public int TransitionIndexOut
        {
            get
            {
                return _control.TransitionIndexOut;
            }
            set
            {   
                _control.TransitionIndexOut = value;
            }
        }

        public TimeSpan ShowTransitionDuration
        {
            get
            {
                return _control.ShowTransitionDuration;
            }
            set
            {
                _control.ShowTransitionDuration = value;
            }
        }

        public TimeSpan HideTransitionDuration
        {
            get
            {
                return _control.HideTransitionDuration;
            }
            set
            {
                _control.HideTransitionDuration = value;
            }
        }

        public TransitionDirection TransitionDirection
        {
            get
            {
                return _control.TransitionDirection;
            }
            set
            {
                _control.TransitionDirection = value;
            }
        }

        public TransitionDirection TransitionDirectionOut
        {
            get
            {
                return _control.TransitionDirectionOut;
            }
            set
            {
                _control.TransitionDirectionOut = value;
            }
        }

        public bool InverseOutTransitionDirection
        {
            get
            {
                return _control.InverseOutTransitionDirection;
            }
            set
            {
                _control.InverseOutTransitionDirection = value;
            }
        }

        public bool ClipTransition
        {
            get
            {
                return _control.ClipTransition;
            }
            set
            {
                _control.ClipTransition = value;
            }
        }

        /// <summary>
        /// The skew angles are written into the SkewTransform instance the control already holds;
        /// no new transform is assigned.
        /// </summary>
        public double SkewTransformAngleX
        {
            get
            {
                return _control.SkewTransform.AngleX;
            }
            set
            {
                _control.SkewTransform.AngleX = value;
            }
        }
        public double SkewTransformAngleY
        {
            get
            {
                return _control.SkewTransform.AngleY;
            }
            set
            {
                _control.SkewTransform.AngleY = value;
            }
        }


        public string InDirSourceString
        {
            get
            {
                return _control.InDirSourceString;
            }
            set
            {
                _control.InDirSourceString = value;
            }
        }

        public string ActiveDirSourceString
        {
            get
            {
                return _control.ActiveDirSourceString;
            }
            set
            {
                _control.ActiveDirSourceString = value;
            }
        }

        public string OutDirSourceString
        {
            get
            {
                return _control.OutDirSourceString;
            }
            set
            {
                _control.OutDirSourceString = value;
            }
        }

        public string LottieFileSourceString
        {
            get
            {
                return _control.LottieFileSourceString;
            }
            set
            {
                _control.LottieFileSourceString = value;
            }
        }

        public int SpriteTimeLapse
        {
            get
            {
                return _control.SpriteTimeLapse;
            }
            set
            {
                _control.SpriteTimeLapse = value;
            }
        }

        /// <summary>
        /// These three flags are read-only here and come straight from the control.
        /// </summary>
        public bool TransitionHasDirection
        {
            get
            {
                return _control.TransitionHasDirection;
            }
        }

        public bool TransitionOutHasDirection
        {
            get
            {
                return _control.TransitionOutHasDirection;
            }
        }

        public bool TransitionHasRotationDegree
        {
            get
            {
                return _control.TransitionHasRotationDegree;
            }
        }

        public double RotationDegree
        {
            get
            {
                return _control.RotationDegree;
            }
            set
            {
                _control.RotationDegree = value;
            }
        }

        public bool UseRealWidthWithSkew
        {
            get
            {
                return _control.UseRealWidthWithSkew;
            }
            set
            {
                _control.UseRealWidthWithSkew = value;
            }
        }


        public bool UseRealHeightWithSkew
        {
            get
            {
                return _control.UseRealHeightWithSkew;
            }
            set
            {
                _control.UseRealHeightWithSkew = value;
            }
        }

        public Stretch StretchMode
        {
            get
            {
                return _control.StretchMode;
            }
            set
            {
                _control.StretchMode = value;
            }
        }

        public Stretch OpacityMaskStretchMode
        {
            get
            {
                return _control.OpacityMaskStretchMode;
            }
            set
            {
                _control.OpacityMaskStretchMode = value;
            }
        }

        public string CustomTransitionIn
        {
            get
            {
                return _control.CustomTransitionIn;
            }
            set
            {
                _control.CustomTransitionIn = value;
            }
        }

        public string CustomTransitionOut
        {
            get
            {
                return _control.CustomTransitionOut;
            }
            set
            {
                _control.CustomTransitionOut = value;
            }
        }

        public string LottieLayer
        {
            get
            {
                return _control.LottieLayer;
            }
            set
            {
                _control.LottieLayer = value;
            }
        }

        public string MarginElement
        {
            get
            {
                return _control.MarginElement;
            }
            set
            {
                _control.MarginElement = value;
            }
        }

        public bool RefreshOnTickStopEvent
        {
            get
            {
                return _control.RefreshOnTickStopEvent;
            }
            set
            {
                _control.RefreshOnTickStopEvent = value;
            }
        }

        public bool MacroVisibility
        {
            get
            {
                return _control.MacroVisibility;
            }
            set
            {
                _control.MacroVisibility = value;
            }
        }

        /// <summary>
        /// Passes the caller's sender and args through unchanged; with no subscribers it does
        /// nothing.
        /// </summary>
        public void OnRefreshProperty(object sender, EventArgs e)
        {
            if (RefreshProperty != null)
                RefreshProperty(sender, e);
        }
    }
}
