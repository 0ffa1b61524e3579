using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PriroNex
{
    public enum SortType { None, Ascending, Descending }

    /// <summary>The heading of a DataGridPCtrls column.</summary>
    public class Header
    {
        public Header(Column column, string text) { Column = column; Text = text; }
        public Column Column { get; }
        public string Text { get; set; }
    }

    /// <summary>A column of DataGridPCtrls: its heading, the kind of its cells and their width.</summary>
    public class Column
    {
        private readonly Controls.DataGridPCtrls grid;
        private double width;

        internal Column(Controls.DataGridPCtrls grid, int index, string header, ColumnType type, double width)
        {
            this.grid = grid;
            Index = index;
            Header = new Header(this, header);
            Type = type;
            this.width = width;
        }

        public int Index { get; }
        public Header Header { get; }
        public ColumnType Type { get; }
        public double Width { get => width; set { width = value; grid.ApplyWidth(this); } }
    }
}

namespace PriroNex.Controls
{
    /// <summary>A combo-box entry: shows Text, carries Value.</summary>
    public class Item
    {
        public Item(string text, object value) { Text = text; Value = value; }
        public string Text { get; }
        public object Value { get; }
        public override string ToString() => Text;
    }

    /// <summary>An editable grid whose cells are controls chosen by the column's ColumnType.</summary>
    public class DataGridPCtrls : UserControl
    {
        private readonly List<Column> columns = new List<Column>();
        private readonly StackPanel rows = new StackPanel();

        public DataGridPCtrls()
        {
            Content = new ScrollViewer { Content = rows, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public void AddColumn(string header, ColumnType type, int width)
        {
            Column column = new Column(this, columns.Count, header, type, width);
            columns.Add(column);
            foreach (StackPanel row in rows.Children)
                row.Children.Add(CreateCell(column));
        }

        public Column GetColumn(int index) => columns[index];

        /// <summary>Adds a row at the 1-based position, or at the end when position is null or out of range.</summary>
        public void AddRow(int? position)
        {
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (Column column in columns)
                row.Children.Add(CreateCell(column));
            int count = RowCount();
            rows.Children.Insert(position >= 1 && position <= count + 1 ? position.Value - 1 : count, row);
            Renumber();
        }

        /// <summary>Removes the row at the 1-based position.</summary>
        public void RemoveRow(int position)
        {
            if (position < 1 || position > RowCount())
                return;
            rows.Children.RemoveAt(position - 1);
            Renumber();
        }

        public int RowCount() => rows.Children.Count;

        public int GetRowCount(int column) => column >= 0 && column < columns.Count ? rows.Children.Count : 0;

        public FrameworkElement GetControl(int row, int column)
        {
            if (row < 0 || row >= rows.Children.Count || column < 0 || column >= columns.Count)
                return null;
            return (FrameworkElement)((StackPanel)rows.Children[row]).Children[column];
        }

        public void SetRowDetails(int row, object[] data)
        {
            for (int i = 0; data != null && i < data.Length && i < columns.Count; i++)
            {
                switch (GetControl(row, i))
                {
                    case Label label: label.Content = data[i]; break;
                    case ComboBox combo:
                        combo.SelectedIndex = -1;
                        for (int j = 0; j < combo.Items.Count; j++)
                            if (Equals(combo.Items[j], data[i]) || combo.Items[j]?.ToString() == data[i]?.ToString()) { combo.SelectedIndex = j; break; }
                        break;
                    case TextBox text: text.Text = data[i]?.ToString() ?? string.Empty; break;
                }
            }
        }

        /// <summary>Gives the values of the row's cells (Label content, ComboBox selected item, text...), or null.</summary>
        public void GetRowDetails(int row, out object[] data)
        {
            data = null;
            if (row < 0 || row >= rows.Children.Count)
                return;
            data = new object[columns.Count];
            for (int i = 0; i < columns.Count; i++)
            {
                data[i] = GetControl(row, i) switch
                {
                    Label label => label.Content,
                    ComboBox combo => combo.SelectedItem,
                    TextBox text => text.Text,
                    _ => null
                };
            }
        }

        internal void ApplyWidth(Column column)
        {
            foreach (StackPanel row in rows.Children)
                ((FrameworkElement)row.Children[column.Index]).Width = column.Width;
        }

        private static FrameworkElement CreateCell(Column column)
        {
            FrameworkElement cell = column.Type switch
            {
                ColumnType.Index => new Label { Padding = new Thickness(2) },
                ColumnType.ComboBox => new ComboBox(),
                ColumnType.MaskedTextBox => new MaskedTextBox(),
                _ => new TextBox()
            };
            cell.Width = column.Width;
            cell.Margin = new Thickness(0, 1, 0, 1);
            return cell;
        }

        /// <summary>Index columns show the row number.</summary>
        private void Renumber()
        {
            foreach (Column column in columns)
                if (column.Type == ColumnType.Index)
                    for (int r = 0; r < rows.Children.Count; r++)
                        ((Label)GetControl(r, column.Index)).Content = (r + 1).ToString();
        }
    }
}
