namespace AboutTextConverter
{
    /// <summary>
    /// DictionaryTextConverter用設定クラス
    /// </summary>
    public class DictionaryTextConverterSettings
    {
        /// <summary>
        /// 全ての辞書で共有する辞書のフォルダ名
        /// </summary>
        public string DictionaryFolder { get; set; }

        /// <summary>
        /// 辞書の設定ファイル名
        /// </summary>
        public string DictionaryFileName { get; set; }
    }

}
