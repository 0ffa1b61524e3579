/*
 * Hosts a design surface where controls from a XAML file or string are moved onto PreviewCanvas,
 * then selected, dragged, nudged and resized with the mouse and keyboard. The same window also
 * draws a ruler behind its content. Selecting a control attaches a resizing adorner. A size
 * adorner is shown while the mouse is held or dragging, and optionally on each sibling too.
 * Mouse-down records isDown, startPoint and the element's original Left/Top. MouseMove reads them
 * to move the element, and StopDragging clears them on release or leave. Delete, Ctrl+C and Ctrl+V
 * only raise events for subscribers to act on.
 */
using PriroNex.BaseClass;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PriroNex
{
    /// <summary>
    /// Interaction logic for PreviewWindow.xaml
    /// </summary>
    public partial class PreviewWindow : ShowWindow
    {
        /// <summary>
        /// Ruler length in ruler units; the stored value is used only when AutoSize is false.
        /// AffectsRender redraws on any change, including through bindings that bypass the wrapper
        /// setter.
        /// </summary>
        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register("Length", typeof(double), typeof(PreviewWindow),
                      new FrameworkPropertyMetadata((double)20, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// When true, Length ignores the stored value and follows ActualWidth / Zoom, so the ruler
        /// spans the window.
        /// </summary>
        public static readonly DependencyProperty AutoSizeProperty = DependencyProperty.Register("AutoSize", typeof(bool), typeof(PreviewWindow),
               new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Scale from ruler units to device-independent pixels for tick positions and the border
        /// width; Chip is not scaled by it.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(PreviewWindow),
               new FrameworkPropertyMetadata(1D, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Spacing between minor ticks in ruler units; with the defaults 25 and Step 100, every
        /// fourth tick is a long, labelled one.
        /// </summary>
        public static readonly DependencyProperty SmallStepProperty = DependencyProperty.Register("SmallStep", typeof(double), typeof(PreviewWindow),
               new FrameworkPropertyMetadata(25D, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(double), typeof(PreviewWindow),
             new FrameworkPropertyMetadata(100D, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// X position, in unscaled DIPs, of the red marker line; the default -1000 puts it left of
        /// the visible area.
        /// </summary>
        public static readonly DependencyProperty ChipProperty = DependencyProperty.Register("Chip", typeof(double), typeof(PreviewWindow),
             new FrameworkPropertyMetadata(-1000d, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Offset added to every label value; with CountShift 5 the tick at 100 is labelled 105.
        /// </summary>
        public static readonly DependencyProperty CountShiftProperty = DependencyProperty.Register("CountShift", typeof(int), typeof(PreviewWindow),
             new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Chooses whether ticks hang from the top edge or rise from the bottom edge.
        /// </summary>
        public static readonly DependencyProperty MarksProperty =
             DependencyProperty.Register("Marks", typeof(MarksLocation), typeof(PreviewWindow),
                 new FrameworkPropertyMetadata(MarksLocation.Up, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Adorner layer of the selected element, fetched on selection and reused; while null, the
        /// Add/Remove adorner helpers do nothing.
        /// </summary>
        private AdornerLayer aLayer;
        /// <summary>
        /// Length of a major tick (minor ticks are half of it), fixed from Height at construction
        /// and not updated when the window is resized.
        /// </summary>
        private double SegmentHeight;
        private bool _adornerVisible = true;
        Pen p = new Pen(Brushes.Black, 1);
        Pen ThinPen = new Pen(Brushes.Black, 0.5);
        Pen BorderPen = new Pen(Brushes.Gray, 1);
        Pen RedPen = new Pen(Brushes.Red, 2);
        /// <summary>
        /// Routes the base class's grid and canvas fields to this window's named elements, so
        /// shared base logic operates on PreviewGrid and PreviewCanvas.
        /// </summary>
        public PreviewWindow(bool emulator, bool demoMode)
        {
            InitializeComponent();
            Title += App.PriroNexInstance;
            _demoMode = demoMode;
            _preview = true;
            xGrid = PreviewGrid;
            xCanvas = PreviewCanvas;
            // The canvas clips its children only when scaled is false.
            xCanvas.ClipToBounds = !scaled;
            SegmentHeight = Height - 10;
        }

        /// <summary>
        /// At most one resizing adorner exists at a time; null means none is attached.
        /// </summary>
        adorners.ResizingAdorner resizingAdorner;

        /// <summary>
        /// Adds a resizing adorner only when a layer is known and none exists yet. Pressing on it
        /// shows the size adorner, and releasing hides it and refreshes properties.
        /// </summary>
        private void AddResizingAdorner(UIElement adornedElement)
        {
            if (aLayer != null && resizingAdorner == null)
            {
                aLayer.Add(resizingAdorner = new adorners.ResizingAdorner(adornedElement));
                resizingAdorner.PreviewMouseLeftButtonDown += res_PreviewMouseLeftButtonDown;
                resizingAdorner.PreviewMouseLeftButtonUp += res_PreviewMouseLeftButtonUp;
            }
        }

        private void RemoveResizingAdorner()
        {
            if (aLayer != null && resizingAdorner != null)
            {
                // Handlers are detached before removal so the discarded adorner no longer calls
                // back into this window.
                resizingAdorner.PreviewMouseLeftButtonDown -= res_PreviewMouseLeftButtonDown;
                resizingAdorner.PreviewMouseLeftButtonUp -= res_PreviewMouseLeftButtonUp;
                aLayer.Remove(resizingAdorner);
                resizingAdorner = null;
            }
        }
        adorners.SizeAdorner sizeAdorner;
        /// <summary>
        /// Adorns SelectedElement as the primary size display, then adds sibling size adorners when
        /// AdornerOtherObjectsVisible is set; it is a no-op if one is already shown.
        /// </summary>
        private void AddSizeAdorner(UIElement adornedElement)
        {
            if (aLayer != null && sizeAdorner == null)
            {
                aLayer.Add(sizeAdorner = new adorners.SizeAdorner((ContentControl)SelectedElement, true));
                ShowAdornerOtherObjects();
            }
        }

        /// <summary>
        /// Removing the primary size adorner also strips sibling adorners through
        /// HideAdornerOtherObjects.
        /// </summary>
        private void RemoveSizeAdorner()
        {
            if (aLayer != null && sizeAdorner != null)
            {
                aLayer.Remove(sizeAdorner);
                sizeAdorner = null;
                HideAdornerOtherObjects();
            }
        }
        /// <summary>
        /// Drops both adorners from the old element, then, if adorners are enabled, attaches a
        /// resizing adorner to the new one. It also clears isDown/isDragging so no drag carries
        /// over to a different element.
        /// </summary>
        protected override void UpdateSelectedElement(FrameworkElement newValue, FrameworkElement oldValue)
        {
            if (oldValue != null)
            {
                if (aLayer != null)
                {
                    RemoveResizingAdorner();
                    RemoveSizeAdorner();
                }
            }
            if (newValue != null && _adornerVisible)
            {
                // Lifting the size limits lets the resizing adorner enlarge the element without
                // being capped.
                newValue.MaxHeight = double.PositiveInfinity;
                newValue.MaxWidth = double.PositiveInfinity;
                aLayer = AdornerLayer.GetAdornerLayer(newValue);
                AddResizingAdorner(newValue);

                isDown = false;
                isDragging = false;
                RemoveSizeAdorner();
            }
        }
        private void res_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddSizeAdorner(SelectedElement);
        }
        private void res_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RemoveSizeAdorner();
            OnRefreshProperty();
        }

        /// <summary>
        /// Only acts while no layer has been fetched yet. The adorner added here is not wired to
        /// the mouse handlers that AddResizingAdorner attaches.
        /// </summary>
        public void UpdateAdorner()
        {
            if (aLayer == null && SelectedElement != null)
            {
                aLayer = AdornerLayer.GetAdornerLayer(SelectedElement);
                if (aLayer != null)
                {
                    RemoveResizingAdorner();
                    aLayer.Add(resizingAdorner = new adorners.ResizingAdorner(SelectedElement));
                }
            }
        }
        /// <summary>
        /// Setting this walks the whole canvas tree through SetAdornerEnabled. The stored flag also
        /// gates whether UpdateSelectedElement attaches adorners.
        /// </summary>
        public bool AdornerVisible
        {
            get
            {
                return _adornerVisible;
            }
            set
            {
                _adornerVisible = value;
                SetAdornerEnabled(PreviewCanvas, value);
            }
        }
        /// <summary>
        /// Controls whether sibling controls get size adorners; a change takes effect at the next
        /// show or hide of the size adorner.
        /// </summary>
        bool _adornerOtherObjectsVisible = false;
        public bool AdornerOtherObjectsVisible
        {
            get
            {
                return _adornerOtherObjectsVisible;
            }
            set
            {
                _adornerOtherObjectsVisible = value;
            }
        }
        /// <summary>
        /// Work is queued on the dispatcher at Input priority, so the call returns before loading
        /// starts. If Utility.Load fails, OnEndLoadingControls is never raised.
        /// </summary>
        public void Load(string fileName)
        {
            _ = Dispatcher.BeginInvoke(new Action(() =>
              {
                  OnStartLoadingControls();
                  if (Utility.Load(fileName))
                  {
                      // While true, canvas mouse-down selection is ignored.
                      LoadingControl = true;
                      if (Utility.Content is SVBasicCanvas)
                      {
                          // Command buttons come from the loaded root when it is an SVBasicCanvas;
                          // any other root clears them.
                          xCanvas.CommandButtons = (Utility.Content as SVBasicCanvas).CommandButtons;
                      }
                      else
                      {
                          xCanvas.CommandButtons = null;
                      }
                      if (Utility.Content is Canvas)
                      {
                          // Each child is removed from the loaded canvas before being added,
                          // because a WPF element can have only one parent. The loop keeps taking
                          // index 0 until the collection is empty.
                          var l = (Utility.Content as Canvas).Children;
                          while (l.Count != 0)
                          {
                              FrameworkElement o = (FrameworkElement)l[0];
                              (Utility.Content as Canvas).Children.Remove(o);

                              // The element starts hidden while it is being added.
                              o.Visibility = Visibility.Hidden;
                              using SemaphoreSlim someSlim = new SemaphoreSlim(0, 1);
                              // A fresh semaphore (count 0, max 1) goes to AddElement, and the
                              // next child is taken only after GenericFunctions.Wait on it
                              // returns, so children are processed in their original order.
                              this.AddElement(o, false, true, someSlim,fileName);
                              GenericFunctions.Wait(someSlim);
                          }
                      }
                      // Resets the shared loader content, the selection and the loading flag
                      // before announcing completion with the file name without its directory.
                      Utility.Content = null;
                      SelectedElement = null;
                      LoadingControl = false;
                      OnEndLoadingControls(System.IO.Path.GetFileName(fileName));
                  }
              }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Same steps as Load but synchronous on the caller's thread and without a success check.
        /// OnEndLoadingControls receives an empty name.
        /// </summary>
        public void LoadFromString(string xamlString)
        {
            OnStartLoadingControls();
            StringBuilder result = new System.Text.StringBuilder();
            result.Append(xamlString);
            Utility.LoadContentFromStringBuilder(result, false,"");
            LoadingControl = true;
            if (Utility.Content is SVBasicCanvas)
            {
                xCanvas.CommandButtons = (Utility.Content as SVBasicCanvas).CommandButtons;
            }
            else
            {
                xCanvas.CommandButtons = null;
            }
            if (Utility.Content is Canvas)
            {
                var l = (Utility.Content as Canvas).Children;
                while (l.Count != 0)
                {
                    FrameworkElement o = (FrameworkElement)l[0];
                    (Utility.Content as Canvas).Children.Remove(o);

                    o.Visibility = Visibility.Hidden;
                    using SemaphoreSlim someSlim = new SemaphoreSlim(0, 1);
                    AddElement(o, false, true, someSlim,"");
                    GenericFunctions.Wait(someSlim);
                }
            }
            Utility.Content = null;
            SelectedElement = null;
            LoadingControl = false;
            OnEndLoadingControls(string.Empty);
        }
        /// <summary>
        /// Sets the flag on an SVUserControl and recurses into the Objects of an SVPanel while
        /// holding a lock on that collection, so nested panels are reached at any depth.
        /// </summary>
        private void SetAdornerEnabled(FrameworkElement uiElement, bool adornerVisible)
        {
            if (uiElement is SVUserControl)
            {
                (uiElement as SVUserControl).AdornerVisible = adornerVisible;
            }
            if (uiElement is SVPanel)
            {
                var v = (uiElement as SVPanel);
                lock (v.Objects)
                {
                    foreach (FrameworkElement o in v.Objects)
                    {
                        SetAdornerEnabled(o, adornerVisible);
                    }
                }
            }
        }
        /// <summary>
        /// Raised by OnCopyControl, OnPasteControl and OnDeleteControl from keyboard shortcuts;
        /// this window performs no copy, paste or delete itself.
        /// </summary>
        public delegate void CopyControlHandler(object sender, EventArgs e);
        public event CopyControlHandler CopyControl;
        public delegate void PasteControlHandler(object sender, EventArgs e);
        public event PasteControlHandler PasteControl;
        public delegate void DeleteControlHandler(object sender, EventArgs e);
        public event DeleteControlHandler DeleteControl;

        /// <summary>
        /// Mouse-up on both the window and the canvas ends a drag. The WndProc hook is installed
        /// here because the window handle exists by Loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            this.MouseLeftButtonDown += new MouseButtonEventHandler(this.Window1_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(this.DragFinishedMouseHandler);
            this.MouseMove += new MouseEventHandler(this.Window1_MouseMove);
            this.MouseLeave += new MouseEventHandler(this.Window1_MouseLeave);
            this.PreviewCanvas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.myCanvas_PreviewMouseLeftButtonDown);
            this.PreviewCanvas.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(this.DragFinishedMouseHandler);
            System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            source.AddHook(WndProc);
        }

        /// <summary>
        /// Leaving the window ends the drag so the element stops following the pointer.
        /// </summary>
        private void Window1_MouseLeave(object sender, MouseEventArgs e)
        {
            this.StopDragging();
            e.Handled = true;
        }
        /// <summary>
        /// Recomputed on every canvas press; while true, releasing the button does not end a drag
        /// and a press does not start one.
        /// </summary>
        private bool inPanel3d = false;
        private void DragFinishedMouseHandler(object sender, MouseButtonEventArgs e)
        {
            if (!inPanel3d)
            {
                this.StopDragging();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs only if a press is active. Properties are refreshed only when the element actually
        /// moved, so a plain click does not refresh them.
        /// </summary>
        private void StopDragging()
        {
            if (this.isDown)
            {
                this.isDown = false;
                this.RemoveSizeAdorner();
                if (this.isDragging)
                {
                    this.isDragging = false;
                    this.OnRefreshProperty();
                }
            }
        }

        /// <summary>
        /// Moves the selected element within its parent canvas and returns early if that parent is
        /// not a Canvas.
        /// </summary>
        private void Window1_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.isDown)
            {
                System.Windows.Controls.Canvas vCanvas;
                if (this.SelectedElement != null)
                {
                    if (!(this.SelectedElement.Parent is Canvas))
                        return;
                    vCanvas = (Canvas)this.SelectedElement.Parent;
                }
                else
                {
                    vCanvas = this.PreviewCanvas;
                }

                if (!this.isDragging)
                {
                    // A drag starts only after the pointer moves beyond the system minimum drag
                    // distance on either axis.
                    if (Math.Abs(e.GetPosition(vCanvas).X - this.startPoint.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(e.GetPosition(vCanvas).Y - this.startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        this.isDragging = true;
                    }
                }
                if (this.isDragging)
                {
                    var position = Mouse.GetPosition(vCanvas);
                    // Keeps the grab offset. Example: start (50,40), original top 30 and left 20,
                    // pointer at (60,55) gives top 55-(40-30)=45 and left 60-(50-20)=30.
                    Canvas.SetTop(SelectedElement, position.Y - (startPoint.Y - originalTop));
                    Canvas.SetLeft(SelectedElement, position.X - (startPoint.X - originalLeft));
                    AddSizeAdorner((ContentControl)SelectedElement);
                }
            }
        }

        /// <summary>
        /// Set when a canvas press selected a control. That press is marked handled, so the
        /// window's bubbling handler runs only for presses elsewhere, which then clear the
        /// selection.
        /// </summary>
        bool selected = false;
        private void Window1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.selected)
            {
                this.selected = false;
                if (SelectedElement != null)
                {
                    if (aLayer != null)
                    {
                        RemoveResizingAdorner();
                        RemoveSizeAdorner();
                        SelectedElement = null;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the SV control under the pointer, with rules for lists, 3D panels and modifier
        /// keys, and prepares a possible drag.
        /// </summary>
        private void myCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (App.Closing)
                return;
            if (LoadingControl)
                return;
            DependencyObject o = (DependencyObject)e.OriginalSource;
            DependencyObject v;
            // Climbs the visual tree to the nearest SVUserControl; if none is found, o ends as
            // null.
            do
            {
                if (o is SVUserControl)
                    break;
                v = VisualTreeHelper.GetParent(o);
                o = v;
            }
            while (v != null);
            if (o != null && o is SVUserControl)
            {
                DependencyObject op = null;
                op = o;
                op = (op as SVUserControl).SVParent;
                // If any SV ancestor is an SVListBase, the list itself becomes the target instead
                // of the item inside it.
                while (op != null)
                {
                    if (op is SVListBase)
                    {
                        o = op;
                        break;
                    }
                    op = (op as SVUserControl).SVParent;
                }
            }
            if (o is SVPanel3D)
            {
                inPanel3d = true;

            }
            else if (o == null)
            {
                inPanel3d = false;
            }
            else
            {
                // Looks for an SVPanel3D among the target's visual ancestors; v1 ends null when
                // none exists.
                var v1 = VisualTreeHelper.GetParent(o);
                DependencyObject o1;
                do
                {
                    if (v1 is SVPanel3D)
                        break;
                    o1 = VisualTreeHelper.GetParent(v1);
                    v1 = o1;
                }
                while (o1 != null);
                if (v1 != null)
                {
                    inPanel3d = true;
                }
                else
                    inPanel3d = false;
            }

            // Ctrl selects the outermost SV parent; Ctrl+Shift stops after one step and selects
            // the immediate SV parent.
            if (o != null && !inPanel3d && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                DependencyObject cDep = null;
                cDep = o;
                while ((cDep as SVUserControl).SVParent != null)
                {
                    cDep = (cDep as SVUserControl).SVParent;
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                        break;

                }
                o = cDep;
            }

            if (o != null && o is SVUserControl)
            {
                SelectedElement = o as FrameworkElement;
                if (!inPanel3d)
                {
                    System.Windows.Controls.Panel vp;
                    if (SelectedElement != null)
                        vp = (Panel)SelectedElement.Parent;
                    else
                        vp = this.PreviewCanvas;
                    // Position and original Left/Top are measured in the parent panel's
                    // coordinates, the same space MouseMove uses.
                    startPoint = e.GetPosition(vp);
                    originalLeft = Canvas.GetLeft(this.SelectedElement);
                    originalTop = Canvas.GetTop(this.SelectedElement);

                    isDown = true;
                    AddSizeAdorner((ContentControl)SelectedElement);
                    selected = true;
                    // Marking the event handled keeps the window's MouseLeftButtonDown from
                    // clearing the new selection.
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                // A press on nothing selectable clears the selection. Inside a 3D panel a control
                // is still selected, but no drag is prepared.
                SelectedElement = null;
            }
        }

        private bool isDown;
        private bool isDragging;
        private Point startPoint;
        private double originalLeft;
        private double originalTop;
        /// <summary>
        /// Gives every other ContentControl on the selected element's canvas a non-primary size
        /// adorner.
        /// </summary>
        private void ShowAdornerOtherObjects()
        {
            if (SelectedElement != null && _adornerOtherObjectsVisible)
            {
                var cParent = SelectedElement.Parent;
                if (cParent is Canvas)
                {
                    foreach (var o in (cParent as Canvas).Children)
                    {
                        if (o != SelectedElement && o is Visual && o is ContentControl)
                        {
                            Adorner adorner1 = new adorners.SizeAdorner((ContentControl)o, false);
                            AdornerLayer.GetAdornerLayer(o as Visual).Add(adorner1);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes every adorner on each sibling, not only those added by ShowAdornerOtherObjects.
        /// It re-queries after each removal until none are left.
        /// </summary>
        private void HideAdornerOtherObjects()
        {
            if (SelectedElement != null && _adornerOtherObjectsVisible)
            {
                var cParent = SelectedElement.Parent;
                if (cParent is Canvas)
                {
                    foreach (var o in (cParent as Canvas).Children)
                    {
                        if (o != SelectedElement && o is Visual && o is ContentControl)
                        {
                            AdornerLayer layer = AdornerLayer.GetAdornerLayer(o as Visual);
                            if (layer != null)
                            {
                                var k = layer.GetAdorners(o as UIElement);
                                while (k != null && k.Length > 0)
                                {
                                    layer.Remove(k[0]);
                                    k = layer.GetAdorners(o as UIElement);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Controls are cleared only when the application itself is not shutting down, and then the
        /// base closing logic runs.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!App.Closing)
                ClearControls();
            Window_Closing();
        }

        /// <summary>
        /// No event is raised when nobody subscribes.
        /// </summary>
        public void OnCopyControl()

        {
            if (CopyControl != null)
            {
                CopyControl(this, new EventArgs());
            }

        }

        public void OnPasteControl()
        {
            if (PasteControl != null)
            {
                PasteControl(this, new EventArgs());
            }

        }

        public void OnDeleteControl()
        {
            if (DeleteControl != null)
            {
                DeleteControl(this, new EventArgs());
            }

        }

        /// <summary>
        /// Handles shortcuts in the preview phase. Arrow keys move the selected control by one unit
        /// through its SVProperty and are not marked handled.
        /// </summary>
        private void ShowWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                OnDeleteControl();
                e.Handled = true;
            }
            else if (e.Key == Key.C && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                OnCopyControl();
                e.Handled = true;
            }
            else if (e.Key == Key.V && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                OnPasteControl();
                e.Handled = true;
            }
            else if (SelectedElement != null)
            {
                var v = (SelectedElement as SVUserControl).GetProperty();
                if (v == null) return;
                var sV = v as SVProperty;
                if (sV == null) return;

                if (e.Key == Key.Left)
                {
                    sV.Left += -1;
                }
                else if (e.Key == Key.Right)
                {
                    sV.Left += 1;
                }
                else if (e.Key == Key.Up)
                {
                    sV.Top += -1;
                }
                else if (e.Key == Key.Down)
                {
                    sV.Top += 1;
                }
            }
        }
        /// <summary>
        /// Draws the border, the red Chip line, and a tick every SmallStep from 0 up to Length.
        /// Example: Length 400, SmallStep 25, Step 100 and Zoom 2 give ticks at x=0,50,...,750,
        /// with long labelled ticks at 100, 200 and 300.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.DrawRectangle(null, BorderPen, new Rect(new Point(0, 0), new Point(Length * Zoom, Height)));
            drawingContext.DrawLine(RedPen, new Point(Chip, 0), new Point(Chip, Height));

            for (double i = 0; i < Length; i += SmallStep)
            {
                double x = i * Zoom;
                double pointerHeight = 0;
                double pointerCount = 0;
                // Up draws ticks downward from y=0; Down draws them upward from the bottom edge by
                // the same lengths.
                if (Marks == PreviewWindow.MarksLocation.Up)
                {
                    pointerHeight = 0;
                    pointerCount = i % Step == 0 ? SegmentHeight : SegmentHeight / 2;
                }
                else
                {
                    pointerHeight = Height;
                    pointerCount = i % Step == 0 ? Height - SegmentHeight : Height - SegmentHeight / 2;
                }

                drawingContext.DrawLine(ThinPen, new Point(x, pointerHeight), new Point(x, pointerCount));
                // The tick at 0 is long but unlabelled. Major ticks rely on an exact remainder, so
                // Step should be a whole multiple of SmallStep.
                if (i != 0 && i % Step == 0 && i < Length)
                {
                    // 6 pt converts to 8 DIP through PtToDip, and text is centred on the tick's x.
                    FormattedText textLabel = new FormattedText((i+CountShift).ToString(CultureInfo.CurrentCulture),
                                                                CultureInfo.CurrentCulture,
                                                                FlowDirection.LeftToRight,
                                                                new Typeface("Arial"),
                                                                DipHelper.PtToDip(6),
                                                                Brushes.DimGray,
                                                                VisualTreeHelper.GetDpi(this).PixelsPerDip);
                    textLabel.SetFontWeight(FontWeights.Regular);
                    textLabel.TextAlignment = TextAlignment.Center;
                    // Up places labels on the bottom edge; Down places them just above the tips of
                    // the long ticks.
                    if (Marks == PreviewWindow.MarksLocation.Up)
                        drawingContext.DrawText(textLabel, new Point(x, Height - textLabel.Height));
                    else
                        drawingContext.DrawText(textLabel, new Point(x, Height - SegmentHeight - textLabel.Height));
                }
            }

        }

        public bool LoadingControl { get; set; }
        /// <summary>
        /// With AutoSize, a window 800 wide at Zoom 2 gives a length of 400 units.
        /// </summary>
        public double Length
        {
            get
            {
                if (AutoSize)
                {
                    return ActualWidth / Zoom;
                }
                else
                    return (double)GetValue(LengthProperty);
            }
            set
            {
                SetValue(LengthProperty, value);
            }
        }

        public bool AutoSize
        {
            get { return (bool)GetValue(AutoSizeProperty); }
            set
            {
                SetValue(AutoSizeProperty, value);
                InvalidateVisual();
            }
        }

        public double Zoom
        {
            get
            {
                return (double)GetValue(ZoomProperty);
            }
            set
            {
                SetValue(ZoomProperty, value);
                InvalidateVisual();
            }
        }

        public double SmallStep
        {
            get
            {
                return (double)GetValue(SmallStepProperty);
            }
            set
            {
                SetValue(SmallStepProperty, value);
                InvalidateVisual();
            }
        }

        public double Step
        {
            get
            {
                return (double)GetValue(StepProperty);
            }
            set
            {
                SetValue(StepProperty, value);
                InvalidateVisual();
            }
        }
        /// <summary>
        /// No InvalidateVisual here; the AffectsRender metadata still redraws on change.
        /// </summary>
        public double Chip
        {
            get
            {
                return (double)GetValue(ChipProperty);
            }
            set
            {
                SetValue(ChipProperty, value);
            }
        }
        public int CountShift
        {
            get
            {
                return (int)GetValue(CountShiftProperty);
            }
            set
            {
                SetValue(CountShiftProperty, value);
            }
        }

        public MarksLocation Marks
        {
            get { return (MarksLocation)GetValue(MarksProperty); }
            set { SetValue(MarksProperty, value); }
        }
        public enum MarksLocation
        {
            Up,
            Down,
        }
        /// <summary>
        /// Unit conversions based on 96 DIP per inch and 72 points per inch.
        /// </summary>
        public static class DipHelper
        {
            const double DpiBase = 96;

            /// <summary>
            /// Example: 6 pt × 96 / 72 = 8 DIP.
            /// </summary>
            public static double PtToDip(double pt) { return pt * DpiBase / 72; }

            private static Point GetSystemDpiFactor()
            {
                // Requires the main window to be connected to a presentation source. The
                // transform's scale factors give the DPI, so 1.5 becomes 144.
                var m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                return new Point(m.M11, m.M22);
            }

            public static Point GetSystemDpi()
            {
                var f = GetSystemDpiFactor();
                return new Point(f.X * DpiBase, f.Y * DpiBase);
            }
        }
    }
}
