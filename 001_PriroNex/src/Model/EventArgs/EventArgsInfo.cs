/*
 * Carries an info string as event data, set in the constructor only.
 */
using System;

namespace PriroNex
{
    public class EventArgsInfo : EventArgs
    {
        private string    _info;

        public EventArgsInfo(string info)
        {
            _info = info;
        }

        public string Info
        {
            get { return _info; }
        }
    }
}
