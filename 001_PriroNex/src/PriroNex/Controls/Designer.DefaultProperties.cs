/*
 * Builds the rows a property grid shows for one designer element: category headers go into
 * catItems and editable rows into items, each row filled with the element's current value, given a
 * display label, a Tag and a CategoryKey, and wired to a value-changed handler of the Designer.
 * Rows are tied to categories only by matching "NN - localized name" strings, so a header and its
 * rows must be built from the same text. Several rows appear only when other current values call
 * for them, such as a non-zero skew, a chosen transition or a loaded image. Lottie child layers
 * and Lottie elements return early with a reduced set of rows.
 */
using PriroNex.BaseClass;
using MultiLang;
using SVPropertyGrid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;

namespace PriroNex.Controls
{
	public partial class Designer : UserControl, IComponentConnector
	{
		/// <summary>
		/// Appends to both lists and does not clear them, so the caller supplies the lists to fill.
		/// The rows are added in the order they are built.
		/// </summary>
		private void SetDefaultProperties(SVProperty property, ref int index, List<PropertyItemCategory> catItems, List<PropertyItemGeneric> items)
		{
			// Stretch options are shown as one pipe-separated string, while stretchModeList maps
			// an enum value to its label by position. The two must stay in the same order: a
			// StretchMode of 2 gives stretchModeList[2], "Uniform". A value outside 0–3 would
			// throw ArgumentOutOfRangeException when a stretch row is built.
			string stretchModeItems = ml.ml_string(539, "None|Fill|Uniform|Uniform to fill");
			List<string> stretchModeList = new List<string>
			{
				ml.ml_string(422, "None"),
				ml.ml_string(535, "Fill"),
				ml.ml_string(536, "Uniform"),
				ml.ml_string(537, "Uniform to fill")
			};
			// Every element gets the Main category and the Name row, including Lottie children,
			// which return right after this section.
			catItems.Add(new PropertyItemCategory("01 - " + ml.ml_string(362, "Main")));
			// The Name row edits property.Title, and its changes go to strItem_ValueChanged like
			// the other plain string and file rows.
			PropertyItemString propertyItemString = new PropertyItemString(ml.ml_string(175, "Name"), property.Title);
			propertyItemString.Tag = ml.ml_string(175, "Name");
			propertyItemString.ValueChanged += new PropertyItemString.ValueChangedHandle(strItem_ValueChanged);
			propertyItemString.CategoryKey = "01 - " + ml.ml_string(362, "Main");
			items.Add(propertyItemString);
			// A layer inside a Lottie animation gets only Name and its layer choice. Returning
			// here means no Layout, Transition or Background category is added for it.
			if (property.IsLottieChild())
			{
				// The parent's property is cast with "as", so the layer list is read from the
				// parent Lottie element rather than from this child.
				SVLottieProperty svlottieProperty = property.GetSVLottieParent().GetProperty() as SVLottieProperty;
				string[] layerNames = svlottieProperty.GetLottieLayersName().ToArray();
				// Layer names are joined with "|" to match the option format the drop-down takes
				// elsewhere: layers "a" and "b" become "a|b". The label and Tag here are fixed,
				// not localized.
				PropertyItemDropDownList propertyItemDropDownList = new PropertyItemDropDownList("Lottie Layer", property.LottieLayer, string.Join("|", layerNames));
				propertyItemDropDownList.Tag = "LottieLayer";
				propertyItemDropDownList.ValueChanged += new PropertyItemDropDownList.ValueChangedHandle(cmbItem_ValueChanged);
				propertyItemDropDownList.CategoryKey = "01 - " + ml.ml_string(362, "Main");
				items.Add(propertyItemDropDownList);
				return;
			}
			// Durations are stored as TimeSpan but edited as whole milliseconds: 1.5 s shows as
			// 1500. The Tag uses a different localized string (196) from the label (195).
			PropertyItemDouble propertyItemDouble = new PropertyItemDouble(ml.ml_string(195, "Visualization duration[ms]"), Math.Round(property.VisibilityDuration.TotalMilliseconds));
			propertyItemDouble.Tag = ml.ml_string(196, "Visualization duration");
			propertyItemDouble.ValueChanged += new PropertyItemDouble.ValueChangedHandle(doubleItem_ValueChanged);
			propertyItemDouble.CategoryKey = "01 - " + ml.ml_string(362, "Main");
			items.Add(propertyItemDouble);
			PropertyItemBoolean propertyItemBoolean = new PropertyItemBoolean(ml.ml_string(722, "Macro visibility"), property.MacroVisibility);
			propertyItemBoolean.ValueChanged += new PropertyItemBoolean.ValueChangedHandle(boolItem_ValueChanged);
			propertyItemBoolean.Tag = ml.ml_string(722, "Macro visibility");
			propertyItemBoolean.CategoryKey = "01 - " + ml.ml_string(362, "Main");
			items.Add(propertyItemBoolean);
			// Layout rows follow: position, Z order, size and skew.
			catItems.Add(new PropertyItemCategory("04 - " + ml.ml_string(419, "Layout")));
			// Position and size are rounded for display with Math.Round's default to-even rule, so
			// 12.6 shows as 13 and 12.5 shows as 12.
			PropertyItemDouble propertyItemDouble2 = new PropertyItemDouble(ml.ml_string(163, "X Position"), Math.Round(property.Left));
			propertyItemDouble2.Tag = ml.ml_string(163, "X Position");
			propertyItemDouble2.ValueChanged += new PropertyItemDouble.ValueChangedHandle(doubleItem_ValueChanged);
			propertyItemDouble2.CategoryKey = "04 - " + ml.ml_string(419, "Layout");
			items.Add(propertyItemDouble2);
			propertyItemDouble2 = new PropertyItemDouble(ml.ml_string(188, "Y position"), Math.Round(property.Top));
			propertyItemDouble2.Tag = ml.ml_string(188, "Y position");
			propertyItemDouble2.ValueChanged += new PropertyItemDouble.ValueChangedHandle(doubleItem_ValueChanged);
			propertyItemDouble2.CategoryKey = "04 - " + ml.ml_string(419, "Layout");
			items.Add(propertyItemDouble2);
			// Z order is an integer, so it uses the Int32 row and intItem_ValueChanged instead of
			// the double handler.
			PropertyItemInt32 propertyItemInt = new PropertyItemInt32(ml.ml_string(189, "Z Position"), property.ZIndex);
			propertyItemInt.Tag = ml.ml_string(189, "Z Position");
			propertyItemInt.ValueChanged += new PropertyItemInt32.ValueChangedHandle(intItem_ValueChanged);
			propertyItemInt.CategoryKey = "04 - " + ml.ml_string(419, "Layout");
			items.Add(propertyItemInt);
			propertyItemDouble2 = new PropertyItemDouble(ml.ml_string(190, "Width"), Math.Round(property.Width));
			propertyItemDouble2.Tag = ml.ml_string(190, "Width");
			propertyItemDouble2.ValueChanged += new PropertyItemDouble.ValueChangedHandle(doubleItem_ValueChanged);
			propertyItemDouble2.CategoryKey = "04 - " + ml.ml_string(419, "Layout");
			items.Add(propertyItemDouble2);
			propertyItemDouble2 = new PropertyItemDouble(ml.ml_string(191, "Height"), Math.Round(property.Height));
			propertyItemDouble2.Tag = ml.ml_string(191, "Height");
			propertyItemDouble2.ValueChanged += new PropertyItemDouble.ValueChangedHandle(doubleItem_ValueChanged);
			propertyItemDouble2.CategoryKey = "04 - " + ml.ml_string(419, "Layout");
			items.Add(propertyItemDouble2);
			// Skew angles are shown unrounded, unlike position and size.
			propertyItemDouble2 = new PropertyItemDouble(ml.ml_string(313, "X Skew"), property.SkewTransformAngleX);
			propertyItemDouble2.Tag = ml.ml_string(313, "X Skew");
			propertyItemDouble2.ValueChanged += new PropertyItemDouble.ValueChangedHandle(doubleItem_ValueChanged);
			propertyItemDouble2.CategoryKey = "04 - " + ml.ml_string(419, "Layout");
			items.Add(propertyItemDouble2);
			// The real-width option is offered only while an X skew is set. The exact comparison
			// means any non-zero angle, however small, shows it, while both 0.0 and -0.0 hide it.
			if (property.SkewTransformAngleX != 0.0)
			{
				propertyItemBoolean = new PropertyItemBoolean(ml.ml_string(630, "Use real width with skew"), property.UseRealWidthWithSkew);
				propertyItemBoolean.ValueChanged += new PropertyItemBoolean.ValueChangedHandle(boolItem_ValueChanged);
				propertyItemBoolean.Tag = ml.ml_string(630, "Use real width with skew");
				propertyItemBoolean.CategoryKey = "04 - " + ml.ml_string(419, "Layout");
				items.Add(propertyItemBoolean);
			}
			// Y skew mirrors the X skew block, with its own real-height option shown only for a
			// non-zero angle.
			propertyItemDouble2 = new PropertyItemDouble(ml.ml_string(314, "Y Skew"), property.SkewTransformAngleY);
			propertyItemDouble2.Tag = ml.ml_string(314, "Y Skew");
			propertyItemDouble2.ValueChanged += new PropertyItemDouble.ValueChangedHandle(doubleItem_ValueChanged);
			propertyItemDouble2.CategoryKey = "04 - " + ml.ml_string(419, "Layout");
			items.Add(propertyItemDouble2);
			if (property.SkewTransformAngleY != 0.0)
			{
				propertyItemBoolean = new PropertyItemBoolean(ml.ml_string(631, "Use real height with skew"), property.UseRealHeightWithSkew);
				propertyItemBoolean.ValueChanged += new PropertyItemBoolean.ValueChangedHandle(boolItem_ValueChanged);
				propertyItemBoolean.Tag = ml.ml_string(631, "Use real height with skew");
				propertyItemBoolean.CategoryKey = "04 - " + ml.ml_string(419, "Layout");
				items.Add(propertyItemBoolean);
			}
			// The Transition category header is always added, even when only the transition choice
			// itself is listed under it.
			catItems.Add(new PropertyItemCategory("11 - " + ml.ml_string(420, "Transition")));
			// The current transition name must be one of the names in App.TransitionNameList for
			// the drop-down to show it as a listed option.
			PropertyItemDropDownList propertyItemDropDownList2 = new PropertyItemDropDownList(ml.ml_string(197, "Transition"), property.TransitionName, App.TransitionNameList);
			propertyItemDropDownList2.Tag = ml.ml_string(197, "Transition");
			propertyItemDropDownList2.ValueChanged += new PropertyItemDropDownList.ValueChangedHandle(cmbItem_ValueChanged);
			propertyItemDropDownList2.CategoryKey = "11 - " + ml.ml_string(420, "Transition");
			items.Add(propertyItemDropDownList2);
			// A TransitionIndex of 0 skips all timing, direction, rotation and out-transition
			// rows, leaving only the transition choice.
			if (property.TransitionIndex != 0)
			{
				// A custom in-transition adds a file row for its definition before the timing
				// rows.
				if (property.TransitionIndex == (int)SVTranslationStoryboardIndex.CustomIndex)
				{
					PropertyItemFile propertyItemFile = new PropertyItemFile(ml.ml_string(640, "Custom Transition In"), property.CustomTransitionIn);
					propertyItemFile.Tag = ml.ml_string(640, "Custom Transition In");
					propertyItemFile.ValueChanged += new PropertyItemString.ValueChangedHandle(strItem_ValueChanged);
					propertyItemFile.CategoryKey = "11 - " + ml.ml_string(420, "Transition");
					items.Add(propertyItemFile);
				}
				// Each of the four timing rows converts a TimeSpan to rounded milliseconds. Each
				// label and Tag use separate localized ids (198/199, 200/201, 202/203, 204/205).
				propertyItemDouble2 = new PropertyItemDouble(ml.ml_string(198, "Time to show[ms]"), Math.Round(property.TimeToShow.TotalMilliseconds));
				propertyItemDouble2.Tag = ml.ml_string(199, "Time to show");
				propertyItemDouble2.ValueChanged += new PropertyItemDouble.ValueChangedHandle(doubleItem_ValueChanged);
				propertyItemDouble2.CategoryKey = "11 - " + ml.ml_string(420, "Transition");
				items.Add(propertyItemDouble2);
				propertyItemDouble2 = new PropertyItemDouble(ml.ml_string(200, "Time to hide[ms]"), Math.Round(property.TimeToHide.TotalMilliseconds));
				propertyItemDouble2.Tag = ml.ml_string(201, "Time to hide");
				propertyItemDouble2.ValueChanged += new PropertyItemDouble.ValueChangedHandle(doubleItem_ValueChanged);
				propertyItemDouble2.CategoryKey = "11 - " + ml.ml_string(420, "Transition");
				items.Add(propertyItemDouble2);
				propertyItemDouble2 = new PropertyItemDouble(ml.ml_string(202, "Show duration[ms]"), Math.Round(property.ShowTransitionDuration.TotalMilliseconds));
				propertyItemDouble2.Tag = ml.ml_string(203, "Show duration");
				propertyItemDouble2.ValueChanged += new PropertyItemDouble.ValueChangedHandle(doubleItem_ValueChanged);
				propertyItemDouble2.CategoryKey = "11 - " + ml.ml_string(420, "Transition");
				items.Add(propertyItemDouble2);
				propertyItemDouble2 = new PropertyItemDouble(ml.ml_string(204, "Hide duration[ms]"), Math.Round(property.HideTransitionDuration.TotalMilliseconds));
				// This Tag's default text keeps the "[ms]" suffix, unlike the Tags of the three
				// timing rows above.
				propertyItemDouble2.Tag = ml.ml_string(205, "Hide duration[ms]");
				propertyItemDouble2.ValueChanged += new PropertyItemDouble.ValueChangedHandle(doubleItem_ValueChanged);
				propertyItemDouble2.CategoryKey = "11 - " + ml.ml_string(420, "Transition");
				items.Add(propertyItemDouble2);
				// A direction row appears only for transitions that report having a direction.
				if (property.TransitionHasDirection)
				{
					// Grow offers eight directions including the diagonals, while every other
					// transition with a direction offers the four straight ones. The current value
					// is turned into its display string by GetTransitionDirectionString.
					propertyItemDropDownList2 = new PropertyItemDropDownList(ml.ml_string(206, "Transition direction"), SVUserControl.GetTransitionDirectionString(property.TransitionDirection), (property.TransitionIndex == (int)SVTranslationStoryboardIndex.GrowIndex) ? ml.ml_string(588, "Top|Down|Left|Right|TopLeft|TopRight|DownLeft|DownRight") : ml.ml_string(589, "Top|Down|Left|Right"));
					propertyItemDropDownList2.Tag = ml.ml_string(206, "Transition direction");
					propertyItemDropDownList2.ValueChanged += new PropertyItemDropDownList.ValueChangedHandle(cmbItem_ValueChanged);
					propertyItemDropDownList2.CategoryKey = "11 - " + ml.ml_string(420, "Transition");
					items.Add(propertyItemDropDownList2);
				}
				if (property.TransitionHasRotationDegree)
				{
					// The rotation degree is shown unrounded and only for transitions that report
					// having a rotation.
					propertyItemDouble2 = new PropertyItemDouble(ml.ml_string(590, "Rotation degree"), property.RotationDegree);
					propertyItemDouble2.Tag = ml.ml_string(590, "Rotation degree");
					propertyItemDouble2.ValueChanged += new PropertyItemDouble.ValueChangedHandle(doubleItem_ValueChanged);
					propertyItemDouble2.CategoryKey = "11 - " + ml.ml_string(420, "Transition");
					items.Add(propertyItemDouble2);
				}
				// The out-transition choice uses its own list, App.TransitionNameOutList, and is
				// shown whenever an in-transition is set.
				propertyItemDropDownList2 = new PropertyItemDropDownList(ml.ml_string(626, "Out Transition"), property.TransitionNameOut, App.TransitionNameOutList);
				propertyItemDropDownList2.Tag = ml.ml_string(626, "Out Transition");
				propertyItemDropDownList2.ValueChanged += new PropertyItemDropDownList.ValueChangedHandle(cmbItem_ValueChanged);
				propertyItemDropDownList2.CategoryKey = "11 - " + ml.ml_string(420, "Transition");
				items.Add(propertyItemDropDownList2);
				// The custom out-file row appears when the out transition is custom, or when the
				// out index is 0 and the in transition is custom. For example, in = Custom and out
				// = 0 still shows it.
				if (property.TransitionIndexOut == (int)SVTranslationStoryboardIndex.CustomIndex || (property.TransitionIndexOut == 0 && property.TransitionIndex == (int)SVTranslationStoryboardIndex.CustomIndex))
				{
					PropertyItemFile propertyItemFile2 = new PropertyItemFile(ml.ml_string(641, "Custom Transition Out"), property.CustomTransitionOut);
					propertyItemFile2.Tag = ml.ml_string(641, "Custom Transition Out");
					propertyItemFile2.ValueChanged += new PropertyItemString.ValueChangedHandle(strItem_ValueChanged);
					propertyItemFile2.CategoryKey = "11 - " + ml.ml_string(420, "Transition");
					items.Add(propertyItemFile2);
				}
				// The out-transition name is compared with the localized "Same like In" text, so
				// the check depends on the string that the current language returns for id 629.
				if (property.TransitionOutHasDirection && property.TransitionNameOut != ml.ml_string(629, "Same like In"))
				{
					// The eight-direction list is chosen here by the out transition's own index,
					// not by the in transition's index.
					propertyItemDropDownList2 = new PropertyItemDropDownList(ml.ml_string(625, "Out Transition direction"), SVUserControl.GetTransitionDirectionString(property.TransitionDirectionOut), (property.TransitionIndexOut == (int)SVTranslationStoryboardIndex.GrowIndex) ? ml.ml_string(588, "Top|Down|Left|Right|TopLeft|TopRight|DownLeft|DownRight") : ml.ml_string(589, "Top|Down|Left|Right"));
					propertyItemDropDownList2.Tag = ml.ml_string(625, "Out Transition direction");
					propertyItemDropDownList2.ValueChanged += new PropertyItemDropDownList.ValueChangedHandle(cmbItem_ValueChanged);
					propertyItemDropDownList2.CategoryKey = "11 - " + ml.ml_string(420, "Transition");
					items.Add(propertyItemDropDownList2);
				}
			}
			// A Lottie element gets its animation file and frame timing, then returns, so it gets
			// no Background or Background Animation rows.
			if (property is SVLottieProperty)
			{
				catItems.Add(new PropertyItemCategory("13 - " + ml.ml_string(643, "Lottie Animation")));
				PropertyItemFile propertyItemFile3 = new PropertyItemFile(ml.ml_string(642, "Lottie file"), property.LottieFileSourceString);
				propertyItemFile3.Tag = ml.ml_string(642, "Lottie file");
				propertyItemFile3.ShowExpandButton = true;
				// Lottie files go to fileItem_ValueChanged, not to strItem_ValueChanged like the
				// other file rows.
				propertyItemFile3.ValueChanged += new PropertyItemString.ValueChangedHandle(fileItem_ValueChanged);
				propertyItemFile3.CategoryKey = "13 - " + ml.ml_string(643, "Lottie Animation");
				items.Add(propertyItemFile3);
				// "[ms]" is appended after localization, so only the label carries the unit while
				// the Tag stays the bare localized text.
				PropertyItemInt32 propertyItemInt2 = new PropertyItemInt32(ml.ml_string(620, "Time Lapse") + "[ms]", property.SpriteTimeLapse);
				propertyItemInt2.Tag = ml.ml_string(620, "Time Lapse");
				propertyItemInt2.ValueChanged += new PropertyItemInt32.ValueChangedHandle(intItem_ValueChanged);
				propertyItemInt2.CategoryKey = "13 - " + ml.ml_string(643, "Lottie Animation");
				items.Add(propertyItemInt2);
				return;
			}
			catItems.Add(new PropertyItemCategory("12 - " + ml.ml_string(421, "Background")));
			// This check tests the Designer's _property field, not the property parameter, so the
			// image row is skipped based on that field even though all values come from the
			// parameter.
			if (!(this._property is SVImageProperty))
			{
				// Background image rows use imgItem_ValueChanged and an expand button, and pass
				// null as the second constructor argument.
				PropertyItemImage propertyItemImage = new PropertyItemImage(ml.ml_string(209, "Image"), null, property.BackgroundImage);
				propertyItemImage.Tag = ml.ml_string(210, "Background image");
				propertyItemImage.ShowExpandButton = true;
				propertyItemImage.ValueChanged += new PropertyItemImage.ValueChangedHandle(imgItem_ValueChanged);
				propertyItemImage.CategoryKey = "12 - " + ml.ml_string(421, "Background");
				items.Add(propertyItemImage);
				// Stretch mode is offered only once an image is set. The check is against
				// string.Empty, so a null BackgroundImage would also show the row.
				if (property.BackgroundImage != string.Empty)
				{
					PropertyItemDropDownList propertyItemDropDownList3 = new PropertyItemDropDownList(ml.ml_string(538, "Stretch Mode"), stretchModeList[(int)property.StretchMode], stretchModeItems);
					propertyItemDropDownList3.Tag = ml.ml_string(538, "Stretch Mode");
					propertyItemDropDownList3.ValueChanged += new PropertyItemDropDownList.ValueChangedHandle(cmbItem_ValueChanged);
					propertyItemDropDownList3.CategoryKey = "12 - " + ml.ml_string(421, "Background");
					items.Add(propertyItemDropDownList3);
				}
			}
			// The opacity mask row is added for every non-Lottie element, including image elements
			// that skip the background image row.
			PropertyItemImage propertyItemImage2 = new PropertyItemImage(ml.ml_string(638, "Opacity mask"), null, property.OpacityMask);
			propertyItemImage2.Tag = ml.ml_string(638, "Opacity mask");
			propertyItemImage2.ShowExpandButton = true;
			propertyItemImage2.ValueChanged += new PropertyItemImage.ValueChangedHandle(imgItem_ValueChanged);
			propertyItemImage2.CategoryKey = "12 - " + ml.ml_string(421, "Background");
			items.Add(propertyItemImage2);
			if (property.OpacityMask != string.Empty)
			{
				// This row reuses the same option string and position mapping as the background
				// stretch row, indexed by OpacityMaskStretchMode.
				PropertyItemDropDownList propertyItemDropDownList4 = new PropertyItemDropDownList(ml.ml_string(644, "Opacity mask Stretch Mode"), stretchModeList[(int)property.OpacityMaskStretchMode], stretchModeItems);
				propertyItemDropDownList4.Tag = ml.ml_string(644, "Opacity mask Stretch Mode");
				propertyItemDropDownList4.ValueChanged += new PropertyItemDropDownList.ValueChangedHandle(cmbItem_ValueChanged);
				propertyItemDropDownList4.CategoryKey = "12 - " + ml.ml_string(421, "Background");
				items.Add(propertyItemDropDownList4);
			}
			PropertyItemColor propertyItemColor = new PropertyItemColor(ml.ml_string(193, "Color"), property.BackgroundColor);
			propertyItemColor.Tag = ml.ml_string(211, "Background color");
			propertyItemColor.ValueChanged += new PropertyItemColor.ValueChangedHandle(colItem_ValueChanged);
			propertyItemColor.CategoryKey = "12 - " + ml.ml_string(421, "Background");
			items.Add(propertyItemColor);
			// The XAML template path is a file row but is handled as a plain string change by
			// strItem_ValueChanged.
			PropertyItemFile propertyItemFile4 = new PropertyItemFile(ml.ml_string(212, "Template"), property.BackgroundFileXamlTemplate);
			propertyItemFile4.Tag = ml.ml_string(213, "Background template");
			propertyItemFile4.ValueChanged += new PropertyItemString.ValueChangedHandle(strItem_ValueChanged);
			propertyItemFile4.CategoryKey = "12 - " + ml.ml_string(421, "Background");
			items.Add(propertyItemFile4);
			// Background Animation rows hold three frame directories, for entrance, visualization
			// and exit, plus a frame interval, each directory handled by dirItem_ValueChanged.
			catItems.Add(new PropertyItemCategory("13 - " + ml.ml_string(502, "Background Animation")));
			PropertyItemDirectory propertyItemDirectory = new PropertyItemDirectory(ml.ml_string(495, "Directory for Entrance Animation"), property.InDirSourceString);
			propertyItemDirectory.Tag = ml.ml_string(495, "Directory for Entrance Animation");
			propertyItemDirectory.ShowExpandButton = true;
			propertyItemDirectory.ValueChanged += new PropertyItemString.ValueChangedHandle(dirItem_ValueChanged);
			propertyItemDirectory.CategoryKey = "13 - " + ml.ml_string(502, "Background Animation");
			items.Add(propertyItemDirectory);
			propertyItemDirectory = new PropertyItemDirectory(ml.ml_string(496, "Directory for Visualization Animation"), property.ActiveDirSourceString);
			propertyItemDirectory.Tag = ml.ml_string(496, "Directory for Visualization Animation");
			propertyItemDirectory.ShowExpandButton = true;
			propertyItemDirectory.ValueChanged += new PropertyItemString.ValueChangedHandle(dirItem_ValueChanged);
			propertyItemDirectory.CategoryKey = "13 - " + ml.ml_string(502, "Background Animation");
			items.Add(propertyItemDirectory);
			propertyItemDirectory = new PropertyItemDirectory(ml.ml_string(497, "Directory for Exit Animation"), property.OutDirSourceString);
			propertyItemDirectory.Tag = ml.ml_string(497, "Directory for Exit Animation");
			propertyItemDirectory.ShowExpandButton = true;
			propertyItemDirectory.ValueChanged += new PropertyItemString.ValueChangedHandle(dirItem_ValueChanged);
			propertyItemDirectory.CategoryKey = "13 - " + ml.ml_string(502, "Background Animation");
			items.Add(propertyItemDirectory);
			// The frame interval row edits the same SpriteTimeLapse value and uses the same Tag as
			// the Lottie branch. Only its category differs, and only one of the two branches runs
			// for a given element.
			PropertyItemInt32 propertyItemInt3 = new PropertyItemInt32(ml.ml_string(620, "Time Lapse") + "[ms]", property.SpriteTimeLapse);
			propertyItemInt3.Tag = ml.ml_string(620, "Time Lapse");
			propertyItemInt3.ValueChanged += new PropertyItemInt32.ValueChangedHandle(intItem_ValueChanged);
			propertyItemInt3.CategoryKey = "13 - " + ml.ml_string(502, "Background Animation");
			items.Add(propertyItemInt3);
		}
	}
}
