using System;
using System.IO;
using System.Linq;
using AboutPlugin;
using GlueSetting;
using Xunit;

namespace About.Tests.GlueSetting
{
	/// <summary>
	/// The settings tool (010) under Mono: only its classes free of WPF load here. Its screens
	/// (SettingWindow, LibrarySettingControl, MergingTabItemControl with the user-list reading and
	/// writing, the PasswordMaskConverter, CreateLibrary) derive from or implement WPF types and do
	/// not load under Mono.
	/// </summary>
	public class GlueSettingTests
	{
		/// <summary>A fresh copy of samples/library (the sample library as shipped) in a temp folder.</summary>
		static string SampleHome()
		{
			return Samples.Copy("library");
		}


		/// <summary>
		/// The non-WPF steps of the start and of selecting a library, as SettingWindow and
		/// LibrarySettingControl take them on the sample: about-settingtool.txt, the package of
		/// viewers.txt with its libraries, a library's *.merging template and its user-list file
		/// (key = block name, then one field per item).
		/// </summary>
		[Fact]
		public void SampleLibraryLoadsFromViewersWithItsTemplateAndUserList()
		{
			string home = SampleHome();
			var cm = new SimpleConfigManager(home);
			var tool = (SettingToolConfiguration)cm.Deserialize(typeof(SettingToolConfiguration), "about-settingtool.txt");
			Assert.Equal("汎用設定ツール", tool.WindowTitle);
			Assert.False(tool.HideLibraryCreation);

			var console = (global::About.AboutConsole)cm.Deserialize(typeof(global::About.AboutConsole), "viewers.txt");
			var package = (IAboutPluginPackage)Activator.CreateInstance(typeof(SimpleConfigManager).Assembly.GetType(console.Package.Type, true));
			package.Load(home);
			IAboutPlugin library = package.Applications.Single();
			Assert.Equal("SampleLibrary", library.AppTitle);

			string merging = ((SimpleConfigManager)library.ConfigManager).GetFiles(null, "*.merging").Single();
			var template = (TemplateSettings)library.ConfigManager.Deserialize(typeof(TemplateSettings), Path.GetFileName(merging));
			Assert.Equal(MergingEditorType.TabItem, template.Type);
			MergingBlock block = template.Blocks.Single();
			Assert.Equal(new[] { BlockItemType.TEXT_BOX, BlockItemType.PASSWORD_BOX, BlockItemType.SELECT, BlockItemType.TEXT_BOX }, block.ItemList.Select(i => i.ItemType).ToArray());
			Assert.Equal(1, block.ItemList[3].AdjustNumberForView);
			Assert.Equal(@"\t", block.UserList.Delimit);

			var rows = File.ReadAllLines(Path.Combine(library.AppPath, block.UserList.Path)).Select(l => l.Split('\t')).ToList();
			Assert.Equal(2, rows.Count);
			Assert.All(rows, r => { Assert.Equal(block.Name, r[0]); Assert.Equal(block.ItemList.Count + 1, r.Length); });
			Assert.True(Directory.Exists(Path.Combine(home, "LibraryTemplate", "Basic")));
		}
	}
}
