/*
 * A writer whose add, delete, optimize and close operations all do nothing, so any document passed
 * to it is discarded. It only records the create flag and the optional sub-folder and backup root,
 * and it reports SupportUpdate as false.
 */
using AboutPlugin;
using System.Runtime.CompilerServices;

namespace AboutIndexManager
{
    /// <summary>
    /// 索引機能のプロパティおよびメソッド一覧
    /// </summary>
    public class SimpleWriter : IAboutWriter, IAboutWriter2
    {

        protected SimpleIndexManager m_indexManager;
        protected string m_subFolder;
        protected string m_backuoRoot;

        /// <summary>
        /// This two-argument form leaves m_subFolder and m_backuoRoot null.
        /// </summary>
        public SimpleWriter(SimpleIndexManager indexManager, bool create)
        {
            m_indexManager = indexManager;
            CreateMode = create;
            SupportUpdate = false;
        }

        public SimpleWriter(SimpleIndexManager indexManager, bool create, string subFolder, string backupRoot)
        {
            m_indexManager = indexManager;
            CreateMode = create;
            m_subFolder = subFolder;
            m_backuoRoot = backupRoot;
            SupportUpdate = false;
        }

        #region IAboutWriter メンバ

        public virtual void AddDocument(IAboutDocument doc)
        {
        }

        public virtual void Optimize()
        {
        }

        /// <summary>
        /// The body is empty, so a call from a finally block, as in TransporterApplication, cannot
        /// throw from here.
        /// </summary>
        public virtual void Close()
        {
        }

        /// <summary>
        /// 作成モード
        /// </summary>
        public virtual bool CreateMode { get; protected set; }

        public virtual void DeleteDocuments(string field, string text)
        {
        }

        public virtual void DeleteAll()
        {
        }

        #endregion


        public virtual bool SupportUpdate { get; protected set; }

    }
}
