/*
 * Declares a tag loader whose Load and LoadAll each turn an outside configuration and optional
 * search text into a LoadedTagsModel.
 */
using RenroVan;
using RenroVan.ViewModel;

namespace Hammock.TransferTool.Model
{
    public interface ITagsLoader
    {
        RenroVan.ViewModel.CardOwnerViewModel CardOwner { get; set; }

        LoadedTagsModel Load(
            BcOutsideConfig outsideConfig,
            string searchText = "");

        LoadedTagsModel LoadAll(
            BcOutsideConfig outsideConfig,
            string searchText = "");
    }

}
