/*
 * Shows the first column of the first row returned by this control's SQL query as its text, or,
 * when UseNationFlag is on, turns that value into a flag image painted as the background.
 * SetUpdateDB runs the query, then applies the result on the UI thread through the shared step of
 * updating DataText or calling CheckFlags, recording lastText and _isEmpty, and calling
 * CheckDataForVisibility. SetTestDB feeds text straight into that same step without a database. A
 * visibility condition or the link-data-to-visibility switch lets the data show or hide the
 * control. Updates can be blocked by command or by the tree-view button.
 */
using PriroNex.BaseClass;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PriroNex.Class;
using SkiaSharp;

namespace PriroNex
{
    public class SVDBText : SVText, IDBControl
    {
        /// <summary>
        /// The change callback copies each new value into _useNationFlag, which the update paths
        /// and CheckFlags read as a plain field.
        /// </summary>
        public static DependencyProperty UseNationFlagProperty = DependencyProperty.Register("UseNationFlag",
            typeof(bool), typeof(SVDBText), new FrameworkPropertyMetadata(false, UseNationFlag_PropertyChanged));

        private bool disposed = false;

        /// <summary>
        /// Comes from the application resource "FlagsConversion" and maps a database value to
        /// another flag file name when no file matches the raw value.
        /// </summary>
        internal FlagDictionary nationFlagDictionary;
        /// <summary>
        /// The last value CheckFlags handled, stored before any image is looked up, so a repeated
        /// value is skipped even if its earlier lookup found no image.
        /// </summary>
        private string nationFlagText = string.Empty;
        /// <summary>
        /// Created on the first GetProperty call, reused after that, and disposed in Dispose.
        /// </summary>
        private SVDBTextProperty property;
        internal bool _useNationFlag = false;

        public SVDBText()
        {
            Title = MultiLang.ml.ml_string(518, "DB Text");
            nationFlagDictionary = (FlagDictionary)Application.Current.Resources["FlagsConversion"];
        }

