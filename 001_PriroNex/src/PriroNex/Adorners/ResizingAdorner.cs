using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace adorners
{
    /// <summary>
    /// Selection frame with eight resize handles on the element selected in the Preview window.
    /// </summary>
    public class ResizingAdorner : Adorner
    {
        private const double HandleSize = 8;
        private readonly VisualCollection visuals;
        private readonly Pen framePen = new Pen(Brushes.DodgerBlue, 1);

        public ResizingAdorner(UIElement adornedElement) : base(adornedElement)
        {
            visuals = new VisualCollection(this);
            foreach (HorizontalAlignment h in new[] { HorizontalAlignment.Left, HorizontalAlignment.Center, HorizontalAlignment.Right })
                foreach (VerticalAlignment v in new[] { VerticalAlignment.Top, VerticalAlignment.Center, VerticalAlignment.Bottom })
                {
                    if (h == HorizontalAlignment.Center && v == VerticalAlignment.Center)
                        continue;
                    Thumb thumb = new Thumb
                    {
                        Width = HandleSize, Height = HandleSize, HorizontalAlignment = h, VerticalAlignment = v,
                        Background = Brushes.White, BorderBrush = Brushes.DodgerBlue, BorderThickness = new Thickness(1),
                        Cursor = h == HorizontalAlignment.Center ? Cursors.SizeNS : v == VerticalAlignment.Center ? Cursors.SizeWE
                            : (h == HorizontalAlignment.Left) == (v == VerticalAlignment.Top) ? Cursors.SizeNWSE : Cursors.SizeNESW
                    };
                    thumb.DragDelta += Thumb_DragDelta;
                    visuals.Add(thumb);
                }
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb thumb = (Thumb)sender;
            if (!(AdornedElement is FrameworkElement element))
                return;
            double width = double.IsNaN(element.Width) ? element.ActualWidth : element.Width;
            double height = double.IsNaN(element.Height) ? element.ActualHeight : element.Height;
            double left = Canvas.GetLeft(element), top = Canvas.GetTop(element);

            if (thumb.HorizontalAlignment == HorizontalAlignment.Right)
                element.Width = Math.Max(width + e.HorizontalChange, 1);
            else if (thumb.HorizontalAlignment == HorizontalAlignment.Left)
            {
                double newWidth = Math.Max(width - e.HorizontalChange, 1);
                Canvas.SetLeft(element, (double.IsNaN(left) ? 0 : left) + width - newWidth);
                element.Width = newWidth;
            }
            if (thumb.VerticalAlignment == VerticalAlignment.Bottom)
                element.Height = Math.Max(height + e.VerticalChange, 1);
            else if (thumb.VerticalAlignment == VerticalAlignment.Top)
            {
                double newHeight = Math.Max(height - e.VerticalChange, 1);
                Canvas.SetTop(element, (double.IsNaN(top) ? 0 : top) + height - newHeight);
                element.Height = newHeight;
            }
            InvalidateArrange();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(null, framePen, new Rect(AdornedElement.RenderSize));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = AdornedElement.RenderSize;
            foreach (Thumb thumb in visuals)
            {
                double x = thumb.HorizontalAlignment == HorizontalAlignment.Left ? 0 : thumb.HorizontalAlignment == HorizontalAlignment.Center ? size.Width / 2 : size.Width;
                double y = thumb.VerticalAlignment == VerticalAlignment.Top ? 0 : thumb.VerticalAlignment == VerticalAlignment.Center ? size.Height / 2 : size.Height;
                thumb.Arrange(new Rect(x - HandleSize / 2, y - HandleSize / 2, HandleSize, HandleSize));
            }
            return finalSize;
        }

        protected override int VisualChildrenCount => visuals.Count;

        protected override Visual GetVisualChild(int index) => visuals[index];
    }
}
