/*
 * Wraps the element being removed as an event payload; it is set once in the constructor and read
 * through UIElement.
 */
using System;
using System.Windows;

namespace PriroNex
{
    public class EventArgsControlRemoved : EventArgs
    {
        private FrameworkElement    _uiElement;

        public EventArgsControlRemoved(FrameworkElement uiElement)
        {
            _uiElement = uiElement;
        }

        public FrameworkElement UIElement
        {
            get { return _uiElement; }
        }
    }
}