        /// <summary>
        /// forceUpdate skips the visibility checks before the query and makes the result apply even
        /// when it matches lastText. A blocked control never queries, even when forced.
        /// </summary>
        public override void SetUpdateDB(bool forceUpdate)
        {
            string newText = string.Empty;
            if (_isBlockUpdate)
                return;
            if (!forceUpdate)
            {
                // A hidden parent stops the query. A hidden control stops it only when nothing
                // depends on its data: with a condition or linked visibility the query still runs,
                // because the result decides whether the control should appear.
                if (!IsParentShown())
                    return;
                if (_visibilityState != VisibilityState.Showed && _condition == string.Empty && !_linkDataToVisibility)
                    return;
            }

            string query = GetSQLString();
            // When the query string is empty or no database view exists, newText stays empty and
            // is applied below like a real empty result, which clears the text.
            if (query != string.Empty)
            {
                if (App.DatabaseView != null)
                {
                    IDbCommand dbcmd = null;
                    IDataReader reader = null;

                    // Only the first column of the first row is read. No rows leaves newText
                    // empty, and any exception while reading also gives empty text.
                    if (App.DatabaseView.ExecuteReader(query, ref dbcmd, ref reader))
                    {
                        try
                        {
                            if ((reader != null) && (reader.Read()))
                            {
                                newText = reader.GetValue(0).ToString();
                            }
                        }
                        catch
                        {
                            newText = string.Empty;
                        }
                    }

                    // Reader and command are disposed whether or not ExecuteReader succeeded,
                    // because either may have been assigned through the ref parameters.
                    if (reader != null)
                    {
                        reader.Dispose();
                        reader = null;
                    }

                    if (dbcmd != null)
                    {
                        dbcmd.Dispose();
                        dbcmd = null;
                    }
                }
            }

            // The result may be ready on a worker thread, so the UI update is queued on the
            // dispatcher. On the UI thread the same steps run directly.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(() =>
                {
                    // The comparison uses the trimmed text: if lastText is "ABC", a new value of
                    // "ABC  " changes nothing unless forced.
                    if ((forceUpdate) || (lastText != newText.Trim()))
                    {
                        if (_useNationFlag)
                        {
                            // CheckFlags gets the untrimmed value, so its file and dictionary
                            // lookups use the text exactly as the database returned it.
                            CheckFlags(newText);
                        }
                        else
                        {
                            if (DataText != newText)
                            {
                                DataText = newText.Trim();
                            }
                        }

                        lastText = newText.Trim();
                        // _isEmpty holds the trimmed result, so a value made only of spaces counts
                        // as empty for CheckDataForVisibility.
                        _isEmpty = string.IsNullOrEmpty(lastText);
                        CheckDataForVisibility();
                    }
                });
            }
            else
            {
                if ((forceUpdate) || (lastText != newText.Trim()))
                {
                    if (_useNationFlag)
                    {
                        CheckFlags(newText);
                    }
                    else
                    {
                        if (DataText != newText)
                        {
                            DataText = newText.Trim();
                        }
                    }

                    lastText = newText.Trim();
                    _isEmpty = string.IsNullOrEmpty(lastText);
                    CheckDataForVisibility();
                }
            }
        }

        /// <summary>
        /// Skipped while firstTimeSetEvents is set. With a condition, the data (or empty text when
        /// _isEmpty) is tested and the control is hidden on failure or shown on success, but only
        /// if its parent is shown. Without a condition, linked visibility hides it on empty data
        /// and shows it otherwise, with no parent check.
        /// </summary>
        protected override void CheckDataForVisibility()
        {
            if (firstTimeSetEvents)
                return;

            if (!string.IsNullOrEmpty(_condition))
            {
                string dbData;

                dbData = ((_isEmpty) ? string.Empty : lastText);
                if (!ChechCondition(dbData))
                {
                    Hide(TimeSpan.Zero, GetTime(), false);
                }
                else
                {
                    if (!IsParentShown())
                        return;

                    Show(TimeSpan.Zero, GetTime());
                }
            }
            else if (_linkDataToVisibility)
            {
                if (_isEmpty)
                {
                    Hide(TimeSpan.Zero, GetTime(), false);
                }
                else
                {
                    Show(TimeSpan.Zero, GetTime());
                }
            }
        }

        /// <summary>
        /// Applies the given text with no comparison against lastText, so the same value is applied
        /// again each time.
        /// </summary>
        public override void SetTestDB(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(() =>
                {
                    if (_useNationFlag)
                    {
                        CheckFlags(text);
                    }
                    else
                    {
                        if (DataText != text)
                        {
                            DataText = text.Trim();
                        }
                    }

                    lastText = text.Trim();
                    _isEmpty = string.IsNullOrEmpty(lastText);
                    CheckDataForVisibility();
                });
            }
            else
            {
                if (_useNationFlag)
                {
                    CheckFlags(text);
                }
                else
                {
                    if (DataText != text)
                    {
                        DataText = text.Trim();
                    }
                }

                lastText = text.Trim();
                _isEmpty = string.IsNullOrEmpty(lastText);
                CheckDataForVisibility();
            }
        }

        /// <summary>
        /// Sets DataText to a single space and the background to a flag image. Lookup order: a
        /// cached resource for FlagFolder\&lt;text&gt;.png, then that file on disk, then the same
        /// two steps for the name the dictionary gives for the text. For example, "X" mapped to "Y"
        /// tries X.png and then Y.png. If nothing is found, the image is cleared.
        /// </summary>
        void CheckFlags(string text)
        {
            if (!_useNationFlag)
                return;

            if (nationFlagText != text)
            {
                nationFlagText = text;
                // Empty data clears the flag and leaves a blank space as the text.
                if (text == string.Empty)
                {
                    DataText = " ";
                    nationFlagImage = null;

                    Dispatcher.BeginInvoke(() =>
                    {
                        // The background is set through the dispatcher, and the lambda reads the
                        // nationFlagImage field when it runs, not when it is queued.
                        Background = nationFlagImage;
                    });
                }
                else
                {
                    try
                    {
                        string flagData = Path.Combine(App.FlagFolder, nationFlagText + ".png");

                        // Loaded images are stored in the application resources under the key from
                        // GetResource, so other controls showing the same flag reuse the decoded
                        // image.
                        if (Application.Current.Resources[GetResource(flagData)] != null)
                        {
                            nationFlagImage = (SKImage)Application.Current.Resources[GetResource(flagData)];
                            DataText = " ";

                            Dispatcher.BeginInvoke(() =>
                            {
                                Background = nationFlagImage;
                            });
                        }
                        else if (File.Exists(flagData))
                        {
                            nationFlagImage = GetSKImage(flagData, true);
                            Application.Current.Resources[GetResource(flagData)] = nationFlagImage;
                            DataText = " ";

                            Dispatcher.BeginInvoke(() =>
                            {
                                Background = nationFlagImage;
                            });
                        }
                        else
                        {

                            // A value of a single space is never looked up in the dictionary.
                            if ((nationFlagText != " ") && (nationFlagDictionary.ContainsKey(nationFlagText)))
                            {
                                flagData = nationFlagDictionary[nationFlagText];
                            }
                            else
                            {
                                flagData = null;
                            }

                            if (flagData != null)
                                flagData = Path.Combine(App.FlagFolder, flagData + ".png");

                            if (flagData != null && Application.Current.Resources[GetResource(flagData)] != null)
                            {
                                nationFlagImage = (SKImage)Application.Current.Resources[GetResource(flagData)];
                                DataText = " ";

                                Dispatcher.BeginInvoke(() =>
                                {
                                    Background = nationFlagImage;
                                });
                            }
                            else if (flagData != null && File.Exists(flagData))
                            {
                                nationFlagImage = GetSKImage(flagData, true);
                                Application.Current.Resources[GetResource(flagData)] = nationFlagImage;
                                DataText = " ";

                                Dispatcher.BeginInvoke(() =>
                                {
                                    Background = nationFlagImage;
                                });
                            }
                            else
                            {
                                DataText = " ";
                                nationFlagImage = null;

                                Dispatcher.BeginInvoke(() =>
                                {
                                    Background = nationFlagImage;
                                });
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Only controls whose visibility does not depend on their data are added to the database
        /// view's ControlList when shown and removed when hidden. The IsAlreadyShown and
        /// IsAlreadyHidden checks keep a repeated call from adding or removing twice.
        /// </summary>
        public override void SetShow(TimeSpan delay, TimeSpan showTime)
        {
            if (IsAlreadyShown())
                return;

            if ((_condition == string.Empty) && (!_linkDataToVisibility))
            {
                App.DatabaseView.ControlList.Add(this);
            }

            base.SetShow(delay, showTime);
        }

        public override void SetHide(TimeSpan delay, TimeSpan hideTime, bool force, bool hideImmediatly = false)
        {
            if (IsAlreadyHidden(force))
                return;

            if ((_condition == string.Empty) && (!_linkDataToVisibility))
            {
                App.DatabaseView.ControlList.Remove(this);
            }

            base.SetHide(delay, hideTime, force, hideImmediatly);
        }

        /// <summary>
        /// Runs a forced database update before the base update.
        /// </summary>
        public override void Update(object sender, EventArgs e)
        {
            UpdateDB(true);
            base.Update(sender, e);
        }
        #region Variables

        /// <summary>
        /// The getter and setter go through the dependency property. Its registered default is
        /// false.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(true)]
        [MergableProperty(false)]
        [Bindable(true)]
        public bool UseNationFlag
        {
            get
            {
                return (bool)GetValue(UseNationFlagProperty);
            }
            set
            {
                SetValue(UseNationFlagProperty, value);
            }
        }

        private static void UseNationFlag_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVDBText c = dobj as SVDBText;
            if (c != null)
            {
                c._useNationFlag = (bool)e.NewValue;
            }
        }
        #endregion

        #region Events

        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVDBTextItemTemplate");
        }

        public override object GetProperty()
        {
            if (property == null)
            {
                property = new SVDBTextProperty(this);
            }

            return property;
        }

        /// <summary>
        /// A null presenter returns before the base SetEvents runs. The found button's Click
        /// toggles the block state through the weak event manager.
        /// </summary>
        public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
        {
            if (contentPresenter == null)
                return;

            buttonBlockUpdate = GenericFunctions.FindVisualChild<Button>(contentPresenter, "BlockUpdateButton");
            ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", BlockUpdate);

            base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);
        }

        public override void GetCommands(List<CommandIndex> commands)
        {
            base.GetCommands(commands);
            commands.Add(CommandIndex.SVDatabase_Refresh);
            commands.Add(CommandIndex.SVDatabase_BlockUpdate);
            commands.Add(CommandIndex.SVDatabase_UnblockUpdate);
        }

        /// <summary>
        /// The base class handles a command first. Block and Unblock only change the state when
        /// needed and report the command as handled.
        /// </summary>
        public override bool ExecuteCommand(CommandIndex command, string value)
        {
            if (base.ExecuteCommand(command, value))
            {
                return true;
            }
            else if (command == CommandIndex.SVDatabase_Refresh)
            {
                // Refresh runs a non-forced update, so the visibility checks in SetUpdateDB still
                // apply.
                UpdateDB(false);
            }
            else if (command == CommandIndex.SVDatabase_BlockUpdate)
            {
                BlockUpdate();
                return true;
            }
            else if (command == CommandIndex.SVDatabase_UnblockUpdate)
            {
                UnblockUpdate();
                return true;
            }

            return false;
        }
        #endregion

        #region Property

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        [MergableProperty(false)]
        [Bindable(true)]
        public override string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string PlayDataText
        {
            get
            {
                return base.PlayDataText;
            }

            set
            {
                base.PlayDataText = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(" ")]
        [MergableProperty(false)]
        [Bindable(true)]
        public override string DataText
        {
            get
            {
                return base.DataText;
            }

            set
            {
                base.DataText = value;
            }
        }

        #endregion

        /// <summary>
        /// The button handler toggles the block state, unlike the command versions below, which
        /// only set or only clear it.
        /// </summary>
        public void BlockUpdate(object sender, EventArgs e)
        {
            SetBlockUpdate(!_isBlockUpdate);
        }

        private void BlockUpdate()
        {
            if (!_isBlockUpdate)
            {
                SetBlockUpdate(!_isBlockUpdate);
            }
        }

        private void UnblockUpdate()
        {
            if (_isBlockUpdate)
            {
                SetBlockUpdate(!_isBlockUpdate);
            }
        }

        /// <summary>
        /// Stores the state through IsBlockUpdate, which SetUpdateDB checks through _isBlockUpdate,
        /// then updates the button.
        /// </summary>
        public void SetBlockUpdate(bool block)
        {
            IsBlockUpdate = block;
            UpdateButtonBlockUpdate();
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. The handler removal is queued on the
        /// tree-view item's dispatcher, because the button belongs to that tree item.
        /// </summary>
        public override void Dispose()
        {
            if (disposed)
                return;

            disposed = true;

            if (_treeViewItem != null)
            {
                _treeViewItem.Dispatcher.BeginInvoke(() =>
                {
                    ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, buttonBlockUpdate, "Click", BlockUpdate);
                    buttonBlockUpdate = null;
                });
            }

            if (property != null)
            {
                property.Dispose();
            }
            property = null;

            base.Dispose();
        }
    }
}
