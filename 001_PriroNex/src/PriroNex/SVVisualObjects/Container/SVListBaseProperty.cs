/*
 * Exposes the list settings of an SVListBase as properties for a designer property grid. Each
 * property reads and writes the matching member of the wrapped control, so any validation or side
 * effect happens there and none is added here. The attributes place every entry under the ListBase
 * category, fix its order value and give the grid a display name, a description and, for two
 * entries, a custom editor. The constructor sets the wrapped control once, and Dispose drops it.
 */
using PriroNex.BaseClass;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using static PriroNex.BaseClass.Enumeratori;

namespace PriroNex
{
	/// <summary>
	/// The same control instance is handed to the SVScrollingControlProperty base, so the inherited
	/// scrolling settings and the list settings below edit one object.
	/// </summary>
	public class SVListBaseProperty : SVScrollingControlProperty
	{
		/// <summary>
		/// Wrapped list control. Every property below dereferences it, so it is non-null only from
		/// construction until Dispose.
		/// </summary>
		SVListBase _SVListBase;
		public SVListBaseProperty(SVListBase SVListBase) : base(SVListBase) =>
			_SVListBase = SVListBase;

		public override void Dispose()
		{
			// The reference is cleared before the base cleanup runs. Any read or write of a
			// property after this throws NullReferenceException, because every accessor goes
			// through this field.
			_SVListBase = null;
			base.Dispose();
		}

		//SVListBase section

		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(1030)]
		[Description("Gets and sets the data source of the list or its path.")]
		[DisplayName("FileXamlTemplate")]
		public string FileXamlTemplate
		{
			// Its order value 1030 lies outside the 650–830 range used by every other entry here,
			// so it does not sit among them in order.
			get => _SVListBase.FileXamlTemplate;
			set => _SVListBase.FileXamlTemplate = value;
		}

