/*
 * Manages a Lucene index kept in a folder on disk. Load or a constructor fixes the index path,
 * default field and row limit, and each writer, searcher and reader built here gets that path (or
 * a subfolder of it) plus this manager. Writers also get a fresh analyzer and the position/offset
 * flag, both taken from optional extended settings that Load reads. Index utility modules are
 * built from a config file once a config manager is known, and a license set through LoadLicense
 * is handed to writers. Other helpers copy the index into another manager's directory or mirror
 * its files into a plain folder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lucene.Net.Analysis;
using Lucene.Net.Store;
using Lucene.Net.Index;
using Lucene.Net.Search;
using System.IO;
using AboutUtil;
using AboutAnalyzer;
using System.Reflection;
using AboutPlugin;

namespace AboutIndexManager
{
	public class FileSystemIndexManager : IAboutIndexManager, IFileSystemIndexManager, IAboutIndexManager2, IAboutIndexManager3, IAboutIndexManager4, AboutPlugin.IAboutIndexLicense
	{
		/// <summary>
		/// Full path of the index folder; Directory throws while this is null or empty.
		/// </summary>
		protected string databasePath;
		protected string defaultField;
		/// <summary>
		/// Default result limit for searchers. Load turns 0 into 1000, and the three-argument
		/// constructor turns 0 into 5000.
		/// </summary>
		protected int rowCount;
		/// <summary>
		/// Copied into every writer and document created afterwards, so changing it does not touch
		/// objects that already exist.
		/// </summary>
		protected bool postionOffsets;
		/// <summary>
		/// Stays null unless Load finds the extended settings file. AutoClose, CreateAnalyzer and
		/// NumDocs treat null as "use defaults".
		/// </summary>
		protected FileSystemIndexManagerSettings fileSystemManagerSettings;
		protected IAboutConfigManager configManafer;
		protected List<IAboutIndexUtil> indexUtilities;
		/// <summary>
		/// Set at most once by LoadLicense; when non-null, CreateFileSystemWriter builds writers
		/// with it.
		/// </summary>
		protected IndexLicenseInfo m_indexLicense;

		public bool AutoClose
		{
			// False when no extended settings were loaded.
			get { return fileSystemManagerSettings != null && fileSystemManagerSettings.CloseReader; }
		}

		public FileSystemIndexManager()
		{
		}

		public virtual IAboutWriter CreateNamedWriter(string name, bool create)
		{
			return CreateNamedWriter(name,create,null,null);
		}

		public virtual IAboutWriter CreateNamedWriter(string name, bool create,string subFolder,string backupRoot)
		{
			// Named writers target a dot-prefixed folder under databasePath: name "tmp" gives
			// ".tmp", and with subFolder "a" it gives "a\.tmp".
			string path = string.IsNullOrEmpty(subFolder) ? string.Format(".{0}", name) : string.Format("{0}\\.{1}", subFolder, name);

			return CreateWriter(create,path , backupRoot);
		}

		public virtual IAboutSearcher CreateNamedSearcher(string name)
		{
			return new FileSystemSearcher((IAboutIndexManager)this, databasePath, defaultField, rowCount, name);
		}

		public virtual IAboutSearcher CreateNamedSearcher(string name, int rows)
		{
			return new FileSystemSearcher((IAboutIndexManager)this, databasePath, defaultField, rows, name);
		}

		/// <summary>
		/// Appends every subfolder below dir, depth first, each parent before its children; dir
		/// itself is not added, and the list is appended to rather than cleared.
		/// </summary>
		public static void GetDirectoryListRecursivly(string dir, ref List<string> dirlist)
		{
			GetDirectoryListRecursivly(null, dir, ref dirlist);
		}

		/// <summary>
		/// The name argument is only passed down the recursion.
		/// </summary>
		public static void GetDirectoryListRecursivly(string name, string dir, ref List<string> dirlist)
		{
			// Directory.GetDirectories throws if dir does not exist, which ends the whole walk.
			foreach (var item in System.IO.Directory.GetDirectories(dir))
			{
				dirlist.Add(item);
				GetDirectoryListRecursivly(name, item, ref dirlist);
			}
		}

		public FileSystemIndexManagerSettings Settings
		{
			get { return fileSystemManagerSettings; }
		}

		public IAboutConfigManager ConfigManager
		{
			get { return configManafer; }
		}

		/// <summary>
		/// Copies the files of this index's Lucene directory into the destination manager's
		/// directory, then closes the destination. The false argument keeps the source directory
		/// open. Any manager that is not a FileSystemIndexManager is rejected with an exception.
		/// </summary>
		public virtual void Copy(IAboutIndexManager im)
		{
			FileSystemIndexManager destinationIm = im as FileSystemIndexManager;
			if (im == null || !(im is FileSystemIndexManager))
			{
				throw new System.Exception("指定した書庫にはインデックスをコピーすることはできません。");
			}
			Lucene.Net.Store.Directory destinationDirectory = destinationIm.Directory;
			Lucene.Net.Store.Directory.Copy(Directory, destinationDirectory, false);
			destinationDirectory.Close();
		}

		/// <summary>
		/// Unlike Copy, this first empties the destination: a create-mode writer deletes all
		/// documents and is closed, and a lock is cleared for each "segments*" path found in the
		/// destination folder. Only then are the source files copied over.
		/// </summary>
		public virtual void CopyAndDelete(IAboutIndexManager im)
		{
			FileSystemIndexManager destinationIm = im as FileSystemIndexManager;
			if (im == null || !(im is FileSystemIndexManager))
			{
				throw new System.Exception("指定した書庫にはインデックスをコピーすることはできません。");
			}
			Lucene.Net.Store.Directory destinationDirectory = destinationIm.Directory;
			IAboutWriter iw = destinationIm.CreateWriter(true);
			iw.DeleteAll();
			iw.Close();
			string[] l = System.IO.Directory.GetFiles(destinationIm.databasePath, "segments*");
			for (int i = 0; i < l.Length; i++)
				destinationDirectory.ClearLock(l[i]);
			Lucene.Net.Store.Directory.Copy(Directory, destinationDirectory, false);
			destinationDirectory.Close();
		}

		/// <summary>
		/// root is relative to databasePath; a null or empty root duplicates the whole index folder
		/// into target.
		/// </summary>
		public virtual void Duplicate(string root, string target,bool update)
		{
			LogWriter.Write(LogLevel.FULL_LOG, "Duplicate Start", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			string folder = string.IsNullOrEmpty(root) ? databasePath : System.IO.Path.Combine(databasePath, root);
			CopyIndexFile(folder, target,update);
			LogWriter.Write(LogLevel.FULL_LOG, "Duplicate End", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Mirrors folder into target recursively, and target is created even when folder is
		/// missing. With update set, a file whose copy already has the same length and last write
		/// time is skipped; otherwise it is overwritten. An exception is logged and not rethrown,
		/// and it ends only the current folder's call, so sibling subfolders handled by their
		/// parent still copy.
		/// </summary>
		protected void CopyIndexFile(string folder, string target, bool update)
		{
			try
			{
				var dir = new DirectoryInfo(target);
				if (!dir.Exists)
				{
					dir.Create();
				}
				dir = new DirectoryInfo(folder);
				if (!dir.Exists) return;
				foreach (var file in dir.GetFiles())
				{
					var targetfile = new FileInfo(System.IO.Path.Combine(target, file.Name));
					if (update && targetfile.Exists &&
						targetfile.Length == file.Length &&
						targetfile.LastWriteTime == file.LastWriteTime)
					{
						LogWriter.Write(LogLevel.FULL_LOG, targetfile.FullName + " is existed.", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
						continue;
					}
					file.CopyTo(targetfile.FullName, true);
				}
				foreach (var subdir in dir.GetDirectories())
				{
					CopyIndexFile(subdir.FullName, System.IO.Path.Combine(target, subdir.Name), update);
				}
			}
			catch (Exception e)
			{
				LogWriter.WriteException("fai to copy " + target, e, MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
				LogWriter.Write(LogLevel.FULL_LOG, "CopyIndexFile End", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			}
		}

		#region IAboutIndexManager2 メンバ

		/// <summary>
		/// Order matters: configManafer and databasePath must be set before LoadIndexUtilities,
		/// which reads both. Example: path "C:\app" with an empty or "." settings.Path gives
		/// "C:\app\DocumentDatabase". Because Path.Combine is used, an absolute settings.Path
		/// replaces path entirely.
		/// </summary>
		public virtual void Load(string path, IAboutConfigManager manager, IndexManagerSettings settings,string field)
		{
			LogWriter.Write(LogLevel.FULL_LOG, "Load Start", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			defaultField = field;
			rowCount = settings.Rows == 0 ? 1000 : settings.Rows;
			configManafer = manager;
			//パス
			if (string.IsNullOrEmpty(settings.Path) || settings.Path == ".")
			{
				databasePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(path, "DocumentDatabase"));
			}
			else
			{
				databasePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(path, settings.Path));
			}
			//拡張設定
			if (manager.Exists("filesystemindexmanager-settings.txt"))
			{
				fileSystemManagerSettings = (FileSystemIndexManagerSettings)manager.Deserialize(typeof(FileSystemIndexManagerSettings), "filesystemindexmanager-settings.txt");
				// WordFreq turns on positions and offsets for writers and documents created after
				// Load; without the settings file the flag keeps its previous value.
				SetPositionsOffsets(fileSystemManagerSettings.WordFreq);
			}

			//インデックスユーティリティ
			LoadIndexUtilities(databasePath);

			LogWriter.Write(LogLevel.FULL_LOG, "Load End", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
		}

		#endregion
		#region IAboutIndexManager メンバ

		/// <summary>
		/// "CJKAnalyzer" (any case) selects the CJK analyzer. Otherwise a MeCab analyzer is built
		/// with the configured option, or with "" when there are no settings, and SimpleAnalyzer is
		/// used when that constructor throws. Each writer calls this, so writers never share an
		/// analyzer.
		/// </summary>
		public virtual Analyzer CreateAnalyzer()
		{
			LogWriter.Write(LogLevel.FULL_LOG, "CreateAnalyzer Start", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			if (fileSystemManagerSettings != null && fileSystemManagerSettings.Analyzer != null && string.Compare(fileSystemManagerSettings.Analyzer.Type, "CJKAnalyzer", true) == 0)
			{
				return new AboutAnalyzer.CJKAnalyzer();
			}
			LogWriter.Write(LogLevel.FULL_LOG, "CreateAnalyzer End", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			try
			{
				return new MeCabAnalyzer((fileSystemManagerSettings == null || fileSystemManagerSettings.Analyzer == null) ? "" : fileSystemManagerSettings.Analyzer.Option);
			}
			catch (Exception e)
			{
				LogWriter.WriteException("例外が発生したのでSimpleAnalyzerを使用します。", e, MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
				return new AboutAnalyzer.SimpleAnalyzer(null);
			}
		}

		#endregion

		/// <summary>
		/// No extended settings are read here, so fileSystemManagerSettings stays null and
		/// CreateAnalyzer falls back to its defaults.
		/// </summary>
		public FileSystemIndexManager(string path, string field, int rows)
		{
			LogWriter.Write(LogLevel.FULL_LOG, "FileSystemIndexManager Start", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			databasePath = path;
			defaultField = field;
			rowCount = rows == 0 ? 5000 : rows;
			postionOffsets = false;
			LogWriter.Write(LogLevel.FULL_LOG, "FileSystemIndexManager End", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Index utilities load only because a config manager is supplied; a null cm leaves
		/// indexUtilities null.
		/// </summary>
		public FileSystemIndexManager(string path, string field, int rows, IAboutConfigManager cm)
			: this(path, field, rows)
		{
			configManafer = cm;
			LoadIndexUtilities(databasePath);
		}

		/// <summary>
		/// Every get opens the folder again through FSDirectory.GetDirectory; Copy and
		/// CopyAndDelete close the destination instance they obtain.
		/// </summary>
		public virtual Lucene.Net.Store.Directory Directory
		{
			get {
				if (string.IsNullOrEmpty(databasePath))
				{
					throw new System.Exception("インデックスマネージャが初期化されていません。");
				}
				return FSDirectory.GetDirectory(databasePath);
			}
		}

		/// <summary>
		/// Affects only writers and documents created after the call.
		/// </summary>
		public void SetPositionsOffsets(bool b)
		{
			postionOffsets = b;
		}

		public virtual IAboutSearcher CreateSearcher()
		{
			LogWriter.Write(LogLevel.FULL_LOG, "CreateSearcher Start", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			FileSystemSearcher fss = new FileSystemSearcher((IAboutIndexManager)this, databasePath, defaultField, rowCount);
			LogWriter.Write(LogLevel.FULL_LOG, "CreateSearcher End", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			return fss;
		}

		/// <summary>
		/// rows replaces rowCount for this searcher only.
		/// </summary>
		public virtual IAboutSearcher CreateSearcher(int rows)
		{
			LogWriter.Write(LogLevel.FULL_LOG, "CreateSearcher Start", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			FileSystemSearcher fss = new FileSystemSearcher((IAboutIndexManager)this, databasePath, defaultField, rows);
			LogWriter.Write(LogLevel.FULL_LOG, "CreateSearcher End", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			return fss;
		}

		public virtual IAboutWriter CreateWriter(bool create)
		{
			LogWriter.Write(LogLevel.FULL_LOG, "CreateWriter Start", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			// All writers are built through CreateFileSystemWriter, so a subclass can change
			// writer construction, and the license handling with it, in one place.
			FileSystemWriter fsw = CreateFileSystemWriter(this,databasePath,CreateAnalyzer(),create);
			fsw.SetPostionOffsets(postionOffsets);
			LogWriter.Write(LogLevel.FULL_LOG, "CreateWriter End", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			return fsw;
		}

		public virtual IAboutWriter CreateWriter(bool create,string subFolder,string backupRoot)
		{
			LogWriter.Write(LogLevel.FULL_LOG, "CreateWriter Start", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);

			// With a backup root set, every folder directly under databasePath except the top
			// folder of subFolder is moved into backupRoot before the writer opens. The name match
			// ignores case. Only the folder being written stays in place.
			if(!string.IsNullOrEmpty(backupRoot))
			{
				var basefolder = new DirectoryInfo(databasePath);
				// Only the first path segment is protected: subFolder "a\.tmp" keeps folder "a". A
				// null subFolder gives a null topFolder, and string.Compare with null is nonzero
				// for every name, so then every folder is moved.
				string topFolder = subFolder == null ? null : subFolder.Split('\\')[0];
				foreach (var item in basefolder.GetDirectories())
				{
					if(string.Compare(item.Name,topFolder,true) != 0)
					{
						try
						{
							if(!System.IO.Directory.Exists(backupRoot))
							{
								System.IO.Directory.CreateDirectory(backupRoot);
							}
							// MoveTo fails when backupRoot already holds a folder of that name.
							// Such a failure is logged, the folder stays in place, and the loop
							// goes on.
							item.MoveTo(System.IO.Path.Combine(backupRoot,item.Name));
						}
						catch(Exception e)
						{
							LogWriter.WriteException("CreateWriter",e,MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
						}
					}
				}
			}
			// The writer opens the subfolder, which itself lies under databasePath and so is never
			// moved by the loop above.
			FileSystemWriter fsw = CreateFileSystemWriter(this,System.IO.Path.Combine(databasePath, subFolder),CreateAnalyzer(),create);
			fsw.SetPostionOffsets(postionOffsets);
			LogWriter.Write(LogLevel.FULL_LOG, "CreateWriter End", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			return fsw;
		}

		/// <summary>
		/// Chooses the licensed constructor only when LoadLicense has stored a license.
		/// </summary>
		protected virtual FileSystemWriter CreateFileSystemWriter(IAboutIndexManager im, string path, Analyzer a, bool create)
		{
			if (m_indexLicense == null)
			{
				return new FileSystemWriter(im, path, a, create);
			}
			return new FileSystemWriter(im, path, a, create, m_indexLicense);

		}

		public virtual IAboutReader CreateReader()
		{
			LogWriter.Write(LogLevel.FULL_LOG, "CreateReader Start", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			// The reader opens the top index folder, not any named subfolder.
			FileSystemReader fsr = new FileSystemReader((IAboutIndexManager)this,databasePath);
			LogWriter.Write(LogLevel.FULL_LOG, "CreateReader End", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			return fsr;
		}

		public virtual IAboutDocument CreateDocument()
		{
			FileSystemDocument fsd = new FileSystemDocument();
			fsd.SetPositionsOffsets(postionOffsets);
			return fsd;
		}

		public virtual IAboutField CreateField(string n, string v, DocumentField.FieldStore s, DocumentField.FieldIndex i)
		{
			return new FileSystemField(n,v,s,i);
		}

		public virtual IAboutField CreateField(string n, string v, DocumentField.FieldStore s, DocumentField.FieldIndex i, bool o)
		{
			return new FileSystemField(n, v, s, i, o);
		}

		public IAboutField CreateField(string n, byte[] v, DocumentField.FieldStore s)
		{
			// Binary field with no file name, the current time and size v.Length. A null v throws
			// NullReferenceException before the field is built.
			return new FileSystemFieldBinary(n, v, null, DateTime.Now, v.Length, s);
		}

		public IAboutField CreateFileField(string n, byte[] v, string filename, DateTime t, int size, DocumentField.FieldStore s)
		{
			return new FileSystemFieldBinary(n, v, filename, t, size, s);
		}

		public virtual IAboutField CreateFileField(string n, string path, string filename, DocumentField.FieldStore s)
		{
			return new FileSystemFieldBinary(n, path, filename, s);
		}

		/// <summary>
		/// Opens a short-lived reader and returns MaxDoc, which in Lucene also counts deleted
		/// documents that have not been merged away. A nonzero TermInfosIndexDivisor selects the
		/// reader constructor with extra arguments.
		/// </summary>
		public virtual int NumDocs
		{
			get
			{
				FileSystemReader fsr = null;
				if (Settings == null || Settings.TermInfosIndexDivisor == 0)
				{
					fsr = new FileSystemReader(this, databasePath);
				}
				else
				{
					fsr = new FileSystemReader(this, databasePath, true, -1);
				}
				
				int r = fsr.MaxDoc;
				fsr.Dispose();
				return r;
			}
		}


		private static readonly byte[] POS = Encoding.UTF8.GetBytes("名詞");
		private static bool IsNoun(byte[] payload)
		{
			int i = 0;
			foreach (var item in POS)
			{
				if (payload[i++] != item) return false;
			}
			return true;
		}

		public class TermData
		{
			String term;
			int freq;
			string pos;

			public TermData(String term, int freq, string pos)
			{
				this.term = term;
				this.freq = freq;
				this.pos = pos;
			}

		}

		/// <summary>
		/// The default result limit fixed by Load or a constructor.
		/// </summary>
		public virtual int Rows
		{
			get { return rowCount; }
		}

		/// <summary>
		/// The field names, covering every field option, are fetched before the finally block
		/// closes the searcher.
		/// </summary>
		public virtual System.Collections.Generic.ICollection<string> GetFieldNames()
		{
			LogWriter.Write(LogLevel.FULL_LOG, "GetFieldNames Start", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			Lucene.Net.Search.IndexSearcher searcher = new Lucene.Net.Search.IndexSearcher(databasePath);
			try
			{
				Lucene.Net.Index.IndexReader ir = searcher.GetIndexReader();
				LogWriter.Write(LogLevel.FULL_LOG, "GetFieldNames End", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
				return ir.GetFieldNames(Lucene.Net.Index.IndexReader.FieldOption.ALL);
			}
			finally
			{
				searcher.Close();
			}
		}

		/// <summary>
		/// Throws NotImplementedException when no config manager is set. Otherwise it holds the
		/// list that LoadIndexUtilities built, which may be empty.
		/// </summary>
		public List<IAboutIndexUtil> IndexUtilities
		{
			get
			{
				if (configManafer == null) throw new NotImplementedException();
				return indexUtilities;
			}
			private set { indexUtilities = value; }
		}

		/// <summary>
		/// Returns the first loaded utility whose Type equals type, or null when none matches or
		/// none were loaded.
		/// </summary>
		public IAboutIndexUtil GetIndexUtil(IndexUtilType type)
		{
			if (indexUtilities == null) return null;
			IAboutIndexUtil indexUtil = null;
			for (int i = 0; i < indexUtilities.Count; i++)
			{
				if (type == indexUtilities[i].Type)
				{
					indexUtil = indexUtilities[i];
					break;
				}
			}
			return indexUtil;
		}

		/// <summary>
		/// Replaces the list with an empty one before reading. A missing config file, or one that
		/// fails to deserialize, leaves the list empty. Each module is created, loaded with the
		/// config manager and pointed at databasePath under an empty name. A module that throws,
		/// including one whose instance is not an IAboutIndexUtil and so fails at Load, is logged
		/// and skipped, and the rest keep their file order.
		/// </summary>
		private void LoadIndexUtilities(string databasePath)
		{
			AboutUtil.LogWriter.Write(AboutUtil.LogLevel.FULL_LOG, "インデックスユーティリティの設定を読み込みます。 Start", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			if (configManafer == null)
			{
				return;
			}
			IndexUtilities = new List<IAboutIndexUtil>();
			string fileName = "indexutility-module.txt";
			if (configManafer.Exists(fileName))
			{
				IndexUtilityModuleSettings s = null;
				try
				{
					s = (IndexUtilityModuleSettings)configManafer.Deserialize(typeof(IndexUtilityModuleSettings), fileName);
				}
				catch (Exception e)
				{
					LogWriter.WriteException(string.Format("インデックスユーティリティをロードできません。 => {0}", fileName), e, MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
				}
				if (s == null)
				{
					return;
				}
				for (int i = 0; i < s.IndexUtilityModules.Count; i++)
				{
					try
					{
						var indexUtil = (this.configManafer.CreateModuleInstance(s.IndexUtilityModules[i]) as IAboutIndexUtil);
						indexUtil.Load(configManafer);
						indexUtil.SetDatabase(string.Empty, databasePath);
						IndexUtilities.Add(indexUtil);
					}
					catch (Exception e)
					{
						LogWriter.WriteException(string.Format("インデックスユーティリティをロードできません。 => {0}", s.IndexUtilityModules[i].Type), e, MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
					}
				}
			}
			AboutUtil.LogWriter.Write(AboutUtil.LogLevel.FULL_LOG, "インデックスユーティリティの設定を読み込みます。 End", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// The first non-null license wins. Later calls, and calls with null, change nothing.
		/// </summary>
		public void LoadLicense(IndexLicenseInfo license)
		{
			if (license == null || m_indexLicense != null)
			{
				return;
			}
			AboutUtil.LogWriter.Write(AboutUtil.LogLevel.FULL_LOG, "ライセンス制御の初期化を開始しました。", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
			m_indexLicense = license;
			AboutUtil.LogWriter.Write(AboutUtil.LogLevel.FULL_LOG, "ライセンス制御の初期化を終了しました。", MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Returns the result of Clone on the stored license, not the stored object, and gives null
		/// if Clone returns some other type.
		/// </summary>
		public IndexLicenseInfo IndexLicense
		{
			get
			{
				return m_indexLicense.Clone() as IndexLicenseInfo;
			}
		}

	}
















}
