using PriroNex.BaseClass;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SkiaSharp;
using SkiaSharp.Views.WPF;

namespace PriroNex
{
    /// <summary>
    /// Plays the video FileName (again and again when VideoContinuos) and shows its current frame, taken every
    /// RefreshTime ms, as its Background. The sound is heard from the play windows only.
    /// </summary>
    public class SVVideo : SVUserControl
    {
        public static DependencyProperty FileNameProperty = DependencyProperty.Register("FileName",
            typeof(string), typeof(SVVideo), new FrameworkPropertyMetadata("", FileName_PropertyChanged));

        public static DependencyProperty RefreshTimeProperty = DependencyProperty.Register("RefreshTime",
            typeof(int), typeof(SVVideo), new FrameworkPropertyMetadata(40, RefreshTime_PropertyChanged));

        public static DependencyProperty VideoContinuosProperty = DependencyProperty.Register("VideoContinuos",
            typeof(bool), typeof(SVVideo), new FrameworkPropertyMetadata(false));

        private bool disposed = false;
        private MediaPlayer player = new MediaPlayer();
        private DispatcherTimer frameTimer;
        private bool playing = false;
        private Button startButton;
        private Button stopButton;
        private SVVideoProperty property;
        private SKImage lastFrame;

        public SVVideo()
        {
            Title = MultiLang.ml.ml_string(523, "Video");
            player.MediaEnded += Player_MediaEnded;
            frameTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(RefreshTime), DispatcherPriority.Render, FrameTimer_Tick, Dispatcher);
            frameTimer.Stop();
        }

        #region Variables

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [MergableProperty(false)]
        [Bindable(true)]
        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        private static void FileName_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVVideo c = dobj as SVVideo;
            if (c != null)
            {
                bool wasPlaying = c.playing;
                c.Stop();
                string file = (string)e.NewValue;
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    c.player.Open(new Uri(Path.GetFullPath(file)));
                    if (wasPlaying)
                        c.Start();
                }
                else
                {
                    c.player.Close();
                    c.defaultBackground = c.Background = null;
                }
            }
        }

        /// <summary>Milliseconds between two frames shown.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(40)]
        [MergableProperty(false)]
        [Bindable(true)]
        public int RefreshTime
        {
            get { return (int)GetValue(RefreshTimeProperty); }
            set { SetValue(RefreshTimeProperty, value); }
        }

        private static void RefreshTime_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVVideo c = dobj as SVVideo;
            if (c != null && c.frameTimer != null)
            {
                c.frameTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, (int)e.NewValue));
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(false)]
        [MergableProperty(false)]
        [Bindable(true)]
        public bool VideoContinuos
        {
            get { return (bool)GetValue(VideoContinuosProperty); }
            set { SetValue(VideoContinuosProperty, value); }
        }
        #endregion

        #region Playing

        public void Start(object sender, EventArgs e)
        {
            Start();
        }

        public void Start()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(() => Start());
                return;
            }
            if (disposed || player.Source == null)
                return;

            player.IsMuted = !_isPlayWindow;
            player.Play();
            playing = true;
            frameTimer.Start();
        }

        public void Stop(object sender, EventArgs e)
        {
            Stop();
        }

        public void Stop()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(() => Stop());
                return;
            }
            if (disposed)
                return;

            player.Stop();
            playing = false;
            frameTimer.Stop();
        }

        private void Player_MediaEnded(object sender, EventArgs e)
        {
            if (VideoContinuos)
            {
                player.Position = TimeSpan.Zero;
                player.Play();
            }
            else
            {
                ShowFrame();
                player.Stop();
                playing = false;
                frameTimer.Stop();
            }
        }

        private void FrameTimer_Tick(object sender, EventArgs e)
        {
            ShowFrame();
        }

        /// <summary>Draws the current frame of the player and shows it as Background.</summary>
        private void ShowFrame()
        {
            if (disposed || App.Closing || player.NaturalVideoWidth == 0 || player.NaturalVideoHeight == 0)
                return;

            int width = player.NaturalVideoWidth;
            int height = player.NaturalVideoHeight;
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawVideo(player, new Rect(0, 0, width, height));
            }
            RenderTargetBitmap frame = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            frame.Render(visual);
            SKImage previousFrame = lastFrame;
            using (SKBitmap bitmap = frame.ToSKBitmap())
            {
                lastFrame = SKImage.FromBitmap(bitmap);
            }
            defaultBackground = Background = lastFrame;
            if (previousFrame != null)
                previousFrame.Dispose();
        }
        #endregion

        #region Functions

        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVVideoItemTemplate");
        }

        public override object GetProperty()
        {
            if (property == null)
            {
                property = new SVVideoProperty(this);
            }

            return property;
        }

        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            if (contentPresenter == null)
                return;

            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);

            startButton = GenericFunctions.FindVisualChild<Button>(contentPresenter, "StartButton");
            stopButton = GenericFunctions.FindVisualChild<Button>(contentPresenter, "StopButton");
            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, startButton, "Click", Start);
            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, stopButton, "Click", Stop);
        }

        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);
            commands.Add(CommandIndex.SVVideo_Start);
            commands.Add(CommandIndex.SVVideo_Stop);
        }

        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            if (!base.ExecuteCommand(command, value))
            {
                if (command == CommandIndex.SVVideo_Start)
                {
                    Start();
                    return true;
                }
                if (command == CommandIndex.SVVideo_Stop)
                {
                    Stop();
                    return true;
                }
            }
            else
                return true;
            return false;
        }
        #endregion

        public override void Dispose()
        {
            if (disposed)
                return;

            Stop();
            disposed = true;

            Dispatcher.BeginInvoke(() =>
            {
                frameTimer.Stop();
                player.MediaEnded -= Player_MediaEnded;
                player.Close();
            });

            if (_treeViewItem != null)
            {
                _treeViewItem.Dispatcher.BeginInvoke(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, startButton, "Click", Start);
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, stopButton, "Click", Stop);
                    startButton = null;
                    stopButton = null;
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
