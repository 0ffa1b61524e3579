using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using PriroNex.BaseClass;

namespace PriroNex
{
    public class SVPath : SVUserControl
    {
        private TextBox textBox;
        private SVPathProperty property = null;

        private struct SeqFile
        {
            public int seq;
            public string fileName;
        }

        public SVPath()
        {
#if !DEBUGTEST
            this.Title = MultiLang.ml.ml_string(510, "Path");
#endif
            ClipToBounds = true;

            SourceReference = "TimeMilliseconds";

            this.SetResourceReference(DataElabProperty, SourceReference);

            DataText = "0";

            waitConfirm = new Timer(WaitConfirmCallback);

            ThreadedWeakEventManager.AddHandler<SVPath, System.ComponentModel.PropertyChangedEventArgs>(this, this, "PropertyChanged", new EventHandler<System.ComponentModel.PropertyChangedEventArgs>(SVPath_PropertyChanged));
        }

        public static DependencyProperty DirectoryNameProperty = DependencyProperty.Register("DirectoryName",
                                                                                      typeof(string),
                                                                                      typeof(SVPath),
                                                                                      new FrameworkPropertyMetadata("",
                                                                                      new PropertyChangedCallback(DirectoryName_PropertyChanged)));

        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public string DirectoryName
        {
            get { return (string)GetValue(DirectoryNameProperty); }
            set { SetValue(DirectoryNameProperty, value); }
        }

        private string directoryName = string.Empty;

        private static void DirectoryName_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVPath SVuc = dobj as SVPath;
            if (SVuc != null)
            {
                SVuc.directoryName = (string)e.NewValue;
                if (SVuc.directoryName != string.Empty) SVuc.Disconnect();
                SVuc.CheckFile();
                if (SVuc.directoryName != string.Empty) SVuc.Connect(null, SVuc.directoryName);
            }
        }

