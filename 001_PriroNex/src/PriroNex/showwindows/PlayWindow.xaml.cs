using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using PriroNex.BaseClass;
using PriroNex.Class;

namespace PriroNex
{
    /// <summary>
    /// On-air output window. Emulator: a window at the output resolution (multi-monitor: full screen on the chosen monitor).
    /// Test rendering and DeckLink: Start runs a frame loop at the output frame rate that steps the show/hide clocks kept in
    /// App.ListClockGroup and renders the canvas to BGRA frames (FrameRendered event, Capture).
    /// </summary>
    public partial class PlayWindow : ShowWindow, IPlay
    {
        public delegate void FrameRenderedHandler(byte[] bgra, int width, int height);
        private FrameRenderedHandler frameRendered;
        /// <summary>
        /// Each frame of the loop, raised on the loop thread: premultiplied BGRA, width * 4 bytes a row. For a DeckLink output
        /// the loop also starts when the card subscribes (with external key Configuration shows the window without Start).
        /// </summary>
        public event FrameRenderedHandler FrameRendered
        {
            add { frameRendered += value; if (!Emulator) StartFrameLoop(); }
            remove { frameRendered -= value; }
        }

        private readonly bool testRendering;
        private readonly bool useMaxFrameRate;
        private double fps;
        private bool interlaced;
        private volatile bool running;
        private volatile byte[] lastFrame;
        private RenderTargetBitmap frameBitmap;
        private readonly Dictionary<ClockGroup, TimeSpan> clockTimes = new Dictionary<ClockGroup, TimeSpan>();
        private readonly object loopLock = new object();
        private Thread loopThread;

        public bool Emulator { get; }
        public bool MultiMonitor { get; }
        private int treeJoined;
        /// <summary>
        /// False only the first time it is asked: the element tree (Controls) joins the window's events then, and not again when the
        /// same window becomes the current play window later (test-and-set, so it does not depend on when the host hands it over).
        /// </summary>
        public bool IsWindowInitialized => Interlocked.Exchange(ref treeJoined, 1) == 1;

        public PlayWindow(bool emulator, bool demoMode, bool testRendering, bool multiMonitor, bool useExternalKey, BackendType backend, bool useMaxFrameRate)
        {
            InitializeComponent();
            _demoMode = demoMode;
            _preview = false;
            xGrid = PlayGrid;
            xCanvas = PlayCanvas;
            Emulator = emulator;
            MultiMonitor = multiMonitor;
            this.testRendering = testRendering;
            this.useMaxFrameRate = useMaxFrameRate;
            // another instance may send its macro names here (Process.MainWindowHandle can be this window), as to PreviewWindow
            SourceInitialized += (s, e) => System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle).AddHook(WndProc);
            // the webcam's frames (Connection starts the preview) reach WebcamImageReceived through ShowWindow's handler
            SourceInitialized += (s, e) => App.videoGrabber.OnFrameRefresh += videoGrabber_OnFrameRefresh;
            WebcamImageReceived += PlayWindow_WebcamImageReceived;
        }

        /// <summary>A webcam frame (JPEG) shown behind the elements, on this window's thread; null (SetWebcamOff) clears it.</summary>
        private void PlayWindow_WebcamImageReceived(object sender, EventArgsWebcamImageReceived e)
        {
            if (e == null || App.videoGrabber.CurrentState != VidGrabNoForm.TCurrentState.cs_Preview) // a frame posted after the stop
            {
                PlayCanvas.Background = null;
                return;
            }
            BitmapImage frame = new BitmapImage();
            frame.BeginInit();
            frame.CacheOption = BitmapCacheOption.OnLoad;
            frame.StreamSource = new MemoryStream(e.Bitmap);
            frame.EndInit();
            frame.Freeze();
            PlayCanvas.Background = new ImageBrush(frame);
        }

        /// <summary>Interlaced output with max frame rate: each frame is woven from two fields rendered half a frame apart.</summary>
        private bool FieldRendering => interlaced && useMaxFrameRate;

        public void SetResolution(Size size, double fps, bool interlaced)
        {
            SetResolution(size);
            this.fps = fps;
            this.interlaced = interlaced;
            App.Frequency = FieldRendering ? fps * 2 : fps;
        }

        public void Start()
        {
            if (MultiMonitor)
                PlaceOnMonitor();
            if (testRendering || !Emulator)
                StartFrameLoop();
        }

        private void StartFrameLoop()
        {
            lock (loopLock)
            {
                if (fps <= 0 || running)
                    return;
                running = true;
                loopThread = new Thread(FrameLoop) { IsBackground = true, Name = "PlayWindow frames", Priority = ThreadPriority.AboveNormal };
                loopThread.Start();
            }
        }

        public void Stop()
        {
            running = false;
        }

        /// <summary>Copies a frame into the card's buffer: the last one of the loop when it runs, otherwise a newly rendered one.</summary>
        public void Capture(IntPtr videoBuffer)
        {
            byte[] frame = running ? lastFrame : Dispatcher.Invoke(NextFrame);
            if (frame != null)
                Marshal.Copy(frame, 0, videoBuffer, frame.Length);
        }

