// Stand-in for LottieUWP (the SkiaSharp port of the Lottie player that PriroNex links; not served by any package registry).
// This file: the composition read from the Lottie JSON (size, frame range, frame rate, markers, fonts, assets, layers).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace LottieUWP
{
    public enum RepeatMode
    {
        Restart = 1,
        Reverse = 2
    }

    /// <summary>Reader over the Lottie JSON text.</summary>
    public class JsonReader : IDisposable
    {
        internal TextReader Reader;

        public JsonReader(TextReader reader)
        {
            Reader = reader;
        }

        public void Dispose()
        {
            Reader = null;
        }
    }

    public class LottieResult<V>
    {
        public LottieResult(V value) { Value = value; }
        public LottieResult(Exception exception) { Exception = exception; }
        public V Value { get; }
        public Exception Exception { get; }
    }

    public class LottieLayer
    {
        public string Name;
        public int Type;
        public int Index;
        public int? Parent;
        public float InFrame;
        public float OutFrame;
        public JObject Transform;
        public JObject Json;
        public SKImage Image;

        public string TypeName
        {
            get
            {
                switch (Type)
                {
                    case 0: return "PreComp";
                    case 1: return "Solid";
                    case 2: return "Image";
                    case 3: return "Null";
                    case 4: return "Shape";
                    case 5: return "Text";
                    default: return "Unknown";
                }
            }
        }
    }

    public class LottieComposition
    {
        public int Width;
        public int Height;
        public float StartFrame;
        public float EndFrame;
        public float FrameRate;
        public string CacheKey;
        public List<LottieLayer> Layers = new List<LottieLayer>();
        public List<float> Markers = new List<float>();
        public Dictionary<string, string> FontFamilies = new Dictionary<string, string>();

        internal static LottieComposition Parse(JObject root, string cacheKey)
        {
            var c = new LottieComposition
            {
                CacheKey = cacheKey,
                Width = (int?)root["w"] ?? 0,
                Height = (int?)root["h"] ?? 0,
                StartFrame = (float?)root["ip"] ?? 0,
                EndFrame = (float?)root["op"] ?? 0,
                FrameRate = (float?)root["fr"] ?? 25
            };
            var assets = new Dictionary<string, SKImage>();
            foreach (JObject a in (root["assets"] as JArray) ?? new JArray())
            {
                string p = (string)a["p"];
                if (a["id"] == null || p == null)
                    continue;
                SKImage img = null;
                if (p.StartsWith("data:image") && p.Contains(","))
                    img = SKImage.FromEncodedData(Convert.FromBase64String(p.Substring(p.IndexOf(',') + 1)));
                else if (cacheKey != null && File.Exists(Path.Combine(Path.GetDirectoryName(cacheKey) ?? "", (string)a["u"] ?? "", p)))
                    img = SKImage.FromEncodedData(Path.Combine(Path.GetDirectoryName(cacheKey) ?? "", (string)a["u"] ?? "", p));
                assets[(string)a["id"]] = img;
            }
            foreach (JObject f in (root["fonts"]?["list"] as JArray) ?? new JArray())
                c.FontFamilies[(string)f["fName"] ?? ""] = (string)f["fFamily"];
            foreach (JObject m in (root["markers"] as JArray) ?? new JArray())
                c.Markers.Add((float?)m["tm"] ?? 0);
            c.Markers.Sort();
            foreach (JObject l in (root["layers"] as JArray) ?? new JArray())
            {
                var layer = new LottieLayer
                {
                    Name = (string)l["nm"] ?? string.Empty,
                    Type = (int?)l["ty"] ?? -1,
                    Index = (int?)l["ind"] ?? 0,
                    Parent = (int?)l["parent"],
                    InFrame = (float?)l["ip"] ?? c.StartFrame,
                    OutFrame = (float?)l["op"] ?? c.EndFrame,
                    Transform = l["ks"] as JObject,
                    Json = l
                };
                string refId = (string)l["refId"];
                if (refId != null && assets.TryGetValue(refId, out SKImage image))
                    layer.Image = image;
                c.Layers.Add(layer);
            }
            return c;
        }
    }

    public static class LottieCompositionFactory
    {
        public static LottieResult<LottieComposition> FromJsonReaderSync(JsonReader reader, string cacheKey)
        {
            try
            {
                return new LottieResult<LottieComposition>(LottieComposition.Parse(JObject.Parse(reader.Reader.ReadToEnd()), cacheKey));
            }
            catch (Exception exc)
            {
                return new LottieResult<LottieComposition>(exc);
            }
        }
    }
}
