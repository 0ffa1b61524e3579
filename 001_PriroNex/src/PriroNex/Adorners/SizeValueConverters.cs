/*
 * Supplies binding converters for the size adorner template. One rounds a double, one inverts a
 * transform, and two undo the preview canvas's scale so adorner parts keep their on-screen size at
 * any zoom. TransformResetter and MarginConverter each walk up the visual tree from the bound
 * element to a PreviewWindow ancestor. They cache its xCanvas in a field and read the canvas's
 * ScaleTransform on every conversion. None of the converters converts back: each ConvertBack
 * returns null or UnsetValue.
 */
using PriroNex;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace adorners
{
    public class DoubleFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed as a double, so the bound value must be a double. Math.Round
            // uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4.
            return Math.Round((double)value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    public class TransformInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Transform transform = value as Transform;
            // A null or non-Transform value yields Identity. Transform.Inverse itself returns null
            // when the transform cannot be inverted.
            return (transform == null) ? Transform.Identity : transform.Inverse;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    public class TransformResetter : IValueConverter
    {
        //Questo scala l'oggetto in modo da essere sempre visualizzato con la scala al 100%
        private Canvas xCanvas;
        /// <summary>
        /// The canvas is cached on the first successful lookup and reused by this converter
        /// instance on later calls, so one instance stays tied to one preview canvas.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FrameworkElement element = value as FrameworkElement;
            if (element == null) return DependencyProperty.UnsetValue;
            if (xCanvas == null)
            {
                FrameworkElement el = element;
                // The loop keeps climbing to the root, so when PreviewWindows are nested, the
                // outermost one's canvas is the one kept.
                while (el != null)
                {
                    el = VisualTreeHelper.GetParent(el) as FrameworkElement;

                    if (el != null && el is PreviewWindow)
                    {
                        xCanvas = ((PreviewWindow)el).xCanvas;
                    }
                }
            }

            // The work runs only on the canvas's own thread; a call from any other thread returns
            // UnsetValue.
            if (xCanvas != null && xCanvas.CheckAccess())
            {
                ScaleTransform oldst = xCanvas.RenderTransform as ScaleTransform;

                // The canvas RenderTransform is expected to be a ScaleTransform. Example: a canvas
                // zoomed to 0.5 gives a counter-scale of 2, so the element shows at its unscaled
                // size.
                ScaleTransform scale = new ScaleTransform(1 / oldst.ScaleX, 1 / oldst.ScaleY);
                // The parameter "90" adds a 90 degree rotation after the counter-scale, about the
                // point (1, 0.5) in the element's coordinates.
                if (parameter != null && (parameter as string) == "90")
                {
                    TransformGroup tg = new TransformGroup();
                    RotateTransform rt = new RotateTransform();
                    rt.Angle = 90;
                    rt.CenterX = 1d;
                    rt.CenterY = 0.5d;
                    tg.Children.Add(scale);
                    tg.Children.Add(rt);
                    return tg;
                }
                else
                {
                    return scale;
                }
            }

            return DependencyProperty.UnsetValue;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    public class MarginConverter : IValueConverter
    {
        //Stesso concetto del TransformResetter, in questo caso i margini dell'oggetto stanno all'intero della griglia
        private Canvas xCanvas;
        /// <summary>
        /// Parses the string parameter as an invariant Thickness and divides each side by the
        /// canvas scale, so the margin stays the same on screen. For example, parameter "10" at
        /// zoom 2 gives 5 on each side.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FrameworkElement element = value as FrameworkElement;
            if (element == null) return DependencyProperty.UnsetValue;
            if (xCanvas == null)
            {
                FrameworkElement el = element;
                while (el != null)
                {
                    el = VisualTreeHelper.GetParent(el) as FrameworkElement;

                    if (el != null && el is PreviewWindow)
                    {
                        xCanvas = ((PreviewWindow)el).xCanvas;
                    }
                }
            }

            try
            {
                if (xCanvas != null)
                {
                    // Off the canvas's thread, the scale and the parsed thickness are fetched
                    // through a synchronous Dispatcher.Invoke, and the division then runs on the
                    // caller's thread.
                    if (!xCanvas.Dispatcher.CheckAccess())
                    {
                        Thickness thickness = new Thickness(0);
                        ScaleTransform scale = new ScaleTransform();

                        xCanvas.Dispatcher.Invoke(delegate
                        {
                            scale = xCanvas.RenderTransform as ScaleTransform;

                            ThicknessConverter c = new ThicknessConverter();
                            thickness = (c.ConvertFromInvariantString(parameter as string) as Thickness?).Value;
                        });

                        return new Thickness(thickness.Left / scale.ScaleX, thickness.Top / scale.ScaleY, thickness.Right / scale.ScaleX, thickness.Bottom / scale.ScaleY);
                    }
                    else
                    {
                        ScaleTransform scale = xCanvas.RenderTransform as ScaleTransform;

                        ThicknessConverter c = new ThicknessConverter();
                        Thickness thickness = (c.ConvertFromInvariantString(parameter as string) as Thickness?).Value;

                        return new Thickness(thickness.Left / scale.ScaleX, thickness.Top / scale.ScaleY, thickness.Right / scale.ScaleX, thickness.Bottom / scale.ScaleY);
                    }
                }
            }
            catch { }

            // Any exception inside the try ends here with a zero margin, and so does a missing
            // canvas.
            return new Thickness(0);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
