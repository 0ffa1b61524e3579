using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;

namespace PriroNex
{
    /// <summary>
    /// Helpers of the live data feed: fixed-column fields of the timing records, waits that keep the UI alive.
    /// </summary>
    public static partial class GenericFunctions
    {
        /// <summary>The character at <paramref name="index"/>.</summary>
        public static char ParseCharFromString(string s, int index)
        {
            return s[index];
        }

        /// <summary>The number in the field of <paramref name="length"/> characters at <paramref name="start"/>; blanks count as 0.</summary>
        public static int ParseNumberFromString(string s, int start, int length)
        {
            return int.TryParse(ParseStringNumberFromString(s, start, length), out int n) ? n : 0;
        }

        /// <summary>The digits of the field of <paramref name="length"/> characters at <paramref name="start"/>, blanks read as '0'.</summary>
        public static string ParseStringNumberFromString(string s, int start, int length)
        {
            return s.Substring(start, length).Replace(' ', '0');
        }

        /// <summary>Waits <paramref name="ms"/> milliseconds; on a dispatcher thread it keeps handling the queue meanwhile.</summary>
        public static void Wait(double ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            bool pump = Dispatcher.FromThread(Thread.CurrentThread) != null;
            while (watch.Elapsed.TotalMilliseconds < ms)
            {
                if (pump)
                    DoEvents2(DispatcherPriority.Background);
                Thread.Sleep(1);
            }
        }

        /// <summary>Handles the dispatcher queue of this thread down to <paramref name="priority"/>.</summary>
        public static void DoEvents2(DispatcherPriority priority)
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(priority, new DispatcherOperationCallback(f => ((DispatcherFrame)f).Continue = false), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
