/*
 * Shows an image file as the control's background, either one fixed file or the most recently
 * written image in a directory. Setting FileName or DirectoryName replaces the FileSystemWatcher,
 * runs CheckFile, and reconnects the watcher to the file if one is set, otherwise to the
 * directory. Watcher events and the refresh button both lead to CheckFile, which picks the file,
 * waits until it can be opened, and queues the background change on the UI thread when the file's
 * last write time has changed. The inCkeck flag keeps CheckFile from running again while a run is
 * in progress.
 */
using PriroNex.BaseClass;
using PriroNex.Class;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using File = System.IO.File;

namespace PriroNex
{
    public class SVImage : SVUserControl
    {
        public static DependencyProperty FileNameProperty = DependencyProperty.Register("FileName",
            typeof(string), typeof(SVImage), new FrameworkPropertyMetadata("", FileName_PropertyChanged));

        public static DependencyProperty DirectoryNameProperty = DependencyProperty.Register("DirectoryName",
            typeof(string), typeof(SVImage), new FrameworkPropertyMetadata("", DirectoryName_PropertyChanged));

        public static DependencyProperty RefreshTimeProperty = DependencyProperty.Register("RefreshTime",
            typeof(int), typeof(SVImage), new FrameworkPropertyMetadata(0));

        private bool disposed = false;

        /// <summary>
        /// inCkeck is set for the whole of CheckFile, and imageDate holds the last write time of
        /// the image last shown. MinValue means no image was shown.
        /// </summary>
        private bool inCkeck = false;
        private DateTime imageDate = DateTime.MinValue;

        private FileSystemWatcher watcher;
        private string directoryName = string.Empty;
        private string fileName = string.Empty;
        private Button refreshButton;
        private SVImageProperty property;

        public SVImage()
        {
            Title = MultiLang.ml.ml_string(209, "Image");
        }

        #region Variables

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [MergableProperty(false)]
        [Bindable(true)]
        public string FileName
        {
            get
            {
                return (string)GetValue(FileNameProperty);
            }
            set
            {
                SetValue(FileNameProperty, value);
            }
        }

