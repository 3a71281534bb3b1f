/*
 * Wraps an action and a predicate as a WPF command; the command parameter is ignored.
 */
using System;
using System.Windows.Input;

namespace AboutTouchContainerUpdate.ViewModel
{
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private Func<bool> canExecute;
        public bool CanExecute(object parameter) => this.canExecute();
        /// <summary>
        /// Forwarded to CommandManager.RequerySuggested, so WPF asks CanExecute again on its own
        /// triggers. Both delegates are called without checks, so they must be non-null.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter) => this.execute();

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }
    }
}
