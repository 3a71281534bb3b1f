namespace AboutWpfControl.Workers
{
    /// <summary>
    /// 検索済み状態
    /// </summary>
    public enum SearchedType
    {
        /// <summary>
        /// 未指定状態
        /// </summary>
        Default,
        /// <summary>
        /// 検索済み
        /// </summary>
        False,
        /// <summary>
        /// 未検索
        /// </summary>
        True,
        // The spellings RenroVan (004) uses, each naming one of the values above.
        DetailSearched = True,
        NotSearched = False,
    }
}
