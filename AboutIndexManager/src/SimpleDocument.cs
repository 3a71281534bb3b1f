/*
 * A plain in-memory document that keeps its fields in one list in insertion order and answers
 * every lookup by scanning that list; it keeps the index manager that created it but never reads
 * it.
 */
using System.Collections.Generic;
using AboutPlugin;
using Lucene.Net;
using Lucene.Net.Documents;

namespace AboutIndexManager
{
    /// <summary>
    /// 文書フィールドを保持する
    /// </summary>
    public class SimpleDocument : IAboutDocument
    {

        protected SimpleIndexManager m_indexManager;

        public SimpleDocument(SimpleIndexManager indexManager)
        {
            m_indexManager = indexManager;
            Fields = new List<IAboutField>();
        }

        #region IAboutDocument メンバ

        public virtual string Get(string name)
        {
            // Find returns the first field whose name matches exactly and case-sensitively, so
            // with duplicate names the later values are ignored here; GetFields returns all of
            // them.
            IAboutField f = Fields.Find(T => T.Name == name);
            if (f == null)
                return null;
            return f.Value;
        }

        /// <summary>
        /// フィールド一覧
        /// </summary>
        public virtual List<IAboutField> Fields { get; protected set; }

        public virtual List<IAboutField> GetFields(string name)
        {
            return Fields.FindAll(T => T.Name == name);
        }

        public virtual void Add(IAboutField field)
        {
            Fields.Add(field);
        }

        public virtual List<IAboutBinaryFile> GetFiles()
        {
            List<IAboutBinaryFile> list = new List<IAboutBinaryFile>();
            foreach (IAboutField field in Fields)
            {
                // Only fields whose runtime type implements IAboutBinaryFile are collected, so
                // plain text fields are skipped.
                if (field is IAboutBinaryFile)
                {
                    list.Add(field as IAboutBinaryFile);
                }
            }
            return list;
        }

        #endregion
    }
}
