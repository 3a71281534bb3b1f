/*
 * Two parameterless actions, Ok and Cancel, for ending a window's dialog.
 */
namespace Hammock.TransferTool.ViewModel
{
    public interface IWindowCloser
    {
        void Ok();

        void Cancel();
    }
}
