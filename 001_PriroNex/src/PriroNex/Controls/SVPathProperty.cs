/*
 * Exposes an SVPath as an SVProperty by forwarding six properties straight to the wrapped object.
 * A PropertyChanged subscription made in the constructor turns the wrapped object's DataText
 * changes into a refresh of this property. Dispose removes that subscription and drops the
 * reference, so no accessor may be used afterwards.
 */
using System;

namespace PriroNex
{
    public class SVPathProperty:SVProperty
    {
        /// <summary>
        /// The wrapped path that every accessor reads and writes; it is null after Dispose.
        /// </summary>
        SVPath _SVPath;

        public SVPathProperty(SVPath SVPath) : base(SVPath)
        {
            _SVPath = SVPath;

            // Subscribes by event name with the same handler that Dispose later passes to
            // RemoveHandler.
            ThreadedWeakEventManager.AddHandler<SVPath, System.ComponentModel.PropertyChangedEventArgs>(this, SVPath, "PropertyChanged", new EventHandler<System.ComponentModel.PropertyChangedEventArgs>(SVPath_PropertyChanged));
        }

        void SVPath_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only DataText changes trigger a refresh; changes to any other property name are
            // ignored.
            if (e.PropertyName == "DataText")
                OnRefreshProperty(this, new EventArgs());
        }

        public override void Dispose()
        {
            // This runs before the field is cleared, because removal needs the same source
            // instance that was subscribed.
            ThreadedWeakEventManager.RemoveHandler<SVPath, System.ComponentModel.PropertyChangedEventArgs>(this, _SVPath, "PropertyChanged", new EventHandler<System.ComponentModel.PropertyChangedEventArgs>(SVPath_PropertyChanged));

            _SVPath = null;

            base.Dispose();
        }

        /// <summary>
        /// Accessors forward directly with no validation; any change notification comes from SVPath
        /// itself.
        /// </summary>
        public string DirectoryName 
        {
            get
            {
                return _SVPath.DirectoryName;
            }
            set
            {
                _SVPath.DirectoryName = value;
            }
        }

        public int Increment
        {
            get
            {
                return _SVPath.Increment;
            }
            set
            {
                _SVPath.Increment = value;
            }
        }

        public int MaxTime
        {
            get
            {
                return _SVPath.MaxTime;
            }
            set
            {
                _SVPath.MaxTime = value;
            }
        }

        public string DataText
        {
            get
            {
                return _SVPath.DataText;
            }
            set
            {
                _SVPath.DataText = value;
            }
        }

        public bool ConnectRunningTime
        {
            get
            {
                return _SVPath.ConnectRunningTime;
            }
            set
            {
                _SVPath.ConnectRunningTime = value;
            }
        }

        public int MaxPerc
        {
            get
            {
                return _SVPath.MaxPerc;
            }
            set
            {
                _SVPath.MaxPerc = value;
            }
        }
    }
}
