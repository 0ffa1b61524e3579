/*
 * Exposes a fixed set of an SVDataControlPanel's settings as properties: each getter and setter
 * forwards straight to the wrapped panel, so any edit made here changes the panel itself at once.
 * The panel reference is taken in the constructor and cleared in Dispose before the base class is
 * disposed. After Dispose the properties must not be read or written, since every accessor
 * dereferences the cleared field. The class keeps no value of its own.
 */
using Newtonsoft.Json;

namespace PriroNex
{
    public class SVDataControlPanelProperty : SVProperty
    {
        /// <summary>
        /// Wrapped panel; every property below reads and writes through it, and Dispose sets it to
        /// null.
        /// </summary>
        SVDataControlPanel _SVDataControlPanel;

        public SVDataControlPanelProperty(SVDataControlPanel SVDataControlPanel)
            : base(SVDataControlPanel)
        {
            _SVDataControlPanel = SVDataControlPanel;
        }

        public override void Dispose()
        {
            // Dropped before base.Dispose so this object no longer keeps the panel reachable.
            _SVDataControlPanel = null;
            base.Dispose();
        }

        /// <summary>
        /// Read and written as a plain string; this class applies no check to it.
        /// </summary>
        public string SourceReference
        {
            get { return _SVDataControlPanel.SourceReference; }
            set { _SVDataControlPanel.SourceReference = value; }
        }

        public int Row
        {
            get { return _SVDataControlPanel.Row; }
            set { _SVDataControlPanel.Row = value; }
        }

        public int Column
        {
            get { return _SVDataControlPanel.Column; }
            set { _SVDataControlPanel.Column = value; }
        }

        public MiSpeakerTypeEnum MiSpeakerType
        {
            get { return _SVDataControlPanel.MiSpeakerType; }
            set { _SVDataControlPanel.MiSpeakerType = value; }
        }

        public MiSpeakerDataTypeEnum MiSpeakerDataType
        {
            get { return _SVDataControlPanel.MiSpeakerDataType; }
            set { _SVDataControlPanel.MiSpeakerDataType = value; }
        }


        public MiSpeakerDataListTypeEnum MiSpeakerDataListType
        {
            get { return _SVDataControlPanel.MiSpeakerDataListType; }
            set { _SVDataControlPanel.MiSpeakerDataListType = value; }
        }

        public System.Drawing.Color BackgroundBestColor
        {
            get { return _SVDataControlPanel.BackgroundBestColor; }
            set { _SVDataControlPanel.BackgroundBestColor = value; }
        }

        /// <summary>
        /// Exposed as BackgroundBestImage but mapped to the panel's
        /// BackgroundBestImageSourceString, so both names refer to the same stored value.
        /// </summary>
        public string BackgroundBestImage
        {
            get { return _SVDataControlPanel.BackgroundBestImageSourceString; }
            set { _SVDataControlPanel.BackgroundBestImageSourceString = value; }
        }

        public string BackgroundBestFileXamlTemplate
        {
            get { return _SVDataControlPanel.BackgroundBestFileXamlTemplate; }
            set { _SVDataControlPanel.BackgroundBestFileXamlTemplate = value; }
        }

        public bool LinkDataToVisibility
        {
            get { return _SVDataControlPanel.LinkDataToVisibility; }
            set { _SVDataControlPanel.LinkDataToVisibility = value; }
        }

        public string Condition
        {
            get { return _SVDataControlPanel.Condition; }
            set { _SVDataControlPanel.Condition = value; }
        }
    }
}
