/*
 * Exposes a WPF DispatcherTimer through ITimerAdapter by passing every member straight through, so
 * code can use the timer behind a replaceable interface.
 */
using System;
using System.Windows.Threading;

namespace AboutTouchContainerUpdate.ViewModel
{
    internal class DispatcherTimerAdapter : ITimerAdapter
    {
        private readonly DispatcherTimer dispatcherTimer;

        /// <summary>
        /// The timer binds to the dispatcher of the creating thread, and its Tick handlers run
        /// there, so create it on the UI thread.
        /// </summary>
        public DispatcherTimerAdapter()
        {
            this.dispatcherTimer = new DispatcherTimer();
        }

        public TimeSpan Interval { get => this.dispatcherTimer.Interval; set => this.dispatcherTimer.Interval = value; }

        public event EventHandler Tick
        {
            add => this.dispatcherTimer.Tick += value;
            remove => this.dispatcherTimer.Tick -= value;
        }

        public void Stop()
        {
            this.dispatcherTimer.Stop();
        }

        public void Start()
        {
            this.dispatcherTimer.Start();
        }

        public bool IsEnabled { get => this.dispatcherTimer.IsEnabled; set => this.dispatcherTimer.IsEnabled = value; }
    }
}
