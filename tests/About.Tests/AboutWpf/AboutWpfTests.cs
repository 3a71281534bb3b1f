using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using AboutWpf;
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

		public class HotListSetting
		{
			public List<NPFieldInfo> ViewFields { get; set; }
			[XmlArrayItem("MatchingRule")]
			public List<AlertRule> MatchingRules { get; set; }
		}

		/// <summary>
		/// HotList settings are read by XmlSerializer (under Mono too: no WPF type is loaded), and each
		/// rule is applied to a row's value as 017's HLCViewDataManager does: numbers by the numeric
		/// overload, text by the text overload, coupled conditions combined.
		/// </summary>
		[Fact]
		public void HotListRulesReadFromSettingsMatchValuesByConditionType()
		{
			const string xml = @"<HotListSetting>
  <ViewFields><NPFieldInfo><Field>amount</Field><FieldType>Numeric</FieldType><Align>Right</Align><Width>80</Width></NPFieldInfo></ViewFields>
  <MatchingRules>
    <MatchingRule><TargetField>amount</TargetField><ConditionType>Num_GreaterEqual</ConditionType>
      <ConditionValue><Type>Constant</Type><Value>100</Value></ConditionValue>
      <CouplingConditions><AlertCouplingCondition><CouplingConditionType>And</CouplingConditionType><TargetField>name</TargetField>
        <ConditionType>Str_Regular</ConditionType><ConditionValue><Value>^株式会社</Value></ConditionValue></AlertCouplingCondition></CouplingConditions>
      <MatchedValue>大口</MatchedValue><PriorityNumber>2</PriorityNumber></MatchingRule>
  </MatchingRules>
</HotListSetting>";
			var setting = (HotListSetting)new XmlSerializer(typeof(HotListSetting)).Deserialize(new StringReader(xml));
			NPFieldInfo field = Assert.Single(setting.ViewFields);
			Assert.Equal(NPFieldInfo.NPFieldType.Number, field.FieldType);
			Assert.Equal("Right", field.AlignValue);
			AlertRule rule = Assert.Single(setting.MatchingRules);
			AlertCouplingCondition coupling = Assert.Single(rule.CouplingConditions);

			Func<double, string, bool> matches = (amount, name) =>
				AlertRuleExtension.IsMatchedAlertRuleParticularly(amount, double.Parse(rule.ConditionValue.Value), rule.ConditionType)
				&& AlertRuleExtension.IsMatchedAlertRuleParticularly(name, coupling.ConditionValue.Value, coupling.ConditionType);
			Assert.True(matches(100, "株式会社山田"));
			Assert.False(matches(99.5, "株式会社山田"));
			Assert.False(matches(150, "山田株式会社"));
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
