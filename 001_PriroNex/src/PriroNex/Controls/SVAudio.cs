using PriroNex.BaseClass;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PriroNex
{
    /// <summary>
    /// A sound (added at the root only): it plays FileName from the start when shown, again and again when
    /// AudioContinuos, and stops when hidden. It is heard from the play windows only.
    /// </summary>
    public class SVAudio : SVUserControl
    {
        public static DependencyProperty FileNameProperty = DependencyProperty.Register("FileName",
            typeof(string), typeof(SVAudio), new FrameworkPropertyMetadata("", FileName_PropertyChanged));

        public static DependencyProperty AudioContinuosProperty = DependencyProperty.Register("AudioContinuos",
            typeof(bool), typeof(SVAudio), new FrameworkPropertyMetadata(false));

        private bool disposed = false;
        private MediaPlayer player = new MediaPlayer();
        private Button startButton;
        private Button stopButton;
        private SVAudioProperty property;

        public SVAudio()
        {
            Title = MultiLang.ml.ml_string(699, "Audio");
            player.MediaEnded += Player_MediaEnded;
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
            SVAudio c = dobj as SVAudio;
            if (c != null)
            {
                c.player.Stop();
                string file = (string)e.NewValue;
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    c.player.Open(new Uri(Path.GetFullPath(file)));
                }
                else
                {
                    c.player.Close();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(false)]
        [MergableProperty(false)]
        [Bindable(true)]
        public bool AudioContinuos
        {
            get { return (bool)GetValue(AudioContinuosProperty); }
            set { SetValue(AudioContinuosProperty, value); }
        }
        #endregion

        #region Playing

        public override void SetShow(TimeSpan delay, TimeSpan showTime)
        {
            if (IsAlreadyShown())
                return;

            base.SetShow(delay, showTime);
            Start();
        }

        public override void SetHide(TimeSpan delay, TimeSpan hideTime, bool force, bool hideImmediatly = false)
        {
            if (IsAlreadyHidden(force))
                return;

            base.SetHide(delay, hideTime, force, hideImmediatly);
            Stop();
        }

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
            player.Position = TimeSpan.Zero;
            player.Play();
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
        }

        private void Player_MediaEnded(object sender, EventArgs e)
        {
            if (AudioContinuos)
            {
                player.Position = TimeSpan.Zero;
                player.Play();
            }
        }
        #endregion

        #region Functions

        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVAudioItemTemplate");
        }

        public override object GetProperty()
        {
            if (property == null)
            {
                property = new SVAudioProperty(this);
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
            commands.Add(CommandIndex.SVAudio_Start);
            commands.Add(CommandIndex.SVAudio_Stop);
        }

        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            if (!base.ExecuteCommand(command, value))
            {
                if (command == CommandIndex.SVAudio_Start)
                {
                    Start();
                    return true;
                }
                if (command == CommandIndex.SVAudio_Stop)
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
