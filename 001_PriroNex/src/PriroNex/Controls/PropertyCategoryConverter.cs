using System;
using System.Globalization;
using System.Windows.Data;

namespace PriroNex.Controls
{
    /// <summary>
    /// Groups the property items by CategoryKey ("NN - Name"; NN orders the categories): the group shows the
    /// name without the order prefix.
    /// </summary>
    public class PropertyCategoryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = value as string ?? string.Empty;
            int dash = key.IndexOf(" - ", StringComparison.Ordinal);
            return dash > 0 && int.TryParse(key.Substring(0, dash), out _) ? key.Substring(dash + 3) : key;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
