/*
 * Carries the name of a loaded file as event data, fixed at construction and exposed read-only.
 */
using System;

namespace PriroNex
{
    public class EventArgsFileLoaded : EventArgs
    {
        private string    _fileName;

        public EventArgsFileLoaded(string fileName)
        {
            _fileName = fileName;
        }

        public string FileName
        {
            get { return _fileName; }
        }
    }
}
