namespace PriroNex
{
    public class SVPanelProperty : SVProperty
    {
        private SVPanel _SVPanel;

        public SVPanelProperty(SVPanel SVPanel)
            : base(SVPanel)
        {
            _SVPanel = SVPanel;
        }

        public override void Dispose()
        {
            _SVPanel = null;
            base.Dispose();
        }

        public bool AnimateChildren
        {
            get { return _SVPanel.AnimateChildren; }
            set { _SVPanel.AnimateChildren = value; }
        }
    }
}
