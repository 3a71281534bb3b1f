using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using AboutUtil;

namespace AboutPlugin
{
	/// <summary>
	/// The base of a plug-in application: Load reads the folder's settings and makes its index
	/// manager; CreateDocumentIndex writes one ResultInfo per document source, each built by the
	/// subclass's CreateDocumentItemIndex.
	/// </summary>
	public abstract class SimpleApplication : IAboutPlugin, IAboutPlugin2, IAboutProfile
	{
		public const string ApplicationSettingsFile = "application-settings.txt";
		public const string UISettingsFile = "ui-settings.txt";
		public const string IndexModuleFile = "index-module.txt";
		public const string CommandModulesFile = "command-modules.txt";
		public const string TextConverterModulesFile = "textconverter-modules.txt";

		protected IAboutConfigManager configManager;
		protected IAboutIndexManager indexManager;
		protected ApplicationSettings applicationSettings;
		protected UISettings uiSettings;
		protected object docSettings;
		protected string defaultField = "text";
		protected string queryOption;
		protected string appPath;
		protected List<ResultInfo> results = new List<ResultInfo>();
		protected List<IAboutPluginCommandFolder> m_commands;

		/// <summary>
		/// Reads application-settings.txt and the UI settings of path, makes the index manager
		/// and the application's commands.
		/// </summary>
		public virtual void Load(string path)
		{
			configManager = new SimpleConfigManager(path);
			LoadConfig(path, null);
			indexManager = CreateIndexManager(path, configManager, applicationSettings, defaultField);
			if (configManager.Exists(TextConverterModulesFile))
			{
				var modules = (List<PluginModule>)configManager.Deserialize(typeof(List<PluginModule>), TextConverterModulesFile);
				foreach (var module in modules)
				{
					StringFormatter.LoadConverter(module, configManager, indexManager);
				}
			}
			m_commands = CreateApplicationCommands(this);
		}

		/// <summary>
		/// Reads application-settings.txt and the UI settings file ui (ui-settings.txt when null) of path.
		/// </summary>
		protected void LoadConfig(string path, string ui)
		{
			appPath = System.IO.Path.GetFullPath(path);
			if (configManager == null)
			{
				configManager = new SimpleConfigManager(path);
			}
			if (configManager.Exists(ApplicationSettingsFile))
			{
				applicationSettings = (ApplicationSettings)configManager.Deserialize(typeof(ApplicationSettings), ApplicationSettingsFile);
			}
			ui = ui ?? UISettingsFile;
			if (configManager.Exists(ui))
			{
				uiSettings = (UISettings)configManager.Deserialize(typeof(UISettings), ui);
			}
		}

		public virtual void CreateDocumentIndex(BackgroundWorker bw)
		{
			ModifyDocumentIndex(true, bw, null, null);
		}

		/// <summary>
		/// Opens the writer, then one ResultInfo per document source (errors kept in ResultInfo.e);
		/// EndDocumentCreation always runs, and an error of BeginDocumentCreation is thrown after it.
		/// </summary>
		protected virtual void ModifyDocumentIndex(bool create, BackgroundWorker bw, string subFolder, string backupRoot)
		{
			string method = MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
			IAboutWriter indexWriter = string.IsNullOrEmpty(subFolder) ? indexManager.CreateWriter(create) : indexManager.CreateWriter(create, subFolder, backupRoot);
			Exception error = null;
			try
			{
				BeginDocumentCreation(indexWriter, bw);
			}
			catch (Exception e)
			{
				LogWriter.WriteException("ModifyDocumentIndex", e, method);
				error = e;
			}
			if (error == null && applicationSettings != null)
			{
				foreach (DocumentSource source in applicationSettings.Sources)
				{
					if (bw != null && bw.CancellationPending)
					{
						break;
					}
					ResultInfo result = new ResultInfo();
					result.start = DateTime.Now;
					try
					{
						CreateDocumentItemIndex(indexWriter, source, bw, ref result);
					}
					catch (Exception e)
					{
						LogWriter.WriteException("ModifyDocumentIndex", e, method);
						result.e = e;
					}
					finally
					{
						WriteMessage(bw, (int)Status.Working, "");
						result.end = DateTime.Now;
						results.Add(result);
					}
				}
			}
			EndDocumentCreation(indexWriter, bw);
			if (error != null)
			{
				throw error;
			}
		}

		protected virtual void BeginDocumentCreation(IAboutWriter indexWriter, BackgroundWorker bw)
		{
			results.Clear();
			WriteMessage(bw, (int)Status.Working, AppTitle + " : インデックスの作成を開始します。");
		}

		protected abstract void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result);

		protected virtual void EndDocumentCreation(IAboutWriter indexWriter, BackgroundWorker bw)
		{
			if (indexWriter != null)
			{
				try
				{
					indexWriter.Optimize();
				}
				finally
				{
					indexWriter.Close();
				}
			}
			WriteMessage(bw, (int)Status.Working, AppTitle + " : インデックスの作成を終了しました。");
		}

