using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AboutPlugin;
using AboutWpf.Utilities;

namespace AboutWpf
{
    /// <summary>
    /// A search viewer over an application's documents: the list of documents on the right, and on
    /// the left a tree of its columns with their values (and how many documents hold each), where
    /// choosing a value narrows the list down to the documents holding it.
    /// </summary>
    public partial class WpfNarrowDownTree : UserControl, IAboutSearchedDocumentsViewer
    {
        /// <summary>
        /// The column of the list's tables that holds each row's SearchedResult.
        /// </summary>
        public const string SearchedResultColumn = "SearchedResultColumn";

        private PluginModule m_module = null;
        private string m_path = null;
        private IAboutPlugin m_application = null;
        private List<ColumnItem> m_columns = null;
        private DataTable m_table = null;
        private DataView m_view = null;
        private QueryResult m_result = new QueryResult();

        public event EventHandler SelectedDocumentChanged;
        public event EventHandler DocumentQueried;
        public event EventHandler SelectedDocumentCollectionChanged;

        public WpfNarrowDownTree()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every document of the last query (one row each, one column per column item, Number
        /// columns as double, and the SearchedResultColumn).
        /// </summary>
        public DataTable BaseDataTable { get; private set; }

        /// <summary>
        /// The search viewers a search box may offer beside this one.
        /// </summary>
        public List<PluginModuleSetting> SearchViewerList { get; set; }

        public bool TitleVisibility
        {
            get { return this.textTitle.Visibility == Visibility.Visible; }
            set { this.textTitle.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        #region IAboutView
        public void LoadPlugin(PluginModule module, string path)
        {
            m_module = module;
            m_path = path;
        }

        public void UnloadPlugin()
        {
            Clear();
            m_module = null;
            m_path = null;
            m_application = null;
        }

        public string AppTitle
        {
            get
            {
                if (m_application != null)
                    return m_application.AppTitle;
                return m_module == null ? string.Empty : m_module.Name;
            }
        }

        public string Path
        {
            get { return m_path; }
        }

        public PluginModule PluginModule
        {
            get { return m_module; }
        }

        /// <summary>
        /// Prints the list as shown, after the print dialog.
        /// </summary>
        public void Print()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
                dialog.PrintVisual(this.gridDocuments, AppTitle);
        }

        /// <summary>
        /// WPF has no print preview of its own: the print dialog is shown instead.
        /// </summary>
        public void PrintPreview()
        {
            Print();
        }

        public void ClearDisplay()
        {
            Clear();
        }
        #endregion

        #region IAboutSearchedDocumentsViewer
        /// <summary>
        /// The columns of the list from now on (the application's columns until set).
        /// </summary>
        public void Update(List<ColumnItem> columns)
        {
            m_columns = columns;
            ShowTable(CreateTable());
        }

        public void Add(IAboutDocument doc, IAboutPlugin app)
        {
            if (m_application == null)
                m_application = app;
            if (m_table == null)
                ShowTable(CreateTable());
            AddRow(m_table, doc, app);
            ShowTable(m_table);
        }

        public void Clear()
        {
            ShowTable(null);
        }

        public void QueryDocuments(string queryText, string sortText, bool reverse, ApplicationFolder folder)
        {
            throw new NotSupportedException("An application folder names no application to search; QueryDocuments3 searches one.");
        }

        public void QueryDocuments2(string queryText, string option, string sortText, bool reverse, object node, ApplicationFolder folder)
        {
            throw new NotSupportedException("An application folder names no application to search; QueryDocuments3 searches one.");
        }

        public QueryCountTable QueryDocumentCount(QueryCounter counter, string queryText, string option, object node, ApplicationFolder folder)
        {
            throw new NotSupportedException("An application folder names no application to search; QueryDocumentCount3 counts in one.");
        }

        public QueryResult Result
        {
            get { return m_result; }
        }

        /// <summary>
        /// Searches the application's index (every document for an empty query), keeps every hit
        /// in BaseDataTable, shows them and raises DocumentQueried. option and node are not used.
        /// </summary>
        public void QueryDocuments3(string queryText, string option, string sortText, bool reverse, object node, IAboutPlugin app)
        {
            Stopwatch watch = Stopwatch.StartNew();
            m_application = app;
            if (m_columns == null)
                m_columns = app.Columns;

            IAboutResponse response = app.IndexManager.CreateSearcher().Query(string.IsNullOrEmpty(queryText) ? "*:*" : queryText, sortText, reverse);
            var documents = new List<IAboutDocument>();
            if (response != null && response.Documents != null)
            {
                // The response holds one page; the next pages are read by moving StartIndex on.
                documents.AddRange(response.Documents);
                while (documents.Count < response.NumFound)
                {
                    response.StartIndex = documents.Count;
                    if (response.Documents == null || response.Documents.Count == 0)
                        break;
                    documents.AddRange(response.Documents);
                }
            }

            DataTable table = CreateTable();
            foreach (IAboutDocument doc in documents)
                AddRow(table, doc, app);
            this.BaseDataTable = table;
            ShowTable(table);
            watch.Stop();

            m_result = new QueryResult
            {
                Times = string.Format("{0:0.000}秒", watch.Elapsed.TotalSeconds),
                Total = app.IndexManager.NumDocs,
                Hits = response == null ? 0 : response.NumFound,
                Start = 0,
                RowCount = documents.Count,
            };
            DocumentQueried?.Invoke(this, EventArgs.Empty);
        }

        public QueryCountTable QueryDocumentCount3(QueryCounter counter, string queryText, string option, object node, IAboutPlugin app)
        {
            return app.IndexManager.CreateSearcher().QueryCount(queryText, counter);
        }

        /// <summary>
        /// Writes the documents listed as CSV (UTF-8): the column titles, then one line each. An empty
        /// path asks for the file; cancelling saves nothing.
        /// </summary>
        public void SaveFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "CSV (*.csv)|*.csv", DefaultExt = ".csv" };
                if (dialog.ShowDialog() != true)
                    return;
                path = dialog.FileName;
            }
            List<string> headers = Columns.Select(c => string.IsNullOrEmpty(c.Text) ? c.Name : c.Text).ToList();
            var rows = new List<List<string>>();
            for (int i = 0; i < Count; i++)
                rows.Add(Columns.Select(c => GetItemText(i, c.Name)).ToList());
            CsvExporter.ExportCsv(path, headers, rows, "UTF-8");
        }

