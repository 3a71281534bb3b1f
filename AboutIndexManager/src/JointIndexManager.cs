/*
 * Combines one log index with several joint indexes looked up by table name. Load reads
 * jointindexmanager-settings.txt through the config manager and builds one manager for the log
 * index and one for each joint index. Any empty default field is filled with the field Load was
 * given. Searchers are JointSearcher instances holding all the managers, while writers, documents,
 * fields, counts and readers go straight to the log manager. Load must run first: until it sets
 * the log manager, every other member throws.
 */
using System;
using System.Collections.Generic;
using AboutPlugin;
using AboutQuery;
using AboutUtil;

namespace AboutIndexManager
{
	public class JointIndexManager:IAboutIndexManager
	{
		protected IAboutIndexManager m_logIndexManager;			//ログテーブルのIndexManager
		protected Dictionary<string,IAboutIndexManager> m_jointIndexManagers;	//ログの置き換えテーブルのインデックスマネージャ
		protected JointIndexManagerSettings m_settings;				//設定
		protected IAboutConfigManager m_configManager;			//モジュールのロード用
		protected string m_path;								//ベースとなる設定ファイルの置かれているパス

		public virtual void Load(string path, IAboutConfigManager manager, IndexManagerSettings settings, string field)
		{
			LogWriter.Write(LogLevel.INFO, "Load Start", String.Format("{0}.{1}",System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,System.Reflection.MethodInfo.GetCurrentMethod().Name));
			//JointIndexManager独自の設定ファイルをロード

			this.m_configManager = manager;
			this.m_path = path;

			// Throws before any manager is built when the settings file is absent, though the
			// config manager and path are already stored.
			if(!manager.Exists("jointindexmanager-settings.txt"))
			{
				throw new Exception(path + "にJointIndexManager-Settings.txtが存在しません。");
			}

			this.m_settings = (JointIndexManagerSettings)manager.Deserialize(typeof(JointIndexManagerSettings), "jointindexmanager-settings.txt");

			// A default field set in the settings file takes priority; only an empty one is
			// replaced by field.
			if(string.IsNullOrEmpty(this.m_settings.LogIndex.DefaultField))
			{
				this.m_settings.LogIndex.DefaultField = field;
			}

			//ログテーブル用のIndexManagerロード
			m_logIndexManager = PrepareIndexManager(this.m_settings.LogIndex);

			//テーブル用のIndexManagerロード
			this.m_jointIndexManagers = new Dictionary<string, IAboutIndexManager>();

			// Each joint manager is keyed by its TableName; Dictionary.Add throws on a duplicate
			// table name, leaving Load incomplete.
			foreach(JointIndexSetting settingsItem in this.m_settings.JointIndexes)
			{
				if(string.IsNullOrEmpty(settingsItem.DefaultField))
				{
					settingsItem.DefaultField = field;
				}
				m_jointIndexManagers.Add(settingsItem.TableName,PrepareIndexManager(settingsItem));
			}
			LogWriter.Write(LogLevel.INFO, "Load End", String.Format("{0}.{1}",System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,System.Reflection.MethodInfo.GetCurrentMethod().Name));
		}

		/// <summary>
		/// Accepts both the log setting and joint settings, since JointIndexSetting derives from
		/// LogIndexSetting. Without a Module name, a FileSystemIndexManager is built directly on
		/// the settings path. With a Module name, the config manager creates the module and this
		/// method runs its Load with the same base path and config manager.
		/// </summary>
		private IAboutIndexManager PrepareIndexManager(LogIndexSetting item)
		{
			if(item.IndexSettings==null)
			{
				throw new Exception("IndexSettingsが存在しません。");
			}
			IAboutIndexManager indexManager;
			if(item.IndexSettings.Module==null)
			{
				//絶対パスでない場合には、フォルダ指定と判断し、相対パス分補足
				if(!System.String.IsNullOrEmpty(item.IndexSettings.Path))
				{
					// A relative path is joined to the base path with a backslash and written back
					// into the settings object, so later readers of these settings see the
					// resolved path.
					if(!System.IO.Path.IsPathRooted(item.IndexSettings.Path))
					{
						item.IndexSettings.Path = this.m_path + "\\" + item.IndexSettings.Path;
					}
				}
				indexManager = (IAboutIndexManager)(new AboutIndexManager.FileSystemIndexManager(item.IndexSettings.Path,item.DefaultField,item.IndexSettings.Rows));
				if(indexManager==null)
				{
					throw new Exception("インデックスマネージャをロードできません。");
				}

			}
			else
			{
				// The as cast yields null when the created object is null or does not implement
				// IAboutIndexManager, and the check below then throws.
				indexManager = m_configManager.CreateModuleInstance(item.IndexSettings.Module) as IAboutIndexManager;
				if(indexManager==null)
				{
					throw new Exception("インデックスマネージャをロードできません。");
				}
				//ロードを実行
				indexManager.Load(this.m_path,this.m_configManager,item.IndexSettings,item.DefaultField);
			}

			return indexManager;
		}

