/*
 * Builds and keeps the DataTables behind a hot list view: a lead table with one row per document
 * passed to AddBaseRow, per-application action rows indexed by a matching key, a merged table with
 * one row per distinct combination of group-field values, and an active table holding the merged
 * rows left after extraction rules. InitializeDataTables must run first, then AddBaseRow for lead
 * documents, and AddActionDataTableInfo followed by LoadActionTable for each action application.
 * UpdateMergedTable then groups the lead rows, after which UpdateMergedDataTableBringFields fills
 * bring columns from matching action rows and UpdateAlertRuleIfEnabled sets the alert image and
 * priority columns. Extraction narrows the action dictionaries through
 * UpdateActionDataTablesByExtraction and rebuilds the active table through
 * UpdateActiveDataTableByExtraction. Long loops raise ProgressChanged through RootDispatcher every
 * 999 items and stop when CancelLoadingFlag is set, clearing the flag as they stop.
 */
using AboutPlugin;
using AboutUtil;
using AboutWpf;
using AboutWpf.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Dynamic;
using System.Reflection;
using System.Windows.Threading;

namespace AboutWpfControl.Workers
{
    /// <summary>
    /// Class for handling the data on HotListControl
    /// </summary>
    public class HLCViewDataManager
    {
        /// <summary>
        /// View setting whose FieldSetting supplies the bring, view, group, merge and alert
        /// configuration read by nearly every method here; only InitializeLeadInformationTable and
        /// SetAlertRuleToDataTable return early when it is null.
        /// </summary>
        private HLCViewSetting m_viewerSetting;

        /// <summary>
        /// Active view columns
        /// </summary>
        private List<ColumnItem> m_activeColumns;

        /// <summary>
        /// Internal column name (SearchedResult)
        /// </summary>
        public const string SEARCHED_RESULT_COLUMN_NAME = "SearchedResultColumn";
        /// <summary>
        /// Internal column name (Alert)
        /// </summary>
        public const string ALERT_IMAGE_COLUMN_NAME = "AlertImageColumn";
        /// <summary>
        /// Internal column name (Alert priority order)
        /// </summary>
        public const string ALERT_PRIORITY_ORDER_COLUMN_NAME = "AlertPriorityOrderColumn";
        /// <summary>
        /// Internal column name (Selected)
        /// </summary>
        public const string SELECTED_COLUMN_NAME = "IsSelectedColumn";

        /// <summary>
        /// Table info dictionary (Key; Application key, Value; table info)
        /// </summary>
        public Dictionary<string, HLCTableInfo> ActionTableDictionary { get; private set; }

        /// <summary>
        /// Cancel loading flag
        /// </summary>
        public bool CancelLoadingFlag { get; set; }

        /// <summary>
        /// Action data loaded flag
        /// </summary>
        public bool ActionDataLoadedFlag { get; set; }

        #region table

        /// <summary>
        /// Lead information data table
        /// </summary>
        public DataTable LeadDataTable { get; private set; }

        /// <summary>
        /// Merged result data table
        /// </summary>
        public DataTable MergedResultDataTable { get; private set; }

        /// <summary>
        /// Active data table
        /// </summary>
        public DataTable ActiveDataTable { get; private set; }

        #endregion

        /// <summary>
        /// Progress and cancellation interval used by every long loop here. LoadActionTable and
        /// UpdateMergedDataTableBringFields test the zero-based index, so for 2500 rows they check
        /// at 0, 999 and 1998; the filter methods count from 1 and first check after 998 rows. Each
        /// check reports the fixed value 1000 rather than a row count.
        /// </summary>
        private const int PROGRESS_ACTION_COUNT = 999;

        /// <summary>
        /// Data manager action type
        /// </summary>
        public enum DataManagerActionType
        {
            /// <summary>
            /// Extraction applying
            /// </summary>
            ExtractionApplying,

            /// <summary>
            /// Create filtered data table
            /// </summary>
            CreateFilteredDataTable,

            /// <summary>
            /// Load action table
            /// </summary>
            LoadActionTable
        }

        /// <summary>
        /// Event handler for watting progress changed
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="workedCount">Worked count</param>
        /// <param name="type">Action type</param>
        public delegate void WatingProgressChangedEventHandler(object sender, int workedCount, DataManagerActionType type);

        /// <summary>
        /// progress event hander
        /// </summary>
        public event WatingProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// dispatcher
        /// </summary>
        public Dispatcher RootDispatcher { private get; set; }

        /// <summary>
        /// ProgressChangedイベントの発生
        /// </summary>
        /// <param name="value"></param>
        private void OnProgressChanged(int value, DataManagerActionType type)
        {
            // Without a dispatcher the progress report is dropped, but the calling loop still runs
            // and can still be cancelled.
            if (RootDispatcher == null)
            {
                return;
            }

            // The delegate ignores its own argument and reads the captured value and type; Invoke
            // passes value only to satisfy the Action<int> signature.
            Action<int> call = delegate (int max)
            {
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, value, type);
                }
            };

