using System;
using System.Collections.Generic;

namespace AboutWpfControl
{
    /// <summary>
    /// HLC項目の抽出条件GUIのインタフェース
    /// </summary>
    public interface IHLCExtractionControl
    {
        /// <summary>
        /// 抽出結果
        /// </summary>
        HLCExtractionRuleResult GetResult();

        /// <summary>
        /// ルールの呼び出し元へ返す変更通知イベント
        /// </summary>
        event EventHandler RuleChanged;

        /// <summary>
        /// ルール
        /// </summary>
        HLCExtractionRule Rule { get; }

        /// <summary>
        /// ルールに入っているタイトル文字列
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// 初期値のセット
        /// </summary>
        void SetValue(List<string> values);

        /// <summary>
        /// クリア
        /// </summary>
        void Clear();
    }
}
