namespace AboutTouchContainer
{
    /// <summary>
    /// 戻るボタン押下時の動作タイプ
    /// </summary>
    public enum ReturnButtonActionType
    {
        /// <summary>戻る</summary>
        Back,
        /// <summary>閉じる</summary>
        Close
    }
}
