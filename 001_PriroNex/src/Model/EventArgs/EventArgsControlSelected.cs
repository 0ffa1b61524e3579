/*
 * Wraps the selected element as an event payload; the constructor stores it unchecked and
 * UIElement only returns it.
 */
using System;
using System.Windows;

namespace PriroNex
{
    public class EventArgsControlSelected : EventArgs
    {
        private FrameworkElement    _uiElement;

        public EventArgsControlSelected(FrameworkElement uiElement)
        {
            _uiElement = uiElement;
        }

        public FrameworkElement UIElement
        {
            get { return _uiElement; }
        }
    }
}
