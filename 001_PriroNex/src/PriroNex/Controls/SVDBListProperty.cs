/*
 * Property-sheet wrapper for SVDBList: adds the query text, the polling time and the
 * data-visibility link to the list properties, forwarding each one unchanged to the wrapped
 * control.
 */
namespace PriroNex
{
    public class SVDBListProperty : SVListProperty
    {
        SVDBList _SVDBList;

        public SVDBListProperty(SVDBList SVDBList)
            : base(SVDBList)
        {
            _SVDBList = SVDBList;
        }

        public string SQLString
        {
            get { return _SVDBList.SQLString; }
            set { _SVDBList.SQLString = value; }
        }

        public int PollingTime
        {
            get { return _SVDBList.PollingTime; }
            set { _SVDBList.PollingTime = value; }
        }

        public bool LinkDataToVisibility
        {
            get { return _SVDBList.LinkDataToVisibility; }
            set { _SVDBList.LinkDataToVisibility = value; }
        }
    }
}