		public virtual IAboutSearcher CreateSearcher()
		{
			if(m_logIndexManager==null)
			{
				throw new Exception("インデックスマネージャーが登録されていません。");
			}
			// The searcher's row limit comes from the log manager's Rows.
			return (IAboutSearcher)(new JointSearcher(m_logIndexManager,m_jointIndexManagers,m_configManager,m_settings,this.m_path,Rows));
		}

		public virtual IAboutSearcher CreateSearcher(int rows)
		{
			if(m_logIndexManager==null)
			{
				throw new Exception("インデックスマネージャーが登録されていません。");
			}
			// Same as the overload above, but with the caller's row limit.
			return (IAboutSearcher)(new JointSearcher(m_logIndexManager,m_jointIndexManagers,m_configManager,m_settings,this.m_path,rows));
		}

		//ライター作成
		public virtual IAboutWriter CreateWriter(bool create)
		{
			if(m_logIndexManager==null)
			{
				throw new Exception("インデックスマネージャーが登録されていません。");
			}
			return (IAboutWriter)m_logIndexManager.CreateWriter(create);
		}

		//ドキュメントのインスタンスを作成
		public virtual IAboutDocument CreateDocument()
		{
			if(m_logIndexManager==null)
			{
				throw new Exception("インデックスマネージャーが登録されていません。");
			}
			return (IAboutDocument)m_logIndexManager.CreateDocument();
		}

		//フィールドを作成
		public virtual IAboutField CreateField(string n,string v,DocumentField.FieldStore s,DocumentField.FieldIndex i)
		{
			if(m_logIndexManager==null)
			{
				throw new Exception("インデックスマネージャーが登録されていません。");
			}
			return m_logIndexManager.CreateField(n,v,s,i);
		}

		public virtual IAboutField CreateField(string n,string v,DocumentField.FieldStore s,DocumentField.FieldIndex i,bool o)
		{
			if(m_logIndexManager==null)
			{
				throw new Exception("インデックスマネージャーが登録されていません。");
			}
			return m_logIndexManager.CreateField(n,v,s,i,o);
		}

		//バイナリフィールドを作成
		public virtual IAboutField CreateField(string n,byte[] v, DocumentField.FieldStore s)
		{
			if(m_logIndexManager==null)
			{
				throw new Exception("インデックスマネージャーが登録されていません。");
			}
			return m_logIndexManager.CreateField(n,v,s);
		}

		//ファイルフィールドを作成
		public virtual IAboutField CreateFileField(string n,string path, string filename,DocumentField.FieldStore s)
		{
			if(m_logIndexManager==null)
			{
				throw new Exception("インデックスマネージャーが登録されていません。");
			}
			return m_logIndexManager.CreateFileField(n,path,filename,s);
		}

		//バイナリファイルフィールドを作成
		public virtual IAboutField CreateFileField(string n,byte[] v,string filename,DateTime t,int size,DocumentField.FieldStore s)
		{
			if(m_logIndexManager==null)
			{
				throw new Exception("インデックスマネージャーが登録されていません。");
			}
			return m_logIndexManager.CreateFileField(n,v,filename,t,size,s);
		}

		//全データ数
		public virtual int NumDocs
		{
			// Counts only documents in the log index; documents in the joint indexes are not
			// included.
			get
			{
				if(m_logIndexManager==null)
				{
					throw new Exception("インデックスマネージャーが登録されていません。");
				}
				return m_logIndexManager.NumDocs;
			}
		}

		//こちらは１回の問い合わせで返せる文書の最大数
		public virtual int Rows
		{
			// Comes from the log manager alone; the joint managers' own row limits are not
			// consulted.
			get
			{
				if(m_logIndexManager==null)
				{
					throw new Exception("インデックスマネージャーが登録されていません。");
				}
				return m_logIndexManager.Rows;
			}
		}

		public virtual ICollection<string> GetFieldNames()
		{
			if(m_logIndexManager==null)
			{
				throw new Exception("インデックスマネージャーが登録されていません。");
			}
			// Field names come from the log index only, not from the joint indexes.
			return m_logIndexManager.GetFieldNames();
		}

		public virtual IAboutReader CreateReader()
		{
			if(m_logIndexManager==null)
			{
				throw new Exception("インデックスマネージャーが登録されていません。");
			}
			return m_logIndexManager.CreateReader();
		}

		//サブフォルダ、バックアップルート指定版
		public virtual IAboutWriter CreateWriter(bool create, string subFolder, string backupRoot)
		{
			if(m_logIndexManager==null)
			{
				throw new Exception("インデックスマネージャーが登録されていません。");
			}
			// Passes the subfolder and backup root to the log manager unchanged.
			return m_logIndexManager.CreateWriter(create, subFolder, backupRoot);
		}
	}
}
