/*
 * Runs each index manager plug-in of samples/indexmanagers on the sample documents and checks what
 * it wrote. The cases are security lists, encrypted fields, routing by contract, CSV output,
 * copying between indexes, a command index, a status log, and the messages for faulty settings or
 * documents. Sample copies the shared documents and index settings into root once per test, then
 * the job's folder. Run builds the plug-in that module.txt names and indexes. Plain opens a
 * folder's index with FileSystemIndexManager directly, so a test can see the stored fields without
 * the job's manager in between. Dispose deletes root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AboutIndexManager;
using AboutPlugin;
using Xunit;

namespace About.Tests.IndexManagers
{
	/// <summary>
	/// Each test copies samples/index (its plug-in files and docs) and one folder of samples/indexmanagers into a temporary folder (keeping
	/// their layout) and runs the plug-in its module.txt names, as the console does.
	/// </summary>
	public class IndexManagersTests : IDisposable
	{
		/// <summary>
		/// One GUID-named root per test instance, so tests never share copies.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), "about-managers-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			try { Directory.Delete(root, true); } catch (IOException) { }
		}

		/// <summary>The sample folder of a job, copied beside the sample documents.</summary>
		string Sample(string job)
		{
			// The shared part is copied only on the first Sample call. A later job in the same
			// test reuses it, including any index already written there.
			if (!Directory.Exists(Path.Combine(root, "index")))
			{
				Samples.CopyFolder(Path.Combine(Samples.Folder, "index", "docs"), Path.Combine(root, "index", "docs"));
				File.Copy(Path.Combine(Samples.Folder, "index", "module.txt"), Path.Combine(root, "index", "module.txt"));
				File.Copy(Path.Combine(Samples.Folder, "index", "application-settings.txt"), Path.Combine(root, "index", "application-settings.txt"));
			}
			string folder = Path.Combine(root, "indexmanagers", job);
			Samples.CopyFolder(Path.Combine(Samples.Folder, "indexmanagers", job), folder);
			return folder;
		}

		/// <summary>Creates the plug-in of module.txt by type, loads the folder and indexes it.</summary>
		static IAboutPlugin Run(string folder, bool noErrors = true)
		{
			var cm = new SimpleConfigManager(folder);
			var info = (PluginInfo)cm.Deserialize(typeof(PluginInfo), "module.txt");
			// CreateModuleInstance builds the plug-in named by module.txt's Module entry.
			var app = (IAboutPlugin)cm.CreateModuleInstance(info.Module);
			app.Load(folder);
			app.CreateDocumentIndex(null);
			if (noErrors)
			{
				// With noErrors false, failures stay in Results for the caller to read, as the
				// renamed transporter source case does.
				Assert.All(app.Results, r => Assert.Null(r.e));
			}
			return app;
		}

		static string[] FileNames(IAboutResponse response)
		{
			// Sorted by name so the assertions do not depend on hit order.
			return response.Documents.Select(d => d.Get("filename")).OrderBy(n => n).ToArray();
		}

		static FileSystemIndexManager Plain(string folder)
		{
			var im = new FileSystemIndexManager();
			// Opens the folder's index with FileSystemIndexManager, default settings and text as
			// default field, so results show the fields as stored.
			im.Load(folder, new SimpleConfigManager(folder), new IndexManagerSettings(), "text");
			return im;
		}

		[Fact]
		public void SecurityWriterIndexesOnlyTheDocumentsItsListSelects()
		{
			string folder = Sample("security");
			IAboutPlugin app = Run(folder);

			Assert.IsType<SecurityIndexManager>(app.IndexManager);
			// The black list keeps two of the four documents, english.txt and memo.txt.
			Assert.Equal(2, app.IndexManager.NumDocs);
			Assert.Equal(new[] { "english.txt", "memo.txt" }, FileNames(app.IndexManager.CreateSearcher().Query("name:docs", "", false)));

			// A white list indexes the listed documents only.
			string settings = Path.Combine(folder, "securityindexmanager-settings.txt");
			// Turning the same list into a WhiteList indexes the other two documents instead.
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("BlackList", "WhiteList"));
			Assert.Equal(new[] { "kaigi.txt", "meishi.txt" }, FileNames(Run(folder).IndexManager.CreateSearcher().Query("name:docs", "", false)));

			// Without its settings file the writer indexes every document.
			File.Delete(settings);
			Assert.Equal(4, Run(folder).IndexManager.NumDocs);
		}

		[Fact]
		public void CryptoFieldsAreStoredEncryptedAndFoundByQueryUnderTheirNames()
		{
			string folder = Sample("crypto");
			IAboutPlugin app = Run(folder);

			IAboutResponse found = app.IndexManager.CreateSearcher().Query("name:docs AND 名刺", "", false);
			Assert.Equal(1, found.NumFound);
			IAboutDocument doc = found.Documents[0];
			Assert.Equal("meishi.txt", doc.Get("filename"));
			Assert.Equal("docs", doc.Get("name"));
			Assert.Null(doc.Get("path"));
			Assert.Equal(1, app.IndexManager.CreateSearcher().Query("filename:meishi.txt", "", false).NumFound);

			// Read without the crypto manager: the file name is only there encrypted, the source under its key.
			IAboutDocument raw = Plain(folder).CreateSearcher().Query("source:docs AND 名刺", "", false).Documents[0];
			Assert.Null(raw.Get("filename"));
			Assert.Null(raw.Get("name"));
			Assert.Equal("docs", raw.Get("source"));
			// The encrypted name is stored as a binary field filename_enc, and its UTF-8 decoding
			// must not contain the plain name.
			var binary = (IAboutBinaryFile)raw.Fields.Single(f => f.Name == "filename_enc");
			Assert.DoesNotContain("meishi", System.Text.Encoding.UTF8.GetString(binary.BinaryValue));
		}

		[Fact]
		public void MultiServiceRoutesEachDocumentToItsServersIndexAndQueriesThemAll()
		{
			string folder = Sample("multiservice");
			IAboutPlugin app = Run(folder);

			// The A001 index holds four documents and the others index holds memo.txt. The
			// manager's searcher queries both and finds memo under contracts A001 and B002.
			Assert.Equal(4, Plain(Path.Combine(folder, "A001")).NumDocs);
			Assert.Equal(new[] { "memo.txt" }, FileNames(Plain(Path.Combine(folder, "others")).CreateSearcher().Query("name:sub", "", false)));
			IAboutResponse both = app.IndexManager.CreateSearcher().Query("memo", "", false);
			Assert.Equal(2, both.NumFound);
			Assert.Equal(new[] { "A001", "B002" }, both.Documents.Select(d => d.Get("contract")).OrderBy(c => c).ToArray());

			// A second writer of the same manager opens the server's index again instead of reusing the closed writer.
			IAboutWriter writer = app.IndexManager.CreateWriter(false);
			IAboutDocument doc = app.IndexManager.CreateDocument();
			doc.Add(app.IndexManager.CreateField("service", "meishi", DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
			doc.Add(app.IndexManager.CreateField("contract", "A001", DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
			writer.AddDocument(doc);
			writer.Close();
			// The added document with contract A001 lands in A001's index, which grows from 4 to
			// 5.
			Assert.Equal(5, Plain(Path.Combine(folder, "A001")).NumDocs);
		}

		[Fact]
		public void CsvFileWriterWritesALinePerDocumentAndBinaryFieldsAsFilesBesideIt()
		{
			string folder = Sample("csvfile");
			IAboutPlugin app = Run(folder);
			IAboutWriter writer = app.IndexManager.CreateWriter(false);
			IAboutDocument card = app.IndexManager.CreateDocument();
			// The comma in the value makes the writer quote it. The binary field is saved as
			// card.jpg in the output folder, and its column holds that path.
			card.Add(app.IndexManager.CreateField("filename", "card, front", DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
			card.Add(app.IndexManager.CreateFileField("image", new byte[] { 1, 2, 3 }, "card.jpg", DateTime.Now, 3, DocumentField.FieldStore.YES));
			writer.AddDocument(card);
			writer.Close();

			string output = Path.Combine(folder, "CsvFileIndexManagerOutput");
			string[] lines = File.ReadAllLines(Path.Combine(output, "result.csv"));
			Assert.Equal("ファイル名,サイズ,画像", lines[0]);
			// Both the run and this second writer write to result.csv, yet the header line appears
			// only once.
			Assert.Single(lines, l => l == lines[0]);
			var files = Directory.GetFiles(Path.Combine(root, "index", "docs"), "*", SearchOption.AllDirectories).Select(f => new FileInfo(f));
			Assert.Equal(files.Select(f => f.Name + "," + f.Length + ",").OrderBy(l => l), lines.Skip(1).Take(4).OrderBy(l => l));
			Assert.Equal("\"card, front\",," + Path.Combine(output, "card.jpg"), lines.Last());
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(output, "card.jpg")));
		}

		[Fact]
		public void TransporterCopiesTheHitsOfAnotherIndexPageByPageIntoItsOwn()
		{
			string folder = Sample("transporter");
			// Indexes root/index first, since that is the index the transporter copies from.
			Run(Path.Combine(root, "index"));
			IAboutPlugin app = Run(folder);

			// Two of the four are copied, meishi then memo in filename order, and the source still
			// holds all four.
			Assert.Equal(2, app.IndexManager.NumDocs);
			IAboutResponse copied = app.IndexManager.CreateSearcher().Query("name:docs", "filename", false);
			Assert.Equal(new[] { "meishi.txt", "memo.txt" }, copied.Documents.Select(d => d.Get("filename")).ToArray());
			Assert.Equal("サンプル文書", copied.Documents[0].Get("appname"));
			Assert.Equal(4, Plain(Path.Combine(root, "index")).NumDocs);
		}

		[Fact]
		public void DocumentCommandSearchesTheRootIndexAndItsTransporterCommandIndexesTheWrittenDocuments()
		{
			string folder = Sample("documentcommand");
			// Writes root.txt into the job folder's own index before the run, using
			// CreateWriter(true).
			FileSystemIndexManager rootIndex = Plain(folder);
			IAboutWriter rootWriter = rootIndex.CreateWriter(true);
			IAboutDocument rootDoc = rootIndex.CreateDocument();
			rootDoc.Add(rootIndex.CreateField("filename", "root.txt", DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
			rootWriter.AddDocument(rootDoc);
			rootWriter.Close();

			IAboutPlugin app = Run(folder);

			// The command index under folder/command receives the four sample documents, while the
			// app's searcher still finds root.txt.
			IAboutResponse handed = Plain(Path.Combine(folder, "command")).CreateSearcher().Query("name:docs", "", false);
			Assert.Equal(new[] { "english.txt", "kaigi.txt", "meishi.txt", "memo.txt" }, FileNames(handed));
			Assert.Equal(new[] { "root.txt" }, FileNames(app.IndexManager.CreateSearcher().Query("filename:root.txt", "", false)));
		}

		[Fact]
		public void MeishiRequestStatusMonitorAppendsADailyUtf16TsvLine()
		{
			string folder = Sample("statusmonitor");
			var cm = new SimpleConfigManager(folder);
			var module = new PluginModule { Path = "AboutIndexManager.dll", Type = "AboutIndexManager.MeishiRequestStatusMonitor", Config = "statusmonitor-settings.txt" };
			var monitor = (IAboutStatusMonitor)cm.CreateModuleInstance(module);
			monitor.OpenMonitor(cm, (StatusMonitorSettings)cm.Deserialize(typeof(StatusMonitorSettings), module.Config));
			var im = new SimpleIndexManager();
			IAboutDocument doc = im.CreateDocument();
			doc.Add(im.CreateField("requestid", "R-12", DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
			doc.Add(im.CreateField("name", "山田太郎", DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));

			// Passing an exception makes the result column read 失敗 (failed). The message's
			// trailing newline does not appear in its field, and the exception text fills the
			// detail column.
			monitor.UpdateStatus(doc, "登録", "完了" + Environment.NewLine, 1, new Exception("接続できません"));

			// The log is named MeishiRequest_<today as yyyyMMdd>.log under logs.
			string log = Path.Combine(folder, "logs", "MeishiRequest_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
			string[] lines = File.ReadAllLines(log, System.Text.Encoding.Unicode);
			Assert.Equal("処理日時\t種類\t結果\t結果内容\tリクエストID\t氏名\t詳細", lines[0]);
			Assert.EndsWith("\t登録\t失敗\t完了\tR-12\t山田太郎\t接続できません", lines[1]);
			// FF FE is the UTF-16 little-endian byte order mark, which matches the
			// Encoding.Unicode used to read the lines.
			Assert.Equal(new byte[] { 0xFF, 0xFE }, File.ReadAllBytes(log).Take(2));
		}

		static IAboutIndexManager Manager(string folder)
		{
			// Builds the index manager that the folder's settings name, through
			// SimpleApplication.CreateIndexManager with text as default field.
			return SimpleApplication.CreateIndexManager(folder, new SimpleConfigManager(folder), null, "text");
		}

		static void WriteXml(string file, string xml)
		{
			// Prefixes the given root element with a UTF-8 XML declaration.
			File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + xml);
		}

		[Fact]
		public void MistakesInSettingsAndDocumentsAreReportedAsTheManagersCheckThem()
		{
			// A document without a contract id has no server.
			IAboutIndexManager multi = Manager(Sample("multiservice"));
			IAboutDocument doc = multi.CreateDocument();
			doc.Add(multi.CreateField("service", "meishi", DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
			// With no contract field, AddDocument has no index to route the document to, so it
			// throws this message.
			Assert.Equal("ドキュメントに契約IDが指定されていません。", Assert.Throws<Exception>(() => multi.CreateWriter(true).AddDocument(doc)).Message);

			// A document source that transporter-settings.txt does not name.
			string transporter = Sample("transporter");
			File.WriteAllText(Path.Combine(transporter, "application-settings.txt"),
				File.ReadAllText(Path.Combine(transporter, "application-settings.txt")).Replace("<Name>meishi</Name>", "<Name>other</Name>"));
			// After the source is renamed to other, the transporter setting no longer matches. The
			// run reports the error in Results instead of throwing, hence noErrors false.
			Assert.Equal("otherに対応する定義がTransporterSettingsにありません。", Run(transporter, false).Results.Single().e.Message);

			// CSV output without columns (no FieldSettings in index-module.txt).
			string csv = Sample("csvfile");
			WriteXml(Path.Combine(csv, "index-module.txt"), "<IndexManagerSettings><Module><Path>AboutIndexManager.dll</Path><Type>AboutIndexManager.CsvFileIndexManager</Type></Module></IndexManagerSettings>");
			// CreateWriter throws when the settings give no fields.
			Assert.Equal("フィールドの設定が不足しています。", Assert.Throws<Exception>(() => Manager(csv).CreateWriter(true)).Message);

			// A root index module that is no index manager.
			string command = Sample("documentcommand");
			WriteXml(Path.Combine(command, "index-module.txt"), "<IndexManagerSettings><Module><Path>AboutIndexManager.dll</Path><Type>AboutIndexManager.DocumentCommandIndexManager</Type><Config>root-index.txt</Config></Module></IndexManagerSettings>");
			WriteXml(Path.Combine(command, "root-index.txt"), "<IndexManagerSettings><Module><Path>AboutPlugin.dll</Path><Type>AboutPlugin.IndexApplication</Type></Module></IndexManagerSettings>");
			// The root module names IndexApplication, which is not an index manager, so Manager
			// already throws while building it.
			Assert.Equal("オリジナルのインデックスマネージャーをインスタンス化できません。", Assert.Throws<Exception>(() => Manager(command)).Message);

			// CsvSearcher's fixed development file (C:\public\IndexMnager\...) is not there.
			Assert.Throws<FileNotFoundException>(() => new CsvIndexManager().CreateSearcher().Query("", "", false));
		}
	}
}
