/*
 * Draws faint guide lines around an adorned control on a canvas, and hosts a SizeChrome child
 * whose data context is that control so its template can bind to the control. The constructor
 * builds a visual collection holding only the chrome, which VisualChildrenCount, GetVisualChild
 * and ArrangeOverride expose to layout. OnRender draws horizontal lines at the top, the bottom and
 * an optional baseline, and vertical lines at the left and right edges. The line length comes
 * either from the control's own size or from the main window's default size added on each side.
 */
using PriroNex;
using PriroNex.BaseClass;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Documents;

namespace adorners
{
    public class SizeAdorner : Adorner
    {
        private SizeChrome chrome;
        private VisualCollection visuals;
        private ContentControl designerItem;
        /// <summary>
        /// When true, the lines extend past the control by the main window's default width and
        /// height on each side. When false, they stay within the control and the adorner is drawn
        /// at half opacity.
        /// </summary>
        private bool drawLineOutside = true;
        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }
        public SizeAdorner(ContentControl designerItem, bool drawLineOutside = true) : base(designerItem)
        {
            this.drawLineOutside = drawLineOutside;

            SnapsToDevicePixels = true;
            this.designerItem = designerItem;
            chrome = new SizeChrome();

            chrome.DataContext = designerItem;
            visuals = new VisualCollection(this);
            visuals.Add(chrome);
            Opacity = drawLineOutside ? 1 : 0.5;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Pen RenderPen = new Pen(new SolidColorBrush(Color.FromArgb(50, 0, 0, 0)), 2.0);

            // The cast expects an SVUserControl, because item is used straight away for the main
            // window and the size.
            SVUserControl item = AdornedElement as SVUserControl;
            ShowWindow mainwindow = item.GetMainWindow();

            int x = Convert.ToInt32(AdornedElement.GetValue(Canvas.LeftProperty));
            int y = Convert.ToInt32(AdornedElement.GetValue(Canvas.TopProperty));
            // A NaN Width means auto-sized, so the laid-out ActualWidth is used instead; the same
            // applies to Height.
            int w = Convert.ToInt32(double.IsNaN(item.Width) ? item.ActualWidth : item.Width);
            int h = Convert.ToInt32(double.IsNaN(item.Height) ? item.ActualHeight : item.Height);

            // Nothing is drawn unless the control sits directly in a Canvas.
            if (item.Parent is not Canvas parent) return;
            int w2 = Convert.ToInt32(double.IsNaN(parent.Width) ? parent.ActualWidth : parent.Width);
            int h2 = Convert.ToInt32(double.IsNaN(parent.Height) ? parent.ActualHeight : parent.Height);

            // Example with outside lines, a 1920x1080 default window and a 200x50 item: x = 1920
            // and w2 = 1920*2 + 200 = 4040. The horizontal lines then run from -1920 to 2120,
            // which is 1920 past each side of the item.
            if (!drawLineOutside || mainwindow == null)
            {
                x = 0;
                y = 0;
                w2 = w;
                h2 = h;
            }
            else
            {
                x = (int)mainwindow.DefaultWidth;
                y = (int)mainwindow.DefaultHeight;
                w2 = (int)mainwindow.DefaultWidth * 2 + w;
                h2 = (int)mainwindow.DefaultHeight * 2 + h;
            }

            // BaseText, when set, adds a horizontal line that many units above the control's top
            // edge, because its Y is negated.
            if (item.BaseText != null)
            {
                drawingContext.DrawLine(RenderPen,
                    new System.Windows.Point(-x, -item.BaseText.Value),
                    new System.Windows.Point(w2 - x, -item.BaseText.Value)
                );
            }


            // Top edge at y = 0; the bottom edge follows at y = h.
            drawingContext.DrawLine(RenderPen,
                    new System.Windows.Point(-x, 0),
                    new System.Windows.Point(w2 - x, 0)
                   );

            drawingContext.DrawLine(RenderPen,
                    new System.Windows.Point(-x, h),
                    new System.Windows.Point(w2 - x, h)
                   );


            // Left and right edges at x = 0 and x = w, each spanning from -y to h2 - y.
            drawingContext.DrawLine(RenderPen,
                    new System.Windows.Point(0, -y),
                    new System.Windows.Point(0, h2 - y)
                   );

            drawingContext.DrawLine(RenderPen,
                   new System.Windows.Point(w, -y),
                   new System.Windows.Point(w, h2 - y)
              );
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The chrome fills the whole adorned area, so its template lines up with the control's
            // bounds.
            chrome.Arrange(new Rect(new Point(0, 0), arrangeBounds));
            return arrangeBounds;
        }
    }
}