            // Dispatcher.Invoke runs the handlers synchronously on the dispatcher's thread, so the
            // worker loop waits until every handler has returned before it continues.
            RootDispatcher.Invoke(call, value);
        }

        /// <summary>
        /// Runs once before the type is first used and changes the process-wide default parsing
        /// configuration, so every other Dynamic LINQ parse in the process sees the same setting.
        /// </summary>
        static HLCViewDataManager()
        {
            // GetQueryableGroupingData projects its keys with ToString() on object values, which Dynamic LINQ refuses unless allowed.
            ParsingConfig.Default.AllowEqualsAndToStringMethodsOnObject = true;
        }

        /// <summary>
        /// Constructor for initialize
        /// </summary>
        public HLCViewDataManager(HLCViewSetting viewSetting, List<ColumnItem> columns)
        {
            // Only references are stored; no tables exist until InitializeDataTables is called,
            // and the column list stays shared with the caller.
            this.m_viewerSetting = viewSetting;
            this.m_activeColumns = columns;
        }

        /// <summary>
        /// Initializing the lead table
        /// </summary>
        private void InitializeLeadInformationTable() 
        {
            // A fresh empty table is assigned before the null checks, so even with no setting or
            // columns callers get a non-null table, just one without columns.
            this.LeadDataTable = new DataTable();
            if (this.m_viewerSetting == null)
            {
                return;
            }
            if (this.m_activeColumns == null)
            {
                return;
            }

            // Active columns go in first, typed Double or string by SetColumnsToDataTable. The
            // internal columns and the bring fields that follow are added without a Contains
            // check, so their names must not already be among these columns or
            // DataColumnCollection.Add throws a DuplicateNameException.
            foreach (ColumnItem column in this.m_activeColumns)
            {
                this.SetColumnsToDataTable(this.LeadDataTable, column);
            }

            //Internal roll
            //灯火
            this.LeadDataTable.Columns.Add(ALERT_PRIORITY_ORDER_COLUMN_NAME, typeof(long));
            //灯火(イメージ)
            this.LeadDataTable.Columns.Add(ALERT_IMAGE_COLUMN_NAME, typeof(object));
            //選択フラグ
            this.LeadDataTable.Columns.Add(SELECTED_COLUMN_NAME, typeof(bool));
            //照会結果
            this.LeadDataTable.Columns.Add(SEARCHED_RESULT_COLUMN_NAME, typeof(object));

            //Bringフィールドを最初に登録
            if (this.m_viewerSetting.FieldSetting.BringFields != null
                && this.m_viewerSetting.FieldSetting.BringFields.Count > 0)
            {
                // Each bring field adds two columns through SetColumnsToDataTable: its output
                // column, named by Field, and a string column named by MatchedValueField.
                foreach (HLCBringFieldInfo bringField in this.m_viewerSetting.FieldSetting.BringFields)
                {
                    this.SetColumnsToDataTable(this.LeadDataTable, bringField);
                }
            }

            //リードフィールド群の登録
            //グルーピングフィールド
            foreach (NPFieldInfo groupField in this.m_viewerSetting.FieldSetting.GroupFields)
            {
                // A group field already present, for example one that is also an active column, is
                // not added again.
                if (this.LeadDataTable.Columns.Contains(groupField.Field) == false)
                {
                    this.SetColumnsToDataTable(this.LeadDataTable, groupField);
                }
            }

            //表示フィールド
            foreach (NPFieldInfo field in this.m_viewerSetting.FieldSetting.ViewFields)
            {
                //Bringフィールドで登録済の場合は登録しない
                if (this.m_viewerSetting.FieldSetting.BringFields.Exists(s => s.Field.Equals(field.Field, StringComparison.CurrentCultureIgnoreCase)) == false)
                {
                    // View fields whose name matches a bring field, compared case-insensitively,
                    // are skipped because the bring field already owns that column; other view
                    // fields are added only when the name is still free.
                    if (this.LeadDataTable.Columns.Contains(field.Field) == false)
                    {
                        this.SetColumnsToDataTable(this.LeadDataTable, field);
                    }
                }
            }

            //Bringフィールドで同名カラムの場合は、内部で持つマッチングカラムを登録
            foreach (HLCBringFieldInfo bringField in this.m_viewerSetting.FieldSetting.BringFields)
            {
                // The MatchingField column holds the value used to find action rows in each table
                // info's NarrowedDic, both when bring fields are filled and when action extraction
                // is judged. It is added only if no earlier step created it, as Double for a
                // Number bring field and as string otherwise.
                if (this.LeadDataTable.Columns.Contains(bringField.MatchingField) == false)
                {
                    Type columnType = bringField.FieldType == NPFieldInfo.NPFieldType.Number ? typeof(Double) : typeof(string);
                    this.LeadDataTable.Columns.Add(bringField.MatchingField, columnType);
                }
            }
        }

        /// <summary>
        /// Create basic skeletal structure of datatable
        /// </summary>
        public void InitializeDataTables() 
        {

            LogWriter.Write(LogLevel.Trace, "InitializeBaseTable Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            
            // Rebuilding both structures discards every earlier lead row and every registered
            // action table, so AddActionDataTableInfo and LoadActionTable must be repeated after
            // each call.
            this.InitializeLeadInformationTable();
            
            this.ActionTableDictionary = new Dictionary<string, HLCTableInfo>();

            LogWriter.Write(LogLevel.Trace, "InitializeBaseTable End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// Creating datatable from document item
        /// </summary>
        /// <param name="docs">document list</param>
        /// <param name="app">application</param>
        /// <returns>datatable</returns>
        private DataTable CreateActionDataTable(List<IAboutDocument> docs, IAboutPlugin app)
        {
            // The schema comes only from the application's column list, typed by
            // SetColumnsToDataTable, plus one object column holding the SearchedResult of each
            // row.
            DataTable table = new DataTable();
            // With no application or no column list the method returns a table without any
            // columns, not even the searched-result column.
            if (app == null)
            {
                return table;
            }
            if (app.Columns == null)
            {
                return table;
            }
            foreach (ColumnItem column in app.Columns)
            {
                this.SetColumnsToDataTable(table, column);
            }

            //Internal column
            //照会結果
            table.Columns.Add(SEARCHED_RESULT_COLUMN_NAME, typeof(object));

            return table;
        }

        /// <summary>
        /// for mapping of document item
        /// </summary>
        /// <param name="prevDoc">previous document</param>
        /// <param name="nowDoc">current document</param>
        /// <param name="map">map</param>
        /// <param name="columns">colmuns</param>
        public void FieldMapping(IAboutDocument prevDoc, IAboutDocument nowDoc, ref List<int> map, List<ColumnItem> columns)
        {
            // The map is rebuilt only when there is no previous document or the two documents have
            // different field counts; otherwise the caller's map is left as it is, on the rule
            // that documents with the same field count keep their fields in the same order. With
            // 12 fields before and 12 now the map is reused; with 13 now it is rebuilt.
            if (prevDoc == null)
            {
                this.FieldMapping(nowDoc, out map, columns);
            }
            else
            {
                if (prevDoc.Fields.Count != nowDoc.Fields.Count)
                {
                    this.FieldMapping(nowDoc, out map, columns);
                }
            }
        }

        /// <summary>
        /// Create the indexes of fields
        /// </summary>
        /// <param name="doc">document</param>
        /// <param name="map">index list(output)</param>
        /// <param name="columns">column information</param>
        private void FieldMapping(IAboutDocument doc, out List<int> map, List<ColumnItem> columns)
        {
            // Reads the document's field list and passes it to the list-based overload, which does
            // the matching.
            this.FieldMapping(doc.Fields, out map, columns);
        }

        /// <summary>
        /// Create the indexes of fields
        /// </summary>
        /// <param name="fields">field list</param>
        /// <param name="map">index list(output)</param>
        /// <param name="columns">column information</param>
        private void FieldMapping(List<IAboutField>fields, out List<int> map, List<ColumnItem> columns)
        {
            // Produces one entry per column giving the position of the first field whose name
            // equals the column name, compared case-sensitively, or -1 when none does. Fields [Id,
            // Name, Date] with columns [Name, Amount, Id] give [1, -1, 0]; the map always has
            // exactly columns.Count entries, aligned with the column list.
            List<string> NameList = new List<string>(fields.Count);
            foreach (IAboutField field in fields)
            {
                NameList.Add(field.Name);
            }

            int length = columns.Count;
            map = new List<int>(length);

            for (int index = 0; index < length; index++)
            {
                // Records whether any field name matched, so an unmatched column still gets an
                // entry and later columns keep their positions in the map.
                bool container = false;
                for (int index2 = 0; index2 < NameList.Count; index2++)
                {
                    if (NameList[index2].Equals(columns[index].Name))
                    {
                        map.Add(index2);
                        container = true;
                        break;
                    }
                }

                if (container == false)
                {
                    map.Add(-1);
                }
            }
        }

        /// <summary>
        /// Adding table information after initializing is finished
        /// </summary>
        public void AddActionDataTableInfo(HLCBringFieldInfo bringInfo, IAboutPlugin application, IAboutSearcher searcher, bool useIndexOfDocument)
        {
            // Only the lookup settings are recorded here; BaseTable, BaseDic and NarrowedDic are
            // filled later by LoadActionTable for the same key.
            HLCTableInfo info = new HLCTableInfo();

            info.IsExpand = bringInfo.IsExpand;
            info.Application = application;
            info.Searcher = searcher;
            info.BringFieldInfo = bringInfo;
            info.UseIndexOfDocument = useIndexOfDocument;

            // The first registration for an application key wins; a later call with the same key
            // is ignored without error.
            if (!this.ActionTableDictionary.ContainsKey(application.AppKey))
            {
                this.ActionTableDictionary.Add(application.AppKey, info);
            }
        }

        /// <summary>
        /// Loading the table of action lists 
        /// </summary>
        /// <param name="appkey">application key</param>
        /// <param name="response">response data</param>
        public void LoadActionTable(string appkey, IAboutResponse response)
        {
            // The key must have been registered through AddActionDataTableInfo; the dictionary
            // indexer throws KeyNotFoundException for an unknown key.
            HLCTableInfo tableInfo = this.ActionTableDictionary[appkey];

            List<IAboutDocument> docs = response.Documents;
            // Each load replaces the schema table and the base dictionary, so rows from an earlier
            // response for this key are discarded.
            tableInfo.BaseTable = this.CreateActionDataTable(docs, tableInfo.Application);

            tableInfo.BaseDic = new Dictionary<string, List<DataRow>>();

            // A null map makes AddApplicationColumnValue read every column by name through
            // doc.Get. With UseIndexOfDocument the map is built from the first document and then
            // reused positionally for all of them; with no documents it stays an empty list, so no
            // columns are filled.
            List<int> indexMap = null;
            if (tableInfo.UseIndexOfDocument)
            {
                indexMap = new List<int>();
                if (docs.Count > 0)
                {
                    this.FieldMapping(null, docs[0], ref indexMap, tableInfo.Application.Columns);
                }
            }

            for (int index = 0, cnt = docs.Count; index < cnt; index++)
            {
                // Cancellation is honoured only at the progress checkpoints. The break keeps every
                // row already placed in BaseDic, and the flag is reset so the next operation
                // starts uncancelled.
                if (index % PROGRESS_ACTION_COUNT == 0)
                {
                    if (this.CancelLoadingFlag)
                    {
                        this.CancelLoadingFlag = false;
                        break;
                    }

                    this.OnProgressChanged(1000, DataManagerActionType.LoadActionTable);
                }

                // The new row takes its schema from BaseTable, but it is reached afterwards only
                // through BaseDic, not through BaseTable.Rows.
                DataRow actionRow = tableInfo.BaseTable.NewRow();

                IAboutDocument document = docs[index];
                // Fills the application's columns from the document, using the positional map when
                // one was built.
                this.AddApplicationColumnValue(document, tableInfo.Application.Columns, indexMap, ref actionRow);

                //賦課結果
                SearchedResult searchedResult = new SearchedResult();
                searchedResult.Application = tableInfo.Application;
                searchedResult.Document = document;
                actionRow[SEARCHED_RESULT_COLUMN_NAME] = searchedResult;

                // An unset cell reads as DBNull, whose ToString is empty, so a row with no
                // matching value gets an empty key. The ActionMatchingField must be a column of
                // the application's table, or the row indexer throws.
                string key = actionRow[tableInfo.BringFieldInfo.ActionMatchingField] == null ? string.Empty : actionRow[tableInfo.BringFieldInfo.ActionMatchingField].ToString();

                // Rows with an empty key are never indexed, so they can never be matched to a lead
                // row later.
                if (!string.IsNullOrEmpty(key))
                {
                    // Rows that share a key share one list in document order; three documents with
                    // key K give BaseDic[K] three rows.
                    if (tableInfo.BaseDic.ContainsKey(key))
                    {
                        tableInfo.BaseDic[key].Add(actionRow);
                    }
                    else
                    {
                        List<DataRow> rowList = new List<DataRow>() { actionRow };
                        tableInfo.BaseDic.Add(key, rowList);
                    }
                }
            }

            // NarrowedDic refers to the same dictionary object as BaseDic until extraction assigns
            // a filtered one, so lookups before any extraction see every loaded row.
            tableInfo.NarrowedDic = tableInfo.BaseDic;
        }

        /// <summary>
        /// Add the lead information base row
        /// </summary>
        /// <param name="doc">Document</param>
        /// <param name="app">A plug-in</param>
        /// <param name="columns">Column items</param>
        /// <param name="map">Maping list</param>
        public void AddBaseRow(IAboutDocument doc, IAboutPlugin app, List<ColumnItem> columns, List<int> map)
        {
            // The SearchedResult keeps the source application and document with the row. The
            // selected flag starts false, and the alert columns stay DBNull until
            // SetAlertRuleToDataTable runs. The map, if any, must have been built from the same
            // column list passed here.
            SearchedResult searchedResult = new SearchedResult();
            searchedResult.Application = app;
            searchedResult.Document = doc;

            DataRow dataRow = LeadDataTable.NewRow();
            dataRow[SEARCHED_RESULT_COLUMN_NAME] = searchedResult;
            dataRow[SELECTED_COLUMN_NAME] = false;

            this.AddApplicationColumnValue(doc, columns, map, ref dataRow);

            this.LeadDataTable.Rows.Add(dataRow);
        }

        /// <summary>
        /// Getting the field value from index value
        /// </summary>
        /// <param name="fields">Field list</param>
        /// <param name="map">Maping list</param>
        /// <param name="currentMap">Current map</param>
        /// <returns>Field value</returns>
        private string GetFieldValueByIndex(List<IAboutField> fields, List<int> map, int currentMap)
        {
            // A -1 entry, or an index beyond this document's fields (a document shorter than the
            // one the map was built from), yields an empty string instead of throwing.
            int fieldIndex = map[currentMap];
            if (fieldIndex == -1 || fieldIndex >= fields.Count)
            {
                return string.Empty;
            }

            return fields[fieldIndex].Value;
        }

        /// <summary>
        /// Adding field information to the datarow
        /// </summary>
        /// <param name="doc">doc</param>
        /// <param name="columns">columns</param>
        /// <param name="map">map</param>
        /// <param name="dataRow">dataRow</param>
        private void AddApplicationColumnValue(IAboutDocument doc, List<ColumnItem> columns, List<int> map, ref DataRow dataRow)
        {
            // Two fill strategies: with a map each column is read by field position, without one
            // each column is looked up by name. Both apply the same formatting and typing rules.
            if (map != null)
            {
                List<IAboutField> fields = doc.Fields;
                // The loop runs over the map and indexes columns with the same counter, so the map
                // must have been built from these columns in this order.
                for (int counter = 0; counter < map.Count; counter++)
                {
                    string fieldValue = this.GetFieldValueByIndex(fields, map, counter);

                    string value = string.Empty;
                    // A column with no format option keeps the raw field text; otherwise the text
                    // is passed to StringFormatter.Format with the option's type, subtype, formats
                    // and default.
                    if (columns[counter].FormatOption == null)
                    {
                        value = fieldValue;
                    }
                    else
                    {
                        value = StringFormatter.Format(doc, columns[counter].FormatOption.Type, columns[counter].FormatOption.SubType, fieldValue, columns[counter].FormatOption.Formats, columns[counter].FormatOption.Default);
                    }
                    // Number columns receive a double only when the text parses under the current
                    // culture; "12.5" stores 12.5, while empty or unparsable text leaves the cell
                    // unchanged, which is DBNull for a new row.
                    if (columns[counter].Type == "Number")
                    {
                        Double tmp;
                        if (Double.TryParse(value, out tmp))
                        {
                            dataRow[columns[counter].Name] = tmp;
                        }
                    }
                    else
                    {
                        // A null result from the formatter is stored as an empty string, so text
                        // cells never end up null here.
                        dataRow[columns[counter].Name] = value ?? string.Empty;
                    }
                }
            }
            else
            {
                // Name-based path used when no positional map is given; it reads each column
                // through doc.Get by column name.
                for (int counter = 0; counter < columns.Count; counter++)
                {
                    string value = string.Empty;
                    string fieldValue = doc.Get(columns[counter].Name);

                    if (columns[counter].FormatOption == null)
                    {
                        value = fieldValue;
                    }
                    else
                    {
                        value = StringFormatter.Format(doc, columns[counter].FormatOption.Type, columns[counter].FormatOption.SubType, fieldValue, columns[counter].FormatOption.Formats, columns[counter].FormatOption.Default);
                    }
                    if (columns[counter].Type == "Number")
                    {
                        Double tmp;
                        if (Double.TryParse(value, out tmp))
                        {
                            dataRow[columns[counter].Name] = tmp;
                        }
                    }
                    else
                    {
                        dataRow[columns[counter].Name] = value ?? string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Updating the lead information table
        /// </summary>
        /// <param name="results">extraction rule result(lead)</param>
        /// <param name="actionResults">extraction rule result(action)</param>
        public void UpdateActiveDataTableByExtraction(List<HLCExtractionRuleResult> results, Dictionary<string, List<HLCExtractionRuleResult>> actionResults = null)
        {
            // A missing action-result dictionary becomes an empty one, which
            // JudgeActionExtractionMatched treats as matching every row.
            if (actionResults == null)
            {
                actionResults = new Dictionary<string, List<HLCExtractionRuleResult>>();
            }

            // The filter always starts from the merged table, so successive calls do not compound.
            // With no effective rules ActiveDataTable becomes the very same object as
            // MergedResultDataTable, and when the merged table is null ActiveDataTable becomes
            // null.
            this.ActiveDataTable = this.CreateFilteredDataTable(results, actionResults, this.MergedResultDataTable);
        }

        /// <summary>
        /// Get progress count for extraction with action
        /// </summary>
        /// <param name="resultDic">Extraction results of action</param>
        public int GetProgressCountForExtractionWithAction(Dictionary<string, List<HLCExtractionRuleResult>> resultDic)
        {
            // The total is the row count of every registered action table named in the dictionary,
            // plus the merged row count counted twice. Action tables of 300 and 200 rows with 1000
            // merged rows give 500 + 2000 = 2500.
            int actionCount = this.GetActionTableCountByExtraction(resultDic);

            if (this.MergedResultDataTable != null)
            {
                actionCount += this.MergedResultDataTable.Rows.Count * 2;
            }

            return actionCount;
        }

        /// <summary>
        /// Get action datatable count by extraction
        /// </summary>
        /// <param name="resultDic">Extraction results of action</param>
        private int GetActionTableCountByExtraction(Dictionary<string, List<HLCExtractionRuleResult>> resultDic)
        {
            // Keys with no registered action table add nothing to the count.
            int rowCount = 0;
            foreach (KeyValuePair<string, List<HLCExtractionRuleResult>> pair in resultDic)
            {
                if (ActionTableDictionary.ContainsKey(pair.Key))
                {
                    HLCTableInfo tableInfo = ActionTableDictionary[pair.Key];
                    rowCount += tableInfo.BaseTable.Rows.Count;
                }
            }

            return rowCount;
        }

        /// <summary>
        /// Updating the table dictionary of action information
        /// </summary>
        /// <param name="resultDic">Extraction results of action</param>
        public void UpdateActionDataTablesByExtraction(Dictionary<string, List<HLCExtractionRuleResult>> resultDic)
        {
            // Each narrowed dictionary is rebuilt from BaseDic rather than from the previous
            // narrowing, so repeated calls do not compound. Keys without a registered table are
            // ignored, and tables whose key is absent from the dictionary keep their current
            // NarrowedDic.
            foreach (KeyValuePair<string, List<HLCExtractionRuleResult>> rule in resultDic)
            {
                if (this.ActionTableDictionary.ContainsKey(rule.Key))
                {
                    HLCTableInfo info = this.ActionTableDictionary[rule.Key];

                    info.NarrowedDic = this.CreateFilteredDataDictionary(rule.Value, info.BaseDic, info.BaseTable);
                }
            }
        }

        /// <summary>
        /// Updating the table of merged information list by bring field
        /// </summary>
        public void UpdateMergedDataTableBringFields()
        {
            // Without a merged table, UpdateMergedTable has not run and there are no rows to fill.
            if (this.MergedResultDataTable == null)
            {
                return;
            }

            // On cancellation the method returns at once, so rows before the checkpoint hold
            // recomputed bring values and the later rows keep their previous values.
            for (int index = 0, cnt = this.MergedResultDataTable.Rows.Count; index < cnt; index++)
            {
                if (index % PROGRESS_ACTION_COUNT == 0)
                {
                    if (this.CancelLoadingFlag)
                    {
                        this.CancelLoadingFlag = false;
                        return;
                    }

                    this.OnProgressChanged(1000, DataManagerActionType.ExtractionApplying);
                }

                DataRow row = this.MergedResultDataTable.Rows[index];

                // BeginEdit and EndEdit bracket all bring-field writes to the row so they are
                // committed together.
                row.BeginEdit();
                // Every bring field is recomputed from its application's NarrowedDic, so narrowing
                // the action tables first changes the values written here.
                foreach (HLCBringFieldInfo bringField in this.m_viewerSetting.FieldSetting.BringFields)
                {
                    this.SetAppliedRuleRowFromBringFieldInfo(row, bringField);
                }

                row.EndEdit();
            }
        }

        /// <summary>
        /// Creating the filtered data table from extraction rule results
        /// </summary>
        /// <param name="results">extraction rule results</param>
        /// <param name="actionResults">extraction rule results of actions</param>
        /// <param name="baseTable">base table</param>
        private DataTable CreateFilteredDataTable(List<HLCExtractionRuleResult> results, Dictionary<string, List<HLCExtractionRuleResult>> actionResults, DataTable baseTable)
        {
            // Returns null for no base table, and the base table itself (not a copy) when there
            // are no lead rules at all.
            if (baseTable == null)
            {
                return null;
            }
            List<HLCExtractionRuleResult> applyResults = null;

            if (results == null || results.Count <= 0)
            {
                return baseTable;
            }

            // Entries that are null or marked as selecting all values are dropped, since they
            // would accept every row.
            IEnumerable<HLCExtractionRuleResult> tmpRuleResults = results.Where(n => n != null && n.IsSelectedAllValue != true);
            if (tmpRuleResults == null)
            {
                return baseTable;
            }

            // The copy is skipped when no lead rule remains and every action rule list is empty or
            // all null. When only action rules remain, applyResults is empty,
            // JudgeExtractionMatched passes every row, and the action rules alone decide.
            if (actionResults == null
                || (tmpRuleResults.Count() <= 0 &&
                    (actionResults.SelectMany(pair => pair.Value).Where(w => w != null).Count() <= 0)))
            {
                return baseTable;
            }

            applyResults = tmpRuleResults.ToList();

            // Clone copies the schema without rows; kept rows are copied cell by cell, so the
            // active table holds its own rows, while object cells such as the SearchedResult and
            // alert image still refer to the same objects.
            DataTable resultsTable = baseTable.Clone();

            // The counter starts at 1, so the first progress check comes after 998 rows. A
            // cancelled run breaks out and returns the rows copied so far.
            int workedCount = 1;
            foreach (DataRow dr in baseTable.Rows)
            {
                if (workedCount % PROGRESS_ACTION_COUNT == 0)
                {
                    if (this.CancelLoadingFlag)
                    {
                        this.CancelLoadingFlag = false;
                        break;
                    }

                    this.OnProgressChanged(1000, DataManagerActionType.CreateFilteredDataTable);
                }

                workedCount++;

                // A merged row is kept only when it satisfies every lead rule and, for each action
                // application with rules, has a matching action row.
                if (this.JudgeExtractionMatched(applyResults, dr))
                {
                    if (this.JudgeActionExtractionMatched(actionResults, dr))
                    {
                        DataRow newDr = resultsTable.NewRow();

                        foreach (DataColumn column in resultsTable.Columns)
                        {
                            newDr[column.ColumnName] = dr[column.ColumnName];
                        }

                        resultsTable.Rows.Add(newDr);
                    }
                }
            }

            return resultsTable;
        }

        /// <summary>
        /// Judge matching of action field by extraction
        /// </summary>
        /// <param name="actionResults">A result of extraction rule</param>
        /// <param name="dr">Datarow</param>
        private bool JudgeActionExtractionMatched(Dictionary<string, List<HLCExtractionRuleResult>> actionResults, DataRow dr)
        {
            // For each action application with rules, the row's MatchingField value must find an
            // entry in that application's NarrowedDic that passes the AND multi-value check and
            // contains at least one row satisfying all the rules. Applications are combined with
            // AND and the loop stops at the first failure. Every key must be registered in
            // ActionTableDictionary, or the indexer throws.
            if (actionResults == null || actionResults.Count <= 0)
            {
                return true;
            }

            bool containerAnd = true;

            foreach (string key in actionResults.Keys)
            {
                HLCTableInfo tableInfo = this.ActionTableDictionary[key];
                string matchingKey = tableInfo.BringFieldInfo.MatchingField;
                List<HLCExtractionRuleResult> results = actionResults[key];

                // An application whose rule list contains only nulls places no condition on the
                // row.
                if (results.All(all => all == null) == true)
                {
                    continue;
                }

                // An empty or DBNull matching value reads as an empty string; LoadActionTable
                // never indexes empty keys, so such a row fails whenever this application has
                // rules.
                string keyValue = dr[matchingKey].ToString();

                if (tableInfo.NarrowedDic.ContainsKey(keyValue))
                {
                    List<DataRow> rowList = tableInfo.NarrowedDic[keyValue];

                    bool containerOr = false;

                    // The whole row list must first cover every value of the AND multi-value
                    // rules; only then is one row that satisfies all rules looked for. The list
                    // here still holds select-all entries, which JudgeExtractionRuleMatched
                    // passes, and null entries, which JudgeExtractionMatched skips.
                    bool judgeAndQuery = this.JudgeActionExtractionMatchedByAND(results, rowList);
                    if (judgeAndQuery)
                    {
                        foreach (DataRow actionRow in rowList)
                        {
                            if (this.JudgeExtractionMatched(results, actionRow))
                            {
                                containerOr = true;
                                break;
                            }
                        }
                    }

                    // One failed application makes the row fail, and the loop stops without
                    // looking at the remaining applications.
                    containerAnd &= containerOr;

                    if (containerAnd == true)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    // No action rows share the row's matching value, so the row cannot satisfy
                    // this application's rules.
                    containerAnd = false;

                    break;
                }
            }

            return containerAnd;
        }

        /// <summary>
        /// Creating the filtered data table from extraction rule results
        /// </summary>
        /// <param name="results">extraction rule results</param>
        /// <param name="baseDictionary">base dictionary</param>
        /// <param name="schemaTable">schema</param>
        private Dictionary<string, List<DataRow>> CreateFilteredDataDictionary(List<HLCExtractionRuleResult> results, Dictionary<string, List<DataRow>> baseDictionary, DataTable schemaTable)
        {
            // Returns null when either input is missing, and the base dictionary itself, not a
            // copy, when no effective rule remains.
            if (baseDictionary == null || schemaTable == null)
            {
                return null;
            }

            List<HLCExtractionRuleResult> applyResults = null;

            if (results == null || results.Count <= 0)
            {
                return baseDictionary;
            }

            IEnumerable<HLCExtractionRuleResult> tmpRuleResults = results.Where(n => n != null && n.IsSelectedAllValue != true);
            if (tmpRuleResults == null || tmpRuleResults.Count() <= 0)
            {
                return baseDictionary;
            }

            applyResults = tmpRuleResults.ToList();

            Dictionary<string, List<DataRow>> resultDictionary = new Dictionary<string, List<DataRow>>();

            int workedCount = 1;
            foreach (KeyValuePair<string, List<DataRow>> pair in baseDictionary)
            {
                // Every key is kept, possibly with an empty list; an empty list still fails in
                // JudgeActionExtractionMatched, since no row in it can satisfy the rules.
                resultDictionary.Add(pair.Key, new List<DataRow>());

                foreach (DataRow dr in pair.Value)
                {
                    // The counter runs across all keys. A cancellation breaks only the current
                    // key's row loop and resets the flag, so the remaining keys are still
                    // filtered.
                    if (workedCount % PROGRESS_ACTION_COUNT == 0)
                    {
                        if (this.CancelLoadingFlag)
                        {
                            this.CancelLoadingFlag = false;
                            break;
                        }

                        this.OnProgressChanged(1000, DataManagerActionType.CreateFilteredDataTable);
                    }

                    workedCount++;

                    // Each action row is kept only if it satisfies every effective rule.
                    if (this.JudgeExtractionMatched(applyResults, dr))
                    {
                        resultDictionary[pair.Key].Add(dr);
                    }
                }

                // After row filtering, the kept rows together must still contain every value of
                // each AND multi-value rule, or the key's list is emptied. With AND values X and Y
                // on Status and kept rows with Status X and Z, the Y value is missing and the list
                // is cleared.
                if (!this.JudgeActionExtractionMatchedByAND(applyResults, resultDictionary[pair.Key]))
                {
                    resultDictionary[pair.Key].Clear();
                }
            }

            return resultDictionary;
        }

        /// <summary>
        /// Judge And condition by action extraction rule results
        /// </summary>
        /// <param name="results">Action results</param>
        /// <param name="rowList">Datarows of actions</param>
        /// <returns>Judged value</returns>
        private bool JudgeActionExtractionMatchedByAND(List<HLCExtractionRuleResult> results, List<DataRow> rowList)
        {
            // Only non-null MultiCombo or FilterMultiCombo rules with the AND operand and no
            // manual selections count; with none of them the check passes.
            List<HLCExtractionRuleResult> andRuleResults = results.FindAll(s =>
                s != null
                && s.Rule.Operand == ManualSelection.OperandType.AND
                && (s.Rule.ManualSelections == null || s.Rule.ManualSelections.Count <= 0)
                && (s.Rule.Type == HLCExtractionType.MultiCombo || s.Rule.Type == HLCExtractionType.FilterMultiCombo));

            if (andRuleResults.Count <= 0)
            {
                return true;
            }

            bool resultContainer = true;

            foreach (HLCExtractionRuleResult andRuleResult in andRuleResults)
            {
                bool valueContainer = true;

                foreach (string value in andRuleResult.Values)
                {
                    // A value is present when any row's TargetField text equals it exactly and
                    // case-sensitively, with DBNull read as empty text. Values need not occur in
                    // the same row: values X and Y pass for rows with X and Y, but fail for rows
                    // holding only X.
                    bool innerSinglContainer = rowList.Select(dataRow => dataRow[andRuleResult.Rule.TargetField] == null ? string.Empty : dataRow[andRuleResult.Rule.TargetField].ToString()).Any(targetValue => targetValue == value);

                    if (!innerSinglContainer)
                    {
                        valueContainer = false;
                        break;
                    }
                }

                if (!valueContainer)
                {
                    resultContainer = false;
                    break;
                }
            }

            return resultContainer;
        }

        /// <summary>
        /// Judge extraction matching of dataRow by extraction rule results
        /// </summary>
        /// <param name="applyResults">Extraction applies</param>
        /// <param name="dr">dataRow</param>
        /// <returns></returns>
        private bool JudgeExtractionMatched(List<HLCExtractionRuleResult> applyResults, DataRow dr)
        {
            // All non-null results must match, and the scan stops at the first failure; an empty
            // list or a list of only nulls matches every row.
            bool judgeApply = true;

            foreach (HLCExtractionRuleResult result in applyResults)
            {
                if (result == null)
                {
                    continue;
                }

                judgeApply = this.JudgeExtractionRuleMatched(result, dr);

                if (!judgeApply)
                {
                    break;
                }
            }

            return judgeApply;
        }

        /// <summary>
        /// Judge extraction rule matching of dataRow
        /// </summary>
        /// <param name="result">Extraction rule result</param>
        /// <param name="dr">DataRow</param>
        /// <returns></returns>
        private bool JudgeExtractionRuleMatched(HLCExtractionRuleResult result, DataRow dr)
        {
            // Each rule type reads the row in its own way; a type not listed here rejects every
            // row.
            bool judgeApply = true;

            switch (result.Rule.Type)
            {
                case HLCExtractionType.HotImage:
                    // HotImage requires the target cell's text to equal the selected value
                    // exactly.
                    if (dr[result.Rule.TargetField].ToString() != result.Value)
                    {
                        judgeApply = false;
                    }
                    break;
                case HLCExtractionType.NumberRange:
                    // A rule without a range accepts every row. Otherwise the cell text must parse
                    // as an int and lie within the inclusive bounds: with 10 to 20, a cell of 20
                    // passes, 21 fails, and 12.5 or an empty cell fails because the parse fails.
                    if (result.NumberRange != null)
                    {
                        string value = dr[result.Rule.TargetField].ToString();
                        int intVal = 0;
                        if (!int.TryParse(value, out intVal))
                        {
                            judgeApply = false;
                        }
                        else if (intVal > result.NumberRange.EndValue || intVal < result.NumberRange.StartValue)
                        {
                            judgeApply = false;
                        }
                    }
                    break;
                case HLCExtractionType.Combo:
                case HLCExtractionType.MultiCombo:
                case HLCExtractionType.FilterMultiCombo:
                    // Select-all accepts any value; otherwise the result's IsMatchingValues
                    // decides, given the cell text and the rule's separator option.
                    string gridValue = dr[result.Rule.TargetField].ToString();
                    if (!result.IsSelectedAllValue && !result.IsMatchingValues(gridValue, result.Rule.SeparatorOption))
                    {
                        judgeApply = false;
                    }
                    break;
                case HLCExtractionType.ImageCombo:
                    // ImageCombo compares a different column, ImageSubstituteTargetField, against
                    // the selected value.
                    if (dr[result.Rule.ImageSubstituteTargetField].ToString() != result.Value)
                    {
                        judgeApply = false;
                    }
                    break;
                case HLCExtractionType.BinaryRadio:
                    // A value of "1" requires a non-empty cell; any other value requires an empty
                    // one. DBNull reads as empty text, so an unset cell counts as empty.
                    object valObj = dr[result.Rule.TargetField];
                    if (result.Value == "1")
                    {
                        if (valObj == null || valObj.ToString() == string.Empty)
                        {
                            judgeApply = false;
                        }
                    }
                    else
                    {
                        if (valObj != null && valObj.ToString() != string.Empty)
                        {
                            judgeApply = false;
                        }
                    }
                    break;

                case HLCExtractionType.Date:
                    string dateValue = dr[result.Rule.TargetField].ToString();

                    // Date rules are decided entirely by the result's FuncIsMatchedRule, given the
                    // cell's text.
                    judgeApply = result.FuncIsMatchedRule(dateValue);

                    break;

                default:
                    // Unrecognised rule types exclude every row.
                    judgeApply = false;
                    break;
            }

            return judgeApply;
        }

        /// <summary>
        /// Adding the columns of a field to datatable
        /// </summary>
        /// <param name="table"></param>
        /// <param name="field"></param>
        private void SetColumnsToDataTable(DataTable table, NPFieldInfo field)
        {
            // A bring field gets an object column for Image output, a string column for Text
            // output and otherwise a Double or string column by its field type, plus a string
            // column named by MatchedValueField. Any other field gets a single column, Double for
            // Number and string otherwise.
            if (field is HLCBringFieldInfo)
            {
                HLCBringFieldInfo bringField = field as HLCBringFieldInfo;
                if (bringField.OutputType == HLCBringFieldOutputType.Image)
                {
                    table.Columns.Add(bringField.Field, typeof(object));
                }
                else if (bringField.OutputType == HLCBringFieldOutputType.Text)
                {
                    table.Columns.Add(bringField.Field, typeof(string));
                }
                else
                {
                    Type dataType = field.FieldType == NPFieldInfo.NPFieldType.Number ? typeof(Double) : typeof(string);
                    table.Columns.Add(bringField.Field, dataType);
                }
                table.Columns.Add(bringField.MatchedValueField, typeof(string));
            }
            else
            {
                Type dataType = field.FieldType == NPFieldInfo.NPFieldType.Number ? typeof(Double) : typeof(string);
                table.Columns.Add(field.Field, dataType);
            }
        }

        private void SetColumnsToDataTable(DataTable table, ColumnItem column)
        {
            // Columns compared equal to the Number column type are stored as Double; every other
            // type is stored as string.
            Type type = column.Type == ColumnItem.ColumnTypes.Number ? typeof(Double) : typeof(string);

            table.Columns.Add(column.Name, type);
        }

        #region Grouping

        /// <summary>
        /// Grouping data table within lead information
        /// </summary>
        public void UpdateMergedTable()
        {
            // Groups lead rows into one merged row per distinct combination of group-field values,
            // filling each merged row from the lead rows of its group, taken in merge order.
            LogWriter.Write(LogLevel.Trace, "GetTableForMergedList Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            //Standard dataTablelogic
            if (this.m_viewerSetting.FieldSetting.IsDisabledMergingLeadInfo == true)
            {
                this.MergedResultDataTable = this.LeadDataTable;
                this.ActiveDataTable = this.LeadDataTable;
                return;
            }

            // The merged table shares the lead schema but starts with no rows; bring, alert and
            // searched-result columns are not filled in this method.
            DataTable groupingTable = this.LeadDataTable.Clone();


            // Each key row carries only group-field values and belongs to no table.
            DataRow[] keyRows = this.GetGroupingKeyRows();


            //Grouping process of thumbnail
            List<string> propertyKeys = new List<string>();

            //Bring列で提供したものをView列の結果でまとめる
            List<HLCBringFieldInfo> tmpBinds = this.m_viewerSetting.FieldSetting.BringFields.FindAll(s => this.m_viewerSetting.FieldSetting.ViewFields.Exists(t => t.Field == s.MatchingField));
            // The copied fields are the matching fields of bring fields linked to a view field,
            // and every view field not shadowed by a bring field of the same name. Bring output
            // columns are not copied; UpdateMergedDataTableBringFields computes them afterwards.
            if (tmpBinds != null)
            {
                foreach (HLCBringFieldInfo bring in tmpBinds)
                {
                    propertyKeys.Add(bring.MatchingField);
                }
            }

            foreach (NPFieldInfo detailField in this.m_viewerSetting.FieldSetting.ViewFields)
            {
                if (!this.m_viewerSetting.FieldSetting.BringFields.Exists(s => s.Field.Equals(detailField.Field, StringComparison.CurrentCultureIgnoreCase)))
                {
                    propertyKeys.Add(detailField.Field);
                }
            }

            // Builds one merged row per group key, with the selected flag starting false.
            foreach (DataRow keyRow in keyRows)
            {
                DataRow rawRow = groupingTable.NewRow();
                rawRow[SELECTED_COLUMN_NAME] = false;

                foreach (NPFieldInfo groupField in this.m_viewerSetting.FieldSetting.GroupFields)
                {
                    if (groupField != null && !string.IsNullOrEmpty(groupField.Field))
                    {
                        // Key values arrive as text or DBNull. Number group fields are parsed back
                        // to double, so a DBNull key, whose text is empty, leaves the cell DBNull;
                        // other fields take the key value as it is.
                        object rawValue = this.GetKeyValue(keyRow, groupField.Field);
                        if (groupField.FieldType == NPFieldInfo.NPFieldType.Number)
                        {
                            Double parseVal;
                            if (rawValue != null && Double.TryParse(rawValue.ToString(), out parseVal))
                            {
                                rawRow[groupField.Field] = parseVal;
                            }
                        
                        }
                        else
                        {
                            rawRow[groupField.Field] = rawValue == null ? string.Empty : rawValue;
                        }
                    }
                }

                //Setting filterring expression
                string filterExpression = string.Empty;
                // For group fields Region and Code with key values East and 7, the filter becomes
                // "Region = 'East' AND Code = '7' AND ", and the final five characters are then
                // cut off.
                string sortExpression = string.Empty;
                foreach (NPGroupField groupField in this.m_viewerSetting.FieldSetting.GroupFields)
                {
                    // Single quotes are doubled so a key value containing an apostrophe still
                    // forms a valid DataTable filter literal; the field name itself is not
                    // escaped. A DBNull key (an empty number) is matched with IS NULL.
                    object keyValue = this.GetKeyValue(keyRow, groupField.Field);
                    if (keyValue == DBNull.Value)
                    {
                        filterExpression += string.Format("{0} IS NULL AND ", groupField.Field);
                    }
                    else
                    {
                        filterExpression += string.Format("{0} = '{1}' AND ", groupField.Field, keyValue.ToString().Replace("'", "''"));
                    }
                }
                // Removes the trailing " AND " left by the loop.
                filterExpression = filterExpression.Substring(0, filterExpression.Length - 5);
                // The Customer order type sorts the merge target field descending; every other
                // order type sorts it ascending.
                string tmp = this.m_viewerSetting.FieldSetting.MergeSetting.MergeTargetOrderType == MergedListConfigure.MergeOrderType.Customer ? "DESC" : "ASC";
                sortExpression = string.Format("{0} {1}", this.m_viewerSetting.FieldSetting.MergeSetting.MergeTargetField, tmp);

                // Selects the lead rows of this group, ordered by the merge target field.
                DataRow[] sortedRows = this.LeadDataTable.Select(filterExpression, sortExpression);

                // Rows are applied in that order and only non-empty values overwrite, so for each
                // field the last non-empty value in sort order wins. Ascending rows whose Phone is
                // empty, P1 and P2 give the merged row P2.
                foreach (DataRow dr in sortedRows)
                {

                    foreach (string @field in propertyKeys)
                    {
                        //Updating field value
                        this.UpdateFieldValue(dr, ref rawRow, field);
                    }
                }

                // Rows are added only after all their values are set.
                groupingTable.Rows.Add(rawRow);
            }

            // Merged and active tables are the same object until an extraction assigns a filtered
            // copy to ActiveDataTable.
            this.MergedResultDataTable = groupingTable;
            this.ActiveDataTable = groupingTable;
        }

        /// <summary>
        /// get key value
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private object GetKeyValue(DataRow dataRow, string key)
        {
            // A null row yields null; otherwise the cell is returned as stored, DBNull included.
            if (dataRow == null)
            {
                return null;
            }
            return dataRow[key];
        }

        /// <summary>
        /// calculating indicator light
        /// </summary>
        public void UpdateAlertRuleIfEnabled()
        {
            // Alert columns on the merged rows are recomputed only when at least one alert rule is
            // configured; otherwise they keep whatever they held.
            if (this.m_viewerSetting.FieldSetting.AlertRules != null && this.m_viewerSetting.FieldSetting.AlertRules.Count > 0)
            {
                this.SetAlertRuleToDataTable(this.MergedResultDataTable, this.m_viewerSetting.FieldSetting.AlertRules);
            }
        }

        /// <summary>
        /// Extracting key rows for grouping
        /// </summary>
        /// <returns>row</returns>
        private DataRow[] GetGroupingKeyRows()
        {
            // Builds two Dynamic LINQ expressions from the group fields. For Region and Code they
            // become new (it["Region"] as Region,it["Code"] as Code) and new
            // (Key.Region.ToString() as Region,Key.Code.ToString() as Code). At least one group
            // field with a non-empty name is needed, or cutting the trailing comma calls Substring
            // with a negative length and throws.
            List<DataRow> rowList = new List<DataRow>();

            LogWriter.Write(LogLevel.Trace, "GetQueryableGroupingData Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            string outerItemText = string.Empty;
            string innerItemText = string.Empty;

            string innerKeyGroup = string.Empty;

            foreach (NPGroupField groupField in this.m_viewerSetting.FieldSetting.GroupFields)
            {
                // Group fields with empty names are left out of both expressions; the names that
                // remain are used as property names inside the expressions.
                if (groupField.Field.Length > 0)
                {

                    innerItemText += string.Format(@"it[""{0}""] as {0},", groupField.Field);
                    innerKeyGroup += string.Format(@"Key.{0}.ToString() as {0},", groupField.Field);
                }
            }

            // Each Substring removes the trailing comma left by the loop before the list is
            // wrapped in new (...).
            innerItemText = string.Format(@"new ({0})", innerItemText.Substring(0, innerItemText.Length - 1));
            innerKeyGroup = string.Format(@"new ({0})", innerKeyGroup.Substring(0, innerKeyGroup.Length - 1));

            LogWriter.Write(LogLevel.Trace, "GetQueryableGroupingData End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            // Lead rows are grouped by their group-field values, and each group is projected to
            // its key values converted to text, with DBNull becoming an empty string.
            foreach (object outerResult in LeadDataTable.AsEnumerable().AsQueryable()
            .GroupBy(innerItemText, "it")
            .Select(innerKeyGroup))
            {
                //新規行を追加
                DataRow newRow = this.LeadDataTable.NewRow();

                foreach (NPFieldInfo groupField in this.m_viewerSetting.FieldSetting.GroupFields)
                {
                    // Grouped key values are strings here, so the key columns of these rows hold
                    // text, and numeric columns get the converted value; an empty key in a
                    // non-text column is stored as DBNull.
                    object keyValue = this.GetKeyValue(outerResult as DynamicClass, groupField.Field);
                    if (keyValue is string && ((string)keyValue).Length == 0 && this.LeadDataTable.Columns[groupField.Field].DataType != typeof(string))
                    {
                        keyValue = DBNull.Value;
                    }
                    newRow[groupField.Field] = keyValue;
                }
                // One key row per distinct group; UpdateMergedTable builds one merged row from
                // each.
                rowList.Add(newRow);
            }

            return rowList.ToArray();
        }

        /// <summary>
        /// getting key value
        /// </summary>
        /// <param name="dynamicItem"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private object GetKeyValue(DynamicClass dynamicItem, string key)
        {
            // Finds the projected property by exact name through reflection; a missing name gives
            // null rather than an exception.
            System.Reflection.PropertyInfo pi = dynamicItem.GetType().GetProperties().FirstOrDefault(s => s.Name == key);
            if (pi == null)
            {
                return null;
            }

            return pi.GetValue(dynamicItem, null);
        }

        /// <summary>
        /// Updating field value
        /// </summary>
        /// <param name="inputRow"></param>
        /// <param name="updateRow"></param>
        /// <param name="field"></param>
        private void UpdateFieldValue(DataRow inputRow, ref DataRow updateRow, string field)
        {
            // Empty text never overwrites, and DBNull reads as empty text, so a value already set
            // on the merged row survives later rows that lack one.
            object value = inputRow[field];
            if (value == null)
            {
                if (updateRow[field].GetType() == typeof(string))
                {
                    updateRow[field] = string.Empty;
                }
            }
            else
            {
                if (value.ToString().Length > 0)
                {
                    updateRow[field] = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Creating the inner bring to datarow
        /// </summary>
        /// <param name="dr">Original dr</param>
        /// <param name="bringField">Bring field</param>
        /// <returns>First bring row</returns>
        private DataRow[] CreateDataRowsFromBringFieldInfo(DataRow dr, HLCBringFieldInfo bringField)
        {
            // Returns the action rows indexed under the lead row's matching value in the
            // application's NarrowedDic, or null when the application is not registered, no entry
            // exists, or an Image or Text output has no matching rules. A DBNull matching value
            // reads as empty text, which is never indexed.
            object matchingObj = dr[bringField.MatchingField];
            if (matchingObj == null)
            {
                return null;
            }

            if (!this.ActionTableDictionary.ContainsKey(bringField.AppKey))
            {
                return null;
            }

            DataRow[] rows = null;
            if (this.ActionTableDictionary[bringField.AppKey].NarrowedDic.ContainsKey(matchingObj.ToString()))
            {
                rows = this.ActionTableDictionary[bringField.AppKey].NarrowedDic[matchingObj.ToString()].ToArray();
            }

            if (rows == null)
            {
                return null;
            }

            // Image and Text outputs come from matching rules, so without rules the caller falls
            // back to the defaults.
            if (bringField.OutputType == HLCBringFieldOutputType.Image
                || bringField.OutputType == HLCBringFieldOutputType.Text)
            {
                if (bringField.MatchingRules == null || bringField.MatchingRules.Count <= 0)
                {
                    return null;
                }
            }

            return rows;
        }

        /// <summary>
        /// Gettting the matching alert rule by row
        /// </summary>
        /// <param name="actionRow">Action row</param>
        /// <param name="rules">Alert rules</param>
        /// <param name="appliedRule">Alert rule to be applied</param>
        /// <param name="apply">Apply flag</param>
        /// <returns>Alert rule</returns>
        private AlertRule GetMatchedRule(DataRow actionRow, List<AlertRule> rules, List<ColumnItem> bringTableColumns, AlertRule appliedRule, out bool apply)
        {
            // Rules are tried from the highest PriorityNumber down and the scan stops at the first
            // match, which replaces appliedRule only when none was given or its priority is
            // higher. Coupling conditions combine left to right without precedence: true AND false
            // OR true gives true. With no rules, apply stays true and appliedRule comes back
            // unchanged; if no rule matches, apply holds the last rule's result.
            apply = true;
            if (rules != null && rules.Count > 0)
            {
                foreach (AlertRule rule in rules.OrderByDescending(n => n.PriorityNumber))
                {
                    apply = this.IsMatchedAlertRule(actionRow, rule.ConditionValue, rule.ConditionType, rule.TargetField, bringTableColumns);
                    if (rule.CouplingConditions != null && rule.CouplingConditions.Count > 0)
                    {
                        foreach (AlertCouplingCondition cRule in rule.CouplingConditions)
                        {
                            bool applyTemp = this.IsMatchedAlertRule(actionRow, cRule.ConditionValue, cRule.ConditionType, cRule.TargetField, bringTableColumns);

                            switch (cRule.CouplingConditionType)
                            {
                                case AlertCouplingCondition.AlertCouplingConditionType.And:
                                    apply &= applyTemp;
                                    break;
                                case AlertCouplingCondition.AlertCouplingConditionType.Or:
                                    apply |= applyTemp;
                                    break;
                            }
                        }
                    }

                    if (apply)
                    {
                        if (appliedRule == null)
                        {
                            appliedRule = rule;
                            break;
                        }
                        else if (appliedRule.PriorityNumber < rule.PriorityNumber)
                        {
                            appliedRule = rule;
                            break;
                        }
                        // A match whose priority does not exceed the current rule still ends the
                        // scan, leaving the current rule in place.
                        break;
                    }
                }
            }

            return appliedRule;
        }

        /// <summary>
        /// Setting the bring infromation to rows
        /// </summary>
        /// <param name="dr">Original row</param>
        /// <param name="bringField">Bring field information</param>
        private void SetAppliedRuleRowFromBringFieldInfo(DataRow dr, HLCBringFieldInfo bringField)
        {
            // Computes one bring field for a lead or merged row: from the matching action rows it
            // derives the matched value and the output value, an alert image, count, sum, average
            // or ordered field value, and writes both into the row's columns.
            DataRow[] rows = this.CreateDataRowsFromBringFieldInfo(dr, bringField);
            object outputObj = bringField.DefaultMatchedValue;
            string matchedVal = bringField.DefaultMatchedValue;

            // Both columns are cleared first, so a value that cannot be written below, such as an
            // unparsable number, leaves DBNull rather than a stale result.
            dr[bringField.MatchedValueField] = DBNull.Value;
            dr[bringField.Field] = DBNull.Value;

            // Without action rows the defaults are written; a Number field stores the default only
            // if it parses as a double.
            if (rows == null)
            {
                if (dr.Table.Columns.Contains(bringField.MatchedValueField))
                {
                    dr[bringField.MatchedValueField] = matchedVal;
                }

                if (dr.Table.Columns.Contains(bringField.Field))
                {
                    if (bringField.FieldType == NPFieldInfo.NPFieldType.Number)
                    {
                        Double parseVal;
                        if (outputObj != null && Double.TryParse(outputObj.ToString(), out parseVal))
                        {
                            dr[bringField.Field] = parseVal;
                            return;
                        }
                    }
                    else
                    {
                        dr[bringField.Field] = outputObj;
                    }
                }

                return;
            }

            AlertRule appliedRule = null;

            // The application's column list is passed on so alert conditions on action rows can
            // look up field types.
            List<ColumnItem> bringTableColumns = this.ActionTableDictionary[bringField.AppKey].Application.Columns;

            List<double> calculatedData = new List<double>();
            List<KeyValuePair<DataRow, string>> byColumnsResults = new List<KeyValuePair<DataRow, string>>();

            List<AlertRule> rules = bringField.MatchingRules;

            // appliedRule carries over from row to row, so it ends as the highest-priority rule
            // matched by any action row: with rows matching priorities 2, 3 and 1 it ends at 3.
            foreach (DataRow actionRow in rows)
            {
                bool apply = true;

                appliedRule = this.GetMatchedRule(actionRow, rules, bringTableColumns, appliedRule, out apply);

                bool targetFlag = false;

                // An Image output with an order field collects every row, whether or not a rule
                // matched. Average, Count, Sum and Field outputs collect only rows for which apply
                // is true, and that includes every row when there are no rules. Text outputs, and
                // Image outputs without an order field, collect nothing here.
                if (bringField.OutputType == HLCBringFieldOutputType.Image && !string.IsNullOrEmpty(bringField.OrderField))
                {
                    targetFlag = true;
                }
                else if (apply == true)
                {
                    if (bringField.OutputType == HLCBringFieldOutputType.Average
                    || bringField.OutputType == HLCBringFieldOutputType.Count
                    || bringField.OutputType == HLCBringFieldOutputType.Sum
                    || bringField.OutputType == HLCBringFieldOutputType.Field)
                    {
                        targetFlag = true;
                    }
                }

                if (targetFlag)
                {
                    Double value;
                    string data = string.Empty;

                    // A missing calculation column, or a DBNull cell whose text is empty, still
                    // records the row with empty text, so ordering and counting see it.
                    if (actionRow.Table.Columns.Contains(bringField.CalclationField))
                    {
                        object calcObj = actionRow[bringField.CalclationField];
                        if (calcObj != null)
                        {
                            data = calcObj.ToString();
                            byColumnsResults.Add(new KeyValuePair<DataRow, string>(actionRow, data));
                        }
                        else
                        {
                            byColumnsResults.Add(new KeyValuePair<DataRow, string>(actionRow, data));
                        }
                    }
                    else
                    {
                        byColumnsResults.Add(new KeyValuePair<DataRow, string>(actionRow, data));
                    }

                    // Text that does not parse as a double is recorded as NaN, marking a blank
                    // that the next step either drops or treats as zero.
                    if (Double.TryParse(data, out value))
                    {
                        calculatedData.Add(value);
                    }
                    else
                    {
                        calculatedData.Add(double.NaN);
                    }
                }
            }

            // The matched value comes from the highest-priority applied rule when that rule
            // defines a non-empty one; otherwise the default stays.
            if (appliedRule != null && !string.IsNullOrEmpty(appliedRule.MatchedValue))
            {
                matchedVal = appliedRule.MatchedValue;
            }

            // An Image output without an order field shows the applied rule's image, or the
            // default when no rule matched.
            if (bringField.OutputType == HLCBringFieldOutputType.Image && string.IsNullOrEmpty(bringField.OrderField))
            {
                if (appliedRule != null)
                {
                    outputObj = appliedRule.AlertImage;
                }
            }
            else
            {
                // With values 4, blank and 8: WithoutBlank gives count 2, average 6 and sum 12;
                // otherwise the blank becomes 0, giving count 3, average 4 and sum 12.
                if (bringField.WithoutBlank)
                {
                    calculatedData = calculatedData.Where(w => double.IsNaN(w) == false).ToList();
                }
                else
                {
                    calculatedData = calculatedData.Select(sel => double.IsNaN(sel) ? 0 : sel).ToList();
                }

                if (bringField.OutputType == HLCBringFieldOutputType.Count)
                {
                    outputObj = calculatedData.Count;
                }
                else if (bringField.OutputType == HLCBringFieldOutputType.Average)
                {
                    // Average of an empty list would throw, so with no values the default output
                    // is kept.
                    if (calculatedData.Count > 0)
                    {
                        outputObj = calculatedData.Average();
                    }
                }
                else if (bringField.OutputType == HLCBringFieldOutputType.Sum)
                {
                    outputObj = calculatedData.Sum();
                }
                else
                {
                    // Reached for Field outputs and for Image or Text outputs with an order field;
                    // with no collected rows the defaults stay in place.
                    if (byColumnsResults.Count > 0)
                    {
                        string orderKey = bringField.OrderField;

                        // Compares rows by OrderField: numerically when IsOrderNumeric is set and
                        // both texts parse, otherwise by culture-aware string comparison. DBNull
                        // reads as empty text, so 10 against abc is compared as text.
                        Comparison<KeyValuePair<DataRow, string>> comparison = new Comparison<KeyValuePair<DataRow, string>>((x, y) =>
                            {
                                string inputX = string.Empty;
                                if (x.Key[orderKey] != null)
                                {
                                    inputX = x.Key[orderKey].ToString();
                                }

                                string inputY = string.Empty;
                                if (y.Key[orderKey] != null)
                                {
                                    inputY = y.Key[orderKey].ToString();
                                }

                                double parseX, parseY;
                                if (bringField.IsOrderNumeric &&
                                double.TryParse(inputX, out parseX)
                                            && double.TryParse(inputY, out parseY))
                                {

                                    return parseX.CompareTo(parseY);
                                }
                                else
                                {
                                    return inputX.CompareTo(inputY);
                                }

                            }
                        );

                        // Descending sorts ascending and then reverses. Any other order type
                        // leaves rows in their collected order; List.Sort is not stable, so rows
                        // that compare equal may come out in any order.
                        if (bringField.OrderType == HLCExtractionOrderType.Ascending)
                        {
                            byColumnsResults.Sort(comparison);
                        }
                        else if (bringField.OrderType == HLCExtractionOrderType.Descending)
                        {
                            byColumnsResults.Sort(comparison);
                            byColumnsResults.Reverse();
                        }

                        // Only the first row after ordering supplies the value.
                        KeyValuePair<DataRow, string> orderedData = byColumnsResults.FirstOrDefault();

                        if (bringField.OutputType == HLCBringFieldOutputType.Field)
                        {
                            // Field output takes that row's calculation-field text, falling back
                            // to the default matched value when it is empty.
                            string fieldVal = orderedData.Value;
                            if (string.IsNullOrEmpty(fieldVal))
                            {
                                fieldVal = bringField.DefaultMatchedValue;
                            }
                            outputObj = fieldVal;
                        }
                        else if (bringField.OutputType == HLCBringFieldOutputType.Image || bringField.OutputType == HLCBringFieldOutputType.Text)
                        {
                            //Resetting alert rule
                            bool temp = true;
                            // The rule is found again for the first ordered row alone, with no
                            // prior rule, so its highest-priority match decides the image and the
                            // matched value. When that row matches no rule, the values from the
                            // full pass stay.
                            AlertRule orderedRule = this.GetMatchedRule(orderedData.Key, rules, bringTableColumns, null, out temp);
                            if (orderedRule != null)
                            {
                                if (!string.IsNullOrEmpty(orderedRule.MatchedValue))
                                {
                                    matchedVal = orderedRule.MatchedValue;
                                }
                                outputObj = orderedRule.AlertImage;
                            }
                        }
                    }
                }
            }

            // The matched value is written only when the row's table has that column.
            if (dr.Table.Columns.Contains(bringField.MatchedValueField))
            {
                dr[bringField.MatchedValueField] = matchedVal;
            }

            if (dr.Table.Columns.Contains(bringField.Field))
            {
                //for mat conversion
                if (bringField.FieldType == NPFieldInfo.NPFieldType.Number)
                {
                    // Number fields store the output only when its text parses: a Count of 3
                    // becomes 3.0, while an unparsable output leaves the DBNull set at the start.
                    // Other fields store the object as it is, an alert image included.
                    Double parseVal;
                    if (outputObj != null && Double.TryParse(outputObj.ToString(), out parseVal))
                    {
                        dr[bringField.Field] = parseVal;
                        return;
                    }
                }
                else
                {
                    dr[bringField.Field] = outputObj;
                }
            }
        }

        /// <summary>
        /// Setting the alert rule to datarow
        /// </summary>
        /// <param name="table">datatable</param>
        /// <param name="rules">alert rules</param>
        public void SetAlertRuleToDataTable(DataTable table, List<AlertRule> rules)
        {
            // For each row, the matching rule with the highest PriorityNumber sets the alert image
            // and priority columns; a row matching none gets a null image and priority 0. Field
            // types are looked up against the active column list.
            LogWriter.Write(LogLevel.Trace, "SetAlertRuleToDataTable Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            if (this.m_viewerSetting == null)
            {
                return;
            }
            if (table == null)
            {
                return;
            }
            if (rules == null)
            {
                return;
            }

            foreach (DataRow dataRow in table.Rows)
            {
                // BeginEdit and EndEdit bracket the alert writes on each row so they are committed
                // together.
                dataRow.BeginEdit();

                AlertRule appliedRule = null;

                // Rules run in ascending priority and only a strictly higher priority replaces the
                // current one, so among equal priorities the first in list order stays. With
                // matches at priorities 1 and 5, priority 5 wins.
                foreach (AlertRule rule in rules.OrderBy(s => s.PriorityNumber))
                {
                    // Coupling conditions combine with the base condition left to right, AND and
                    // OR having equal precedence.
                    bool applyFlag = this.IsMatchedAlertRule(dataRow, rule.ConditionValue, rule.ConditionType, rule.TargetField, this.m_activeColumns);
                    if (rule.CouplingConditions != null && rule.CouplingConditions.Count > 0)
                    {
                        foreach (AlertCouplingCondition couplingCondition in rule.CouplingConditions)
                        {
                            bool tmpFlag = this.IsMatchedAlertRule(dataRow, couplingCondition.ConditionValue, couplingCondition.ConditionType, couplingCondition.TargetField, this.m_activeColumns);
                            switch (couplingCondition.CouplingConditionType)
                            {
                                case AlertCouplingCondition.AlertCouplingConditionType.And:
                                    applyFlag &= tmpFlag;
                                    break;
                                case AlertCouplingCondition.AlertCouplingConditionType.Or:
                                    applyFlag |= tmpFlag;
                                    break;
                            }
                        }
                    }

                    if (applyFlag)
                    {
                        if (appliedRule == null)
                        {
                            appliedRule = rule;
                        }
                        else if (appliedRule.PriorityNumber < rule.PriorityNumber)
                        {
                            appliedRule = rule;
                        }
                    }
                }

                // No matching rule clears the image and sets priority 0, so the priority column
                // always holds a number after this pass.
                if (appliedRule == null)
                {
                    dataRow[ALERT_IMAGE_COLUMN_NAME] = null;
                    dataRow[ALERT_PRIORITY_ORDER_COLUMN_NAME] = 0;
                }
                else
                {
                    dataRow[ALERT_IMAGE_COLUMN_NAME] = appliedRule.AlertImage;
                    dataRow[ALERT_PRIORITY_ORDER_COLUMN_NAME] = appliedRule.PriorityNumber;
                }

                dataRow.EndEdit();
            }

            LogWriter.Write(LogLevel.Trace, "SetAlertRuleToDataTable End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// Getting the field information
        /// </summary>
        /// <param name="field">Field name</param>
        /// <returns>Field information</returns>
        private NPFieldInfo GetFieldInfo(string field)
        {
            // Bring fields are searched first, then view fields, then group fields, all
            // case-insensitively, so a name that is both a bring and a view field takes the bring
            // field's type.
            NPFieldInfo fieldInfo = this.m_viewerSetting.FieldSetting.BringFields.Find(s => s.Field.Equals(field, StringComparison.CurrentCultureIgnoreCase));
            if (fieldInfo != null)
            {
                return fieldInfo;
            }

            fieldInfo = this.m_viewerSetting.FieldSetting.ViewFields.Find(s => s.Field.Equals(field, StringComparison.CurrentCultureIgnoreCase));
            if (fieldInfo != null)
            {
                return fieldInfo;
            }

            fieldInfo = this.m_viewerSetting.FieldSetting.GroupFields.Find(s => s.Field.Equals(field, StringComparison.CurrentCultureIgnoreCase));
            if (fieldInfo != null)
            {
                return fieldInfo;
            }

            return null;
        }

        /// <summary>
        /// Getting the field type
        /// </summary>
        /// <param name="field">Field name</param>
        /// <returns>Field type</returns>
        private NPFieldInfo.NPFieldType GetFieldType(string field, List<ColumnItem> columns)
        {
            // Fields unknown to the setting fall back to the given columns, where a Type equal to
            // Number, ignoring case, gives Number; every other case gives String.
            NPFieldInfo fieldInfo = this.GetFieldInfo(field);
            if (fieldInfo == null)
            {
                ColumnItem column = columns.Find(s => s.Name.Equals(field, StringComparison.CurrentCultureIgnoreCase));
                if (column == null)
                {
                    return NPFieldInfo.NPFieldType.String;
                }

                if (!string.IsNullOrEmpty(column.Type) && column.Type.Equals("Number", StringComparison.CurrentCultureIgnoreCase))
                {
                    return NPFieldInfo.NPFieldType.Number;
                }

                return NPFieldInfo.NPFieldType.String;
            }

            return fieldInfo.FieldType;
        }

        /// <summary>
        /// Judge matching of alert rule by datarow
        /// </summary>
        /// <param name="dataRow">datarow</param>
        /// <param name="conditionValue">Condition value</param>
        /// <param name="conditionType">Condition type</param>
        /// <param name="targetField">Target field</param>
        /// <returns>Judged value</returns>
        private bool IsMatchedAlertRule(DataRow dataRow, AlertConditionValue conditionValue, AlertRule.AlertConditionType conditionType, string targetField, List<ColumnItem> columns)
        {
            // FromDataTable means Value names another column of the same row whose text is the
            // comparison target; an empty name fails the rule. Otherwise Value is the literal
            // target.
            if (conditionValue.Type == AlertConditionValue.ValueType.FromDataTable)
            {
                if (conditionValue.Value == null || conditionValue.Value.Length <= 0)
                {
                    return false;
                }
            }

            // A null row never matches.
            if (dataRow == null)
            {
                return false;
            }

            NPFieldInfo.NPFieldType fieldType = this.GetFieldType(targetField, columns);

            string strRuleTarget = string.Empty;

            if (conditionValue.Type == AlertConditionValue.ValueType.FromDataTable)
            {
                strRuleTarget = dataRow[conditionValue.Value].ToString();
            }
            else
            {
                strRuleTarget = conditionValue.Value;
            }

            // A DBNull cell reads as empty text, which fails any numeric comparison below.
            string value = dataRow[targetField] == null ? string.Empty : dataRow[targetField].ToString();

            // Number fields need both the cell and the target to parse as doubles or the rule
            // fails; a cell of 15 against a target of 10 is then compared as 15 to 10 under the
            // condition type. Other fields are compared as text.
            if (fieldType == NPFieldInfo.NPFieldType.Number)
            {
                double doubleValue;
                if (!double.TryParse(value, out doubleValue))
                {
                    return false;
                }
                
                double doubleRuleTarget;
                if (!double.TryParse(strRuleTarget, out doubleRuleTarget))
                {
                    return false;
                }

                return AlertRuleExtension.IsMatchedAlertRuleParticularly(doubleValue, doubleRuleTarget, conditionType);
            }
            else
            {
               return AlertRuleExtension.IsMatchedAlertRuleParticularly(value, strRuleTarget, conditionType);
            }
        }
    }
}
