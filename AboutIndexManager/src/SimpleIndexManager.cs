/*
 * Holds the settings loaded for one index and translates field names between the document side
 * (DocumentField.Name) and the source or database side (DocumentField.Source), falling back to the
 * allow flags in FieldSettings for names that are not listed. It is also a factory, and the
 * searchers, writers, readers, documents and fields it builds hold a reference to it. Load must
 * run first: before it, the settings are null and every name mapping returns its input unchanged.
 * The searcher built here throws on each query, and the writer's methods are empty.
 */
using System;
using System.Collections.Generic;
using AboutPlugin;

namespace AboutIndexManager
{
    public class SimpleIndexManager : IAboutIndexManager
    {

        private const int DEFAULT_ROWS_COUNT = 5000;

        protected IAboutConfigManager m_configManager;
        protected string m_path;
        protected IndexManagerSettings m_inexManagerSettings;


        #region IAboutEnviroimentItem メンバ

        public IAboutConfigManager ConfigManager { get; set; }
        public string DefaultField { get; set; }
        public IndexManagerSettings IndexManagerSettings
        {
            get { return m_inexManagerSettings; }
        }

        /// <summary>
        /// settings must not be null, because settings.Rows is read without a check; a Rows value
        /// of 0 becomes 1000, while any other value such as 300 is kept as is.
        /// </summary>
        public virtual void Load(string path, IAboutConfigManager manager, IndexManagerSettings settings, string field)
        {
            ConfigManager = manager;
            DefaultField = field;

            m_path = path;
            m_inexManagerSettings = settings;
            Rows = settings.Rows == 0 ? 1000 : settings.Rows;
        }

        #endregion

        /// <summary>
        /// ソースフィールド名からドキュメントフィールド名を返す
        /// </summary>
        public string GetDocumentFieldName(string name)
        {
            // With no settings, no field list, an empty list or an empty name, the name passes
            // through unchanged, so "title" stays "title" before Load.
            if (m_inexManagerSettings == null ||
                m_inexManagerSettings.FieldSettings == null ||
                m_inexManagerSettings.FieldSettings.Fields == null ||
                m_inexManagerSettings.FieldSettings.Fields.Count == 0 ||
                string.IsNullOrEmpty(name))
            {
                return name;
            }
            // Looks up by Source and returns that entry's Name, with the first match winning; an
            // entry {Name="title", Source="TITLE_COL"} maps "TITLE_COL" to "title".
            var t = m_inexManagerSettings.FieldSettings.Fields.Find(f => f.Source == name);
            if (t != null)
            {
                return t.Name;
            }
            // An unlisted source name maps to null, meaning it has no mapping, unless
            // AllowQueryUndefinedSourceField lets it through unchanged.
            if (!m_inexManagerSettings.FieldSettings.AllowQueryUndefinedSourceField)
            {
                return null;
            }
            return name;
        }

