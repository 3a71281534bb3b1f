/*
 * Adds and deletes documents in a Lucene index on disk through a single IndexWriter, and can
 * enforce a cap on how many documents the index may hold. The path constructor creates a missing
 * directory, recovers from a missing segments file or a leftover write.lock, and sets how many
 * documents are buffered before a flush. The license constructor runs that constructor first and
 * then turns on counting. AddDocument checks the cap using the existing, deleted and added counts,
 * and the delete methods refresh the deleted count from a reader over the writer. Close must be
 * called to write buffered documents and release the lock.
 */
using System;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Store;
using AboutUtil;
using AboutPlugin;
using System.IO;
using AboutQuery;
using AboutJoint;

namespace AboutIndexManager
{
    /// <summary>
    /// ファイルシステムのインデックスライタクラスです。
    /// </summary>
    public class FileSystemWriter : IAboutWriter
    {
        #region protected メンバ変数の宣言
        /// <summary>
        /// インデックスライタ
        /// </summary>
        protected IndexWriter indexWriter;

        /// <summary>
        /// 文書の作成モード
        /// </summary>
        protected bool createMode;

        /// <summary>
        /// 文書検索用の位置情報
        /// </summary>
        protected bool postionOffsets;

        /// <summary>
        /// インデックスマネージャー
        /// </summary>
        protected IAboutIndexManager indexManager;
        #endregion

        #region ライセンス関連メンバ
        /// <summary>
        /// 最大インデックス件数
        /// </summary>
        protected Int64 m_writingDocumentsLimit;
        /// <summary>
        /// 文書追加件数
        /// </summary>
        protected Int64 m_addDocumentCount;
        /// <summary>
        /// インデックスに存在する文書数
        /// </summary>
        protected Int64 m_existingDocumentCount;
        /// <summary>
        /// インデックスから削除された文書数
        /// </summary>
        protected Int64 m_deletedDocumentCount;
        #endregion

        #region public メンバ変数の定義
        /// <summary>
        /// ライセンスが有効になっているか
        /// </summary>
        public bool EnabledLicense { get; protected set; }
        /// <summary>
        /// インデックスマネージャー
        /// </summary>
        public virtual IAboutIndexManager IndexManager
        {
            get { return indexManager; }
            set { indexManager = value; }
        }
        #endregion

        #region 初期化
        /// <summary>
        /// 指定パスからインデックスリーダを初期化します。
        /// </summary>
        /// <param name="im">インデックスマネージャ</param>
        /// <param name="a">アナライザ</param>
        /// <param name="create">作成するかどうか</param>
        public FileSystemWriter(IAboutIndexManager im, Analyzer a, bool create)
        {
            indexManager = im;
            RAMIndexManager md = (indexManager as RAMIndexManager);
            // Opens on the manager's Directory; this constructor leaves buffering at the Lucene
            // default and EnabledLicense false.
            indexWriter = new IndexWriter(((AboutIndexManager.FileSystemIndexManager)md).Directory, a, create);
        }

