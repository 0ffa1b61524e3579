using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;
using SkiaSharp.Views.WPF;

namespace PriroNex.BaseClass
{
    /// <summary>
    /// Drawing of an SV element. Visual children, bottom to top: the background layer (colour, SKImage with StretchMode,
    /// Lottie frame, template image), the XAML template background, the text layer (and the designer border), then the Content (children).
    /// Both layers are drawn with SkiaSharp and shown as WriteableBitmaps; the opacity mask is the element's OpacityMask.
    /// </summary>
    public abstract partial class SVBaseControl
    {
        private readonly DrawingVisual _backVisual = new DrawingVisual();
        private readonly DrawingVisual _textVisual = new DrawingVisual();
        private WriteableBitmap _backBitmap;
        private WriteableBitmap _textBitmap;
        private (object, SKImage, int, int, Stretch) _lastBackKey;

        protected override int VisualChildrenCount
        {
            get { return base.VisualChildrenCount + (_templateBackground is FrameworkElement ? 3 : 2); }
        }

        protected override Visual GetVisualChild(int index)
        {
            FrameworkElement templateElement = _templateBackground as FrameworkElement;
            int template = templateElement != null ? 1 : 0;
            if (index == 0)
                return _backVisual;
            if (template == 1 && index == 1)
                return templateElement;
            if (index == 1 + template)
                return _textVisual;
            return base.GetVisualChild(index - 2 - template);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            (_templateBackground as FrameworkElement)?.Measure(constraint);
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size size = base.ArrangeOverride(arrangeBounds);
            (_templateBackground as FrameworkElement)?.Arrange(new Rect(arrangeBounds));
            return size;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            RenderLayers();
        }

        private void RenderLayers()
        {
            int w = (int)Math.Ceiling(ActualWidth), h = (int)Math.Ceiling(ActualHeight);
            Rect bounds = new Rect(0, 0, ActualWidth, ActualHeight);
            bool empty = _baseDisposed || w <= 0 || h <= 0 || w > 16384 || h > 16384;
            using (DrawingContext dc = _backVisual.RenderOpen())
            {
                if (!empty)
                {
                    object background = _background;
                    if (background is Color color)
                        dc.DrawRectangle(new SolidColorBrush(color), null, bounds);
                    else if (background is Brush brush)
                        dc.DrawRectangle(brush, null, bounds);
                    else
                        dc.DrawRectangle(Brushes.Transparent, null, bounds);
                    SKImage templateImage = _templateBackground as SKImage;
                    var backKey = (background, templateImage, w, h, StretchMode);
                    if (background is SKImage || lottieVisualBrush != null || templateImage != null)
                    {
                        if (lottieVisualBrush != null || _backBitmap == null || !backKey.Equals(_lastBackKey))
                        {
                            _backBitmap = RenderSkia(w, h, canvas =>
                            {
                                SKRect rect = new SKRect(0, 0, w, h);
                                if (background is SKImage image)
                                    DrawImage(canvas, image, StretchMode, rect);
                                lottieVisualBrush?.Draw(canvas, rect);
                                if (templateImage != null)
                                    DrawImage(canvas, templateImage, StretchMode, rect);
                            }, _backBitmap);
                            _lastBackKey = backKey;
                        }
                        if (_backBitmap != null)
                            dc.DrawImage(_backBitmap, new Rect(0, 0, w, h));
                    }
                }
            }
            using (DrawingContext dc = _textVisual.RenderOpen())
            {
                if (!empty)
                {
                    string text = Text;
                    if (_textVisible && !string.IsNullOrEmpty(text) && !string.IsNullOrWhiteSpace(text))
                    {
                        _textBitmap = RenderSkia(w, h, canvas => DrawText(canvas, text, w, h), _textBitmap);
                        if (_textBitmap != null)
                            dc.DrawImage(_textBitmap, new Rect(0, 0, w, h));
                    }
                    if (BorderBrush != null && BorderThickness.Left > 0)
                        dc.DrawRectangle(null, new Pen(BorderBrush, BorderThickness.Left), bounds);
                }
            }
        }

