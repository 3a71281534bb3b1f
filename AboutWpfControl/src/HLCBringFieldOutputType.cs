/*
 * Output types for a bring field, numbered 0 to 6.
 */
namespace AboutWpfControl
{
    public enum HLCBringFieldOutputType
    {
        Image = 0,
        Text = 1,
        Average = 2,
        Sum = 3,
        Count = 4,
        Field = 5,
        MatchedValueField = 6,
    }
}
