/*
 * Indexes a copy of samples/index once per test class by running AboutConsole.exe under mono, then
 * checks that index through FileSystemIndexManager. The checks cover plain and Japanese word
 * queries, sorted and paged range queries, deletion, re-adding stored fields, the licence document
 * limit and unparsable queries. SampleIndexFixture is shared through IClassFixture. Tests that
 * write take a private Copy so the shared index stays as the console left it, and Dispose removes
 * every folder NewFolder handed out. Two tests build their own folders and run the console through
 * ConsoleTests.RunConsole.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using AboutIndexManager;
using AboutPlugin;
using Xunit;

namespace About.Tests.IndexManager
{
	/// <summary>
	/// Runs the console (AboutConsole.exe under Mono) once on a copy of samples/index, whose files get fixed dates
	/// first; the tests then read the index it wrote through 006's classes.
	/// </summary>
	public class SampleIndexFixture : IDisposable
	{
		/// <summary>
		/// The folder the console indexed; tests read it, and only Copy writes beside it.
		/// </summary>
		public readonly string Folder;
		readonly List<string> folders = new List<string>();
		/// <summary>
		/// The first console line starting with "file count", or null if the console never printed
		/// one.
		/// </summary>
		public readonly string CountLine;

		static readonly string[] Files = { "docs/meishi.txt", "docs/kaigi.txt", "docs/english.txt", "docs/sub/memo.txt" };
		/// <summary>
		/// Last-write times for Files, matched by index, in the yyyyMMddHHmmss form that lastupdate
		/// range queries use. For example, kaigi.txt gets 20200710000000, the value
		/// DeleteRemovesTheDocument deletes by.
		/// </summary>
		public static readonly string[] Dates = { "20200315000000", "20200710000000", "20210105000000", "20190920000000" };

		public SampleIndexFixture()
		{
			string baseDir = AppDomain.CurrentDomain.BaseDirectory;
			string sample = Path.Combine(Samples.Folder, "index");
			Folder = NewFolder();
			// Copies only the four documents and the two settings files, so the console starts
			// from a folder with no index.
			foreach (string file in Files.Concat(new[] { "application-settings.txt", "module.txt" }))
			{
				string target = Path.Combine(Folder, file);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(Path.Combine(sample, file), target);
			}
			for (int i = 0; i < Files.Length; i++)
			{
				// Fixed dates make lastupdate values, range hits and sort order the same on every
				// run.
				File.SetLastWriteTime(Path.Combine(Folder, Files[i]), DateTime.ParseExact(Dates[i], "yyyyMMddHHmmss", null));
			}

			// Runs the console under mono from the test output folder. Output is read as UTF-8,
			// and input is redirected so the fixture can close it once the count line arrives.
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(baseDir, "AboutConsole.exe") + "\" /p:" + Folder + " /w:NEW")
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				StandardOutputEncoding = Encoding.UTF8,
				WorkingDirectory = baseDir,
			};
			// MONO_IOMAP=all lets mono match paths case-insensitively and with either separator.
			// LANG=C.UTF-8 gives the child a UTF-8 locale.
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["LANG"] = "C.UTF-8";
			using (var process = Process.Start(psi))
			{
				string line;
				// Reading stops at the first count line; the rest of the output is left unread.
				while ((line = process.StandardOutput.ReadLine()) != null)
				{
					if (line.StartsWith("file count"))
					{
						CountLine = line;
						break;
					}
				}
				process.StandardInput.Close();
				// Waits at most 60 seconds, and a console still running after that is not killed.
				process.WaitForExit(60000);
			}
		}

		string NewFolder()
		{
			// Each folder gets a GUID name and is recorded so that Dispose can delete it.
			string folder = Path.Combine(Path.GetTempPath(), "about-index-" + Guid.NewGuid().ToString("N"));
			folders.Add(folder);
			return folder;
		}

		public void Dispose()
		{
			foreach (string folder in folders)
			{
				// A folder that fails to delete with an IOException is skipped, so the remaining
				// folders are still removed.
				try { Directory.Delete(folder, true); } catch (IOException) { }
			}
		}

		/// <summary>
		/// The index manager as SimpleApplication makes it for the folder (DocumentDatabase, default field "text").
		/// </summary>
		public static FileSystemIndexManager Open(string folder)
		{
			var im = new FileSystemIndexManager();
			im.Load(folder, new SimpleConfigManager(folder), new IndexManagerSettings(), "text");
			return im;
		}

		/// <summary>
		/// A copy of the console's index for a test that changes it.
		/// </summary>
		public FileSystemIndexManager Copy()
		{
			string target = NewFolder();
			// Duplicate writes the shared index into target/DocumentDatabase, the subfolder Open
			// reads, so the copy opens just like the original.
			Open(Folder).Duplicate(null, Path.Combine(target, "DocumentDatabase"), false);
			return Open(target);
		}
	}

	public class FileSystemIndexManagerTests : IClassFixture<SampleIndexFixture>
	{
		readonly SampleIndexFixture sample;

		public FileSystemIndexManagerTests(SampleIndexFixture sample)
		{
			this.sample = sample;
		}

		static string[] FileNames(IAboutResponse response)
		{
			return response.Documents.Select(d => d.Get("filename")).ToArray();
		}

		[Fact]
		public void ConsoleIndexesTheSampleAndItsDocumentsAreFoundByFieldAndJapaneseWord()
		{
			long size = Directory.GetFiles(Path.Combine(sample.Folder, "docs"), "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
			// The expected line is built from the copied documents' total byte size, so editing a
			// sample file changes only the number, not the test.
			Assert.Equal("file count : 4  file size : " + size + "  skip file : 0", sample.CountLine);

			var im = SampleIndexFixture.Open(sample.Folder);
			Assert.Equal(4, im.NumDocs);
			Assert.Contains("lastupdate", im.GetFieldNames());
			IAboutSearcher searcher = im.CreateSearcher();

			// name:docs matches all four documents, including docs/sub/memo.txt.
			Assert.Equal(4, searcher.Query("name:docs", "", false).NumFound);
			IAboutResponse found = searcher.Query("名刺", "", false);
			Assert.Equal(new[] { "meishi.txt" }, FileNames(found));
			Assert.Equal("サンプル文書", found.Documents[0].Get("appname"));
			Assert.Equal(new[] { "kaigi.txt" }, FileNames(searcher.Query("千代田 AND 議事録", "", false)));
			Assert.Equal(new[] { "english.txt" }, FileNames(searcher.Query("ascii", "", false)));
		}

		[Fact]
		public void RangeSortedResultsArePagedByStartIndex()
		{
			// CreateSearcher(2) gives pages of two hits, while NumFound still counts every hit.
			IAboutSearcher searcher = SampleIndexFixture.Open(sample.Folder).CreateSearcher(2);

			// The 2020 range hits meishi (20200315) and kaigi (20200710), sorted ascending by
			// lastupdate.
			IAboutResponse inRange = searcher.Query("lastupdate:[20200101000000 TO 20201231235959]", "lastupdate", false);
			Assert.Equal(2, inRange.NumFound);
			Assert.Equal(new[] { "meishi.txt", "kaigi.txt" }, FileNames(inRange));

			// Sorted descending, english (2021) comes first, then kaigi. Setting StartIndex to 2
			// turns the same response to the next page: meishi, then memo (2019).
			IAboutResponse all = searcher.Query("name:docs", "lastupdate", true);
			Assert.Equal(4, all.NumFound);
			Assert.Equal(new[] { "english.txt", "kaigi.txt" }, FileNames(all));
			all.StartIndex = 2;
			Assert.Equal(new[] { "meishi.txt", "memo.txt" }, FileNames(all));
		}

		[Fact]
		public void DeleteRemovesTheDocument()
		{
			FileSystemIndexManager im = sample.Copy();
			IAboutWriter writer = im.CreateWriter(false);
			// Deletes by kaigi.txt's exact lastupdate term, and it is the only document with that
			// date.
			writer.DeleteDocuments("lastupdate", SampleIndexFixture.Dates[1]);
			writer.Close();

			IAboutSearcher searcher = im.CreateSearcher();
			Assert.Equal(0, searcher.Query("議事録", "", false).NumFound);
			Assert.Equal(3, searcher.Query("name:docs", "", false).NumFound);
		}

		[Fact]
		public void ADocumentReadBackIsWrittenAgainWithoutIndexingItsUnindexedField()
		{
			FileSystemIndexManager im = sample.Copy();
			IAboutWriter writer = im.CreateWriter(false);
			IAboutDocument doc = im.CreateDocument();
			// key is stored and indexed without analysis, so key:copyme matches it exactly. memo
			// is stored but not indexed.
			doc.Add(im.CreateField("key", "copyme", DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
			doc.Add(im.CreateField("memo", "draft", DocumentField.FieldStore.YES, DocumentField.FieldIndex.NO));
			writer.AddDocument(doc);
			writer.Close();

			// Its fields handed on to a new document, as MultiServiceIndexManager does.
			IAboutDocument copy = im.CreateDocument();
			// The found document's fields go into a fresh document. memo keeps its not-indexed
			// setting, so memo:draft stays unfindable while key:copyme now finds two.
			im.CreateSearcher().Query("key:copyme", "", false).Documents[0].Fields.ForEach(copy.Add);
			writer = im.CreateWriter(false);
			writer.AddDocument(copy);
			writer.Close();

			IAboutSearcher searcher = im.CreateSearcher();
			Assert.Equal(2, searcher.Query("key:copyme", "", false).NumFound);
			Assert.Equal(0, searcher.Query("memo:draft", "", false).NumFound);
		}

		[Fact]
		public void LicenceLimitRefusesTheDocumentPastWritingDocumentsLimit()
		{
			FileSystemIndexManager im = sample.Copy();
			// The limit is 5 on an index of 4. The first AddDocument reaches 5, the second throws,
			// and NumDocs stays 5 after Close.
			im.LoadLicense(new IndexLicenseInfo { WritingDocumentsLimit = 5 });
			IAboutWriter writer = im.CreateWriter(false);
			IAboutDocument doc = im.CreateDocument();
			doc.Add(im.CreateField("text", "追加の文書", DocumentField.FieldStore.YES, DocumentField.FieldIndex.ANALYZED));
			writer.AddDocument(doc);
			Exception refused = Assert.Throws<Exception>(() => writer.AddDocument(doc));
			Assert.Equal("インデックス作成数が制限値をこえました。", refused.Message);
			writer.Close();

			Assert.Equal(5, im.NumDocs);
		}

		/// <summary>
		/// All 5,000 in one segment (MaxBufferedDocs), so its terms don't hang on the order the folder lists its files in.
		/// </summary>
		[Fact]
		public void ConsoleIndexesAFolderOf5000FilesAndFindsEach()
		{
			string folder = Samples.Copy("index");
			File.WriteAllText(Path.Combine(folder, "filesystemindexmanager-settings.txt"),
				"<FileSystemIndexManagerSettings><MaxBufferedDocs>5000</MaxBufferedDocs></FileSystemIndexManagerSettings>");
			string docs = Path.Combine(folder, "docs");
			Directory.Delete(docs, true);
			for (int i = 0; i < 5000; i++)
			{
				// 100 a folder: Mono's IOMAP lists the folder at each new file.
				string sub = Directory.CreateDirectory(Path.Combine(docs, (i / 100).ToString())).FullName;
				File.WriteAllText(Path.Combine(sub, "f" + i + ".txt"), "文書 " + i);
			}

			// RunConsole returns the line starting with "file count". The space after 5000 rules
			// out counts such as 50000 that share the prefix.
			Assert.StartsWith("file count : 5000 ", About.Tests.Core.ConsoleTests.RunConsole("/p:" + folder + " /w:NEW", "file count"));
			IAboutSearcher searcher = SampleIndexFixture.Open(folder).CreateSearcher();
			Assert.Equal(5000, searcher.Query("name:docs", "", false).NumFound);
			Assert.Equal(new[] { "f4321.txt" }, FileNames(searcher.Query("filename:f4321", "", false)));
			// Deleted here because this folder did not come from the fixture's NewFolder.
			Directory.Delete(folder, true);
		}

		[Fact]
		public void ConsoleReadsAShiftJisTextFileAndFindsItsJapaneseWord()
		{
			string folder = Samples.Copy("index");
			// Written as Shift_JIS bytes, so finding 札幌 shows the console decoded the file in that
			// encoding. The count becomes 5 with the four samples.
			File.WriteAllBytes(Path.Combine(folder, "docs", "sjis.txt"), Encoding.GetEncoding("shift_jis").GetBytes("札幌支店の報告"));

			Assert.StartsWith("file count : 5 ", About.Tests.Core.ConsoleTests.RunConsole("/p:" + folder + " /w:NEW", "file count"));
			Assert.Equal(new[] { "sjis.txt" }, FileNames(SampleIndexFixture.Open(folder).CreateSearcher().Query("札幌", "", false)));
			Directory.Delete(folder, true);
		}

		[Fact]
		public void QueryThatDoesNotParseGivesNoResponse()
		{
			IAboutSearcher searcher = SampleIndexFixture.Open(sample.Folder).CreateSearcher();
			// An unclosed parenthesis does not throw; Query returns null.
			Assert.Null(searcher.Query("text:(名刺", "", false));
		}
	}
}
