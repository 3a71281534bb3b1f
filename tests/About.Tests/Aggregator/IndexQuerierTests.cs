/*
 * Builds a small on-disk FileSystemIndexManager index in a fresh temp folder and runs the
 * controller's searcher path over it. The index holds five department records, four dated today
 * and one a year ago. The writer is optimized and closed before the controller is created. Dispose
 * disposes the controller first, then deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using AboutAggregator;
using AboutIndexManager;
using AboutPlugin;
using Xunit;

namespace About.Tests.Aggregator
{
	/// <summary>
	/// The worker's searcher path: IndexQuerier paging through a FileSystemIndexManager (006) index.
	/// </summary>
	public class IndexQuerierTests : IDisposable
	{
		static readonly string DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Aggregator");
		readonly string m_folder = Path.Combine(Path.GetTempPath(), "about-aggregation-" + Guid.NewGuid().ToString("N"));
		readonly FileSystemIndexManager m_index;
		readonly AggregationController m_controller;

		public IndexQuerierTests()
		{
			// Dates in yyyyMMdd, so this year's and last year's records fall on either side of a
			// current-year span.
			string thisYear = DateTime.Now.ToString("yyyyMMdd"), lastYear = DateTime.Now.AddYears(-1).ToString("yyyyMMdd");
			m_index = new FileSystemIndexManager(m_folder, "text", 2);
			IAboutWriter writer = m_index.CreateWriter(true);
			foreach (string[] row in new[] {
				new[] { "Sales", "100", thisYear }, new[] { "Sales", "20", thisYear }, new[] { "Dev", "300", thisYear },
				new[] { "Support", "45", thisYear }, new[] { "Sales", "150", lastYear } })
			{
				IAboutDocument doc = m_index.CreateDocument();
				// Dept is analyzed, so the prefix query Dept:S* matches both Sales and Support;
				// Amount and RegDate are stored unanalyzed.
				doc.Add(m_index.CreateField("Dept", row[0], DocumentField.FieldStore.YES, DocumentField.FieldIndex.ANALYZED));
				doc.Add(m_index.CreateField("Amount", row[1], DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
				doc.Add(m_index.CreateField("RegDate", row[2], DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
				writer.AddDocument(doc);
			}
			writer.Optimize();
			writer.Close();
			m_controller = new AggregationController(new SimpleConfigManager(DataPath));
			m_controller.InitializeController();
		}

		public void Dispose()
		{
			m_controller.Dispose();
			Directory.Delete(m_folder, true);
		}

		static string[] DeptAmounts(AggregationResult result)
		{
			return result.DataList.Select(d => d["Dept"] + "/" + d["Amount"]).ToArray();
		}

		[Fact]
		public void SearcherPathKeepsThisYearsSDeptsWithinTheAmountRangePageByPage()
		{
			// Query "Dept:S*" within the current year (span), two rows a page, rules Amount 40..200 AND Dept ^S.
			var result = m_controller.Aggregate("SalesSearch", m_index.CreateSearcher(2), true);

			Assert.Equal(new[] { "Sales/100", "Support/45" }, DeptAmounts(result));
			// Both properties refer to the same list object on this path.
			Assert.Same(result.DataList, result.BaseDataList);
		}

		[Fact]
		public void SearcherPathWithRowsUnderTheSearchersPageReadsEachDocumentOnce()
		{
			// A worker with no aggregators and no span, so every Dept:S* match comes back as read.
			m_controller.AddWorker(new AggregationWorkerSetting {
				Name = "AllS",
				SearcherSetting = new AggregationSearcherSetting { SearchCondition = new SearchCondition { Query = "Dept:S*", Rows = 2 } },
				AggregationSettings = new System.Collections.Generic.List<AggregatorSetting>() });

			// A searcher with its default rows (5000) reads every document on its first page.
			var result = m_controller.Aggregate("AllS", new FileSystemIndexManager(m_folder, "text", 0).CreateSearcher(), false);

			// Last year's Sales 150 is included because no span applies. Each document appears
			// once even though the searcher's page is larger than Rows 2.
			Assert.Equal(new[] { "Sales/100", "Sales/20", "Support/45", "Sales/150" }, DeptAmounts(result));
		}
	}
}
