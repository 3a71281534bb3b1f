using System.Collections.Generic;

namespace HotProfile.MeishiCenter.Request.Data
{
    /// <summary>
    /// 外部ツールの呼び出し用データリスト
    /// </summary>
    public class ReportDataList
    {
        /// <summary>
        /// 表示帳票のID
        /// </summary>
        public string DisplayTemplateId { get; set; }

        /// <summary>
        /// 自動生成データのバージョン
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// 外部データのリスト
        /// </summary>
        public List<ReportData> Data { get; set; }

        /// <summary>
        /// class型での外部データのリスト
        /// </summary>
        public List<ReportListData> ListData { get; set; }
    }

    /// <summary>
    /// 外部ツールの呼び出し用データ
    /// </summary>
    public class ReportData
    {
        /// <summary>
        /// ファイルか
        /// </summary>
        public bool IsFile { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 値
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// 外部ツールの呼び出し用データ（oject型の値がListの場合）
    /// </summary>
    public class ReportListData
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 値
        /// </summary>
        public List<string> Values { get; set; }

        /// <summary>
        /// 選択状態
        /// </summary>
        public bool Select { get; set; }
    }
}
