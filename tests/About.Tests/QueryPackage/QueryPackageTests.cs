/*
 * Checks how a saved-query package folder loads over a freshly built document index.
 * SampleQueryPackageFixture copies the index and querypackage samples into one temporary folder,
 * builds the index once, and loads the package tree that every test in QueryPackageTests then
 * reads. The tests walk that tree and compare each child's AppTitle, its Comment and its
 * DocumentCount. The Comment is the query the child runs: each level wraps its parent's query in
 * parentheses and joins its own with AND. Other tests load a modified copy of the settings, or the
 * separate Data/QueryPackage folder.
 */
using System;
using System.IO;
using System.Linq;
using AboutPlugin;
using AboutQueryPackage;
using Xunit;

namespace About.Tests.QueryPackage
{
	/// <summary>
	/// Copies samples/index and samples/querypackage side by side into a temporary folder, indexes the copy of
	/// samples/index with its IndexApplication and loads samples/querypackage as VirtualApplicationPackage.
	/// </summary>
	public class SampleQueryPackageFixture : IDisposable
	{
		/// <summary>
		/// A fresh GUID in "N" form (32 hex digits, no hyphens) gives each fixture its own folder,
		/// so runs do not collide over copied files.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "about-querypackage-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Filled once by the constructor and shared through IClassFixture by every test in
		/// QueryPackageTests, so a test must not depend on changes another test makes to this tree.
		/// </summary>
		public readonly VirtualApplicationPackage Root = new VirtualApplicationPackage();

		public SampleQueryPackageFixture()
		{
			string samples = Samples.Folder;
			foreach (string file in Directory.GetFiles(samples, "*", SearchOption.AllDirectories))
			{
				// Strips the samples root and one separator, so "<samples>/index/x" becomes
				// "index/x"; this assumes Samples.Folder has no trailing separator.
				string relative = file.Substring(samples.Length + 1);
				// Keeps everything under index except paths containing DocumentDatabase, plus all
				// of querypackage; StartsWith also matches any other entry whose name merely
				// begins with these words.
				if ((relative.StartsWith("index") && !relative.Contains("DocumentDatabase")) || relative.StartsWith("querypackage"))
				{
					string target = Path.Combine(Folder, relative);
					// File.Copy does not create folders, so each target's parent is made first;
					// without overwrite, Copy would throw on an existing target, which the fresh
					// folder rules out.
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.Copy(file, target);
				}
			}
			// The index is built before the package loads because the package's term titles and
			// document counts come from this index; CreateDocumentIndex is called with null.
			var index = new IndexApplication();
			index.Load(Path.Combine(Folder, "index"));
			index.CreateDocumentIndex(null);
			Root.Load(Path.Combine(Folder, "querypackage"));
		}

		public QueryIndexPackage Query
		{
			// The tests rely on the QueryIndexPackage being the first application; the first test
			// asserts this order.
			get { return (QueryIndexPackage)Root.Applications[0]; }
		}

		public void Dispose()
		{
			// Cleanup is best effort: an IOException, such as a locked index file, is swallowed so
			// teardown cannot fail the run, while other exceptions still propagate.
			try { Directory.Delete(Folder, true); } catch (IOException) { }
		}
	}

	public class QueryPackageTests : IClassFixture<SampleQueryPackageFixture>
	{
		readonly SampleQueryPackageFixture sample;

		/// <summary>
		/// Data copied beside the test assembly and kept apart from the sample copy; it holds the
		/// case with an empty saved-query file.
		/// </summary>
		static string DataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "QueryPackage");

		public QueryPackageTests(SampleQueryPackageFixture sample)
		{
			this.sample = sample;
		}

		static string[] Titles(QueryIndexPackage package)
		{
			return package.Applications.Select(a => a.AppTitle).ToArray();
		}

		[Fact]
		public void VirtualPackageLoadsAQueryFolderAsQueryIndexPackageAndOthersByModule()
		{
			// Assert.Collection also requires exactly these two applications, in this order.
			Assert.Collection(sample.Root.Applications,
				a => Assert.Equal("保存した検索", Assert.IsType<QueryIndexPackage>(a).AppTitle),
				a => Assert.Equal("サンプル文書", Assert.IsType<IndexApplication>(a).AppTitle));
			Assert.Equal("name:docs", sample.Query.Comment);
			Assert.Equal(4, sample.Query.DocumentCount);
		}

		[Fact]
		public void TermPackagesComeFromTheIndexedValuesOfTheField()
		{
			// Term packages are told apart from saved-query nodes by type, and by the .txt ending
			// of their titles, which are the indexed filename values.
			var terms = sample.Query.Applications.OfType<QueryIndexPackage>().Where(p => p.AppTitle.EndsWith(".txt")).ToList();
			Assert.Equal(new[] { "english.txt", "kaigi.txt", "meishi.txt", "memo.txt" }, terms.Select(p => p.AppTitle));
			// terms[1] is kaigi.txt. Its query wraps the package's own query in parentheses and
			// ANDs on the filename term.
			Assert.Equal("(name:docs) AND (filename:kaigi.txt)", terms[1].Comment);
		}

