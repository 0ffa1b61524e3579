/*
 * A counter control whose integer value is held as text in DataText and changed by plus and minus
 * buttons, by commands, or by typing into a text box. Typed text is committed to DataText either
 * at once on Enter or one second after the last change, through a one-shot thread timer. Changes
 * to DataText flow back to the text box through the control's own PropertyChanged event,
 * marshalled to the box's dispatcher. SetEvents must run before the box and buttons exist, and
 * Dispose stops the timer and unhooks all handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PriroNex
{
	public class SVCounter : BaseClass.SVUserControl
	{

		public static DependencyProperty MaxSizeProperty = DependencyProperty.Register("MaxSize",
			typeof(bool), typeof(SVCounter), new FrameworkPropertyMetadata(false, MaxSize_PropertyChanged));
		[System.ComponentModel.DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[MergableProperty(false)]
		[Bindable(true)]
		public bool MaxSize
		{
			get
			{
				return (bool)GetValue(MaxSizeProperty);
			}
			set
			{
				SetValue(MaxSizeProperty, value);
			}
		}
		/// <summary>
		/// Recomputes font size, indices and layer on each change, except while firstTimeSetEvents
		/// is true.
		/// </summary>
		static void MaxSize_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
		{
			var self = dobj as SVCounter;
			if (self != null)
			{
				if (!self.firstTimeSetEvents)
				{
					self.CalculateFontSize();
					self.SetIndices();
					self.CheckUpdateLayer();
				}
			}
		}

		private TextBox textBox;


		/// <summary>
		/// Created with only a callback, so it does not fire until Change arms it.
		/// </summary>
		System.Threading.Timer waitConfirm;
		public SVCounter()
		{
			Title = MultiLang.ml.ml_string(378, "Counter");
			SetDimension();
			TextAlignment = Alignment.Right;
			DataText = "0";

			waitConfirm = new System.Threading.Timer(WaitConfirmCallback);

			// Lets DataText changes from any source, including commands and the timer, reach the
			// text box.
			ThreadedWeakEventManager.AddHandler<SVCounter, System.ComponentModel.PropertyChangedEventArgs>(this, this, "PropertyChanged", SVCounter_PropertyChanged);


		}
		private void SVCounter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DataText")
			{
				if (textBox != null)
				{
					// Posted to the box's dispatcher because DataText can be set off the UI
					// thread; the comparison skips a set that would change nothing.
					textBox.Dispatcher.BeginInvoke(new Action(() =>
					{
						if (DataText != textBox.Text)
						{
							textBox.Text = DataText;
						}
					}), DispatcherPriority.Normal, null);
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread, so fields are read once into locals in case Dispose clears
		/// them meanwhile; the timer is stopped before the commit is posted so it fires once per
		/// arming.
		/// </summary>
		private void WaitConfirmCallback(object o)
		{
			var timer = waitConfirm;
			var box = textBox;
			if (disposed || timer == null || box == null)
			{
				return;
			}
			if (!timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite))
				return;

			box.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (!disposed && DataText != box.Text)
				{
					DataText = box.Text;
				}
			}), DispatcherPriority.Normal, null);
		}

		private System.Windows.Controls.Button minusButton;
		private System.Windows.Controls.Button plusButton;

		public void Minus(object sender, EventArgs e)
		{
			Minus();
		}

		/// <summary>
		/// Leaves DataText alone when it is not an integer, e.g. "abc" stays "abc" while "5"
		/// becomes "4"; in the default unchecked context Int32.MinValue wraps to Int32.MaxValue.
		/// </summary>
		private void Minus()
		{
			int number;
			if (Int32.TryParse(DataText, out number))
			{
				number--;
				DataText = number.ToString();
			}
		}

		public void Plus(object sender, EventArgs e)
		{
			Plus();
		}

		/// <summary>
		/// Same rules as Minus: "5" becomes "6", non-integer text is unchanged, and Int32.MaxValue
		/// wraps to Int32.MinValue when unchecked.
		/// </summary>
		private void Plus()
		{
			int number;
			if (Int32.TryParse(DataText, out number))
			{
				number++;
				DataText = number.ToString();
			}
		}

		[DefaultValue(" ")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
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

		public override System.Windows.HierarchicalDataTemplate GetHierarchicalDataTemplate()
		{
			return (System.Windows.HierarchicalDataTemplate)Application.Current.FindResource("SVCounterItemTemplate");
		}

		private SVCounterProperty property;
		/// <summary>
		/// Creates one SVCounterProperty on first call and returns that same instance afterwards;
		/// Dispose disposes it.
		/// </summary>
		public override object GetProperty()
		{
			if (property == null)
			{
				property = new SVCounterProperty(this);
			}
			return property;
		}

		/// <summary>
		/// A null presenter returns before base.SetEvents runs. The box is filled with the current
		/// DataText before its TextChanged handler is attached, so that initial fill does not arm
		/// the timer.
		/// </summary>
		public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<PriroNex.BaseClass.SVUserControl, bool, System.Threading.SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
		{
			if (contentPresenter == null)
			{
				return;
			}

			var item = contentPresenter.ContentTemplate.FindName("TextBox", contentPresenter);
			if (item != null)
			{
				textBox = item as System.Windows.Controls.TextBox;
				textBox.Text = DataText;
				ThreadedWeakEventManager.AddHandler<TextBox, System.Windows.Controls.TextChangedEventArgs>(this, textBox, "TextChanged", textBox_TextChanged);
				ThreadedWeakEventManager.AddHandler<TextBox, KeyEventArgs>(this, textBox, "KeyDown", textBox_KeyDown);
			}

			base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);

			minusButton = GenericFunctions.FindVisualChild<System.Windows.Controls.Button>(contentPresenter, "MinusButton");
			plusButton = GenericFunctions.FindVisualChild<System.Windows.Controls.Button>(contentPresenter, "PlusButton");

			ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, minusButton, "Click", Minus);
			ThreadedWeakEventManager.AddHandler<Button, EventArgs>(this, plusButton, "Click", Plus);

		}

		/// <summary>
		/// Walks the SVParent chain from this control upward and hands the label, text box and both
		/// buttons to each SVPanel found on the way.
		/// </summary>
		public override void UpdateTree()
		{
						if (disposed)
			{
				return;
			}
			
			base.UpdateTree();

			DependencyObject currentParent = this;
			while (currentParent != null)
			{
				if (currentParent is SVPanel)
				{
					(currentParent as SVPanel).AddControlToGrid(this, labelItemName, textBox, new System.Collections.Generic.List<System.Windows.Controls.Button>() { minusButton, plusButton });
				}
				currentParent = (currentParent as BaseClass.SVUserControl).SVParent;
			}
		}

		public override void GetCommands(List<CommandIndex> commands)
		{
			base.GetCommands(commands);
			commands.Add(CommandIndex.SVCounter_Plus);
			commands.Add(CommandIndex.SVCounter_Minus);
			commands.Add(CommandIndex.SVCounter_InsertValue);
			commands.Add(CommandIndex.SVCounter_UsePreviousValue);
		}

		/// <summary>
		/// The base class gets the command first; InsertValue reports handled even when value is
		/// null, and any other command not handled by the base returns false.
		/// </summary>
		public override bool ExecuteCommand(CommandIndex command, string value)
		{
			if (!base.ExecuteCommand(command, value))
			{
				if (command == CommandIndex.SVCounter_Plus)
				{
					Plus();
					return true;
				}
				if (command == CommandIndex.SVCounter_Minus)
				{
					Minus();
					return true;
				}
				if (command == CommandIndex.SVCounter_InsertValue)
				{
					if (value != null)
					{						
						DataText = value;
					}
					return true;
				}
			}
			else
				return true;
			return false;
		}

		/// <summary>
		/// Enter cancels a pending timed commit and commits the typed text at once.
		/// </summary>
		private void textBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				waitConfirm.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

				textBox.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (DataText != textBox.Text)
					{
						DataText = textBox.Text;
					}
				}), DispatcherPriority.Normal, null);
			}
		}

		/// <summary>
		/// Each differing change stops and re-arms a 1000 ms one-shot timer, so typing "1" then "2"
		/// within a second commits "12" once, a second after the last keystroke.
		/// </summary>
		private void textBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (disposed)
			{
				return;
			}
			if (DataText != textBox.Text)
			{
				waitConfirm.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
				waitConfirm.Change(1000, System.Threading.Timeout.Infinite);
			}
		}


		/// <summary>
		/// Skipped while inTransition is true.
		/// </summary>
		protected override void SetDimension()
		{
			if (!inTransition)
			{
				CalculateFontSize();
				SetIndices();
			}
		}

		bool disposed = false;

		/// <summary>
		/// Guarded by disposed so a second call does nothing. The timer is stopped and disposed
		/// first so no callback starts afterwards. Handler removal and clearing the UI fields are
		/// posted to the tree item's dispatcher; when _treeViewItem is null those fields are left
		/// as they are.
		/// </summary>
		public override void Dispose()
		{
			if (disposed)
			{
				return;
			}

			disposed = true;

			if (waitConfirm != null)
			{
				waitConfirm.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
				waitConfirm.Dispose();
				waitConfirm = null;
			}

			ThreadedWeakEventManager.RemoveHandler<SVCounter, System.ComponentModel.PropertyChangedEventArgs>(this, this, "PropertyChanged", SVCounter_PropertyChanged);

			if (_treeViewItem != null)
			{
				_treeViewItem.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (textBox != null)
					{
						ThreadedWeakEventManager.RemoveHandler<TextBox, System.Windows.Controls.TextChangedEventArgs>(this, textBox, "TextChanged", textBox_TextChanged);
						ThreadedWeakEventManager.RemoveHandler<TextBox, KeyEventArgs>(this, textBox, "KeyDown", textBox_KeyDown);
					}
					ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, minusButton, "Click", Minus);
					ThreadedWeakEventManager.RemoveHandler<Button, EventArgs>(this, plusButton, "Click", Plus);
					minusButton = null;
					plusButton = null;
					textBox = null;
				}));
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
