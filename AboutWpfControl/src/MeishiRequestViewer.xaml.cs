/*
 * Wraps the narrow-down tree control as a document viewer, forwarding the view and search
 * interface members to it and re-raising its selection and query events with this control as
 * sender. QueryDocuments3 loads the viewer settings from the plugin's configuration, appends the
 * configured option clause to the query and hands it to the tree. When the tree reports a finished
 * query, a copy of its result table is filtered by the radio buttons (everyone or the configured
 * target, this month or last month). The matching documents are loaded back into the tree, and the
 * period and card count figures are shown. m_settings and m_activeApplication are set by
 * QueryDocuments3, so the figures rely on it having run first.
 */
using AboutPlugin;
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace AboutWpfControl
{
	/// <summary>
	/// MeishiRequestViewer.xaml の相互作用ロジック
	/// </summary>
	public partial class MeishiRequestViewer : UserControl, IAboutSearchedDocumentsViewer
	{
		/// <summary>
		/// Column names read from each result row when summing card counts per bypass kind and
		/// status.
		/// </summary>
		protected const string Status2Field = "status2_c";
		protected const string BypassOptionField = "bypass_option_c";
		protected const string CardCountField = "card_count_c";

		/// <summary>
		/// Plugin passed to the last QueryDocuments3 call; the filtered documents are loaded into
		/// the tree under it.
		/// </summary>
		private IAboutPlugin m_activeApplication = null;
		/// <summary>
		/// Reloaded on each QueryDocuments3 call and null when deserialization yields nothing; the
		/// code checks for null before theming, the query option and the per-status figures.
		/// </summary>
		private MeishiRequestViewerSetting m_settings = null;
		/// <summary>
		/// Snapshot of the tree's result table from the latest query; radio button changes
		/// re-filter this copy rather than querying again.
		/// </summary>
		private DataTable m_baseDataTable = null;
		private DataRow[] m_filteredRows = null;

		public MeishiRequestViewer()
		{
			InitializeComponent();
			// Starts the tree with an empty viewer list.
			wpfNarrowDownTree.SearchViewerList = new List<PluginModuleSetting>();
			wpfNarrowDownTree.DocumentQueried += new EventHandler(wpfNarrowDownTree_DocumentQueried);
			((IAboutSearchedDocumentsViewer)wpfNarrowDownTree).SelectedDocumentChanged += (s, e) =>
			{
				// The delegate is copied to a local before the null check, so an unsubscribe
				// between the check and the call cannot leave a null invoke.
				EventHandler handler = SelectedDocumentChanged;
				if (handler != null) handler(this, e);
			};
			((IAboutSearchedDocumentsViewer)wpfNarrowDownTree).SelectedDocumentCollectionChanged += (s, e) =>
			{
				EventHandler handler = SelectedDocumentCollectionChanged;
				if (handler != null) handler(this, e);
			};
		}

		/// <summary>
		/// Runs after every query in the tree, so the figures always follow the latest result set.
		/// The viewer's own DocumentQueried is raised after them.
		/// </summary>
		private void wpfNarrowDownTree_DocumentQueried(object sender, EventArgs e)
		{
			try
			{
				// Copy takes the schema and rows as they are now, so later re-filtering works on
				// this snapshot and not on the tree's own table.
				m_baseDataTable = wpfNarrowDownTree.BaseDataTable.Copy();
				LoadUsageSituation();
			}
			catch (Exception ex)
			{
				// LoadUsageSituation handles its own errors, so this catch mainly covers a failed
				// copy, such as when the tree has no table.
				LogWriter.WriteException("集計処理に失敗しました。", ex, string.Format("{0}.{1}",
					MethodBase.GetCurrentMethod().DeclaringType.FullName,
					MethodBase.GetCurrentMethod().Name));
				CustomMessageBox.Show("集計処理に失敗しました。" + ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}

			// Raised whether or not the figures were updated, so listeners always learn that the
			// query finished.
			EventHandler handler = DocumentQueried;
			if (handler != null) handler(this, e);
		}

		#region IAboutView スインターフェースレイアウト
		public void LoadPlugin(PluginModule module, string path)
		{
			((IAboutView)this.wpfNarrowDownTree).LoadPlugin(module, path);
		}
		public void UnloadPlugin()
		{
			((IAboutView)this.wpfNarrowDownTree).UnloadPlugin();
		}

		public string AppTitle
		{
			get
			{
				return wpfNarrowDownTree.AppTitle;
			}
		}
		public string Path
		{
			get
			{
				return wpfNarrowDownTree.Path;
			}
		}

		public PluginModule PluginModule
		{
			get
			{
				return wpfNarrowDownTree.PluginModule;
			}
		}
		public void Print()
		{
			((IAboutView)this.wpfNarrowDownTree).Print();
		}
		public void PrintPreview()
		{
			((IAboutView)this.wpfNarrowDownTree).PrintPreview();
		}
		public void ClearDisplay()
		{
			((IAboutView)this.wpfNarrowDownTree).ClearDisplay();
		}
		#endregion 

		#region IAboutSearchedDocumentsViewer スインターフェースレイアウト
		public void Update(List<ColumnItem> columns)
		{
			((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).Update(columns);
		}
		public void Add(IAboutDocument doc, IAboutPlugin app)
		{
			((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).Add(doc, app);
		}
		public void Clear()
		{
			((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).Clear();
		}
		public void QueryDocuments(string queryText, string sortText, bool reverse,
			ApplicationFolder folder)
		{
			((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).QueryDocuments(queryText,
				sortText, reverse, folder);
		}
		public QueryResult Result
		{
			get
			{
				return wpfNarrowDownTree.Result;
			}
		}
		public void QueryDocuments2(string queryText, string option, string sortText,
			bool reverse, object node, ApplicationFolder folder)
		{
			((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).QueryDocuments2(queryText,
				option, sortText, reverse, node, folder);
		}
		public QueryCountTable QueryDocumentCount(QueryCounter counter, string queryText,
			string option, object node, ApplicationFolder folder)
		{
			return ((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).QueryDocumentCount(
				counter, queryText, option, node, folder);
		}
		#endregion 

        /// <summary>
        /// Saving is left entirely to the tree.
        /// </summary>
        public void SaveFile(string path)
        {
            ((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).SaveFile(path);
        }

        #region private method
        /// <summary>
        /// Hides the tree's own title bar; the theme is applied only when settings were loaded.
        /// </summary>
        private void InitiaizeApplication()
		{
			wpfNarrowDownTree.TitleVisibility = false;

			if (m_settings != null)
				SetThemeColor(m_settings.Theme);
		}

		/// <summary>
		/// Any exception from a title element is swallowed, so a theming problem never stops the
		/// query.
		/// </summary>
		private void SetThemeColor(MeishiRequestThemeColors color)
		{
			try
			{
				inputTitleMain.SetThemeColor(color);
				inputTitleTarget.SetThemeColor(color);
				inputTitleTerm.SetThemeColor(color);
				inputTitleHitory.SetThemeColor(color);
			}
			catch { }
		}

		/// <summary>
		/// Doubles single quotes so the value stays inside the quoted literal of a DataTable.Select
		/// expression; for example a'b becomes a''b, and null becomes an empty string.
		/// </summary>
		private static string EscapeFilterValue(object value)
		{
			return (Convert.ToString(value) ?? string.Empty).Replace("'", "''");
		}

		#endregion

		public void QueryDocuments3(string queryText, string option, string sortText,
			bool reverse, object node, IAboutPlugin app)
		{
			// Kept for LoadUsageSituation, which runs later when the tree raises DocumentQueried.
			m_activeApplication = app;

            //設定取得
            const string SETTING_NAME = "meishirequest-settings.txt";

            // Read again on every call, so edits to the settings file take effect on the next
            // query.
            m_settings = (MeishiRequestViewerSetting)app.ConfigManager.Deserialize(typeof(MeishiRequestViewerSetting),
				SETTING_NAME);

			InitiaizeApplication();

			string query = queryText;
			// The match-all query is blanked so that only the configured option clause, if any,
			// restricts the search.
			if (string.IsNullOrEmpty(query) || query == "*:*")
				query = string.Empty;

            if (m_settings != null)
			{
				string option1 = m_settings.QueryOption.GetQuery();
				if (!string.IsNullOrEmpty(option1))
				{
					// The connector goes in only when the user query is non-blank: for query q,
					// connector C and option o the result is "q C (o)", while an empty query gives
					// just "(o)".
					if (!string.IsNullOrEmpty(query) && query.Trim().Length > 0)
						query += " " + m_settings.QueryOption.QueryConnector + " ";

					query += string.Format("({0})", option1);
				}
			}

			LogWriter.Write(LogLevel.Debug, "Query:" + query,
				string.Format("{0}.{1}",
					MethodBase.GetCurrentMethod().DeclaringType.FullName,
					MethodBase.GetCurrentMethod().Name));

			((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).QueryDocuments3(query,
				option, sortText, reverse, node, app);
		}

		#region 集計処理
		private void LoadUsageSituation()
		{
			try
			{
				IEnumerable<DataRow> rowCollection = null;

				// Each branch matches date_entered by its "yyyy/MM" prefix, where the slash is the
				// culture's date separator, so the prefix must match how the stored dates are
				// written. In January, AddMonths(-1) also rolls the year back. If none of the four
				// pairs is checked, rowCollection stays null and the Select below throws, which
				// the catch reports.
				if (radioTargetAll.IsChecked == true && radioTargetThisMonth.IsChecked == true)
					rowCollection = m_baseDataTable.AsEnumerable().Where(n =>
						n.Field<string>("date_entered").StartsWith(DateTime.Now.ToString("yyyy/MM")));
				else if (radioTargetAll.IsChecked == true && radioTargetLastMonth.IsChecked == true)
					rowCollection = m_baseDataTable.AsEnumerable().Where(n =>
						n.Field<string>("date_entered").StartsWith(DateTime.Now.AddMonths(-1).ToString("yyyy/MM")));
				else if (radioTargetMyself.IsChecked == true && radioTargetThisMonth.IsChecked == true)
					rowCollection = m_baseDataTable.Select(string.Format("{0} = '{1}'", m_settings.Filter.TargetField, 
						EscapeFilterValue(m_settings.Filter.TargetValue))).AsEnumerable().Where(n => n.Field<string>("date_entered").StartsWith(
						DateTime.Now.ToString("yyyy/MM")));
				else if (radioTargetMyself.IsChecked == true && radioTargetLastMonth.IsChecked == true)
					rowCollection = m_baseDataTable.Select(string.Format("{0} = '{1}'", m_settings.Filter.TargetField,
						EscapeFilterValue(m_settings.Filter.TargetValue))).AsEnumerable().Where(n => n.Field<string>("date_entered").StartsWith(
						DateTime.Now.AddMonths(-1).ToString("yyyy/MM")));

				// Every row carries its SearchedResult in SearchedResultColumn; these documents
				// are reloaded into the tree so the list shows only the filtered rows.
				IEnumerable<IAboutDocument> searchedDocuments = rowCollection
					.Select(s => s.Field<SearchedResult>("SearchedResultColumn").Document);

				wpfNarrowDownTree.LoadDocuments(m_activeApplication, searchedDocuments.ToList());

				// The period depends only on the month radio buttons, not on the rows.
				SetPeriodValue();
				SetUsageSituation(rowCollection);

			}
			catch (Exception ex)
			{
				LogWriter.WriteException("切替処理に失敗しました。",
					ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
					MethodBase.GetCurrentMethod().Name));
                CustomMessageBox.Show("切替処理に失敗しました。" + ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void SetPeriodValue()
		{
			DateTime today = DateTime.Now;
			DateTime dateTimeStart;
			DateTime dateTimeEnd;

			if (radioTargetThisMonth.IsChecked == true)
			{
				dateTimeStart = new DateTime(today.Year, today.Month, 1);
				// This month's range ends at the current moment, not at the month's end.
				dateTimeEnd = DateTime.Now;
			}
			else
			{
				dateTimeStart = new DateTime(today.AddMonths(-1).Year, today.AddMonths(-1).Month, 1);
				// The first of this month minus one day gives last month's final day whatever its
				// length, 28 to 31.
				dateTimeEnd = new DateTime(today.Year, today.Month, 1).AddDays(-1);
			}

			inputValuePeriod.Value = string.Format("{0} ～ {1}",
				dateTimeStart.ToString("yyyy/MM/dd"), dateTimeEnd.ToString("yyyy/MM/dd"));
		}

		private void SetUsageSituation(IEnumerable<DataRow> rowCollection)
		{
			// card_count_c is read as double and an empty row set sums to 0; "N0" shows the total
			// rounded with no decimals and with group separators, for example 1234 as 1,234 in
			// cultures using commas.
			double sum_count = rowCollection.Select(n => n.Field<double>(CardCountField)).Sum();
			inputValueRequestCount.Value = sum_count.ToString("N0") + "枚";

			// Rows are grouped on the pair of bypass option and status, each group summing its
			// card counts; the query runs lazily when the loop below enumerates it.
			var groupBy = rowCollection.GroupBy(n => new
			{
				bypass = n.Field<string>(BypassOptionField),
				status = n.Field<string>(Status2Field),
			}).Select(g => new
			{
				g.Key.bypass,
				g.Key.status,
				SumCount = g.Sum(n => n.Field<double>(CardCountField)),
			});

			// Every label is reset first, so a status with no rows shows zero instead of a value
			// left from the previous filter.
			inputValueVerifiedCountNone.Value = "0枚";
			inputValueVerifiedCountDoing.Value = "0枚";
			inputValueVerifiedCountCompleted.Value = "0枚";

			inputValueBypassedCountNone.Value = "0枚";
			inputValueBypassedCountCompleted.Value = "0枚";

			// Without settings the status values cannot be matched, so only the total and the zero
			// labels are shown.
			if (m_settings == null)
				return;

			foreach (var g in groupBy)
			{
				// Bypass rows show only the not-started and complete counts; any other bypass
				// value counts as verified, which also shows the in-progress count. Groups whose
				// status matches no configured value are not shown.
				if (g.bypass == m_settings.QueryOption.KindBypass)
				{
					if (g.status == m_settings.QueryOption.StatusNotStarted)
						inputValueBypassedCountNone.Value = g.SumCount.ToString("N0") + "枚";
					else if (g.status == m_settings.QueryOption.StatusComplete)
						inputValueBypassedCountCompleted.Value = g.SumCount.ToString("N0") + "枚";
				}
				else
				{
					if (g.status == m_settings.QueryOption.StatusNotStarted)
						inputValueVerifiedCountNone.Value = g.SumCount.ToString("N0") + "枚";
					else if (g.status == m_settings.QueryOption.StatusDoing)
						inputValueVerifiedCountDoing.Value = g.SumCount.ToString("N0") + "枚";
					else if (g.status == m_settings.QueryOption.StatusComplete)
						inputValueVerifiedCountCompleted.Value = g.SumCount.ToString("N0") + "枚";
				}
			}
		}

        #endregion

        #region public method
        /// <summary>
        /// Unlike QueryDocuments3, the query text reaches the tree unchanged, without the option
        /// clause from the settings.
        /// </summary>
        public QueryCountTable QueryDocumentCount3(QueryCounter counter, string queryText,
			string option, object node, IAboutPlugin app)
		{
			return ((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).QueryDocumentCount3(
				counter, queryText, option, node, app);
		}

		public List<ColumnItem> Columns
		{
			get { return wpfNarrowDownTree.Columns; }
		}

		public int Count
		{
			get { return wpfNarrowDownTree.Count; }
		}

		public List<SearchedResult> Results
		{
			get { return wpfNarrowDownTree.Results; }
		}

		public string GetItemText(int row, string name)
		{
			return ((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).GetItemText(row, name);
		}

		#region Events
		/// <summary>
		/// Raised from the tree's events in the constructor and after aggregation, with this
		/// control as sender.
		/// </summary>
		public event EventHandler SelectedDocumentChanged;
		public event EventHandler DocumentQueried;
		public event EventHandler SelectedDocumentCollectionChanged;
		#endregion

		public IAboutDocument SelectedDocument
		{
			get { return wpfNarrowDownTree.SelectedDocument; }
		}

		public IAboutPlugin SelectedApplication
		{
			get { return wpfNarrowDownTree.SelectedApplication; }
		}

		public void Next()
		{
			((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).Next();
		}

		public void Prev()
		{
			((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).Prev();
		}

		public void LoadDocuments(IAboutPlugin app, List<IAboutDocument> results)
		{
			((IAboutSearchedDocumentsViewer)this.wpfNarrowDownTree).LoadDocuments(app, results);
		}
		#endregion

		/// <summary>
		/// Re-filters the snapshot from the last query when a target or month radio button is
		/// clicked; LoadUsageSituation already catches its own errors, so this catch only sees what
		/// escapes it.
		/// </summary>
		private void RadioTarget_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				LoadUsageSituation();
			}
			catch (Exception ex)
			{
				LogWriter.WriteException("切替処理に失敗しました。",
					ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
					MethodBase.GetCurrentMethod().Name));
                CustomMessageBox.Show("切替処理に失敗しました。" + ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}
	}
}
