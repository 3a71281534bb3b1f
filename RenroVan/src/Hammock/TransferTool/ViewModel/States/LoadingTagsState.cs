/*
 * Marker state with no members, used while tags are loading.
 */
using Hammock.TransferTool.ViewModel;

namespace Hammock.TransferTool.ViewModel.States
{
    public class LoadingTagsState : ViewModelBase, IEditTagState
    {
    }
}
