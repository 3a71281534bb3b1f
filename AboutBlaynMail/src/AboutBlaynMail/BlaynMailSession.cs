/*
 * Client session for an HTTP API whose endpoints are paths under a server base URL. Login posts
 * the credentials with the API key and keeps the returned access token and the server URL. Every
 * later call adds access_token to its query string, form body or multipart fields and sends the
 * request to a path under that server. Replies are either parsed as XML into response wrappers or
 * returned as raw text. Login must run before the other calls, because m_server is set only there.
 * Dispose logs out, which clears the token.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Text;
using System.Collections.Generic;

namespace AboutBlaynMail
{
	/// <summary>
	/// One instance holds one user's login. Login refuses to run again while a token is held, so
	/// logging in again needs Logout first.
	/// </summary>
	public class BlaynMailSession : IDisposable
	{
		/// <summary>
		/// Set from the login response; it stays null when that response has no access_token node.
		/// Logout clears it.
		/// </summary>
		public string AccessToken { get; protected set; }
		/// <summary>
		/// Base URL that each endpoint path is appended to; Logout does not clear it.
		/// </summary>
		private string m_server;
		private string m_user;
		private string m_password;
		/// <summary>
		/// Sent with the login request without URL encoding.
		/// </summary>
		private string m_apiKey;

		public BlaynMailSession(string appkey)
		{
			m_apiKey = appkey;
		}

		/// <summary>
		/// Logout suppresses its own request errors, so disposing does not throw when the server is
		/// unreachable.
		/// </summary>
		public void Dispose()
		{
			Logout();
		}

		/// <summary>
		/// The body must already be URL-encoded form data. A reply that is not well-formed XML
		/// makes LoadXml throw.
		/// </summary>
		private BlaynMailBaseResponse HttpPost(string url, string postData)
		{
			return new BlaynMailBaseResponse(HttpPostText(url, postData, null));
		}

		private string HttpPostText(string url, string postData, string encoding)
		{
			return HttpRequest(url, postData, "POST", encoding);
		}

		private BlaynMailBaseResponse HttpPost(string url, Dictionary<string, object> postData)
		{
			System.Net.WebClient webClient = new System.Net.WebClient();
			webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
	
			// set query param
			System.Collections.Specialized.NameValueCollection parameters = new System.Collections.Specialized.NameValueCollection();
			parameters.Add("access_token", AccessToken);
			foreach(KeyValuePair<string,object> pair in postData){
				parameters.Add(pair.Key, HttpUtility.UrlEncode(pair.Value.ToString()));		
			}        
		
			byte[] responsebytes = webClient.UploadValues(url, parameters);
			webClient.Dispose();

			return new BlaynMailBaseResponse(Encoding.UTF8.GetString(responsebytes));	
		}


		private BlaynMailBaseResponse HttpGet(string url, string postData)
		{
			return new BlaynMailBaseResponse(HttpGetText(url, postData, null));
		}

		private string HttpGetText(string url, string postData, string encoding)
		{
			return HttpRequest(url, postData, "GET", encoding);
		}

		private string HttpRequest(string url, string postData, string method)
		{
			return HttpRequest(url, postData, method, null);
		}

		/// <summary>
		/// For GET, postData is appended after "?" as is, so it must already be encoded; for
		/// example m_server + "/authenticate/logout" with "access_token=T" requests
		/// .../authenticate/logout?access_token=T. For any other method, postData is sent as a
		/// UTF-8 form body. The reply is decoded with the named encoding, or with UTF-8 when
		/// encoding is null. GetResponse throws a WebException for error statuses, and the
		/// exception reaches the caller.
		/// </summary>
		private string HttpRequest(string url, string postData, string method, string encoding)
		{
			HttpWebRequest req = null;
			// The comparison ignores case, and every method other than GET is sent with a body.
			if (string.Compare(method, "GET", true) == 0) {
				req = (HttpWebRequest)System.Net.WebRequest.Create(url+"?"+postData);

				// method
				req.Method = method;
			} else {
				// content
				byte[] data = System.Text.Encoding.UTF8.GetBytes(postData);
                req = (HttpWebRequest)System.Net.WebRequest.Create(url);

				// method
				req.Method = method;

				//content-type
				req.ContentType = "application/x-www-form-urlencoded";

				// The length is the count of bytes, not characters: "a=é" has 3 characters but 4
				// UTF-8 bytes. It must be set before GetRequestStream is called.
				req.ContentLength = data.Length;

				System.IO.Stream reqStream = req.GetRequestStream();
				reqStream.Write(data, 0, data.Length);
				reqStream.Close();
			}

			// response
			string text = "";
			System.Net.WebResponse resp = req.GetResponse();
			using (System.IO.Stream stream = resp.GetResponseStream())
			{
				using (System.IO.StreamReader reader = new System.IO.StreamReader(stream, (encoding==null)?System.Text.Encoding.UTF8:System.Text.Encoding.GetEncoding(encoding))) {
					text = reader.ReadToEnd();
					reader.Close();
					reader.Dispose();
				}
				stream.Close();
				stream.Dispose();
			}
			resp.Close();

			return text;
		}

		/// <summary>
		/// Opens the file read-only; the overload it calls closes the stream after copying it.
		/// </summary>
		private string HttpRequest(string url, Dictionary<string, object> postData, string filePath, string encoding)
		{
			string filename = Path.GetFileName(filePath);
			System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			return HttpRequest(url, postData, filename, fs, encoding);
		}

		/// <summary>
		/// Builds a multipart/form-data body in this order: the opening boundary, one part per
		/// postData field, the headers of a part named upfile with type text/plain, the raw stream
		/// bytes, then the closing boundary ending in "--". Field names and values are written
		/// without escaping. The same encoding converts the text parts and decodes the reply.
		/// </summary>
		private string HttpRequest(string url, Dictionary<string, object> postData, string fileName, System.IO.Stream fileStream, string encoding)
		{
			System.Text.Encoding enc = System.Text.Encoding.GetEncoding( (encoding == null)?"UTF-8":encoding );
  
			string boundary = System.Environment.TickCount.ToString();
  
			System.Net.HttpWebRequest req = (System.Net.HttpWebRequest) System.Net.WebRequest.Create(url);
			req.Method = "POST";
			req.ContentType = "multipart/form-data; boundary=" + boundary ;
  
			// Each field part ends with a boundary line, so the file part's headers follow the
			// last field directly.
			System.Text.StringBuilder bodyb = new System.Text.StringBuilder("--" + boundary + "\r\n");
			foreach(KeyValuePair<string, object> pair in postData)
			{
				bodyb.Append("Content-Disposition: form-data; name=\"");
				bodyb.Append(pair.Key);

				bodyb.Append("\"\r\n\r\n") ;
				bodyb.Append(pair.Value.ToString());
				bodyb.Append("\r\n--" + boundary + "\r\n");
			}
  
			bodyb.Append("Content-Disposition: form-data; name=\"upfile\"; filename=\"" + fileName + "\"" +
											"\r\nContent-Type: text/plain" + 
											"\r\nContent-Transfer-Encoding: binary" +
											"\r\n" +
											"\r\n");

			byte[] bodyPreb = enc.GetBytes(bodyb.ToString());
  
			string bodye = "\r\n--" + boundary + "--\r\n";
			byte[] bodyPostb = enc.GetBytes(bodye);
  
			// The length is computed before anything is written, from both text byte arrays plus
			// fileStream.Length, so the stream must report its length.
			req.ContentLength = bodyPreb.Length + bodyPostb.Length + fileStream.Length + 0;
  
			System.IO.Stream reqStream = req.GetRequestStream();
			reqStream.Write(bodyPreb, 0, bodyPreb.Length); // preBODY!!
  
			byte[] buff = new byte[4096];
			int len = 0;
			// Copies the stream in 4096-byte chunks until Read returns 0 at end of stream.
			while ((len = fileStream.Read(buff, 0,  buff.Length)) != 0) {
				reqStream.Write(buff, 0, len);
			}
  
			fileStream.Close();

			reqStream.Write(bodyPostb, 0, bodyPostb.Length); // BODY!! 
  
			reqStream.Close();

			System.IO.StreamReader streamRes = new System.IO.StreamReader( ((HttpWebResponse)req.GetResponse()).GetResponseStream(), enc);
			string text = streamRes.ReadToEnd();
			Console.WriteLine(text);
			streamRes.Close();
			return text;
		}

		private string HttpUploadFileRequest(string url, string path, string contentType)
		{
			System.Net.WebClient wc = new System.Net.WebClient();
			if (!string.IsNullOrEmpty(contentType)) {
				wc.Headers.Add("Content-Type", contentType);
			}
			byte[] responseBytes = wc.UploadFile(url, path);
			return System.Text.Encoding.UTF8.GetString(responseBytes);
		}

		private string HttpUploadDateRequest(string url, string postData, string encoding)
		{
			System.Net.WebClient wc = new System.Net.WebClient();

			string txtData = postData;

			byte[] bytes = System.Text.Encoding.GetEncoding(encoding).GetBytes(txtData);

            byte[] responseBytes = wc.UploadData(url, bytes);
         
			return System.Text.Encoding.UTF8.GetString(responseBytes);
		}



		// login
		public BlaynMailLoginResponse Login(string server, string user, string password)
		{
			// if already login, return null
			if(!string.IsNullOrEmpty(AccessToken)){
				return null;
			}

			string param = string.Format("username={0}&password={1}&api_key={2}", HttpUtility.UrlEncode(user), HttpUtility.UrlEncode(password), m_apiKey);
			BlaynMailLoginResponse resp = new BlaynMailLoginResponse(HttpPost(server + "/authenticate/login", param));
			AccessToken = resp.AccessToken;

			// save info
			m_server = server;
			m_user = user;
			m_password = password;

			return resp;
		}

		// logout
		public void Logout() 
		{
			// if not logged in, return
			if(string.IsNullOrEmpty(AccessToken)){
				return;
			}

			string param = string.Format("access_token={0}", AccessToken);

			try {
				// no checking result
				this.HttpGet(m_server + "/authenticate/logout", param);
			} catch(Exception) {
			}
			
			this.m_password = null;
			this.m_user = null;
			this.AccessToken = null;
		}

		public BlaynMailCreateContactResponse CreateContactDetail(Dictionary<string, object> entry)
		{
			return CreateContactDetail(entry, null);
		}


		/// <summary>
		/// With no id, the fields are posted to /contact/detail/create; with an id they are posted
		/// to /contact/detail/update with contactID added. For example, entry {email: "a@b"} and id
		/// "5" gives "access_token=T&amp;email=a%40b&amp;contactID=5". Keys are not encoded. An
		/// empty entry leaves a trailing "&amp;". Any exception, including an XML parse error,
		/// returns null.
		/// </summary>
		public BlaynMailCreateContactResponse CreateContactDetail(Dictionary<string, object> entry, string id)
		{
			StringBuilder paramStr = new StringBuilder();
			foreach(KeyValuePair<string, object> pair in entry)
			{
				if(paramStr.Length > 0) {
					paramStr.Append("&");
				}
				paramStr.Append(pair.Key);
				paramStr.Append("=");
				paramStr.Append( HttpUtility.UrlEncode( pair.Value.ToString() ) );		
			}

			string param = string.Format("access_token={0}&{1}", AccessToken, paramStr.ToString());
			BlaynMailBaseResponse resp = null;

			try {
				if(string.IsNullOrEmpty(id)) {
					resp = this.HttpPost(m_server + "/contact/detail/create", param);
				} else {
					resp = this.HttpPost(m_server + "/contact/detail/update", param + "&contactID=" + id);
				}
			} catch(Exception) {
				return null;
			}

			return new BlaynMailCreateContactResponse(resp);
		}




		/**
		 * search contact trash
		 * return:
		 * 		BlaynMailSearchContactListResponse...result of search
		 * param:
		 * 		query...search word
		 * 		order...sort key
		 * 		reverse...if descending order, true
		 * 		offset...The offset in the search result (0-based index)	
		 * 		max...Maximum number of search results
		 */
		public BlaynMailSearchContactListResponse SearchContactTrash(string query, string order, int offset, int max, bool reverse)
		{
			// Searches with no status, default dates (replaced by fixed bounds in
			// CreateContactListParameter) and an error range from 0 to 10000.
			return SearchContact("/contact/trash/search", query, order, offset, max, false, null, new DateTime(), new DateTime(), 0, 10000);
		}
		public BlaynMailSearchContactListResponse SearchContactTrash(string query, string order, int offset, int max, bool reverse, string status, DateTime beginDate, DateTime endDate, int beginError, int endError)
		{
			return SearchContact("/contact/trash/search", query, order, offset, max, reverse, status, beginDate, endDate, beginError, endError);
		}

		/**
		 * search contact list
		 * return:
		 * 		BlaynMailSearchContactListResponse...result of search
		 * param:
		 * 		query...search word
		 * 		order...sort key
		 * 		reverse...if descending order, true
		 * 		offset...The offset in the search result (0-based index)	
		 * 		max...Maximum number of search results
		 */
		public BlaynMailSearchContactListResponse SearchContactList(string query, string order, int offset, int max, bool reverse)
		{
			return SearchContact("/contact/list/search", query, order, offset, max, false, null, new DateTime(), new DateTime(), 0, 10000);
		}

		public BlaynMailSearchContactListResponse SearchContactList(string query, string order, int offset, int max, bool reverse, string status, DateTime beginDate, DateTime endDate, int beginError, int endError)
		{
			return SearchContact("/contact/list/search", query, order, offset, max, reverse, status, beginDate, endDate, beginError, endError);
		}


		/**
		 * search contact
		 * return:
		 * 		BlaynMailSearchContactListResponse...result of search
		 * param:
		 * 		query...search word
		 * 		order...sort key
		 * 		reverse...if descending order, true
		 * 		offset...The offset in the search result (0-based index)	
		 * 		max...Maximum number of search results
		 */
		public BlaynMailSearchContactListResponse SearchContact(string uri, string query, string order, int offset, int max, bool reverse)
		{
			return SearchContact(uri, query, order, offset, max, false, null, new DateTime(), new DateTime(), 0, 10000);
		}

		public BlaynMailSearchContactListResponse SearchContact(string uri, string query, string order, int offset, int max, bool reverse, string status, DateTime beginDate, DateTime endDate, int beginError, int endError)
		{
			string param = CreateContactListParameter(query, order, offset, max, reverse, status, beginDate, endDate, beginError, endError);
			return Search(uri, param);
		}

		public BlaynMailSearchContactListResponse SearchMessage(string uri, string query, string order, int offset, int max, bool reverse)
		{
			return this.SearchMessage(uri, query);
		}

		/**
		 * search message
		 * return:
		 * 		BlaynMailSearchContactListResponse...result of search
		 * param:
		 * 		groupID...group ID
		 */
		public BlaynMailSearchContactListResponse SearchMessage(string uri, string groupID)
		{
			string param = (string.IsNullOrEmpty(groupID)) ? 
				string.Format("access_token={0}", AccessToken):
				string.Format("access_token={0}&groupID={1}", AccessToken, groupID);

			return Search(uri, param);
		}


		/// <summary>
		/// Performs a GET and returns the raw body decoded with the given encoding, or null if the
		/// request fails.
		/// </summary>
		public string SearchText(string uri, string param, string encoding)
		{
			string ret = null;
			try {
				ret = HttpGetText(m_server + uri, param, encoding);
			} catch(Exception) {
				return null;
			}
			return ret;
		}

		/// <summary>
		/// The XML parse happens inside the try, so a malformed reply also returns null, not only a
		/// network error.
		/// </summary>
		public BlaynMailSearchContactListResponse Search(string uri, string param)
		{
			BlaynMailBaseResponse resp = null;
			try {
				resp = this.HttpGet(m_server + uri, param);
			} catch(Exception) {
				return null;
			}
			return new BlaynMailSearchContactListResponse(resp);
		}

		/**
		 * search contact detail.
		 * search one base information of contact.
		 * return:
		 * 		BlaynMailCreateContactResponse...result of search.
		 * param:
		 * 		email...email address for search.
		 */
		public BlaynMailCreateContactResponse SearchContactDetail(string email)
		{
			if(string.IsNullOrEmpty(email)){
				return null;
			}
			BlaynMailBaseResponse resp = null;
			string param = string.Format("access_token={0}&email={1}", AccessToken, HttpUtility.UrlEncode(email));
			try {
				resp = this.HttpGet(m_server + "/contact/detail/search", param);
			} catch(Exception) {
				return null;
			}
			return new BlaynMailCreateContactResponse(resp);
		}


		/**
		 * export contact list
		 * return:
		 * 		string...exported text
		 * param:
		 * 		query...search word
		 * 		order...sort key
		 * 		reverse...if descending order, true
		 * 		offset...The offset in the search result (0-based index)	
		 * 		max...Maximum number of search results
		 */
		public string ExportContactList(string query, string order, int offset, int max, bool reverse)
		{
			return ExportContact("/contact/list/export", query, order, offset, max, false, null, new DateTime(), new DateTime(), 0, 10000);
		}

		public string ExportContactList(string query, string order, int offset, int max, bool reverse, string status, DateTime beginDate, DateTime endDate, int beginError, int endError)
		{
			return ExportContact("/contact/list/export", query, order, offset, max, reverse, status, beginDate, endDate, beginError, endError);
		}


		/**
		 * export contact
		 * return:
		 * 		string...exported text
		 * param:
		 * 		query...search word
		 * 		order...sort key
		 * 		reverse...if descending order, true
		 * 		offset...The offset in the search result (0-based index)	
		 * 		max...Maximum number of search results
		 */
		public string ExportContact(string uri, string query, string order, int offset, int max, bool reverse)
		{
			return ExportContact(uri, query, order, offset, max, false, null, new DateTime(), new DateTime(), 0, 10000);
		}

		public string ExportContact(string uri, string query, string order, int offset, int max, bool reverse, string status, DateTime beginDate, DateTime endDate, int beginError, int endError)
		{
			string param = CreateContactListParameter(query, order, offset, max, reverse, status, beginDate, endDate, beginError, endError);
			return Export(uri, param);
		}

		/// <summary>
		/// Returns the raw GET body decoded as Shift_JIS, or null on any failure.
		/// </summary>
		public string Export(string uri, string param)
		{
			string ret = null;
			try {
				ret = HttpRequest(m_server + uri, param, "GET", "shift_jis");
			} catch(Exception) {
				return null;
			}
			return ret;
		}



		/// <summary>
		/// Builds the query string shared by searches and exports. For example, offset 0, max 50,
		/// reverse true, query "abc", no status, default dates and errors 0 to 10000 give
		/// "access_token=T&amp;offset=0&amp;beginError=0&amp;endError=10000&amp;sortOrder=DESC&amp;limit=50&amp;keywords=abc&amp;beginDate=19000101T00%3a00%3a00&amp;endDate=21000101T00%3a00%3a00".
		/// In the date format, "T" is a literal and ":" is the current culture's time separator.
		/// </summary>
		protected string CreateContactListParameter(string query, string order, int offset, int max, bool reverse, string status, DateTime beginDate, DateTime endDate, int beginError, int endError)
		{
			StringBuilder contact = new StringBuilder(
				string.Format("access_token={0}&offset={1}&beginError={2}&endError={3}&sortOrder={4}", 
					AccessToken, 
					offset.ToString(), 
					beginError.ToString(),
					endError.ToString(),
					(reverse) ? "DESC" : "ASC")
			);

			// A max of zero or less leaves out limit entirely.
			if (max > 0) {
				contact.Append(new StringBuilder(string.Format("&limit={0}", max.ToString())));
			}
			if(string.IsNullOrEmpty(query) == false) {
				contact.Append(new StringBuilder(string.Format("&keywords={0}", HttpUtility.UrlEncode(query) )));
			}
			if(string.IsNullOrEmpty(status) == false) {
				contact.Append(new StringBuilder(string.Format("&status={0}", HttpUtility.UrlEncode(status) )));
			}
			// Zero ticks means a default DateTime was passed, and it is replaced by a fixed wide
			// bound so that both dates are always sent.
			if(beginDate.Ticks == 0){
				beginDate = new DateTime(1900, 1, 1);
			}
			if(endDate.Ticks == 0){
				endDate = new DateTime(2100, 1, 1);
			}
			contact.Append(new StringBuilder(string.Format("&beginDate={0}&endDate={1}", HttpUtility.UrlEncode(beginDate.ToString("yyyyMMddTHH:mm:ss")), HttpUtility.UrlEncode(endDate.ToString("yyyyMMddTHH:mm:ss")) )));


			return contact.ToString();
		}

		/// <summary>
		/// Uploads the file at path as the multipart upfile part, with access_token as a form
		/// field. The reply is decoded as Shift_JIS. File and network errors are not caught.
		/// </summary>
		public string DeleteContactImport(string path)
		{
			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add("access_token", AccessToken);
			return this.HttpRequest(m_server + "/contact/import/delete", param, path, "shift_jis");
		}

		/// <summary>
		/// Returns null without a request for a null or empty array. Each id becomes its own
		/// unencoded contactIDs pair, so ["3","7"] gives
		/// "access_token=T&amp;contactIDs=3&amp;contactIDs=7". The raw reply text is returned and
		/// exceptions are not caught.
		/// </summary>
		public string DeleteContactList(string[] ids)
		{
			if(ids == null || ids.Length == 0){
				return null;
			}

			// create parameters.
			StringBuilder paramStr = new StringBuilder();
			foreach(string id in ids)
			{
				if(paramStr.Length > 0) {
					paramStr.Append("&");
				}
				paramStr.Append("contactIDs");
				paramStr.Append("=");
				paramStr.Append(id);
			}
			string body = string.Format("access_token={0}&{1}", AccessToken, paramStr.ToString());
			
			return this.HttpRequest(m_server + "/contact/list/delete", body, "POST");
		}

		/// <summary>
		/// Builds the same repeated contactIDs form as DeleteContactList but posts it to the trash
		/// delete path.
		/// </summary>
		public string DeleteContactTrash(string[] ids)
		{
			if(ids == null || ids.Length == 0){
				return null;
			}

			// create parameters.
			StringBuilder paramStr = new StringBuilder();
			foreach(string id in ids)
			{
				if(paramStr.Length > 0) {
					paramStr.Append("&");
				}
				paramStr.Append("contactIDs");
				paramStr.Append("=");
				paramStr.Append(id);
			}
			string body = string.Format("access_token={0}&{1}", AccessToken, paramStr.ToString());
			
			return this.HttpRequest(m_server + "/contact/trash/delete", body, "POST");
		}

		/// <summary>
		/// Encodes csv as UTF-8 into a MemoryStream, which reports the Length the multipart sender
		/// needs. It sends the stream as a file named import.csv to the given path and lets
		/// exceptions reach the caller.
		/// </summary>
		public string Import(string uri, string csv)
		{
			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add("access_token", AccessToken);

			Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(csv));
			return HttpRequest(m_server + uri, param, "import.csv", stream, "utf-8");
		}
	}



}
