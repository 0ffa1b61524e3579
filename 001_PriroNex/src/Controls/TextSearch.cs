using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PriroNex.Controls
{
    /// <summary>
    /// Search box above an element tree: selects the first tree item whose element name holds the typed text
    /// (Enter goes on to the next one).
    /// </summary>
    public class TextSearch : UserControl
    {
        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(TreeView), typeof(TextSearch));
        private readonly TextBox textBox = new TextBox { Margin = new Thickness(2) };

        public TextSearch()
        {
            Content = textBox;
            textBox.TextChanged += (s, e) => Find(null);
            textBox.KeyDown += (s, e) => { if (e.Key == Key.Enter) Find(Target?.SelectedItem as SVTreeViewItem); };
        }

        public TreeView Target
        {
            get { return (TreeView)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        private void Find(SVTreeViewItem after)
        {
            if (Target == null || textBox.Text.Length == 0)
                return;
            bool passed = after == null;
            SVTreeViewItem found = Search(Target.Items, after, ref passed);
            if (found == null && after != null)
            {
                passed = true;
                found = Search(Target.Items, null, ref passed);
            }
            if (found == null)
                return;
            for (ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(found); parent is TreeViewItem item; parent = ItemsControl.ItemsControlFromItemContainer(item))
                item.IsExpanded = true;
            found.IsSelected = true;
            found.BringIntoView();
        }

        private SVTreeViewItem Search(ItemCollection items, SVTreeViewItem after, ref bool passed)
        {
            foreach (object o in items)
            {
                if (!(o is SVTreeViewItem item))
                    continue;
                if (passed && item.SVUserControl != null && (item.Name ?? string.Empty).IndexOf(textBox.Text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return item;
                if (item == after)
                    passed = true;
                SVTreeViewItem found = Search(item.Items, after, ref passed);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
