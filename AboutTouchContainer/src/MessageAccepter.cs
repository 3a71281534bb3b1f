namespace AboutTouchContainer
{
    /// <summary>
    /// メッセージのイベントハンドラ
    /// </summary>
    /// <param name="args"></param>
    internal delegate void MessageEventHandler(string[] args);
}
