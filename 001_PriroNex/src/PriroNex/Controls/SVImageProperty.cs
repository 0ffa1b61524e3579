/*
 * Exposes the FileName and DirectoryName of an SVImage through an SVProperty object. Each get and
 * set goes straight to the image, with no checks and no copy kept here. Dispose clears the
 * reference, then disposes the base.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PriroNex
{
    public class SVImageProperty : SVProperty
    {
        private SVImage _SVImage;

        public SVImageProperty(SVImage SVImage)
            : base(SVImage)
        {
            _SVImage = SVImage;
        }

        public string FileName
        {
            get
            {
                return _SVImage.FileName;
            }
            set
            {
                _SVImage.FileName = value;
            }
        }

        public string DirectoryName
        {
            get
            {
                return _SVImage.DirectoryName;
            }
            set
            {
                _SVImage.DirectoryName = value;
            }
        }

        public override void Dispose()
        {
            // Once this reference is cleared, both properties above throw NullReferenceException.
            _SVImage = null;
            base.Dispose();
        }
    }
}