        public List<ColumnItem> Columns
        {
            get { return m_columns ?? new List<ColumnItem>(); }
        }

        /// <summary>
        /// How many documents are listed (after narrowing down).
        /// </summary>
        public int Count
        {
            get { return m_view == null ? 0 : m_view.Count; }
        }

        public List<SearchedResult> Results
        {
            get
            {
                if (m_view == null)
                    return new List<SearchedResult>();
                return m_view.Cast<DataRowView>().Select(r => r[SearchedResultColumn] as SearchedResult).ToList();
            }
        }

        public string GetItemText(int row, string name)
        {
            return Convert.ToString(m_view[row][name]);
        }

        public IAboutDocument SelectedDocument
        {
            get { return SelectedResult == null ? null : SelectedResult.Document; }
        }

        public IAboutPlugin SelectedApplication
        {
            get { return SelectedResult == null ? m_application : SelectedResult.Application; }
        }

        public void Next()
        {
            if (this.gridDocuments.SelectedIndex < Count - 1)
                SelectRow(this.gridDocuments.SelectedIndex + 1);
        }

        public void Prev()
        {
            if (this.gridDocuments.SelectedIndex > 0)
                SelectRow(this.gridDocuments.SelectedIndex - 1);
        }

        /// <summary>
        /// Lists these documents instead (BaseDataTable stays as the last query left it).
        /// </summary>
        public void LoadDocuments(IAboutPlugin app, List<IAboutDocument> results)
        {
            m_application = app;
            if (m_columns == null && app != null)
                m_columns = app.Columns;
            DataTable table = CreateTable();
            foreach (IAboutDocument doc in results)
                AddRow(table, doc, app);
            ShowTable(table);
        }
        #endregion

        private SearchedResult SelectedResult
        {
            get
            {
                DataRowView row = this.gridDocuments.SelectedItem as DataRowView;
                return row == null ? null : row[SearchedResultColumn] as SearchedResult;
            }
        }

        private void SelectRow(int index)
        {
            this.gridDocuments.SelectedIndex = index;
            this.gridDocuments.ScrollIntoView(this.gridDocuments.SelectedItem);
        }

        private static bool IsNumber(ColumnItem column)
        {
            return string.Equals(column.Type, ColumnItem.ColumnTypes.Number, StringComparison.OrdinalIgnoreCase);
        }

