/*
 * Draws a one-pixel light gray bar as wide as the nearest enclosing WrapPanel, so it fills a whole
 * row and pushes later items onto the next line.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PriroNex.Controls
{
    public class NewLine : Panel
    {
        public NewLine()
            : base()
        {
            this.Background = new SolidColorBrush(Colors.LightGray);
            this.Height = 1;

            Binding bind = new Binding("ActualWidth");
            // Level 1 picks the closest WrapPanel ancestor; with none, the binding finds no source
            // and Width keeps its default.
            bind.RelativeSource = new System.Windows.Data.RelativeSource(RelativeSourceMode.FindAncestor, typeof(WrapPanel), 1);
            BindingOperations.SetBinding(this, NewLine.WidthProperty, bind);
        }
    }
}
