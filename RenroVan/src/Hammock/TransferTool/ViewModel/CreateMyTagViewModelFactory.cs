/*
 * Builds the view model for the new tag window. A new top-level tag may be public or private and
 * defaults to public; a child tag may use only its parent's share type.
 */
namespace Hammock.TransferTool.ViewModel
{
	using AboutWpfControl.Properties;
	using Hammock.TransferTool.Model;
	using RenroVan;
	using RenroVan.ViewModel;

	/// <summary>
	/// 新規タグの作成ウィンドウのViewModelを作る。子タグは親タグと同じ公開範囲にする
	/// </summary>
	public class CreateMyTagViewModelFactory
	{
		public TemporaryTags TemporaryTags { get; set; }

		public CreateMyTagWindowViewModel Create(TagViewModel parentTag, BcOutsideConfig outsideConfig)
		{
			// For example, a Private parent enables only Private and preselects it, while no
			// parent enables both and preselects Publish.
			var viewModel = new CreateMyTagWindowViewModel
			{
				ParentTagVisible = parentTag != null,
				ParentTagName = parentTag?.Name,
				PublishEnable = parentTag == null || parentTag.ShareType == ShareType.Publish,
				PrivateEnable = parentTag == null || parentTag.ShareType == ShareType.Private,
				ShareType = parentTag?.ShareType ?? ShareType.Publish,
				WindowTitle = parentTag == null ? Resources.AddParentTagWindowTitle : Resources.AddChildTagWindowTitle,
				TagsLoader = TagsLoader.Instance,
				OutsideConfig = outsideConfig,
			};
			// When TemporaryTags is set, it is passed to AddDuplicatedNames.
			if (TemporaryTags != null)
			{
				viewModel.AddDuplicatedNames(TemporaryTags);
			}
			return viewModel;
		}
	}
}
