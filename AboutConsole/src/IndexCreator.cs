/*
 * Loads indexing plugins from folders named on the command line and runs the chosen index action
 * for each of them on a BackgroundWorker, writing progress and totals to the console. The
 * constructor parses all arguments, so plugins and the action must be set before Run starts the
 * worker. DoWork goes through loadedPlugins, ProgressChanged prints text reports, and
 * RunWorkerCompleted sums the results of activeApplication. Ctrl+C asks the worker to cancel and
 * waits for it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using AboutPlugin;
using System.ComponentModel;
using System.Threading;

namespace AboutConsole
{
	class IndexCreator
	{
		/// <summary>
		/// Holds the plugin loaded most recently, and only its Results are summed when the worker
		/// completes.
		/// </summary>
		IAboutPlugin activeApplication;
		List<IAboutPlugin> loadedPlugins;

		private enum IndexAction {
			NEW,
			ADD,
			UPDATE,
			DELETE
		};
		/// <summary>
		/// Defaults to NEW (the first enum value) when no "/w:" argument is given.
		/// </summary>
		IndexAction indexAction;

		BackgroundWorker backgroundWorker;

		public IndexCreator(string[] args)
		{
			Console.CancelKeyPress += new ConsoleCancelEventHandler(Console_CancelKeyPress);

			backgroundWorker = new BackgroundWorker();
			backgroundWorker.WorkerReportsProgress = true;
			backgroundWorker.WorkerSupportsCancellation = true;
			backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
			backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
			backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);

			Console.WriteLine("コンソールモードがインスタンス化されました。");
			loadedPlugins = new List<IAboutPlugin>();

			// Prefixes match case-insensitively, each "/p:" loads more plugins, and a later "/w:"
			// overrides an earlier one.
			foreach ( string arg in args )
			{
				if ( arg.Length >= 3 && arg.Substring(0, 3).ToLower() == "/p:")
				{
					LoadConfig(arg.Substring(3));
				}
				if ( arg.Length >= 3 && arg.Substring(0, 3).ToLower() == "/w:")
				{
					SetAction(arg.Substring(3));
				}
			}
		}

		void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (activeApplication == null || activeApplication.Results == null)
				return;

			if (e.Cancelled)
				Console.WriteLine("Cancelled!");

			string message = "";
			int fileCount = 0;
			long fileSize = 0;
			int skipCount = 0;
			foreach (var result in activeApplication.Results)
			{
				// Only the first exception message found is kept, while the counts still add up
				// over every result.
				if (result.e != null && message == "")
				{
					message = result.e.Message;
				}
				fileCount += result.fileCount;
				fileSize += result.fileSize;
				skipCount += result.skipCount;
			}
			if (message != "")
			{
				Console.WriteLine(message);
			}
			Console.WriteLine("file count : " + fileCount.ToString()
				+ "  file size : " + fileSize.ToString()
				+ "  skip file : " + skipCount.ToString());
		}
		void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Reports whose UserState is not a non-empty string, such as a bare percentage, print
			// nothing.
			var message = e.UserState as string;
			if (message != null && message != "")
			{
				Console.WriteLine(message);
			}

		}

		void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = (BackgroundWorker)sender;
			foreach (var application in loadedPlugins)
			{
				Console.WriteLine(application.AppTitle + "がロードされました。");

				try
				{
					// An exception from one plugin is printed and the loop goes on to the next
					// plugin.
					switch (indexAction)
					{
						case IndexAction.NEW:
							application.CreateDocumentIndex(worker);
							break;
						case IndexAction.ADD:
							break;
						case IndexAction.UPDATE:
							break;
						case IndexAction.DELETE:
							break;
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
				}
			}
		}

		void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
		{
			Console.WriteLine("Cancel is accepted");
			Stop();
			// Polls IsBusy once a second for at most ten seconds, and e.Cancel is left false, so
			// the process still ends when the handler returns.
			for (int i = 0; i < 10; i++)
			{
				if (!backgroundWorker.IsBusy)
				{
					Console.WriteLine("Worker Stopped");
					break;
				}
				Thread.Sleep(1000);
			}
			Console.WriteLine("Process Stopped");
		}

		private void SetAction(string action)
		{
			Console.WriteLine("アクションを解析しています...");

			switch (action.ToUpper())
			{
				case "NEW":
					indexAction = IndexAction.NEW;
					return;
				case "ADD":
					indexAction = IndexAction.ADD;
					return;
				case "UPDATE":
					indexAction = IndexAction.UPDATE;
					return;
				case "DELETE":
					indexAction = IndexAction.DELETE;
					return;
				// An unknown action leaves indexAction unchanged.
				default:
					break;
			}
		}

		private void LoadConfig(string folder)
		{
			Console.WriteLine("アプリケーションをロードしています...");

			var path = folder;
			// Relative folders resolve against the entry assembly's directory, e.g.
			// "C:\app\AboutConsole.exe" and "plugins" give "C:\app\AboutConsole.exe\..\plugins",
			// which GetFullPath turns into "C:\app\plugins".
			if (!Path.IsPathRooted(folder))
			{
				var entryAssembly = Assembly.GetEntryAssembly();
				var entryPath = entryAssembly.Location;
				path = Path.GetFullPath(Path.Combine(entryPath + @"\..", folder));
			}

			if (!Directory.Exists(path))
			{
				Console.WriteLine(folder + "は存在しません。");
				return;
			}

			LoadApplications(path);
		}

		private void LoadApplications(string folder)
		{
			Console.WriteLine("folder : " + folder);

			string file = Path.Combine(folder, "application-settings.txt");
			// A folder holding application-settings.txt counts as a plugin folder: its module.txt
			// is read as XML PluginInfo, and the search does not go into its subfolders.
			if (File.Exists(file))
			{
				string filename = Path.Combine(folder, "module.txt");
				FileInfo fi = new FileInfo(filename);
				XmlSerializer serializer = new XmlSerializer(typeof(PluginInfo));
				var info = (PluginInfo)serializer.Deserialize(fi.OpenRead());

				// A relative module path resolves against the current working directory, not the
				// plugin folder.
				var path = Path.GetFullPath(info.Module.Path);
				var assembly = Assembly.LoadFile(path);
				var assemblyType = assembly.GetType(info.Module.Type);
				activeApplication = Activator.CreateInstance(assemblyType) as IAboutPlugin;
				activeApplication.Load(folder);
				loadedPlugins.Add(activeApplication);
				return;
			}

			var dirInfo = new DirectoryInfo(folder);
			// Folders without the settings file are searched recursively through every
			// subdirectory.
			foreach (var subFolder in dirInfo.GetDirectories())
			{
				LoadApplications(subFolder.FullName);
			}
		}

		public void Run()
		{
			// RunWorkerAsync throws if the worker is already busy, so a second start is refused
			// with a message.
			if (backgroundWorker.IsBusy)
			{
				Console.WriteLine("作成中はこの操作を行うことができません。");
				return;
			}
			backgroundWorker.RunWorkerAsync();
		}

		public void Stop()
		{
			if (backgroundWorker.IsBusy)
			{
				backgroundWorker.CancelAsync();
			}
		}
	}
}
