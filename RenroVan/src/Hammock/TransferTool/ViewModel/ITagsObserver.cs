/*
 * Callback contract that is handed a tag view model when one is added.
 */
namespace Hammock.TransferTool.ViewModel
{
    public interface ITagsObserver
    {
        void TagAdded(TagViewModel tagViewModel);
    }
}
