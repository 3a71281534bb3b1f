namespace AboutWpfControl.Workers
{
    /// <summary>
    /// CSV is the zero value and so the default export format.
    /// </summary>
    public enum FlatFileType
    { 
        /// <summary>
        /// カンマ区切りのテキストファイル
        /// </summary>
        CSV,
        /// <summary>
        /// エクセルファイル
        /// </summary>
        EXCEL,
        /// <summary>
        /// タブ区切りのテキストファイル
        /// </summary>
        TSV,
    }
}
