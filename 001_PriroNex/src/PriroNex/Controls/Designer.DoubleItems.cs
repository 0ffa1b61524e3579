/*
 * Carries edits made in the property grid over to the property object of the element selected in
 * the preview window. The handlers for double, int, drop-down and file items queue their work on
 * the preview window's dispatcher. The double, int and drop-down handlers skip the edit when
 * nothing is selected, apply it through the matching Set method, then record an undo entry and
 * queue OnDataChanged on the designer's dispatcher. Each Set method gets the element's property
 * object from GetProperty and first applies the settings every SVProperty has. It then chooses
 * type-specific settings by exact runtime type, identifying the edited field by comparing the
 * item's Tag with ml_string text. Some edits also queue RefreshProperies(true, true) so the grid
 * is rebuilt.
 */
using DeckLinkAPI;
using PriroNex.BaseClass;
using PriroNex.Class;
using Newtonsoft.Json;
using SkiaSharp;
using SVPropertyGrid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PriroNex.Controls
{
    /// <summary>
    /// Interaction logic for Designer.xaml
    /// </summary>
    public partial class Designer : UserControl
    {
        /// <summary>
        /// Handles a change on a numeric (double) property item. The value argument is not read;
        /// SetDoubleItem reads doubleItem.Value itself, so the item must already hold the new value
        /// when the queued work runs.
        /// </summary>
        private void doubleItem_ValueChanged(object sender, double value)
        {
            // BeginInvoke only queues the lambda on the preview window's dispatcher and returns at
            // once. The selection and the item are therefore read when the queued work runs, not
            // when the event fired.
            _previewWindow.Dispatcher.BeginInvoke(() =>
            {
                // The as-cast yields null when the sender is not a PropertyItemDouble, and
                // SetDoubleItem would then fail on doubleItem.Tag. This handler must only be
                // attached to double items.
                PropertyItemDouble doubleItem = sender as PropertyItemDouble;
                // The selection is checked inside the queued work because it may have been cleared
                // between the event and the moment this runs. An edit with no selected element is
                // dropped silently.
                if (_previewWindow.SelectedElement == null) return;
                SetDoubleItem(doubleItem, true);
                // This runs after SetDoubleItem, so the undo list receives the selected control
                // after its property object already holds the new value, together with the
                // designer's items field.
                App.UndoList.AddItemWithProperties((SVUserControl)_previewWindow.SelectedElement, items);
                // OnDataChanged is queued on the designer's own dispatcher at Normal priority,
                // with EventArgs.Empty as its argument. It runs after this lambda has finished,
                // not inside it.
                this.Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), DispatcherPriority.Normal, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Writes doubleItem.Value into the selected element's property object. The field is
        /// identified by comparing the item's Tag with the text ml_string returns for each id and
        /// default. A Tag that matches no branch changes nothing. When canRefreshProperties is
        /// false, no grid refresh is queued; the handler in this class always passes true.
        /// </summary>
        void SetDoubleItem(PropertyItemDouble doubleItem, bool canRefreshProperties)
        {
            // The cast requires the selected element to be an SVUserControl. GetProperty supplies
            // the object whose members are written below, and its runtime type drives the
            // type-specific part.
            object obj = ((SVUserControl)_previewWindow.SelectedElement).GetProperty();
            Type objType = obj.GetType();
            // The shared branches below write through elementProperty, so they assume GetProperty
            // returns an SVProperty. With any other object, the as-cast gives null and a matching
            // shared Tag would throw.
            SVProperty elementProperty = obj as SVProperty;

            // Position is its own if-chain, separate from the skew/size/time chain below, so both
            // chains are tested. Each Tag text matches at most one branch across them.
            if (doubleItem.Tag == MultiLang.ml.ml_string(278, "X Position"))
            {
                elementProperty.Left = doubleItem.Value;
            }
            else if (doubleItem.Tag == MultiLang.ml.ml_string(188, "Y position"))
            {
                elementProperty.Top = doubleItem.Value;
            }

            // The skew, size, timing and rotation chain is shared by all property types and runs
            // before the type-specific switch.
            if (doubleItem.Tag == MultiLang.ml.ml_string(313, "X Skew"))
            {
                elementProperty.SkewTransformAngleX = doubleItem.Value;
                // Changing a skew angle queues RefreshProperies(true, true) on the designer's
                // dispatcher, so the grid is rebuilt after this call instead of during it.
                if (canRefreshProperties) this.Dispatcher.BeginInvoke(() => { RefreshProperies(true, true); });
            }
            else if (doubleItem.Tag == MultiLang.ml.ml_string(314, "Y Skew"))
            {
                elementProperty.SkewTransformAngleY = doubleItem.Value;
                if (canRefreshProperties) this.Dispatcher.BeginInvoke(() => { RefreshProperies(true, true); });
            }
            else if (doubleItem.Tag == MultiLang.ml.ml_string(190, "Width"))
            {
                elementProperty.Width = doubleItem.Value;
            }
            else if (doubleItem.Tag == MultiLang.ml.ml_string(191, "Height"))
            {
                elementProperty.Height = doubleItem.Value;
            }
            else if (doubleItem.Tag == MultiLang.ml.ml_string(196, "Visualization duration"))
            {
                // The grid holds timing values as milliseconds, and TimeSpan.FromMilliseconds
                // converts them. For example, 1500 becomes a span of 1.5 seconds, and 0 becomes
                // TimeSpan.Zero. The four timing branches below convert the same way.
                elementProperty.VisibilityDuration = TimeSpan.FromMilliseconds(doubleItem.Value);
            }
            else if (doubleItem.Tag == MultiLang.ml.ml_string(199, "Time to show"))
            {
                elementProperty.TimeToShow = TimeSpan.FromMilliseconds(doubleItem.Value);
            }
            else if (doubleItem.Tag == MultiLang.ml.ml_string(201, "Time to hide"))
            {
                elementProperty.TimeToHide = TimeSpan.FromMilliseconds(doubleItem.Value);
            }
            else if (doubleItem.Tag == MultiLang.ml.ml_string(203, "Show duration"))
            {
                elementProperty.ShowTransitionDuration = TimeSpan.FromMilliseconds(doubleItem.Value);
            }
            else if (doubleItem.Tag == MultiLang.ml.ml_string(205, "Hide duration[ms]"))
            {
                elementProperty.HideTransitionDuration = TimeSpan.FromMilliseconds(doubleItem.Value);
            }
            else if (doubleItem.Tag == MultiLang.ml.ml_string(590, "Rotation degree"))
            {
                elementProperty.RotationDegree = doubleItem.Value;
            }

            // Type-specific settings are chosen by exact type equality, not by is-checks. A
            // subclass that is not listed here gets only the shared settings applied above.
            if (objType == typeof(SVTimerProperty) ||
                objType == typeof(SVDataControlProperty) ||
                objType == typeof(SVPanelProperty))
            {
            }
            else if (objType == typeof(SVPanel3DProperty))
            {
                // Internal width and height are two independent if statements rather than an
                // else-if chain. They can be, because a Tag equals at most one of the two texts.
                SVPanel3DProperty property = (SVPanel3DProperty)obj;
                if (doubleItem.Tag == MultiLang.ml.ml_string(387, "Internal width"))
                {
                    property.InternalWidth = doubleItem.Value;
                }

                if (doubleItem.Tag == MultiLang.ml.ml_string(388, "Internal height"))
                {
                    property.InternalHeight = doubleItem.Value;
                }
            }
            else if (objType == typeof(SVTextProperty) ||
                     objType == typeof(SVDBTextProperty))
            {
                // SVDBTextProperty objects are cast to SVTextProperty here, which requires
                // SVDBTextProperty to derive from SVTextProperty. Both types therefore take the
                // scrolling speed through the same member.
                SVTextProperty property = (SVTextProperty)obj;
                if (doubleItem.Tag == MultiLang.ml.ml_string(264, "Scrolling speed"))
                {
                    property.ScrollingRate = doubleItem.Value;
                }
            }
            else if (objType == typeof(SVListProperty) ||
                     objType == typeof(SVRequestListProperty) ||
                     objType == typeof(SVDBListProperty) ||
                     objType == typeof(SVDBRequestListProperty))
            {
                // All four list property types are handled through an SVListProperty cast, which
                // requires each to derive from it. The same four settings apply to every list
                // variant.
                SVListProperty property = (SVListProperty)obj;
                if (doubleItem.Tag == MultiLang.ml.ml_string(264, "Scrolling speed"))
                {
                    property.ScrollingRate = doubleItem.Value;
                }
                else if (doubleItem.Tag == MultiLang.ml.ml_string(268, "Page time"))
                {
                    property.PageRate = doubleItem.Value;
                }
                else if (doubleItem.Tag == MultiLang.ml.ml_string(244, "Margin"))
                {
                    property.MarginElement = doubleItem.Value;
                }
                else if (doubleItem.Tag == MultiLang.ml.ml_string(271, "Time to insert element"))
                {
                    // The insert time is entered in milliseconds. For example, 250 becomes a
                    // TimeSpan of a quarter second.
                    property.TimeInsertControl = TimeSpan.FromMilliseconds(doubleItem.Value);
                }
            }
        }

        /// <summary>
        /// Handles a change on an integer property item in the same order as the double handler.
        /// The edit is queued on the preview dispatcher, skipped when nothing is selected, applied,
        /// recorded for undo, and followed by a queued OnDataChanged.
        /// </summary>
        void intItem_ValueChanged(object sender, int value)
        {
            _previewWindow.Dispatcher.BeginInvoke(() =>
            {
                // A sender that is not a PropertyItemInt32 gives null here, and SetIntItem would
                // then fail on intItem.Tag.
                PropertyItemInt32 intItem = sender as PropertyItemInt32;

                if (_previewWindow.SelectedElement == null) return;
                SetIntItem(intItem, true);
                App.UndoList.AddItemWithProperties((SVUserControl)_previewWindow.SelectedElement, items);
                this.Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), DispatcherPriority.Normal, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Writes intItem.Value into the selected element's property object. Z order and sprite
        /// time lapse are shared by every SVProperty, followed by per-type integer fields chosen by
        /// exact runtime type. A Tag that matches nothing leaves the object unchanged.
        /// </summary>
        void SetIntItem(PropertyItemInt32 intItem, bool canRefreshProperties)
        {
            object obj = ((SVUserControl)_previewWindow.SelectedElement).GetProperty();
            Type objType = obj.GetType();
            SVProperty elementProperty = obj as SVProperty;

            // ZIndex and SpriteTimeLapse are written through elementProperty, so the same
            // SVProperty precondition as in SetDoubleItem applies.
            if (intItem.Tag == MultiLang.ml.ml_string(189, "Z Position"))
            {
                elementProperty.ZIndex = intItem.Value;
            }
            else if (intItem.Tag == MultiLang.ml.ml_string(620, "Time Lapse"))
            {
                elementProperty.SpriteTimeLapse = intItem.Value;
            }

            if (objType == typeof(SVTimerProperty))
            {
                SVTimerProperty property = (SVTimerProperty)obj;
                // Timer start, max and pause times are stored as the raw integers from the grid,
                // with no unit conversion. This differs from the TimeSpan fields in SetDoubleItem.
                if (intItem.Tag == MultiLang.ml.ml_string(246, "Start time"))
                {
                    property.StartTime = intItem.Value;
                }
                else if (intItem.Tag == MultiLang.ml.ml_string(248, "Max time"))
                {
                    property.MaxTime = intItem.Value;
                }
                else if (intItem.Tag == MultiLang.ml.ml_string(250, "Pause time"))
                {
                    property.PauseTime = intItem.Value;
                }
            }
            else if (objType == typeof(SVDataControlProperty))
            {
                SVDataControlProperty property = (SVDataControlProperty)obj;
                // Row and column are copied as entered, with no range check. Data control and data
                // control panel types take them through their own members.
                if (intItem.Tag == MultiLang.ml.ml_string(257, "Row"))
                {
                    property.Row = intItem.Value;
                }
                else if (intItem.Tag == MultiLang.ml.ml_string(258, "Column"))
                {
                    property.Column = intItem.Value;
                }
            }
            else if (objType == typeof(SVDataControlPanelProperty))
            {
                SVDataControlPanelProperty property = (SVDataControlPanelProperty)obj;
                if (intItem.Tag == MultiLang.ml.ml_string(257, "Row"))
                {
                    property.Row = intItem.Value;
                }
                else if (intItem.Tag == MultiLang.ml.ml_string(258, "Column"))
                {
                    property.Column = intItem.Value;
                }
            }
            else if (objType == typeof(SVPanelProperty))
            {

            }
            else if (objType == typeof(SVDBPanelProperty))
            {
                SVDBPanelProperty property = (SVDBPanelProperty)obj;
                // For DB panels, the Tag the grid labels Refresh Time is written to PollingTime.
                if (intItem.Tag == MultiLang.ml.ml_string(506, "Refresh Time"))
                {
                    property.PollingTime = intItem.Value;
                }
            }
            else if (objType == typeof(SVPanel3DProperty))
            {

            }
            else if ((objType == typeof(SVTextProperty)) ||
                     (objType == typeof(SVDBTextProperty)))
            {
                // Text and DB text share this branch, but only SVDBTextProperty has an integer
                // field here. A plain SVTextProperty takes nothing from integer items.
                if (objType == typeof(SVDBTextProperty))
                {
                    SVDBTextProperty property = (SVDBTextProperty)obj;
                    if (intItem.Tag == MultiLang.ml.ml_string(506, "Refresh Time"))
                    {
                        property.PollingTime = intItem.Value;
                    }
                }
            }
            else if (objType == typeof(SVListProperty) ||
                     objType == typeof(SVRequestListProperty) ||
                     objType == typeof(SVDBListProperty) ||
                     objType == typeof(SVDBRequestListProperty))
            {
                // The list fields below are shared by all four list types through the
                // SVListProperty cast. The DB variants then also accept the refresh-time Tag.
                SVListProperty property = (SVListProperty)obj;
                if (intItem.Tag == MultiLang.ml.ml_string(270, "Max number of elements"))
                {
                    property.MaxItemCount = intItem.Value;
                }
                else if (intItem.Tag == MultiLang.ml.ml_string(637, "Max number of elements for page"))
                {
                    property.MaxItemsForPage = intItem.Value;
                }
                else if (intItem.Tag == MultiLang.ml.ml_string(465, "From row"))
                {
                    // From row accepts only values of 1 or more. For example, entering 0 leaves
                    // the previous FromRow in place, while 1 or 5 is stored as entered.
                    if (intItem.Value >= 1) property.FromRow = intItem.Value;
                }
                else if (intItem.Tag == MultiLang.ml.ml_string(665, "Move animation duration"))
                {
                    // The move animation duration is raised to a floor of 200. For example,
                    // entering 150 stores 200, entering 200 stores 200, and entering 350 stores
                    // 350.
                    if (intItem.Value < 200)
                    {
                        property.MoveAnimationDuration = 200;
                    }
                    else
                    {
                        property.MoveAnimationDuration = intItem.Value;
                    }
                }
                else if (intItem.Tag == MultiLang.ml.ml_string(663, "Insert animation duration"))
                {
                    // The insert animation duration has no floor, unlike the move animation
                    // duration. Any value, including 0, is stored.
                    property.InsertAnimationDuration = intItem.Value;
                }

                // The DB list variants take the refresh-time Tag into PollingTime, which each
                // reaches through its own type. This check runs after the shared list chain, so a
                // Tag is matched by at most one of them.
                if (objType == typeof(SVDBListProperty))
                {
                    SVDBListProperty property1 = (SVDBListProperty)obj;
                    if (intItem.Tag == MultiLang.ml.ml_string(506, "Refresh Time"))
                    {
                        property1.PollingTime = intItem.Value;
                    }
                }
                else if (objType == typeof(SVDBRequestListProperty))
                {
                    SVDBRequestListProperty property2 = (SVDBRequestListProperty)obj;
                    if (intItem.Tag == MultiLang.ml.ml_string(506, "Refresh Time"))
                    {
                        property2.PollingTime = intItem.Value;
                    }
                }
            }
            else if (objType == typeof(SVCounterProperty))
            {
            }
            else if (objType == typeof(SVImageProperty))
            {
            }
            else if (objType == typeof(SVDBImageProperty))
            {
                SVDBImageProperty property = (SVDBImageProperty)obj;
                if (intItem.Tag == MultiLang.ml.ml_string(506, "Refresh Time"))
                {
                    property.PollingTime = intItem.Value;
                }
            }
            else if (objType == typeof(SVCaptureImageProperty))
            {
                SVCaptureImageProperty property = (SVCaptureImageProperty)obj;
                if (intItem.Tag == MultiLang.ml.ml_string(506, "Refresh Time"))
                {
                    // Capture image and video properties store the same refresh-time Tag in
                    // RefreshTime, not PollingTime.
                    property.RefreshTime = intItem.Value;
                }
            }
            else if (objType == typeof(SVVideoProperty))
            {
                SVVideoProperty property = (SVVideoProperty)obj;
                if (intItem.Tag == MultiLang.ml.ml_string(506, "Refresh Time"))
                {
                    property.RefreshTime = intItem.Value;
                }
            }
            else if (objType == typeof(SVPathProperty))
            {
                SVPathProperty property = (SVPathProperty)obj;

                if (intItem.Tag == MultiLang.ml.ml_string(627, "Percentage"))
                {
                    // The path's percentage is kept as text. For example, 75 is stored as the
                    // string "75", while the other path fields stay integers.
                    property.DataText = intItem.Value.ToString();
                }
                else if (intItem.Tag == MultiLang.ml.ml_string(89, "Max time"))
                {
                    property.MaxTime = intItem.Value;
                }
                else if (intItem.Tag == MultiLang.ml.ml_string(628, "Increment"))
                {
                    property.Increment = intItem.Value;
                }
                else if (intItem.Tag == MultiLang.ml.ml_string(676, "Max Percentage"))
                {
                    property.MaxPerc = intItem.Value;
                }
            }
        }

        /// <summary>
        /// Handles a change on a drop-down item in the same order as the other handlers. Apply,
        /// undo entry and OnDataChanged all run only when an element is selected.
        /// </summary>
        void cmbItem_ValueChanged(object sender, string value)
        {
            _previewWindow.Dispatcher.BeginInvoke(() =>
            {
                PropertyItemDropDownList cmbItem = sender as PropertyItemDropDownList;

                if (_previewWindow.SelectedElement == null) return;
                SetCmbItem(cmbItem, true);
                App.UndoList.AddItemWithProperties((SVUserControl)_previewWindow.SelectedElement, items);
                this.Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), DispatcherPriority.Normal, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Maps a drop-down choice onto the selected property object. Most branches cast
        /// cmbItem.ValueIndex to an enum, so the drop-down's item order must match the enum's
        /// numeric values. Other branches index a list with it, so it must be a valid index there.
        /// Transition, source type, MiSpeaker type, visualization and list type also queue a grid
        /// refresh when canRefreshProperties is true.
        /// </summary>
        void SetCmbItem(PropertyItemDropDownList cmbItem, bool canRefreshProperties)
        {
            object obj = ((SVUserControl)_previewWindow.SelectedElement).GetProperty();
            Type objType = obj.GetType();
            SVProperty elementProperty = obj as SVProperty;


            if (cmbItem.Tag == MultiLang.ml.ml_string(197, "Transition"))
            {
                // The drop-down index is matched against each entry's Order, and that entry's
                // Index becomes TransitionIndex. For example, choosing index 3 stores the Index of
                // the entry whose Order is 3. If no Order matches, FirstOrDefault yields the
                // enum's default and that is stored as 0.
                SVTranslationStoryboardIndex svTranslation = App.ListSVTranslationInStoryboard.Where(x => ((int)x.Order == cmbItem.ValueIndex)).Select(x => x.Index).FirstOrDefault();
                elementProperty.TransitionIndex = (int)svTranslation;

                if (canRefreshProperties) this.Dispatcher.BeginInvoke(() => { RefreshProperies(true, true); });
            }
            else if (cmbItem.Tag == MultiLang.ml.ml_string(626, "Out Transition"))
            {
                // The out transition uses App.ListSVTranslationOutStoryboard with the same
                // Order-to-Index lookup and default-to-0 rule as the in transition.
                SVTranslationStoryboardIndex svTranslation = App.ListSVTranslationOutStoryboard.Where(x => ((int)x.Order == cmbItem.ValueIndex)).Select(x => x.Index).FirstOrDefault();
                elementProperty.TransitionIndexOut = (int)svTranslation;

                if (canRefreshProperties) this.Dispatcher.BeginInvoke(() => { RefreshProperies(true, true); });
            }
            else if (cmbItem.Tag == MultiLang.ml.ml_string(206, "Transition direction"))
            {
                // The cast does no range check. Index 2 becomes whichever TransitionDirection has
                // the numeric value 2, even if no named member has it.
                elementProperty.TransitionDirection = (TransitionDirection)cmbItem.ValueIndex;
            }
            else if (cmbItem.Tag == MultiLang.ml.ml_string(625, "Out Transition direction"))
            {
                elementProperty.TransitionDirectionOut = (TransitionDirection)cmbItem.ValueIndex;
            }
            else if (cmbItem.Tag == MultiLang.ml.ml_string(538, "Stretch Mode"))
            {
                // The index is cast straight to WPF's Stretch. For example, 0 gives None, 1 gives
                // Fill, 2 gives Uniform and 3 gives UniformToFill.
                elementProperty.StretchMode = (Stretch)cmbItem.ValueIndex;
            }
            else if (cmbItem.Tag == MultiLang.ml.ml_string(644, "Opacity mask Stretch Mode"))
            {
                elementProperty.OpacityMaskStretchMode = (Stretch)cmbItem.ValueIndex;
            }
            else if (cmbItem.Tag == "LottieLayer")
            {
                elementProperty.LottieLayer = cmbItem.ValueString;
            }

            if (objType == typeof(SVTimerProperty))
            {
                SVTimerProperty property = (SVTimerProperty)obj;
                if (cmbItem.Tag == MultiLang.ml.ml_string(192, "Font"))
                {
                    // The font is taken by position from App.FontList, so the drop-down must list
                    // fonts in the same order as App.FontList. Only the chosen font's FontUri is
                    // stored.
                    property.FontUri = App.FontList[cmbItem.ValueIndex].FontUri;
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(252, "Time format"))
                {
                    property.TimeFormat = (TimeFormat)cmbItem.ValueIndex;
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(253, "Time precision"))
                {
                    property.TimePrecision = (TimePrecision)cmbItem.ValueIndex;
                }
            }
            else if (objType == typeof(SVDataControlProperty))
            {
                SVDataControlProperty property = (SVDataControlProperty)obj;
                if (cmbItem.Tag == MultiLang.ml.ml_string(192, "Font"))
                {
                    property.FontUri = App.FontList[cmbItem.ValueIndex].FontUri;
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(256, "Type"))
                {
                    // The source reference is the Key of the listDataElabItem entry at the chosen
                    // position, converted to a string. It changes which fields apply, so the grid
                    // is refreshed afterwards.
                    property.SourceReference = listDataElabItem[cmbItem.ValueIndex].Key.ToString();
                    if (canRefreshProperties) this.Dispatcher.BeginInvoke(() => { RefreshProperies(true, true); });
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(262, "Text aligment"))
                {
                    property.ForcedTextAlignment = (Alignment)cmbItem.ValueIndex;
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(463, "MiSpeaker Type"))
                {
                    property.MiSpeakerType = (MiSpeakerTypeEnum)cmbItem.ValueIndex;
                    if (canRefreshProperties) this.Dispatcher.BeginInvoke(() => { RefreshProperies(true, true); });
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(451, "MiSpeaker Data Type"))
                {
                    // The MiSpeaker data type is translated through MiSpeakerDataTypeConv by index
                    // instead of a direct enum cast. The drop-down positions therefore only need
                    // to line up with that table.
                    property.MiSpeakerDataType = MiSpeakerDataTypeConv[cmbItem.ValueIndex];
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(464, "MiSpeaker Data List Type"))
                {
                    property.MiSpeakerDataListType = (MiSpeakerDataListTypeEnum)cmbItem.ValueIndex;
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(566, "Resize font on string mode"))
                {
                    property.ResizeFontOnStringMode = (ResizeFontOnStringModeEnum)cmbItem.ValueIndex;
                }
            }
            else if (objType == typeof(SVDataControlPanelProperty))
            {
                SVDataControlPanelProperty property = (SVDataControlPanelProperty)obj;
                if (cmbItem.Tag == MultiLang.ml.ml_string(256, "Type"))
                {
                    property.SourceReference = listDataElabItem[cmbItem.ValueIndex].Key.ToString();
                    if (canRefreshProperties) this.Dispatcher.BeginInvoke(() => { RefreshProperies(true, true); });
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(463, "MiSpeaker Type"))
                {
                    property.MiSpeakerType = (MiSpeakerTypeEnum)cmbItem.ValueIndex;
                    if (canRefreshProperties) this.Dispatcher.BeginInvoke(() => { RefreshProperies(true, true); });
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(451, "MiSpeaker Data Type"))
                {
                    property.MiSpeakerDataType = MiSpeakerDataTypeConv[cmbItem.ValueIndex];
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(464, "MiSpeaker Data List Type"))
                {
                    property.MiSpeakerDataListType = (MiSpeakerDataListTypeEnum)cmbItem.ValueIndex;
                }
            }
            else if (objType == typeof(SVDockPanelProperty))
            {
                SVDockPanelProperty property = (SVDockPanelProperty)obj;
                if (cmbItem.Tag == MultiLang.ml.ml_string(260, "Alignment"))
                {
                    // The index is cast to WPF's Dock: 0 gives Left, 1 Top, 2 Right and 3 Bottom.
                    property.ControlDock = (Dock)cmbItem.ValueIndex;
                }
            }
            else if (objType == typeof(SVPanelProperty))
            {

            }
            else if (objType == typeof(SVPanel3DProperty))
            {
                SVPanel3DProperty property = (SVPanel3DProperty)obj;
                if (cmbItem.Tag == MultiLang.ml.ml_string(389, "Lane background"))
                {
                    property.LaneVisible = (LaneVisible)cmbItem.ValueIndex;
                }

           }
            else if ((objType == typeof(SVTextProperty)) ||
                     (objType == typeof(SVDBTextProperty)))
            {
                // As in SetDoubleItem, DB text objects go through the SVTextProperty cast and
                // receive the same font, alignment, scrolling and resize settings.
                SVTextProperty property = (SVTextProperty)obj;
                if (cmbItem.Tag == MultiLang.ml.ml_string(192, "Font"))
                {
                    property.FontUri = App.FontList[cmbItem.ValueIndex].FontUri;
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(262, "Text aligment"))
                {
                    property.TextAligment = (Alignment)cmbItem.ValueIndex;
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(489, "Scrolling Direction"))
                {
                    property.ScrollingDirection = (TickerDirection)cmbItem.ValueIndex;
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(566, "Resize font on string mode"))
                {
                    property.ResizeFontOnStringMode = (ResizeFontOnStringModeEnum)cmbItem.ValueIndex;
                }
            }
            else if (objType == typeof(SVListProperty) ||
                     objType == typeof(SVRequestListProperty) ||
                     objType == typeof(SVDBListProperty) ||
                     objType == typeof(SVDBRequestListProperty))
            {
                SVListProperty property = (SVListProperty)obj;
                if (cmbItem.Tag == MultiLang.ml.ml_string(266, "Visualization"))
                {
                    // Changing the list visualization or the list type queues a grid refresh after
                    // the value is stored.
                    property.ListDisplayMode = (ListDisplayModeEnum)cmbItem.ValueIndex;
                    if (canRefreshProperties) this.Dispatcher.BeginInvoke(() => { RefreshProperies(true, true); });
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(274, "List type"))
                {
                    property.ListType = (ListTypeEnum)cmbItem.ValueIndex;
                    if (canRefreshProperties) this.Dispatcher.BeginInvoke(() => { RefreshProperies(true, true); });
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(489, "Scrolling Direction"))
                {
                    property.ScrollingDirection = (TickerDirection)cmbItem.ValueIndex;
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(440, "Insert direction"))
                {
                    property.InsertDirection = (ListInsertDirectionType)cmbItem.ValueIndex;
                }
            }
            else if (objType == typeof(SVCounterProperty))
            {
                SVCounterProperty property = (SVCounterProperty)obj;
                if (cmbItem.Tag == MultiLang.ml.ml_string(192, "Font"))
                {
                    property.FontUri = App.FontList[cmbItem.ValueIndex].FontUri;
                }
                else if (cmbItem.Tag == MultiLang.ml.ml_string(262, "Text aligment"))
                {
                    property.TextAligment = (Alignment)cmbItem.ValueIndex;
                }
            }
            else if (objType == typeof(SVPathProperty))
            {
                SVPathProperty property = (SVPathProperty)obj;
                if (cmbItem.Tag == MultiLang.ml.ml_string(538, "Stretch Mode"))
                {
                    // The shared chain has already written elementProperty.StretchMode for this
                    // Tag. Path properties also get it written here through the SVPathProperty
                    // reference.
                    property.StretchMode = (Stretch)cmbItem.ValueIndex;
                }
            }

        }

        void fontItem_ValueChanged(object sender, System.Drawing.Font value)
        {
            _previewWindow.Dispatcher.BeginInvoke(() =>
            {
            });
        }

        /// <summary>
        /// Handles a change on a file item. The edit is applied through SetFileItem with
        /// canRefreshProperties true when an element is selected. Unlike the other handlers, this
        /// one queues no undo entry and no OnDataChanged.
        /// </summary>
        void fileItem_ValueChanged(object sender, string value)
        {
            _previewWindow.Dispatcher.BeginInvoke(() =>
            {
                // A sender that is not a PropertyItemFile gives null here, and that null is what
                // SetFileItem receives.
                PropertyItemFile fileItem = sender as PropertyItemFile;
                if (_previewWindow.SelectedElement == null) return;
                SetFileItem(fileItem, true);
            });
        }
    }
}
