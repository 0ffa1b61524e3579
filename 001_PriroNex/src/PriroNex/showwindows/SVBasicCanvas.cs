using System.Windows;
using System.Windows.Controls;

namespace PriroNex
{
    /// <summary>
    /// Root canvas of the Preview and Play windows. CommandButtons holds the page's macro set (Base64) and is saved with the page XAML.
    /// </summary>
    public class SVBasicCanvas : Canvas
    {
        public static readonly DependencyProperty CommandButtonsProperty = DependencyProperty.Register("CommandButtons", typeof(string), typeof(SVBasicCanvas), new FrameworkPropertyMetadata(null));

        public string CommandButtons
        {
            get { return (string)GetValue(CommandButtonsProperty); }
            set { SetValue(CommandButtonsProperty, value); }
        }
    }
}
