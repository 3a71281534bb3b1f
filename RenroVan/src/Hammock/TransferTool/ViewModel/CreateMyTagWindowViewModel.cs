/*
 * Backs the dialog where a user enters a new tag name and chooses a share type. The name is
 * checked every time ErrorMessage is read. After trimming, it must not be empty, must be at most
 * 255 characters, must contain no comma, and must not be in duplicatedNames, which ignores case.
 * The caller fills that set with temporary tag names through the internal AddDuplicatedNames
 * overload. Regist adds the names from a server load, so a name that passed locally can still be
 * rejected there. WindowCloser, TagsLoader and OutsideConfig must be assigned before the commands
 * run.
 */
namespace Hammock.TransferTool.ViewModel
{
	using RenroVan;
	using RenroVan.ViewModel;
	using AboutUtil;
	using AboutWpfControl;
	using AboutWpfLibrary;
	using AboutWpfControl.Dialogs.WPFCustomMessageBox;
	using Hammock.TransferTool.Model;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;

	/// <summary>
	/// 新規タグの作成ウィンドウViewModel
	/// </summary>
	public class CreateMyTagWindowViewModel : ViewModelBase
	{
		public CreateMyTagWindowViewModel()
		{
			this.CancelCommand = new DelegateCommand(this.Cancel);
			this.RegistCommand = new DelegateCommand(this.Regist);
		}

		/// <summary>
		/// 名前
		/// </summary>
		private string _name = string.Empty;
		/// <summary>
		/// 重複した名称が入ります。
		/// </summary>
		private readonly HashSet<string> duplicatedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// タグに入力できない文字が入ります。
		/// </summary>
		private char[] invalidCharacters = new char[] { ',' };
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				OnPropertyChanged("Name");
				// ErrorMessage and NoError are both computed from Name, so they are raised here
				// too or the view would keep stale validation.
				OnPropertyChanged("ErrorMessage");
				OnPropertyChanged("NoError");
			}
		}

		public string ErrorMessage
		{
			get
			{
				var trimedName = Name.Trim();
				if (string.IsNullOrEmpty(trimedName))
				{
					return AboutWpfControl.Properties.Resources.RegistNewTagWindow_NoTags;
				}
				// Length is measured after trimming: 256 characters fail, 255 pass, whatever
				// spaces surround them.
				if (255 < trimedName.Length)
				{
					return AboutWpfControl.Properties.Resources.RegistNewTagWindow_TooLong;
				}
				if (trimedName.Intersect(this.invalidCharacters).Any())
				{
					return AboutWpfControl.Properties.Resources.RegistNewTagWindow_HasInvalidCharacter;
				}

				// The set ignores case, so "Sales" is rejected once "sales" has been recorded.
				if (this.duplicatedNames.Contains(trimedName))
				{
					return AboutWpfControl.Properties.Resources.TagNamesAreDuplicated;
				}
				return "";
			}
		}

		public bool NoError
		{
			get
			{
				return string.IsNullOrEmpty(this.ErrorMessage);
			}
		}

		#region ShareType プロパティ
		private ShareType _shareType;
		/// <summary>
		/// 共有方法
		/// </summary>
		public ShareType ShareType
		{
			get
			{
				return _shareType;
			}
			set
			{
				_shareType = value;
				OnPropertyChanged("ShareType");
			}
		}

		#endregion
		#region RegistCommand プロパティ
		/// <summary>
		/// 登録ボタン
		/// </summary>
		public ICommand RegistCommand
		{
			get;
			private set;
		}

		/// <summary>
		/// 登録ボタン押下時の処理
		/// </summary>
		private void Regist()
		{
			// An invalid name returns before the wait cursor and the server call.
			if (!string.IsNullOrEmpty(this.ErrorMessage))
			{
				return;
			}
			using (var cursorWait = new CursorWait())
			{
				LoadedTagsModel model;
				try
				{
					// The loaded MyTags supply the names already in use on the server.
					model = TagsLoader.LoadAll(OutsideConfig, this.Name.Trim());
				}
				catch (About.Exceptions.DisconnectedException ex)
				{
					// On disconnection the user is warned and the dialog stays open, so Regist can
					// be pressed again.
					CustomMessageBox.Show(ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK,
						MessageBoxImage.Warning);
					return;
				}
				this.AddDuplicatedNames(model.MyTags);
			}
			// ErrorMessage is read again now that server names are in the set. Change notification
			// is raised here because filling the set does not pass through the Name setter.
			if (!string.IsNullOrEmpty(this.ErrorMessage))
			{
				OnPropertyChanged(nameof(ErrorMessage));
				return;
			}
			WindowCloser.Ok();
		}

		/// <summary>
		/// 重複した名称をデータストアに追加します。
		/// </summary>
		/// <param name="myTagModels"></param>
		private void AddDuplicatedNames(IEnumerable<TagModel> myTagModels)
		{
			// Recurses into Children so nested tag names count as duplicates too.
			foreach (var model in myTagModels)
			{
				this.duplicatedNames.Add(model.Name);
				AddDuplicatedNames(model.Children);
			}
		}
		#endregion
		#region CancelCommand プロパティ
		/// <summary>
		/// キャンセルボタン
		/// </summary>
		public ICommand CancelCommand
		{
			get;
			private set;
		}

		/// <summary>
		/// キャンセルボタン押下時の処理
		/// </summary>
		private void Cancel()
		{
			WindowCloser.Cancel();
		}
		#endregion

		public bool ParentTagVisible { get; set; }
		public bool PublishEnable { get; set; }
		public bool PrivateEnable { get; set; }
		public string ParentTagName { get; set; }

		public string WindowTitle { get; set; }
		public IWindowCloser WindowCloser { get; set; }
		public ITagsLoader TagsLoader { get; set; }
		public BcOutsideConfig OutsideConfig { get; set; }

		/// <summary>
		/// 重複した名称をデータストアに追加します。
		/// </summary>
		/// <param name="temporaryTags"></param>
		internal void AddDuplicatedNames(IEnumerable<TagViewModel> temporaryTags)
		{
			foreach (var item in temporaryTags)
			{
				this.duplicatedNames.Add(item.Name);
				AddDuplicatedNames(item.Children);
			}
		}
	}
}
