/*
 * Carries the name of a saved file as event data, stored as given and only readable afterwards.
 */
using System;

namespace PriroNex
{
    public class EventArgsFileSaved : EventArgs
    {
        private string _fileName;

        public EventArgsFileSaved(string fileName)
        {
            _fileName = fileName;
        }

        public string FileName
        {
            get { return _fileName; }
        }
    }
}
