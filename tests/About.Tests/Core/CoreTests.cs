using System;
using System.IO;
using AboutPlugin;
using Xunit;

namespace About.Tests.Core
{
	public class CoreTests
	{
		static string DataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Core");

		[Fact]
		public void PackageLoadsItsFoldersPluginsWhichIndexTheirFiles()
		{
			var package = new ApplicationPackage();
			package.Load(DataDir);

			Assert.Equal("テスト書庫", package.AppTitle);
			var app = Assert.IsType<IndexApplication>(Assert.Single(package.Applications));
			Assert.Equal("文書", app.AppTitle);
			var im = Assert.IsType<MemoryIndexManager>(app.IndexManager);
			Assert.Equal(Path.Combine(DataDir, "app"), im.LoadedPath);

			app.CreateDocumentIndex(null);
			var result = Assert.Single(app.Results);
			Assert.Null(result.e);
			Assert.Equal(2, result.fileCount);
			Assert.Equal(11, result.fileSize);
			var doc = im.Documents.Find(d => d.Get("filename") == "a.txt");
			Assert.Equal("hello", doc.Get("text"));
			Assert.Equal("文書", doc.Get("appname"));
		}

		[Fact]
		public void PackageWithoutPackageSettingsThrowsFileNotFound()
		{
			Assert.Throws<FileNotFoundException>(() => new ApplicationPackage().Load(Path.Combine(DataDir, "app")));
		}
	}
}
