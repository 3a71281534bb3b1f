namespace AboutTouchContainer
{
    /// <summary>
    /// タッチコンテナ用の配色パターン列挙子
    /// </summary>
    public enum TouchContainerThemeColors
    {
        /// <summary>Orange</summary>
        Orange,
        /// <summary>Red</summary>
        Red,
        /// <summary>DarkOrange</summary>
        DarkOrange
    }
}
