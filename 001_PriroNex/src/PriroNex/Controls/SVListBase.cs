/*
 * Displays a list of rows inside one virtual panel, rankPanel, and lays them out according to
 * ListDisplayMode: stacked, wrapped into a grid, paged, FIFO-scrolled, scrolled sideways or shown
 * one at a time. Each row is an SVPanel built from a XAML control template that is loaded at run
 * time. Text from the DataElab resource reaches the virtual SetList through DataElab_ValueChanged
 * and SetTextFromDataElab, and the ItemCount setter stores the target row count. ChangeItemCount
 * then moves currentItemCount toward that target one row at a time, either at once or after a
 * countdown on the shared MMTimer. Paging cycles through pageTimer, NextPage, SetPageShow and
 * pageShow_Elapsed; OneByOne cycles nextOneTimer; the FIFO modes chain nextFifo and storyboards
 * that slide rows up, and timer callbacks hand UI work to the Dispatcher, where it is skipped once
 * disposed is set. Removed rows are hidden but stay in the panel, so later additions reuse them by
 * index.
 */
using PriroNex.BaseClass;
using PriroNex.Class;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Text;
using SkiaSharp;

namespace PriroNex
{
    public class SVListBase : SVScrollingControl
    {
        /// <summary>
        /// Panel that hosts every row. SetRankPanel creates a VirtualCanvas for every mode except
        /// PageAutoSize, which gets a VirtualDockPanel. It is the only entry in Objects, and
        /// RankPanel exposes it as IVirtualPanel for the add, insert and remove calls.
        /// </summary>
        internal Panel rankPanel;
        /// <summary>
        /// Number of rows currently placed, counted from index 0 of the panel. ChangeItemCount
        /// compares it with itemCount to decide whether to add or remove a row, and the child at
        /// this index is the one the next addition reuses.
        /// </summary>
        int currentItemCount = 0;
        /// <summary>
        /// Countdown before the next delayed insertion, counted in Tick events of the shared
        /// MMTimer. ChangeItemCount sets it to TimeInsertControl in milliseconds divided by ten, so
        /// 300 ms gives 30. Each Tick subtracts one, and at zero it becomes null and a row is
        /// added. Null means no insertion is pending.
        /// </summary>
        int? timerInsertControl = null;
        /// <summary>
        /// Same countdown as timerInsertControl, used for delayed removals; null means no removal
        /// is pending.
        /// </summary>
        int? timerRemoveControl = null;
        /// <summary>
        /// Default for MaxItemCount and the initial value of _maxItemCount.
        /// </summary>
        const int DEFAULT_MAX_ITEM_COUNT = 10;
        /// <summary>
        /// Storyboard targeting Canvas.Top; in this class its children are only ever cleared, when
        /// the panel is rebuilt and in ClearAllPanels.
        /// </summary>
        Storyboard upperTickerStoryboard = null;
        /// <summary>
        /// Default row template, together with the Width and Height measured from one instance of
        /// it. While xamlTemplate is null no new row can be created, even if the first-row or
        /// alternate template is loaded.
        /// </summary>
        ControlTemplate xamlTemplate = null;
        Size sizeXamlTemplate = new Size();
        /// <summary>
        /// Optional template for the very first row, used only when FromRow is 1 or less; while it
        /// is null the first row uses xamlTemplate.
        /// </summary>
        ControlTemplate xamlTemplateFirst = null;
        Size sizeXamlTemplateFirst = new Size();
        /// <summary>
        /// Optional template for odd rows within a page. Parity is taken on the row index modulo
        /// pageCount, so each page restarts with an even row.
        /// </summary>
        ControlTemplate xamlTemplateAlternate = null;
        Size sizeXamlTemplateAlternate = new Size();
        bool pageTimerAttivo = false;
        /// <summary>
        /// One-shot timer (period 0) that calls NextPage on a thread-pool thread PageRate
        /// milliseconds after it is armed. pageShow_Elapsed and CheckPageRunning arm it again for
        /// each cycle.
        /// </summary>
        System.Threading.Timer pageTimer = null;
        /// <summary>
        /// One-shot timer for OneByOne mode. NextOneTimerCallback arms it again through
        /// CheckNextOneRunning each time it moves to the next row.
        /// </summary>
        System.Threading.Timer nextOneTimer = null;
        /// <summary>
        /// Timer that SetPageShow starts once the current page has begun hiding. Its Elapsed
        /// handler stops it, so it fires once per page change and then shows the rows of the new
        /// page.
        /// </summary>
        System.Timers.Timer pageShow = null;
        /// <summary>
        /// Index of the row currently shown in OneByOne mode; it wraps to 0 after the last row.
        /// </summary>
        int nextOneIndex = 0;
        /// <summary>
        /// Zero-based page on display in the page modes; a row at index n belongs to page n /
        /// pageCount.
        /// </summary>
        int pageIndex = 0;
        /// <summary>
        /// Measures the time since the Next page button last acted, so clicks less than
        /// PAGE_DEAD_TIME seconds apart are ignored.
        /// </summary>
        Stopwatch nextPageDeadTimer = new Stopwatch();
        /// <summary>
        /// True while nextOneTimer is armed; CheckNextOneRunning arms the timer only when this is
        /// false.
        /// </summary>
        bool nextOneRunning = false;
        /// <summary>
        /// True once the page timer has been armed. CheckPageRunning does not arm it again while
        /// this is set, and StopPageRunning does nothing while it is false.
        /// </summary>
        bool pageRunning = false;
        /// <summary>
        /// How many rows FIFOStack and FIFOWrap have already scrolled out at the top. Subtracting
        /// it from a row's index gives that row's on-screen slot.
        /// </summary>
        int hiddedControl = 0;
        /// <summary>
        /// Height and width of the last measured row, including MarginElement. GetPageCount divides
        /// totalHeight or totalWidth by these values.
        /// </summary>
        double panelHeight = 0;
        double panelWidth = 0;
        /// <summary>
        /// The control's own Height and Width, recorded each time a row is added. They are NaN when
        /// the size is automatic, which GetPageCount treats as room for every item on one page.
        /// </summary>
        double totalHeight = 0;
        double totalWidth = 0;
        /// <summary>
        /// Hidden row that a running FIFO slide will reveal at the bottom once the storyboard
        /// completes. While it is set, SetFifoStackPanel and SetFifoWrapPanel report a slide in
        /// progress and nextFifo_Elapsed waits again.
        /// </summary>
        SVPanel nextFifoPanel = null;
        /// <summary>
        /// Timer that paces FIFO shifts; StartNextFifo arms it only when it is not already enabled.
        /// </summary>
        System.Timers.Timer nextFifo = null;
        /// <summary>
        /// Background image shared by the rows: each positioned row receives it with its own top
        /// offset through SetBackgroundListImage. SetBackgroundListImageSourceString loads it, and
        /// it is null when there is no image.
        /// </summary>
        internal SKImage imageBackground = null;
        /// <summary>
        /// Button named NextPageButton, found in the content presenter by SetEvents; null when the
        /// content has no such button.
        /// </summary>
        internal Button buttonNextPage = null;
        /// <summary>Whether buttonNextPage is visible, for the element's own thread (the button belongs to the UI thread).</summary>
        internal bool nextPageVisible = true;
        /// <summary>
        /// Button named ClearButton, wired to ResetItemCount by SetEvents.
        /// </summary>
        internal Button buttonClear = null;
        /// <summary>
        /// Rows per page, not the number of pages. The layout code sets it from the space available
        /// and the row size, and GetPageString derives the page total from it.
        /// </summary>
        internal int pageCount = 0;
        /// <summary>
        /// Time at which SetShow started; SetShowControls delays the first row until TimeToShow has
        /// passed since then.
        /// </summary>
        TimeSpan initialShowTime;
        /// <summary>
        /// Text and row rank of an insertion that InsertFifoStackPanel handed to its storyboard;
        /// StoryboardInsertFifoStackPanel_Completed finishes the insertion with them. A row of -1
        /// means no insertion is waiting.
        /// </summary>
        string textStackPanelInTransaction = string.Empty;
        internal int rowToAddStackPanelInTransaction = -1;
        /// <summary>
        /// Path of the default row template. When loaded, a path beginning with .. is resolved
        /// against the control's file path, or against the executable folder when there is none.
        /// </summary>
        public static DependencyProperty FileXamlTemplateProperty = DependencyProperty.Register("FileXamlTemplate", typeof(string), typeof(SVListBase), new PropertyMetadata(string.Empty, new PropertyChangedCallback(FileXamlTemplate_PropertyChanged)));
        public static DependencyProperty FileXamlTemplateFirstProperty = DependencyProperty.Register("FileXamlTemplateFirst", typeof(string), typeof(SVListBase), new PropertyMetadata(string.Empty, new PropertyChangedCallback(FileXamlTemplateFirst_PropertyChanged)));
        public static DependencyProperty FileXamlTemplateAlternateProperty = DependencyProperty.Register("FileXamlTemplateAlternate", typeof(string), typeof(SVListBase), new PropertyMetadata(string.Empty, new PropertyChangedCallback(FileXamlTemplateAlternate_PropertyChanged)));
        /// <summary>
        /// Type of list; its change callback chooses the DataElab resource key through SetListType.
        /// </summary>
        public static DependencyProperty ListTypeProperty = DependencyProperty.Register("ListType", typeof(ListTypeEnum), typeof(SVListBase), new FrameworkPropertyMetadata(ListTypeEnum.Ranking, new PropertyChangedCallback(ListType_PropertyChanged)));
        /// <summary>
        /// Layout mode; its change callback rebuilds the panel and the rows through
        /// SetListDisplayMode.
        /// </summary>
        public static DependencyProperty ListDisplayModeProperty = DependencyProperty.Register("ListDisplayMode", typeof(ListDisplayModeEnum), typeof(SVListBase), new FrameworkPropertyMetadata(ListDisplayModeEnum.Stack, new PropertyChangedCallback(ListDisplayMode_PropertyChanged)));
        /// <summary>
        /// Milliseconds between automatic page changes in the page modes, and between rows in
        /// OneByOne mode. A value of 0 stops the automatic cycle and makes the Next page button
        /// visible in the page modes.
        /// </summary>
        public static DependencyProperty PageRateProperty = DependencyProperty.Register("PageRate", typeof(double), typeof(SVListBase), new FrameworkPropertyMetadata((double)4000, new PropertyChangedCallback(PageRate_PropertyChanged)));
        public static DependencyProperty FirstVisibleProperty = DependencyProperty.Register("FirstVisible", typeof(bool), typeof(SVListBase), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(FirstVisible_PropertyChanged)));
        /// <summary>
        /// Row limit per page used by PageAutoSize; its change callback copies it into
        /// _maxItemCount.
        /// </summary>
        public static DependencyProperty MaxItemCountProperty = DependencyProperty.Register("MaxItemCount", typeof(int), typeof(SVListBase), new FrameworkPropertyMetadata(DEFAULT_MAX_ITEM_COUNT, new PropertyChangedCallback(MaxItemCount_PropertyChanged)));
        /// <summary>
        /// Rank of the first row: the row at position p gets rank p + FromRow, so FromRow 3 numbers
        /// the rows 3, 4, 5 and onward. Values above 1 also disable the first-row template.
        /// </summary>
        public static DependencyProperty FromRowProperty = DependencyProperty.Register("FromRow", typeof(int), typeof(SVListBase), new FrameworkPropertyMetadata(1, new PropertyChangedCallback(FromRow_PropertyChanged)));
        /// <summary>
        /// Delay between successive insertions and removals, and the stagger between rows shown or
        /// hidden together; zero applies every change at once. It has no change callback, so a new
        /// value is read the next time it is needed.
        /// </summary>
        public static DependencyProperty TimeInsertControlProperty = DependencyProperty.Register("TimeInsertControl", typeof(TimeSpan), typeof(SVListBase), new FrameworkPropertyMetadata(TimeSpan.Zero));
        /// <summary>
        /// Space added to the right and bottom of each row; PanelHeight and PanelWidth include it
        /// in every layout step.
        /// </summary>
        public static DependencyProperty MarginElementProperty = DependencyProperty.Register("MarginElement", typeof(double), typeof(SVListBase), new FrameworkPropertyMetadata((double)0, new PropertyChangedCallback(MarginElement_PropertyChanged)));
        /// <summary>
        /// Horizontal scale of each row in percent; 100 leaves rows unchanged, and the change
        /// callback passes the value to the rows divided by 100.
        /// </summary>
        public static DependencyProperty XResizePercentProperty = DependencyProperty.Register("XResizePercent", typeof(double), typeof(SVListBase), new FrameworkPropertyMetadata((double)100, new PropertyChangedCallback(XResizePercent_PropertyChanged)));
        public static DependencyProperty YResizePercentProperty = DependencyProperty.Register("YResizePercent", typeof(double), typeof(SVListBase), new FrameworkPropertyMetadata((double)100, new PropertyChangedCallback(YResizePercent_PropertyChanged)));
        /// <summary>
        /// Order in which rows fill a page; the bottom-to-top and right-to-left variants mirror the
        /// slot within the page.
        /// </summary>
        public static DependencyProperty InsertDirectionProperty = DependencyProperty.Register("InsertDirection", typeof(ListInsertDirectionType), typeof(SVListBase), new FrameworkPropertyMetadata(ListInsertDirectionType.DirectionTopBottom, new PropertyChangedCallback(InsertDirection_PropertyChanged)));
        /// <summary>
        /// Reverses the order in which SetHideControls hides rows in the stack, wrap and page
        /// modes: false hides from the last row back to the first, true from the first forward.
        /// </summary>
        public static DependencyProperty InverseHideRowsProperty = DependencyProperty.Register("InverseHideRows", typeof(bool), typeof(SVListBase), new FrameworkPropertyMetadata(false));
        public static DependencyProperty BackgroundListImageSourceStringProperty = DependencyProperty.Register("BackgroundListImageSourceString", typeof(string), typeof(SVUserControl), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(BackgroundListImageSourceString_PropertyChanged)));
        /// <summary>
        /// Fixed number of rows per page. When it is non-zero, GetPageCount uses it instead of
        /// computing the capacity from sizes, and AddPanel uses it in PageAutoSize.
        /// </summary>
        public static DependencyProperty MaxItemsForPageProperty = DependencyProperty.Register("MaxItemsForPage", typeof(int), typeof(SVListBase), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(MaxItemsForPage_PropertyChanged)));
        /// <summary>
        /// Duration in milliseconds of the FIFO slide that moves rows up by one slot.
        /// </summary>
        public static DependencyProperty MoveAnimationDurationProperty = DependencyProperty.Register("MoveAnimationDuration", typeof(int), typeof(SVListBase), new FrameworkPropertyMetadata(1000));
        /// <summary>
        /// Duration in milliseconds of the slide that opens a gap when InsertFifoStackPanel inserts
        /// a row.
        /// </summary>
        public static DependencyProperty InsertAnimationDurationProperty = DependencyProperty.Register("InsertAnimationDuration", typeof(int), typeof(SVListBase), new FrameworkPropertyMetadata(0));
        /// <summary>
        /// Copy of FromRow kept by its change callback for use in the add paths.
        /// </summary>
        int fromRow = 1;
        /// <summary>
        /// Text received while _isBlockUpdate is set; SetTextFromDataElab stores it here instead of
        /// in lastText.
        /// </summary>
        internal string blockedText = " ";
        /// <summary>
        /// Text given to a row created while _isBlockUpdate is set, before that row is itself
        /// blocked.
        /// </summary>
        internal string testBeforeBlock = " ";
        /// <summary>
        /// Parallel lists indexed by row: after every addition, row i receives numbers[i] and
        /// manches[i] through SetNumber. SVRequestList also uses numbers.Count as its item count.
        /// </summary>
        internal List<int> numbers = new List<int>();
        internal List<int> manches = new List<int>();
        /// <summary>
        /// Cleared by ClearAllPanels, except while App.Closing is set.
        /// </summary>
        internal List<int> listRowToAdd = new List<int>();
        /// <summary>
        /// Cleared by ClearAllPanels together with oldString.
        /// </summary>
        internal List<string> oldStrings = new List<string>();
        internal string oldString = string.Empty;
        private bool disposed;
        internal List<string> listDatas = new List<string>();
        /// <summary>
        /// Storyboard currently moving rows in the FIFO modes. Every reset detaches its Completed
        /// handlers and removes it from the rows, so their Canvas positions return to the locally
        /// set values.
        /// </summary>
        Storyboard moveStoryboard = null;
        /// <summary>
        /// Copy of MaxItemsForPage, set by SetMaxItemsForPage.
        /// </summary>
        int maxItemsForPage = 0;
        /// <summary>
        /// Copy of InsertDirection used by the layout code.
        /// </summary>
        ListInsertDirectionType insertDirection = ListInsertDirectionType.DirectionTopBottom;
        /// <summary>
        /// Length of the Next page debounce window, in seconds.
        /// </summary>
        const int PAGE_DEAD_TIME = 1;
        /// <summary>
        /// True while a FIFO slide is running. While it is set, SetAddNewControlInternal refuses
        /// new rows and the FIFO methods refuse a second slide; StoryboardUp_Completed and the
        /// reset paths clear it.
        /// </summary>
        bool inMoovingControls = false;
        /// <summary>
        /// Copy of MaxItemCount used by the PageAutoSize layout and by CheckIfAddPanel.
        /// </summary>
        internal int _maxItemCount = DEFAULT_MAX_ITEM_COUNT;
        /// <summary>
        /// Time in milliseconds of the last row addition; the first FIFO shift waits until 5000 ms
        /// after it.
        /// </summary>
        long lastAddPanel = 0;


        /// <summary>
        /// Sets up timers and event handlers. The control starts bound to the RankingCell resource,
        /// which matches the Ranking default of ListType.
        /// </summary>
        public SVListBase()
        {
            lastText = " "; // così al primo giro forza l'inserimento
            // Both countdown handlers listen to the same global MMTimer Tick; each one returns at
            // once unless its own countdown is set.
            ThreadedWeakEventManager.AddHandler<Multimedia.Timer, System.EventArgs>(this, Globals.Instance.MMTimer, "Tick", new EventHandler<System.EventArgs>(mmTimerInsertControl_Tick));
            ThreadedWeakEventManager.AddHandler<Multimedia.Timer, System.EventArgs>(this, Globals.Instance.MMTimer, "Tick", new EventHandler<System.EventArgs>(mmTimerRemoveControl_Tick));
            upperTickerStoryboard = new Storyboard();
            Storyboard.SetTargetProperty(upperTickerStoryboard, new PropertyPath(Canvas.TopProperty));
            // Points DataElab at the resource named by SourceReference; DataElab_ValueChanged then
            // reacts to changes of its Text.
            SourceReference = "RankingCell";
            SetResourceReference(DataElabProperty, SourceReference);

            // Created without a due time, so neither timer fires until Change arms it.
            pageTimer = new System.Threading.Timer(PageTimerCallback);
            nextOneTimer = new System.Threading.Timer(NextOneTimerCallback);

            // Its interval is set anew by SetPageShow before every start.
            pageShow = new System.Timers.Timer();
            ThreadedWeakEventManager.AddHandler<System.Timers.Timer, System.Timers.ElapsedEventArgs>(this, pageShow, "Elapsed", new EventHandler<ElapsedEventArgs>(pageShow_Elapsed));

            // Its interval is set by StartNextFifo before every start.
            nextFifo = new System.Timers.Timer();
            ThreadedWeakEventManager.AddHandler<System.Timers.Timer, System.Timers.ElapsedEventArgs>(this, nextFifo, "Elapsed", new EventHandler<ElapsedEventArgs>(nextFifo_Elapsed));
            // Listens to this control's own EndAnimation event: rows are refilled after a show
            // transition and cleared after a hide.
            ThreadedWeakEventManager.AddHandler<SVListBase, System.EventArgs>(this, this, "EndAnimation", new EventHandler<EventArgs>(SVListBase_EndAnimation));

            // The panel is chosen only after initialization, once Objects from the loaded content
            // is available.
            Initialized += new EventHandler(SVListBase_Initialized);
        }

        /// <summary>
        /// Adopts the panel after initialization. With no loaded objects, SetRankPanel creates one;
        /// otherwise Objects[0] becomes rankPanel and the previous panel, if any, is emptied. In
        /// PageAutoSize the control's Height is bound to the panel's ActualHeight, so the list
        /// grows with its rows.
        /// </summary>
        void SVListBase_Initialized(object sender, EventArgs e)
        {
            if (Objects.Count == 0)
            {
                SetRankPanel();
                return;
            }

            Binding b;

            switch (ListDisplayMode)
            {
                case ListDisplayModeEnum.Stack:
                case ListDisplayModeEnum.FIFOStack:
                case ListDisplayModeEnum.Wrap:
                case ListDisplayModeEnum.FIFOWrap:
                case ListDisplayModeEnum.Page:
                case ListDisplayModeEnum.LeftScrolling:
                case ListDisplayModeEnum.OneByOne:
                default:
                        // Drops any Height binding left by PageAutoSize, so the canvas-based modes
                        // keep their own height.
                        BindingOperations.ClearBinding(this, HeightProperty);
                        if (rankPanel != null)
                        {
                            rankPanel.Background = null;
                            rankPanel.RenderTransform = null;
                            RankPanel.RemoveAllElement();
                        }
                        // The rows of the old panel are gone, so counting restarts at zero.
                        currentItemCount = 0;
                        upperTickerStoryboard.Children.Clear();
                        // reperimento stackpanel
                        rankPanel = (Panel)Objects[0];
                        // Objects[0] is cast to Panel and below to VirtualCanvas, so in these
                        // modes it must be a VirtualCanvas. The panel gets a transparent
                        // background rather than none, the brush is frozen, and hit testing is off
                        // so the rows take no mouse input.
                        rankPanel.Background = new SolidColorBrush(Colors.Transparent);
                        rankPanel.RenderTransform = new TranslateTransform();
                        rankPanel.UseLayoutRounding = false;
                        rankPanel.SnapsToDevicePixels = true;
                        rankPanel.IsHitTestVisible = false;
                        rankPanel.Background.Freeze();
                        switch (ListDisplayMode)
                        {
                            // Only LeftScrolling hands the panel to the scrolling base class.
                            // EnableCheck is off for the scrolling and one-by-one modes and on for
                            // all the others.
                            case ListDisplayModeEnum.LeftScrolling:
                                SetScrollingControl(rankPanel);
                                (rankPanel as VirtualCanvas).EnableCheck = false;
                                break;
                            case ListDisplayModeEnum.OneByOne:
                                (rankPanel as VirtualCanvas).EnableCheck = false;
                                break;
                            default:
                                (rankPanel as VirtualCanvas).EnableCheck = true;
                                break;
                        }
                        break;
                // PageAutoSize binds this control's height to the panel's actual height.
                case ListDisplayModeEnum.PageAutoSize:
                    if (rankPanel != null)
                    {
                        BindingOperations.ClearBinding(rankPanel, HeightProperty);
                        rankPanel.Children.Clear();
                        rankPanel.Background = null;
                        rankPanel.RenderTransform = null;
                    }
                    rankPanel = (Panel)Objects[0];
                    b = new Binding("ActualHeight");
                    b.Source = rankPanel;
                    SetBinding(HeightProperty, b);
                    rankPanel.Background = new SolidColorBrush(Colors.Transparent);
                    rankPanel.RenderTransform = new TranslateTransform();
                    rankPanel.UseLayoutRounding = false;
                    rankPanel.SnapsToDevicePixels = true;
                    rankPanel.IsHitTestVisible = false;
                    rankPanel.Background.Freeze();
                    break;
            }
        }

        /// <summary>
        /// Makes sure rankPanel is the panel type the current mode needs: a VirtualCanvas for every
        /// mode except PageAutoSize, which needs a VirtualDockPanel. A panel that already has the
        /// right type keeps its rows, so switching between canvas modes only updates EnableCheck
        /// and the scrolling target. Otherwise the old panel is emptied and replaced, and Objects
        /// holds only the new panel.
        /// </summary>
        void SetRankPanel()
        {
            // Loads the content first; when there are no objects, nothing is set up.
            GetContent();

            if (!HasObjects)
            {
                return;
            }

            Binding b;

            switch (ListDisplayMode)
            {
                case ListDisplayModeEnum.Stack:
                case ListDisplayModeEnum.FIFOStack:
                case ListDisplayModeEnum.Wrap:
                case ListDisplayModeEnum.FIFOWrap:
                case ListDisplayModeEnum.Page:
                case ListDisplayModeEnum.LeftScrolling:
                case ListDisplayModeEnum.OneByOne:
                default:
                    // The current canvas is kept when it is already a VirtualCanvas.
                    if (rankPanel == null || !(rankPanel is VirtualCanvas))
                    {
                        BindingOperations.ClearBinding(this, HeightProperty);
                        if (rankPanel != null)
                        {
                            BindingOperations.ClearBinding(rankPanel, HeightProperty);
                            rankPanel.Background = null;
                            rankPanel.RenderTransform = null;
                            RankPanel.RemoveAllElement();
                        }
                        currentItemCount = 0;
                        upperTickerStoryboard.Children.Clear();
                        Objects.Clear();
                        // reperimento stackpanel
                        rankPanel = new VirtualCanvas();
                        rankPanel.Background = new SolidColorBrush(Colors.Transparent);
                        rankPanel.RenderTransform = new TranslateTransform();
                        rankPanel.UseLayoutRounding = false;
                        rankPanel.SnapsToDevicePixels = true;
                        rankPanel.IsHitTestVisible = false;
                        rankPanel.Background.Freeze();
                        Objects.Add(rankPanel);
                    }
                    switch (ListDisplayMode)
                    {
                        case ListDisplayModeEnum.LeftScrolling:
                            SetScrollingControl(rankPanel);
                            (rankPanel as VirtualCanvas).EnableCheck = false;
                            break;
                        case ListDisplayModeEnum.OneByOne:
                            (rankPanel as VirtualCanvas).EnableCheck = false;
                            break;
                        default:
                            (rankPanel as VirtualCanvas).EnableCheck = true;
                            break;
                    }
                    break;
                case ListDisplayModeEnum.PageAutoSize:
                    // Switching into PageAutoSize replaces the panel, because that mode needs a
                    // dock panel.
                    if (rankPanel == null || !(rankPanel is VirtualDockPanel))
                    {
                        if (rankPanel != null)
                        {
                            BindingOperations.ClearBinding(rankPanel, HeightProperty);
                            rankPanel.Children.Clear();
                            rankPanel.Background = null;
                            rankPanel.RenderTransform = null;
                        }
                        Objects.Clear();
                        rankPanel = new VirtualDockPanel();
                        b = new Binding("ActualHeight");
                        b.Source = rankPanel;
                        SetBinding(HeightProperty, b);
                        rankPanel.Background = new SolidColorBrush(Colors.Transparent);
                        rankPanel.RenderTransform = new TranslateTransform();
                        rankPanel.UseLayoutRounding = false;
                        rankPanel.SnapsToDevicePixels = true;
                        rankPanel.IsHitTestVisible = false;
                        rankPanel.Background.Freeze();
                        Objects.Add(rankPanel);
                    }
                    break;
            }
        }

        /// <summary>
        /// Current panel as IVirtualPanel; null when rankPanel is null.
        /// </summary>
        internal IVirtualPanel RankPanel
        {
            get
            {
                return rankPanel as IVirtualPanel;
            }
        }

        /// <summary>
        /// Row at index i, or null when that child is not an SVPanel; IsChildrenAsPanelAt guards
        /// the loops that need a real row.
        /// </summary>
        SVPanel GetChildrenAt(int i)
        {
            return RankPanel.VirtualChildren[i] as SVPanel;
        }

        bool IsChildrenAsPanelAt(int i)
        {
            return RankPanel.VirtualChildren[i] is SVPanel;
        }

        /// <summary>
        /// Runs when this control's transition animation ends. After a show through the transition
        /// named Visibility with a non-zero TimeToShow, the rows are rebuilt here rather than in
        /// SetShow: SVRequestList only brings ItemCount in line with numbers.Count, and other lists
        /// call ResetList. After a hide, every row is cleared.
        /// </summary>
        void SVListBase_EndAnimation(object sender, EventArgs e)
        {
            if (TransitionIndex != 0 && _visibilityState == VisibilityState.Showed && TransitionName == "Visibility" && TimeToShow != TimeSpan.Zero)
            {
                if (_visibilityState != VisibilityState.Showed)
                {
                    return;
                }
                if (_visibilityState == PriroNex.BaseClass.SVUserControl.VisibilityState.Showed)
                {
                    if (this is SVRequestList)
                    {
                        if (ItemCount != numbers.Count)
                        {
                            ItemCount = numbers.Count;
                        }
                    }
                    else
                    {
                        ResetList();
                    }
                }
            }

            if (TransitionIndex != 0 && _visibilityState == VisibilityState.Hidden)
            {
                // per evitare sfarfallii si spegne tutto
                ClearAllPanels();
            }
        }

        /// <summary>
        /// Updates the Next page label on the button's own dispatcher at Render priority. The label
        /// is MultiLang text 132 followed by GetPageString.
        /// </summary>
        void SetButtonPageText()
        {
            if (buttonNextPage == null)
            {
                return;
            }

            buttonNextPage.Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
            {
                if (disposed)
                {
                    return;
                }

                if (buttonNextPage == null)
                {
                    return;
                }
                buttonNextPage.Content = MultiLang.ml.ml_string(132, "Next page") + GetPageString();
            }), DispatcherPriority.Render, new object[] { });
        }

        /// <summary>
        /// Builds the page suffix from local copies of pageCount and itemCount. The page total is
        /// itemCount divided by pageCount, rounded up: 23 items at 10 per page on pageIndex 1 give
        /// " (2/3)", while 20 items give 2 pages. It returns an empty string while pageCount is 0.
        /// </summary>
        string GetPageString()
        {
            int pageCount = this.pageCount;
            int itemCount = this.itemCount;

            if (pageCount == 0)
            {
                return "";
            }
            return " (" + (pageIndex + 1).ToString() + "/" + ((itemCount / pageCount) + ((itemCount % pageCount == 0) ? 0 : 1)).ToString() + ")";
        }

        /// <summary>
        /// Second half of a page change; SetPageShow started this timer when the old page began
        /// hiding. The handler stops the timer and continues on the UI thread. If the control is no
        /// longer shown, only the temporary block is lifted. In the page modes the block is lifted
        /// with the pending text applied, the page state is checked, the page timer is armed for
        /// the next cycle unless PageRate is 0, and SetShowPageControls shows the rows of
        /// pageIndex.
        /// </summary>
        void pageShow_Elapsed(object sender, ElapsedEventArgs e)
        {
            pageShow.Stop();

            Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
            {
                if (disposed)
                {
                    return;
                }

                if (_visibilityState != VisibilityState.Showed)
                {
                    pageTimerAttivo = false;
                    SetBlockUpdateTemp(false, true /* restore dei testi mancanti*/, false /* resta invisibile */);
                    return;
                }

                if (ListDisplayMode == ListDisplayModeEnum.Page || ListDisplayMode == ListDisplayModeEnum.PageAutoSize)
                {
                    SetBlockUpdateTemp(false, true /* restore dei testi mancanti*/, false /* resta invisibile */);

                    // With no items or no page capacity, the page state returns to zero and both
                    // timers stop.
                    if (ItemCount == 0 || pageCount == 0)
                    {
                        pageIndex = 0;
                        pageTimerAttivo = false;
                        currentItemCount = 0;
                        SetBlockUpdateTemp(false, false /* restore dei testi mancanti*/, false /* resta invisibile */);
                        pageTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        pageShow.Stop();
                    }
                    else
                    {
                        // The list may have shrunk while the old page was hiding: with 5 items at
                        // 10 per page, 5 / 10 = 0 is less than pageIndex 2, so paging restarts at
                        // page 0.
                        if (ItemCount / pageCount < pageIndex)
                        {
                            pageIndex = 0;
                        }

                        // On the first page, the count of placed rows restarts at zero.
                        if (pageIndex == 0)
                        {
                            currentItemCount = 0;
                        }

                        // A PageRate of 0 means paging is manual only.
                        if ((int)PageRate == 0)
                        {
                            pageTimerAttivo = false;
                            pageTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            pageShow.Stop();
                        }
                        else
                        {
                            // Updates stay blocked while this page is on screen and until the next
                            // page change starts. The one-shot timer fires once, PageRate
                            // milliseconds from now.
                            pageTimerAttivo = true;
                            SetBlockUpdateTemp(true, false /* restore dei testi mancanti*/, false /* resta invisibile */);
                            pageTimer.Change((int)PageRate, 0);
                        }
                        SetShowPageControls();
                    }
                }
            }), DispatcherPriority.Render, new object[] { });
        }

        /// <summary>
        /// Runs on a thread-pool thread; NextPage posts whatever has to touch the UI.
        /// </summary>
        void PageTimerCallback(object o)
        {
            NextPage();
        }

        /// <summary>
        /// Next page button handler. The first click starts the stopwatch, and any later click
        /// within PAGE_DEAD_TIME seconds of the last accepted one returns without effect.
        /// </summary>
        protected void NextPage(object sender, EventArgs e)
        {
            if (nextPageDeadTimer.IsRunning && nextPageDeadTimer.Elapsed < TimeSpan.FromSeconds(PAGE_DEAD_TIME))
            {
                return;
            }
            if (disposed)
            {
                return;
            }
            nextPageDeadTimer.Restart();
            NextPage();
        }

        /// <summary>
        /// Advances pageIndex and starts the page transition; it is called from the page timer
        /// thread, the button and ExecuteCommand. With 23 items at 10 per page it goes 0, 1, 2 and
        /// back to 0, since 23 &gt; 10 and 23 &gt; 20 but not 23 &gt; 30. When everything fits on
        /// one page, it returns to page 0 if needed and otherwise marks paging as stopped. It does
        /// not arm the page timer again; pageShow_Elapsed does that once the new page is shown.
        /// </summary>
        void NextPage()
        {
            if (disposed)
            {
                return;
            }

            if (_visibilityState != VisibilityState.Showed)
            {
                Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                {
                    if (disposed)
                    {
                        return;
                    }

                    pageTimerAttivo = false;
                    SetBlockUpdateTemp(false, true /* restore dei testi mancanti*/, false /* resta invisibile */);
                }), DispatcherPriority.Render, new object[] { });
                return;
            }

            // Refreshes pageCount, which may have changed with the control size or
            // MaxItemsForPage.
            GetPageCount();

            if (ItemCount > pageCount)
            {
                if (ItemCount > ((pageIndex + 1) * pageCount))
                {
                    pageIndex++;
                }
                else
                {
                    pageIndex = 0;
                }
                SetPageShow();
            }
            else if (pageIndex != 0)
            {
                pageIndex = 0;
                SetPageShow();
            }
            else
            {
                pageTimerAttivo = pageRunning = false;
            }

            SetButtonPageText();
        }

        /// <summary>
        /// Computes rows per page into pageCount. A non-zero MaxItemsForPage wins. An automatic
        /// (NaN) size along the insertion direction puts every item on one page. A zero size or
        /// zero row size gives 0, which the paging code treats as paging off. Otherwise the size is
        /// divided by the row size and truncated, so 540 / 50 gives 10.
        /// </summary>
        void GetPageCount()
        {
            // calcolo del numero totale di righe contenibili nella pagina
            if (maxItemsForPage != 0)
            {
                pageCount = maxItemsForPage;
                return;
            }

            if (insertDirection == ListInsertDirectionType.DirectionTopBottom || insertDirection == ListInsertDirectionType.DirectionBottomTop)
            {
                // The constant pattern with Double.NaN matches a NaN value, which an equality
                // comparison would not.
                if (totalHeight is Double.NaN)
                {
                    pageCount = ItemCount;
                    return;
                }
            }
            else if (insertDirection == ListInsertDirectionType.DirectionLeftRight || insertDirection == ListInsertDirectionType.DirectionRightLeft)
            {
                if (totalWidth is Double.NaN)
                {
                    pageCount = ItemCount;
                    return;
                }
            }

            if (insertDirection == ListInsertDirectionType.DirectionTopBottom || insertDirection == ListInsertDirectionType.DirectionBottomTop)
            {
                if (totalHeight == 0 || panelHeight == 0)
                {
                    pageCount = 0;
                    return;
                }
            }
            else if (insertDirection == ListInsertDirectionType.DirectionLeftRight || insertDirection == ListInsertDirectionType.DirectionRightLeft)
            {
                if (totalWidth == 0 || panelWidth == 0)
                {
                    pageCount = 0;
                    return;
                }
            }

            if (insertDirection == ListInsertDirectionType.DirectionTopBottom || insertDirection == ListInsertDirectionType.DirectionBottomTop)
            {
                pageCount = (int)(totalHeight / panelHeight);
            }
            else if (insertDirection == ListInsertDirectionType.DirectionLeftRight || insertDirection == ListInsertDirectionType.DirectionRightLeft)
            {
                pageCount = (int)(totalWidth / panelWidth);
            }
            else
            {
                pageCount = 0;
            }
        }

        /// <summary>
        /// First half of a page change, run on the UI thread. It blocks updates, counts the rows
        /// currently shown, hides them all and starts pageShow to fire once hiding is done. The
        /// interval is the longest row hide time plus 200 ms, plus TimeInsertControl for each shown
        /// row, because the hides are staggered by that amount: 500 ms, 100 ms and 8 rows give 1500
        /// ms. With an empty panel it waits 2000 ms.
        /// </summary>
        void SetPageShow()
        {
            Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
            {
                if (disposed)
                {
                    return;
                }

                // When the control is not shown, only the temporary block is lifted; this is
                // posted once more so it runs after the Render work already queued.
                if (_visibilityState != VisibilityState.Showed)
                {
                    Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                    {
                        if (disposed)
                        {
                            return;
                        }

                        pageTimerAttivo = false;
                        SetBlockUpdateTemp(false, true /* restore dei testi mancanti*/, false /* resta invisibile */);
                    }), DispatcherPriority.Render, new object[] { });
                    return;
                }

                SetBlockUpdateTemp(true, false /* restore dei testi mancanti*/, false /* resta invisibile */);
                int i = 0;

                foreach (SVUserControl o in RankPanel.VirtualChildren)
                {
                    if (o._visibilityState == VisibilityState.Showed)
                    {
                        i++;
                    }
                }
                SetHideControls(TimeSpan.Zero, GetTime());
                if (RankPanel.Count != 0)
                {
                    pageShow.Interval = GetMaxChildrenTimeToHide().TotalMilliseconds + TimeSpan.FromMilliseconds(200).TotalMilliseconds;
                    if (TimeInsertControl.TotalMilliseconds != 0)
                    {
                        pageShow.Interval += TimeInsertControl.TotalMilliseconds * i;
                    }
                }
                else
                {
                    pageShow.Interval = 2000;
                }
                // Dispose may have run while this work was queued, so the timer is started only if
                // the control is still alive.
                if (!disposed)
                {
                    pageShow.Start();
                }
            }), DispatcherPriority.Render, new object[] { });
        }

        /// <summary>
        /// Largest MaxTimeToHide among the panel's rows, or zero when there are none; every child
        /// is cast to SVPanel.
        /// </summary>
        internal TimeSpan GetMaxChildrenTimeToHide()
        {
            TimeSpan maxTimeToHide = TimeSpan.Zero;

            foreach (SVPanel o in RankPanel.VirtualChildren)
            {
                if (maxTimeToHide < o.MaxTimeToHide)
                {
                    maxTimeToHide = o.MaxTimeToHide;
                }
            }

            return maxTimeToHide;
        }

        /// <summary>
        /// One OneByOne step on the UI thread: the current row is hidden with its exit direction
        /// reversed and the next one is shown, wrapping after the last, so three rows cycle 0, 1,
        /// 2, 0. The timer is one-shot, so clearing nextOneRunning and calling CheckNextOneRunning
        /// arms it for the next step. When the control is not shown, the callback returns without
        /// arming it, and the rotation stays stopped until CheckNextOneRunning is called again.
        /// </summary>
        void NextOneTimerCallback(object o)
        {
            if (disposed)
            {
                return;
            }

            Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
            {
                if (disposed)
                {
                    return;
                }

                if (_visibilityState != VisibilityState.Showed)
                {
                    return;
                }

                nextOneRunning = false;
                if (RankPanel.Count > 1)
                {
                    CheckNextOneRunning(PageRate, ListDisplayMode);

                    if (nextOneIndex < RankPanel.Count - 1)
                    {
                        SVPanel childrenAt = GetChildrenAt(nextOneIndex);
                        childrenAt.InverseOutTransitionDirection = true;
                        childrenAt.Hide(TimeSpan.Zero, GetTime(), true);
                        nextOneIndex++;
                        GetChildrenAt(nextOneIndex).Show(TimeSpan.Zero, GetTime());
                    }
                    else
                    {
                        SVPanel childrenAt = GetChildrenAt(nextOneIndex);
                        childrenAt.InverseOutTransitionDirection = true;
                        childrenAt.Hide(TimeSpan.Zero, GetTime(), true);
                        nextOneIndex = 0;
                        GetChildrenAt(nextOneIndex).Show(TimeSpan.Zero, GetTime());
                    }
                }
                else
                {
                    // set indici per far partire il per il giro dal primo elemento
                    nextOneIndex = 0;

                    // A single row is made visible again only if it was hidden.
                    if (RankPanel.Count == 1)
                    {
                        SVPanel childrenAt = GetChildrenAt(nextOneIndex);

                        if (childrenAt.Visibility == Visibility.Hidden)
                        {
                            childrenAt.Show(TimeSpan.Zero, GetTime());
                        }
                    }
                }
            }), DispatcherPriority.Render, new object[] { });
        }

        /// <summary>
        /// Reacts only to Text changes, and not during first-time setup. The update is posted at
        /// Background priority, below the Render work this class queues, and reads DataElab.Text
        /// only when it runs, so it applies the latest text.
        /// </summary>
        internal override void DataElab_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (disposed || (firstTimeSetEvents))
            {
                return;
            }

            if (e.PropertyName == "Text")
            {
                Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                {
                    if (DataElab != null)
                    {
                        SetTextFromDataElab(DataElab.Text);
                    }
                }), DispatcherPriority.Background, new object[] { });
            }
        }

        /// <summary>
        /// Routes new text, in this order. It refreshes the page capacity; while _isBlockUpdate is
        /// set it keeps the text in blockedText only; otherwise it stores the text in lastText.
        /// During a temporary block or while hidden it stops there, so SetBlockUpdateTemp or
        /// ResetList applies the stored text later. Otherwise it passes the text to SetList and
        /// refreshes the page label.
        /// </summary>
        internal void SetTextFromDataElab(string text)
        {
            if (disposed)
            {
                return;
            }
            GetPageCount();

            if (_isBlockUpdate)
            {
                blockedText = text;
                return;
            }

            if (!firstTimeSetEvents)
            {
                lastText = text;
            }

            if (_isBlockUpdateTemp)
            {
                return;
            }

            if (_visibilityState != VisibilityState.Showed)
            {
                return;
            }

            SetList(lastText);
            SetButtonPageText();
        }

        /// <summary>
        /// Once the file path is known, templates given as relative paths starting with .. are
        /// loaded again so they resolve against that path.
        /// </summary>
        internal override void SetFilePath(string filePath)
        {
            base.SetFilePath(filePath);
            if (FileXamlTemplate != string.Empty && FileXamlTemplate.StartsWith(".."))
            {
                SetFileXamlTemplate(FileXamlTemplate);
            }
            if (FileXamlTemplateFirst != string.Empty && FileXamlTemplateFirst.StartsWith(".."))
            {
                SetFileXamlTemplateFirst(FileXamlTemplateFirst);
            }
            if (FileXamlTemplateAlternate != string.Empty && FileXamlTemplateAlternate.StartsWith(".."))
            {
                SetFileXamlTemplateAlternate(FileXamlTemplateAlternate);
            }
        }

        /// <summary>
        /// Rebinds DataElab to the new resource key. lastText takes that resource's current text,
        /// or an empty string during first-time setup.
        /// </summary>
        internal override void SourceReferencePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            SetResourceReference(DataElabProperty, e.NewValue);
            if (!firstTimeSetEvents && DataElab != null)
            {
                lastText = DataElab.Text;
            }
            else
            {
                lastText = string.Empty;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public string FileXamlTemplate
        {
            get
            {
                return (string)GetValue(FileXamlTemplateProperty);
            }
            set
            {
                SetValue(FileXamlTemplateProperty, value);
            }
        }

        /// <summary>
        /// Loads the default template again whenever its path changes.
        /// </summary>
        static void FileXamlTemplate_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase
            SvListBase = dobj as SVListBase;

            if (SvListBase != null)
            {
                SvListBase.SetFileXamlTemplate((string)e.NewValue);
            }
        }

        /// <summary>
        /// Loads a row template from a XAML file into controlTemplate and measures it. The file
        /// goes through the utility object: it is loaded, saved back to text, the controls from
        /// that first load are disposed, and the text is converted with ChangeToTemplate and loaded
        /// as a ControlTemplate. A missing file gives null, and any exception shows a message box
        /// and gives null. In every case the existing rows are removed and counting restarts.
        /// </summary>
        void LoadTemplate(string fileXamlTemplateName, ref ControlTemplate controlTemplate, ref Size sizeControlTemplate)
        {
            try
            {
                if (fileXamlTemplateName.StartsWith(".."))
                {
                    string s;
                    if (_filePath != string.Empty)
                    {
                        s = _filePath;
                    }
                    else
                    {
                        s = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    }
                    // The first three characters are dropped: for ..\Rows\row.xaml, the part
                    // Rows\row.xaml is joined to the base folder.
                    fileXamlTemplateName = Path.Combine(s, fileXamlTemplateName.Substring(3));
                }

                if (File.Exists(fileXamlTemplateName))
                {
                    using (StreamReader sr = new StreamReader(fileXamlTemplateName))
                    {
                        utility.LoadContent(sr.ReadToEnd(), false, fileXamlTemplateName);
                        System.Text.StringBuilder sb2 = utility.SaveContentToStringBuilder(false, string.Empty, false);

                        // The first load created live controls; they are disposed before the text
                        // is loaded again as a template.
                        if (utility.Content is SVUserControl)
                        {
                            (utility.Content as SVUserControl).Dispose();
                        }
                        else if (utility.Content is SVBasicCanvas)
                        {
                            foreach (var item in (utility.Content as SVBasicCanvas).Children)
                            {
                                if (item is SVUserControl)
                                {
                                    (item as SVUserControl).Dispose();
                                }
                            }
                            (utility.Content as SVBasicCanvas).Children.Clear();
                        }
                        utility.LoadContent(utility.ChangeToTemplate(sb2.ToString()), false, string.Empty);
                        // The cast fails if the reloaded content is not a ControlTemplate, and the
                        // catch below turns that into a message.
                        ControlTemplate ct = GetTemplatePanel(utility.Content);
                        utility.Content = null;
                        // One throwaway instance gives the template's size, which CheckIfAddPanel
                        // needs before any row exists.
                        using (SVUserControl l = (SVUserControl)ct.LoadContent())
                        {
                            sizeControlTemplate = new Size(l.Width, l.Height);
                        }
                        controlTemplate = ct;
                    }
                }
                else
                {
                    controlTemplate = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(MultiLang.ml.ml_string(666, "Error to load template ") + fileXamlTemplateName + " " + ex.Message);
                controlTemplate = null;
            }

            // Rows built from the old template are removed, so the next fill uses the new one.
            if (rankPanel != null)
            {
                RankPanel.RemoveAllElement();
            }
            currentItemCount = 0;
        }

        void SetFileXamlTemplate(string fileXamlTemplateName)
        {
            LoadTemplate(fileXamlTemplateName, ref xamlTemplate, ref sizeXamlTemplate);
        }

        // lo si utilizza se la stringa del template dell'elemento nella prima riga è differente da quella delle successive righe
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public string FileXamlTemplateFirst
        {
            get
            {
                return (string)GetValue(FileXamlTemplateFirstProperty);
            }
            set
            {
                SetValue(FileXamlTemplateFirstProperty, value);
            }
        }

        static void FileXamlTemplateFirst_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase
            SvListBase = dobj as SVListBase;

            if (SvListBase != null)
            {
                SvListBase.SetFileXamlTemplateFirst((string)e.NewValue);
            }
        }

        /// <summary>
        /// Loads the first-row template and, after first-time setup, clears the list and rebuilds
        /// row 0.
        /// </summary>
        void SetFileXamlTemplateFirst(string fileXamlTemplateFirstName)
        {
            LoadTemplate(fileXamlTemplateFirstName, ref xamlTemplateFirst, ref sizeXamlTemplateFirst);
            if (!firstTimeSetEvents)
            {
                ClearAllPanels();
                ChangeTemplateFirstRunTime(false);
            }
        }

        // lo si utilizza se la stringa del template dell'elemento nelle righe dispari è differente da quella delle pari
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public string FileXamlTemplateAlternate
        {
            get
            {
                return (string)GetValue(FileXamlTemplateAlternateProperty);
            }
            set
            {
                SetValue(FileXamlTemplateAlternateProperty, value);
            }
        }

        static void FileXamlTemplateAlternate_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase
            SvListBase = dobj as SVListBase;

            if (SvListBase != null)
            {
                SvListBase.SetFileXamlTemplateAlternate((string)e.NewValue);
            }
        }

        void SetFileXamlTemplateAlternate(string fileXamlTemplateName)
        {
            LoadTemplate(fileXamlTemplateName, ref xamlTemplateAlternate, ref sizeXamlTemplateAlternate);
        }

        /// <summary>
        /// Replaces row 0 with a new instance. It uses the first-row template when rows are placed,
        /// that template is loaded, setToDefault is false and FromRow is 1 or less; otherwise it
        /// uses the default template. The new row takes the old row's Canvas position and rank
        /// FromRow or 1, and is shown only if the old row was Visible. Nothing happens while the
        /// panel is empty.
        /// </summary>
        void ChangeTemplateFirstRunTime(bool setToDefault)
        {
            SVPanel firstPanel = null;

            if (RankPanel.Count == 0)
            {
                return;
            }

            ControlTemplate ct;

            if (currentItemCount != 0 && xamlTemplateFirst != null && setToDefault == false && fromRow <= 1)
            {
                ct = xamlTemplateFirst;
            }
            else
            {
                ct = xamlTemplate;
            }

            firstPanel = (SVPanel)ct.LoadContent();
            if (firstPanel != null)
            {
                SVPanel child = GetChildrenAt(0);
                Visibility childVisibility = child.Visibility;
                double childTop = (double)child.GetValue(Canvas.TopProperty);
                double childLeft = (double)child.GetValue(Canvas.LeftProperty);
                RankPanel.RemoveElement(child);

                RankPanel.AddElement(firstPanel);
                firstPanel.ResetControl(_containerVisual, false, _isPlayWindow, false);
                firstPanel.SetValue(Canvas.TopProperty, childTop);
                firstPanel.SetValue(Canvas.LeftProperty, childLeft);
                firstPanel.AddToList((fromRow > 1 ? fromRow : 1), childVisibility == Visibility.Visible, GetTime());
            }
        }

        /// <summary>
        /// Casts loaded content to ControlTemplate; content of any other type throws.
        /// </summary>
        ControlTemplate GetTemplatePanel(object content)
        {
            return (ControlTemplate)content;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(ListTypeEnum.Ranking)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public virtual ListTypeEnum ListType
        {
            get
            {
                return (ListTypeEnum)GetValue(ListTypeProperty);
            }
            set
            {
                SetValue(ListTypeProperty, value);
            }
        }

        /// <summary>
        /// A new list type selects a new data resource and, after setup, the rows are rebuilt.
        /// </summary>
        static void ListType_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase svListBase = dobj as SVListBase;

            if (svListBase != null)
            {
                ListTypeEnum listType = (ListTypeEnum)e.NewValue;
                svListBase.SetListType(listType);
                if (!svListBase.firstTimeSetEvents)
                {
                    svListBase.ResetList();
                }
            }
        }

        /// <summary>
        /// Maps each list type to the resource key of its data; unknown values fall back to
        /// RankingCell.
        /// </summary>
        void SetListType(ListTypeEnum listType)
        {
            switch (listType)
            {
                case ListTypeEnum.Ranking:
                    SourceReference = "RankingCell";
                    break;
                case ListTypeEnum.RankingLap:
                    SourceReference = "RankingLapCell";
                    break;
                case ListTypeEnum.StartList:
                    SourceReference = "StartListCell";
                    break;
                case ListTypeEnum.RankingHeat:
                    SourceReference = "RankingHeatCell";
                    break;
                case ListTypeEnum.RankingLapHeat:
                    SourceReference = "RankingLapHeatCell";
                    break;
                case ListTypeEnum.StartListHeat:
                    SourceReference = "StartListHeatCell";
                    break;
                case ListTypeEnum.TextFile:
                    SourceReference = "TextFileCell";
                    break;
                case ListTypeEnum.Database:
                    SourceReference = "DatabaseCell";
                    break;
                default:
                    SourceReference = "RankingCell";
                    break;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(ListDisplayModeEnum.Stack)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public ListDisplayModeEnum ListDisplayMode
        {
            get
            {
                return (ListDisplayModeEnum)GetValue(ListDisplayModeProperty);
            }
            set
            {
                SetValue(ListDisplayModeProperty, value);
            }
        }

        /// <summary>
        /// When the old mode was LeftScrolling, scrolling stops first. The new mode is then applied
        /// and, after setup, the page timer is checked against it.
        /// </summary>
        static void ListDisplayMode_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase svListBase = dobj as SVListBase;

            if (svListBase != null)
            {
                ListDisplayModeEnum listDisplayMode = (ListDisplayModeEnum)e.NewValue;
                if ((ListDisplayModeEnum)e.OldValue == ListDisplayModeEnum.LeftScrolling)
                {
                    svListBase.StopScrolling();
                }
                svListBase.SetListDisplayMode(listDisplayMode);
                if (!svListBase.firstTimeSetEvents)
                {
                    svListBase.CheckPageRunning(svListBase.PageRate, listDisplayMode);
                }
            }
        }

        /// <summary>
        /// Applies a display mode: the panel type first, then the scrolling target and clipping,
        /// where only LeftScrolling scrolls rankPanel and clips to bounds. After first-time setup,
        /// the scrolling buttons are shown only for LeftScrolling (set on the button's dispatcher),
        /// the rows are rebuilt, and LeftScrolling starts scrolling.
        /// </summary>
        void SetListDisplayMode(ListDisplayModeEnum listDisplayMode)
        {
            Visibility scrollingButtonVisible = Visibility.Hidden;

            //devo reimpostare panel prima di contolli perché il componente che hanno come base il virtualdockpanel necessitano di risetting del panel
            SetRankPanel();
            switch (listDisplayMode)
            {
                case ListDisplayModeEnum.Stack:
                    SetScrollingControl(null);
                    ClipToBounds = false;
                    break;
                case ListDisplayModeEnum.FIFOStack:
                    SetScrollingControl(null);
                    ClipToBounds = false;
                    break;
                case ListDisplayModeEnum.Wrap:
                    SetScrollingControl(null);
                    ClipToBounds = false;
                    break;
                case ListDisplayModeEnum.FIFOWrap:
                    SetScrollingControl(null);
                    ClipToBounds = false;
                    break;
                case ListDisplayModeEnum.Page:
                    SetScrollingControl(null);
                    ClipToBounds = false;
                    break;
                case ListDisplayModeEnum.PageAutoSize:
                    SetScrollingControl(null);
                    ClipToBounds = false;
                    break;
                case ListDisplayModeEnum.LeftScrolling:
                    scrollingButtonVisible = Visibility.Visible;
                    SetScrollingControl(rankPanel);
                    ClipToBounds = true;
                    break;
                case ListDisplayModeEnum.OneByOne:
                    SetScrollingControl(null);
                    ClipToBounds = false;
                    break;
            }

            if (!firstTimeSetEvents)
            {
                if (buttonStartScrolling != null)
                {
                    buttonStartScrolling.Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                    {
                        if (disposed)
                        {
                            return;
                        }

                        buttonStartScrolling.Visibility = scrollingButtonVisible;
                        buttonStopScrolling.Visibility = scrollingButtonVisible;
                        startScrollingVisible = scrollingButtonVisible == Visibility.Visible;
                    }), new object[] { });
                }
                ResetList();
                if (listDisplayMode == ListDisplayModeEnum.LeftScrolling)
                {
                    StartScrolling();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue((double)4000)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public double PageRate
        {
            get
            {
                return (double)GetValue(PageRateProperty);
            }
            set
            {
                SetValue(PageRateProperty, value);
            }
        }

        /// <summary>
        /// A new rate restarts both timers. Stopping first clears pageRunning and nextOneRunning,
        /// because the Check methods arm a timer only when it is not already running.
        /// </summary>
        static void PageRate_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase svListBase = dobj as SVListBase;

            if (svListBase != null)
            {
                var newValue = (double)e.NewValue;
                if (!svListBase.firstTimeSetEvents)
                {
                    svListBase.StopPageRunning();
                    svListBase.CheckPageRunning(newValue, svListBase.ListDisplayMode);
                    svListBase.StopNextOneRunning();
                    svListBase.CheckNextOneRunning(newValue, svListBase.ListDisplayMode);
                }
            }
        }

        /// <summary>
        /// Stops automatic paging and returns the page state to zero; it does nothing while paging
        /// is not running. Off the UI thread the work is posted, and on it the same steps run
        /// directly. The temporary block is lifted with the pending text restored.
        /// </summary>
        void StopPageRunning()
        {
            if (!pageRunning)
            {
                return;
            }

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                {
                    if (disposed)
                    {
                        return;
                    }

                    pageTimerAttivo = false;
                    SetBlockUpdateTemp(false, true /* restore dei testi mancanti*/, false /* resta invisibile */);
                    pageTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    pageShow.Stop();
                    pageCount = 0;
                    pageIndex = 0;
                    pageRunning = false;
                    SetButtonPageText();
                }), DispatcherPriority.Render, new object[] { });
                return;
            }
            pageTimerAttivo = false;
            SetBlockUpdateTemp(false, true /* restore dei testi mancanti*/, false /* resta invisibile */);
            pageTimer.Change(Timeout.Infinite, Timeout.Infinite);
            pageShow.Stop();
            pageCount = 0;
            pageIndex = 0;
            pageRunning = false;
            SetButtonPageText();
        }

        /// <summary>
        /// Starts or stops automatic paging; the Next page button is updated first in every case.
        /// Paging stops when the rate is 0, the mode is not a page mode, or the page capacity is
        /// unknown. Otherwise the one-shot page timer is armed only if it is not running and the
        /// items overflow one page: 12 items at 10 per page arm it, 8 do not. Arming is posted at
        /// Render priority, so pageRunning becomes true only when that work runs.
        /// </summary>
        void CheckPageRunning(double pageRate, ListDisplayModeEnum listDisplayMode)
        {
            SetButtonNextPage(pageRate, listDisplayMode);
            if (pageRate == 0 || (listDisplayMode != ListDisplayModeEnum.Page && listDisplayMode != ListDisplayModeEnum.PageAutoSize) || pageCount == 0)
            {
                StopPageRunning();
                return;
            }
            if (!pageRunning && itemCount > pageCount)
            {
                Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                {
                    if (disposed)
                    {
                        return;
                    }

                    pageTimerAttivo = true;
                    pageTimer.Change((int)pageRate, 0);
                    pageRunning = true;
                }), DispatcherPriority.Render, new object[] { });
            }
        }

        /// <summary>
        /// Disarms the OneByOne timer and restarts the rotation at row 0.
        /// </summary>
        void StopNextOneRunning()
        {
            nextOneTimer.Change(Timeout.Infinite, Timeout.Infinite);
            nextOneIndex = 0;
            nextOneRunning = false;
        }

        /// <summary>
        /// Arms the one-shot OneByOne timer for pageRate milliseconds unless it is already armed;
        /// for a rate of 0 or any other mode it stops the timer instead.
        /// </summary>
        void CheckNextOneRunning(double pageRate, ListDisplayModeEnum listDisplayMode)
        {
            if (pageRate == 0 || listDisplayMode != ListDisplayModeEnum.OneByOne)
            {
                StopNextOneRunning();
                return;
            }
            if (!nextOneRunning)
            {
                nextOneTimer.Change((int)pageRate, 0);
                nextOneRunning = true;
            }
        }

        /// <summary>
        /// In FIFOStack and FIFOWrap, true keeps the first visible row fixed at the top, so
        /// scrolling starts from the second row; false scrolls from the first. After setup,
        /// changing it rebuilds the rows.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(true)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public bool FirstVisible
        {
            get
            {
                return (bool)GetValue(FirstVisibleProperty);
            }
            set
            {
                SetValue(FirstVisibleProperty, value);
            }
        }

        static void FirstVisible_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase svListBase = dobj as SVListBase;

            if (svListBase != null)
            {
                if (!svListBase.firstTimeSetEvents)
                {
                    svListBase.ResetList();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(0)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public int MaxItemCount
        {
            get
            {
                return (int)GetValue(MaxItemCountProperty);
            }
            set
            {
                SetValue(MaxItemCountProperty, value);
            }
        }

        /// <summary>
        /// Copies the value into _maxItemCount and rebuilds the rows after setup.
        /// </summary>
        static void MaxItemCount_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase svListBase = dobj as SVListBase;

            if (svListBase != null)
            {
                svListBase._maxItemCount = (int)e.NewValue;
                if (!svListBase.firstTimeSetEvents)
                {
                    svListBase.ResetList();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(1)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public int FromRow
        {
            get
            {
                return (int)GetValue(FromRowProperty);
            }
            set
            {
                SetValue(FromRowProperty, value);
            }
        }

        /// <summary>
        /// Copies the value into fromRow and rebuilds the rows, so ranks are numbered again.
        /// </summary>
        static void FromRow_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase svListBase = dobj as SVListBase;

            if (svListBase != null)
            {
                svListBase.fromRow = (int)e.NewValue;
                if (!svListBase.firstTimeSetEvents)
                {
                    svListBase.ResetList();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("0:0:0")]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public TimeSpan TimeInsertControl
        {
            get
            {
                return (TimeSpan)GetValue(TimeInsertControlProperty);
            }
            set
            {
                SetValue(TimeInsertControlProperty, value);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue((double)0)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public double MarginElement
        {
            get
            {
                return (double)GetValue(MarginElementProperty);
            }
            set
            {
                SetValue(MarginElementProperty, value);
            }
        }

        /// <summary>
        /// Lays out the existing rows again with the new margin, after setup only.
        /// </summary>
        static void MarginElement_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase svListBase = dobj as SVListBase;

            if (svListBase != null)
            {
                double newValue = (double)e.NewValue;
                if (!svListBase.firstTimeSetEvents)
                {
                    svListBase.SetMarginElement(newValue);
                }
            }
        }

        /// <summary>
        /// Applies a new margin to every row and positions it again the way AddPanel would for the
        /// current mode, counting i over SVPanel rows only. The right and bottom margins are scaled
        /// by XResizePercent and YResizePercent, and visibility is worked out again for each row.
        /// In Page mode, a capacity of 0 makes the method return at once, leaving the remaining
        /// rows untouched.
        /// </summary>
        void SetMarginElement(double margin)
        {
            int i = 0;
            double top, left;
            TimeSpan currentTime = GetTime();

            foreach (SVUserControl o in RankPanel.VirtualChildren)
            {
                if (o is SVPanel)
                {
                    ((SVPanel)o).SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, margin * XResizePercent / 100, margin * YResizePercent / 100));
                    switch (ListDisplayMode)
                    {
                        // Scrolling rows go back to the origin, and the scrolling animation works
                        // out their places again.
                        case ListDisplayModeEnum.LeftScrolling:
                            ((SVPanel)o).SetValue(Canvas.LeftProperty, (double)0);
                            ((SVPanel)o).SetValue(Canvas.TopProperty, (double)0);
                            rankPanel.Width = Double.NaN;
                            rankPanel.Height = Double.NaN;
                            UpdateHorizontalAnimationDetails();
                            break;
                        // The row is centred in the control.
                        case ListDisplayModeEnum.OneByOne:
                            ((SVPanel)o).SetValue(Canvas.LeftProperty, (double)((base.Width - PanelWidth((SVPanel)o)) / 2));
                            ((SVPanel)o).SetValue(Canvas.TopProperty, (double)((base.Height - PanelHeight((SVPanel)o)) / 2));
                            break;                        
                        // The page slot is i modulo pageCount, and a row is shown only on its own
                        // page. With pageCount 4, i = 5 lies in slot 1 of page 1: at top h in
                        // top-to-bottom order, and at 2h in bottom-to-top order, since 4 - 1 - 1 =
                        // 2.
                        case ListDisplayModeEnum.Page:
                            panelHeight = PanelHeight((SVPanel)o);
                            panelWidth = PanelWidth((SVPanel)o);
                            if (insertDirection == ListInsertDirectionType.DirectionTopBottom || insertDirection == ListInsertDirectionType.DirectionBottomTop)
                            {
                                if (panelHeight != 0)
                                {
                                    pageCount = (int)(base.Height / panelHeight);
                                    SetButtonPageText();
                                    if (pageCount == 0)
                                    {
                                        return;
                                    }

                                    if (insertDirection == ListInsertDirectionType.DirectionBottomTop)
                                    {
                                        top = panelHeight * (pageCount - i % pageCount - 1);
                                    }
                                    else
                                    {
                                        top = panelHeight * (i % pageCount);
                                    }

                                    ((SVPanel)o).SetValue(Canvas.LeftProperty, (double)0);
                                    ((SVPanel)o).SetValue(Canvas.TopProperty, (double)top);
                                    if (imageBackground != null)
                                    {
                                        ((SVPanel)o).SetBackgroundListImage(imageBackground, (int)top);
                                    }
                                }
                            }
                            else if (insertDirection == ListInsertDirectionType.DirectionLeftRight || insertDirection == ListInsertDirectionType.DirectionRightLeft)
                            {
                                if (panelWidth != 0)
                                {
                                    pageCount = (int)(base.Width / panelWidth);
                                    SetButtonPageText();
                                    if (pageCount == 0)
                                    {
                                        return;
                                    }

                                    if (insertDirection == ListInsertDirectionType.DirectionRightLeft)
                                    {
                                        left = panelWidth * (pageCount - i % pageCount - 1);
                                    }
                                    else
                                    {
                                        left = panelWidth * (i % pageCount);
                                    }

                                    ((SVPanel)o).SetValue(Canvas.LeftProperty, (double)left);
                                    ((SVPanel)o).SetValue(Canvas.TopProperty, (double)0);
                                }
                            }

                            if (pageCount == 0 || i / pageCount != pageIndex)
                            {
                                ((SVPanel)o).SetHideListControl(TimeSpan.Zero, currentTime, false);
                            }
                            else
                            {
                                ((SVPanel)o).SetShowListControl(TimeSpan.Zero, currentTime);
                            }
                            break;

                        // Page membership here uses _maxItemCount as the number of rows per page.
                        case ListDisplayModeEnum.PageAutoSize:
                            if (_maxItemCount == 0 || i / _maxItemCount != pageIndex)
                            {
                                ((SVPanel)o).SetHideListControl(TimeSpan.Zero, currentTime, false);
                            }
                            else
                            {
                                ((SVPanel)o).SetShowListControl(TimeSpan.Zero, currentTime);
                            }
                            SetButtonPageText();
                            break;
                        // Rows stack from the top. Any row after the first whose bottom, (i + 1)
                        // times the row height, passes the control height is hidden.
                        case ListDisplayModeEnum.Stack:
                            rankPanel.Width = Double.NaN;
                            rankPanel.Height = Double.NaN;
                            panelHeight = PanelHeight((SVPanel)o);
                            if (panelHeight != 0)
                            {
                                pageCount = (int)(base.Height / panelHeight);

                                if (i != 0 && (panelHeight * (i + 1) > base.Height))
                                {
                                    ((SVPanel)o).SetHideListControl(TimeSpan.Zero, currentTime, false);
                                }
                                else
                                {
                                    ((SVPanel)o).SetValue(Canvas.LeftProperty, (double)0);
                                    ((SVPanel)o).SetValue(Canvas.TopProperty, (double)PanelHeight((SVPanel)o) * i);
                                    if (imageBackground != null)
                                    {
                                        ((SVPanel)o).SetBackgroundListImage(imageBackground, (int)PanelHeight((SVPanel)o) * i);
                                    }
                                    ((SVPanel)o).SetShowListControl(TimeSpan.Zero, currentTime);
                                }
                            }
                            break;
                        // Slots start after the rows already scrolled out, and a row whose bottom
                        // passes the control height is hidden.
                        case ListDisplayModeEnum.FIFOStack:
                            rankPanel.Width = Double.NaN;
                            rankPanel.Height = Double.NaN;
                            panelHeight = PanelHeight((SVPanel)o);
                            if (panelHeight != 0)
                            {
                                pageCount = (int)(base.Height / panelHeight);

                                top = panelHeight * (i - hiddedControl);
                                ((SVPanel)o).SetValue(Canvas.LeftProperty, (double)0);
                                ((SVPanel)o).SetValue(Canvas.TopProperty, (double)top);

                                if (panelHeight + top > base.Height)
                                {
                                    ((SVPanel)o).SetHideListControl(TimeSpan.Zero, currentTime, false);
                                }
                                else
                                {
                                    ((SVPanel)o).SetShowListControl(TimeSpan.Zero, currentTime);
                                }
                            }
                            break;
                        // Grid filled column by column: with 3 rows, i = 4 lands in column 1, row
                        // 1. Rows beyond rows times columns are hidden, and a dimension too small
                        // for one row still counts as 1.
                        case ListDisplayModeEnum.Wrap:
                            rankPanel.Width = Double.NaN;
                            rankPanel.Height = Double.NaN;
                            panelHeight = PanelHeight((SVPanel)o);
                            panelWidth = PanelWidth((SVPanel)o);
                            if (panelHeight != 0 && panelWidth != 0)
                            {
                                int rowCount = (int)(base.Height / panelHeight);
                                int colCount = (int)(base.Width / panelWidth);
                                if (rowCount == 0)
                                {
                                    rowCount = 1;
                                }
                                if (colCount == 0)
                                {
                                    colCount = 1;
                                }
                                pageCount = rowCount * colCount;
                                if (i >= (rowCount * colCount))
                                {
                                    ((SVPanel)o).SetHideListControl(TimeSpan.Zero, currentTime, false);
                                }
                                else
                                {
                                    ((SVPanel)o).SetValue(Canvas.LeftProperty, (double)(PanelWidth((SVPanel)o) * (i / rowCount)));
                                    ((SVPanel)o).SetValue(Canvas.TopProperty, (double)(PanelHeight((SVPanel)o) * (i % rowCount)));
                                    ((SVPanel)o).SetShowListControl(TimeSpan.Zero, currentTime);
                                }
                            }
                            break;
                        // Same grid, but counted from the first row not yet scrolled out.
                        case ListDisplayModeEnum.FIFOWrap:
                            rankPanel.Width = Double.NaN;
                            rankPanel.Height = Double.NaN;
                            panelHeight = PanelHeight((SVPanel)o);
                            panelWidth = PanelWidth((SVPanel)o);
                            if (panelHeight != 0 && panelWidth != 0)
                            {
                                int rowCount = (int)(base.Height / panelHeight);
                                int colCount = (int)(base.Width / panelWidth);
                                if (rowCount == 0)
                                {
                                    rowCount = 1;
                                }
                                if (colCount == 0)
                                {
                                    colCount = 1;
                                }
                                pageCount = rowCount * colCount;
                                left = PanelWidth((SVPanel)o) * ((i - hiddedControl) / rowCount);
                                top = PanelHeight((SVPanel)o) * ((i - hiddedControl) % rowCount);
                                ((SVPanel)o).SetValue(Canvas.LeftProperty, (double)left);
                                ((SVPanel)o).SetValue(Canvas.TopProperty, (double)top);

                                if ((i - hiddedControl) >= (rowCount * colCount))
                                {
                                    ((SVPanel)o).SetHideListControl(TimeSpan.Zero, currentTime, false);
                                }
                                else
                                {
                                    ((SVPanel)o).SetShowListControl(TimeSpan.Zero, currentTime);
                                }
                            }
                            break;
                        default:
                            rankPanel.Width = Double.NaN;
                            rankPanel.Height = Double.NaN;
                            break;
                    }
                    i++;
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(100.0)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public double XResizePercent
        {
            get
            {
                return (double)GetValue(XResizePercentProperty);
            }
            set
            {
                SetValue(XResizePercentProperty, value);
            }
        }

        /// <summary>
        /// The percentage is passed on as a factor, so 150 becomes 1.5.
        /// </summary>
        static void XResizePercent_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase svListBase = dobj as SVListBase;

            if (svListBase != null)
            {
                var newValue = (double)e.NewValue;
                svListBase.ResetXResize(newValue / 100);
            }
        }

        /// <summary>
        /// Passes the horizontal factor to every row; nothing happens before a panel exists.
        /// </summary>
        void ResetXResize(double perc)
        {
            if (rankPanel == null)
            {
                return;
            }

            for (int i = 0; i < RankPanel.Count; i++)
            {
                if (IsChildrenAsPanelAt(i))
                {
                    GetChildrenAt(i).ResetXResize(perc);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(100.0)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public double YResizePercent
        {
            get
            {
                return (double)GetValue(YResizePercentProperty);
            }
            set
            {
                SetValue(YResizePercentProperty, value);
            }
        }

        static void YResizePercent_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase svListBase = dobj as SVListBase;

            if (svListBase != null)
            {
                var newValue = (double)e.NewValue;
                svListBase.ResetYResize(newValue / 100);
            }
        }

        /// <summary>
        /// Passes the vertical factor to every row; nothing happens before a panel exists.
        /// </summary>
        void ResetYResize(double perc)
        {
            if (rankPanel == null)
            {
                return;
            }

            for (int i = 0; i < RankPanel.Count; i++)
            {
                if (IsChildrenAsPanelAt(i))
                {
                    GetChildrenAt(i).ResetYResize(perc);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(ListInsertDirectionType.DirectionTopBottom)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public ListInsertDirectionType InsertDirection
        {
            get
            {
                return (ListInsertDirectionType)GetValue(InsertDirectionProperty);
            }
            set
            {
                SetValue(InsertDirectionProperty, value);
            }
        }

        /// <summary>
        /// Stores the direction and rebuilds the rows after setup.
        /// </summary>
        static void InsertDirection_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVListBase svListBase = dobj as SVListBase;

            if (svListBase != null)
            {
                svListBase.SetInsertDirection((ListInsertDirectionType)e.NewValue);
                if (!svListBase.firstTimeSetEvents)
                {
                    svListBase.ResetList();
                }
            }
        }

        internal void SetInsertDirection(ListInsertDirectionType value)
        {
            insertDirection = value;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(true)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public bool InverseHideRows
        {
            get
            {
                return (bool)GetValue(InverseHideRowsProperty);
            }
            set
            {
                SetValue(InverseHideRowsProperty, value);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public string BackgroundListImageSourceString
        {
            get
            {
                return (string)GetValue(BackgroundListImageSourceStringProperty);
            }
            set
            {
                SetValue(BackgroundListImageSourceStringProperty, value);
            }
        }

        /// <summary>
        /// Ignored while the application is closing.
        /// </summary>
        static void BackgroundListImageSourceString_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing)
            {
                return;
            }

            SVListBase svListBase = dobj as SVListBase;

            if (svListBase != null)
            {
                svListBase.SetBackgroundListImageSourceString((string)e.NewValue);
            }
        }

        /// <summary>
        /// Resolves the image path the same way as the template paths and loads it as an SKImage.
        /// Images are cached in Application.Current.Resources under GetResource of the path, so
        /// lists naming the same file reuse one decoded image. If the cached value cannot be cast
        /// to SKImage, the file is read again and the cache entry replaced. An empty path, a
        /// missing file or any exception leaves imageBackground null.
        /// </summary>
        internal void SetBackgroundListImageSourceString(string backgroundImageSourceString)
        {
            try
            {
                if (backgroundImageSourceString.StartsWith(".."))
                {
                    string s;
                    if (_filePath != string.Empty)
                    {
                        s = _filePath;
                    }
                    else
                    {
                        s = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    }
                    backgroundImageSourceString = Path.Combine(s, backgroundImageSourceString.Substring(3));
                }
                
                if (backgroundImageSourceString != string.Empty)
                {
                    if (Application.Current.Resources[GetResource(backgroundImageSourceString)] == null)
                    {
                        if (File.Exists(backgroundImageSourceString))
                        {
                            imageBackground = GetSKImage(backgroundImageSourceString, true);
                            Application.Current.Resources[GetResource(backgroundImageSourceString)] = imageBackground;
                        }
                        else
                        {
                            imageBackground = null;
                        }
                    }
                    else
                    {
                        try
                        {
                            imageBackground = (SKImage)Application.Current.Resources[GetResource(backgroundImageSourceString)];
                        }
                        catch
                        {
                            if (File.Exists(backgroundImageSourceString))
                            {
                                imageBackground = GetSKImage(backgroundImageSourceString, true);
                                Application.Current.Resources[GetResource(backgroundImageSourceString)] = imageBackground;
                            }
                            else
                            {
                                imageBackground = null;
                            }
                        }
                    }
                }
                else
                {
                    imageBackground = null;
                }
            }
            catch
            {
                imageBackground = null;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(0)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public int MaxItemsForPage
        {
            get
            {
                return (int)GetValue(MaxItemsForPageProperty);
            }
            set
            {
                SetValue(MaxItemsForPageProperty, value);
            }
        }

        /// <summary>
        /// Ignored while the application is closing; GetPageCount, AddPanel and SetShowControls
        /// read the stored value.
        /// </summary>
        static void MaxItemsForPage_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing)
            {
                return;
            }

            SVListBase svListBase = dobj as SVListBase;

            if (svListBase != null)
            {
                svListBase.SetMaxItemsForPage((int)e.NewValue);
            }
        }

        internal void SetMaxItemsForPage(int value)
        {
            maxItemsForPage = value;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(1000)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public int MoveAnimationDuration
        {
            get
            {
                return (int)GetValue(MoveAnimationDurationProperty);
            }
            set
            {
                SetValue(MoveAnimationDurationProperty, value);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(0)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(true)]
        public int InsertAnimationDuration
        {
            get
            {
                return (int)GetValue(InsertAnimationDurationProperty);
            }
            set
            {
                SetValue(InsertAnimationDurationProperty, value);
            }
        }

        public override void StartScrolling(object sender, EventArgs e)
        {
            base.StartScrolling(sender, e);
        }

        public override void StopScrolling(object sender, EventArgs e)
        {
            base.StopScrolling(sender, e);
        }

        /// <summary>
        /// Empty override, so no base sizing step runs for lists.
        /// </summary>
        protected override void SetDimension()
        {
        }

        /// <summary>
        /// Takes the current source text, or an empty string when there is no source, as the text
        /// for the next rebuild.
        /// </summary>
        internal virtual void RecreateListFirstTime()
        {
            if (DataElab != null)
            {
                lastText = DataElab.Text;
            }
            else
            {
                lastText = string.Empty;
            }
        }
            
        /// <summary>
        /// Hides every row and refills the list from lastText. From other threads the work is
        /// posted, and it is skipped after Dispose.
        /// </summary>
        public void ResetList()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                {
                    if (disposed)
                    {
                        return;
                    }
                    ClearAllPanels();
                    SetList(lastText);
                }), new object[] { });
            }
            else
            {
                ClearAllPanels();
                SetList(lastText);
            }
        }

        /// <summary>
        /// Asks each row to refresh its text, which brings rows back in line after additions or
        /// removals.
        /// </summary>
        internal void ResetTextPanel()
        {
            if (rankPanel == null)
            {
                return;
            }

            for (int i = 0; i < RankPanel.Count; i++)
            {
                if (IsChildrenAsPanelAt(i))
                {
                    GetChildrenAt(i).SetText();
                }
            }
        }

        /// <summary>
        /// Turns text into rows. This class does nothing here; the ItemCount setter is where a
        /// resulting count enters the add and remove logic.
        /// </summary>
        virtual protected void SetList(string text)
        {
        }

        /// <summary>
        /// Rows currently placed, as opposed to ItemCount, which is the target.
        /// </summary>
        public int CurrentItemCount
        {
            get
            {
                return currentItemCount;
            }
        }

        /// <summary>
        /// Target row count. Setting it while the control is not shown stores 0 instead, and stops
        /// the page, OneByOne and FIFO timers and the move storyboard.
        /// </summary>
        internal int ItemCount
        {
            get
            {
                return itemCount;
            }
            set
            {
                if (_visibilityState != PriroNex.BaseClass.SVUserControl.VisibilityState.Showed)
                {
                    itemCount = 0;
                    SetEmptyItems();
                    return;
                }
                SetItemCount(value);
            }
        }

        /// <summary>
        /// Moves toward a new target; an equal value does nothing. If the current page now lies
        /// past the end, every placed row is removed and paging restarts at page 0: for example 15
        /// items at 10 per page on pageIndex 2, since 15 / 10 = 1 &lt; 2. A change up from 0 rows
        /// adds them all at once through SetShowControls; any other change takes one step through
        /// ChangeItemCount, which keeps stepping.
        /// </summary>
        internal void SetItemCount(int value)
        {
            if (itemCount != value)
            {
                int oldItemCount = itemCount;
                itemCount = value;
                if ((int)pageCount != 0 && (int)pageIndex != 0 && itemCount / (int)pageCount < pageIndex)
                {
                    // Removes one row per pass until no row is placed.
                    while (currentItemCount != 0)
                    {
                        RemoveControl();
                    }
                    pageIndex = 0;
                    SetBlockUpdateTemp(false, false /* restore dei testi mancanti*/, false /* resta invisibile */);
                }
                SetButtonPageText();
                if (value == 0)
                {
                    SetEmptyItems();
                }

                if (value != 0 && oldItemCount == 0)
                {
                    SetShowControls();
                }
                else
                {
                    ChangeItemCount(false);
                }
            }
        }

        /// <summary>
        /// Returns an emptied list to its resting state. Indices, FIFO state and the transaction
        /// row go back to their initial values. The move storyboard is detached, removed from each
        /// row and dropped. The temporary block is lifted without restoring text, and the page,
        /// OneByOne and FIFO timers stop. The rows themselves stay in the panel.
        /// </summary>
        void SetEmptyItems()
        {
            nextOneIndex = 0;
            pageIndex = 0;
            hiddedControl = 0;
            inMoovingControls = false;
            rowToAddStackPanelInTransaction = -1;

            if (moveStoryboard != null)
            {
                moveStoryboard.Completed -= new EventHandler(StoryboardDown_Completed);
                moveStoryboard.Completed -= new EventHandler(StoryboardInsertFifoStackPanel_Completed);

                moveStoryboard.FillBehavior = FillBehavior.Stop;
                for (int i = 0; i < RankPanel.Count; i++)
                {
                    moveStoryboard.Remove(GetChildrenAt(i));
                }
                moveStoryboard.Stop();
                moveStoryboard.Remove();
                moveStoryboard = null;
            }
            nextFifoPanel = null;
            pageTimerAttivo = false;
            SetBlockUpdateTemp(false, false /* restore dei testi mancanti*/, false /* resta invisibile */);
            pageTimer.Change(Timeout.Infinite, Timeout.Infinite);
            pageShow.Stop();
            pageRunning = false;
            nextOneTimer.Change(Timeout.Infinite, Timeout.Infinite);
            nextFifo.Stop();
        }

        /// <summary>
        /// Overridable stop; here it clears every row.
        /// </summary>
        public virtual void StopTimers()
        {
            ClearAllPanels();
        }

        /// <summary>
        /// Takes one step toward itemCount: it adds a row when too few are placed, removes one when
        /// too many are, and otherwise only refreshes row text. Without a delay, each added or
        /// removed row leads back here, so the list keeps stepping until the counts match or a row
        /// does not fit. With TimeInsertControl set, the step waits for the MMTimer countdown; 200
        /// ms becomes 20 Ticks. Nothing happens during a temporary block.
        /// </summary>
        internal void ChangeItemCount(bool noDelay)
        {
            if (disposed)
            {
                return;
            }

            if (_isBlockUpdateTemp)
            {
                return;
            }

            if (currentItemCount < itemCount)
            {
                if (noDelay || TimeInsertControl.TotalMilliseconds == 0)
                {
                    AddNewControl();
                }
                else
                {
                    timerInsertControl = (int)TimeInsertControl.TotalMilliseconds / 10;
                }
            }
            else if (currentItemCount > itemCount)
            {
                if (noDelay || TimeInsertControl.TotalMilliseconds == 0)
                {
                    RemoveControl();

                    ResetTextPanel(); // corregge eventuali disallineamenti di text
                }
                else
                {
                    timerRemoveControl = (int)TimeInsertControl.TotalMilliseconds / 10;
                }
            }
            else
            {
                ResetTextPanel(); // corregge eventuali disallineamenti di text
            }
        }

        /// <summary>
        /// Appends a row at position currentItemCount with the default text, on the UI thread and
        /// only while the control is shown.
        /// </summary>
        internal void AddNewControl()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                {
                    if (disposed)
                    {
                        return;
                    }

                    if (_visibilityState != PriroNex.BaseClass.SVUserControl.VisibilityState.Showed)
                    {
                        return;
                    }
                    SetAddNewControl(currentItemCount, true, TimeSpan.Zero, GetTime());
                }), new object[] { });
            }
            else
            {
                SetAddNewControl(currentItemCount, true, TimeSpan.Zero, GetTime());
            }
        }

        /// <summary>
        /// Adds a row and, in LeftScrolling, refreshes the scrolling animation; after a successful
        /// addition it continues with ChangeItemCount. addingContinuos is true only when the new
        /// row was not shown, and then the next step skips the insertion delay.
        /// </summary>
        private void SetAddNewControl(int position, bool setDefaultText, TimeSpan delayTimeToShow, TimeSpan showTime)
        {
            bool addingContinuos = false;
            bool insert = SetAddNewControlInternal(position, setDefaultText, delayTimeToShow, showTime, false, ref addingContinuos);
            if (ListDisplayMode == ListDisplayModeEnum.LeftScrolling)
            {
                UpdateHorizontalAnimationDetails();
            }
            if (insert)
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                    {
                        if (disposed)
                        {
                            return;
                        }

                        if (_visibilityState != PriroNex.BaseClass.SVUserControl.VisibilityState.Showed)
                        {
                            return;
                        }
                        ChangeItemCount(addingContinuos);
                    }), DispatcherPriority.Render, new object[] { });
                }
                else
                {
                    ChangeItemCount(addingContinuos);
                }
            }
        }

        /// <summary>
        /// Places the row at index currentItemCount at the given position. A child already at that
        /// index that is not disposed is reused, placed again and shown. Otherwise a new row is
        /// made from a template, checked against the available space by template size and then by
        /// real size, configured and inserted. Afterwards the numbers are refreshed on every row, a
        /// blocked list also blocks the new row, and the control size and time of addition are
        /// recorded. Returns false when no row could be placed.
        /// </summary>
        bool SetAddNewControlInternal(int position, bool setDefaultText, TimeSpan delayTimeToShow, TimeSpan showTime, bool forceHide, ref bool addingContinuos)
        {
            bool ret = true;
            SVPanel currentSVUserControl;
            bool showOnScreen = true;

            addingContinuos = false;

            // No row is added while a FIFO slide is in progress.
            if (rankPanel == null || inMoovingControls)
            {
                return false;
            }

            if (currentItemCount < RankPanel.Count && !((SVUserControl)RankPanel[currentItemCount]).IsDisposed)
            {
                currentSVUserControl = (SVPanel)RankPanel.VirtualChildren[currentItemCount];
                currentSVUserControl.SetDelayTimeToShow(delayTimeToShow);
                ret = AddPanel(currentSVUserControl, position, false, ref forceHide);
                if (ret)
                {
                    if (!forceHide && showOnScreen)
                    {
                        // A reused row is shown unless this is an SVRequestList whose row has no
                        // number or is all empty. The exact type is compared here, so a class
                        // derived from SVRequestList shows reused rows without that test.
                        if (!(this.GetType() == typeof(SVRequestList)) || currentSVUserControl.Number != 0 && !currentSVUserControl.CheckIfAllEmpty())
                        {
                            currentSVUserControl.SetShowListControl(TimeSpan.Zero, showTime);
                        }
                    }
                }
                currentSVUserControl.SetRowRank(position + 1 + (fromRow - 1), setDefaultText);
            }
            else
            {
                ControlTemplate ct;
                Size sizeXamlTemplateTmp;

                // Template choice: the first-row template only for the very first row when FromRow
                // is 1 or less; the alternate template for odd rows counted within the page; the
                // default template otherwise. With 5 rows per page, index 6 gives 6 % 5 = 1 and
                // uses the alternate template.
                if (currentItemCount == 0 && xamlTemplateFirst != null && fromRow <= 1)
                {
                    ct = xamlTemplateFirst;
                    sizeXamlTemplateTmp = sizeXamlTemplateFirst;
                }
                else if (xamlTemplateAlternate != null && (pageCount == 0 ? currentItemCount : currentItemCount % pageCount) % 2 == 1)
                {
                    ct = xamlTemplateAlternate;
                    sizeXamlTemplateTmp = sizeXamlTemplateAlternate;
                }
                else
                {
                    ct = xamlTemplate;
                    sizeXamlTemplateTmp = sizeXamlTemplate;
                }

                // Without the default template no row is created at all, even when the first-row
                // or alternate template is loaded.
                if (xamlTemplate == null)
                {
                    return false;
                }

                // Size check using the measured template size; SVRequestList skips it.
                if (!((this is SVRequestList) || CheckIfAddPanel(sizeXamlTemplateTmp)))
                {
                    return false;
                }

                SVUserControl svuc =
                ct.LoadContent() as SVUserControl;
                if (!(svuc is SVPanel))
                {
                    return false;
                }
                currentSVUserControl = svuc as SVPanel;
                if (currentSVUserControl != null)
                {
                    currentSVUserControl.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, MarginElement, MarginElement));
                    currentSVUserControl.ResetXResize(XResizePercent / 100);
                    currentSVUserControl.ResetYResize(YResizePercent / 100);
                    // Second check, using the row's real size. On failure the row is discarded and
                    // paging is checked again, since pageCount may have changed.
                    if (!((this is SVRequestList) || CheckIfAddPanel(currentSVUserControl)))
                    {
                        currentSVUserControl.Dispose();
                        utility.Content = null;
                        CheckPageRunning(PageRate, ListDisplayMode);
                        return false;
                    }
                    currentSVUserControl.ClipToBounds = true;
                    currentSVUserControl.SetFilePath(FilePath);
                    currentSVUserControl.ResetControlName(Reference, RankPanel.Count, true);
                    SetAllDBSource(currentSVUserControl);
                    ret = AddPanel(currentSVUserControl, position, true, ref forceHide);
                    if (ret)
                    {
                        // A new row that AddPanel left Hidden is collapsed until AddToList decides
                        // whether to show it.
                        if (currentSVUserControl.Visibility == Visibility.Hidden)
                        {
                            currentSVUserControl.Visibility = Visibility.Collapsed;
                        }
                        if (this is SVRequestList)
                        {
                            showOnScreen = false;
                        }
                        // The rank is position + FromRow. AddToList receives the same rank and
                        // shows the row unless forceHide is set or the list is an SVRequestList.
                        currentSVUserControl.SetRowRank(position + 1 + (fromRow - 1), false);
                        currentSVUserControl.SetDelayTimeToShow(delayTimeToShow);
                        currentSVUserControl.ResetControl(_containerVisual, false, _isPlayWindow, false);
                        currentSVUserControl.AddToList(fromRow > 1 ? position + fromRow : position + 1, forceHide ? false : showOnScreen, showTime);
                    }
                    else
                    {
                        currentSVUserControl.Dispose();
                        currentSVUserControl = null;
                    }
                }
                else
                {
                    ret = false;
                }
            }

            if (currentSVUserControl != null && !currentSVUserControl.IsDisposed)
            {
                panelHeight = PanelHeight(currentSVUserControl);

                // Numbers are applied again to every row, because an insertion shifts the indices.
                for (int i = 0; i < RankPanel.Count && i < numbers.Count; i++)
                {
                    if (IsChildrenAsPanelAt(i))
                    {
                        GetChildrenAt(i).SetNumber(numbers[i], manches[i]);
                    }
                }
                if (_isBlockUpdate)
                {
                    currentSVUserControl.SetText(testBeforeBlock);
                    currentSVUserControl.SetBlockUpdate(true);
                }
            }

            // Recorded for GetPageCount.
            totalHeight = base.Height;
            totalWidth = base.Width;

            // Tells SetAddNewControl whether the next step may skip the delay.
            addingContinuos = !showOnScreen;
            lastAddPanel = GetTimeMilliseconds();

            return ret;
        }

        /// <summary>
        /// Decides whether a row of this size still fits, updating pageCount on the way. Page
        /// accepts rows while the capacity is non-zero. Wrap refuses once the grid is full: a 300
        /// by 400 control with rows of 100 by 200 holds 3 × 2 = 6. PageAutoSize accepts only rows
        /// of the current page, using _maxItemCount. Stack always accepts the first row, and
        /// another only while (n + 1) times the height fits: at height 500 with rows of 120, rows 0
        /// to 3 fit, but a fifth would need 600.
        /// </summary>
        bool CheckIfAddPanel(SVPanel panel)
        {
            switch (ListDisplayMode)
            {
                case ListDisplayModeEnum.Page:
                    panelHeight = PanelHeight((SVPanel)panel);
                    panelWidth = PanelWidth((SVPanel)panel);
                    if (insertDirection == ListInsertDirectionType.DirectionTopBottom || insertDirection == ListInsertDirectionType.DirectionBottomTop)
                    {
                        if (panelHeight != 0)
                        {
                            pageCount = (int)(base.Height / panelHeight);
                        }
                    }
                    else if (insertDirection == ListInsertDirectionType.DirectionLeftRight || insertDirection == ListInsertDirectionType.DirectionRightLeft)
                    {
                        if (panelWidth != 0)
                        {
                            pageCount = (int)(base.Width / panelWidth);
                        }
                    }

                    if (pageCount != 0)
                    {
                        return true;
                    }
                    return false;
                case ListDisplayModeEnum.Wrap:
                    panelHeight = PanelHeight((SVPanel)panel);
                    panelWidth = PanelWidth((SVPanel)panel);
                    if (panelHeight != 0 && panelWidth != 0)
                    {
                        int rowCount = (int)(base.Height / panelHeight);
                        int colCount = (int)(base.Width / panelWidth);
                        if (rowCount == 0)
                        {
                            rowCount = 1;
                        }
                        if (colCount == 0)
                        {
                            colCount = 1;
                        }
                        pageCount = rowCount * colCount;
                        if (currentItemCount >= (rowCount * colCount))
                        {
                            return false;
                        }
                    }
                    return true;
                case ListDisplayModeEnum.PageAutoSize:
                    if (_maxItemCount == 0 || currentItemCount / _maxItemCount == pageIndex)
                    {
                        return true;
                    }
                    return false;
                case ListDisplayModeEnum.Stack:
                    panelHeight = PanelHeight((SVPanel)panel);
                    if (panelHeight == 0)
                    {
                        return false;
                    }
                    pageCount = (int)(base.Height / panelHeight);
                    if (currentItemCount == 0 || !(PanelHeight(panel) * (currentItemCount + 1) > base.Height))
                    {
                        return true;
                    }
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Same decision made before the row exists, using the template's measured size plus
        /// MarginElement in place of PanelHeight and PanelWidth.
        /// </summary>
        bool CheckIfAddPanel(Size panelSize)
        {
            switch (ListDisplayMode)
            {
                case ListDisplayModeEnum.Page:
                    panelHeight = panelSize.Height + MarginElement;
                    panelWidth = panelSize.Width + MarginElement;
                    if (insertDirection == ListInsertDirectionType.DirectionTopBottom || insertDirection == ListInsertDirectionType.DirectionBottomTop)
                    {
                        if (panelHeight != 0)
                        {
                            pageCount = (int)(base.Height / panelHeight);
                        }
                    }
                    else if (insertDirection == ListInsertDirectionType.DirectionLeftRight || insertDirection == ListInsertDirectionType.DirectionRightLeft)
                    {
                        if (panelWidth != 0)
                        {
                            pageCount = (int)(base.Width / panelWidth);
                        }
                    }

                    if (pageCount != 0)
                    {
                        return true;
                    }
                    return false;
                case ListDisplayModeEnum.Wrap:
                    panelHeight = panelSize.Height + MarginElement;
                    panelWidth = panelSize.Width + MarginElement;
                    if (panelHeight != 0 && panelWidth != 0)
                    {
                        int rowCount = (int)(base.Height / panelHeight);
                        int colCount = (int)(base.Width / panelWidth);
                        if (rowCount == 0)
                        {
                            rowCount = 1;
                        }
                        if (colCount == 0)
                        {
                            colCount = 1;
                        }
                        pageCount = rowCount * colCount;
                        if (currentItemCount >= (rowCount * colCount))
                        {
                            return false;
                        }
                    }
                    return true;
                case ListDisplayModeEnum.PageAutoSize:
                    if (_maxItemCount == 0 || currentItemCount / _maxItemCount == pageIndex)
                    {
                        return true;
                    }
                    return false;
                case ListDisplayModeEnum.Stack:
                    panelHeight = panelSize.Height + MarginElement;
                    if (panelHeight == 0)
                    {
                        return false;
                    }
                    pageCount = (int)(base.Height / panelHeight);
                    if (currentItemCount == 0 || !(panelHeight * (currentItemCount + 1) > base.Height))
                    {
                        return true;
                    }
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Positions a row for the current mode, inserts it into the panel when insertElement is
        /// true (a new row rather than a reused one), and increments currentItemCount once the row
        /// is placed. Returns false when the row does not fit. The row starts Hidden, and forceHide
        /// is set for rows that must stay hidden, such as rows off the current page or rows waiting
        /// for a FIFO slide.
        /// </summary>
        bool AddPanel(SVPanel panel, int position, bool insertElement, ref bool forceHide)
        {
            panel.Visibility = Visibility.Hidden;
            if (rankPanel == null)
            {
                return false;
            }

            int rowCount;
            int colCount;
            double top, left;

            switch (ListDisplayMode)
            {
                // The slot in the page is position modulo pageCount, mirrored for bottom-to-top.
                // With 4 rows per page, position 6 sits in slot 2: at top 2h, or at h when
                // mirrored.
                case ListDisplayModeEnum.Page:
                    panelHeight = PanelHeight((SVPanel)panel);
                    panelWidth = PanelWidth((SVPanel)panel);
                    if (insertDirection == ListInsertDirectionType.DirectionTopBottom || insertDirection == ListInsertDirectionType.DirectionBottomTop)
                    {
                        if (panelHeight != 0)
                        {
                            pageCount = (int)(base.Height / panelHeight);
                            SetButtonPageText();
                            if (pageCount == 0)
                            {
                                return false;
                            }

                            if (insertDirection == ListInsertDirectionType.DirectionBottomTop)
                            {
                                top = panelHeight * (pageCount - position % pageCount - 1);
                            }
                            else
                            {
                                top = panelHeight * (position % pageCount);
                            }

                            panel.SetValue(Canvas.LeftProperty, (double)0);
                            panel.SetValue(Canvas.TopProperty, (double)top);
                            if (imageBackground != null)
                            {
                                panel.SetBackgroundListImage(imageBackground, (int)top);
                            }
                        }
                    }
                    else if (insertDirection == ListInsertDirectionType.DirectionLeftRight || insertDirection == ListInsertDirectionType.DirectionRightLeft)
                    {
                        if (panelWidth != 0)
                        {
                            pageCount = (int)(base.Width / panelWidth);
                            SetButtonPageText();
                            if (pageCount == 0)
                            {
                                return false;
                            }

                            if (insertDirection == ListInsertDirectionType.DirectionRightLeft)
                            {
                                left = panelWidth * (pageCount - position % pageCount - 1);
                            }
                            else
                            {
                                left = panelWidth * (position % pageCount);
                            }
                            panel.SetValue(Canvas.LeftProperty, (double)left);
                            panel.SetValue(Canvas.TopProperty, (double)0);
                        }
                    }
                    // Rows that belong to another page are inserted collapsed.
                    if (currentItemCount / pageCount != pageIndex)
                    {
                        panel.Visibility = Visibility.Collapsed;
                        forceHide = true;
                    }
                    if (insertElement)
                    {
                        RankPanel.InsertElement(position, panel);
                    }
                    currentItemCount++;

                    // More rows may now overflow the page, so automatic paging is checked again.
                    CheckPageRunning(this.PageRate, this.ListDisplayMode);
                    break;

                case ListDisplayModeEnum.PageAutoSize:
                    SetButtonPageText();
                    // Uses maxItemsForPage as the number of rows per page; 0 keeps every row on
                    // the current page.
                    if (maxItemsForPage != 0 && currentItemCount / maxItemsForPage != pageIndex)
                    {
                        panel.Visibility = Visibility.Collapsed;
                        forceHide = true;
                    }
                    if (insertElement)
                    {
                        RankPanel.InsertElement(position, panel);
                    }
                    currentItemCount++;

                    CheckPageRunning(this.PageRate, this.ListDisplayMode);
                    break;

                case ListDisplayModeEnum.Stack:
                    rankPanel.Width = Double.NaN;
                    rankPanel.Height = Double.NaN;
                    panelHeight = PanelHeight((SVPanel)panel);
                    if (panelHeight == 0)
                    {
                        return false;
                    }
                    pageCount = (int)(base.Height / panelHeight);
                    // The first row is always placed; later rows are placed only while their
                    // bottom fits within the control height.
                    if (position == 0 || !(PanelHeight(panel) * (position + 1) > base.Height))
                    {
                        panel.SetValue(Canvas.LeftProperty, (double)0);
                        panel.SetValue(Canvas.TopProperty, (double)PanelHeight(panel) * position);
                        if (imageBackground != null)
                        {
                            panel.SetBackgroundListImage(imageBackground, (int)PanelHeight(panel) * position);
                        }
                        if (insertElement)
                        {
                            RankPanel.InsertElement(position, panel);
                        }
                        currentItemCount++;
                    }
                    else
                    {
                        return false;
                    }
                    break;

                case ListDisplayModeEnum.FIFOStack:
                    rankPanel.Width = Double.NaN;
                    rankPanel.Height = Double.NaN;
                    panelHeight = PanelHeight((SVPanel)panel);
                    if (panelHeight == 0)
                    {
                        return false;
                    }
                    // FIFO capacity is at least one row.
                    rowCount = (int)(base.Height / panelHeight);
                    if (rowCount == 0)
                    {
                        rowCount = 1;
                    }

                    pageCount = rowCount;
                    top = PanelHeight(panel) * (position - hiddedControl);
                    panel.SetValue(Canvas.LeftProperty, (double)0);
                    panel.SetValue(Canvas.TopProperty, (double)top);
                    // A row past the visible slots waits, collapsed, to be revealed by a slide.
                    // Its position can equal rowCount only before any row has scrolled out, and
                    // that first overflow waits for the rest of 5 s since the previous addition:
                    // if that addition was 1200 ms ago, it waits 3800 ms. Later overflows try to
                    // slide at once, and arm nextFifo when no slide could start.
                    if (position - hiddedControl >= (rowCount))
                    {
                        panel.Visibility = Visibility.Collapsed;
                        if (insertElement)
                        {
                            RankPanel.InsertElement(position, panel);
                        }
                        currentItemCount++;

                        if (position <= (rowCount))
                        {
                            long actualTimeMillis;
                            actualTimeMillis = GetTimeMilliseconds();

                            StartNextFifo(panel, actualTimeMillis - lastAddPanel < 5000 ? 5000 - (actualTimeMillis - lastAddPanel) : 0);
                        }
                        else if (!SetFifoStackPanel(TimeSpan.Zero))
                        {
                            StartNextFifo(panel);
                        }

                        forceHide = true;

                        return true;
                    }

                    if (insertElement)
                    {
                        RankPanel.InsertElement(position, panel);
                    }
                    currentItemCount++;
                    break;

                case ListDisplayModeEnum.Wrap:
                    rankPanel.Width = Double.NaN;
                    rankPanel.Height = Double.NaN;
                    panelHeight = PanelHeight((SVPanel)panel);
                    panelWidth = PanelWidth((SVPanel)panel);
                    if (panelHeight != 0 && panelWidth != 0)
                    {
                        rowCount = (int)(base.Height / panelHeight);
                        colCount = (int)(base.Width / panelWidth);
                        if (rowCount == 0)
                        {
                            rowCount = 1;
                        }
                        if (colCount == 0)
                        {
                            colCount = 1;
                        }

                        pageCount = rowCount * colCount;

                        if (position >= (rowCount * colCount))
                        {
                            return false;
                        }
                        panel.SetValue(Canvas.LeftProperty, (double)(PanelWidth(panel) * (position / rowCount)));
                        panel.SetValue(Canvas.TopProperty, (double)(PanelHeight(panel) * (position % rowCount)));
                        if (insertElement)
                        {
                            RankPanel.InsertElement(position, panel);
                        }
                        currentItemCount++;
                    }
                    break;

                case ListDisplayModeEnum.FIFOWrap:
                    rankPanel.Width = Double.NaN;
                    rankPanel.Height = Double.NaN;
                    panelHeight = PanelHeight((SVPanel)panel);
                    panelWidth = PanelWidth((SVPanel)panel);
                    if (panelHeight != 0 && panelWidth != 0)
                    {
                        rowCount = (int)(base.Height / panelHeight);
                        colCount = (int)(base.Width / panelWidth);
                        if (rowCount == 0)
                        {
                            rowCount = 1;
                        }
                        if (colCount == 0)
                        {
                            colCount = 1;
                        }
                        pageCount = rowCount * colCount;
                        // Grid slot counted from the first row not yet scrolled out, filled column
                        // by column.
                        left = PanelWidth(panel) * ((int)(position - hiddedControl) / (int)rowCount);
                        top = PanelHeight(panel) * ((int)(position - hiddedControl) % (int)rowCount);
                        panel.SetValue(Canvas.LeftProperty, (double)left);
                        panel.SetValue(Canvas.TopProperty, (double)top);

                        // Overflow is handled as in FIFOStack, with rows times columns as the
                        // capacity.
                        if (position - hiddedControl >= (rowCount * colCount))
                        {
                            panel.Visibility = Visibility.Collapsed;
                            if (insertElement)
                            {
                                RankPanel.InsertElement(position, panel);
                            }
                            currentItemCount++;

                            if (position <= (rowCount * colCount))
                            {
                                long actualTimeMillis;
                                actualTimeMillis = GetTimeMilliseconds();

                                StartNextFifo(panel, actualTimeMillis - lastAddPanel < 5000 ? 5000 - (actualTimeMillis - lastAddPanel) : 0);
                            }
                            else if (!SetFifoWrapPanel(TimeSpan.Zero))
                            {
                                StartNextFifo(panel);
                            }

                            forceHide = true;
                            return true;
                        }

                        if (insertElement)
                        {
                            RankPanel.InsertElement(position, panel);
                        }
                        currentItemCount++;
                    }
                    break;
                case ListDisplayModeEnum.LeftScrolling:
                    rankPanel.Width = Double.NaN;
                    rankPanel.Height = Double.NaN;

                    panelWidth = (double)PanelWidth((SVPanel)panel);
                    if (panelWidth != 0)
                    {
                        panel.SetValue(Canvas.TopProperty, (double)0);

                        // Rows are laid one after another: West places them to the right of 0,
                        // East to the left of 0. The step is PanelWidth plus MarginElement once
                        // more, so a Width of 200 and a margin of 10 give 220: West position 2
                        // sits at 440, East position 0 at -220.
                        switch (Direction)
                        {
                            case PriroNex.TickerDirection.East:
                                panel.SetValue(Canvas.LeftProperty, (-((double)panelWidth + MarginElement)) * (1 + position));
                                break;
                            case PriroNex.TickerDirection.West:
                                panel.SetValue(Canvas.LeftProperty, (panelWidth + MarginElement) * (double)position);
                                break;
                        }
                        if (insertElement)
                        {
                            RankPanel.InsertElement(position, panel);
                        }
                        currentItemCount++;
                    }
                    break;
                // The row is centred; only the first row starts visible, and the rotation timer
                // shows the others.
                case ListDisplayModeEnum.OneByOne:
                    panel.SetValue(Canvas.LeftProperty, (double)((base.Width - PanelWidth((SVPanel)panel)) / 2));
                    panel.SetValue(Canvas.TopProperty, (double)((base.Height - PanelHeight((SVPanel)panel)) / 2));
                    if (currentItemCount == 0)
                    {
                        panel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        panel.Visibility = Visibility.Collapsed;
                    }
                    if (insertElement)
                    {
                        RankPanel.InsertElement(position, panel);
                    }
                    currentItemCount++;

                    CheckNextOneRunning(this.PageRate, this.ListDisplayMode);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Removes the last placed row on the UI thread, only while the control is shown.
        /// </summary>
        void RemoveControl()
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                {
                    if (disposed)
                    {
                        return;
                    }

                    if (_visibilityState != PriroNex.BaseClass.SVUserControl.VisibilityState.Showed)
                    {
                        return;
                    }
                    SetRemoveControl();
                }), new object[] { });
            }
            else
            {
                SetRemoveControl();
            }
        }

        /// <summary>
        /// Hides the row at currentItemCount - 1 and clears its number. The row stays in the panel
        /// and is reused if the count grows again. Afterwards paging is checked again and
        /// ChangeItemCount continues toward the target. An index outside the panel does nothing.
        /// </summary>
        void SetRemoveControl()
        {
            int itemPosition = currentItemCount - 1;
            if (itemPosition < 0 || itemPosition >= RankPanel.Count)
            {
                return;
            }
            SVUserControl svucTmp = RankPanel.VirtualChildren[itemPosition] as SVUserControl;
            if (svucTmp is SVPanel)
            {
                (svucTmp as SVPanel).SetHideListControl(TimeSpan.Zero, GetTime(), true);
            }
            else
            {
                svucTmp.Hide(TimeSpan.Zero, GetTime(), true, true);
            }

            if (IsChildrenAsPanelAt(itemPosition))
            {
                GetChildrenAt(itemPosition).ResetNumber();
            }

            currentItemCount--;
            CheckPageRunning(this.PageRate, this.ListDisplayMode);
            ChangeItemCount(false);
        }

        /// <summary>
        /// Empties the Text of the shared DataElabItem stored under SourceReference, except for
        /// SVDBList and SVDBRequestList; posted at Render priority.
        /// </summary>
        void ClearString()
        {
            Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
            {
                if (disposed)
                {
                    return;
                }

                if (!(this is SVDBList) && !(this is SVDBRequestList))
                {
                    ((DataElabItem)App.ResourceData[SourceReference]).Text = string.Empty;
                }
            }), DispatcherPriority.Render, new object[] { });
        }

        /// <summary>
        /// Asks the shared DataElabItem under SourceReference to recover its value, posted at
        /// Render priority.
        /// </summary>
        internal void RecoveryString()
        {
            Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
            {
                if (disposed)
                {
                    return;
                }
                ((DataElabItem)App.ResourceData[SourceReference]).RecoveryValue();
            }), DispatcherPriority.Render, new object[] { });
        }

        /// <summary>
        /// Clear button handler: clears the rows, empties the source text and resets dataElabItem.
        /// </summary>
        public void ResetItemCount(object sender, EventArgs e)
        {
            ResetItemCount();
            ClearString();
            if (dataElabItem != null)
            {
                dataElabItem.ResetValue();
            }
        }

        /// <summary>
        /// Posts ClearAllPanels. The Clear command uses only this method, so the source text is
        /// left unchanged.
        /// </summary>
        void ResetItemCount()
        {
            Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
            {
                if (disposed)
                {
                    return;
                }

                ClearAllPanels();
            }), DispatcherPriority.Render, new object[] { });
        }

        /// <summary>
        /// Returns the list to empty. It stops scrolling, the page timers and the OneByOne timer;
        /// hides the placed rows from last to first while clearing their numbers; resets every
        /// counter and the FIFO state; detaches the move storyboard; and empties the helper lists.
        /// The rows stay in the panel for reuse, and steps that could fail during shutdown are
        /// skipped while App.Closing is set.
        /// </summary>
        public void ClearAllPanels()
        {
            if (disposed)
            {
                return;
            }

            StopScrolling();

            StopPageRunning();
            pageTimer.Change(Timeout.Infinite, Timeout.Infinite);
            pageShow.Stop();
            pageRunning = false;

            nextOneTimer.Change(Timeout.Infinite, Timeout.Infinite);
            nextOneRunning = false;

            // Stops early if the count points past the end of the panel.
            while (currentItemCount != 0)
            {
                int itemPosition = currentItemCount - 1;
                if (itemPosition < 0 || itemPosition >= RankPanel.Count)
                {
                    break;
                }
                SVUserControl svucTmp = RankPanel.VirtualChildren[itemPosition] as SVUserControl;
                if (svucTmp is SVPanel)
                {
                    (svucTmp as SVPanel).SetHideListControl(TimeSpan.Zero, GetTime(), true);
                }
                else
                {
                    svucTmp.Hide(TimeSpan.Zero, GetTime(), true, true);
                }
                if (IsChildrenAsPanelAt(itemPosition))
                {
                    GetChildrenAt(itemPosition).ResetNumber();
                }
                currentItemCount--;
            }

            // Counters are forced to zero even if the loop stopped early.
            currentItemCount = 0;
            itemCount = 0;
            nextOneIndex = 0;
            pageIndex = 0;
            hiddedControl = 0;
            nextFifoPanel = null;
            inMoovingControls = false;
            rowToAddStackPanelInTransaction = -1;

            if (moveStoryboard != null)
            {
                moveStoryboard.Completed -= new EventHandler(StoryboardDown_Completed);
                moveStoryboard.Completed -= new EventHandler(StoryboardInsertFifoStackPanel_Completed);

                moveStoryboard.FillBehavior = FillBehavior.Stop;
                for (int i = 0; i < RankPanel.Count; i++)
                {
                    moveStoryboard.Remove(GetChildrenAt(i));
                }
                moveStoryboard.Stop();
                moveStoryboard.Remove();
                moveStoryboard = null;
            }

            if (!App.Closing)// evita errori di dipose in chiusura
            {
                Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                {
                    if (disposed)
                    {
                        return;
                    }

                    pageTimerAttivo = false;
                    SetBlockUpdateTemp(false, true /* restore dei testi mancanti*/, false /* resta invisibile */);
                }), DispatcherPriority.Render, new object[] { });
            }
            upperTickerStoryboard.Children.Clear();
            if (!App.Closing)// evita errori di dipose in chiusura            
            {
                listRowToAdd.Clear();
            }
            oldStrings.Clear();
            oldString = string.Empty;
            // Also cleared directly here, so later steps do not wait for the posted call.
            _isBlockUpdateTemp = false;
        }

        /// <summary>
        /// Row height plus MarginElement, the vertical step of every layout. A null row gives 0,
        /// which callers treat as no room.
        /// </summary>
        double PanelHeight(SVPanel panel)
        {
            if (panel == null)
            {
                return 0;
            }

            return panel.Height + MarginElement;
        }

        /// <summary>
        /// Row width plus MarginElement, the horizontal step of every layout.
        /// </summary>
        public double PanelWidth(SVPanel panel)
        {
            if (panel == null)
            {
                return 0;
            }

            return panel.Width + MarginElement;
        }

        /// <summary>
        /// Runs on every MMTimer Tick and returns at once when no insertion is counting down. At
        /// zero the countdown is cleared before the addition is posted, so a later ChangeItemCount
        /// can start a new countdown.
        /// </summary>
        void mmTimerInsertControl_Tick(object sender, EventArgs e)
        {
            if (!timerInsertControl.HasValue)
            {
                return;
            }
            timerInsertControl--;
            if (timerInsertControl == 0)
            {
                timerInsertControl = null;
                Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                {
                    if (disposed)
                    {
                        return;
                    }

                    if (_visibilityState != PriroNex.BaseClass.SVUserControl.VisibilityState.Showed)
                    {
                        return;
                    }
                    AddNewControl();
                }), DispatcherPriority.Render, new object[] { });
            }
        }

        /// <summary>
        /// Same countdown logic, used for removals.
        /// </summary>
        void mmTimerRemoveControl_Tick(object sender, EventArgs e)
        {
            if (!timerRemoveControl.HasValue)
            {
                return;
            }
            timerRemoveControl--;
            if (timerRemoveControl == 0)
            {
                timerRemoveControl = null;
                Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                {
                    if (disposed)
                    {
                        return;
                    }

                    if (_visibilityState != PriroNex.BaseClass.SVUserControl.VisibilityState.Showed)
                    {
                        return;
                    }
                    RemoveControl();
                }), DispatcherPriority.Render, new object[] { });
            }
        }

        /// <summary>
        /// Arms nextFifo only when it is idle, so a wait already running is neither shortened nor
        /// extended. A non-zero defaultTime is used as given; otherwise the interval is the panel's
        /// MaxTimeToHide, or 1000 ms when that is zero or there is no panel.
        /// </summary>
        void StartNextFifo(SVPanel panel, double defaultTime = 0)
        {
            if (disposed)
            {
                return;
            }

            if (!nextFifo.Enabled)
            {
                if (defaultTime == 0)
                {
                    if (panel != null)
                    {
                        if (panel.MaxTimeToHide.TotalMilliseconds == 0)
                        {
                            nextFifo.Interval = 1000;
                        }
                        else
                        {
                            nextFifo.Interval = panel.MaxTimeToHide.TotalMilliseconds;
                        }
                    }
                    else
                    {
                        nextFifo.Interval = 1000;
                    }
                }
                else
                {
                    nextFifo.Interval = defaultTime;
                }
                nextFifo.Enabled = true;
            }
        }

        /// <summary>
        /// Stops the timer, so each arming fires once, and continues on the UI thread. While a
        /// slide is pending, the wait starts again. Otherwise it tries a slide, and when none can
        /// start and rows are still missing, it adds the next row.
        /// </summary>
        void nextFifo_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            nextFifo.Stop();
            Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
            {
                if (disposed)
                {
                    return;
                }

                if (_visibilityState != PriroNex.BaseClass.SVUserControl.VisibilityState.Showed)
                {
                    return;
                }

                if (ListDisplayMode == ListDisplayModeEnum.FIFOStack)
                {
                    if (nextFifoPanel != null)
                    {
                        nextFifo.Start();
                    }
                    else if (currentItemCount <= itemCount)
                    {
                        if (!SetFifoStackPanel(TimeSpan.Zero))
                        {
                            if (currentItemCount < itemCount)
                            {
                                SetAddNewControl(currentItemCount, true, TimeSpan.Zero, GetTime());
                            }
                        }
                    }
                }
                else if (ListDisplayMode == ListDisplayModeEnum.FIFOWrap)
                {
                    if (nextFifoPanel != null)
                    {
                        nextFifo.Start();
                    }
                    else if (currentItemCount <= itemCount)
                    {
                        if (!SetFifoWrapPanel(TimeSpan.Zero))
                        {
                            if (currentItemCount < itemCount)
                            {
                                SetAddNewControl(currentItemCount, true, TimeSpan.Zero, GetTime());
                            }
                        }
                    }
                }
            }), DispatcherPriority.Render, new object[] { });
        }

        /// <summary>
        /// Snaps FIFO rows to their resting layout and drops the previous move storyboard, so
        /// animated values stop overriding those positions. The anchor is the first Visible row, or
        /// the second one when FirstVisible keeps the first pinned. The anchor goes to top 0, or
        /// one anchor height lower when FirstVisible is set; the shown rows after it stack below,
        /// and in FIFOWrap a row that would reach the control height starts a new column. With
        /// FirstVisible and rows of 50, the tops are 50, 100, 150.
        /// </summary>
        void ResetFifoStackPanelPosition()
        {
            int i = 1;
            double top = 0;
            double left = 0;
            SVPanel prevPanel = null;
            SVPanel currentPanel = null;
            int countFirst = 0;
            int countFirst2 = 0;

            i = 0;
            for (; i < currentItemCount && i < RankPanel.Count; i++)
            {
                if (IsChildrenAsPanelAt(i))
                {
                    currentPanel = GetChildrenAt(i);
                    if (currentPanel.Visibility == Visibility.Visible)
                    {
                        if ((!FirstVisible && countFirst == 0) || (FirstVisible && countFirst == 1))
                        {
                            prevPanel = GetChildrenAt(i);
                            countFirst2 = i + 1;
                            break;
                        }
                        else
                        {
                            countFirst++;
                        }
                    }
                }
            }

            i = countFirst2;

            if (prevPanel == null)
            {
                return;
            }
            if (FirstVisible)
            {
                top = PanelHeight(prevPanel);
            }

            prevPanel.SetValue(Canvas.LeftProperty, (double)0);
            prevPanel.SetValue(Canvas.TopProperty, (double)top);
            top += PanelHeight(prevPanel);

            for (; i < currentItemCount && i < RankPanel.Count; i++)
            {
                if (IsChildrenAsPanelAt(i))
                {
                    currentPanel = GetChildrenAt(i);
                    if (currentPanel.IsShowed)
                    {
                        if (ListDisplayMode == ListDisplayModeEnum.FIFOWrap && top + PanelHeight(currentPanel) >= base.Height)
                        {
                            top = 0;
                            left += PanelWidth(currentPanel);
                        }

                        currentPanel.SetValue(Canvas.LeftProperty, (double)left);
                        currentPanel.SetValue(Canvas.TopProperty, (double)top);
                    }
                    else
                    {
                        // all'arrivo del primo controllo non visibile si smette di riposizionare
                        currentPanel.SetValue(Canvas.LeftProperty, (double)left);
                        currentPanel.SetValue(Canvas.TopProperty, (double)top);
                        break;
                    }
                    top += PanelHeight(currentPanel);
                }
            }

            if (moveStoryboard != null)
            {
                moveStoryboard.Completed -= new EventHandler(StoryboardDown_Completed);
                moveStoryboard.Completed -= new EventHandler(StoryboardInsertFifoStackPanel_Completed);

                moveStoryboard.FillBehavior = FillBehavior.Stop;
                for (i = 0; i < RankPanel.Count; i++)
                {
                    moveStoryboard.Remove(GetChildrenAt(i));
                }
                moveStoryboard.Stop();
                moveStoryboard.Remove();
                moveStoryboard = null;
            }
        }

        /// <summary>
        /// Starts one FIFOStack shift and reports whether a shift is pending. It finds the anchor
        /// as ResetFifoStackPanelPosition does and needs a hidden row after it. hiddedControl then
        /// grows by one, the anchor is hidden, and each shown row after it slides up one row height
        /// with a steep ease-in, once the anchor's hide time plus timeToAdd has passed. The first
        /// row not shown becomes nextFifoPanel in the last slot. Returns true at once if a shift is
        /// already pending.
        /// </summary>
        bool SetFifoStackPanel(TimeSpan timeToAdd)
        {
            int i = 1;
            double top = 0;
            SVPanel prevPanel = null;
            SVPanel currentPanel = null;

            int countFirst = 0;
            int countFirst2 = 0;

            if (nextFifoPanel != null)
            {
                return true;
            }
            i = 0;
            for (; i < currentItemCount && i < RankPanel.Count; i++)
            {
                if (IsChildrenAsPanelAt(i))
                {
                    currentPanel = GetChildrenAt(i);
                    if (currentPanel.Visibility == Visibility.Visible)
                    {
                        if ((!FirstVisible && countFirst == 0) || (FirstVisible && countFirst == 1))
                        {
                            prevPanel = GetChildrenAt(i);
                            countFirst2 = i + 1;
                            break;
                        }
                        else
                        {
                            countFirst++;
                        }
                    }
                }
            }

            bool foundHidden = false;
            i = countFirst2;
            for (; i < currentItemCount && i < RankPanel.Count; i++)
            {
                if (IsChildrenAsPanelAt(i))
                {
                    currentPanel = GetChildrenAt(i);
                    if (currentPanel.IsHidden)
                    {
                        foundHidden = true;
                        break;
                    }
                }
            }

            if (foundHidden && prevPanel != null && !inMoovingControls)
            {
                hiddedControl++;
                inMoovingControls = true;
                countFirst = 0;
                i = countFirst2;

                if (FirstVisible)
                {
                    top = PanelHeight(prevPanel);
                }

                prevPanel.SetValue(Canvas.LeftProperty, (double)0);
                prevPanel.SetValue(Canvas.TopProperty, (double)top);
                top += PanelHeight(prevPanel);

                Storyboard sbMove = new Storyboard();
                for (; i < currentItemCount && i < RankPanel.Count; i++)
                {
                    if (IsChildrenAsPanelAt(i))
                    {
                        countFirst++;
                        currentPanel = GetChildrenAt(i);
                        if (currentPanel.IsShowed)
                        {
                            PowerEase pow = new PowerEase();
                            pow.EasingMode = EasingMode.EaseIn;
                            pow.Power = 5;

                            currentPanel.SetValue(Canvas.LeftProperty, (double)0);
                            currentPanel.SetValue(Canvas.TopProperty, (double)top);
                            DoubleAnimation moveFifoStackPanel = new DoubleAnimation();
                            moveFifoStackPanel.Name = SVUserControl.GetNewSVUserControlName();
                            moveFifoStackPanel.BeginTime = timeToAdd + prevPanel.MaxTimeToHide;
                            moveFifoStackPanel.Duration = TimeSpan.FromMilliseconds(MoveAnimationDuration);
                            moveFifoStackPanel.From = top;
                            moveFifoStackPanel.To = top - PanelHeight(currentPanel);
                            moveFifoStackPanel.EasingFunction = pow;
                            top += PanelHeight(currentPanel);

                            Storyboard.SetTargetProperty(moveFifoStackPanel, new PropertyPath(Canvas.TopProperty));
                            Storyboard.SetTarget(moveFifoStackPanel, currentPanel);
                            sbMove.Children.Add(moveFifoStackPanel);
                        }
                        else
                        {
                            // Only the first row that is not shown is taken, and the loop stops
                            // there.
                            if (nextFifoPanel == null)
                            {
                                currentPanel.SetValue(Canvas.TopProperty, top - PanelHeight(prevPanel));
                                currentPanel.SetValue(Canvas.LeftProperty, (double)0);
                                nextFifoPanel = currentPanel;
                            }
                            break;
                        }
                    }
                }

                // Called before the new storyboard is stored, so it removes only the previous one.
                ResetFifoStackPanelPosition();

                prevPanel.SetHideListControl(timeToAdd, GetTime(), false);

                moveStoryboard = sbMove;
                moveStoryboard.Completed += new EventHandler(StoryboardUp_Completed);
                moveStoryboard.Begin();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts a row at rank rowToAdd + 1 in FIFOStack and gives text to every row ranked after
        /// it. With removeCurrent and an existing row of that rank, that row is hidden, the method
        /// waits for its hide time, the text is applied, the row is shown again, and false is
        /// returned. Otherwise shown rows ranked after rowToAdd move down one height and take a
        /// rank one higher, after a hide delay when a row had to be hidden. Returns whether it had
        /// to wait for a hide.
        /// </summary>
        internal bool InsertFifoStackPanel(int rowToAdd, string text, bool removeCurrent)
        {
            SVPanel currentSVUserControl = null;
            DoubleAnimation moveFifoPanel = null;

            TimeSpan hideTimeSpan = TimeSpan.Zero;

            bool wait = false;

            TimeSpan currentTime = GetTime();

            double top = 0;

            int i;
            int j;
            SVPanel z;

            bool lockTaken;

            for (i = 0; i < currentItemCount && i < RankPanel.Count; i++)
            {
                if (IsChildrenAsPanelAt(i))
                {
                    currentSVUserControl = GetChildrenAt(i);
                    if (removeCurrent)
                    {
                        if (currentSVUserControl.RowRank == rowToAdd + 1)
                        {
                            currentSVUserControl.Hide(TimeSpan.Zero, GetTime(), true);
                            hideTimeSpan = currentSVUserControl.MaxTimeToHide;
                            wait = true;

                            GenericFunctions.Wait(hideTimeSpan.TotalMilliseconds);

                            for (j = 0; j < RankPanel.Count; j++)
                            {
                                if (IsChildrenAsPanelAt(j))
                                {
                                    z = GetChildrenAt(j);
                                    lockTaken = false;
                                    try
                                    {
                                        // Each row is locked while its text is set; with
                                        // lockTaken, Monitor.Exit runs only when the lock was
                                        // actually taken.
                                        System.Threading.Monitor.Enter(z, ref lockTaken);
                                        if (z.RowRank > rowToAdd)
                                        {
                                            z.SetText(text);
                                        }
                                    }
                                    finally
                                    {
                                        if (lockTaken)
                                        {
                                            System.Threading.Monitor.Exit(z);
                                        }
                                    }
                                }
                            }

                            currentSVUserControl.Show(TimeSpan.Zero, currentTime);

                            textStackPanelInTransaction = string.Empty;
                            rowToAddStackPanelInTransaction = -1;
                            return false;
                        }
                    }
                    else if (currentSVUserControl.RowRank > rowToAdd && (double)currentSVUserControl.GetValue(Canvas.TopProperty) + 2 * PanelHeight(currentSVUserControl) > base.Height)
                    {
                        // This row would pass the control height after moving down one row, so it
                        // is hidden instead and its hide time is recorded.
                        currentSVUserControl.Hide(TimeSpan.Zero, currentTime, true);
                        hideTimeSpan = currentSVUserControl.MaxTimeToHide;
                        wait = true;
                    }
                }
            }

            Storyboard sbMove = new Storyboard();
            for (int i2 = 0; i2 < currentItemCount && i2 < RankPanel.Count; i2++)
            {
                if (IsChildrenAsPanelAt(i2))
                {
                    currentSVUserControl = GetChildrenAt(i2);
                    if (currentSVUserControl.IsShowed)
                    {
                        if (currentSVUserControl.RowRank > rowToAdd)
                        {
                            currentSVUserControl.SetRowRank((int)(currentSVUserControl.RowRank + 1), false);
                            // The row is animated only if it still fits after moving down, that is
                            // when top plus twice its height is within the control height.
                            if (top + 2 * PanelHeight(currentSVUserControl) <= base.Height)
                            {
                                currentSVUserControl.SetValue(Canvas.LeftProperty, (double)0);
                                currentSVUserControl.SetValue(Canvas.TopProperty, (double)top);

                                moveFifoPanel = new DoubleAnimation();
                                moveFifoPanel.Name = SVUserControl.GetNewSVUserControlName();
                                moveFifoPanel.BeginTime = wait ? currentSVUserControl.MaxTimeToHide : TimeSpan.Zero;
                                moveFifoPanel.Duration = TimeSpan.FromMilliseconds(InsertAnimationDuration);
                                moveFifoPanel.From = top;
                                moveFifoPanel.To = top + PanelHeight(currentSVUserControl);
                                PowerEase pow = new PowerEase();
                                pow.EasingMode = EasingMode.EaseIn;
                                pow.Power = 5;
                                moveFifoPanel.EasingFunction = pow;

                                Storyboard.SetTargetProperty(moveFifoPanel, new PropertyPath(Canvas.TopProperty));
                                Storyboard.SetTarget(moveFifoPanel, currentSVUserControl);
                                sbMove.Children.Add(moveFifoPanel);
                            }
                        }
                        top += PanelHeight(currentSVUserControl);
                    }
                }
            }

            ResetFifoStackPanelPosition();

            // When no row moves, the row is added at once at position rowToAdd - FromRow + 1. With
            // FromRow 1 and rowToAdd 3 that is position 3 with rank 4, matching rowToAdd + 1.
            if (sbMove.Children.Count == 0)
            {
                SetAddNewControl(rowToAdd - fromRow + 1, true, TimeSpan.Zero, GetTime());
                for (int i2 = 0; i2 < currentItemCount && i2 < RankPanel.Count; i2++)
                {
                    if (IsChildrenAsPanelAt(i2))
                    {
                        z = GetChildrenAt(i2);
                        lockTaken = false;
                        try
                        {
                            System.Threading.Monitor.Enter(z, ref lockTaken);
                            if (z.RowRank > rowToAdd)
                            {
                                z.SetText(text);
                            }
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                System.Threading.Monitor.Exit(z);
                            }
                        }
                    }
                }
            }
            else
            {
                // Otherwise the insertion completes when the storyboard finishes.
                textStackPanelInTransaction = text;
                rowToAddStackPanelInTransaction = rowToAdd;
                moveStoryboard = sbMove;
                moveStoryboard.Completed += new EventHandler(StoryboardInsertFifoStackPanel_Completed);
                moveStoryboard.Begin();
            }

            return wait;
        }

        /// <summary>
        /// FIFOWrap version of SetFifoStackPanel. The anchor is found among rows reporting
        /// IsShowed, and the rows slide up one slot in a grid filled column by column. A row at the
        /// top of a column moves to the bottom of the previous column, so both its Left and its Top
        /// are animated.
        /// </summary>
        bool SetFifoWrapPanel(TimeSpan timeToAdd)
        {
            int i = 1;
            double top = 0;
            double left = 0;
            SVPanel prevPanel = null;
            SVPanel currentPanel = null;

            int countFirst = 0;
            int countFirst2 = 0;
            if (nextFifoPanel != null)
            {
                return true;
            }
            i = 0;
            for (; i < currentItemCount && i < RankPanel.Count; i++)
            {
                if (IsChildrenAsPanelAt(i))
                {
                    currentPanel = GetChildrenAt(i);
                    if (currentPanel.IsShowed)
                    {
                        if ((!FirstVisible && countFirst == 0) || (FirstVisible && countFirst == 1))
                        {
                            prevPanel = GetChildrenAt(i);
                            countFirst2 = i + 1;
                            break;
                        }
                        else
                        {
                            countFirst++;
                        }
                    }
                }
            }

            bool foundHidden = false;
            i = countFirst2;
            for (; i < currentItemCount && i < RankPanel.Count; i++)
            {
                if (IsChildrenAsPanelAt(i))
                {
                    currentPanel = GetChildrenAt(i);
                    if (currentPanel.IsHidden)
                    {
                        foundHidden = true;
                        break;
                    }
                }
            }

            if (foundHidden && prevPanel != null && !inMoovingControls)
            {
                hiddedControl++;
                inMoovingControls = true;
                countFirst = 0;
                i = countFirst2;

                if (FirstVisible)
                {
                    top = PanelHeight(prevPanel);
                }

                prevPanel.SetValue(Canvas.LeftProperty, (double)0);
                prevPanel.SetValue(Canvas.TopProperty, (double)top);
                top += PanelHeight(prevPanel);

                Storyboard sbMove = new Storyboard();
                for (; i < currentItemCount && i < RankPanel.Count; i++)
                {
                    if (IsChildrenAsPanelAt(i))
                    {
                        countFirst++;
                        currentPanel = GetChildrenAt(i);
                        if (currentPanel.IsShowed)
                        {
                            PowerEase pow = new PowerEase();
                            pow.EasingMode = EasingMode.EaseIn;
                            pow.Power = 5;

                            // A row whose slot reaches the bottom of the column comes from the top
                            // of the next column, so it slides from top 0, one column to the
                            // right, into its new slot.
                            bool fromTopVisible = false;
                            if (top + PanelHeight(currentPanel) >= base.Height)
                            {
                                fromTopVisible = true;
                            }

                            currentPanel.SetValue(Canvas.LeftProperty, (double)left);
                            currentPanel.SetValue(Canvas.TopProperty, (double)top);

                            DoubleAnimation moveFifoWrapPanelTop = new DoubleAnimation();
                            moveFifoWrapPanelTop.Name = SVUserControl.GetNewSVUserControlName();
                            moveFifoWrapPanelTop.BeginTime = timeToAdd + prevPanel.MaxTimeToHide;
                            moveFifoWrapPanelTop.Duration = TimeSpan.FromMilliseconds(MoveAnimationDuration);
                            moveFifoWrapPanelTop.From = fromTopVisible ? 0 : top;
                            moveFifoWrapPanelTop.To = top - PanelHeight(currentPanel);
                            moveFifoWrapPanelTop.EasingFunction = pow;
                            Storyboard.SetTargetProperty(moveFifoWrapPanelTop, new PropertyPath(Canvas.TopProperty));
                            Storyboard.SetTarget(moveFifoWrapPanelTop, currentPanel);
                            sbMove.Children.Add(moveFifoWrapPanelTop);

                            DoubleAnimation moveFifoWrapPanelLeft = new DoubleAnimation();
                            moveFifoWrapPanelLeft.Name = SVUserControl.GetNewSVUserControlName();
                            moveFifoWrapPanelLeft.BeginTime = timeToAdd + prevPanel.MaxTimeToHide;
                            moveFifoWrapPanelLeft.Duration = TimeSpan.FromMilliseconds(MoveAnimationDuration);
                            moveFifoWrapPanelLeft.From = fromTopVisible ? left + PanelWidth(currentPanel) : left;
                            moveFifoWrapPanelLeft.To = left;
                            moveFifoWrapPanelLeft.EasingFunction = pow;
                            Storyboard.SetTargetProperty(moveFifoWrapPanelLeft, new PropertyPath(Canvas.LeftProperty));
                            Storyboard.SetTarget(moveFifoWrapPanelLeft, currentPanel);
                            sbMove.Children.Add(moveFifoWrapPanelLeft);

                            // The next row starts a new column one row height down, so its slide
                            // ends at top 0.
                            if (top + PanelHeight(currentPanel) >= base.Height)
                            {
                                top = PanelHeight(currentPanel);
                                left += PanelWidth(currentPanel);
                            }
                            else
                            {
                                top += PanelHeight(currentPanel);
                            }
                        }
                        else
                        {
                            if (nextFifoPanel == null)
                            {
                                currentPanel.SetValue(Canvas.TopProperty, top - PanelHeight(prevPanel));
                                currentPanel.SetValue(Canvas.LeftProperty, (double)left);
                                nextFifoPanel = currentPanel;
                            }
                            break;
                        }
                    }
                }

                ResetFifoStackPanelPosition();

                prevPanel.SetHideListControl(timeToAdd, GetTime(), false);

                moveStoryboard = sbMove;
                moveStoryboard.Completed += new EventHandler(StoryboardUp_Completed);
                moveStoryboard.Begin();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Detaches itself once the storyboard clock, passed as sender, has run to completion.
        /// </summary>
        void StoryboardDown_Completed(object sender, EventArgs e)
        {
            if (!(sender is ClockGroup))
            {
                return;
            }

            if ((sender as ClockGroup).CurrentProgress == 1)
            {
                moveStoryboard.Completed -= new EventHandler(StoryboardDown_Completed);
            }
        }

        /// <summary>
        /// Ends a FIFO shift once the clock completes: pending Background work runs, positions are
        /// snapped, the waiting row is shown and the moving flag is cleared. The next shift then
        /// starts at once if possible, or else the next missing row is added, so shifts chain until
        /// no hidden row remains. Without a waiting row, only the flag is cleared.
        /// </summary>
        void StoryboardUp_Completed(object sender, EventArgs e)
        {
            if (!(sender is ClockGroup))
            {
                return;
            }

            if ((sender as ClockGroup).CurrentProgress == 1)
            {
                moveStoryboard.Completed -= new EventHandler(StoryboardUp_Completed);
                GenericFunctions.DoEvents2(System.Windows.Threading.DispatcherPriority.Background);
                ResetFifoStackPanelPosition();
                if (nextFifoPanel != null)
                {
                    nextFifoPanel.SetShowListControl(TimeSpan.Zero, GetTime());
                    nextFifoPanel = null;
                    inMoovingControls = false;
                    if (ListDisplayMode == ListDisplayModeEnum.FIFOStack)
                    {
                        if (currentItemCount <= itemCount)
                        {
                            if (!SetFifoStackPanel(TimeSpan.Zero))
                            {
                                if (currentItemCount < itemCount)
                                {
                                    SetAddNewControl(currentItemCount, true, TimeSpan.Zero, GetTime());
                                }
                            }
                        }
                    }
                    else if (ListDisplayMode == ListDisplayModeEnum.FIFOWrap)
                    {
                        if (currentItemCount <= itemCount)
                        {
                            if (!SetFifoWrapPanel(TimeSpan.Zero))
                            {
                                if (currentItemCount < itemCount)
                                {
                                    SetAddNewControl(currentItemCount, true, TimeSpan.Zero, GetTime());
                                }
                            }
                        }
                    }
                }
                else
                {
                    inMoovingControls = false;
                }
            }
        }

        /// <summary>
        /// Finishes an insertion started by InsertFifoStackPanel. It adds the row at
        /// rowToAddStackPanelInTransaction - FromRow + 1, gives the saved text to every row ranked
        /// after it, and marks that no insertion is waiting.
        /// </summary>
        void StoryboardInsertFifoStackPanel_Completed(object sender, EventArgs e)
        {
            if (!(sender is ClockGroup))
            {
                return;
            }

            if ((sender as ClockGroup).CurrentProgress == 1)
            {
                moveStoryboard.Completed -= new EventHandler(StoryboardInsertFifoStackPanel_Completed);

                GenericFunctions.DoEvents2(System.Windows.Threading.DispatcherPriority.Background);

                SetAddNewControl(rowToAddStackPanelInTransaction - fromRow + 1, true, TimeSpan.Zero, GetTime());

                for (int i = 0; i < RankPanel.Count; i++)
                {
                    if (IsChildrenAsPanelAt(i))
                    {
                        SVPanel z = GetChildrenAt(i);
                        lock (z)
                        {
                            if (z.RowRank > rowToAddStackPanelInTransaction)
                            {
                                z.SetText(textStackPanelInTransaction);
                            }
                        }
                    }
                }
                rowToAddStackPanelInTransaction = -1;
            }
        }

        /// <summary>
        /// Hides the control. An immediate hide sets the item count to zero and stops the timers;
        /// otherwise the rows are hidden one after another.
        /// </summary>
        public override void SetHide(TimeSpan delay, TimeSpan hideTime, bool force, bool hideImmediatly = false)
        {
            if (IsAlreadyHidden(force))
            {
                return;
            }

            base.SetHide(delay, hideTime, force, hideImmediatly);
            if (hideImmediatly)
            {
                itemCount = 0;
                SetEmptyItems();
            }
            else
            {
                SetHideControls(delay, hideTime);
            }
        }

        /// <summary>
        /// Guards SetHideControls against re-entry.
        /// </summary>
        bool inSetHideControls;

        /// <summary>
        /// Hides every shown row, adding TimeInsertControl per row on top of delay: 100 ms and
        /// three rows give delays of 0, 100 and 200 ms. In the stack, wrap and page modes the
        /// default order runs from the last row to the first, and InverseHideRows reverses it; the
        /// scrolling and OneByOne modes always go from first to last.
        /// </summary>
        private void SetHideControls(TimeSpan delay, TimeSpan hideTime)
        {
            if (inSetHideControls)
            {
                return;
            }
            inSetHideControls = true;

            bool inverse = false;
            switch (ListDisplayMode)
            {
                case ListDisplayModeEnum.Stack:
                case ListDisplayModeEnum.FIFOStack:
                case ListDisplayModeEnum.Wrap:
                case ListDisplayModeEnum.FIFOWrap:
                case ListDisplayModeEnum.Page:
                case ListDisplayModeEnum.PageAutoSize:
                    //controllo se inverso aggiunta righe
                    if (InverseHideRows)
                    {
                        inverse = false;
                    }
                    else
                    {
                        inverse = true;
                    }
                    break;
            }
            if (rankPanel != null)
            {
                TimeSpan actualDelay = TimeSpan.Zero;
                if (inverse)
                {
                    for (int i = RankPanel.Count - 1; i >= 0; i--)
                    {
                        SVUserControl svUC = RankPanel.VirtualChildren[i] as SVUserControl;
                        if (svUC._visibilityState == VisibilityState.Showed)
                        {
                            if (svUC is SVPanel)
                            {
                                (svUC as SVPanel).SetHideListControl(actualDelay + delay, hideTime, false);
                                actualDelay += TimeInsertControl;
                            }
                        }
                    }
                }
                else
                {
                    foreach (SVUserControl svUC in RankPanel.VirtualChildren)
                    {
                        if (svUC._visibilityState == VisibilityState.Showed)
                        {
                            if (svUC is SVPanel)
                            {
                                (svUC as SVPanel).SetHideListControl(actualDelay + delay, hideTime, false);
                                actualDelay += TimeInsertControl;
                            }
                        }
                    }
                }
            }

            inSetHideControls = false;
        }

        /// <summary>
        /// Shows the control through the base class only, without touching the rows.
        /// </summary>
        public void SetBaseShow(TimeSpan delay, TimeSpan showTime)
        {
            base.SetShow(delay, showTime);
        }

        /// <summary>
        /// Shows the control and fills it. The temporary block is lifted and the start time
        /// recorded for SetShowControls. Other lists with a transition are cleared, shown and
        /// refilled at once, unless the transition is the one named Visibility, which
        /// SVListBase_EndAnimation refills; without a transition they are refilled first and then
        /// shown. SVRequestList keeps its rows and brings ItemCount in line with numbers.Count
        /// instead of rebuilding.
        /// </summary>
        public override void SetShow(TimeSpan delay, TimeSpan showTime)
        {
            if (IsAlreadyShown())
            {
                return;
            }

            SetBlockUpdateTemp(false, false /* restore dei testi mancanti*/, false /* resta invisibile */);
            initialShowTime = GetTime();

            if (!(this is SVRequestList))
            {
                if (TransitionIndex != 0 && TimeToShow != TimeSpan.Zero)
                {
                    ClearAllPanels();
                    base.SetShow(delay, showTime);
                    if (TransitionIndex != 0 && _visibilityState == VisibilityState.Showed && !(TransitionName == "Visibility") && TimeToShow != TimeSpan.Zero)
                    {
                        if (_visibilityState != PriroNex.BaseClass.SVUserControl.VisibilityState.Showed)
                        {
                            return;
                        }
                        if (this is SVRequestList)
                        {
                            if (ItemCount != numbers.Count)
                            {
                                ItemCount = numbers.Count;
                            }
                        }
                        else
                        {
                            ResetList();
                        }
                    }
                }
                else
                {
                    ResetList();
                    base.SetShow(delay, showTime);
                }
            }
            else
            {
                if (TransitionIndex != 0 && TimeToShow != TimeSpan.Zero)
                {
                    base.SetShow(delay, showTime);
                    if (TransitionIndex != 0 && _visibilityState == VisibilityState.Showed && !(TransitionName == "Visibility") && TimeToShow != TimeSpan.Zero)
                    {
                        if (_visibilityState != PriroNex.BaseClass.SVUserControl.VisibilityState.Showed)
                        {
                            return;
                        }
                        if (this is SVRequestList)
                        {
                            if (ItemCount != numbers.Count)
                            {
                                ItemCount = numbers.Count;
                            }
                        }
                        else
                        {
                            ResetList();
                        }
                    }
                }
                else
                {
                    base.SetShow(delay, showTime);
                    if (ItemCount != numbers.Count)
                    {
                        ItemCount = numbers.Count;
                    }

                    if (TransitionIndex != 0 && _visibilityState == VisibilityState.Showed && !(TransitionName == "Visibility") && TimeToShow != TimeSpan.Zero)
                    {
                        if (_visibilityState != PriroNex.BaseClass.SVUserControl.VisibilityState.Showed)
                        {
                            return;
                        }
                        if (this is SVRequestList)
                        {
                            if (ItemCount != numbers.Count)
                            {
                                ItemCount = numbers.Count;
                            }
                        }
                        else
                        {
                            ResetList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Guards SetShowPageControls against re-entry.
        /// </summary>
        internal bool inSetShowPageControls = false;

        /// <summary>
        /// Shows the page at pageIndex. First every missing row that can be placed is added hidden;
        /// then rows whose index divided by pageCount equals pageIndex are shown, staggered by
        /// TimeInsertControl, so with 5 per page and pageIndex 1 that means rows 5 to 9.
        /// SVRequestList rows with no number or all-empty content stay hidden but still take a
        /// stagger step.
        /// </summary>
        void SetShowPageControls()
        {
            if (inSetShowPageControls || App.Closing)
            {
                return;
            }
            inSetShowPageControls = true;

            TimeSpan actualDelay = TimeSpan.Zero;
            int i = 0;

            bool addingContinuos = true;
            TimeSpan currentTime = GetTime();

            while (currentItemCount < itemCount && SetAddNewControlInternal(currentItemCount, true, TimeSpan.Zero, currentTime, true, ref addingContinuos))
            {
                if (App.Closing)
                {
                    return;
                }
            }

            GenericFunctions.DoEvents2(System.Windows.Threading.DispatcherPriority.Background);

            if (rankPanel == null)
            {
                inSetShowPageControls = false;
                return;
            }
            currentTime = GetTime();
            foreach (SVUserControl o in RankPanel.VirtualChildren)
            {
                if (o is SVPanel)
                {
                    SVPanel panel = o as SVPanel;

                    if (pageCount != 0 && i < itemCount)
                    {
                        if (i++ / pageCount == pageIndex)
                        {
                            if (!(this.GetType() == typeof(SVRequestList)) || (panel.Number != 0 && !panel.CheckIfAllEmpty()))
                            {
                                panel.SetShowListControl(actualDelay, currentTime);
                            }
                            actualDelay += TimeInsertControl;
                        }
                    }
                }
            }
            inSetShowPageControls = false;
        }

        /// <summary>
        /// Guards SetShowControls against re-entry.
        /// </summary>
        internal bool inSetShowControls = false;

        /// <summary>
        /// First fill from zero rows: adds every row hidden, letting Background work run between
        /// additions, then shows the added rows in order, staggered by TimeInsertControl. The first
        /// show waits for the rest of TimeToShow since SetShow: 800 ms with 300 ms elapsed gives
        /// 500 ms. The pass ends at the first row outside what the mode displays. Any exception
        /// ends it quietly, and the guard is always cleared.
        /// </summary>
        void SetShowControls()
        {
            if (inSetShowControls)
            {
                return;
            }
            inSetShowControls = true;
            try
            {
                int j = 0;
                int i = 0;
                TimeSpan actualDelay = TimeSpan.Zero;
                bool addingContinuos = true;
                TimeSpan currentTime = GetTime();
                long time = GetTimeMilliseconds();
                while (currentItemCount < itemCount && SetAddNewControlInternal(currentItemCount, true, TimeSpan.Zero, currentTime, true, ref addingContinuos))
                {
                    if (App.Closing)
                    {
                        return;
                    }
                    i++;
                    GenericFunctions.DoEvents2(System.Windows.Threading.DispatcherPriority.Background);
                }
                if (ListDisplayMode == ListDisplayModeEnum.LeftScrolling)
                {
                    UpdateHorizontalAnimationDetails();
                }
                GenericFunctions.DoEvents2(System.Windows.Threading.DispatcherPriority.Background);

                if (rankPanel == null)
                {
                    inSetShowControls = false;
                    return;
                }

                TimeSpan timeToShowDelta = GetTime() - initialShowTime;
                if (timeToShowDelta < TimeToShow)
                {
                    actualDelay = TimeToShow - timeToShowDelta;
                }

                currentTime = GetTime();
                foreach (SVUserControl o in RankPanel.VirtualChildren)
                {
                    if (o is SVPanel)
                    {
                        SVPanel panel = o as SVPanel;

                        panelHeight = PanelHeight(panel);
                        panelWidth = PanelWidth(panel);
                        int rowCount;
                        int colCount;
                        if (panelHeight != 0 && panelWidth != 0)
                        {
                            rowCount = (int)(base.Height / panelHeight);
                            colCount = (int)(base.Width / panelWidth);
                            if (rowCount == 0)
                            {
                                rowCount = 1;
                            }
                            // Columns count only in the wrap modes; in the others the capacity is
                            // the row count.
                            if (colCount == 0 || (ListDisplayMode != ListDisplayModeEnum.Wrap && ListDisplayMode != ListDisplayModeEnum.FIFOWrap))
                            {
                                colCount = 1;
                            }
                        }
                        else
                        {
                            return;
                        }

                        switch (ListDisplayMode)
                        {
                            case ListDisplayModeEnum.Page:
                                if (insertDirection == ListInsertDirectionType.DirectionTopBottom || insertDirection == ListInsertDirectionType.DirectionBottomTop)
                                {
                                    pageCount = (int)(base.Height / panelHeight);
                                }
                                else
                                {
                                    pageCount = (int)(base.Width / panelWidth);
                                }
                                if (pageCount == 0 || j / pageCount != pageIndex)
                                {
                                    return;
                                }
                                break;
                            case ListDisplayModeEnum.PageAutoSize:
                                if (maxItemsForPage != 0 && j / maxItemsForPage != pageIndex)
                                {
                                    return;
                                }
                                break;
                            case ListDisplayModeEnum.Stack:
                            case ListDisplayModeEnum.FIFOStack:
                            case ListDisplayModeEnum.Wrap:
                            case ListDisplayModeEnum.FIFOWrap:
                                if (j >= (rowCount * colCount))
                                {
                                    return;
                                }
                                break;
                            case ListDisplayModeEnum.OneByOne:
                                if (j != 0)
                                {
                                    return;
                                }
                                break;
                        }

                        // Only the first i rows are shown here, i being the number of rows this
                        // call added.
                        if (j++ < i)
                        {
                            if (!(this.GetType() == typeof(SVRequestList)) || (panel.Number != 0 && !panel.CheckIfAllEmpty()))
                            {
                                panel.SetShowListControl(actualDelay, currentTime);
                                actualDelay += TimeInsertControl;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                inSetShowControls = false;
            }
        }

        /// <summary>
        /// Hooks up the Clear and Next page buttons, found by name in the content presenter.
        /// </summary>
        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl,bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            if (contentPresenter == null)
            {
                return;
            }
            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);

            buttonClear = GenericFunctions.FindVisualChild<System.Windows.Controls.Button>(contentPresenter, "ClearButton");
            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, buttonClear, "Click", new EventHandler<EventArgs>(ResetItemCount));

            buttonNextPage = GenericFunctions.FindVisualChild<System.Windows.Controls.Button>(contentPresenter, "NextPageButton");
            if (buttonNextPage != null)
            {
                ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, buttonNextPage, "Click", new EventHandler<EventArgs>(NextPage));
            }
        }

        /// <summary>
        /// After the tree updates, refreshes the Next page button and clears the rows.
        /// </summary>
        public override void UpdateTree()
        {
            if (disposed)
            {
                return;
            }
            base.UpdateTree();
            if (buttonNextPage != null)
            {
                SetButtonNextPage(PageRate, ListDisplayMode);
            }
            ClearAllPanels();
        }

        /// <summary>
        /// Clear is always offered; Next page only while manual paging shows its button.
        /// </summary>
        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);
            commands.Add(CommandIndex.SVListBase_Clear);
            if (buttonNextPage != null && nextPageVisible)
            {
                commands.Add(CommandIndex.SVListBase_NextPage);
            }
        }

        /// <summary>
        /// Base commands take precedence; the list itself handles Clear and, while the button is
        /// visible, Next page.
        /// </summary>
        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            if (!base.ExecuteCommand(command, value))
            {
                if (command == CommandIndex.SVListBase_Clear)
                {
                    ResetItemCount();
                    return true;
                }
                else if (command == CommandIndex.SVListBase_NextPage && buttonNextPage != null && nextPageVisible)
                {
                    NextPage();
                    return true;
                }
            }
            else
                return true;
            return false;
        }

        /// <summary>
        /// Shows the Next page button only for manual paging, that is a PageRate of 0 in a page
        /// mode. The result is stored in nextPageVisible for threads that cannot read the button.
        /// </summary>
        void SetButtonNextPage(double pageRate, ListDisplayModeEnum listDisplayMode)
        {
            if (buttonNextPage != null)
            {
                buttonNextPage.Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                {
                    if (disposed)
                    {
                        return;
                    }
                    if (pageRate == 0)
                    {
                        if (listDisplayMode == ListDisplayModeEnum.Page || listDisplayMode == ListDisplayModeEnum.PageAutoSize)
                        {
                            buttonNextPage.Visibility = Visibility.Visible;
                            SetButtonPageText();
                        }
                        else
                        {
                            buttonNextPage.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        buttonNextPage.Visibility = Visibility.Collapsed;
                    }
                    nextPageVisible = buttonNextPage.Visibility == Visibility.Visible;
                }), new object[] { });
            }
        }

        /// <summary>
        /// Sets or lifts the temporary block on the list and on every row; an unchanged value does
        /// nothing. When lifting with updateData and no permanent block, lastText is passed to
        /// SetList again, so text held back during a page change appears.
        /// </summary>
        public void SetBlockUpdateTemp(bool block, bool updateData, bool canShow)
        {
            if (block == _isBlockUpdateTemp || disposed)
            {
                return;
            }

            _isBlockUpdateTemp = block;

            for (int i = 0; i < RankPanel.Count; i++)
            {
                if (IsChildrenAsPanelAt(i))
                {
                    GetChildrenAt(i).SetBlockUpdateTemp(_isBlockUpdateTemp, updateData, canShow);
                }
            }

            if (updateData && !_isBlockUpdateTemp && !_isBlockUpdate)
            {
                SetList(lastText);
            }
        }

        /// <summary>
        /// Resets through the base class, takes the current source text and, in PageAutoSize,
        /// restores the height binding to the panel.
        /// </summary>
        public override void ResetControl(System.Windows.Media.Visual containerVisual, bool updateText, bool isPlayWindow, bool fromFile)
        {
            base.ResetControl(containerVisual, updateText, isPlayWindow, fromFile);
            if (this.DataElab != null)
            {
                lastText = this.DataElab.Text;
            }
            if(ListDisplayMode == ListDisplayModeEnum.PageAutoSize && BindingOperations.GetBindingExpression(this, ActualHeightProperty) == null)
            {
                Binding b = new Binding("ActualHeight");
                b.Source = rankPanel;
                SetBinding(HeightProperty, b);
            }
        }

        /// <summary>
        /// Hook for derived lists to attach data sources to each newly created row before it is
        /// placed.
        /// </summary>
        virtual internal void SetAllDBSource(SVPanel svPanel)
        {
        }

        /// <summary>
        /// Clipping follows the transition setting.
        /// </summary>
        protected override void UpdateClipTransition(bool newValue)
        {
            ClipToBounds = newValue;

            base.UpdateClipTransition(newValue);
        }


        /// <summary>
        /// Releases the control only once. disposed is set first, so queued and timer callbacks
        /// that check it do nothing. Button handlers are removed on the tree item's dispatcher.
        /// Then the timers, event handlers, height binding, templates, pending FIFO row, lists and
        /// panel rows are released before the base dispose.
        /// </summary>
        public override void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            if (_treeViewItem != null)
            {
                _treeViewItem.Dispatcher.BeginInvoke(new PriroNex.BaseClass.SVUserControl.DispatcherActionDelegate(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, buttonClear, "Click", new EventHandler<EventArgs>(ResetItemCount));
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, buttonNextPage, "Click", new EventHandler<EventArgs>(NextPage));
                    buttonNextPage = null;
                    buttonClear = null;
                }), new object[] { });
            }
            ThreadedWeakEventManager.RemoveHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", new EventHandler<EventArgs>(mmTimerInsertControl_Tick));
            ThreadedWeakEventManager.RemoveHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", new EventHandler<EventArgs>(mmTimerRemoveControl_Tick));

            ThreadedWeakEventManager.RemoveHandler<System.Timers.Timer, ElapsedEventArgs>(this, pageShow, "Elapsed", new EventHandler<ElapsedEventArgs>(pageShow_Elapsed));
            ThreadedWeakEventManager.RemoveHandler<System.Timers.Timer, ElapsedEventArgs>(this, nextFifo, "Elapsed", new EventHandler<ElapsedEventArgs>(nextFifo_Elapsed));

            ThreadedWeakEventManager.RemoveHandler<SVListBase, EventArgs>(this, this, "EndAnimation", new EventHandler<EventArgs>(SVListBase_EndAnimation));
            Initialized -= new EventHandler(SVListBase_Initialized);

            BindingOperations.ClearBinding(this, HeightProperty);

            pageTimerAttivo = false;
            SetBlockUpdateTemp(false, false /* restore dei testi mancanti*/, false /* resta invisibile */);
            if (pageTimer != null)
            {
                pageTimer.Change(Timeout.Infinite, Timeout.Infinite);
                pageTimer.Dispose();
                pageTimer = null;
            }
            if (pageShow != null)
            {
                pageShow.Stop();
                pageShow.Dispose();
                pageShow = null;
            }
            if (nextFifo != null)
            {
                nextFifo.Stop();
                nextFifo.Dispose();
                nextFifo = null;
            }
            if (nextOneTimer != null)
            {
                nextOneTimer.Change(Timeout.Infinite, Timeout.Infinite);
                nextOneTimer.Dispose();
                nextOneTimer = null;
            }

            if (xamlTemplate != null)
            {
                xamlTemplate = null;
            }
            if (xamlTemplateFirst != null)
            {
                xamlTemplateFirst = null;
            }
            if (xamlTemplateAlternate != null)
            {
                xamlTemplateAlternate = null;
            }
            upperTickerStoryboard = null;
            if (nextFifoPanel != null)
            {
                nextFifoPanel.Dispose();
                nextFifoPanel = null;
            }
            nextPageDeadTimer = null;
            numbers = null;
            manches = null;
            listRowToAdd = null;
            oldStrings = null;
            listDatas = null;
            imageBackground = null;
            dataElabItem = null;
            if (rankPanel != null)
            {
                RankPanel.RemoveAllElement();
            }
            rankPanel = null;
            base.Dispose();
        }
    }
}
