/*
 * Two sharing modes: Publish is the zero default and Private is one.
 */
namespace Hammock.TransferTool.ViewModel
{
    public enum ShareType
    {
        Publish,

        Private
    }
}
