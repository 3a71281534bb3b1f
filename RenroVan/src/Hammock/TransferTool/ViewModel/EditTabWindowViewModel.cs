/*
 * Drives the tabbed tag-editing window. LoadTagsCommand asks LoadTagsAction to fetch tags, and
 * every StateChanged event from that action is copied into State, which the view binds to. Only a
 * LoadTagsSucceededState makes IsSucceeded true and lets AllSelectedTags return the selection; any
 * other state yields an empty sequence. OK and Cancel just close the window through WinodwCloser,
 * which must be set before either command runs. OutsideConfig must be set before loading, since
 * Load rejects null.
 */
namespace Hammock.TransferTool.ViewModel
{
	using RenroVan;
	using AboutUtil;
	using AboutWpfControl;
	using AboutWpfLibrary;
	using AboutWpfControl.Dialogs.WPFCustomMessageBox;
	using Hammock.TransferTool.Dialogs;
	using Hammock.TransferTool.ViewModel.States;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;

	/// <summary>
	/// タグ編集ウィンドウ [タブ形式]
	/// </summary>
	public class EditTabWindowViewModel : ViewModelBase
	{
		/// <summary>
		/// コンストラクタです
		/// </summary>
		public EditTabWindowViewModel()
		{
			// Assigning through the property subscribes to StateChanged, so state updates reach
			// this window from the start.
			LoadTagsAction = new LoadTagsAction();
			this._loadTagsCommand = new DelegateCommand(LoadTags);
			this.OkButtonCommand = new DelegateCommand(this.Ok);
			this.CancelButtonCommand = new DelegateCommand(this.Cancel);
		}

		private IEditTagState _state;
		public IEditTagState State
		{
			get
			{
				return this._state;
			}
			set
			{
				// Change notification fires only when the new state differs by Equals, so
				// re-assigning the same state object raises nothing.
				if (Equals(value, this._state) == false)
				{
					this._state = value;
					OnPropertyChanged(nameof(State));
				}
			}
		}
		
		#region LoadTagsCommand プロパティ

		/// <summary>
		/// タグの読み込みコマンドを取得します。
		/// </summary>
		public ICommand LoadTagsCommand { get { return this._loadTagsCommand; } }
		/// <summary>
		/// タグの読み込みコマンド
		/// </summary>
		private ICommand _loadTagsCommand;

		/// <summary>
		/// タグを読み込みます
		/// </summary>
		private void LoadTags()
		{
			LoadTagsAction.Load(OutsideConfig);
		}

		/// <summary>
		/// タグ読み込みアクション
		/// </summary>
		public LoadTagsAction LoadTagsAction
		{
			get { return this._loadTagsAction; }
			set
			{
				if (Equals(value, this._loadTagsAction)) { return; }
				// Detaching from the old action before replacing it stops a discarded action from
				// still pushing states into this window.
				if (this._loadTagsAction != null)
				{
					this._loadTagsAction.StateChanged -= LoadTagsAction_StateChanged;
				}
				this._loadTagsAction = value;
				if (this._loadTagsAction != null)
				{
					this._loadTagsAction.StateChanged += LoadTagsAction_StateChanged;
				}
			}
		}

		/// <summary>
		/// タグ読み込みアクション
		/// </summary>
		private LoadTagsAction _loadTagsAction;

		/// <summary>
		/// タグ読み込みアクション - 状態が変化したとき
		/// </summary>
		/// <param name="sender">stateプロパティが変更されたオブジェクト</param>
		/// <param name="e">変更状態</param>
		private void LoadTagsAction_StateChanged(object sender, TagLoadingStateChangedEventArgs e)
		{
			// StateChanged is raised from a task continuation as well as from the caller, so the
			// warning dialog is sent to the application Dispatcher below.
			this.State = e.State;
			// 警告メッセージを表示
			if (e.State is LoadTagsSucceededState && string.IsNullOrWhiteSpace(this.LoadTagsAction.WarningMessage) == false)
			{
				Application.Current.Dispatcher.DispatchInvoke(
					() =>
					{
						// The warning is owned by the foreground window when one exists, and is
						// shown without an owner otherwise.
						var window = Application.Current.GetForegroundWindow();
						if (window == null)
						{
							CustomMessageBox.Show(this.LoadTagsAction.WarningMessage, AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
							return;
						}
						CustomMessageBox.Show(window, this.LoadTagsAction.WarningMessage, AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					});
			}
		}
		#endregion
		#region WinodwCloser プロパティ
		/// <summary>
		/// ウィンドウを閉じるデリゲート
		/// </summary>
		public IWindowCloser WinodwCloser
		{
			get;
			set;
		}
		#endregion
		#region IsSucceeded プロパティ
		/// <summary>
		/// リソースの読み込みが成功したか返します。
		/// </summary>
		public bool IsSucceeded
		{
			get
			{
				// IsSucceeded is derived from State and has no change notification of its own.
				return this.State is LoadTagsSucceededState;
			}
		}
		#endregion
		#region OkButtonCommand プロパティ
		/// <summary>
		/// OKボタンのコマンドを取得します。
		/// </summary>
		public ICommand OkButtonCommand { get; private set; }

		/// <summary>
		/// okボタン押下時処理
		/// </summary>
		private void Ok()
		{
			this.WinodwCloser.Ok();
		}
		#endregion

		/// <summary>
		/// キャンセルボタンのコマンドを取得します。
		/// </summary>
		public ICommand CancelButtonCommand { get; private set; }

		/// <summary>
		/// キャンセルボタン押下時処理
		/// </summary>
		private void Cancel()
		{
			this.WinodwCloser.Cancel();
		}

		/// <summary>
		/// 選択したタグを返します。
		/// </summary>
		public IEnumerable<TagViewModel> AllSelectedTags
		{
			get
			{
				var successState = this.State as LoadTagsSucceededState;
				if (successState == null)
				{
					return Enumerable.Empty<TagViewModel>();
				}
				// The selection comes from the SelectedTagsViewModel attached to the success state
				// by the converter.
				return successState.SelectedTags.SelectedTags;
			}
		}
		#region OutsideConfig プロパティ

		/// <summary>
		/// 外枠に関連する設定情報（社員名の表示可否・非表示文字列等）
		/// </summary>
		public BcOutsideConfig OutsideConfig { get; set; }
		#endregion
	}
}
