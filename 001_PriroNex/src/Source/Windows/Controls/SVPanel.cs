/*
 * Implements a container control that keeps its child controls in the virtual panel exposed as
 * Objects and forwards most operations down that tree: refresh, update blocking, database source
 * and text, row rank, numbering, show and hide, and disposal. Nested SVPanel children get the same
 * method called on them, so each walk is depth first, while other known child types get their own
 * type-specific call. Most reads and changes of the child list take a lock on Objects. Several
 * mutators queue their work on the control's Dispatcher, so it runs later on the UI thread. A
 * second group of methods keeps a Grid with one DockPanel row per registered control, holding a
 * bound label, an optional text box and proxy buttons; SetEvents captures that grid and Dispose
 * releases it.
 */
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace PriroNex
{
    /// <summary>
    /// Derives from SVUserControl, so a panel can itself be a child of another panel; the methods
    /// below type-test children against SVPanel to recurse into them.
    /// </summary>
    public class SVPanel : BaseClass.SVUserControl
    {
        #region Properties and Fields
        /// <summary>
        /// Found by name in the applied template during SetEvents; its Click runs Update(sender,
        /// e), and Dispose removes that handler.
        /// </summary>
        private Button refreshButton;

        /// <summary>
        /// The Grid named ControlsGrid in the content template, captured in SetEvents. Every grid
        /// method below does nothing while it is null. Dispose sets it back to null from a queued
        /// action.
        /// </summary>
        private Grid _controlsGrid;
        private string stackTrace = string.Empty;

        /// <summary>
        /// Created on the first GetProperty call and disposed and cleared in Dispose.
        /// </summary>
        private SVPanelProperty property = null;

        /// <summary>
        /// Set once by Dispose. Most recursive methods check it first and return, so a disposed
        /// panel stops passing calls to its children.
        /// </summary>
        private bool disposed = false;
        #endregion Properties and Fields

        #region Constructors
        public SVPanel()
        {
            Title = MultiLang.ml.ml_string(335, "Panel");
        }
        #endregion Constructors

        /// <summary>
        /// Appends a child to Objects. When called from a thread other than the UI thread, the
        /// append is queued with BeginInvoke and the method returns before the child is in the
        /// list, so code that reads Objects right after such a call may not see it yet. A null
        /// element is ignored without error, and so is a panel whose HasObjects is false.
        /// </summary>
        public virtual void AddControl(BaseClass.SVUserControl uiElement)
        {
            // CheckAccess is true only on the thread that owns this control's Dispatcher; on any
            // other thread the change must be queued, because WPF objects may only be touched from
            // their owning thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // HasObjects and the null test are evaluated when the queued action runs, not
                    // when it is queued.
                    if (HasObjects)
                    {
                        if (uiElement != null)
                        {
                            lock (Objects)
                            {
                                Objects.Add(uiElement);
                            }
                        }
                    }
                }));
            }
            else
            {
                if (HasObjects)
                {
                    if (uiElement != null)
                    {
                        // On the owning thread the append runs at once under the shared lock.
                        lock (Objects) { Objects.Add(uiElement); }
                    }
                }
            }
        }

        /// <summary>
        /// Works like AddControl but inserts at index. The index is fixed when the call is made, so
        /// if other queued changes run first, it applies to the list as it stands at that later
        /// moment.
        /// </summary>
        public virtual void InsertControl(int index, BaseClass.SVUserControl uiElement)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (HasObjects)
                    {
                        if (uiElement != null)
                        {
                            lock (Objects) { Objects.Insert(index, uiElement); }
                        }
                    }
                }));
            }
            else
            {
                if (HasObjects)
                {
                    if (uiElement != null)
                    {
                        lock (Objects) { Objects.Insert(index, uiElement); }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the child from Objects, with the same thread dispatch, HasObjects and null rules
        /// as AddControl.
        /// </summary>
        public void RemoveControl(BaseClass.SVUserControl uiElement)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (HasObjects)
                    {
                        if (uiElement != null)
                        {
                            lock (Objects) { Objects.Remove(uiElement); }
                        }
                    }
                }));
            }
            else
            {
                if (HasObjects)
                {
                    if (uiElement != null)
                    {
                        lock (Objects) { Objects.Remove(uiElement); }
                    }
                }
            }
        }

        /// <summary>
        /// Same dispatch and guard pattern as RemoveControl, but it calls Objects.Disconnect rather
        /// than Remove.
        /// </summary>
        public void DisconnectControl(BaseClass.SVUserControl uiElement)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (HasObjects)
                    {
                        if (uiElement != null)
                        {
                            lock (Objects) { Objects.Disconnect(uiElement); }
                        }
                    }
                }));
            }
            else
            {
                if (HasObjects)
                {
                    if (uiElement != null)
                    {
                        lock (Objects) { Objects.Disconnect(uiElement); }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the calling thread with no dispatch. Returns -1 for a null element or when
        /// HasObjects is false; otherwise it returns the result of Objects.IndexOf, read under the
        /// lock.
        /// </summary>
        public int IndexOfControl(BaseClass.SVUserControl uiElement)
        {
            if (HasObjects)
            {
                if (uiElement != null)
                {
                    lock (Objects) { return Objects.IndexOf(uiElement); }
                }
            }
            return -1;
        }

        public List<FrameworkElement> GetControls()
        {
            // Reads through the Objects getter, so GetContent runs first when the backing field is
            // still null.
            return Objects.VirtualChildren;
        }

        /// <summary>
        /// Hidden from designer serialization. The getter calls GetContent only when the backing
        /// field is null, then returns the field as GetContent left it. Many methods lock on the
        /// object returned here, so it also serves as the shared lock for the child list.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override IVirtualPanel Objects
        {
            get
            {
                if (_Objects == null) { GetContent(); }
                return _Objects;
            }
            set { _Objects = value; }
        }

        /// <summary>
        /// Returns the backing field without calling GetContent, so it can be null in cases where
        /// the Objects getter would first have loaded content.
        /// </summary>
        public IVirtualPanel GetObjects()
        {
            return _Objects;
        }

        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            // Looks the template up by key through the current Application; FindResource throws if
            // the key cannot be found.
            return (System.Windows.HierarchicalDataTemplate)System.Windows.Application.Current.FindResource("SVPanelItemTemplate");
        }

        public override object GetProperty()
        {
            // One SVPanelProperty is built per panel and the same instance is returned on later
            // calls, until Dispose clears it.
            if (property == null) { property = new SVPanelProperty(this); }
            return property;
        }

        /// <summary>
        /// Does nothing unless both the presenter and its ContentTemplate are non-null. The grid is
        /// captured before base.SetEvents runs. The block-update and refresh buttons are looked up
        /// afterwards, and their click handlers are attached through ThreadedWeakEventManager.
        /// </summary>
        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<BaseClass.SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            if (contentPresenter != null)
            {
                if (contentPresenter.ContentTemplate != null)
                {
                    FrameworkElement element = null;
                    // FindName resolves the named part in the template instance applied to
                    // contentPresenter. If the part is found but is not a Grid, the as-cast makes
                    // _controlsGrid null. If it is not found, _controlsGrid keeps its previous
                    // value.
                    element = contentPresenter.ContentTemplate.FindName("ControlsGrid", contentPresenter) as FrameworkElement;
                    if (element != null)
                    {
                        _controlsGrid = element as Grid;
                    }

                    base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);

                    buttonBlockUpdate = GenericFunctions.FindVisualChild<Button>(contentPresenter, "BlockUpdateButton");
                    // A click toggles the permanent block through BlockUpdate(sender, e).
                    ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", BlockUpdate);

                    // The button starts hidden; ShowBlockUpdate makes it visible later.
                    buttonBlockUpdate.Visibility = Visibility.Hidden;

                    refreshButton = GenericFunctions.FindVisualChild<Button>(contentPresenter, "RefreshButton");
                    // A refresh click runs Update(sender, e), which queues a refresh of the whole
                    // child tree.
                    ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, refreshButton, "Click", Update);
                }
            }
        }

        /// <summary>
        /// Refreshes this node through the base class, reloads content, then calls UpdateTree on
        /// each SVUserControl child under the lock. Nested panels repeat this, so the whole subtree
        /// is refreshed depth first.
        /// </summary>
        public override void UpdateTree()
        {
            if (disposed) { return; }
            base.UpdateTree();

            GetContent();

            // Children that are not SVUserControl are skipped, and nothing is visited when
            // HasObjects is false.
            if (HasObjects) { lock (Objects) { foreach (FrameworkElement child in Objects) { if (child is BaseClass.SVUserControl) { (child as BaseClass.SVUserControl).UpdateTree(); } } } }
        }

        public override void GetCommands(List<CommandIndex> commands)
        {
            // The base commands come first, and the three panel commands are appended after them.
            base.GetCommands(commands);

            commands.Add(CommandIndex.SVPanel_BlockUpdate);
            commands.Add(CommandIndex.SVPanel_UnblockUpdate);
            commands.Add(CommandIndex.SVPanel_Refresh);
        }

        /// <summary>
        /// The base class gets the first chance to handle the command, and the panel commands are
        /// only checked when the base reports it was not found. Commands the panel does not know
        /// return the base result, which is false at that point.
        /// </summary>
        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            bool found = base.ExecuteCommand(command, value);

            if (!found)
            {
                if (command == CommandIndex.SVPanel_BlockUpdate)
                {
                    // BlockUpdate only acts when the panel is not already blocked, and
                    // UnblockUpdate only when it is, so repeating either command does nothing.
                    BlockUpdate();

                    return true;
                }
                else if (command == CommandIndex.SVPanel_UnblockUpdate)
                {
                    UnblockUpdate();
                    return true;
                }
                else if (command == CommandIndex.SVPanel_Refresh)
                {
                    // Update queues its work on the Dispatcher, so true is returned before the
                    // refresh has run.
                    Update();
                    return true;
                }
            }

            return found;
        }

        /// <summary>
        /// Each child is reset first and the base reset of this panel runs last, after the whole
        /// subtree. The reset arguments are passed unchanged to every SVUserControl child.
        /// </summary>
        public override void ResetControl(Visual containerVisual, bool updateText, bool isPlayWindow, bool fromFile)
        {
            if (disposed) { return; }
            GetContent();

            lock (Objects)
            {
                foreach (FrameworkElement child in Objects)
                {
                    if (child is BaseClass.SVUserControl)
                    {
                        (child as BaseClass.SVUserControl).ResetControl(containerVisual, updateText, isPlayWindow, fromFile);
                    }
                }
            }

            base.ResetControl(containerVisual, updateText, isPlayWindow, fromFile);
        }

        /// <summary>
        /// Scales this panel horizontally by perc: Width, Canvas.Left and the right margin are
        /// multiplied, the left and top margins become 0, and the bottom margin is kept. Nested
        /// panels recurse, and other children get the same three changes directly. Example: with
        /// perc 0.5, a child with Width 200, Left 40 and right margin 10 ends at 100, 20 and 5.
        /// </summary>
        public void ResetXResize(double perc)
        {
            // A factor of exactly 1 would change nothing, so the method returns before touching
            // layout or taking the lock.
            if (perc == 1) { return; }

            Width *= perc;
            // Canvas.Left is unboxed as double. In WPF its default is NaN, and NaN stays NaN after
            // scaling.
            SetValue(Canvas.LeftProperty, ((double)GetValue(Canvas.LeftProperty)) * perc);
            // The new Thickness has left and top set to 0, so any existing left or top margin is
            // dropped rather than scaled.
            SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, ((Thickness)GetValue(FrameworkElement.MarginProperty)).Right * perc, ((Thickness)GetValue(FrameworkElement.MarginProperty)).Bottom));

            GetContent();

            lock (Objects)
            {
                foreach (FrameworkElement child in Objects)
                {
                    if (child != null)
                    {
                        FrameworkElement fe = child as FrameworkElement;
                        // The recursive call scales the nested panel itself as well as its
                        // children, so the panel is not scaled a second time here.
                        if (fe is SVPanel)
                        {
                            (fe as SVPanel).ResetXResize(perc);
                        }
                        else
                        {
                            fe.Width *= perc;
                            fe.SetValue(Canvas.LeftProperty, ((double)fe.GetValue(Canvas.LeftProperty)) * perc);
                            fe.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, ((Thickness)fe.GetValue(FrameworkElement.MarginProperty)).Right * perc, ((Thickness)fe.GetValue(FrameworkElement.MarginProperty)).Bottom));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of ResetXResize: Height, Canvas.Top and the bottom margin are
        /// scaled, the right margin is kept, and the left and top margins become 0. Children that
        /// are not FrameworkElements are skipped.
        /// </summary>
        public void ResetYResize(double perc)
        {
            if (perc == 1) { return; }

            Height *= perc;
            SetValue(Canvas.TopProperty, ((double)GetValue(Canvas.TopProperty)) * perc);
            SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, ((Thickness)GetValue(FrameworkElement.MarginProperty)).Right, ((Thickness)GetValue(FrameworkElement.MarginProperty)).Bottom * perc));

            GetContent();
            lock (Objects)
            {
                foreach (UIElement child in Objects)
                {
                    if (child is FrameworkElement)
                    {
                        FrameworkElement fe = child as FrameworkElement;
                        if (fe is SVPanel)
                        {
                            (fe as SVPanel).ResetYResize(perc);
                        }
                        else
                        {
                            fe.Height *= perc;
                            fe.SetValue(Canvas.TopProperty, ((double)fe.GetValue(Canvas.TopProperty)) * perc);
                            fe.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, ((Thickness)fe.GetValue(FrameworkElement.MarginProperty)).Right, ((Thickness)fe.GetValue(FrameworkElement.MarginProperty)).Bottom * perc));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers this control through the base class with the given row, show flag and time. It
        /// then passes the same arguments to every SVUserControl child, and nested panels forward
        /// them further through this same override.
        /// </summary>
        public override void AddToList(int rowRank, bool setShow, TimeSpan time)
        {
            if (disposed) { return; }
            base.AddToList(rowRank, setShow, time);

            GetContent();

            lock (Objects)
            {
                foreach (UIElement child in Objects)
                {
                    if (child is BaseClass.SVUserControl)
                    {
                        (child as BaseClass.SVUserControl).AddToList(rowRank, setShow, time);
                    }
                }
            }
        }

        /// <summary>
        /// Click handler for the refresh button; the sender and arguments are ignored.
        /// </summary>
        public virtual void Update(object sender, EventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Queues a refresh on the Dispatcher, so the caller does not wait. Each recognised child
        /// type gets its own refresh call. Nested panels queue their own refresh in turn, so a deep
        /// tree is refreshed level by level over several dispatcher passes. Elements that match
        /// none of the listed types are left alone.
        /// </summary>
        public virtual void Update()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Checked when the queued action runs, so a panel disposed after the refresh was
                // queued does nothing.
                if (disposed) { return; }
                GetContent();

                if (HasObjects)
                {
                    lock (Objects)
                    {
                        // The type tests are checked in order and only the first match is acted
                        // on. For example, a child that is both an SVPanel and an IDBControl would
                        // be refreshed as a panel and would not get UpdateDB.
                        for (int i = 0; i < Objects.Count; i++)
                        {
                            FrameworkElement element = Objects[i];
                            if (element is SVList)
                            {
                                (element as SVList).RefreshItems();
                            }
                            else if (element is SVPanel)
                            {
                                (element as SVPanel).Update();
                            }
                            else if (element is SVLottie)
                            {
                                (element as SVLottie).Update();
                            }
                            else if (element is SVPath)
                            {
                                (element as SVPath).Update();
                            }
                            else if (element is SVRequestList)
                            {
                                (element as SVRequestList).Update();
                            }
                            else if (element is IDBControl)
                            {
                                (element as IDBControl).UpdateDB(false);
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Makes the block-update button visible, then queues the same call on the parent when the
        /// parent is an SVPanel. The indicator therefore climbs through consecutive panel
        /// ancestors, one dispatcher pass per level, and stops at the first parent that is not a
        /// panel.
        /// </summary>
        public void ShowBlockUpdate()
        {
            if (buttonBlockUpdate != null)
            {
                buttonBlockUpdate.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Checked again inside the queued action because Dispose clears the button
                    // field from a queued action of its own.
                    if (buttonBlockUpdate != null)
                    {
                        buttonBlockUpdate.Visibility = Visibility.Visible;

                        Dispatcher.BeginInvoke(new Action(() =>
                        {

                            if (SVParent is SVPanel)
                            {
                                (SVParent as SVPanel).ShowBlockUpdate();
                            }
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Sets the temporary block flag and passes the same three arguments to data controls,
        /// lists and nested panels, synchronously under the lock.
        /// </summary>
        public virtual void SetBlockUpdateTemp(bool block, bool updateData, bool canShow)
        {
            // If the flag already holds the requested value the method returns at once, so the
            // call also stops here and does not reach the children.
            if (block == _isBlockUpdateTemp) { return; }
            if (disposed) { return; }

            _isBlockUpdateTemp = block;

            GetContent();
            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    if (element is SVDataControl)
                    {
                        (element as SVDataControl).SetBlockUpdateTemp(block, updateData, canShow);
                    }
                    else if (element is SVList)
                    {
                        (element as SVList).SetBlockUpdateTemp(block, updateData, canShow);
                    }
                    else if (element is SVPanel)
                    {
                        (element as SVPanel).SetBlockUpdateTemp(block, updateData, canShow);
                    }
                }
            }
        }

        /// <summary>
        /// Button handler: each click flips the permanent block, so a second click unblocks.
        /// </summary>
        public void BlockUpdate(object sender, EventArgs e)
        {
            SetBlockUpdate(!_isBlockUpdate);
        }

        /// <summary>
        /// The command path for blocking: it only blocks, never unblocks.
        /// </summary>
        internal void BlockUpdate()
        {
            if (!_isBlockUpdate)
            {
                SetBlockUpdate(!_isBlockUpdate);
            }
        }
        /// <summary>
        /// The command path for unblocking: it only unblocks, never blocks.
        /// </summary>
        internal void UnblockUpdate()
        {
            if (_isBlockUpdate)
            {
                SetBlockUpdate(!_isBlockUpdate);
            }
        }

        /// <summary>
        /// Unlike SetBlockUpdateTemp there is no same-value check, so every call sends the state
        /// down to the children again, and each nested panel queues its own pass.
        /// </summary>
        public virtual void SetBlockUpdate(bool block)
        {
            // IsBlockUpdate changes at once, while the children receive the new state only when
            // the queued action runs.
            IsBlockUpdate = block;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (disposed) { return; }
                GetContent();

                if (HasObjects)
                {
                    lock (Objects)
                    {
                        for (int i = 0; i < Objects.Count; i++)
                        {
                            FrameworkElement element = Objects[i];
                            if (element is SVDataControl)
                            {
                                (element as SVDataControl).SetBlockUpdate(block);
                            }
                            else if (element is SVList)
                            {
                                (element as SVList).SetBlockUpdate(block);
                            }
                            else if (element is SVPanel)
                            {
                                (element as SVPanel).SetBlockUpdate(block);
                            }
                        }
                    }
                }
            }), DispatcherPriority.Normal);

            // This runs before the queued propagation, because BeginInvoke always queues, even on
            // the UI thread.
            UpdateButtonBlockUpdate();
        }

        /// <summary>
        /// Sets SourceReference on data controls whose DataElab name starts with DatabaseCell, and
        /// recurses through data-control panels and nested panels. Controls with no DataElab, or
        /// whose DataElab has another name, keep their source. SVDataControlPanel is tested first,
        /// and a match gets both its own assignment and a recursive call into its children.
        /// </summary>
        public void SetAllDBSource(string sourceReference)
        {
            if (disposed) { return; }
            GetContent();

            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    if (element is SVDataControlPanel)
                    {
                        // String StartsWith with a plain string argument uses a culture-sensitive
                        // comparison. Example: a DataElab named DatabaseCell3 matches, while one
                        // named Cell3 does not.
                        if (((element as SVDataControlPanel).DataElab != null) && ((element as SVDataControlPanel).DataElab.Name.StartsWith("DatabaseCell")))
                        {
                            ((element as SVDataControlPanel).SourceReference) = sourceReference;
                        }
                        (element as SVDataControlPanel).SetAllDBSource(sourceReference);
                    }
                    else if (element is SVDataControl)
                    {
                        if (((element as SVDataControl).DataElab != null) && ((element as SVDataControl).DataElab.Name.StartsWith("DatabaseCell")))
                        {
                            ((element as SVDataControl).SourceReference) = sourceReference;
                        }
                    }
                    else if (element is SVPanel)
                    {
                        (element as SVPanel).SetAllDBSource(sourceReference);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree the same way as SetAllDBSource, but writes text into the Text of each
        /// matching DataElab instead of setting the source.
        /// </summary>
        public void SetAllDBDataElabText(string text)
        {
            if (disposed) { return; }
            GetContent();

            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    if (element is SVDataControlPanel)
                    {
                        if (((element as SVDataControlPanel).DataElab != null) && ((element as SVDataControlPanel).DataElab.Name.StartsWith("DatabaseCell")))
                        {
                            ((element as SVDataControlPanel).DataElab.Text) = text;
                        }

                        (element as SVDataControlPanel).SetAllDBDataElabText(text);
                    }
                    else if (element is SVDataControl)
                    {
                        if (((element as SVDataControl).DataElab != null) && ((element as SVDataControl).DataElab.Name.StartsWith("DatabaseCell")))
                        {
                            ((element as SVDataControl).DataElab.Text) = text;
                        }

                    }
                    else if (element is SVPanel)
                    {
                        (element as SVPanel).SetAllDBDataElabText(text);
                    }
                }
            }
        }

        /// <summary>
        /// Holds the last value passed to SetRowRank on this panel. It is read through RowRank,
        /// which has no setter.
        /// </summary>
        private int rowRank;
        public int RowRank
        {
            get { return rowRank; }
        }

        /// <summary>
        /// Stored and returned through SetNextRank; nothing else in this class reads it. Null means
        /// it has not been set.
        /// </summary>
        private int? nextRank;
        public int? SetNextRank
        {
            get { return nextRank; }
            set
            {
                nextRank = value;
            }
        }

        /// <summary>
        /// Stores the rank, then gives every data control that rank as its Row with RankingControl
        /// set to true, optionally forcing a text refresh. Data-control panels and nested panels
        /// recurse, so the whole subtree carries one row rank.
        /// </summary>
        public void SetRowRank(int rowRank, bool resetText)
        {
            if (disposed) { return; }
            this.rowRank = rowRank;

            GetContent();

            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    if (element is SVDataControlPanel)
                    {
                        (element as SVDataControlPanel).Row = rowRank;
                        (element as SVDataControlPanel).RankingControl = true;
                        // For data panels, SetText(true) runs before the recursive SetRowRank, so
                        // the panel's own text is refreshed before its children receive the new
                        // row.
                        if (resetText)
                        {
                            (element as SVDataControlPanel).SetText(true);
                        }
                        (element as SVDataControlPanel).SetRowRank(rowRank, resetText);
                    }
                    else if (element is SVDataControl)
                    {
                        (element as SVDataControl).Row = rowRank;
                        (element as SVDataControl).RankingControl = true;
                        if (resetText)
                        {
                            (element as SVDataControl).SetText(true);
                        }
                    }
                    else if (element is SVPanel)
                    {
                        (element as SVPanel).SetRowRank(rowRank, resetText);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Row of the first data control in child order, but stops at the first nested
        /// panel met before one and returns that panel's answer. Example: for children [label,
        /// panel P, data control D] with P holding no data control, the result is 0, not D's Row.
        /// Returns 0 when neither kind of child is present.
        /// </summary>
        public int GetRowRank()
        {
            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    if (element is SVDataControl)
                    {
                        return (element as SVDataControl).Row;
                    }
                    else if (element is SVPanel)
                    {
                        return (element as SVPanel).GetRowRank();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Computed on every read by searching the children; see GetNumber.
        /// </summary>
        public int Number
        {
            get { return GetNumber(); }
        }

        public int Manche
        {
            get { return GetManche(); }
        }

        /// <summary>
        /// Sets Number and Manche back to 0 and resets the text, but only on controls where either
        /// value is non-zero, so controls that are already clear keep their text. Data panels use
        /// their own ResetText and ResetNumber, and nested panels recurse.
        /// </summary>
        public void ResetNumber()
        {
            if (disposed) { return; }
            GetContent();

            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    if (element is SVDataControlPanel)
                    {
                        // On data panels ResetText runs before ResetNumber. On plain data controls
                        // the two values are zeroed first and ResetText runs afterwards.
                        if ((element as SVDataControlPanel).Number != 0 || (element as SVDataControlPanel).Manche != 0)
                        {
                            (element as SVDataControlPanel).ResetText();
                            (element as SVDataControlPanel).ResetNumber();
                        }
                    }
                    else if (element is SVDataControl)
                    {
                        if ((element as SVDataControl).Number != 0 || (element as SVDataControl).Manche != 0)
                        {
                            (element as SVDataControl).Number = 0;
                            (element as SVDataControl).Manche = 0;
                            (element as SVDataControl).ResetText();
                        }
                    }
                    else if (element is SVPanel)
                    {
                        (element as SVPanel).ResetNumber();
                    }
                }
            }
        }

        /// <summary>
        /// Assigns number and manche across the subtree and has each data control extract its
        /// request list again. Plain data controls get the new values before ExtractDataRequestList
        /// runs. Data panels extract first and only then receive SetNumber.
        /// </summary>
        public void SetNumber(int number, int manche)
        {
            if (disposed) { return; }
            GetContent();

            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    if (element is SVDataControlPanel)
                    {
                        (element as SVDataControlPanel).ExtractDataRequestList();
                        (element as SVDataControlPanel).SetNumber(number, manche);
                    }
                    else if (element is SVDataControl)
                    {
                        (element as SVDataControl).Number = number;
                        (element as SVDataControl).Manche = manche;
                        (element as SVDataControl).ExtractDataRequestList();
                    }
                    else if (element is SVPanel)
                    {
                        (element as SVPanel).SetNumber(number, manche);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Number of the first data control reached in child order. Like GetRowRank, it
        /// stops at the first nested panel it meets, even when that panel yields 0. Returns 0 when
        /// the panel is disposed or has neither kind of child.
        /// </summary>
        public int GetNumber()
        {
            if (disposed) { return 0; }
            GetContent();

            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    if (element is SVDataControl)
                    {
                        return (element as SVDataControl).Number;
                    }
                    else if (element is SVPanel)
                    {
                        return (element as SVPanel).GetNumber();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The same search as GetNumber, returning Manche instead.
        /// </summary>
        public int GetManche()
        {
            if (disposed) { return 0; }
            GetContent();

            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    if (element is SVDataControl)
                    {
                        return (element as SVDataControl).Manche;
                    }
                    else if (element is SVPanel)
                    {
                        return (element as SVPanel).GetManche();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Forces each data control to refresh its text with SetText(true), recursing into nested
        /// panels.
        /// </summary>
        public void SetText()
        {
            if (disposed) { return; }
            GetContent();

            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    if (element is SVDataControl)
                    {
                        (element as SVDataControl).SetText(true);
                    }
                    else if (element is SVPanel)
                    {
                        (element as SVPanel).SetText();
                    }
                }
            }
        }

        /// <summary>
        /// Sends one literal text to every data control and data panel, passing false and true as
        /// the two flag arguments, and recurses into nested panels.
        /// </summary>
        public void SetText(string text)
        {
            if (disposed) { return; }
            GetContent();

            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    // SVDataControlPanel is tested before SVDataControl, so a data panel goes
                    // through its own SetText overload.
                    if (element is SVDataControlPanel)
                    {
                        (element as SVDataControlPanel).SetText(text, false, true);
                    }
                    else if (element is SVDataControl)
                    {
                        (element as SVDataControl).SetText(text, false, true);
                    }
                    else if (element is SVPanel)
                    {
                        (element as SVPanel).SetText(text);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the delay on this panel and on every SVUserControl child, then recurses into nested
        /// panels. A nested panel therefore receives the same value twice: once directly and once
        /// from its own call.
        /// </summary>
        public void SetDelayTimeToShow(TimeSpan delayTimeToShow)
        {
            if (disposed) { return; }
            
            DelayTimeToShow = delayTimeToShow;

            GetContent();

            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    if (element is BaseClass.SVUserControl)
                    {
                        (element as BaseClass.SVUserControl).DelayTimeToShow = delayTimeToShow;
                    }
                    // This is a separate if rather than else-if: a panel is also an SVUserControl,
                    // and it must still recurse after the direct assignment.
                    if (element is SVPanel)
                    {
                        (element as SVPanel).SetDelayTimeToShow(delayTimeToShow);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when every data control in the subtree reports IsEmpty, and returns
        /// false as soon as one does not. Children of any other type do not affect the result, so a
        /// panel with no children returns true. A disposed panel returns false.
        /// </summary>
        public bool CheckIfAllEmpty()
        {
            if (disposed) { return false; }
            GetContent();

            lock (Objects)
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    FrameworkElement element = Objects[i];
                    if (element is SVDataControlPanel)
                    {
                        // A data panel counts as empty only if it is empty itself and its subtree
                        // is empty as well.
                        if (!((element as SVDataControlPanel).IsEmpty) || !(element as SVPanel).CheckIfAllEmpty())
                        {
                            return false;
                        }
                    }
                    // These are separate if blocks rather than an else-if chain, so one element
                    // can be tested by more than one of them.
                    if (element is SVDataControl)
                    {
                        if ((element as SVDataControl).IsEmpty)
                        {
                            continue;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    if (element is SVPanel)
                    {
                        if (!(element as SVPanel).CheckIfAllEmpty())
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Empty override: the base implementation is not called, so a panel does no dimension work
        /// here.
        /// </summary>
        protected override void SetDimension()
        {
        }

        /// <summary>
        /// Marks the panel disposed at once, queues removal of button handlers and grid contents on
        /// their dispatchers, disposes the property object, and finally calls the base Dispose. The
        /// UI cleanup is queued, so it runs after this method has returned. A repeated call returns
        /// at the first check, and the grid cleanup is skipped while App.Closing is true.
        /// </summary>
        public override void Dispose()
        {
            if (disposed) { return; }
            // Set before any cleanup, so pending queued actions that check disposed, such as those
            // from Update and SetBlockUpdate, exit when they run.
            disposed = true;

            if (_treeViewItem != null)
            {
                // Handler removal is tied to _treeViewItem being non-null. When it is null, the
                // two button fields keep their values and handlers.
                _treeViewItem.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", BlockUpdate);
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, refreshButton, "Click", Update);

                    buttonBlockUpdate = null;
                    refreshButton = null;
                }));
            }

            if (controlsGridDockPanel != null)
            {
                if (!App.Closing)
                {
                    _controlsGrid.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        BindingOperations.ClearBinding(controlsGridDockPanel, DockPanel.VisibilityProperty);

                        // Each proxy button loses its Tag link to the source button, its click
                        // handler, and its content and visibility bindings. Labels lose their
                        // content binding and text boxes their text binding.
                        foreach (FrameworkElement fe in controlsGridDockPanel.Children)
                        {
                            if (fe is Button)
                            {
                                fe.Tag = null;
                                ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, fe, "Click", bButton_Click);
                                BindingOperations.ClearBinding(fe, ContentControl.ContentProperty);
                                BindingOperations.ClearBinding(fe, DockPanel.VisibilityProperty);
                            }
                            else if (fe is Label)
                            {
                                BindingOperations.ClearBinding(fe, ContentControl.ContentProperty);
                            }
                            else if (fe is TextBox)
                            {
                                BindingOperations.ClearBinding(fe, TextBox.TextProperty);
                            }
                            fe.Tag = null;
                        }
                        // After this the whole row is emptied and the field is cleared.
                        controlsGridDockPanel.Children.Clear();
                        controlsGridDockPanel.Tag = null;
                        controlsGridDockPanel = null;
                    }));
                }
            }

            // Both cleanups are queued on the same grid dispatcher at the same priority, so the
            // row panel is cleaned before the grid is emptied.
            if (_controlsGrid != null)
            {
                if (!App.Closing)
                {
                    _controlsGrid.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _controlsGrid.Children.Clear();
                        _controlsGrid.RowDefinitions.Clear();
                        _controlsGrid = null;
                    }));
                }
            }

            // The property object is disposed synchronously. A later GetProperty call would build
            // a new one.
            if (property != null) { property.Dispose(); }
            property = null;
            base.Dispose();
        }

        /// <summary>
        /// Refers to the DockPanel created by the most recent AddControlToGrid call that added a
        /// new row. Earlier rows are held only through the grid's Children.
        /// </summary>
        private DockPanel controlsGridDockPanel;
        public Grid ControlsGrid { get { return _controlsGrid; } }

        /// <summary>
        /// Queues removal of every row panel and row definition. The grid field stays set, so
        /// AddControlToGrid can rebuild rows starting from row 0.
        /// </summary>
        public void ClearControlFromGrid()
        {
            if (_controlsGrid == null) { return; }

            _controlsGrid.Dispatcher.BeginInvoke((Action)(() =>
            {
                _controlsGrid.Children.Clear();
                _controlsGrid.RowDefinitions.Clear();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Queues a row change for the two tagged row panels. The panel tagged controlUp gets the
        /// row one less than its position in Children, and the one tagged controlDown gets one
        /// more. The position in Children is used, not the current Grid.Row. Example: with
        /// controlDown at child 2 and controlUp at child 3, they end in rows 3 and 2.
        /// </summary>
        public void SwapControlFromGrid(BaseClass.SVUserControl controlUp, BaseClass.SVUserControl controlDown)
        {
            if (_controlsGrid == null) { return; }

            _controlsGrid.Dispatcher.BeginInvoke((Action)(() =>
            {
                for (int j = 0; j < _controlsGrid.Children.Count; j++)
                {
                    var element = _controlsGrid.Children[j];
                    if (element is DockPanel && ((DockPanel)element).Tag == controlUp)
                    {
                        Grid.SetRow(element, j - 1);
                    }
                    else if (element is DockPanel && ((DockPanel)element).Tag == controlDown)
                    {
                        Grid.SetRow(element, j + 1);
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Moves the tagged row panel up by giving it row j-1 and the previous child row j, where j
        /// is its position in Children. Children are never reordered, only their rows. Example:
        /// with panels A, B and C at children 0 to 2, moving C up puts C in row 1 and B in row 2.
        /// </summary>
        public void MoveControlUpFromGrid(BaseClass.SVUserControl control)
        {
            if (_controlsGrid == null) { return; }

            _controlsGrid.Dispatcher.BeginInvoke((Action)(() =>
            {
                for (int j = 0; j < _controlsGrid.Children.Count; j++)
                {
                    var element = _controlsGrid.Children[j];
                    // The j != 0 test keeps the first child from moving and also keeps j-1 inside
                    // the collection.
                    if (j != 0 && element is DockPanel && ((DockPanel)element).Tag == control)
                    {
                        Grid.SetRow(element, j - 1);
                        Grid.SetRow(_controlsGrid.Children[j - 1], j);
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Moves the tagged row panel down one row, mirroring MoveControlUpFromGrid. Example:
        /// moving A down in children A, B, C puts A in row 1 and B in row 0.
        /// </summary>
        public void MoveControlDownFromGrid(BaseClass.SVUserControl control)
        {
            if (_controlsGrid == null) { return; }

            _controlsGrid.Dispatcher.BeginInvoke((Action)(() =>
            {
                for (int j = 0; j < _controlsGrid.Children.Count; j++)
                {
                    var element = _controlsGrid.Children[j];
                    // The last child is never moved, which keeps j+1 inside the collection.
                    if (j != _controlsGrid.Children.Count - 1 && element is DockPanel && ((DockPanel)element).Tag == control)
                    {
                        Grid.SetRow(element, j + 1);
                        Grid.SetRow(_controlsGrid.Children[j + 1], j);
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Unlike the other grid methods it uses Dispatcher.Invoke, so the caller waits until the
        /// removal is done. It removes the first row panel tagged with control, renumbers every
        /// later child to its new position, and drops one row definition so the row count matches
        /// the child count. If no panel carries the tag, nothing changes.
        /// </summary>
        public void RemoveControlFromGrid(BaseClass.SVUserControl control)
        {
            if (_controlsGrid == null) { return; }

            _controlsGrid.Dispatcher.Invoke(() =>
            {
                bool rowRimoved = false;
                for (int j = 0; j < _controlsGrid.Children.Count; j++)
                {
                    var element = _controlsGrid.Children[j];
                    // Once a row has been removed, every later child is moved to the row that
                    // matches its new position.
                    if (rowRimoved) { Grid.SetRow(element, j); }
                    else
                    {
                        if (element is DockPanel && ((DockPanel)element).Tag == control)
                        {
                            _controlsGrid.Children.Remove(element);
                            // j steps back because Remove shifts later children down one place, so
                            // the old next child is now at j and must not be skipped. Example:
                            // removing child 1 of four moves the old children 2 and 3 into rows 1
                            // and 2.
                            j--;
                            rowRimoved = true;
                        }
                    }
                }
                // The last definition is removed. The rows added by AddControlToGrid are plain new
                // RowDefinitions, so once the children are renumbered it makes no difference which
                // one goes.
                if (rowRimoved) { _controlsGrid.RowDefinitions.RemoveAt(_controlsGrid.RowDefinitions.Count - 1); }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Queues creation or update of the grid row for control. An existing DockPanel tagged with
        /// control is reused; otherwise a new one is built with a label bound one-way to
        /// name.Content and placed in a new last row. An optional text box is bound two-way to
        /// text.Text. Each source button gets a proxy whose visibility and content follow the
        /// source and whose click raises the source's Click.
        /// </summary>
        public void AddControlToGrid(BaseClass.SVUserControl control, Label name, TextBox text, List<Button> buttons)
        {
            // The insertion position for items added into an existing DockPanel. Starting at 1
            // places them after its first child, and each insert moves it on by one.
            int index = 1;

            if (_controlsGrid != null)
            {
                _controlsGrid.Dispatcher.BeginInvoke((Action)(() =>
                {
                    DockPanel dockPanel = null;
                    int i;
                    for (i = 0; i < _controlsGrid.Children.Count; i++)
                    {
                        // Every grid child is cast to DockPanel here. The grid must therefore hold
                        // only panels added by this method, or the cast throws.
                        if (((DockPanel)_controlsGrid.Children[i]).Tag == control)
                        {
                            dockPanel = _controlsGrid.Children[i] as DockPanel;
                            break;
                        }
                    }

                    if (dockPanel == null)
                    {
                        // The new panel is stored in the field so that Dispose can clean it up; it
                        // replaces any earlier value.
                        controlsGridDockPanel = new DockPanel();

                        Label label = new Label();
                        Binding binding = new System.Windows.Data.Binding();
                        binding.Source = name;
                        binding.Mode = System.Windows.Data.BindingMode.OneWay;
                        binding.Path = new PropertyPath("Content");
                        binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                        label.SetBinding(Label.ContentProperty, binding);
                        label.SetValue(DockPanel.DockProperty, Dock.Left);
                        label.MinWidth = 100;
                        controlsGridDockPanel.Tag = control;
                        if (dockPanel != null)
                        {
                           dockPanel.Children.Insert(index++, label);
                        }
                        else
                        {
                            controlsGridDockPanel.Children.Add(label);
                        }
                    }

                    // In an existing panel the text box goes in at position index. In a new panel
                    // it is appended after the label.
                    if (text != null)
                    {
                        TextBox textbox = new TextBox();
                        Binding binding1 = new System.Windows.Data.Binding();
                        binding1.Source = text;
                        binding1.Mode = System.Windows.Data.BindingMode.TwoWay;
                        binding1.Path = new PropertyPath("Text");
                        binding1.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                        textbox.SetBinding(TextBox.TextProperty, binding1);
                        textbox.SetValue(DockPanel.DockProperty, Dock.Left);
                        textbox.MinWidth = 100;
                        if (dockPanel != null)
                        {
                            dockPanel.Children.Insert(index++, textbox);
                        }
                        else
                        {
                            controlsGridDockPanel.Children.Add(textbox);
                        }
                    }

                    if (buttons != null)
                    {
                        foreach (Button button in buttons)
                        {
                            if (button != null)
                            {
                                //rimuovo il pulsante se esiste

                                bool visibilityOverride = false;
                                // Any proxy in the target panel whose Tag is this source button is
                                // taken out first, so calling again with the same button replaces
                                // its proxy instead of adding a second one.
                                for (int i1 = 0; i1 < (dockPanel ?? controlsGridDockPanel).Children.Count; i1++)
                                {
                                    if ((dockPanel ?? controlsGridDockPanel).Children[i1] is Button && ((Button)(dockPanel ?? controlsGridDockPanel).Children[i1]).Tag == button)
                                    {
                                        (dockPanel ?? controlsGridDockPanel).Children.RemoveAt(i1);
                                        break;
                                    }
                                }

                                //aggiungilo se non esiste

                                if (!visibilityOverride)
                                {
                                    Button b = new Button();
                                    // The click handler is registered through
                                    // ThreadedWeakEventManager. Dispose removes this registration
                                    // for the buttons in controlsGridDockPanel.
                                    ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, b, "Click", bButton_Click);
                                    b.Margin = new Thickness(0, 0, 3, 0);
                                    // The Tag links the proxy to its source button. Both
                                    // bButton_Click and the duplicate check above read it.
                                    b.Tag = button;

                                    if (dockPanel != null)
                                    {
                                        dockPanel.Children.Insert(index++, b);
                                    }
                                    else
                                    {
                                        controlsGridDockPanel.Children.Add(b);
                                    }

                                    var binding3 = new System.Windows.Data.Binding();
                                    binding3.Source = button;
                                    binding3.Mode = System.Windows.Data.BindingMode.OneWay;
                                    binding3.Path = new PropertyPath("Visibility");
                                    binding3.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                                    // The one-way bindings make the proxy follow later changes to
                                    // the source's Visibility and Content.
                                    b.SetBinding(Button.VisibilityProperty, binding3);

                                    var binding4 = new System.Windows.Data.Binding();
                                    binding4.Source = button;
                                    binding4.Mode = System.Windows.Data.BindingMode.OneWay;
                                    binding4.Path = new PropertyPath("Content");
                                    binding4.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                                    b.SetBinding(Button.ContentProperty, binding4);
                                }
                            }
                        }

                        // With exactly one button, the whole row shows and hides along with it.
                        // With several buttons, the row's visibility is not bound here.
                        if (buttons.Count == 1)
                        {
                            var binding2 = new System.Windows.Data.Binding();
                            binding2.Source = buttons[0];
                            binding2.Mode = System.Windows.Data.BindingMode.OneWay;
                            binding2.Path = new PropertyPath("Visibility");
                            binding2.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                            (dockPanel ?? controlsGridDockPanel).SetBinding(DockPanel.VisibilityProperty, binding2);
                        }
                    }

                    if (dockPanel == null)
                    {
                        // The row index is the row count before the new RowDefinition is added, so
                        // rows fill 0, 1, 2 in call order. Example: with two rows present, the new
                        // panel goes in row 2 and a third definition is then added.
                        controlsGridDockPanel.SetValue(Grid.RowProperty, _controlsGrid.RowDefinitions.Count);
                        _controlsGrid.RowDefinitions.Add(new RowDefinition());
                        _controlsGrid.Children.Add(controlsGridDockPanel);
                    }

                    // UpdateLayout forces a synchronous layout pass, so the new row is measured at
                    // once.
                    _controlsGrid.UpdateLayout();
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
        }
        /// <summary>
        /// Forwards a proxy click by raising ClickEvent on the source button stored in Tag, with
        /// that button as the source, so the source's Click handlers run as if it had been clicked.
        /// The sender must be a Button whose Tag holds a Button.
        /// </summary>
        private void bButton_Click(object sender, EventArgs e)
        {
            Button b1 = ((sender as Button).Tag) as Button;
            b1.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, b1));
        }

        /// <summary>
        /// Returns a new list of the SVUserControl children in order, built under the lock, so
        /// callers can iterate it and call into children without holding the lock. Unlike most
        /// methods it does not call GetContent first.
        /// </summary>
        public List<BaseClass.SVUserControl> GetSVChildren()
        {
            List<BaseClass.SVUserControl> elements = new List<BaseClass.SVUserControl>();
            // When HasObjects is false the result is an empty list, never null.
            if (!HasObjects) { return elements; }

            lock (Objects)
            {
                foreach (UIElement child in Objects)
                {
                    if (child is BaseClass.SVUserControl)
                    {
                        elements.Add(child as BaseClass.SVUserControl);
                    }
                }
            }

            return elements;
        }

        /// <summary>
        /// Moves control one place toward the front. Returns false when it is already first or is
        /// not in the list, since an IndexOf of -1 fails the index &gt; 0 test.
        /// </summary>
        public bool MoveUp(BaseClass.SVUserControl control)
        {
            lock (Objects)
            {
                int index = Objects.IndexOf(control);
                if (index > 0)
                {
                    Objects.MoveTo(control, index - 1);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves control one place toward the end. Returns false when it is already last, and also
        /// for an empty list, where Count - 1 is -1.
        /// </summary>
        public bool MoveDown(BaseClass.SVUserControl control)
        {
            lock (Objects)
            {
                int index = Objects.IndexOf(control);
                if (index < Objects.Count - 1)
                {
                    Objects.MoveTo(control, index + 1);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hides this panel through the base SetHide with the third argument true, then walks the
        /// children. Nested panels repeat the whole walk, and other children get SetHide with the
        /// same arguments. It iterates the GetSVChildren snapshot, so children added during the
        /// walk are not included.
        /// </summary>
        public void SetHideListControl(TimeSpan delay, TimeSpan hideTime, bool hideImmediatly = false)
        {
            if (disposed) { return; }
            base.SetHide(delay, hideTime, true, hideImmediatly);
            foreach (BaseClass.SVUserControl element in GetSVChildren())
            {
                if (element is SVPanel)
                {
                    (element as SVPanel).SetHideListControl(delay, hideTime, hideImmediatly);
                }
                else
                {
                    element.SetHide(delay, hideTime, true, hideImmediatly);
                }
            }
        }

        /// <summary>
        /// Show counterpart of SetHideListControl: request lists and lists get SetBaseShow instead
        /// of SetShow. SVRequestList is tested before SVList, so an element matching both takes the
        /// request-list branch.
        /// </summary>
        public void SetShowListControl(TimeSpan delay, TimeSpan showTime)
        {
            if (disposed) { return; }
            base.SetShow(delay, showTime);
            foreach (BaseClass.SVUserControl element in GetSVChildren())
            {
                if (element is SVPanel)
                {
                    (element as SVPanel).SetShowListControl(delay, showTime);
                }
                else if (element is SVRequestList)
                {
                    (element as SVRequestList).SetBaseShow(delay, showTime);
                }
                else if (element is SVList)
                {
                    (element as SVList).SetBaseShow(delay, showTime);
                }
                else
                {
                    element.SetShow(delay, showTime);
                }
            }
        }

        /// <summary>
        /// Shows this panel at once over GetTime(). Only when CheckIfAnimateChildren is true does
        /// it call the four-argument ShowAll with previous true, which also walks up through the
        /// parents before showing the children.
        /// </summary>
        public void ShowAll()
        {
            if (disposed) { return; }
            base.SetShow(TimeSpan.Zero, GetTime());
            if (this.CheckIfAnimateChildren())
            {
                this.ShowAll(GetTime(), true, false, false);
            }
        }

        /// <summary>
        /// Hides this panel at once, then always hides the children, without climbing to the
        /// parents (previous false) and without forcing.
        /// </summary>
        public void HideAll()
        {
            if (disposed) { return; }
            base.SetHide(TimeSpan.Zero, GetTime(), false, false);
            this.HideAll(GetTime(), false, false, false);
        }

        /// <summary>
        /// When previous is true, the parent is hidden first if forced or currently showing. Each
        /// child is then hidden if forced or showing; with onlyNotransition set, only children
        /// without a transition qualify. Nested children recurse with previous false, so the walk
        /// never climbs again from below.
        /// </summary>
        public void HideAll(TimeSpan hideTime, bool previous, bool forceCommand, bool hideImmediatly, bool onlyNotransition = false)
        {
            if (previous)
            {
                BaseClass.SVUserControl baseControlParent = SVParent as BaseClass.SVUserControl;
                // When forceCommand is true the parent is hidden whatever its current state.
                if (forceCommand || (baseControlParent != null && baseControlParent.IsShowed))
                {
                    if (baseControlParent != null)
                    {
                        baseControlParent.Hide(TimeSpan.Zero, hideTime, true, hideImmediatly);
                        // Upward recursion passes previous true, so it keeps climbing through
                        // parent panels that have no transition. A parent that has a transition is
                        // still hidden, but the climb stops there.
                        if (!baseControlParent.HasTransition && baseControlParent is SVPanel) { (baseControlParent as SVPanel).HideAll(hideTime, true, forceCommand, hideImmediatly, true); }
                    }
                }
            }
            foreach (BaseClass.SVUserControl ctrl in this.GetSVChildren())
            {
                if (ctrl != null)
                {
                    // With onlyNotransition set, a child that has its own transition is skipped
                    // together with its whole subtree.
                    if (!onlyNotransition || (ctrl != null && !ctrl.HasTransition))
                    {
                        if (forceCommand || (ctrl != null && ctrl.IsShowed))
                        {
                            if (ctrl != null)
                            {
                                ctrl.Hide(TimeSpan.Zero, hideTime, true, hideImmediatly);
                                if (ctrl is SVPanel) { (ctrl as SVPanel).HideAll(hideTime, false, forceCommand, hideImmediatly, onlyNotransition); }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of HideAll. The parent is shown when forced, when hidden, or when it has no
        /// transition. With forceCommand set, a visible parent list is reset and a parent request
        /// list is updated. Each qualifying child is shown and refreshed the same way, and
        /// recursion follows CheckIfAnimateChildren.
        /// </summary>
        public void ShowAll(TimeSpan showTime, bool previous, bool forceCommand, bool onlyNotransition = false)
        {
            if (previous)
            {
                BaseClass.SVUserControl baseControlParent = SVParent as BaseClass.SVUserControl;
                // A parent without a transition is shown even when it is not hidden.
                if (forceCommand || (baseControlParent != null && baseControlParent.IsHidden) || (baseControlParent != null && !baseControlParent.HasTransition))
                {
                    if (baseControlParent != null)
                    {
                        baseControlParent.Show(TimeSpan.Zero, showTime);
                        if (forceCommand)
                        {
                            // IsHidden is read after Show has been called, so it reflects the
                            // state Show left.
                            if (baseControlParent is SVList && !baseControlParent.IsHidden)
                            {
                                (baseControlParent as SVList).ResetList();
                            }
                            if (baseControlParent is SVRequestList && !baseControlParent.IsHidden)
                            {
                                (baseControlParent as SVRequestList).Update();
                            }
                        }
                        // The upward walk continues only through parent panels that animate their
                        // children, and it then passes onlyNotransition as true.
                        if (baseControlParent.CheckIfAnimateChildren() && baseControlParent is SVPanel) { (baseControlParent as SVPanel).ShowAll(showTime, true, forceCommand, true); }
                    }
                }
            }
            foreach (BaseClass.SVUserControl ctrl in this.GetSVChildren())
            {
                if (!onlyNotransition || !ctrl.HasTransition)
                {
                    if (forceCommand || (ctrl != null && ctrl.IsHidden) || (ctrl != null && !ctrl.HasTransition))
                    {
                        if (ctrl != null)
                        {
                            ctrl.Show(TimeSpan.Zero, showTime);
                            if (forceCommand)
                            {
                                if (ctrl is SVList)
                                {
                                    (ctrl as SVList).ResetList();
                                }
                                if (ctrl is SVRequestList)
                                {
                                    (ctrl as SVRequestList).Update();
                                }
                            }
                            // Downward recursion passes previous false, so the walk never climbs
                            // back up from a child.
                            if (ctrl.CheckIfAnimateChildren() && ctrl is SVPanel) { (ctrl as SVPanel).ShowAll(showTime, false, forceCommand, onlyNotransition); }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls UpdateDB on this panel, then on every child, recursing through nested panels, so
        /// each control in the subtree receives UpdateDB once with the same forceUpdate flag.
        /// </summary>
        public void UpdateAllDB(bool forceUpdate)
        {
            if (disposed) { return; }
            UpdateDB(forceUpdate);
            foreach (BaseClass.SVUserControl ctrl in this.GetSVChildren())
            {
                // A nested panel is not given UpdateDB here, because its own UpdateAllDB calls
                // that as its first step.
                if (ctrl is SVPanel) { (ctrl as SVPanel).UpdateAllDB(forceUpdate); }
                else                { ctrl.UpdateDB(forceUpdate); }
            }
        }

        /// <summary>
        /// Disposes the subtree bottom up. Nested panels dispose their own children and then
        /// themselves, other SVUserControl children are disposed directly, and this panel is
        /// disposed last. An already disposed panel returns at once, so its children are not
        /// visited again.
        /// </summary>
        public void DisposeControls()
        {
            if (disposed) { return; }
            GetContent();

            lock (Objects)
            {
                foreach (FrameworkElement element in Objects)
                {
                    if (element is SVPanel)
                    {
                        (element as SVPanel).DisposeControls();
                    }
                    else if (element is BaseClass.SVUserControl)
                    {
                        (element as BaseClass.SVUserControl).Dispose();
                    }
                }
            }

            // This panel's Dispose runs after the loop, outside the lock.
            Dispose();
        }
    }
}
