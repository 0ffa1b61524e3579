// Stand-in for SVPropertyGrid (the maker's property grid library, served by no registry): the grid.
// It shows the items of ItemsSource under their categories (CategoryKey order), each with an editor for
// its kind, and raises the item's ValueChanged when the operator edits a value.
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace SVPropertyGrid
{
    public delegate void ExpandButtonPressedHandler(object sender, PropertyItemString item);
    public delegate void OpenTemplateButtonPressedHandler(object sender, PropertyItemTemplate item);

    /// <summary>The editor of one item (Tag is the item).</summary>
    public class PropertyEditor : DockPanel
    {
        public bool Focused => IsKeyboardFocusWithin;
    }

    public class PropertyGrid : UserControl
    {
        private readonly TextBlock title = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(2) };
        private readonly TextBlock help = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(2), MinHeight = 32 };
        private readonly Rows list;
        private IEnumerable itemsSource;
        private object current;
        private int suspended;
        private bool pending, expanded = true;

        public event ExpandButtonPressedHandler ExpandButtonPressed;
        public event OpenTemplateButtonPressedHandler OpenTemplateButtonPressed;

        public PropertyGrid()
        {
            list = new Rows(this);
            Focusable = true;
            DockPanel dock = new DockPanel();
            DockPanel.SetDock(title, Dock.Top);
            DockPanel.SetDock(help, Dock.Bottom);
            dock.Children.Add(title);
            dock.Children.Add(help);
            dock.Children.Add(new ScrollViewer { Content = list, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = dock;
            SetGroupStyle();
        }

        /// <summary>The items shown (a list of PropertyItemGeneric); its default view may group them.</summary>
        public IEnumerable ItemsSource { get => itemsSource; set { itemsSource = value; RefreshControl(true, false); } }
        public string Text { get => title.Text; set => title.Text = value; }
        public bool TextVisible { get => title.Visibility == Visibility.Visible; set => title.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        public bool HelpVisible { get => help.Visibility == Visibility.Visible; set => help.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        /// <summary>The object whose properties are shown.</summary>
        public object CurrentControl { get => current; set { if (!ReferenceEquals(current, value)) EditingControl = null; current = value; } }
        /// <summary>The editor the operator last worked in; null after HideInputControls.</summary>
        public PropertyEditor EditingControl { get; private set; }
        public bool IsExpandedInCategoryGroup { get => expanded; set { expanded = value; SetGroupStyle(); } }

        public void SuspendLayout() => suspended++;

        public void ResumeLayout()
        {
            if (suspended > 0 && --suspended == 0 && pending)
                Refresh();
        }

        /// <summary>Rebuilds the rows from the items' current values.</summary>
        public void Refresh()
        {
            if (suspended > 0) { pending = true; return; }
            pending = false;
            if (list.ItemsSource != null)
                list.Items.Refresh();
        }

        public void ItemsClear(bool repaint, bool handleUndo)
        {
            EditingControl = null;
            help.Text = string.Empty;
            list.ItemsSource = null;
            if (repaint) Refresh();
        }

        public void RefreshControl(bool repaint, bool handleUndo)
        {
            list.ItemsSource = itemsSource;
            if (itemsSource is IList source && CollectionViewSource.GetDefaultView(source) is ListCollectionView view && view.CustomSort == null)
                view.CustomSort = new CategoryOrder(source);
            if (repaint) Refresh();
        }

        /// <summary>Ends the current edit (a pending text is committed when its box loses the focus).</summary>
        public void HideInputControls()
        {
            EditingControl = null;
            if (IsKeyboardFocusWithin) Focus();
        }

        private void SetGroupStyle()
        {
            list.GroupStyle.Clear();
            list.GroupStyle.Add(new GroupStyle
            {
                ContainerStyle = (Style)XamlReader.Parse(
                    "<Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='GroupItem'><Setter Property='Template'><Setter.Value>" +
                    "<ControlTemplate TargetType='GroupItem'><Expander IsExpanded='" + expanded + "' Header='{Binding Name}' FontWeight='Bold' Background='#FFE8E8E8'>" +
                    "<ItemsPresenter TextElement.FontWeight='Normal'/></Expander></ControlTemplate></Setter.Value></Setter></Style>")
            });
        }

        private FrameworkElement CreateRow(PropertyItemGeneric item)
        {
            PropertyEditor editor = new PropertyEditor { Tag = item };
            Build(editor, item);
            editor.GotKeyboardFocus += (s, e) => { EditingControl = editor; help.Text = item.Text; };
            Grid row = new Grid { Margin = new Thickness(1) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            row.Children.Add(new TextBlock { Text = item.Text, ToolTip = item.Text, TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) });
            Grid.SetColumn(editor, 1);
            row.Children.Add(editor);
            return row;
        }

        private void Build(PropertyEditor editor, PropertyItemGeneric item)
        {
            ValueBox box = null;
            switch (item)
            {
                case PropertyItemBoolean b:
                    CheckBox check = new CheckBox { IsChecked = b.Value, VerticalAlignment = VerticalAlignment.Center };
                    check.Click += (s, e) => b.Change(check.IsChecked == true);
                    editor.Children.Add(check);
                    return;
                case PropertyItemColor c:
                    Button swatch = new Button { Content = c.ValueString, Background = new SolidColorBrush(Color.FromArgb(c.Value.A, c.Value.R, c.Value.G, c.Value.B)) };
                    swatch.Click += (s, e) =>
                    {
                        using ColorPicker.ColorPickerDialog dialog = new ColorPicker.ColorPickerDialog { SelectedColor = c.Value };
                        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                        c.Change(dialog.SelectedColor);
                        swatch.Content = c.ValueString;
                        swatch.Background = new SolidColorBrush(Color.FromArgb(c.Value.A, c.Value.R, c.Value.G, c.Value.B));
                    };
                    editor.Children.Add(swatch);
                    return;
                case PropertyItemDropDownList l:
                    ComboBox combo = new ComboBox { ItemsSource = l.choices, SelectedIndex = l.ValueIndex >= 0 ? l.ValueIndex : l.choices.IndexOf(l.Value) };
                    combo.SelectionChanged += (s, e) => { if (combo.SelectedIndex >= 0 && combo.SelectedIndex != l.ValueIndex) l.Select(combo.SelectedIndex); };
                    editor.Children.Add(combo);
                    return;
                case PropertyItemImage img:
                    AddButton(editor, "...", () =>
                    {
                        OpenFileDialog dialog = new OpenFileDialog { Filter = "Image files|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|All files (*.*)|*.*" };
                        if (dialog.ShowDialog() == true) { box.Text = dialog.FileName; box.Commit(); }
                    });
                    if (img.ShowExpandButton && LoadImage(img.FileName) is ImageSource thumb)
                    {
                        Image preview = new Image { Source = thumb, Height = 48, HorizontalAlignment = HorizontalAlignment.Left };
                        DockPanel.SetDock(preview, Dock.Bottom);
                        editor.Children.Add(preview);
                    }
                    box = AddText(editor, img.FileName, s => { img.Change(s, LoadImage(s)); return true; });
                    return;
                case PropertyItemTemplate tp:
                    AddButton(editor, "Open", () => OpenTemplateButtonPressed?.Invoke(this, tp));
                    AddButton(editor, "...", () => Browse(box, "XAML Files|*.xaml", 1));
                    break;
                case PropertyItemFile f:
                    AddButton(editor, "...", () => Browse(box, f.Filter, f.FilterIndex));
                    break;
                case PropertyItemDirectory:
                    AddButton(editor, "...", () =>
                    {
                        OpenFolderDialog dialog = new OpenFolderDialog();
                        if (dialog.ShowDialog() == true) { box.Text = dialog.FolderName; box.Commit(); }
                    });
                    break;
                case PropertyItemInt32 i:
                    AddText(editor, i.ValueString, s =>
                    {
                        bool ok = int.TryParse(s, NumberStyles.Integer, CultureInfo.CurrentCulture, out int v) || int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
                        if (ok) i.Change(v);
                        return ok;
                    });
                    return;
                case PropertyItemDouble d:
                    AddText(editor, d.ValueString, s =>
                    {
                        bool ok = double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out double v) || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
                        if (ok) d.Change(v);
                        return ok;
                    });
                    return;
            }
            if (item is PropertyItemString str)
            {
                if (str.ShowExpandButton && (str.GetType() == typeof(PropertyItemString) || str is PropertyItemMemo))
                    AddButton(editor, "\u2026", () =>
                    {
                        string old = str.Value;
                        ExpandButtonPressed?.Invoke(this, str);
                        if (str is PropertyItemMemo && str.Value != old) str.Change(str.Value); // a memo edited there is applied by its own ValueChanged
                    });
                box = AddText(editor, str.Value, s => { str.Change(s); return true; }, str is PropertyItemMemo);
            }
        }

        private static void Browse(ValueBox box, string filter, int filterIndex)
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = filter, FilterIndex = Math.Max(1, filterIndex) };
            if (dialog.ShowDialog() == true) { box.Text = dialog.FileName; box.Commit(); }
        }

        private static void AddButton(PropertyEditor editor, string text, Action click)
        {
            Button button = new Button { Content = text, MinWidth = 22, Padding = new Thickness(3, 0, 3, 0) };
            button.Click += (s, e) => click();
            DockPanel.SetDock(button, Dock.Right);
            editor.Children.Add(button);
        }

        private static ValueBox AddText(PropertyEditor editor, string text, Func<string, bool> apply, bool multiline = false)
        {
            ValueBox box = new ValueBox { Text = text ?? string.Empty, Shown = text ?? string.Empty, Apply = apply, VerticalContentAlignment = VerticalAlignment.Center };
            if (multiline)
            {
                box.AcceptsReturn = true;
                box.TextWrapping = TextWrapping.Wrap;
                box.MaxHeight = 80;
                box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            box.LostKeyboardFocus += (s, e) => box.Commit();
            box.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter && !multiline) box.Commit();
                else if (e.Key == Key.Escape) box.Text = box.Shown;
            };
            editor.Children.Add(box);
            return box;
        }

        private static ImageSource LoadImage(string fileName)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName) || !System.IO.File.Exists(fileName)) return null;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(fileName, UriKind.Absolute);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception) { return null; }
        }

        /// <summary>A text editor that hands its text to the item when the edit ends.</summary>
        private sealed class ValueBox : TextBox
        {
            public string Shown;
            public Func<string, bool> Apply;

            public void Commit()
            {
                if (Text == Shown) return;
                if (Apply(Text)) Shown = Text;
                else Text = Shown;
            }
        }

        /// <summary>Orders the items by category key, keeping the list order inside a category.</summary>
        private sealed class CategoryOrder : IComparer
        {
            private readonly IList source;
            public CategoryOrder(IList source) { this.source = source; }

            public int Compare(object x, object y)
            {
                int c = string.CompareOrdinal((x as PropertyItemGeneric)?.CategoryKey, (y as PropertyItemGeneric)?.CategoryKey);
                return c != 0 ? c : source.IndexOf(x).CompareTo(source.IndexOf(y));
            }
        }

        private sealed class Rows : ItemsControl
        {
            private readonly PropertyGrid grid;
            public Rows(PropertyGrid grid) { this.grid = grid; }

            protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
            {
                base.PrepareContainerForItemOverride(element, item);
                if (element is ContentPresenter presenter && item is PropertyItemGeneric property)
                    presenter.Content = grid.CreateRow(property);
            }
        }
    }
}
