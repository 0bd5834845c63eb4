/*
 * Wraps a one-shot System.Timers.Timer. Setting Enabled to true starts a countdown of the given
 * milliseconds, false cancels it, and Elapsed fires once per enable on a thread-pool thread.
 */
using System;
using System.Timers;

namespace Communication
{
    public class SessionTimer : ITimer
    {
        private readonly Timer timer;

        public SessionTimer(int timeoutMs)
        {
            timer = new Timer()
            {
                AutoReset = false,
                Interval = timeoutMs
            };
            timer.Elapsed += timer_Elapsed;
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var handler = Elapsed;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public bool Enabled
        {
            set { timer.Enabled = value; }
        }

        public event EventHandler<EventArgs> Elapsed;
    }
}