        /// <summary>
        /// Both property callbacks share one sequence: store the value, drop the old watcher, check
        /// the file, then watch. A file name takes priority over the directory for watching.
        /// </summary>
        private static void FileName_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVImage c = dobj as SVImage;
            if (c != null)
            {
                c.fileName = (string)e.NewValue;
                if ((c.fileName != string.Empty) || (c.directoryName != string.Empty))
                {
                    c.Disconnect();
                }
                c.CheckFile();
                if (c.fileName != string.Empty)
                {
                    c.Connect(c.fileName, null);
                }
                else if (c.directoryName != string.Empty)
                {
                    c.Connect(null, c.directoryName);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [MergableProperty(false)]
        [Bindable(true)]
        public string DirectoryName
        {
            get
            {
                return (string)GetValue(DirectoryNameProperty);
            }
            set
            {
                SetValue(DirectoryNameProperty, value);
            }
        }

        private static void DirectoryName_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVImage c = dobj as SVImage;
            if (c != null)
            {
                c.directoryName = (string)e.NewValue;
                if ((c.fileName != string.Empty) || (c.directoryName != string.Empty))
                {
                    c.Disconnect();
                }
                c.CheckFile();
                if (c.fileName != string.Empty)
                {
                    c.Connect(c.fileName, null);
                }
                else if (c.directoryName != string.Empty)
                {
                    c.Connect(null, c.directoryName);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(0)]
        [MergableProperty(false)]
        [Bindable(true)]
        public int RefreshTime
        {
            get
            {
                return (int)GetValue(RefreshTimeProperty);
            }
            set
            {
                SetValue(RefreshTimeProperty, value);
            }
        }

        /// <summary>
        /// Resetting imageDate to MinValue makes CheckFile treat the file as changed, so the image
        /// is reloaded even if the file on disk is unchanged.
        /// </summary>
        public virtual void Update(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(() =>
                {
                    imageDate = DateTime.MinValue;
                    RemoveBackground();
                    CheckFile();
                });
            }
            else
            {
                imageDate = DateTime.MinValue;
                RemoveBackground();
                CheckFile();
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Overridden with an empty body, so the base sizing step does not run for this control.
        /// </summary>
        protected override void SetDimension()
        {
        }

        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVImageItemTemplate");
        }

        public override object GetProperty()
        {
            if (property == null)
            {
                property = new SVImageProperty(this);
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

        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);
        }

        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            return base.ExecuteCommand(command, value);
        }

        /// <summary>
        /// Unhooks all three events before disposing, so a later Connect starts with a new watcher
        /// and no duplicate handlers.
        /// </summary>
        private void Disconnect()
        {
            if (watcher == null)
                return;

            watcher.Changed -= OnChanged;
            watcher.Created -= OnChanged;
            watcher.Deleted -= OnChanged;
            watcher.Dispose();
            watcher = null;
        }

        public bool IsConnected()
        {
            if ((watcher == null) || (!watcher.EnableRaisingEvents))
                return false;
            return true;
        }

        /// <summary>
        /// Returns false and turns events off when the file or directory does not exist or when
        /// enabling fails. For a file, it watches the file's folder filtered to that file name. For
        /// a directory, it watches the whole folder.
        /// </summary>
        private bool Connect(string file, string directory)
        {
            if (watcher == null)
                watcher = new FileSystemWatcher();

            if (file != null)
            {
                if (!File.Exists(file))
                {
                    watcher.EnableRaisingEvents = false;
                    return false;
                }
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                watcher.Path = System.IO.Path.GetDirectoryName(file);
                watcher.Filter = System.IO.Path.GetFileName(file);
            }
            else
            {
                if (!Directory.Exists(directory))
                {
                    watcher.EnableRaisingEvents = false;
                    return false;
                }
                watcher.NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
                watcher.Path = directory;
            }

            try
            {
                watcher.Changed += OnChanged;
                watcher.Created += OnChanged;
                watcher.Deleted += OnChanged;
                watcher.EnableRaisingEvents = true;
            }
            catch
            {
                watcher.EnableRaisingEvents = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// FileSystemWatcher raises events on a thread-pool thread. The 200 ms pause gives the
        /// writer time before CheckFile reads the file.
        /// </summary>
        private void OnChanged(object source, System.IO.FileSystemEventArgs e)
        {
            System.Threading.Thread.Sleep(200);
            CheckFile();
        }

        /// <summary>
        /// Tries to open the file for reading, sleeping 100 ms and recursing after each failure. It
        /// stops when attempt reaches 50, so there are at most 51 opens and about 5 seconds of
        /// waiting. It returns false at once when the file does not exist.
        /// </summary>
        private bool CheckFileHasCopied(string filePath, int attempt = 0)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    using (FileStream fileStream = File.OpenRead(filePath))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                System.Threading.Thread.Sleep(100);
                return attempt < 50 && CheckFileHasCopied(filePath, attempt + 1);
            }
        }

        /// <summary>
        /// When a run is already in progress, the call returns at once. inCkeck is cleared after
        /// the try/catch, so an exception does not leave the control stuck.
        /// </summary>
        public void CheckFile()
        {
            string localFileName = string.Empty;
            if (inCkeck)
                return;

            inCkeck = true;

            try
            {
                // A directory takes priority over a file name here. It picks the newest file by
                // last write time among .png, .jpg, .jpeg, .tga, .dss and .bmp, matched without
                // regard to case. For example, a.png written at 10:00 and b.JPG written at 10:05
                // gives b.JPG.
                if (directoryName != string.Empty)
                {
                    DirectoryInfo d = new DirectoryInfo(directoryName);
                    if (d.Exists)
                    {
                        var files = d.EnumerateFiles()
                            .Where(x => (x.Extension.ToLowerInvariant() == ".png" || x.Extension.ToLowerInvariant() == ".jpg" ||
                                        x.Extension.ToLowerInvariant() == ".tga" || x.Extension.ToLowerInvariant() == ".dss"
                                        || x.Extension.ToLowerInvariant() == ".jpeg" || x.Extension.ToLowerInvariant() == ".bmp"))
                            .OrderByDescending(d => d.LastWriteTime);
                        var lastModDate = files.ToList();

                        if (lastModDate.Count > 0)
                        {
                            localFileName = lastModDate.First().FullName;
                        }
                        else
                        {
                            localFileName = string.Empty;
                        }
                    }
                    else
                    {
                        localFileName = string.Empty;
                    }
                }
                else if (fileName != string.Empty)
                {
                    localFileName = fileName;
                }

                if ((localFileName != string.Empty) && (File.Exists(localFileName)))
                {
                    // Used only to wait until the file can be opened. Its result is not checked.
                    CheckFileHasCopied(localFileName);
                    DateTime currImageDate = imageDate;
                    imageDate = File.GetLastWriteTime(localFileName);

                    // Reloads when nothing is shown yet or the last write time differs from the
                    // previous check.
                    if ((backgroundElement == null) || (currImageDate != imageDate))
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            // Closing or disposal may happen before the queued work runs.
                            if (App.Closing)
                                return;

                            if (disposed)
                                return;

                            // Clearing the cached resource for this path makes the image load
                            // again from disk instead of reusing the old decoded copy.
                            Application.Current.Resources[GetResource(localFileName)] = null;
                            // When the path is unchanged, assigning the same string would not
                            // raise a property change, so the setter method is called directly to
                            // reload the image.
                            if (BackgroundImageSourceString != localFileName)
                            {
                                BackgroundImageSourceString = localFileName;
                            }
                            else
                            {
                                SetBackgroundImageSourceString(localFileName);
                            }
                        }, System.Windows.Threading.DispatcherPriority.Render);
                    }
                }
                else
                {
                    // No usable file clears the background and resets imageDate, so the next file
                    // to appear is always loaded.
                    imageDate = DateTime.MinValue;

                    Dispatcher.BeginInvoke(() =>
                    {
                        if (App.Closing)
                            return;

                        if (disposed)
                            return;

                        BackgroundImageSourceString = string.Empty;
                    }, System.Windows.Threading.DispatcherPriority.Render);
                }
            }
            catch
            {
            }

            inCkeck = false;
        }
        #endregion

        /// <summary>
        /// Repeated calls do nothing. The watcher is released first, so no further file events call
        /// CheckFile. The refresh handler is removed on the tree-view item's dispatcher.
        /// </summary>
        public override void Dispose()
        {
            if (disposed)
                return;

            disposed = true;

            Disconnect();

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
