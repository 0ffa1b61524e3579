using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PriroNex.Class;
using SkiaSharp;

namespace PriroNex
{
    /// <summary>
    /// The program-wide state that the elements, the output windows and the pages share.
    /// </summary>
    public partial class App
    {
        public static volatile bool Closing;
        public static DatabaseView DatabaseView;
        public static OutputType OutputTypeGT = OutputType.None;
        public static List<ClockGroup> ListClockGroup = new List<ClockGroup>();
        public static List<SVTranslationStoryboard> ListSVTranslationInStoryboard = new List<SVTranslationStoryboard>();
        public static List<SVTranslationStoryboard> ListSVTranslationOutStoryboard = new List<SVTranslationStoryboard>();
        public static List<string> TransitionNameList = new List<string>();
        public static List<string> TransitionNameOutList = new List<string>();
        public static Hashtable ResourceData = new Hashtable();
        public static List<FontData> FontList = new List<FontData>();
        public static GRContext grContext;
        public static Dictionary<string, SKTypeface> SKTypefaceCache = new Dictionary<string, SKTypeface>();
        public static Dictionary<string, SKTypeface> SKTypefaceCacheByName = new Dictionary<string, SKTypeface>();
        public static double Frequency;
        public static string FlagFolder = "";
        public static double FPS;
        public static WindowType WindowType = WindowType.AllPlayWindows;
        public static List<PlayWindow> PlayWindowList = new List<PlayWindow>();
        public static bool IsForCreateTemplate;
        public static string PriroNexInstance = "";
        public static Undo UndoList = new Undo();
        public static VidGrabNoForm.VideoGrabberWPF.VideoGrabber videoGrabber = new VidGrabNoForm.VideoGrabberWPF.VideoGrabber();

        /// <summary>Fills the element core's state (transitions, fonts) at start.</summary>
        internal static void InitCoreState()
        {
            // TransitionIndex(Out) n plays item n - 1; the Designer lists them by Order after "None" / "Same like In"
            TransitionNameList.Add(MultiLang.ml.ml_string(422, "None"));
            TransitionNameOutList.Add(MultiLang.ml.ml_string(629, "Same like In"));
            string[] names = Enum.GetNames(typeof(SVTranslationStoryboardOrder));
            for (int i = 1; i < names.Length; i++)
            {
                ListSVTranslationInStoryboard.Add(CreateTransition(i, names[i], true));
                ListSVTranslationOutStoryboard.Add(CreateTransition(i, names[i], false));
                TransitionNameList.Add(ListSVTranslationInStoryboard[i - 1].Caption);
                TransitionNameOutList.Add(ListSVTranslationOutStoryboard[i - 1].Caption);
            }
            LoadFontList();
        }

