/*
 * Runs the AboutApplication plug-ins end to end against an in-process StandInHost that serves a
 * SugarCrmStandIn and a HotProfileStandIn. xUnit builds a new instance for each test, so each test
 * gets a fresh host, seeded by the constructor and torn down by Dispose. The scan-data tests
 * follow one path. SeedRequest stores a request entry with its zip in m_sugar. PluginFolder copies
 * a plug-in folder whose settings point at the host's BaseUrl, and RunScanData runs the
 * application. The test then reads the output CSV, the records and files in m_hotProfile, and the
 * fields written back to the entry. The other tests drive RepeatHotProfileApplication,
 * HotProfileImageApplication and IndexFilterApplication the same way and read what they wrote into
 * MemoryIndexManager documents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using About.Tests.Core;
using About.Tests.HotProfile;
using AboutApplication;
using AboutPlugin;
using ICSharpCode.SharpZipLib.Zip;
using StandIns;
using Xunit;

namespace About.Tests.AboutApplication
{
	public class AboutApplicationTests : IDisposable
	{
		/// <summary>
		/// Module of m_sugar under which SeedRequest creates the request entry and from which every
		/// scan-data test reads it back by its id.
		/// </summary>
		const string Module = "velmetix_ScanDataContainers";
		/// <summary>
		/// The host is built here with both services, and the constructor fetches them back through
		/// Get&lt;T&gt; so the tests can seed and inspect what the applications reach over BaseUrl.
		/// </summary>
		readonly StandInHost m_host = new StandInHost(0, new SugarCrmStandIn(), new HotProfileStandIn());
		readonly SugarCrmStandIn m_sugar;
		readonly HotProfileStandIn m_hotProfile;

		public AboutApplicationTests()
		{
			// Reads the two services back from m_host into typed fields. The host is created in
			// the field initializer, so it already exists when this runs.
			m_sugar = m_host.Get<SugarCrmStandIn>();
			m_hotProfile = m_host.Get<HotProfileStandIn>();
			// Seeds the accounts the tests rely on. A001 is the contract_id_c of SeedRequest's
			// entry and the contract under which every HotProfileStandIn module is read below.
			m_sugar.AddUser("batch", "batchpass");
			m_hotProfile.AddUser("A001", "taro", "secret");
		}

		public void Dispose()
		{
			// Disposing the host after each test keeps one test's records, files and notifications
			// out of the next.
			m_host.Dispose();
		}

		/// <summary>
		/// Resolves a path under Data/AboutApplication in the test output folder; for example,
		/// Data("request") gives &lt;BaseDirectory&gt;/Data/AboutApplication/request.
		/// </summary>
		static string Data(string relative) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AboutApplication", relative);

		/// <summary>
		/// A scan-data request R001 of two cards (the first with a back image) on the SugarCRM stand-in, as 018 zips it; edit
		/// changes a text file of it by name (null leaves it out), brokenImage adds an image file that is not an image.
		/// </summary>
		string SeedRequest(string ocrCount, string secondCardEmail = null, Func<string, string, string> edit = null, string brokenImage = null)
		{
			// The archive is built in memory. Disposing the ZipOutputStream finishes the zip, and
			// IsStreamOwner = false leaves this MemoryStream open for the ToArray call further
			// down.
			var zip = new MemoryStream();
			using (var output = new ZipOutputStream(zip) { IsStreamOwner = false })
			{
				foreach (string file in Directory.GetFiles(Data("request"), "*", System.IO.SearchOption.AllDirectories))
				{
					// Entry names are relative to the request folder and use forward slashes; for
					// example, <Data>/request/RT00000003.txt becomes RT00000003.txt. The +1 drops
					// the separator after the folder name.
					string name = file.Substring(Data("request").Length + 1).Replace('\\', '/');
					string text = File.ReadAllText(file);
					// Only the second card's text file gets the address swap. The rollback test
					// passes an address without @ here, so that card alone is refused.
					if (name == "RT00000003.txt" && secondCardEmail != null)
						text = text.Replace("ichiro@example.com", secondCardEmail);
					// edit runs after the address swap and sees every text file. When it returns
					// null, the file is left out of the zip, as the AdditionalData.xml test does.
					if (edit != null) text = edit(name, text);
					if (text != null) Add(output, name, System.Text.Encoding.UTF8.GetBytes(text));
				}
				// The broken image is placed under ScannedImage/, next to the real JPEGs, but its
				// bytes are ASCII text, so no image decoder can read it.
				if (brokenImage != null) Add(output, "ScannedImage/" + brokenImage, System.Text.Encoding.ASCII.GetBytes("not an image"));
				// Each card image is a blank 90×50 bitmap saved as JPEG. The main test checks that
				// RT00000002.jpg is copied to the output folder.
				foreach (string image in new[] { "RT00000001.jpg", "RT00000002.jpg", "RT00000003.jpg" })
				{
					using (var bitmap = new Bitmap(90, 50))
					using (var bytes = new MemoryStream())
					{
						bitmap.Save(bytes, ImageFormat.Jpeg);
						Add(output, "ScannedImage/" + image, bytes.ToArray());
					}
				}
			}
			// The fields of request R001. ocr_process_count_c is the only value a caller varies,
			// and request_count_c "2" matches the two cards the zip describes.
			string id = m_sugar.SetEntry(Module, new Dictionary<string, string>
			{
				["contract_id_c"] = "A001", ["request_id_c"] = "R001", ["request_type_c"] = "mfp", ["service_name_c"] = "hotprofile",
				["request_version_c"] = "2", ["card_exchange_date_c"] = "2024-04-01", ["owner_department_c"] = "営業部",
				["owner_full_name_c"] = "山田太郎", ["description"] = "展示会", ["request_count_c"] = "2", ["temporary_registered_c"] = "0",
				["ocr_process_count_c"] = ocrCount, ["handwritten_to_exchange_date_c"] = "0", ["input_priority_language_c"] = "japanese",
				["enabled_second_language_c"] = "0",
			});
			// Attaches the zip as base64 under "scandata", keyed by the new entry id. Assigning
			// the dictionary replaces any earlier attachment, and the unpack-error test overwrites
			// this "file" value afterwards.
			m_sugar.Files["scandata"] = new Dictionary<string, Dictionary<string, string>>
			{
				[id] = new Dictionary<string, string> { ["id"] = id, ["filename"] = "R001.zip", ["file"] = Convert.ToBase64String(zip.ToArray()) },
			};
			// Tests use the returned id to pick the entry out of m_sugar.Entries(Module) after the
			// run.
			return id;
		}

		/// <summary>
		/// Writes one complete zip entry. CloseEntry finishes it, so the next PutNextEntry starts a
		/// separate entry.
		/// </summary>
		static void Add(ZipOutputStream zip, string name, byte[] bytes)
		{
			zip.PutNextEntry(new ZipEntry(name));
			zip.Write(bytes, 0, bytes.Length);
			zip.CloseEntry();
		}

		/// <summary>
		/// Shared run for every scan-data test: Load reads the copied plug-in folder, and
		/// CreateDocumentIndex(null) does the whole job. The single result must carry no exception,
		/// so these tests expect request and card failures to show up in entry fields, files and
		/// logs rather than in Results.
		/// </summary>
		ScanDataOcrApplication RunScanData(PluginFolder folder)
		{
			var app = new ScanDataOcrApplication();
			app.Load(folder.Path);
			app.CreateDocumentIndex(null);
			Assert.Null(Assert.Single(app.Results).e);
			return app;
		}

		/// <summary>The rows of the output CSV after its header (every field quoted, none holding a comma here).</summary>
		static List<string[]> ReadRows(string path)
		{
			// Each line must be fully quoted. "\"a\",\"\",\"b\"" gives [a, "", b], so an empty
			// field stays an empty string, which the r[38] checks depend on.
			return File.ReadAllLines(path).Skip(1).Select(l => l.Substring(1, l.Length - 2).Split(new[] { "\",\"" }, StringSplitOptions.None)).ToList();
		}

		[Fact]
		public void ScanDataOcrApplication_turns_a_request_into_the_OCR_csv_and_registers_its_cards_and_report_in_HOT_Profile()
		{
			// Count "0" means the request has not been tried yet, and the entry should come back
			// with count "1".
			string entryId = SeedRequest("0");
			using (var folder = new PluginFolder("AboutApplication", "scandata", m_host.BaseUrl))
			{
				var app = RunScanData(folder);

				// Output goes under work/output/<service>/<contract>/<request>, the same
				// hotprofile/A001/R001 that requested_path_c receives.
				var rows = ReadRows(folder["work/output/hotprofile/A001/R001/ScannedProfile.csv"]);
				Assert.Equal(2, rows.Count);
				Assert.Equal(new[] { "山田", "鈴木" }, rows.Select(r => r[1]));
				// Column 0 joins the entry's values with tabs: exchange date, department, owner,
				// request id and description, then 1 and three empty fields.
				Assert.Equal("2024-04-01\t営業部\t山田太郎\tR001\t展示会\t1\t\t\t", rows[0][0]);
				Assert.True(File.Exists(folder["work/output/hotprofile/A001/R001/ScannedImage/RT00000002.jpg"]));
				// The request's temp folder is gone after a successful run.
				Assert.False(Directory.Exists(folder["work/temp/hotprofile/R001"]));

				var cards = m_hotProfile.Module("A001", "temporary_business_cards");
				Assert.Equal(new[] { "山田", "鈴木" }, cards.Values.Select(c => c["family_name"]));
				var first = cards.Values.First();
				Assert.Equal(new object[] { "R001", "1", "2024-04-01", "展示会", "展示会2024", "13", "千代田区丸の内1-1　山田ビル" },
					new[] { "request_key", "owner_user_id", "trade_on", "note", "event_name", "pref_id", "address" }.Select(k => first[k]));
				Assert.Equal("27", cards.Values.Last()["pref_id"]);
				// Card ids keep insertion order. Images are stored as
				// <contract>|<module>|<id>|<side>, and only the first card has a back, matching
				// SeedRequest. Column 38 of each CSV row then carries its card's id.
				string[] cardIds = cards.Keys.ToArray();
				Assert.Equal(new[] { cardIds[0] + "|front", cardIds[0] + "|back", cardIds[1] + "|front" },
					m_hotProfile.Files.Keys.Where(k => k.StartsWith("A001|temporary_business_cards|")).Select(k => k.Substring("A001|temporary_business_cards|".Length)));
				Assert.Equal(cardIds, rows.Select(r => r[38]));

				// Exactly one daily report is created. It links every card of the request, names
				// the first card as client card, and gets an attachment and a notification keyed
				// by its own id.
				var report = Assert.Single(m_hotProfile.Module("A001", "daily_reports")).Value;
				Assert.Equal(new object[] { "1", "展示会の報告", "true", cardIds[0], "false" },
					new[] { "user_id", "title", "12[select]", "client_temporary_business_card_id", "next_accompany_flg" }.Select(k => report[k]));
				Assert.Equal(cardIds, (List<string>)report["temporary_business_card_ids"]);
				Assert.Equal("商談メモ", System.Text.Encoding.UTF8.GetString(m_hotProfile.Files["A001|daily_reports|" + report["id"] + "|attachment1"].Value));
				var notification = Assert.Single(m_hotProfile.Notifications);
				Assert.Equal(new object[] { report["id"], "7" }, new[] { notification["id"], notification["display_template_id"] });
				Assert.Equal(new[] { "1" }, (List<string>)notification["user_ids"]);

				// After success, the try count goes from 0 to 1, the status becomes
				// step1_completed, card_count_c becomes 2 and temporary_registered_c becomes 1.
				var entry = m_sugar.Entries(Module).Single(e => e["id"] == entryId);
				Assert.Equal(new[] { "1", "step1_completed", "2", "hotprofile/A001/R001", "1" },
					new[] { "ocr_process_count_c", "status2_c", "card_count_c", "requested_path_c", "temporary_registered_c" }.Select(k => entry[k]));
				// The application also writes one log document for the request into its
				// MemoryIndexManager.
				var log = Assert.Single(((MemoryIndexManager)app.IndexManager).Documents);
				Assert.Equal("R001", log.Get("request"));
			}
		}

		[Fact]
		public void ScanDataOcrApplication_skips_a_request_tried_more_often_than_the_retry_count()
		{
			// With ocr_process_count_c already at 3, nothing happens: the count stays 3, no status
			// is set, and no output, record or log document appears.
			string entryId = SeedRequest("3");
			using (var folder = new PluginFolder("AboutApplication", "scandata", m_host.BaseUrl))
			{
				var app = RunScanData(folder);

				var entry = m_sugar.Entries(Module).Single(e => e["id"] == entryId);
				Assert.Equal("3", entry["ocr_process_count_c"]);
				Assert.False(entry.ContainsKey("status2_c"));
				Assert.False(Directory.Exists(folder["work/output"]));
				Assert.Empty(m_hotProfile.Records);
				Assert.Empty(((MemoryIndexManager)app.IndexManager).Documents);
			}
		}

		[Fact]
		public void ScanDataOcrApplication_rolls_back_the_HOT_Profile_records_when_a_card_is_refused()
		{
			// An address without @ makes the second card's registration fail, so the first card,
			// already stored, has to be deleted again.
			string entryId = SeedRequest("0", secondCardEmail: "ichiro.example.com");
			using (var folder = new PluginFolder("AboutApplication", "scandata", m_host.BaseUrl))
			{
				RunScanData(folder);

				Assert.Empty(m_hotProfile.Module("A001", "temporary_business_cards"));
				// The report and ScannedProfile.csv name none of the deleted cards.
				Assert.Equal("", Assert.Single(m_hotProfile.Module("A001", "daily_reports")).Value["client_temporary_business_card_id"]);
				Assert.Equal(new[] { "", "" }, ReadRows(folder["work/output/hotprofile/A001/R001/ScannedProfile.csv"]).Select(r => r[38]));
				// There is only one deletion, because the refused card was never stored and only
				// the first card is rolled back.
				Assert.Single(m_hotProfile.Deleted);
				Assert.StartsWith("temporary_business_cards|", m_hotProfile.Deleted[0]);
				var entry = m_sugar.Entries(Module).Single(e => e["id"] == entryId);
				// The request ends with status warning and temporary_registered_c 0. result.log
				// carries the message saying the mail address format is invalid.
				Assert.Equal(new[] { "warning", "0" }, new[] { "status2_c", "temporary_registered_c" }.Select(k => entry[k]));
				Assert.Contains("メールアドレスの形式が正しくありません。", File.ReadAllText(folder["work/output/hotprofile/A001/R001/result.log"]));
			}
		}

		[Fact]
		public void ScanDataOcrApplication_deletes_the_cards_when_the_report_is_refused_and_leaves_their_ids_out_of_ScannedProfile_csv()
		{
			// Appends an invalid email field to ReportData.xml, so the report is refused instead
			// of a card, and then both stored cards are deleted.
			SeedRequest("0", edit: (name, text) => name == "ReportData.xml" ? text.Replace("</Data>", "<ReportData><IsFile>false</IsFile><Name>email</Name><Value>report.example.com</Value></ReportData></Data>") : text);
			using (var folder = new PluginFolder("AboutApplication", "scandata", m_host.BaseUrl))
			{
				RunScanData(folder);

				Assert.Empty(m_hotProfile.Module("A001", "temporary_business_cards"));
				Assert.Empty(m_hotProfile.Module("A001", "daily_reports"));
				Assert.Equal(new[] { "", "" }, ReadRows(folder["work/output/hotprofile/A001/R001/ScannedProfile.csv"]).Select(r => r[38]));
			}
		}

		[Fact]
		public void ScanDataOcrApplication_gives_a_request_whose_zip_cannot_be_unpacked_the_error_status()
		{
			string entryId = SeedRequest("0");
			// Replaces the zip with plain text after seeding, so unpacking the request fails.
			m_sugar.Files["scandata"][entryId]["file"] = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("not a zip"));
			using (var folder = new PluginFolder("AboutApplication", "scandata", m_host.BaseUrl))
			{
				var app = RunScanData(folder);

				var entry = m_sugar.Entries(Module).Single(e => e["id"] == entryId);
				// The failure shows as step1_error with result_code_c 6 on the entry and as an
				// ErrorDescription in the log document. RunScanData's check still passes because
				// Results holds no exception.
				Assert.Equal(new[] { "step1_error", "6" }, new[] { "status2_c", "result_code_c" }.Select(k => entry[k]));
				Assert.Empty(m_hotProfile.Records);
				var log = Assert.Single(((MemoryIndexManager)app.IndexManager).Documents);
				Assert.StartsWith("依頼データが不正です。", log.Get("ErrorDescription"));
			}
		}

		[Fact]
		public void ScanDataOcrApplication_counts_an_unreadable_TIFF_as_a_card_error_and_goes_on()
		{
			// The CSV now points the first card at RT00000001.tif, which SeedRequest adds as
			// unreadable text. The first row's name column stays empty, request_error_count_c
			// counts one error, and the second card is processed as usual.
			string entryId = SeedRequest("0", edit: (name, text) => name == "ScannedProfile.csv" ? text.Replace("RT00000001.jpg", "RT00000001.tif") : text, brokenImage: "RT00000001.tif");
			using (var folder = new PluginFolder("AboutApplication", "scandata", m_host.BaseUrl))
			{
				RunScanData(folder);

				var rows = ReadRows(folder["work/output/hotprofile/A001/R001/ScannedProfile.csv"]);
				Assert.Equal(new[] { "", "鈴木" }, rows.Select(r => r[1]));
				var entry = m_sugar.Entries(Module).Single(e => e["id"] == entryId);
				Assert.Equal("1", entry["request_error_count_c"]);
			}
		}

		[Fact]
		public void ScanDataOcrApplication_registers_a_report_of_version_510_without_a_card_when_no_card_is_registered()
		{
			// Without AdditionalData.xml no card is registered; the report is registered all the same.
			SeedRequest("0", edit: (name, text) => name == "AdditionalData.xml" ? null : text);
			using (var folder = new PluginFolder("AboutApplication", "scandata", m_host.BaseUrl))
			{
				RunScanData(folder);

				Assert.Empty(m_hotProfile.Module("A001", "temporary_business_cards"));
				Assert.Equal("", Assert.Single(m_hotProfile.Module("A001", "daily_reports")).Value["client_temporary_business_card_id"]);
			}
		}

		[Fact]
		public void ScanDataOcrApplication_registers_a_report_of_version_520_whose_card_file_is_not_registered_without_the_card()
		{
			// Version 520 adds an IsFile field naming RT00000009.jpg, which is not in the zip.
			// Both cards still register, but the report's client card id stays empty.
			SeedRequest("0", edit: (name, text) => name == "ReportData.xml" ? text.Replace("<Version>510</Version>", "<Version>520</Version>")
				.Replace("</Data>", "<ReportData><IsFile>true</IsFile><Name>client_temporary_business_card_id</Name><Value>RT00000009.jpg</Value></ReportData></Data>") : text);
			using (var folder = new PluginFolder("AboutApplication", "scandata", m_host.BaseUrl))
			{
				RunScanData(folder);

				Assert.Equal(2, m_hotProfile.Module("A001", "temporary_business_cards").Count);
				Assert.Equal("", Assert.Single(m_hotProfile.Module("A001", "daily_reports")).Value["client_temporary_business_card_id"]);
			}
		}

		[Fact]
		public void RepeatHotProfileApplication_fetches_each_connection_s_module_and_fails_with_the_count_of_failed_ones()
		{
			// Seeds two business_cards records and one temporary_business_cards record under A001.
			// The test expects them indexed in this order, one document per record.
			var cards = m_hotProfile.Module("A001", "business_cards");
			cards["1"] = new Dictionary<string, object> { ["id"] = "1", ["family_name"] = "山田" };
			cards["2"] = new Dictionary<string, object> { ["id"] = "2", ["family_name"] = "鈴木" };
			m_hotProfile.Module("A001", "temporary_business_cards")["3"] = new Dictionary<string, object> { ["id"] = "3", ["family_name"] = "佐藤" };
			using (var folder = new PluginFolder("AboutApplication", "repeat", m_host.BaseUrl))
			{
				var app = new RepeatHotProfileApplication();
				app.Load(folder.Path);
				app.CreateDocumentIndex(null);

				// The single result carries an exception whose message starts with the count of
				// failed connections (one). The records fetched from the working connection are
				// still indexed.
				var error = Assert.Single(app.Results).e;
				Assert.StartsWith("接続先1件でエラーが発生しました。", error.Message);
				var docs = ((MemoryIndexManager)app.IndexManager).Documents;
				Assert.Equal(new[] { "山田", "鈴木", "佐藤" }, docs.Select(d => d.Get("family_name")));
				Assert.Equal(new[] { "business_cards", "business_cards", "temporary_business_cards" }, docs.Select(d => d.Get("module")));
				Assert.All(docs, d => Assert.Equal("A001", d.Get("name")));
			}
		}

		[Fact]
		public void HotProfileImageApplication_logs_in_and_moves_an_image_breaking_the_MFP_rule_to_the_failed_folder()
		{
			using (var folder = new PluginFolder("AboutApplication", "hotprofileimage", m_host.BaseUrl))
			{
				// Two inputs: a real 60×40 PNG and a text file. Only the PNG becomes a document.
				Directory.CreateDirectory(folder["images"]);
				using (var bitmap = new Bitmap(60, 40))
					bitmap.Save(folder["images/a.png"], ImageFormat.Png);
				File.WriteAllText(folder["images/b.txt"], "not an image");
				var app = new HotProfileImageApplication();
				app.Load(folder.Path);
				app.CreateDocumentIndex(null);

				Assert.Null(Assert.Single(app.Results).e);
				// The run leaves a non-empty HOTPROFILE_USER_TOKEN in this process's environment,
				// where it stays for later tests.
				Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("HOTPROFILE_USER_TOKEN")));
				Assert.Equal("a.png", Assert.Single(((MemoryIndexManager)app.IndexManager).Documents).Get("filename"));
				// b.txt is moved to failed and logged in move-log.txt as a tab-separated line
				// saying it is excluded because the image is invalid.
				Assert.True(File.Exists(folder["failed/b.txt"]));
				Assert.Contains("\t依頼できませんでした。\tb.txt\t画像が不正なため、処理対象から除外します。", File.ReadAllText(folder["move-log.txt"]));
			}
		}

		[Fact]
		public void HotProfileImageApplication_without_a_failed_folder_leaves_an_image_breaking_the_MFP_rule_in_place()
		{
			using (var folder = new PluginFolder("AboutApplication", "hotprofileimage", m_host.BaseUrl))
			{
				// Removing filename-settings.txt removes the setting that gives the failed folder,
				// so b.txt stays in images but is still logged.
				File.Delete(folder["filename-settings.txt"]);
				Directory.CreateDirectory(folder["images"]);
				File.WriteAllText(folder["images/b.txt"], "not an image");
				var app = new HotProfileImageApplication();
				app.Load(folder.Path);
				app.CreateDocumentIndex(null);

				Assert.Null(Assert.Single(app.Results).e);
				Assert.True(File.Exists(folder["images/b.txt"]));
				Assert.Contains("\t依頼できませんでした。\tb.txt\t", File.ReadAllText(folder["move-log.txt"]));
			}
		}

		[Fact]
		public void IndexFilterApplication_keeps_only_documents_newer_than_latest_txt_and_stores_the_newest_date()
		{
			using (var folder = new PluginFolder("AboutApplication", "indexfilter", null))
			{
				// Creates the application from AboutApplication.dll by type name through
				// CreateModuleInstance, the same way a module entry in settings is resolved.
				var app = (SimpleApplication)new SimpleConfigManager(folder.Path).CreateModuleInstance(
					new PluginModule { Path = "AboutApplication.dll", Type = "AboutApplication.IndexFilterApplication" });
				app.Load(folder.Path);
				app.CreateDocumentIndex(null);

				var doc = Assert.Single(((MemoryIndexManager)app.IndexManager).Documents);
				Assert.Equal("b.txt", doc.Get("filename"));
				// latest.txt is rewritten with the newest date among the kept documents, in
				// yyyyMMdd HHmmss form.
				Assert.Equal("20240301 090000", File.ReadAllText(folder["latest.txt"]).Trim());

				// A writer that fails leaves the previous date, so the next run tries the document again.
				File.WriteAllText(folder["latest.txt"], "20240201 000000");
				// Switches the index module to FailingIndexManager so every AddDocument throws.
				// Load runs again so the changed settings take effect.
				File.WriteAllText(folder["index-module.txt"], File.ReadAllText(folder["index-module.txt"]).Replace("Core.MemoryIndexManager", "AboutApplication.FailingIndexManager"));
				app.Load(folder.Path);
				app.CreateDocumentIndex(null);
				Assert.Equal("20240201 000000", File.ReadAllText(folder["latest.txt"]).Trim());
			}
		}
	}

	/// <summary>An index manager whose writer fails on every document.</summary>
	public class FailingIndexManager : MemoryIndexManager, IAboutWriter
	{
		/// <summary>
		/// Because IAboutWriter is re-implemented explicitly, calls made through the interface
		/// reach this method instead of the inherited AddDocument.
		/// </summary>
		void IAboutWriter.AddDocument(IAboutDocument doc) { throw new IOException("書き込みに失敗しました。"); }
	}
}
