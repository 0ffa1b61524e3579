/*
 * Renders caller-supplied drawings on a dedicated background STA thread, shows the result inside
 * this WPF element, and lets the user pan and zoom it with the mouse. The constructor starts that
 * thread and waits for it to create a VisualTarget bound to the HostVisual, which is the element's
 * single visual child. DrawAsync runs each drawing on the render thread and swaps the finished
 * DrawingVisual in as the target's root. Domain and Background are read and written through the UI
 * dispatcher so the render thread can use them. Pan, zoom and fit all work by replacing
 * RenderTransform.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PriroNex
{
    public class AsyncRenderingCanvas : FrameworkElement
    {

        /// <summary>
        /// Blocks until the render thread has created its VisualTarget, so vt is set before the
        /// constructor returns.
        /// </summary>
        public AsyncRenderingCanvas()
        {
            visual = new HostVisual();
            AddVisualChild(visual);

            SizeChanged += AsyncRenderingCanvas_SizeChanged;
            Loaded += AsyncRenderingCanvas_Loaded;

            var tcs = new TaskCompletionSource<VisualTarget>();

            var thread = new System.Threading.Thread(() =>
            {
                // The VisualTarget must be created on the thread whose dispatcher will own it,
                // which is this one.
                renderDispatcher = Dispatcher.CurrentDispatcher;

                renderDispatcher.Invoke(() => tcs.TrySetResult(new VisualTarget(visual)));

                // Pumps messages on this thread until its dispatcher shuts down, so later
                // InvokeAsync calls from DrawAsync are processed.
                Dispatcher.Run();

            });

            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Name = "ZoomCanvas";
            thread.IsBackground = true;
            thread.Start();

            vt = tcs.Task.Result;
        }

        // 定义依赖属性
        public static readonly DependencyProperty DomainProperty =
           DependencyProperty.Register("Domain", typeof(Rect), typeof(AsyncRenderingCanvas));

        // 背景依赖属性
        public static readonly DependencyProperty BackgroundProperty =
          DependencyProperty.Register("Background", typeof(Brush), typeof(AsyncRenderingCanvas));

        // 创建对象方法
        static AsyncRenderingCanvas()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AsyncRenderingCanvas),
                new FrameworkPropertyMetadata(typeof(AsyncRenderingCanvas)));
        }


        #region Properties  领域


        // 领域
        public Rect Domain
        {
            // Goes through the UI dispatcher so the render thread can read the value inside
            // DrawAsync.
            get => GetValueInDispacther<Rect>(DomainProperty, t => { });
            set => SetValueInDispacther(DomainProperty, value, t => { });
        }

        // 背景
        public Brush Background
        {
            // Brushes are frozen so that a brush created on one thread can be used on the other.
            get => GetValueInDispacther<Brush>(BackgroundProperty, r => r?.Freeze());
            set => SetValueInDispacther(BackgroundProperty, value, r => r?.Freeze());
        }
        #endregion

        #region Public Methods

        // 自适应
        public void ZoomFit()
        {
            // An empty or unset Domain cannot be scaled, so the view falls back to no transform.
            if (Domain.Width <= 0 || Domain.Height <= 0)
            {
                RenderTransform = Transform.Identity;
                return;
            }
            var dx = ActualWidth / Domain.Width;
            var dy = ActualHeight / Domain.Height;
            var matrix = new Matrix();

            // Uses the smaller ratio so the whole Domain fits. For example, an 800x400 element and
            // a 200x200 Domain give dx=4 and dy=2, so the factor is 2; the centre (100,100) maps
            // to (200,200) and is shifted by (200,0) to reach (400,200).
            var distFactor = (dx > dy) ? dy : dx;

            matrix.Scale(distFactor, distFactor);
            var f = matrix.Transform(new Point(Domain.Width / 2 + Domain.Left, Domain.Height / 2 + Domain.Top));
            var t = new Point(ActualWidth / 2, ActualHeight / 2);

            matrix.Translate(t.X - f.X, t.Y - f.Y);
            RenderTransform = new MatrixTransform(matrix);
        }

        #endregion

        #region Canvas member defines

        private HostVisual visual;
        private Dispatcher renderDispatcher;
        private VisualTarget vt;
        private bool isDrawing;
        private Point? draggingPoint;

        protected override int VisualChildrenCount => 1;

        public async Task DrawAsync(Func<DrawingContext, Task> drawing)
        {
            // Requests that arrive while a draw is still running are dropped, not queued.
            if (isDrawing)
                return;

            isDrawing = true;
            try 
            {
                // InvokeAsync yields an operation whose result is the lambda's Task, so the outer
                // await waits for it to be posted and the inner await waits for the drawing to
                // finish.
                await await renderDispatcher.InvokeAsync(async () =>
                {
                    var dv = new DrawingVisual();

                    using (var ctx = dv.RenderOpen())
                    {
                        // Fills the Domain with Background first, so the drawing's bounds cover at
                        // least the Domain.
                        ctx.DrawRectangle(Background, new Pen()
                        {
                            Brush = Brushes.Transparent,
                            Thickness = 0
                        }, Domain);
                        await drawing(ctx);
                    }

                    // Replacing the root makes the new frame appear through the HostVisual in a
                    // single swap.
                    vt.RootVisual = dv;

                });
            }

            finally 
            {
                isDrawing = false;
            }
        }

        #endregion

        #region Visual Override

        /// <summary>
        /// Index 0 is the only valid index and returns the HostVisual.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            return visual;
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // 由于支持拖动，所以忽略原来的命中测试。直接返回命中成功。
            return new PointHitTestResult(this, hitTestParameters.HitPoint);

        }


        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // A double-click refits the view and does not start a drag.
                if(e.ClickCount == 2) 
                {
                    // 双击鼠标缩放至合适大小，重设矩阵
                    ZoomFit();
                    return;
                }

                // 鼠标左键按下时进行拖动的时候
                draggingPoint = e.GetPosition(this);
                // Capturing the mouse keeps OnMouseUp firing even if the pointer leaves the
                // element.
                CaptureMouse();
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && draggingPoint.HasValue)
            {
                // 鼠标左键抬起的时候，结束拖动，将拖动的偏移量应用到变换矩阵
                var p = e.GetPosition(this);
                ReleaseMouseCapture();
                var v = draggingPoint.Value - p;
                var m = RenderTransform.Value;
                // Only the matrix's scale and rotation affect a vector. For example, dragging from
                // (100,100) to (150,120) gives (-50,-20), which becomes (-100,-40) at scale 2, so
                // the view translates by (100,40).
                v = m.Transform(v);
                m.Translate(-v.X, -v.Y);
                RenderTransform = new MatrixTransform(m);
                draggingPoint = null;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // 滚动滚轮以鼠标位置为中心进行缩放
            double z = e.Delta > 0 ? 1.04 : 0.96;
            var m = RenderTransform.Value;
            var p = m.Transform(e.GetPosition(this));
            m.ScaleAt(z, z, p.X, p.Y);
            RenderTransform = new MatrixTransform(m);

        }

        #endregion

        #region Helpers


        /// <summary>
        /// Completes the TaskCompletionSource inside Dispatcher.Invoke, so Result is already set
        /// when it is read.
        /// </summary>
        private T GetValueInDispacther<T>(DependencyProperty dp, Action<T> freeze)
        {
            // 获取实际的属性值
            var tcs = new TaskCompletionSource<T>();

            Dispatcher.Invoke(() =>
            {
                var v = (T)GetValue(dp);
                freeze(v);
                tcs.SetResult(v);
            });

            return tcs.Task.Result;
        }

        private void SetValueInDispacther<T>(DependencyProperty dp, T value, Action<T> freeze)
        {
            //设置实际的属性值
            freeze(value);

            Dispatcher.Invoke(() =>
            {
                SetValue(dp, value);
            });

        }

        private void AsyncRenderingCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // An unset Domain (an all-zero Rect) defaults to the element's own size after layout.
            if (Domain == default(Rect))
            {
                Domain = new Rect(0, 0, ActualWidth, ActualHeight);
            }

            if (Background == null)
            {
                Background = Brushes.Transparent;
            }

        }

        /// <summary>
        /// Every resize refits the Domain, discarding any pan and zoom.
        /// </summary>
        private void AsyncRenderingCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ZoomFit();
        }
        #endregion

        public VisualCollection Children => visual.Children;
    }
}