        /// <summary>
        /// アプリケーションフィールドの作成を許可する
        /// </summary>
        public bool AllowCreateUndefinedDocumentField
        {
            get
            {
                // Returns false whenever the settings or FieldSettings are missing, so undefined
                // fields are refused before Load.
                if (m_inexManagerSettings != null &&
                    m_inexManagerSettings.FieldSettings != null &&
                    m_inexManagerSettings.FieldSettings.AllowCreateUndefinedDocumentField)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// フィールドのソース定義を返す
        /// </summary>
        public DocumentField GetSourceField(string name)
        {
            if (m_inexManagerSettings == null ||
                m_inexManagerSettings.FieldSettings == null ||
                m_inexManagerSettings.FieldSettings.Fields == null ||
                m_inexManagerSettings.FieldSettings.Fields.Count == 0 ||
                string.IsNullOrEmpty(name))
            {
                return null;
            }
            // Searches by Name, the same key GetDocumentField uses, so both return the same entry
            // for a given name; the result is null when nothing matches or a guard fails.
            return m_inexManagerSettings.FieldSettings.Fields.Find(f => f.Name == name);
        }

        /// <summary>
        /// 文書フィールドの定義を返す
        /// </summary>
        public DocumentField GetDocumentField(string name)
        {
            if (m_inexManagerSettings == null ||
                m_inexManagerSettings.FieldSettings == null ||
                m_inexManagerSettings.FieldSettings.Fields == null ||
                m_inexManagerSettings.FieldSettings.Fields.Count == 0 ||
                string.IsNullOrEmpty(name))
            {
                return null;
            }
            return m_inexManagerSettings.FieldSettings.Fields.Find(f => f.Name == name);
        }

        /// <summary>
        /// ドキュメントフィールド名からソースフィールド名を返す
        /// </summary>
        public string GetSourceFieldName(string name)
        {
            if (m_inexManagerSettings == null ||
                m_inexManagerSettings.FieldSettings == null ||
                m_inexManagerSettings.FieldSettings.Fields == null ||
                m_inexManagerSettings.FieldSettings.Fields.Count == 0 ||
                string.IsNullOrEmpty(name))
            {
                return name;
            }
            // The reverse of GetDocumentFieldName: it looks up by Name and returns Source, so
            // "title" becomes "TITLE_COL".
            var t = m_inexManagerSettings.FieldSettings.Fields.Find(f => f.Name == name);
            if (t != null)
            {
                return t.Source;
            }
            // Here the fallback depends on AllowCreateUndefinedDocumentField, not on the query
            // flag that GetDocumentFieldName checks.
            if (!m_inexManagerSettings.FieldSettings.AllowCreateUndefinedDocumentField)
            {
                return null;
            }
            return name;
        }

        /// <summary>
        /// アプリケーションフィールド名からデータベースフィールド名に変換
        /// </summary>
        public string GetDatabaseFieldName(string appField, bool write)
        {
            // Unlike the methods above, an empty Fields list does not pass the name through: Find
            // misses and the allow flags decide, so with both flags off each name maps to null.
            if (m_inexManagerSettings == null ||
                m_inexManagerSettings.FieldSettings == null ||
                m_inexManagerSettings.FieldSettings.Fields == null ||
                string.IsNullOrEmpty(appField))
            {
                return appField;
            }
            var t = m_inexManagerSettings.FieldSettings.Fields.Find(f => f.Name == appField);
            if (t != null)
            {
                return t.Source;
            }

            // 定義外のフィールド
            if (write)
            {
                // Writing an unlisted field depends on AllowCreateUndefinedDocumentField, and
                // reading (write false) depends on AllowQueryUndefinedSourceField; with create
                // allowed and query refused, ("memo", true) gives "memo" and ("memo", false) gives
                // null.
                if (!m_inexManagerSettings.FieldSettings.AllowCreateUndefinedDocumentField)
                {
                    return null;
                }
                return appField;
            }
            if (!m_inexManagerSettings.FieldSettings.AllowQueryUndefinedSourceField)
            {
                return null;
            }
            return appField;
        }

        /// <summary>
        /// データベースフィールド名からアプリケーションフィールド名に変換
        /// </summary>
        public string GetApplicationFieldName(string dbField, bool write)
        {
            if (m_inexManagerSettings == null ||
                m_inexManagerSettings.FieldSettings == null ||
                m_inexManagerSettings.FieldSettings.Fields == null ||
                string.IsNullOrEmpty(dbField))
            {
                return dbField;
            }
            // Mirrors GetDatabaseFieldName: it matches Source, returns Name and uses the same
            // write or read choice of flag for unlisted names.
            var t = m_inexManagerSettings.FieldSettings.Fields.Find(f => f.Source == dbField);
            if (t != null)
            {
                return t.Name;
            }

            // 定義外のフィールド
            if (write)
            {
                if (!m_inexManagerSettings.FieldSettings.AllowCreateUndefinedDocumentField)
                {
                    return null;
                }
                return dbField;
            }
            if (!m_inexManagerSettings.FieldSettings.AllowQueryUndefinedSourceField)
            {
                return null;
            }
            return dbField;
        }

        /// <summary>
        /// 検索クラスのインスタンスを生成する。
        /// </summary>
        public virtual IAboutSearcher CreateSearcher()
        {
            return new SimpleSearcher(this);
        }

        /// <summary>
        /// 検索クラスのインスタンスを生成する。
        /// </summary>
        public virtual IAboutSearcher CreateSearcher(int rows)
        {
            // Rows belongs to the manager, not to the searcher, so this value replaces the one
            // Load set and stays in force for every later searcher.
            Rows = rows;
            return new SimpleSearcher(this);
        }

        /// <summary>
        /// 索引クラスのインスタンスを生成する。
        /// </summary>
        public virtual IAboutWriter CreateWriter(bool create)
        {
            // create is passed through and becomes the writer's CreateMode.
            return new SimpleWriter(this, create);
        }

        /// <summary>
        /// 索引クラスのインスタンスを生成する。
        /// </summary>
        public virtual IAboutWriter CreateWriter(bool create, string subFolder, string backupRoot)
        {
            // subFolder and backupRoot are only stored on the writer.
            return new SimpleWriter(this, create, subFolder, backupRoot);
        }

        /// <summary>
        /// 文書フィールドのインスタンスを生成する。
        /// </summary>
        public virtual IAboutDocument CreateDocument()
        {
            return new SimpleDocument(this);
        }

        /// <summary>
        /// 文書フィールドのインスタンスを生成する。
        /// </summary>
        public virtual IAboutField CreateField(string n, string v, DocumentField.FieldStore s, DocumentField.FieldIndex i)
        {
            return new SimpleFiled(this, n, v, s, i, false);
        }

        /// <summary>
        /// 文書フィールドのインスタンスを生成する。
        /// </summary>
        public virtual IAboutField CreateField(string n, string v, DocumentField.FieldStore s, DocumentField.FieldIndex i, bool o)
        {
            return new SimpleFiled(this, n, v, s, i, o);
        }

        /// <summary>
        /// バイナリデータ文書フィールドのインスタンスを生成する。
        /// </summary>
        public virtual IAboutField CreateField(string n, byte[] v, DocumentField.FieldStore s)
        {
            // v must not be null, because its Length is read for the size argument; the file name
            // passed is null and the time is the current local time.
            return new FileSystemFieldBinary(n, v, null, DateTime.Now, v.Length, s);
        }

        /// <summary>
        /// バイナリデータ文書フィールドのインスタンスを生成する。
        /// </summary>
        public virtual IAboutField CreateFileField(string n, string path, string filename, DocumentField.FieldStore s)
        {
            return new FileSystemFieldBinary(n, path, filename, s);
        }

        /// <summary>
        /// バイナリデータ文書フィールドのインスタンスを生成する。
        /// </summary>
        public virtual IAboutField CreateFileField(string n, byte[] v, string filename, DateTime t, int size, DocumentField.FieldStore s)
        {
            return new FileSystemFieldBinary(n, v, filename, t, size, s);
        }

        /// <summary>
        /// 文書数
        /// </summary>
        public virtual int NumDocs
        {
            get
            {
                // Reports 0 whatever has been indexed, and is virtual so a derived manager can
                // supply a real count.
                return 0;
            }
        }

        /// <summary>
        /// 結果件数
        /// </summary>
        public virtual int Rows { get; protected set; }

        /// <summary>
        /// 文書フィールド名の一覧を返す
        /// </summary>
        public virtual ICollection<string> GetFieldNames()
        {
            // Throws on every call, since no list of field names is kept here.
            throw new Exception("サポートされていないメソッドです。");
        }

        /// <summary>
        /// 索引読込クラスのインスタンスを生成する
        /// </summary>
        public virtual IAboutReader CreateReader()
        {
            return new SimpleReader(this);
        }
    }
}
