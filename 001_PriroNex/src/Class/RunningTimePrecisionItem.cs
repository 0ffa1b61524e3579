using System.ComponentModel;
using System.Windows.Markup;

namespace PriroNex.Class
{
    /// <summary>
    /// Container that allow us to bind RunningTimePrecision
    /// </summary>
    [ContentProperty("RunningTimePrecision")]
    public class RunningTimePrecisionItem : INotifyPropertyChanged
    {
        private RunningTimePrecision _runningTimePrecision;

        public RunningTimePrecision RunningTimePrecision
        {
            get { return _runningTimePrecision; }
            set
            {
                // Optimization: no need to change
                if (value == _runningTimePrecision)
                    return;

                // Change the value of the property
                _runningTimePrecision = value;

                // Notifiy that the property has changed
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RunningTimePrecision"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
