/*
 * Works like DelegateCommand, but the action returns a Task, so the command can start async work
 * such as the update loop.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AboutTouchContainerUpdate.ViewModel
{
    public class DelegateCommandAsync : ICommand
    {
        private readonly Func<Task> execute;
        private Func<bool> canExecute;
        public bool CanExecute(object parameter) => this.canExecute();
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// This is async void, so WPF cannot await it. An exception from the task is rethrown on
        /// the captured synchronization context instead of being returned.
        /// </summary>
        public async void Execute(object parameter)
        {
            await this.execute();
        }

        public DelegateCommandAsync(Func<Task> execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }
    }
}
