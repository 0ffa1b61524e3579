/*
 * Exposes a text control's alignment, text and font-resizing settings as a property object,
 * passing every get and set straight to the wrapped control. The constructor subscribes to the
 * control's PropertyChanged through ThreadedWeakEventManager, Dispose unsubscribes, and a DataText
 * change raises a refresh.
 */
using System;
using PriroNex.BaseClass;
using System.ComponentModel;
using System.Windows;

namespace PriroNex
{
    public class SVTextProperty : SVScrollingControlProperty
    {
        private SVText _SVText = null;

        public SVTextProperty(SVText SVText)
            : base(SVText)
        {
            _SVText = SVText;
            // Dispose removes this handler with identical type arguments, source and event name,
            // so the two calls must stay matched.
            ThreadedWeakEventManager.AddHandler<SVText, PropertyChangedEventArgs>(this, _SVText, "PropertyChanged", SVText_PropertyChanged);
        }

        public override void Dispose()
        {
            ThreadedWeakEventManager.RemoveHandler<SVText, PropertyChangedEventArgs>(this, _SVText, "PropertyChanged", SVText_PropertyChanged);
            // Cleared after unsubscribing, so any property accessor used after Dispose throws
            // NullReferenceException.
            _SVText = null;
            base.Dispose();
        }

        private void SVText_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only DataText changes trigger a refresh, and SVDBTextProperty instances never
            // refresh from this handler.
            if (e.PropertyName == "DataText" && !(this is SVDBTextProperty))
            {
                OnRefreshProperty(this, new EventArgs());
            }
        }

        public Alignment TextAligment
        {
            get { return _SVText.TextAlignment; }
            set { _SVText.TextAlignment = value; }
        }

        public string DataText
        {
            get { return _SVText.DataText; }
            set { _SVText.DataText = value; }
        }

        public bool ResizeFontOnString
        {
            get { return _SVText.ResizeFontOnString; }
            set { _SVText.ResizeFontOnString = value; }
        }

        public ResizeFontOnStringModeEnum ResizeFontOnStringMode
        {
            get { return _SVText.ResizeFontOnStringMode; }
            set { _SVText.ResizeFontOnStringMode = value; }
        }
    }
}
