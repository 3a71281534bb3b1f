/*
 * Counts down a TimeSpan on a timer, writing the remaining time into a state's Message every 30
 * ms, and completes once the timer stops.
 */
using System;
using System.Threading.Tasks;
using AboutTouchContainerUpdate.ViewModel.State;

namespace AboutTouchContainerUpdate.ViewModel
{
    public class Countdowner
    {
        /// <summary>
        /// All instances share this factory. The static constructor installs the dispatcher-based
        /// one, and it may be replaced.
        /// </summary>
        public static TimerGenerator TimerGenerator
        {
            get;
            set;
        }

        static Countdowner()
        {
            TimerGenerator = new DispatcherTimerGenerator();
        }

        public TimeSpan TimeSpan { get; set; }
        public string MessageFormat { get; set; }
        public virtual async Task Countdown(ViewModelStateBase state)
        {
            var end = DateTime.Now + this.TimeSpan;

            var dispatcherTimer = TimerGenerator.Generate();
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(30);
            dispatcherTimer.Tick += (c, d) =>
            {
                var restTimeSpan = end - DateTime.Now;
                // Stops about half a second early: with a 10 s span the last message shows at
                // least 0.5 s left, and the polling loop below ends within about 10 ms.
                if (restTimeSpan.TotalMilliseconds < 500)
                {
                    dispatcherTimer.Stop();
                    return;
                }
                state.Message = string.Format(MessageFormat, restTimeSpan.ToFriendlyString());
            };
            dispatcherTimer.Start();

            await Task.Factory.StartNew(() =>
            {
                while (dispatcherTimer.IsEnabled)
                {
                    System.Threading.Thread.Sleep(10);
                }
            });
        }
    }
}
