namespace Hammock.TransferTool.ViewModel
{
	using System;
	using System.Windows.Input;

	/// <summary>
	/// ICommandの実装：引数なし版
	/// </summary>
	public class DelegateCommand : ICommand
	{
		private readonly Action m_execute;

		public DelegateCommand(Action execute)
		{
			m_execute = execute;
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			m_execute();
		}
	}
}
