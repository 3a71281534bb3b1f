/*
 * Checks that SugarCrmIndexManager turns index documents into SugarCrmStandIn entries, with their
 * relationship links and uploaded files. Folder copies a data folder into a unique temp folder and
 * rewrites the fixed server address in every file to the host's base URL. IndexManager then
 * deserializes index-module.txt, creates the module that file names and loads it. Documents are
 * built from name/value pairs through the manager's own factories and written through a writer,
 * and results are read back from the host's Entries, Links and Files. RecordingMonitor captures
 * per-document status reports so a failing write can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AboutIndexManager;
using AboutPlugin;
using AboutSugarCrm;
using StandIns;
using Xunit;

namespace About.Tests.SugarCrm
{
    public class SugarCrmIndexManagerTests : IDisposable
    {
        static string DataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "SugarCrm");

        readonly StandInHost m_host = new StandInHost(0, new SugarCrmStandIn());
        readonly SugarCrmStandIn m_sugar;
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "sugarcrm-" + Guid.NewGuid().ToString("N"));

        public SugarCrmIndexManagerTests()
        {
            m_sugar = m_host.Get<SugarCrmStandIn>();
        }

        public void Dispose()
        {
            m_host.Dispose();
            if (Directory.Exists(m_folder)) Directory.Delete(m_folder, true);
        }

        /// <summary>A copy of a data folder whose settings point at the stand-in.</summary>
        string Folder(string name)
        {
            string source = Path.Combine(DataDir, name);
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Cutting source.Length + 1 characters removes the source folder and its
                // separator, so subfolders are kept under m_folder.
                string target = Path.Combine(m_folder, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // Every file is rewritten as text with the fixed server address in its settings
                // replaced by this host's base URL.
                File.WriteAllText(target, File.ReadAllText(file).Replace("http://127.0.0.1:8090/", m_host.BaseUrl));
            }
            // Returns m_folder itself, not a subfolder, so the copied contents sit directly in it;
            // a second call in the same test writes into the same folder.
            return m_folder;
        }

        SugarCrmIndexManager IndexManager()
        {
            var cm = new SimpleConfigManager(Folder("indexmanager"));
            // index-module.txt holds the IndexManagerSettings, whose Module names the index
            // manager type to create.
            var settings = (IndexManagerSettings)cm.Deserialize(typeof(IndexManagerSettings), "index-module.txt");
            var im = (SugarCrmIndexManager)cm.CreateModuleInstance(settings.Module);
            // No login happens here: the refused-login test loads without any user and fails only
            // at AddDocument.
            im.Load(m_folder, cm, settings, "text");
            return im;
        }

        static IAboutDocument Document(IAboutIndexManager im, params string[] nameValues)
        {
            var doc = im.CreateDocument();
            // Takes the arguments as name/value pairs, each stored and analyzed; an odd count
            // would read past the end of the array.
            for (int i = 0; i < nameValues.Length; i += 2)
                doc.Add(im.CreateField(nameValues[i], nameValues[i + 1], DocumentField.FieldStore.YES, DocumentField.FieldIndex.ANALYZED));
            return doc;
        }

        [Fact]
        public void Documents_become_entries_with_their_relationships_and_scan_data()
        {
            // The user must exist before the first write, because login is checked when documents
            // are written.
            m_sugar.AddUser("admin", "secret");
            string account = m_sugar.SetEntry("Accounts", new Dictionary<string, string> { ["name"] = "Example Co." });
            var im = IndexManager();
            var scan = new byte[] { 0xFB, 0xEF, 0xBE, 0x00, 0x3F };
            // "account" holds the id of an existing Accounts entry and becomes a link, while
            // "unmapped" has no mapping and must not reach the entry.
            var doc = Document(im, "title", "見積書", "account", account, "unmapped", "x");
            doc.Add(im.CreateFileField("scan", scan, "scan.zip", DateTime.Now, scan.Length, DocumentField.FieldStore.YES));

            var writer = im.CreateWriter(true);
            writer.AddDocument(doc);
            writer.AddDocument(Document(im, "title", "請求書"));
            // Entries appear in the order the documents were added, as the name check below shows.
            writer.Close();

            var entries = m_sugar.Entries("Documents");
            Assert.Equal(new[] { "見積書", "請求書" }, entries.Select(e => e["name"]));
            Assert.False(entries[0].ContainsKey("unmapped"));
            // Links are keyed "module|entry id|relationship" and hold the linked ids.
            Assert.Equal(new[] { account }, m_sugar.Links["Documents|" + entries[0]["id"] + "|accounts"]);
            // Files are keyed by the field name "scandata" and then by the owning entry's id.
            var file = m_sugar.Files["scandata"][entries[0]["id"]];
            Assert.Equal("scan.zip", file["filename"]);
            Assert.Equal(scan, Convert.FromBase64String(file["file"]));
        }

        [Fact]
        public void With_NewWithId_a_deleted_record_comes_back_and_a_missing_id_is_created_under_that_id()
        {
            m_sugar.AddUser("admin", "secret");
            // An existing entry marked deleted, stored under a fixed id.
            m_sugar.SetEntry("Documents", new Dictionary<string, string> { ["id"] = "doc-1", ["name"] = "old", ["deleted"] = "1" });
            var im = IndexManager();

            // The assertions run without Close, so each document reaches the server as soon as it
            // is added.
            var writer = im.CreateWriter(false);
            // docid becomes the entry id: doc-1 already exists, so it is restored with the new
            // name and deleted set to "0". doc-2 does not exist, so it is created under that id.
            writer.AddDocument(Document(im, "docid", "doc-1", "title", "restored"));
            writer.AddDocument(Document(im, "docid", "doc-2", "title", "new"));

            var entries = m_sugar.Entries("Documents").ToDictionary(e => e["id"]);
            Assert.Equal(new[] { "doc-1", "doc-2" }, entries.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "restored", "0" }, new[] { entries["doc-1"]["name"], entries["doc-1"]["deleted"] });
            Assert.Equal(new[] { "new", "0" }, new[] { entries["doc-2"]["name"], entries["doc-2"]["deleted"] });
        }

        [Fact]
        public void A_refused_login_fails_the_write_and_is_reported_to_the_status_monitor()
        {
            var im = IndexManager();   // no user "admin" on the server
            var monitor = new RecordingMonitor();
            ((IAboutStatusSource)im).StatusMonitor = monitor;

            var writer = im.CreateWriter(true);
            // The message joins a fixed Japanese prefix with the server's description of the
            // invalid session.
            var e = Assert.Throws<Exception>(() => writer.AddDocument(Document(im, "title", "見積書")));

            Assert.Equal("レコードを登録することができません。 The session ID is invalid", e.Message);
            var report = Assert.Single(monitor.Reports);
            // Item3 is the status, -1 for this failure, and Item1 is the failed document with its
            // title already mapped to "name".
            Assert.Equal(-1, report.Item3);
            Assert.Equal("見積書", report.Item1.Get("name"));
            // Nothing is stored when the write fails.
            Assert.Empty(m_sugar.Entries("Documents"));
        }

        [Fact]
        public void Plugin_command_sends_the_applications_documents_to_SugarCRM()
        {
            m_sugar.AddUser("admin", "secret");
            var app = new IndexApplication();
            app.Load(Folder("app"));
            // Builds the application's index from the copied "app" folder, which gives the command
            // documents to send.
            app.CreateDocumentIndex(null);
            var folder = new SugarCrmPluginCommandFolder();
            folder.Open(app, null);

            // The "tosugar" command is fetched from the folder opened on the application, and Exec
            // sends the application's documents.
            folder.GetCommand("tosugar").Exec(app, app.IndexManager, null);

            // Sorted by name because the order of sending is not asserted.
            var entries = m_sugar.Entries("Documents").OrderBy(e => e["name"]).ToList();
            Assert.Equal(new[] { "notes.txt", "report.txt" }, entries.Select(e => e["name"]));
            // file_size_c holds each file's size as a string, while "path" is left out of the
            // entry.
            Assert.Equal(new[] { "14", "17" }, entries.Select(e => e["file_size_c"]));
            Assert.False(entries[1].ContainsKey("path"));
        }

        class RecordingMonitor : IAboutStatusMonitor
        {
            /// <summary>
            /// Each report holds the document, the result text and the status from the
            /// single-document UpdateStatus; the other overloads record nothing.
            /// </summary>
            public List<Tuple<IAboutDocument, string, int>> Reports = new List<Tuple<IAboutDocument, string, int>>();
            public void OpenMonitor(IAboutConfigManager cm, StatusMonitorSettings settings) { }
            public void CloseMonitor() { }
            public void UpdateStatus(IAboutDocument doc, string process, string result, int status, Exception ex) { Reports.Add(Tuple.Create(doc, result, status)); }
            public void UpdateStatus(List<IAboutDocument> docs) { }
            public void UpdateStartStatus(List<IAboutDocument> docs) { }
            public bool SilentMode { get; set; }
        }
    }
}
