namespace RenroVan.UserControls
{
    using System;
    using RenroVan.Model;

    /// <summary>
    /// 組織ツリー読み込み 結果
    /// </summary>
    public class LoadOrganizationTreeResult
    {
        /// <summary>
        /// 組織リスト
        /// </summary>
        public Organizations Organizations { get; set; }

        /// <summary>
        ///  読み込み開始時刻
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// 使用したアクセストークン
        /// </summary>
        public LoggedInTokens Token { get; set; }

        /// <summary>
        /// ロケーション削除したかどうか
        /// </summary>
        public bool LocationDeleted { get; set; }
    }
}
