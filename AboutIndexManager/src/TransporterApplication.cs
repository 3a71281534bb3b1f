/*
 * An application plug-in that builds its index by copying documents out of another index. For each
 * source it picks the matching item from transporter-settings.txt, runs that item's query and sort
 * through a searcher, walks the result page by page and adds each document to the writer. The
 * chosen item is kept in m_activeItem, which the plug-in overload of TransportDocuments reads for
 * Path and Rows, so CreateDocumentItemIndex must run first. As a document command it adds a given
 * list through a writer it opens and closes itself.
 */
using AboutPlugin;
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace AboutIndexManager
{
    internal class TransporterApplication : SimpleApplication, IAboutDocumentCommand
    {

        protected TransporterSettings m_settings;
        protected TranspoterItem m_activeItem;

        public override void Load(string path)
        {
            base.Load(path);

            // ConfigManager is read only after base.Load has run; content that does not
            // deserialize as TransporterSettings leaves m_settings null because of the as cast.
            m_settings = ConfigManager.Deserialize(typeof(TransporterSettings), "transporter-settings.txt") as TransporterSettings;
        }

        protected override void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result)
        {
            // Matching is by exact Name, and the first item wins when names repeat; m_activeItem
            // stays set after this call.
            m_activeItem = m_settings.Items.Find(T => T.Name == source.Name);
            if (m_activeItem == null)
            {
                // A source with no matching item stops indexing with an exception that names the
                // source.
                throw new Exception(string.Format("{0}に対応する定義が{1}にありません。", source.Name, "TransporterSettings"));
            }
            TransportDocuments(this, m_activeItem.Query, m_activeItem.Sort, m_activeItem.Reverse, indexWriter, bw);
        }

        #region ドキュメント移送

        /// <summary>
        /// 検索式により該当するドキュメントを索引に変換
        /// </summary>
        public void TransportDocuments(IAboutPlugin app, string query, string sort, bool reverse, IAboutWriter indexWriter, BackgroundWorker bw)
        {
            // With an empty or null Path, the IndexManager of app is the one searched.
            IAboutIndexManager source = app.IndexManager;
            if (!string.IsNullOrEmpty(m_activeItem.Path))
            {
                // Path names the folder (relative to the application folder) whose index the query runs on.
                string folder = System.IO.Path.Combine(AppPath, m_activeItem.Path);
                source = CreateIndexManager(folder, new SimpleConfigManager(folder), applicationSettings, defaultField);
            }
            IAboutSearcher searcher = source.CreateSearcher(m_activeItem.Rows);
            TransportDocuments(searcher, query, sort, reverse, indexWriter, bw);
        }

        /// <summary>
        /// 検索式により該当するドキュメントを索引に変換
        /// </summary>
        public void TransportDocuments(IAboutSearcher searcher, string query, string sort, bool reverse, IAboutWriter indexWriter, BackgroundWorker bw)
        {
            IAboutResponse resp = searcher.Query(query, sort, reverse);
            TransportDocuments(resp, indexWriter, bw);
        }

        /// <summary>
        /// 検索結果から索引を作成
        /// </summary>
        public void TransportDocuments(IAboutResponse resp, IAboutWriter indexWriter, BackgroundWorker bw)
        {
            // NumFound and the first page are read before the loop: NumFound 12000 with pages of
            // 5000 gives posFrom 5000, then StartIndex 5000 brings it to 10000, then StartIndex
            // 10000 brings it to 12000 and the loop ends.
            int posFrom = 0;
            int numFound = resp.NumFound;
            int docCount = resp.Documents.Count;
            posFrom += docCount;
            TransportDocuments(resp.Documents, indexWriter, bw);
            // If a page comes back empty, posFrom would stop growing, so the loop ends there.
            while (posFrom < numFound)
            {
                // Cancellation is checked before each further page is fetched.
                if (bw != null && bw.CancellationPending)
                {
                    break;
                }
                // Documents is re-read after StartIndex moves, so the loop depends on the response
                // returning the page at that position.
                resp.StartIndex = posFrom;
                docCount = resp.Documents.Count;
                if (docCount == 0)
                {
                    break;
                }
                posFrom += docCount;
                TransportDocuments(resp.Documents, indexWriter, bw);
            }
        }

        /// <summary>
        /// ドキュメント一覧ドキュメントを索引に追加
        /// </summary>
        public void TransportDocuments(List<IAboutDocument> docs, IAboutWriter indexWriter, BackgroundWorker bw)
        {
            foreach (IAboutDocument doc in docs)
            {
                // Checked before each document, so a cancel keeps the documents already added and
                // skips the rest.
                if (bw != null && bw.CancellationPending)
                {
                    break;
                }
                TransportDocuments(doc, indexWriter, bw);
            }
        }

        /// <summary>
        /// ドキュメントを索引に追加
        /// </summary>
        public void TransportDocuments(IAboutDocument doc, IAboutWriter indexWriter, BackgroundWorker bw)
        {
            indexWriter.AddDocument(doc);
        }

        #endregion

        #region IAboutDocumentCommand

        /// <summary>
        /// As a DocumentCommandIndexManager's command: path is opened as this plug-in's folder.
        /// </summary>
        public void Load(PluginModule module, string path)
        {
            // module is not used; only the folder path is loaded.
            Load(path);
        }

        /// <summary>
        /// As a DocumentCommandIndexManager's command: the documents are added to this plug-in's index.
        /// </summary>
        public void TransportDocuments(List<IAboutDocument> docs, BackgroundWorker bw)
        {
            // create is false, so the writer is opened with CreateMode off.
            IAboutWriter indexWriter = IndexManager.CreateWriter(false);
            try
            {
                TransportDocuments(docs, indexWriter, bw);
            }
            finally
            {
                // The writer is closed even if adding throws or the loop breaks on cancellation.
                indexWriter.Close();
            }
        }

        #endregion

    }
}