		[Fact]
		public void SavedQueryRowsBecomeNodesNarrowingTheParentQueryByTheThirdColumn()
		{
			var nodes = sample.Query.Applications.OfType<QueryIndexApplication>().ToList();
			Assert.Equal(new[] { "名刺", "議事録", "打ち合わせ" }, nodes.Select(n => n.AppTitle));
			// The third node's query ANDs the package query with the text term taken from the
			// row's third column.
			Assert.Equal("(name:docs) AND (text:打ち合わせ)", nodes[2].Comment);
			Assert.All(nodes, n => Assert.Equal(1, n.DocumentCount));
			Assert.Equal(new[] { "filename", "lastupdate" }, nodes[0].Columns.Select(c => c.Name));
		}

		[Fact]
		public void TermPackagesAndNodesOfAPackageWithoutAQueryOptionQueryTheirFieldAlone()
		{
			// Builds a sibling package from the sample's query folder with the same
			// index-module.txt and saved.tsv. The QueryOption and the bycsv package source are cut
			// from the settings, so neither a parent query nor a CSV factory applies. The Replace
			// strings must match the settings text exactly; otherwise both options stay in.
			string folder = Path.Combine(sample.Folder, "querypackage", "noquery");
			Directory.CreateDirectory(folder);
			foreach (string file in new[] { "index-module.txt", "saved.tsv" })
				File.Copy(Path.Combine(sample.Folder, "querypackage", "query", file), Path.Combine(folder, file));
			File.WriteAllText(Path.Combine(folder, "queryindexpackage-settings.txt"), File.ReadAllText(Path.Combine(sample.Folder, "querypackage", "query", "queryindexpackage-settings.txt"))
				.Replace("<QueryOption>name:docs</QueryOption>", "").Replace("<QueryPackageSource><Path>bycsv</Path></QueryPackageSource>", ""));
			var package = new QueryIndexPackage();
			package.Load(folder);

			// Without a parent query, a term's comment is the bare field:value. The node's
			// comment, in contrast, is still wrapped in parentheses.
			Assert.Equal("filename:kaigi.txt", package.Applications.OfType<QueryIndexPackage>().Single(p => p.AppTitle == "kaigi.txt").Comment);
			var node = package.Applications.OfType<QueryIndexApplication>().Last();
			Assert.Equal("(text:打ち合わせ)", node.Comment);
			Assert.Equal(1, node.DocumentCount);
		}

		[Fact]
		public void FactoryRowsBuildPackagesMergedByValueWithTheirNodes()
		{
			var csv = (QueryIndexPackage)sample.Query.Applications.Single(a => a.AppTitle == "bycsv");
			// Rows with the same value merge into one package, so kaigi.txt holds two nodes.
			Assert.Equal(new[] { "kaigi.txt", "meishi.txt" }, Titles(csv));
			var kaigi = (QueryIndexPackage)csv.Applications[0];
			Assert.Equal(1, kaigi.DocumentCount);
			Assert.Equal(new[] { "千代田", "議事録" }, Titles(kaigi));
			// A node's query nests three levels: the package query, then the term, then the row's
			// own text term.
			Assert.Equal("((name:docs) AND (filename:kaigi.txt)) AND (text:千代田)", kaigi.Applications[0].Comment);
			Assert.Equal(1, kaigi.Applications[0].DocumentCount);
		}

		[Fact]
		public void IndexingIsRefusedWithoutALicence()
		{
			var node = sample.Query.Applications.OfType<QueryIndexApplication>().First();
			// Both calls run without a licence and must return without throwing, leaving Results
			// empty and the index's 4 documents untouched.
			sample.Query.CreateDocumentIndex(null);
			node.CreateDocumentIndex(null);

			Assert.Empty(sample.Query.Results);
			Assert.Empty(node.Results);
			Assert.Equal(4, sample.Query.IndexManager.NumDocs);
		}

		[Fact]
		public void EmptySavedQueryFileGivesNoNodesAndAMissingOneFailsTheLoad()
		{
			var root = new VirtualApplicationPackage();
			// DataDir holds two applications. The first is a QueryIndexPackage whose saved-query
			// file is empty, so it has no children.
			root.Load(DataDir);
			Assert.Equal(2, root.Applications.Count);
			Assert.Empty(((QueryIndexPackage)root.Applications[0]).Applications);

			// Loading a folder that holds no saved-query file must throw FileNotFoundException
			// instead of yielding an empty package.
			Assert.Throws<FileNotFoundException>(() => new QueryIndexPackage().Load(Path.Combine(DataDir, "missing")));
		}
	}
}
