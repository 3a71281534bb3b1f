namespace AboutVerifier
{
    /// <summary>
    /// スキャンデータモジュール (SugarCRM) への接続先設定
    /// </summary>
    public class SugarCrmServer
    {
        /// <summary>接続先のアドレス (service/v2/rest.php の手前まで、"/" で終わる)</summary>
        public string Url { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        /// <summary>依頼を取得するモジュール</summary>
        public string Module { get; set; }
        /// <summary>依頼を取得する条件</summary>
        public string Query { get; set; }
        /// <summary>取得するページ数の上限 (0 以下は 10000)</summary>
        public int MaxPage { get; set; }
        /// <summary>1 ページの件数 (0 以下は 10)</summary>
        public int Max { get; set; }
    }
}
