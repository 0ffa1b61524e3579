// Stand-in for the Multimedia timer library (a wrapper of the Windows multimedia timer, not served
// by any registry). It raises Tick every Period milliseconds on a background thread.
using System;
using System.Diagnostics;
using System.Threading;

namespace Multimedia
{
    public sealed class Timer : IDisposable
    {
        private Thread _thread;
        private volatile bool _running;

        /// <summary>Milliseconds between two ticks.</summary>
        public int Period { get; set; } = 1;

        /// <summary>Timer resolution in milliseconds (the wait granularity).</summary>
        public int Resolution { get; set; } = 1;

        public event EventHandler<EventArgs> Tick;

        /// <summary>Starts the timer; periodic is true for a repeating timer, false for a one-shot.</summary>
        public void Start(bool periodic)
        {
            if (_running)
                return;
            _running = true;
            _thread = new Thread(() => Run(periodic)) { IsBackground = true, Name = "Multimedia.Timer" };
            _thread.Start();
        }

        public void Stop()
        {
            _running = false;
        }

        private void Run(bool periodic)
        {
            Stopwatch clock = Stopwatch.StartNew();
            long next = Period;
            while (_running)
            {
                long wait = next - clock.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)Math.Min(wait, Math.Max(1, Resolution)));
                if (clock.ElapsedMilliseconds < next)
                    continue;
                Tick?.Invoke(this, EventArgs.Empty);
                if (!periodic)
                {
                    _running = false;
                    break;
                }
                next += Math.Max(1, Period);
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
