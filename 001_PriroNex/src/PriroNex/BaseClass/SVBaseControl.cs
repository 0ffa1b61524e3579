using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using SkiaSharp;
using Color = System.Windows.Media.Color;

namespace PriroNex.BaseClass
{
    /// <summary>
    /// Base of every SV element: it holds what the element shows (background colour / image / template / Lottie frame,
    /// opacity mask, text with its font, size, alignment, margin and colour), its transforms and its children
    /// container, and draws them (SVBaseControl.Render.cs).
    /// </summary>
    public abstract partial class SVBaseControl : ContentControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>Work queued on an element's dispatcher.</summary>
        public delegate void DispatcherActionDelegate();

        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SVBaseControl),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender, Text_PropertyChanged));
        public static DependencyProperty FontUriProperty = DependencyProperty.Register("FontUri", typeof(string), typeof(SVBaseControl),
            new FrameworkPropertyMetadata(string.Empty, Dimension_PropertyChanged));
        public static new DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Color), typeof(SVBaseControl),
            new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(Alignment), typeof(SVBaseControl),
            new FrameworkPropertyMetadata(Alignment.Left, Dimension_PropertyChanged));
        public static DependencyProperty TextMarginProperty = DependencyProperty.Register("TextMargin", typeof(Thickness), typeof(SVBaseControl),
            new FrameworkPropertyMetadata(new Thickness(0), Dimension_PropertyChanged));
        public static DependencyProperty ResizeFontOnStringProperty = DependencyProperty.Register("ResizeFontOnString", typeof(bool), typeof(SVBaseControl),
            new FrameworkPropertyMetadata(false, ResizeFontOnString_PropertyChanged));
        public static DependencyProperty ResizeFontOnStringModeProperty = DependencyProperty.Register("ResizeFontOnStringMode", typeof(ResizeFontOnStringModeEnum), typeof(SVBaseControl),
            new FrameworkPropertyMetadata(default(ResizeFontOnStringModeEnum), ResizeFontOnString_PropertyChanged));
        public static DependencyProperty StretchModeProperty = DependencyProperty.Register("StretchMode", typeof(Stretch), typeof(SVBaseControl),
            new FrameworkPropertyMetadata(Stretch.Fill, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty OpacityMaskStretchModeProperty = DependencyProperty.Register("OpacityMaskStretchMode", typeof(Stretch), typeof(SVBaseControl),
            new FrameworkPropertyMetadata(Stretch.Fill, (d, e) => ((SVBaseControl)d).ApplyOpacityMask()));
        public static DependencyProperty LottieLayerProperty = DependencyProperty.Register("LottieLayer", typeof(string), typeof(SVBaseControl),
            new FrameworkPropertyMetadata(string.Empty));
        /// <summary>Horizontal offset of the text, animated by the scrolling (ticker) storyboard.</summary>
        public static DependencyProperty XScrollProperty = DependencyProperty.Register("XScroll", typeof(double), typeof(SVBaseControl),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public event PropertyChangedEventHandler PropertyChanged;

        internal bool _isPlayWindow;
        internal bool firstTimeSetEvents = true;
        internal SKFont skFont = new SKFont();
        internal List<float> GlyphWidths = new List<float>();
        internal double textX;
        internal LottieUWP.LottieDrawable lottieVisualBrush;
        internal Viewport3D viewport3D;
        internal Viewport2DVisual3D viewport2DVisual3D;
        internal FrameworkElement meshControl;
        internal MeshGeometry3D mesh;
        protected IVirtualPanel _Objects;

        private object _background;
        private SKImage _opacityObjectMask;
        private object _templateBackground;
        private SkewTransform _skewTransform;
        private SVBaseControl _svParent;
        private bool _textVisible = true;
        private string _dataText = " ";
        private string _playDataText;
        private bool _baseDisposed;
        private string _loadedFontUri;

        protected SVBaseControl()
        {
            AddVisualChild(_backVisual);
            AddVisualChild(_textVisual);
            AddRenderTransform();
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region What the element shows

        /// <summary>The background: an SKImage, a Color, or null.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new object Background
        {
            get { return _background; }
            set
            {
                _background = value;
                CheckUpdateLayer();
                if (value is SKImage && !firstTimeSetEvents)
                    SetOnDispatcher(UpdateLottieLayer);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public new Color Foreground
        {
            get { return (Color)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public string Title { get; set; } = string.Empty;

        /// <summary>The text drawn on the element.</summary>
        public virtual string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>The element's data (typed or received); texts and counters show it, paths and lists read it as numbers.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(" ")]
        public virtual string DataText
        {
            get { return _dataText; }
            set
            {
                if (_dataText == value)
                    return;
                _dataText = value;
                if (!(this is SVPath) && !(this is SVListBase) && !(this is SVDBPanel))
                    SetOnDispatcher(() => Text = value);
                RaisePropertyChanged("DataText");
            }
        }

        /// <summary>The data text as played on the play window.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string PlayDataText
        {
            get { return _playDataText ?? DataText; }
            set
            {
                _playDataText = value;
                if (_isPlayWindow)
                    SetOnDispatcher(() => Text = value);
                RaisePropertyChanged("PlayDataText");
            }
        }

        public string FontUri
        {
            get { return (string)GetValue(FontUriProperty); }
            set { SetValue(FontUriProperty, value); }
        }

        public Alignment TextAlignment
        {
            get { return (Alignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public Thickness TextMargin
        {
            get { return (Thickness)GetValue(TextMarginProperty); }
            set { SetValue(TextMarginProperty, value); }
        }

        /// <summary>The text margin as "Left;Top;Right;Bottom" in the current culture (property grid, tree page resize).</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string MarginElement
        {
            get
            {
                Thickness t = TextMargin;
                return string.Join(";", new[] { t.Left, t.Top, t.Right, t.Bottom });
            }
            set
            {
                try
                {
                    double[] m = value.Split(';').Select(double.Parse).ToArray();
                    TextMargin = new Thickness(m[0], m[1], m[2], m[3]);
                }
                catch (Exception)
                {
                }
            }
        }

        public bool ResizeFontOnString
        {
            get { return (bool)GetValue(ResizeFontOnStringProperty); }
            set { SetValue(ResizeFontOnStringProperty, value); }
        }

        public ResizeFontOnStringModeEnum ResizeFontOnStringMode
        {
            get { return (ResizeFontOnStringModeEnum)GetValue(ResizeFontOnStringModeProperty); }
            set { SetValue(ResizeFontOnStringModeProperty, value); }
        }

        public Stretch StretchMode
        {
            get { return (Stretch)GetValue(StretchModeProperty); }
            set { SetValue(StretchModeProperty, value); }
        }

        public Stretch OpacityMaskStretchMode
        {
            get { return (Stretch)GetValue(OpacityMaskStretchModeProperty); }
            set { SetValue(OpacityMaskStretchModeProperty, value); }
        }

        /// <summary>The layer of the parent SVLottie that shows this element's text or image.</summary>
        public string LottieLayer
        {
            get { return (string)GetValue(LottieLayerProperty); }
            set { SetValue(LottieLayerProperty, value); }
        }

        /// <summary>Opacity mask image (its alpha masks the element and its children).</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SKImage OpacityObjectMask
        {
            get { return _opacityObjectMask; }
            set
            {
                _opacityObjectMask = value;
                ApplyOpacityMask();
            }
        }

        /// <summary>Background from a XAML template (a FrameworkElement) or an SKImage, shown between the background and the text.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object TemplateBackground
        {
            get { return _templateBackground; }
            set
            {
                if (_templateBackground == value)
                    return;
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(new Action(() => TemplateBackground = value));
                    return;
                }
                if (_templateBackground is FrameworkElement oldElement)
                    RemoveVisualChild(oldElement);
                _templateBackground = value;
                if (value is FrameworkElement element)
                {
                    if (VisualTreeHelper.GetParent(element) is Visual oldParent)
                    {
                        if (oldParent is Panel panel)
                            panel.Children.Remove(element);
                        else if (oldParent is SVBaseControl other && other._templateBackground == element)
                            other.TemplateBackground = null;
                    }
                    AddVisualChild(element);
                }
                InvalidateMeasure();
                InvalidateVisual();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool TextVisible
        {
            get { return _textVisible; }
            set
            {
                if (_textVisible == value)
                    return;
                _textVisible = value;
                CheckUpdateLayer();
            }
        }

        /// <summary>The skew of the render transform (Children[1] of the group AddRenderTransform builds).</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SkewTransform SkewTransform
        {
            get
            {
                if (RenderTransform is TransformGroup group && group.Children.Count > 1 && group.Children[1] is SkewTransform skew)
                    return skew;
                return _skewTransform;
            }
        }

        #endregion

        #region Parent and children

        /// <summary>The SV element that contains this one (panel, list), or null at the top of a window.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FrameworkElement SVParent
        {
            get
            {
                if (_svParent != null)
                    return _svParent;
                DependencyObject p = Parent;
                while (p != null && !(p is SVBaseControl) && !(p is Window))
                    p = (p as FrameworkElement)?.Parent ?? (p is Visual ? VisualTreeHelper.GetParent(p) : null);
                return _svParent = p as SVBaseControl;
            }
        }

        /// <summary>Forgets the parent found before (the element was moved into another panel) and redraws.</summary>
        public void ResetSVPanel()
        {
            _svParent = null;
            CheckUpdateLayer();
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            _svParent = null;
            base.OnVisualParentChanged(oldParent);
        }

        /// <summary>Pages do not save the data context (the element itself) nor the opacity mask brush (made again from OpacityMaskSourceString).</summary>
        protected override bool ShouldSerializeProperty(DependencyProperty dp)
        {
            return dp != DataContextProperty && dp != OpacityMaskProperty && base.ShouldSerializeProperty(dp);
        }

        /// <summary>A children container read from XAML holds its children in Children only: they become its elements.</summary>
        protected override void OnInitialized(EventArgs e)
        {
            if (Content is IVirtualPanel objects && Content is Panel panel && objects.Count == 0)
                foreach (FrameworkElement child in panel.Children)
                    objects.VirtualChildren.Add(child);
            _Objects ??= Content as IVirtualPanel; // the tree page lists a loaded or played panel's children through GetObjects
            base.OnInitialized(e);
        }

        /// <summary>The children container (the element's Content: a VirtualCanvas, or a VirtualDockPanel when IsDock).</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IVirtualPanel Objects
        {
            get
            {
                if (_Objects == null)
                    GetContent();
                return _Objects;
            }
            set { _Objects = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HasObjects
        {
            get { return !_baseDisposed && Objects != null; }
        }

        /// <summary>True for dock panels: their children container is a VirtualDockPanel.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsDock { get; set; }

        /// <summary>Takes the children container from Content, or creates it and puts it in Content.</summary>
        public void GetContent()
        {
            if (_baseDisposed)
                return;
            // Content is read on the element's own thread only
            if (!Dispatcher.CheckAccess())
            {
                if (_Objects == null)
                    Dispatcher.Invoke(GetContent);
                return;
            }
            if (_Objects == null)
                _Objects = Content as IVirtualPanel;
            if (_Objects != null && ReferenceEquals(Content, _Objects))
                return;
            if (_Objects == null)
                _Objects = IsDock ? (IVirtualPanel)new VirtualDockPanel() : new VirtualCanvas();
            Content = _Objects;
        }

        #endregion

        #region Clock, redraw, resources

        /// <summary>Play clock: the output's frame time when the output redraws everything per frame, else the global stopwatch.</summary>
        public TimeSpan GetTime()
        {
            return IsToRedrawAll() ? Globals.Instance.PlayWindowTime : Globals.Instance.GlobalStopWatch.Elapsed;
        }

        /// <summary>True on a play window whose output (test rendering, DeckLink) redraws every element at each frame.</summary>
        public bool IsToRedrawAll()
        {
            return _isPlayWindow && (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink);
        }

        /// <summary>Asks for the element to be drawn again (from any thread).</summary>
        public void CheckUpdateLayer()
        {
            if (App.Closing || _baseDisposed)
                return;
            if (Dispatcher.CheckAccess())
                InvalidateVisual();
            else
                Dispatcher.BeginInvoke(new Action(InvalidateVisual), DispatcherPriority.Render);
        }

        public long GetTimeMilliseconds()
        {
            return (long)GetTime().TotalMilliseconds;
        }

        internal void obj_Completed(object sender, EventArgs e)
        {
            CheckUpdateLayer();
        }

        /// <summary>Key under which a file's decoded content is cached (Application resources, App.ResourceData).</summary>
        public string GetResource(string path)
        {
            try
            {
                return "SVResource:" + Path.GetFullPath(path).ToLowerInvariant();
            }
            catch (Exception)
            {
                return "SVResource:" + path;
            }
        }

        /// <summary>Reads an image file; decode = true decodes the pixels now (single images), else on first draw (frame sequences).</summary>
        public SKImage GetSKImage(string path, bool decode = false)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return GetSKImage(stream, decode);
        }

        public SKImage GetSKImage(Stream stream, bool decode = false)
        {
            using (SKData data = SKData.Create(stream))
            {
                SKImage image = data == null ? null : SKImage.FromEncodedData(data);
                if (image == null || !decode)
                    return image;
                SKImage raster = image.ToRasterImage(true);
                if (raster != image)
                    image.Dispose();
                return raster;
            }
        }

        private void SetOnDispatcher(Action action)
        {
            if (Dispatcher.CheckAccess())
                action();
            else
                Dispatcher.BeginInvoke(action);
        }

        #endregion

        #region Transforms, clone, dispose

        /// <summary>RenderTransform = TransformGroup [0] Scale, [1] Skew, [2] Rotate, [3] Translate (the transitions animate them).</summary>
        public void AddRenderTransform()
        {
            TransformGroup group = RenderTransform as TransformGroup;
            if (group != null && !group.IsFrozen && group.Children.Count == 4 && group.Children[0] is ScaleTransform && group.Children[1] is SkewTransform
                && group.Children[2] is RotateTransform && group.Children[3] is TranslateTransform)
            {
                _skewTransform = (SkewTransform)group.Children[1];
                return;
            }
            SkewTransform oldSkew = group?.Children.OfType<SkewTransform>().FirstOrDefault() ?? RenderTransform as SkewTransform ?? _skewTransform;
            _skewTransform = new SkewTransform(oldSkew?.AngleX ?? 0, oldSkew?.AngleY ?? 0);
            group = new TransformGroup();
            group.Children.Add(new ScaleTransform());
            group.Children.Add(_skewTransform);
            group.Children.Add(new RotateTransform());
            group.Children.Add(new TranslateTransform());
            RenderTransform = group;
            // the transitions scale, grow and rotate the element about its centre
            RenderTransformOrigin = new Point(0.5, 0.5);
        }

        /// <summary>A new element of the given type with this element's settings (used to change an element's type).</summary>
        public object DeepClone(Type type)
        {
            SVBaseControl clone = (SVBaseControl)Activator.CreateInstance(type);
            LocalValueEnumerator values = GetLocalValueEnumerator();
            while (values.MoveNext())
            {
                DependencyProperty dp = values.Current.Property;
                object value = values.Current.Value;
                if (dp.ReadOnly || dp == ContentProperty || dp == DataContextProperty || dp == TemplateProperty || dp.Name == "VisualStateGroups" || value is Expression
                    || value is Visual || (value is System.Collections.ICollection && !(value is Freezable))
                    || (dp.OwnerType.IsInstanceOfType(this) && !dp.OwnerType.IsAssignableFrom(type)))
                    continue;
                try
                {
                    clone.SetValue(dp, value is Freezable freezable ? freezable.Clone() : value);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                clone.DataText = DataText;
            }
            catch (Exception)
            {
            }
            clone.Title = Title;
            clone._isPlayWindow = _isPlayWindow;
            clone.AddRenderTransform();
            return clone;
        }

        public virtual void Dispose()
        {
            if (_baseDisposed)
                return;
            _baseDisposed = true;
            PropertyChanged = null;
            lottieVisualBrush = null;
            _background = null;
            _opacityObjectMask = null;
            _backBitmap = null;
            _textBitmap = null;
            GlyphWidths.Clear();
            if (Dispatcher.CheckAccess())
                TemplateBackground = null;
        }

        #endregion

        #region Text, font and size

        private static void Text_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SVBaseControl control = (SVBaseControl)d;
            if (!control.firstTimeSetEvents)
            {
                control.ResizeOnString();
                control.UpdateLottieLayer();
            }
            control.RaisePropertyChanged("Text");
        }

        /// <summary>A child of an SVLottie is shown in its LottieLayer: hands its text and image on and redraws the parent.</summary>
        private void UpdateLottieLayer()
        {
            if (!(SVParent is SVLottie lottie))
                return;
            bool isTime = (this is SVDataControl data && data.IsTime()) || this is SVTimer;
            int precision = this is SVDataControl d ? d.GetTimePrecision() : this is SVTimer timer ? timer.GetTimePrecision() : 0;
            lottie.SetText(this, Text, isTime, precision, this is SVDataControl && ResizeFontOnString ? (int)ResizeFontOnStringMode : (int?)null);
            if (_background is SKImage image)
                lottie.SetImage(this, image);
            lottie.CheckUpdateLayer();
        }

        private static void Dimension_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SVBaseControl control = (SVBaseControl)d;
            if (!control.firstTimeSetEvents)
                control.SetDimension();
            control.CheckUpdateLayer();
        }

        private static void ResizeFontOnString_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!((SVBaseControl)d).firstTimeSetEvents)
                ((SVBaseControl)d).SetResizeFontOnString();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (!_baseDisposed && !App.Closing && !firstTimeSetEvents)
                SetDimension();
            InvalidateVisual();
        }

        /// <summary>Fits the font (and the text positions) to the element's size.</summary>
        protected virtual void SetDimension()
        {
            CalculateFontSize();
            SetIndices();
        }

        /// <summary>Positions of the text: the base one aligns the whole string (textX); elements with fixed-width digits fill GlyphWidths.</summary>
        protected virtual void SetIndices()
        {
            GlyphWidths.Clear();
            textX = AlignedTextX(Text ?? string.Empty, (float)ElementWidth);
            CheckUpdateLayer();
        }

        protected virtual void SetResizeFontOnString()
        {
            CalculateFontSize();
            CheckUpdateLayer();
        }

        /// <summary>With ResizeFontOnString, fits the font to the current text again.</summary>
        protected void ResizeOnString()
        {
            if (!ResizeFontOnString)
                return;
            CalculateFontSize();
            CheckUpdateLayer();
        }

        /// <summary>Loads the typeface of FontUri (file path/URI of a .ttf/.otf, "_n" = face n of a collection) into skFont.</summary>
        protected internal void GetGlyphTypeface()
        {
            string uri = FontUri;
            SKTypeface typeface = null;
            if (!string.IsNullOrEmpty(uri))
            {
                lock (App.SKTypefaceCache)
                {
                    if (!App.SKTypefaceCache.TryGetValue(uri, out typeface) || typeface == null)
                    {
                        typeface = LoadTypeface(uri);
                        if (typeface != null)
                            App.SKTypefaceCache[uri] = typeface;
                    }
                }
            }
            skFont.Typeface = typeface ?? SKTypeface.Default;
            _loadedFontUri = uri;
        }

        private static SKTypeface LoadTypeface(string uri)
        {
            string path = uri;
            if (Uri.TryCreate(uri, UriKind.Absolute, out Uri u) && u.IsFile)
                path = u.LocalPath;
            if (path.Contains('#'))
                path = path.Substring(0, path.IndexOf('#'));
            if (!Path.IsPathRooted(path))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            if (File.Exists(path))
                return SKTypeface.FromFile(path);
            Match m = Regex.Match(path, @"^(.*)_(\d+)(\.\w+)$");
            if (m.Success)
            {
                foreach (string ext in new[] { m.Groups[3].Value, ".ttc", ".otc" })
                    if (File.Exists(m.Groups[1].Value + ext))
                        return SKTypeface.FromFile(m.Groups[1].Value + ext, int.Parse(m.Groups[2].Value));
            }
            string name = App.FontList.FirstOrDefault(f => string.Equals(f.FontUri, uri, StringComparison.OrdinalIgnoreCase))?.FontName;
            if (name != null && App.SKTypefaceCacheByName.TryGetValue(name, out SKTypeface byName) && byName != null)
                return byName;
            return SKTypeface.FromFamilyName(name ?? Path.GetFileNameWithoutExtension(path));
        }

        /// <summary>Font size from the element's height less the text margins (with "Max size" of a timer or counter, the digits'
        /// own height fills it); with ResizeFontOnString, "change font" shrinks it to the width and "wrap" shrinks it until the
        /// wrapped lines fit the height.</summary>
        protected internal void CalculateFontSize()
        {
            if (skFont.Typeface == null || _loadedFontUri != FontUri)
                GetGlyphTypeface();
            Thickness margin = TextMargin;
            double width = ElementWidth - margin.Left - margin.Right;
            double height = ElementHeight - margin.Top - margin.Bottom;
            if (double.IsNaN(height) || height <= 0)
                return;
            skFont.Size = 100;
            SKFontMetrics metrics = skFont.Metrics;
            float lineHeight = metrics.Descent - metrics.Ascent;
            float fillHeight = MaxSizeDigitBounds()?.Height ?? lineHeight;
            float size = fillHeight > 0 ? (float)(height * 100 / fillHeight) : (float)height;
            string text = Text;
            if (ResizeFontOnString && !string.IsNullOrEmpty(text) && width > 0)
            {
                ResizeFontOnStringModeEnum mode = ResizeFontOnStringMode;
                skFont.Size = size;
                if (mode == ResizeFontOnStringModeEnum.ChangeFont)
                {
                    float textWidth = skFont.MeasureText(text);
                    if (textWidth > width)
                        size *= (float)(width / textWidth);
                }
                else if (mode == ResizeFontOnStringModeEnum.Wrap)
                {
                    while (size > 4 && WrapLines(text, (float)width).Count * size * lineHeight / 100 > height)
                        skFont.Size = size *= 0.95f;
                }
            }
            skFont.Size = Math.Max(1, size);
        }

        /// <summary>Bounds of the digits at the current font size when "Max size" of a timer or counter is on, else null.</summary>
        internal SKRect? MaxSizeDigitBounds()
        {
            if (!(this is SVTimer timer && timer.MaxSize) && !(this is SVCounter counter && counter.MaxSize))
                return null;
            skFont.MeasureText("0123456789", out SKRect bounds);
            return bounds;
        }

        internal double ElementWidth
        {
            get { return double.IsNaN(Width) || Width <= 0 ? ActualWidth : Width; }
        }

        internal double ElementHeight
        {
            get { return double.IsNaN(Height) || Height <= 0 ? ActualHeight : Height; }
        }

        #endregion
    }
}
