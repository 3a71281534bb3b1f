/*
 * Turns a LoadedTagsModel into the editing state. An API error becomes a LoadTagsFailedState whose
 * messages are joined line by line. Otherwise it builds two TagTreeControlViewModel trees that
 * share one SelectedTagsViewModel: one holds common and other users' tags, the other holds the
 * user's own tags plus temporary tags. The counter _tagCount limits each tree to roughly 200
 * converted tags, and StartConvertTags resets it before each tree. OutsideConfig, TemporaryTags
 * and CardOwner must be set before Convert, since they are copied into the MyTagCreator and the
 * search actions, which keep a reference back to this converter.
 */
namespace Hammock.TransferTool.ViewModel
{
	using RenroVan;
	using RenroVan.ViewModel;
	using AboutWpfControl.Properties;
	using Hammock.TransferTool.Model;
	using Hammock.TransferTool.ViewModel.States;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// 読み込んだタグをおおよそViewModelに変換します。
	/// </summary>
	public class LoadedTagsConverter
	{
		private MyTagCreator _mytagCreator;
		private int _tagCount;

		public IEditTagState Convert(LoadedTagsModel source)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}
			// エラーチェック
			if (source.Errors.Enable)
			{
				// An error response stops conversion at once, and no trees or MyTagCreator are
				// built.
				return ConvertError(source.Errors);
			}
			// A new MyTagCreator is built per Convert with the current settings. It is given to
			// the my-tag tree and to every TagViewModel converted as TagType.MyTag.
			this._mytagCreator = new MyTagCreator
			{
				OutsideConfig = this.OutsideConfig,
				TemporaryTags = TemporaryTags,
				CardOwner = this.CardOwner,
			};
			// エラーがなければ、成功
			var commonViewModel = ConvertSharedTags(source.CommonTags, source.OtherUsersTags);
			var myTagsViewModel = ConvertMyTags(source.MyTags);
			var selectedTags = CreateSelectedTags(commonViewModel, myTagsViewModel);
			// The selected-tags view model registers as an observer of the creator, so a tag
			// passed to ReportToObserver later reaches it.
			this._mytagCreator.AddTagsObserver(selectedTags);
			myTagsViewModel.SelectedTagsViewModel = selectedTags;
			commonViewModel.SelectedTagsViewModel = selectedTags;
			return new LoadTagsSucceededState
			{
				SharedTags = commonViewModel,
				MyTags = myTagsViewModel,
				SelectedTags = selectedTags,
			};
		}

		private static SelectedTagsViewModel CreateSelectedTags(TagTreeControlViewModel sharedTags, TagTreeControlViewModel myTags)
		{
			var selectedTags = new SelectedTagsViewModel();
			// Setting the static TagViewModel.Observer makes this instance the observer for all
			// TagViewModels, replacing one set by any earlier Convert.
			TagViewModel.Observer = selectedTags;
			return selectedTags;
		}

		private TagTreeControlViewModel ConvertMyTags(IEnumerable<TagModel> myTags)
		{
			var myTagsViewModel = new TagTreeControlViewModel
			{
				MyTagCreator = _mytagCreator,
				ClearButtonText = Resources.EditTagWindow_ClearAllSelection_My,
				SearchTagsAction = new SearchMyTagsAction { LoadedTagsConverter = this },
			};
			// CardOwner and OutsideConfig are copied into the search action so searches use the
			// same settings as this load.
			myTagsViewModel.SearchTagsAction.TagsLoader.CardOwner = this.CardOwner;
			myTagsViewModel.SearchTagsAction.OutsideConfig = this.OutsideConfig;

			// 折りたたみ情報リストをクリアする
			this.StartConvertTags();

			// クラスを変換する
			var tags = this.ConvertTags(myTags, TagType.MyTag);
			var temporaryTags = ConvertTemporaryTags();

			// Temporary root tags follow the loaded ones. Union also drops any element equal to
			// one already yielded.
			myTagsViewModel.Tags = tags.Union(temporaryTags);

			// Parents are looked up only among top-level tags by Id, so a temporary tag whose
			// parent is not top-level is skipped.
			AppendTemporaryChildren(myTagsViewModel.Tags);

			return myTagsViewModel;
		}

		/// <summary>
		/// 一時タグを親の Children に追加し、 Children が空ではない場合(テーブルから検索、もしくは Child を追加したタグ) は表示する
		/// </summary>
		/// <param name="parentTags"></param>
		private void AppendTemporaryChildren(IEnumerable<TagViewModel> parentTags)
		{
			if (this.TemporaryTags == null)
			{
				return;
			}
			foreach (var temp in this.TemporaryTags.Where(t => t.Parent != null))
			{
				var parent = parentTags.FirstOrDefault(p => p.Id == temp.Parent.Id);
				if (parent == null)
				{
					continue;
				}
				parent.AddChild(temp);
				temp.IsVisible = true;
			}
		}

		/// <summary>
		/// 一時タグを変換します
		/// </summary>
		/// <returns></returns>
		private IEnumerable<TagViewModel> ConvertTemporaryTags()
		{
			if (this.TemporaryTags == null)
			{
				return Enumerable.Empty<TagViewModel>();
			}
			var temporaryTags = new List<TagViewModel>();
			// Only temporary tags without a parent become roots here; those with a parent are
			// attached by AppendTemporaryChildren.
			foreach (var temp in this.TemporaryTags.Where(t => t.Parent == null))
			{
				temporaryTags.Add(temp);
				temp.IsVisible = true;
			}
			return temporaryTags;
		}

		public void StartConvertTags()
		{
			this._tagCount = 0;
		}

		/// <summary>
		/// 共有タグ全体(共有タグ・更新有無)のTagTreeControlViewModelを作成します
		/// </summary>
		/// <param name="commonTags"></param>
		/// <param name="otherTags"></param>
		/// <returns></returns>
		private TagTreeControlViewModel ConvertSharedTags(IEnumerable<TagModel> commonTags, IEnumerable<TagModel> otherTags)
		{
			var needsTagViewModel = new TagTreeControlViewModel
			{
				ClearButtonText = Resources.EditTagWindow_ClearAllSelection_Shared,
				SearchTagsAction = new SearchSharedTagsAction { LoadedTagsConverter = this }
			};
			needsTagViewModel.SearchTagsAction.TagsLoader.CardOwner = this.CardOwner;
			needsTagViewModel.SearchTagsAction.OutsideConfig = this.OutsideConfig;

			// 折りたたみ情報リスト をクリアする
			this.StartConvertTags();
			var commonList = ConvertTags(commonTags, TagType.SharedTag);
			var needsTagList = ConvertTags(otherTags, TagType.OtherUsers);
			needsTagViewModel.Tags = commonList.Union(needsTagList);

			return needsTagViewModel;
		}

		/// <summary>
		/// タグ一覧(TagModelのリスト)をTagViewModelのリストに変換します
		/// </summary>	
		public IEnumerable<TagViewModel> ConvertTags(IEnumerable<TagModel> sourceTags, TagType tagType)
		{
			if (sourceTags == null)
			{
				return Enumerable.Empty<TagViewModel>();
			}

			List<TagViewModel> convertedTags = new List<TagViewModel>();
			foreach (var tagModel in sourceTags)
			{
				// Example: one top-level tag with 300 children converts the tag and its first 199
				// children, and the count ends at 200.
				if (this._tagCount >= 200)
				{
					// 最大タグ件数を超えたため、タグの変換処理を終了する
					break;
				}

				// タグを変換する
				TagViewModel model = ConvertTag(tagType, tagModel, convertedTags);
				model.ShowCreateTagButton = tagType == TagType.MyTag;
				model.MyTagCreator = tagType == TagType.MyTag ? this._mytagCreator : null;
				convertedTags.Add(model);
				this._tagCount++;
			}
			// 変換に成功したタグをすべて返す
			return convertedTags;
		}

		private TagViewModel ConvertTag(TagType type, TagModel model, IEnumerable<TagViewModel> existViewModels)
		{
			// 既にリストに同じIDのタグがあれば、それを返す。
			var viewModel = existViewModels.FirstOrDefault(v => v.Id == model.Id);
			if (viewModel == null)
			{
				viewModel = new TagViewModel
				{
					Name = model.Name,
					Owner = GetTagOwner(model),
					Type = type,
					Id = model.Id,
					ShareType = GetShareType(model),
					Unselectable = model.Selectable.HasValue ? !model.Selectable.Value : false,
				};
			}
			foreach (var childModel in model.Children)
			{
				// Children stop at 199 because the caller adds one more for the parent after this
				// returns.
				if (this._tagCount >= 200 - 1)
				{
					// 最大タグ件数を超えたため、タグの変換処理を終了する
					break;
				}
				// Each child is converted against the parent's current Children and counts one
				// toward the limit after its own subtree.
				viewModel.AddChild(ConvertTag(type, childModel, viewModel.Children));
				this._tagCount++;
			}
			return viewModel;
		}

		private static string GetTagOwner(TagModel model)
		{
			// A tag with no OwnerId shows the NoTagOwner resource text instead of Owner.
			if (model.OwnerId == null)
			{
				return Resources.NoTagOwner;
			}
			return model.Owner;
		}

		private static ShareType GetShareType(TagModel model)
		{
			// 非公開タグの場合、非公開にする
			if (model.TagCode == 3)
			{
				return ShareType.Private;
			}
			return ShareType.Publish;
		}

		/// <summary>
		/// エラーを変換する
		/// </summary>
		/// <returns></returns>
		private LoadTagsFailedState ConvertError(ApiError apiError)
		{
			return new LoadTagsFailedState
			{
				Message = String.Join(Environment.NewLine, apiError.Messages),
			};
		}
		#region TemporaryTags プロパティ

		/// <summary>
		/// 一時タグリスト(テーブルに存在しないタグ)
		/// </summary>
		public TemporaryTags TemporaryTags { get; set; }

		#endregion

		#region CardOwner プロパティ
		/// <summary>
		/// 名刺関連値。
		/// </summary>
		public CardOwnerViewModel CardOwner { get; set; }
		#endregion

		#region OutsideConfig プロパティ

		/// <summary>
		/// 外枠に関連する設定情報（社員名の表示可否・非表示文字列等）
		/// </summary>
		public BcOutsideConfig OutsideConfig { get; set; }
		#endregion
	}
}