		/// <summary>
		/// The template paths for the first and alternate items are stored on the control as plain
		/// strings. This wrapper passes them through unchanged, including null or empty values.
		/// </summary>
		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(650)]
		[Description("Gets and sets the first item data source of the list or its path.")]
		[DisplayName("FileXamlTemplateFirst")]
		public string FileXamlTemplateFirst
		{
			get => _SVListBase.FileXamlTemplateFirst;
			set => _SVListBase.FileXamlTemplateFirst = value;
		}

		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(660)]
		[Description("Gets and sets the alternate item data source of the list or its path.")]
		[DisplayName("FileXamlTemplateAlternate")]
		public string FileXamlTemplateAlternate
		{
			get => _SVListBase.FileXamlTemplateAlternate;
			set => _SVListBase.FileXamlTemplateAlternate = value;
		}

		/// <summary>
		/// The enum value is forwarded as is. Per its description, the Page mode relies on the
		/// SwitchListPage command, and PageRate below describes behaviour in that mode.
		/// </summary>
		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(670)]
		[Description(@"Gets and sets the display mode of the list. 
* Fixed: stable. 
* Dynamic Start: grows from top or left to bottom or right. 
* Dynamic End: grows from bottom or right to top or left. 
* Page: it makes use of SwitchListPage command.")]
		[DisplayName("ListDisplayMode")]
		public ListDisplayModeEnum ListDisplayMode
		{
			get => _SVListBase.ListDisplayMode;
			set => _SVListBase.ListDisplayMode = value;
		}

		/// <summary>
		/// The list type is forwarded without checks. Whatever reaction a change of type needs
		/// happens inside the control's own setter.
		/// </summary>
		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(680)]
		[Description(@"Gets and sets the list type.  
* Fixed: stable. 
* Image: displays an image. 
* History: you can insert, delete and move items on the list and save them. 
* CsvLiveHistory: you can insert, delete and move items on the list and save them and list is saved also on CSV file on the fly. 
* Table: you can insert, change and delete items on the database table. 
* TableOrderedRow: you can insert, change and delete items on the database table and the rows order is respected. 
* Runtime: you can insert, delete and move items on the list. 
* Json: the data source is a json string")]
		[DisplayName("ListType")]
		public ListTypeEnum ListType
		{
			get => _SVListBase.ListType;
			set => _SVListBase.ListType = value;
		}

		/// <summary>
		/// There is no range check here, so zero or negative ratios reach the control unchanged.
		/// </summary>
		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(690)]
		[Description(@"When the ListDisplayMode is page this property determines the minimum rate between the page width and the item width to fill the page with items.")]
		[DisplayName("PageRate")]
		public double PageRate
		{
			get => _SVListBase.PageRate;
			set => _SVListBase.PageRate = value;
		}

		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(700)]
		[Description(@"The first row is visible.")]
		[DisplayName("FirstVisible")]
		public bool FirstVisible
		{
			get => _SVListBase.FirstVisible;
			set => _SVListBase.FirstVisible = value;
		}

		/// <summary>
		/// This is a plain int with no clamping. A zero or negative count goes straight to the
		/// control, and the same holds for FromRow below.
		/// </summary>
		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(710)]
		[Description(@"Maximum number of rows displayable.")]
		[DisplayName("MaxItemCount")]
		public int MaxItemCount
		{
			get => _SVListBase.MaxItemCount;
			set => _SVListBase.MaxItemCount = value;
		}

		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(720)]
		[Description(@"Gets and sets the first row to be displayed.")]
		[DisplayName("FromRow")]
		public int FromRow
		{
			get => _SVListBase.FromRow;
			set => _SVListBase.FromRow = value;
		}

		/// <summary>
		/// The TimeSpan is passed through as given, so TimeSpan.Zero or a negative span is not
		/// rejected here.
		/// </summary>
		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(730)]
		[Description(@"Time to insert a control on the list.")]
		[DisplayName("TimeInsertControl")]
		public TimeSpan TimeInsertControl
		{
			get => _SVListBase.TimeInsertControl;
			set => _SVListBase.TimeInsertControl = value;
		}

		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(740)]
		[Description(@"The margin between list items.")]
		[DisplayName("MarginElement")]
		public double MarginElement
		{
			get => _SVListBase.MarginElement;
			set => _SVListBase.MarginElement = value;
		}

		/// <summary>
		/// Both resize percentages are raw doubles handed to the control. This wrapper applies no
		/// scale and no bounds to them.
		/// </summary>
		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(750)]
		[Description(@"Percentage of the list element width compared to the list width. The width will be automatically resized by the list.")]
		[DisplayName("XResizePercent")]
		public double XResizePercent
		{
			get => _SVListBase.XResizePercent;
			set => _SVListBase.XResizePercent = value;
		}

		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(760)]
		[Description(@"Percentage of the list element height compared to the list height. The height will be automatically resized by the list.")]
		[DisplayName("YResizePercent")]
		public double YResizePercent
		{
			get => _SVListBase.YResizePercent;
			set => _SVListBase.YResizePercent = value;
		}

		/// <summary>
		/// The Editor attribute points the grid at ComboboxUC for editing this enum instead of the
		/// grid's default editor.
		/// </summary>
		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(770)]
		[Editor(typeof(ComboboxUC), typeof(ComboboxUC))]
		[Description(@"The direction in which items are displayed in the list.
* VerticalStacking: Vertical Stack. 
* VerticalRolling: Vertical Roller to the left. 
* VerticalPaneling: Vertical pane. 
* HorizontalStacking: Horizontal Stack. 
* HorizontalRolling: Roller horizontal to the top. 
* HorizontalPaneling: horizontal pane. ")]
		[DisplayName("InsertDirection")]
		public ListInsertDirectionType InsertDirection
		{
			get => _SVListBase.InsertDirection;
			set => _SVListBase.InsertDirection = value;
		}

		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(780)]
		[Description(@"Inverse Hide Rows.")]
		[DisplayName("InverseHideRows")]
		public bool InverseHideRows
		{
			get => _SVListBase.InverseHideRows;
			set => _SVListBase.InverseHideRows = value;
		}

		/// <summary>
		/// The grid shows this entry as BackgroundListImage, but it maps to the control's
		/// BackgroundListImageSourceString, so the value is the image source held as text.
		/// </summary>
		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(790)]
		[Description(@"Background on the list.")]
		[DisplayName("BackgroundListImage")]
		public string BackgroundListImage
		{
			get => _SVListBase.BackgroundListImageSourceString;
			set => _SVListBase.BackgroundListImageSourceString = value;
		}

		/// <summary>
		/// The page item limit is an int forwarded without clamping, like MaxItemCount.
		/// </summary>
		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(800)]
		[Description(@"Max Items For Page.")]
		[DisplayName("MaxItemsForPage")]
		public int MaxItemsForPage
		{
			get => _SVListBase.MaxItemsForPage;
			set => _SVListBase.MaxItemsForPage = value;
		}

		/// <summary>
		/// Both animation durations are plain ints. The unit is whatever the control applies when
		/// it runs the animations.
		/// </summary>
		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(810)]
		[Description(@"Move Animation Duration.")]
		[DisplayName("MoveAnimationDuration")]
		public int MoveAnimationDuration
		{
			get => _SVListBase.MoveAnimationDuration;
			set => _SVListBase.MoveAnimationDuration = value;
		}

		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(820)]
		[Description(@"Insert Animation Duration.")]
		[DisplayName("InsertAnimationDuration")]
		public int InsertAnimationDuration
		{
			get => _SVListBase.InsertAnimationDuration;
			set => _SVListBase.InsertAnimationDuration = value;
		}

		/// <summary>
		/// ConditionEditorUC is the editor the grid uses for this string. The text itself is stored
		/// on the control unchanged.
		/// </summary>
		[Obfuscation(Feature = "renaming", ApplyToMembers = false)]
		[Category("ListBase")]
		[PropertyOrder(830)]
		[Editor(typeof(ConditionEditorUC), typeof(ConditionEditorUC))]
		[Description(@"Condition For Insert.")]
		[DisplayName("Condition")]
		public string Condition
		{
			get => _SVListBase.Condition;
			set => _SVListBase.Condition = value;
		}
	}
}
