namespace AboutWpfControl.Workers
{
    /// <summary>
    /// 一覧で表示する時に、オレンジ文字か画像になるか
    /// </summary>
    public enum ViewType
    {
        /// <summary>
        /// Text is the zero value, so list cells show text unless set otherwise.
        /// </summary>
        Text,
        Image,
        Report,
        Bcuploader,
        MeishiRequestStatus,
        // The spellings RenroVan (004) uses, each naming one of the values above.
        BusinessCardUploader = Bcuploader,
        List = Text,
    }
}
