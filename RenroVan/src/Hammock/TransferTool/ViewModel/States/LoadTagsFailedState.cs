/*
 * State for a failed tag load, carrying the Message to show.
 */
namespace Hammock.TransferTool.ViewModel.States
{
    public class LoadTagsFailedState : ViewModelBase, IEditTagState
    {
        public string Message { get; set; }
    }
}
