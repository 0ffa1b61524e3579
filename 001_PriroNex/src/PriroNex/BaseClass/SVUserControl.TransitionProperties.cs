/*
 * Partial SVUserControl members that back the transition, background, data and polling dependency
 * properties, plus helpers that decide whether the control counts as shown. Most transition
 * callbacks follow one pattern: return during App.Closing, skip while firstTimeSetEvents or
 * _isPlayWindow is set, otherwise rebuild storyboards with SetStoryboardProperties. SetBackground
 * loads a XAML template from disk or from text cached in Application.Current.Resources, then takes
 * one element and the in/out storyboards from it. GetSQLString fills @-parameters from
 * App.ResourceData before UpdateDB uses the SQL. Two countdown tick handlers and the visibility
 * queries marshal their UI work onto the owning dispatcher.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using System.Text;
using System.Windows.Resources;
using System.Windows.Markup;
using System.Text.RegularExpressions;
using DynloadXaml;
using SVPropertyGrid;

namespace PriroNex.BaseClass
{
    public abstract partial class SVUserControl : SVBaseControl
    {
        #region Atributes

        #region DependencyProperties

        #region PropertyChanged

        #region CustomTransition

        /// <summary>
        /// Sends the new in-transition name to SetTransition together with the current
        /// TransitionIndex, TransitionIndexOut and CustomTransitionOut, so both directions are
        /// rebuilt as one set. While firstTimeSetEvents is set, the value is only stored and no
        /// transition is built.
        /// </summary>
        private static void CustomTransitionIn_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                if (!control.firstTimeSetEvents)
                {
                    control.SetTransition(control.TransitionIndex, control.TransitionIndexOut, (string)e.NewValue, control.CustomTransitionOut);
                }
            }
        }

        /// <summary>
        /// CLR wrapper over CustomTransitionOutProperty; the attributes only give designer and
        /// property-grid metadata, and the empty-string DefaultValue is a designer hint rather than
        /// the registered default.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), System.ComponentModel.DefaultValue(""), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(true)]
        public string CustomTransitionOut
        {
            get { return (string)GetValue(CustomTransitionOutProperty); }
            set { SetValue(CustomTransitionOutProperty, value); }
        }
        /// <summary>
        /// Mirror of the in-transition callback: the new out-transition name comes from the event
        /// args and the other three arguments from the control's current properties.
        /// </summary>
        private static void CustomTransitionOut_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                if (!control.firstTimeSetEvents)
                {
                    control.SetTransition(control.TransitionIndex, control.TransitionIndexOut, control.CustomTransitionIn, (string)e.NewValue);
                }
            }
        }

        #endregion
            
        #region ShowTransitionDuration

        /// <summary>
        /// The DefaultValue string "0:0:3" is the text form of a three-second TimeSpan as the
        /// property grid shows it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), System.ComponentModel.DefaultValue("0:0:3"), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(false)]
        public TimeSpan ShowTransitionDuration
        {
            get { return (TimeSpan)GetValue(ShowTransitionDurationProperty); }
            set { SetValue(ShowTransitionDurationProperty, value); }
        }
        /// <summary>
        /// Rebuilds the storyboards after a duration change, passing a zero TimeSpan and false, the
        /// same call every transition-setting callback in this part makes. It does nothing during
        /// shutdown, during the first-time setup pass or in the play window.
        /// </summary>
        private static void ShowTransitionDuration_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;
            
            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                TimeSpan? duration = (TimeSpan)e.NewValue;
                if (!control.firstTimeSetEvents && !control._isPlayWindow)
                {
                    control.SetStoryboardProperties(new TimeSpan(0), false);
                }
            }
        }
        
        #endregion

        #region HideTransitionDuration

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), System.ComponentModel.DefaultValue("0:0:3"), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(false)]
        public TimeSpan HideTransitionDuration
        {
            get { return (TimeSpan)GetValue(HideTransitionDurationProperty); }
            set { SetValue(HideTransitionDurationProperty, value); }
        }
        /// <summary>
        /// Same guards and the same storyboard rebuild as the show-duration callback, here for the
        /// hide duration.
        /// </summary>
        private static void HideTransitionDuration_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;
            
            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                TimeSpan? duration = (TimeSpan)e.NewValue;
                if (!control.firstTimeSetEvents && !control._isPlayWindow)
                {
                    control.SetStoryboardProperties(new TimeSpan(0), false);
                }
            }
        }
        
        #endregion

        #region TransitionDirection

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), System.ComponentModel.DefaultValue(TransitionDirection.Left), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(false)]
        public TransitionDirection TransitionDirection
        {
            get { return (TransitionDirection)GetValue(TransitionDirectionProperty); }
            set { SetValue(TransitionDirectionProperty, value); }
        }
        /// <summary>
        /// Any change of the in direction rebuilds the storyboards outside shutdown, first-time
        /// setup and the play window.
        /// </summary>
        private static void TransitionDirection_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;
            
            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                if (!control.firstTimeSetEvents && !control._isPlayWindow)
                {
                    control.SetStoryboardProperties(new TimeSpan(0), false);
                }
            }
        }
        
        #endregion

        #region TransitionDirectionOut

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), System.ComponentModel.DefaultValue(TransitionDirection.Left), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(false)]
        public TransitionDirection TransitionDirectionOut
        {
            get { return (TransitionDirection)GetValue(TransitionDirectionOutProperty); }
            set { SetValue(TransitionDirectionOutProperty, value); }
        }
        /// <summary>
        /// Rebuilds the storyboards when the out direction changes, under the same three guards as
        /// the other transition callbacks.
        /// </summary>
        private static void TransitionDirectionOut_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;
            
            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                if (!control.firstTimeSetEvents && !control._isPlayWindow)
                {
                    control.SetStoryboardProperties(new TimeSpan(0), false);
                }
            }
        }
        
        #endregion

        #region InverseOutTransitionDirection

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), System.ComponentModel.DefaultValue(false), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(false)]
        public bool InverseOutTransitionDirection
        {
            get { return (bool)GetValue(InverseOutTransitionDirectionProperty); }
            set { SetValue(InverseOutTransitionDirectionProperty, value); }
        }
        /// <summary>
        /// Toggling the inversion of the out direction triggers the same zero-delay storyboard
        /// rebuild.
        /// </summary>
        private static void InverseOutTransitionDirection_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;
            
            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                if (!control.firstTimeSetEvents && !control._isPlayWindow)
                {
                    control.SetStoryboardProperties(new TimeSpan(0), false);
                }
            }
        }
         
        #endregion

        #region RotationDegree

        /// <summary>
        /// Default angle is -180 degrees; changes feed the storyboards through
        /// SetStoryboardProperties, not applied directly here.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), System.ComponentModel.DefaultValue(-180.0), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(false)]
        public double RotationDegree
        {
            get { return (double)GetValue(RotationDegreeProperty); }
            set { SetValue(RotationDegreeProperty, value); }
        }
        private static void RotationDegree_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;
            
            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                if (!control.firstTimeSetEvents && !control._isPlayWindow)
                {
                    control.SetStoryboardProperties(new TimeSpan(0), false);
                }
            }
        }
        
        #endregion

        #region ClipTransition

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), System.ComponentModel.DefaultValue(false), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(true)]
        public bool ClipTransition
        {
            get { return (bool)GetValue(ClipTransitionProperty); }
            set { SetValue(ClipTransitionProperty, value); }
        }
        /// <summary>
        /// Unlike the other callbacks, this one does not check firstTimeSetEvents itself; it hands
        /// the value to the overridable UpdateClipTransition, so ClipToBounds is applied even
        /// during first-time setup.
        /// </summary>
        private static void ClipTransition_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;
            
            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                bool newValue = (bool)e.NewValue;
                control.UpdateClipTransition(newValue);
            }
        }

        /// <summary>
        /// ClipToBounds is always set; the refresh after it runs only outside first-time setup and
        /// the play window. An SVDataControl re-runs SetText(true) first. The walk starts at this
        /// control's children, so only descendant SVUserControls get SetStoryboardProperties here,
        /// not this control itself.
        /// </summary>
        protected virtual void UpdateClipTransition(bool newValue)
        {
            ClipToBounds = newValue;
            if (!firstTimeSetEvents && !_isPlayWindow)
            {
                if (this is SVDataControl)
                {
                    ((SVDataControl)this).SetText(true);
                }

                SetChildStoryboardProperties(this);
            }
        }

        /// <summary>
        /// Depth-first walk over the visual tree: each SVUserControl found is refreshed before its
        /// own subtree is visited, and the walk keeps going inside it, so nested controls at any
        /// depth are reached. Recursion depth equals the depth of the visual tree below depObj.
        /// </summary>
        private void SetChildStoryboardProperties(DependencyObject depObj)
        {
            for (int x = 0; x < VisualTreeHelper.GetChildrenCount(depObj); x++)
            {
                DependencyObject ob = VisualTreeHelper.GetChild(depObj, x);
                if (ob is SVUserControl)
                {
                    ((SVUserControl)ob).SetStoryboardProperties(new TimeSpan(0), false);
                }
                SetChildStoryboardProperties(ob);
            }
        }
        
        #endregion

        #region BackgroundFileXamlTemplate

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), System.ComponentModel.DefaultValue(""), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(true)]
        public string BackgroundFileXamlTemplate
        {
            get { return (string)GetValue(BackgroundFileXamlTemplateProperty); }
            set { SetValue(BackgroundFileXamlTemplateProperty, value); }
        }
        /// <summary>
        /// Forwards the new template path to SetBackground; a null or empty value ends with the
        /// background removed and nothing loaded.
        /// </summary>
        private static void BackgroundFileXamlTemplate_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;
            
            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                string value = (string)e.NewValue;
                control.SetBackground(value);
            }
        }

        /// <summary>
        /// Default overload: the extracted element is stored in backgroundElement and named with
        /// the "Background" prefix.
        /// </summary>
        public void SetBackground(string fileXamlTemplateName)
        {
            SetBackground(fileXamlTemplateName, ref backgroundElement, "Background");
        }
        /// <summary>
        /// Resets TextVisible, glyphShowDelayed and both captured storyboards and removes the
        /// current background before anything is loaded. A template that fails to load, or has no
        /// usable element, therefore leaves the control with no template background and no template
        /// storyboards.
        /// </summary>
        public void SetBackground(string fileXamlTemplateName, ref FrameworkElement background, string name)
        {
            // Any exception from path handling, file access, XAML parsing or element extraction is
            // swallowed by the empty catch below, leaving the state cleared by the first steps.
            try
            {
                TextVisible = true;
                glyphShowDelayed = false;
                inStoryboardTransition = null;
                inStoryboardTransitionOut = null;

                RemoveBackground();

                if (string.IsNullOrEmpty(fileXamlTemplateName)) return;

                // A path starting with ".." has its first three characters dropped and the rest
                // joined to _filePath, or to the entry assembly's folder when _filePath is empty.
                // Example: "..\bg.xaml" with _filePath "shows" becomes "shows\bg.xaml".
                if (fileXamlTemplateName.StartsWith(".."))
                {
                    string dir = string.Empty;
                    if (!string.IsNullOrEmpty(_filePath))
                    {
                        dir = _filePath;
                    }
                    else
                    {
                        dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    }
                    fileXamlTemplateName = System.IO.Path.Combine(dir, fileXamlTemplateName.Substring(3));
                }
                
                // Application.Current.Resources keyed by the resolved path acts as a cache of
                // template XAML text. With no StringBuilder there yet, the file is read and
                // parsed; otherwise the cached text is parsed through utility and the disk is not
                // touched.
                if (!(Application.Current.Resources[fileXamlTemplateName] is StringBuilder))
                {
                    if (File.Exists(fileXamlTemplateName))
                    {
                        // FileShare.Read lets other readers open the same template file while it
                        // is being loaded.
                        using (FileStream stream = new FileStream(fileXamlTemplateName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (MemoryStream inMemStream = new MemoryStream())
                        {
                            // The whole file is first copied into memory so its raw text is still
                            // available for caching after parsing. CopyTo leaves the file stream
                            // at its end, so it is rewound before XamlReader reads it; the memory
                            // stream also stays at its end and is rewound later by
                            // SetUserControlBackground.
                            stream.CopyTo(inMemStream);
                            stream.Seek(0, SeekOrigin.Begin);

                            // Only a UserControl root is used; any other parsed root is dropped
                            // when utility.Content is cleared right after.
                            utility.Content = XamlReader.Load(stream);
                            if (utility.Content is UserControl)
                            {
                                UserControl userControl = utility.Content as UserControl;
                                SetUserControlBackground(fileXamlTemplateName, inMemStream, userControl, ref background, name);
                            }
                            utility.Content = null;
                            stream.Close();
                        }
                    }
                }
                else
                {                    
                    // Passing null for the file name and stream tells SetUserControlBackground not
                    // to write the cache again.
                    utility.LoadContentFromStringBuilder((StringBuilder)Application.Current.Resources[fileXamlTemplateName], false, fileXamlTemplateName);
                    if (utility.Content != null && utility.Content is UserControl)
                    {
                        SetUserControlBackground(null, null, (UserControl)utility.Content, ref background, name);
                    }
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Expects the template laid out as UserControl, then a Grid as content, then a Panel as
        /// the Grid's first child; the Panel's first child becomes the background. Any other layout
        /// is left unused.
        /// </summary>
        internal void SetUserControlBackground(string fileXamlTemplateName, MemoryStream stream, UserControl userControl, ref FrameworkElement background, string name)
        {
            if ((userControl).Content is Grid)
            {
                Grid grid = (userControl).Content as Grid;
                if (grid.Children.Count != 0)
                {
                    Panel panel = grid.Children[0] as Panel;
                    UIElementCollection col = panel.Children;
                    if (col.Count != 0)
                    {
                        FrameworkElement fe = col[0] as FrameworkElement;
                        // The element is detached from its template panel before it is stored,
                        // because a WPF element can have only one parent and it is later placed in
                        // this control as TemplateBackground.
                        panel.Children.Remove(fe);

                        if (fileXamlTemplateName != null)
                        {
                            // The XAML text is cached only on the first load from disk: the memory
                            // copy is rewound to its start and read whole into a StringBuilder
                            // under the resolved path.
                            if (Application.Current.Resources[fileXamlTemplateName] == null)
                            {
                                stream.Seek(0, SeekOrigin.Begin);
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    Application.Current.Resources[fileXamlTemplateName] = new StringBuilder(reader.ReadToEnd());
                                }
                            }
                        }
                        
                        // The caller's reference receives the element, and its name is the
                        // caller's prefix followed by the value from GetNewSVUserControlName.
                        background = fe;
                        fe.Name = name + GetNewSVUserControlName();
                        fe.Visibility = Visibility.Visible;

                        // Storyboards are taken from the template's own resources. An
                        // "InStoryboardTransition" also sets glyphShowDelayed, which
                        // mmTimerShowGlyph_Tick checks before turning the text back on. A resource
                        // of another type under either key ends up as null through the "as" cast.
                        ResourceDictionary rd = (userControl).Resources;

                        if (rd["InStoryboardTransition"] != null)
                        {
                            inStoryboardTransition = rd["InStoryboardTransition"] as Storyboard;
                            glyphShowDelayed = true;
                        }
                        if (rd["OutStoryboardTransition"] != null)
                        {
                            inStoryboardTransitionOut = rd["OutStoryboardTransition"] as Storyboard;
                        }

                        // TemplateBackground is assigned last, after the storyboards and glyph
                        // flag are captured.
                        TemplateBackground = fe;
                    }
                }
            }
        }
        /// <summary>
        /// Clears only TemplateBackground; the element reference kept in backgroundElement is not
        /// reset here.
        /// </summary>
        internal void RemoveBackground()
        {
            TemplateBackground = null;
        }

        #endregion

        #region StartBackgroundStoryboardEndTransition

        /// <summary>
        /// Marked Hidden, so it is left out of designer serialization, unlike the Content-marked
        /// transition properties above.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), System.ComponentModel.DefaultValue(false), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(true)]
        public bool StartBackgroundStoryboardEndTransition
        {
            get { return (bool)GetValue(StartBackgroundStoryboardEndTransitionProperty); }
            set { SetValue(StartBackgroundStoryboardEndTransitionProperty, value); }
        }
        private static void StartBackgroundStoryboardEndTransition_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;
            
            if (dobj is SVUserControl)
            {
                bool value = (bool)e.NewValue;
            }
        }
        
        #endregion

        #region StartBackgroundStoryboardEndTransitionOut

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), System.ComponentModel.DefaultValue(false), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(true)]
        public bool StartBackgroundStoryboardEndTransitionOut
        {
            get { return (bool)GetValue(StartBackgroundStoryboardEndTransitionOutProperty); }
            set { SetValue(StartBackgroundStoryboardEndTransitionOutProperty, value); }
        }
        private static void StartBackgroundStoryboardEndTransitionOut_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;
            
            if (dobj is SVUserControl)
            {
                bool value = (bool)e.NewValue;
            }
        }
        
        #endregion

        #region LinkDataToVisibility

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), System.ComponentModel.DefaultValue(false), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(true)]
        public bool LinkDataToVisibility
        {
            get { return (bool)GetValue(LinkDataToVisibilityProperty); }
            set { SetValue(LinkDataToVisibilityProperty, value); }
        }
        /// <summary>
        /// Registers the control in App.DatabaseView.ControlList when it has a condition or data
        /// linking is being turned on; the Contains check keeps the list free of duplicates. With
        /// neither, the control is removed, but only if it is not currently Showed, so a shown
        /// control stays listed. The overridable SetLinkDataToVisibility runs in every case.
        /// </summary>
        private static void LinkDataToVisibility_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;
            
            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                bool newValue = (bool)e.NewValue;
                if 
                (
                    (control._condition != string.Empty)
                    || newValue
                )
                {
                    if (!App.DatabaseView.ControlList.Contains(control))
                    {
                        App.DatabaseView.ControlList.Add(control);
                    }
                }
                else
                {
                    if (control._visibilityState != VisibilityState.Showed)
                    {
                        if (App.DatabaseView.ControlList.Contains(control))
                        {
                            App.DatabaseView.ControlList.Remove(control);
                        }
                    }
                }
                control.SetLinkDataToVisibility(newValue);
            }
        }

        /// <summary>
        /// Keeps the flag in a plain field so later checks need no dependency-property access, then
        /// re-evaluates visibility against the current data through CheckDataForVisibility.
        /// </summary>
        internal virtual void SetLinkDataToVisibility(bool value)
        {
            _linkDataToVisibility = value;
            CheckDataForVisibility();
        }
        
        #endregion

        #region DelayTimeToShow

        /// <summary>
        /// Time to delay the show transition
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("0:0:0")]
        [MergableProperty(allowMerge: false), Bindable(true)]
        public System.TimeSpan DelayTimeToShow
        {
            // Plain CLR property backed by a field, not a dependency property, so setting it fires
            // no callback and it cannot be the target of a WPF binding.
            get { return this._delayTimeToShow; }
            set { this._delayTimeToShow = value; }
        }
        
        #endregion

        #region SQLString

        /// <summary>
        /// Sql Used for Database
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [MergableProperty(allowMerge: false), Bindable(true)]
        public string SQLString
        {
            get { return (string)GetValue(SQLStringProperty); }
            set { SetValue(SQLStringProperty, value); }
        }
        /// <summary>
        /// Copies the SQL into _SQLString, then reruns UpdateDB(false) only when the control is
        /// shown, has a condition or is linked to data. Otherwise the new SQL is only stored until
        /// a later update reads it.
        /// </summary>
        private static void SQLString_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;
            
            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                control._SQLString = (string)e.NewValue;
                if 
                (
                    (control._visibilityState == VisibilityState.Showed)
                    || (control._condition != string.Empty)
                    || control._linkDataToVisibility
                )
                {
                    control.UpdateDB(false);
                }
            }
        }

        /// <summary>
        /// Reads the field copy, not the dependency property, so it needs no dispatcher access.
        /// </summary>
        internal string GetSQLString()
        {
            return GetSQLString(_SQLString);
        }

        internal string GetSQLString(string newSQLString)
        {
            if (newSQLString.Contains("@"))
            {
                // The pattern takes "@", then the shortest run of non-space characters ending at a
                // word boundary, so in "= @Team," the match is "@Team" without the comma.
                var result = Regex.Matches(newSQLString, @"@\b\S+?\b");

                foreach (Match match in result)
                {
                    // An exception while resolving one token is swallowed and the loop continues
                    // with the next match.
                    try
                    {
                        string parTxt = match.ToString();
                        if (parTxt.Length != 0 && parTxt != "@GTRun" && parTxt != "@GTIdRace")
                        {
                            object obj = App.ResourceData[parTxt.ToUpper()];

                            if (obj != null)
                            {
                                // String.Replace swaps every occurrence at once, so a token
                                // repeated in the SQL is filled on its first match and later
                                // matches of it find nothing left to replace.
                                newSQLString = newSQLString.Replace(parTxt, "'" + obj.ToString().Replace("'", "''") + "'");
                            }
                            else
                            {
                                obj = App.ResourceData[parTxt.Substring(1)];
                                if (obj != null)
                                {
                                    newSQLString = newSQLString.Replace(parTxt, "'" + obj.ToString().Replace("'", "''") + "'");
                                }
                                else
                                {
                                    obj = App.ResourceData[parTxt.Substring(1).ToUpper()];
                                    if (obj != null)
                                    {
                                        newSQLString = newSQLString.Replace(parTxt, "'" + obj.ToString().Replace("'", "''") + "'");
                                    }

                                }
                            }
                        }
                        
                    }
                    catch
                    { }
                }
            }

            return newSQLString.Replace("@GTIdRace", App.DatabaseView.IdRace)
                               .Replace("@GTRun", App.DatabaseView.Run.ToString());
        }
        
        #endregion

        #region PollingTime

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), System.ComponentModel.DefaultValue(0), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(true)]
        public int PollingTime
        {
            get { return (int)GetValue(PollingTimeProperty); }
            set { SetValue(PollingTimeProperty, value); }
        }
        /// <summary>
        /// Mirrors the value into _pollingTime, which GetPollingTime returns without the dispatcher
        /// check that GetValue on a DependencyObject performs.
        /// </summary>
        private static void PollingTime_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (App.Closing) return;

            SVUserControl control = dobj as SVUserControl;
            if (control != null)
            {
                control._pollingTime = (int)e.NewValue;
            }
        }
        
        public int GetPollingTime()
        {
            return _pollingTime;
        }
        
        /// <summary>
        /// Plain field-backed timestamp; nothing in this part sets it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MergableProperty(allowMerge: false), Bindable(true)]
        public DateTime LastPollingEvent
        {
            get { return this._lastPollingEvent; }
            set { this._lastPollingEvent = value; }
        }
        
        #endregion

        #region IsBlockUpdate

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), System.ComponentModel.DefaultValue(false), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(false)]
        public bool IsBlockUpdate
        {
            get { return this._isBlockUpdate; }

            // The tree-view flag is updated asynchronously on the item's own dispatcher. The
            // delegate reads _isBlockUpdate when it runs, so after quick successive sets the item
            // shows the latest value.
            set 
            {
                this._isBlockUpdate = value;
                if (_treeViewItem != null)
                {
                    _treeViewItem.Dispatcher.BeginInvoke((Action)delegate() { _treeViewItem.IsControlBlocked = _isBlockUpdate; });
                }
            }
        }
        
        #endregion
        
        #region IsSVLottieChild

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), System.ComponentModel.DefaultValue(false), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(false)]
        public bool IsSVLottieChild
        {
            // True only when the SVParent object is an SVLottie; a null parent gives false.
            get { return SVParent is SVLottie; }
        }
        
        #endregion
        
        #region IsSVDockPanelChild

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), System.ComponentModel.DefaultValue(false), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(false)]
        public bool IsSVDockPanelChild
        {
            get { return SVParent is SVDockPanel; }
        }
        
        #endregion
        
        #region MacroVisibility

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), System.ComponentModel.DefaultValue(false), System.ComponentModel.MergablePropertyAttribute(false), System.ComponentModel.Bindable(true)]
        public bool MacroVisibility
        {
            get { return (bool)GetValue(MacroVisibilityProperty); }
            set { SetValue(MacroVisibilityProperty, value); }
        }

        #endregion

        #endregion

        #endregion DependencyProperties

        #endregion Atributes

        #region Methods

        #region Public Methods

        /// <summary>
        /// Returns null when the parent is not an SVLottie.
        /// </summary>
        public SVLottie GetSVLottieParent()
        {
            return (SVParent as SVLottie);
        }

        #region mmTimerVisible_Tick

        /// <summary>
        /// timerVisible is a nullable countdown: each tick lowers it by one, and on reaching zero
        /// it is set to null so later ticks return at once. Example: a value of 3 acts on the third
        /// tick. A Hidden control or a missing content presenter ends the countdown with no action.
        /// </summary>
        private void mmTimerVisible_Tick(object sender, EventArgs e)
        {
            if (timerVisible == null) return;
            
            timerVisible--;
            if (this.timerVisible == 0)
            {
                this.timerVisible = null;

                if (this._visibilityState == VisibilityState.Hidden || this._contentPresenter == null) return;
                // The button lookup and the click handler run on the presenter's dispatcher. If
                // "VisibleButton" exists, Visible is invoked with it; otherwise a found
                // "DestroyButton" goes to Destroy, and with neither nothing happens.
                this._contentPresenter.Dispatcher.BeginInvoke((Action)delegate()
                {
                    Button visibleButton = GenericFunctions.FindVisualChild<Button>(this._contentPresenter, "VisibleButton");
                    if (visibleButton == null)
                    {
                        Button destroyButton = GenericFunctions.FindVisualChild<Button>(this._contentPresenter, "DestroyButton");
                        if (destroyButton != null)
                            Destroy(destroyButton);
                    }
                    else
                        Visible(visibleButton);
                });
            }
        }

        #endregion

        #region mmTimerShowGlyph_Tick

        /// <summary>
        /// Same null-to-stop countdown as the visible timer; at zero the text is turned on only
        /// when glyphShowDelayed was set by a template carrying an in-storyboard.
        /// </summary>
        private void mmTimerShowGlyph_Tick(object sender, EventArgs e)
        {
            if (this.timerShowGlyph == null) return;

            this.timerShowGlyph--;
            if (this.timerShowGlyph == 0)
            {
                this.timerShowGlyph = null;

                if (this.glyphShowDelayed)
                {
                    this.Dispatcher.BeginInvoke((Action)delegate() { TextVisible = true; });
                }
            }
            
        }
        #endregion
        
        /// <summary>
        /// From another thread, SetShow is posted with BeginInvoke, so Show returns before the show
        /// starts; on the UI thread it runs synchronously.
        /// </summary>
        public void Show(System.TimeSpan delay, System.TimeSpan showTime)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)delegate()
                {
                    SetShow(delay, showTime);
                });
            }
            else
                SetShow(delay, showTime);
        }
        
        /// <summary>
        /// Uses a blocking Invoke off the UI thread because the result must be returned. A control
        /// counts as not shown when its state is not Showed, or, with TransitionIndex 0, also when
        /// Visibility is not Visible. A shown control returns true. A not-shown one returns true
        /// only when it has no condition, is data-linked and empty, or when its condition fails on
        /// the text (an empty string if _isEmpty). Example: Hidden, no condition, not linked gives
        /// false.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsNotVisible
        {
            get
            {
                bool visible = true;
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if 
                        (
                            (TransitionIndex == 0 && (Visibility != Visibility.Visible || _visibilityState != VisibilityState.Showed))
                            || (TransitionIndex != 0 && _visibilityState != VisibilityState.Showed)
                        )
                        {
                            visible = ((string.IsNullOrEmpty(_condition) && _linkDataToVisibility && _isEmpty) || (!string.IsNullOrEmpty(_condition) && !ChechCondition(_isEmpty ? string.Empty : Text)));
                        }
                        else
                            visible = true;
                    }));
                }
                else
                {
                    if 
                    (
                        (TransitionIndex == 0 && (Visibility != Visibility.Visible || _visibilityState != VisibilityState.Showed)) 
                        || (TransitionIndex != 0 && _visibilityState != VisibilityState.Showed)
                    )
                    {
                        visible = ((string.IsNullOrEmpty(_condition) && _linkDataToVisibility && _isEmpty) || (!string.IsNullOrEmpty(_condition) && !ChechCondition(_isEmpty ? string.Empty : Text)));
                    }
                    else
                        visible = true;
                }

                return visible;
            }
        }

        /// <summary>
        /// Walks up through SVUserControl parents and returns false at the first hidden one; a null
        /// or non-SVUserControl parent ends the walk with true. The control's own state is not
        /// checked.
        /// </summary>
        public bool IsParentShown()
        {
            if (SVParent != null && SVParent is SVUserControl)
            {
                if (((SVUserControl)SVParent).IsHidden)
                    return false;
                else
                    return ((SVUserControl)SVParent).IsParentShown();
            }
            else
                return true;
        }

        /// <summary>
        /// True only when this control and every SVUserControl ancestor up the chain are in the
        /// Showed state.
        /// </summary>
        public bool IsAllShown()
        {
            if (this._visibilityState != VisibilityState.Showed) return false;
            
            if (SVParent == null || !(SVParent is SVUserControl) || ((SVUserControl)SVParent).IsAllShown())
                return true;
            else
                return false;
        }

        /// <summary>
        /// A disposed control always reports true. When IsNotVisible is true, the tree-view item's
        /// visible flag is posted to its dispatcher (true unless Hidden) before returning true;
        /// otherwise the result is false and the item is not updated.
        /// </summary>
        public bool IsAlreadyShown()
        {
            if (this.disposed) return true;
            
            if (IsNotVisible)
            {
                if (_treeViewItem != null)
                {
                    _treeViewItem.Dispatcher.BeginInvoke((Action)delegate() { 
                        _treeViewItem.IsControlVisible = (this._visibilityState != VisibilityState.Hidden);
                    });
                }
                return true;
            }
            else
                return false;
        }
        
        #endregion

        #endregion
    }
}
