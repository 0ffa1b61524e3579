using System.ComponentModel;
using System.Windows.Markup;

namespace PriroNex.Class
{
    /// <summary>
    /// Container that allow us to bind TimePrecision
    /// </summary>
    [ContentProperty("TimePrecision")]
    public class TimePrecisionItem : INotifyPropertyChanged
    {
        private TimePrecision _timePrecision;

        public TimePrecision TimePrecision
        {
            get { return _timePrecision; }
            set
            {
                // Optimization: no need to change
                if (value == _timePrecision)
                    return;

                // Change the value of the property
                _timePrecision = value;

                // Notifiy that the property has changed
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TimePrecision"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
