using System;
using System.IO;
using System.Linq;
using AboutPlugin;
using AboutTouchContainer;
using Xunit;

namespace About.Tests.Container
{
	/// <summary>
	/// The touch container (014, also started by 013's App) under Mono: only its classes free of WPF
	/// load here (the settings, the /target= choice, ContainerModules). App, MainWindow, the tiles,
	/// SearchedPageControl and the viewer named in viewers2.txt (017's MeishiRequestViewer, a
	/// UserControl) derive from WPF types and do not load under Mono, so the viewer is not created.
	/// </summary>
	public class ContainerTests
	{
		/// <summary>A fresh copy of samples/container in a temp folder (the exe folder of the container).</summary>
		static string SampleHome()
		{
			return Samples.Copy("container");
		}


		static TouchContainerSettings ReadSettings(string home)
		{
			// As App.LoadContainerSetting reads it from the exe folder.
			var cm = new SimpleConfigManager(home);
			Assert.True(cm.Exists("abouttouch-container.txt"));
			return (TouchContainerSettings)cm.Deserialize(typeof(TouchContainerSettings), "abouttouch-container.txt");
		}

		/// <summary>
		/// The menu the command line opens: /target= names it (the last one wins), any other argument
		/// goes to the viewer; without /target= the StartupMenuTitle; with OnlyWithCommandLine no
		/// arguments open nothing; without a StartupOption nothing opens.
		/// </summary>
		[Fact]
		public void CommandLineChoosesTheMenuToOpen()
		{
			TouchContainerSettings settings = ReadSettings(SampleHome());
			string commandline;

			Assert.Equal("検索", settings.GetStartupMenuTitle(new[] { "/target=一覧", "scan.pdf", "/target=検索" }, out commandline));
			Assert.Equal("scan.pdf", commandline);

			Assert.Equal("名刺依頼", settings.GetStartupMenuTitle(new[] { "scan.pdf" }, out commandline));
			Assert.Equal("scan.pdf", commandline);

			Assert.Null(settings.GetStartupMenuTitle(new string[0], out commandline));
			settings.Option.StartupOption.OnlyWithCommandLine = false;
			Assert.Equal("名刺依頼", settings.GetStartupMenuTitle(null, out commandline));
			Assert.Equal(string.Empty, commandline);

			settings.Option.StartupOption = null;
			Assert.Null(settings.GetStartupMenuTitle(new[] { "/target=検索" }, out commandline));
		}

		/// <summary>
		/// viewers2.txt's package module (008's VirtualApplicationPackage) created by type as
		/// MainWindow.LoadUserPackage creates it and loaded at the anonymous login's root (the exe
		/// folder): the menu's library is its application. A root without package-settings.txt
		/// fails with FileNotFoundException, which is what starts the licence dialog.
		/// </summary>
		[Fact]
		public void PackageNamedInViewers2LoadsTheMenuLibrary()
		{
			string home = SampleHome();
			var console = (global::About.AboutConsole)new SimpleConfigManager(home).Deserialize(typeof(global::About.AboutConsole), "viewers2.txt");
			// MainWindow resolves module paths against the exe folder, its current directory.
			console.Package.Path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, console.Package.Path);

			var package = (IAboutPluginPackage)ContainerModules.GetManager(console.Package);
			Assert.Equal("AboutQueryPackage.VirtualApplicationPackage", package.GetType().FullName);
			package.Load(home);
			IAboutPlugin library = package.Applications.Single();
			Assert.Equal("名刺依頼", library.AppTitle);
			Assert.Equal("MeishiRequest", library.AppKey);
			Assert.True(library.ConfigManager.Exists("meishirequest-settings.txt"));
			Assert.NotNull(library.IndexManager);

			// A module that is no IAboutView gives no viewer (MainWindow reports and skips it).
			Assert.Null(ContainerModules.LoadIAboutViewInstance(console.Package));

			var unlicensed = (IAboutPluginPackage)ContainerModules.GetManager(console.Package);
			Assert.Throws<FileNotFoundException>(() => unlicensed.Load(Path.Combine(home, "images")));
		}
	}
}
