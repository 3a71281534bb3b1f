/*
 * Outcome of a scanner selection dialog: Cancel is zero and Selected is one.
 */
namespace RenroVan.ViewModel
{
    public enum CanonScannerSelecterDialogResult
    {
        Cancel,
        Selected
    }
}
