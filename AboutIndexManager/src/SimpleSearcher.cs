/*
 * A searcher bound to the manager that created it, whose Query and QueryCount both throw on every
 * call; both are virtual so derived searchers can implement them.
 */
using System;
using AboutPlugin;

namespace AboutIndexManager
{
    /// <summary>
    /// 検索機能のプロパティおよびメソッド一覧
    /// </summary>
    public class SimpleSearcher : IAboutSearcher
    {

        protected SimpleIndexManager m_indexManager;

        /// <summary>
        /// m_indexManager is protected, so a derived searcher can read settings from it such as
        /// Rows.
        /// </summary>
        public SimpleSearcher(SimpleIndexManager indexManager)
        {
            m_indexManager = indexManager;
        }

        #region IAboutSearcher メンバ

        public virtual IAboutResponse Query(string text, string sortText, bool reverse)
        {
            throw new Exception("サポートされていないメソッドです。");
        }

        public virtual QueryCountTable QueryCount(string text, QueryCounter info)
        {
            throw new Exception("サポートされていないメソッドです。");
        }

        #endregion

    }
}
