namespace RenroVan
{
    /// <summary>
    /// 外部連携 (HOT Profile API) の接続設定: サーバー、会社コード、ユーザーコード、パスワード
    /// </summary>
    public class BcOutsideConfig
    {
        public string Server { get; set; }

        public string CompanyCode { get; set; }

        public string User { get; set; }

        public string Password { get; set; }
    }
}
