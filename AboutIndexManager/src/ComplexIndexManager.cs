/*
 * Combines one log index with a set of named master indexes behind a single index manager
 * interface. Load must run first: it reads complexindexmanager-settings.txt through the config
 * manager, loads the log index through a plugin module with the caller's settings, and builds a
 * file-system manager for each master entry. Searchers are ComplexSearcher instances that receive
 * the log manager, the master dictionary, the config manager, the settings and the base path
 * together. Every other member delegates straight to the log manager, and calls made before Load
 * throw because the log manager field is still null.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization ;
using System.Reflection ;
using AboutPlugin ;
using AboutUtil ;
using AboutQuery ;

namespace AboutIndexManager
{
    /// <summary>
    /// Members are virtual and fields are protected, so a subclass can replace single operations
    /// while reading the state that Load sets.
    /// </summary>
    public class ComplexIndexManager : IAboutIndexManager
    {
        /// <summary>
        /// Rootのインデックスマネージャ
        /// </summary>
        protected IAboutIndexManager m_logIndexManager;
        /// <summary>
        /// マスター側のインデックスマネージャ
        /// </summary>
        protected Dictionary<String, IAboutIndexManager> m_masterIndexManagers;
        /// <summary>
        /// コンプレックスインデックスの設定情報
        /// </summary>
        protected ComplexIndexManagerSettings m_complexManagerSettings;
        /// <summary>
        /// Kept from Load so that CreateIndexManager can create module instances later; it is null
        /// until Load runs.
        /// </summary>
        protected IAboutConfigManager m_configManager;
        /// <summary>
        /// The folder passed to Load. Master paths are combined with it, and it is also handed to
        /// the log manager and to every searcher.
        /// </summary>
        protected String m_path;

        public virtual void Load(String path, IAboutConfigManager manager, IndexManagerSettings settings, String field)
        {
            // The source string is built by reflection from the declaring type and method name, so
            // the start and end entries of one Load call carry the same source text.
            LogWriter.Write(LogLevel.Debug, "Load Start", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));

            this.m_configManager = manager;
            this.m_path = path;
            // The check runs before deserializing, so a missing settings file fails with an
            // exception that names the folder that lacks it.
            if (manager.Exists("complexindexmanager-settings.txt") == false)
            {
                throw new Exception(path + "にComplexIndexManager-Settings.txtが存在しません。");
            }
            // ComplexSetting supplies both LogIndex, used for the log manager, and Indexes, used
            // for the masters below.
            this.m_complexManagerSettings = (ComplexIndexManagerSettings)manager.Deserialize(typeof(ComplexIndexManagerSettings), "complexindexmanager-settings.txt");

            // The log index is loaded through a plugin module and gets the caller's path, settings
            // and field. Master indexes are only constructed here and are never passed through
            // Load.
            m_logIndexManager = CreateIndexManager(this.m_complexManagerSettings.ComplexSetting.LogIndex, true);
            m_logIndexManager.Load(this.m_path, this.m_configManager, settings, field);

            // A new dictionary is made on every Load, so loading again replaces earlier masters
            // instead of adding to them.
            this.m_masterIndexManagers = new Dictionary<string, IAboutIndexManager>();
            // Duplicate master names make Dictionary.Add throw, so each name in Indexes must be
            // unique.
            foreach (RelationIndex item in this.m_complexManagerSettings.ComplexSetting.Indexes)
            {
                // Keyed by item.Name. ComplexSearcher receives this dictionary unchanged and
                // reaches masters by these names.
                this.m_masterIndexManagers.Add(item.Name, CreateIndexManager(item, false));
            }

            LogWriter.Write(LogLevel.Debug, "Load End", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// bModule true builds the log manager from a plugin module, and it defaults to
        /// AboutIndexManager.FileSystemIndexManager in AboutIndexManager.dll when no Module is configured.
        /// False builds a FileSystemIndexManager for a master directly.
        /// </summary>
        private IAboutIndexManager CreateIndexManager(RelationIndex item,bool bModule)
        {
            IAboutIndexManager indexManager;
            if (bModule)
            {
                PluginModule module;
                if (item.Module==null)
                {
                    module =new PluginModule();
                    module.Type="AboutIndexManager.FileSystemIndexManager";
                    module.Path="AboutIndexManager.dll";
                }
                else
                {
                  module =item.Module;
                }
                // The as cast gives null when the created instance does not implement
                // IAboutIndexManager, and the check below turns that into an exception.
                indexManager = m_configManager.CreateModuleInstance(module) as AboutPlugin.IAboutIndexManager;
                if (indexManager == null)
                {
                    throw new Exception("インデックスマネージャをロードできません。");
                }
            }
            else
            {
                // An empty DefaultField is written back into the settings object as "text", so
                // later readers see the filled value.
                if (string.IsNullOrEmpty(item.DefaultField))
                {
                    item.DefaultField = "text";
                }

                // A relative Path is taken from the settings folder, as the log index's is.
                indexManager = new FileSystemIndexManager(System.IO.Path.Combine(this.m_path, item.Path), item.DefaultField, item.Rows);
                if (indexManager == null)
                {
                    throw new Exception("インデックスマネージャをロードできません。");
                }
            }
            // A log manager returned here is not yet loaded; Load calls its Load right after this
            // returns.
            return indexManager;
        }
        #region IAboutIndexManager メンバー

        public virtual IAboutSearcher CreateSearcher()
        {
            // Every member below needs Load to have run first; before that the log manager is null
            // and the call throws.
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            // Rows here comes from the log index manager, not from RelationIndex.Rows.
            return new ComplexSearcher(this.m_logIndexManager, this.m_masterIndexManagers, m_configManager, this.m_complexManagerSettings, this.m_path, this.Rows);
        }

        /// <summary>
        /// Unlike the parameterless overload, this one passes the caller's row count to the
        /// searcher instead of the log manager's Rows.
        /// </summary>
        public virtual IAboutSearcher CreateSearcher(int rows)
        {
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            return new ComplexSearcher(this.m_logIndexManager, this.m_masterIndexManagers, m_configManager, this.m_complexManagerSettings, this.m_path, rows);
        }

        public virtual IAboutWriter CreateWriter(bool create)
        {
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            // Writers, documents, fields, counts and readers all go to the log index only; master
            // indexes are read-only through this class.
            return this.m_logIndexManager.CreateWriter(create);
        }

        public virtual IAboutDocument CreateDocument()
        {
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            return this.m_logIndexManager.CreateDocument();
        }

        /// <summary>
        /// This and the following field factories forward their arguments unchanged, so field
        /// names, store and index options follow the log index manager's rules.
        /// </summary>
        public virtual IAboutField CreateField(String n, String v, DocumentField.FieldStore s, DocumentField.FieldIndex i)
        {
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            return this.m_logIndexManager.CreateField(n, v, s, i);
        }

        public virtual IAboutField CreateField(String n, String v, DocumentField.FieldStore s, DocumentField.FieldIndex i, Boolean o)
        {
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            return this.m_logIndexManager.CreateField(n, v, s, i, o);
        }

        public virtual IAboutField CreateField(String n, Byte[] v, DocumentField.FieldStore s)
        {
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            return this.m_logIndexManager.CreateField(n, v, s);
        }

        public virtual IAboutField CreateFileField(String n, String path, String filename, DocumentField.FieldStore s)
        {
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            return this.m_logIndexManager.CreateFileField(n, path, filename, s);
        }

        public virtual IAboutField CreateFileField(String n, Byte[] v, String filename, DateTime t, Int32 size, DocumentField.FieldStore s)
        {
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            return this.m_logIndexManager.CreateFileField(n, v, filename, t, size, s);
        }

        /// <summary>
        /// Counts only documents in the log index; documents in master indexes are not included.
        /// </summary>
        public virtual Int32 NumDocs
        {
            get
            {
                if (this.m_logIndexManager == null)
                {
                    throw new Exception("インデックスマネージャーが登録されていません。");
                }
                return m_logIndexManager.NumDocs;
            }
        }

        /// <summary>
        /// The parameterless CreateSearcher reads this as its default row count, so it reflects the
        /// log index's settings and not any master's.
        /// </summary>
        public virtual Int32 Rows
        {
            get
            {
                if (this.m_logIndexManager == null)
                {
                    throw new Exception("インデックスマネージャーが登録されていません。");
                }
                return m_logIndexManager.Rows;
            }
        }

        public virtual ICollection<String> GetFieldNames()
        {
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            return m_logIndexManager.GetFieldNames();
        }

        public virtual IAboutReader CreateReader()
        {
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            return m_logIndexManager.CreateReader();
        }

        /// <summary>
        /// Like CreateWriter(bool), but also passes subFolder and backupRoot to the log manager
        /// unchanged.
        /// </summary>
        public virtual IAboutWriter CreateWriter(bool create, String subFolder, String backupRoot)
        {
            if (this.m_logIndexManager == null)
            {
                throw new Exception("インデックスマネージャーが登録されていません。");
            }
            return m_logIndexManager.CreateWriter(create, subFolder, backupRoot);
        }

        #endregion
    }
}
