using System;
using System.Windows;

namespace PriroNex.BaseClass
{
    /// <summary>
    /// Event data that carries one WPF Visibility value to handlers.
    /// </summary>
    public class VisibilityEventArgs : EventArgs
    {
        private Visibility _Visibility;
        /// <summary>
        /// Read-only, so the value is set once by the constructor and cannot change afterwards.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return _Visibility;
            }
        }

        public VisibilityEventArgs(Visibility visibility)
        {
            _Visibility = visibility;
        }
    }
}
