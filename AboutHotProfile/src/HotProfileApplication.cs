/*
 * Pulls records from a remote service page by page and indexes each record as one document. Load
 * reads the settings file. CreateDocumentItemIndex logs in at the source's Path and walks each
 * configured item through GetEntryList pages of DisplayNumber records. Each record goes to
 * CreateEntryDocument, which stores all of its fields plus a combined text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using AboutHotProfile.Util;
using AboutPlugin;
using AboutUtil;

namespace AboutHotProfile
{
    /// <summary>
    /// HOT Profile への接続情報
    /// </summary>
    public class HotProfileConnection
    {
        /// <summary>顧客ID (会社コード)</summary>
        public string CompanyCode { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        /// <summary>取得するモジュール (例: business_cards)</summary>
        public string Module { get; set; }
    }

    /// <summary>
    /// 取得項目: Name は文書の name、Module は接続のモジュールが空のとき取得するモジュール
    /// </summary>
    public class HotProfileItem
    {
        public string Name { get; set; }
        public string Module { get; set; }
    }

    /// <summary>
    /// hotprofile-settings.txt
    /// </summary>
    public class HotProfileApplicationSettings
    {
        public HotProfileConnection Connection { get; set; }
        /// <summary>
        /// Items are walked in list order, and each yields one module's records under its Name.
        /// </summary>
        public List<HotProfileItem> Items { get; set; }
        /// <summary>1 ページの件数 (0 以下は 100)</summary>
        public int DisplayNumber { get; set; }
    }

    /// <summary>
    /// HOT Profile のレコードをインデックスに取り込む。接続先は文書ソースの Path (サーバーのアドレス)。
    /// レコード 1 件が文書 1 件 (appname, name, module, レコードの項目, text)。
    /// </summary>
    public class HotProfileApplication : SimpleApplication
    {
        private const string SETTING_FILE_NAME = "hotprofile-settings.txt";

        protected HotProfileApplicationSettings m_settings;

        public override void Load(string path)
        {
            base.Load(path);
            m_settings = (HotProfileApplicationSettings)ConfigManager.Deserialize(typeof(HotProfileApplicationSettings), SETTING_FILE_NAME);
        }

        protected override void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result)
        {
            HotProfileConnection connection = m_settings.Connection;
            // A DisplayNumber of 0 or −5 requests 100 records per page; larger values are not
            // capped here.
            int displayNumber = m_settings.DisplayNumber <= 0 ? 100 : m_settings.DisplayNumber;
            WriteMessage(bw, 0, string.Format("{0}への接続中...", source.Path));
            using (HotProfileSession session = new HotProfileSession())
            {
                // The session is disposed when the using block ends, including on a cancel return
                // or an API exception.
                session.Login(source.Path, connection.CompanyCode, connection.User, connection.Password);
                foreach (HotProfileItem item in m_settings.Items)
                {
                    // A module set on the connection applies to every item, so item.Module is used
                    // only when the connection's is empty.
                    string module = string.IsNullOrEmpty(connection.Module) ? item.Module : connection.Module;
                    for (int page = 1; ; page++)
                    {
                        // Checked before each page request, so cancelling stops between pages and
                        // keeps the records already added.
                        if (bw != null && bw.CancellationPending)
                        {
                            return;
                        }
                        HotProfileGetEntryListResponse response = session.GetEntryList(module, page, displayNumber);
                        if (response.Error)
                        {
                            // An error response ends the whole run, and the message joins the
                            // API's error messages.
                            throw new HotProfileApiException(string.Format("{0}の取得に失敗しました。{1}", module, response));
                        }
                        foreach (Dictionary<string, string> entry in response.GetEntries(module))
                        {
                            indexWriter.AddDocument(CreateEntryDocument(item.Name, module, entry, source));
                            result.fileCount++;
                        }
                        // Paging stops when the response has no page info or the page count is
                        // reached, e.g. TotalNumber 3 reads pages 1, 2 and 3.
                        if (response.Pages == null || response.Pages.TotalNumber <= page)
                        {
                            break;
                        }
                    }
                    // fileCount is the running total held in result, so the figure for a later
                    // item includes the records of earlier ones.
                    LogWriter.Write(LogLevel.Information, string.Format("{0}の取得完了 {1}件", module, result.fileCount), MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private IAboutDocument CreateEntryDocument(string name, string module, Dictionary<string, string> entry, DocumentSource source)
        {
            IAboutDocument doc = indexManager.CreateDocument();
            doc.Add(indexManager.CreateField("appname", AppTitle, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
            doc.Add(indexManager.CreateField("name", name, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
            doc.Add(indexManager.CreateField("module", module, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
            StringBuilder text = new StringBuilder();
            // Every record field is stored and analyzed under its own key, with null stored as
            // empty. Values are also appended, each followed by a space, to form the default text.
            foreach (KeyValuePair<string, string> field in entry)
            {
                doc.Add(indexManager.CreateField(field.Key, field.Value ?? string.Empty, DocumentField.FieldStore.YES, DocumentField.FieldIndex.ANALYZED));
                text.Append(field.Value).Append(' ');
            }
            DocumentField textField = source.TextField;
            // Without a TextField setting the combined text is indexed analyzed but not stored.
            doc.Add(indexManager.CreateField(defaultField, text.ToString(),
                textField == null ? DocumentField.FieldStore.NO : textField.Store,
                textField == null ? DocumentField.FieldIndex.ANALYZED : textField.Index));
            return doc;
        }
    }
}
