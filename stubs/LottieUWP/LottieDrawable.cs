// Stand-in for LottieUWP's LottieDrawable (a renderer, not served by any package registry). It plays a composition frame
// by frame and draws, at their place and in their frame range, the solid, image and text layers (with the images and
// texts that the program puts into named layers). Shape and precomp layers are not drawn by this plain stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace LottieUWP
{
    public class LottieDrawable : IDisposable
    {
        private LottieComposition composition;
        private readonly Dictionary<string, SKImage> images = new Dictionary<string, SKImage>();
        private readonly Dictionary<string, (string text, bool isTime, int precision, int? resizeMode)> texts = new Dictionary<string, (string, bool, int, int?)>();
        private int frame;

        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;
        public Dictionary<string, SKTypeface> SKTypefaceCache { get; set; }
        public Dictionary<string, SKTypeface> SKTypefaceCacheByName { get; set; }
        public GRContext Context { get; set; }

        /// <summary>The stand-in has one way of drawing, on the canvas that Draw is given: there is no renderer to choose.</summary>
        public void ForceSoftwareRenderer(bool force)
        {
        }

        /// <summary>Frame of the first marker (the "in" part ends here), relative to the start frame.</summary>
        public int? Breakpoint1 => composition != null && composition.Markers.Count > 0 ? (int)(composition.Markers[0] - composition.StartFrame) : (int?)null;

        /// <summary>Frame of the second marker (end of the loop that starts at Breakpoint1).</summary>
        public int? Breakpoint2 => composition != null && composition.Markers.Count > 1 ? (int)(composition.Markers[1] - composition.StartFrame) : (int?)null;

        public float MaxFrame => composition == null ? 0 : Math.Max(0, composition.EndFrame - composition.StartFrame - 1);

        public int Frame
        {
            get => frame;
            set => frame = Math.Max(0, Math.Min(value, (int)MaxFrame));
        }

        public int IntrinsicWidth => composition?.Width ?? 0;
        public int IntrinsicHeight => composition?.Height ?? 0;

        public bool SetComposition(LottieComposition newComposition)
        {
            composition = newComposition;
            frame = 0;
            return composition != null;
        }

        public void ClearComposition()
        {
            composition = null;
            frame = 0;
        }

        public List<string> GetLayersName()
        {
            return composition == null ? new List<string>() : composition.Layers.Select(l => l.Name).ToList();
        }

        public List<string> GetLayersNameWithInfo()
        {
            return composition == null ? new List<string>() : composition.Layers.Select(l => $"{l.Name} ({l.TypeName}, {l.InFrame}-{l.OutFrame})").ToList();
        }

        public void SetText(string layerName, string text, bool isTime, int timePrecision, int? resizeFontOnStringMode)
        {
            if (layerName != null)
                texts[layerName] = (text, isTime, timePrecision, resizeFontOnStringMode);
        }

        public void ResetText(string layerName)
        {
            if (layerName != null)
                texts.Remove(layerName);
        }

        public void SetImage(string layerName, SKImage image)
        {
            if (layerName == null)
                return;
            if (image == null)
                images.Remove(layerName);
            else
                images[layerName] = image;
        }

        public void ResetImage(string layerName)
        {
            if (layerName != null)
                images.Remove(layerName);
        }

        /// <summary>Draws the current frame scaled into bounds.</summary>
        public void Draw(SKCanvas canvas, SKRect bounds)
        {
            if (composition == null || composition.Width <= 0 || composition.Height <= 0)
                return;
            float absFrame = composition.StartFrame + frame;
            canvas.Save();
            canvas.Translate(bounds.Left, bounds.Top);
            canvas.Scale(bounds.Width / composition.Width, bounds.Height / composition.Height);
            for (int i = composition.Layers.Count - 1; i >= 0; i--)
            {
                LottieLayer layer = composition.Layers[i];
                if (absFrame < layer.InFrame || absFrame >= layer.OutFrame || (layer.Type != 1 && layer.Type != 2 && layer.Type != 5))
                    continue;
                float opacity = Value(layer.Transform?["o"], absFrame, 100)[0] / 100f;
                canvas.Save();
                SKMatrix m = LayerMatrix(layer, absFrame, 0);
                canvas.Concat(in m);
                using (var paint = new SKPaint { IsAntialias = true, Color = SKColors.White.WithAlpha((byte)(255 * Math.Clamp(opacity, 0, 1))) })
                {
                    JObject j = layer.Json;
                    if (layer.Type == 1)
                    {
                        paint.Color = SKColor.TryParse((string)j["sc"] ?? "#000000", out SKColor c) ? c.WithAlpha(paint.Color.Alpha) : paint.Color;
                        canvas.DrawRect(0, 0, (float?)j["sw"] ?? 0, (float?)j["sh"] ?? 0, paint);
                    }
                    else if (layer.Type == 2)
                    {
                        SKImage image = images.TryGetValue(layer.Name, out SKImage replaced) ? replaced : layer.Image;
                        if (image != null)
                        {
                            float w = layer.Image?.Width ?? image.Width, h = layer.Image?.Height ?? image.Height;
                            canvas.DrawImage(image, new SKRect(0, 0, w, h), new SKSamplingOptions(SKFilterMode.Linear), paint);
                        }
                    }
                    else
                        DrawText(canvas, layer, paint);
                }
                canvas.Restore();
            }
            canvas.Restore();
        }

        private void DrawText(SKCanvas canvas, LottieLayer layer, SKPaint paint)
        {
            JToken doc = layer.Json["t"]?["d"]?["k"]?[0]?["s"];
            if (doc == null)
                return;
            string text = (string)doc["t"] ?? string.Empty;
            bool isTime = false;
            int? resizeMode = null;
            if (texts.TryGetValue(layer.Name, out var replaced))
            {
                text = replaced.text ?? string.Empty;
                isTime = replaced.isTime;
                resizeMode = replaced.resizeMode;
            }
            JArray fc = doc["fc"] as JArray;
            if (fc != null && fc.Count >= 3)
                paint.Color = new SKColor((byte)(255 * (float)fc[0]), (byte)(255 * (float)fc[1]), (byte)(255 * (float)fc[2]), paint.Color.Alpha);
            using (var font = new SKFont(Typeface((string)doc["f"]), (float?)doc["s"] ?? 20))
            {
                JArray box = doc["sz"] as JArray;
                JArray boxPos = doc["ps"] as JArray;
                float boxWidth = box != null && box.Count > 1 ? (float)box[0] : 0;
                float width = isTime ? text.Length * font.MeasureText("0") : font.MeasureText(text);
                float scaleX = 1;
                if (boxWidth > 0 && width > boxWidth && resizeMode.HasValue)
                {
                    if (resizeMode.Value == 1)
                        scaleX = boxWidth / width;
                    else
                        font.Size *= boxWidth / width;
                    width = boxWidth;
                }
                int justify = (int?)doc["j"] ?? 0;
                float x = boxWidth > 0 ? (float)boxPos[0] : 0;
                if (justify == 1)
                    x += boxWidth > 0 ? boxWidth - width : -width;
                else if (justify == 2)
                    x += boxWidth > 0 ? (boxWidth - width) / 2 : -width / 2;
                float y = boxWidth > 0 ? (float)boxPos[1] - font.Metrics.Ascent : 0;
                canvas.Save();
                canvas.Translate(x, y);
                canvas.Scale(scaleX, 1);
                if (isTime)
                {
                    float cell = font.MeasureText("0"), cx = 0;
                    foreach (char ch in text)
                    {
                        string s = ch.ToString();
                        float adv = char.IsDigit(ch) ? cell : font.MeasureText(s);
                        canvas.DrawText(s, cx + (adv - font.MeasureText(s)) / 2, 0, font, paint);
                        cx += adv;
                    }
                }
                else
                    canvas.DrawText(text, 0, 0, font, paint);
                canvas.Restore();
            }
        }

        private SKTypeface Typeface(string fontName)
        {
            if (fontName == null)
                return SKTypeface.Default;
            if (SKTypefaceCacheByName != null && SKTypefaceCacheByName.TryGetValue(fontName, out SKTypeface tf) && tf != null)
                return tf;
            if (SKTypefaceCache != null && SKTypefaceCache.TryGetValue(fontName, out tf) && tf != null)
                return tf;
            composition.FontFamilies.TryGetValue(fontName, out string family);
            return SKTypeface.FromFamilyName(family ?? fontName) ?? SKTypeface.Default;
        }

        private SKMatrix LayerMatrix(LottieLayer layer, float f, int depth)
        {
            JObject ks = layer.Transform;
            float[] a = Value(ks?["a"], f, 0), s = Value(ks?["s"], f, 100), p;
            JToken pos = ks?["p"];
            if (pos is JObject po && (bool?)po["s"] == true)
                p = new[] { Value(po["x"], f, 0)[0], Value(po["y"], f, 0)[0] };
            else
                p = Value(pos, f, 0);
            float r = Value(ks?["r"] ?? ks?["rz"], f, 0)[0];
            SKMatrix m = SKMatrix.CreateTranslation(-a[0], -a.ElementAtOrDefault(1));
            m = m.PostConcat(SKMatrix.CreateScale(s[0] / 100f, s.ElementAtOrDefault(1) / 100f));
            m = m.PostConcat(SKMatrix.CreateRotationDegrees(r));
            m = m.PostConcat(SKMatrix.CreateTranslation(p[0], p.ElementAtOrDefault(1)));
            LottieLayer parent = layer.Parent.HasValue && depth < 16 ? composition.Layers.FirstOrDefault(l => l.Index == layer.Parent.Value) : null;
            return parent == null ? m : m.PostConcat(LayerMatrix(parent, f, depth + 1));
        }

        /// <summary>Value of a Lottie property at frame f: static ("a":0) or keyframed, linearly interpolated.</summary>
        private static float[] Value(JToken prop, float f, float fallback)
        {
            JToken k = prop?["k"];
            if (k == null)
                return new[] { fallback, fallback };
            if (k.Type == JTokenType.Integer || k.Type == JTokenType.Float)
                return new[] { (float)k, (float)k };
            JArray arr = k as JArray;
            if (arr == null || arr.Count == 0)
                return new[] { fallback, fallback };
            if (arr[0].Type != JTokenType.Object)
                return arr.Select(v => (float)v).ToArray();
            int i = 0;
            while (i + 1 < arr.Count && (float)arr[i + 1]["t"] <= f)
                i++;
            float[] from = Floats(arr[i]["s"]);
            if (from == null || i + 1 >= arr.Count || f < (float)arr[i]["t"])
                return from ?? Floats(arr[Math.Max(0, i - 1)]["e"]) ?? new[] { fallback, fallback };
            float[] to = Floats(arr[i + 1]["s"]) ?? Floats(arr[i]["e"]) ?? from;
            float t0 = (float)arr[i]["t"], t1 = (float)arr[i + 1]["t"];
            float u = t1 > t0 ? (f - t0) / (t1 - t0) : 1;
            return from.Select((v, n) => v + (to.ElementAtOrDefault(n) - v) * u).ToArray();
        }

        private static float[] Floats(JToken t)
        {
            if (t == null)
                return null;
            if (t is JArray a)
                return a.Select(v => (float)v).ToArray();
            return new[] { (float)t, (float)t };
        }

        public void Dispose()
        {
            composition = null;
            images.Clear();
            texts.Clear();
        }
    }
}
