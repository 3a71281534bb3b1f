using System.Collections.Generic;
using AboutPlugin;

namespace AboutIndexManager
{
    /// <summary>
    /// Writer that gathers added documents in memory and sends them to the transfer command on
    /// Close. Deletes go straight to the root writer; CreateMode is the mode the writer was asked
    /// for.
    /// </summary>
    public class DocumentCommandWriter : AboutPlugin.IAboutWriter
    {
        protected DocumentCommandIndexManager m_indexManager;
        protected AboutPlugin.IAboutWriter m_rootWriter;
        protected bool m_createMode;

        public List<AboutPlugin.IAboutDocument> Documents { get; protected set; }

        public DocumentCommandWriter(DocumentCommandIndexManager indexManager, AboutPlugin.IAboutWriter rootWriter, bool create)
        {
            m_indexManager = indexManager;
            m_rootWriter = rootWriter;
            m_createMode = create;
            Documents = new List<IAboutDocument>();
        }

        /// <summary>
        /// Nothing is indexed here; the document is only held until Close.
        /// </summary>
        public void AddDocument(AboutPlugin.IAboutDocument doc)
        {
            Documents.Add(doc);
        }

        /// <summary>
        /// Left empty because added documents never reach the root writer.
        /// </summary>
        public void Optimize()
        {
        }

        /// <summary>
        /// The root writer is closed first. With no documents gathered, the transfer command is not
        /// called. Documents is not cleared, so calling Close again sends the same list again.
        /// </summary>
        public void Close()
        {
            m_rootWriter.Close();

            if (Documents != null && Documents.Count == 0)
            {
                return;
            }

            m_indexManager.DocumentCommand.TransportDocuments(Documents, null);
        }

        public bool CreateMode
        {
            get { return m_createMode; }
        }

        public void DeleteDocuments(string field, string text)
        {
            m_rootWriter.DeleteDocuments(field, text);
        }

        public void DeleteAll()
        {
            m_rootWriter.DeleteAll();
        }
    }
}
