/*
 * Kinds of extraction control; Combobox is an alias that shares Combo's value, 0.
 */
namespace AboutWpfControl
{
    public enum HLCExtractionType
    {
        Combo = 0,
        HotImage = 1,
        NumberRange = 2,
        MultiCombo = 3,
        ImageCombo = 4,
        BinaryRadio = 5,
        Date = 6,
        Text = 7,
        FilterMultiCombo = 8,
        Combobox = Combo,
    }
}
