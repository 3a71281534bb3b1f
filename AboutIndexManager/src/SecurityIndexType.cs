namespace AboutIndexManager
{
    /// <summary>
    /// Chooses whether the listed entries are allowed (white list) or denied (black list).
    /// </summary>
    public enum SecurityIndexType
    {
        /// <summary>
        /// ホワイトリスト
        /// </summary>
        WhiteList,
        /// <summary>
        /// ブラックリスト
        /// </summary>
        BlackList
    }
}
