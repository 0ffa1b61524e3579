/*
 * Holds the button handlers, the tree lookups and the transition setup for an SVUserControl. Play
 * and Destroy call the Action<SVUserControl, Boolean, SemaphoreSlim?> kept in a button's Tag.
 * Visible uses the SVTreeViewItem in a button's Tag to show or hide that item's control and its
 * children. GetSVDBParent and GetMainWindow walk up the visual tree and cache what they find in
 * fields. SetTransition builds showStoyboard and hideStoyboard from the App storyboard lists or
 * from XAML files, and keeps each file's text in Application.Current.Resources. IsInsideParent
 * checks the Canvas position against bounds added up over the SVParent chain.
 */
using PriroNex.Class;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;

namespace PriroNex.BaseClass
{
    public abstract partial class SVUserControl : SVBaseControl
    {
        /// <summary>
        /// Shows or hides the "VisibleButton" found inside _contentPresenter; SetTransition passes
        /// its in-transition index here. The change is queued on the tree item's dispatcher, so it
        /// runs on that item's UI thread even when called from elsewhere. Nothing happens while
        /// _treeViewItem is null.
        /// </summary>
        private void CheckVisibleButton(int newValue)
        {
            if (_treeViewItem != null)
            {
                _treeViewItem.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Index 0 is the "None" transition, so the button is collapsed; any other
                    // index makes it visible.
                    if (newValue == 0)
                    {
                        GenericFunctions.FindVisualChild<Button>(_contentPresenter, "VisibleButton").Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        GenericFunctions.FindVisualChild<Button>(_contentPresenter, "VisibleButton").Visibility = Visibility.Visible;
                    }
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Returns the nearest ancestor that is an SVDBList or SVDBRequestList, and caches it in
        /// svDBParent.
        /// </summary>
        public SVUserControl GetSVDBParent()
        {
            if (svDBParent != null)
            {
                return svDBParent;
            }
            // A control with no visual parent returns null without caching, so a later call after
            // the control is attached searches again.
            DependencyObject p = VisualTreeHelper.GetParent(this);
            if (p == null)
            {
                return null;
            }
            do
            {
                // Where the visual tree ends, the FrameworkElement's logical Parent is used so the
                // search can carry on above it.
                DependencyObject parent = VisualTreeHelper.GetParent(p);
                if (parent == null && p is System.Windows.FrameworkElement)
                {
                    parent = ((System.Windows.FrameworkElement)p).Parent;
                }
                p = parent;
            }
            while (!(p is SVDBList) && !(p is SVDBRequestList) && p != null);
            // The cast means the list types must derive from SVUserControl. When no list is found,
            // null is stored, so the next call walks the tree again.
            return svDBParent = (SVUserControl)p;
        }

        /// <summary>
        /// Finds the ShowWindow that hosts this control and caches it in mainWindow.
        /// </summary>
        public ShowWindow GetMainWindow()
        {
            if (mainWindow != null)
            {
                return mainWindow;
            }           
            // If Window.GetWindow finds a window that is not a ShowWindow, the 'as' cast stores
            // and returns null, and the visual-tree walk below is not tried.
            Window w = Window.GetWindow(this);
            if (w != null)
            {
                return mainWindow = w as ShowWindow;
            }
            // The visual-tree walk is only reached when the control is not yet in any window.
            DependencyObject p = VisualTreeHelper.GetParent(this);
            if (p == null)
            {
                return null;
            }
            do
            {
                if (p is ShowWindow)
                {
                    break;
                }
                p = VisualTreeHelper.GetParent(p);
            } while (p != null);
            if (p == null || !(p is ShowWindow))
            {
                return null;
            }
            return mainWindow = (ShowWindow)p;
        }

        public SVTreeViewItem GetSVTreeViewItem()
        {
            return _treeViewItem;
        }

        /// <summary>
        /// Click handler that runs the Play action in its async mode and then blocks in
        /// GenericFunctions.Wait on a semaphore. The semaphore starts at zero with a maximum of one
        /// and is handed to the action to signal. The using block disposes it once the wait
        /// returns.
        /// </summary>
        public void Play(object sender, EventArgs e)
        {
            if (sender is Button) {
                using (SemaphoreSlim signal = new SemaphoreSlim(0, 1)) {
                    Play(sender as Button, true, signal);
                    GenericFunctions.Wait(signal);
                }
            }
        }

        /// <summary>
        /// Tag must hold an Action&lt;SVUserControl, Boolean, SemaphoreSlim?&gt;; any other
        /// non-null Tag throws InvalidCastException. A null Tag does nothing.
        /// </summary>
        public void Play(Button btn, Boolean async, SemaphoreSlim? signal)
        {
            if (btn.Tag != null)
            {
                ((Action<SVUserControl, Boolean, SemaphoreSlim?>)btn.Tag)(this, async, signal);
            }
        }

        /// <summary>
        /// Click handler; senders that are not buttons are ignored.
        /// </summary>
        public void Destroy(object sender, EventArgs e)
        {
            if (sender is Button)
            {
                Destroy(sender as Button);
            }
        }

        /// <summary>
        /// The Yes/No confirmation is shown only when the button carries an action. With a null Tag
        /// the control is hidden without asking, and nothing else runs.
        /// </summary>
        public void Destroy(Button btn)
        {
            if (btn.Tag != null)
            {
                if (MessageBox.Show(String.Format(MultiLang.ml.ml_string(361, "Delete item {0}?"), this.Title), string.Empty, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }
            // The control is hidden first, with TimeSpan.Zero and GetTime() as the two time
            // arguments. The Tag action then runs synchronously (async false, no semaphore).
            this.Hide(TimeSpan.Zero, this.GetTime(),true,false);
            if (btn.Tag != null)
            {
                ((Action<SVUserControl, Boolean, SemaphoreSlim?>)btn.Tag)(this, false, null);
            }
        }

        /// <summary>
        /// Click handler that toggles the visibility of the tree item stored in the button's Tag.
        /// </summary>
        public void Visible(object sender, EventArgs e)
        {
            if (sender is Button)
            {
                Visible(sender as Button);
            }
        }

        /// <summary>
        /// The current state is read from the button text itself. If it equals the localized "Hide"
        /// text, the item is visible and gets hidden now. Any other text, such as "Show" or text in
        /// another language, is treated as hidden and gets shown.
        /// </summary>
        public void Visible(Button btn)
        {
            bool newValue;
            if ((String)btn.Content == MultiLang.ml.ml_string(144, "Hide"))
            {
                btn.Content = MultiLang.ml.ml_string(279, "Show");
                newValue = false;
            }
            else
            {
                btn.Content = MultiLang.ml.ml_string(144, "Hide");
                newValue = true;
            }
            // The caption flips even when Tag is not an SVTreeViewItem; in that case nothing else
            // changes.
            if (btn.Tag != null && btn.Tag is SVTreeViewItem)
            {

                SVTreeViewItem svTreeViewItem = btn.Tag as SVTreeViewItem;
                // UpdateAllDB runs only on the way to visible, before Show, so the control's
                // content is updated before it appears.
                if (newValue)
                {
                    GenericFunctions.UpdateAllDB(svTreeViewItem, true);
                }
                if (svTreeViewItem.SVUserControl != null)
                {
                    if (newValue)
                    {
                        // Timing comes from this control's GetTime(), not from the target item's
                        // control. Child controls are shown only when the target reports
                        // CheckIfAnimateChildren.
                        svTreeViewItem.SVUserControl.Show(TimeSpan.Zero, GetTime());
                        if (svTreeViewItem.SVUserControl.CheckIfAnimateChildren()) GenericFunctions.ShowAll(GetTime(), svTreeViewItem, true, false, false);
                    }
                    else
                    {
                        // Hiding always cascades to the children through HideAll, with no
                        // CheckIfAnimateChildren check.
                        svTreeViewItem.SVUserControl.Hide(TimeSpan.Zero, GetTime(),true,false);
                        GenericFunctions.HideAll(GetTime(), (SVTreeViewItem)btn.Tag, false, false, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// An unset (Auto) Width is NaN in WPF, so the rendered ActualWidth is used then. Example:
        /// Width NaN and ActualWidth 320 gives 320.
        /// </summary>
        public double GetWidth()
        {
            if (!Double.IsNaN(Width))
            {
                return Width;
            }
            return ActualWidth;
        }

        /// <summary>
        /// Same rule as GetWidth: an explicit Height wins, otherwise ActualHeight.
        /// </summary>
        public double GetHeight()
        {
            if(!Double.IsNaN(Height))
            {
                return Height;
            }
            return ActualHeight;
        }

        /// <summary>
        /// Makes sure both visual states have a storyboard. Handlers are attached only when the
        /// storyboard is created here, so calling this again does not add them twice. The method
        /// does nothing once the control is disposed.
        /// </summary>
        private void ResetVisualStateToDefault()
        {
            if (disposed)
            {
                return;
            }
            if (visualStateGroup != null)
            {
                // State 0 is taken as the show state and state 1 as the hide state. A group with
                // fewer than two states would throw on the index.
                VisualState showVisualState = visualStateGroup.States[0] as VisualState;
                if (showVisualState.Storyboard == null)
                {
                    showVisualState.Storyboard = new SVTranslationStoryboard();
                    showVisualState.Storyboard.Completed += new EventHandler(ShowStoryboard_Completed);
                    showVisualState.Storyboard.CurrentStateInvalidated += ShowStoryboard_CurrentStateInvalidated;
                    showVisualState.Storyboard.RemoveRequested += ShowStoryboard_RemoveRequested;
                }

                VisualState hideVisualState = visualStateGroup.States[1] as VisualState;
                if (hideVisualState.Storyboard == null)
                {
                    hideVisualState.Storyboard = new SVTranslationStoryboard();
                    hideVisualState.Storyboard.Completed += new EventHandler(HideStoryboard_Completed);
                    hideVisualState.Storyboard.CurrentStateInvalidated += HideStoryboard_CurrentStateInvalidated;
                    hideVisualState.Storyboard.RemoveRequested += HideStoryboard_RemoveRequested;
                }
            }
        }

        public int GetTransitionIndexIn()
        {
            return transitionIndexIn;
        }

        /// <summary>
        /// Sets showStoyboard, hideStoyboard and the two transition captions from 1-based indexes
        /// into App.ListSVTranslationInStoryboard and App.ListSVTranslationOutStoryboard. Example:
        /// index 3 uses list entry 2. Entries marked CustomIndex load their storyboard from the
        /// XAML file named by customTransitionIn or customTransitionOut.
        /// </summary>
        private void SetTransition(int transitionIndexIn, int transitionIndexOut, string customTransitionIn, string customTransitionOut)
        {
            this.transitionIndexIn = transitionIndexIn;
            // Index 0 means no transition, so both storyboards are cleared and transitionIndexOut
            // is not looked at.
            if (transitionIndexIn == 0)

            {
                this.TransitionName = MultiLang.ml.ml_string(422, "None");
                this.showStoyboard = this.hideStoyboard = null;
            }
            else
            {
                SVTranslationStoryboard st = App.ListSVTranslationInStoryboard[transitionIndexIn - 1];
                this.TransitionName = st.Caption;
                if (st.Index != SVTranslationStoryboardIndex.CustomIndex)
                {
                    // Built-in storyboards are cloned, so each control animates its own instance
                    // instead of the shared list entry.
                    this.showStoyboard = st.Clone();
                }
                else
                {
                    // custom transition
                    try
                    {
                        if (!String.IsNullOrEmpty(customTransitionIn))
                        {
                            // A path starting with ".." is made relative by dropping its first
                            // three characters ("..\" or "../") and joining the rest to _filePath,
                            // or to the entry assembly's folder when _filePath is empty. Example:
                            // "..\fx\in.xaml" with _filePath "shows" becomes "shows\fx\in.xaml".
                            if (customTransitionIn.StartsWith(".."))
                            {
                                string path;
                                if (!String.IsNullOrEmpty(this._filePath))
                                {
                                    path = this._filePath;
                                }
                                else
                                {
                                    path = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                                }
                                customTransitionIn = System.IO.Path.Combine(path, customTransitionIn.Substring(3));
                            }
                            // Application resources act as a process-wide cache keyed by the
                            // resolved path. A string entry there is the file's XAML text, so the
                            // file is read from disk once and re-parsed for each control.
                            if (Application.Current.Resources[customTransitionIn] == null || !(Application.Current.Resources[customTransitionIn] is string))
                            {
                                // When the file does not exist, or its root is not an
                                // SVTranslationStoryboard, showStoyboard is left with the value it
                                // already had.
                                if (File.Exists(customTransitionIn))
                                {
                                    using (FileStream stream = new FileStream(customTransitionIn, FileMode.Open, FileAccess.Read, FileShare.Read))
                                    {
                                        using (MemoryStream memory = new MemoryStream())
                                        {
                                            // The stream is copied to memory first and then
                                            // rewound, so the same bytes can be parsed here and
                                            // later cached as text.
                                            stream.CopyTo(memory);
                                            stream.Seek(0, SeekOrigin.Begin);
                                            Object obj;
                                            using (XmlReader xmlReader = XmlReader.Create(stream))
                                            {
                                                obj = System.Windows.Markup.XamlReader.Load(xmlReader);
                                            }
                                            if (obj is SVTranslationStoryboard)
                                            {
                                                this.showStoyboard = obj as SVTranslationStoryboard;
                                                // The text is cached only after it parsed as an
                                                // SVTranslationStoryboard. It is decoded as UTF-8
                                                // unless a byte-order mark says otherwise.
                                                Application.Current.Resources[customTransitionIn] = new StreamReader(new MemoryStream(memory.ToArray()), Encoding.UTF8, true).ReadToEnd();
                                            }
                                        }
                                        stream.Close();
                                    }
                                }
                            }
                            else
                            {
                                using (StringReader stringReader = new StringReader((string)Application.Current.Resources[customTransitionIn]))
                                {
                                    using (XmlReader xmlReader = XmlReader.Create(stringReader))
                                    {
                                        // Each call parses a new storyboard from the cached text.
                                        // A cached string whose root is another type throws here
                                        // and lands in the catch below.
                                        this.showStoyboard = (SVTranslationStoryboard)System.Windows.Markup.XamlReader.Load(xmlReader);
                                    }
                                }
                            }
                        }
                        else
                        {
                            this.showStoyboard = null;
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while resolving, reading or parsing clears both storyboards.
                        // The method then returns early, so SetStoryboardProperties and
                        // CheckVisibleButton are skipped for this call.
                        this.showStoyboard = this.hideStoyboard = null;
                        return;
                    }
                }
                // An out index of 0 means "same as in": the out list is read at the in index. When
                // there is no in storyboard, there is no out storyboard either.
                if (transitionIndexOut == 0)
                {
                    this.TransitionNameOut = MultiLang.ml.ml_string(629, "Same like In");
                    if (this.showStoyboard == null)
                    {
                        this.hideStoyboard = null;
                    }
                    else
                    {
                        SVTranslationStoryboard st2 = App.ListSVTranslationOutStoryboard[transitionIndexIn - 1];
                        // Whether the out side is custom follows the in list entry. So a custom in
                        // transition takes its out storyboard from customTransitionOut.
                        if (App.ListSVTranslationInStoryboard[transitionIndexIn - 1].Index != SVTranslationStoryboardIndex.CustomIndex)
                        {
                            this.hideStoyboard = st2.Clone();
                        }
                        else
                        {
                            // custom transition sull'in ==> same like in
                            try
                            {
                                // This block follows the same path resolution, resource caching
                                // and failure handling as the in-transition loader above, but
                                // fills hideStoyboard.
                                if (!String.IsNullOrEmpty(customTransitionOut))
                                {
                                    if (customTransitionOut.StartsWith(".."))
                                    {
                                        string path;
                                        if (!String.IsNullOrEmpty(this._filePath))
                                        {
                                            path = this._filePath;
                                        }
                                        else
                                        {
                                            path = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                                        }
                                        customTransitionOut = System.IO.Path.Combine(path, customTransitionOut.Substring(3));
                                    }
                                    if (Application.Current.Resources[customTransitionOut] == null || !(Application.Current.Resources[customTransitionOut] is string))
                                    {
                                        if (File.Exists(customTransitionOut))
                                        {
                                            using (FileStream stream = new FileStream(customTransitionOut, FileMode.Open, FileAccess.Read, FileShare.Read))
                                            {
                                                using (MemoryStream memory = new MemoryStream())
                                                {
                                                    stream.CopyTo(memory);
                                                    stream.Seek(0, SeekOrigin.Begin);
                                                    Object obj;
                                                    using (XmlReader xmlReader = XmlReader.Create(stream))
                                                    {
                                                        obj = System.Windows.Markup.XamlReader.Load(xmlReader);
                                                    }
                                                    if (obj is SVTranslationStoryboard)
                                                    {
                                                        this.hideStoyboard = obj as SVTranslationStoryboard;
                                                        Application.Current.Resources[customTransitionOut] = new StreamReader(new MemoryStream(memory.ToArray()), Encoding.UTF8, true).ReadToEnd();
                                                    }
                                                }
                                                stream.Close();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        using (StringReader stringReader = new StringReader((string)Application.Current.Resources[customTransitionOut]))
                                        {
                                            using (XmlReader xmlReader = XmlReader.Create(stringReader))
                                            {
                                                this.hideStoyboard = (SVTranslationStoryboard)System.Windows.Markup.XamlReader.Load(xmlReader);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // An empty customTransitionOut leaves the custom in transition
                                    // with no out storyboard.
                                    this.hideStoyboard = null;
                                }
                            }
                            catch (Exception)
                            {
                                this.showStoyboard = this.hideStoyboard = null;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // An explicit out index selects the out storyboard, while the caption for it
                    // comes from the in list at that same index.
                    SVTranslationStoryboard st2 = App.ListSVTranslationOutStoryboard[transitionIndexOut - 1];
                    this.TransitionNameOut = App.ListSVTranslationInStoryboard[transitionIndexOut - 1].Caption;
                    // The built-in out storyboard is used unless it is CustomIndex. It is also
                    // skipped when its Index is the enum default value and the in storyboard is
                    // custom; in both of those cases the out side is loaded from
                    // customTransitionOut.
                    if (st2.Index != SVTranslationStoryboardIndex.CustomIndex && (st2.Index != default(SVTranslationStoryboardIndex) || showStoyboard.Index != SVTranslationStoryboardIndex.CustomIndex))
                    {
                        // A built-in out transition is only applied when an in storyboard exists.
                        if (this.showStoyboard == null)
                        {
                            this.hideStoyboard = null;
                        }
                        else
                        {
                            this.hideStoyboard = st2.Clone();
                        }
                    }
                    else
                    {
                        // custom transition
                        try
                        {
                            // This block follows the same loader as above; unlike the built-in
                            // branch, it loads the out storyboard even when showStoyboard is null.
                            if (!String.IsNullOrEmpty(customTransitionOut))
                            {
                                if (customTransitionOut.StartsWith(".."))
                                {
                                    string path;
                                    if (!String.IsNullOrEmpty(this._filePath))
                                    {
                                        path = this._filePath;
                                    }
                                    else
                                    {
                                        path = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                                    }
                                    customTransitionOut = System.IO.Path.Combine(path, customTransitionOut.Substring(3));
                                }
                                if (Application.Current.Resources[customTransitionOut] == null || !(Application.Current.Resources[customTransitionOut] is string))
                                {
                                    if (File.Exists(customTransitionOut))
                                    {
                                        using (FileStream stream = new FileStream(customTransitionOut, FileMode.Open, FileAccess.Read, FileShare.Read))
                                        {
                                            using (MemoryStream memory = new MemoryStream())
                                            {
                                                stream.CopyTo(memory);
                                                stream.Seek(0, SeekOrigin.Begin);
                                                Object obj;
                                                using (XmlReader xmlReader = XmlReader.Create(stream))
                                                {
                                                    obj = System.Windows.Markup.XamlReader.Load(xmlReader);
                                                }
                                                if (obj is SVTranslationStoryboard)
                                                {
                                                    this.hideStoyboard = obj as SVTranslationStoryboard;
                                                    Application.Current.Resources[customTransitionOut] = new StreamReader(new MemoryStream(memory.ToArray()), Encoding.UTF8, true).ReadToEnd();
                                                }
                                            }
                                            stream.Close();
                                        }
                                    }          
                                }
                                else
                                {
                                    using (StringReader stringReader = new StringReader((string)Application.Current.Resources[customTransitionOut]))
                                    {
                                        using (XmlReader xmlReader = XmlReader.Create(stringReader))
                                        {
                                            this.hideStoyboard = (SVTranslationStoryboard)System.Windows.Markup.XamlReader.Load(xmlReader);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                this.hideStoyboard = null;
                            }
                        }
                        catch (Exception)
                        {
                            // A failed out load also throws away the in storyboard that was
                            // already built.
                            this.showStoyboard = this.hideStoyboard = null;
                            return;
                        }
                    }
                }
            }
            // In the play window the storyboards are only stored. Elsewhere they are applied at
            // once with a zero offset, and the VisibleButton is updated for the in index.
            if (!_isPlayWindow)
            {               
                this.SetStoryboardProperties(TimeSpan.Zero, false);
                CheckVisibleButton(transitionIndexIn);
            }
        }


        // padre_width - (left + this_width)
        public Boolean IsInsideParent()
        {
            SVUserControl parent = this;
            SVUserControl prev = this;
            double left = (double)GetValue(Canvas.LeftProperty);
            double top = (double)GetValue(Canvas.TopProperty);
            // With UseRealWidthWithSkew the lower limit also subtracts the sideways lean of a
            // skewed control, |Height·tan(AngleX)|. Example: Height 100 and AngleX 45 add 100, so
            // a 100-wide control gets limitx -200.
            double limitx = -GetWidth() - (UseRealWidthWithSkew? Math.Abs(this.Height * Math.Tan(this.SkewTransform.AngleX * Math.PI / 180.0)) : 0);
            double limity = -GetHeight() - (UseRealHeightWithSkew ? Math.Abs(this.Width * Math.Tan(this.SkewTransform.AngleY * Math.PI / 180.0)) : 0);
            double limitwidth = 0;
            double limitheight = 0;
            // SVParent must be an SVUserControl or null for this cast to work. The loop stops
            // after adding the first ancestor that has ClipTransition set.
            while ((parent = (SVUserControl)parent.SVParent) != null)
            {
                // For each higher ancestor, the limits move by prev's offset inside it. Left can
                // go further by prev's Left, and right by the space to the right of prev. Example:
                // prev at Left 50, width 800, inside a 1000-wide ancestor adds 150 to limitwidth
                // and moves limitx by -50.
                if (prev != this)
                {
                    limitx += -(double)prev.GetValue(Canvas.LeftProperty);
                    limity += -(double)prev.GetValue(Canvas.TopProperty);
                    limitwidth += parent.GetWidth() - (double)prev.GetValue(Canvas.LeftProperty) - prev.GetWidth();
                    limitheight += parent.GetHeight() - (double)prev.GetValue(Canvas.TopProperty) - prev.GetHeight();
                }
                else
                {
                    // The first parent adds its full size, because this control's Left is already
                    // measured in that parent's space.
                    limitwidth += parent.GetWidth();
                    limitheight += parent.GetHeight();
                }
                prev = parent;
                if (parent.ClipTransition)
                {
                    break;
                }
            }
            // parent is null only when no ancestor clipped, so the window size becomes the last
            // and outermost bound.
            if (parent == null)
            {
                ShowWindow mw = this.GetMainWindow();
                Window window = mw;
                if (mw != null)
                {
                    double width;
                    double height;
                    if (window is ShowWindow)
                    {
                        // The window's design size is divided by its scale factors Sclx and Scly.
                        width = ((ShowWindow)window).DefaultWidth / ((ShowWindow)window).Sclx;
                        height = ((ShowWindow)window).DefaultHeight / ((ShowWindow)window).Scly;
                    }
                    else
                    {
                        if (!Double.IsNaN(window.Width))
                        {
                            width = window.Width;
                        }
                        else
                        {
                            width = window.ActualWidth;
                        }
                        if (!Double.IsNaN(window.Height))
                        {
                            height = window.Height;
                        }
                        else
                        {
                            height = window.ActualHeight;
                        }
                    }
                    if (prev != this)
                    {
                        limitx += -(double)prev.GetValue(Canvas.LeftProperty);
                        limity += -(double)prev.GetValue(Canvas.TopProperty);
                        // At the window level, this control's skew extent |Height·tan(angle)| is
                        // added to both far limits.
                        limitwidth += width - (double)prev.GetValue(Canvas.LeftProperty) - prev.GetWidth() + Math.Abs(this.Height * Math.Tan(this.SkewTransform.AngleX * Math.PI / 180.0));
                        limitheight += height - (double)prev.GetValue(Canvas.TopProperty) - prev.GetHeight() + Math.Abs(this.Height * Math.Tan(this.SkewTransform.AngleY * Math.PI / 180.0));
                    }
                    else
                    {
                        limitwidth += width;
                        limitheight += height;
                    }
                }
            }
            // The comparisons are strict, so touching an edge counts as outside. Example: width
            // 100 in a 1000-wide clipping parent gives limits -100 and 1000; Left -100 or Left
            // 1000 returns false, while Left 950 returns true. With no parent and no window both
            // far limits stay 0, so any Left or Top of 0 or more returns false.
            if (left <= limitx || left >= limitwidth || top <= limity || top >= limitheight)
            {
                return false;
            }
            return true;
        }
    }
}
