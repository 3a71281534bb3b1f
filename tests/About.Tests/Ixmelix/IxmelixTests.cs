using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using About.Tests.HotProfile;
using AboutApplication;
using AboutPlugin;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using StandIns;
using Xunit;

namespace About.Tests.Ixmelix
{
	/// <summary>
	/// The three Ixmelix plug-ins of 002 against the SugarCRM and Ixmelix stand-ins. The result files that Ixmelix's
	/// callback receiver would write (&lt;img_uid&gt;.txt, key TAB value) are written here.
	/// </summary>
	public class IxmelixTests : IDisposable
	{
		/// <summary>
		/// CRM module names passed to SetEntry and Entries: ScanData holds scan requests and
		/// FileShares holds shared zip files.
		/// </summary>
		const string ScanData = "hmk_ScanDataContainers";
		const string FileShares = "hmk2_FileShares";
		/// <summary>
		/// Folder name inside each shared zip and the base of its file name, Profile + ".zip"; it
		/// is also the user_id sent to Ixmelix and the key prefix of m_ixmelix.Uids.
		/// </summary>
		const string Profile = "ScannedProfile_20240401_001";
		readonly StandInHost m_host = new StandInHost(0, new SugarCrmStandIn(), new IxmelixStandIn());
		readonly SugarCrmStandIn m_sugar;
		readonly IxmelixStandIn m_ixmelix;
		readonly string m_outsourcer;
		readonly PluginFolder m_folder;

		public IxmelixTests()
		{
			m_sugar = m_host.Get<SugarCrmStandIn>();
			m_ixmelix = m_host.Get<IxmelixStandIn>();
			m_sugar.AddUser("batch", "batchpass");
			m_outsourcer = m_sugar.AddUser("outsourcer", "outpass");
			m_folder = new PluginFolder("Ixmelix", "ixmelix", m_host.BaseUrl);
			// Each settings file carries a {home} token, replaced by the folder's own path so the
			// applications read and write inside this test's folder.
			foreach (string settings in Directory.GetFiles(m_folder.Path, "*-settings.txt"))
				File.WriteAllText(settings, File.ReadAllText(settings).Replace("{home}", m_folder.Path));
			// The outsourcing applications work under work/out and its archive copies, so these
			// folders must exist up front; the refusal test lists work/out/images, which would
			// throw if the folder were missing.
			foreach (string dir in new[] { "images", "idlist", "meishidata", "archive/images", "archive/idlist", "archive/meishidata" })
				Directory.CreateDirectory(m_folder["work/out/" + dir]);
		}

		public void Dispose()
		{
			m_folder.Dispose();
			m_host.Dispose();
		}

		/// <summary>
		/// Loads the plug-in from the folder and runs one batch; the run must leave exactly one
		/// entry in Results, and that entry's e must be null.
		/// </summary>
		void Run(SimpleApplication app)
		{
			app.Load(m_folder.Path);
			app.CreateDocumentIndex(null);
			Assert.Null(Assert.Single(app.Results).e);
		}

