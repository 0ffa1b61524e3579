/*
 * Carries a text string as event data, set once and exposed read-only.
 */
using System;

namespace PriroNex
{
    public class EventArgsText : EventArgs
    {
        private string _text;

        public EventArgsText(string text)
        {
            _text = text;
        }

        public string Text
        {
            get { return _text; }
        }
    }
}
