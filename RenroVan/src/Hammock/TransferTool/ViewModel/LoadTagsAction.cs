/*
 * Fetches all tags on a background task and reports progress through StateChanged. It raises
 * LoadingTagsState first, then the converter's success or failure state, or a LoadTagsFailedState
 * built from any exception. A _nowLoading flag guarded by sync makes overlapping Load calls return
 * without effect until the running load finishes. On success it compares the tags selected before
 * loading against the fresh data, builds WarningMessage from deleted or changed tags, and
 * reapplies the selection to both trees. The constructor fills the collaborators with shared
 * instances, which can be replaced before Load.
 */
namespace Hammock.TransferTool.ViewModel
{
	using RenroVan;
	using RenroVan.UserControls;
	using RenroVan.ViewModel;
	using AboutUtil;
	using Hammock.TransferTool.Model;
	using Hammock.TransferTool.ViewModel.States;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Threading.Tasks;

	/// <summary>
	/// サーバーからタグをロードするアクションです。
	/// </summary>
	public class LoadTagsAction
	{
		private readonly object sync = new object();
		public event EventHandler<TagLoadingStateChangedEventArgs> StateChanged;

		public LoadTagsAction()
		{
			this.Loader = Hammock.TransferTool.Model.TagsLoader.Instance;
			this.LoadedTagsConverter = new LoadedTagsConverter();
			this.DeletedTagsFixer = new DeletedTagsFixer();
			this.InitialTagSelector = new InitialTagSelector { SelectedTags = new List<TagViewModel>() };
			this.TemporaryTags = TemporaryTags.Instance;
		}
		public string WarningMessage { get; set; }
		public ITagsLoader Loader { get; set; }
		public IInitialTagSelector InitialTagSelector { get; set; }
		public LoadedTagsConverter LoadedTagsConverter { get; set; }
		public DeletedTagsFixer DeletedTagsFixer { get; set; }
		public TemporaryTags TemporaryTags { get; set; }

		private void OnStateChanged(IEditTagState state)
		{
			if (this.StateChanged != null)
			{
				this.StateChanged(this, new TagLoadingStateChangedEventArgs(state));
			}
		}
		private bool _nowLoading;
		public void Load(BcOutsideConfig outsideConfig)
		{
			if (outsideConfig == null)
			{
				throw new ArgumentNullException(nameof(outsideConfig));
			}
			// This unlocked check lets most repeated calls skip the lock. It is repeated inside
			// the lock because another thread may set the flag in between.
			if (this._nowLoading)
			{
				// 二重読み込みはやらない。
				return;
			}
			lock (this.sync)
			{
				if (this._nowLoading)
				{
					// 二重読み込みはやらない。
					return;
				}
				try
				{
					this._nowLoading = true;
					// Only starts the task and returns; the flag is cleared when the background
					// load completes, so a second Load in the meantime is ignored.
					LoadInternal(outsideConfig);
				}
				catch
				{
					// If starting the load throws, the flag is reset so a later Load can try
					// again.
					this._nowLoading = false;
					throw;
				}
			}
		}

		/// <summary>
		/// 本処理
		/// </summary>
		private void LoadInternal(BcOutsideConfig outsideConfig)
		{
			// The loading state is raised synchronously on the caller's thread before the task
			// starts.
			OnStateChanged(new LoadingTagsState());
			Task.Factory.StartNewWithSameCulture(() => LoadTags(outsideConfig))
				.ContinueWith(task =>
				{
					// The flag is cleared under the same lock Load uses, and before the final
					// state is raised, so a handler reacting to that state can start a new load.
					lock (this.sync)
					{
						this._nowLoading = false;
					}
					// Result is read only when no exception was recorded, because reading it on a
					// faulted task would throw again inside the continuation.
					if (task.Exception != null)
					{
						OnStateChanged(OnException(task.Exception));
					}
					else
					{
						OnStateChanged(task.Result);
					}
				});
		}