		/// <summary>
		/// Writes one result file as the callback receiver would: uid.txt in dir, each line key TAB
		/// value, given here with | for readability, so "lastname|山田" becomes "lastname\t山田".
		/// Encoding.UTF8 writes a byte-order mark first.
		/// </summary>
		static void WriteResult(string dir, string uid, string text)
		{
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, uid + ".txt"), text.Replace("|", "\t"), Encoding.UTF8);
		}

		/// <summary>The fields of each line (every field quoted, none holding a comma here).</summary>
		static List<string[]> Rows(string csv)
		{
			// Each CRLF line loses its first and last character (the outer quotes) and is split at
			// "," between quotes, so "\"a\",\"\",\"b\"" gives a, empty, b. Doubled quotes inside a
			// field stay doubled, and blank lines are dropped.
			return csv.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
				.Select(l => l.Substring(1, l.Length - 2).Split(new[] { "\",\"" }, StringSplitOptions.None)).ToList();
		}

		/// <summary>
		/// One side of a card in a request: "-" for a JSON null side, otherwise filename|img_id,
		/// e.g. ".../RT00000001.jpg|0".
		/// </summary>
		static string Side(JToken image) => image.Type == JTokenType.Null ? "-" : image["filename"] + "|" + image["img_id"];

		/// <summary>
		/// Adds a ScanData entry for request R001 of contract A001 with two cards and returns its
		/// id; count goes into both the request and the receive process counts, so a test can start
		/// either phase from zero.
		/// </summary>
		string SeedScanData(string status, string count)
		{
			return m_sugar.SetEntry(ScanData, new Dictionary<string, string>
			{
				["service_name_c"] = "hotprofile", ["contract_id_c"] = "A001", ["request_id_c"] = "R001", ["requested_path_c"] = "hotprofile/A001/R001",
				["card_count_c"] = "2", ["outsource_status_c"] = status, ["request_process_count_c"] = count, ["receive_process_count_c"] = count,
			});
		}

		/// <summary>A shared file not yet verified, assigned to the outsourcer: ScannedProfile.csv and the named images, zipped under the profile's folder.</summary>
		string SeedSharedFile(params string[] images)
		{
			// The zip is built in memory; disposing ZipOutputStream finishes the archive, and
			// IsStreamOwner = false leaves zip open for ToArray.
			var zip = new MemoryStream();
			using (var output = new ZipOutputStream(zip) { IsStreamOwner = false })
			{
				// Every image holds the four ASCII bytes "jpeg" and lives under
				// Profile/ScannedImage; ToDictionary throws if an image name repeats.
				var files = images.ToDictionary(i => Profile + "/ScannedImage/" + i, i => Encoding.ASCII.GetBytes("jpeg"));
				files[Profile + "/ScannedProfile.csv"] = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Ixmelix", "ScannedProfile.csv"));
				foreach (var file in files)
				{
					output.PutNextEntry(new ZipEntry(file.Key));
					output.Write(file.Value, 0, file.Value.Length);
				}
			}
			// A new FileShares entry with status not_verify and no attempts yet; its returned id
			// keys the zip in shareddata.
			string id = m_sugar.SetEntry(FileShares, new Dictionary<string, string>
			{
				["filename"] = Profile + ".zip", ["status_id"] = "not_verify", ["assigned_user_id"] = m_outsourcer, ["request_process_count_c"] = "0",
			});
			// Replaces the whole shareddata map, so it holds only this call's file, keyed by the
			// entry id, with the zip base64-encoded.
			m_sugar.Files["shareddata"] = new Dictionary<string, Dictionary<string, string>>
			{
				[id] = new Dictionary<string, string> { ["id"] = id, ["filename"] = Profile + ".zip", ["file"] = Convert.ToBase64String(zip.ToArray()) },
			};
			return id;
		}

		[Fact]
		public void IxmelixRequestApplication_sends_a_request_s_cards_and_records_their_uids()
		{
			// A request not started yet: the run should send its cards to Ixmelix and move the
			// request to in_progress.
			string entryId = SeedScanData("not_started", "0");

			Run(new IxmelixRequestApplication());

			var request = Assert.Single(m_ixmelix.Requests);
			Assert.Equal(new[] { "A001", "R001", "public-key", "http://127.0.0.1:" + m_host.Port + "/outsource/DataReceiver.svc/Response" },
				new[] { "client_id", "user_id", "public_key", "response_url" }.Select(k => (string)request[k]));
			string images = "http://127.0.0.1:" + m_host.Port + "/outsource/images/hotprofile/A001/R001/";
			// Three images make two cards: card 0 pairs RT00000001 (img_id 0) with back RT00000002
			// (img_id 0R), and card 1 has only RT00000003 (img_id 1) with a null back, shown as
			// "-".
			Assert.Equal(new[] { images + "RT00000001.jpg|0 " + images + "RT00000002.jpg|0R", images + "RT00000003.jpg|1 -" },
				request["images"].Select(i => Side(i["img"]["front"]) + " " + Side(i["img"]["back"])));
			Assert.Equal(new[] { "0\t" + m_ixmelix.Uids["R001|0"], "1\t" + m_ixmelix.Uids["R001|1"] },
				File.ReadAllLines(m_folder["work/data/hotprofile/A001/R001/cardid_list.txt"]));
			// The images stay in work/images while the request waits for results.
			Assert.True(File.Exists(m_folder["work/images/hotprofile/A001/R001/RT00000003.jpg"]));
			var entry = m_sugar.Entries(ScanData).Single(e => e["id"] == entryId);
			// request_process_count_c goes from 0 to 1.
			Assert.Equal(new[] { "in_progress", "in_progress", "1" }, new[] { "outsource_status_c", "status2_c", "request_process_count_c" }.Select(k => entry[k]));
		}

		[Fact]
		public void IxmelixRequestApplication_rewrites_ScannedProfile_csv_from_the_result_files()
		{
			// A request already in progress whose two cards have result files; the run should only
			// build the CSV and send nothing.
			string entryId = SeedScanData("in_progress", "0");
			File.WriteAllText(m_folder["work/data/hotprofile/A001/R001/cardid_list.txt"], "0\tuid-a\r\n1\tuid-b\r\n");
			Directory.CreateDirectory(m_folder["work/images/hotprofile/A001/R001"]);
			WriteResult(m_folder["work/response/A001/R001"], "uid-a", "lastname|山田\r\nfirstname|太郎\r\ncompany|山田商事\r\naddress1|東京都千代田区\r\nhand_written_date|2024-04-01\r\n");
			// uid-b has an empty lastname, the case that gives its row the notice checked below.
			WriteResult(m_folder["work/response/A001/R001"], "uid-b", "lastname|\r\n");

			Run(new IxmelixRequestApplication());

			Assert.Empty(m_ixmelix.Requests);
			var rows = Rows(File.ReadAllText(m_folder["work/data/hotprofile/A001/R001/ScannedProfile.csv"]));
			// Every row has 41 fields; row 0 is the header, and rows 1 and 2 follow the
			// cardid_list order.
			Assert.Equal(41, rows[0].Length);
			// Row 1 gets lastname, firstname, company and address1 in fields 1, 2, 5 and 12, an
			// empty field 37, its card id T1 in 38 and hand_written_date in 39.
			Assert.Equal(new[] { "山田", "太郎", "山田商事", "東京都千代田区", "", "T1", "2024-04-01" }, new[] { 1, 2, 5, 12, 37, 38, 39 }.Select(i => rows[1][i]));
			// Row 2, with no lastname, keeps field 1 empty and gets the fixed non-billing notice
			// in field 37 and T2 in 38.
			Assert.Equal(new[] { "", "規定の項目をデータ化できなかったため本名刺は課金対象外となります。", "T2" }, new[] { 1, 37, 38 }.Select(i => rows[2][i]));
			// Once the CSV is written, the request's image folder is deleted.
			Assert.False(Directory.Exists(m_folder["work/images/hotprofile/A001/R001"]));
			var entry = m_sugar.Entries(ScanData).Single(e => e["id"] == entryId);
			Assert.Equal(new[] { "received", "1" }, new[] { "outsource_status_c", "receive_process_count_c" }.Select(k => entry[k]));
		}

		[Fact]
		public void IxmelixRequestApplication_doubles_a_quote_of_a_result_value_in_ScannedProfile_csv()
		{
			SeedScanData("in_progress", "0");
			File.WriteAllText(m_folder["work/data/hotprofile/A001/R001/cardid_list.txt"], "0\tuid-a\r\n1\tuid-b\r\n");
			// The company value holds two double quotes.
			WriteResult(m_folder["work/response/A001/R001"], "uid-a", "lastname|山田\r\ncompany|ABC\"山田\"商事\r\n");
			WriteResult(m_folder["work/response/A001/R001"], "uid-b", "lastname|鈴木\r\n");

			Run(new IxmelixRequestApplication());

			string csv = File.ReadAllText(m_folder["work/data/hotprofile/A001/R001/ScannedProfile.csv"]);
			// Fields 1 to 5 of row 1: the lastname, three empty fields, then the company with each
			// quote doubled, as CSV quoting requires.
			Assert.Contains("\"山田\",\"\",\"\",\"\",\"ABC\"\"山田\"\"商事\",", csv);
		}

		[Fact]
		public void IxmelixOutsourcingRequestApplication_refuses_a_shared_file_holding_a_non_image_file()
		{
			// memo.txt is not an image, so the whole shared file is refused.
			string id = SeedSharedFile("F1.jpg", "memo.txt");

			Run(new IxmelixOutsourcingRequestApplication());

			Assert.Empty(m_ixmelix.Requests);
			var entry = m_sugar.Entries(FileShares).Single(e => e["id"] == id);
			// The refusal still counts as an attempt: status error and request_process_count_c 1,
			// with nothing unpacked into work/out/images.
			Assert.Equal(new[] { "error", "1" }, new[] { "status_id", "request_process_count_c" }.Select(k => entry[k]));
			Assert.Empty(Directory.GetFileSystemEntries(m_folder["work/out/images"]));
		}

		[Fact]
		public void IxmelixOutsourcingEntryApplication_completes_a_shared_file_sent_by_the_outsourcing_request()
		{
			string id = SeedSharedFile("F1.jpg", "B1.jpg", "F2.jpg");
			// count_c of 3 is given to the entry seeded above, matched by its id.
			m_sugar.SetEntry(FileShares, new Dictionary<string, string> { ["id"] = id, ["count_c"] = "3" });

			// The request: the third row names no image, so Ixmelix refuses that card and the reply is kept under error/.
			Run(new IxmelixOutsourcingRequestApplication());
			var request = Assert.Single(m_ixmelix.Requests);
			// The outsourcing request uses the fixed client_id "hammock" and the profile folder
			// name as user_id.
			Assert.Equal(new[] { "hammock", Profile }, new[] { "client_id", "user_id" }.Select(k => (string)request[k]));
			// Image URLs drop the ScannedImage folder: Profile/F1.jpg under /outsource/images/.
			Assert.Equal("http://127.0.0.1:" + m_host.Port + "/outsource/images/" + Profile + "/F1.jpg", (string)request["images"][0]["img"]["front"]["filename"]);
			// Only cards 0 and 1 got uids; the list lives under the profile folder and the entry
			// id.
			Assert.Equal(new[] { "0\t" + m_ixmelix.Uids[Profile + "|0"], "1\t" + m_ixmelix.Uids[Profile + "|1"] },
				File.ReadAllLines(m_folder["work/out/idlist/" + Profile + "/" + id + "/ixmelixid_list.txt"]));
			// The reply kept under error/ names img_id 2, the refused third card.
			Assert.Contains("\"img_id\":\"2\"", File.ReadAllText(Assert.Single(Directory.GetFiles(m_folder["error"]))));
			Assert.Equal("under_verification", m_sugar.Entries(FileShares).Single(e => e["id"] == id)["status_id"]);

			// The results Ixmelix posts back, then the entry batch.
			string results = m_folder["work/out/meishidata/" + Profile];
			// Card 0's result splits the address into address1 and address2.
			WriteResult(results, m_ixmelix.Uids[Profile + "|0"], "lastname|山田\r\naddress1|東京都千代田区\r\naddress2|丸の内1-1\r\nhand_written_date|2024-04-01\r\n");
			// Card 1's result carries a MsgId, and below, its row's lastname and date fields stay
			// empty.
			WriteResult(results, m_ixmelix.Uids[Profile + "|1"], "lastname|鈴木\r\nMsgId|W101001\r\n");
			Run(new IxmelixOutsourcingEntryApplication());

			// The entry batch writes the completed zip back into shareddata under the same id and
			// file name.
			var shared = m_sugar.Files["shareddata"][id];
			Assert.Equal(Profile + ".zip", shared["filename"]);
			var zip = new ZipFile(new MemoryStream(Convert.FromBase64String(shared["file"])));
			// Images come back in the zip, B1.jpg included.
			Assert.NotNull(zip.GetEntry(Profile + "/ScannedImage/B1.jpg"));
			string csv;
			using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry(Profile + "/ScannedProfile.csv")), Encoding.UTF8))
				csv = reader.ReadToEnd();
			var rows = Rows(csv);
			// The rebuilt header ends with an added column named 手書きメモ.
			Assert.Equal("手書きメモ", rows[0].Last());
			// address1 and address2 are joined with an ideographic space (U+3000), and in this
			// CSV's layout the date sits in field 37.
			Assert.Equal(new[] { "山田", "東京都千代田区　丸の内1-1", "2024-04-01" }, new[] { 1, 12, 37 }.Select(i => rows[1][i]));
			// Row 2, whose result has a MsgId, keeps its lastname and date fields empty.
			Assert.Equal(new[] { "", "" }, new[] { 1, 37 }.Select(i => rows[2][i]));
			// Row 3, the refused card with no result, keeps the lastname of the bundled CSV.
			Assert.Equal("元の姓3", rows[3][1]);
			Assert.Equal("verified", m_sugar.Entries(FileShares).Single(e => e["id"] == id)["status_id"]);
			// After completion, the images, results and id list move under archive, so the live
			// idlist folder of the profile is gone.
			Assert.Equal(new[] { true, true, true, false }, new[] { "archive/images/", "archive/meishidata/", "archive/idlist/", "idlist/" }
				.Select(d => Directory.Exists(m_folder["work/out/" + d + Profile])));
		}
	}
}
