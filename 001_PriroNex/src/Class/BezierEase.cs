using System.Globalization;
using System.Linq;

namespace PriroNex.Class
{
    /// <summary>
    /// The control points of the cubic Bezier easing curve (x1, y1, x2, y2), stored in the settings as "BezierEasePoints".
    /// </summary>
    public static class BezierEase
    {
        public static double X1 = 0.25;
        public static double Y1 = 0.1;
        public static double X2 = 0.25;
        public static double Y2 = 1.0;

        public static string toString()
        {
            return string.Join(";", new[] { X1, Y1, X2, Y2 }.Select(p => p.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