		/// <summary>
		/// Reports a progress message to the worker (UserState is the message).
		/// </summary>
		protected void WriteMessage(BackgroundWorker bw, int status, string message)
		{
			if (bw != null && bw.WorkerReportsProgress)
			{
				bw.ReportProgress(status, message);
			}
		}

		/// <summary>
		/// Escapes the characters of the Lucene query syntax in a value for field:value.
		/// </summary>
		public static string EscapeQueryValue(string value)
		{
			if (value == null)
			{
				return null;
			}
			var sb = new StringBuilder();
			foreach (char c in value)
			{
				if ("\\+-!():^[]\"{}~*?|&/".IndexOf(c) >= 0)
				{
					sb.Append('\\');
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The index manager of a plug-in folder: the module of index-module.txt, else 006's
		/// FileSystemIndexManager (AboutIndexManager.dll, by type name) on path/DocumentDatabase;
		/// null when the folder has neither index-module.txt nor application settings.
		/// </summary>
		public static IAboutIndexManager CreateIndexManager(string path, IAboutConfigManager cm, ApplicationSettings settings, string defaultField)
		{
			IndexManagerSettings ims;
			if (cm.Exists(IndexModuleFile))
			{
				ims = (IndexManagerSettings)cm.Deserialize(typeof(IndexManagerSettings), IndexModuleFile);
			}
			else if (settings != null)
			{
				ims = new IndexManagerSettings();
				ims.Module = new PluginModule { Path = "AboutIndexManager.dll", Type = "AboutIndexManager.FileSystemIndexManager" };
			}
			else
			{
				return null;
			}
			var im = cm.CreateModuleInstance(ims.Module) as IAboutIndexManager;
			if (im == null)
			{
				throw new InvalidOperationException("インデックスマネージャーをインスタンス化できません。 : " + ims.Module.Type);
			}
			im.Load(path, cm, ims, defaultField);
			return im;
		}

		/// <summary>
		/// The command folders of command-modules.txt (a list of PluginModule, each an
		/// IAboutPluginCommandFolder opened with its Config); empty when the file is missing.
		/// </summary>
		public static List<IAboutPluginCommandFolder> CreateApplicationCommands(IAboutPlugin app)
		{
			var folders = new List<IAboutPluginCommandFolder>();
			IAboutConfigManager cm = app.ConfigManager;
			if (cm == null || !cm.Exists(CommandModulesFile))
			{
				return folders;
			}
			foreach (var module in (List<PluginModule>)cm.Deserialize(typeof(List<PluginModule>), CommandModulesFile))
			{
				var folder = (IAboutPluginCommandFolder)cm.CreateModuleInstance(module);
				folder.Open(app, module.Config);
				folders.Add(folder);
			}
			return folders;
		}

		protected IAboutPluginCommand GetAppCommand(string name)
		{
			if (m_commands != null)
			{
				foreach (var folder in m_commands)
				{
					var command = folder.GetCommand(name);
					if (command != null)
					{
						return command;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// True only when a licence has been loaded into the index manager (IAboutIndexLicense).
		/// </summary>
		public bool HasLicense
		{
			get
			{
				var license = indexManager as IAboutIndexLicense;
				if (license == null)
				{
					return false;
				}
				try
				{
					return license.IndexLicense != null;
				}
				catch (NullReferenceException)
				{
					return false;
				}
			}
		}

		public virtual object GetProfile(string name, object caller)
		{
			if (name == "ApplicationSettings")
			{
				return applicationSettings;
			}
			return null;
		}

		public List<ResultInfo> Results
		{
			get { return results; }
		}

		public virtual string AppKey
		{
			get { return AppPath == null ? null : System.IO.Path.GetFileName(AppPath); }
		}

		public virtual string AppTitle
		{
			get
			{
				if (applicationSettings != null && applicationSettings.Title != null && !string.IsNullOrEmpty(applicationSettings.Title.Name))
				{
					return applicationSettings.Title.Name;
				}
				return appPath == null ? null : System.IO.Path.GetFileName(appPath);
			}
		}

		public virtual string AppPath
		{
			get { return appPath; }
		}

		public virtual string Name
		{
			get { return AppTitle; }
		}

		public virtual string Type
		{
			get { return GetType().FullName; }
		}

		public virtual string Comment
		{
			get { return null; }
		}

		public virtual long DocumentCount
		{
			get { return indexManager == null ? 0 : indexManager.NumDocs; }
		}

		public virtual bool NoCounting
		{
			get { return false; }
		}

		public virtual System.Drawing.Image Image
		{
			get { return null; }
		}

		public virtual List<ColumnItem> Columns
		{
			get { return uiSettings == null ? null : uiSettings.Columns; }
		}

		public virtual List<CommandButton> CommandButtons
		{
			get { return null; }
		}

		public virtual List<IAboutResourceContainer> Resources
		{
			get { return null; }
		}

		public IAboutConfigManager ConfigManager
		{
			get { return configManager; }
		}

		public IAboutIndexManager IndexManager
		{
			get { return indexManager; }
		}

		public object DOCSettings
		{
			get { return docSettings; }
		}

		public virtual string QueryOption
		{
			get { return queryOption; }
		}
	}
}
