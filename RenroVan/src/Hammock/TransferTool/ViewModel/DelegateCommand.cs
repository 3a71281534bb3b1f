namespace Hammock.TransferTool.ViewModel
{
	using System;
	using System.Windows.Input;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// ICommandの実装：引数指定版
	/// </summary>
	/// <typeparam name="T">引数の型</typeparam>
	public class DelegateCommand<T> : ICommand
	{
		/// <summary>
		/// 実行するデリゲートです
		/// </summary>
		private Action<T> m_execute { get; }

		/// <summary>
		/// 実行可能を判断するデリゲートです
		/// </summary>
		private Func<T, bool> m_canExecute { get; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="execute">実行したいアクション</param>
		public DelegateCommand(Action<T> execute) : this(execute, _ => true)
		{ }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="execute">実行するアクション</param>
		/// <param name="canExecute">実行可能を判断するアクションです</param>
		public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
		{
			m_execute = execute;
			m_canExecute = canExecute;
		}


		/// <summary>
		/// 実行可否確認イベントです
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			// Hooks into CommandManager so WPF re-queries CanExecute on its own input events
			// instead of this class raising the event.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		/// <summary>
		/// 実行可否状態を取得します
		/// </summary>
		/// <param name="parameter">パラメータ</param>
		/// <returns>実行可能であれば trueを返し、それ以外は false</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate ")]
		public bool CanExecute(object parameter)
		{
			//型チェック
			T value;
			// A null or wrongly typed parameter makes CanExecute false, so bound controls are
			// disabled rather than throwing an invalid cast.
			if (parameter is T)
			{
				value = (T)parameter;
			}
			else
			{
				//指定した型が渡されないのなら、処理権限がない
				return false;
			}

			return m_canExecute(value);
		}

		/// <summary>
		/// デリゲートを実行します
		/// </summary>
		/// <param name="parameter">パラメータ</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate ")]
		public void Execute(object parameter)
		{
			//型チェック
			T value;
			// Mismatched parameters are ignored silently, matching CanExecute, so Execute never
			// invokes the delegate with a default value.
			if (parameter is T)
			{
				value = (T)parameter;
			}
			else
			{
				//正しい型が渡されないのなら、実行しない
				return;
			}

			m_execute(value);
		}
	}
}
