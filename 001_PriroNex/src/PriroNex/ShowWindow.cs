/*
 * Hosts a canvas of user-placed controls inside a grid and manages adding, removing, replacing,
 * reordering, serializing and commanding those controls, along with window placement, scaling and
 * webcam frame forwarding. Most public entry points marshal onto the window's dispatcher and then
 * call a private Set… worker. The worker changes xCanvas or an SVPanel, updates SelectedElement
 * and reports the change through events. Every event except SelectedElementChanged is queued with
 * BeginInvoke, so its handlers run after the worker returns. The xCanvas and xGrid fields are
 * shared by nearly every member and are locked while child collections change. SetResolution must
 * run before ResetResolution, because it records the default size that rescaling multiplies.
 */
using DynloadXaml;
using PriroNex.BaseClass;
using PriroNex.Class;
using MultiLang;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VidGrabNoForm.VideoGrabberWPF;
using Point = System.Windows.Point;
namespace PriroNex
{
    /// <summary>
    /// Window whose xGrid holds xCanvas, on which designed controls live either directly or nested
    /// in SVPanel containers. It reports every structural change through events, so other views can
    /// mirror the control tree.
    /// </summary>
    public class ShowWindow : Window, IShowWindow
    {
        /// <summary>
        /// Registered with a change callback, so assigning a new value runs UpdateSelectedElement
        /// and then raises SelectedElementChanged. As with any dependency property, the callback
        /// fires only when the effective value changes, so reassigning the same element raises
        /// nothing.
        /// </summary>
        public static DependencyProperty SelectedElementProperty = DependencyProperty.Register("SelectedElement", typeof(FrameworkElement), typeof(ShowWindow),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(SelectedElement_PropertyChanged)));
        public delegate void SelectedElementChangedHandler(object sender, EventArgsControlSelected e);
        public event SelectedElementChangedHandler SelectedElementChanged;
        public delegate void InfoHandler(object sender, EventArgsInfo e);
        public event InfoHandler Info;
        public delegate void ControlAddedHandler(object sender, EventArgsControlAdded e);
        public event ControlAddedHandler ControlAdded;
        public delegate void ControlRemovedHandler(object sender, EventArgsControlRemoved e);
        public event ControlRemovedHandler ControlRemoved;
        /// <summary>
        /// Win32 message number for WM_COPYDATA, the message another process sends to pass a block
        /// of data to this window.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;
        public delegate void CopyDataHandler(object sender, EventArgsText e);
        public event CopyDataHandler CopyData;
        public delegate void StartRemoveAllControlHandler(object sender, EventArgs e);
        public event StartRemoveAllControlHandler StartRemoveAllControl;
        public delegate void AllControlRemovedHandler(object sender, EventArgs e);
        public event AllControlRemovedHandler AllControlRemoved;
        public delegate void RefreshPropertyHandler(object sender, EventArgs e);
        public event RefreshPropertyHandler RefreshProperty;
        public delegate void StartLoadingControlsHandler(object sender, EventArgs e);
        public event StartLoadingControlsHandler StartLoadingControls;
        public delegate void EndLoadingControlsHandler(object sender, EventArgsFileLoaded e);
        public event EndLoadingControlsHandler EndLoadingControls;
        public delegate void EndSavingControlsHandler(object sender, EventArgsFileSaved e);
        public event EndSavingControlsHandler EndSavingControls;
        public delegate void WebcamImageReceivedHandler(object sender, EventArgsWebcamImageReceived e);
        public event WebcamImageReceivedHandler WebcamImageReceived;
        /// <summary>
        /// Makes the first-render work in OnContentRendered run once, even though WPF can raise
        /// ContentRendered again.
        /// </summary>
        bool _shown = false;
        internal SVBasicCanvas xCanvas;
        internal Grid xGrid;

        /// <summary>
        /// When true, the first render places a DemoAdorner over xCanvas.
        /// </summary>
        internal bool _demoMode;
        /// <summary>
        /// Selects how controls are removed and cloned. In preview mode, nested controls are
        /// detached from their parent's Objects. Otherwise, controls are hidden and removed only
        /// from xCanvas.
        /// </summary>
        internal bool _preview;

        /// <summary>
        /// Extra scale read from the registry in the constructor and applied to xCanvas as a render
        /// transform. Sclx is the horizontal factor and Scly the vertical one.
        /// </summary>
        public double Sclx = 1;
        public double Scly = 1;
        /// <summary>
        /// True when either registry scale differs from 1. For example, XScale 1.5 with YScale 1
        /// sets it, and only then do the resolution methods add the registry scale.
        /// </summary>
        internal bool scaled;
        /// <summary>
        /// Unscaled design size recorded by SetResolution. ResetResolution multiplies it by the
        /// requested scale.
        /// </summary>
        public double DefaultHeight;
        public double DefaultWidth;

