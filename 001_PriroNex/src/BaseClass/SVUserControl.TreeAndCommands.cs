/*
 * Wires a control into the hierarchy tree, resets it for design or play mode, renames it and its
 * children, exposes and runs its show, hide, activate and deactivate commands, and advances sprite
 * frames on a timer. SetEvents binds the tree buttons and stores the tree item that ExecuteCommand
 * later depends on, and ResetControl then reapplies content, transitions and visibility before
 * clearing firstTimeSetEvents. AddToList, RemoveFromList and SetSplash all lead to SetShow or
 * SetHide on the control's dispatcher. Sprite playback derives a frame increment from elapsed play
 * time divided by currentSpriteTimeLapse, and the timer handler unsubscribes itself once a hidden
 * control has no frames left to draw.
 */
using LottieUWP;
using PriroNex.Class;
using Multimedia;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace PriroNex.BaseClass
{
    public abstract partial class SVUserControl : SVBaseControl
    {
        /// <summary>
        /// Imposta gli eventi per attivare e disattivare il controllo a seconda della posizione all'interno della griglia dell'applicazione
        /// </summary>
        /// <param name="contentPresenter">elemento grafico per individuare pulsanti interni agli elementi grafici del controllo</param>
        /// <param name="root">elemento "ROOT" dellla Gerarchia in cui il controllo è attualmente presente</param>
        /// <param name="treeViewItem">contenitore del controllo corrente</param>
        /// <param name="playDestroyMethod">metodo da chiamare al click del pulsante di Play/Destroy con i parametri del controllo corrente e performAnimation</param>
        /// <param name="isPlayWindow">indica se il controllo è inserito in una gerarchia di attivazione o presentazione</param>
        /// <param name="rootControl">indica se il controllo corrente è inserito direttamente alla ROOT della gerarchia</param>
        /// <param name="fromFile">indica se il controllo è stato creato dalla lettura di un file</param>
        public virtual void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            // Set further down from the incoming transition: a control whose transition index in
            // is 0 gets its VisibleButton hidden in the deferred tree update.
            bool hidePlayDestroyButton = false;
            if (contentPresenter == null)
                return;

            // Queued asynchronously on the control's own dispatcher, so the Unloaded handler is in
            // place only after the current dispatcher work has finished.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
            {
                ThreadedWeakEventManager.AddHandler<SVUserControl, RoutedEventArgs>(this, this, "Unloaded", SVUnloaded);
            });

            // Only a true value is copied, so a control already marked as living in a play window
            // stays marked even when this is called with false.
            if (isPlayWindow)
                _isPlayWindow = isPlayWindow;

            // Kept so ResetControl and ExecuteCommand can reach the tree item later.
            _treeViewItem = treeViewItem;

            // Otherwise the stored order is written back through the TabOrder property so that its
            // setter runs.
            if (_tabOrder == 0) // this hack is due to the xml loading of GerarchyTabs, where TabOrder isn't properly set at start
                _tabOrder = _treeViewItem.Index;
            else
                TabOrder = _tabOrder;

            // Stored for the deferred lambda below, which looks up VisibleButton again through
            // this field.
            _contentPresenter = contentPresenter;

            labelItemName = GenericFunctions.FindVisualChild<Label>(contentPresenter, "ItemName");

            playDestroyButton = GenericFunctions.FindVisualChild<Button>(contentPresenter, "PlayDestroyButton");
            if (playDestroyButton != null)
            {
                // Only direct children of the root get a working Play/Destroy button, and nested
                // items hide it. In a play window the button destroys the control, otherwise it
                // plays it, and its localized label matches that action.
                if (treeViewItem.Parent == root)
                {
                    if (_isPlayWindow)
                        ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, playDestroyButton, "Click", Destroy);
                    else
                        ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, playDestroyButton, "Click", Play);

                    // The callback travels on the button's Tag so the Play or Destroy handler can
                    // read it from the sender.
                    playDestroyButton.Tag = playDestroyMethod;
                    playDestroyButton.Content = _isPlayWindow ? MultiLang.ml.ml_string(304, "Destroy") : MultiLang.ml.ml_string(142, "Play");
                }
                else
                    playDestroyButton.Visibility = Visibility.Hidden;
            }

            visibleButton = GenericFunctions.FindVisualChild<Button>(contentPresenter, "VisibleButton"); ;
            if (visibleButton != null)
            {
                ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, visibleButton, "Click", Visible);
                // The tree item on Tag is what ExecuteCommand reads to hide or show the whole
                // subtree.
                visibleButton.Tag = treeViewItem;
                // Non-short-circuit OR; a control that is already active or was loaded from file
                // starts with the button offering "Show".
                if (_isPlayWindow | fromFile)
                {
                    visibleButton.Content = MultiLang.ml.ml_string(279, "Show");
                }
            }

            string newName = GetReference();
            // A zero incoming transition means the control has no show transition; the flag is
            // applied to VisibleButton in the deferred update.
            if (GetTransitionIndexIn() == 0)
                hidePlayDestroyButton = true;

            if (treeViewItem != null)
            {
                // Name and button visibility are set on the tree item's dispatcher, while the
                // SVUserControl back-reference below is assigned at once on the calling thread.
                treeViewItem.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (Action)(() =>
                        {
                            treeViewItem.Name = newName;
                            if (hidePlayDestroyButton)
                                GenericFunctions.FindVisualChild<Button>(_contentPresenter, "VisibleButton").Visibility = Visibility.Hidden;
                            else
                                GenericFunctions.FindVisualChild<Button>(_contentPresenter, "VisibleButton").Visibility = Visibility.Visible;
                        }));
                treeViewItem.SVUserControl = this;
            }
        }



        /// <summary>
        /// Questo evento permette di eseguire compiti di manutenzione per riordinare la griglia di inserimento del controllo
        /// </summary>
        public virtual void UpdateTree() { }

        /// <summary>
        /// Imposta la variabile che indica se il controllo è atrivo o no
        /// </summary>
        /// <param name="rowRank">riga in cui è posto il controllo</param>
        /// <param name="setShow">indica se il controllo deve essere mostrator (true) o nascosto (false)</param>
        /// <param name="time">tempo di attesa prima di mostrare o nascondere il controllo</param>
        public virtual void AddToList(int rowRank, bool setShow, TimeSpan time)
        {
            // Calls on a disposed control do nothing.
            if (disposed)
                return;

            // Off the UI thread the same steps run synchronously through Dispatcher.Invoke, so the
            // caller returns only after the show or hide has been started.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() =>
                {
                    // Clearing the brush removes the black design-mode outline that ResetControl
                    // sets.
                    BorderBrush = null;
                    // Exact type comparison: subclasses of SVDataControl or SVDataControlPanel are
                    // neither marked as ranking controls nor given the row.
                    if (GetType() == typeof(SVDataControl))
                    {
                        ((SVDataControl)this).RankingControl = true;
                        ((SVDataControl)this).Row = rowRank;
                    }
                    else if (GetType() == typeof(SVDataControlPanel))
                    {
                        ((SVDataControlPanel)this).RankingControl = true;
                        ((SVDataControlPanel)this).Row = rowRank;
                    }
                    // The caller's time goes in as the second argument to SetShow or SetHide, with
                    // TimeSpan.Zero as the first.
                    if (setShow)
                        SetShow(TimeSpan.Zero, time);
                    else
                        SetHide(TimeSpan.Zero, time, true);
                }, DispatcherPriority.Normal);
            }
            else
            {
                BorderBrush = null;
                if (GetType() == typeof(SVDataControl))
                {
                    ((SVDataControl)this).RankingControl = true;
                    ((SVDataControl)this).Row = rowRank;
                }
                else if (GetType() == typeof(SVDataControlPanel))
                {
                    ((SVDataControlPanel)this).RankingControl = true;
                    ((SVDataControlPanel)this).Row = rowRank;
                }
                if (setShow)
                    SetShow(TimeSpan.Zero, time);
                else
                    SetHide(TimeSpan.Zero, time, true);
            }
        }
        /// <summary>
        /// Rimuove il controllo dalla lista dei controlli attivi
        /// </summary>
        public virtual void RemoveFromList()
        {
            // Synchronous: returns after SetHide has been called on the UI thread with the current
            // play time.
            Dispatcher.Invoke(() => SetHide(TimeSpan.Zero, GetTime(), true), DispatcherPriority.Normal);
        }
        /// <summary>
        /// Esegue il reset del controllo e dei settaggi dinanmici dell'oggetto
        /// </summary>
        /// <param name="containerVisual">oggetto grafico contenitore del controllo</param>
        /// <param name="updateText">se vero aggiorna i campi all'interno del controllo</param>
        /// <param name="isPlayWindow">se vero attuale il controllo è dentro la gerarchia di attivazione o di presentazione</param>
        /// <param name="fromFile">se vero il controllo è stato generato dalla lettura di un file xml</param>
        public virtual void ResetControl(System.Windows.Media.Visual containerVisual, bool updateText, bool isPlayWindow, bool fromFile)
        {
            // Disposed controls are left untouched.
            if (disposed)
                return;

            _containerVisual = containerVisual;
            _isPlayWindow = isPlayWindow;

            // Content is fetched before DataContext and font size are set, and text is refreshed
            // after both, so bindings and sizing see the loaded content.
            GetContent();

            DataContext = this;
            CalculateFontSize();

            if (updateText)
            {
                // Data controls refresh their own text; any other control only recomputes its
                // indices.
                if (this is SVDataControl)
                    (this as SVDataControl).SetText(true);
                else if (this is SVDataControlPanel)
                    (this as SVDataControlPanel).SetText(true);
                else
                    SetIndices();
            }

            AddRenderTransform();

            //set default visual states
            ResetVisualStateToDefault();

            // Transitions are applied after the visual state is reset to default and before the
            // child storyboards are configured.
            SetTransition(this.TransitionIndex, this.TransitionIndexOut, this.CustomTransitionIn, this.CustomTransitionOut);
            SetChildStoryboardProperties(this);


            if (SVParent != null && SVParent is SVDockPanel)
                DockPanel.SetDock(this, (SVParent as SVDockPanel).ControlDock);

            if (this is SVScrollingControl)
                (this as SVScrollingControl).UpdateHorizontalAnimationDetails();

            // Under a Lottie parent the text is pushed into the animation layer: time controls
            // pass their precision (0 for any other control), and data controls with font resizing
            // on string pass their mode as an int, otherwise null. An SKImage background is
            // forwarded as a layer image as well.
            if (SVParent != null && SVParent is SVLottie) // lottie animation management
            {
                bool isTime = (this is SVDataControl && (this as SVDataControl).IsTime()) || this is SVTimer;
                int precision = this is SVDataControl ? (this as SVDataControl).GetTimePrecision() : this is SVTimer ? (this as SVTimer).GetTimePrecision() : 0;
                int? resizeByString = null;
                if (this is SVDataControl && (this as SVDataControl).ResizeFontOnString)
                    resizeByString = (int)(this as SVDataControl).ResizeFontOnStringMode;
                (SVParent as SVLottie).SetText(this, Text, isTime, precision, resizeByString);
                if (Background is SKImage)
                    (SVParent as SVLottie).SetImage(this, Background as SKImage);
            }

            if (this is SVPanel3D) // grafica 3d non in lane
                (this as SVPanel3D).LaneVisible = LaneVisible.NoLane;

            // Lists rebuild their content once here, before the mode-specific settings; ResetList
            // further down runs only when the list is not hidden.
            if (this is SVListBase)
                (this as SVListBase).RecreateListFirstTime();


            // Design mode: background and opacity mask are reapplied from their stored sources, a
            // thin black outline marks the control, and it accepts hit tests for editing.
            if (!_isPlayWindow)
            {
                SetBackground(BackgroundFileXamlTemplate);
                SetBackgroundImageSourceString(BackgroundImageSourceString);
                SetOpacityMaskSourceString(OpacityMaskSourceString, OpacityMaskStretchMode);
                BorderBrush = new SolidColorBrush(Colors.Black);
                BorderThickness = new Thickness(0.2);
                IsHitTestVisible = true;
                // Reference follows Name in design mode, so a name set by ResetControlName is what
                // the tree item shows.
                Reference = Name;
                if (_treeViewItem != null) // the tree item shows the element's name (SetEvents ran before it had a Reference)
                    _treeViewItem.Dispatcher.BeginInvoke((Action<SVTreeViewItem, string>)((item, name) => item.Name = name), _treeViewItem, Reference);
            }
            else
            {
                // Play mode: the control and its children ignore input, and a panel of children is
                // measured and arranged to the control's Width and Height so its layout exists
                // before first display.
                BorderBrush = null;
                IsHitTestVisible = false;
                if (HasObjects)
                {
                    Objects.SetIsHitTestVisible(false);
                    if (Objects is System.Windows.Controls.Panel)
                    {
                        (Objects as System.Windows.Controls.Panel).Measure(new Size(Width, Height));
                        (Objects as System.Windows.Controls.Panel).Arrange(new Rect(0, 0, Width, Height));
                    }
                }
            }

            if (this is SVListBase && !IsHidden)
                (this as SVListBase).ResetList();

            // Visibility is decided in order: a Lottie parent always wins; otherwise the control
            // is shown when it has no show storyboard, when it has no condition but links data to
            // visibility and is not empty, or when its condition accepts the text (an empty string
            // if the control is empty); every other case hides it.
            if (SVParent != null && SVParent is SVLottie)
            {
                SetControlVisible(true);
                Visibility = Visibility.Hidden; // must be hidden so it doesn't appear in the "standard" area, since it has to be visible in the lottie layer
            }
            else if (showStoyboard == null ||
                ((string.IsNullOrEmpty(_condition) && _linkDataToVisibility && !_isEmpty) || // condizioni sulle visibilità basate sui dati
                (!string.IsNullOrEmpty(_condition) && ChechCondition(_isEmpty ? string.Empty : Text)))) // condizioni sulle visibilità
            {
                SetShow(TimeSpan.Zero, GetTime());
                Visibility = Visibility.Visible;
            }
            else
            {
                // The hidden path marks the control hidden both in its internal visibility state
                // and in its WPF Visibility.
                SetControlVisible(false);
                CheckVisibleButton(transitionIndexIn);
                _visibilityState = VisibilityState.Hidden;
                Visibility = Visibility.Hidden;
            }

            //handle visibility after all settings based on visibility controls
            if (this is SVRequestList && !IsHidden)
                (this as SVRequestList).Update();

            // Cleared only at the end, so every step above still runs while the flag holds its
            // earlier value.
            firstTimeSetEvents = false;
        }

        /// <summary>
        /// Gives the control a new name, optionally copied to Reference, then renames its named
        /// child controls after it. With a null baseName the name comes from
        /// GetNewSVUserControlName; otherwise it is baseName + "I" + index, e.g. "Panel1" with
        /// index 2 gives "Panel1I2". A name starting with "Background" keeps that prefix once:
        /// "BackgroundPanel1" with index 0 gives "BackgroundPanel1I0".
        /// </summary>
        public void ResetControlName(string baseName, int index, bool changeReference = true)
        {
            List<FrameworkElement> lNames = new List<FrameworkElement>();
            if (baseName == null)
            {
                // In design mode with a main window, the name is replaced only when
                // GenericFunctions.FindName finds it among the canvas children; in any other case
                // it is replaced unconditionally.
                if (!_isPlayWindow && GetMainWindow() != null)
                {
                    foreach (var item in (GetMainWindow() as PreviewWindow).xCanvas.Children)
                    {
                        lNames.Add(item as FrameworkElement);
                    }
                    if (GenericFunctions.FindName(lNames, Name, this) != null)
                    {
                        if (Name.StartsWith("Background"))
                            Name = "Background" + GetNewSVUserControlName();
                        else
                            Name = GetNewSVUserControlName();
                        if (changeReference)
                            Reference = Name;
                    }
                }
                else
                {
                    if (Name.StartsWith("Background"))
                        Name = "Background" + GetNewSVUserControlName();
                    else
                        Name = GetNewSVUserControlName();
                    if (changeReference)
                        Reference = Name;
                }
            }
            else
            {
                if (!_isPlayWindow && GetMainWindow() != null)
                {
                    foreach (var item in (GetMainWindow() as PreviewWindow).xCanvas.Children)
                    {
                        lNames.Add(item as FrameworkElement);
                    }
                    if (GenericFunctions.FindName(lNames, Name, this) != null)
                    {
                        if (Name.StartsWith("Background"))
                            Name = "Background" + baseName.Replace("Background", "") + "I" + index.ToString();
                        else
                            Name = baseName + "I" + index.ToString();
                        if (changeReference)
                            Reference = Name;
                    }
                }
                else
                {
                    if (Name.StartsWith("Background"))
                        Name = "Background" + baseName.Replace("Background", "") + "I" + index.ToString();
                    else
                        Name = baseName + "I" + index.ToString();
                    if (changeReference)
                        Reference = Name;
                }
            }

            // Database list and panel controls always get a fresh DataElabItem stored in
            // application resources under their item name, replacing any earlier entry there.
            if (this is SVDBList || this is SVDBPanel || this is SVDBRequestList)
            {
                string itemName = getDataElabItemName();
                dataElabItem = new Class.DataElabItem();
                dataElabItem.SetDataName(itemName);
                Application.Current.Resources[itemName] = dataElabItem;
                SourceReference = itemName;
            }
            else if (!(this is IDBControl) && (SourceReference == "DatabaseCell" || (_isPlayWindow && SourceReference.StartsWith("DatabaseCellPreview"))))
            {
                // Other non-database controls bound to a database cell reuse an existing
                // DataElabItem resource under that name, creating one only when the entry is
                // absent, null or of another type.
                string itemName = getDataElabItemName();
                if (!Application.Current.Resources.Contains(itemName) || Application.Current.Resources[itemName] == null || !(Application.Current.Resources[itemName] is PriroNex.Class.DataElabItem))
                {
                    dataElabItem = new Class.DataElabItem();
                    dataElabItem.SetDataName(itemName);
                    Application.Current.Resources[itemName] = dataElabItem;
                }
                else
                    dataElabItem = (PriroNex.Class.DataElabItem)Application.Current.Resources[itemName];
                SourceReference = itemName;
                // A resource reference rather than a direct value, so replacing the resource entry
                // later also updates DataElabProperty.
                SetResourceReference(DataElabProperty, SourceReference);
            }

            if (HasObjects)
            {
                // Children are iterated under a lock on Objects; index restarts at 0 and advances
                // only for named SVUserControl children, which get the parent name + "I0", "I1"
                // and so on in order, while unnamed or non-control items are skipped.
                lock (Objects)
                {
                    index = 0;
                    foreach (var item in Objects)
                    {
                        if (!String.IsNullOrEmpty((item as FrameworkElement).Name) && (item as FrameworkElement).Name != null &&
                            item as SVUserControl != null)
                        {
                            (item as SVUserControl).ResetControlName(Name, index, changeReference);
                            index = index + 1;
                        }
                    }
                }
            }
        }

        public List<string> GetLottieLayersName()
        {
            // Returns an empty list, never null, when no Lottie animation is loaded.
            if (lottieAnimation != null)
                return lottieAnimation.GetLayersName();
            else
                return new List<string>();
        }


        public List<string> GetLottieLayersNameWithInfo()
        {
            // Same fallback as GetLottieLayersName, but each entry comes from
            // GetLayersNameWithInfo.
            if (lottieAnimation != null)
                return lottieAnimation.GetLayersNameWithInfo();
            else
                return new List<string>();
        }
        /// <summary>
        /// Mostra il controllo senza animazioni da uno stato iniziale di nascosto
        /// </summary>
        public void SetSplash()
        {
            // Runs SetShow synchronously on the UI thread with a zero first argument and the
            // current play time.
            Dispatcher.Invoke(() => SetShow(TimeSpan.Zero, GetTime()), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Imposta tutti i comandi possibili da esguire sul controllo
        /// </summary>
        /// <param name="commands">lista dei comandi da impostare</param>
        public virtual void GetCommands(List<CommandIndex> commands)
        {
            // Hide and Show are offered only when the control has an incoming transition, while
            // Activate and Deactivate are always added. Entries are appended to the caller's list
            // with no clearing or de-duplication.
            if (TransitionIndex != 0)
            {
                //add command for all objects
                commands.Add(CommandIndex.SVUserControl_Hide);
                commands.Add(CommandIndex.SVUserControl_Show);
            }

            commands.Add(CommandIndex.SVUserControl_Activate);
            commands.Add(CommandIndex.SVUserControl_Deactivate);
        }

        /// <summary>
        /// esegue un comando sul controllo specificato con un eventuale testo
        /// </summary>
        /// <param name="command">indice del comando da eseguire</param>
        /// <param name="value">testo con eventuale valore da impostare</param>
        public virtual bool ExecuteCommand(CommandIndex command, string value)
        {
            // Without a tree item no command runs and false is returned; each of the four known
            // commands returns true even when its mode check skips the action.
            SVTreeViewItem item = GetSVTreeViewItem();
            if (item == null)
                return false;
            if (command == CommandIndex.SVUserControl_Hide)
            {
                // The control hides at once, and the tree update is queued at Render priority: the
                // subtree under the VisibleButton's tree item is hidden too and the button label
                // switches to "Show".
                Hide(TimeSpan.Zero, GetTime(), true);
                if (item != null)
                    item.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                        (Action)(() =>
                        {
                            if (visibleButton.Tag != null && visibleButton.Tag is SVTreeViewItem)
                                GenericFunctions.HideAll(GetTime(), visibleButton.Tag as SVTreeViewItem);
                            visibleButton.Content = MultiLang.ml.ml_string(279, "Show");
                        }));
                return true;
            }
            else if (command == CommandIndex.SVUserControl_Show)
            {
                if (item != null)
                {
                    // Database values are refreshed before Show so the control appears with
                    // current data; its children are shown only when CheckIfAnimateChildren allows
                    // it, and the button label switches to "Hide".
                    GenericFunctions.UpdateAllDB(item);
                    Show(TimeSpan.Zero, GetTime());
                    item.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                        (Action)(() =>
                        {
                            if (visibleButton.Tag != null && visibleButton.Tag is SVTreeViewItem)
                            {
                                SVTreeViewItem visibleItem = visibleButton.Tag as SVTreeViewItem;
                                if (visibleItem.SVUserControl != null && visibleItem.SVUserControl.CheckIfAnimateChildren())
                                    GenericFunctions.ShowAll(GetTime(), visibleItem);
                            }
                            visibleButton.Content = MultiLang.ml.ml_string(144, "Hide");
                        }));
                }
                else if (this is SVPanel)
                {
                    (this as SVPanel).UpdateAllDB(false);
                    Show(TimeSpan.Zero, GetTime());
                }
                else
                {
                    UpdateDB(false);
                    Show(TimeSpan.Zero, GetTime());
                }
                return true;
            }
            else if (command == CommandIndex.SVUserControl_Activate)
            {
                // Activate acts only outside a play window and Deactivate only inside one; each
                // runs Play or Destroy on the tree item's dispatcher with the Play/Destroy button
                // as sender.
                if (!_isPlayWindow)
                    if (item != null)
                        item.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                            (Action)(() => Play(playDestroyButton, true, null)));
                return true;
            }
            else if (command == CommandIndex.SVUserControl_Deactivate)
            {
                if (_isPlayWindow)
                    if (item != null)
                        item.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                            (Action)(() => Destroy(playDestroyButton)));
                return true;
            }
            return false;
        }

        void timerUpdateImage_Tick(object? sender, EventArgs e)
        {
            // Nothing happens while the application is closing or after disposal.
            if (App.Closing || disposed)
                return;

            // A tick off the UI thread re-enters this handler synchronously at Send priority, then
            // returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => timerUpdateImage_Tick(sender, e), DispatcherPriority.Send);
                return;
            }

            // Frames advance while the control is visible or hiding, at most once per
            // currentSpriteTimeLapse milliseconds since lastNextFrame. Once it is hidden with no
            // in, active or out frame index pending and no redraw requested, the handler
            // unsubscribes from the global timer and must be added again to resume.
            if (Visibility != Visibility.Hidden) // it is visible or hiding
            {
                if (updateSpriteTime != null)
                {
                    TimeSpan actualPlayTime = GetTime();
                    if (lastNextFrame == null || (actualPlayTime - lastNextFrame) > TimeSpan.FromMilliseconds(currentSpriteTimeLapse))
                    {
                        int valueIncrement;
                        // With a zero lapse the increment jumps to maximumInFrameIndex - 1, e.g.
                        // 25 gives 24. Otherwise it counts whole lapses since updateSpriteTime:
                        // start 1000 ms, now 1250 ms and lapse 40 ms give 250 / 40 = 6 after
                        // integer division.
                        if (currentSpriteTimeLapse == 0)
                            valueIncrement = maximumInFrameIndex.Value - 1;
                        else
                            valueIncrement = (int)(actualPlayTime.TotalMilliseconds - updateSpriteTime.Value.TotalMilliseconds) / currentSpriteTimeLapse;

                        UpdateSprite(valueIncrement);

                        lastNextFrame = actualPlayTime;
                    }
                }
            }
            else if (inFrameIndex == null && activeFrameIndex == null && outFrameIndex == null && !IsToRedrawAll())
                // remove timer event when a control remains hidden
                ThreadedWeakEventManager.RemoveHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", timerUpdateImage_Tick);
        }

        /// <summary>
        /// Same increment rule as the timer handler, but callable directly, without the thread or
        /// visibility checks.
        /// </summary>
        public void UpdateSprite()
        {
            TimeSpan actualPlayTime = GetTime();
            if (updateSpriteTime != null && (lastNextFrame == null || (actualPlayTime - lastNextFrame) > TimeSpan.FromMilliseconds(currentSpriteTimeLapse)))
            {
                int valueIncrement;
                if (currentSpriteTimeLapse == 0)
                    valueIncrement = maximumInFrameIndex.Value - 1;
                else
                    valueIncrement = (int)(actualPlayTime.TotalMilliseconds - updateSpriteTime.Value.TotalMilliseconds) / currentSpriteTimeLapse;
                UpdateSprite(valueIncrement);

                // On the first frame lastNextFrame becomes updateSpriteTime rather than the
                // current time, so the next step is timed from the sprite start.
                if (lastNextFrame == null)
                    lastNextFrame = updateSpriteTime;
                else
                    lastNextFrame = actualPlayTime;
            }
        }
    }
}
