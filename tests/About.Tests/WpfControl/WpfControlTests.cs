using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AboutPlugin;
using AboutRestResponse.API;
using AboutWpfControl;
using AboutWpfControl.Workers;
using StandIns;
using Xunit;
using static AboutWpf.AlertRule;

namespace About.Tests.WpfControl
{
	/// <summary>
	/// 017's plain workers (no WPF type loaded, so they run under Mono).
	/// </summary>
	public class WpfControlTests
	{
		static string DataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "WpfControl");

		/// <summary>
		/// CSV as FileImportControl reads it: a preview from the top, then the import from the start row 2 (the header
		/// row is the first record). Quoted fields keep their commas and quotes, an all-empty record is skipped and
		/// not counted, a short row is reported and its missing column reads as null.
		/// </summary>
		[Fact]
		public void FlatFileReader_reads_a_csv_file_with_its_header_and_short_rows()
		{
			var reader = new FlatFileReader(FlatFileReader.CreateCSVReaderConfig(",", "UTF-8"), Path.Combine(DataDir, "contacts.csv"));

			FlatFileReadResult preview = reader.ReadFile(2);
			Assert.Equal(new[] { "氏名", "会社", "電話" }, preview.Headers);
			Assert.Equal(4, preview.RecordCount);
			Assert.Equal(new[] { "氏名", "山田 太郎" }, preview.DataList.Select(d => d["Column1"]));

			FlatFileReadResult import = reader.ReadFile(0, 2);
			Assert.Equal(new[] { "山田 太郎", "佐藤", "鈴木 \"一郎\"" }, import.DataList.Select(d => d["Column1"]));
			Assert.Equal("株式会社A, 本社", import.DataList[0]["Column2"]);
			Assert.Null(import.DataList[1]["Column3"]);
			// The short row is reported by the count of rows taken before it (one: 山田).
			Assert.Equal(new[] { 1 }, import.ErrorRecords);
		}

