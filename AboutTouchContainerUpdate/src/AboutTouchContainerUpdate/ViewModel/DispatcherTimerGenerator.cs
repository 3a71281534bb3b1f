/*
 * Default factory: each Generate call returns a new DispatcherTimer-backed adapter.
 */
namespace AboutTouchContainerUpdate.ViewModel
{
    public class DispatcherTimerGenerator : TimerGenerator
    {
        internal override ITimerAdapter Generate()
        {
            return new DispatcherTimerAdapter();
        }
    }
}
