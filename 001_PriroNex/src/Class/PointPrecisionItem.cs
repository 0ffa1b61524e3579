using System.ComponentModel;
using System.Windows.Markup;

namespace PriroNex.Class
{
    /// <summary>
    /// Container that allow us to bind PointPrecision
    /// </summary>
    [ContentProperty("PointPrecision")]
    public class PointPrecisionItem : INotifyPropertyChanged
    {
        private PointPrecision _pointPrecision;

        public PointPrecision PointPrecision
        {
            get { return _pointPrecision; }
            set
            {
                if (value == _pointPrecision)
                    return;

                _pointPrecision = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PointPrecision"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
