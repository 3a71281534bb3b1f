/*
 * Wraps a CRM REST endpoint that is reached by form-encoded HTTP POSTs. SugarCrmSession keeps the
 * server URL and session id, builds each call's rest_data JSON by hand with the EncodeJsonString
 * overloads, and sends it through HttpPost, which returns the parsed reply as a
 * SugarCrmBaseResponse. Each typed response class is built from that base object, shares its
 * parsed dictionary and reads its own keys through Get. Login must run first, or the two-argument
 * constructor must be given an existing session id, because every other call puts Id into its
 * "session" field. Logout, which Dispose also runs, ends the session and clears Id so that a later
 * Login can proceed.
 */
#pragma warning disable 3021

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;

namespace AboutSugarCrm
{
  /// <summary>
  /// SugarCRMセッション
  /// </summary>
  public partial class SugarCrmSession : IDisposable
  {
    /// <summary>
    /// サーバURL
    /// </summary>
    private string m_server;
    /// <summary>
    /// ユーザ
    /// </summary>
    private string m_user;
    /// <summary>
    /// ユーザのパスワード
    /// </summary>
    private string m_password;

    /// <summary>
    /// セッションID
    /// </summary>
    public string Id { get; protected set; }
    /// <summary>
    /// Set only by Login, from the user_id entry of the login reply's name_value_list; null when
    /// that entry is missing.
    /// </summary>
    public string UserId { get; protected set; }
    /// <summary>
    /// Set only by Login, from the user_name entry of the login reply's name_value_list; null when
    /// that entry is missing.
    /// </summary>
    public string UserName { get; protected set; }

    /// <summary>
    /// URL that every request is posted to; it comes from the constructor or the latest Login that
    /// actually ran.
    /// </summary>
    public string Server
    {
      get
      {
        return m_server;
      }
    }

    /// <summary>
    /// セッションを新規作成
    /// </summary>
    /// <param name="server">サーバのURL</param>
    /// <param name="session">セッションID</param>
    public SugarCrmSession(string server, string session)
    {
      // Reuses a session id obtained elsewhere, so calls can be made without Login; m_user and
      // m_password stay null in this case.
      m_server = server;
      this.Id = session;
      // ServicePointManager is static, so this replaces the certificate callback for every HTTPS
      // request in the application domain, and each new session assigns it again.
      ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);
    }

