/*
 * Wraps an Action as an ICommand, with an optional Func<bool> deciding whether it may run;
 * CanExecuteChanged hands its handlers to CommandManager.RequerySuggested, so WPF asks CanExecute
 * again whenever it requeries commands.
 */
using System;
using System.Windows.Input;

namespace AboutWpfLibrary
{
    /// <summary>
    /// A command that runs an action; without a condition it can always run.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;
        /// <summary>
        /// Without a condition this is true; the parameter is ignored here and by Execute.
        /// </summary>
        public bool CanExecute(object parameter) => this.canExecute == null || this.canExecute();
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter) => this.execute();

        public DelegateCommand(Action execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }
    }
}
