/*
 * Property-sheet wrapper for SVDBImage: adds the query text, the polling time and the
 * data-visibility link to the image properties, each forwarding get and set straight to the
 * wrapped control.
 */
namespace PriroNex
{
    public class SVDBImageProperty : SVImageProperty
    {
        SVDBImage _SVDBImage;

        public SVDBImageProperty(SVDBImage SVDBImage)
            : base(SVDBImage)
        {
            _SVDBImage = SVDBImage;
        }

        /// <summary>
        /// Changing this changes the query that SVDBImage runs on its next update.
        /// </summary>
        public string SQLString
        {
            get { return _SVDBImage.SQLString; }
            set { _SVDBImage.SQLString = value; }
        }

        public int PollingTime
        {
            get { return _SVDBImage.PollingTime; }
            set { _SVDBImage.PollingTime = value; }
        }

        public bool LinkDataToVisibility
        {
            get { return _SVDBImage.LinkDataToVisibility; }
            set { _SVDBImage.LinkDataToVisibility = value; }
        }
    }
}
