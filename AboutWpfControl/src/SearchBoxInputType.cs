namespace AboutWpfControl
{
    /// <summary>
    /// Text is the zero value, so an unassigned search box input type means plain text entry.
    /// </summary>
    public enum SearchBoxInputType
    {
        /// <summary>
        /// テキスト
        /// </summary>
        Text,

        /// <summary>
        /// コンボボックス
        /// </summary>
        ComboBox,

        /// <summary>
        /// マルチコンボボックス
        /// </summary>
        MultiComboBox,
    }
}
