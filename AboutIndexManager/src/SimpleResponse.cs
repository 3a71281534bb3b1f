/*
 * A search result container that starts with an empty document list; NumFound, Status and QTime
 * stay 0 and QueryString stays null unless a derived class sets them, since only StartIndex has a
 * public setter.
 */
using System.Collections.Generic;
using AboutPlugin;

namespace AboutIndexManager
{
    /// <summary>
    /// 検索結果
    /// </summary>
    public class SimpleResponse : IAboutResponse
    {

        public SimpleResponse()
        {
            // Documents is not null after construction, so callers can read Count at once.
            Documents = new List<IAboutDocument>();
        }

        #region IAboutResponse メンバ

        /// <summary>
        /// 文書フィールドのコレクション
        /// </summary>
        public virtual List<IAboutDocument> Documents
        {
            get;
            protected set;
        }

        /// <summary>
        /// 検索マッチ件数
        /// </summary>
        public virtual int NumFound
        {
            get;
            protected set;
        }

        /// <summary>
        /// 文書列挙位置
        /// </summary>
        public virtual int StartIndex
        {
            // Setting this only stores the value; nothing here reloads Documents when it changes.
            get;
            set;
        }

        /// <summary>
        /// 処理結果を表すステータスコード
        /// </summary>
        public virtual int Status
        {
            get;
            protected set;
        }

        /// <summary>
        /// 検索処理にかかった時間
        /// </summary>
        public virtual int QTime
        {
            get;
            protected set;
        }

        public virtual string QueryString
        {
            get;
            protected set;
        }

        #endregion
    }
}
