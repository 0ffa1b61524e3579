/*
 * Exposes a scrolling control's rate, continuous flag and direction as a separate property object.
 * Each getter and setter reads or writes the wrapped control directly, so edits take effect on the
 * control at once. The wrapper holds no values of its own.
 */
using System.Windows.Controls;
using PriroNex.BaseClass;
using Newtonsoft.Json;
using System.Windows;
using System.Web;
using SkiaSharp;

namespace PriroNex
{
    public class SVScrollingControlProperty : SVProperty
    {
        private SVScrollingControl _SVScrollingControl;

        public SVScrollingControlProperty(SVScrollingControl SVScrollingControl)
            : base(SVScrollingControl)
        {
            _SVScrollingControl = SVScrollingControl;
        }

        public override void Dispose()
        {
            // Drops the reference to the control, so the accessors below must not be used after
            // Dispose.
            _SVScrollingControl = null;
            base.Dispose();
        }

        public double ScrollingRate
        {
            get { return _SVScrollingControl.ScrollingRate; }
            set { _SVScrollingControl.ScrollingRate = value; }
        }
        public bool ScrollingContinuous
        {
            get { return _SVScrollingControl.ScrollingContinuous; }
            set { _SVScrollingControl.ScrollingContinuous = value; }
        }

        /// <summary>
        /// Forwards to the control's Direction member, which has a different name from this
        /// property.
        /// </summary>
        public TickerDirection ScrollingDirection
        {
            get { return _SVScrollingControl.Direction; }
            set { _SVScrollingControl.Direction = value; }
        }
    }
}
