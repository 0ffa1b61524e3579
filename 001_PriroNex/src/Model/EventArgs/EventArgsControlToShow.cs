/*
 * Wraps the element to show as an event payload; the constructor stores it as given, and UIElement
 * reads it back.
 */
using System;
using System.Windows;

namespace PriroNex
{
    public class EventArgsControlToShow : EventArgs
    {
        private FrameworkElement    _uiElement;

        public EventArgsControlToShow(FrameworkElement uiElement)
        {
            _uiElement = uiElement;
        }

        public FrameworkElement UIElement
        {
            get { return _uiElement; }
        }
    }
}
