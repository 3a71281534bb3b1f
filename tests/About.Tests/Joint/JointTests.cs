/*
 * Copies samples/joint to a fresh temp folder and indexes it once by running the console with
 * /w:NEW. xUnit then shares that one fixture across every JointTests test through IClassFixture,
 * and deletes the copy in Dispose. Tests load managers or plug-ins from the copy's folders by
 * their configuration files and query them. Each test checks the seq column and master fields
 * against the log and master rows in the fixture's summary. Two tests add their own folders
 * (jointonfile, complexmql) under the shared Root.
 */
using System;
using System.IO;
using System.Linq;
using AboutIndexManager;
using AboutPlugin;
using Xunit;

namespace About.Tests.Joint
{
	/// <summary>
	/// A copy of samples/joint indexed once by the console (log and master, and the three manager folders, which write the
	/// log's files to the log index through their managers).
	/// Log rows seq_action_customer: 001_login_101, 002_order_102, 003_login_104, 004_logout_101;
	/// master rows code_region_company: 101_tokyo_acme, 102_osaka_globex, 103_tokyo_initech (no 104).
	/// </summary>
	public class JointSampleFixture : IDisposable
	{
		/// <summary>
		/// A Guid in "N" form (32 hex digits) makes each fixture's folder unique, so concurrent
		/// runs do not share or delete each other's copy.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "about-joint-" + Guid.NewGuid().ToString("N"));

		public JointSampleFixture()
		{
			// The copy must finish before the console runs, since the console indexes the copied
			// folders rather than samples/.
			Samples.CopyFolder(Path.Combine(Samples.Folder, "joint"), Root);
			About.Tests.Core.ConsoleTests.RunConsole("/p:" + Root + " /w:NEW", "file count");
		}

		/// <summary>The plug-in of the folder's module.txt, loaded as the console and the containers load it.</summary>
		public IAboutPlugin Plugin(string folder)
		{
			// From here on the folder is absolute under Root, and Load receives the same path the
			// config manager reads from.
			folder = Path.Combine(Root, folder);
			var cm = new SimpleConfigManager(folder);
			// The module named in module.txt is instantiated and cast; a module that is not an
			// IAboutPlugin fails here with InvalidCastException.
			var app = (IAboutPlugin)cm.CreateModuleInstance(((PluginInfo)cm.Deserialize(typeof(PluginInfo), "module.txt")).Module);
			app.Load(folder);
			return app;
		}

		/// <summary>The index manager that index-module.txt of the folder names, made as a plug-in's is.</summary>
		public IAboutIndexManager Manager(string folder)
		{
			folder = Path.Combine(Root, folder);
			return SimpleApplication.CreateIndexManager(folder, new SimpleConfigManager(folder), null, "text");
		}

		public void Dispose()
		{
			// Only IOException is swallowed, so a locked leftover file does not fail the run;
			// other exceptions still propagate.
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}

	public class JointTests : IClassFixture<JointSampleFixture>
	{
		readonly JointSampleFixture sample;

		public JointTests(JointSampleFixture sample)
		{
			this.sample = sample;
		}

