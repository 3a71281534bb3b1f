/*
 * Narrows the documents handed to indexing down to those whose configured date field is newer than
 * a stored threshold, so repeated runs index only new items. The threshold is kept as one
 * "yyyyMMdd HHmmss" line in latest.txt under the folder given to Load. AddIndexToIndexDocuments
 * reads it, filters the documents, writes the newest accepted date back, then passes the filtered
 * list to the base implementation. Load must run first, because it sets both that folder and
 * indexFilterSettings, whose FieldName names the compared field.
 */
using AboutPlugin;
using AboutUtil;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;

namespace AboutApplication
{
    class IndexFilterApplication : IndexApplication
    {
        /// <summary>
        /// Read from indexfilter-settings.txt in Load; only FieldName is used here.
        /// </summary>
        protected IndexFilterSettings indexFilterSettings;

        /// <summary>
        /// 前回取得時の情報の保持ファイル名
        /// </summary>
        private readonly string LATEST_FILE_NAME = "latest.txt";

        /// <summary>
        /// 設定ファイルの保存パス
        /// </summary>
        protected string dirPath = "";

        /// <summary>
        /// 前回取得時の値
        /// </summary>
        protected string latestValue = "";

        public IndexFilterApplication() : base()
        {
        }

        /// <summary>
        /// Keeps the folder passed in as dirPath, so latest.txt is read and written in that folder.
        /// </summary>
        public override void Load(string path)
        {
            LogWriter.Write(LogLevel.TRACE, "アプリケーション設定ファイルの読込 Start", MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            base.Load(path);
            
            dirPath = path;

            indexFilterSettings = (IndexFilterSettings)this.ConfigManager.Deserialize(typeof(IndexFilterSettings), "indexfilter-settings.txt");
            LogWriter.Write(LogLevel.TRACE, "アプリケーション設定ファイルの読込 End", MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// 前回取得時の値を取得する
        /// </summary>
        private string GetLatestValue()
        {
            List<string> latestValueList = new List<string>();

            // Any failure, including a missing latest.txt on the first run, is logged and leaves
            // the list empty, so the caller gets an empty string rather than an exception. Only
            // the first line of the file is used.
            try
            {
                using (StreamReader sr = new StreamReader(dirPath + @"\" + LATEST_FILE_NAME, Encoding.GetEncoding("UTF-8")))
                {
                    string line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        latestValueList.Add(line);
                    }
                    sr.Close();
                }
            }
            catch(Exception ex)
            {
                LogWriter.WriteException(LATEST_FILE_NAME + "の読み込みに失敗しました。", ex, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            }

            if (latestValueList.Count == 0) return "";
            return latestValueList[0];
        }

        /// <summary>
        /// 前回取得時の値を記録する
        /// </summary>
        /// <param name="value"></param>
        private void SetLatestValue(string value)
        {
            try
            {
                // Overwrites the file (append is false) with one line; a write failure is logged
                // and swallowed, so the old threshold stays in place.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(dirPath + @"\" + LATEST_FILE_NAME, false, Encoding.GetEncoding("UTF-8"));
                sw.WriteLine(value);
                sw.Close();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(LATEST_FILE_NAME + "の書き込みに失敗しました。", ex, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            }
        }

        protected override void AddIndexToIndexDocuments(List<IAboutDocument> docs, IAboutWriter indexWriter, System.IO.DirectoryInfo directory, DocumentSource source, FolderSettings parentSettings, bool recursive, BackgroundWorker bw, ref ResultInfo result)
		{
            LogWriter.Write(LogLevel.TRACE, "AddIndexToIndexDocuments Start", MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            try
            {
                latestValue = GetLatestValue();

                // 設定値が解釈できなかったらMinValue
                DateTime latestValueDateTime;
                // The return value is ignored. On a parse failure, including the empty string from
                // a first run, the out value is DateTime.MinValue, so every parsable field date
                // counts as newer.
                DateTime.TryParseExact(latestValue, "yyyyMMdd HHmmss", null, System.Globalization.DateTimeStyles.None, out latestValueDateTime);

                // Starting from the current threshold means the stored value never moves backward.
                DateTime nextLatestValue = latestValueDateTime;

                List<IAboutDocument> filteredDocs = new List<IAboutDocument>();
                foreach (IAboutDocument doc in docs)
                {
                    string fieldValue = doc.Get(indexFilterSettings.FieldName);
                    // Documents without the field are always indexed and do not affect the next
                    // threshold.
                    if (string.IsNullOrEmpty(fieldValue))
                    {
                        filteredDocs.Add(doc);
                        continue;
                    }

                    // 対象フィールドの値が解釈できなかったらMinValue
                    DateTime fieldValueDateTime;
                    DateTime.TryParseExact(fieldValue, "yyyyMMdd HHmmss", null, System.Globalization.DateTimeStyles.None, out fieldValueDateTime);

                    // 設定値より大きければDoc作成対象
                    if (latestValueDateTime < fieldValueDateTime)
                    {
                        filteredDocs.Add(doc);

                        // 次の設定値候補の最大値
                        if (nextLatestValue < fieldValueDateTime) nextLatestValue = fieldValueDateTime;
                    }
                }

                // With nothing to index, the base method is not called and latest.txt is left
                // unchanged.
                if (filteredDocs.Count == 0)
                {
                    return;
                }

                // The threshold is written before indexing runs; if indexing then throws, the
                // catch below puts the previous value back, so those documents are tried again on
                // the next run.
                SetLatestValue(nextLatestValue.ToString("yyyyMMdd HHmmss"));

                base.AddIndexToIndexDocuments(filteredDocs, indexWriter, directory, source, parentSettings, recursive, bw, ref result);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("差分取得処理中に例外が発生しました。", ex, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                // Restores the raw string read at the start, which is an empty line if no file
                // existed.
                SetLatestValue(latestValue);
            }
            LogWriter.Write(LogLevel.TRACE, "AddIndexToIndexDocuments End", MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
        }
	}
}
