/*
 * Shared base for the designer's scene controls: it sets up a control's default size, unique name,
 * show/hide visual states, optional Lottie drawables and its subscriptions to the global timer and
 * the database view. Show and hide storyboards report through clock callbacks that remember the
 * current ClockGroup; in emulator or DeckLink output on the play window, a clock that has just
 * started is paused and kept in App.ListClockGroup until it completes or is removed, after which
 * CheckUpdateLayer runs. Changes to timing and transition properties rebuild the storyboards, but
 * only once firstTimeSetEvents is false. A control collapses itself whenever an SVUserControl
 * ancestor is not Visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using DynloadXaml;
using Microsoft.Win32;
using PriroNex.Class;
using MultiLang;
using SkiaSharp;
using SkiaSharp.HarfBuzz;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDrop = System.Windows.DragDrop;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using TextAlignment = System.Windows.TextAlignment;

namespace PriroNex.BaseClass
{
   // abstract class
   public abstract partial class SVUserControl : SVBaseControl
   {
      private int spriteTimeLapse = 20;
      private int currentSpriteTimeLapse = 20;
      private int? timerVisible;
      private int? timerShowGlyph;
      private string _reference = "";
      private TimeSpan? updateSpriteTime;
      private SVTranslationStoryboard showStoyboard;
      private SVTranslationStoryboard hideStoyboard;
      internal Visual _containerVisual;
      /// <summary>
      /// IsShowed and IsHidden are derived from this field, and the completion handlers read it to
      /// ignore a clock that finishes after the opposite transition has started.
      /// </summary>
      internal VisibilityState _visibilityState;
      /// <summary>
      /// Cleared by both completion handlers just before they raise EndAnimation.
      /// </summary>
      internal bool inTransition = false;
      private ContentPresenter _contentPresenter = null;
      private VisualState showState;
      private VisualState hideState;
      /// <summary>
      /// The constructor adds the show state first and the hide state second, so States[0] is the
      /// show state and States[1] the hide state; TransitionHasDirection and
      /// TransitionOutHasDirection depend on that order.
      /// </summary>
      private VisualStateGroup visualStateGroup = new VisualStateGroup();
      private bool _adornerVisible = true;
      internal Label labelItemName;
      internal object defaultBackground;
      internal object defaultListBackground;
      internal FrameworkElement backgroundElement;
      internal Button visibleButton;
      internal Button playDestroyButton;
      internal SVTreeViewItem _treeViewItem;
      private bool refreshOnTickStopEvent = false;
      TimeSpan _maxTimeToShow = TimeSpan.Zero;
      TimeSpan _maxTimeToHide = TimeSpan.Zero;
      TimeSpan _delayTimeToShow = TimeSpan.Zero;
      private bool _animateChildren = true;
      /// <summary>
      /// Read from application resources when the control is built; a missing key yields null and
      /// the member access then throws, so the resource must be registered before any control is
      /// created.
      /// </summary>
      private TimePrecision timePrecision = ((TimePrecisionItem)Application.Current.Resources["TimePrecision"]).TimePrecision;
      private TimeMode timeMode = ((TimeModeItem)Application.Current.Resources["TimeMode"]).TimeMode;
      public string TransitionName = ml.ml_string(422, "None");
      public string TransitionNameOut = ml.ml_string(629, "Same like In");
      internal XamlUtility utility = new XamlUtility();
      /// <summary>
      /// Frame lists and indices for the in, active and out phases; HideStoryboard_Completed
      /// restarts activeFrameIndex at 0 when there are active frames but no in frames.
      /// </summary>
      private List<SKImage> inListSKImage = null;
      private List<SKImage> activeListSKImage = null;
      private List<SKImage> outListSKImage = null;
      private int? inFrameIndex;
      private int? activeFrameIndex;
      private int? outFrameIndex;
      private int? maximumInFrameIndex;
      private int? maximumActiveFrameIndex;
      private int? maximumOutFrameIndex;
      private int _tabOrder;
      private bool glyphShowDelayed = false;
      private SVUserControl svDBParent;
      /// <summary>
      /// The clock most recently reported by the show or hide storyboard callbacks; in emulator or
      /// DeckLink output on the play window the same clock is also held in App.ListClockGroup until
      /// it completes or is removed.
      /// </summary>
      private ClockGroup clockGroupShow;
      private ClockGroup clockGroupHide;
      internal SKImage nationFlagImage;
      internal SKImage dataControlImage;
      internal bool _isBlockUpdate;
      internal bool _isBlockUpdateTemp;
      internal bool _linkDataToVisibility;
      internal bool _isSVLottieChild;
      internal Button buttonBlockUpdate;
      internal int itemCount;
      internal const string SEPARATOR_CHAR = "#$#";
      internal string lastText = string.Empty;
      internal string lottieFileSourceString = string.Empty;

      public SVUserControl()
      {
         // During shutdown the constructor stops here, so no visual states, timer handlers or
         // database handlers are attached and only the field initializers have run.
         if (App.Closing)
            return;
         Width = 200;
         Height = 100;
         // Gives every new control a distinct name that starts with a letter.
         Name = SVUserControl.GetNewSVUserControlName();
         UseLayoutRounding = true;
         SnapsToDevicePixels = true;
         // The control does not receive mouse hit testing by default.
         IsHitTestVisible = false;

         // Attaches one state group with exactly two states to this control; the insertion order
         // below fixes their indices.
         IList visualStateGroups = VisualStateManager.GetVisualStateGroups(this);
         showState = new VisualState();
         showState.Name = "ShowState";
         visualStateGroup.States.Add(showState);
         hideState = new VisualState();
         hideState.Name = "HideState";
         visualStateGroup.States.Add(hideState);
         visualStateGroups.Add(visualStateGroup);
         ResetVisualStateToDefault();

         // SVLottie controls get lottieAnimation and SVPath controls get lottieVisualization; all
         // other controls leave both null. _isPlayWindow is read during construction, so its value
         // at this point selects the renderer.
         if (this is SVLottie)
         {
            lottieAnimation = new LottieUWP.LottieDrawable();
            lottieAnimation.RepeatMode = LottieUWP.RepeatMode.Restart;
            lottieAnimation.SKTypefaceCache = App.SKTypefaceCache;
            lottieAnimation.SKTypefaceCacheByName = App.SKTypefaceCacheByName;
            lottieAnimation.Context = _isPlayWindow ? App.grContext : null;
            // Software rendering is forced unless this is the play window and a shared GPU context
            // exists; in that case the context set on the line above is used.
            lottieAnimation.ForceSoftwareRenderer(!_isPlayWindow || App.grContext == null);
         }
         else if (this is SVPath)
         {
            lottieVisualization = new LottieUWP.LottieDrawable();
            lottieVisualization.RepeatMode = LottieUWP.RepeatMode.Restart;
            lottieVisualization.SKTypefaceCache = App.SKTypefaceCache;
            lottieVisualization.SKTypefaceCacheByName = App.SKTypefaceCacheByName;
            lottieVisualization.Context = _isPlayWindow ? App.grContext : null;
            lottieVisualization.ForceSoftwareRenderer(!_isPlayWindow || App.grContext == null);
         }

         // Both handlers listen to the same global multimedia timer's Tick event and are
         // registered through the manager rather than with +=.
         ThreadedWeakEventManager.AddHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", this.mmTimerVisible_Tick);
         ThreadedWeakEventManager.AddHandler<Multimedia.Timer, EventArgs>(this, Globals.Instance.MMTimer, "Tick", this.mmTimerShowGlyph_Tick);
         TransitionName = ml.ml_string(422, "None");
         TransitionNameOut = ml.ml_string(629, "Same like In");
         showStoyboard = null;
         hideStoyboard = null;

         IsVisibleChanged += new DependencyPropertyChangedEventHandler(SVIsVisibleChanged);

         // These are ordinary += subscriptions, so the database view holds a reference to this
         // control for as long as the handlers stay attached.
         if (this is IDBControl)
         {
            App.DatabaseView.Connected += DatabaseView_Connected;
            App.DatabaseView.Disconnected += DatabaseView_Disconnected;
            App.DatabaseView.MainDataChanged += DatabaseView_MainDataChanged;
            App.DatabaseView.DataSelectionChanged += DatabaseView_DataSelectionChanged;
            App.DatabaseView.BibNumberChanged += DatabaseView_BibNumberChanged;
            App.DatabaseView.BibNumberBlueChanged += DatabaseView_BibNumberBlueChanged;
            App.DatabaseView.RankChanged += DatabaseView_RankChanged;
            App.DatabaseView.RankBlueChanged += DatabaseView_RankBlueChanged;
            App.DatabaseView.RunChanged += DatabaseView_RunChanged;
         }

         // An SVLottie starts with the visibility transition and no show duration. Setting
         // TransitionIndex runs TransitionIndex_PropertyChanged, which rebuilds the transition
         // only when firstTimeSetEvents is false.
         if (this is SVLottie)
         {
            TransitionIndex = (int)SVTranslationStoryboardIndex.VisibilityIndex;
            ShowTransitionDuration = TimeSpan.Zero;
         }
      }

      public abstract HierarchicalDataTemplate GetHierarchicalDataTemplate();

      public abstract object GetProperty();

      /// <summary>
      /// Runs whenever IsVisible changes and collapses this control if any SVUserControl ancestor
      /// is hidden or collapsed.
      /// </summary>
      void SVIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         if (!IsParentVisible(this))
            Visibility = Visibility.Collapsed;
      }

      /// <summary>
      /// Walks up the SVParent chain and stops with true at a null parent or the first parent that
      /// is not an SVUserControl. Example: A (Visible) holds B (Collapsed), which holds C; for C
      /// the check returns false at B without reaching A. It tests each parent's own Visibility
      /// property, not IsVisible.
      /// </summary>
      bool IsParentVisible(SVUserControl control)
      {
         FrameworkElement parent = control.SVParent;
         if (parent == null || !(parent is SVUserControl))
            return true;
         if (parent.Visibility != Visibility.Visible)
            return false;

         return IsParentVisible((SVUserControl)parent);
      }

      /// <summary>
      /// Example: a GUID text of 12345678-aaaa-bbbb-cccc-1234567890ab (36 chars) loses its first
      /// and last characters, giving 2345678-aaaa-bbbb-cccc-1234567890a (34). Hyphens become '0',
      /// giving 23456780aaaa0bbbb0cccc01234567890a, and the 'a' prefix gives a 35-character name
      /// that begins with a letter.
      /// </summary>
      public static string GetNewSVUserControlName()
      {
         string stringID = Guid.NewGuid().ToString();
         stringID = stringID.Substring(1, stringID.Length - 2);
         stringID = stringID.Replace('-', '0');
         return "a" + stringID;
      }

      public int Position { get; set; }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public bool IsShowed
      {
         get
         {
            return this._visibilityState == VisibilityState.Showed;
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public bool IsHidden
      {
         get
         {
            // True for every state except Showed, so IsHidden is always the opposite of IsShowed.
            return this._visibilityState != VisibilityState.Showed;
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public bool HasTransition
      {
         get
         {
            // Reports whether a show storyboard object exists; the constructor sets it to null.
            return this.showStoyboard != null;
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public bool TransitionHasDirection
      {
         get
         {
            // Index 0 is the show state added first in the constructor. The result is true only if
            // one of its SVDoubleAnimation children has a direction, scale or translate ID, and it
            // is false whenever App.Current is null during the scan.
            VisualState visualState = this.visualStateGroup.States[0] as VisualState;
            if (visualState.Storyboard == null)
               return false;

            foreach (Timeline child in visualState.Storyboard.Children)
            {
               if (App.Current == null)
                  return false;
               if (!(child is SVDoubleAnimation))
                  continue;
               SVDoubleAnimation animation = (SVDoubleAnimation)child;
               if (animation.IDString == "Direction" || animation.IDString == "ScaleX" || animation.IDString == "ScaleY" || animation.IDString == "TranslateX" || animation.IDString == "TranslateY")
                  return true;
            }
            return false;
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public bool TransitionOutHasDirection
      {
         get
         {
            // Same test on the hide state at index 1, without the App.Current check.
            VisualState visualState = this.visualStateGroup.States[1] as VisualState;
            if (visualState.Storyboard == null)
               return false;

            foreach (Timeline child in visualState.Storyboard.Children)
            {
               if (!(child is SVDoubleAnimation))
                  continue;
               SVDoubleAnimation animation = (SVDoubleAnimation)child;
               if (animation.IDString == "Direction" || animation.IDString == "ScaleX" || animation.IDString == "ScaleY" || animation.IDString == "TranslateX" || animation.IDString == "TranslateY")
                  return true;
            }
            return false;
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public bool TransitionHasRotationDegree
      {
         get
         {
            // Checks both states and returns true on the first SVDoubleAnimation with the Rotation
            // ID.
            foreach (VisualState visualState in this.visualStateGroup.States)
            {
               if (visualState.Storyboard == null)
                  continue;
               foreach (Timeline child in visualState.Storyboard.Children)
               {
                  if (!(child is SVDoubleAnimation))
                     continue;
                  if (((SVDoubleAnimation)child).IDString == "Rotation")
                     return true;
               }
            }
            return false;
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public int PlayWindowIndex
      {
         get
         {
            // Defaults to -1 through _playWindowIndex.
            return _playWindowIndex;
         }
         set
         {
            _playWindowIndex = value;
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [DefaultValue("")]
      [MergableProperty(false)]
      [Bindable(true)]
      public bool Cache
      {
         get
         {
            // True for any CacheMode, not only a BitmapCache. Setting true keeps an existing cache
            // mode and creates a BitmapCache only when none is set; setting false removes whatever
            // is set.
            return CacheMode != null;
         }
         set
         {
            if (value)
            {
               if (CacheMode == null)
               {
                  BitmapCache bitmapCache = new BitmapCache();
                  CacheMode = bitmapCache;
               }
            }
            else
            {
               CacheMode = null;
            }
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [DefaultValue("")]
      [MergableProperty(false)]
      [Bindable(true)]
      public string FilePath
      {
         get
         {
            return _filePath;
         }
      }

      internal string _filePath = string.Empty;

      /// <summary>
      /// Stores the path, then reapplies the background template, background image and opacity mask
      /// only when the template value starts with "..". Other template values are left as they are.
      /// The same path is then passed down recursively to every child SVUserControl.
      /// </summary>
      internal virtual void SetFilePath(string filePath)
      {
         this._filePath = filePath;
         if (!string.IsNullOrEmpty(this.BackgroundFileXamlTemplate) && this.BackgroundFileXamlTemplate.StartsWith(".."))
         {
            SetBackground(this.BackgroundFileXamlTemplate);
            SetBackgroundImageSourceString(this.BackgroundImageSourceString);
            SetOpacityMaskSourceString(this.OpacityMaskSourceString, this.OpacityMaskStretchMode);
         }
         // Without children there is nothing to recurse into, so the lock is skipped.
         if (!this.HasObjects)
            return;

         // The lock excludes only other code that locks on the same Objects collection while the
         // children are walked.
         lock (this.Objects)
         {
            foreach (object child in this.Objects)
            {
               if (child is SVUserControl)
                  ((SVUserControl)child).SetFilePath(filePath);
            }
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [DefaultValue(true)]
      [MergableProperty(false)]
      [Bindable(true)]
      public bool AdornerVisible
      {
         get
         {
            return this._adornerVisible;
         }
         set
         {
            this._adornerVisible = value;
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [DefaultValue("0:0:0")]
      [MergableProperty(false)]
      [Bindable(true)]
      public TimeSpan MaxTimeToShow
      {
         get
         {
            return this._maxTimeToShow;
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [DefaultValue("0:0:0")]
      [MergableProperty(false)]
      [Bindable(true)]
      public TimeSpan MaxTimeToHide
      {
         get
         {
            return this._maxTimeToHide;
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public int TabOrder
      {
         get
         {
            return this._tabOrder;
         }
         set
         {
            this._tabOrder = value;
         }
      }

      /// <summary>
      /// VisualStateGroups is never written because the constructor creates the state group itself.
      /// Content is written only for SVPanel; every other constraint comes from the base class.
      /// </summary>
      protected override bool ShouldSerializeProperty(DependencyProperty dp)
      {
         if (!base.ShouldSerializeProperty(dp))
            return false;
         if (dp.Name == "VisualStateGroups")
            return false;
         if (!(this is SVPanel) && dp.Name == "Content")
            return false;
         return true;
      }

      /// <summary>
      /// Records the new show clock. In emulator or DeckLink output on the play window, a clock
      /// that has just become Active at progress 0 is paused right away and takes the place of this
      /// control's previous show clock in the shared list. A null CurrentProgress never equals 0.0,
      /// so such a clock is not paused.
      /// </summary>
      private void ShowStoryboard_CurrentStateInvalidated(object sender, EventArgs e)
      {
         ClockGroup currentState = (ClockGroup)sender;
         if (!(sender is ClockGroup))
            return;

         ClockGroup previusClockGroupShow = clockGroupShow;
         clockGroupShow = sender as ClockGroup;

         if (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink)
         {
            if (clockGroupShow.CurrentState == ClockState.Active && clockGroupShow.CurrentProgress == 0.0 && _isPlayWindow)
            {
               clockGroupShow.Controller.Pause();
               lock (App.ListClockGroup)
               {
                  if (previusClockGroupShow != null)
                     App.ListClockGroup.Remove(previusClockGroupShow);
                  App.ListClockGroup.Add(clockGroupShow);
               }
            }
         }
      }

      /// <summary>
      /// Mirror of the show callback for the hide clock.
      /// </summary>
      private void HideStoryboard_CurrentStateInvalidated(object sender, EventArgs e)
      {
         ClockGroup currentState = (ClockGroup)sender;
         if (!(sender is ClockGroup))
            return;

         ClockGroup previusClockGroupHide = clockGroupHide;
         clockGroupHide = sender as ClockGroup;

         if (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink)
         {
            if (clockGroupHide.CurrentState == ClockState.Active && clockGroupHide.CurrentProgress == 0.0 && _isPlayWindow)
            {
               clockGroupHide.Controller.Pause();
               lock (App.ListClockGroup)
               {
                  if (previusClockGroupHide != null)
                     App.ListClockGroup.Remove(previusClockGroupHide);
                  App.ListClockGroup.Add(clockGroupHide);
               }
            }
         }
      }

      /// <summary>
      /// Does nothing if the control has already become Hidden. The clock counts as finished only
      /// at progress 1.0 or when its natural duration is zero.
      /// </summary>
      private void ShowStoryboard_Completed(object sender, EventArgs e)
      {
         ClockGroup view = (ClockGroup)sender;
         if (!(sender is ClockGroup) || this._visibilityState == VisibilityState.Hidden)
            return;

         clockGroupShow = sender as ClockGroup;

         if ((clockGroupShow.CurrentProgress == 1.0)
            || clockGroupShow.NaturalDuration == TimeSpan.Zero
            )
         {
            // inTransition is cleared first so that the !inTransition test below passes;
            // EndAnimation is then raised asynchronously at Send priority.
            this.inTransition = false;
            if (this.EndAnimation != null && !this.inTransition)
               base.Dispatcher.BeginInvoke(new SVUserControl.EventRaiser(this.OnEndAnimation), DispatcherPriority.Send, new object[] { EventArgs.Empty });

            // On the play window in emulator or DeckLink output, the finished clock leaves the
            // shared list and is forgotten before the layer is refreshed.
            if (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink)
            {
               if (_isPlayWindow)
               {
                  lock (App.ListClockGroup)
                  {
                     App.ListClockGroup.Remove(clockGroupShow);
                  }
                  clockGroupShow = null;

                  CheckUpdateLayer();
               }
            }
         }
      }

      /// <summary>
      /// Ignored if the control has been shown again in the meantime. When the hide clock finishes,
      /// EndAnimation is raised asynchronously, and VisibilityChanged is raised synchronously with
      /// Hidden, but only for controls that have a tree view item. Then each child SVUserControl is
      /// hidden.
      /// </summary>
      private void HideStoryboard_Completed(object sender, EventArgs e)
      {
         ClockGroup view = (ClockGroup)sender;
         if (!(sender is ClockGroup) || this._visibilityState == VisibilityState.Showed)
            return;

         clockGroupHide = sender as ClockGroup;

         if ((clockGroupHide.CurrentProgress == 1.0)
            || clockGroupHide.NaturalDuration == TimeSpan.Zero
            )
         {
            this.inTransition = false;

            if (this.EndAnimation != null && !this.inTransition)
               base.Dispatcher.BeginInvoke(new SVUserControl.EventRaiser(this.OnEndAnimation), DispatcherPriority.Send, new object[] { EventArgs.Empty });

            if (this.VisibilityChanged != null && _treeViewItem != null && !this.inTransition && this._visibilityState == VisibilityState.Hidden)
               base.Dispatcher.Invoke(new SVUserControl.VisibilityEventRaiser(this.OnVisibilityChanged), DispatcherPriority.Send, new object[] { new VisibilityEventArgs(Visibility.Hidden) });

            // Objects is enumerated here without the lock that SetFilePath takes.
            foreach (FrameworkElement frameworkElement in this.Objects)
            {
               if (frameworkElement is SVUserControl)
                  (frameworkElement as SVUserControl).HideChildren();
            }

            if (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink)
            {
               if (_isPlayWindow)
               {
                  lock (App.ListClockGroup)
                  {
                     App.ListClockGroup.Remove(clockGroupHide);
                  }
                  clockGroupHide = null;
               }
            }
         }

         // Passes when the clock was just cleared above, reached progress 1.0, or has no progress
         // while MaxTimeToShow is zero. The visibility state is read again here, after the
         // synchronous VisibilityChanged handlers have run.
         if (clockGroupHide == null || (clockGroupHide.CurrentProgress == 1.0
            || (!clockGroupHide.CurrentProgress.HasValue && MaxTimeToShow == TimeSpan.Zero)
            ))
         {
            if (_visibilityState == VisibilityState.Showed && maximumInFrameIndex == null && maximumActiveFrameIndex != null)
            {
               activeFrameIndex = 0;
            }
         }
         // Runs on every path past the early return, including a hide clock that has not reached
         // the end.
         CheckUpdateLayer();
      }

      /// <summary>
      /// Outside the play window, or in other output types, the clock is only recorded. On the play
      /// window in emulator or DeckLink output it is dropped from the shared list and forgotten.
      /// </summary>
      private void ShowStoryboard_RemoveRequested(object sender, EventArgs e)
      {
         ClockGroup view = (ClockGroup)sender;
         if (!(sender is ClockGroup))
            return;

         clockGroupShow = sender as ClockGroup;
         if (_isPlayWindow)
         {
            if (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink)
            {
               lock (App.ListClockGroup)
               {
                  App.ListClockGroup.Remove(clockGroupShow);
               }
               clockGroupShow = null;
            }
         }
      }

      /// <summary>
      /// Mirror of ShowStoryboard_RemoveRequested for the hide clock.
      /// </summary>
      private void HideStoryboard_RemoveRequested(object sender, EventArgs e)
      {
         ClockGroup view = (ClockGroup)sender;
         if (!(sender is ClockGroup))
            return;

         clockGroupHide = sender as ClockGroup;
         if (_isPlayWindow)
         {
            if (App.OutputTypeGT == OutputType.EmulatorTestRendering || App.OutputTypeGT == OutputType.DeckLink)
            {
               lock (App.ListClockGroup)
               {
                  App.ListClockGroup.Remove(clockGroupHide);
               }
               clockGroupHide = null;
            }
         }
      }

      private DateTime _lastPollingEvent = DateTime.MinValue;
      private int _pollingTime = 0;
      private string _SQLString = string.Empty;

      #region OnPropertyChanged

      /// <summary>
      /// On a rename of a database-cell control (the prefix includes Play or Preview to match the
      /// window), the resource under the old name's key is removed and a new, empty DataElabItem is
      /// registered under the new key. Nothing is carried over from the old item, and nothing is
      /// registered if no resource existed under the old key.
      /// </summary>
      protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
      {
         base.OnPropertyChanged(e);

         if (e.Property == FrameworkElement.NameProperty)
         {
            string newValue = (string)e.NewValue;
            string oldValue = (string)e.OldValue;
            if (SourceReference.StartsWith("DatabaseCell" + (_isPlayWindow ? "Play" : "Preview")))
            {
               if (Application.Current.Resources.Contains(getDataElabItemName(oldValue)))
               {
                  Application.Current.Resources.Remove(getDataElabItemName(oldValue));
                  string dataName = getDataElabItemName(newValue);
                  dataElabItem = new DataElabItem();
                  dataElabItem.SetDataName(dataName);
                  Application.Current.Resources[dataName] = dataElabItem;
               }
            }
         }

      }

      #endregion

      #region ZIndex

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [DefaultValue(0)]
      [MergableProperty(false)]
      [Bindable(true)]
      public int ZIndex
      {
         get
         {
            return (int)GetValue(ZIndexProperty);
         }
         set
         {
            SetValue(ZIndexProperty, value);
         }
      }

      /// <summary>
      /// Mirrors the value into the Panel.ZIndex attached property, so the parent panel orders its
      /// children by it.
      /// </summary>
      private static void ZIndex_PropertyChanged(
      DependencyObject dobj, DependencyPropertyChangedEventArgs e)
      {
         if (App.Closing)
            return;
         SVUserControl origin = dobj as SVUserControl;

         if (origin != null)
         {
            int newValue = (int)e.NewValue;

            Panel.SetZIndex(origin, newValue);
         }
      }
      #endregion
      #region VisibilityDuration

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [DefaultValue("0:0:0")]
      [MergableProperty(false)]
      [Bindable(true)]
      public TimeSpan VisibilityDuration
      {
         get
         {
            return (TimeSpan)GetValue(VisibilityDurationProperty);
         }
         set
         {
            SetValue(VisibilityDurationProperty, value);
         }
      }

      #endregion

      #region TimeToShow

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [DefaultValue("0:0:0")]
      [MergableProperty(false)]
      [Bindable(true)]
      public TimeSpan TimeToShow
      {
         get
         {
            return (TimeSpan)GetValue(TimeToShowProperty);
         }
         set
         {
            SetValue(TimeToShowProperty, value);
         }
      }

      /// <summary>
      /// In the editor, once initial setup is finished, the storyboards are rebuilt with zero
      /// delay. On the play window, or while firstTimeSetEvents is true, the new value is only
      /// stored.
      /// </summary>
      private static void TimeToShow_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
      {
         if (App.Closing)
            return;
         SVUserControl origin = dobj as SVUserControl;

         if (origin != null)
         {
            TimeSpan newValue = (TimeSpan)e.NewValue;
            if (!origin.firstTimeSetEvents && !origin._isPlayWindow)
            {
               origin.SetStoryboardProperties(TimeSpan.Zero, false);
            }
         }
      }
      #endregion
      #region TimeToHide

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [DefaultValue("0:0:0")]
      [MergableProperty(false)]
      [Bindable(true)]
      public TimeSpan TimeToHide
      {
         get
         {
            return (TimeSpan)GetValue(TimeToHideProperty);
         }
         set
         {
            SetValue(TimeToHideProperty, value);
         }
      }

      /// <summary>
      /// Same rule as TimeToShow: rebuild only in the editor after initial setup.
      /// </summary>
      private static void TimeToHide_PropertyChanged(DependencyObject dobj,
      DependencyPropertyChangedEventArgs e)
      {
         if (App.Closing) return;
         SVUserControl origin = dobj as SVUserControl;

         if (origin != null)
         {
            TimeSpan newValue = (TimeSpan)e.NewValue;
            if (!origin.firstTimeSetEvents && !origin._isPlayWindow)
            {
               origin.SetStoryboardProperties(TimeSpan.Zero, false);
            }
         }
      }
      #endregion

      #region TransitionIndex

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [DefaultValue(0)]
      [MergableProperty(false)]
      [Bindable(true)]
      public int TransitionIndex
      {
         get
         {
            return (int)GetValue(TransitionIndexProperty);
         }
         set
         {
            SetValue(TransitionIndexProperty, value);
         }
      }

      /// <summary>
      /// Rebuilds both transitions from the new in index and the current out index and custom
      /// strings; changes made while firstTimeSetEvents is true are only stored.
      /// </summary>
      private static void TransitionIndex_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
      {
         if (App.Closing)
            return;
         SVUserControl origin = dobj as SVUserControl;

         if (origin != null && !origin.firstTimeSetEvents)
         {
            origin.SetTransition((int)e.NewValue, origin.TransitionIndexOut, origin.CustomTransitionIn, origin.CustomTransitionOut);
         }
      }

      #endregion
      #region TransitionIndexOut

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [DefaultValue(0)]
      [MergableProperty(false)]
      [Bindable(true)]
      public int TransitionIndexOut
      {
         get
         {
            return (int)GetValue(TransitionIndexOutProperty);
         }
         set
         {
            SetValue(TransitionIndexOutProperty, value);
         }
      }

      /// <summary>
      /// Same as TransitionIndex_PropertyChanged, with the new out index and the current in index.
      /// </summary>
      private static void TransitionIndexOut_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
      {
         if (App.Closing)
            return;
         SVUserControl origin = dobj as SVUserControl;

         if (origin != null && !origin.firstTimeSetEvents)
         {
            origin.SetTransition(origin.TransitionIndex, (int)e.NewValue, origin.CustomTransitionIn, origin.CustomTransitionOut);
         }
      }

      #endregion

      #region CustomTransitionIn

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [DefaultValue("")]
      [MergableProperty(false)]
      [Bindable(true)]
      public string CustomTransitionIn
      {
         get
         {
            return (string)GetValue(CustomTransitionInProperty);
         }
         set
         {
            SetValue(CustomTransitionInProperty, value);
         }
      }

      #endregion

      /// <summary>
      /// Raised asynchronously through OnEndAnimation when a show or hide clock finishes.
      /// </summary>
      public event EventHandler EndAnimation;

      public event EventHandler StartAnimation;

      /// <summary>
      /// Raised synchronously by HideStoryboard_Completed with Visibility.Hidden.
      /// </summary>
      public event EventHandler VisibilityChanged;

      internal bool _isEmpty = true;

      /// <summary>
      /// -1 until a play window index is assigned.
      /// </summary>
      internal int _playWindowIndex = -1;

      internal string _condition = string.Empty;

      private int transitionIndexIn = 0;

      private TimeSpan? lastNextFrame = new TimeSpan?();
      private TimeSpan? showTime;
      private TimeSpan? hideTime;
      private TimeSpan? delayStoryboardProperty;
      private bool? hideImmedialtyStoryboardProperty;
      /// <summary>
      /// Created in the constructor only for SVLottie; null for every other control.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      internal LottieUWP.LottieDrawable lottieAnimation;
      /// <summary>
      /// Created in the constructor only for SVPath; null for every other control.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      internal LottieUWP.LottieDrawable lottieVisualization;
      private System.Windows.Media.Animation.Storyboard inStoryboardTransition;
      private System.Windows.Media.Animation.Storyboard inStoryboardTransitionOut;
      private bool disposed;

      /// <summary>
      /// Replaced with a new instance when a database-cell control is renamed.
      /// </summary>
      internal DataElabItem dataElabItem = null;

      private ShowWindow mainWindow;
   }
}
