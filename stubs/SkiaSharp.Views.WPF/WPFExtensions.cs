// Stand-in for SkiaSharp.Views.WPF (its WPF <-> SkiaSharp bitmap conversions; the package is not served for this target).
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace SkiaSharp.Views.WPF
{
    public static class WPFExtensions
    {
        /// <summary>Copies a WPF bitmap into a new premultiplied BGRA SKBitmap.</summary>
        public static SKBitmap ToSKBitmap(this BitmapSource bitmap)
        {
            if (bitmap == null)
                return null;
            BitmapSource source = bitmap.Format == PixelFormats.Pbgra32 ? bitmap : new FormatConvertedBitmap(bitmap, PixelFormats.Pbgra32, null, 0);
            var result = new SKBitmap(new SKImageInfo(source.PixelWidth, source.PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul));
            source.CopyPixels(new Int32Rect(0, 0, source.PixelWidth, source.PixelHeight), result.GetPixels(), result.ByteCount, result.RowBytes);
            return result;
        }

        /// <summary>Copies an SKBitmap into a WPF WriteableBitmap (reused when it has the same size).</summary>
        public static WriteableBitmap ToWriteableBitmap(this SKBitmap bitmap, WriteableBitmap target = null)
        {
            if (bitmap == null || bitmap.Width == 0 || bitmap.Height == 0)
                return null;
            SKBitmap bgra = bitmap;
            if (bitmap.ColorType != SKColorType.Bgra8888 || bitmap.AlphaType != SKAlphaType.Premul)
                bgra = bitmap.Copy(SKColorType.Bgra8888);
            if (target == null || target.PixelWidth != bitmap.Width || target.PixelHeight != bitmap.Height)
                target = new WriteableBitmap(bitmap.Width, bitmap.Height, 96, 96, PixelFormats.Pbgra32, null);
            target.WritePixels(new Int32Rect(0, 0, bgra.Width, bgra.Height), bgra.GetPixels(), bgra.ByteCount, bgra.RowBytes);
            if (bgra != bitmap)
                bgra.Dispose();
            return target;
        }

        /// <summary>Copies an SKImage into a new WriteableBitmap.</summary>
        public static WriteableBitmap ToWriteableBitmap(this SKImage image)
        {
            if (image == null)
                return null;
            using (SKBitmap bitmap = SKBitmap.FromImage(image))
                return bitmap.ToWriteableBitmap();
        }
    }
}