		static string[] Column(IAboutResponse response, string field)
		{
			// Values come in the response's order, which the assertions depend on; a missing field
			// yields null, as the outer-join cases expect.
			return response.Documents.Select(d => d.Get(field)).ToArray();
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void JointIndexManagerNarrowsTheLogByMasterConditionsAndAnswersMasterFields(bool tableOnFile)
		{
			string folder = "jointindexmanager";
			// The true case clones the manager's folder with <TableOnFile>true</TableOnFile>
			// inserted before <PrimaryKeyFieldName>, so the same queries run under that setting.
			if (tableOnFile)
			{
				folder = "jointonfile";
				Directory.CreateDirectory(Path.Combine(sample.Root, folder));
				// Overwrite and CreateDirectory let this setup repeat harmlessly on the shared
				// Root.
				File.Copy(Path.Combine(sample.Root, "jointindexmanager", "index-module.txt"), Path.Combine(sample.Root, folder, "index-module.txt"), true);
				File.WriteAllText(Path.Combine(sample.Root, folder, "jointindexmanager-settings.txt"),
					File.ReadAllText(Path.Combine(sample.Root, "jointindexmanager", "jointindexmanager-settings.txt")).Replace("<PrimaryKeyFieldName>", "<TableOnFile>true</TableOnFile><PrimaryKeyFieldName>"));
			}
			IAboutIndexManager im = sample.Manager(folder);
			Assert.IsType<JointIndexManager>(im);

			// A master condition keeps only the log rows whose customer has a matching master row (104 has none).
			IAboutResponse tokyo = im.CreateSearcher().Query("region:tokyo", "seq", false);
			// region:tokyo matches masters 101 and 103; only 101 has log rows (001, 004), and 103
			// has none.
			Assert.Equal(new[] { "001", "004" }, Column(tokyo, "seq"));
			Assert.Equal(new[] { "acme", "acme" }, Column(tokyo, "company"));
			Assert.Equal(new[] { "tokyo", "tokyo" }, Column(tokyo, "master.region"));

			// Both sides at once.
			Assert.Equal(new[] { "001" }, Column(im.CreateSearcher().Query("action:login AND region:tokyo", "seq", false), "seq"));

			// A log-only condition keeps every matching log row; the one without a master row has no master fields.
			IAboutResponse login = im.CreateSearcher().Query("action:login", "seq", false);
			// Login rows are 001 (customer 101) and 003 (customer 104), and 104 has no master row,
			// hence the null company.
			Assert.Equal(new[] { "001", "003" }, Column(login, "seq"));
			Assert.Equal(new[] { "acme", null }, Column(login, "company"));
		}

		[Fact]
		public void EachManagerFolderIsAPlugInThatSearchesThroughItsManager()
		{
			Assert.IsType<JointIndexManagerWithOuterLog>(sample.Plugin("jointindexmanagerwithouterlog").IndexManager);
			foreach (string folder in new[] { "jointindexmanager", "complexindexmanager" })
			{
				IAboutPlugin app = sample.Plugin(folder);
				Assert.Equal("アクセスログ", app.AppTitle);
				IAboutResponse tokyo = app.IndexManager.CreateSearcher().Query("region:tokyo", "seq", false);
				Assert.Equal(new[] { "001", "004" }, Column(tokyo, "seq"));
				Assert.Equal(new[] { "acme", "acme" }, Column(tokyo, "company"));
			}
		}

		[Fact]
		public void NumericKeysNarrowTheJoinedSearches()
		{
			foreach (string folder in new[] { "jointindexmanager", "complexindexmanager" })
			{
				IAboutResponse found = sample.Manager(folder).CreateSearcher().Query("customer:101", "seq", false);
				Assert.Equal(new[] { "001", "004" }, Column(found, "seq"));
				Assert.Equal(new[] { "acme", "acme" }, Column(found, "company"));
			}
		}

		[Fact]
		public void ParenthesisedGroupsKeepTheirMeaningInTheJoinedSearches()
		{
			foreach (string folder in new[] { "jointindexmanager", "complexindexmanager" })
			{
				IAboutSearcher searcher = sample.Manager(folder).CreateSearcher();
				// Login rows are 001 (101, tokyo) and 003 (104, no master), so only 001 passes the
				// group.
				Assert.Equal(new[] { "001" }, Column(searcher.Query("action:login AND (region:osaka OR region:tokyo)", "seq", false), "seq"));
				// Customer 101 has 001 (login) and 004 (logout), so the NOT group leaves 004.
				Assert.Equal(new[] { "004" }, Column(searcher.Query("customer:101 AND NOT (action:login OR action:order)", "seq", false), "seq"));
			}
		}

		[Fact]
		public void JointResponseIsSortedByTheGivenLogField()
		{
			IAboutResponse found = sample.Manager("jointindexmanager").CreateSearcher().Query("region:tokyo OR region:osaka", "seq", true);

			// Tokyo or osaka covers customers 101 and 102, which gives rows 001, 002 and 004, here
			// in descending seq order.
			Assert.Equal(new[] { "004", "002", "001" }, Column(found, "seq"));
			Assert.Equal(new[] { "acme", "globex", "acme" }, Column(found, "company"));
		}

		[Fact]
		public void JointIndexManagerWithOuterLogJoinsMasterRowsToEveryRowOfTheOuterLog()
		{
			var im = Assert.IsType<JointIndexManagerWithOuterLog>(sample.Manager("jointindexmanagerwithouterlog"));
			var log = new FileSystemIndexManager(Path.Combine(sample.Root, "log", "DocumentDatabase"), "text", 0);
			// The outer response must be set before the searcher is made; here it holds the login
			// rows 001 and 003.
			im.SetOuterResponse(log.CreateSearcher().Query("action:login", "seq", false));

			IAboutResponse found = im.CreateSearcher().Query("region:tokyo", "", false);

			// Both outer rows stay even though 003's customer has no tokyo master row, so the
			// master condition only fills fields.
			Assert.Equal(new[] { "001", "003" }, Column(found, "seq"));
			Assert.Equal(new[] { "acme", null }, Column(found, "company"));
		}

		[Fact]
		public void ComplexIndexManagerInnerJoinsOnAMasterConditionAndLeftOuterJoinsOtherwise()
		{
			IAboutIndexManager im = sample.Manager("complexindexmanager");
			Assert.IsType<ComplexIndexManager>(im);

			IAboutResponse tokyo = im.CreateSearcher().Query("region:tokyo", "seq", false);
			Assert.Equal(new[] { "001", "004" }, Column(tokyo, "seq"));
			Assert.Equal(new[] { "acme", "acme" }, Column(tokyo, "company"));
			Assert.Equal(new[] { "101", "101" }, Column(tokyo, "master.code"));

			// An excluded master condition keeps the log rows of the other master rows.
			Assert.Equal(new[] { "001", "004" }, Column(im.CreateSearcher().Query("NOT region:osaka", "seq", false), "seq"));

			IAboutResponse login = im.CreateSearcher().Query("action:login", "seq", false);
			Assert.Equal(new[] { "001", "003" }, Column(login, "seq"));
			Assert.Equal(new[] { "acme", null }, Column(login, "company"));
		}

		[Fact]
		public void ComplexResponseIsSortedByAMasterField()
		{
			IAboutResponse found = sample.Manager("complexindexmanager").CreateSearcher().Query("action:login OR action:order", "company", true);

			// Descending company order puts globex (002) before acme (001), and 003 has no company
			// and comes last.
			Assert.Equal(new[] { "002", "001", "003" }, Column(found, "seq"));
		}

		[Fact]
		public void AnUnknownDataSourceInTheMqlIsRefused()
		{
			var engine = new AboutQuery.ComplexSearcher();
			// Only "log" is registered, so the join's reference to master names an unknown source.
			engine.AddDataSource("log", new FileSystemIndexManager(Path.Combine(sample.Root, "log", "DocumentDatabase"), "text", 0).CreateSearcher());

			var e = Assert.Throws<ArgumentException>(() => engine.Query("$log{ *:* } INNER JOIN master ON log.customer = master.code", null, false));
			Assert.Contains("master", e.Message);

			// ComplexIndexManager's searcher logs the engine's refusal of a fixed MqlQuery and answers null.
			string folder = Path.Combine(sample.Root, "complexmql");
			Directory.CreateDirectory(folder);
			File.Copy(Path.Combine(sample.Root, "complexindexmanager", "index-module.txt"), Path.Combine(folder, "index-module.txt"));
			// The inserted MqlQuery names $nolog, which is not a registered source, so the
			// manager's searcher answers null.
			File.WriteAllText(Path.Combine(folder, "complexindexmanager-settings.txt"),
				File.ReadAllText(Path.Combine(sample.Root, "complexindexmanager", "complexindexmanager-settings.txt")).Replace("</ComplexIndexManagerSettings>", "<MqlQuery>$nolog{ *:* }</MqlQuery></ComplexIndexManagerSettings>"));
			Assert.Null(sample.Manager("complexmql").CreateSearcher().Query("action:login", "", false));
		}
	}
}
