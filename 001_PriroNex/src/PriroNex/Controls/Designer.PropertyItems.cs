/*
 * Applies edits from the designer's property grid to the element selected in the preview window,
 * and provides the designer's clipboard, toolbox-list and text-measuring helpers. Each
 * ValueChanged handler queues its work on the preview window's dispatcher, returns if nothing is
 * selected, and passes the edited item to a Set…Item method. That method picks the field by
 * comparing the item's Tag with a localized caption and the property object's exact runtime type.
 * Afterwards the handler records an undo snapshot and raises OnDataChanged on the designer's own
 * dispatcher. Copy and Paste move the selected element through the clipboard as serialized text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DynloadXaml;
using PriroNex.BaseClass;
using PriroNex.Class;
using Microsoft.Win32;
using SVPropertyGrid;
using System.IO;
using System.Windows.Shapes;
using MLRuntime;


namespace PriroNex.Controls
{
	public partial class Designer : System.Windows.Controls.UserControl
	{
		#region Lottie
		/// <summary>
		/// Writes the Lottie file path from a property-grid item onto the selected element's
		/// SVProperty. It frees the resource keyed by the old path first, as the string setters
		/// below do.
		/// </summary>
		private void SetFileItem(PropertyItemFile fileItem, bool canRefreshProperties)
		{
			var property = ((SVUserControl)_previewWindow.SelectedElement).GetProperty();
			var type = property.GetType();
			SVProperty svProperty = property as SVProperty;

			// Tags are matched against the localized caption from MultiLang, so this branch only
			// fires if the grid item was tagged with the same ml_string(642) text.
			if (fileItem.Tag == MultiLang.ml.ml_string(642, "Lottie file"))
			{
				// Before replacing a path, the application-wide resource stored under the old path
				// is set to null and the property is cleared. Nothing stays cached under the old
				// key, and the final assignment always starts from an empty value, even when the
				// new path equals the old one.
				if (svProperty.LottieFileSourceString != string.Empty)
				{
					System.Windows.Application.Current.Resources[svProperty.LottieFileSourceString] = null;
					svProperty.LottieFileSourceString = string.Empty;
				}

				svProperty.LottieFileSourceString = ((PropertyItemString)fileItem).Value;
			}
		}

		#endregion

		#region String

		/// <summary>
		/// Runs on the preview window's dispatcher so the element is read and changed on its own
		/// thread. The steps run in order: apply the value, snapshot for undo, then notify
		/// listeners.
		/// </summary>
		private void strItem_ValueChanged(object sender, string value)
		{
			_previewWindow.Dispatcher.BeginInvoke(new Action(() =>
			{
				PropertyItemString propertyItemString = sender as PropertyItemString;
				// A deselection can happen between the event and this queued action, so the
				// selection is checked again inside the action.
				if (_previewWindow.SelectedElement == null) return;
				SetStringItem(propertyItemString, true);
				// The undo snapshot is taken after SetStringItem, so it holds the edited values
				// together with the current grid items.
				App.UndoList.AddItemWithProperties((SVUserControl)_previewWindow.SelectedElement, items);
				// OnDataChanged is queued on the designer's dispatcher rather than called
				// directly, because this code runs on the preview window's thread.
				this.Dispatcher.BeginInvoke(new EventRaiser(this.OnDataChanged), DispatcherPriority.Normal, EventArgs.Empty);
			}));
		}

		/// <summary>
		/// Routes a string edit to the right field. Captions shared by every element (background
		/// template, name, custom transitions) are checked first against the base SVProperty. The
		/// type-specific branches below then compare the exact runtime type, so a subclass of a
		/// listed property type matches none of them.
		/// </summary>
		private void SetStringItem(PropertyItemString stringItem, bool canRefreshProperties)
		{
			var property = ((SVUserControl)_previewWindow.SelectedElement).GetProperty();
			var type = property.GetType();

			SVProperty svProperty = property as SVProperty;
			if (stringItem.Tag == MultiLang.ml.ml_string(213, "Background template"))
			{
				if (svProperty.BackgroundFileXamlTemplate != string.Empty)
				{
					System.Windows.Application.Current.Resources[svProperty.BackgroundFileXamlTemplate] = null;
					svProperty.BackgroundFileXamlTemplate = string.Empty;
				}
				svProperty.BackgroundFileXamlTemplate = stringItem.Value;
			}
			else if (stringItem.Tag == MultiLang.ml.ml_string(175, "Name"))
			{
				// The rename is queued on the designer's dispatcher because it may show message
				// boxes. It therefore runs after SetStringItem and its caller have returned.
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					// svProperty.Title still holds the old name here, so this checks whether the
					// old name is referenced by a macro on the main window's command button.
					if (((MainWindow)System.Windows.Application.Current.MainWindow).commandButton.ExistsName(svProperty.Title))
					{
						if (MessageBox.Show(MultiLang.ml.ml_string(615, "This name is used in the macro. Continue anyway?"), "", MessageBoxButton.YesNo) == MessageBoxResult.No)
						{
							// If the user declines, the grid is refreshed to show the old name
							// again and Title is left unchanged.
							RefreshProperies(true, true);
							return;
						}
						else
						{
							// Answering No here keeps the macros as they are but still renames the
							// element below.
							MessageBoxResult result2 = MessageBox.Show(MultiLang.ml.ml_string(621, "Change the name in all macro?"), "", MessageBoxButton.YesNo);
							if (result2 == MessageBoxResult.Yes)
							{
								((MainWindow)System.Windows.Application.Current.MainWindow).commandButton.ChangeName(svProperty.Title, stringItem.Value);
							}
						}
					}
					// Reached when the old name is unused or the user confirmed; both confirmation
					// paths end here.
					svProperty.Title = stringItem.Value;
				}));
			}
			else if (stringItem.Tag == MultiLang.ml.ml_string(640, "Custom Transition In"))
			{
				svProperty.CustomTransitionIn = stringItem.Value;
			}
			else if (stringItem.Tag == MultiLang.ml.ml_string(641, "Custom Transition Out"))
			{
				svProperty.CustomTransitionOut = stringItem.Value;
			}

			// Exact type equality is used, not "is", so each property class needs its own branch
			// even when several share a base type.
			if (type == typeof(SVTimerProperty))
			{
				SVTimerProperty svProperty2 = property as SVTimerProperty;

				if (stringItem.Tag == MultiLang.ml.ml_string(244, "Margin"))
				{
					svProperty2.MarginElement = stringItem.Value;
				}
			}
			else if (type == typeof(SVDataControlProperty))
			{
				SVDataControlProperty svProperty2 = property as SVDataControlProperty;

				if (stringItem.Tag == MultiLang.ml.ml_string(662, "Condition"))
				{
					svProperty2.Condition = stringItem.Value;
				}
				else if (stringItem.Tag == MultiLang.ml.ml_string(244, "Margin"))
				{
					svProperty2.MarginElement = stringItem.Value;
				}
				else if (stringItem.Tag == MultiLang.ml.ml_string(365, "Background template best time"))
				{
					if (svProperty2.BackgroundBestFileXamlTemplate != string.Empty)
					{
						System.Windows.Application.Current.Resources[svProperty2.BackgroundBestFileXamlTemplate] = null;
						svProperty2.BackgroundBestFileXamlTemplate = string.Empty;
					}
					svProperty2.BackgroundBestFileXamlTemplate = stringItem.Value;
				}
			}
			else if (type == typeof(SVDataControlPanelProperty))
			{
				SVDataControlPanelProperty svProperty2 = property as SVDataControlPanelProperty;
				if (stringItem.Tag == MultiLang.ml.ml_string(662, "Condition"))
				{
					svProperty2.Condition = stringItem.Value;
				}
				else if (stringItem.Tag == MultiLang.ml.ml_string(365, "Background template best time"))
				{
					if (svProperty2.BackgroundBestFileXamlTemplate != string.Empty)
					{
						System.Windows.Application.Current.Resources[svProperty2.BackgroundBestFileXamlTemplate] = null;
						svProperty2.BackgroundBestFileXamlTemplate = string.Empty;
					}
					svProperty2.BackgroundBestFileXamlTemplate = stringItem.Value;
				}
			}
			else if (type == typeof(SVDBPanelProperty))
			{
				SVDBPanelProperty svProperty2 = property as SVDBPanelProperty;
				if (stringItem.Tag == MultiLang.ml.ml_string(662, "Condition"))
				{
					svProperty2.Condition = stringItem.Value;
				}
				else if (stringItem.Tag == MultiLang.ml.ml_string(272, "Numbers"))
				{
					// DataText is assigned only when the value actually differs, so re-applying
					// the same text does not run its setter again. The Text and Numbers branches
					// below follow the same rule.
					if (svProperty2.DataText != stringItem.Value)
					{
						svProperty2.DataText = stringItem.Value;
					}
				}
			}
			else if (type == typeof(SVPanelProperty) || type == typeof(SVPanel3DProperty))
			{
			}
			else if (type == typeof(SVTextProperty))
			{
				SVTextProperty svProperty2 = property as SVTextProperty;
				if (stringItem.Tag == MultiLang.ml.ml_string(261, "Text"))
				{
					if (svProperty2.DataText != stringItem.Value)
					{
						svProperty2.DataText = stringItem.Value;
					}
				}
				else if (stringItem.Tag == MultiLang.ml.ml_string(244, "Margin"))
				{
					svProperty2.MarginElement = stringItem.Value;
				}

			}
			else if (type == typeof(SVDBTextProperty))
			{
				SVDBTextProperty svProperty2 = property as SVDBTextProperty;
				if (stringItem.Tag == MultiLang.ml.ml_string(662, "Condition"))
				{
					svProperty2.Condition = stringItem.Value;
				}
				else if (stringItem.Tag == MultiLang.ml.ml_string(261, "Text"))
				{
					if (svProperty2.DataText != stringItem.Value)
					{
						svProperty2.DataText = stringItem.Value;
					}
				}
				else  if (stringItem.Tag == MultiLang.ml.ml_string(244, "Margin"))
				{
					svProperty2.MarginElement = stringItem.Value;
				}
			}
			else if (type == typeof(SVListProperty) || type == typeof(SVRequestListProperty) || type == typeof(SVDBListProperty) || type == typeof(SVDBRequestListProperty))
			{
				// The four list property types are handled through the SVListProperty view for the
				// shared Condition and template captions. The two request-list types then also
				// handle Numbers in the nested check below.
				SVListProperty svProperty2 = property as SVListProperty;
				if (stringItem.Tag == MultiLang.ml.ml_string(662, "Condition"))
				{
					svProperty2.Condition = stringItem.Value;
				}
				else if (stringItem.Tag == MultiLang.ml.ml_string(212, "Template"))
				{
					// Each of the three template fields frees the resource keyed by its old file
					// name before taking the new one, as in SetFileItem.
					if (svProperty2.FileXamlTemplate != string.Empty)
					{
						System.Windows.Application.Current.Resources[svProperty2.FileXamlTemplate] = null;
						svProperty2.FileXamlTemplate = string.Empty;
					}
					svProperty2.FileXamlTemplate = stringItem.Value;
				}
				else if (stringItem.Tag == MultiLang.ml.ml_string(273, "Template First"))
				{
					if (svProperty2.FileXamlTemplateFirst != string.Empty)
					{
						System.Windows.Application.Current.Resources[svProperty2.FileXamlTemplateFirst] = null;
						svProperty2.FileXamlTemplateFirst = string.Empty;
					}
					svProperty2.FileXamlTemplateFirst = stringItem.Value;
				}
				else  if (stringItem.Tag == MultiLang.ml.ml_string(651, "Template Alternate"))
				{
					if (svProperty2.FileXamlTemplateAlternate != string.Empty)
					{
						System.Windows.Application.Current.Resources[svProperty2.FileXamlTemplateAlternate] = null;
						svProperty2.FileXamlTemplateAlternate = string.Empty;
					}
					svProperty2.FileXamlTemplateAlternate = stringItem.Value;
				}
				// This runs after the shared captions above, not instead of them. It only matters
				// for the Numbers caption, which the shared chain does not handle.
				if (type == typeof(SVRequestListProperty))
				{
					SVRequestListProperty svProperty3 = property as SVRequestListProperty;
					if (stringItem.Tag == MultiLang.ml.ml_string(272, "Numbers"))
					{
						if (svProperty3.DataText != stringItem.Value)
						{
							svProperty3.DataText = stringItem.Value;
						}
					}
				}
				else if (type == typeof(SVDBRequestListProperty))
				{
					SVDBRequestListProperty svProperty3 = property as SVDBRequestListProperty;
					if (stringItem.Tag == MultiLang.ml.ml_string(272, "Numbers"))
					{
						if (svProperty3.DataText != stringItem.Value)
						{
							svProperty3.DataText = stringItem.Value;
						}
					}

				}
			}
			else if (type == typeof(SVCounterProperty))
			{
				SVCounterProperty svProperty2 = property as SVCounterProperty;
				if (stringItem.Tag == MultiLang.ml.ml_string(261, "Text"))
				{
					if (svProperty2.DataText != stringItem.Value)
					{
						svProperty2.DataText = stringItem.Value;
					}
				}
				else if (stringItem.Tag == MultiLang.ml.ml_string(244, "Margin"))
				{
					svProperty2.MarginElement = stringItem.Value;
				}
			}
			else if (type == typeof(SVVideoProperty))
			{
				SVVideoProperty svProperty2 = property as SVVideoProperty;
				if (stringItem.Tag == MultiLang.ml.ml_string(523, "Video"))
				{
					svProperty2.FileName = stringItem.Value;
				}
			}
			else if (type == typeof(SVAudioProperty))
			{
				SVAudioProperty svProperty2 = property as SVAudioProperty;
				if (stringItem.Tag == MultiLang.ml.ml_string(699, "Audio"))
				{
					svProperty2.FileName = stringItem.Value;
				}
			}
			else if (type == typeof(SVDockPanelProperty))
			{
				SVDockPanelProperty svProperty2 = property as SVDockPanelProperty;
				if (stringItem.Tag == MultiLang.ml.ml_string(244, "Margin"))
				{
					svProperty2.MarginElement = stringItem.Value;
				}
			}
			else if (type == typeof(SVCaptureImageProperty))
			{
				SVCaptureImageProperty svProperty2 = property as SVCaptureImageProperty;
				// Capture-window captions are fixed untranslated strings rather than ml_string
				// lookups, and the three checks are independent ifs. A given tag still matches at
				// most one.
				if (stringItem.Tag == "WindowsName")
				{
					svProperty2.WindowName = stringItem.Value;
				}
				if (stringItem.Tag == "Crop")
				{
					svProperty2.CropRect = stringItem.Value;
				}
				if (stringItem.Tag == "RemoveColor")
				{
					svProperty2.RemoveColor = stringItem.Value;
				}
			}
		}

		#endregion

		#region Directory

		/// <summary>
		/// Same flow as strItem_ValueChanged: apply on the preview dispatcher, snapshot for undo,
		/// then notify.
		/// </summary>
		private void dirItem_ValueChanged(object sender, string value)
		{
			_previewWindow.Dispatcher.BeginInvoke(new Action(() =>
			{
				PropertyItemDirectory propertyItemDirectory = sender as PropertyItemDirectory;
				if (_previewWindow.SelectedElement == null) return;
				SetDirItem(propertyItemDirectory, true);
				App.UndoList.AddItemWithProperties((SVUserControl)_previewWindow.SelectedElement, items);
				this.Dispatcher.BeginInvoke(new EventRaiser(this.OnDataChanged), DispatcherPriority.Normal, EventArgs.Empty);
			}));
		}

		/// <summary>
		/// Routes a directory edit. The three animation directories live on the base SVProperty,
		/// and an image directory is stored in a field that depends on the exact property type.
		/// Every branch frees the resource keyed by the old path before assigning.
		/// </summary>
		private void SetDirItem(PropertyItemDirectory dirItem, bool canRefreshProperties)
		{
			var property = ((SVUserControl)_previewWindow.SelectedElement).GetProperty();
			var type = property.GetType();
			SVProperty svProperty = property as SVProperty;

			if (dirItem.Tag == MultiLang.ml.ml_string(495, "Directory for Entrance Animation"))
			{
				if (svProperty.InDirSourceString != string.Empty)
				{
					System.Windows.Application.Current.Resources[svProperty.InDirSourceString] = null;
					svProperty.InDirSourceString = string.Empty;
				}
				svProperty.InDirSourceString = ((PropertyItemString)dirItem).Value;
			}
			else if (dirItem.Tag == MultiLang.ml.ml_string(496, "Directory for Visualization Animation"))
			{
				if (svProperty.ActiveDirSourceString != string.Empty)
				{
					System.Windows.Application.Current.Resources[svProperty.ActiveDirSourceString] = null;
					svProperty.ActiveDirSourceString = string.Empty;
				}
				svProperty.ActiveDirSourceString = ((PropertyItemString)dirItem).Value;
			}
			else if (dirItem.Tag == MultiLang.ml.ml_string(497, "Directory for Exit Animation"))
			{
				if (svProperty.OutDirSourceString != string.Empty)
				{
					System.Windows.Application.Current.Resources[svProperty.OutDirSourceString] = null;
					svProperty.OutDirSourceString = string.Empty;
				}
				svProperty.OutDirSourceString = ((PropertyItemString)dirItem).Value;
			}

			// SVImageProperty and SVPathProperty store the image directory in DirectoryName, while
			// SVDataControlProperty stores it in ImageDirectory.
			if (type == typeof(SVImageProperty))
			{
				SVImageProperty svProperty2 = property as SVImageProperty;

				if (dirItem.Tag == MultiLang.ml.ml_string(505, "Image Directory"))
				{
					if (svProperty2.DirectoryName != string.Empty)
					{
						System.Windows.Application.Current.Resources[svProperty2.DirectoryName] = null;
						svProperty2.DirectoryName = string.Empty;
					}
					svProperty2.DirectoryName = ((PropertyItemString)dirItem).Value;
				}
			}
			else if (type == typeof(SVDataControlProperty))
			{
				SVDataControlProperty svProperty2 = property as SVDataControlProperty;

				if (dirItem.Tag == MultiLang.ml.ml_string(505, "Image Directory"))
				{
					if (svProperty2.ImageDirectory != string.Empty)
					{
						System.Windows.Application.Current.Resources[svProperty2.ImageDirectory] = null;
						svProperty2.ImageDirectory = string.Empty;
					}
					svProperty2.ImageDirectory = ((PropertyItemString)dirItem).Value;
				}
			}
			else if (type == typeof(SVPathProperty))
			{
				SVPathProperty svProperty2 = property as SVPathProperty;

				if (dirItem.Tag == MultiLang.ml.ml_string(505, "Image Directory"))
				{
					if (svProperty2.DirectoryName != string.Empty)
					{
						System.Windows.Application.Current.Resources[svProperty2.DirectoryName] = null;
						svProperty2.DirectoryName = string.Empty;
					}
					svProperty2.DirectoryName = ((PropertyItemString)dirItem).Value;
				}
			}
		}

		#endregion

		#region Memo

		/// <summary>
		/// Same flow as the other ValueChanged handlers, for multi-line memo items.
		/// </summary>
		private void memoItem_ValueChanged(object sender, string value)
		{
			_previewWindow.Dispatcher.BeginInvoke(new Action(() =>
			{
				PropertyItemMemo propertyMemoItem = sender as PropertyItemMemo;
				if (_previewWindow.SelectedElement == null) return;
				SetMemoItem(propertyMemoItem, true);
				App.UndoList.AddItemWithProperties((SVUserControl)_previewWindow.SelectedElement, items);
				this.Dispatcher.BeginInvoke(new EventRaiser(this.OnDataChanged), DispatcherPriority.Normal, EventArgs.Empty);
			}));
		}

		/// <summary>
		/// Sets the SQL text of the database-backed element types. The tag is the fixed string
		/// "SQLString", and the value is read through the PropertyItemString view of the memo item.
		/// Types not listed here ignore the edit.
		/// </summary>
		private void SetMemoItem(PropertyItemMemo memoItem, bool canRefreshProperties)
		{
			var property = ((SVUserControl)_previewWindow.SelectedElement).GetProperty();
			var type = property.GetType();
			if (type == typeof(SVDBImageProperty))
			{
				SVDBImageProperty svProperty2 = property as SVDBImageProperty;

				if (memoItem.Tag == "SQLString")
				{
					svProperty2.SQLString = ((PropertyItemString)memoItem).Value;
				}
			}
			else if (type == typeof(SVDBRequestListProperty))
			{
				SVDBRequestListProperty svProperty2 = property as SVDBRequestListProperty;

				if (memoItem.Tag == "SQLString")
				{
					svProperty2.SQLString = ((PropertyItemString)memoItem).Value;
				}
			}
			else if (type == typeof(SVDBListProperty))
			{
				SVDBListProperty svProperty2 = property as SVDBListProperty;

				if (memoItem.Tag == "SQLString")
				{
					svProperty2.SQLString = ((PropertyItemString)memoItem).Value;
				}
			}
			else if (type == typeof(SVDBTextProperty))
			{
				SVDBTextProperty svProperty2 = property as SVDBTextProperty;

				if (memoItem.Tag == "SQLString")
				{
					svProperty2.SQLString = ((PropertyItemString)memoItem).Value;
				}
			}
			else if (type == typeof(SVDBPanelProperty))
			{
				SVDBPanelProperty svProperty2 = property as SVDBPanelProperty;

				if (memoItem.Tag == "SQLString")
				{
					svProperty2.SQLString = ((PropertyItemString)memoItem).Value;
				}
			}
		}

		#endregion
		
		private void item_LocationChanged(object sender, EventArgs e)
		{
			_previewWindow.Dispatcher.BeginInvoke(new Action(() =>
			{
			}));
		}

		/// <summary>
		/// Builds a WPF Typeface from a System.Drawing.Font using the font's family name.
		/// </summary>
		private Typeface TypeFaceFromFont(System.Drawing.Font f)
		{
		Typeface tf = null;
			System.Windows.Media.FontFamily fontFamily = new System.Windows.Media.FontFamily(f.Name);
			// Style is compared for equality, so only a style of exactly Italic or exactly Bold
			// changes the result. A combined Bold|Italic style maps to normal style and weight.
			if (tf == null)
				tf = new Typeface(fontFamily,
					 (f.Style == System.Drawing.FontStyle.Italic)
					 ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal,
					 (f.Style == System.Drawing.FontStyle.Bold)
					 ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
					 System.Windows.FontStretches.Normal);
			if (tf == null)
				tf = new Typeface(new System.Windows.Media.FontFamily("Arial"),
					System.Windows.FontStyles.Italic, System.Windows.FontWeights.Normal,
					System.Windows.FontStretches.Normal);
			return tf;
		}

		/// <summary>
		/// Returns the largest font size, stepping down from maximumFontSize, at which text fits on
		/// one line inside the container's width minus its inner left and right margins. Height is
		/// not considered.
		/// </summary>
		[Obsolete]
		public double CalculateMaximumFontSize(
				   double maximumFontSize,
				   double minimumFontSize,
				   double reductionStep,
				   string text,
				   System.Windows.Media.FontFamily fontFamily,
				   System.Windows.Size containerAreaSize,
				   Thickness containerInnerMargin)
		{
			double currentFontSize = maximumFontSize;

			// The text is measured with the en-US culture and a typeface built from the family
			// name, in black. Only its width is used.
			FormattedText currentValueString = new FormattedText(
					text,
					System.Globalization.CultureInfo.GetCultureInfo("en-us"),
					System.Windows.FlowDirection.LeftToRight,
					new Typeface(fontFamily.ToString()),
					currentFontSize,
					System.Windows.Media.Brushes.Black);

			// Example: a container 200 wide with margins of 10 on each side leaves 180 for the
			// text.
			double maximumStringWidth = containerAreaSize.Width - (containerInnerMargin.Left + containerInnerMargin.Right);

			// If the text already fits at the maximum size, that size is returned without
			// shrinking.
			if (currentValueString.WidthIncludingTrailingWhitespace > maximumStringWidth)
			{
				// Shrinking loop
				do
				{
					// The loop steps down by reductionStep and stops when the text fits or the
					// size is no longer above the minimum. With maximum 40, step 4 and minimum 10,
					// the sizes go 36, 32, … 12, 8, so the result can land below the minimum by
					// less than one step.
					currentFontSize -= reductionStep;
					currentValueString.SetFontSize(currentFontSize);
				}
				while (currentValueString.WidthIncludingTrailingWhitespace > maximumStringWidth && currentFontSize > minimumFontSize);
			}

			return currentFontSize;
		}

		private void checkBoxShowAdorner_Checked(object sender, RoutedEventArgs e)
		{
			// The preview window may not exist yet, so the adorner toggle is ignored until it
			// does.
			if (_previewWindow != null)
			{
				_previewWindow.AdornerVisible = true;
			}
		}


		private void checkBoxShowAdorner_Unchecked(object sender, RoutedEventArgs e)
		{
			if (_previewWindow != null)
			{
				_previewWindow.AdornerVisible = false;
			}
		}

		/// <summary>
		/// Serializes the selected element into text and puts it on the clipboard. Paste reads that
		/// text back.
		/// </summary>
		public void Copy()
		{
			if (_previewWindow != null)
			{
				_previewWindow.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (_previewWindow.SelectedElement == null) return;
					// The canvas's CommandButtons is cleared before serializing.
					_previewWindow.xCanvas.CommandButtons = null;
					// utility is used as a temporary holder: its Content is set to the element
					// only for serialization and reset to null afterwards.
					utility.Content = _previewWindow.SelectedElement;
					StringBuilder sb = null;
					utility.SaveContentToStringBuilder(false, string.Empty, out sb);
					Clipboard.SetDataObject(sb.ToString());
					utility.Content = null;
				}));
			}
			else
			{
				// Without a preview window there is nothing to copy from, so the user is told to
				// start it first.
				MessageBox.Show(MultiLang.ml.ml_string(418, "Press START button in Configuration menu"));
			}
		}

		private void buttonCopy_Click(object sender, RoutedEventArgs e)
		{
			Copy();
		}

		/// <summary>
		/// Rebuilds elements from the clipboard text by cloning them into the preview window, then
		/// raises OnDataChanged.
		/// </summary>
		public void Paste()
		{
			if (_previewWindow != null)
			{
				_previewWindow.Dispatcher.BeginInvoke(new Action(() =>
				{
					// The semaphore starts with no count, so the wait below lasts until Clone
					// releases it. The using block disposes the semaphore only after that wait.
					using (SemaphoreSlim semaphore = new SemaphoreSlim(0, 1))
					{
						StringBuilder sb = new StringBuilder();
						sb.Append(Clipboard.GetText());
						_previewWindow.Clone(sb, null, false, semaphore);

						GenericFunctions.Wait(semaphore);
						// OnDataChanged is raised only after the clone has signalled, so listeners
						// see the pasted elements.
						this.Dispatcher.BeginInvoke(new EventRaiser(this.OnDataChanged), DispatcherPriority.Normal, EventArgs.Empty);
					}
				}));
			}
			else
			{
				MessageBox.Show(MultiLang.ml.ml_string(418, "Press START button in Configuration menu"));
			}
		}

		/// <summary>
		/// Forwards the selection event to SelectedElementChanged subscribers. Dispatcher.Invoke
		/// runs them synchronously on the designer's thread, whichever thread raised the event.
		/// </summary>
		public void OnSelectedElementChanged(object sender, EventArgsControlSelected e)
		{
			if (SelectedElementChanged != null)
			{
				this.Dispatcher.Invoke(SelectedElementChanged, new object[] { sender, e });
			}
		}

		/// <summary>
		/// Forwards to TestEvent subscribers on the designer's thread, in the same way as
		/// OnSelectedElementChanged.
		/// </summary>
		public void OnTestEvent(object sender, EventArgs e)
		{
			if (TestEvent != null)
			{
				this.Dispatcher.Invoke(TestEvent, new object[] { sender, e });
			}
		}

		private void buttonPaste_Click(object sender, RoutedEventArgs e)
		{
			Paste();
		}

		/// <summary>
		/// Fills the toolbox list with a localized caption and a control type for each of the 21
		/// element kinds, then selects the first entry.
		/// </summary>
		protected virtual void ml_UpdateControls_2()
		{
			// The list is cleared first so a repeated call, such as after a language change,
			// replaces the captions instead of adding duplicates.
			listSVControls.Clear();

			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(377, "Timer"), typeof(SVTimer)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(333, "Data Control"), typeof(SVDataControl)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(335, "Panel"), typeof(SVPanel)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(261, "Text"), typeof(SVText)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(334, "List"), typeof(SVList)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(331, "Request List"), typeof(SVRequestList)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(209, "Image"), typeof(SVImage)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(523, "Video"), typeof(SVVideo)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(378, "Counter"), typeof(SVCounter)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(332, "DockPanel"), typeof(SVDockPanel)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(360, "Panel 3D"), typeof(SVPanel3D)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(510, "Path"), typeof(SVPath)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(633, "Data Panel"), typeof(SVDataControlPanel)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(632, "DB Panel"), typeof(SVDBPanel)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(518, "DB Text"), typeof(SVDBText)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(519, "DB List"), typeof(SVDBList)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(520, "DB Request List"), typeof(SVDBRequestList)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(521, "DB Image"), typeof(SVDBImage)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(639, "Lottie Object"), typeof(SVLottie)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(699, "Audio"), typeof(SVAudio)));
			listSVControls.Add(new SVControl(MultiLang.ml.ml_string(711, "Capture window"), typeof(SVCaptureImage)));

			comboBoxSVControls.SelectedIndex = 0;
		}

		/// <summary>
		/// Detaches ml_UpdateControls_2 from MLRuntime.LanguageChanged so language changes no
		/// longer rebuild the toolbox of a closed designer.
		/// </summary>
		public void Designer_Closed(object sender, EventArgs e)
		{
			MLRuntime.MLRuntime.LanguageChanged -= new MLRuntime.MLRuntime.LanguageChangedDelegate(ml_UpdateControls_2);
		}

		private void buttonTest_Click(object sender, RoutedEventArgs e)
		{
			TestData();
		}

		private void buttonResetTest_Click(object sender, RoutedEventArgs e)
		{
			ClearData();
		}

		/// <summary>
		/// Trims a time string to the given precision and left-pads it with spaces to a fixed
		/// width: Hour gives 8 characters, Decimals 10, Cents 11 and Millliseconds 12. Any other
		/// precision returns the string unchanged.
		/// </summary>
		private string GetTimeString(string timeString, TimePrecision timePrecision)
		{
			int len = 0;
			int removeEnd = 0;
			if (timePrecision == TimePrecision.Hour)
			{
				len = 8;
			}
			else if (timePrecision == TimePrecision.Decimals)
			{
				len = 10;
			}
			else if (timePrecision == TimePrecision.Cents)
			{
				len = 11;
			}
			if (timePrecision == TimePrecision.Millliseconds)
			{
				len = 12;
			}
			// Characters cut from the end: Cents 1, Decimals 2, Hour 4, Millliseconds none. For a
			// 12-character input, Hour keeps the first 8 and Cents keeps the first 11.
			if (timePrecision == TimePrecision.Cents)
			{
				removeEnd = 1;
			}
			else if (timePrecision == TimePrecision.Decimals)
			{
				removeEnd = 2;
			}
			else if (timePrecision == TimePrecision.Hour)
			{
				removeEnd = 4;
			}
			// An input shorter than removeEnd makes Substring throw ArgumentOutOfRangeException.
			timeString = timeString.Substring(0, timeString.Length - removeEnd);
			if (timeString.Length < len)
			{
				// The padding string has 17 spaces and the widest target is 12, so it always holds
				// enough spaces. Example: a 10-character input at Hour precision becomes 6
				// characters, then gets 2 leading spaces to reach 8.
				timeString = "                 ".Substring(0, len - timeString.Length) + timeString;
			}
			return timeString;
		}
	}
}
