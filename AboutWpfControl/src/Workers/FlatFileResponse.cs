/*
 * Adapts a FlatFileReadResult to IAboutResponse by turning each row of DataList into a
 * FlatFileDataDocument that shares the result's header list. The constructor sets only Documents;
 * NumFound, Status, QTime and QueryString keep their default values, and StartIndex is left for
 * the caller to set.
 */
using System.Collections.Generic;
using System.Linq;

using AboutPlugin;

namespace AboutWpfControl.Workers
{
    /// <summary>
    /// WEBレスポンス情報を格納するクラス
    /// </summary>
    public class FlatFileResponse : IAboutResponse
    {
        //========================================
        // プロパティ
        //========================================

        /// <summary>
        /// WEB要求検索パラメータコレクション生成リスト
        /// </summary>
        public List<IAboutDocument> Documents { get; private set; }

        /// <summary>
        /// 読み込み件数
        /// </summary>
        public int NumFound { get; private set; }

        /// <summary>
        /// WEB読込開始位置
        /// </summary>
        public int StartIndex { get; set; }

        /// <summary>
        /// WEB要求ステータス
        /// </summary>
        public int Status { get; private set; }

        /// <summary>
        /// WEB応答時間
        /// </summary>
        public int QTime { get; private set; }
        
        /// <summary>
        /// WEB要求指定の検索条件
        /// </summary>
        public string QueryString { get; private set; }


        //========================================
        // コンストラクタ
        //========================================

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FlatFileResponse(FlatFileReadResult result)
        {
            // 中身はドキュメント
            List<IAboutDocument> documents = result.DataList.Select(data => new FlatFileDataDocument(data, result.Headers) as IAboutDocument).ToList();

            // Each document keeps a reference to its FlatFileData row and the same headers, so a
            // DataList entry that holds the header names also becomes a document.
            this.Documents = documents;
        }
    }
}
