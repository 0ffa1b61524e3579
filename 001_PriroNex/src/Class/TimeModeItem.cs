using System.ComponentModel;
using System.Windows.Markup;

namespace PriroNex.Class
{
    /// <summary>
    /// Container that allow us to bind TimeMode
    /// </summary>
    [ContentProperty("TimeMode")]
    public class TimeModeItem : INotifyPropertyChanged
    {
        private TimeMode _timeMode;

        public TimeMode TimeMode
        {
            get { return _timeMode; }
            set
            {
                // Optimization: no need to change
                if (value == _timeMode)
                    return;

                // Change the value of the property
                _timeMode = value;

                // Notifiy that the property has changed
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TimeMode"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
