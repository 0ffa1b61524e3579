using System;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PriroNex.Class
{
    /// <summary>
    /// Demo watermark laid over the output canvas while the program runs without a licence.
    /// </summary>
    public class DemoAdorner : Adorner
    {
        public DemoAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Draw(drawingContext, AdornedElement.RenderSize, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        /// <summary>Draws the watermark on an area of the given size (also used for the frames sent to the output card).</summary>
        public static void Draw(DrawingContext drawingContext, Size size, double pixelsPerDip)
        {
            if (size.Width <= 0 || size.Height <= 0)
                return;
            FormattedText text = new FormattedText("DEMO", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial Black"),
                Math.Min(size.Width, size.Height) / 4, new SolidColorBrush(Color.FromArgb(110, 255, 255, 255)), pixelsPerDip);
            drawingContext.PushTransform(new RotateTransform(-30, size.Width / 2, size.Height / 2));
            drawingContext.DrawText(text, new Point((size.Width - text.Width) / 2, (size.Height - text.Height) / 2));
            drawingContext.Pop();
        }
    }
}
