/*
 * Abstract factory for timer adapters; Countdowner takes its timers from one.
 */
namespace AboutTouchContainerUpdate.ViewModel
{
    public abstract class TimerGenerator
    {
        protected TimerGenerator()
        {
        }

        internal abstract ITimerAdapter Generate();
    }
}
