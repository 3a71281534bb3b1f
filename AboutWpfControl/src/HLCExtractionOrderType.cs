/*
 * Sort order for extraction: none, ascending or descending.
 */
namespace AboutWpfControl
{
    public enum HLCExtractionOrderType
    {
        None = 0,
        Ascending = 1,
        Descending = 2,
    }
}
