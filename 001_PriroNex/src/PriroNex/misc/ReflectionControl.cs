/*
 * A decorator that draws its single child in the top half of its area and a faded, upside-down
 * copy of that child in the bottom half. Measure doubles the child's desired height, and Arrange
 * places the child in the upper half. OnRender paints the lower half with a flipped VisualBrush of
 * the child under an opacity and gradient mask.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace PriroNex
{
    internal class ReflectionControl : Decorator
    {
        private VisualBrush _reflection;
        private LinearGradientBrush _opacityMask;

        public ReflectionControl()
        {
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            // The vertical gradient keeps the painted area opaque down to the middle and fades it
            // to fully transparent at 80% of its height.
            _opacityMask = new LinearGradientBrush();
            _opacityMask.StartPoint = new Point(0, 0);
            _opacityMask.EndPoint = new Point(0,1);
            _opacityMask.GradientStops.Add(new GradientStop(Colors.Black,0));
            _opacityMask.GradientStops.Add(new GradientStop(Colors.Black,0.5));
            _opacityMask.GradientStops.Add(new GradientStop(Colors.Transparent,.8));
            _opacityMask.GradientStops.Add(new GradientStop(Colors.Transparent,1));

            _reflection = new VisualBrush();
            _reflection.Stretch = Stretch.None;
            _reflection.TileMode = TileMode.None;
            // A Y scale of -1 mirrors the brush vertically. Its centre is set at render time, once
            // the size is known.
            _reflection.Transform = new ScaleTransform(1,-1);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (Child == null)
                return new Size(0,0);
            Child.Measure(constraint);
            // A child that wants 100x40 makes this control ask for 100x80, leaving room for the
            // reflection.
            return new Size(Child.DesiredSize.Width, Child.DesiredSize.Height*2);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (Child == null)
                return new Size(0, 0);
            // The child gets only the top half. In an 80-unit-tall arrangement it occupies y 0 to
            // 40.
            Child.Arrange(new Rect(0,0,arrangeBounds.Width,arrangeBounds.Height/2));
            return arrangeBounds;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender (drawingContext);
            
            drawingContext.PushOpacityMask(_opacityMask);
            drawingContext.PushOpacity(0.3);
            // The flip centre sits in the middle of the lower half. For a height of 80, CenterY is
            // 60, so the child's top edge at y 40 maps to y 80, which keeps the mirrored image
            // inside the rectangle drawn below.
            _reflection.Visual = Child;
            ((ScaleTransform) _reflection.Transform).CenterY = 3*ActualHeight/4;
            ((ScaleTransform) _reflection.Transform).CenterX = ActualWidth/2;
            drawingContext.DrawRectangle(_reflection, null, new Rect(0,ActualHeight/2,ActualWidth,ActualHeight/2));
            // One pop for each push, the opacity and then the mask. Otherwise the settings would
            // stay applied to later drawing in this context.
            drawingContext.Pop();
            drawingContext.Pop();
        }

        
    }

}
