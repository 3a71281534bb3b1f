namespace AboutTransferTool {
    /// <summary>
    /// 受信メッセージを通知するためのイベントハンドラ
    /// </summary>
    /// <param name="args">引数群</param>
    /// <remarks>
    /// 受信メッセージを通知するためのイベントハンドラ
    /// </remarks>
    delegate void MessageEventHandler(string[] args);
}
