namespace AboutWpfControl.Workers
{
    /// <summary>
    /// None is zero, so a column is not a header unless set. Title, then Sub1 to Sub4, are declared
    /// in order of nesting depth.
    /// </summary>
    public enum ListViewHeaderType
    {
        /// <summary>
        /// ヘッダー用のカラムではない。
        /// </summary>
        None,
        /// <summary>
        /// 見出し
        /// </summary>
        Title,
        /// <summary>
        /// 見出しのひとつ下の副見出し
        /// </summary>
        Sub1,
        /// <summary>
        /// ふたつしたの副見出し
        /// </summary>
        Sub2,
        /// <summary>
        /// みっつしたの副見出し
        /// </summary>
        Sub3,
        /// <summary>
        /// よっつしたの副見出し
        /// </summary>
        Sub4,
        /// <summary>
        /// 画像用のヘッダー
        /// </summary>
        Image,
        // The spellings RenroVan (004) uses, each naming one of the values above.
        NormalStyle = None,
        BoldLeftStyle = Title,
        BoldRightStyle = Sub1,
        MiddleLeftStyle = Sub2,
        MiddleRightStyle = Sub3,
        SmallDenySearchStyle = Sub4,
    }
}
