/*
 * Wraps an SVDockPanel so its ControlDock setting can be read and changed through an SVProperty
 * object; the value goes straight to the panel and is not stored here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PriroNex
{
    public class SVDockPanelProperty : SVProperty
    {
        private SVDockPanel _SVDockPanel;

        public SVDockPanelProperty(SVDockPanel SVDockPanel)
            : base(SVDockPanel)
        {
            _SVDockPanel = SVDockPanel;
        }

        public override void Dispose()
        {
            // After this, reading or setting ControlDock throws NullReferenceException.
            _SVDockPanel = null;
            base.Dispose();
        }

        public Dock ControlDock
        {
            get
            {
                return _SVDockPanel.ControlDock;
            }
            set
            {
                _SVDockPanel.ControlDock = value;
            }
        }
    }
}
