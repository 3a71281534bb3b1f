/*
 * Opens the modal new-tag dialog. When the user confirms, it builds a TagViewModel from the
 * entered name and share type with a negative temporary Id, records it in TemporaryTags and
 * returns it; otherwise it returns null. Ids come from a static counter that starts at -1 and
 * drops by one per created tag, so they stay distinct for the life of the process. Observers added
 * through AddTagsObserver are notified only through ReportToObserver, which Create does not call.
 * TemporaryTags, OutsideConfig and CardOwner must be set before Create.
 */
namespace Hammock.TransferTool.ViewModel
{
	using RenroVan;
	using RenroVan.ViewModel;
	using Hammock.TransferTool.Dialogs;
	using Hammock.TransferTool.ViewModel;
	using System.Collections.Generic;
	using System.Windows;

	/// <summary>
	/// 新規タグを作成するためのクラス         
	/// </summary>
	public class MyTagCreator : IMyTagCreator
	{
		/// <summary>
		/// 登録ウィンドウの一時マイタグ用ID
		/// </summary>
		private static int temporaryId = -1;

		public CreateMyTagViewModelFactory CreateMyTagViewModelFactory { get; set; }
		public CardOwnerViewModel CardOwner { get; set; }

		public MyTagCreator()
		{
			this.CreateMyTagViewModelFactory = new CreateMyTagViewModelFactory();
		}
		public TagViewModel Create(TagViewModel parentTag = null)
		{
			var window = CreateWindow();
			this.CreateMyTagViewModelFactory.TemporaryTags = this.TemporaryTags;
			var viewModel = this.CreateMyTagViewModelFactory.Create(parentTag, this.OutsideConfig);
			AssignViewModel(window, viewModel);

			var result = window.ShowDialog();
			// A dialog closed any way other than with a true result discards the input and leaves
			// the Id counter unchanged.
			if (result != true)
			{
				return null;
			}
			var newTag = new TagViewModel
			{
				Id = temporaryId,
				Type = TagType.MyTag,
				ShareType = viewModel.ShareType,
				Name = viewModel.Name,
				Owner = this.CardOwner.Name,
			};
			// With ParentTagUnselectableFlg on, a new root tag is unselectable and unselected,
			// while a new child tag is selectable and selected.
			if (BusinessCardTransferSettings.Current.ParentTagUnselectableFlg)
			{
				newTag.Unselectable = parentTag == null;
				newTag.IsSelected = !newTag.Unselectable;
			}
			else
			{
				// 親タグが選択できる場合は子タグは必ず選択可能にする
				newTag.Unselectable = false;
				newTag.IsSelected = true;
			}
			this.TemporaryTags.Add(newTag);

			// The counter decreases only after a successful creation, so tags created in turn get
			// -1, -2, -3.
			temporaryId--;
			return newTag;
		}
		private static void AssignViewModel(CreateMyTagWindow window, CreateMyTagWindowViewModel viewModel)
		{
			window.DataContext = viewModel;
			// The view model closes this dialog through this WindowCloser from Regist or Cancel.
			viewModel.WindowCloser = new WindowCloser
			{
				Window = window,
			};
		}

		/// <summary>
		/// 登録ウィンドウを作成する
		/// </summary>
		/// <returns></returns>
		private static CreateMyTagWindow CreateWindow()
		{
			var owner = Application.Current.GetForegroundWindow();

			var window = new CreateMyTagWindow();
			// ウィンドウのOwnerを設定する（Ownerがあれば、その中央に表示）
			if (owner != null)
			{
				window.Owner = owner;
				window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
			return window;
		}


		private readonly HashSet<ITagsObserver> _observers = new HashSet<ITagsObserver>();
		public BcOutsideConfig OutsideConfig { get; set; }		
		public TemporaryTags TemporaryTags { get; set; }

		public void AddTagsObserver(ITagsObserver observer)
		{
			this._observers.Add(observer);
		}

		#region ITagsObserver メンバー
		public void ReportToObserver(TagViewModel tagViewModel)
		{
			foreach (var observer in this._observers)
			{
				observer.TagAdded(tagViewModel);
			}
		}
		#endregion
	}
}