		/// <summary>
		/// 例外発生時
		/// </summary>
		/// <param name="aggregateException"></param>
		private LoadTagsFailedState OnException(AggregateException aggregateException)
		{
			// Each inner exception message becomes one line; two failures give two lines joined by
			// Environment.NewLine.
			var message = String.Join(Environment.NewLine, aggregateException.InnerExceptions.Select(e => e.Message));
			return new LoadTagsFailedState
			{
				Message = message,
			};
		}

		private IEditTagState LoadTags(BcOutsideConfig outsideConfig)
		{
			// LoadAll runs through RetryManager.Retry typed on WebException.
			var loaded = RetryManager.Retry<LoadedTagsModel, WebException>(() => this.Loader.LoadAll(outsideConfig, ""));
			// 読み込んだタグをViewModelに変換する。
			this.LoadedTagsConverter.OutsideConfig = outsideConfig;
			this.LoadedTagsConverter.TemporaryTags = this.TemporaryTags;
			this.LoadedTagsConverter.CardOwner = this.Loader.CardOwner;
			var state = this.LoadedTagsConverter.Convert(loaded);        
			var succeededState = state as LoadTagsSucceededState;
			if (succeededState != null)
			{
				// Both fixers compare the loaded data with the tags selected before loading. Their
				// results become WarningMessage, which the window shows only when it is not blank.
				var deletedTags = this.DeletedTagsFixer.Fix(loaded, this.InitialTagSelector.SelectedTags);
				var changedTags = new ChangedTagsFixer().Fix(loaded, this.InitialTagSelector.SelectedTags);
				this.WarningMessage = new TagsWarningMessageCreator().Create(deletedTags, changedTags);
				this.InitialTagSelector.SelectSharedTags(succeededState.SharedTags.Tags);
				this.InitialTagSelector.SelectMyTags(succeededState.MyTags.Tags);
				// RunSelection is called only after both trees have been passed to the selector.
				this.InitialTagSelector.RunSelection();
				(succeededState.MyTags.SearchTagsAction as SearchMyTagsAction).TemporaryTags = TemporaryTags;
			}
			return state;
		}

		/// <summary>
		/// 変換したすべてのタグをフラットなリストにして返します。
		/// </summary>
		/// <param name="succeeded"></param>
		/// <returns></returns>
		private IEnumerable<TagViewModel> GetFlatViewModels(LoadTagsSucceededState succeeded)
		{
			// The set uses TagViewModelComparer, so tags it treats as equal are kept once even
			// when found in both trees.
			var result = new HashSet<TagViewModel>(new TagViewModelComparer());
			GetTagViewModels(succeeded.MyTags, result);
			GetTagViewModels(succeeded.SharedTags, result);
			return result;
		}

		/// <summary>
		/// TagTreeControlViewModelに含まれる、すべてのタグを返します。
		/// </summary>
		/// <param name="tagTreeControlViewModel"></param>
		/// <param name="tagViewModelList"></param>
		private void GetTagViewModels(TagTreeControlViewModel tagTreeControlViewModel, HashSet<TagViewModel> tagViewModelList)
		{
			if (tagTreeControlViewModel == null)
			{
				return;
			}
			GetTagViewModels(tagTreeControlViewModel.Tags, tagViewModelList);
		}

		/// <summary>
		/// タグのリストを再帰的に展開して、すべてのタグを返します。
		/// </summary>
		/// <param name="loadedTagList"></param>
		/// <param name="tagViewModelList"></param>

		private void GetTagViewModels(
			IEnumerable<TagViewModel> loadedTagList,
			HashSet<TagViewModel> tagViewModelList)
		{
			if (loadedTagList == null)
			{
				return;
			}
			// Children are collected before their parent; a null list at any depth is skipped.
			foreach (var tag in loadedTagList)
			{
				GetTagViewModels(tag.Children, tagViewModelList);
				tagViewModelList.Add(tag);
			}
		}
	}
}