        /// <summary>
        /// A built-in transition: SVDoubleAnimations of opacity, position and the render transform (SVBaseControl.AddRenderTransform:
        /// [0] scale, [2] rotate, [3] translate) that SetStoryboardProperties times and points by IDString, and the Visibility key frame.
        /// </summary>
        private static SVTranslationStoryboard CreateTransition(int index, string name, bool isIn)
        {
            SVTranslationStoryboard transition = new SVTranslationStoryboard
            {
                Caption = System.Text.RegularExpressions.Regex.Replace(name, "(?<=.)([A-Z])", " $1"),
                Order = (SVTranslationStoryboardOrder)index,
                InOut = isIn ? SVTranslationStoryboardInOut.In : SVTranslationStoryboardInOut.Out,
                Index = (SVTranslationStoryboardIndex)index
            };
            if (transition.Index != SVTranslationStoryboardIndex.CustomIndex) // a custom transition is read from its XAML file
            {
                EasingFunctionBase ease = name.Contains("Smooth") ? new CubicEase() : name.Contains("Bounce") ? new BounceEase()
                    : name.Contains("Elastic") ? new ElasticEase() : name == "Pop" ? new BackEase() : (EasingFunctionBase)null;
                if (ease != null)
                    ease.EasingMode = isIn ? EasingMode.EaseOut : EasingMode.EaseIn;
                void Add(string id, DependencyProperty property, int transform)
                {
                    SVDoubleAnimation animation = new SVDoubleAnimation { IDString = id, From = isIn ? 0 : 1, To = isIn ? 1 : 0, EasingFunction = ease };
                    Storyboard.SetTargetProperty(animation, transform < 0 ? new PropertyPath("(0)", property)
                        : new PropertyPath("(0).(1)[" + transform + "].(2)", UIElement.RenderTransformProperty, TransformGroup.ChildrenProperty, property));
                    transition.Children.Add(animation);
                }
                bool zoom = name.StartsWith("Zoom") || name.EndsWith("Zoom") || name == "Pop", grow = name.StartsWith("Grow"), stretch = name.StartsWith("Stretch");
                if (name.Contains("Fade"))
                    Add("", UIElement.OpacityProperty, -1);
                if (name.StartsWith("Slide"))
                    Add("Direction", Canvas.LeftProperty, -1);
                if (zoom || grow || stretch || name == "FlipHorizontal")
                    Add(grow || stretch ? "ScaleX" : "", ScaleTransform.ScaleXProperty, 0);
                if (zoom || grow || stretch || name == "FlipVertical")
                    Add(grow || stretch ? "ScaleY" : "", ScaleTransform.ScaleYProperty, 0);
                if (grow)
                {
                    Add("TranslateX", TranslateTransform.XProperty, 3);
                    Add("TranslateY", TranslateTransform.YProperty, 3);
                }
                if (name.StartsWith("Rotate"))
                    Add("Rotation", RotateTransform.AngleProperty, 2);
                ObjectAnimationUsingKeyFrames visibility = new ObjectAnimationUsingKeyFrames();
                visibility.KeyFrames.Add(new DiscreteObjectKeyFrame(isIn ? Visibility.Visible : Visibility.Hidden, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                Storyboard.SetTargetProperty(visibility, new PropertyPath("(0)", UIElement.VisibilityProperty));
                transition.Children.Add(visibility);
            }
            transition.CreateCopy();
            return transition;
        }

        /// <summary>
        /// FontList: the fonts (.ttf, .otf, each face of a .ttc as "name_n.ttc") of the configured font folder, or of the system
        /// without one, sorted by name; their typefaces go to the caches by FontUri and by name.
        /// </summary>
        internal static void LoadFontList()
        {
            FontList.Clear();
            string folder = PriroNexConfig.Instance.GetRegistryValue<string>("FontFolder");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                folder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return;
            foreach (string file in Directory.GetFiles(folder))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext != ".ttf" && ext != ".otf" && ext != ".ttc")
                    continue;
                SKTypeface typeface;
                for (int face = 0; (typeface = SKTypeface.FromFile(file, face)) != null; face++)
                {
                    int weight = typeface.FontStyle.Weight;
                    string name = typeface.FamilyName
                        + (weight == (int)SKFontStyleWeight.Normal ? "" : " " + (Enum.IsDefined(typeof(SKFontStyleWeight), weight) ? ((SKFontStyleWeight)weight).ToString() : weight.ToString()))
                        + (typeface.FontStyle.Slant == SKFontStyleSlant.Upright ? "" : " Italic");
                    string uri = face == 0 ? file : Path.ChangeExtension(file, null) + "_" + face + Path.GetExtension(file);
                    FontList.Add(new FontData { FontUri = uri, FontName = name });
                    lock (SKTypefaceCache)
                        SKTypefaceCache[uri] = typeface;
                    SKTypefaceCacheByName[name] = typeface;
                    if (ext != ".ttc")
                        break;
                }
            }
            FontList.Sort((a, b) => string.Compare(a.FontName, b.FontName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>Fills App.ResourceData with the live-data items at start.</summary>
        internal static void InitDataState()
        {
            // one item per data name (DataElab.OrderDataType is DataType plus the millisecond items);
            // the same item is an application resource, for the elements' SetResourceReference
            foreach (string orderName in System.Enum.GetNames(typeof(DataElab.OrderDataType)))
            {
                string name = orderName.Substring("Order".Length);
                DataElabItem item = new DataElabItem();
                item.SetDataName(name);
                ResourceData[name] = Current.Resources[name] = item;
            }
            ResourceData["RequestList"] = new CaptionElements();
        }
    }
}