        /// <summary>
        /// Sequential layout that matches the Win32 COPYDATASTRUCT, so that Marshal.PtrToStructure
        /// can read the block pointed to by a WM_COPYDATA lParam. lpData is marshaled as a
        /// null-terminated ANSI string, which makes the payload arrive as text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;

            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        private DynloadXaml.XamlUtility _utility;
        /// <summary>
        /// Created lazily on first access and reused by Save and SaveToStringBuilder. Both set its
        /// Content only for the duration of one call.
        /// </summary>
        public DynloadXaml.XamlUtility Utility
        {
            get
            {
                _utility ??= new DynloadXaml.XamlUtility();
                return _utility;
            }
        }
        private delegate void CaptureCallback();
        /// <summary>
        /// The window sizes itself to its content. The registry scale factors decide whether
        /// rendering is scaled at all. The SoftwareRender option switches the whole process, not
        /// just this window, to software rendering.
        /// </summary>
        public ShowWindow()
        {
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.Sclx = PriroNexConfig.Instance.GetRegistryValue<double>("XScale");
            this.Scly = PriroNexConfig.Instance.GetRegistryValue<double>("YScale");
            if (this.Sclx != 1 || this.Scly != 1)
                this.scaled = true;

            if (PriroNexConfig.Instance.GetRegistryValue<bool>("SoftwareRender"))
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;         
        }

