namespace AboutWpfControl.Workers
{
    /// <summary>
    /// Each edit control exposes its field, its value and its typed text as strings.
    /// </summary>
    public interface IEditUi
    {
        SugarCrmField EditField { get; }

        /// <summary>
        /// 対象UIの入力値を取得する。
        /// </summary>
        string GetValue();

        /// <summary>
        /// 対象UIのコンボボックスに入力している文字を取得する
        /// </summary>
        string GetText();
    }
}
