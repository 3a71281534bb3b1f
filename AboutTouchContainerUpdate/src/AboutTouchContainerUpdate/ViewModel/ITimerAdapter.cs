using System;

namespace AboutTouchContainerUpdate.ViewModel
{
    /// <summary>
    /// The timer that Countdowner ticks on; TimerGenerator makes one.
    /// </summary>
    internal interface ITimerAdapter
    {
        TimeSpan Interval { get; set; }
        event EventHandler Tick;
        void Start();
        void Stop();
        bool IsEnabled { get; set; }
    }
}
