/*
 * Exposes a wrapped SVRequestList's DataText, trimming it on write, and calls OnRefreshProperty
 * whenever the list reports a DataText change. The handler is attached in the constructor and
 * detached in Dispose before the reference is cleared.
 */
using System;
using PriroNex.BaseClass;
using System.ComponentModel;

namespace PriroNex
{
    public class SVRequestListProperty : SVListProperty
    {
        SVRequestList _SVRequestList;

        public SVRequestListProperty(SVRequestList SVRequestList)
            : base(SVRequestList)
        {
            _SVRequestList = SVRequestList;

            ThreadedWeakEventManager.AddHandler<SVRequestList, PropertyChangedEventArgs>(this, _SVRequestList, "PropertyChanged", SVRequestList_PropertyChanged);
        }

        public override void Dispose()
        {
            // Runs while _SVRequestList still holds the list, so the same source used when
            // subscribing is passed to the removal.
            ThreadedWeakEventManager.RemoveHandler<SVRequestList, PropertyChangedEventArgs>(this, _SVRequestList, "PropertyChanged", SVRequestList_PropertyChanged);

            _SVRequestList = null;
            base.Dispose();
        }

        void SVRequestList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Controlla se la proprietà modificata è DataText
            if (e.PropertyName == "DataText")
            {
                OnRefreshProperty(this, new EventArgs());
            }
        }

        public string DataText
        {
            get { return _SVRequestList.DataText; }
            set
            {
                // For example "  abc " is stored as "abc"; a null value throws here before
                // reaching the list.
                _SVRequestList.DataText = value.Trim();
            }
        }
    }
}