        private static WriteableBitmap RenderSkia(int w, int h, Action<SKCanvas> draw, WriteableBitmap reuse)
        {
            using (SKBitmap bitmap = new SKBitmap(new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Premul)))
            using (SKCanvas canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);
                draw(canvas);
                canvas.Flush();
                return bitmap.ToWriteableBitmap(reuse);
            }
        }

        /// <summary>Draws an image into rect the way WPF stretches an image (None/Uniform/UniformToFill centred, clipped).</summary>
        internal static void DrawImage(SKCanvas canvas, SKImage image, Stretch stretch, SKRect rect)
        {
            float iw = image.Width, ih = image.Height;
            if (iw <= 0 || ih <= 0)
                return;
            SKRect dest = rect;
            if (stretch != Stretch.Fill)
            {
                float scale = stretch == Stretch.None ? 1 : stretch == Stretch.Uniform ? Math.Min(rect.Width / iw, rect.Height / ih) : Math.Max(rect.Width / iw, rect.Height / ih);
                dest = SKRect.Create(rect.MidX - iw * scale / 2, rect.MidY - ih * scale / 2, iw * scale, ih * scale);
            }
            canvas.Save();
            canvas.ClipRect(rect);
            canvas.DrawImage(image, dest, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
            canvas.Restore();
        }

        /// <summary>Draws the text: Foreground colour, skFont, TextMargin, TextAlignment (or textX + GlyphWidths for fixed-width
        /// digits), XScroll offset, centred vertically; ResizeFontOnString "stretch" squeezes it, "wrap" breaks it into lines.</summary>
        private void DrawText(SKCanvas canvas, string text, float w, float h)
        {
            if (skFont.Typeface == null)
                CalculateFontSize();
            Color c = Foreground;
            using (SKPaint paint = new SKPaint { IsAntialias = true, Color = new SKColor(c.R, c.G, c.B, c.A) })
            {
                Thickness margin = TextMargin;
                float availableWidth = (float)(w - margin.Left - margin.Right), availableHeight = (float)(h - margin.Top - margin.Bottom);
                ResizeFontOnStringModeEnum? mode = ResizeFontOnString ? ResizeFontOnStringMode : (ResizeFontOnStringModeEnum?)null;
                SKFontMetrics metrics = skFont.Metrics;
                float lineHeight = metrics.Descent - metrics.Ascent;
                List<string> lines = mode == ResizeFontOnStringModeEnum.Wrap ? WrapLines(text, availableWidth) : new List<string> { text };
                float y = (float)margin.Top + (availableHeight - lines.Count * lineHeight) / 2 - metrics.Ascent;
                SKRect? digits = lines.Count == 1 ? MaxSizeDigitBounds() : null;
                if (digits != null) // "Max size": the digits themselves, not the font's line, fill the height
                    y = (float)margin.Top + (availableHeight - digits.Value.Height) / 2 - digits.Value.Top;
                bool fixedCells = GlyphWidths.Count > 0 && lines.Count == 1;
                foreach (string line in lines)
                {
                    float textWidth = skFont.MeasureText(line);
                    float scaleX = mode == ResizeFontOnStringModeEnum.Stretch && textWidth > availableWidth && availableWidth > 0 ? availableWidth / textWidth : 1;
                    float x = fixedCells ? (float)textX : AlignedTextX(line, w, textWidth * scaleX);
                    canvas.Save();
                    canvas.Translate(x + (float)(double)GetValue(XScrollProperty), y);
                    canvas.Scale(scaleX, 1);
                    if (fixedCells)
                    {
                        float cx = 0;
                        for (int i = 0; i < line.Length; i++)
                        {
                            string glyph = line[i].ToString();
                            float glyphWidth = skFont.MeasureText(glyph);
                            float cell = i < GlyphWidths.Count ? GlyphWidths[i] : glyphWidth;
                            canvas.DrawText(glyph, cx + (cell - glyphWidth) / 2, 0, skFont, paint);
                            cx += cell;
                        }
                    }
                    else
                        canvas.DrawText(line, 0, 0, skFont, paint);
                    canvas.Restore();
                    y += lineHeight;
                }
            }
        }

        /// <summary>Left x of a text line for the TextAlignment inside the text margins.</summary>
        internal float AlignedTextX(string text, float width, float? textWidth = null)
        {
            Thickness margin = TextMargin;
            float tw = textWidth ?? skFont.MeasureText(text ?? string.Empty);
            switch (TextAlignment)
            {
                case Alignment.Right:
                    return (float)(width - margin.Right) - tw;
                case Alignment.Center:
                    return (float)(margin.Left + (width - margin.Left - margin.Right - tw) / 2);
                default:
                    return (float)margin.Left;
            }
        }

        /// <summary>Breaks text into lines no wider than width (at spaces; a too long word stays on its own line).</summary>
        internal List<string> WrapLines(string text, float width)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Replace("\r", string.Empty).Split('\n'))
            {
                string line = string.Empty;
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && skFont.MeasureText(candidate) > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                        line = candidate;
                }
                lines.Add(line);
            }
            return lines;
        }

        /// <summary>Shows OpacityObjectMask (with OpacityMaskStretchMode) as the element's OpacityMask.</summary>
        private void ApplyOpacityMask()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ApplyOpacityMask));
                return;
            }
            if (_opacityObjectMask == null)
            {
                OpacityMask = null;
                return;
            }
            ImageBrush brush = new ImageBrush(_opacityObjectMask.ToWriteableBitmap()) { Stretch = OpacityMaskStretchMode };
            brush.Freeze();
            OpacityMask = brush;
        }
    }
}
