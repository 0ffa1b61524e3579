/*
 * Plain data holders: a named command list with a visibility flag, and an event that pairs one
 * command with a control, timing and last value.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace PriroNex
{
    public class CommandList
    {
        public string ElementName { get; set; }
        public bool MacroVisibility { get; set; }
        /// <summary>
        /// Starts empty, so callers can add commands without a null check.
        /// </summary>
        public List<CommandIndex> Commands = new List<CommandIndex>();

    }

    public class CommandEvent
    {
        public CommandIndex Command {  get; set; }
        public string ControlName { get; set; }
        public TimeSpan StartTime {  get; set; }
        public TimeSpan RepetitionTime { get; set; }
        public string LastValue { get; set; }
        public WindowType WindowType { get; set; }

        public CommandEvent()
        {
            // Both strings start empty rather than null.
            ControlName = string.Empty;
            LastValue = string.Empty;
        }
    }
}