        public static DependencyProperty MaxTimeProperty = DependencyProperty.Register("MaxTime",
                                                                                      typeof(int),
                                                                                      typeof(SVPath),
                                                                                      new FrameworkPropertyMetadata(0,
                                                                                      new PropertyChangedCallback(MaxTime_PropertyChanged)));

        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue(0)]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public int MaxTime
        {
            get { return (int)GetValue(MaxTimeProperty); }
            set { SetValue(MaxTimeProperty, value); }
        }

        private int maxTime = 0;

        private static void MaxTime_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVPath SVuc = dobj as SVPath;
            if (SVuc != null)
            {
                SVuc.maxTime = (int)e.NewValue;
            }
        }

        public static DependencyProperty IncrementProperty = DependencyProperty.Register("Increment",
                                                                                      typeof(int),
                                                                                      typeof(SVPath),
                                                                                      new FrameworkPropertyMetadata(0,
                                                                                      new PropertyChangedCallback(Increment_PropertyChanged)));

        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue(0)]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public int Increment
        {
            get { return (int)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }
        
        private int increment=1;

        private static void Increment_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVPath SVuc = dobj as SVPath;
            if (SVuc != null)
            {
                SVuc.increment = (int)e.NewValue;
            }
        }

        private void SVPath_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DataText")
            {
                if (textBox != null)
                {
                    textBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        if (this.DataText != textBox.Text)
                            textBox.Text = this.DataText;
                    }));
                }
            }
        }

        Timer waitConfirm = null;

        void WaitConfirmCallback(object o)
        {
            var timer = waitConfirm;
            if (timer == null)
                return;
            if (!timer.Change(Timeout.Infinite, Timeout.Infinite))
                return;
            var tb = textBox;
            if (tb == null)
                return;
            tb.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                if (disposed || textBox == null)
                    return;
                if (this.DataText != textBox.Text)
                    this.DataText = textBox.Text;
            }));
        }

        public static DependencyProperty ConnectRunningTimeProperty = DependencyProperty.Register("ConnectRunningTime",
                                              typeof(bool),
                                              typeof(SVPath),
                                              new FrameworkPropertyMetadata(true,
                                              new PropertyChangedCallback(ConnectRunningTime_PropertyChanged)));

        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public bool ConnectRunningTime
        {
            get { return (bool)GetValue(ConnectRunningTimeProperty); }
            set { SetValue(ConnectRunningTimeProperty, value); }
        }

        private bool connectRunningTime=true;

        private static void ConnectRunningTime_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVPath SVuc = dobj as SVPath;
            if (SVuc != null)
            {
                SVuc.connectRunningTime = (bool)e.NewValue;
            }
        }

        public static DependencyProperty MaxPercProperty = DependencyProperty.Register("MaxPerc",
                                              typeof(int),
                                              typeof(SVPath),
                                              new FrameworkPropertyMetadata(100,
                                              new PropertyChangedCallback(MaxPerc_PropertyChanged)));

        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public int MaxPerc
        {
            get { return (int)GetValue(MaxPercProperty); }
            set { SetValue(MaxPercProperty, value); }
        }

        private double maxPerc = 100;

        private static void MaxPerc_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVPath SVuc = dobj as SVPath;
            if (SVuc != null)
            {
                SVuc.maxPerc = (int)e.NewValue;
            }
        }

        private List<SeqFile> listSequence = new List<SeqFile>();

        private int actualPerc = 0;
        private int? refPerc = null;

        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.DefaultValue(" ")]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Bindable(true)]
        public override string DataText
        {
            get
            {
                return base.DataText;
            }
            set
            {
                int i;
                if (base.DataText!=value && int.TryParse(value, out i))
                {
                    base.DataText = value;

                    actualPerc = i;
                    Update();
                }
            }
        }

        internal override void DataElab_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                try
                {
                    if (disposed)
                        return;

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (disposed)
                            return;

                        if(_isBlockUpdate)
                            return;

                        
                        int? maxTime = null;
                        if (this.maxTime != 0)
                        {
                            maxTime=this.maxTime;
                        }
                        else if (((PriroNex.Class.DataElabItem)App.ResourceData["MaxTimeMilliseconds"]).Value != null)
                        {
                            maxTime=((PriroNex.Class.DataElabItem)App.ResourceData["MaxTimeMilliseconds"]).Value;
                        }

                        if (maxTime!=null)
                        {
                            int newPerc = DataElab.Value == null ? 0 : (int)(maxPerc * DataElab.Value / maxTime);

                            if (newPerc > maxPerc)
                                newPerc = (int)maxPerc;

                            if (newPerc != actualPerc)
                            {
                                actualPerc = newPerc;
                                RefreshImage();
                            }
                        }
                    }));
                    
                }
                catch { }
            }
        }

        protected override void SetDimension()
        {
        }

        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVPathItemTemplate");
        }

        public override object GetProperty()
        {
            if (property == null)
                property = new SVPathProperty(this);

            return property;
        }

        private Button resetButton;
        private Button refreshButton;
        private Button minusButton;
        private Button plusButton;

        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            if (contentPresenter == null) return;

            object item;
            if ((item=contentPresenter.ContentTemplate.FindName("TextBox", contentPresenter)) != null)
            {
                this.textBox = item as TextBox;
                this.textBox.Text = this.DataText;
                ThreadedWeakEventManager.AddHandler<TextBox, TextChangedEventArgs>(this, this.textBox, "TextChanged", new EventHandler<TextChangedEventArgs>(textBox_TextChanged));
                ThreadedWeakEventManager.AddHandler<TextBox, KeyEventArgs>(this, this.textBox, "KeyDown", new EventHandler<KeyEventArgs>(textBox_KeyDown));
            }

            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);

            resetButton = PriroNex.GenericFunctions.FindVisualChild<Button>(contentPresenter, "ResetButton");
            if (resetButton != null)
                ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, resetButton, "Click", new EventHandler<EventArgs>(Reset));

            refreshButton = PriroNex.GenericFunctions.FindVisualChild<Button>(contentPresenter, "RefreshButton");
            if (refreshButton != null)
                ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, refreshButton, "Click", new EventHandler<EventArgs>(Update));

            minusButton = PriroNex.GenericFunctions.FindVisualChild<Button>(contentPresenter, "MinusButton");
            plusButton = PriroNex.GenericFunctions.FindVisualChild<Button>(contentPresenter, "PlusButton");

            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, minusButton, "Click", new EventHandler<EventArgs>(Minus));
            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, plusButton, "Click", new EventHandler<EventArgs>(Plus));

            buttonBlockUpdate = PriroNex.GenericFunctions.FindVisualChild<Button>(contentPresenter, "BlockUpdateButton");
            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", new EventHandler<EventArgs>(BlockUpdate));

            if(lottieVisualBrush!=lottieVisualization)
            {
                lottieVisualBrush = lottieVisualization;
            }
        }

        public override void UpdateTree()
        {
            if (disposed)
                return;

            base.UpdateTree();

            DependencyObject container = null;
            container = this;
            do
            {
                if (container is SVPanel)
                    (container as SVPanel).AddControlToGrid(this, labelItemName, textBox, new List<Button> { minusButton,plusButton });

                container = (container as SVUserControl).SVParent;
            } while (container != null);
        }

        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);

            commands.Add(CommandIndex.SVPath_Plus);
            commands.Add(CommandIndex.SVPath_Minus);
            commands.Add(CommandIndex.SVPath_Reset);
            commands.Add(CommandIndex.SVPath_Refresh);
            commands.Add(CommandIndex.SVPath_BlockUpdate);
            commands.Add(CommandIndex.SVPath_UnblockUpdate);
        }

        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            if (base.ExecuteCommand(command, value) == false)
            {
                if (command == CommandIndex.SVPath_Plus)
                {
                    Plus();
                    return true;
                }
                else if (command == CommandIndex.SVPath_Minus)
                {
                    Minus();
                    return true;
                }
                else if (command == CommandIndex.SVPath_Reset)
                {
                    Reset();
                    return true;
                }
                else if (command == CommandIndex.SVPath_Refresh)
                {
                    Update();
                    return true;
                }
                else if (command == CommandIndex.SVPath_BlockUpdate)
                {
                    BlockUpdate();

                    return true;
                }
                else if (command == CommandIndex.SVPath_UnblockUpdate)
                {
                    UnblockUpdate();

                    return true;
                }
                else
                    return false;
            }
            else
                return true;
        }

        void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                waitConfirm.Change(Timeout.Infinite, Timeout.Infinite);
                textBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    if (this.DataText != textBox.Text)
                        this.DataText = textBox.Text;
                }));
            }
        }

        void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (disposed)
                return;

            if (DataText != textBox.Text)
            {
                waitConfirm.Change(Timeout.Infinite, Timeout.Infinite);
                waitConfirm.Change(1000, Timeout.Infinite);
            }
        }

        public void Minus(object sender, EventArgs e)
        {
            Minus();
        }

        void Minus()
        {
            actualPerc -= increment;

            if (actualPerc < 0)
                actualPerc = 0;

            this.DataText = actualPerc.ToString();
        }

        public void Plus(object sender, EventArgs e)
        {
            Plus();
        }

        void Plus()
        {
            actualPerc += increment;

            if (actualPerc > maxPerc)
                actualPerc = (int)maxPerc;

            this.DataText = actualPerc.ToString();
        }

        public void Update(object sender, EventArgs e)
        {
            Update();
        }

        public void Update()
        {
            refPerc = null;

            if(!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    RefreshImage();
                }));
            }
            else
            {
                RefreshImage();
            }
        }

        public void Reset(object sender, EventArgs e)
        {
            Reset();
        }

        void Reset()
        {
            actualPerc = 0;
            refPerc = null;

            this.DataText = actualPerc.ToString();
        }

        private void RefreshImage()
        {
            if (refPerc != null && actualPerc == refPerc)
                return;

            refPerc = actualPerc;

            if (directoryName != string.Empty)
            {
                if (this.ClipToBounds == true)
                {
                    this.ClipToBounds = false;
                    this.Clip = null;
                    (((TranslateTransform)((TransformGroup)this.RenderTransform).Children[3]))!.X = 0;
                }

                for (int i = 0; i < listSequence.Count; i++)
                {
                    var item = listSequence[i];

                    if (actualPerc <= item.seq)
                    {
                        if (actualPerc < item.seq)
                        {
                            if (i == 0)
                            {
                                SetBackgroundImageSourceString(string.Empty);
                                return;
                            }
                            else
                                item = listSequence[i - 1];
                        }

                        SetBackgroundImageSourceString(item.fileName);
                        return;
                    }
                }

                if (listSequence.Count > 0)
                {
                    var item = listSequence[listSequence.Count - 1];
                    SetBackgroundImageSourceString(item.fileName);
                }
                else
                    SetBackgroundImageSourceString(string.Empty);
            }
            else if(lottieFileSourceString!=string.Empty)
            {
                if (lottieVisualBrush != lottieVisualization)
                {
                    lottieVisualBrush = lottieVisualization;
                }

                if (this.ClipToBounds == true)
                {
                    this.ClipToBounds = false;
                    this.Clip = null;
                    (((TranslateTransform)((TransformGroup)this.RenderTransform).Children[3]))!.X = 0;
                }

                lottieVisualization.Frame = actualPerc;

                CheckUpdateLayer();
            }
            else
            {
                if (((TransformGroup)this.RenderTransform).Children.Count > 3)
                {
                    this.ClipToBounds = true;
                    (((TranslateTransform)((TransformGroup)this.RenderTransform).Children[3]))!.X = -(this.Width * (maxPerc - actualPerc) / maxPerc);
                    // the translate moves the element with its clip: the clip moves back so that the bar is revealed in its own place
                    this.Clip = new RectangleGeometry(new Rect(this.Width * (maxPerc - actualPerc) / maxPerc, 0, this.Width, this.Height));
                }
            }
        }

        private void Disconnect()
        {
            if (watcher == null) return;

            watcher.Changed -= new FileSystemEventHandler(OnChanged); watcher.Created -= new FileSystemEventHandler(OnChanged); watcher.Deleted -= new FileSystemEventHandler(OnChanged);
            watcher.Dispose();
            watcher = null;
        }

        public bool IsConnected() { return (watcher == null || watcher.EnableRaisingEvents == false) ? false : true; }

        private bool Connect(string file, string directory)
        {
            if (watcher == null)
                watcher = new FileSystemWatcher();

            if (file != null)
            {
                if (!System.IO.File.Exists(file))
                {
                    watcher.EnableRaisingEvents = false;
                    return false;
                }
                watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
                watcher.Path = System.IO.Path.GetDirectoryName(file); watcher.Filter = System.IO.Path.GetFileName(file);
            }
            else
            {
                if (!System.IO.Directory.Exists(directory))
                {
                    watcher.EnableRaisingEvents = false;
                    return false;
                }
                watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.DirectoryName;
                watcher.Path = directory;
            }

            try
            {
                watcher.Changed += new FileSystemEventHandler(OnChanged); watcher.Created += new FileSystemEventHandler(OnChanged); watcher.Deleted += new FileSystemEventHandler(OnChanged);
                watcher.EnableRaisingEvents = true;
            }
            catch
            {
                watcher.EnableRaisingEvents = false;
                return false;
            }

            return true;
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            Thread.Sleep(200);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!disposed)
                    CheckFile();
            }));
        }

        public void CheckFile()
        {
            if (inCkeck)
                return;

            inCkeck = true;

            try
            {
                if (directoryName != string.Empty)
                {
                    var d = new DirectoryInfo(directoryName);

                    int i;
                    var files = d.EnumerateFiles().Where(x => { return (x.Extension.ToLowerInvariant() == ".png" || x.Extension.ToLowerInvariant() == ".jpg" || x.Extension.ToLowerInvariant() == ".tga" || x.Extension.ToLowerInvariant() == ".dss" || x.Extension.ToLowerInvariant() == ".jpeg" || x.Extension.ToLowerInvariant() == ".bmp") && int.TryParse(x.Name.Split('_').Last().Replace(x.Extension, string.Empty), out i);
                    }).OrderBy(d => int.Parse(d.Name.Split('_').Last().Replace(d.Extension, string.Empty)));

                    listSequence.Clear();
                    foreach (var file in files)
                    {
                        App.ResourceData[GetResource(file.FullName)] = GetSKImage(file.FullName, true);

                        SeqFile f;
                        f.seq = int.Parse(file.Name.Split('_').Last().Replace(file.Extension, string.Empty));
                        f.fileName = file.FullName;

                        listSequence.Add(f);
                    }

                    Update();
                }
            }
            catch { }

            inCkeck = false;
        }

        public void BlockUpdate(object sender, EventArgs e)
        {
            SetBlockUpdate(!this._isBlockUpdate);
        }

        private void BlockUpdate()
        {
            if(!_isBlockUpdate)
                SetBlockUpdate(!this._isBlockUpdate);
        }

        private void UnblockUpdate()
        {
            if (_isBlockUpdate)
                SetBlockUpdate(!this._isBlockUpdate);
        }

        public void SetBlockUpdate(bool block)
        {
            this.IsBlockUpdate = block;

            UpdateButtonBlockUpdate();
        }

        private bool disposed = false;

        private bool inCkeck = false;

        private FileSystemWatcher watcher = null;

        public override void Dispose()
        {
            if (disposed)
                return;

            Disconnect();

            this.disposed = true;

            if (waitConfirm != null)
            {
                waitConfirm.Change(Timeout.Infinite, Timeout.Infinite);
                waitConfirm.Dispose();
                waitConfirm = null;
            }

            ThreadedWeakEventManager.RemoveHandler<SVPath, System.ComponentModel.PropertyChangedEventArgs>(this, this, "PropertyChanged", new EventHandler<System.ComponentModel.PropertyChangedEventArgs>(SVPath_PropertyChanged));

            if (this._treeViewItem != null)
            {
                this._treeViewItem.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<TextBox, TextChangedEventArgs>(this, this.textBox, "TextChanged", new EventHandler<TextChangedEventArgs>(textBox_TextChanged));
                    ThreadedWeakEventManager.RemoveHandler<TextBox, KeyEventArgs>(this, this.textBox, "KeyDown", new EventHandler<KeyEventArgs>(textBox_KeyDown));
                    
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, resetButton, "Click", new EventHandler<EventArgs>(Reset));
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, refreshButton, "Click", new EventHandler<EventArgs>(Update));

                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, minusButton, "Click", new EventHandler<EventArgs>(Minus));
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, plusButton, "Click", new EventHandler<EventArgs>(Plus));

                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", new EventHandler<EventArgs>(BlockUpdate));

                    textBox = null;
                    resetButton = null;
                    refreshButton = null;
                    minusButton = null;
                    plusButton = null;
                    buttonBlockUpdate = null;
                }));
            }

            listSequence.Clear();
            listSequence = null;

            if (property != null)
                property.Dispose();

            property = null;

            base.Dispose();
        }
    }
}
