/*
 * Declares a control whose whole look comes from a default style keyed on its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace adorners
{
    public class SizeChrome : Control
    {
        static SizeChrome() { DefaultStyleKeyProperty.OverrideMetadata(typeof(SizeChrome), new FrameworkPropertyMetadata(typeof(SizeChrome))); }
    }
}
