using System;
using System.Windows;

namespace PriroNex.Class
{
    /// <summary>
    /// The SVControl.
    /// </summary>
    public class SVControl : UIElement
    {
        private string _diplayName;
        private Type _displayType;

        /// <summary>
        /// Construct the SVControl
        /// </summary>
        /// <param name="displayName">Display name</param>
        /// <param name="displayType">Display Type</param>
        public SVControl(string displayName, Type displayType)
        {
            _diplayName = displayName;
            _displayType = displayType;
        }
        public string DisplayName
        {
            get { return _diplayName; }
            set { _diplayName = value; }
        }

        public Type DisplayType => _displayType;
    }
}
