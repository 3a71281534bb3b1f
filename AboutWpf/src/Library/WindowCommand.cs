/*
 * Wraps an Action<Window> as an ICommand: Execute hands its parameter on as a Window, and an
 * optional Func<bool> decides CanExecute, asked again whenever WPF raises
 * CommandManager.RequerySuggested.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace AboutWpfLibrary
{
    /// <summary>
    /// A command whose parameter is the window it acts on (CommandParameter bound to the window).
    /// </summary>
    public class WindowCommand : ICommand
    {
        private readonly Action<Window> execute;
        private readonly Func<bool> canExecute;
        public bool CanExecute(object parameter) => this.canExecute == null || this.canExecute();
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// A parameter that is not a Window reaches the action as null, because the as cast yields
        /// null instead of throwing.
        /// </summary>
        public void Execute(object parameter) => this.execute(parameter as Window);

        public WindowCommand(Action<Window> execute) : this(execute, null)
        {
        }

        public WindowCommand(Action<Window> execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }
    }
}