        /// <summary>
        /// 指定パスからインデックスライタを初期化するコンストラクタです。
        /// </summary>
        /// <param name="im">インデックスマネージャ</param>
        /// <param name="path">指定パス</param>
        /// <param name="a">アナライザ</param>
        /// <param name="create">作成するかどうか</param>
        public FileSystemWriter(IAboutIndexManager im, string path, Analyzer a, bool create)
        {
            LogWriter.Write(LogLevel.Debug, "FileSystemWriter Start",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            indexManager = im;
            this.postionOffsets = false;
            // Stores the caller's create value, so CreateMode stays false even when the missing
            // directory below forces a new index.
            this.createMode = create;
            //ディレクトリがない場合
            if (!System.IO.Directory.Exists(path))
            {
                //ディレクトリを作成
                System.IO.Directory.CreateDirectory(path);
                //新規作成であるとする
                create = true;
            }
            //セグメントファイルを指定してIndexWriterの作成を行う
            try
            {
                // In Lucene, create true replaces any index already in path, while false appends.
                // If the segments file is missing, a new empty index is created in its place.
                indexWriter = new IndexWriter(path, a, create);
            }
            catch (FileNotFoundException e)
            {
                //インデックス作成に失敗
                LogWriter.WriteException("セグメントファイルがない", e,
                            string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
                //インデックスを新規作成する
                indexWriter = new IndexWriter(path, a, true);
            }
            catch (LockObtainFailedException e)
            {
                //インデックス作成に失敗
                LogWriter.WriteException("FileSystemWriter", e,
                            string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
                //index.lockを削除を行う
                string lockfile = System.IO.Path.Combine(path, "write.lock");
                // Only a leftover write.lock in path is removed, followed by one retry with the
                // same create value; a failure on the retry propagates.
                if (System.IO.File.Exists(lockfile))
                {
                    System.IO.File.Delete(lockfile);
                    //削除に成功、seg_fileを指定してIndexWriterの作成
                    indexWriter = new IndexWriter(path, a, create);
                }
                else
                {
                    // With no lock file present, the lock failure has another cause, so the
                    // exception is rethrown.
                    throw e;
                }
            }

            //バッファする文書数の設定
            int buffering = 500;
            // Settings.MaxBufferedDocs replaces the default of 500 only when the manager is a
            // FileSystemIndexManager with settings and the value is non-zero; a value of 0 keeps
            // 500, and 1000 buffers 1000 documents before each flush.
            var fileSystemIndexManager = indexManager as FileSystemIndexManager;
            if(fileSystemIndexManager != null && fileSystemIndexManager.Settings != null
                    && fileSystemIndexManager.Settings.MaxBufferedDocs != 0)
            {
                buffering = fileSystemIndexManager.Settings.MaxBufferedDocs;
            }
            indexWriter.SetMaxBufferedDocs(buffering);

            LogWriter.Write(LogLevel.Debug, "FileSystemWriter End",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 指定パスからインデックスライタを初期化するコンストラクタです。
        /// </summary>
        /// <param name="im">インデックスマネージャ</param>
        /// <param name="path">指定パス</param>
        /// <param name="a">アナライザ</param>
        /// <param name="create">作成するかどうか</param>
        /// <param name="license">ライセンス情報</param>
        public FileSystemWriter(IAboutIndexManager im, string path, Analyzer a, bool create,
            IndexLicenseInfo license)
            : this(im, path, a, create)
        {
            // A null license or a limit below 1 returns early, which leaves EnabledLicense false
            // and enforces no cap.
            if(license == null || license.WritingDocumentsLimit < 1)
                return;
            m_writingDocumentsLimit = license.WritingDocumentsLimit;
            m_addDocumentCount = 0;
            if (create)
            {
                m_existingDocumentCount = 0;
            }
            else
            {
                // When appending, counting starts from the manager's NumDocs, so the cap covers
                // documents already in the index; with create the index is replaced, so counting
                // starts from 0.
                m_existingDocumentCount = im.NumDocs;
            }
            EnabledLicense = true;
        }

        /// <summary>
        /// 文書検索用の位置情報を有効にするかを指定します。
        /// </summary>
        /// <param name="b">文書検索用の位置情報を有効にするかどうか</param>
        public void SetPostionOffsets(bool b)
        {
            postionOffsets = b;
        }

        /// <summary>
        /// インデックスライタを作成するモードかどうか
        /// </summary>
        public bool CreateMode { get { return createMode; } }
        #endregion

        #region IAboutWriter メンバ

        /// <summary>
        /// 指定された文書をインデックスに追加します。
        /// </summary>
        /// <param name="doc">文書</param>
        public virtual void AddDocument(IAboutDocument doc) 
        {
            FileSystemDocument document = (doc as FileSystemDocument);
            // Only a FileSystemDocument can be added, because its wrapped Lucene Document is what
            // gets written.
            if (document == null)
                throw new Exception("このタイプのドキュメントはインデックスに追加することができません。");
            //ライセンス制限を超えた場合は例外
            if (EnabledLicense)
            {
                // The cap counts the documents that would remain after this add. With a limit of
                // 100, 98 existing, 0 deleted and 2 added, the sum is 98 - 0 + 2 + 1 = 101, so the
                // call throws and at most 100 are kept.
                if (m_existingDocumentCount - m_deletedDocumentCount + m_addDocumentCount + 1 > m_writingDocumentsLimit)
                    throw new Exception("インデックス作成数が制限値をこえました。");
            }
            document.SetPositionsOffsets(postionOffsets);
            // Compound-file mode is set again on every add, so segments written from here on use
            // the single-file format.
            indexWriter.SetUseCompoundFile(true);
            indexWriter.AddDocument(document.Document);
            // Incremented only after the writer accepts the document, so a failed add does not
            // count against the cap.
            m_addDocumentCount++;
        }

        /// <summary>
        /// 指定したフィールドから指定したテキストを削除します。
        /// </summary>
        /// <param name="field">フィールド名</param>
        /// <param name="text">テキスト</param>
        public void DeleteDocuments(string field, string text)
        {
            LogWriter.Write(LogLevel.Debug, "DeleteDocuments Start",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            // Unlike the reader's exact Term, text is parsed as query syntax with the writer's
            // analyzer. For field id and text a OR b, documents matching either term are deleted,
            // and invalid syntax throws from Parse.
            Query query =
                (new QueryParser(field, indexWriter.GetAnalyzer())).Parse(text);

            //queryを使って削除
            indexWriter.DeleteDocuments(query);

            //ライセンス情報取得用
            if (EnabledLicense)
            {
                // The deleted count is replaced, not added to, using the total from a reader over
                // the writer's current state.
                m_deletedDocumentCount = indexWriter.GetReader().NumDeletedDocs();
            }

            LogWriter.Write(LogLevel.Debug, "DeleteDocuments End",
                string.Format("{0}.{1}",
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 全ての文書を削除します。
        /// </summary>
        public void DeleteAll()
        {
            LogWriter.Write(LogLevel.Debug, "DeleteAll Start",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            indexWriter.DeleteAll();

            //ライセンス情報取得用
            if (EnabledLicense)
            {
                // Refreshed the same way as after DeleteDocuments, so the cap check sees the state
                // after the delete.
                m_deletedDocumentCount = indexWriter.GetReader().NumDeletedDocs();
            }

            LogWriter.Write(LogLevel.Debug, "DeleteAll End",
                string.Format("{0}.{1}",
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// データストアの再編成を行います。
        /// </summary>
        public void Optimize()
        {
            LogWriter.Write(LogLevel.Debug, "Optimize Start",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            // Merges segments, which also reclaims the space held by deleted documents.
            indexWriter.Optimize();
            LogWriter.Write(LogLevel.Debug, "Optimize End",
                string.Format("{0}.{1}",
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// ロックの解除、バッファされたドキュメントのストレージへの書き出し
        /// </summary>
        public void Close()
        {
            LogWriter.Write(LogLevel.Debug, "Close Start",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            // Commits buffered changes and releases write.lock; the writer cannot be used
            // afterwards.
            indexWriter.Close();
            LogWriter.Write(LogLevel.Debug, "Close End",
                string.Format("{0}.{1}",
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }
        #endregion
    }

}
