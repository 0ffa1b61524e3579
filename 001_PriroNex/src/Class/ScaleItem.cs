/*
 * Wraps one double in an object that raises PropertyChanged for "Value" whenever the number
 * changes, so a binding can follow it.
 */
using System.ComponentModel;
using System.Windows.Markup;

namespace PriroNex.Class
{
    /// <summary>
    /// Container that allow us to bind a scale value
    /// </summary>
    [ContentProperty("Value")]
    public class ScaleItem : INotifyPropertyChanged
    {
        private double _value = 0;

        public double Value
        {
            get { return _value; }
            set
            {
                // Setting the same number again raises no event.
                if (_value != value)
                {
                    _value = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
