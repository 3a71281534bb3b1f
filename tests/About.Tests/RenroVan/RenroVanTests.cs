/*
 * Covers the card-transfer pieces that need no window. The image rule checkers are tested against
 * sample images in Data/RenroVan, and ApplicationsLoader against SugarCrmStandIn. The rest covers
 * turning scanned image pairs into documents, then into requests of limited size, and deleting
 * scanned files once their documents are sent. The checker tests compare one returned message per
 * file. The SugarCRM tests seed a host per test. The send tests share a temporary folder and the
 * static UserSettings.Current and CanonScanImageManager.Current, which they reset afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AboutPlugin;
using AboutSugarCrm;
using AboutUtil;
using AboutWpfControl;
using AboutWpfControl.Workers;
using HotProfile.MeishiCenter.Request.Data;
using RenroVan;
using RenroVan.Lib;
using RenroVan.Model;
using RenroVan.Model.CanonScanner;
using UserSettings = RenroVan.BcTransferUserSettings;
using StandIns;
using Xunit;

namespace About.Tests.RenroVan
{
	public class RuleCheckerTests
	{
		static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "RenroVan", name);

		/// <summary>
		/// Returns the checker's message only when a rule is broken and null when the file passes,
		/// so each assertion compares a single value; the message comes back through the ref
		/// parameter.
		/// </summary>
		static string Check(MfpRuleChecker checker, string file)
		{
			string message = null;
			return checker.IsViolateTheRuleOfMFP(Data(file), ref message) ? message : null;
		}

		static string Check(PictureRuleChecker checker, string file)
		{
			string message = null;
			return checker.ExistsImageSizeViolation(Data(file), ref message) ? message : null;
		}

		[Fact]
		public void MfpRuleChecker_passes_a_300_dpi_scan_and_names_the_first_broken_rule_otherwise()
		{
			// This checker allows .png only, limits resolution to 300 and the long side to 3500
			// pixels. Each later case changes one setting so that exactly one rule's message comes
			// back.
			var checker = new MfpRuleChecker(new BcTransferMFPRule { Extensions = new[] { ".png" }, MaxResolution = 300, LongSideMaxPixel = 3500 });

			Assert.Null(Check(checker, "card-300dpi.png"));
			Assert.Equal("解像度は300dpiで読み込んでください。", Check(checker, "card-200dpi.png"));
			// A file that does not exist yields its own message instead of an exception.
			Assert.Equal("ファイルが見つかりません。", Check(checker, "missing.png"));
			Assert.Equal("原稿のサイズが大きすぎます。", Check(new MfpRuleChecker(new BcTransferMFPRule { Extensions = new[] { ".png" }, LongSideMaxPixel = 1000 }), "card-300dpi.png"));
			// A file-size limit of 100 is reported in megabytes with one decimal, as 0.0MB.
			Assert.Equal("ファイルのサイズは0.0MBまでです。", Check(new MfpRuleChecker(new BcTransferMFPRule { Extensions = new[] { ".png" }, MaxFileSize = 100 }), "card-300dpi.png"));
			// The default checker accepts only .jpg, .jpeg, .tif and .tiff, so a .png fails on its
			// extension first.
			Assert.Equal("読み込めるファイルの形式は.jpg,.jpeg,.tif,.tiffです。", Check(new MfpRuleChecker(), "card-300dpi.png"));
		}

		[Fact]
		public void PictureRuleChecker_takes_300_to_3500_pixels_a_side_with_a_long_side_of_900()
		{
			// The message type picks the wording only; the same width rule gives different text
			// under the other type.
			var checker = new PictureRuleChecker(PictureRuleChecker.PictureRuleMesssageType.UserSelection);

			Assert.Null(Check(checker, "card-300dpi.png"));
			// 800x600 has a long side of 800, below 900. The 200x700 image also has a long side
			// below 900, yet it reports width, so the width check comes before the long-side
			// check.
			Assert.Equal("画像が小さすぎます。長い辺が900ピクセル以上の画像を選択してください。", Check(checker, "card-800x600.png"));
			Assert.Equal("画像の幅が範囲外です。幅300～3500ピクセルの画像を選択してください。", Check(checker, "card-200x700.png"));
			Assert.Equal("読み込んだ画像の幅が範囲外です。ScanSnapの設定を確認してください。",
				Check(new PictureRuleChecker(PictureRuleChecker.PictureRuleMesssageType.ScanSnap), "card-200x700.png"));
		}
	}

	/// <summary>The SugarCRM side of 004: the bcuploader applications ApplicationsLoader loads.</summary>
	public class SugarCrmApplicationTests : IDisposable
	{
		/// <summary>
		/// One host per test, disposed in Dispose.
		/// </summary>
		readonly StandInHost m_host = new StandInHost(0, new SugarCrmStandIn());
		readonly SugarCrmStandIn m_sugar;
		readonly string m_url;

		public SugarCrmApplicationTests()
		{
			m_sugar = m_host.Get<SugarCrmStandIn>();
			m_sugar.AddUser("admin", "secret");
			m_url = m_host.BaseUrl + "sugarcrm/service/v2/rest.php";
		}

		public void Dispose()
		{
			m_host.Dispose();
		}

		/// <summary>
		/// Seeds one application whose application field contains ^bcuploader^ and one ^list^
		/// application that the loader must skip. It also seeds a Contacts record, an entry
		/// defining the combo-box choices for lead_source_kbn_id, and the OCR server variables. It
		/// returns the first application's id.
		/// </summary>
		string SeedApplication()
		{
			string id = m_sugar.SetEntry("APP_Applications", new Dictionary<string, string>
			{
				["name"] = "01 名刺の追加情報", ["target_module"] = "Contacts", ["icon"] = "card.png", ["application"] = "^bcuploader^",
				["fields"] = "last_name,lead_source_kbn_id,note", ["view_type"] = "bcuploader", ["formats_csv"] = "{0},{1}", ["detail_formats_csv"] = "{2}",
				["lat"] = "", ["lng"] = "", ["phone"] = "", ["email"] = "", ["address"] = "", ["link_fields"] = "", ["uneditable"] = "", ["unsearchable"] = "",
			});
			m_sugar.SetEntry("APP_Applications", new Dictionary<string, string> { ["name"] = "02 取引先", ["target_module"] = "Accounts", ["icon"] = "", ["application"] = "^list^" });
			m_sugar.SetEntry("Contacts", new Dictionary<string, string> { ["last_name"] = "山田", ["lead_source_kbn_id"] = "1", ["note"] = "" });
			string entry = m_sugar.SetEntry("APP_Entries", new Dictionary<string, string>
			{
				["target_field"] = "lead_source_kbn_id", ["name"] = "きっかけ", ["entry_type"] = "combo_box", ["entry_formats"] = "", ["definition"] = "1:展示会,2:紹介",
				["default_value"] = "1", ["delimiter"] = "",
			});
			// The key joins module, record id and link name with "|"; this link ties the entry to
			// the application so the loader can find the field's definition.
			m_sugar.Links["APP_Applications|" + id + "|app_entries_app_applications"] = new List<string> { entry };
			// Only the password is stored encrypted with TextEncrypter and flagged "1"; the loader
			// must decrypt it, since the assertion expects the plain text back.
			foreach (var variable in new[] { new[] { "OcrServer_8.1.0", "http://127.0.0.1/scan", "0" }, new[] { "OcrUserName_8.1.0", "scan-user", "0" },
				new[] { "OcrPassword_8.1.0", TextEncrypter.EncryptString("scan-pass"), "1" }, new[] { "OcrImagesLimit", "30", "0" } })
				m_sugar.SetEntry("APP_Variables", new Dictionary<string, string> { ["name"] = variable[0], ["variable_key"] = variable[0], ["value"] = variable[1], ["encrypt"] = variable[2] });
			return id;
		}

		[Fact]
		public void ApplicationsLoader_lists_the_bcuploader_applications_with_the_ocr_server_and_loads_their_input_fields()
		{
			string id = SeedApplication();
			var session = new SugarCrmSession();
			session.Login(m_url, "admin", "secret");
			var loader = new ApplicationsLoader(session);

			var settings = loader.GetApplications(0);
			var module = loader.LoadApplication(Assert.Single(settings.ViewModules));

			// The label drops the leading number of the name: "01 名刺の追加情報" becomes "名刺の追加情報".
			Assert.Equal((id, "名刺の追加情報", "Contacts", "card.png"), (module.Id, module.Label, module.Name, module.Image));
			Assert.Equal(("http://127.0.0.1/scan", "scan-user", "scan-pass", 30), (settings.OcrServer.Url, settings.OcrServer.UserName, settings.OcrServer.Password, settings.OcrServer.ContactsLimit));
			Assert.Equal(ViewType.BusinessCardUploader, module.ViewType);
			Assert.Equal(new[] { "last_name", "lead_source_kbn_id", "note" }, module.Fields.Select(f => f.Name));
			// lead_source_kbn_id becomes a combo box because a linked entry defines it. Its
			// definition "1:展示会,2:紹介" is split on commas and colons into the dictionary checked
			// below.
			Assert.Equal(new[] { EditUiType.TEXTBOX, EditUiType.COMBOBOX, EditUiType.Text }, module.Fields.Select(f => f.EditConfig.Type).ToArray());
			var source = module.Fields[1].EditConfig;
			Assert.Equal(new Dictionary<string, string> { ["1"] = "展示会", ["2"] = "紹介" }, source.Definition);
			Assert.True(loader.IsLoaded(module));
		}

		[Fact]
		public void A_refused_SugarCRM_login_leaves_no_session_and_listing_the_applications_fails_with_the_invalid_session_error()
		{
			SeedApplication();
			var session = new SugarCrmSession();
			// The refused login returns a result rather than throwing. Its ErrorNumber of 10 is
			// checked only after the loader has failed on the unusable session.
			var login = session.Login(m_url, "admin", "wrong");

			Assert.Throws<SugarCrmInvalidException>(() => new ApplicationsLoader(session).GetApplications(0));

			Assert.Equal(10, login.ErrorNumber);
		}
	}

	/// <summary>The send preparation of the viewer: scanned image pairs made into documents by the inputter, split into requests for 018.</summary>
	[Collection("RenroVan")]
	public class SendPreparationTests : IDisposable
	{
		/// <summary>
		/// Created when the test class is built and deleted with all its contents in Dispose.
		/// </summary>
		readonly string m_folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "renrovan-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(m_folder, true);
			// Resets the static settings, because a test changes ScannerReadingSurface and other
			// tests in the collection would otherwise see it.
			UserSettings.Current = new UserSettings();
		}

		[Fact]
		public void Scanned_cards_become_documents_and_requests_of_at_most_the_batch_size_with_the_collected_values()
		{
			// The inputter's settings name the fields that receive the upper and under side
			// images.
			File.WriteAllText(Path.Combine(m_folder, "inputter.txt"), "<ScanSnapResultInputterSetting><UpperSideField>UpperSide</UpperSideField><UnderSideField>UnderSide</UnderSideField></ScanSnapResultInputterSetting>");
			// Three cards numbered 1 to 3, each with the 300 dpi image in front and the 200 dpi
			// image behind.
			var images = Enumerable.Range(1, 3).Select(n => new CanonScanImage
			{
				Number = n,
				Front = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "RenroVan", "card-300dpi.png")),
				Back = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "RenroVan", "card-200dpi.png")),
			}).ToList();
			// The inputter is created by type name from RenroVan.dll, and SimpleConfigManager
			// resolves its config file inside m_folder.
			var module = new PluginModule { Type = "RenroVan.Model.FromCanonScannerResultInputter", Path = "RenroVan.dll", Config = "inputter.txt" };
			var configManager = new SimpleConfigManager(m_folder);
			var inputter = (IAboutBusinessCardInputter)configManager.CreateModuleInstance(module);
			inputter.Initialize(configManager, module);
			// The inputter reads the reading surface from the static UserSettings.Current, so the
			// value is set before GetInput.
			UserSettings.Current.ScannerReadingSurface = ScannerReadingSurfaceType.BackSideIsUpside;
			var documents = inputter.GetInput(images).Documents;
			var additional = new BusinessCardAdditionalDataList();
			additional.Data.Add(new BusinessCardAdditionalData { Name = "tag_ids", Value = "12,15" });
			// Values arrive as strings. "1" becomes RequestType.BYPASS, "true" and "false" become
			// the handwriting and second-language flags, and CardExchangeDate is rewritten with
			// slashes as trade_on, after the given tag_ids.
			var value = new BcTransferValueBox
			{
				BypassOption = "1", LanguageType = UserSettings.BcTransferLanguageType.English.ToString(), UseHandwritingOption = "true",
				SubColumnOption = "false", CardExchangeDate = "2024-03-01", OwnerId = "1", GroupName = "営業部", OwnerName = "山田 太郎", AdditionalData = additional,
			};

			// At most 2 cards per request splits the 3 documents into requests of 2 and 1.
			var requests = new MeishiRequestSplitter(new BcTransferFileZipperSetting { CardCountAtOnetime = 2 }).Split(documents, value, false).ToList();

			Assert.Equal(Data("card-300dpi.png"), documents[0].Get("UpperSide"));
			Assert.Equal(new[] { 2, 1 }, requests.Select(r => r.MeishiRequestData.MeishiImageFiles.Count));
			var request = requests[0].MeishiRequestData;
			Assert.Equal((RequestType.BYPASS, PriorityLanguageType.English, true, false), (request.RequestType, request.PriorityLanguageType, request.PriorityHandWritten, request.SecondLanguage));
			Assert.Equal(("1", "営業部", "山田 太郎"), (request.Owner.Id, request.Owner.Department, request.Owner.Name));
			Assert.Equal(new[] { "tag_ids=12,15", "trade_on=2024/03/01" }, request.AdditionalDataList.Data.Select(d => d.Name + "=" + d.Value));
			Assert.Equal(Data("card-200dpi.png"), request.MeishiImageFiles[0].Back.File.FullName);
			// The second request carries only the remaining third document.
			Assert.Equal(documents.Skip(2), requests[1].Documents);
		}

		[Fact]
		public void Sent_documents_delete_their_scanned_images_also_of_a_card_scanned_on_one_side_only()
		{
			// The manager is a shared static, so a first Delete clears leftovers from earlier
			// runs.
			var manager = CanonScanImageManager.Current;
			manager.Delete();
			var scanned = Enumerable.Range(1, 3).Select(n => new FileInfo(Path.Combine(m_folder, "image" + n + ".png"))).ToList();
			scanned.ForEach(f => File.WriteAllText(f.FullName, ""));
			// Move takes the files with a digit pattern and returns the images. sides records
			// every non-null side before deletion so the test can later check that all of them are
			// gone from disk.
			var images = manager.Move(scanned, "\\d+").ToList();
			var sides = images.SelectMany(i => new[] { i.Front, i.Back }).Where(f => f != null).ToList();
			var documents = images.Select(image =>
			{
				var document = new CommonInternalDocument();
				// One UpperSide field per existing side, holding its full path, so a one-sided
				// card gives a one-field document.
				foreach (var side in new[] { image.Front, image.Back }.Where(f => f != null))
					document.Add(new CommonInternalField("UpperSide", side.FullName));
				return (IAboutDocument)document;
			}).ToList();

			try
			{
				// Deleting by documents must remove every listed file and clear the side of the
				// image that had none.
				manager.Delete(documents);

				Assert.Null(images[1].Back);
				Assert.DoesNotContain(sides, f => File.Exists(f.FullName));
			}
			finally
			{
				// Runs even when an assertion fails, so the static manager holds nothing for the
				// next test.
				manager.Delete();
			}
		}

		static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "RenroVan", name);
	}
}
