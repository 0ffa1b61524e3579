using System;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace PriroNex
{
    /// <summary>
    /// Helpers of the single elements: a desktop window grabbed and turned into the SKImage that SVCaptureImage shows
    /// as its Background.
    /// </summary>
    public static partial class GenericFunctions
    {
        /// <summary>A copy of a GDI bitmap (32 bpp ARGB) as an SKImage.</summary>
        public static SKImage ToSKImage(System.Drawing.Bitmap bitmap)
        {
            var rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var data = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                return SKImage.FromPixelCopy(new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul), data.Scan0, data.Stride);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        #region Window capture (user32/gdi32)

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        private static extern bool PrintWindow(IntPtr hWnd, IntPtr hdcBlt, uint nFlags);

        private const uint PW_RENDERFULLCONTENT = 2;

        /// <summary>
        /// The image of the top-level window titled <paramref name="windowName"/> (32 bpp RGB: GDI writes no alpha),
        /// or null when there is none.
        /// </summary>
        public static System.Drawing.Bitmap CaptureWindow(string windowName)
        {
            IntPtr hWnd = FindWindow(null, windowName);
            if (hWnd == IntPtr.Zero || !GetWindowRect(hWnd, out RECT r) || r.Right <= r.Left || r.Bottom <= r.Top)
                return null;

            var bitmap = new System.Drawing.Bitmap(r.Right - r.Left, r.Bottom - r.Top, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                IntPtr hdc = g.GetHdc();
                try
                {
                    PrintWindow(hWnd, hdc, PW_RENDERFULLCONTENT);
                }
                finally
                {
                    g.ReleaseHdc(hdc);
                }
            }
            return bitmap;
        }

        #endregion
    }
}