		/// <summary>
		/// TSV in the encoding the settings name (Shift_JIS): fields split at tabs with one outer quote stripped, blank
		/// lines skipped; the start row counts physical lines.
		/// </summary>
		[Fact]
		public void FlatFileReader_reads_a_shift_jis_tsv_file()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
			try
			{
				File.WriteAllText(path, "\"氏名\"\t会社\r\n\r\n\"山田\"\t株式会社A\r\n佐藤\tB社\r\n", Encoding.GetEncoding("Shift_JIS"));
				var reader = new FlatFileReader(new FlatFileReaderConfig("\t", "Shift_JIS") { Type = FlatFileType.TSV }, path);

				FlatFileReadResult result = reader.ReadFile(0, 3);
				Assert.Equal(new[] { "氏名", "会社" }, result.Headers);
				Assert.Equal(3, result.RecordCount);
				Assert.Equal(new[] { "山田|株式会社A", "佐藤|B社" }, result.DataList.Select(d => d["Column1"] + "|" + d["Column2"]));
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// A read result as documents: one per row, its fields named by the headers (looked up ignoring case), a
		/// missing column as a null value.
		/// </summary>
		[Fact]
		public void FlatFileResponse_gives_each_row_as_a_document_with_the_headers_as_field_names()
		{
			var result = new FlatFileReader(FlatFileReader.CreateCSVReaderConfig(",", "UTF-8"), Path.Combine(DataDir, "contacts.csv")).ReadFile(0, 2);

			IAboutResponse response = new FlatFileResponse(result);
			Assert.Equal(3, response.Documents.Count);
			IAboutDocument yamada = response.Documents[0];
			Assert.Equal(new[] { "氏名", "会社", "電話" }, yamada.Fields.Select(f => f.Name));
			Assert.Equal("03-1111-2222", yamada.Get("電話"));
			Assert.Equal("株式会社A, 本社", yamada.GetFields("会社").Single().Value);
			Assert.Null(response.Documents[1].Get("電話"));
			Assert.Null(yamada.Get("住所"));
		}

		static HLCExtractionRuleResult Pick(HLCExtractionType type, string value = null, List<string> values = null, List<ManualSelection> selections = null)
		{
			return new HLCExtractionRuleResult
			{
				Rule = new HLCExtractionRule { Type = type, TargetField = "area", ManualSelections = selections },
				Value = value,
				Values = values,
			};
		}

		/// <summary>
		/// With choices, a picked choice's values are matched by its match type and operand: plain values as a set,
		/// patterns combined by AND or OR; a pick that names no choice with values leaves the match true.
		/// </summary>
		[Fact]
		public void IsMatchingValues_matches_a_picked_choice_by_its_match_type_and_operand()
		{
			var selections = new List<ManualSelection>
			{
				new ManualSelection { Text = "関東", Values = new List<string> { "東京", "神奈川" } },
				new ManualSelection { Text = "株式会社で支店", Values = new List<string> { "^株式会社", "支店$" }, MatchType = AlertConditionType.Str_Regular, Operand = ManualSelection.OperandType.AND },
				new ManualSelection { Text = "株式会社か支店", Values = new List<string> { "^株式会社", "支店$" }, MatchType = AlertConditionType.Str_Regular, Operand = ManualSelection.OperandType.OR },
			};
			Assert.True(Pick(HLCExtractionType.Combo, "関東", selections: selections).IsMatchingValues("神奈川", null));
			Assert.False(Pick(HLCExtractionType.Combo, "関東", selections: selections).IsMatchingValues("大阪", null));
			Assert.True(Pick(HLCExtractionType.Combo, "株式会社で支店", selections: selections).IsMatchingValues("株式会社A 大阪支店", null));
			Assert.False(Pick(HLCExtractionType.Combo, "株式会社で支店", selections: selections).IsMatchingValues("株式会社A 本社", null));
			Assert.True(Pick(HLCExtractionType.MultiCombo, values: new List<string> { "関東", "株式会社か支店" }, selections: selections).IsMatchingValues("株式会社A 本社", null));
			Assert.True(Pick(HLCExtractionType.Combo, "その他", selections: selections).IsMatchingValues("大阪", null));
		}

		/// <summary>
		/// The lead list merged by a number group field: a lead whose number is blank (DBNull in the table) forms its own
		/// group, beside the group of the number.
		/// </summary>
		[Fact]
		public void HLCViewDataManager_merges_the_leads_by_a_number_group_field_with_a_blank_number()
		{
			var setting = new HLCViewSetting
			{
				FieldSetting = new HLCFieldSetting
				{
					GroupFields = new List<AboutWpf.NPGroupField> { new AboutWpf.NPGroupField { Field = "amount", FieldType = AboutWpf.NPFieldInfo.NPFieldType.Number } },
					ViewFields = new List<AboutWpf.NPFieldInfo> { new AboutWpf.NPFieldInfo { Field = "name" } },
					BringFields = new List<HLCBringFieldInfo>(),
					MergeSetting = new HLCMergeSetting { MergeTargetField = "name" },
				},
			};
			var manager = new HLCViewDataManager(setting, new List<ColumnItem> { new ColumnItem { Name = "name", Type = ColumnItem.ColumnTypes.String } });
			manager.InitializeDataTables();
			foreach (var lead in new[] { new object[] { "山田", 10.0 }, new object[] { "佐藤", DBNull.Value } })
			{
				System.Data.DataRow row = manager.LeadDataTable.NewRow();
				row["name"] = lead[0];
				row["amount"] = lead[1];
				manager.LeadDataTable.Rows.Add(row);
			}

			manager.UpdateMergedTable();
			Assert.Equal(new[] { "10|山田", "|佐藤" }, manager.MergedResultDataTable.Rows.Cast<System.Data.DataRow>().Select(r => r["amount"] + "|" + r["name"]));
		}

		/// <summary>
		/// The viewer's query option read from meishirequest-settings.txt: the direct query joined by its connector
		/// with the span, whose %From%/%To% are the first and last moments (UTC) of the span's days.
		/// </summary>
		[Fact]
		public void MeishiRequestQueryOption_joins_the_query_with_the_span_of_the_settings()
		{
			var setting = (MeishiRequestViewerSetting)new SimpleConfigManager(DataDir).Deserialize(typeof(MeishiRequestViewerSetting), "meishirequest-settings.txt");

			DateTime today = DateTime.Now.Date;
			string from = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(today.AddDays(-6), DateTimeKind.Local)).ToString("yyyy-MM-ddTHH:mm:ssZ");
			string to = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(today.AddSeconds(86399), DateTimeKind.Local)).ToString("yyyy-MM-ddTHH:mm:ssZ");
			Assert.Equal("bypass_option_c:1 and (insertDate:[" + from + " TO " + to + "])", setting.QueryOption.GetQuery());
			Assert.Equal(MeishiRequestThemeColors.Red, setting.Theme);

