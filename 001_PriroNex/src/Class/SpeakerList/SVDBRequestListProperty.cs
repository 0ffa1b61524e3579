namespace PriroNex
{
    public class SVDBRequestListProperty : SVListProperty
    {
        SVDBRequestList _SVDBRequestList;

        public SVDBRequestListProperty(SVDBRequestList SVDBRequestList)
            : base(SVDBRequestList)
        {
            _SVDBRequestList = SVDBRequestList;
        }

        public override void Dispose()
        {
            _SVDBRequestList = null;
            base.Dispose();
        }

        public string DataText
        {
            get { return _SVDBRequestList.DataText; }
            set { _SVDBRequestList.DataText = value.Trim(); }
        }

        public string SQLString
        {
            get { return _SVDBRequestList.SQLString; }
            set { _SVDBRequestList.SQLString = value; }
        }

        public int PollingTime
        {
            get { return _SVDBRequestList.PollingTime; }
            set { _SVDBRequestList.PollingTime = value; }
        }

        public bool LinkDataToVisibility
        {
            get { return _SVDBRequestList.LinkDataToVisibility; }
            set { _SVDBRequestList.LinkDataToVisibility = value; }
        }
    }
}
