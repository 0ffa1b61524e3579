/*
 * Keeps two tree views, one for the preview window and one for the play window, in step with the
 * controls those windows host, and turns tree actions back into window operations. Window events
 * for added, removed, cleared and selected controls queue work on this control's dispatcher, which
 * builds or replaces SVTreeViewItem nodes under one root item per tree and then releases an
 * optional semaphore so the sender can go on. In the other direction, tree clicks, context-menu
 * commands and root buttons select, move, resize, retype, clone or destroy controls through the
 * windows' own dispatchers. Several paths index Items[0] of a tree, so CreateTreeViewRoot must run
 * before controls arrive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using PriroNex.BaseClass;
using PriroNex.Class;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Markup;
using SkiaSharp.Views.WPF;
using System.ComponentModel;
using System.Runtime.Versioning;

namespace PriroNex.Controls
{
    /// <summary>
    /// Логика взаимодействия для Controls.xaml
    /// </summary>
	public partial class Controls : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Set only through the PlayWindow and PreviewWindow properties and null until the host
		/// assigns them; most handlers check for null before queuing work on a window's dispatcher.
		/// </summary>
		private PlayWindow _playWindow;
        private PreviewWindow _previewWindow;

        /// <summary>
        /// Root node of each tree; every control item hangs below it. A cleared tree gets a new
        /// root from AddPreviewRoot/AddPlayRoot instead of reusing this one, so code must read the
        /// field when it runs, because a reference kept from earlier points at a detached item.
        /// </summary>
        private SVTreeViewItem previewTreeViewItemRoot;
        private SVTreeViewItem playTreeViewItemRoot;

        /// <summary>
        /// Records which tree last had keyboard focus. It starts false, so the first focus on the
        /// preview tree also clears the selection in the play tree; the two GotFocus handlers
        /// deselect the other tree only when focus switches.
        /// </summary>
        private bool previewTreeViewControlsFocused;
        public event CopyControlHandler CopyControl;
        public event PasteControlHandler PasteControl;
        public event DeleteControlHandler DeleteControl;
        public event HideAllControlsHandler HideAllControls;

        public delegate void CopyControlHandler(object sender, EventArgs e);
        public delegate void PasteControlHandler(object sender, EventArgs e);
        public delegate void DeleteControlHandler(object sender, EventArgs e);
        public delegate void HideAllControlsHandler(object sender, EventArgs e);
        /// <summary>
        /// Backing field of LoadingPreviewControl; PlayAllButton_Click does nothing while it is
        /// true.
        /// </summary>
        private bool _loadingPreviewControl;

        /// <summary>
        /// Cached checkbox states. The window setters and the lambdas queued on the windows'
        /// dispatchers read these bools, not the checkboxes, which belong to this control's
        /// dispatcher.
        /// </summary>
        private bool isCheckBoxPreviewWindowVisible = true;
        private bool isCheckBoxPlayWindowVisible = true;

        List<Object> listOpenTreeView = new List<object>();
        /// <summary>
        /// Restores both visibility checkboxes from the stored settings and caches them before any
        /// window is assigned, because the window setters read the cached flags. LanguageChanged is
        /// a static event, so the handler added here keeps this control referenced until
        /// Controls_Closed removes it.
        /// </summary>
        public Controls()
        {
            InitializeComponent();

            // Removes any items the XAML declared; the real roots are added later by
            // CreateTreeViewRoot or the recreate methods.
            this.previewTreeViewControls.Items.Clear();
            this.playTreeViewControls.Items.Clear();

            this.checkBoxPreviewWindowVisible.IsChecked = PriroNexConfig.Instance.GetRegistryValue<bool>("PreviewWindowVisible");
            this.checkBoxPlayWindowVisible.IsChecked = PriroNexConfig.Instance.GetRegistryValue<bool>("PlayWindowVisible");

            this.isCheckBoxPreviewWindowVisible = checkBoxPreviewWindowVisible.IsChecked.Value;
            this.isCheckBoxPlayWindowVisible = checkBoxPlayWindowVisible.IsChecked.Value;
            MLRuntime.MLRuntime.LanguageChanged += new MLRuntime.MLRuntime.LanguageChangedDelegate(ml_UpdateControls2);

            PreviewExpander.Source = new BitmapImage(new Uri(@"/Resources/ExpanderLeft.png", UriKind.Relative));
            PlayExpander.Source = new BitmapImage(new Uri(@"/Resources/ExpanderLeft.png", UriKind.Relative));
        }

        /// <summary>
        /// Forces preview on and play off, and refreshes the cached flags directly, so a play
        /// window assigned afterwards in emulator, single-monitor mode starts hidden.
        /// </summary>
        public void ShowOnlyPreview()
        {
            this.checkBoxPreviewWindowVisible.IsChecked = true;
            this.checkBoxPlayWindowVisible.IsChecked = false;

            this.isCheckBoxPreviewWindowVisible = checkBoxPreviewWindowVisible.IsChecked.Value;
            this.isCheckBoxPlayWindowVisible = checkBoxPlayWindowVisible.IsChecked.Value;
        }

        /// <summary>
        /// Writes both checkbox states back under the keys the constructor reads. It returns at
        /// once when App.IsForCreateTemplate is set, which leaves the stored values untouched.
        /// </summary>
        public void SaveSettings()
        {
            if (App.IsForCreateTemplate)
                return;

            PriroNexConfig.Instance.SetRegistryValue<bool>("PreviewWindowVisible", this.checkBoxPreviewWindowVisible.IsChecked.Value);
            PriroNexConfig.Instance.SetRegistryValue<bool>("PlayWindowVisible", this.checkBoxPlayWindowVisible.IsChecked.Value);
        }

        /// <summary>
        /// Builds a new preview root from the PreviewRootItemTemplate resource. UpdateLayout
        /// generates the item's visuals, so FindVisualChild can reach the header's
        /// ContentPresenter, and ApplyTemplate makes the named buttons exist before their Click
        /// handlers are attached. A template without one of the names simply skips that handler.
        /// Each rebuild creates new button instances, so the handlers go onto fresh buttons, and
        /// ml_UpdateControls2 gives them their captions.
        /// </summary>
        private void AddPreviewRoot()
        {
            previewTreeViewItemRoot = new SVTreeViewItem();
            previewTreeViewItemRoot.HeaderTemplate = (HierarchicalDataTemplate)App.Current.FindResource("PreviewRootItemTemplate");
            previewTreeViewItemRoot.Name = "PreviewRoot";

            this.previewTreeViewControls.Items.Add(previewTreeViewItemRoot);
            this.previewTreeViewControls.UpdateLayout();
            
            ContentPresenter contentPresenter = GenericFunctions.FindVisualChild<ContentPresenter>(previewTreeViewItemRoot);
            if (contentPresenter != null)
                contentPresenter.ApplyTemplate();

            Button button = GenericFunctions.FindVisualChild<Button>(contentPresenter, "PlayAll");
            if(button!=null)
            button.Click += PlayAllButton_Click;

            button = GenericFunctions.FindVisualChild<Button>(contentPresenter, "HideAll");
            if (button != null)
            button.Click += PreviewHideAllButton_Click;

            button = GenericFunctions.FindVisualChild<Button>(contentPresenter, "ShowAll");
            if (button != null)
            button.Click += PreviewShowAllButton_Click;
            ml_UpdateControls2();
        }

        /// <summary>
        /// Same pattern as AddPreviewRoot, for the play tree, wiring DestroyAll, HideAll and
        /// ShowAll. An exception thrown by UpdateLayout is swallowed, and the lookups below then
        /// search whatever visuals were generated.
        /// </summary>
        private void AddPlayRoot()
        {
            playTreeViewItemRoot = new SVTreeViewItem();
            playTreeViewItemRoot.HeaderTemplate = (HierarchicalDataTemplate)App.Current.FindResource("PlayRootItemTemplate");
            playTreeViewItemRoot.Name = "PlayRoot";

            this.playTreeViewControls.Items.Add(playTreeViewItemRoot);     
            try
            {
            this.playTreeViewControls.UpdateLayout();
            }
            catch { }

            ContentPresenter contentPresenter = GenericFunctions.FindVisualChild<ContentPresenter>(playTreeViewItemRoot);
            if (contentPresenter != null)
                contentPresenter.ApplyTemplate();

            Button button = GenericFunctions.FindVisualChild<Button>(contentPresenter, "DestroyAll");
            if (button != null)
            button.Click += DestroyAllButton_Click;

            button = GenericFunctions.FindVisualChild<Button>(contentPresenter, "HideAll");
            if (button != null)
                 button.Click += PlayHideAllButton_Click;

            button = GenericFunctions.FindVisualChild<Button>(contentPresenter, "ShowAll");
            if (button != null)
                button.Click += PlayShowAllButton_Click;

            ml_UpdateControls2();
        }
   

		/// <summary>
		/// Read by PlayAllButton_Click, which ignores clicks while this is true.
		/// </summary>
		public bool LoadingPreviewControl
		{
			get { return _loadingPreviewControl; }
			set { _loadingPreviewControl = value; }
		}

		/// <summary>
		/// Assigning a different non-null window subscribes to its add, remove, clear and selection
		/// events, but only while its IsWindowInitialized is false; a window that is already
		/// initialized is stored without subscribing. Assigning null just clears the field.
		/// </summary>
		public PlayWindow PlayWindow
        {
            get { return _playWindow; }
            set
            {
                if (_playWindow != value)
                {
                    _playWindow = value;

                    if (_playWindow != null)
                    {
                        if (!_playWindow.IsWindowInitialized)
                        {
                            _playWindow.ControlAdded += new ShowWindow.ControlAddedHandler(PlayControlAdded);
                            _playWindow.ControlRemoved += new ShowWindow.ControlRemovedHandler(PlayControlRemoved);
                            _playWindow.AllControlRemoved += new ShowWindow.AllControlRemovedHandler(PlayAllControlRemoved);
                            _playWindow.SelectedElementChanged += new ShowWindow.SelectedElementChangedHandler(PlayWindowsSelectedElementChanged);

                            // In emulator mode the window starts hidden when the play checkbox is
                            // off, except in multi-monitor mode, where the checkbox itself is
                            // hidden. Outside emulator mode this setter hides the checkbox. Both
                            // branches show the scale slider and the zoom control.
                            if (_playWindow.Emulator)
                            {
                                if (!_playWindow.MultiMonitor)
                                {
                                    if (!isCheckBoxPlayWindowVisible)
                                    {
                                        // The window's Visibility is changed on the play window's
                                        // own dispatcher, while the checkbox and slider updates
                                        // below are queued on this control's dispatcher.
                                        _playWindow.Dispatcher.BeginInvoke((Action)(() =>
                                        {
                                            _playWindow.Visibility = Visibility.Hidden;
                                        }));

                                    }
                                }

                                this.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    if (_playWindow.MultiMonitor)
                                    {
                                        this.checkBoxPlayWindowVisible.Visibility = System.Windows.Visibility.Hidden;
                                    }
                                    else
                                    {
                                        this.checkBoxPlayWindowVisible.Visibility = System.Windows.Visibility.Visible;
                                    }
                                    this.playTreeViewScaleSlider.Visibility = System.Windows.Visibility.Visible;
                                    this.zoomPlayWindowVisible.Visibility = System.Windows.Visibility.Visible;
                                }));
                            }
                            else
                            {
                                this.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    this.checkBoxPlayWindowVisible.Visibility = System.Windows.Visibility.Hidden;
                                    this.playTreeViewScaleSlider.Visibility = System.Windows.Visibility.Visible;
                                    this.zoomPlayWindowVisible.Visibility = System.Windows.Visibility.Visible;
                                }));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike PlayWindow, any different non-null window is subscribed, including copy, paste,
        /// delete and info events, which are re-raised or shown from here. When the preview
        /// checkbox is off, the window is hidden directly instead of through its dispatcher.
        /// </summary>
        public PreviewWindow PreviewWindow
        {
            get { return _previewWindow; }
            set
            {
                if (_previewWindow != value)
                {
                    _previewWindow = value;

                    if (_previewWindow != null)
                    {
                        _previewWindow.ControlAdded += new ShowWindow.ControlAddedHandler(PreviewControlAdded);
                        _previewWindow.ControlRemoved += new ShowWindow.ControlRemovedHandler(PreviewControlRemoved);
                        _previewWindow.AllControlRemoved += new ShowWindow.AllControlRemovedHandler(PreviewAllControlRemoved);
                        _previewWindow.SelectedElementChanged += new ShowWindow.SelectedElementChangedHandler(PreviewWindowsSelectedElementChanged);
                        _previewWindow.CopyControl += new PreviewWindow.CopyControlHandler(_previewWindow_CopyControl);
                        _previewWindow.PasteControl += new PreviewWindow.PasteControlHandler(_previewWindow_PasteControl);
                        _previewWindow.DeleteControl += new PreviewWindow.DeleteControlHandler(_previewWindow_DeleteControl);
                        _previewWindow.Info += new ShowWindow.InfoHandler(_previewWindow_Info);
                        if (!isCheckBoxPreviewWindowVisible)
                        {
                            _previewWindow.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Shows the text carried by the window's Info event in a message box.
        /// </summary>
        private void _previewWindow_Info(object sender, EventArgsInfo e)
        {
            MessageBox.Show(e.Info);
        }
        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        /// <summary>
        /// Depth-first search for the item whose DataContext is the given element, compared by
        /// reference; returns the first match, or null. The foreach cast requires every item at
        /// every level to be an SVTreeViewItem.
        /// </summary>
        private SVTreeViewItem FindTreeViewItemFromControl(ItemCollection items, FrameworkElement uiElement)
        {
            SVTreeViewItem child = null;
            foreach (SVTreeViewItem childItem in items)
            {
                if (childItem.DataContext == uiElement)
                {
                    return childItem;
                }
                else
                {
                    child = FindTreeViewItemFromControl(childItem.Items, uiElement);
                    if (child != null)
                    {
                        return child;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Runs the insertion on this control's dispatcher and only then releases the event's
        /// semaphore, if one was given, so a sender waiting on it continues after the item exists.
        /// Preview additions never replace an old item (oldItem is null), but they keep the
        /// sender's FromFile flag and OldIndex position.
        /// </summary>
        private void PreviewControlAdded(object sender, EventArgsControlAdded e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                FrameworkElement uiElement = e.UIElement;
                FrameworkElement parent = e.Parent;

                this.AddUIElement(previewTreeViewControls, parent, uiElement, e.SelectControl, true, null, e.FromFile, e.OldIndex);
                                
                if(e.Signal!=null)
                e.Signal.Release();
            }));
        }

        /// <summary>
        /// Removes a subtree bottom-up. Children are always taken from index 0, because each
        /// recursive call deletes that child from Items. A child item is cleared through
        /// SVTreeViewItem.Clear and detached from its parent item. When the parent is the TreeView
        /// itself, as for a root, the whole tree's Items is emptied instead. The item must have a
        /// parent, which is why the single-control callers check Parent first.
        /// </summary>
        private void RemoveFromTreeView(SVTreeViewItem treeViewItem)
        {
            while (treeViewItem.Items.Count != 0)
            {
                this.RemoveFromTreeView((SVTreeViewItem)treeViewItem.Items[0]);
            }
            if (treeViewItem.Parent is SVTreeViewItem)
            {
                treeViewItem.Clear();
                ((SVTreeViewItem)treeViewItem.Parent).Items.Remove(treeViewItem);
            }
            else
            {
                ((TreeView)treeViewItem.Parent).Items.Clear();
            }
        }


        /// <summary>
        /// Deletes the subtree of the removed element. An element without an item, or an item that
        /// is already detached, is ignored, and nothing happens while the application is closing.
        /// </summary>
        private void PreviewControlRemoved(object sender, EventArgsControlRemoved e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
           {
               if (App.Closing)
                   return;

               SVTreeViewItem treeViewItem = FindTreeViewItemFromControl(previewTreeViewControls.Items, e.UIElement);
               if (treeViewItem != null)
               {
                   if (treeViewItem.Parent != null)
                   {
                       RemoveFromTreeView(treeViewItem);
                   }

               }
           }));
        }

        /// <summary>
        /// Discards the whole preview tree by removing its root and builds a fresh root. It then
        /// runs pending finalizers and forces a full collection (GetTotalMemory(true) also
        /// collects), so the released items and controls are reclaimed at once.
        /// </summary>
        private void PreviewAllControlRemoved(object sender, System.EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (App.Closing)
                    return;

                this.RemoveFromTreeView(previewTreeViewItemRoot);
                this.AddPreviewRoot();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.GetTotalMemory(true);
            }));
        }

        /// <summary>
        /// The selected element is read right away on the calling thread, while the tree change is
        /// queued. When nothing is selected, the root item at Items[0] is selected instead; an
        /// element that has no item leaves the tree selection as it is.
        /// </summary>
        private void PreviewWindowsSelectedElementChanged(object sender, System.EventArgs e)
        {

            FrameworkElement fw = ((IShowWindow)sender).GetSelectedElement();

            if (fw == null)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (App.Closing)
                        return;

                    ((SVTreeViewItem)this.previewTreeViewControls.Items[0]).IsSelected = true;
                }));
                return;
            }

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (App.Closing)
                    return;

                SVTreeViewItem treeViewItem = FindTreeViewItemFromControl(previewTreeViewControls.Items, fw);
                if (treeViewItem != null)
                    treeViewItem.IsSelected = true;

            }));
        }

        /// <summary>
        /// Empties the preview tree and adds a new root on the tree's dispatcher, and does nothing
        /// until a preview window is assigned. Unlike PreviewAllControlRemoved, the old items are
        /// dropped without being cleared one by one through RemoveFromTreeView.
        /// </summary>
        public void PreviewRecreateTreeView()
        {
            if (this._previewWindow != null)
            {
                this.previewTreeViewControls.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (App.Closing)
                        return;

                    this.previewTreeViewControls.Items.Clear();
                    AddPreviewRoot();
                }));
            }
        }

		/// <summary>
		/// Collapses the item and all its descendants, children first; a null item is ignored.
		/// </summary>
		private void CollapseChildren(SVTreeViewItem treeViewItem)
		{
			if (treeViewItem == null)
				return;

			if (treeViewItem.Items.Count != 0)
			{
				foreach (SVTreeViewItem childItem in treeViewItem.Items)
				{
					CollapseChildren(childItem);
				}
			}
			treeViewItem.IsExpanded = false;
		}

        /// <summary>
        /// Play additions pass e.OldItem, so an existing item can be replaced in place, and pass
        /// fromFile as false. The semaphore is released after the insertion.
        /// </summary>
        private void PlayControlAdded(object sender, EventArgsControlAdded e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                FrameworkElement uiElement = e.UIElement;
                FrameworkElement parent = e.Parent;

                this.AddUIElement(playTreeViewControls, parent, uiElement, e.SelectControl, true, e.OldItem,false);

                if (e.Signal != null)
                e.Signal.Release();

           }));
        }

        /// <summary>
        /// Same removal as PreviewControlRemoved, for the play tree.
        /// </summary>
        private void PlayControlRemoved(object sender, EventArgsControlRemoved e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (App.Closing)
                    return;

                FrameworkElement fw = e.UIElement;

                SVTreeViewItem treeViewItem = FindTreeViewItemFromControl(playTreeViewControls.Items, fw);
                if (treeViewItem != null)
                    if (treeViewItem.Parent != null)
                        this.RemoveFromTreeView(treeViewItem);
            }));
        }

        /// <summary>
        /// Play-tree counterpart of PreviewAllControlRemoved, with the same root rebuild and forced
        /// collection.
        /// </summary>
        private void PlayAllControlRemoved(object sender, System.EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (App.Closing)
                    return;

                this.RemoveFromTreeView(playTreeViewItemRoot);
                this.AddPlayRoot();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.GetTotalMemory(true);
            }));
        }

        /// <summary>
        /// Selects the play-tree item of the window's selected element on this control's
        /// dispatcher; nothing changes when no item matches.
        /// </summary>
        private void PlayWindowsSelectedElementChanged(object sender, System.EventArgs e)
        {
            FrameworkElement fw = ((IShowWindow)sender).GetSelectedElement();

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (App.Closing)
                    return;
                SVTreeViewItem treeViewItem = FindTreeViewItemFromControl(playTreeViewControls.Items, fw);
                if (treeViewItem != null)
                    treeViewItem.IsSelected = true;

            }));
        }

        /// <summary>
        /// Play-tree counterpart of PreviewRecreateTreeView: the tree is emptied and given a new
        /// root, but only when a play window is assigned.
        /// </summary>
        public void PlayRecreateTreeView(bool createTreeViewFromControl)
        {
            if (this._playWindow != null)
            {
                this.playTreeViewControls.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (App.Closing)
                        return;

                    this.playTreeViewControls.Items.Clear();
                    AddPlayRoot();
                }));
			}
        }

        /// <summary>
        /// Builds a detached item for an SVUserControl, with the control's own template as
        /// HeaderTemplate and the control as DataContext, which is the key that
        /// FindTreeViewItemFromControl matches on. Any other element yields null, which
        /// AddUIElement and CreateTreeViewFromControl use to skip it.
        /// </summary>
        private SVTreeViewItem GetTreeViewItem(FrameworkElement uiElement)
        {
            if (!(uiElement is SVUserControl))
                return null;

            SVTreeViewItem treeViewItem = new SVTreeViewItem();
            treeViewItem.HeaderTemplate = (DataTemplate)((SVUserControl)uiElement).GetHierarchicalDataTemplate();
            treeViewItem.DataContext = uiElement;

            
            return treeViewItem;
        }

        /// <summary>
        /// Makes the clicked item's element the preview window's selection, set on that window's
        /// dispatcher. Nothing is set while the application is closing, when no window is assigned,
        /// or while the window is loading a control.
        /// </summary>
        private void previewTreeViewItem_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SVTreeViewItem submittedTreeViewItem = sender as SVTreeViewItem;
            FrameworkElement uiElement = submittedTreeViewItem.DataContext as FrameworkElement;
            this._previewWindow.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (App.Closing)
                    return;

                    if (this._previewWindow == null)
                        return;

                    if (_previewWindow.LoadingControl)
                        return;

                    this._previewWindow.SelectedElement = uiElement;

            }), null);
        }

        /// <summary>
        /// Expands the item and every TreeViewItem above it, scrolling each into view, and stops at
        /// the TreeView.
        /// </summary>
        private void ExpandParent(TreeViewItem item)
        {
            item.IsExpanded = true;
            item.BringIntoView();
            if (item.Parent != null && item.Parent is TreeViewItem)
            {
                ExpandParent(((System.Windows.Controls.TreeViewItem)item.Parent));
            }
        }

        /// <summary>
        /// Creates the item for fwElement and places it under the item of parent, or under the root
        /// when parent has no item. It then recurses into panel children and wires the control to
        /// its item. A null fwElement or a non-SVUserControl returns null without changes. The
        /// window events pass rootControl as true and the recursive calls pass false, so the reset
        /// queued at the end runs once per added subtree.
        /// </summary>
        public SVTreeViewItem AddUIElement(TreeView treeView, FrameworkElement parent, FrameworkElement fwElement, bool selectControl,bool rootControl,SVTreeViewItem oldItem, bool fromFile, int? oldIndex = null)
        {
            SVTreeViewItem treeViewItem = null;
            if (fwElement != null)
            {
                SVTreeViewItem parentTreeViewItem = FindTreeViewItemFromControl(treeView.Items, parent);
                treeViewItem = this.GetTreeViewItem(fwElement);
                if (treeViewItem == null)
                    return null;
                SetItemInfo(fwElement, treeViewItem);

                // The item is hosted briefly in the dummy tree so WPF generates its visuals before
                // it goes into the real tree. It is removed again before placement, because an
                // item can belong to only one parent.
                this.dummyTreeViewControls.Items.Add(treeViewItem);
                this.dummyTreeViewControls.Items.Refresh();

                this.dummyTreeViewControls.UpdateLayout();
                treeViewItem.UpdateLayout();
                ContentPresenter contentPresenter = GenericFunctions.FindVisualChild<ContentPresenter>(treeViewItem);

                this.dummyTreeViewControls.Items.Remove(treeViewItem);
                if (parentTreeViewItem != null)
                {
                    // New item: its Index is one past the Index of the last sibling (a last
                    // sibling with Index 4 gives 5); with no siblings it keeps its default. A null
                    // or -1 oldIndex appends; any other value inserts at that position, which must
                    // lie between 0 and Count.
                    if (oldItem == null)
                    {
                        if (parentTreeViewItem.Items.Count != 0)
                            treeViewItem.Index = ((SVTreeViewItem)parentTreeViewItem.Items[parentTreeViewItem.Items.Count - 1]).Index + 1;

                        if (oldIndex == null || (oldIndex != null && oldIndex == -1))
                            parentTreeViewItem.Items.Add(treeViewItem);
                        else
                            parentTreeViewItem.Items.Insert(oldIndex.Value, treeViewItem);
                    }
                    else
                    {
                        // Replacement: the new item takes the old item's Index and its position,
                        // from oldIndex when given, otherwise from the old item's current place.
                        // An old item at position 2 of 4 is removed and the new item is inserted
                        // at 2, so the order is kept; -1, for an old item not among the children,
                        // appends.
                        treeViewItem.Index = oldItem.Index;
                        int index;
                        if (oldIndex != null)
                            index = oldIndex.Value;
                        else
                            index = parentTreeViewItem.Items.IndexOf(oldItem);
                        parentTreeViewItem.Items.Remove(oldItem);

                        if (index == -1)
                            parentTreeViewItem.Items.Add(treeViewItem);
                        else
                            parentTreeViewItem.Items.Insert(index, treeViewItem);
                    }

                    // Items loaded from a file, and any play-tree item, collapse the parent's
                    // subtree unless the parent is the root. Interactive preview additions instead
                    // expand every ancestor, so the new item can be seen.
                    if (fromFile || treeView == this.playTreeViewControls)
                    {
                        if (parentTreeViewItem != (SVTreeViewItem)treeView.Items[0])
                            CollapseChildren(parentTreeViewItem);
                    }
                    else
                    {
                        ExpandParent(treeViewItem);
                    }
                }
                else
                {
                    // No parent item: the element goes directly under the root item, Items[0] of
                    // the tree. oldIndex is not used on this path, and a replacement keeps the old
                    // item's position as found by IndexOf.
                    if (oldItem == null)
                    {
                        ((SVTreeViewItem)treeView.Items[0]).Items.Add(treeViewItem);
                    }
                    else
                    {
                        treeViewItem.Index = oldItem.Index;
                        int index = ((SVTreeViewItem)treeView.Items[0]).Items.IndexOf(oldItem);
                        ((SVTreeViewItem)treeView.Items[0]).Items.Remove(oldItem);

                        if (index == -1)
                            ((SVTreeViewItem)treeView.Items[0]).Items.Add(treeViewItem);
                        else
                            ((SVTreeViewItem)treeView.Items[0]).Items.Insert(index, treeViewItem);
                    }

                    ExpandParent(treeViewItem);
                }
                 // The presenter is looked up again now that the item lives in the real tree, and
                 // its template and layout are forced before it is handed to SetEvents.
                 contentPresenter = GenericFunctions.FindVisualChild<ContentPresenter>(treeViewItem);
                 contentPresenter.ApplyTemplate();
                 contentPresenter.UpdateLayout();
                 treeView.UpdateLayout();

                    SVUserControl svUserControl = fwElement as SVUserControl;

                    // Panel children are first copied into a list, so the recursive calls, which
                    // pump the dispatcher through DoEvents2, walk a fixed snapshot. Only
                    // SVUserControl children get items; each is added as a non-root, with no old
                    // item, and appended in order.
                    if (fwElement is SVPanel)
                    {
                        SVPanel panel = fwElement as SVPanel;
                        if (panel.GetObjects() != null)
                        {
                            List<UIElement> children = new List<UIElement>();
                            foreach (UIElement element in panel.GetObjects())
                            {
                                children.Add(element);
                            }
                            for (int i = 0; i < children.Count; i++)
                            {
                                FrameworkElement element = children[i] as FrameworkElement;
                                if (element is SVUserControl)
                                {
                                   
                                        AddUIElement(treeView, fwElement, element, selectControl, false, null,fromFile);
                                }
                            }
                        }
                    }

                // Lets pending dispatcher work at Render priority run before the control is wired
                // to its item.
                GenericFunctions.DoEvents2(System.Windows.Threading.DispatcherPriority.Render);

                // Preview items get PlayButton_Click as their action and play items get
                // DestroyButton_Click, with the boolean marking the play side. svUserControl is
                // non-null here, because GetTreeViewItem returns an item only for an
                // SVUserControl.
                if (treeView == this.previewTreeViewControls)
                {
                    svUserControl.SetEvents(contentPresenter, this.previewTreeViewItemRoot, treeViewItem, new Action<SVUserControl, bool, System.Threading.SemaphoreSlim>(PlayButton_Click), false, rootControl, fromFile);
                }
                else
                {
                    svUserControl.SetEvents(contentPresenter, this.playTreeViewItemRoot, treeViewItem, new Action<SVUserControl, bool, System.Threading.SemaphoreSlim>(DestroyButton_Click), true, rootControl, fromFile);
                }
                // For the top-level control only, the tree, name and state resets are queued on
                // the control's dispatcher, so they run after this call returns and after all
                // child items exist.
                if (rootControl)
                {
                    bool isPlayWindow = treeView != this.previewTreeViewControls;
                    svUserControl.Dispatcher.BeginInvoke((Action)(() =>
                     {
                        svUserControl.UpdateTree();
                        svUserControl.ResetControlName(null, 0, false);
                        svUserControl.ResetControl(this, true, isPlayWindow , fromFile);
                     }));
                }
                // Selection is applied last, once the item and its children are in place.
                if (selectControl)
                    treeViewItem.IsSelected = true;
            }
            return treeViewItem;
        }


        /// <summary>
        /// Finds, on the play window's dispatcher at Send priority, the canvas child that matches
        /// reference, then wires it to newTreeViewItem and shows or hides it. Values travel as
        /// BeginInvoke arguments rather than captured locals, and the root passed on is the play
        /// root at the time of the call. When no match exists yet, it waits 10 ms and queues itself
        /// again with the same arguments, repeating until the element appears or the application
        /// closes.
        /// </summary>
        private void CheckReference(bool rootControl, bool fromFile, SVTreeViewItem newTreeViewItem, ContentPresenter contentPresenter, SVUserControl svUserControl, string reference, int i, PlayWindow playWindow, bool showControlIfNoTransition)
        {
             playWindow.Dispatcher.BeginInvoke((Action<SVUserControl, ContentPresenter, SVTreeViewItem, SVTreeViewItem, bool, bool, int, string, bool>)((svUserControlA, contentPresenterA, rootA, treeViewItemA, rootControlA, fromFileA, playWindowIndexA, referenceA, showControlIfNoTransitionA) =>
             {
                 if (App.Closing)
                     return;

                 SVUserControl referenceElement;

                 // The canvas children are copied to a list before FindReference searches them.
                 List<FrameworkElement> list = new List<FrameworkElement>();
                 foreach (FrameworkElement element in playWindow.xCanvas.Children)
                 {
                     list.Add(element);
                 }

                 referenceElement = GenericFunctions.FindReference(list, referenceA);
                 if (referenceElement == null)
                 {
                     GenericFunctions.Wait(10);
                     CheckReference(rootControlA, fromFileA, treeViewItemA, contentPresenterA, svUserControlA, referenceA, playWindowIndexA, playWindow, showControlIfNoTransitionA);
                     
                     return;
                 }
                 // Once found, the element is renamed with the play-window index. It is then given
                 // the play-side DestroyButton_Click action on this control's dispatcher at Render
                 // priority, and its state setup follows on the control's own dispatcher.
                 referenceElement.ResetControlName(null, playWindowIndexA, false);
                 this.Dispatcher.BeginInvoke((Action<SVUserControl, SVUserControl, ContentPresenter, SVTreeViewItem, SVTreeViewItem, bool, bool, int, bool>)((svUserControlB, referenceElementB, contentPresenterB, rootB, treeViewItemB, rootControlB, fromFileB, playWindowIndexB, showControlIfNoTransitionB) =>
                 {
                     referenceElementB.SetEvents(contentPresenterB, rootB, treeViewItemB, new Action<SVUserControl, bool, System.Threading.SemaphoreSlim>(DestroyButton_Click), true, rootControlB, fromFileB);                 
                     svUserControlB.Dispatcher.BeginInvoke((Action)(() =>
                     {
                        if (rootControlB)
                            svUserControlB.ResetControl(this, true, false, fromFileB);

                        if (svUserControlB is SVList && !svUserControlB.IsHidden)
                        {
                            (svUserControlB as SVList).ResetList();
                        }

                        // TransitionIndex 0 shows the control at once, at time zero, when it has
                        // no parent or its parent is already showed, and then, if asked, shows the
                        // rest of the subtree; if the parent is not showed, the subtree is hidden.
                        // Any other TransitionIndex hides the subtree.
                        if (svUserControlB.TransitionIndex == 0)
                        {
                            if (svUserControlB.SVParent == null || ((SVUserControl)svUserControlB.SVParent).IsShowed)
                            {

                                GenericFunctions.UpdateAllDB(treeViewItemB, true);
                                svUserControlB.Show(TimeSpan.Zero, Globals.Instance.GlobalStopWatch.Elapsed);
                                treeViewItemB.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    if (showControlIfNoTransitionB)
                                        GenericFunctions.ShowAll(Globals.Instance.GlobalStopWatch.Elapsed, treeViewItemB, true, true, false);

                                }));
                            }
                            else
                            {
                                treeViewItemB.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    GenericFunctions.HideAll(Globals.Instance.GlobalStopWatch.Elapsed, treeViewItemB, true, true, true, false);
                                }));
                            }
                        }
                        else
                        {
                            treeViewItemB.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                GenericFunctions.HideAll(Globals.Instance.GlobalStopWatch.Elapsed, treeViewItemB, true, true, true, false);
                            }));
                        }
                     }));
                     // Runs right after the setup is queued, so the item is collapsed before that
                     // queued show or hide runs.
                     this.CollapseChildren(treeViewItemB);
                 }), System.Windows.Threading.DispatcherPriority.Render, svUserControlA, referenceElement, contentPresenterA, rootA, treeViewItemA, rootControlA, fromFileA, playWindowIndexA, showControlIfNoTransitionA);
             }), System.Windows.Threading.DispatcherPriority.Send, svUserControl, contentPresenter, playTreeViewItemRoot, newTreeViewItem, rootControl, fromFile, i, reference, showControlIfNoTransition);
        }

        /// <summary>
        /// Sets the item's Header, which is String.Empty for any non-null control.
        /// </summary>
        private void SetItemInfo(FrameworkElement control, SVTreeViewItem treeViewItem)
        {
            if (treeViewItem == null)
                return;

            FrameworkElement fw = control;
            string value;
            String type = control.GetType().Name;
            if (fw != null)
            {
                value = String.Empty;
            }
            else
            {
                value = control.ToString();
            }
            treeViewItem.Header = value;
        }

        /// <summary>
        /// Builds items for an element's logical children over several dispatcher turns. One turn
        /// reads the children, and each child is added in its own queued call, which then recurses
        /// for that child, so a deep tree fills in gradually. Children that are not SVUserControl
        /// get no item and are not descended into. The foreach cast requires each logical child to
        /// be a FrameworkElement.
        /// </summary>
        private void CreateTreeViewFromControl(FrameworkElement parent, int level, SVTreeViewItem parentTreeViewItem)
        {
            DependencyObject doParent = parent;

            if (parent == null)
                return;
            SetItemInfo(parent, parentTreeViewItem);
            doParent.Dispatcher.BeginInvoke((Action)delegate
            {
                if (App.Closing)
                    return;

                foreach (FrameworkElement child in LogicalTreeHelper.GetChildren(doParent))
                {
                    parentTreeViewItem.Dispatcher.BeginInvoke((Action)delegate
                    {
                        if (App.Closing)
                            return;

                        SVTreeViewItem treeViewItem = GetTreeViewItem(child);
                        if (treeViewItem != null)
                        {
                            parentTreeViewItem.Items.Add(treeViewItem);
                            CreateTreeViewFromControl(child, level + 1, treeViewItem);
                        }

                    });
                }
            });
        }

        /// <summary>
        /// Refreshes data for the whole preview tree, then plays it; ignored while a preview
        /// control is loading.
        /// </summary>
        private void PlayAllButton_Click(object sender, RoutedEventArgs e)
        {
			if (this._loadingPreviewControl)
				return;

			GenericFunctions.UpdateAllDB(previewTreeViewItemRoot, false);
            GenericFunctions.PlayAll(previewTreeViewItemRoot, false, true);
        }

        /// <summary>
        /// Raises HideAllControls with the preview window as sender before hiding the preview
        /// tree's controls.
        /// </summary>
        private void PreviewHideAllButton_Click(object sender, RoutedEventArgs e)
        {
            OnHideAllControls(_previewWindow);

            GenericFunctions.HideAll(Globals.Instance.GlobalStopWatch.Elapsed, previewTreeViewItemRoot, false, true, false, false);
        }

        private void PreviewShowAllButton_Click(object sender, RoutedEventArgs e)
        {
            GenericFunctions.UpdateAllDB(previewTreeViewItemRoot, false);
            GenericFunctions.ShowAll(Globals.Instance.GlobalStopWatch.Elapsed, previewTreeViewItemRoot, false, false, false);
        }

        /// <summary>
        /// Play-side Hide All: the event is raised with the play window as sender, then the play
        /// tree is hidden with its own set of flags.
        /// </summary>
        private void PlayHideAllButton_Click(object sender, RoutedEventArgs e)
        {
            OnHideAllControls(_playWindow);
            GenericFunctions.HideAll(Globals.Instance.GlobalStopWatch.Elapsed, playTreeViewItemRoot, false, false, false, false);
        }

        private void PlayShowAllButton_Click(object sender, RoutedEventArgs e)
        {
            GenericFunctions.ShowAll(Globals.Instance.GlobalStopWatch.Elapsed, playTreeViewItemRoot, false, false, false);
        }

        /// <summary>
        /// Clears every play-window control, but only after the user answers Yes in the
        /// confirmation box.
        /// </summary>
        private void DestroyAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(MultiLang.ml.ml_string(140, "Destroy all object?"), String.Empty, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (_playWindow != null)
                    _playWindow.ClearControls();
            }
        }

        /// <summary>
        /// Depth-first search by item Name; returns true with the first match, otherwise false with
        /// findItem set to null. The comparison uses string equality, so it is case-sensitive.
        /// </summary>
        private bool FindControlByName(ItemCollection items, String reference, out SVTreeViewItem findItem)
        {
            foreach (SVTreeViewItem treeViewItem in items)
            {
                if (treeViewItem.Name == reference)
                {
                    findItem = treeViewItem;
                    return true;
                }
                else
                {
                    if (FindControlByName(treeViewItem.Items, reference, out findItem))
                    {
                        return true;
                    }
                }
            }
            findItem = null;
            return false;
        }

        /// <summary>
        /// Copies a preview control to the play window in four queued hops. It reads the control's
        /// Reference on the control's dispatcher, then finds the play item whose Name equals it.
        /// Next it serializes the control to XAML on the preview window's dispatcher. Last, it
        /// calls Clone on the play window's dispatcher with that text, the matching item (null if
        /// none), and the caller's async flag and semaphore. No Clone call is made when no play
        /// window is assigned.
        /// </summary>
        public void PlayButton_Click(SVUserControl control, bool async, System.Threading.SemaphoreSlim signal)
        {
            String reference = String.Empty;
            SVTreeViewItem findItem;
            bool exist = false;

            control.Dispatcher.BeginInvoke((Action)delegate
            {
                reference = control.Reference;
                playTreeViewControls.Dispatcher.BeginInvoke((Action)delegate
                {

                    exist = FindControlByName(playTreeViewControls.Items, reference, out findItem);
                    this.Dispatcher.BeginInvoke((Action)delegate
                    {
                        this._previewWindow.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                DynloadXaml.XamlUtility xamlUtility = new DynloadXaml.XamlUtility();
                                xamlUtility.Content = control;

                                System.Text.StringBuilder controlString;
                                xamlUtility.SaveContentToStringBuilder(false, String.Empty, out controlString);
                                xamlUtility.Content = null;

                                if (_playWindow != null)
                                {
                                    _playWindow.Dispatcher.BeginInvoke((Action)(() =>
                                        {
                                            _playWindow.Clone(controlString, findItem, async, signal);
                                        }));
                                }
                            }));
                    });
                });
            });
        }

        /// <summary>
        /// Removes the control from the play window on that window's dispatcher; does nothing
        /// without a play window.
        /// </summary>
        public void DestroyButton_Click(SVUserControl control, bool async, System.Threading.SemaphoreSlim signal)
        {
            if (_playWindow != null)
            {
                this._playWindow.Dispatcher.BeginInvoke((Action)(() =>
                {
                    _playWindow.RemoveControl(control);
                }));
            }
        }

        /// <summary>
        /// Selects the item under the pointer for any mouse button before the tree's own handling,
        /// so a right-click also changes the selection before the context menu opens.
        /// </summary>
        private void previewTreeViewControls_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SVTreeViewItem item = TreeViewItemFromUIElement(previewTreeViewControls, e.OriginalSource as UIElement);
            if (item != null)
            {
                item.IsSelected = true;
            }
        } 

        private void playTreeViewControls_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SVTreeViewItem item = TreeViewItemFromUIElement(playTreeViewControls, e.OriginalSource as UIElement);
            if (item != null)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest SVTreeViewItem. It
        /// returns null when the source is not a UIElement, or when the walk reaches a parent that
        /// is not one. Only the element's ancestry is used.
        /// </summary>
        public SVTreeViewItem TreeViewItemFromUIElement(TreeView treeView, UIElement element)
        {
            UIElement elementCur = element;
            while (elementCur != null)
            {
                if (elementCur is SVTreeViewItem)
                {
                    return elementCur as SVTreeViewItem;
                }
                elementCur = VisualTreeHelper.GetParent(elementCur as DependencyObject) as UIElement;
            }
            return null;
        }

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Adds a root only to a tree that is still empty, so calling this again changes nothing.
        /// </summary>
        public void CreateTreeViewRoot()
        {
            if (this.previewTreeViewControls.Items.Count == 0)
            {
                AddPreviewRoot();
            }
            if (this.playTreeViewControls.Items.Count == 0)
            {
                AddPlayRoot();
            }
        }

        /// <summary>
        /// Mirrors the tree selection into the preview window. The element is the item's
        /// SVUserControl; it is null when the new selection is not an SVTreeViewItem or has no
        /// control. It is applied, with an adorner refresh, on the window's dispatcher unless the
        /// window is loading a control.
        /// </summary>
        private void previewTreeViewControls_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this._previewWindow != null)
            {

                FrameworkElement fw = null;
                if (e.NewValue is SVTreeViewItem)
                {
                    SVTreeViewItem itemNew = e.NewValue as SVTreeViewItem;
                    if (itemNew.SVUserControl != null && itemNew.SVUserControl is FrameworkElement)
                        fw = itemNew.SVUserControl;
                }

                this._previewWindow.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (App.Closing)
                        return;

                        if (this._previewWindow == null)
                            return;
                        if (_previewWindow.LoadingControl)
                            return;

                        this._previewWindow.SelectedElement = fw;
                        this._previewWindow.UpdateAdorner();
                }));
            }
        }

        /// <summary>
        /// Reads IsChecked instead of assuming true, so the same handler works for checking and
        /// unchecking. The window's visibility is then set on the window's own dispatcher from the
        /// cached flag.
        /// </summary>
        private void checkBoxPreviewWindowVisible_Checked(object sender, RoutedEventArgs e)
        {
            this.isCheckBoxPreviewWindowVisible = this.checkBoxPreviewWindowVisible.IsChecked.Value;

            if (this._previewWindow != null)
                this._previewWindow.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (!isCheckBoxPreviewWindowVisible)
                    {
                        this._previewWindow.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        this._previewWindow.Visibility = System.Windows.Visibility.Visible;
                    }
                }));
        }

        /// <summary>
        /// Play-window counterpart of the preview checkbox handler.
        /// </summary>
        private void checkBoxPlayWindowVisible_Checked(object sender, RoutedEventArgs e)
        {
            this.isCheckBoxPlayWindowVisible = this.checkBoxPlayWindowVisible.IsChecked.Value;

            if (this._playWindow != null)
                this._playWindow.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (!isCheckBoxPlayWindowVisible)
                    {
                        this._playWindow.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                        this._playWindow.Visibility = System.Windows.Visibility.Visible;
                }));
        }
       
        #region Multi Lang Update Controls

        /// <summary>
        /// Puts the root buttons and both context menus into the current language. Buttons are
        /// looked up by name and skipped if absent, but menu headers are set by position, so the
        /// XAML menus must keep these items in this order: preview items 0 to 7, play items 0 to 2.
        /// Runs on every language change and after each root rebuild, since new roots have
        /// unlabeled buttons.
        /// </summary>
        protected virtual void ml_UpdateControls2()
        {
            Control control = null;
            ContentPresenter contentPresenter = null;

            if (this.playTreeViewItemRoot != null)
            {
                contentPresenter = GenericFunctions.FindVisualChild<ContentPresenter>(playTreeViewItemRoot);
                control = GenericFunctions.FindVisualChild<Button>(contentPresenter, "DestroyAll");
                if (control != null)
                {
                    ((Button)control).Content = MultiLang.ml.ml_string(45, "Destroy All"); // "Destroy All";
                }
                control = GenericFunctions.FindVisualChild<Button>(contentPresenter, "HideAll");
                if (control != null)
                {
                    ((Button)control).Content = MultiLang.ml.ml_string(44, "Hide All"); //  "Hide All";
                }
                control = GenericFunctions.FindVisualChild<Button>(contentPresenter, "ShowAll");
                if (control != null)
                {
                    ((Button)control).Content = MultiLang.ml.ml_string(351, "Show All"); // "Show All";
                }
                  }
            if (this.previewTreeViewItemRoot != null)
            {
                contentPresenter = GenericFunctions.FindVisualChild<ContentPresenter>(previewTreeViewItemRoot);
                control = GenericFunctions.FindVisualChild<Button>(contentPresenter, "PlayAll");
                if (control != null)
                {
                    ((Button)control).Content = MultiLang.ml.ml_string(143, "Play All"); //  "Play All";
                }
                control = GenericFunctions.FindVisualChild<Button>(contentPresenter, "HideAll");
                if (control != null)
                {
                    ((Button)control).Content = MultiLang.ml.ml_string(44, "Hide All"); //  "Hide All";
                }
                control = GenericFunctions.FindVisualChild<Button>(contentPresenter, "ShowAll");
                if (control != null)
                {
                    ((Button)control).Content = MultiLang.ml.ml_string(351, "Show All"); //  "Show All";
                }
            }
            ContextMenu menu = this.previewTreeViewControls.Resources["PreviewTreeViewPopup"] as ContextMenu;
            if (menu != null)
            {
                ((MenuItem)menu.Items[0]).Header = MultiLang.ml.ml_string(23, "Move up"); //  "Move up";
                ((MenuItem)menu.Items[1]).Header = MultiLang.ml.ml_string(22, "Move down"); //  "Move down";
                ((MenuItem)menu.Items[2]).Header = MultiLang.ml.ml_string(444, "Resize X"); //  "Resize X";
                ((MenuItem)menu.Items[3]).Header = MultiLang.ml.ml_string(445, "Resize Y"); //  "Resize Y";
                ((MenuItem)menu.Items[4]).Header = MultiLang.ml.ml_string(456, "Center X"); //  "Center X";
                ((MenuItem)menu.Items[5]).Header = MultiLang.ml.ml_string(457, "Center Y"); //  "Center Y";
                ((MenuItem)menu.Items[6]).Header = MultiLang.ml.ml_string(431, "Opacity"); //  "Opacity";
                ((MenuItem)menu.Items[7]).Header = MultiLang.ml.ml_string(724, "Change type");
                  }
            menu = this.playTreeViewControls.Resources["PlayTreeViewPopup"] as ContextMenu;
            if (menu != null)
            {
                ((MenuItem)menu.Items[0]).Header = MultiLang.ml.ml_string(23, "Move up"); //  "Move up";
                ((MenuItem)menu.Items[1]).Header = MultiLang.ml.ml_string(22, "Move down"); //  "Move down";
                ((MenuItem)menu.Items[2]).Header = MultiLang.ml.ml_string(484, "Reset Order"); //  "Reset Order";
                  
            }
        }
        #endregion

        private void contextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }

        /// <summary>
        /// Removes the language handler added in the constructor; because the event is static,
        /// leaving it attached keeps this control referenced.
        /// </summary>
        public void Controls_Closed(object sender, EventArgs e)
        {
            MLRuntime.MLRuntime.LanguageChanged -= new MLRuntime.MLRuntime.LanguageChangedDelegate(ml_UpdateControls2);
        }

        private void TreeViewPreviewUpPopup_Click(object sender, RoutedEventArgs e)
        {
            TreeViewUp(sender, this._previewWindow);
        }

        private void TreeViewPlayUpPopup_Click(object sender, RoutedEventArgs e)
        {
            TreeViewUp(sender, this._playWindow);
        }

        /// <summary>
        /// Moves the selected item one place up among its siblings and repeats the move in the
        /// hosting container. Inside an SVPanel it calls MoveUp and, when that reports success,
        /// MoveControlUpFromGrid; with no SVParent, the window moves it. A control whose SVParent
        /// is another kind of element moves only in the tree. The first sibling (index 0) stays
        /// put, and an item with no TreeViewItem parent is left alone.
        /// </summary>
        private void TreeViewUp(object sender, ShowWindow window)
        {
            TreeViewItem parentTreeViewItem;

            MenuItem mnuItem = sender as MenuItem;
            SVTreeViewItem treeViewItem = null;

            if (mnuItem != null)
            {
                ContextMenu contextMenu = mnuItem.Parent as ContextMenu;
                treeViewItem = contextMenu.PlacementTarget as SVTreeViewItem;
                treeViewItem = GenericFunctions.FindSelectedTreeViewItem(treeViewItem);
                if (treeViewItem == null)
                {
                    contextMenu.IsOpen = false;
                    return;
                }

                parentTreeViewItem = treeViewItem.Parent as TreeViewItem;
                if (parentTreeViewItem != null)
                {
                    // The move is queued at Render priority and the menu closes right away, before
                    // the move runs.
                    parentTreeViewItem.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        int index = parentTreeViewItem.Items.IndexOf(treeViewItem);
                        if (index > 0)
                        {
                            SVUserControl control = treeViewItem.SVUserControl;
                            parentTreeViewItem.Items.RemoveAt(index);
                            parentTreeViewItem.Items.Insert(index - 1, treeViewItem);


                            if (control != null)
                            {
                                control.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    if (control.SVParent is SVPanel)
                                    {
                                        SVPanel panel = control.SVParent as SVPanel;
                                        if (panel != null)
                                        {
                                            if (panel.MoveUp(control))
                                            {
                                                panel.MoveControlUpFromGrid(control);
                                                return;
                                            }
                                        }
                                    }
                                    else
                                        if (control.SVParent == null)
                                        {
                                            window.MoveUp(control);
                                        }
                                }));
                            }
                        }
                    }), System.Windows.Threading.DispatcherPriority.Render);
                }
                contextMenu.IsOpen = false;
            }
        }

        private void TreeViewPreviewDownPopup_Click(object sender, RoutedEventArgs e)
        {
           TreeViewDown(sender, this._previewWindow);
        }

        private void TreeViewPlayDownPopup_Click(object sender, RoutedEventArgs e)
        {
            TreeViewDown(sender, this._playWindow);
        }

        /// <summary>
        /// Mirror of TreeViewUp: the last sibling (index Count - 1) stays put; any other moves one
        /// place down in the tree and, through MoveDown/MoveControlDownFromGrid or the window, in
        /// its container.
        /// </summary>
        private void TreeViewDown(object sender, ShowWindow window)
        {
            TreeViewItem parentTreeViewItem;

            MenuItem mnuItem = sender as MenuItem;
            SVTreeViewItem treeViewItem = null;

            if (mnuItem != null)
            {
                ContextMenu contextMenu = mnuItem.Parent as ContextMenu;
                treeViewItem = contextMenu.PlacementTarget as SVTreeViewItem;
                treeViewItem = GenericFunctions.FindSelectedTreeViewItem(treeViewItem);
                if (treeViewItem == null)
                {
                    contextMenu.IsOpen = false;
                    return;
                }

                parentTreeViewItem = treeViewItem.Parent as TreeViewItem;
                if (parentTreeViewItem != null)
                {
                    parentTreeViewItem.Dispatcher.BeginInvoke((Action)(() =>
                    {

                        int index = parentTreeViewItem.Items.IndexOf(treeViewItem);
                        if (index < parentTreeViewItem.Items.Count - 1)
                        {
                            SVUserControl control = treeViewItem.SVUserControl;
                            parentTreeViewItem.Items.RemoveAt(index);
                            parentTreeViewItem.Items.Insert(index + 1, treeViewItem);

                            if (control != null)
                            {
                                control.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    if (control.SVParent is SVPanel)
                                    {
                                        SVPanel panel = control.SVParent as SVPanel;
                                        if (panel != null)
                                        {
                                            if (panel.MoveDown(control))
                                            {
                                                panel.MoveControlDownFromGrid(control);
                                                return;
                                            }
                                        }
                                    }
                                    else
                                        if (control.SVParent == null)
                                        {
                                            window.MoveDown(control);
                                        }
                                }));
                            }
                        }
                    }), System.Windows.Threading.DispatcherPriority.Render);
                }
                contextMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Clears IsSelected on the item and on every descendant.
        /// </summary>
        private void SetNotSelected(SVTreeViewItem item)
        {
            item.IsSelected = false;
            foreach (SVTreeViewItem childItem in item.Items)
            {
                SetNotSelected(childItem);
            }
        }

        /// <summary>
        /// Deselects the play tree only when focus moves here from it, then records the preview
        /// tree as focused. The play tree must already have its root at Items[0].
        /// </summary>
        private void previewTreeViewControls_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!this.previewTreeViewControlsFocused)
            {
                SetNotSelected((SVTreeViewItem)playTreeViewControls.Items[0]);
            }
            this.previewTreeViewControlsFocused = true;
        }

        /// <summary>
        /// Mirror of the preview handler: clears the preview tree's selection only when focus moves
        /// over from it.
        /// </summary>
        private void playTreeViewControls_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.previewTreeViewControlsFocused)
            {
                SetNotSelected((SVTreeViewItem)previewTreeViewControls.Items[0]);
            }
            this.previewTreeViewControlsFocused = false;
        }

        /// <summary>
        /// Delete, Ctrl+C and Ctrl+V raise the delete, copy and paste events and mark the key
        /// handled. Control must be held, and other modifiers held along with it still match.
        /// </summary>
        private void previewTreeViewControls_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                OnDeleteControl();
                e.Handled = true;
            }
            else
                if (e.Key == Key.C && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    OnCopyControl();
                    e.Handled = true;
                }
                else
                    if (e.Key == Key.V && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                    {
                        OnPasteControl();
                        e.Handled = true;
                    }
        }

        private SVTreeViewItem GetSelectedControl()
        {
            foreach (SVTreeViewItem childItem in previewTreeViewControls.Items)
            {
                if (childItem.IsSelected)
                {
                    return childItem;
                }
            }
            return null;
        }


        /// <summary>
        /// Each On method raises its event, with this control as sender, only if something is
        /// subscribed; OnHideAllControls passes the given window as sender instead.
        /// </summary>
        public void OnCopyControl()
        {
            if (this.CopyControl != null)
              this.CopyControl(this, new EventArgs());
        }

        public void OnPasteControl()
        {
            if (this.PasteControl != null)
                this.PasteControl(this, new EventArgs());
        }

        public void OnDeleteControl()
        {
            if (this.DeleteControl != null)
                this.DeleteControl(this, new EventArgs());
        }

        public void OnHideAllControls(Object window)
        {
            if (this.HideAllControls != null)
                this.HideAllControls(window, new EventArgs());
        }
       

        /// <summary>
        /// Copy, paste and delete requests from the preview window are raised again as this
        /// control's own events.
        /// </summary>
        private void _previewWindow_DeleteControl(object sender, System.EventArgs e)
        {
            this.OnDeleteControl();
        }

        private void _previewWindow_PasteControl(object sender, System.EventArgs e)
        {
            this.OnPasteControl();
        }

        private void _previewWindow_CopyControl(object sender, System.EventArgs e)
        {
            this.OnCopyControl();
        }

		/// <summary>
		/// Assigns a fixed DataText to every SVRequestList item in both trees, searching
		/// depth-first from each root; both roots must exist.
		/// </summary>
		public void SetTextRequestList()
		{
			this.SetTextRequestList(playTreeViewItemRoot);
			this.SetTextRequestList(previewTreeViewItemRoot);
		}

        private void SetTextRequestList(SVTreeViewItem rootItem)
        {
            foreach (SVTreeViewItem childItem in rootItem.Items)
            {
                if (childItem.SVUserControl is SVRequestList)
                {
                    (childItem.SVUserControl as SVRequestList).DataText = "45 145 67";
                }
                SetTextRequestList(childItem);
            }
        }

		/// <summary>
		/// Asks for a percentage and scales the selected control and its subtree horizontally. The
		/// selected control changes only its Width (and an SVListBase's XResizePercent), not its
		/// position; XResize also shifts and re-margins the descendants. Cancelling the dialog, or
		/// entering text that doesn't parse in the current culture, does nothing and leaves the
		/// menu open.
		/// </summary>
		private void PreviewTreeViewPopupXResize_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mnuItem = sender as MenuItem;
			SVTreeViewItem treeViewItem = null;
			double perc = 100;

			if (mnuItem != null)
			{
				ContextMenu contextMenu = mnuItem.Parent as ContextMenu;
				treeViewItem = contextMenu.PlacementTarget as SVTreeViewItem;
				treeViewItem = GenericFunctions.FindSelectedTreeViewItem(treeViewItem);
				if (treeViewItem == null)
				{
					contextMenu.IsOpen = false;
					return;
				}
				if (mnuItem != null)
				{
					InputBox win2 = new InputBox(MultiLang.ml.ml_string(428, "X Resize"), MultiLang.ml.ml_string(429, "Insert value in percent"), "100", false);
					win2.Owner = App.Current.MainWindow;
					if (win2.ShowDialog() == true)
					{
						if (double.TryParse(win2.Text, out perc))
						{
							// Turns the percentage into a factor: 50 gives 0.5, 200 gives 2.
							perc = perc / 100;
							SVUserControl control = treeViewItem.SVUserControl;
							if (control != null)
							{
								control.Dispatcher.BeginInvoke((Action)(() =>
								{
									control.Width *= perc;
									if (control is SVListBase)
									{
										(control as SVListBase).XResizePercent *= perc;
									}
									// Reselects the item after the change, on the item's
									// dispatcher.
									treeViewItem.Dispatcher.BeginInvoke((Action)(() =>
									{
										treeViewItem.IsSelected = true;
									}));
								}));
							}

							XResize(treeViewItem, perc);
                            contextMenu.IsOpen = false;
                        }
					}
				}
			}
		}

		/// <summary>
		/// Recursively scales each descendant's Width, Canvas.Left, left and right margins and
		/// MarginElement, on each control's dispatcher. MarginElement is a left;top;right;bottom
		/// string whose fields 0 and 2 are multiplied, so 10;5;20;5 at 0.5 becomes 5;5;10;5.
		/// Parsing and formatting use the current culture, and XResizePercent compounds: two
		/// resizes at 0.5 give 0.25.
		/// </summary>
		private void XResize(SVTreeViewItem treeViewItem, double perc)
		{
			if (treeViewItem == null)
				return;

			if (treeViewItem.Items.Count != 0)
			{
				foreach (SVTreeViewItem childItem in treeViewItem.Items)
				{
					SVUserControl control = childItem.SVUserControl;
					if (control != null)
					{
						control.Dispatcher.BeginInvoke((Action)(() =>
						{
							control.Width *= perc;
							control.SetValue(Canvas.LeftProperty, (double)control.GetValue(Canvas.LeftProperty) * perc);

							Thickness margin = (Thickness)control.GetValue(FrameworkElement.MarginProperty);
							Thickness thick = new Thickness(margin.Left * perc, margin.Top, margin.Right * perc, margin.Bottom);

							control.SetValue(FrameworkElement.MarginProperty, thick);
							string[] margins = control.MarginElement.Split(';');
							control.MarginElement = String.Format("{0};{1};{2};{3}", (double.Parse(margins[0]) * perc).ToString(), double.Parse(margins[1]).ToString(), (double.Parse(margins[2]) * perc).ToString(), double.Parse(margins[3]).ToString());
							if (control is SVListBase)
							{
								(control as SVListBase).XResizePercent *= perc;
							}
						}));
					}
					XResize(childItem, perc);
				}
			}
		}

		/// <summary>
		/// Vertical counterpart of the X resize; the selected control changes only its Height and
		/// YResizePercent.
		/// </summary>
		private void PreviewTreeViewPopupYResize_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mnuItem = sender as MenuItem;
			SVTreeViewItem treeViewItem = null;
			double perc = 100;

			if (mnuItem != null)
			{
				ContextMenu contextMenu = mnuItem.Parent as ContextMenu;
				treeViewItem = contextMenu.PlacementTarget as SVTreeViewItem;
				treeViewItem = GenericFunctions.FindSelectedTreeViewItem(treeViewItem);
				if (treeViewItem == null)
				{
					contextMenu.IsOpen = false;
					return;
				}
				if (mnuItem != null)
				{
					InputBox win2 = new InputBox(MultiLang.ml.ml_string(430, "Y Resize"), MultiLang.ml.ml_string(429, "Insert value in percent"), "100", false);
					win2.Owner = App.Current.MainWindow;
					if (win2.ShowDialog() == true)
					{
						if (double.TryParse(win2.Text, out perc))
						{
							perc = perc / 100;
							SVUserControl control = treeViewItem.SVUserControl;
							if (control != null)
							{
								control.Dispatcher.BeginInvoke((Action)(() =>
								{
									control.Height *= perc;
									if (control is SVListBase)
									{
										(control as SVListBase).YResizePercent *= perc;
									}
									treeViewItem.Dispatcher.BeginInvoke((Action)(() =>
									{
										treeViewItem.IsSelected = true;
									}));
								}));
							}

							YResize(treeViewItem, perc);
                            contextMenu.IsOpen = false;
                        }
					}
				}
			}
		}

		/// <summary>
		/// Scales Height, Canvas.Top, the top and bottom margins and MarginElement fields 1 and 3
		/// of every descendant, so 10;5;20;5 at 2 becomes 10;10;20;10.
		/// </summary>
		private void YResize(SVTreeViewItem treeViewItem, double perc)
		{
			if (treeViewItem == null)
				return;

			if (treeViewItem.Items.Count != 0)
			{
				foreach (SVTreeViewItem childItem in treeViewItem.Items)
				{
					SVUserControl control = childItem.SVUserControl;
					if (control != null)
					{
						control.Dispatcher.BeginInvoke((Action)(() =>
						{
							control.Height *= perc;
							if (control is SVListBase)
							{
								(control as SVListBase).YResizePercent *= perc;
							}							
							control.SetValue(Canvas.TopProperty, (double)control.GetValue(Canvas.TopProperty) * perc);
							Thickness margin = (Thickness)control.GetValue(FrameworkElement.MarginProperty);
							Thickness thick = new Thickness(margin.Left, margin.Top * perc, margin.Right, margin.Bottom * perc);
							control.SetValue(FrameworkElement.MarginProperty, thick);
							string[] margins = control.MarginElement.Split(';');
							control.MarginElement = String.Format("{0};{1};{2};{3}", double.Parse(margins[0]).ToString(), (double.Parse(margins[1]) * perc).ToString(), double.Parse(margins[2]).ToString(), (double.Parse(margins[3]) * perc).ToString());
						}));
					}
					YResize(childItem, perc);
				}
			}
		}

		/// <summary>
		/// Sets the selected control's Opacity to the entered percentage as a fraction, so 75 gives
		/// 0.75; the value replaces the current opacity rather than multiplying it.
		/// </summary>
		private void PreviewTreeViewPopupOpacity_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mnuItem = sender as MenuItem;
			SVTreeViewItem treeViewItem = null;
			double perc = 100;

			if (mnuItem != null)
			{
				ContextMenu contextMenu = mnuItem.Parent as ContextMenu;
				treeViewItem = contextMenu.PlacementTarget as SVTreeViewItem;
				treeViewItem = GenericFunctions.FindSelectedTreeViewItem(treeViewItem);
				if (treeViewItem == null)
				{
					contextMenu.IsOpen = false;
					return;
				}
				if (mnuItem != null)
				{
					InputBox win2 = new InputBox(MultiLang.ml.ml_string(431, "Opacity"), MultiLang.ml.ml_string(429, "Insert value in percent"), "100", false);
					win2.Owner = App.Current.MainWindow;
					if (win2.ShowDialog() == true)
					{
						if (double.TryParse(win2.Text, out perc))
						{
							perc = perc / 100;
							SVUserControl control = treeViewItem.SVUserControl;
							if (control != null)
							{
								control.Dispatcher.BeginInvoke((Action)(() =>
								{
									control.Opacity = perc;
									treeViewItem.Dispatcher.BeginInvoke((Action)(() =>
									{
										treeViewItem.IsSelected = true;

									}));
								}));
							}
							SetOpacity(treeViewItem, perc);
                            contextMenu.IsOpen = false;

                        }
					}
				}
			}
		}

        /// <summary>
        /// Swaps the selected control between a plain type and its DB counterpart, both ways, for
        /// SVText/SVDBText, SVPanel/SVDBPanel, SVImage/SVDBImage, SVList/SVDBList and
        /// SVRequestList/SVDBRequestList; SVDataControl also maps to SVDBText. Types are compared
        /// exactly, so a subclass matches nothing and returns without closing the menu. This table
        /// must stay in step with the header text chosen in
        /// previewTreeViewControls_ContextMenuOpening.
        /// </summary>
        private void PreviewTreeViewChangeType_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnuItem = sender as MenuItem;
            SVTreeViewItem treeViewItem = null;

            if (mnuItem != null)
            {
                ContextMenu contextMenu = mnuItem.Parent as ContextMenu;
                treeViewItem = contextMenu.PlacementTarget as SVTreeViewItem;
                treeViewItem = GenericFunctions.FindSelectedTreeViewItem(treeViewItem);
                if (treeViewItem == null || treeViewItem.SVUserControl == null)
                {
                    contextMenu.IsOpen = false;
                    return;
                }
                SVUserControl control = treeViewItem.SVUserControl;

                Type newType = null;
                Type controlType = control.GetType();
                if (controlType == typeof(SVText) || controlType == typeof(SVDataControl))
                {
                    newType = typeof(SVDBText);
                }
                else
                    if (controlType == typeof(SVPanel))
                    {
                        newType = typeof(SVDBPanel);
                    }
                    else
                        if (controlType == typeof(SVImage))
                        {
                            newType = typeof(SVDBImage);
                        }
                        else
                                if (controlType == typeof(SVList))
                                {
                                    newType = typeof(SVDBList);
                                }
                                else
                                    if (controlType == typeof(SVRequestList))
                                    {
                                        newType = typeof(SVDBRequestList);
                                    }
                                    else
                                        if (controlType == typeof(SVDBText))
                        {
                            newType = typeof(SVText);
                        }
                        else
                            if (controlType == typeof(SVDBPanel))
                            {
                                newType = typeof(SVPanel);
                            }
                            else
                                if (controlType == typeof(SVDBImage))
                                {
                                    newType = typeof(SVImage);
                                }
                                else
                                        if (controlType == typeof(SVDBList))
                                        {
                                            newType = typeof(SVList);
                                        }
                                        else
                                            if (controlType == typeof(SVDBRequestList))
                                            {
                                                newType = typeof(SVRequestList);
                                            }
                                            else
                                                return;

                // On the preview window's dispatcher, an undo remove and an undo add are recorded,
                // each from a snapshot taken before the change. ChangeControlType gets a semaphore
                // that starts at 0 with a maximum of 1, and the wait returns once the window
                // releases it. Only then is a full collection forced and the property view
                // refreshed, before the using block disposes the semaphore.
                _previewWindow.Dispatcher.BeginInvoke((Action)(() =>
                {
                    App.UndoList.AddItemRemove(this._previewWindow.SaveToStringBuilder().ToString(), control);
                    App.UndoList.AddItemAdd(this._previewWindow.SaveToStringBuilder().ToString(), Designer.GetTypeName(newType));
                    
                    using (System.Threading.SemaphoreSlim signal0 = new System.Threading.SemaphoreSlim(0, 1))
                    {
                        this._previewWindow.ChangeControlType(control, newType, signal0);
                        GenericFunctions.Wait(signal0);
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.GetTotalMemory(true);
                        this._previewWindow.OnRefreshProperty();
                    }
                }));
            }
        }

        private void SetOpacity(SVTreeViewItem treeViewItem, double perc)
        {
            if (treeViewItem == null)
                return;

            if (treeViewItem.Items.Count != 0)
            {
                foreach (SVTreeViewItem childItem in treeViewItem.Items)
                {
                    SVUserControl control = childItem.SVUserControl;
                    if (control != null)
                    {
                        control.Dispatcher.BeginInvoke((Action)(() =>
                        {
                        }));
                    }
                    SetOpacity(childItem, perc);
                }
            }
        }

        /// <summary>
        /// Marks numpad minus (Key.Subtract) as handled, which stops a TreeViewItem from treating
        /// it as collapse. A TextInput event carrying a minus sign is then raised on the focused
        /// element, so an edit box in the tree still receives the character.
        /// </summary>
        private void previewTreeViewControls_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Subtract)
            {
                e.Handled = true;
                String yourText = "-";
                Keyboard.FocusedElement.RaiseEvent(new TextCompositionEventArgs
                    (InputManager.Current.PrimaryKeyboardDevice,
                    new TextComposition(InputManager.Current, Keyboard.FocusedElement, yourText))
                    {
                        RoutedEvent = TextCompositionManager.TextInputEvent
                    }
                    );
            }
            return;
        }

        /// <summary>
        /// Centres the selected control horizontally in its SVParent, or in the preview window's
        /// DefaultWidth when it has none: left = (container width - control ActualWidth) / 2, so
        /// 800 and 200 give 300. The item is reselected, and the menu closes before this queued
        /// work runs.
        /// </summary>
        private void PreviewTreeViewPopupXCenter_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnuItem = sender as MenuItem;
            SVTreeViewItem treeViewItem = null;

            if (mnuItem != null)
            {
                ContextMenu contextMenu = mnuItem.Parent as ContextMenu;
                treeViewItem = contextMenu.PlacementTarget as SVTreeViewItem;
                treeViewItem = GenericFunctions.FindSelectedTreeViewItem(treeViewItem);
                if (treeViewItem == null)
                {
                    contextMenu.IsOpen = false;
                    return;
                }

                SVUserControl control = treeViewItem.SVUserControl;

                if (control != null)
                {
                    control.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        treeViewItem.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            treeViewItem.IsSelected = true;

                        }));

                        FrameworkElement parent = control.SVParent;
                        double left;
                        if (parent != null)
                        {
                            left = (parent.ActualWidth - control.ActualWidth) / 2;
                        }
                        else
                        {
                            left = (_previewWindow.DefaultWidth - control.ActualWidth) / 2;
                        }

                        control.SetValue(Canvas.LeftProperty, left);

                    }));
                }
                contextMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Vertical counterpart: top = (parent ActualHeight, or DefaultHeight - control
        /// ActualHeight) / 2, so 600 and 100 give 250.
        /// </summary>
        private void PreviewTreeViewPopupYCenter_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnuItem = sender as MenuItem;
            SVTreeViewItem treeViewItem = null;

            if (mnuItem != null)
            {
                ContextMenu contextMenu = mnuItem.Parent as ContextMenu;
                treeViewItem = contextMenu.PlacementTarget as SVTreeViewItem;
                treeViewItem = GenericFunctions.FindSelectedTreeViewItem(treeViewItem);
                if (treeViewItem == null)
                {
                    contextMenu.IsOpen = false;
                    return;
                }

                SVUserControl control = treeViewItem.SVUserControl;

                if (control != null)
                {
                    control.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        treeViewItem.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            treeViewItem.IsSelected = true;

                        }));

                        FrameworkElement parent = control.SVParent;
                        double top;
                        if (parent != null)
                        {
                            top = (parent.ActualHeight - control.ActualHeight) / 2;
                        }
                        else
                        {
                            top = (_previewWindow.DefaultHeight - control.ActualHeight) / 2;
                        }

                        control.SetValue(Canvas.TopProperty, top);

                    }));
                }
                contextMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Hides every control in both trees without raising HideAllControls, passing different
        /// HideAll flags than HideAll does; a tree is skipped when its window is not assigned.
        /// </summary>
        public void ForceHideAll()
        {
            if (this._previewWindow != null)
            {          
                GenericFunctions.HideAll(Globals.Instance.GlobalStopWatch.Elapsed, previewTreeViewItemRoot, false, true, true,false);
            }
            if (this._playWindow != null)
            {
                GenericFunctions.HideAll(Globals.Instance.GlobalStopWatch.Elapsed, playTreeViewItemRoot, false, true, true,false);
            }
        }

        /// <summary>
        /// Does what the Hide All button does for each assigned window: HideAllControls is raised
        /// with that window as sender, then its tree is hidden.
        /// </summary>
        public void HideAll()
        {
            if (this._previewWindow != null)
            {
                OnHideAllControls(_previewWindow);
                GenericFunctions.HideAll(Globals.Instance.GlobalStopWatch.Elapsed, previewTreeViewItemRoot, false, true, false, false);
            }
            if (this._playWindow != null)
            {
                OnHideAllControls(_playWindow);
                GenericFunctions.HideAll(Globals.Instance.GlobalStopWatch.Elapsed, playTreeViewItemRoot, false, true, false, false);
            }
        }

        /// <summary>
        /// Expanded state of the two grid columns; both start expanded, matching the left-arrow
        /// images set in the constructor.
        /// </summary>
        private bool previewExpanded = true;
        private bool playExpanded = true;

        /// <summary>
        /// Toggles column 0 between a star width, sharing the space, and a fixed 60 units, swapping
        /// the arrow image to match.
        /// </summary>
        private void PreviewExpander_MouseDown(object sender, MouseButtonEventArgs e)
        {
            previewExpanded = !previewExpanded;

            if (previewExpanded)
            {
                PreviewExpander.Source = new BitmapImage(new Uri(@"/Resources/ExpanderLeft.png", UriKind.Relative));
                ControlsGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                PreviewExpander.Source = new BitmapImage(new Uri(@"/Resources/ExpanderRight.png", UriKind.Relative));
                ControlsGrid.ColumnDefinitions[0].Width = new GridLength(60);
            }
        }

        /// <summary>
        /// Same toggle for column 1.
        /// </summary>
        private void PlayExpander_MouseDown(object sender, MouseButtonEventArgs e)
        {
            playExpanded = !playExpanded;

            if (playExpanded)
            {
                PlayExpander.Source = new BitmapImage(new Uri(@"/Resources/ExpanderLeft.png", UriKind.Relative));
                ControlsGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                PlayExpander.Source = new BitmapImage(new Uri(@"/Resources/ExpanderRight.png", UriKind.Relative));
                ControlsGrid.ColumnDefinitions[1].Width = new GridLength(60);
            }
        }

        /// <summary>
        /// Reorders the top-level play items to follow the preview tree. For each preview child i,
        /// a play child j with the same Name is queued to move to the target position index, which
        /// counts the matches so far; when i equals j it stays put but still advances index.
        /// MoveItemTo queues the moves, so every j here is a position from before any move runs.
        /// Preview [A,B] and play [B,A]: A (j 1) moves to 0, then B (j 0) moves to 1.
        /// </summary>
        private void TreeViewResetOrderPopup_Click(object sender, RoutedEventArgs e)
        {

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                int index = 0;
                for (int i = 0; i < this.previewTreeViewItemRoot.Items.Count; i++)
                {
                    string prevElem = ((FrameworkElement)(this.previewTreeViewItemRoot.Items[i] as SVTreeViewItem)).Name;
                    for (int j = 0; j < this.playTreeViewItemRoot.Items.Count; j++)
                    {
                        SVTreeViewItem playElem = this.playTreeViewItemRoot.Items[j] as SVTreeViewItem;
                        if (playElem.Name == prevElem)
                        {
                            if (i != j)
                                MoveItemTo(playElem, this._playWindow, index);
                            index++;
                        }
                    }
                }
            }));


        }

        /// <summary>
        /// Moves the item to toIndex among its siblings and repeats single-step container moves to
        /// match: steps = toIndex - index, so 3 to 1 gives two up-moves and 0 to 2 gives two
        /// down-moves. A toIndex at or beyond Count does nothing. In a panel, each step calls
        /// MoveControl...FromGrid only when the panel's move reports success.
        /// </summary>
        private void MoveItemTo(SVTreeViewItem treeViewItem, ShowWindow window, int toIndex)
        {
            TreeViewItem parentTreeViewItem;

            parentTreeViewItem = treeViewItem.Parent as TreeViewItem;
            if(parentTreeViewItem!=null)
            {
                parentTreeViewItem.Dispatcher.BeginInvoke((Action)(() =>
                {

                    int index = parentTreeViewItem.Items.IndexOf(treeViewItem);
                    if (toIndex < parentTreeViewItem.Items.Count)
                    {
                        SVUserControl control = treeViewItem.SVUserControl;
                        parentTreeViewItem.Items.RemoveAt(index);
                        parentTreeViewItem.Items.Insert(toIndex, treeViewItem);
                        int steps = toIndex - index;

                        if (control != null)
                        {
                            control.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                bool moveDown = steps > 0;
                                for (int step = 0; step < Math.Abs(steps); step++)
                                {
                                    if (control.SVParent is SVPanel)
                                    {
                                        SVPanel panel = control.SVParent as SVPanel;
                                        if (panel != null)
                                        {
                                            if (moveDown ? panel.MoveDown(control) : panel.MoveUp(control))
                                            {
                                                if (moveDown)
                                                    panel.MoveControlDownFromGrid(control);
                                                else
                                                    panel.MoveControlUpFromGrid(control);
                                            }
                                        }
                                    }
                                    else
                                        if (control.SVParent == null)
                                        {
                                            if (moveDown)
                                                window.MoveDown(control);
                                            else
                                                window.MoveUp(control);
                                        }
                                }
                            }));
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }
      

        /// <summary>
        /// Guards TreeViewItem_RequestBringIntoView against re-entry, since its own BringIntoView
        /// call raises the same event again.
        /// </summary>
        bool mSuppressRequestBringIntoView = false;
        /// <summary>
        /// Replaces the default scroll request with one whose rectangle starts 1000 units left of
        /// the item and is that much wider. Vertical scrolling still reaches the item, while the
        /// horizontal offset is pulled toward the left.
        /// </summary>
        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (mSuppressRequestBringIntoView)
                return;

            e.Handled = true;
            mSuppressRequestBringIntoView = true;
            TreeViewItem treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null)
            {
                Rect miRect = new Rect(-1000, 0, treeViewItem.ActualWidth+1000, treeViewItem.ActualHeight);
                treeViewItem.BringIntoView(miRect);
            }
            mSuppressRequestBringIntoView = false;
        } 

        /// <summary>
        /// Scrolls the selected item into view and marks the bubbling Selected event handled, so
        /// ancestor items don't handle it again.
        /// </summary>
        void OnSelected(object sender, RoutedEventArgs e)
        {
            ((TreeViewItem)sender).BringIntoView();
            e.Handled = true;
        }

        /// <summary>
        /// Sets the text of menu item 7, the change-type entry, from the same exact-type table as
        /// PreviewTreeViewChangeType_Click. The entry is collapsed when the selection has no
        /// control or its type has no counterpart, so the menu offers only swaps that the click
        /// handler performs.
        /// </summary>
        private void previewTreeViewControls_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu menu = this.previewTreeViewControls.Resources["PreviewTreeViewPopup"] as ContextMenu;
            if (menu == null)
            {
                return;
            }

            MenuItem changeTypeMenuItem = (MenuItem)menu.Items[7];
            SVTreeViewItem item = GenericFunctions.FindSelectedTreeViewItem(e.Source as SVTreeViewItem);
            if (item == null || item.SVUserControl == null)
            {
                changeTypeMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            Type controlType = item.SVUserControl.GetType();

            String type;
            if (controlType == typeof(SVText) || controlType == typeof(SVDataControl))
            {
                type = MultiLang.ml.ml_string(729, "Change to DB Text type");
            }
            else
                if (controlType == typeof(SVPanel))
                {
                    type = MultiLang.ml.ml_string(730, "Change to DB Panel type");
                }
                else
                    if (controlType == typeof(SVImage))
                    {
                        type = MultiLang.ml.ml_string(731, "Change to DB Image type");
                    }
                    else
                        if (controlType == typeof(SVList))
                        {
                            type = MultiLang.ml.ml_string(732, "Change to DB List type");
                        }
                        else
                            if (controlType == typeof(SVRequestList))
                            {
                                type = MultiLang.ml.ml_string(733, "Change to DB Request List type");
                            }
                            else
                                if (controlType == typeof(SVDBText))
                                {
                                    type = MultiLang.ml.ml_string(734, "Change to Text type");
                                }
                                else
                                    if (controlType == typeof(SVDBPanel))
                                    {
                                        type = MultiLang.ml.ml_string(735, "Change to Panel type");
                                    }
                                    else
                                        if (controlType == typeof(SVDBImage))
                                        {
                                            type = MultiLang.ml.ml_string(736, "Change to Image type");
                                        }
                                        else
                                            if (controlType == typeof(SVDBList))
                                            {
                                                type = MultiLang.ml.ml_string(737, "Change to List type");
                                            }
                                            else
                                                if (controlType == typeof(SVDBRequestList))
                                                {
                                                    type = MultiLang.ml.ml_string(738, "Change to Request List type");
                                                }
                                                else
                                                {
                                                    changeTypeMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                                                    return;
                                                }
            changeTypeMenuItem.Header = type;
            changeTypeMenuItem.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Selects and focuses the first control under the preview root, if there is one; the root
        /// must exist.
        /// </summary>
        public void SelectFirstPreviewItem()
        {
            if (this.previewTreeViewItemRoot.Items.Count > 0)
            {
                SVTreeViewItem item = this.previewTreeViewItemRoot.Items[0] as SVTreeViewItem;
                if (item != null)
                {
                    item.IsSelected = true;
                    item.Focus();
                }
            }
        }
	}
}