    /// <summary>
    /// Leaves server and Id unset; Login must be called before any request, since HttpPost posts to
    /// m_server.
    /// </summary>
    public SugarCrmSession()
    {
      // Same process-wide certificate callback as the other constructor.
      ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);
    }

    public void Dispose()
    {
      // Logout returns early when no session id is held and swallows request failures, so
      // disposing an unused or disconnected session does not throw.
      this.Logout();
    }

    /// <summary>
    /// HTTPのPOSTを実行する
    /// </summary>
    /// <param name="URL"></param>
    /// <param name="PostData"></param>
    /// <returns></returns>
    private SugarCrmBaseResponse HttpPost(string URL, string PostData)
    {
      // Parsing happens in the SugarCrmBaseResponse string constructor; every public call wraps
      // this object again in its own typed response.
      return new SugarCrmBaseResponse(HttpPostCore(URL, PostData));
    }
    /// <summary>
    /// HttpPostCore
    /// </summary>
    /// <param name="URL"></param>
    /// <param name="PostData"></param>
    /// <returns></returns>
    private string HttpPostCore(string URL, string PostData)
    {
      // UTF-8 is used both for the request body and for decoding the reply.
      Encoding enc = Encoding.UTF8; //文字コード
      // ContentLength must be the byte count, not the string length; multibyte characters make the
      // two differ.
      byte[] pData = enc.GetBytes(PostData);

      //HttpWebRequest作成
      HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URL);
      // CreateProxy's result is applied only when it is not null; otherwise the request keeps the
      // default proxy setting.
      WebProxy proxy = AboutSugarCrm.SugarCrmSession.CreateProxy();
      if (proxy != null)
      {
        req.Proxy = proxy;
      }
      req.Method = "POST";
      req.ContentType = "application/x-www-form-urlencoded";
      req.ContentLength = pData.Length;

      try
      {
        // The request stream is closed before GetResponse is called, which completes the upload.
        using (Stream reqStream = req.GetRequestStream())
        {
          reqStream.Write(pData, 0, pData.Length);
        }

        string html = "";
        using (WebResponse res = req.GetResponse())
        using (Stream st = res.GetResponseStream())
        using (StreamReader sr = new StreamReader(st, enc))
        {
          html = sr.ReadToEnd();
        }

        return html;
      }
      catch (WebException ex)
      {
        // A WebException without a Response means no HTTP reply arrived at all (for example, DNS
        // or connection failure); this is reported as DisconnectedException with the original as
        // inner exception.
        if (null == ex.Response)
        {
          throw new About.Exceptions.DisconnectedException(About.Exceptions.DisconnectedException.DefaultMessage, ex);
        }
        else
        {
          // HTTP error replies such as 500 still carry a Response and are rethrown unchanged,
          // keeping their stack trace.
          throw;
        }
      }
    }

    /// <summary>
    /// ログインをする
    /// </summary>
    /// <param name="user">ユーザ</param>
    /// <param name="password">パスワード</param>
    public SugarCrmLoginResponse Login(string server, string user, string password)
    {
      // An existing session is kept as is: the method returns null without contacting the server
      // or changing the stored server and credentials.
      if (!string.IsNullOrEmpty(this.Id)) { return null; }//ログイン済みの場合は何もしない

      m_server = server;
      m_user = user;
      m_password = password;

      //データ作成
      string sPostData = string.Format(@"[{{""password"":{0},""user_name"":{1}}}]", EncodeJsonString(GetMD5Hash(password)), EncodeJsonString(user));
      string sPostString = @"method=login&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      SugarCrmLoginResponse response = new SugarCrmLoginResponse(HttpPost(m_server, sPostString));

      //セッションを取得
      this.Id = response.Id;
      this.UserId = response.UserId;
      this.UserName = response.UserName;

      return response;
    }

    /// <summary>
    /// ログアウトする
    /// </summary>
    public void Logout()
    {
      // With no session id there is nothing to end, so the call does nothing; this makes repeated
      // Logout or Dispose calls harmless.
      if (string.IsNullOrEmpty(this.Id)) { return; }//ログアウト済みの場合は何もしない

      string sPostData = string.Format(@"{{""session"":{0}}}", EncodeJsonString(this.Id));
      string sPostString = @"method=logout&input_type=JSON&response_type=JSON&rest_data=" + sPostData;
      try
      {
        // Any failure, including DisconnectedException, is ignored so that the local state below
        // is always cleared.
        HttpPost(m_server, sPostString);
      }
      catch (Exception)
      {
      }
      // Credentials and Id are cleared even when the server call failed; UserId and UserName are
      // left as they were.
      m_password = null;
      m_user = null;
      this.Id = null;
    }

    /// <summary>
    /// SSL証明書の検証結果にエラーがない場合のみ正常と判断する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="certificate"></param>
    /// <param name="chain"></param>
    /// <param name="sslPolicyErrors"></param>
    /// <returns></returns>
    private bool OnRemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
      // A certificate is accepted only when SslPolicyErrors is None; a name mismatch or an
      // untrusted chain makes the request fail.
      return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }

    /// <summary>
    /// 名刺イメージをDMSにアップロードする
    /// </summary>
    /// <param name="id">ドキュメントID</param>
    /// <param name="filename">ファイル名</param>
    /// <param name="file">名刺イメージ</param>
    /// <returns></returns>
    public SugarCrmSetNoteAttachmentResponse SetNoteAttachment(string id, string filename, byte[] file)
    {
      // Sends empty strings, not null, for the related module name and id.
      return SetNoteAttachment(id, filename, file, "", "");
    }

    /// <summary>
    /// 名刺イメージをDMSにアップロードする
    /// </summary>
    /// <param name="id">ドキュメントID</param>
    /// <param name="filename">ファイル名</param>
    /// <param name="file">名刺イメージ</param>
    /// <param name="relatedModule">namecard</param>
    /// <param name="relatedModuleId">?15?</param>
    /// <returns></returns>
    public SugarCrmSetNoteAttachmentResponse SetNoteAttachment(string id, string filename, byte[] file, string relatedModule, string relatedModuleId)
    {
      // The byte[] overload of EncodeJsonString turns the file into a quoted Base64 string, and
      // id, filename and the related fields are JSON-escaped; a null argument becomes the literal
      // null.
      string sPostData = string.Format(@"{{""session"":{0},""note_attachment"":{{""id"":{1},""filename"":{2},""file"":{3},""related_module_id"":{4},""related_module_name"":{5}}}}}"
        , EncodeJsonString(Id), EncodeJsonString(id), EncodeJsonString(filename), EncodeJsonString(file), EncodeJsonString(relatedModuleId), EncodeJsonString(relatedModule)
      );
      // Unlike most calls, rest_data is URL-encoded here. Base64 text is not passed through
      // EscapeJsonString, so '+' would otherwise be decoded as a space by the form parser, which
      // would corrupt the file.
      string sPostString = @"method=set_note_attachment&input_type=JSON&response_type=JSON&rest_data=" + WebUtility.UrlEncode(sPostData);

      return new SugarCrmSetNoteAttachmentResponse(HttpPost(m_server, sPostString));
    }

    /// <summary>
    /// 指定されたIDの名刺イメージを取得する
    /// </summary>
    /// <param name="id">ドキュメントID</param>
    /// <returns></returns>
    public SugarCrmGetNoteAttachmentResponse GetNoteAttachment(string id)
    {
      // The reply wraps its fields in a note_attachment object; SugarCrmGetNoteAttachmentResponse
      // overrides Get to look inside it.
      string sPostData = string.Format(@"{{""session"":{0},""id"":{1}}}"
        , EncodeJsonString(Id), EncodeJsonString(id)
      );
      string sPostString = @"method=get_note_attachment&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      // The file comes back as Base64 and is decoded by the response's File property.
      return new SugarCrmGetNoteAttachmentResponse(HttpPost(m_server, sPostString));
    }

    public SugarCrmGetDocumentRevisionResponse GetDocumentRevision(string id)
    {
      // Reply fields are read from the document_revision object by
      // SugarCrmGetDocumentRevisionResponse.
      string sPostData = string.Format(@"{{""session"":{0},""i"":{1}}}"
        , EncodeJsonString(Id), EncodeJsonString(id)
      );
      string sPostString = @"method=get_document_revision&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      return new SugarCrmGetDocumentRevisionResponse(HttpPost(m_server, sPostString));
    }

    public SugarCrmGetBusinesscardImageResponse GetBusinesscardImage(string id)
    {
      // Same request shape as GetNoteAttachment, but the reply is read through the
      // document_revision layout, which the business card response inherits.
      string sPostData = string.Format(@"{{""session"":{0},""id"":{1}}}"
        , EncodeJsonString(Id), EncodeJsonString(id)
      );
      string sPostString = @"method=get_businesscard_image&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      return new SugarCrmGetBusinesscardImageResponse(HttpPost(m_server, sPostString));
    }

    /// <summary>
    /// リレーションシップを作成する
    /// https://developer.sugarcrm.com/wiki/index.php/Set_Relationship
    /// </summary>
    /// <param name="module">モジュール名</param>
    /// <param name="moduleId">関連付けを作成するモジュールに対するモジュールオブジェクトのID</param>
    /// <param name="field">モジュールリンクフィールド名</param>
    /// <param name="relationIds">関連付けを作成するオブジェクトのオブジェクトIDベクタ名</param>
    /// <returns></returns>
    public SugarCrmSetRelationshipResponse SetRelationship(string module, string moduleId, string field, string[] relationIds)
    {
      // relationIds becomes a JSON array of quoted, escaped strings; a null array is sent as null.
      string sPostData = string.Format(@"{{""session"":{0},""module_name"":{1},""module_id"":{2},""link_field_name"":{3},""related_ids"":{4}}}"
        , EncodeJsonString(Id), EncodeJsonString( module ), EncodeJsonString( moduleId ), EncodeJsonString( field ), EncodeJsonString(relationIds)
      );
      string sPostString = @"method=set_relationship&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      return new SugarCrmSetRelationshipResponse(HttpPost(m_server, sPostString));
    }

    public SugarCrmGetEntriesCountResponse GetEntriesCount(string module)
    {
      // A null query is sent as JSON null, and false is sent as 0.
      return GetEntriesCount(module, null, false);
    }

    public SugarCrmGetEntriesCountResponse GetEntriesCount(string module, string query, bool deleted)
    {
      // The deleted flag is written through the bool overload, which yields the number 0 for false
      // and -1 for true, not a JSON boolean.
      string sPostData = string.Format(@"{{""session"":{0},""module_name"":{1},""query"":{2},""deleted"":{3}}}"
        , EncodeJsonString(Id), EncodeJsonString(module), EncodeJsonString(query), EncodeJsonString(deleted)
      );
      string sPostString = @"method=get_entries_count&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      return new SugarCrmGetEntriesCountResponse(HttpPost(m_server, sPostString));
    }

    public SugarCrmGetModuleFieldsResponse GetModuleFields(string module)
    {
      // A null field list is sent as JSON null.
      return GetModuleFields(module, null);
    }

    public SugarCrmGetModuleFieldsResponse GetModuleFields(string module, string[] fields)
    {
      string sPostData = string.Format(@"{{""session"":{0},""module_name"":{1},""fields"":{2}}}"
        , EncodeJsonString(Id), EncodeJsonString(module), EncodeJsonString(fields)
      );
      string sPostString = @"method=get_module_fields&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      return new SugarCrmGetModuleFieldsResponse(HttpPost(m_server, sPostString));
    }

    public SugarCrmEntry GetEntry(string module, string id, string[] selectFields, Dictionary<string, List<string>> linknameFields)
    {
      // selectFields becomes a string array and linknameFields becomes a list of
      // {"name":..,"value":[..]} objects; either is null when not supplied.
      string sPostData = string.Format(@"{{""session"":{0},""module_name"":{1},""id"":{2},""select_fields "":{3},""link_name_to_fields_array "":{4}}}"
        , EncodeJsonString(Id), EncodeJsonString(module), EncodeJsonString(id), EncodeJsonString(selectFields), EncodeJsonString(linknameFields)
      );
      string sPostString = @"method=get_entry&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      // Only the first element of entry_list is used. When the reply lacks entry_list or it is
      // empty, the entry is built from the response alone, so error details remain available.
      var response = HttpPost(m_server, sPostString);
      var entry_list_value = response.Get("entry_list");
      if (entry_list_value == null) { return new SugarCrmEntry(response); }
      // The parser represents JSON arrays as object[] and objects as Dictionary<string, object>,
      // which these casts rely on.
      var entry_list = entry_list_value as object[];
      if (entry_list.Count() < 1) { return new SugarCrmEntry(response); }
      return new SugarCrmEntry(response, entry_list[0] as Dictionary<string, object>);
    }

    public SugarCrmGetEntryListResponse GetEntries(string module, string[] ids, string[] selectFields, Dictionary<string, List<string>> linknameFields)
    {
      // ids is encoded like selectFields, as a JSON array of escaped, quoted strings.
      string sPostData = string.Format(@"{{""session"":{0},""module_name"":{1},""ids"":{2},""select_fields "":{3},""link_name_to_fields_array "":{4}}}"
        , EncodeJsonString(Id), EncodeJsonString(module), EncodeJsonString(ids), EncodeJsonString(selectFields), EncodeJsonString(linknameFields)
      );
      string sPostString = @"method=get_entries&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      return new SugarCrmGetEntryListResponse(HttpPost(m_server, sPostString));
    }

    public SugarCrmGetEntryListResponse GetEntryList(string module)
    {
      // Defaults are a null query and order and offset 0 and max 0, with no field selection and
      // deleted false.
      return GetEntryList(module, null, null, 0, 0);
    }

    public SugarCrmGetEntryListResponse GetEntryList( string module, string query, string order, int offset, int max)
    {
      return GetEntryList(module, query, order, offset, max, null, null, false);
    }

    public SugarCrmGetEntryListResponse GetEntryList(string module, string query, string order, int offset, int max, string[] selectFields, Dictionary<string, List<string>> linknameFields, bool deleted)
    {
      // offset and max are written as bare numbers by the int overload; deleted is written as 0 or
      // -1.
      string sPostData = string.Format(@"{{""session"":{0},""module_name"":{1},""query"":{2},""order_by"":{3},""offset"":{4},""selected_fields"":{5},""link_name_to_fields_array"":{6},""max_result"":{7},""deleted"":{8}}}"
        , EncodeJsonString(Id), EncodeJsonString(module), EncodeJsonString(query), EncodeJsonString(order), EncodeJsonString(offset), EncodeJsonString(selectFields), EncodeJsonString(linknameFields), EncodeJsonString(max), EncodeJsonString(deleted)
      );
      string sPostString = @"method=get_entry_list&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      return new SugarCrmGetEntryListResponse(HttpPost(m_server, sPostString));
    }

    public SugarCrmSetEntryResponse SetEntry(string module, Dictionary<string, object> entry)
    {
      return SetEntry(module, entry, null);
    }

    /// <summary>
    /// Builds name_value_list as one flat JSON object. When id is non-empty it goes first, followed
    /// by each entry key with the value's ToString, so that a value of 5 becomes "5" and null
    /// becomes null.
    /// </summary>
    public SugarCrmSetEntryResponse SetEntry(string module, Dictionary<string, object> entry, string id)
    {
      //EntryをJson形式へ変換
      StringBuilder sbEntry = new StringBuilder("");
      foreach (KeyValuePair<string, object> kvp in entry)
      {
        // An empty builder marks the first pair. The opening brace and the optional id are written
        // only then, and later pairs get a leading comma.
        if (0 == sbEntry.Length)
        {
          sbEntry.Append("{");
          if (!string.IsNullOrEmpty(id))
          {
            sbEntry.Append("\"id\":");
            sbEntry.Append(EncodeJsonString(id));
            sbEntry.Append(",");
          }
        }
        else
        {
          sbEntry.Append(",");
        }
        sbEntry.Append("\"");
        // Keys are inserted without escaping, so they must be plain field names.
        sbEntry.Append(kvp.Key);
        sbEntry.Append("\":");
        sbEntry.Append(EncodeJsonString((null == kvp.Value) ? (null) : (kvp.Value.ToString())));
      }
      sbEntry.Append("}");

      //JSONパラメータ設定
      string jsonparam = string.Format(@"{{""session"":""{0}"",""module_name"":""{1}"",""name_value_list"":{2}}}", Id, module, sbEntry.ToString());

      //POSTデータ作成
      string postdata = "";
      // Each of the four parameters is URL-encoded on its own. Hashtable order is not defined,
      // which does not matter for form fields, and the trailing '&' leaves an empty last pair.
      System.Collections.Hashtable postparams = new System.Collections.Hashtable();
      postparams["method"] = "set_entry";
      postparams["input_type"] = "JSON";
      postparams["response_type"] = "JSON";
      postparams["rest_data"] = jsonparam;
      foreach (string param in postparams.Keys)
      {
        // UrlEncode turns spaces into '+' and escapes '&', '=' and non-ASCII bytes, so the JSON
        // survives form decoding; for example, "a b&c" becomes "a+b%26c".
        postdata += string.Format("{0}={1}&", param, WebUtility.UrlEncode(postparams[param].ToString()));
      }

      return new SugarCrmSetEntryResponse(HttpPost(m_server, postdata));
    }

    /// <summary>
    /// Sends several records in one call; each record becomes an array of {"name":..,"value":..}
    /// pairs in name_value_lists.
    /// </summary>
    public SugarCrmSetEntriesResponse SetEntries(string module, List<SugarCrmSetEntry> entries)
    {
      StringBuilder sbEntry = new StringBuilder("");
      sbEntry.Append("[");
      for (int i = 0; i < entries.Count; i++)
      {
        if (0 != i)
        {
          sbEntry.Append(",");
        }

        sbEntry.Append("[");

        // A non-empty ID is written as the first pair, which makes the server update that record
        // instead of creating one.
        if ( !string.IsNullOrEmpty( entries[i].ID ) )
        {
          sbEntry.Append("{\"name\":\"id\",\"value\":");
          sbEntry.Append(EncodeJsonString(entries[i].ID));
          sbEntry.Append("}");
        }

        {
          // flg records whether a field pair has been written. A comma is needed before a field
          // when the ID pair or an earlier field precedes it; for example, ID "x" with field k=v
          // gives [{"name":"id","value":"x"},{"name":"k","value":"v"}].
          bool flg = false;
          foreach (KeyValuePair<string, object> kvp in entries[i].Fields)
          {
            if ( !string.IsNullOrEmpty( entries[i].ID ) || flg )
            {
              sbEntry.Append(",");
            }
            sbEntry.Append("{\"name\":");
            sbEntry.Append(EncodeJsonString(kvp.Key));
            sbEntry.Append(",\"value\":");
            sbEntry.Append(EncodeJsonString((null == kvp.Value) ? (null) : (kvp.Value.ToString())));
            sbEntry.Append("}");
            flg = true;
          }
        }
        sbEntry.Append("]");
      }
      sbEntry.Append("]");

      //JSONパラメータ設定
      string jsonparam = string.Format(@"{{""session"":""{0}"",""module_name"":""{1}"",""name_value_lists"":{2}}}", Id, module, sbEntry.ToString());

      //POSTデータ作成
      string postdata = "";
      System.Collections.Hashtable postparams = new System.Collections.Hashtable();
      postparams["method"] = "set_entries";
      postparams["input_type"] = "JSON";
      postparams["response_type"] = "JSON";
      postparams["rest_data"] = jsonparam;
      foreach (string param in postparams.Keys)
      {
        postdata += string.Format("{0}={1}&", param, WebUtility.UrlEncode(postparams[param].ToString()));
      }

      // The response constructor writes the returned ids back into the caller's SugarCrmSetEntry
      // objects by position, and it throws when the counts differ.
      var response = new SugarCrmSetEntriesResponse(HttpPost(m_server, postdata), entries);
      var ids = response.Ids;

      return response;
    }

    public SugarCrmBaseResponse GetRelationships(string module, string moduleId, string field, string query, string[] relatedFields)
    {
      // Defaults are no link fields, deleted false, a null order and offset 0 and limit 0.
      return GetRelationships(module, moduleId, field, query, relatedFields, null, false, null, 0, 0);
    }

    public SugarCrmBaseResponse GetRelationships(string module, string moduleId, string field, string query, string[] relatedFields, string[] linkFields, bool delete, string order, int offset, int limit)
    {
      // Parameter order matches the keys written here; delete goes through the bool overload and
      // becomes 0 or -1.
      string sPostData = string.Format(@"{{""session"":{0},""module_name"":{1},""module_id"":{2},""link_field_name"":{3},""related_module_query"":{4},""related_fields"":{5},""related_module_link_name_to_fields_array"":{6},""deleted"":{7},""order_by"":{8},""offset"":{9},""limit"":{10}}}"
        , EncodeJsonString(Id), EncodeJsonString(module), EncodeJsonString(moduleId), EncodeJsonString(field), EncodeJsonString(query), EncodeJsonString(relatedFields), EncodeJsonString(linkFields), EncodeJsonString(delete), EncodeJsonString(order), EncodeJsonString(offset), EncodeJsonString(limit)
      );
      string sPostString = @"method=get_relationships&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      // The reply is wrapped in SugarCrmSetRelationshipResponse, which adds nothing to the base
      // class, so callers read it through Get.
      return new SugarCrmSetRelationshipResponse(HttpPost(m_server, sPostString));
    }

    /// <summary>
    /// 複数のリレーションシップを作成する
    /// https://developer.sugarcrm.com/wiki/index.php/Set_Relationships
    /// </summary>
    /// <param name="moduleNames">関連付けを作成するモジュール名の配列</param>
    /// <param name="moduleIds">関連付けを作成するモジュールに対するモジュールオブジェクトのIDの配列</param>
    /// <param name="fieldNames">モジュールリンクフィールド名の配列</param>
    /// <param name="relatedIds">関連付けを作成するオブジェクトのオブジェクトIDベクトル</param>
    /// <returns></returns>
    public SugarCrmBaseResponse SetRelationships(string[] moduleNames, string[] moduleIds, string[] fieldNames, string[] relatedIds)
    {
      // The four arrays are sent as parallel JSON arrays; position i in each describes one
      // relationship.
      string sPostData = string.Format(@"{{""session"":{0},""module_names"":{1},""module_ids"":{2},""link_field_names"":{3},""related_ids"":{4}}}"
        , EncodeJsonString(Id), EncodeJsonString(moduleNames), EncodeJsonString(moduleIds), EncodeJsonString(fieldNames), EncodeJsonString(relatedIds)
      );
      string sPostString = @"method=set_relationships&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      return new SugarCrmSetRelationshipResponse(HttpPost(m_server, sPostString));
    }

    #region "Json"
    /// <summary>
    /// Binary data is sent as a quoted Base64 string without escaping, since Base64 text contains
    /// no quotes or backslashes; null becomes the JSON literal null.
    /// </summary>
    public static string EncodeJsonString(byte[] b)
    {
      if (null == b)
      {
        return "null";
      }
      StringBuilder sbJson = new StringBuilder();
      sbJson.Append("\"");
      sbJson.Append(Convert.ToBase64String(b));
      sbJson.Append("\"");
      return sbJson.ToString();
    }
    public static string EncodeJsonString(string s)
    {
      if (null == s)
      {
        return "null";
      }
      StringBuilder sbJson = new StringBuilder();
      sbJson.Append("\"");
      sbJson.Append(EscapeJsonString(s));
      sbJson.Append("\"");
      return sbJson.ToString();
    }
    public static string EncodeJsonString(int n)
    {
      return n.ToString();
    }
    /// <summary>
    /// Returns an int, not text: false gives 0 and true gives -1, and string.Format then writes
    /// that number into the JSON.
    /// </summary>
    public static int EncodeJsonString(bool b)
    {
      return (!b) ? (0) : (-1);
    }
    public static string EncodeJsonString(string[] array)
    {
      return EncodeJsonString(array, '\"');
    }
    /// <summary>
    /// c is the quote character placed around each element. The length check relies on the builder
    /// holding only "[" before the first element, so {"a","b"} becomes ["a","b"] with commas only
    /// between elements.
    /// </summary>
    public static string EncodeJsonString(string[] array, char c)
    {
      if (null == array)
      {
        return "null";
      }
      StringBuilder sbJson = new StringBuilder();
      sbJson.Append("[");
      foreach (string s in array)
      {
        if (1 < sbJson.Length)
        {
          sbJson.Append(",");
        }
        sbJson.Append(c);
        sbJson.Append(EscapeJsonString(s));
        sbJson.Append(c);
      }
      sbJson.Append("]");
      return sbJson.ToString();
    }
    /// <summary>
    /// Produces a name/value list, for example {"k":["x"]} becomes [{"name":"k","value":["x"]}].
    /// The comma test works because "[" alone has length 1.
    /// </summary>
    public static string EncodeJsonString(Dictionary<string, string[]> dic)
    {
      if (null == dic)
      {
        return "null";
      }
      StringBuilder sbJson = new StringBuilder();
      sbJson.Append("[");
      foreach (KeyValuePair<string, string[]> kvp in dic)
      {
        if (1 < sbJson.Length)
        {
          sbJson.Append(",");
        }
        sbJson.Append("{\"name\":");
        sbJson.Append(EncodeJsonString(kvp.Key));
        sbJson.Append(",\"value\":");
        sbJson.Append(EncodeJsonString(kvp.Value));
        sbJson.Append("}");
      }
      sbJson.Append("]");
      return sbJson.ToString();
    }

    /// <summary>
    /// Same output shape as the string[] dictionary overload; each List is copied to an array and
    /// encoded by the string[] overload.
    /// </summary>
    public static string EncodeJsonString(Dictionary<string, List<string>> dic)
    {
      if (null == dic)
      {
        return "null";
      }
      StringBuilder sbJson = new StringBuilder();
      sbJson.Append("[");
      foreach (KeyValuePair<string, List<string>> kvp in dic)
      {
        if (1 < sbJson.Length)
        {
          sbJson.Append(",");
        }
        sbJson.Append("{\"name\":");
        sbJson.Append(EncodeJsonString(kvp.Key));
        sbJson.Append(",\"value\":");
        sbJson.Append(EncodeJsonString(kvp.Value.ToArray()));
        sbJson.Append("}");
      }
      sbJson.Append("]");
      return sbJson.ToString();
    }

    public static string EscapeJsonString(string s)
    {
      return s
        .Replace("\\", "\\\\")
        .Replace("<", "\\u003C")
        .Replace(">", "\\u003E")
        .Replace("&", "\\u0026")
        .Replace("'", "\\u0027")
        .Replace("\"", "\\u0022")
        .Replace("/", "\\u002F")
        .Replace("\x0008", "\\u0008")
        .Replace("\x000C", "\\u000C")
        .Replace("\n", "\\u000A")
        .Replace("\r", "\\u000D")
        .Replace("\t", "\\u0009")
        ;
    }
    #endregion
    #region 'EncodeUnicode関数   
    /// <summary>   
    /// 日本語をUnicode文字にエンコードする   
    /// </summary>   
    /// <param name="str">文字列</param>   
    /// <returns>文字列のUnicode表記</returns>   
    public static string EncodeUnicode(string str)
    {
      // Walks the UTF-16 little-endian bytes two at a time, one code unit per step.
      if (null == str)
      {
        return null;
      }
      byte[] bts = Encoding.Unicode.GetBytes(str);
      StringBuilder rst = new StringBuilder();
      for (int i = 0; i < bts.Length; i += 2)
      {
        if (0 == bts[i + 1])
        {
          string a = Encoding.UTF8.GetString(bts, i, 1);
          rst.Append(a);
        }
        else
        {
          rst.Append("\\u");
          rst.Append(string.Format("{0:X2}{1:X2}",bts[i + 1],bts[i]));
        }
      }
      return rst.ToString();
    }
    #endregion
    #region 'DecodeUncode関数   
    /// <summary>   
    /// Unicodeからデコードする   
    /// </summary>   
    /// <param name="str">デコードする文字列</param>   
    /// <returns>デコードした文字列</returns>   
    public static string DecodeUncode(string str)
    {
      IList list1 = new ArrayList();
      Regex regex = new Regex(@"(\\u){1}[0-9a-fA-F]{4}"); //Unicode编码的正则表达式   
      IList plain = new ArrayList();
      int pos = 0;
      for (Match m = regex.Match(str); m.Success; m = m.NextMatch())
      {
        plain.Add(str.Substring(pos, m.Index - pos));
        list1.Add(m.Groups[0].Value.Replace(@"\u", ""));
        // pos moves past each match, so the final Substring appends whatever follows the last
        // escape.
        pos = m.Index + m.Length;
      }
      StringBuilder rst = new StringBuilder();
      int n = 0;
      foreach (string s in list1)
      {
        rst.Append((string)plain[n++]);
        char[] bts = s.ToCharArray();
        int j = Convert.ToByte(bts[0].ToString(),16) * 16 + Convert.ToByte(bts[1].ToString(),16);
        int k = Convert.ToByte(bts[2].ToString(),16) * 16 + Convert.ToByte(bts[3].ToString(),16);
        rst.Append(Encoding.Unicode.GetString(new byte[]{(byte)k, (byte)j}));
      }
      rst.Append(str.Substring(pos));

      return rst.ToString();
    }
    #endregion

    #region "Static"
    /// <summary>
    /// Returns the MD5 digest of the UTF-8 bytes as 32 lowercase hex characters, the form Login
    /// sends as the password.
    /// </summary>
    private static string GetMD5Hash(string SourceText)
    {
      using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
      {
        byte[] bytes = Encoding.UTF8.GetBytes(SourceText);
        byte[] hashBytes = md5.ComputeHash(bytes);

        StringBuilder result = new StringBuilder();

        foreach (byte hashByte in hashBytes)
        {
          result.Append(hashByte.ToString("x2"));
        }

        return result.ToString();
      }
    }

    /// <summary>
    /// Here Type is the generic parameter, not System.Type, so typeof(Type) is the caller's type
    /// argument.
    /// </summary>
    private static string JsonSerialize<Type>(Type Source)
    {
      string JsonText = "";

      DataContractJsonSerializer SerializeTarget = new DataContractJsonSerializer(typeof(Type));
      using (MemoryStream SerializeData = new MemoryStream())
      {
        SerializeTarget.WriteObject(SerializeData, Source);
        // The stream must be rewound after writing, or the reader would start at the end and
        // return an empty string.
        SerializeData.Position = 0;
        using (StreamReader Reader = new StreamReader(SerializeData))
        {
          JsonText = Reader.ReadToEnd();
          Reader.Close();
          Reader.Dispose();
        }
        SerializeData.Close();
        SerializeData.Dispose();
      }

      return JsonText;
    }

    /// <summary>
    /// The result is returned through the ref parameter; the JSON text is read as UTF-8.
    /// </summary>
    private static void JsonDeserialize<Type>(string JsonSource, ref Type Output)
    {
      DataContractJsonSerializer SerializeTarget = new DataContractJsonSerializer(typeof(Type));
      using (MemoryStream SerializeData = new MemoryStream(Encoding.UTF8.GetBytes(JsonSource)))
      {
        Output = (Type)SerializeTarget.ReadObject(SerializeData);
        SerializeData.Close();
        SerializeData.Dispose();
      }
    }
    #endregion
  }

  /// <summary>
  /// SugarCRM 共通のレスポンス
  /// </summary>
  public class SugarCrmBaseResponse
  {
    /// <summary>
    /// Parsed top-level reply object; null when the reply was not a JSON object.
    /// </summary>
    protected Dictionary<string, object> m_response;
    protected string m_error;
    /// <summary>
    /// Taken from the reply's "number" key; it stays 0 when the key is absent or not an integer.
    /// </summary>
    protected int m_errorNumber;

    public SugarCrmBaseResponse() { }

    /// <summary>
    /// Copies the references, so the typed response and the base object share one parsed
    /// dictionary.
    /// </summary>
    public SugarCrmBaseResponse( SugarCrmBaseResponse baseResponse ) 
    {
      m_response = baseResponse.m_response;
      m_error = baseResponse.m_error;
      m_errorNumber = baseResponse.m_errorNumber;
    }

    /// <summary>
    /// SugarCrmBaseResponseを作成する
    /// </summary>
    /// <param name="response"></param>
    public SugarCrmBaseResponse(string response)
    {
      var parser = new JSONParser();
      // The parser's result is kept only when it is a JSON object; an array, a scalar or
      // unparsable text leaves m_response null and the raw text in m_error.
      m_response = parser.Parse(response) as Dictionary<string, object>;
      if (null == m_response)
      {
        m_error = response;
      }

      //エラーの情報を保持
      var number = Get("number");
      if (null == number) { return; }

      // TryParse leaves m_errorNumber at 0 when "number" is not an integer string.
      int.TryParse(number.ToString(), out m_errorNumber);
    }

    /// <summary>
    /// 指定された名前を持つ要素を取得する
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public virtual object Get(string name)
    {
      // Returns null, rather than throwing, both when nothing was parsed and when the key is
      // missing; every typed property builds on this.
      if (null == m_response) { return null; }

      object o = null;

      m_response.TryGetValue(name, out o);

      return o;
    }

    /// <summary>
    /// エラー名
    /// </summary>
    public virtual string Error
    {
      get
      {
        // Reads the reply's "name" key, not m_error, so a non-JSON reply yields an empty string
        // here.
        object o = Get("name");
        if (null == o) { return ""; }

        return o.ToString();
      }
    }

    /// <summary>
    /// エラー番号
    /// </summary>
    public virtual int ErrorNumber
    {
      get
      {
        return m_errorNumber;
      }
    }

    /// <summary>
    /// エラー詳細
    /// </summary>
    public virtual string ErrorDescription
    {
      get
      {
        object o = Get("description");
        if (null == o) { return ""; }

        return o.ToString();
      }
    }
  }

  public class SugarCrmGetDocumentRevisionResponse : SugarCrmBaseResponse
  {
    /// <summary>
    /// Inner document_revision object, or null when the reply lacks it or it is not an object.
    /// </summary>
    protected Dictionary<string, object> m_dic;
    public SugarCrmGetDocumentRevisionResponse(SugarCrmBaseResponse response) : base(response)
    {
      m_dic = Get("document_revision") as Dictionary<string, object>;
    }
    public virtual string Id
    {
      get
      {
        if (null == m_dic) { return null; }
        // The indexer throws KeyNotFoundException when the key is absent; only a missing
        // document_revision object yields null.
        return m_dic["id"].ToString();
      }
    }
    public virtual string DocumentName
    {
      get
      {
        if (null == m_dic) { return null; }
        return m_dic["document_name"].ToString();
      }
    }
    public virtual string Revision
    {
      get
      {
        if (null == m_dic) { return null; }
        return m_dic["revision"].ToString();
      }
    }
    public virtual string FileName
    {
      get
      {
        if (null == m_dic) { return null; }
        return m_dic["filename"].ToString();
      }
    }
    public virtual byte[] File
    {
      get
      {
        if (null == m_dic) { return null; }
        // An empty Base64 string yields null rather than an empty array.
        var str = m_dic["file"].ToString();
        if (string.IsNullOrEmpty(str)) { return null; }
        return Convert.FromBase64String(str);        
      }
    }
  }
  /// <summary>
  /// Uses the same document_revision layout as its base class, so the business card reply exposes
  /// Id, FileName and File through those properties.
  /// </summary>
  public class SugarCrmGetBusinesscardImageResponse : SugarCrmGetDocumentRevisionResponse
  {
    public SugarCrmGetBusinesscardImageResponse(SugarCrmBaseResponse response) : base(response)
    {
    }
  }
  public class SugarCrmGetModuleFieldsResponse : SugarCrmBaseResponse
  {
    public SugarCrmGetModuleFieldsResponse(SugarCrmBaseResponse response) : base(response)
    {
    }

    public Dictionary<string, object> ModuleFields
    {
      get
      {
        // Returns the module_fields object as parsed, or null when it is absent or not an object.
        var list = Get("module_fields") as Dictionary<string, object>;
        if (null == list) { return null; }
        return list;
      }
    }

    public Dictionary<string, object> LinkFields
    {
      get
      {
        var list = Get("link_fields") as Dictionary<string, object>;
        if (null == list) { return null; }
        return list;
      }
    }  
  }

  public class SugarCrmSetRelationshipResponse : SugarCrmBaseResponse
  {
    public SugarCrmSetRelationshipResponse(SugarCrmBaseResponse response) : base(response)
    {
    }
  }

  /// <summary>
  /// 検索結果
  /// </summary>
  public class SugarCrmGetEntriesCountResponse : SugarCrmBaseResponse
  {
    public SugarCrmGetEntriesCountResponse(SugarCrmBaseResponse response) : base(response)
    {
    }

    /// <summary>
    /// 見つかった件数
    /// </summary>
    public int NumFound
    {
      get
      {
        // A missing count yields 0, so "not found" and "no reply data" look the same; a
        // non-numeric value makes int.Parse throw.
        object o = Get("result_count");
        if (null == o) { return 0; }
        return int.Parse(o.ToString());
      }
    }
  }

  /// <summary>
  /// 検索結果
  /// </summary>
  public class SugarCrmSetEntryResponse : SugarCrmBaseResponse
  {
    public SugarCrmSetEntryResponse(SugarCrmBaseResponse response)
      : base(response)
    {
    }

    /// <summary>
    /// ID
    /// </summary>
    public string Id
    {
      get
      {
        object o = Get("id");
        if (null == o) { return null; }
        return o.ToString();
      }
    }
  }

  /// <summary>
  /// 検索結果
  /// </summary>
  public class SugarCrmSetEntriesResponse : SugarCrmBaseResponse
  {
    private List<SugarCrmSetEntry> m_entries;

    public SugarCrmSetEntriesResponse(SugarCrmBaseResponse response, List<SugarCrmSetEntry> entries)
      : base(response)
    {
      m_entries = entries;
      SetId();
    }

    /// <summary>
    /// Maps the returned ids to the requested entries by position, so ids[i] becomes entries[i].ID,
    /// and a count mismatch throws.
    /// </summary>
    private void SetId()
    {
      if (null == m_entries) { return; }
      var ids = Ids;
      if (m_entries.Count != ids.Length)
      {
        throw new Exception("リクエストしたEntryの数とレスポンスのIDの数が異なります。");
      }
      for (int i = 0; i < m_entries.Count; i++)
      {
        m_entries[i].ID = ids[i];
      }
    }

    /// <summary>
    /// ID
    /// </summary>
    public string[] Ids
    {
      get
      {
        // Null elements are kept as null so that positions stay aligned with the request.
        var array = Get("ids") as object[];
        if (null == array) { return null; }
        List<string> list = new List<string>();
        foreach (var i in array)
        {
          if (null == i)
          {
            list.Add(null);
          }
          else
          {
            list.Add(i.ToString());
          }
        }
        return list.ToArray();
      }
    }
  }

  /// <summary>
  /// 検索結果
  /// </summary>
  public class SugarCrmSetNoteAttachmentResponse : SugarCrmBaseResponse
  {
    public SugarCrmSetNoteAttachmentResponse(SugarCrmBaseResponse response)
      : base(response)
    {
    }

    /// <summary>
    /// 添付ファイルのID
    /// </summary>
    public string Id
    {
      get
      {
        object o = Get("id");
        if (null == o) { return null; }
        return o.ToString();
      }
    }
  }

  /// <summary>
  /// 検索結果
  /// </summary>
  public class SugarCrmGetNoteAttachmentResponse : SugarCrmBaseResponse
  {
    public SugarCrmGetNoteAttachmentResponse(SugarCrmBaseResponse response)
      : base(response)
    {
    }

    /// <summary>
    /// Every lookup, including those behind Error and ErrorDescription, reads inside the nested
    /// note_attachment object; a missing wrapper or key yields null.
    /// </summary>
    public override object Get(string name)
    {
      if (null == m_response) { return null; }

      object o = null;
      if (!m_response.TryGetValue("note_attachment", out o)) { return null; }//Dictionraにないとき

      Dictionary<string, object> noteAttachment = o as Dictionary<string, object>;
      if (null == noteAttachment) { return null; }

      if (!noteAttachment.TryGetValue(name, out o)) { return null; }

      return o;
    }

    /// <summary>
    /// 名刺ID
    /// </summary>
    public string Id
    {
      get
      {
        object o = Get("id");
        if (null == o) { return null; }
        return o.ToString();
      }
    }

    /// <summary>
    /// ファイル名
    /// </summary>
    public string FileName
    {
      get
      {
        object o = Get("filename");
        if (null == o) { return null; }
        return o.ToString();
      }
    }

    /// <summary>
    /// 名刺データ
    /// </summary>
    public byte[] File
    {
      get
      {
        object o = Get("file");
        if (null == o) { return null; }

        // The server's Base64 text is decoded back to the original bytes; malformed text throws
        // FormatException.
        return System.Convert.FromBase64String(o.ToString());
      }
    }

    /// <summary>
    /// ファイルの紐づくID
    /// </summary>
    public string RelatedModuleId
    {
      get
      {
        object o = Get("related_module_id");
        if (null == o) { return null; }
        return o.ToString();
      }
    }

    /// <summary>
    /// ファイルの紐づくモジュール名
    /// </summary>
    public string RelatedModuleName
    {
      get
      {
        object o = Get("related_module_name");
        if (null == o) { return null; }
        return o.ToString();
      }
    }
  }

  /// <summary>
  /// Loginの戻りに使用
  /// </summary>
  public class SugarCrmLoginResponse : SugarCrmBaseResponse
  {
    public SugarCrmLoginResponse(SugarCrmBaseResponse response)
      : base(response)
    {
    }

    /// <summary>
    /// セッションID
    /// </summary>
    public string Id
    {
      get
      {
        // The session id that Login stores in the session's Id.
        object o = Get("id");
        if (null == o) { return null; }
        return o.ToString();
      }
    }

    /// <summary>
    /// ログインユーザのID
    /// </summary>
    public string UserId
    {
      get
      {
        // Any missing key or unexpected shape in name_value_list.user_id.value is caught and
        // reported as null.
        try
        {
          object o = Get("name_value_list");
          if (null == o) { return null; }
          Dictionary<string, object> name_value_list = o as Dictionary<string, object>;
          if (null == name_value_list) { return null; }
          Dictionary<string, object> user_name = name_value_list["user_id"] as Dictionary<string, object>;
          if (null == user_name) { return null; }
          return user_name["value"].ToString();
        }
        catch (Exception)
        {
          return null;
        }
      }
    }

    /// <summary>
    /// ログインユーザ名
    /// </summary>
    public string UserName
    {
      get
      {
        try
        {
          // Same lookup path as UserId but through user_name, with failures also reported as null.
          object o = Get("name_value_list");
          if (null == o) { return null; }
          Dictionary<string, object> name_value_list = o as Dictionary<string, object>;
          if (null == name_value_list) { return null; }
          Dictionary<string, object> user_name = name_value_list["user_name"] as Dictionary<string, object>;
          if (null == user_name) { return null; }
          return user_name["value"].ToString();
        }
        catch (Exception)
        {
          return null;
        }
      }
    }
  }
}
