using System.Collections;
using System.Collections.Generic;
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
        public static VidGrabNoForm.VideoGrabberWPF videoGrabber;

        /// <summary>Fills the element core's state (transitions, fonts) at start.</summary>
        internal static void InitCoreState()
        {
        }

        /// <summary>Fills App.ResourceData with the live-data items at start.</summary>
        internal static void InitDataState()
        {
        }
    }
}
