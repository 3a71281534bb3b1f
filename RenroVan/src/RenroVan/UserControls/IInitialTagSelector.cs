/*
 * Sets up the tags that start out selected; shared and personal tags arrive through separate
 * methods, alongside RunSelection and a settable SelectedTags collection.
 */
using System.Collections.Generic;
using Hammock.TransferTool.ViewModel;

namespace RenroVan.UserControls
{
    public interface IInitialTagSelector
    {
        ICollection<TagViewModel> SelectedTags { get; set; }

        void SelectSharedTags(IEnumerable<TagViewModel> tagsForSelect);

        void SelectMyTags(IEnumerable<TagViewModel> tagsForSelect);

        void RunSelection();
    }
}
