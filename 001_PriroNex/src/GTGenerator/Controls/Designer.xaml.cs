using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using PriroNex.BaseClass;
using MultiLang;
using SVPropertyGrid;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Windows.Media.Media3D;

namespace PriroNex.Controls
{
    /// <summary>
    /// Logica di interazione per Designer.xaml
    /// </summary>
    public partial class Designer : UserControl
    {
        private void RefreshProperies(bool repaint, bool handleUndo = true)
        {
            List<PropertyItemCategory> catItems = new List<PropertyItemCategory>();
            List<PropertyItemGeneric> localItems = new List<PropertyItemGeneric>();
            string controlName = string.Empty, displayName = string.Empty;

            string timePrecisionString = ml.ml_string(215, "Seconds|Tenth|Hundredth");
            List<string> timePrecisionList = new List<string> { ml.ml_string(216, "Seconds"), ml.ml_string(217, "Tenth"), ml.ml_string(218, "Hundredth") };
            string timeFormatString = "hh:mm:ss|HH:MM:SS|MM:SS|MM:S";
            List<string> timeFormatList = new List<string> { "hh:mm:ss", "HH:MM:SS", "MM:SS", "M:SS" };
            string listTypeString = ml.ml_string(224, "Ranking|Ranking Lap|Start List|Ranking for Lane|Ranking Lap for Lane|Start List for Lane|Excel/Text File");
            List<string> listTypeList = new List<string> { ml.ml_string(225, "Ranking"), ml.ml_string(226, "Ranking Lap"), ml.ml_string(227, "Start List"), ml.ml_string(320, "Ranking for Lane"), ml.ml_string(321, "Ranking Lap for Lane"), ml.ml_string(322, "Start List for Lane"), ml.ml_string(522, "Excel/Text File") };
            string listDisplayModeString = ml.ml_string(228, "Stack|StackFirstInFirstOut|Wrap|WrapFirstInFirstOut|Page|ScrollingLeft|OneScroll") + ml.ml_string(634, "|PageAutoSize");
            List<string> listDisplayModeList = new List<string> { ml.ml_string(229, "Stack"), ml.ml_string(230, "StackFirstInFirstOut"), ml.ml_string(231, "Wrap"), ml.ml_string(232, "WrapFirstInFirstOut"), ml.ml_string(233, "Page"), ml.ml_string(234, "ScrollingLeft"), ml.ml_string(235, "OneScroll"), ml.ml_string(635, "PageAutoSize") };
            string listTextAligmentString = ml.ml_string(236, "Left|Center|Right");
            List<string> listTextAligmentList = new List<string> { ml.ml_string(237, "Left"), ml.ml_string(616, "Center"), ml.ml_string(474, "Right") };
            string listForcedTextAligmentString = ml.ml_string(432, "Left|Center|Right|Auto");
            List<string> listForcedTextAligmentList = new List<string> { ml.ml_string(237, "Left"), ml.ml_string(616, "Center"), ml.ml_string(474, "Right"), ml.ml_string(433, "Auto") };
            string listControDockString = ml.ml_string(240, "Left|Top|Right|Bottom");
            List<string> listControDockList = new List<string> { ml.ml_string(237, "Left"), ml.ml_string(241, "Top"), ml.ml_string(474, "Right"), ml.ml_string(242, "Bottom") };
            string listLaneBackgroundString = ml.ml_string(383, "No Lanes|Lanes 8|Lanes 10");
            List<string> listLaneBackgroundList = new List<string> { ml.ml_string(384, "No Lanes"), ml.ml_string(385, "Lanes 8"), ml.ml_string(386, "Lanes 10") };
            string listInsertDirectionString = ml.ml_string(658, "Top - Bottom|Bottom - Top|Left - Right|Right - Left");
            List<string> listInsertDirectionList = new List<string> { ml.ml_string(449, "Top - Bottom"), ml.ml_string(659, "Bottom - Top"), ml.ml_string(660, "Left - Right"), ml.ml_string(661, "Right - Left") };
            string listMiSpeakerTypeString = ml.ml_string(613, "MiSpeaker Data Type|MiSpeaker Row/Column");
            List<string> listMiSpeakerTypeList = new List<string> { ml.ml_string(451, "MiSpeaker Data Type"), ml.ml_string(452, "MiSpeaker Row/Column") };

            string listMiSpeakerDataTypeString = ml.ml_string(458, "Rank|Time|Time/Gap|Split Intermediate|Lap Intermediate|Run Time|Total Time|Best Lap|Time correction|Number|Athelte Code|Name|Nation|Second Name|")
                + ml.ml_string(459, "Category|Club|Lane|Field1|Field2|Field3|Field4|Field5|Note|Gap|Average Speed|Average START-STOP Speed|Radio Speed|Average Speed First|Average START-STOP Speed First|")
                + ml.ml_string(460, "Km/Min|Penalty|Race Points|Average Ext. Penalty|Average Ext. Penalty without Min/Max|Judges1|Judges2|Judges3|Judges4|Judges5|Judges6|Judges7|Judges8|Judges9|Judges10|")
                + (Globals.Instance.FalconVersion ? ml.ml_string(592, "Gold Time|Silver Time|") : ml.ml_string(591, "Flag 1|Flag 2|"))
                + ml.ml_string(562, "Gap between|")
                + ml.ml_string(708, "Penalty Imposed|Penalty TMax");
            if (Globals.Instance.FalconVersion)
                listMiSpeakerDataTypeString += "|Falcon Ring|Falcon Category|Falcon Age Category|Falcon Owner|Falcon Trainer|Falcon Team|Falcon Pilot";
            List<string> listMiSpeakerDataTypeList = new List<string>(listMiSpeakerDataTypeString.Split('|'));
            string listMiSpeakerDataListTypeString = ml.ml_string(461, "Order|Bib|Athl.ID|Surname|Name|Nation|Discipline|Second Name|Sex|Date of birth|Group|Category|Points|Club|Club ID|Run|Lane|Reference time|Start Time|Start Date|Regional Committee|Bib|National Code|Chip1 Code|Chip2 Code|Chip3 Code|Chip4 Code|Generic Field 1|Generic Field 2|Generic Field 3|Generic Field 4|Generic Field 5|Heat|Exercise|Code Exercise|Coeff. Exercise|Phone|Mail|");
            if (Globals.Instance.FalconVersion)
                listMiSpeakerDataListTypeString += ml.ml_string(462, "Falcon MG Ring|Falcon Ring Number|Falcon Owner|Falcon Trainer|Falcon Category|Falcon Age Category|Falcon Owner Type|Falcon Team");
            else
                listMiSpeakerDataListTypeString += "Previous Run Time";
            List<string> listMiSpeakerDataListTypeList = new List<string>(listMiSpeakerDataListTypeString.Split('|'));
            string listScrollingDirectionString = ml.ml_string(650, "Right|Left");
            List<string> listScrollingDirectionList = new List<string> { ml.ml_string(474, "Right"), ml.ml_string(237, "Left") };
            string listStretchModeString = ml.ml_string(539, "None|Fill|Uniform|Uniform to fill");
            List<string> listStretchModeList = new List<string> { ml.ml_string(422, "None"), ml.ml_string(535, "Fill"), ml.ml_string(536, "Uniform"), ml.ml_string(537, "Uniform to fill") };
            string listResizeFontOnStringModeString = ml.ml_string(687, "Change Font|Stretch|Wrap");
            List<string> listResizeFontOnStringModeList = new List<string> { ml.ml_string(564, "Change Font"), ml.ml_string(565, "Stretch"), ml.ml_string(231, "Wrap") };

            int index = 1;
            SVUserControl fw = null;

            if (_previewWindow == null)
            {
                items.Clear();
                propertyGrid.SuspendLayout();
                propertyGrid.CurrentControl = fw;
                propertyGrid.ItemsClear(repaint, false);
                propertyGrid.Text = String.Empty;
                propertyGrid.RefreshControl(repaint, false);
                propertyGrid.ResumeLayout();
                propertyGrid.Refresh();
            }
            else
                _previewWindow.Dispatcher.BeginInvoke(new Action(delegate()
                {
                }));
        }
        private void svTextProperty_RefreshProperty(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(delegate()
            {
                if (propertyGrid.EditingControl == null || !propertyGrid.EditingControl.Focused || (propertyGrid.EditingControl.Tag == null))
                {
                    propertyGrid.HideInputControls();
                    RefreshProperies(true);
                }
            }));
        }
        private void boolItem_ValueChanged(object sender, bool value)
        {
            _previewWindow.Dispatcher.BeginInvoke(new Action(delegate()
            {
                PropertyItemBoolean boolItem = sender as PropertyItemBoolean;
                if (_previewWindow.SelectedElement == null) return;
                SetBoolItem(boolItem, true);

                App.UndoList.AddItemWithProperties(_previewWindow.SelectedElement, items);

                this.Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), System.Windows.Threading.DispatcherPriority.Normal, new object[] { EventArgs.Empty });
            }));
        }

        private void SetBoolItem(PropertyItemBoolean boolItem, bool canRefreshProperties)
        {
            Object Prop = _previewWindow.SelectedElement.GetProperty();
            Type t = Prop.GetType();

            SVProperty p = Prop as SVProperty;
            if ((string)boolItem.Tag == ml.ml_string(722, "Macro visibility")) p.MacroVisibility = boolItem.Value;
            else if ((string)boolItem.Tag == ml.ml_string(208, "Inverse out direction")) p.InverseOutTransitionDirection = boolItem.Value;
            else if ((string)boolItem.Tag == ml.ml_string(630, "Use real width with skew")) p.UseRealWidthWithSkew = boolItem.Value;
            else if ((string)boolItem.Tag == ml.ml_string(631, "Use real height with skew")) p.UseRealHeightWithSkew = boolItem.Value;
            else if ((string)boolItem.Tag == ml.ml_string(709, "Refresh on stop tick event")) p.RefreshOnTickStopEvent = boolItem.Value;
            else if (t == typeof(SVTimerProperty))
            {
                SVTimerProperty timerProp = Prop as SVTimerProperty;
                if ((string)boolItem.Tag == ml.ml_string(251, "Countdown")) timerProp.Countdown = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(315, "Max size")) timerProp.MaxSize = boolItem.Value;
            }
            else if (t == typeof(SVDataControlProperty))
            {
                SVDataControlProperty dCtrlProp = Prop as SVDataControlProperty;
                if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) dCtrlProp.LinkDataToVisibility = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(319, "Limit text")) dCtrlProp.ClipTransition = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(487, "Use nation flag")) dCtrlProp.UseNationFlag = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(488, "Resize font on string"))
                {
                    dCtrlProp.ResizeFontOnString = boolItem.Value;
                    if (canRefreshProperties)
                        this.Dispatcher.BeginInvoke(new Action(delegate()
                        {
                            RefreshProperies(true);
                        }));
                }
            }
            else if ((t == typeof(SVPanelProperty)) || (t == typeof(SVDBPanelProperty)) || (t == typeof(SVDataControlPanelProperty)))
            {
                SVPanelProperty panelProp = Prop as SVPanelProperty;
                if ((string)boolItem.Tag == ml.ml_string(194, "Limit transition")) panelProp.ClipTransition = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(524, "Animate items")) panelProp.AnimateChildren = boolItem.Value;
                if (t == typeof(SVDBPanelProperty))
                {
                    SVDBPanelProperty dbPanelProp = Prop as SVDBPanelProperty;
                    if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) dbPanelProp.LinkDataToVisibility = boolItem.Value;
                }
            }
            else if (t == typeof(SVPanel3DProperty))
            {
                SVPanel3DProperty panelProp = Prop as SVPanel3DProperty;
                if ((string)boolItem.Tag == ml.ml_string(194, "Limit transition")) panelProp.ClipTransition = boolItem.Value;
            }
            else if ((t == typeof(SVTextProperty)) || (t == typeof(SVDBTextProperty)))
            {
                SVTextProperty stringProp = Prop as SVTextProperty;
                if ((string)boolItem.Tag == ml.ml_string(265, "Continuous scrolling")) stringProp.ScrollingContinuous = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(390, "Limit scroll")) stringProp.ClipTransition = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(487, "Use nation flag")) (Prop as SVDBTextProperty).UseNationFlag = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) (Prop as SVDBTextProperty).LinkDataToVisibility = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(488, "Resize font on string"))
                {
                    stringProp.ResizeFontOnString = boolItem.Value;
                    if (canRefreshProperties)
                        this.Dispatcher.BeginInvoke(new Action(delegate()
                        {
                            RefreshProperies(true);
                        }));
                }
            }
            else if ((t == typeof(SVListProperty)) || (t == typeof(SVRequestListProperty)))
            {
                SVListProperty listProp = Prop as SVListProperty;
                if ((string)boolItem.Tag == ml.ml_string(265, "Continuous scrolling")) listProp.ScrollingContinuous = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(275, "First always visible")) listProp.FirstVisible = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(472, "Inverse hide rows")) listProp.InverseHideRows = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(194, "Limit transition")) listProp.ClipTransition = boolItem.Value;
            }
            else if (t == typeof(SVDBListProperty))
            {
                SVDBListProperty listProp = Prop as SVDBListProperty;
                if ((string)boolItem.Tag == ml.ml_string(265, "Continuous scrolling")) listProp.ScrollingContinuous = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(275, "First always visible")) listProp.FirstVisible = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(472, "Inverse hide rows")) listProp.InverseHideRows = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(194, "Limit transition")) listProp.ClipTransition = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) listProp.LinkDataToVisibility = boolItem.Value;
            }
            else if (t == typeof(SVDBRequestListProperty))
            {
                SVDBRequestListProperty requestListProp = Prop as SVDBRequestListProperty;
                if ((string)boolItem.Tag == ml.ml_string(265, "Continuous scrolling")) requestListProp.ScrollingContinuous = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(275, "First always visible")) requestListProp.FirstVisible = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(472, "Inverse hide rows")) requestListProp.InverseHideRows = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(194, "Limit transition")) requestListProp.ClipTransition = boolItem.Value;
                else if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) requestListProp.LinkDataToVisibility = boolItem.Value;
            }
            else if (t == typeof(SVCounterProperty))
            {
                SVCounterProperty cntProp = Prop as SVCounterProperty;
                if ((string)boolItem.Tag == ml.ml_string(315, "Max size")) cntProp.MaxSize = boolItem.Value;
            }
            else if (t == typeof(SVVideoProperty))
            {
                SVVideoProperty videoProp = Prop as SVVideoProperty;
                if ((string)boolItem.Tag == ml.ml_string(526, "Continuous")) videoProp.VideoContinuos = boolItem.Value;
            }
            else if (t == typeof(SVAudioProperty))
            {
                SVAudioProperty audioProp = Prop as SVAudioProperty;
                if ((string)boolItem.Tag == ml.ml_string(526, "Continuous")) audioProp.AudioContinuos = boolItem.Value;
            }
            else if (t == typeof(SVDBImageProperty))
            {
                SVDBImageProperty imageProp = Prop as SVDBImageProperty;
                if ((string)boolItem.Tag == ml.ml_string(259, "Link data exists")) imageProp.LinkDataToVisibility = boolItem.Value;
            }
            else if (t == typeof(SVPathProperty))
            {
                SVPathProperty pathProp = Prop as SVPathProperty;
                if ((string)boolItem.Tag == ml.ml_string(675, "Connect to running time")) pathProp.ConnectRunningTime = boolItem.Value;
            }
        }
        private void imgItem_ValueChanged(object sender, string fileName)
        {
            _previewWindow.Dispatcher.BeginInvoke(new Action(delegate()
            {
                PropertyItemImage imgItem = sender as PropertyItemImage;
                if (_previewWindow.SelectedElement == null) return;
                SetImgItem(imgItem, true);

                App.UndoList.AddItemWithProperties(_previewWindow.SelectedElement, items);

                this.Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), System.Windows.Threading.DispatcherPriority.Normal, new object[] { EventArgs.Empty });
            }));
        }

        private void SetImgItem(PropertyItemImage imgItem, bool canRefreshProperties)
        {
            Object Prop = _previewWindow.SelectedElement.GetProperty();
            Type t = Prop.GetType();

            SVProperty p = Prop as SVProperty;
            if ((string)imgItem.Tag == ml.ml_string(210, "Background image"))
            {
                if (p.BackgroundImage != String.Empty)
                {
                    Application.Current.Resources[p.BackgroundImage] = null;
                    p.BackgroundImage = String.Empty;
                }
                p.BackgroundImage = imgItem.FileName;
                if (canRefreshProperties)
                    this.Dispatcher.BeginInvoke(new Action(delegate()
                    {
                        RefreshProperies(true);
                    }));
            }
            else if ((string)imgItem.Tag == ml.ml_string(638, "Opacity mask"))
            {
                if (p.OpacityMask != String.Empty)
                {
                    Application.Current.Resources[p.OpacityMask] = null;
                    p.OpacityMask = String.Empty;
                }
                p.OpacityMask = imgItem.FileName;
                if (canRefreshProperties)
                    this.Dispatcher.BeginInvoke(new Action(delegate()
                    {
                        RefreshProperies(true);
                    }));
            }

            if ((t == typeof(SVListProperty)) || (t == typeof(SVDBListProperty)) || (t == typeof(SVRequestListProperty)) || (t == typeof(SVDBRequestListProperty)))
            {
                if ((string)imgItem.Tag == ml.ml_string(614, "Rows Image"))
                {
                    SVListBaseProperty lbProp = Prop as SVListBaseProperty;
                    if (lbProp.BackgroundListImage != String.Empty)
                    {
                        Application.Current.Resources[lbProp.BackgroundListImage] = null;
                        lbProp.BackgroundListImage = String.Empty;
                    }
                    lbProp.BackgroundListImage = imgItem.FileName;
                }
            }
            if (t == typeof(SVTimerProperty))
            {
            }
            else if (t == typeof(SVDataControlProperty))
            {
                SVDataControlProperty dCtrlProp = Prop as SVDataControlProperty;
                if ((string)imgItem.Tag == ml.ml_string(363, "Background image best time"))
                {
                    if (dCtrlProp.BackgroundBestImage != String.Empty)
                    {
                        Application.Current.Resources[dCtrlProp.BackgroundBestImage] = null;
                        dCtrlProp.BackgroundBestImage = String.Empty;
                    }
                    dCtrlProp.BackgroundBestImage = imgItem.FileName;
                }
            }
            else if (t == typeof(SVDataControlPanelProperty))
            {
                SVDataControlPanelProperty dCtrlPanelProp = Prop as SVDataControlPanelProperty;
                if ((string)imgItem.Tag == ml.ml_string(363, "Background image best time"))
                {
                    if (dCtrlPanelProp.BackgroundBestImage != String.Empty)
                    {
                        Application.Current.Resources[dCtrlPanelProp.BackgroundBestImage] = null;
                        dCtrlPanelProp.BackgroundBestImage = String.Empty;
                    }
                    dCtrlPanelProp.BackgroundBestImage = imgItem.FileName;
                }
            }
            else if ((t == typeof(SVPanelProperty)) || (t == typeof(SVPanel3DProperty)))
            {
            }
            else if ((t == typeof(SVTextProperty)) || (t == typeof(SVDBTextProperty)) || (t == typeof(SVRequestListProperty)))
            {
            }
            else if (t == typeof(SVCounterProperty))
            {
            }
            else if (t == typeof(SVImageProperty))
            {
                SVImageProperty imageProp = Prop as SVImageProperty;
                if (((string)imgItem.Tag == ml.ml_string(209, "Image")) || (((string)imgItem.Tag != ml.ml_string(638, "Opacity mask")) && imgItem.Changed))
                    imageProp.FileName = imgItem.FileName;
            } 
        }

        private void colItem_ValueChanged(object sender, System.Drawing.Color value)
        {
            _previewWindow.Dispatcher.BeginInvoke(new Action(delegate()
            {
                PropertyItemColor colorItem = sender as PropertyItemColor;
                if (_previewWindow.SelectedElement == null) return;
                SetColItem(colorItem, true);

                App.UndoList.AddItemWithProperties(_previewWindow.SelectedElement, items);

                this.Dispatcher.BeginInvoke(new EventRaiser(OnDataChanged), System.Windows.Threading.DispatcherPriority.Normal, new object[] { EventArgs.Empty });
            }));
        }

        private void SetColItem(PropertyItemColor colorItem, bool canRefreshProperties)
        {
            Object Prop = _previewWindow.SelectedElement.GetProperty();
            Type t = Prop.GetType();

            SVProperty p = Prop as SVProperty;
            if ((string)colorItem.Tag == ml.ml_string(211, "Background color")) p.BackgroundColor = colorItem.Value;
            if (t == typeof(SVTimerProperty))
            {
                SVTimerProperty timerProp = Prop as SVTimerProperty;
                if ((string)colorItem.Tag == ml.ml_string(193, "Color")) timerProp.ForeColor = colorItem.Value;
            }
            else if (t == typeof(SVDataControlProperty))
            {
                SVDataControlProperty dCtrlProp = Prop as SVDataControlProperty;
                if ((string)colorItem.Tag == ml.ml_string(193, "Color")) dCtrlProp.ForeColor = colorItem.Value;
                else if ((string)colorItem.Tag == ml.ml_string(364, "Background color best time")) dCtrlProp.BackgroundBestColor = colorItem.Value;
            }
            else if (t == typeof(SVDataControlPanelProperty))
            {
                SVDataControlPanelProperty dCtrlPanelProp = Prop as SVDataControlPanelProperty;
                if ((string)colorItem.Tag == ml.ml_string(193, "Color")) dCtrlPanelProp.ForeColor = colorItem.Value;
                else if ((string)colorItem.Tag == ml.ml_string(364, "Background color best time")) dCtrlPanelProp.BackgroundBestColor = colorItem.Value;
            }
            else if ((t == typeof(SVPanelProperty)) || (t == typeof(SVPanel3DProperty)))
            {
            }
            else if ((t == typeof(SVTextProperty)) || (t == typeof(SVDBTextProperty)))
            {
                SVTextProperty stringProp = Prop as SVTextProperty;
                if ((string)colorItem.Tag == ml.ml_string(193, "Color")) stringProp.ForeColor = colorItem.Value;
            }
            else if (t == typeof(SVRequestListProperty))
            {
            }
            else if (t == typeof(SVCounterProperty))
            {
                SVCounterProperty rectProp = Prop as SVCounterProperty;
                if ((string)colorItem.Tag == ml.ml_string(193, "Color")) rectProp.ForeColor = colorItem.Value;
            }
        }
    }
}
