namespace PriroNex
{
    public class SVDBPanelProperty : SVPanelProperty
    {
        private SVDBPanel _SVDBPanel;

        public SVDBPanelProperty(SVDBPanel SVDBPanel)
            : base(SVDBPanel)
        {
            _SVDBPanel = SVDBPanel;
        }

        public override void Dispose()
        {
            _SVDBPanel = null;
            base.Dispose();
        }

        public string SQLString
        {
            get { return _SVDBPanel.SQLString; }
            set { _SVDBPanel.SQLString = value; }
        }

        public int PollingTime
        {
            get { return _SVDBPanel.PollingTime; }
            set { _SVDBPanel.PollingTime = value; }
        }

        public bool LinkDataToVisibility
        {
            get { return _SVDBPanel.LinkDataToVisibility; }
            set { _SVDBPanel.LinkDataToVisibility = value; }
        }

        public string Condition
        {
            get { return _SVDBPanel.Condition; }
            set { _SVDBPanel.Condition = value; }
        }

        public string DataText
        {
            get { return _SVDBPanel.DataText; }
            set { _SVDBPanel.DataText = value; }
        }
    }
}
