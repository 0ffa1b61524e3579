// Stand-in for VidGrabNoForm (the Datastead TVideoGrabber webcam SDK, served by no registry). The webcam
// is a device, so this grabber offers one synthetic device, "Test pattern", whose preview raises
// OnFrameRefresh with colour-bar frames at 25 fps.
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VidGrabNoForm
{
    public enum TCurrentState { cs_Down, cs_Preview }

    public enum TCameraControl { cc_Focus }

    public enum TDialog { dlg_VideoDevice }
}

namespace VidGrabNoForm.VideoGrabberWPF
{
    public class TOn_WPF_FrameRefreshArgs : EventArgs
    {
        public TOn_WPF_FrameRefreshArgs(BitmapSource bitmapSource) { BitmapSource = bitmapSource; }
        public BitmapSource BitmapSource { get; }
    }

    public class VideoGrabber
    {
        private static readonly string[] devices = { "Test pattern" };
        private static readonly string[] sizes = { "640x480", "1280x720", "1920x1080" };
        private Timer timer;
        private int frame, busy;

        public event EventHandler<TOn_WPF_FrameRefreshArgs> OnFrameRefresh;

        /// <summary>The device names, one a line.</summary>
        public string VideoDevices => string.Join(Environment.NewLine, devices);
        public int VideoDevice { get; set; }
        /// <summary>Index of the frame size (see VideoSizeIndex).</summary>
        public int VideoSize { get; set; }
        public TCurrentState CurrentState { get; private set; } = TCurrentState.cs_Down;

        public int VideoSizeIndex(string size) => Array.IndexOf(sizes, size);

        public bool GetNearestVideoSize(double preferredWidth, double preferredHeight, out int width, out int height)
        {
            width = height = 0;
            double best = double.MaxValue;
            foreach (string size in sizes)
            {
                string[] wh = size.Split('x');
                int w = int.Parse(wh[0]), h = int.Parse(wh[1]);
                double distance = Math.Abs(w - preferredWidth) + Math.Abs(h - preferredHeight);
                if (distance < best) { best = distance; width = w; height = h; }
            }
            return true;
        }

        public int CameraControlDefault(TCameraControl control) => 0;

        /// <summary>The test pattern has no lens: there is no camera control to set.</summary>
        public bool SetCameraControl(TCameraControl control, bool setAuto, bool setDefault, int value) => false;

        public bool StartPreview()
        {
            if (VideoDevice < 0 || VideoDevice >= devices.Length)
                return false;
            StopPreview();
            CurrentState = TCurrentState.cs_Preview;
            timer = new Timer(_ => RaiseFrame(), null, 0, 40);
            return true;
        }

        public void StopPreview()
        {
            timer?.Dispose();
            timer = null;
            CurrentState = TCurrentState.cs_Down;
        }

        public void ShowDialog(TDialog dialog)
        {
            string device = VideoDevice >= 0 && VideoDevice < devices.Length ? devices[VideoDevice] : "-";
            string size = VideoSize >= 0 && VideoSize < sizes.Length ? sizes[VideoSize] : sizes[0];
            MessageBox.Show(device + Environment.NewLine + size, dialog.ToString());
        }

        /// <summary>Makes one colour-bar frame with a bar moving across it.</summary>
        private void RaiseFrame()
        {
            if (CurrentState != TCurrentState.cs_Preview || OnFrameRefresh == null || Interlocked.Exchange(ref busy, 1) == 1)
                return;
            try { MakeFrame(); }
            finally { busy = 0; }
        }

        private void MakeFrame()
        {
            string[] wh = sizes[VideoSize >= 0 && VideoSize < sizes.Length ? VideoSize : 0].Split('x');
            int width = int.Parse(wh[0]), height = int.Parse(wh[1]), stride = width * 4;
            uint[] bars = { 0xFFC0C0C0, 0xFFC0C000, 0xFF00C0C0, 0xFF00C000, 0xFFC000C0, 0xFFC00000, 0xFF0000C0 };
            byte[] pixels = new byte[stride * height];
            int moving = frame++ * 8 % width;
            for (int x = 0; x < width; x++)
            {
                uint c = Math.Abs(x - moving) < 8 ? 0xFFFFFFFF : bars[x * bars.Length / width];
                for (int y = 0; y < height; y++)
                {
                    int i = y * stride + x * 4;
                    pixels[i] = (byte)c; pixels[i + 1] = (byte)(c >> 8); pixels[i + 2] = (byte)(c >> 16); pixels[i + 3] = (byte)(c >> 24);
                }
            }
            BitmapSource bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, stride);
            bitmap.Freeze();
            OnFrameRefresh?.Invoke(this, new TOn_WPF_FrameRefreshArgs(bitmap));
        }
    }
}
