/*
 * Reads Lucene indexes on disk for the plugin reader interfaces. It wraps either one IndexReader
 * or, when the given path has subdirectories, a MultiReader over the sub-indexes that open.
 * Constructors choose the source: the manager's Directory, a path opened through IndexSearcher, or
 * a path opened with IndexReader.Open using the read-only and divisor options. After construction
 * at most one of indexReader and multiReader is set, and every member tries indexReader first,
 * then multiReader, and acts as an empty index when both are null. GetDocument wraps raw Lucene
 * documents in FileSystemDocument objects from the index manager and copies the
 * positions-and-offsets flag onto them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Search;
using Lucene.Net.Index;
using Lucene.Net.Documents;
using Lucene.Net.Store;
using AboutUtil;
using AboutPlugin;

namespace AboutIndexManager
{
    /// <summary>
    /// ファイルシステムのインデックスリーダークラスです。
    /// </summary>
    public class FileSystemReader : IAboutReader, IAboutReader2, IAboutReader3, MultiFileReader
    {
        #region private メンバ変数の宣言
        /// <summary>
        /// インデックスリーダー
        /// </summary>
        private IndexReader indexReader;

        /// <summary>
        /// マルチファイルインデックスリーダー
        /// </summary>
        private MultiReader multiReader;

        /// <summary>
        /// 文書検索用の位置情報
        /// </summary>
        private bool postionOffsets;

        /// <summary>
        /// インデックスマネージャー
        /// </summary>
        private IAboutIndexManager indexManager;
        #endregion

        #region public メンバ変数の定義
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
        /// 空のインデックスから、リーダーを初期化するコンストラクタです。
        /// <param name="im">インデックスマネージャ</param>
        /// </summary>
        public FileSystemReader(IAboutIndexManager im)
        {
            // Each public entry point logs a Debug start and end entry tagged with the declaring
            // type and method name, both found through reflection.
            LogWriter.Write(LogLevel.Debug, "FileSystemReader Start", 
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            indexManager = im;
            // Reads the index held in the manager's Directory instead of a path; only the
            // single-reader field is set here, so multiReader stays null.
            IndexSearcher searcher =
                    new IndexSearcher(((AboutIndexManager.FileSystemIndexManager)(indexManager as RAMIndexManager)).Directory);
            indexReader = searcher.GetIndexReader();
            LogWriter.Write(LogLevel.Debug, "FileSystemReader End",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 指定パスからインデックスリーダを初期化するコンストラクタです。
        /// </summary>
        /// <param name="im">インデックスマネージャ</param>
        /// <param name="path">指定パス</param>
        public FileSystemReader(IAboutIndexManager im, string path)
        {
            LogWriter.Write(LogLevel.Debug, "FileSystemReader Start",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            // No index name is passed; the name is only forwarded to the directory search when
            // path has subdirectories.
            InitFileSystemReader(im, path, null);
            LogWriter.Write(LogLevel.Debug, "FileSystemReader End",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 指定パスおよびインデックス名からインデックスリーダを初期化するコンストラクタです。
        /// </summary>
        /// <param name="im">インデックスマネージャ</param>
        /// <param name="path">指定パス</param>
        /// <param name="name">インデックス名</param>
        public FileSystemReader(IAboutIndexManager im, string path, string name)
        {
            LogWriter.Write(LogLevel.Debug, "FileSystemReader Start",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            // readOnly and the divisor are not passed on this route; the IndexSearcher
            // constructors open the readers with their own settings.
            InitFileSystemReader(im, path, name);
            LogWriter.Write(LogLevel.Debug, "FileSystemReader End",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 指定パスからインデックスリーダを初期化するコンストラクタです。
        /// </summary>
        /// <param name="im">インデックスマネージャ</param>
        /// <param name="path">指定パス</param>
        /// <param name="readOnly">読み取り専用かどうか</param>
        /// <param name="termInfosIndexDivisor">ターム インデックスの除数</param>
        public FileSystemReader(IAboutIndexManager im, string path, bool readOnly, int termInfosIndexDivisor)
            : this(im, path, null, readOnly, termInfosIndexDivisor) { }

        /// <summary>
        /// 指定パスからインデックスリーダを初期化するコンストラクタです。
        /// </summary>
        /// <param name="im">インデックスマネージャ</param>
        /// <param name="path">指定パス</param>
        /// <param name="name">インデックス名</param>
        /// <param name="readOnly">読み取り専用かどうか</param>
        /// <param name="termInfosIndexDivisor">ターム インデックスの除数</param>
        public FileSystemReader(IAboutIndexManager im, string path, string name, bool readOnly, int termInfosIndexDivisor)
        {
            LogWriter.Write(LogLevel.Debug, "FileSystemReader Start",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            // Takes the IndexReader.Open route, which checks each subdirectory for segments.gen
            // before opening it.
            InitFileSystemReader(im, path, name, readOnly, termInfosIndexDivisor);
            LogWriter.Write(LogLevel.Debug, "FileSystemReader End",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// インデックスリーダの初期化を行います。
        /// </summary>
        /// <param name="im">インデックスマネージャ</param>
        /// <param name="path">指定パス</param>
        /// <param name="name">インデックス名</param>
        /// <param name="readOnly">読み取り専用かどうか</param>
        /// <param name="termInfosIndexDivisor">ターム インデックスの除数</param>
        private void InitFileSystemReader(IAboutIndexManager im, string path, string name, bool readOnly, int termInfosIndexDivisor)
        {
            indexManager = im;
            // A divisor of 0 becomes 1, so Lucene loads every term index entry; a divisor of 4
            // would keep one entry in four to save memory.
            IndexReader ir = CreateIndexReader(path, name, readOnly, ((termInfosIndexDivisor == 0) ? 1 : termInfosIndexDivisor));
            // A null result comes from a missing path, no sub-index that opens, or a failed open,
            // and it leaves both readers null so the members act as an empty index.
            if (ir != null)
            {
                // The two reader kinds go into separate fields, and only one field is set, so the
                // other members can tell which one to use.
                if (ir is MultiReader)
                {
                    multiReader = ir as MultiReader;
                }
                else
                {
                    indexReader = ir;
                }
            }
            // Positions and offsets start disabled; SetPositionOffsets is the only code here that
            // changes the flag.
            postionOffsets = false;
        }

        /// <summary>
        /// インデックスリーダの初期化を行います。
        /// </summary>
        /// <param name="im">インデックスマネージャ</param>
        /// <param name="path">パス</param>
        /// <param name="name">インデックス名</param>
        private void InitFileSystemReader(IAboutIndexManager im, string path, string name)
        {
            indexManager = im;
            try
            {
                // A missing path is not an error; both readers simply stay null.
                if (System.IO.Directory.Exists(path))
                {
                    #region 文書インデックス対象のディレクトリリスト取得
                    // When path has any subdirectory, the readers come from the list that
                    // GetDirectoryListRecursivly fills using name, and path itself is not opened
                    // as an index.
                    List<string> dirs = new List<string>();
                    //内部ディレクトリがあるか確認
                    if (System.IO.Directory.GetDirectories(path).Length > 0)
                    {
                        //ディレクトリリストを再帰的に取得
                        FileSystemIndexManager.GetDirectoryListRecursivly(name, path, ref dirs);
                        // Sized for every listed directory; n counts only the readers that
                        // actually opened, so the array can be trimmed afterwards.
                        Lucene.Net.Index.IndexReader[] indexReaders = new Lucene.Net.Index.IndexReader[dirs.Count];
                        int n = 0;
                        for (int i = 0; i < dirs.Count; i++)
                        {
                            try
                            {
                                // A directory that fails to open is skipped without notice and
                                // does not advance n.
                                IndexSearcher searcher =
                                    new IndexSearcher(dirs[i]);
                                if (searcher != null)
                                {
                                    indexReaders[n] = searcher.GetIndexReader();
                                    n++;
                                }
                            }
                            catch (Exception) { }
                        }
                        // Drops the unused tail; for example, with three directories where the
                        // second fails, n is 2 and the array holds the first and third readers.
                        Array.Resize(ref indexReaders, n);

                        // Built even when n is 0, so multiReader is set even if no sub-index
                        // opened.
                        multiReader = new MultiReader(indexReaders);
                    #endregion
                    }
                    else
                    {
                        // With no subdirectories, path is read as one index.
                        IndexSearcher searcher =
                            new IndexSearcher(path);
                        indexReader = searcher.GetIndexReader();
                    }
                }
            }
            catch (Exception) { }
            // Runs after the catch, so the flag is reset even when opening failed and no reader
            // was set.
            postionOffsets = false;
        }

        /// <summary>
        /// インデックスリーダを作成します。
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="name">インデックス名</param>
        /// <param name="readOnly">読み取り専用かどうか</param>
        /// <param name="termInfosIndexDivisor">ターム インデックスの除数</param>
        /// <returns>作成されたインデックスリーダ</returns>
        private IndexReader CreateIndexReader(string path, string name, bool readOnly, int termInfosIndexDivisor)
        {
            try
            {
                // Returns null unless path exists.
                if (System.IO.Directory.Exists(path))
                {
                    #region 文書インデックス対象のディレクトリリスト取得
                    List<string> dirs = new List<string>();
                    //内部ディレクトリがあるか確認
                    if (System.IO.Directory.GetDirectories(path).Length > 0)
                    {
                        //ディレクトリリストを再帰的に取得
                        FileSystemIndexManager.GetDirectoryListRecursivly(name, path, ref dirs);
                        // Holds only the readers that opened, so one bad sub-index is skipped
                        // instead of failing the whole set.
                        List<IndexReader> ret = new List<IndexReader>();
                        foreach(var dir in dirs)
                        {
                            // Only directories holding segments.gen are tried; the other listed
                            // directories are passed over without an open attempt.
                            if (System.IO.Directory.Exists(dir)
                                && System.IO.File.Exists(System.IO.Path.Combine(dir, "segments.gen")))
                            {
                                try
                                {
                                    // The deletion policy argument is null, so Lucene's default
                                    // applies; readOnly and the divisor come from the caller.
                                    IndexReader reader = IndexReader.Open(FSDirectory.Open(new System.IO.DirectoryInfo(dir)), null, readOnly, termInfosIndexDivisor);
                                    ret.Add(reader);
                                }
                                catch (Exception) { /* NOP */}
                            }
                        }
                        // Unlike the IndexSearcher route, no MultiReader is built when nothing
                        // opened, and control falls through to return null.
                        if (ret.Count > 0)
                            return new MultiReader(ret.ToArray());
                    #endregion
                    }
                    else
                    {
                        try
                        {
                            // A single index is opened without the segments.gen check; a failure
                            // here is swallowed and also ends in null.
                            return IndexReader.Open(FSDirectory.Open(new System.IO.DirectoryInfo(path)), null, readOnly, termInfosIndexDivisor);
                        }
                        catch (Exception) { /* NOP */ }
                    }
                }
            }
            catch (Exception) { }
            return null;
        }
        
        /// <summary>
        /// 文書検索用の位置情報を有効にするかを指定します。
        /// </summary>
        /// <param name="b">文書検索用の位置情報を有効にするかどうか</param>
        private void SetPositionOffsets(bool b)
        {
            // GetDocument reads this flag and copies it onto each document it returns.
            postionOffsets = b;
        }
        #endregion

        #region IAboutReader メンバ
        /// <summary>
        /// 指定した文書番号の付いた文書を返します。
        /// </summary>
        /// <param name="index">文書番号</param>
        /// <returns>指定した文書番号の付いた文書</returns>
        public virtual IAboutDocument GetDocument(int index)
        {
            LogWriter.Write(LogLevel.Debug, "GetDocument Start",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            Document doc = null;
            // With no reader, doc stays null, and a FileSystemDocument wrapping null is still
            // returned.
            if (indexReader != null || multiReader != null)
            {
                // index is a Lucene document number from 0 to MaxDoc - 1. With a MultiReader it
                // counts across the sub-indexes in order; with sizes 10 and 5, number 12 is the
                // third document of the second index.
                doc = (indexReader != null) ? indexReader.Document(index) : multiReader.Document(index);
            }
            FileSystemDocument fdoc = (indexManager.CreateDocument() as FileSystemDocument);
            fdoc.AttachDocument(doc);
            // Copies the reader's current positions-and-offsets flag to the returned document.
            fdoc.SetPositionsOffsets(postionOffsets);
            LogWriter.Write(LogLevel.Debug, "GetDocument End",
                string.Format("{0}.{1}",
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name));
            return fdoc;
        }

        /// <summary>
        /// 指定した文書番号の文書を削除します。
        /// </summary>
        /// <param name="index">文書番号</param>
        public virtual void DeleteDocument(int index)
        {
            LogWriter.Write(LogLevel.Debug, "DeleteDocument Start",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            // Marks the document deleted through whichever reader is set; with no reader the call
            // does nothing.
            if (indexReader != null || multiReader != null)
            {
                if(indexReader != null)
                {
                    indexReader.DeleteDocument(index);
                }
                else{
                    multiReader.DeleteDocument(index);
                }
            }
            LogWriter.Write(LogLevel.Debug, "DeleteDocument End",
                string.Format("{0}.{1}",
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// リーダーを閉じます。
        /// </summary>
        public void CloseReader()
        {
            // Same as Dispose, so the reader must not be used afterwards.
            Dispose();
        }

        /// <summary>
        /// 文書を削除します。
        /// 削除された文書はフラグが立つのみで、データストアからはすぐに削除されません。
        /// データストアの再編成が行われるまでは、該当する文書がディスク領域を使用します。
        /// データストアの再編成を行う場合は、Optimize を使用します。
        /// </summary>
        /// <param name="field">フィールド名</param>
        /// <param name="text">削除するトークン</param>
        public void DeleteDocuments(string field, string text)
        {
            LogWriter.Write(LogLevel.Debug, "DeleteDocuments Start",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            // The Term matches only documents whose field holds exactly this text as a single
            // token, because the text is not analyzed.
            Term t = new Term(field, text);
            if (indexReader != null || multiReader != null)
            {
                if (indexReader != null)
                {
                    indexReader.DeleteDocuments(t);
                }
                else
                {
                    multiReader.DeleteDocuments(t);
                }
            }
            LogWriter.Write(LogLevel.Debug, "DeleteDocuments End",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }


        /// <summary>
        /// リソースを開放します。
        /// </summary>
        public void Dispose()
        {
            LogWriter.Write(LogLevel.Debug, "Dispose Start",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            // Closes only the reader that was set; when both are null there is nothing to release.
            if (indexReader != null || multiReader != null)
            {
                if (indexReader != null)
                {
                    indexReader.Close();
                }
                else
                {
                    multiReader.Close();
                }
            }
            LogWriter.Write(LogLevel.Debug, "Dispose End",
                string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// インデックス中の文書の数を返します。
        /// </summary>
        public virtual int MaxDoc
        {
            get
            {
                // With no reader, the index reads as holding 0 documents.
                if (indexReader == null && multiReader == null)
                {
                    return 0;
                }
                else
                {
                    // Lucene's MaxDoc is one past the largest document number and still counts
                    // deleted documents, so it bounds GetDocument rather than giving a live count.
                    return ((indexReader != null) ? indexReader.MaxDoc() : multiReader.MaxDoc());
                }
            }
        }

        /// <summary>
        /// 指定されたフィールドのタームの一覧を取得します。
        /// </summary>
        /// <param name="name">フィールド名</param>
        /// <returns>タームの一覧</returns>
        public virtual List<string> GetTerm(string name)
        {
            // Returns null, not an empty list, when no reader is open.
            if (indexReader == null && multiReader == null)
            {
                return null;
            }

            List<string> ret = new List<string>();
            // Terms positions the enumeration at the first term of this field or later; terms sort
            // by field and then by text, so this field's terms come next in order.
            TermEnum te = (indexReader != null) ? indexReader.Terms(new Term(name)) : multiReader.Terms(new Term(name));
            Term tm = te.Term();
            // Stops at the end of the enumeration or at the first term of another field. For
            // example, with title terms apple and pear followed by url:x, the result is apple and
            // pear; a field with no terms gives an empty list.
            while (tm != null && tm.Field().Equals(name))
            {
                ret.Add(tm.Text());
                te.Next();
                tm = te.Term();
            }
            return ret;
        }
        #endregion
    }

}
