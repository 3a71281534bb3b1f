/*
 * Creates tag view models, optionally under a parent tag, and reports them to registered tag
 * observers.
 */
namespace Hammock.TransferTool.ViewModel
{
    public interface IMyTagCreator
    {
        TagViewModel Create(TagViewModel parentTag = null);

        void ReportToObserver(TagViewModel tagViewModel);

        void AddTagsObserver(ITagsObserver observer);
    }
}
