/*
 * Appends registration results to a UTF-8, tab-separated log, one line per record, and defines
 * CustomFieldParam, an immutable pair of a select flag and its values.
 */
using System;
using System.IO;
using System.Text;

namespace AboutHotProfile.Util
{
    /// <summary>
    /// HOT Profile への登録 1 件の記録
    /// </summary>
    public class HotProfileLogData
    {
        public string ServiceName { get; set; }
        public string ContractId { get; set; }
        public string RequestId { get; set; }
        public string Process { get; set; }
        public string ImageFile { get; set; }
        public string RecordId { get; set; }
        public string Description { get; set; }
        /// <summary>0 = 成功、-1 = 失敗</summary>
        public int Status { get; set; }
        public bool Created { get; set; }
    }

    /// <summary>
    /// HOT Profile への登録結果のログ (result.log、1 件 1 行のタブ区切り、UTF-8 で追記)
    /// </summary>
    public static class HotProfileLog
    {
        public static void Write(string path, HotProfileLogData data)
        {
            // Columns run: time, service, contract, request, process, image file, record ID,
            // Status, Created, Description. The number and flag are written as text, e.g. -1 and
            // False.
            string line = string.Join("\t", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), data.ServiceName, data.ContractId, data.RequestId,
                data.Process, data.ImageFile, data.RecordId, data.Status, data.Created, data.Description);
            // Carriage returns and line feeds become spaces, so a multi-line description still
            // takes exactly one log line.
            File.AppendAllText(path, line.Replace("\r", " ").Replace("\n", " ") + Environment.NewLine, Encoding.UTF8);
        }
    }

    /// <summary>
    /// カスタム項目の値 (選択項目か、その値)
    /// </summary>
    public class CustomFieldParam
    {
        public CustomFieldParam(bool select, string[] values)
        {
            Select = select;
            Values = values;
        }

        public bool Select { get; private set; }

        public string[] Values { get; private set; }
    }
}
