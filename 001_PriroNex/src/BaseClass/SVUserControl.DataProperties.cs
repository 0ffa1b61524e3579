using LottieUWP;
using Microsoft.Win32;
using PriroNex.Class;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Media3D;
using System.Windows.Resources;
using System.Windows.Threading;

namespace PriroNex.BaseClass
{
    public abstract partial class SVUserControl : SVBaseControl
    {
        /// <summary>
        /// Ignores changes during shutdown and senders that are not SVUserControl; otherwise hands
        /// the new string to SetOutDirSourceString, which does the loading.
        /// </summary>
        private static void OutDirSourceString_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing)
                return;

            SVUserControl svControl = dobj as SVUserControl;
            if (svControl != null)
            {
                svControl.SetOutDirSourceString((string)e.NewValue);
            }
        }

        /// <summary>
        /// Builds outListSKImage, this control's frame list, from the files in a directory, reusing
        /// cached lists and images from Application.Current.Resources where present, then publishes
        /// the frame count as maximumOutFrameIndex. Failures inside the outer try are swallowed, so
        /// the count update at the end still runs. A null argument throws at StartsWith and leaves
        /// outListSKImage as it was.
        /// </summary>
        private void SetOutDirSourceString(string outDirSourceString)
        {
            try
            {
                // A leading ".." marks a path relative to the document. The first three characters
                // (".." plus its separator) are dropped and the rest is joined onto _filePath, or
                // onto the entry assembly's folder when _filePath is null or empty. For example,
                // "..\frames" with _filePath "D:\show" becomes "D:\show\frames".
                if (outDirSourceString.StartsWith(".."))
                {
                    string basePath;
                    if (!string.IsNullOrEmpty(_filePath))
                        basePath = _filePath;
                    else
                        basePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    outDirSourceString = Path.Combine(basePath, outDirSourceString.Substring(3));
                }

                if (!string.IsNullOrEmpty(outDirSourceString))
                {
                    // The whole directory's list is cached under GetResource(directory). A miss
                    // means the files have to be read here; a hit goes to the else branch, which
                    // copies the cached list.
                    if (Application.Current.Resources[GetResource(outDirSourceString)] == null)
                    {
                        if (Directory.Exists(outDirSourceString))
                        {
                            outListSKImage = new List<SKImage>();

                            var addItem = false;

                            // Frames take the order that Directory.GetFiles returns, which the
                            // framework does not guarantee to be sorted. A file that throws while
                            // loading or casting is skipped by the empty catch, so a directory
                            // with some unreadable files still yields the readable ones.
                            foreach (var fileName in Directory.GetFiles(outDirSourceString))
                            {
                                try
                                {
                                    // Single images are cached too, under GetResource(fileName),
                                    // so a file loaded again later is not decoded a second time by
                                    // GetSKImage.
                                    if (Application.Current.Resources[GetResource(fileName)] == null || !(Application.Current.Resources[GetResource(fileName)] is MemoryStream))
                                    {
                                        if (Directory.Exists(outDirSourceString))
                                        {
                                            Application.Current.Resources[GetResource(fileName)] = GetSKImage(fileName);
                                        }
                                    }

                                    outListSKImage.Add((SKImage)Application.Current.Resources[GetResource(fileName)]);

                                    // Set as soon as any file yields a frame. It decides below
                                    // whether the list is worth caching.
                                    addItem = true;
                                }
                                catch
                                {

                                }
                            }

                            // Only a non-empty result is cached, and as a ToList copy, so later
                            // changes to this control's outListSKImage do not alter the list that
                            // other controls using the same directory read from the cache. With no
                            // usable files the control ends with no frames and nothing is cached,
                            // so the next call tries the disk again.
                            if (addItem)
                            {
                                Application.Current.Resources[GetResource(outDirSourceString)] = outListSKImage.ToList();
                            }
                            else
                            {
                                outListSKImage = null;
                            }
                        }
                        else
                        {
                            // A directory that does not exist leaves the control without frames.
                            outListSKImage = null;
                        }
                    }
                    else
                    {
                        // On a cache hit the control takes its own copy of the cached list. If the
                        // cached entry is not a List<SKImage>, the cast throws and the catch
                        // rebuilds the list straight from the files, this time without the
                        // per-file cache. It then overwrites the entry when at least one file
                        // loaded.
                        try
                        {
                            outListSKImage = ((List<SKImage>)Application.Current.Resources[GetResource(outDirSourceString)]).ToList();
                        }
                        catch
                        {
                            if (Directory.Exists(outDirSourceString))
                            {
                                outListSKImage = new List<SKImage>();
                                var addItem = false;

                                foreach (var fileName in Directory.GetFiles(outDirSourceString))
                                {
                                    try
                                    {
                                        outListSKImage.Add(GetSKImage(fileName));
                                        addItem = true;
                                    }
                                    catch
                                    {

                                    }
                                }

                                if (addItem)
                                {
                                    Application.Current.Resources[GetResource(outDirSourceString)] = outListSKImage.ToList();
                                }
                                else
                                {
                                    outListSKImage = null;
                                }
                            }
                            else
                            {
                                outListSKImage = null;
                            }
                        }
                    }
                }
                else
                {
                    // An empty path switches frames off. The background is reapplied from
                    // BackgroundFileXamlTemplate and BackgroundImageSourceString only when frames
                    // were in use, so setting an empty path again does no extra work.
                    if (outListSKImage != null)
                    {
                        outListSKImage = null;

                        SetBackground(BackgroundFileXamlTemplate);
                        SetBackgroundImageSourceString(BackgroundImageSourceString);
                    }
                }
            }
            catch
            {

            }

            // The frame count becomes the upper bound for out frames. A directory yielding 24
            // images gives 24, and no frames gives null.
            if (outListSKImage != null)
            {
                if (!maximumInFrameIndex.HasValue && !maximumOutFrameIndex.HasValue && !maximumActiveFrameIndex.HasValue)
                {
                    maximumOutFrameIndex = outListSKImage.Count;
                }
                else
                {
                    maximumOutFrameIndex = outListSKImage.Count;
                }
            }
            else
            {
                maximumOutFrameIndex = null;
            }
        }

        /// <summary>
        /// Path to a Lottie JSON file. It may start with ".." for a path relative to the document,
        /// as resolved in SetLottieFileSourceString. The designer default is an empty string, which
        /// clears any loaded composition.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [MergableProperty(false)]
        [Bindable(true)]
        public string LottieFileSourceString
        {
            get { return (string)GetValue(LottieFileSourceStringProperty); }
            set { SetValue(LottieFileSourceStringProperty, value); }
        }

        /// <summary>
        /// Skips shutdown and non-SVUserControl senders; otherwise loads the new path through
        /// SetLottieFileSourceString.
        /// </summary>
        private static void LottieFileSourceString_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing)
                return;

            SVUserControl svControl = dobj as SVUserControl;
            if (svControl != null)
            {
                svControl.SetLottieFileSourceString((string)e.NewValue);
            }
        }

        /// <summary>
        /// Loads a Lottie composition into lottieAnimation, or into lottieVisualization when there
        /// is no animation. The JSON comes from the resource cache when present and from disk
        /// otherwise, and the text is cached after a disk read. In the editor it also resizes the
        /// control to the composition. For lottieAnimation it also derives HideTransitionDuration
        /// and VisibilityDuration from the frame count and spriteTimeLapse. Any exception is
        /// swallowed by the empty catch, leaving whatever state had been reached.
        /// </summary>
        private void SetLottieFileSourceString(string lottieFileSourceString)
        {
            try
            {
                // The field keeps the string as given, before the ".." resolution below. It
                // therefore holds the relative form, while the cache key and the file path use the
                // resolved one.
                this.lottieFileSourceString = lottieFileSourceString;

                // Same resolution as for the frame directory: the first three characters are
                // dropped and the rest is joined onto _filePath or the entry assembly's folder.
                if (lottieFileSourceString.StartsWith(".."))
                {
                    string basePath;
                    if (!string.IsNullOrEmpty(_filePath))
                        basePath = _filePath;
                    else
                        basePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                    lottieFileSourceString = Path.Combine(basePath, lottieFileSourceString.Substring(3));
                }

                if (!string.IsNullOrEmpty(lottieFileSourceString))
                {
                    // A Lottie file's cache entry is its JSON text, keyed by the resolved path
                    // itself rather than through GetResource. An entry that is missing or not a
                    // string sends the code to the disk read.
                    if (Application.Current.Resources[lottieFileSourceString] == null || !(Application.Current.Resources[lottieFileSourceString] is string))
                    {
                        // A missing file changes nothing: the current composition stays and Update
                        // is not called.
                        if (File.Exists(lottieFileSourceString))
                        {
                            // FileShare.Read lets other readers open the same file while it is
                            // being parsed.
                            using (var fileStream = new FileStream(lottieFileSourceString, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                // Only one target is loaded, and lottieAnimation takes priority
                                // when both exist.
                                if (lottieAnimation != null)
                                {
                                    using (var buffer = new MemoryStream())
                                    {
                                        // Copying the whole file into buffer for the cache leaves
                                        // the stream at its end. The Seek back to 0 lets the
                                        // parser read the JSON from the start instead of finding
                                        // an empty stream.
                                        fileStream.CopyTo(buffer);

                                        fileStream.Seek(0, SeekOrigin.Begin);
                                        // Disposing this StreamReader also closes fileStream,
                                        // since the reader owns the stream by default. The later
                                        // Close therefore has nothing left to close.
                                        using (var reader = new StreamReader(fileStream, System.Text.Encoding.UTF8))
                                        {
                                            LottieResult<LottieComposition> result = LottieCompositionFactory.FromJsonReaderSync(new JsonReader(reader), lottieFileSourceString);
                                            lottieAnimation.SetComposition(result.Value);
                                        }

                                        // Durations and size are derived only in the editor: not
                                        // in the play window, and only when a main window exists.
                                        // The results are pushed to that window through
                                        // OnRefreshProperty.
                                        if (!_isPlayWindow && GetMainWindow() != null)
                                        {
                                            // With a breakpoint, the frames from Breakpoint1 to
                                            // the last frame form the hide transition and there is
                                            // no hold time. With MaxFrame 59, Breakpoint1 40 and
                                            // spriteTimeLapse 20 ms, HideTransitionDuration is (59
                                            // + 1 - 40) * 20 = 400 ms.
                                            if (lottieAnimation.Breakpoint2.HasValue)
                                            {
                                                HideTransitionDuration = TimeSpan.FromMilliseconds((lottieAnimation.MaxFrame + 1 - lottieAnimation.Breakpoint1.Value) * spriteTimeLapse);
                                                VisibilityDuration = TimeSpan.Zero;
                                            }
                                            else if (lottieAnimation.Breakpoint1.HasValue)
                                            {
                                                // Breakpoint1 alone gives the same split as when
                                                // Breakpoint2 is also set.
                                                HideTransitionDuration = TimeSpan.FromMilliseconds((lottieAnimation.MaxFrame + 1 - lottieAnimation.Breakpoint1.Value) * spriteTimeLapse);
                                                VisibilityDuration = TimeSpan.Zero;
                                            }
                                            else
                                            {
                                                // Without breakpoints the whole animation counts as
                                                // visible time. MaxFrame 59 at 20 ms per frame gives
                                                // (59 + 1) * 20 = 1200 ms, with no hide transition.
                                                HideTransitionDuration = TimeSpan.Zero;
                                                VisibilityDuration = TimeSpan.FromMilliseconds((lottieAnimation.MaxFrame + 1) * spriteTimeLapse);
                                            }

                                            // The control takes the composition's intrinsic size,
                                            // replacing any size set before the load.
                                            Width = lottieAnimation.IntrinsicWidth;
                                            Height = lottieAnimation.IntrinsicHeight;

                                            ((PreviewWindow)GetMainWindow()).OnRefreshProperty();
                                        }

                                        // Restart makes each repeat begin again from the first
                                        // frame rather than play in reverse.
                                        lottieAnimation.RepeatMode = RepeatMode.Restart;

                                        // The cast truncates MaxFrame before one is added, so the
                                        // count is the last frame index plus one: MaxFrame 59
                                        // gives 60.
                                        maximumInFrameIndex = (int)lottieAnimation.MaxFrame + 1;

                                        // Caches the file's JSON text, decoded as UTF-8 from the
                                        // buffered bytes, under the resolved path. The next load
                                        // of the same path, in any control, takes the cache branch
                                        // below and does not reopen the file.
                                        Application.Current.Resources[lottieFileSourceString] = new StreamReader(new MemoryStream(buffer.ToArray()), System.Text.Encoding.UTF8).ReadToEnd();
                                    }
                                    fileStream.Close();
                                }
                                else if (lottieVisualization != null)
                                {
                                    // The visualization path mirrors the animation path but only
                                    // sets size and repeat mode. It derives no durations and
                                    // leaves maximumInFrameIndex untouched.
                                    using (var buffer = new MemoryStream())
                                    {
                                        fileStream.CopyTo(buffer);

                                        fileStream.Seek(0, SeekOrigin.Begin);
                                        using (var reader = new StreamReader(fileStream, System.Text.Encoding.UTF8))
                                        {
                                            LottieResult<LottieComposition> result = LottieCompositionFactory.FromJsonReaderSync(new JsonReader(reader), lottieFileSourceString);
                                            lottieVisualization.SetComposition(result.Value);
                                        }

                                        if (!_isPlayWindow && GetMainWindow() != null)
                                        {
                                            Width = lottieVisualization.IntrinsicWidth;
                                            Height = lottieVisualization.IntrinsicHeight;

                                            ((PreviewWindow)GetMainWindow()).OnRefreshProperty();
                                        }

                                        lottieVisualization.RepeatMode = RepeatMode.Restart;

                                        Application.Current.Resources[lottieFileSourceString] = new StreamReader(new MemoryStream(buffer.ToArray()), System.Text.Encoding.UTF8).ReadToEnd();
                                    }
                                    fileStream.Close();
                                }
                            }

                            // SVLottie subclasses refresh after a disk load, which is reached only
                            // when the file existed.
                            if (this is SVLottie)
                                ((SVLottie)this).Update();
                        }
                    }
                    else
                    {
                        // Cache branch: the stored JSON text is parsed again through a
                        // StringReader without touching the disk. The steps that follow match the
                        // disk branch, except that nothing is cached again.
                        if (lottieAnimation != null)
                        {
                            using (TextReader inputReader = new StringReader(((string)Application.Current.Resources[lottieFileSourceString])))
                            {
                                LottieResult<LottieComposition> result = LottieCompositionFactory.FromJsonReaderSync(new JsonReader(inputReader), lottieFileSourceString);
                                lottieAnimation.SetComposition(result.Value);
                            }

                            if (!_isPlayWindow && GetMainWindow() != null)
                            {
                                if (lottieAnimation.Breakpoint2.HasValue)
                                {
                                    HideTransitionDuration = TimeSpan.FromMilliseconds((lottieAnimation.MaxFrame + 1 - lottieAnimation.Breakpoint1.Value) * spriteTimeLapse);
                                    VisibilityDuration = TimeSpan.Zero;
                                }
                                else if (lottieAnimation.Breakpoint1.HasValue)
                                {
                                    HideTransitionDuration = TimeSpan.FromMilliseconds((lottieAnimation.MaxFrame + 1 - lottieAnimation.Breakpoint1.Value) * spriteTimeLapse);
                                    VisibilityDuration = TimeSpan.Zero;
                                }
                                else
                                {
                                    HideTransitionDuration = TimeSpan.Zero;
                                    VisibilityDuration = TimeSpan.FromMilliseconds((lottieAnimation.MaxFrame + 1) * spriteTimeLapse);
                                }

                                Width = lottieAnimation.IntrinsicWidth;
                                Height = lottieAnimation.IntrinsicHeight;

                                ((PreviewWindow)GetMainWindow()).OnRefreshProperty();
                            }

                            lottieAnimation.RepeatMode = RepeatMode.Restart;

                            maximumInFrameIndex = (int)lottieAnimation.MaxFrame + 1;
                        }
                        else if (lottieVisualization != null)
                        {
                            using (TextReader inputReader = new StringReader(((string)Application.Current.Resources[lottieFileSourceString])))
                            {
                                LottieResult<LottieComposition> result = LottieCompositionFactory.FromJsonReaderSync(new JsonReader(inputReader), lottieFileSourceString);
                                lottieVisualization.SetComposition(result.Value);
                            }

                            if (!_isPlayWindow && GetMainWindow() != null)
                            {
                                Width = lottieVisualization.IntrinsicWidth;
                                Height = lottieVisualization.IntrinsicHeight;

                                ((PreviewWindow)GetMainWindow()).OnRefreshProperty();
                            }

                            lottieVisualization.RepeatMode = RepeatMode.Restart;
                        }

                        // Unlike the disk branch, Update runs here even when neither Lottie
                        // element exists.
                        if (this is SVLottie)
                            ((SVLottie)this).Update();
                    }
                }
                else
                {
                    // An empty path clears each Lottie element that exists.
                    if (lottieAnimation != null)
                        lottieAnimation.ClearComposition();

                    if (lottieVisualization != null)
                        lottieVisualization.ClearComposition();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Milliseconds per frame (designer default 20). It is the multiplier in every duration
        /// this class derives from Lottie frame counts.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(20)]
        [MergableProperty(false)]
        [Bindable(true)]
        public int SpriteTimeLapse
        {
            get { return (int)GetValue(SpriteTimeLapseProperty); }
            set { SetValue(SpriteTimeLapseProperty, value); }
        }

        /// <summary>
        /// Skips shutdown and non-SVUserControl senders; otherwise applies the new value through
        /// SetSpriteTimeLapse.
        /// </summary>
        private static void SpriteTimeLapse_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing)
                return;

            SVUserControl svControl = dobj as SVUserControl;
            if (svControl != null)
            {
                svControl.SetSpriteTimeLapse((int)e.NewValue);
            }
        }

        /// <summary>
        /// Stores the value in spriteTimeLapse, which the duration formulas read, and in
        /// currentSpriteTimeLapse. It then recomputes the editor durations for a loaded
        /// lottieAnimation with the same rules as SetLottieFileSourceString. Raising 20 to 40 for a
        /// 60-frame animation without breakpoints raises VisibilityDuration from 1200 ms to 2400
        /// ms. Size and frame counts are not touched, and lottieVisualization is ignored.
        /// </summary>
        private void SetSpriteTimeLapse(int value)
        {
            currentSpriteTimeLapse = spriteTimeLapse = value;

            if (!_isPlayWindow && GetMainWindow() != null && lottieAnimation != null)
            {
                if (lottieAnimation.Breakpoint2.HasValue)
                {
                    HideTransitionDuration = TimeSpan.FromMilliseconds((lottieAnimation.MaxFrame + 1 - lottieAnimation.Breakpoint1.Value) * spriteTimeLapse);
                    VisibilityDuration = TimeSpan.Zero;
                }
                else if (lottieAnimation.Breakpoint1.HasValue)
                {
                    HideTransitionDuration = TimeSpan.FromMilliseconds((lottieAnimation.MaxFrame + 1 - lottieAnimation.Breakpoint1.Value) * spriteTimeLapse);
                    VisibilityDuration = TimeSpan.Zero;
                }
                else
                {
                    HideTransitionDuration = TimeSpan.Zero;
                    VisibilityDuration = TimeSpan.FromMilliseconds((lottieAnimation.MaxFrame + 1) * spriteTimeLapse);
                }

                ((PreviewWindow)GetMainWindow()).OnRefreshProperty();
            }
        }

        /// <summary>
        /// Reads _animateChildren, the copy of AnimateChildren written by its change callback,
        /// rather than calling GetValue. Because that callback skips shutdown, the field can lag
        /// the property then.
        /// </summary>
        public bool CheckIfAnimateChildren()
        {
            return _animateChildren;
        }

        /// <summary>
        /// Plain CLR property over _reference, not a dependency property. Setting it raises no
        /// change notification, and it cannot be the target of a WPF binding.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [MergableProperty(false)]
        [Bindable(true)]
        public string Reference
        {
            get { return _reference; }
            set { _reference = value; }
        }

        /// <summary>
        /// Method form of Reference, returning the same field.
        /// </summary>
        public string GetReference()
        {
            return _reference;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(true)]
        [MergableProperty(false)]
        [Bindable(true)]
        public bool AnimateChildren
        {
            get { return (bool)GetValue(AnimateChildrenProperty); }
            set { SetValue(AnimateChildrenProperty, value); }
        }

        /// <summary>
        /// Mirrors the new value into _animateChildren for CheckIfAnimateChildren. The change is
        /// ignored during shutdown.
        /// </summary>
        private static void AnimateChildren_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing)
                return;

            SVUserControl svControl = dobj as SVUserControl;
            if (svControl != null)
            {
                svControl._animateChildren = (bool)e.NewValue;
            }
        }

        /// <summary>
        /// Decides which application resource DataElab follows. A value starting with this window's
        /// DatabaseCell prefix is turned into a DataElabItem kept in the application resources.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [MergableProperty(false)]
        [Bindable(true)]
        public string SourceReference
        {
            get { return (string)GetValue(SourceReferenceProperty); }
            set { SetValue(SourceReferenceProperty, value); }
        }

        /// <summary>
        /// There is no App.Closing check here. The work goes to the virtual
        /// SourceReferencePropertyChanged so that subclasses can replace it.
        /// </summary>
        private static void SourceReference_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVUserControl svControl = dobj as SVUserControl;
            if (svControl != null)
            {
                svControl.SourceReferencePropertyChanged(e);
            }
        }

        /// <summary>
        /// Points DataElab at an application resource through SetResourceReference, so replacing
        /// that resource later updates DataElab and fires DataElab_PropertyChanged. The prefix is
        /// "DatabaseCellPlay" in the play window and "DatabaseCellPreview" otherwise. When the
        /// value moves from a non-DatabaseCell value to one with this prefix, the key becomes
        /// getDataElabItemName(null), and a DataElabItem is created or reused under it. The old
        /// value is read with StartsWith, so it must not be null.
        /// </summary>
        internal virtual void SourceReferencePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!(this is IDBControl))
            {
                var newValue = (string)e.NewValue;
                var oldValue = (string)e.OldValue;

                // Only a change away from a value that did not start with "DatabaseCell" creates
                // or reuses an item. A value that already started with "DatabaseCell" goes to the
                // else branch.
                if (!oldValue.StartsWith("DatabaseCell"))
                {
                    if (newValue.StartsWith("DatabaseCell" + (_isPlayWindow ? "Play" : "Preview")))
                    {
                        // The item name replaces the raw SourceReference as the resource key used
                        // by SetResourceReference below.
                        string dataElabItemName = getDataElabItemName(null);
                        newValue = dataElabItemName;
                        // An existing entry is reused only if it really is a DataElabItem;
                        // anything else under that name is replaced by a new item. Either way the
                        // item also becomes the dataElabItem field, which ChechCondition reads for
                        // list controls.
                        if (!Application.Current.Resources.Contains(dataElabItemName) || Application.Current.Resources[dataElabItemName] == null || !(Application.Current.Resources[dataElabItemName] is DataElabItem))
                        {
                            dataElabItem = new DataElabItem();
                            dataElabItem.SetDataName(dataElabItemName);

                            Application.Current.Resources[dataElabItemName] = dataElabItem;
                        }
                        else
                        {
                            dataElabItem = (DataElabItem)Application.Current.Resources[dataElabItemName];
                        }
                    }
                }
                else
                {
                    // Moving from one value with this window's prefix to another removes the
                    // stored item. The raw new value, not the item name, then becomes the resource
                    // key below.
                    if (oldValue.StartsWith("DatabaseCell" + (_isPlayWindow ? "Play" : "Preview")))
                    {
                        if (newValue.StartsWith("DatabaseCell" + (_isPlayWindow ? "Play" : "Preview")))
                        {
                            if (Application.Current.Resources.Contains(getDataElabItemName(null)))
                            {
                                Application.Current.Resources.Remove(getDataElabItemName(null));
                            }
                        }
                    }
                }

                // SetResourceReference makes DataElab a dynamic lookup. Until a resource with this
                // key exists DataElab takes no value from it, and whenever the entry is replaced
                // DataElab follows.
                SetResourceReference(SVUserControl.DataElabProperty, newValue);
            }
            else
            {
                // IDBControl implementations skip the DatabaseCell handling entirely and get no
                // DataElabItem from this path.
                SetResourceReference(SVUserControl.DataElabProperty, "");
            }
        }

        /// <summary>
        /// Set either directly or through the resource reference made in
        /// SourceReferencePropertyChanged. In both cases DataElab_PropertyChanged rewires the
        /// item's events.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(null)]
        [MergableProperty(false)]
        [Bindable(true)]
        public DataElabItem DataElab
        {
            get { return (DataElabItem)GetValue(DataElabProperty); }
            set { SetValue(DataElabProperty, value); }
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old item to the new one, so item changes
        /// reach DataElab_ValueChanged only from the item currently assigned. Without the removal,
        /// a replaced item would keep calling into this control and keep it reachable. The
        /// subscription is made before DataElabPropertyChanged runs, so an override sees a wired
        /// item.
        /// </summary>
        private static void DataElab_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVUserControl svControl = dobj as SVUserControl;
            if (svControl != null)
            {
                if (e.OldValue != null)
                {
                    ((DataElabItem)e.OldValue).PropertyChanged -= svControl.DataElab_ValueChanged;
                }

                var newValue = (DataElabItem)e.NewValue;

                if (newValue != null)
                {
                    newValue.PropertyChanged += svControl.DataElab_ValueChanged;
                }

                svControl.DataElabPropertyChanged(e);
            }
        }

        /// <summary>
        /// Empty hook for subclasses, called for every property change on the current DataElab
        /// item.
        /// </summary>
        internal virtual void DataElab_ValueChanged(object sender, PropertyChangedEventArgs e)
        { }

        /// <summary>
        /// Empty hook for subclasses, called after the event wiring whenever DataElab itself is
        /// replaced.
        /// </summary>
        internal virtual void DataElabPropertyChanged(DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// Rule text tested by ChechCondition. It holds one or more comparisons such as "&gt;=10"
        /// or "=ON", joined by | or || for any-of, or by &amp; or &amp;&amp; for all-of.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(null)]
        [MergableProperty(false)]
        [Bindable(true)]
        public string Condition
        {
            get { return (string)GetValue(ConditionProperty); }
            set { SetValue(ConditionProperty, value); }
        }

        /// <summary>
        /// Stores the condition in _condition and keeps App.DatabaseView.ControlList in step. A
        /// control with a condition or with _linkDataToVisibility is added, and the Contains check
        /// prevents duplicates. Otherwise the control is removed, but only when it is not in the
        /// Showed state, so a shown control stays listed. CheckDataForVisibility then re-evaluates
        /// with the new rule.
        /// </summary>
        private static void Condition_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVUserControl svControl = dobj as SVUserControl;
            if (svControl != null)
            {
                svControl._condition = (string)e.NewValue;

                if (svControl._condition != string.Empty || svControl._linkDataToVisibility)
                {
                    if (!App.DatabaseView.ControlList.Contains(svControl))
                    {
                        App.DatabaseView.ControlList.Add(svControl);
                    }
                }
                else
                {
                    if (svControl._visibilityState != VisibilityState.Showed)
                    {
                        if (App.DatabaseView.ControlList.Contains(svControl))
                        {
                            App.DatabaseView.ControlList.Remove(svControl);
                        }
                    }
                }

                svControl.CheckDataForVisibility();
            }
        }

        /// <summary>
        /// Empty hook; subclasses decide how condition results affect visibility.
        /// </summary>
        protected virtual void CheckDataForVisibility()
        { }

        /// <summary>
        /// Tests text against _condition; with no condition every text passes. The condition is
        /// split into parts, each an operator followed by a value, and the part results are ORed
        /// when the condition contains '|' and ANDed when it contains '&amp;'. List controls
        /// compare their entry count; other controls compare as a number, a time or plain text. An
        /// operator a branch does not know makes the whole check false at once.
        /// </summary>
        internal bool ChechCondition(string text)
        {
            if (!string.IsNullOrEmpty(_condition))
            {
                var timeSpan = 0;
                int intValue;
                decimal textValue = 0;
                decimal decValue;

                // '|' is looked for first, so a condition containing both '|' and '&' is split on
                // the OR separator only.
                var hasOrCondition = _condition.Contains("|");
                var hasAndCondition = _condition.Contains("&");

                List<string> lstCondition;

                bool checkResult = true;

                bool partialCheckResult = true;

                // text is trimmed before anything else, so a null text throws here.
                text = text.Trim();

                if (hasOrCondition)
                {
                    // The doubled separator takes priority. Splitting "a||b" on a single '|' would
                    // leave an empty part between the bars, so a single '|' is used only when no
                    // "||" is present.
                    if (_condition.Contains("||"))
                    {
                        lstCondition = _condition.Split(new[] { "||" }, StringSplitOptions.None).Select(p => p.Trim()).ToList();
                    }
                    else
                    {
                        lstCondition = _condition.Split(new[] { "|" }, StringSplitOptions.None).Select(p => p.Trim()).ToList();
                    }

                    // OR starts from false and AND keeps the initial true, so each part can only
                    // move the result in its own direction. For example, ">=10 && <20" becomes
                    // [">=10", "<20"]; with 15 that is true & true & true = true, and with 25 the
                    // second part makes it false.
                    checkResult = false;
                }
                else if (hasAndCondition)
                {
                    if (_condition.Contains("&&"))
                    {
                        lstCondition = _condition.Split(new[] { "&&" }, StringSplitOptions.None).Select(p => p.Trim()).ToList();
                    }
                    else
                    {
                        lstCondition = _condition.Split(new[] { "&" }, StringSplitOptions.None).Select(p => p.Trim()).ToList();
                    }
                }
                else
                {
                    // A single comparison: the loops below return the first part's result
                    // directly.
                    lstCondition = new List<string>() { _condition };
                }

                // List controls ignore text and compare the number of pieces of dataElabItem.Text
                // between SEPARATOR_CHAR. A Text with two separators counts 3, and an empty Text
                // still counts 1, because splitting an empty string yields one empty piece.
                // dataElabItem must already be set, as SourceReferencePropertyChanged does for
                // DatabaseCell references.
                if (this is SVListBase)
                {
                    textValue = dataElabItem.Text.Split(new[] { SEPARATOR_CHAR }, StringSplitOptions.None).Count();

                    foreach (var item in lstCondition)
                    {
                        // Two-character operators are tested before their one-character prefixes,
                        // so ">=5" is never read as ">" with the value "=5". A value that does not
                        // parse as a decimal makes only that part false.
                        if (item.StartsWith("!="))
                        {
                            if (decimal.TryParse(item.Substring(2), out decValue))
                            {
                                partialCheckResult = decValue != textValue;
                            }
                            else
                            {
                                partialCheckResult = false;
                            }
                        }
                        else if (item.StartsWith("="))
                        {
                            if (item.StartsWith("=="))
                            {
                                if (decimal.TryParse(item.Substring(2), out decValue))
                                {
                                    partialCheckResult = decValue == textValue;
                                }
                                else
                                {
                                    partialCheckResult = false;
                                }
                            }
                            else
                            {
                                if (decimal.TryParse(item.Substring(1), out decValue))
                                {
                                    partialCheckResult = decValue == textValue;
                                }
                                else
                                {
                                    partialCheckResult = false;
                                }
                            }
                        }
                        else if (item.StartsWith(">="))
                        {
                            if (decimal.TryParse(item.Substring(2), out decValue))
                            {
                                partialCheckResult = textValue >= decValue;
                            }
                            else
                            {
                                partialCheckResult = false;
                            }
                        }
                        else if (item.StartsWith(">"))
                        {
                            if (decimal.TryParse(item.Substring(1), out decValue))
                            {
                                partialCheckResult = textValue > decValue;
                            }
                            else
                            {
                                partialCheckResult = false;
                            }
                        }
                        else if (item.StartsWith("<="))
                        {
                            if (decimal.TryParse(item.Substring(2), out decValue))
                            {
                                partialCheckResult = textValue <= decValue;
                            }
                            else
                            {
                                partialCheckResult = false;
                            }
                        }
                        else if (item.StartsWith("<"))
                        {
                            if (decimal.TryParse(item.Substring(1), out decValue))
                            {
                                partialCheckResult = textValue < decValue;
                            }
                            else
                            {
                                partialCheckResult = false;
                            }
                        }
                        else
                        {
                            // Anything else, including a part with no operator, fails the whole
                            // condition immediately, even in OR mode where other parts might
                            // match.
                            return false;
                        }

                        // Each part folds into checkResult: AND stays true only while every part
                        // is true, and OR turns true once any part is.
                        if (hasAndCondition)
                        {
                            checkResult &= partialCheckResult;
                        }
                        else if (hasOrCondition)
                        {
                            checkResult |= partialCheckResult;
                        }
                        else
                        {
                            // With neither separator present, the single part decides the result.
                            return partialCheckResult;
                        }
                    }
                }
                else
                {
                    // The value type comes from DataElab.DataFormat when the item declares one.
                    // Otherwise it is inferred from text, trying a time first, then a decimal,
                    // then plain text.
                    DataFormatType dataFormat = DataFormatType.None;
                    if (DataElab != null && DataElab.DataFormat != DataFormatType.None)
                    {
                        dataFormat = DataElab.DataFormat;
                    }
                    else
                    {
                        string parseString;
                        // A leading sign is stripped before the time parse and reapplied
                        // afterwards, so "-1:30" is parsed as "1:30" and the resulting int is
                        // negated.
                        if (text.StartsWith('-') || text.StartsWith('+'))
                        {
                            parseString = text.Substring(1);
                        }
                        else
                        {
                            parseString = text;
                        }

                        // Only text containing ':' is tried as a time. When StringToTimeWithPoint
                        // accepts it, timeSpan holds the int that the conditions are compared
                        // with.
                        if (text.Contains(':') && GenericFunctions.StringToTimeWithPoint(parseString, out timeSpan))
                        {
                            dataFormat = DataFormatType.Time;

                            if (text.StartsWith('-'))
                            {
                                timeSpan = -timeSpan;
                            }
                        }
                        else if (decimal.TryParse(text, out textValue))
                        {
                            dataFormat = DataFormatType.Decimal;
                        }
                        else
                        {
                            // Text that is neither a time nor a number is compared as plain text.
                            dataFormat = DataFormatType.String;
                        }
                    }

                    switch (dataFormat)
                    {
                        // Number and Decimal share one path and both compare as decimals.
                        case DataFormatType.Number:
                        case DataFormatType.Decimal:
                            // An empty text never matches a numeric condition, not even "!=5".
                            if (string.IsNullOrEmpty(text))
                            {
                                return false;
                            }

                            // When the format came from DataElab the text has not been parsed yet,
                            // so it is parsed here. Text that is not a number fails the whole
                            // check.
                            if (DataElab != null)
                            {
                                if (!decimal.TryParse(text, out textValue))
                                {
                                    return false;
                                }
                            }

                            // Same operator order and combination as in the list branch, now
                            // comparing textValue. For example, "<20|>80" with "90" splits on '|'
                            // and starts false, and 90 > 80 turns the result true.
                            foreach (var item in lstCondition)
                            {
                                if (item.StartsWith("!="))
                                {
                                    if (decimal.TryParse(item.Substring(2), out decValue))
                                    {
                                        partialCheckResult = decValue != textValue;
                                    }
                                    else
                                    {
                                        partialCheckResult = false;
                                    }
                                }
                                else if (item.StartsWith("="))
                                {
                                    if (item.StartsWith("=="))
                                    {
                                        if (decimal.TryParse(item.Substring(2), out decValue))
                                        {
                                            partialCheckResult = decValue == textValue;
                                        }
                                        else
                                        {
                                            partialCheckResult = false;
                                        }
                                    }
                                    else
                                    {
                                        if (decimal.TryParse(item.Substring(1), out decValue))
                                        {
                                            partialCheckResult = decValue == textValue;
                                        }
                                        else
                                        {
                                            partialCheckResult = false;
                                        }
                                    }
                                }
                                else if (item.StartsWith(">="))
                                {
                                    if (decimal.TryParse(item.Substring(2), out decValue))
                                    {
                                        partialCheckResult = textValue >= decValue;
                                    }
                                    else
                                    {
                                        partialCheckResult = false;
                                    }
                                }
                                else if (item.StartsWith(">"))
                                {
                                    if (decimal.TryParse(item.Substring(1), out decValue))
                                    {
                                        partialCheckResult = textValue > decValue;
                                    }
                                    else
                                    {
                                        partialCheckResult = false;
                                    }
                                }
                                else if (item.StartsWith("<="))
                                {
                                    if (decimal.TryParse(item.Substring(2), out decValue))
                                    {
                                        partialCheckResult = textValue <= decValue;
                                    }
                                    else
                                    {
                                        partialCheckResult = false;
                                    }
                                }
                                else if (item.StartsWith("<"))
                                {
                                    if (decimal.TryParse(item.Substring(1), out decValue))
                                    {
                                        partialCheckResult = textValue < decValue;
                                    }
                                    else
                                    {
                                        partialCheckResult = false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }

                                if (hasAndCondition)
                                {
                                    checkResult &= partialCheckResult;
                                }
                                else if (hasOrCondition)
                                {
                                    checkResult |= partialCheckResult;
                                }
                                else
                                {
                                    return partialCheckResult;
                                }
                            }
                            break;
                        // Time conditions compare ints. The value after each operator must be a
                        // plain integer in the units StringToTimeWithPoint produces, so a part
                        // like "=1:30" does not parse and is false.
                        case DataFormatType.Time:
                            if (string.IsNullOrEmpty(text))
                            {
                                return false;
                            }

                            // With a declared Time format the text is parsed here, with the same
                            // sign handling as the inference step.
                            if (DataElab != null)
                            {
                                string parseString;
                                if (text.StartsWith('-') || text.StartsWith('+'))
                                {
                                    parseString = text.Substring(1);
                                }
                                else
                                {
                                    parseString = text;
                                }

                                GenericFunctions.StringToTimeWithPoint(parseString, out timeSpan);

                                if (text.StartsWith('-'))
                                {
                                    timeSpan = -timeSpan;
                                }

                                // A bare sign such as "-" leaves nothing to parse and fails the
                                // check.
                                if (string.IsNullOrEmpty(parseString))
                                {
                                    return false;
                                }
                            }

                            foreach (var item in lstCondition)
                            {
                                if (item.StartsWith("!="))
                                {
                                    // Comparisons are between whole ints: with timeSpan 90, ">=60"
                                    // is true and "<60" is false.
                                    if (int.TryParse(item.Substring(2), out intValue))
                                    {
                                        partialCheckResult = (intValue != timeSpan);
                                    }
                                    else
                                    {
                                        partialCheckResult = false;
                                    }
                                }
                                else if (item.StartsWith("="))
                                {
                                    if (item.StartsWith("=="))
                                    {
                                        if (int.TryParse(item.Substring(2), out intValue))
                                        {
                                            partialCheckResult = intValue == timeSpan;
                                        }
                                        else
                                        {
                                            partialCheckResult = false;
                                        }
                                    }
                                    else
                                    {
                                        if (int.TryParse(item.Substring(1), out intValue))
                                        {
                                            partialCheckResult = intValue == timeSpan;
                                        }
                                        else
                                        {
                                            partialCheckResult = false;
                                        }
                                    }
                                }
                                else if (item.StartsWith(">="))
                                {
                                    if (int.TryParse(item.Substring(2), out intValue))
                                    {
                                        partialCheckResult = timeSpan >= intValue;
                                    }
                                    else
                                    {
                                        partialCheckResult = false;
                                    }
                                }
                                else if (item.StartsWith(">"))
                                {
                                    if (int.TryParse(item.Substring(1), out intValue))
                                    {
                                        partialCheckResult = timeSpan > intValue;
                                    }
                                    else
                                    {
                                        partialCheckResult = false;
                                    }
                                }
                                else if (item.StartsWith("<="))
                                {
                                    if (int.TryParse(item.Substring(2), out intValue))
                                    {
                                        partialCheckResult = timeSpan <= intValue;
                                    }
                                    else
                                    {
                                        partialCheckResult = false;
                                    }
                                }
                                else if (item.StartsWith("<"))
                                {
                                    if (int.TryParse(item.Substring(1), out intValue))
                                    {
                                        partialCheckResult = timeSpan < intValue;
                                    }
                                    else
                                    {
                                        partialCheckResult = false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }

                                if (hasAndCondition)
                                {
                                    checkResult &= partialCheckResult;
                                }
                                else if (hasOrCondition)
                                {
                                    checkResult |= partialCheckResult;
                                }
                                else
                                {
                                    return partialCheckResult;
                                }
                            }
                            break;
                        // Text supports only "!=", "==" and "=", so an ordering operator such as
                        // ">" fails the whole check. The comparison is exact and case-sensitive
                        // after trimming both sides. For example, "=ON|=AUTO" against "AUTO" gives
                        // false | false | true = true, but against "auto" it is false.
                        case DataFormatType.None:
                        case DataFormatType.String:
                            foreach (var item in lstCondition)
                            {
                                if (item.StartsWith("!="))
                                {
                                    partialCheckResult = text.Trim() != item.Substring(2).Trim();
                                }
                                else if (item.StartsWith("="))
                                {
                                    if (item.StartsWith("=="))
                                    {
                                        partialCheckResult = text.Trim() == item.Substring(2).Trim();
                                    }
                                    else
                                    {
                                        partialCheckResult = text.Trim() == item.Substring(1).Trim();
                                    }
                                }
                                else
                                {
                                    return false;
                                }

                                if (hasAndCondition)
                                {
                                    checkResult &= partialCheckResult;
                                }
                                else if (hasOrCondition)
                                {
                                    checkResult |= partialCheckResult;
                                }
                                else
                                {
                                    return partialCheckResult;
                                }
                            }
                            break;
                    }
                }


                // Reached after all parts of an AND or OR condition have been combined.
                return checkResult;
            }
            else
            {
                // A null or empty condition lets every text pass.
                return true;
            }
        }

        /// <summary>
        /// Designer-visible flag stored in UseRealWidthWithSkewProperty, with a designer default of
        /// false.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(false)]
        [MergableProperty(false)]
        [Bindable(true)]
        public bool UseRealWidthWithSkew
        {
            get { return (bool)GetValue(UseRealWidthWithSkewProperty); }
            set { SetValue(UseRealWidthWithSkewProperty, value); }
        }

        /// <summary>
        /// Designer-visible flag stored in UseRealHeightWithSkewProperty, with a designer default
        /// of false.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(false)]
        [MergableProperty(false)]
        [Bindable(true)]
        public bool UseRealHeightWithSkew
        {
            get { return (bool)GetValue(UseRealHeightWithSkewProperty); }
            set { SetValue(UseRealHeightWithSkewProperty, value); }
        }
    }
}
