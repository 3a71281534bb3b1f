/*
 * Adapts System.Timers.Timer to ITimerAdapter, so the countdown can tick without a WPF dispatcher.
 */
using System;
using System.Timers;

namespace AboutTouchContainerUpdate.ViewModel
{
    /// <summary>
    /// Makes timers on System.Timers.Timer, which tick without a WPF dispatcher (a run without the window).
    /// </summary>
    public class ThreadingTimerGenerator : TimerGenerator
    {
        internal override ITimerAdapter Generate()
        {
            return new ThreadingTimerAdapter();
        }
    }

    internal class ThreadingTimerAdapter : ITimerAdapter
    {
        private readonly Timer timer = new Timer();

        public ThreadingTimerAdapter()
        {
            // Elapsed is raised on a thread-pool thread, so Tick handlers run off the caller's
            // thread. The adapter, not the inner timer, is passed as the sender.
            this.timer.Elapsed += (sender, e) => this.Tick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The Timer keeps its interval as milliseconds in a double; this converts it to and from a
        /// TimeSpan. A zero or negative interval makes the Timer throw.
        /// </summary>
        public TimeSpan Interval { get => TimeSpan.FromMilliseconds(this.timer.Interval); set => this.timer.Interval = value.TotalMilliseconds; }

        public event EventHandler Tick;

        public void Start()
        {
            this.timer.Start();
        }

        public void Stop()
        {
            this.timer.Stop();
        }

        public bool IsEnabled { get => this.timer.Enabled; set => this.timer.Enabled = value; }
    }
}
