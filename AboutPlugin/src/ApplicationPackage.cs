using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using AboutUtil;

namespace AboutPlugin
{
	/// <summary>
	/// A package: package-settings.txt names the plug-in folders; each folder's module.txt names
	/// the plug-in to create and load.
	/// </summary>
	public class ApplicationPackage : SimpleApplication, IAboutPluginPackage
	{
		public const string PackageSettingsFile = "package-settings.txt";
		public const string ModuleFile = "module.txt";

		protected List<IAboutPlugin> applications = new List<IAboutPlugin>();
		protected PackageSettings packageSettings;

		/// <summary>
		/// Reads package-settings.txt of path (FileNotFoundException when it is missing) and loads
		/// the plug-in of each folder.
		/// </summary>
		public override void Load(string path)
		{
			configManager = new SimpleConfigManager(path);
			appPath = configManager.HomePath;
			if (!configManager.Exists(PackageSettingsFile) && !configManager.Exists(PackageSettingsFile + ".enc"))
			{
				throw new FileNotFoundException("パッケージの設定ファイルがありません。", System.IO.Path.Combine(appPath, PackageSettingsFile));
			}
			packageSettings = (PackageSettings)configManager.Deserialize(typeof(PackageSettings), PackageSettingsFile);
			applications = new List<IAboutPlugin>();
			foreach (ApplicationFolderItem folder in packageSettings.Folders)
			{
				string folderPath = System.IO.Path.Combine(appPath, folder.Path);
				try
				{
					LoadApplication(folderPath);
				}
				catch (Exception e)
				{
					LogWriter.WriteException("アプリケーションをロードできません。 : " + folderPath, e, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Creates the plug-in that module.txt of path names, adds it to the applications and loads it.
		/// </summary>
		protected virtual IAboutPlugin LoadApplication(string path)
		{
			var info = (PluginInfo)configManager.Deserialize(typeof(PluginInfo), System.IO.Path.Combine(path, ModuleFile));
			var app = (IAboutPlugin)new SimpleConfigManager(path).CreateModuleInstance(info.Module);
			applications.Add(app);
			var package = app as IAboutPluginPackage;
			if (package != null)
			{
				package.Root = Root ?? this;
			}
			app.Load(path);
			return app;
		}

		protected override void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result)
		{
		}

		public override string AppTitle
		{
			get
			{
				if (packageSettings != null && packageSettings.Title != null && !string.IsNullOrEmpty(packageSettings.Title.Name))
				{
					return packageSettings.Title.Name;
				}
				return base.AppTitle;
			}
		}

		public List<IAboutPlugin> Applications
		{
			get { return applications; }
		}

		public IAboutPluginPackage Root { get; set; }

		public LibraryDisplayedStatus PackageDisplayedStatus { get; set; }
	}

	/// <summary>
	/// A package made in code from applications already loaded.
	/// </summary>
	public class PseudoPluginPackage : IAboutPluginPackage
	{
		private List<IAboutPlugin> m_applications = new List<IAboutPlugin>();
		private string m_path;

		public void AddApplication(IAboutPlugin app)
		{
			m_applications.Add(app);
		}

		public IAboutPlugin BaseApplication { get; set; }

		public List<IAboutPlugin> Applications
		{
			get { return m_applications; }
		}

		public IAboutPluginPackage Root { get; set; }

		public LibraryDisplayedStatus PackageDisplayedStatus { get; set; }

		public string Path
		{
			get { return m_path; }
		}

		public void Load(string path)
		{
			m_path = path;
		}
	}

	/// <summary>
	/// A login manager without users: an anonymous login (null user) gives no user folder.
	/// </summary>
	public class SimpleLoginManager : IAboutLoginManager, IDisposable
	{
		private IAboutConfigManager m_configManager;
		private string m_path;

		public string Path
		{
			get { return m_path; }
		}

		public void LoadLoginManager(IAboutConfigManager cm)
		{
			m_configManager = cm;
		}

		public void LoginUser(string user, string password)
		{
			m_path = (user == null || m_configManager == null) ? null : System.IO.Path.Combine(m_configManager.HomePath, user);
		}

		public void Dispose()
		{
		}
	}
}
