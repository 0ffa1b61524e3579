/*
 * Exposes the settings of one SVDataControl as plain properties, each reading from and writing to
 * that control with no copy or caching of its own. The constructor passes the control to the
 * SVProperty base and also keeps a typed reference for these accessors. Dispose drops that
 * reference before disposing the base, so the properties are usable only between construction and
 * Dispose.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using System.Xml.Serialization;

namespace PriroNex
{
    public class SVDataControlProperty : SVProperty
    {
        /// <summary>
        /// Typed handle used by every accessor below; it is null after Dispose, so any property get
        /// or set after that throws NullReferenceException.
        /// </summary>
        private SVDataControl _SVDataControl;

        public SVDataControlProperty(SVDataControl SVDataControl)
            : base(SVDataControl)
        {
            _SVDataControl = SVDataControl;
        }

        public override void Dispose()
        {
            // Cleared before base.Dispose so this wrapper no longer holds the control once it is
            // disposed.
            this._SVDataControl = null;
            base.Dispose();
        }

        // Text - property editor
        public string Text
        {
            // Each read goes to the control, so the value shown is always the control's current
            // state even if the control was changed elsewhere.
            get { return _SVDataControl.Text; }
            set { _SVDataControl.Text = value; }
        }

        // SourceReference
        public string SourceReference
        {
            get { return _SVDataControl.SourceReference; }
            set { _SVDataControl.SourceReference = value; }
        }

        // Row
        public int Row
        {
            // No range check is done here: any int, negative included, is forwarded to the control
            // unchanged, and the same holds for Column.
            get { return _SVDataControl.Row; }
            set { _SVDataControl.Row = value; }
        }

        // Column
        public int Column
        {
            get { return _SVDataControl.Column; }
            set { _SVDataControl.Column = value; }
        }

        // MiSpeakerType
        public MiSpeakerTypeEnum MiSpeakerType
        {
            get { return _SVDataControl.MiSpeakerType; }
            set { _SVDataControl.MiSpeakerType = value; }
        }

        // MiSpeakerDataType
        public MiSpeakerDataTypeEnum MiSpeakerDataType
        {
            get { return _SVDataControl.MiSpeakerDataType; }
            set { _SVDataControl.MiSpeakerDataType = value; }
        }

        // MiSpeakerDataListType
        public MiSpeakerDataListTypeEnum MiSpeakerDataListType
        {
            get { return _SVDataControl.MiSpeakerDataListType; }
            set { _SVDataControl.MiSpeakerDataListType = value; }
        }

        // LinkDataToVisibility - property editor
        public bool LinkDataToVisibility
        {
            get { return _SVDataControl.LinkDataToVisibility; }
            set { _SVDataControl.LinkDataToVisibility = value; }
        }

        // Condition - property editor
        public string Condition
        {
            get { return _SVDataControl.Condition; }
            set { _SVDataControl.Condition = value; }
        }

        /*
         * Color
         */

        // BackgroundBestColor - property editor
        public System.Drawing.Color BackgroundBestColor
        {
            // Fully qualified as System.Drawing.Color, so this exposes the GDI color type rather
            // than the WPF Color from the imported System.Windows.Media namespace.
            get { return _SVDataControl.BackgroundBestColor; }
            set { _SVDataControl.BackgroundBestColor = value; }
        }

        // BackgroundBestImage - property editor
        public string BackgroundBestImage
        {
            // The public name differs from the control member: BackgroundBestImage reads and
            // writes the control's BackgroundBestImageSourceString, so anything binding by name
            // sees the shorter one.
            get { return _SVDataControl.BackgroundBestImageSourceString; }
            set { _SVDataControl.BackgroundBestImageSourceString = value; }
        }

        // BackgroundBestFileXamlTemplate - property editor
        public string BackgroundBestFileXamlTemplate
        {
            get { return _SVDataControl.BackgroundBestFileXamlTemplate; }
            set { _SVDataControl.BackgroundBestFileXamlTemplate = value; }
        }

        // ForcedTextAlignment - property editor
        public Alignment ForcedTextAlignment
        {
            get { return _SVDataControl.ForcedTextAlignment; }
            set { _SVDataControl.ForcedTextAlignment = value; }
        }

        // UseNationFlag - property editor
        public bool UseNationFlag
        {
            get { return _SVDataControl.UseNationFlag; }
            set { _SVDataControl.UseNationFlag = value; }
        }

        // ResizeFontOnString - property editor
        public bool ResizeFontOnString
        {
            get { return _SVDataControl.ResizeFontOnString; }
            set { _SVDataControl.ResizeFontOnString = value; }
        }

        // ResizeFontOnStringMode
        public ResizeFontOnStringModeEnum ResizeFontOnStringMode
        {
            // Forwarded on its own; setting it here does not change ResizeFontOnString.
            get { return _SVDataControl.ResizeFontOnStringMode; }
            set { _SVDataControl.ResizeFontOnStringMode = value; }
        }

        /*
         * Data image property editor
         */

        // ImageDirectory - Specify the directory in which data images are located.
        public string ImageDirectory
        {
            // The directory string is handed to the control as given, with no check here that the
            // path exists or is well formed.
            get { return _SVDataControl.ImageDirectory; }
            set { _SVDataControl.ImageDirectory = value; }
        }
    }
}
