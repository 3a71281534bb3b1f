/*
 * A reader that supports no reads: GetDocument always throws, DeleteDocument does nothing, and
 * MaxDoc stays 0 unless a derived class sets it.
 */
using System;
using AboutPlugin;

namespace AboutIndexManager
{
    /// <summary>
    /// 索引をファイルから直接読み込み一覧を作成　索引更新削除に使用
    /// </summary>
    public class SimpleReader : IAboutReader
    {
        protected SimpleIndexManager m_indexManager;

        public SimpleReader(SimpleIndexManager indexManager)
        {
            m_indexManager = indexManager;
        }

        #region IAboutReader メンバ

        public virtual IAboutDocument GetDocument(int index)
        {
            throw new Exception("サポートされていないメソッドです。");
        }

        /// <summary>
        /// Any index is accepted and ignored.
        /// </summary>
        public virtual void DeleteDocument(int index)
        {
        }

        /// <summary>
        /// 最大文書数
        /// </summary>
        public virtual int MaxDoc { get; protected set; }

        #endregion
    }
}
