/*
 * Exposes settings of an SVDBText control through a property object. Each property reads from and
 * writes to the wrapped control directly, so no value is held here and a change reaches the
 * control at once. The constructor gives the same control to the SVTextProperty base and keeps a
 * typed reference for these members. Dispose clears that reference before disposing the base.
 */
namespace PriroNex
{
    public class SVDBTextProperty : SVTextProperty
    {
        private SVDBText _SVDBText;

        public SVDBTextProperty(SVDBText SVDBText)
            : base(SVDBText)
        {
            // Kept with its own type so the members below reach it without a cast; the base
            // receives the same instance.
            _SVDBText = SVDBText;
        }

        public override void Dispose()
        {
            // Once this is cleared, every getter and setter in this class throws
            // NullReferenceException, so none may be used after Dispose.
            _SVDBText = null;
            base.Dispose();
        }

        public string SQLString
        {
            get
            {
                return _SVDBText.SQLString;
            }
            set
            {
                _SVDBText.SQLString = value;
            }
        }

        public int PollingTime
        {
            get
            {
                return _SVDBText.PollingTime;
            }
            set
            {
                _SVDBText.PollingTime = value;
            }
        }

        public bool UseNationFlag
        {
            get
            {
                return _SVDBText.UseNationFlag;
            }
            set
            {
                _SVDBText.UseNationFlag = value;
            }
        }

        public bool LinkDataToVisibility
        {
            get
            {
                return _SVDBText.LinkDataToVisibility;
            }
            set
            {
                _SVDBText.LinkDataToVisibility = value;
            }
        }

        public string Condition
        {
            get
            {
                return _SVDBText.Condition;
            }
            set
            {
                _SVDBText.Condition = value;
            }
        }
    }
}
