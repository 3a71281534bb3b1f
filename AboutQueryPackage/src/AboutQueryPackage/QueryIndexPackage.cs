/*
 * Builds one node of a library tree whose contents are defined by a search query. Each node's
 * query option combines its parent's query option with its own settings and, for term nodes, a
 * field:value clause. Unless counting is turned off, the node then counts matching documents
 * through the index manager. A node is created either by Load, which reads its settings files and
 * an optional factory module from a directory, or by a constructor that copies the parent's config
 * manager, index manager and document settings. Children come from the factory when one loaded,
 * otherwise from package sources, subdirectories and tab-separated node files. Document creation
 * only runs the "report" command.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;

using AboutPlugin;
using AboutUtil;
using Microsoft.VisualBasic.FileIO;

namespace AboutQueryPackage
{
	/// <summary>
	/// 書庫適用インデックス用のリスト情報。
	/// </summary>
	public class QueryIndexPackage : SimpleApplication, IAboutPluginPackage
	{
		/// <summary>
		/// Set only when the parent is itself a package, so it stays null under a non-package
		/// parent or after the parameterless constructor; Root exposes it.
		/// </summary>
		protected IAboutPluginPackage m_rootPackage;
		protected LibraryDisplayedStatus m_libraryDisplayedStatus;

		protected List<IAboutPlugin> m_applications;
		protected QueryIndexPackageSettings m_settings;
		protected IAboutPlugin m_parent;
		/// <summary>
		/// Term value this node filters on; when non-empty it also takes precedence as the title.
		/// </summary>
		protected string m_value; // XMLのValue検索のためのデータ
		protected QueryPackageSource m_source; // XMLのValue検索のためのデータ
		/// <summary>
		/// Computed in Load and in the settings-based constructor. It stays 0 when NoCounting is
		/// true, when the query option is empty, or for nodes made by the other constructors.
		/// </summary>
		protected int m_documentCount;
		/// <summary>
		/// Set only by LoadPackageStructureModule; while non-null, CreateChildNode hands all child
		/// creation to it.
		/// </summary>
		protected IAboutPluginFactory m_packageFactory;
		
		/// <summary>
		/// フィールド値を持たないオブジェクトを初期化する。
		/// </summary>
		public QueryIndexPackage()
		{

		}

		/// <summary>
		/// 親となるオブジェクトを指定して初期化する。
		/// </summary>
		/// <param name="parent">親となるオブジェクト</param>
		public QueryIndexPackage(IAboutPlugin parent)
		{
			this.m_parent = parent;
			if (this.m_parent is IAboutPluginPackage)
			{
				this.m_rootPackage = this.m_parent as IAboutPluginPackage;
			}
			// The child shares the parent's managers, so its searches and counts run against the
			// same index.
			this.configManager = this.m_parent.ConfigManager;
			this.indexManager = this.m_parent.IndexManager;
			this.docSettings = this.m_parent.DOCSettings;
			// Must follow the assignment of m_parent, because the query option is built from the
			// parent's query option.
			this.CreateQueryOption();
			this.m_commands = SimpleApplication.CreateApplicationCommands(this);
		}

		/// <summary>
		/// 親と書庫適用情報を格納した書庫情報を指定して、初期化する。
		/// </summary>
		/// <param name="parent">親となるオブジェクト</param>
		/// <param name="source">書庫適用情報</param>
		/// <param name="value">XML書込みの検索に利用するためのオプション</param>
		public QueryIndexPackage(IAboutPlugin parent, QueryPackageSource source, string value)
		{
			this.m_parent = parent;
			if (this.m_parent is IAboutPluginPackage)
			{
				this.m_rootPackage = this.m_parent as IAboutPluginPackage;
			}
			this.configManager = parent.ConfigManager;
			this.indexManager = this.m_parent.IndexManager;
			this.docSettings = this.m_parent.DOCSettings;
			// m_value and m_source must be set before CreateQueryOption so the term clause is
			// appended. For example, source Text "category" and a parent query "type:book" give
			// "(type:book) AND (category:…)" with the escaped value. No count is taken here, so
			// DocumentCount stays 0.
			this.m_value = value;
			this.m_source = source;
			this.CreateQueryOption();
			this.m_commands = SimpleApplication.CreateApplicationCommands(this);
		}
		
		/// <summary>
		/// 親、索引プラグイン情報、フラグ<c>true</c>(LoadChildで実行)もしくは<c>false</c>(文書作成で実行)を指定して、初期化する。
		/// </summary>
		/// <param name="parent">親となるオブジェクト</param>
		/// <param name="settings">索引プラグイン情報</param>
		/// <param name="iniChildNodes">自分のすぐ下につながる子の書庫構成オブジェクトは<c>true</c>、それ以外は<c>false</c></param>
		/// <param name="selfCreateQueryOption">自身の索引情報のみで索引オプションを作成する場合は<c>true</c></param>
		public QueryIndexPackage(IAboutPlugin parent, QueryIndexPackageSettings settings, bool iniChildNodes, bool selfCreateQueryOption)
		{
			this.m_settings = settings;
			this.m_parent = parent;
			if (this.m_parent is IAboutPluginPackage)
			{
				this.m_rootPackage = this.m_parent as IAboutPluginPackage;
			}
			this.configManager = this.m_parent.ConfigManager;
			this.indexManager = this.m_parent.IndexManager;
			this.docSettings = this.m_parent.DOCSettings;
			// With selfCreateQueryOption true the query comes only from settings and ignores the
			// parent, so settings must be non-null in that case.
			this.CreateQueryOption(selfCreateQueryOption);
			this.m_commands = SimpleApplication.CreateApplicationCommands(this);
			
			if (m_settings != null)
			{
				this.m_libraryDisplayedStatus = m_settings.DisplayedStatus;
			}

			// An empty list counts as children already created, so Applications never calls
			// CreateChildNode. The CSV factory fills this list directly through Applications.
			if (iniChildNodes == true)
			{
				m_applications = new List<IAboutPlugin>();
			}
			// Runs after the query option is built, since the count searches with it; an empty
			// query counts as 0.
			if (this.NoCounting == false)
			{
				this.m_documentCount = VirtualApplicationPackage.GetDocumentCount(indexManager, this.queryOption);
			}
		}

		/// <summary>
		/// 書庫の整備を実行する。
		/// </summary>
		/// <param name="indexWriter">索引書込みオブジェクト</param>
		/// <param name="source">文書情報</param>
		/// <param name="bw">BackgroundWorkerクラス</param>
		/// <param name="result">書庫を構成する文書の作成結果の情報</param>
		protected override void CreateDocumentItemIndex(
			IAboutWriter indexWriter, 
			DocumentSource source, 
			BackgroundWorker bw, 
			ref ResultInfo result)
		{
			// indexWriter, source and result are not used; when no "report" command exists nothing
			// happens.
			IAboutPluginCommand cmd = this.GetAppCommand("report");
			if (cmd != null)
			{
				cmd.Exec(this, indexManager, bw);
			}
			return;
		}

		/// <summary>
		/// 作成を開始する前に、結果に応じた処理を実行する。
		/// </summary>
		/// <param name="indexWriter">索引書込みオブジェクト</param>
		/// <param name="bw">BackgroundWorkerクラス</param>
		protected override void BeginDocumentCreation(IAboutWriter indexWriter, BackgroundWorker bw)
		{
		}

		/// <summary>
		/// 作成を終了した後に、結果に応じた処理を実行する。
		/// </summary>
		/// <param name="indexWriter">索引書込みオブジェクト</param>
		/// <param name="bw">BackgroundWorkerクラス</param>
		protected override void EndDocumentCreation(IAboutWriter indexWriter, BackgroundWorker bw)
		{
		}

		/// <summary>
		/// 索引ファイルを更新するメソッド。ライセンスがない場合は、処理を停止する。
		/// </summary>
		/// <param name="create">索引書込みオブジェクトの開き方、<c>true</c>は新規作成、<c>false</c>は追記。</param>
		/// <param name="bw">BackgroundWorkerクラス</param>
		/// <param name="subFolder">索引ディレクトリのサブフォルダ。空白や<c>null</c>の時はない。</param>
		/// <param name="backupRoot">削除ファイル情報を格納するディレクトリのパスメソッド。</param>
		protected override void ModifyDocumentIndex(bool create, BackgroundWorker bw, string subFolder, string backupRoot)
		{
			// Without a license, only a warning is logged: nothing is run and nothing is added to
			// results.
			if (!this.HasLicense)
			{
				LogWriter.Write(LogLevel.WARNING, "ModifyDocumentIndex Expired",
					String.Format("{0}.{1}",
						MethodBase.GetCurrentMethod().DeclaringType.FullName,
						MethodBase.GetCurrentMethod().Name

					)
				);
				return;
			}
			LogWriter.Write(LogLevel.DEBUG, "ModifyDocumentIndex Start",
				String.Format("{0}.{1}",
					MethodBase.GetCurrentMethod().DeclaringType.FullName,
					MethodBase.GetCurrentMethod().Name
				)
			);
			// The writer stays null; the begin, create and end steps in this class do not touch
			// it.
			IAboutWriter indexWriter = null;
			Exception error = null;

			try
			{
				this.BeginDocumentCreation(indexWriter, bw);
			}
			catch (Exception e)
			{
				LogWriter.WriteException("ModifyDocumentIndex", e,
					String.Format("{0}.{1}",
						MethodBase.GetCurrentMethod().DeclaringType.FullName,
						MethodBase.GetCurrentMethod().Name
					)
				);
				// A failure here is held so that document creation is skipped, EndDocumentCreation
				// still runs, and the exception is rethrown at the end.
				error = e;
			}

			LogWriter.WriteMesuring("ModifyDocumentIndex Loop Start", 
				String.Format("{0}.{1}",
					MethodBase.GetCurrentMethod().DeclaringType.FullName,
					MethodBase.GetCurrentMethod().Name
				)
			);
			
			if (error == null)
			{
				ResultInfo result = new ResultInfo();
				result.start = DateTime.Now;
				result.e = null;
				result.fileCount = 0;
				result.skipCount = 0;
				result.fileSize = 0;
				try
				{
					// Exceptions from document creation are stored in result.e rather than
					// rethrown, so callers see them only through results.
					this.CreateDocumentItemIndex(indexWriter, null, bw, ref result);
					
				}
				catch (Exception e)
				{
					LogWriter.WriteException("ModifyDocumentIndex", e,
						String.Format("{0}.{1}",
							MethodBase.GetCurrentMethod().DeclaringType.FullName,
							MethodBase.GetCurrentMethod().Name
						)
					);
					result.e = e;
				}
				finally
				{
					// The finally block records the result with its end time even when creation
					// failed.
					this.WriteMessage(bw, (int)Status.Working, "");
					result.end = DateTime.Now;
					results.Add(result);
				}
			}

			LogWriter.WriteMesuring("ModifyDocumentIndex Loop End",
				String.Format("{0}.{1}",
					MethodBase.GetCurrentMethod().DeclaringType.FullName,
					MethodBase.GetCurrentMethod().Name
				)
			);
			this.EndDocumentCreation(indexWriter, bw);
			if (error != null)
			{
				throw error;
			}
			LogWriter.Write(LogLevel.DEBUG, "ModifyDocumentIndex End",
				String.Format("{0}.{1}",
					MethodBase.GetCurrentMethod().DeclaringType.FullName,
					MethodBase.GetCurrentMethod().Name
				)
			);
		}
		
		/// <summary>
		/// 表示するカラム情報を取得できる。XML表示の設定がなければ、パッケージ情報を返す。
		/// </summary>
		public override List<ColumnItem> Columns
		{
			get
			{
				// Falls back to the parent's columns when no UI settings exist for this node.
				if (this.uiSettings == null)
				{
					return this.m_parent.Columns;
				}
				return base.Columns;
			}
		}

		/// <summary>
		/// タイトルを取得できる。
		/// </summary>
		public override string AppTitle
		{
			get
			{
				// Title precedence is term value, then settings name, then the last segment of the
				// home path; for example, a home path of lib/books gives "books".
				if (!String.IsNullOrEmpty(this.m_value))
				{
					return this.m_value;
				}
				if ((this.m_settings == null)
					|| String.IsNullOrEmpty(this.m_settings.Name))
				{
					return Path.GetFileName(this.configManager.HomePath);
				}
				return this.m_settings.Name;
			}
		}
		
		/// <summary>
		/// タイトルを取得できる。
		/// </summary>
		public override string Name
		{
			get
			{
				return base.Name;
			}
		}

		/// <summary>
		/// アプリケーションの種類がXML書庫であることを取得できる。
		/// </summary>
		public override string Type
		{
			get
			{
				// Uses typeof rather than GetType, so subclasses report the same type name.
				return typeof(QueryIndexPackage).ToString();
			}
		}
		
		/// <summary>
		/// 書庫構成に表示するイメージを取得できる。
		/// </summary>
		public override Image Image
		{
			get
			{
				// The base image is used unless settings name an image, which the config manager
				// then resolves.
				if (this.m_settings == null)
				{
					return base.Image;
				}
				if (String.IsNullOrEmpty(this.m_settings.Image))
				{
					return base.Image;
				}
				return configManager.GetImage(this.m_settings.Image);
			}
		}

		/// <summary>
		/// プラグイン情報が格納されているディレクトリのパスを取得できる。
		/// </summary>
		public override string AppPath
		{
			get
			{
				// "." covers instances with no config manager, such as one built by the
				// parameterless constructor before Load.
				if (this.configManager == null)
				{
					return ".";
				}
				return this.configManager.HomePath;
			}
		}

		/// <summary>
		/// 子プラグイン情報を取得できる。
		/// </summary>
		public virtual List<IAboutPlugin> Applications
		{
			get
			{
				// Children are created lazily on first access.
				if (this.m_applications == null)
				{
					CreateChildNode();
				}
				return this.m_applications;
			}
		}

		/// <summary>
		/// 子プラグイン情報や上位のパッケージ情報を設定する。
		/// </summary>
		public override void Load(string path)
		{
			// Replaces any config manager taken from the parent with one rooted at path, so each
			// loaded package reads its own settings files.
			this.configManager = new SimpleConfigManager(path);
			this.LoadConfig(path, null); // UI部分の設定ファイルの読込み
			if (configManager.Exists("queryindexpackage-settings.txt"))
			{
				this.m_settings = configManager.Deserialize(typeof(QueryIndexPackageSettings), "queryindexpackage-settings.txt") as QueryIndexPackageSettings;
			}
			// The index manager is replaced only when one can be created for this path; otherwise
			// the inherited one stays.
			IAboutIndexManager idxManager = SimpleApplication.CreateIndexManager(
				path, this.configManager, this.applicationSettings, this.defaultField);
			if (idxManager != null)
			{
				this.indexManager = idxManager;
			}
			if (m_settings != null)
			{
				this.m_libraryDisplayedStatus = m_settings.DisplayedStatus;
			}
			// The factory must load before CreateChildNode so children can come from it, and the
			// query option must exist before counting.
			this.LoadPackageStructureModule();
			this.CreateQueryOption();
			this.CreateChildNode();
			if (this.NoCounting == false)
			{
				this.m_documentCount = VirtualApplicationPackage.GetDocumentCount(this.indexManager, this.queryOption);
			}
			this.m_commands = SimpleApplication.CreateApplicationCommands(this);
		}

		/// <summary>
		/// モジュールから子の書庫構成情報を作成するための初期化を行います。
		/// </summary>
		protected virtual void LoadPackageStructureModule()
		{
			LogWriter.Write(LogLevel.DEBUG, "書庫構成モジュールの初期化を開始しました。",
				String.Format("{0}.{1}",
					MethodBase.GetCurrentMethod().DeclaringType.FullName,
					MethodBase.GetCurrentMethod().Name
				)
			);
			string cfgMaker = "pluginfactory-module.txt";
			// Loads the factory at most once; its type comes from the Module entry of the config
			// file.
			if ((ConfigManager.Exists(cfgMaker)) && (this.m_packageFactory == null))
			{
				PluginInfo info = null;
				try
				{
					info = (PluginInfo)configManager.Deserialize(typeof(PluginInfo), cfgMaker);
					IAboutPluginFactory app = ConfigManager.CreateModuleInstance(info.Module) as IAboutPluginFactory;
					app.Load(this.ConfigManager);
					this.m_packageFactory = app;
				}
				catch (Exception e)
				{
					LogWriter.WriteException(String.Format("書庫構成モジュールをロードできません。 => {0}", cfgMaker), e,
						String.Format("{0}.{1}",
							MethodBase.GetCurrentMethod().DeclaringType.FullName,
							MethodBase.GetCurrentMethod().Name
						)
					);
				}
			}
			LogWriter.Write(LogLevel.DEBUG, "書庫構成モジュールの初期化を完了しました。",
				String.Format("{0}.{1}",
					MethodBase.GetCurrentMethod().DeclaringType.FullName,
					MethodBase.GetCurrentMethod().Name
				)
			);
		}

		/// <summary>
		/// 索引適用情報から索引オプションを作成するメソッド
		/// </summary>
		protected void CreateQueryOption()
		{
			// Rules: with no own query, the parent's is used and may stay null. With both present,
			// the result is "(parent) AND (own)". Otherwise the own query is used alone. For
			// example, parent "type:book" and own "lang:ja" give "(type:book) AND (lang:ja)".
			IAboutPlugin2 parent = this.m_parent as IAboutPlugin2;
			if ((this.m_settings == null) || 
				(String.IsNullOrEmpty(this.m_settings.QueryOption)))
			{
				if (parent != null)
				{
					this.queryOption = parent.QueryOption;
				}
			}
			else if ((parent != null) &&
			    (!String.IsNullOrEmpty(parent.QueryOption)))
			{
				this.queryOption =
					String.Format("({0}) AND ({1})",
						parent.QueryOption,
						this.m_settings.QueryOption
				);
			}
			else
			{
				this.queryOption = this.m_settings.QueryOption;
			}

			// For term nodes, the field:value clause is ANDed onto the query, or used alone when
			// no query exists yet.
			if (this.m_source != null)
			{
				string termClause = String.Format("{0}:{1}", this.m_source.Text, AboutPlugin.SimpleApplication.EscapeQueryValue(this.m_value));
				this.queryOption = String.IsNullOrEmpty(this.queryOption)
					? termClause
					: String.Format("({0}) AND ({1})", this.queryOption, termClause);
			}
		}

		/// <summary>
		/// 自身で作成する時に指定する。
		/// </summary>
		protected void CreateQueryOption(bool selfCreate)
		{
			// Uses only the node's own query option, ignoring both the parent's query and any term
			// clause.
			if (selfCreate)
			{
				this.queryOption = this.m_settings.QueryOption;
				return;
			}
			this.CreateQueryOption();
		}

		/// <summary>
		/// 子プラグイン情報を作成する。ファクトリが有効な場合は、ファクトリを使う。
		/// </summary>
		protected virtual void CreateChildNode()
		{
			// A factory replaces the default rules entirely; the list it returns becomes the
			// children.
			if (this.m_packageFactory != null)
			{
				this.m_applications = new List<IAboutPlugin>();
				this.m_applications = this.m_packageFactory.CreatePlugins(this);
				return;
			}
			this.CreateChildNodeDefault();
		}

		/// <summary>
		/// 子プラグイン情報を作成する。
		/// </summary>
		protected virtual void CreateChildNodeDefault()
		{
			// With no settings, the node ends up with an empty child list.
			this.m_applications = new List<IAboutPlugin>();
			if (this.m_settings != null)
			{
				// Explicit package sources and the home-directory scan exclude each other; sources
				// win whenever the list is non-empty.
				if (m_settings.Packages.Count > 0)
				{
					// インストールフォルダの下の要素を表示
					foreach (QueryPackageSource source in m_settings.Packages)
					{
						// A source without Type names a sub-package directory relative to the home
						// path, loaded from its own settings.
						if (String.IsNullOrEmpty(source.Type))
						{
							string fullpath = Path.Combine(this.configManager.HomePath, source.Path);
							QueryIndexPackage package = new QueryIndexPackage(this);
							package.Load(fullpath);
							this.m_applications.Add(package);
						}
						else if (source.Type == "Term")
						{
							// A "Term" source adds one child per term the reader returns for the
							// field in Text. Other Type values, and readers that are not a
							// MultiFileReader, add nothing.
							MultiFileReader reader = this.indexManager.CreateReader() as MultiFileReader;
							if (reader != null)
							{
								foreach (string term in reader.GetTerm(source.Text))
								{
									QueryIndexPackage app = new QueryIndexPackage(this, source, term);
									this.m_applications.Add(app);
								}
							}
						}
					}
				}
				else
				{
					// インストールフォルダの下からディレクトリを探す
					DirectoryInfo homeDir = new DirectoryInfo(this.configManager.HomePath);
					// Every subdirectory becomes a loaded package, whether or not it holds a
					// settings file.
					foreach (DirectoryInfo dir in homeDir.GetDirectories())
					{
						QueryIndexPackage package = new QueryIndexPackage(this);
						package.Load(dir.FullName);
						this.m_applications.Add(package);
					}
				}

				// Node files are read in addition to packages; entries with an empty Path are
				// skipped.
				foreach (QueryNodeSource source in m_settings.Nodes)
				{
					if (String.IsNullOrEmpty(source.Path))
					{
						continue;
					}
					// Node files are decoded as Shift_JIS and split on tabs.
					const string charset = "Shift_JIS";
					using(Stream stream = configManager.GetInputStream(source.Path))
					{
						TextFieldParser parser = new TextFieldParser(stream, Encoding.GetEncoding(charset));
						parser.Delimiters = new string[] { "\t" };
						while (!parser.EndOfData)
						{
							string[] row = null;
							try
							{
								row = parser.ReadFields();
								// Rows with fewer than three fields are skipped; the third field
								// becomes the child's value.
								if (row.Length < 3)
								{
									continue;
								}
								QueryIndexApplication app = new QueryIndexApplication(source, this, row[2]);
								this.m_applications.Add(app);
							}
							catch (Exception)
							{
								// An error stops reading this file but keeps the children added
								// before it.
								break;
							}
						}
						stream.Close();
					}
				}

			}
		}

		#region IAboutPluginPackage メンバ

		/// <summary>
		/// 起動時に指定されたパッケージオブジェクト（書庫構成情報の最上位のもの）を取得できる。
		/// </summary>
		public virtual IAboutPluginPackage Root
		{
			get
			{
				return m_rootPackage;
			}
			set
			{
				m_rootPackage = value;
			}
		}

		/// <summary>
		/// 標準モードの時は<c>LibraryDisplayedStatus.Brief</c>、詳細モードの時は<c>LibraryDisplayedStatus.Detail</c>。
		/// </summary>
		public virtual LibraryDisplayedStatus PackageDisplayedStatus
		{
			get
			{
				return m_libraryDisplayedStatus;
			}
			set
			{
				m_libraryDisplayedStatus = value;
			}
		}

		#endregion

		/// <summary>
		/// 索引オプションをコメント情報として返す。
		/// </summary>
		public override string Comment
		{
			get
			{
				return this.queryOption;
			}
		}
		
		/// <summary>
		/// 索引適用情報から得た索引状況を取得する。コメントが空欄の時は０を返す。
		/// </summary>
		public override long DocumentCount
		{
			get
			{
				// Reads the stored count without searching; nodes whose count was never computed
				// report 0.
				return this.m_documentCount;
			}
		}

		/// <summary>
		/// 件数確認しない場合は<c>true</c>、それ以外は<c>false</c>。
		/// </summary>
		public override bool NoCounting
		{
			get
			{
				// Without settings, counting is on.
				if (this.m_settings == null)
				{
					return false;
				}
				if (this.m_settings.NoCounting == true)
				{
					return true;
				}
				return false;
			}
		}
	}
}
