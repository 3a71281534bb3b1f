/*
 * Contracts between the container, packages, plug-in applications, login managers and viewers. A
 * package reads its settings through a config manager, creates each plug-in with
 * CreateModuleInstance and gives a nested package its Root, and only then calls the plug-in's
 * Load. A login manager is loaded with a config manager before LoginUser.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace AboutPlugin
{
	/// <summary>
	/// Settings files, images and modules of one home folder.
	/// </summary>
	public interface IAboutConfigManager
	{
		string HomePath { get; }
		string WriteablePath { get; }
		/// <summary>
		/// ApplicationPackage checks both the plain name and the name with ".enc" appended before
		/// deserializing by the plain name, so either file counts as present.
		/// </summary>
		bool Exists(string name);
		object Deserialize(Type type, string name);
		void Serialize(Type type, string name, object obj);
		System.IO.Stream GetInputStream(string name);
		System.Drawing.Image GetImage(string name);
		object CreateModuleInstance(PluginModule module);
	}

	/// <summary>
	/// A plug-in application: a folder with application-settings.txt and its index.
	/// </summary>
	public interface IAboutPlugin
	{
		/// <summary>
		/// ApplicationPackage calls this after the plug-in is already in its Applications list, so
		/// a plug-in whose Load throws stays listed; the exception is logged and the next folder
		/// still loads.
		/// </summary>
		void Load(string path);
		/// <summary>
		/// bw may be null; IndexApplication's indexing tests for that before reading
		/// CancellationPending, and once cancellation is pending it returns early, keeping the
		/// documents already added.
		/// </summary>
		void CreateDocumentIndex(BackgroundWorker bw);
		List<ResultInfo> Results { get; }
		string AppKey { get; }
		/// <summary>
		/// ApplicationPackage returns the package title's Name when it is set and not empty, else
		/// the base title; IndexApplication writes this value into every document's appname field.
		/// </summary>
		string AppTitle { get; }
		string AppPath { get; }
		string Name { get; }
		string Type { get; }
		string Comment { get; }
		long DocumentCount { get; }
		bool NoCounting { get; }
		System.Drawing.Image Image { get; }
		List<ColumnItem> Columns { get; }
		List<CommandButton> CommandButtons { get; }
		List<IAboutResourceContainer> Resources { get; }
		IAboutConfigManager ConfigManager { get; }
		IAboutIndexManager IndexManager { get; }
		object DOCSettings { get; }
	}

	public interface IAboutPlugin2
	{
		string QueryOption { get; }
	}

	public interface IAboutProfile
	{
		object GetProfile(string name, object caller);
	}

	public interface IAboutPluginPackage
	{
		List<IAboutPlugin> Applications { get; }
		/// <summary>
		/// Before loading a nested package, ApplicationPackage sets its Root to the loader's own
		/// Root, or to the loader itself when that is null, so every package in a tree points at
		/// the topmost one.
		/// </summary>
		IAboutPluginPackage Root { get; set; }
		LibraryDisplayedStatus PackageDisplayedStatus { get; set; }
		/// <summary>
		/// Reads package-settings.txt of path; FileNotFoundException when it is missing.
		/// </summary>
		void Load(string path);
	}

	public interface IAboutPluginFactory
	{
		void Load(IAboutConfigManager cm);
		List<IAboutPlugin> CreatePlugins(IAboutPluginPackage owner);
	}

	public interface IAboutPluginCommand
	{
		string Name { get; }
		void Exec(IAboutPlugin app, IAboutIndexManager indexManager, BackgroundWorker bw);
	}

	public interface IAboutPluginCommandFolder
	{
		List<IAboutPluginCommand> Commands { get; }
		void Open(IAboutPlugin app, string config);
		void Close();
		IAboutPluginCommand GetCommand(string name);
	}

	public interface IAboutResourceContainer
	{
		string Name { get; }
		string ImagePath { get; }
	}

	public interface IAboutLoginManager
	{
		/// <summary>
		/// In SimpleLoginManager this is null until LoginUser runs with a non-null user after
		/// LoadLoginManager. It is then HomePath joined with the user name, so home "app" and user
		/// "u1" give "app" + separator + "u1".
		/// </summary>
		string Path { get; }
		void LoadLoginManager(IAboutConfigManager cm);
		/// <summary>
		/// WpfLoginDialog treats a normal return as success; any exception counts as a refused
		/// login, whose message is shown while the dialog stays open.
		/// </summary>
		void LoginUser(string user, string password);
	}

	public interface IAboutInstallManager
	{
		void UpdateLicence(string key, string path);
	}

	public interface IAboutWindow { }

	/// <summary>
	/// A viewer that a container loads by type name (no WPF type in its signatures).
	/// </summary>
	public interface IAboutView
	{
		void LoadPlugin(PluginModule module, string path);
		void UnloadPlugin();
		string AppTitle { get; }
		string Path { get; }
		PluginModule PluginModule { get; }
		void Print();
		void PrintPreview();
		void ClearDisplay();
	}

	public interface IAboutSearchedDocumentsViewer : IAboutView
	{
		void Update(List<ColumnItem> columns);
		void Add(IAboutDocument doc, IAboutPlugin app);
		void Clear();
		void QueryDocuments(string queryText, string sortText, bool reverse, ApplicationFolder folder);
		QueryResult Result { get; }
		void QueryDocuments2(string queryText, string option, string sortText, bool reverse, object node, ApplicationFolder folder);
		QueryCountTable QueryDocumentCount(QueryCounter counter, string queryText, string option, object node, ApplicationFolder folder);
		void SaveFile(string path);
		void QueryDocuments3(string queryText, string option, string sortText, bool reverse, object node, IAboutPlugin app);
		QueryCountTable QueryDocumentCount3(QueryCounter counter, string queryText, string option, object node, IAboutPlugin app);
		List<ColumnItem> Columns { get; }
		int Count { get; }
		List<SearchedResult> Results { get; }
		string GetItemText(int row, string name);
		event EventHandler SelectedDocumentChanged;
		event EventHandler DocumentQueried;
		event EventHandler SelectedDocumentCollectionChanged;
		IAboutDocument SelectedDocument { get; }
		IAboutPlugin SelectedApplication { get; }
		void Next();
		void Prev();
		void LoadDocuments(IAboutPlugin app, List<IAboutDocument> results);
	}

	public delegate void SearcherControlRequestEventHandler(IAboutSearchedDocumentsViewer sender, SearcherControlRequestType type);

	public interface IViewerSearchOption
	{
		string SearchOption { get; set; }
		/// <summary>
		/// A viewer raises this with EnableReturnButton or DisableReturnButton to ask its host to
		/// change the return button.
		/// </summary>
		event SearcherControlRequestEventHandler ControlRequest;
	}

	public interface IViewerSearchCompleted
	{
		Action<object> SearchCompleted { get; set; }
	}

	public enum SearcherControlRequestType
	{
		DisableReturnButton,
		EnableReturnButton,
	}
}
