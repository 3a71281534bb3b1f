/*
 * Talks to a REST service through one shared WebClient. It authenticates to obtain a session ID,
 * fetches an application tree and flattens it to its leaves, and runs index searches that come
 * back as a DataTable or as lists of strings. Each public call builds a URL through m_urlCreater,
 * records that URL in a public m_temp field, runs the download on a pool task and blocks until the
 * download finishes. OpenReadAsyncTask turns the WebClient's event-based read into a Task, and
 * DeserializeFromStream reads JSON or XML according to the format given to the constructor.
 */
using AboutRestResponse.API;
using AboutRestResponse.Applications;
using AboutRestResponse.Auth;
using AboutRestResponse.Indexes;
using IndexField = AboutRestResponse.Indexes.IndexField;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Text;
using System.Data;
using System.Collections.Generic;
namespace AboutWpfControl.Workers
{
    public class RestResponseClient
    {
        private WebClient m_webClient;
        private UrlCreator m_urlCreater;
        private string m_userName;
        private string m_password;
        private DataFormat m_dataFormat;
        /// <summary>
        /// Every progress event of m_webClient is forwarded here without a null check, so
        /// ProgressChanged must be set before a request reports progress.
        /// </summary>
        private Action<object, DownloadProgressChangedEventArgs> m_progressChanged;
        /// <summary>
        /// The three m_temp fields keep the most recent authentication, applications and search
        /// URLs that this client built.
        /// </summary>
        public string m_tempSessionRequst;
        public string m_tempGetApplications;
        public string m_tempSearchQueryRequst;
        /// <summary>
        /// HasNext and SearchedTotalCount are copied from the last search response, and each search
        /// overwrites them.
        /// </summary>
        public bool HasNext { get; set; }
        public int SearchedTotalCount { get; set; }
        public string SessionId
        {
            get
            {
                return this.m_urlCreater.SessionID;
            }
        }
        public Action<object, DownloadProgressChangedEventArgs> ProgressChanged
        {
            set
            {
                this.m_progressChanged = value;
            }
        }
        public RestResponseClient(string baseUrl, string userName, string password, DataFormat format)
        {
            this.m_userName = userName;
            this.m_password = password;
            m_webClient = new WebClient();
            m_webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChangedEventHandler);
            m_dataFormat = format;
            m_urlCreater = new UrlCreator(baseUrl, m_dataFormat, "");
            // The callback goes on the process-wide ServicePointManager, so each new instance
            // replaces it for the process's HttpWebRequest-based connections, not only for this
            // client's. It accepts a certificate only when there are no SSL policy errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);
        }
        private bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        public DataTable SearchResponseDataTable(string app_id, string documentSourceName, string text, string sort, bool reverse, List<string> fields)
        {
            // A null or empty query is replaced with "*:*" before the URL is built.
            if (string.IsNullOrEmpty(text))
            {
                text = "*:*";
            }
            int curPage = 0;
            int docCount = 0;
            string url = m_urlCreater.CreateIndexSearchUrl(app_id, documentSourceName, text, sort, reverse, curPage, docCount, fields.ToArray());



            this.m_tempSearchQueryRequst = url;
            DataTable dtresult = null;
            // The read is started inside a pool task, so no UI synchronization context is
            // captured, and the completion event can fire while the caller is blocked in Wait. A
            // failed download or a bad reply surfaces from Wait as an AggregateException.
            Task taskSearch = Task.Factory.StartNew(() =>
            {
                Task<Stream> taskRequest = OpenReadAsyncTask(m_webClient, new Uri(url));
                SearchResult response = this.DeserializeFromStream<SearchResult>(taskRequest.Result);
                this.HasNext = response.next_result;
                this.SearchedTotalCount = response.searched_total_count;
                dtresult = (ConvertSearchResultToDataTable(response, fields));
            });
            taskSearch.Wait();
            return dtresult;
        }
        /// <summary>
        /// Sends the same request as SearchResponseDataTable, but each document becomes a list of
        /// its field values, in reply order and without names. Here fields only shapes the URL.
        /// </summary>
        public List<List<string>> Search(string app_id, string documentSourceName, string text, string sort, bool reverse, List<string> fields)
        {
            if (string.IsNullOrEmpty(text))
            {
                text = "*:*";
            }
            int curPage = 0;
            int docCount = 0;
            string url = m_urlCreater.CreateIndexSearchUrl(app_id, documentSourceName, text, sort, reverse, curPage, docCount, fields.ToArray());
            this.m_tempSearchQueryRequst = url;
            List<List<string>> result = null;
            Task taskSearch = Task.Factory.StartNew(() =>
            {
                Task<Stream> taskRequest = OpenReadAsyncTask(m_webClient, new Uri(url));
                SearchResult response = this.DeserializeFromStream<SearchResult>(taskRequest.Result);
                this.HasNext = response.next_result;
                this.SearchedTotalCount = response.searched_total_count;
                result = (ConvertSearchResult(response));
            });
            taskSearch.Wait();
            return result;
        }
        private static DataTable ConvertSearchResultToDataTable(SearchResult sResult, List<string> names)
        {
            // The table starts with a Boolean IsSelectedColumn and one untyped column for each
            // requested name.
            DataTable dataTable = CreateDataTableSetColumns(names);
            foreach (IndexDocument indexDocument in sResult.indexes)
            {
                DataRow rowData = dataTable.NewRow();
                // Every row starts unselected.
                rowData["IsSelectedColumn"] = false;
                foreach (IndexField field in indexDocument.fields)
                {
                    // A field that was not requested gets a column added on the fly. For example,
                    // with names [id, title] and a document holding id, title and author, an
                    // author column is added, and rows that were added earlier hold DBNull in it.
                    if (!rowData.Table.Columns.Contains(field.name))
                    {
                        DataColumn column = new DataColumn();
                        column.ColumnName = field.name;
                        rowData.Table.Columns.Add(column);
                    }
                    rowData[field.name] = field.value;
                }
                dataTable.Rows.Add(rowData);
            }
            return dataTable;
        }
        private static DataTable CreateDataTableSetColumns(List<string> names)
        {
            DataTable dataTable = new DataTable();
            DataColumn selectedColumn = new DataColumn();
            selectedColumn.ColumnName = "IsSelectedColumn";
            selectedColumn.DataType = typeof(Boolean);
            dataTable.Columns.Add(selectedColumn);
            foreach (string name in names)
            {
                DataColumn column = new DataColumn();
                column.ColumnName = name;
                dataTable.Columns.Add(column);
            }
            return dataTable;
        }
        private static List<List<string>> ConvertSearchResult(SearchResult sResult)
        {
            List<List<string>> result = new List<List<string>>();
            foreach (IndexDocument indexDocument in sResult.indexes)
            {
                List<string> eachDatas = new List<string>();
                // Rows can differ in length when documents carry different numbers of fields.
                foreach (IndexField field in indexDocument.fields)
                {
                    eachDatas.Add(field.value);
                }
                result.Add(eachDatas);
            }
            return result;
        }
        private string ConvertSearchResultFormatStringBuilder(SearchResult sResult)
        {
	        StringBuilder sb = new StringBuilder();
	        foreach (IndexDocument indexDocument in sResult.indexes)
	        {
		        foreach (IndexField field in indexDocument.fields)
		        {
			        // Each value is followed by a comma, so a document with the values a and b
			        // becomes the line "a,b," with a trailing comma.
			        sb.Append(field.value);
			        sb.Append(',');
		        }
		        sb.AppendLine();
	        }
	        return sb.ToString();
        }
        public List<Application> GetBottomApplications()
        {
            // The client authenticates lazily the first time it needs a session and no ID is
            // stored yet.
            if (string.IsNullOrEmpty(m_urlCreater.SessionID))
            {
                this.SetSessionId();
            }
            string url = m_urlCreater.CreateApplicationUrl();
            this.m_tempGetApplications = url;
            List<Application> bottoms = new List<Application>();
            Task taskGetApplication = Task.Factory.StartNew(() =>
            {
                Task<Stream> taskRequest = OpenReadAsyncTask(m_webClient, new Uri(url));
                Application response = this.DeserializeFromStream<Application>(taskRequest.Result);
                // The root response is flattened in place into bottoms before the outer Wait
                // returns.
                GetBottomApplications(response, ref bottoms);
            });
            taskGetApplication.Wait();
            return bottoms;
        }
        /// <summary>
        /// Collects the leaves depth-first. A root with children A (which has children A1 and A2)
        /// and B yields [A1, A2, B]. A root with no children yields just the root.
        /// </summary>
        private static void GetBottomApplications(Application app, ref List<Application> bottoms)
        {
            if (app.applications == null || app.applications.Count == 0)
            {
                bottoms.Add(app);
                return;
            }
            foreach (Application application in app.applications)
            {
                GetBottomApplications(application, ref bottoms);
            }
        }
        private void client_DownloadProgressChangedEventHandler(object sender, DownloadProgressChangedEventArgs e)
        {
            this.m_progressChanged(sender, e);
        }
        private static Task<Stream> OpenReadAsyncTask(WebClient webClient, Uri address)
        {
            TaskCompletionSource<Stream> tcs = new TaskCompletionSource<Stream>();
            OpenReadCompletedEventHandler completed = null;
            completed = (sender, e) =>
            {
                // The handler detaches itself first, because m_webClient is shared. Otherwise
                // handlers would pile up, and a handler left over from an earlier request would
                // also complete on a later request's reply.
                webClient.OpenReadCompleted -= completed;

                if (e.Error != null)
                {
                    // Exactly one of error, cancellation or result completes the task, and Result
                    // rethrows the error to the waiting caller.
                    tcs.SetException(e.Error);
                }
                else if (e.Cancelled)
                {
                    tcs.SetCanceled();
                }
                else
                {
                    tcs.SetResult(e.Result);
                }
            };

            webClient.OpenReadCompleted += completed;
            // WebClient runs one operation at a time, and each public method waits for its request
            // before returning, so calls made from one thread run one after another.
            webClient.OpenReadAsync(address);

            return tcs.Task;
        }
        public void SetSessionId()
        {
            string url = m_urlCreater.CreateAuthUrl(m_userName, m_password);
            this.m_tempSessionRequst = url;
            Task taskSessionId = Task.Factory.StartNew(() =>
            {
                Task<Stream> taskRequest = OpenReadAsyncTask(m_webClient, new Uri(url));
                // The ID is stored on m_urlCreater, which is what SessionId reads and what
                // GetBottomApplications checks. If the reply deserializes to null, the ID becomes
                // null and the next GetBottomApplications call authenticates again.
                m_urlCreater.SessionID = GetSessionId(taskRequest.Result);
            });
            taskSessionId.Wait();
        }
        private T DeserializeFromStream<T>(Stream stream)
        {
            // The reply stream is closed here: replies left open hold the connection, and the
            // next request on the same host then waits for one.
            using (stream)
            {
            if (m_dataFormat == DataFormat.JSON)
            {
                return JsonDeserializeFromStream<T>(stream);
            }
            else if (m_dataFormat == DataFormat.XML)
            {
                return XmlDeserializeFromStream<T>(stream);
            }
            // Any format other than JSON or XML yields default(T) without reading the stream.
            return default(T);
            }
        }
        private static T JsonDeserializeFromStream<T>(Stream stream)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            var response = serializer.ReadObject(stream);
            // A null result from ReadObject maps to default(T), which lets GetSessionId test the
            // result for null.
            if (response == null)
            {
                return default(T);
            }
            return (T)response;
        }
        private static T XmlDeserializeFromStream<T>(Stream stream)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            var response = serializer.ReadObject(stream);
            if (response == null)
            {
                return default(T);
            }
            return (T)response;
        }
        private string GetSessionId(Stream stream)
        {
            Authentication response = this.DeserializeFromStream<Authentication>(stream);
            if (response == null)
            {
                return null;
            }
            return response.session_id;
        }
    }
}
