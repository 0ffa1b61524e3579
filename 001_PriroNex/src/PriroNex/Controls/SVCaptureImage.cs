using PriroNex.BaseClass;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SkiaSharp;

namespace PriroNex
{
    /// <summary>
    /// Shows, as its Background, the image of the desktop window titled WindowName, grabbed every RefreshTime ms,
    /// cropped to CropRect ("left, top, width, height") and with the RemoveColor pixels ("r,g,b") made transparent.
    /// </summary>
    public class SVCaptureImage : SVUserControl
    {
        public static DependencyProperty WindowNameProperty = DependencyProperty.Register("WindowName",
            typeof(string), typeof(SVCaptureImage), new FrameworkPropertyMetadata("", Setting_PropertyChanged));

        public static DependencyProperty CropRectProperty = DependencyProperty.Register("CropRect",
            typeof(string), typeof(SVCaptureImage), new FrameworkPropertyMetadata("", Setting_PropertyChanged));

        public static DependencyProperty RemoveColorProperty = DependencyProperty.Register("RemoveColor",
            typeof(string), typeof(SVCaptureImage), new FrameworkPropertyMetadata("", Setting_PropertyChanged));

        public static DependencyProperty RefreshTimeProperty = DependencyProperty.Register("RefreshTime",
            typeof(int), typeof(SVCaptureImage), new FrameworkPropertyMetadata(1000, RefreshTime_PropertyChanged));

        private bool disposed = false;
        private int inCapture = 0;
        private Timer captureTimer;
        private Button refreshButton;
        private SVCaptureImageProperty property;

        // copies of the settings, read by the timer thread
        private string windowName = string.Empty;
        private string cropRect = string.Empty;
        private string removeColor = string.Empty;

        public SVCaptureImage()
        {
            Title = MultiLang.ml.ml_string(715, "Capture Image");
            captureTimer = new Timer(CaptureCallback, null, RefreshTime, RefreshTime);
        }

        #region Variables

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [MergableProperty(false)]
        [Bindable(true)]
        public string WindowName
        {
            get { return (string)GetValue(WindowNameProperty); }
            set { SetValue(WindowNameProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [MergableProperty(false)]
        [Bindable(true)]
        public string CropRect
        {
            get { return (string)GetValue(CropRectProperty); }
            set { SetValue(CropRectProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [MergableProperty(false)]
        [Bindable(true)]
        public string RemoveColor
        {
            get { return (string)GetValue(RemoveColorProperty); }
            set { SetValue(RemoveColorProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(1000)]
        [MergableProperty(false)]
        [Bindable(true)]
        public int RefreshTime
        {
            get { return (int)GetValue(RefreshTimeProperty); }
            set { SetValue(RefreshTimeProperty, value); }
        }

        private static void Setting_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVCaptureImage c = dobj as SVCaptureImage;
            if (c != null)
            {
                c.windowName = c.WindowName ?? string.Empty;
                c.cropRect = c.CropRect ?? string.Empty;
                c.removeColor = c.RemoveColor ?? string.Empty;
            }
        }

        private static void RefreshTime_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVCaptureImage c = dobj as SVCaptureImage;
            if (c != null && c.captureTimer != null)
            {
                int time = (int)e.NewValue > 0 ? (int)e.NewValue : Timeout.Infinite;
                c.captureTimer.Change(time, time);
            }
        }
        #endregion

        #region Capture

        private void CaptureCallback(object state)
        {
            Capture();
        }

        /// <summary>Grabs the window once and shows the result.</summary>
        public void Capture()
        {
            if (disposed || App.Closing || windowName == string.Empty)
                return;
            if (Interlocked.Exchange(ref inCapture, 1) == 1)
                return;

            try
            {
                SKImage image = null;
                using (System.Drawing.Bitmap window = GenericFunctions.CaptureWindow(windowName))
                {
                    if (window != null)
                    {
                        System.Drawing.Rectangle crop = new System.Drawing.Rectangle(0, 0, window.Width, window.Height);
                        int[] c = ParseInts(cropRect, 4);
                        if (c != null)
                            crop.Intersect(new System.Drawing.Rectangle(c[0], c[1], c[2], c[3]));

                        if (crop.Width > 0 && crop.Height > 0)
                        {
                            using (System.Drawing.Bitmap result = window.Clone(crop, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                            {
                                int[] rgb = ParseInts(removeColor, 3);
                                if (rgb != null)
                                    result.MakeTransparent(System.Drawing.Color.FromArgb(rgb[0], rgb[1], rgb[2]));
                                image = GenericFunctions.ToSKImage(result);
                            }
                        }
                    }
                }

                Dispatcher.BeginInvoke(() =>
                {
                    if (disposed || App.Closing)
                        return;
                    defaultBackground = Background = image;
                });
            }
            catch
            {
            }
            finally
            {
                inCapture = 0;
            }
        }

        /// <summary>The <paramref name="count"/> integers of a "a, b, c" string, or null if it does not hold them.</summary>
        private static int[] ParseInts(string text, int count)
        {
            string[] parts = text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != count)
                return null;
            int[] values = new int[count];
            for (int i = 0; i < count; i++)
            {
                if (!int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out values[i]))
                    return null;
            }
            return values;
        }
        #endregion

        #region Functions
        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVCaptureImageItemTemplate");
        }

        public override object GetProperty()
        {
            if (property == null)
            {
                property = new SVCaptureImageProperty(this);
            }

            return property;
        }

        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            if (contentPresenter == null)
                return;

            refreshButton = GenericFunctions.FindVisualChild<Button>(contentPresenter, "RefreshButton");
            if (refreshButton != null)
            {
                ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, refreshButton, "Click", Update);
            }

            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);
        }

        public void Update(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(CaptureCallback);
        }
        #endregion

        public override void Dispose()
        {
            if (disposed)
                return;

            disposed = true;

            if (captureTimer != null)
            {
                captureTimer.Change(Timeout.Infinite, Timeout.Infinite);
                captureTimer.Dispose();
                captureTimer = null;
            }

            if (_treeViewItem != null)
            {
                _treeViewItem.Dispatcher.BeginInvoke(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, refreshButton, "Click", Update);
                    refreshButton = null;
                });
            }

            if (property != null)
            {
                property.Dispose();
            }
            property = null;

            base.Dispose();
        }
    }
}