        private void FrameLoop()
        {
            TimeSpan period = TimeSpan.FromSeconds(1 / fps), due = TimeSpan.Zero;
            Stopwatch watch = Stopwatch.StartNew();
            while (running && loopThread == Thread.CurrentThread && !Dispatcher.HasShutdownStarted)
            {
                int width = 0, height = 0;
                byte[] frame = Dispatcher.Invoke(() => { width = (int)DefaultWidth; height = (int)DefaultHeight; return NextFrame(); });
                if (frame == null)
                    break;
                lastFrame = frame;
                frameRendered?.Invoke(frame, width, height);
                due += period;
                TimeSpan wait = due - watch.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                else if (-wait > period)
                    due = watch.Elapsed;
            }
            lock (loopLock)
                if (loopThread == Thread.CurrentThread)
                    running = false;
        }

        private byte[] NextFrame()
        {
            int width = (int)DefaultWidth, height = (int)DefaultHeight;
            if (xCanvas == null || width <= 0 || height <= 0)
                return null;
            double rate = FieldRendering ? fps * 2 : fps;
            UpdateSprites(xCanvas.Children);
            byte[] frame = RenderCanvas(width, height);
            AdvanceClocks(rate);
            if (FieldRendering)
            {
                UpdateSprites(xCanvas.Children);
                byte[] secondField = RenderCanvas(width, height);
                AdvanceClocks(rate);
                for (int y = 1; y < height; y += 2)
                    Buffer.BlockCopy(secondField, y * width * 4, frame, y * width * 4, width * 4);
            }
            return frame;
        }

        /// <summary>Steps the frame folders and Lottie animations of these elements and their children to the frame time (no timer drives them on this output).</summary>
        private static void UpdateSprites(System.Collections.IList elements)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i] is SVUserControl control)
                {
                    control.UpdateSprite();
                    UpdateSprites(control.Objects.VirtualChildren);
                }
            }
        }

        private byte[] RenderCanvas(int width, int height)
        {
            if (frameBitmap == null || frameBitmap.PixelWidth != width || frameBitmap.PixelHeight != height)
                frameBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            xCanvas.UpdateLayout();
            Rect area = new Rect(0, 0, width, height);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRectangle(new VisualBrush(xCanvas) { Viewbox = area, ViewboxUnits = BrushMappingMode.Absolute, Stretch = Stretch.Fill }, null, area);
                if (_demoMode)
                    DemoAdorner.Draw(dc, area.Size, 1);
            }
            frameBitmap.Clear();
            frameBitmap.Render(visual);
            byte[] pixels = new byte[width * height * 4];
            frameBitmap.CopyPixels(pixels, width * 4, 0);
            return pixels;
        }

        /// <summary>Moves the show/hide clocks of this window's elements (paused by them in test rendering/DeckLink) one step of 1/rate s.</summary>
        private void AdvanceClocks(double rate)
        {
            if (rate <= 0)
                return;
            // SVBaseControl.GetTime() on this output reads the frame time; the first play window drives it
            if (App.PlayWindowList.IndexOf(this) <= 0)
                Globals.Instance.PlayWindowTime += TimeSpan.FromSeconds(1 / rate);
            ClockGroup[] clocks;
            lock (App.ListClockGroup)
                clocks = App.ListClockGroup.ToArray();
            foreach (ClockGroup known in new List<ClockGroup>(clockTimes.Keys))
                if (Array.IndexOf(clocks, known) < 0)
                    clockTimes.Remove(known);
            foreach (ClockGroup clock in clocks)
            {
                if (!clock.CheckAccess() || clock.Controller == null)
                    continue;
                clockTimes.TryGetValue(clock, out TimeSpan time);
                clockTimes[clock] = time += TimeSpan.FromSeconds(1 / rate);
                clock.Controller.SeekAlignedToLastTick(time, TimeSeekOrigin.BeginTime);
            }
        }

        /// <summary>Multi-monitor: full screen on the monitor chosen at Start (Configuration's monitor id, 1 = first; 0 = a normal window).</summary>
        private void PlaceOnMonitor()
        {
            int monitor = Application.Current.Dispatcher.Invoke(() =>
                ((MainWindow)Application.Current.MainWindow).configuration.PlayWindowMonitor);
            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
            if (monitor <= 0 || screens.Length == 0)
                return;
            System.Drawing.Rectangle bounds = screens[Math.Min(monitor, screens.Length) - 1].Bounds;
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            Size screen = new Size(bounds.Width / dpi.DpiScaleX, bounds.Height / dpi.DpiScaleY);
            if (DefaultWidth <= 0 || DefaultHeight <= 0)
                SetResolution(screen);
            ResetResolution(screen.Width / DefaultWidth, screen.Height / DefaultHeight);
            SizeToContent = SizeToContent.Manual;
            WindowState = WindowState.Normal;
            Left = bounds.Left / dpi.DpiScaleX;
            Top = bounds.Top / dpi.DpiScaleY;
            SetFullScreen();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Stop();
            App.videoGrabber.OnFrameRefresh -= videoGrabber_OnFrameRefresh;
            if (!App.Closing)
                ClearControls();
            Window_Closing();
        }
    }
}
