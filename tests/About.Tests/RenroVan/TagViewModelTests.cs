/*
 * Exercises the tag-edit view models against tags seeded into HotProfileStandIn. The seeded tags
 * are two with no owner, two owned by another user and two owned by the logged-in user. Load waits
 * on LoadTagsAction's StateChanged for the first state that is not LoadingTagsState. The tests
 * then inspect that state: the shared and own trees, the selected list, the search actions, or the
 * failure message. TemporaryTags.Instance is a process-wide singleton, so Dispose clears it after
 * every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Hammock.TransferTool.Model;
using Hammock.TransferTool.ViewModel;
using Hammock.TransferTool.ViewModel.States;
using RenroVan;
using RenroVan.ViewModel;
using StandIns;
using Xunit;

namespace About.Tests.RenroVan
{
	/// <summary>The tag-edit window's view models over the tags the HOT Profile stand-in holds (no child tags: adding a child needs WPF's dispatcher).</summary>
	[Collection("RenroVan")]
	public class TagViewModelTests : IDisposable
	{
		readonly StandInHost m_host = new StandInHost(0, new HotProfileStandIn());
		readonly BcOutsideConfig m_config;
		readonly CardOwnerViewModel m_owner;

		public TagViewModelTests()
		{
			var hotProfile = m_host.Get<HotProfileStandIn>();
			string userId = hotProfile.AddUser("A001", "taro", "secret");
			m_config = new BcOutsideConfig { Server = m_host.BaseUrl + "hotprofile", CompanyCode = "A001", User = "taro", Password = "secret" };
			// The owner's Id must equal the seeded user id, or the loader could not tell this
			// user's tags from others'.
			m_owner = new CardOwnerViewModel { Id = long.Parse(userId), Code = "taro", Name = "山田 太郎" };
			var tags = hotProfile.Module("A001", "business_cards/tags");
			// Rows are id, name, tag_code, user_id and user_name. The loaded trees list code 1
			// tags and other users' code 2 tags as shared, and this user's tags as my tags. Tag
			// 14, another user's code 3, is never shown.
			foreach (var tag in new[]
			{
				new[] { "11", "名刺交換会", "1", "", "" }, new[] { "12", "営業", "1", "", "" },
				new[] { "13", "セミナー", "2", "99", "佐藤" }, new[] { "14", "佐藤メモ", "3", "99", "佐藤" },
				new[] { "15", "展示会", "2", userId, "山田 太郎" }, new[] { "16", "非公開", "3", userId, "山田 太郎" },
			})
				tags[tag[0]] = new Dictionary<string, object> { ["id"] = tag[0], ["name"] = tag[1], ["tag_code"] = tag[2], ["user_id"] = tag[3], ["user_name"] = tag[4] };
		}

		public void Dispose()
		{
			TemporaryTags.Instance.Clear();
			m_host.Dispose();
		}

		/// <summary>The tag-edit window's load (EditTabWindowViewModel.LoadTagsCommand runs this) up to its final state.</summary>
		IEditTagState Load(LoadTagsAction action, BcOutsideConfig config)
		{
			// TrySetResult keeps only the first final state and ignores any later ones. The 30
			// second wait turns a load that never finishes into a failed assertion instead of a
			// hung run.
			var done = new TaskCompletionSource<IEditTagState>();
			// Subscribed before Load, so a state raised at once is not missed.
			action.StateChanged += (sender, e) => { if (!(e.State is LoadingTagsState)) done.TrySetResult(e.State); };
			action.Load(config);
			Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)));
			return done.Task.Result;
		}

		LoadTagsAction NewAction(params TagViewModel[] selected)
		{
			var action = new LoadTagsAction { Loader = new TagsLoader { CardOwner = m_owner } };
			// The earlier selection the load should restore.
			action.InitialTagSelector.SelectedTags = selected.ToList();
			return action;
		}

		static IEnumerable<string> Names(IEnumerable<TagViewModel> tags) => tags.Select(t => t.Name);

		[Fact]
		public void Loading_shows_shared_and_my_tags_reselects_the_earlier_choice_and_warns_of_deleted_and_renamed_ones()
		{
			// Id 12 still exists under the same name and is reselected. Id 42 no longer exists,
			// giving the deleted warning. Id 15 exists under another name, giving the renamed
			// warning, and is still reselected by id.
			var action = NewAction(new TagViewModel { Id = 12, Name = "営業" }, new TagViewModel { Id = 42, Name = "廃止タグ" }, new TagViewModel { Id = 15, Name = "展示会(旧)" });

			var state = Assert.IsType<LoadTagsSucceededState>(Load(action, m_config));

			Assert.Equal(new[] { "名刺交換会", "営業", "セミナー" }, Names(state.SharedTags.Tags));
			// Tags without a user_name show the fixed no-owner label as their owner.
			Assert.Equal(new[] { "所有者なし", "所有者なし", "佐藤" }, state.SharedTags.Tags.Select(t => t.Owner));
			Assert.Equal(new[] { "展示会", "非公開" }, Names(state.MyTags.Tags));
			Assert.Equal(new[] { ShareType.Publish, ShareType.Private }, state.MyTags.Tags.Select(t => t.ShareType).ToArray());
			Assert.Equal(new long[] { 12, 15 }, state.SelectedTags.SelectedTags.Select(t => t.Id).OrderBy(i => i));
			Assert.True(state.SharedTags.Tags.Single(t => t.Id == 12).IsSelected);
			Assert.Contains("選択したタグが削除されています:廃止タグ", action.WarningMessage);
			Assert.Contains("選択したタグが変更されています:展示会", action.WarningMessage);
		}

		[Fact]
		public void Selecting_and_clearing_tags_keeps_the_selected_list_in_step()
		{
			var state = Assert.IsType<LoadTagsSucceededState>(Load(NewAction(), m_config));
			var shared = state.SharedTags.Tags.ToList();
			var mine = state.MyTags.Tags.ToList();

			shared[0].IsSelected = true;
			shared[2].IsSelected = true;
			mine[1].IsSelected = true;
			// The selected list follows the order in which tags were selected, across both trees.
			Assert.Equal(new[] { "名刺交換会", "セミナー", "非公開" }, Names(state.SelectedTags.SelectedTags));

			shared[0].IsSelected = false;
			// Clearing the shared tree deselects its remaining tag; the selection in my tags
			// stays.
			state.SharedTags.ClearSelectionCommand.Execute(null);
			Assert.Equal(new[] { "非公開" }, Names(state.SelectedTags.SelectedTags));

			shared[1].IsSelected = true;
			// Clearing from the selected list deselects every tag in both trees.
			state.SelectedTags.ClearSelectionCommand.Execute(null);
			Assert.Empty(state.SelectedTags.SelectedTags);
			Assert.DoesNotContain(shared.Concat(mine), t => t.IsSelected);
		}

		[Fact]
		public void Searching_narrows_each_tree_by_name_keeps_the_selection_and_adds_matching_temporary_tags()
		{
			var state = Assert.IsType<LoadTagsSucceededState>(Load(NewAction(new TagViewModel { Id = 13, Name = "セミナー" }), m_config));
			// Added after the load, so only the search can bring them in.
			TemporaryTags.Instance.Add(new TagViewModel { Id = -1, Name = "展示会2025", Type = TagType.MyTag });
			TemporaryTags.Instance.Add(new TagViewModel { Id = -2, Name = "見込み客", Type = TagType.MyTag });

			var sharedSearch = state.SharedTags.SearchTagsAction;
			// Each search action needs the current selection so the tags it returns keep
			// IsSelected.
			sharedSearch.SelectedTags = state.SelectedTags.SelectedTags;
			var found = sharedSearch.Search("セミ").ToList();
			var mySearch = state.MyTags.SearchTagsAction;
			mySearch.SelectedTags = state.SelectedTags.SelectedTags;

			Assert.Equal(new[] { "セミナー" }, Names(found));
			Assert.True(found[0].IsSelected);
			// "展示" matches the loaded 展示会 and the temporary 展示会2025 but not 見込み客.
			Assert.Equal(new[] { "展示会", "展示会2025" }, Names(mySearch.Search("展示")));
			// Empty search text returns the whole shared tree in its loaded order.
			Assert.Equal(new[] { "名刺交換会", "営業", "セミナー" }, Names(sharedSearch.Search("")));
		}

		[Fact]
		public void A_refused_login_ends_the_load_in_the_failed_state_with_the_servers_message()
		{
			// Only the password differs from the working config, so the failure comes from the
			// refused login.
			var config = new BcOutsideConfig { Server = m_config.Server, CompanyCode = "A001", User = "taro", Password = "wrong" };

			var state = Assert.IsType<LoadTagsFailedState>(Load(NewAction(), config));

			Assert.Equal("認証に失敗しました。", state.Message);
		}
	}
}
