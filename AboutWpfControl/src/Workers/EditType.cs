namespace AboutWpfControl.Workers
{
    /// <summary>
    /// Editable is the zero value, so an unset edit type means editable.
    /// </summary>
    public enum EditType
    {
        Editable,
        Uneditable,
        // The spellings RenroVan (004) uses, each naming one of the values above.
        Normal = Editable,
        NotRelatedAndPersonSelect = Uneditable,
    }
}
