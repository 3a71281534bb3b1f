/*
 * Drives AggregationController with the worker definitions under Data/Aggregator. Tests feed it
 * in-memory documents built by Doc and compare each AggregationData row, flattened by Row into
 * key=value pairs in field order. Every test gets a new controller, initialized from the settings
 * and disposed afterwards. Most expected numbers are worked from the three Sales() records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AboutAggregator;
using AboutPlugin;
using Xunit;

namespace About.Tests.Aggregator
{
	/// <summary>
	/// The aggregation jobs through AggregationController, reading Data/Aggregator/aggregation-module-settings.txt
	/// and the aggregators' own settings files.
	/// </summary>
	public class AggregatorTests : IDisposable
	{
		static readonly string DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Aggregator");
		readonly AggregationController m_controller;

		public AggregatorTests()
		{
			m_controller = new AggregationController(new SimpleConfigManager(DataPath));
			m_controller.InitializeController();
		}

		public void Dispose()
		{
			m_controller.Dispose();
		}

		/// <summary>
		/// Takes alternating field names and values, so it expects an even count; each pair becomes
		/// one CommonInternalField.
		/// </summary>
		internal static IAboutDocument Doc(params string[] nameValues)
		{
			var doc = new CommonInternalDocument();
			for (int i = 0; i < nameValues.Length; i += 2)
				doc.Add(new CommonInternalField(nameValues[i], nameValues[i + 1]));
			return doc;
		}

		/// <summary>
		/// Three records over two departments and two months: Sales 100 in March and 50 in April,
		/// Dev 30 in March.
		/// </summary>
		static List<IAboutDocument> Sales()
		{
			return new List<IAboutDocument> {
				Doc("Dept", "Sales", "Date", "20240315", "Amount", "100"),
				Doc("Dept", "Sales", "Date", "20240402", "Amount", "50"),
				Doc("Dept", "Dev", "Date", "20240320", "Amount", "30"),
			};
		}

		/// <summary>
		/// The dictionary's field order is part of what the tests compare.
		/// </summary>
		static string Row(AggregationData data)
		{
			return string.Join(",", data.GetDictionary().Select(kv => kv.Key + "=" + kv.Value));
		}

		[Fact]
		public void GroupingSumsCountsMaxAndAveragePerDept()
		{
			var result = m_controller.Aggregate("depttotals", Sales());

			// Sales: 100+50=150 over 2 records, max 100, average 75. Dev: 30 over 1 record, max
			// 30, average 30. BaseDataList stays null when documents are passed in.
			Assert.Equal(new[] { "Dept=Sales,Total=150,Cnt=2,MaxAmt=100,Avg=75", "Dept=Dev,Total=30,Cnt=1,MaxAmt=30,Avg=30" },
				result.DataList.Select(Row));
			Assert.Null(result.BaseDataList);
		}

		[Fact]
		public void GroupingRegroupsDatesByMonth()
		{
			var result = m_controller.Aggregate("MonthlyTotals", Sales());

			// Dates are regrouped to yyyy/MM: March 100+30=130, April 50.
			Assert.Equal(new[] { "Date=2024/03,Total=130", "Date=2024/04,Total=50" }, result.DataList.Select(Row));
		}

		[Fact]
		public void GroupingCountsARecordWithoutTheSummedFieldAsZero()
		{
			var docs = Sales();
			docs.Add(Doc("Dept", "Dev", "Date", "20240321"));

			var result = m_controller.Aggregate("DeptTotals", docs);

			// The added Dev record has no Amount and counts as 0: Total stays 30, Cnt becomes 2,
			// Avg is 30/2=15 and MaxAmt stays 30.
			Assert.Equal("Dept=Dev,Total=30,Cnt=2,MaxAmt=30,Avg=15", Row(result.DataList[1]));
		}

		[Fact]
		public void CrossTabulationPivotsDeptsByMonthOrderedBySums()
		{
			var result = m_controller.Aggregate("DeptByMonth", Sales());

			// Months become columns. Columns come in column-sum order (April 50 before March 130)
			// and rows in row-sum order (Sales 150 before Dev 30), and Dev's missing April cell is
			// filled with 0.
			Assert.Equal(new[] { "Dept=Sales,2024/04=50,2024/03=100", "Dept=Dev,2024/04=0,2024/03=30" }, result.DataList.Select(Row));
		}

		[Fact]
		public void CrossTabulationRowThresholdComparesEachRowSumOnce()
		{
			// Without ColumnSum the row sums are recomputed on the same rows: Dev's 30 read as 60 passed the threshold 50.
			var result = m_controller.Aggregate("DeptsOver50", Sales());

			Assert.Equal(new[] { "Dept=Sales,2024/03=100,2024/04=50" }, result.DataList.Select(Row));
		}

		[Fact]
		public void TopNKeepsTheBiggestGroupAsAResponse()
		{
			// Keeps the single group with the largest total, Sales with 150, and returns it as an
			// IAboutResponse.
			IAboutResponse response = m_controller.AggregateResponse("TopDept", Sales());

			Assert.Equal(1, response.NumFound);
			Assert.Equal("Sales", response.Documents[0].Get("Dept"));
			Assert.Equal("150", response.Documents[0].Get("Total"));
		}

		[Fact]
		public void SortOrdersByDeptThenAmountAsNumbers()
		{
			// The "Sorted" worker is created by type name from its Module (AboutAggregator.dll).
			Assert.IsType<AggregationWorker>(m_controller.GetAppAggregationWorker("Sorted"));

			var result = m_controller.Aggregate("Sorted", Sales());

			// Dept is sorted first (Dev before Sales); within Sales, the two amounts come out 100
			// then 50.
			Assert.Equal(new[] { "Dev/30", "Sales/100", "Sales/50" }, result.DataList.Select(d => d["Dept"] + "/" + d["Amount"]));
		}

		[Fact]
		public void CorrespondenceGivesRowAndColumnCoordinates()
		{
			var docs = new List<IAboutDocument> {
				Doc("Brand", "BrandA", "Price", "30", "Quality", "10", "Design", "5"),
				Doc("Brand", "BrandB", "Price", "5", "Quality", "25", "Design", "10"),
				Doc("Brand", "BrandC", "Price", "8", "Quality", "6", "Design", "30"),
			};

			// A 3×3 table of brands by attribute yields one two-dimensional point per column, then
			// one per row, checked to three decimals.
			var result = m_controller.Aggregate("Brands", docs).DataList;

			var expected = new Dictionary<string, double[]> {
				{ "Column/Price", new[] { -0.672, 0.298 } }, { "Column/Quality", new[] { 0.011, -0.657 } }, { "Column/Design", new[] { 0.632, 0.314 } },
				{ "Row/BrandA", new[] { -0.697, 0.196 } }, { "Row/BrandB", new[] { 0.150, -0.658 } }, { "Row/BrandC", new[] { 0.576, 0.398 } },
			};
			Assert.Equal(expected.Keys, result.Select(d => d["Type"] + "/" + d["Name"]));
			// The sign of each axis is arbitrary: compare with the first row's signs.
			double signX = Math.Sign((double)result[0]["XValue"]) * Math.Sign(expected["Column/Price"][0]);
			double signY = Math.Sign((double)result[0]["YValue"]) * Math.Sign(expected["Column/Price"][1]);
			foreach (var d in result)
			{
				double[] e = expected[d["Type"] + "/" + d["Name"]];
				Assert.Equal(e[0], signX * (double)d["XValue"], 3);
				Assert.Equal(e[1], signY * (double)d["YValue"], 3);
			}
		}

		[Fact]
		public void AccelGroupingSelectsFromTheEngineIndexNamedByTheOption()
		{
			// A string instead of documents makes the worker read from the engine index named by
			// that option; the result matches the Sales() totals.
			var result = m_controller.Aggregate("AccelTotals", "2024");

			Assert.Equal(new[] { "Dept=Sales,Total=150", "Dept=Dev,Total=30" }, result.DataList.Select(Row));
		}

		[Fact]
		public void UnknownAggregatorNameFailsTheWorkerAndUnknownWorkerNameFailsTheCall()
		{
			// AddWorker instantiates each aggregator by name under AboutAggregator.Group and
			// throws when it cannot. The failed worker is not registered, so a later Aggregate
			// with that name throws as well.
			var setting = AggregationFunction.CreateAggregationWorkerSetting("Bad", new List<AggregatorSetting> {
				new AggregatorSetting { Name = "NoSuchAggregator", Type = AggregationType.Grouping, Config = new AggregatorsConfig() } });

			var e = Assert.Throws<Exception>(() => m_controller.AddWorker(setting));
			Assert.Contains("AboutAggregator.Group.NoSuchAggregatorがインスタンス化できません。", e.Message);

			e = Assert.Throws<Exception>(() => m_controller.Aggregate("Bad", Sales()));
			Assert.Equal("計算種別が見つかりません。", e.Message);
		}

		[Fact]
		public void QueryBySpanGivesARangeOfDaysAndTips()
		{
			string query, tips;
			// From -7 to 0 days relative to now; each end uses its own format, and tips shows the
			// same range as yyyy/MM/dd dates.
			AggregationFunction.GetQueryBySpan(new QuerySpan { Field = "RegDate", Unit = "Days", From = -7, To = 0, FormatFrom = "yyyyMMdd000000", FormatTo = "yyyyMMdd235959" }, out query, out tips);

			DateTime from = DateTime.Now.AddDays(-7), to = DateTime.Now;
			Assert.Equal(string.Format("RegDate:[\"{0:yyyyMMdd}000000\" TO \"{1:yyyyMMdd}235959\"]", from, to), query);
			Assert.Equal(string.Format("期間：{0:yyyy/MM/dd}～{1:yyyy/MM/dd}", from, to), tips);
		}

		[Fact]
		public void ExportWritesQuotedCsv()
		{
			var data = new AggregationData();
			data.Add("A", "x\"y");
			data.Add("B", null);
			data.Add("C", "");
			string path = Path.GetTempFileName();

			AggregationFunction.ExportAggregatedDataToCSV(path, new List<AggregationData> { data }, new List<string> { "A", "B", "C" });

			// Every value is quoted with inner quotes doubled; null becomes an empty unquoted
			// field, and an empty string becomes "".
			Assert.Equal(new[] { "\"A\",\"B\",\"C\"", "\"x\"\"y\",,\"\"" }, File.ReadAllLines(path));
			File.Delete(path);
		}
	}
}