        private DataTable CreateTable()
        {
            var table = new DataTable();
            foreach (ColumnItem column in Columns.Where(c => !string.IsNullOrEmpty(c.Name)))
            {
                if (!table.Columns.Contains(column.Name))
                    table.Columns.Add(column.Name, IsNumber(column) ? typeof(double) : typeof(string));
            }
            table.Columns.Add(SearchedResultColumn, typeof(SearchedResult));
            return table;
        }

        /// <summary>
        /// One row per document: its field values (a Number column that does not read as a number
        /// is left empty) and its SearchedResult.
        /// </summary>
        private static void AddRow(DataTable table, IAboutDocument doc, IAboutPlugin app)
        {
            DataRow row = table.NewRow();
            foreach (DataColumn column in table.Columns)
            {
                if (column.ColumnName == SearchedResultColumn)
                    continue;
                string value = doc.Get(column.ColumnName);
                double number;
                if (column.DataType == typeof(double))
                    row[column] = double.TryParse(value, out number) ? (object)number : DBNull.Value;
                else
                    row[column] = (object)value ?? DBNull.Value;
            }
            row[SearchedResultColumn] = new SearchedResult { Application = app, Document = doc };
            table.Rows.Add(row);
        }

        /// <summary>
        /// Lists the rows of table and builds the narrowing tree from them.
        /// </summary>
        private void ShowTable(DataTable table)
        {
            m_table = table;
            m_view = table == null ? null : new DataView(table);
            this.textTitle.Text = AppTitle;

            this.gridDocuments.Columns.Clear();
            foreach (ColumnItem column in Columns.Where(c => table != null && table.Columns.Contains(c.Name)))
            {
                var gridColumn = new DataGridTextColumn
                {
                    Header = string.IsNullOrEmpty(column.Text) ? column.Name : column.Text,
                    Binding = new Binding("[" + column.Name + "]"),
                };
                if (column.Width > 0)
                    gridColumn.Width = column.Width;
                if (string.Equals(column.Align, "RIGHT", StringComparison.OrdinalIgnoreCase))
                {
                    var style = new Style(typeof(TextBlock));
                    style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                    gridColumn.ElementStyle = style;
                }
                this.gridDocuments.Columns.Add(gridColumn);
            }
            this.gridDocuments.ItemsSource = m_view;

            // One node per column, under it one node per value with the number of rows holding it.
            var nodes = new ObservableCollection<ContainerTreeNode>();
            if (table != null)
            {
                foreach (ColumnItem column in Columns.Where(c => table.Columns.Contains(c.Name)))
                {
                    var values = new ObservableCollection<ContainerTreeNode>();
                    var columnNode = new ContainerTreeNode(string.IsNullOrEmpty(column.Text) ? column.Name : column.Text, table.Rows.Count,
                        string.Empty, false, null, null, values, false, Visibility.Collapsed, true, null, false);
                    foreach (var group in table.Rows.Cast<DataRow>().GroupBy(r => r[column.Name])
                        .OrderBy(g => g.Key is double ? (double)g.Key : double.MinValue).ThenBy(g => Convert.ToString(g.Key)))
                    {
                        values.Add(new ContainerTreeNode(Convert.ToString(group.Key), group.Count(), column.Name, false, null, group.Key, null,
                            false, Visibility.Collapsed, true, columnNode, false));
                    }
                    nodes.Add(columnNode);
                }
            }
            this.treeNarrowDown.ItemsSource = nodes;
            SelectedDocumentCollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A value node narrows the list down to the rows holding its value (Tag) in its column
        /// (Option); a column node lists every row again.
        /// </summary>
        private void treeNarrowDown_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (m_view == null)
                return;
            ContainerTreeNode node = e.NewValue as ContainerTreeNode;
            if (node == null || node.ParentNode == null)
                m_view.RowFilter = string.Empty;
            else
            {
                string column = "[" + node.Option.Replace("]", "\\]") + "]";
                if (node.Tag is double)
                    m_view.RowFilter = column + " = " + ((double)node.Tag).ToString("R", System.Globalization.CultureInfo.InvariantCulture);
                else if (node.Tag is string)
                    m_view.RowFilter = "IsNull(" + column + ", '') = '" + ((string)node.Tag).Replace("'", "''") + "'";
                else
                    m_view.RowFilter = column + " IS NULL";
            }
            SelectedDocumentCollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void gridDocuments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedDocumentChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
