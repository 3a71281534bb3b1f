namespace AboutIndexManager
{
    /// <summary>
    /// 検索ツリーのノードタイプ
    /// </summary>
    public enum BaseQueryType
    {
        /// <summary>
        /// Lucene is the only node type so far.
        /// </summary>
        Lucene,
    }
}
