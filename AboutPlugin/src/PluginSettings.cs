using System;
using System.Collections.Generic;

namespace AboutPlugin
{
	/// <summary>
	/// A module: the assembly path and the type to create, plus its own settings file (Config).
	/// </summary>
	public class PluginModule
	{
		public string Name;
		public string Key;
		public string Type;
		public string Path;
		public string Config;
	}

	/// <summary>
	/// module.txt and pluginfactory-module.txt.
	/// </summary>
	public class PluginInfo
	{
		public PluginModule Module;
	}

	public class PluginModuleSetting
	{
		public string Key;
		public string Type;
	}

	public class TitleItem
	{
		public string Name;
	}

	public class DocumentSetting
	{
		public List<DocumentField> Fields = new List<DocumentField>();
	}

	/// <summary>
	/// One source of documents of an application.
	/// </summary>
	public class DocumentSource
	{
		public string Name;
		public string Path;
		public DocumentField TextField { get; set; }
		public DocumentSetting DefaultSetting = new DocumentSetting();
	}

	/// <summary>
	/// application-settings.txt.
	/// </summary>
	public class ApplicationSettings
	{
		public TitleItem Title;
		public List<DocumentSource> Sources = new List<DocumentSource>();
	}

	public class ApplicationFolderItem
	{
		public string Path;
		public TitleItem Title;
	}

	/// <summary>
	/// package-settings.txt: the title and the plug-in folders of a package.
	/// </summary>
	public class PackageSettings
	{
		public TitleItem Title;
		public List<ApplicationFolderItem> Folders = new List<ApplicationFolderItem>();
	}

	/// <summary>
	/// The result of indexing one document source.
	/// </summary>
	public class ResultInfo
	{
		public DateTime start;
		public DateTime end;
		public Exception e;
		public int fileCount;
		public long fileSize;
		public int skipCount;
	}

	public class ColumnItem
	{
		public static class ColumnTypes
		{
			public const string Number = "NUMBER";
			public const string String = "STRING";
		}

		public string Name;
		public string Text;
		public string Type;
		public string Align;
		public int Width;
		public string Comment;
		public FormatOption FormatOption;
	}

	/// <summary>
	/// The list columns of an application (ui-settings.txt).
	/// </summary>
	public class UISettings
	{
		public List<ColumnItem> Columns = new List<ColumnItem>();
	}

	public class CommandButton { }

	public class FolderSettings { }

	public enum Status
	{
		Working,
	}

	public enum LibraryDisplayedStatus
	{
		Brief,
		Detail,
	}

	public class SearchedResult
	{
		public IAboutPlugin Application;
		public IAboutDocument Document;
	}

	public class QueryResult
	{
		public int RowCount;
		public string Times;
		public int Total;
		public int Hits;
		public int Start;
	}

	public class ApplicationFolder { }
}

namespace About
{
	/// <summary>
	/// viewers.txt / viewers2.txt: the viewers, the package, login and install managers of a container.
	/// </summary>
	public class AboutConsole
	{
		public List<AboutPlugin.PluginModule> ListViewers;
		public AboutPlugin.PluginModule Package;
		public AboutPlugin.PluginModule LoginManager;
		public AboutPlugin.PluginModule InstallManager;
	}
}