			// From last month: from the first day of last month up to today; no direct query, no connector.
			setting.QueryOption.Query = null;
			setting.QueryOption.Span.Unit = "FromLastMonth";
			DateTime first = new DateTime(today.Year, today.Month, 1).AddMonths(-1);
			Assert.StartsWith("(insertDate:[" + TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(first, DateTimeKind.Local)).ToString("yyyy-MM-ddTHH:mm:ssZ") + " TO " + to,
				setting.QueryOption.GetQuery());
		}

		/// <summary>
		/// A direct query with no span configured is the whole query, with no connector after it.
		/// </summary>
		[Fact]
		public void MeishiRequestQueryOption_gives_a_direct_query_without_a_span_as_it_is()
		{
			var option = new MeishiRequestQueryOption { Query = "bypass_option_c:1" };

			Assert.Equal("bypass_option_c:1", option.GetQuery());
		}

		/// <summary>
		/// Texts 017 and 004 read from Properties.Resources (the embedded Resources.resx), one whose key differs from
		/// its property name and one used as a format.
		/// </summary>
		[Fact]
		public void Resources_read_the_texts_of_the_embedded_resx()
		{
			Assert.Equal("キャンセル", AboutWpfControl.Properties.Resources.MessageBox_Cancel);
			Assert.Equal("スキャナーに接続できません。接続を確認してください。", AboutWpfControl.Properties.Resources.CanonScannerException__4585);
			Assert.Equal("タグは200個まで選択できます。", string.Format(AboutWpfControl.Properties.Resources.TagCountLimit, 200));
		}

		static StandInHost NewService()
		{
			var host = new StandInHost(0, new RestServiceStandIn());
			var service = host.Get<RestServiceStandIn>();
			service.AddUser("taro", "秘密pass");
			service.AddApplication("meishi", "名刺");
			service.AddApplication("scan", "スキャン名刺", "meishi");
			service.AddApplication("crm", "顧客");
			service.AddDocument("scan", "box1", "name", "山田", "date", "2024-03-01", "company", "ABC");
			service.AddDocument("scan", "box1", "name", "佐藤", "date", "2024-01-15", "company", "XYZ");
			service.AddDocument("scan", "box1", "name", "山田", "date", "2024-02-10", "company", "DEF");
			return host;
		}

		/// <summary>
		/// RestResponseClient against the REST service stand-in: sign-in, the leaf applications, and searches as a
		/// table and as rows, one request after another on one client (its reply streams are closed).
		/// </summary>
		[Theory]
		[InlineData(DataFormat.JSON)]
		[InlineData(DataFormat.XML)]
		public void RestResponseClient_signs_in_lists_the_leaf_applications_and_searches(DataFormat format)
		{
			using (var host = NewService())
			{
				var client = new RestResponseClient(host.BaseUrl + "RestService.svc/v1", "taro", "秘密pass", format);
				Assert.Equal(new[] { "scan", "crm" }, client.GetBottomApplications().Select(a => a.app_id));
				Assert.False(string.IsNullOrEmpty(client.SessionId));

				var table = client.SearchResponseDataTable("scan", "box1", "name:山田", "date", false, new List<string> { "name", "date" });
				Assert.Equal(new[] { "2024-02-10", "2024-03-01" }, table.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["date"]));
				Assert.False((bool)table.Rows[0]["IsSelectedColumn"]);
				Assert.Equal(2, client.SearchedTotalCount);
				Assert.False(client.HasNext);

				List<List<string>> rows = client.Search("scan", null, null, "date", true, new List<string> { "company" });
				Assert.Equal(new[] { "ABC", "DEF", "XYZ" }, rows.Select(r => r.Single()));
				Assert.Equal(3, client.SearchedTotalCount);
			}
		}
	}
}
