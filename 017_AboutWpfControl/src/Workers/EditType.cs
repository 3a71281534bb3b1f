namespace AboutWpfControl.Workers
{
    /// <summary>
    /// Editable is the zero value, so an unset edit type means editable.
    /// </summary>
    public enum EditType
    {
        Editable,
        Uneditable,
    }
}
