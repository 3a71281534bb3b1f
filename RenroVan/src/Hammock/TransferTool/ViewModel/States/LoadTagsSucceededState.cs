/*
 * State after tags have loaded, holding the shared-tags tree, the user's own tags tree and the
 * selected-tags view model.
 */
namespace Hammock.TransferTool.ViewModel.States
{
    public class LoadTagsSucceededState : ViewModelBase, IEditTagState
    {
        public TagTreeControlViewModel SharedTags { get; set; }
        public TagTreeControlViewModel MyTags { get; set; }
        public SelectedTagsViewModel SelectedTags { get; set; }
    }
}
