using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AboutWpf.Utilities;
using Xunit;
using static AboutWpf.AlertRule;

namespace About.Tests.AboutWpf
{
	public class AboutWpfTests
	{
		/// <summary>
		/// As 017's FlatFileWriter writes a CSV file: headers, then each row's values in column order, UTF-8.
		/// </summary>
		[Fact]
		public void ExportCsvWritesHeaderAndRowsQuotingOnlyWhereNeeded()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
			try
			{
				var rows = new List<Dictionary<string, string>>
				{
					new Dictionary<string, string> { { "Column1", "山田" }, { "Column2", "東京都, 千代田区" } },
					new Dictionary<string, string> { { "Column1", "say \"hi\"" }, { "Column2", "1行目\n2行目" } },
					new Dictionary<string, string> { { "Column1", " 前空白" }, { "Column2", null } },
				};
				CsvExporter.ExportCsv(path, new List<string> { "氏名", "住所" }, rows.Select(r => r.Values.ToList()).ToList(), "UTF-8");

				string nl = Environment.NewLine;
				Assert.Equal("氏名,住所" + nl + "山田,\"東京都, 千代田区\"" + nl + "\"say \"\"hi\"\"\",\"1行目\n2行目\"" + nl + "\" 前空白\"," + nl,
					File.ReadAllText(path, Encoding.UTF8));
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// The text overload as 017's filters and extraction rules call it.
		/// </summary>
		[Theory]
		[InlineData("tokyo office", "tokyo office", AlertConditionType.Str_Normal, true)]
		[InlineData("tokyo office", "tokyo", AlertConditionType.Str_Normal, false)]
		[InlineData("tokyo office", "of+ice$", AlertConditionType.Str_Regular, true)]
		[InlineData("tokyo office", "(", AlertConditionType.Str_Regular, false)]
		[InlineData("12", "9", AlertConditionType.Num_Greater, true)]
		[InlineData("12", "abc", AlertConditionType.Num_Less, false)]
		[InlineData(null, "", AlertConditionType.Str_Normal, true)]
		public void TextMatchesByConditionType(string value, string target, AlertConditionType type, bool expected)
		{
			Assert.Equal(expected, value.IsMatchedAlertRuleParticularly(target, type));
		}
	}
}