        /// <summary>
        /// Handles WM_COPYDATA by copying the sender's structure out of lParam and raising CopyData
        /// with its string. The event is queued on the dispatcher, so handlers run later on the UI
        /// thread and the message is not marked handled.
        /// </summary>
        protected IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            if (msg == WM_COPYDATA)
            {
                COPYDATASTRUCT strct = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                if (CopyData != null)
                    Dispatcher.BeginInvoke(CopyData, this, new EventArgsText(strct.lpData));
            }
            return hwnd;
        }

        /// <summary>
        /// Drops the canvas and grid references. Any later call that reaches xCanvas or xGrid,
        /// including the lock statements on xCanvas, then throws.
        /// </summary>
        public void Window_Closing()
        {
            xCanvas = null;
            xGrid = null;
        }
        /// <summary>
        /// Width is NaN while no explicit width has been set, as with SizeToContent. In that case
        /// the laid-out ActualWidth is returned instead. The constant pattern matches NaN, which a
        /// plain == comparison would not.
        /// </summary>
        public double GetWidth()
        {
            if (this.Width is Double.NaN)
                return this.ActualWidth;
            return this.Width;
        }
        /// <summary>
        /// Same rule as GetWidth: an unset (NaN) Height falls back to ActualHeight.
        /// </summary>
        public double GetHeight()
        {
            if (this.Height is Double.NaN)
                return this.ActualHeight;
            return this.Height;
        }
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content),
        DefaultValueAttribute(null),
        MergablePropertyAttribute(false),
        BindableAttribute(false)]
        public FrameworkElement SelectedElement
        {
            get
            {
                return (FrameworkElement)GetValue(SelectedElementProperty);
            }
            set
            {
                this.SetValue(SelectedElementProperty, value);
            }
        }

        public FrameworkElement GetSelectedElement()
        {
            return this.SelectedElement;
        }

        /// <summary>
        /// Static callback for SelectedElementProperty. It lets the instance update its own visuals
        /// first, then notifies listeners with the new element, which may be null when the
        /// selection is cleared.
        /// </summary>
        private static void SelectedElement_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            ShowWindow element = dobj as ShowWindow;

            if (element != null)
            {
                FrameworkElement newValue = e.NewValue as FrameworkElement;
                FrameworkElement oldValue = e.OldValue as FrameworkElement;

                element.UpdateSelectedElement(newValue, oldValue);
                element.OnSelectedElementChanged(element, new EventArgsControlSelected(newValue));
            }
        }

        /// <summary>
        /// Does nothing in this class. Subclasses can override it to react to selection changes
        /// before SelectedElementChanged is raised.
        /// </summary>
        protected virtual void UpdateSelectedElement(FrameworkElement newValue, FrameworkElement oldValue)
        {
        }
        /// <summary>
        /// Unlike the other event raisers, this one uses Dispatcher.Invoke, so when called on the
        /// UI thread its handlers finish before the setter of SelectedElement returns.
        /// </summary>
        public void OnSelectedElementChanged(object sender, EventArgsControlSelected e)
        {
            if (SelectedElementChanged != null)
                Dispatcher.Invoke(SelectedElementChanged, sender, e);
        }

        /// <summary>
        /// Queues SetResolution on the UI thread, so it can be called from any thread and returns
        /// before the size is applied.
        /// </summary>
        public void SetResolutionAsync(Size size)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                SetResolution(size);
            }));
        }

        /// <summary>
        /// Gives the grid and canvas the same unscaled size, and stores that size as the default
        /// for ResetResolution. The registry scale is applied only as a render transform anchored
        /// at the top-left corner. Because render transforms do not affect layout, a 1920 by 1080
        /// size with Sclx 0.5 still occupies 1920 by 1080 of the grid but draws 960 pixels wide.
        /// </summary>
        public void SetResolution(Size size)
        {
            DefaultWidth = size.Width;
            DefaultHeight = size.Height;

            xGrid.Width = size.Width;
            xGrid.Height = size.Height;
            xGrid.SetCurrentValue(FrameworkElement.WidthProperty, xGrid.Width);
            xGrid.SetCurrentValue(FrameworkElement.HeightProperty, xGrid.Height);
            xCanvas.Width = size.Width;
            xCanvas.Height = size.Height;
            xCanvas.SetCurrentValue(FrameworkElement.WidthProperty, xCanvas.Width);
            xCanvas.SetCurrentValue(FrameworkElement.HeightProperty, xCanvas.Height);
            if(scaled)
            {
                ScaleTransform myScaleTransform = new ScaleTransform(Sclx, Scly, 0, 0);
                xCanvas.RenderTransform = myScaleTransform;
            }
        }
        /// <summary>
        /// Rescales the display by xScale and yScale while the canvas keeps its default size. The
        /// grid grows to the scaled size, so layout reserves the room the transformed canvas needs.
        /// For example, DefaultWidth 800 with xScale 1.25 gives a grid width of 1000.
        /// </summary>
        public void ResetResolution(double xScale, double yScale)
        {
            ScaleTransform myScaleTransform = new ScaleTransform(xScale,yScale,0,0);
            xCanvas.RenderTransform = myScaleTransform;            
            xGrid.Width = xScale * DefaultWidth;
            xGrid.Height = yScale * DefaultHeight;
            xGrid.SetCurrentValue(FrameworkElement.WidthProperty, xScale * DefaultWidth);
            xGrid.SetCurrentValue(FrameworkElement.HeightProperty, yScale * DefaultHeight);
            xCanvas.Width = DefaultWidth;
            xCanvas.Height = DefaultHeight;
            xCanvas.SetCurrentValue(FrameworkElement.WidthProperty, DefaultWidth);
            xCanvas.SetCurrentValue(FrameworkElement.HeightProperty, DefaultHeight);
            // When a registry scale is active, the first transform is replaced by the product of
            // both scales. For example, xScale 2 with Sclx 0.5 renders at 1.0.
            if (scaled)
            {
                myScaleTransform = new ScaleTransform(xScale * Sclx, yScale * Scly, 0, 0);
                xCanvas.RenderTransform = myScaleTransform;
            }
        }

        /// <summary>
        /// Posted to the dispatcher, so the window moves after the call returns.
        /// </summary>
        public void SetPosition(Point point)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                this.Left = point.X;
                this.Top = point.Y;
            }));
        }

        /// <summary>
        /// Sets an explicit window size on the UI thread. From then on, GetWidth and GetHeight
        /// return these values instead of the actual size.
        /// </summary>
        public void SetDimention(Size size)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                this.Width = size.Width;
                this.Height = size.Height;
            }));
        }

        /// <summary>
        /// Removes the window chrome before maximizing, so the maximized window shows no title bar
        /// or border.
        /// </summary>
        public void SetFullScreen()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {

                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Maximized;                
            }));
        }

        /// <summary>
        /// Runs SetClearControls directly on the UI thread, or queues it when called from another
        /// thread.
        /// </summary>
        public void ClearControls()
        {

            if (!Dispatcher.CheckAccess())
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    SetClearControls();
                }));
            else
                SetClearControls();
        }
        /// <summary>
        /// Clears everything in a fixed order. StartRemoveAllControl is queued first. The selection
        /// is cleared next, which raises SelectedElementChanged synchronously with null. The canvas
        /// children are then removed, the window is redrawn, and AllControlRemoved is queued. The
        /// queued events run only after this method returns.
        /// </summary>
        private void SetClearControls()
        {
            OnStartRemoveAllControl();
            this.SelectedElement = null;
            lock (xCanvas)
            {
                xCanvas.Children.Clear();
            }
            InvalidateVisual();
            UpdateLayout();
            OnAllControlRemoved();
            // Forces a full collection with finalizers run on both sides, so resources held by the
            // removed controls are released before control returns.
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.GetTotalMemory(true);

        }

        private Action EmptyDelegate = delegate () { };
        /// <summary>
        /// Invoking an empty delegate at Render priority blocks until the dispatcher has processed
        /// the pending work at that priority or higher, which flushes pending layout and rendering.
        /// </summary>
        private void Refresh(UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        /// <summary>
        /// Runs SetRemoveControl directly on the UI thread, or queues it when called from another
        /// thread.
        /// </summary>
        public void RemoveControl(FrameworkElement fwElement)
        {
            if (!Dispatcher.CheckAccess())
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    SetRemoveControl(fwElement);
                }));
            else
                SetRemoveControl(fwElement);
        }
        /// <summary>
        /// In preview mode, a nested SVUserControl is removed from its parent's Objects and
        /// anything else from xCanvas. Outside preview mode, the element is hidden at once and
        /// removed from xCanvas only, so it must be an SVUserControl there. ControlRemoved is
        /// raised after the lock is released, and a full collection follows.
        /// </summary>
        protected virtual void SetRemoveControl(FrameworkElement fwElement)
        {
            lock (xCanvas)
            {
                if (_preview)
                {
                    if (fwElement is SVUserControl)
                    {
                        GenericFunctions.RemoveDataFromPanel(fwElement as SVUserControl);
                        FrameworkElement parent = (fwElement as SVUserControl).SVParent;
                        if (parent != null && parent is SVUserControl)
                            (parent as SVUserControl).Objects.Remove(fwElement as SVUserControl);
                        else
                            xCanvas.Children.Remove(fwElement);
                    }
                    else
                        xCanvas.Children.Remove(fwElement);
                }
                else
                {
                    (fwElement as PriroNex.BaseClass.SVUserControl).Hide(TimeSpan.Zero, Globals.Instance.GlobalStopWatch.Elapsed, true, false);
                    GenericFunctions.RemoveDataFromPanel(fwElement as SVUserControl);
                    xCanvas.Children.Remove(fwElement);
                }
            }
            OnControlRemoved(this, new EventArgsControlRemoved(fwElement));
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.GetTotalMemory(true);
        }
        /// <summary>
        /// Reads SelectedElement when the queued action runs, not when this is called, so it
        /// removes whatever is selected at that moment.
        /// </summary>
        public void RemoveSelected()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (SelectedElement != null)
                    RemoveControl(SelectedElement);
            }));
        }
        /// <summary>
        /// Runs SetChangeControlType directly on the UI thread, or queues it when called from
        /// another thread.
        /// </summary>
        public void ChangeControlType(SVUserControl svUserControl, Type type, SemaphoreSlim signal)
        {
            if (!Dispatcher.CheckAccess())
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    SetChangeControlType(svUserControl, type, signal);
                }));
            else
                SetChangeControlType(svUserControl, type, signal);
        }

        /// <summary>
        /// Replaces a control with a deep clone of it converted to the given type, keeping its
        /// place in the tree. The clone is inserted at the old index before the original is
        /// removed, so the original shifts back by one and then disappears. For example, replacing
        /// B in [A,B,C] gives [A,B',B,C] and then [A,B',C]. If the parent is neither absent nor an
        /// SVPanel, nothing changes and no event is raised.
        /// </summary>
        private void SetChangeControlType(SVUserControl svUserControl, Type type, SemaphoreSlim signal)
        {
            SVUserControl svu = (SVUserControl)svUserControl.DeepClone(type);
            SVUserControl parent = (SVUserControl)svUserControl.SVParent;
            int index = -1;
            if (parent == null)
            {
                index = xCanvas.Children.IndexOf(svUserControl);
                if (index != -1)
                    xCanvas.Children.Insert(index, svu);
                else
                    xCanvas.Children.Add(svu);
                if (svUserControl is SVPanel)
                {
                    // The children are copied to a new list first, because DisconnectControl
                    // changes the collection being enumerated. Moving them assumes the new type is
                    // also an SVPanel.
                    foreach (FrameworkElement fe in new List<FrameworkElement>((svUserControl as SVPanel).GetControls()))
                    {
                        (svUserControl as SVPanel).DisconnectControl((SVUserControl)fe);
                        (svu as SVPanel).AddControl((SVUserControl)fe);
                        ((SVUserControl)fe).ResetSVPanel();
                    }
                }
                SetRemoveControl(svUserControl);
                xCanvas.UpdateLayout();
            }
            else if (parent is SVPanel)
            {
                index = (parent as SVPanel).IndexOfControl(svUserControl);
                if (index != -1)
                    (parent as SVPanel).InsertControl(index, svu);
                else
                    (parent as SVPanel).AddControl(svu);
                if (svUserControl is SVPanel)
                {
                    foreach (FrameworkElement fe in new List<FrameworkElement>((svUserControl as SVPanel).GetControls()))
                    {
                        (svUserControl as SVPanel).DisconnectControl((SVUserControl)fe);
                        (svu as SVPanel).AddControl((SVUserControl)fe);
                        ((SVUserControl)fe).ResetSVPanel();
                    }
                }
                SetRemoveControl(svUserControl);
                (parent as SVPanel).UpdateLayout();
            }
            else return;

            // Selects the replacement and reports it with the original index, so listeners can put
            // it back at the same position in their tree.
            SelectedElement = svu;
            SetChildControl(parent, svu, true, true, null!, false, signal, index);
        }
        /// <summary>
        /// In a PlayWindow, keeps canvas children sorted by ZIndex by inserting before the first
        /// child with a higher ZIndex. Equal values go after existing ones, so for ZIndexes [0,2,5]
        /// a new element with ZIndex 2 lands at index 2, before 5. Other windows always append.
        /// </summary>
        private void AddToCanvasChildren(UIElement element)
        {
            if (this is PlayWindow)
            {
                int zindex = Panel.GetZIndex(element);
                for (int i = 0; i < xCanvas.Children.Count; i++)
                {
                    if (zindex < Panel.GetZIndex(xCanvas.Children[i]))
                    {
                        xCanvas.Children.Insert(i, element);
                        return;
                    }
                }
            }
            xCanvas.Children.Add(element);
        }
        /// <summary>
        /// Creates a control of the given type on the UI thread and places it relative to the
        /// selection. With nothing selected, it goes on the canvas. With a selected SVPanel, it
        /// goes inside that panel. Otherwise it becomes a sibling of the selected control. It is
        /// then selected and ControlAdded carries the signal on. The one early exit releases the
        /// signal itself.
        /// </summary>
        public void AddControl(Type type, SemaphoreSlim signal)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Audio controls are accepted only at the root, that is, when nothing is selected.
                // Otherwise the user is informed and the waiting caller is released at once.
                if (type.Name == "SVAudio" && SelectedElement != null)
                {
                    OnInfo(this, new EventArgsInfo(ml.ml_string(701, "Please add audio only in the Root")));
                    signal.Release();
                    return;
                }
                FrameworkElement element;
                // SVDataControl is the one type built through a constructor that takes a single
                // bool, here true. Every other type needs a parameterless constructor.
                if (type.Name == "SVDataControl")
                    element = (FrameworkElement)Activator.CreateInstance(type, new object[] { true })!;
                else
                    element = (FrameworkElement)Activator.CreateInstance(type)!;
                FrameworkElement parent;
                lock (xCanvas)
                {
                    if (SelectedElement != null)
                    {
                        if (SelectedElement is SVPanel)
                        {
                            (SelectedElement as SVPanel).AddControl((SVUserControl)element);
                            (SelectedElement as SVPanel).UpdateLayout();
                            parent = SelectedElement;
                        }
                        else
                        {
                            // parent stays null when the selected control sits directly on the
                            // canvas, so listeners receive null rather than xCanvas for that case.
                            parent = ((SVUserControl)SelectedElement).SVParent;
                            if (parent == null)
                            {
                                AddToCanvasChildren(element);
                                xCanvas.UpdateLayout();
                            }
                            else if (parent is SVPanel)
                            {
                                (parent as SVPanel).AddControl((SVUserControl)element);
                                (parent as SVPanel).UpdateLayout();
                            }
                        }
                    }
                    else
                    {
                        AddToCanvasChildren(element);
                        xCanvas.UpdateLayout();
                        parent = xCanvas;
                    }
                }
                // New controls start at the canvas origin. A nominal render size is assigned
                // before the first layout, zero for audio and 10 by 10 for everything else.
                element.SetValue(Canvas.LeftProperty, 0.0);
                element.SetValue(Canvas.TopProperty, 0.0);
                if (type.Name == "SVAudio")
                    element.RenderSize = new Size(0, 0);
                else
                    element.RenderSize = new Size(10, 10);
                SelectedElement = element;
                SetChildControl(parent, element, true, true, null!, false, signal);
            }));
        }
        /// <summary>
        /// Deserializes XAML text and adds the result as a new control, or swaps it in for the
        /// control of an existing tree item. The task is scheduled on the caller's synchronization
        /// context, so this must be called from a thread that has one, such as the UI thread. A
        /// null builder does nothing and raises no events.
        /// </summary>
        public void Clone(StringBuilder sb, SVTreeViewItem item, bool async, SemaphoreSlim signal)
        {
            if (sb == null)
                return;

            Task.Factory.StartNew(() =>
            {
                OnStartLoadingControls();


                XamlUtility tmp = new();
                tmp.LoadContentFromStringBuilder(sb, async, "");
                if (tmp.Content != null)
                {
                    // In preview mode, the loaded element goes through AddElement, which places it
                    // by the current selection and selects it.
                    if (_preview)
                    {
                        if (tmp.Content is FrameworkElement fwElement)
                            AddElement(fwElement, true, false, signal);
                    }
                    else
                    {
                        (tmp.Content as SVUserControl).Visibility = Visibility.Hidden;
                        // Outside preview mode, the loaded content stays hidden. With no tree item
                        // it is added to the root. With a tree item, it replaces that item's
                        // control in the control's logical parent panel, appended at the end
                        // rather than at the old index.
                        if (item == null)
                        {
                            lock (xCanvas)
                            {
                                AddToCanvasChildren((UIElement)tmp.Content);
                                SetChildControl(xCanvas, (FrameworkElement)tmp.Content, false, true, null!, false, signal);
                            }
                        }
                        else
                        {
                            SVUserControl svOld = item.SVUserControl;
                            if (svOld != null)
                            {
                                Panel par = (Panel)LogicalTreeHelper.GetParent(svOld);
                                par.Children.Remove(svOld);
                                par.Children.Add((UIElement)tmp.Content);
                                SetChildControl(this, (FrameworkElement)tmp.Content, false, true, item, false, signal);
                            }
                        }
                    }
                    // Detaches the loaded tree from the temporary utility once it has been placed.
                    // EndLoadingControls then reports an empty file name, because the content did
                    // not come from a file.
                    tmp.Content = null;
                }
                OnEndLoadingControls(string.Empty);
            }, CancellationToken.None, TaskCreationOptions.PreferFairness, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Applies the same placement rules as AddControl to an existing element. Only the root
        /// branch locks xCanvas. The optional select flag decides whether the element becomes the
        /// selection, and fromFile is passed on to ControlAdded listeners.
        /// </summary>
        protected void AddElement(FrameworkElement fwElement, bool select, bool fromFile, SemaphoreSlim signal, string filePath = "")
        {
            FrameworkElement parent;

            if (SelectedElement != null)
            {
                if (SelectedElement is SVPanel)
                {
                    (SelectedElement as SVPanel).AddControl((SVUserControl)fwElement);
                    (SelectedElement as SVPanel).UpdateLayout();
                    parent = SelectedElement;
                }
                else
                {
                    parent = ((SVUserControl)SelectedElement).SVParent;
                    if (parent == null)
                    {
                        AddToCanvasChildren(fwElement);
                        xCanvas.UpdateLayout();
                    }
                    else if (parent is SVPanel)
                    {
                        (parent as SVPanel).AddControl((SVUserControl)fwElement);
                        (parent as SVPanel).UpdateLayout();
                    }
                }
            }
            else
            {
                lock (xCanvas)
                {
                    AddToCanvasChildren(fwElement);
                    xCanvas.UpdateLayout();
                }
                parent = xCanvas;
            }
            if (select)
                SelectedElement = fwElement;
            SetChildControl(parent, fwElement, false, true, null, fromFile, signal);
        }

        /// <summary>
        /// Serializes the grid's first child, which is expected to be the canvas, through the save
        /// routine with a XAML file filter. The resulting file name is reported through
        /// EndSavingControls. Content is cleared afterwards, so the utility does not keep the tree
        /// alive.
        /// </summary>
        public void Save()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                Utility.Content = xGrid.Children[0] as UIElement;
                OnEndSavingControls(Utility.Save("XAML Files|*.xaml"));
                Utility.Content = null;
                xCanvas.CommandButtons = null;
            }));
        }
        /// <summary>
        /// Dispatcher.Invoke blocks until serialization finishes on the UI thread. When the caller
        /// is already on that thread, it runs directly. The initial builder is only a placeholder
        /// that the result replaces.
        /// </summary>
        public StringBuilder SaveToStringBuilder()
        {
            StringBuilder sb = new StringBuilder();
            Dispatcher.Invoke(new Action(() =>
            {
                Utility.Content = xGrid.Children[0] as UIElement;
                sb = Utility.SaveContentToStringBuilder(false, "", true);
                Utility.Content = null;
            }), DispatcherPriority.Normal);
            return sb;
        }

        /// <summary>
        /// These raisers queue each event on the dispatcher and skip the call when no handler is
        /// attached. Handlers therefore always run later on the UI thread, in the order the events
        /// were raised.
        /// </summary>
        public void OnInfo(object sender, EventArgsInfo e)
        {
            if (Info != null)
                Dispatcher.BeginInvoke(Info, sender, e);
        }
        public void OnControlAdded(object sender, EventArgsControlAdded e)
        {
            if (ControlAdded != null)
                Dispatcher.BeginInvoke(ControlAdded, sender, e);
        }

        public void OnControlRemoved(object sender, EventArgsControlRemoved e)
        {
            if (ControlRemoved != null)
                Dispatcher.BeginInvoke(ControlRemoved, sender, e);
        }
        public void OnStartRemoveAllControl()
        {
            if (StartRemoveAllControl != null)
                Dispatcher.BeginInvoke(StartRemoveAllControl, this, new EventArgs());
        }
        public void OnAllControlRemoved()
        {
            if (AllControlRemoved != null)
                Dispatcher.BeginInvoke(AllControlRemoved, this, new EventArgs());
        }

        public void OnRefreshProperty()
        {
            if (RefreshProperty != null)
                Dispatcher.BeginInvoke(RefreshProperty, this, new EventArgs());
        }

        public void OnStartLoadingControls()
        {
            if (StartLoadingControls != null)
                Dispatcher.BeginInvoke(StartLoadingControls, this, new EventArgs());
        }

        public void OnEndLoadingControls(string fileName)
        {
            if (EndLoadingControls != null)
                Dispatcher.BeginInvoke(EndLoadingControls, this, new EventArgsFileLoaded(fileName));
        }

        public void OnEndSavingControls(string fileName)
        {
            if (EndSavingControls != null)
                Dispatcher.BeginInvoke(EndSavingControls, this, new EventArgsFileSaved(fileName));
        }

        /// <summary>
        /// A null source yields an empty array. Otherwise the single frame is JPEG-encoded with
        /// default settings and the encoded bytes are returned.
        /// </summary>
        public byte[] ConvertBitmapSourceToByteArray(BitmapSource BS)
        {
            if (BS == null)
                return new byte[] { };
            using (MemoryStream stream = new MemoryStream())
            {
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(BS));
                encoder.Save(stream);
                return stream.ToArray();
            }
        }       

        /// <summary>
        /// Forwards webcam frames as JPEG bytes but drops frames whose top-left pixel is all zero
        /// bytes. Only that one pixel is copied. Its stride is the pixel size in bytes, rounded up,
        /// and the check reads four bytes, so the frame format needs 32 bits per pixel. For
        /// example, 32 bits gives (32+7)/8 = 4.
        /// </summary>
        public void videoGrabber_OnFrameRefresh(object sender, TOn_WPF_FrameRefreshArgs e)
        {
            if (WebcamImageReceived != null && e != null)
            {
                int stride = (e.BitmapSource.Format.BitsPerPixel + 7) / 8;
                var pixels = new byte[stride];
                Int32Rect rect = new Int32Rect(0, 0, 1, 1);
                e.BitmapSource.CopyPixels(rect, pixels, stride, 0);
                if (!(pixels[3] == 0 && pixels[2] == 0 && pixels[1] == 0 && pixels[0] == 0))
                {
                    byte[] ba = ConvertBitmapSourceToByteArray(e.BitmapSource);
                    Dispatcher.BeginInvoke(WebcamImageReceived, this, new EventArgsWebcamImageReceived(ba));
                }
            }
        }

        /// <summary>
        /// Raises WebcamImageReceived with null arguments, so handlers have to treat a null
        /// argument as the webcam being switched off.
        /// </summary>
        public void SetWebcamOff()
        {
            if (WebcamImageReceived != null)
                Dispatcher.BeginInvoke(WebcamImageReceived, this, null);
        }

        /// <summary>
        /// Only SVUserControl elements are announced. For anything else, ControlAdded is not raised
        /// and the signal is not passed on. oldIndex is set only when a control replaces another
        /// one.
        /// </summary>
        internal void SetChildControl(FrameworkElement parent, FrameworkElement uiElement, bool selectControl, bool rootControl, SVTreeViewItem oldItem, bool fromFile, SemaphoreSlim signal, int? oldIndex = null)
        {
            if (!(uiElement is SVUserControl))
                return;
            OnControlAdded(this, new EventArgsControlAdded(parent, uiElement, selectControl, rootControl, oldItem, fromFile, signal, oldIndex));
        }

        /// <summary>
        /// The first-render work runs once. The demo adorner is attached to xCanvas's adorner layer
        /// only after content is rendered, when that layer is available.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (_shown)
                return;
            _shown = true;

            if (_demoMode)
                AdornerLayer.GetAdornerLayer(xCanvas).Add(new PriroNex.Class.DemoAdorner(xCanvas));
        }

        /// <summary>
        /// Changes the culture of the calling thread only. The window's Language is taken from the
        /// culture just set, so WPF formats bound values with it. Because Language is a dependency
        /// property, this has to run on the UI thread.
        /// </summary>
        public void SetCurrentCulture(CultureInfo cultureInfo)
        {
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
        }

        /// <summary>
        /// Collects command lists from every SVUserControl on the canvas in depth-first order, with
        /// each parent before its children.
        /// </summary>
        public List<CommandList> GetCommandList()
        {
            List<CommandList> commands = new List<CommandList>();
            lock(xCanvas)
            {
                for (int i = 0; i < xCanvas.Children.Count; i++)
                {
                    if (xCanvas.Children[i] is SVUserControl)
                    {
                        SVUserControl temp = xCanvas.Children[i] as SVUserControl;
                        GetCommandList(temp, commands);
                    }
                }
            }
            return commands;
        }

        /// <summary>
        /// A control is listed only if it reports at least one command. Its children are visited
        /// either way, so a control with no commands can still have listed descendants.
        /// </summary>
        public void GetCommandList(SVUserControl control, List<CommandList> list)
        {
            CommandList commandList = new CommandList();
            control.GetCommands(commandList.Commands);
            if (commandList.Commands.Count != 0)
            {
                commandList.ElementName = control.Title;
                commandList.MacroVisibility = control.MacroVisibility;
                list.Add(commandList);
            }
            lock (control.Objects)
            {
                for (int i = 0; i < control.Objects.Count; i++)
                {
                    if (control.Objects[i] is SVUserControl)
                    {
                        SVUserControl temp = control.Objects[i] as SVUserControl;
                        GetCommandList(temp, list);
                    }
                }
            }
        }

        public void SetMacroVisibility(List<string> controlNames)
        {
            lock (xCanvas)
            {
                for (int i = 0; i < xCanvas.Children.Count; i++)
                {
                    if (xCanvas.Children[i] is SVUserControl)
                    {
                        SVUserControl temp = xCanvas.Children[i] as SVUserControl;
                        SetMacroVisibility(temp, controlNames);
                    }
                }
            }
        }

        /// <summary>
        /// Only ever sets MacroVisibility to true, never back to false. Titles must match exactly
        /// and with the same case. Every control with a matching title, at any depth, is affected.
        /// </summary>
        public void SetMacroVisibility(SVUserControl control, List<string> controlNames)
        {
            if (controlNames.Contains(control.Title))
                control.MacroVisibility = true;
            lock (control.Objects)
            {
                for (int i = 0; i < control.Objects.Count; i++)
                {
                    if (control.Objects[i] is SVUserControl)
                    {
                        SVUserControl temp = control.Objects[i] as SVUserControl;
                        SetMacroVisibility(temp, controlNames);
                    }
                }
            }
        }

        public void ExecuteCommand(string controlName, CommandIndex command, string value)
        {
            lock(xCanvas)
            {
                for (int i = 0; i < xCanvas.Children.Count; i++)
                {
                    if (xCanvas.Children[i] is SVUserControl)
                    {
                        SVUserControl temp = xCanvas.Children[i] as SVUserControl;
                        ExecuteCommand(temp, controlName, command, value);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the command to every control whose Title equals controlName, not just the first
        /// one. Controls that share a title all execute it, and the search continues into the
        /// children of a matching control.
        /// </summary>
        private void ExecuteCommand(SVUserControl control, string controlName, CommandIndex command, string value)
        {
            if (control.Title == controlName)
            {
                control.ExecuteCommand(command, value);
            }
            lock (control.Objects)
            {
                for (int i = 0; i < control.Objects.Count; i++)
                {
                    if (control.Objects[i] is SVUserControl)
                    {
                        SVUserControl temp = control.Objects[i] as SVUserControl;
                        ExecuteCommand(temp, controlName, command, value);
                    }
                }
            }
        }
        /// <summary>
        /// Moves the control one step toward the front of the canvas children, which draws it
        /// earlier among elements with equal ZIndex. Returns false when it is already first or not
        /// on the canvas.
        /// </summary>
        public bool MoveUp(SVUserControl control)
        {
            lock (xCanvas)
            {
                int index = xCanvas.Children.IndexOf(control);
                if (index > 0)
                {
                    xCanvas.Children.Remove(control);
                    xCanvas.Children.Insert(index - 1, control);
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Moves the control one step toward the end of the canvas children, which draws it later
        /// among elements with equal ZIndex. Returns false when it is already last.
        /// </summary>
        public bool MoveDown(SVUserControl control)
        {
            lock (xCanvas)
            {
                int index = xCanvas.Children.IndexOf(control);
                if (index < xCanvas.Children.Count - 1)
                {
                    xCanvas.Children.Remove(control);
                    xCanvas.Children.Insert(index + 1, control);
                    return true;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// Queues timer stopping for every top-level control on the UI thread. The sleep then
        /// blocks the calling thread for one second. When the caller is the UI thread itself, the
        /// queued work runs only after the sleep ends.
        /// </summary>
        public void StopTimers()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                lock (xCanvas)
                {
                    for (int i = 0; i < xCanvas.Children.Count; i++)
                    {
                        if (xCanvas.Children[i] is SVUserControl)
                        {
                            GenericFunctions.StopListTimers(xCanvas.Children[i] as SVUserControl);
                        }
                    }
                }
            }));
            Thread.Sleep(1000);
        }
    }
}
