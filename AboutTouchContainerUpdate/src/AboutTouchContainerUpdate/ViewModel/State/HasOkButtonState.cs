/*
 * Base for states that wait for the user. MoveNext polls every 30 ms on a pool thread until the OK
 * command sets OkButtonClicked, then hands off to MoveNextInternal for the next state.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public abstract class HasOkButtonState : ViewModelStateBase
    {
        public override bool ShowOkButton => true;

        protected HasOkButtonState()
        {
            this.OkButtonCommand = new DelegateCommand(() => OkButtonClicked = true, () => true);
        }

        public bool OkButtonClicked { get; private set; }

        public ICommand OkButtonCommand { get; private set; }

        public override async Task<ViewModelStateBase> MoveNext(RunUpdateContext context)
        {
            await Task.Factory.StartNew(() =>
            {
                while (!this.OkButtonClicked)
                {
                    System.Threading.Thread.Sleep(30);
                }
            });
            return await MoveNextInternal(context);
        }

        /// <summary>
        /// Runs only after OK is clicked; returning null ends the chain.
        /// </summary>
        protected abstract Task<ViewModelStateBase> MoveNextInternal(RunUpdateContext context);
    }
}
