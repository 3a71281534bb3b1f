/*
 * Both fixers flatten the loaded trees into a table by Id and reconcile the caller's selection in
 * place, returning the tags they changed; a null selection gives an empty result.
 */
namespace Hammock.TransferTool.ViewModel
{
	using System.Collections.Generic;
	using System.Linq;
	using Hammock.TransferTool.Model;

	/// <summary>
	/// 選択していたタグのうち、サーバーでなくなったものを選択から外して返す (一時タグ (負の Id) は除く)
	/// </summary>
	public class DeletedTagsFixer
	{
		public IEnumerable<TagViewModel> Fix(LoadedTagsModel loaded, ICollection<TagViewModel> selectedTags)
		{
			if (selectedTags == null)
			{
				return Enumerable.Empty<TagViewModel>();
			}
			var loadedTags = LoadedTags.Flatten(loaded);
			// Tags with a negative Id are never removed. ToList takes the list before removal,
			// since removing from selectedTags while enumerating it would throw.
			var deleted = selectedTags.Where(t => t.Id >= 0 && !loadedTags.ContainsKey(t.Id)).ToList();
			foreach (var tag in deleted)
			{
				selectedTags.Remove(tag);
			}
			return deleted;
		}
	}

	/// <summary>
	/// 選択していたタグのうち、サーバーで名前が変わったものを新しい名前にして返す
	/// </summary>
	public class ChangedTagsFixer
	{
		public IEnumerable<TagViewModel> Fix(LoadedTagsModel loaded, ICollection<TagViewModel> selectedTags)
		{
			if (selectedTags == null)
			{
				return Enumerable.Empty<TagViewModel>();
			}
			var loadedTags = LoadedTags.Flatten(loaded);
			// Only tags whose Id is present are compared; unknown Ids are left alone.
			var changed = selectedTags.Where(t => loadedTags.ContainsKey(t.Id) && loadedTags[t.Id].Name != t.Name).ToList();
			foreach (var tag in changed)
			{
				tag.Name = loadedTags[tag.Id].Name;
			}
			return changed;
		}
	}

	internal static class LoadedTags
	{
		/// <summary>
		/// 読み込んだすべてのタグ (子を含む) の Id ごとの表
		/// </summary>
		internal static Dictionary<long, TagModel> Flatten(LoadedTagsModel loaded)
		{
			var result = new Dictionary<long, TagModel>();
			Add(loaded.CommonTags.Concat(loaded.OtherUsersTags).Concat(loaded.MyTags), result);
			return result;
		}

		private static void Add(IEnumerable<TagModel> tags, Dictionary<long, TagModel> result)
		{
			foreach (var tag in tags)
			{
				// The indexer overwrites instead of throwing, so an Id seen twice keeps the last
				// one, in the order common, other users', then my tags.
				result[tag.Id] = tag;
				Add(tag.Children, result);
			}
		}
	}
}
