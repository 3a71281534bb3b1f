/*
 * Receives tag selection and unselection callbacks, with a settable Stop flag beside them.
 */
namespace Hammock.TransferTool.ViewModel
{
    public interface ITagSelectionObserver
    {
        void SelectTag(TagViewModel selectedTag);

        void UnselectTag(TagViewModel unselectedTag);

        bool Stop { get; set; }
    }

}
