using System.Collections.Generic;
using System.Net;

namespace AboutSugarCrm
{
  /// <summary>
  /// The calls of 002 and 011 that 004's copy of the client lacked: file uploads and downloads of the
  /// documents, scan data, business-card images and shared data, the proxy, and the entry of one id.
  /// The file calls send {"session", "document_revision":{"id","filename","file"(base64),"revision"}}
  /// and read the same shape back, as get_document_revision does.
  /// </summary>
  public partial class SugarCrmSession
  {
    /// <summary>
    /// Proxy for the requests: no proxy is configured anywhere, so null keeps the default one.
    /// </summary>
    public static WebProxy CreateProxy()
    {
      return null;
    }

    public SugarCrmBaseResponse SetDocumentRevision(string id, string filename, byte[] file, string revision)
    {
      return SetFile("set_document_revision", id, filename, file, revision);
    }

    /// <param name="method">REST method name, e.g. "set_scandata"</param>
    public SugarCrmBaseResponse SetScanData(string id, string filename, byte[] file, string revision, string method)
    {
      return SetFile(method, id, filename, file, revision);
    }

    public SugarCrmBaseResponse SetBusinesscardImage(string id, string filename, byte[] file, string revision)
    {
      return SetFile("set_businesscard_image", id, filename, file, revision);
    }

    public SugarCrmBaseResponse SetSharedData(string id, string filename, byte[] file, string revision)
    {
      return SetFile("set_shareddata", id, filename, file, revision);
    }

    public SugarCrmGetScanDataResponse GetScanData(string id)
    {
      return GetSharedData(id, "get_scandata");
    }

    /// <param name="method">REST method name, e.g. "get_shareddata"</param>
    public SugarCrmGetScanDataResponse GetSharedData(string id, string method)
    {
      string sPostData = string.Format(@"{{""session"":{0},""id"":{1}}}"
        , EncodeJsonString(Id), EncodeJsonString(id)
      );
      string sPostString = @"method=" + method + "&input_type=JSON&response_type=JSON&rest_data=" + sPostData;

      return new SugarCrmGetScanDataResponse(HttpPost(m_server, sPostString));
    }

    /// <summary>
    /// The entry of one id (get_entries with that id).
    /// </summary>
    public SugarCrmGetEntryListResponse GetEntryList(string module, string id, string[] selectFields, Dictionary<string, List<string>> linknameFields)
    {
      return GetEntries(module, new string[] { id }, selectFields, linknameFields);
    }

    private SugarCrmBaseResponse SetFile(string method, string id, string filename, byte[] file, string revision)
    {
      string sPostData = string.Format(@"{{""session"":{0},""document_revision"":{{""id"":{1},""filename"":{2},""file"":{3},""revision"":{4}}}}}"
        , EncodeJsonString(Id), EncodeJsonString(id), EncodeJsonString(filename), EncodeJsonString(file), EncodeJsonString(revision)
      );
      string sPostString = @"method=" + method + "&input_type=JSON&response_type=JSON&rest_data=" + WebUtility.UrlEncode(sPostData);

      return HttpPost(m_server, sPostString);
    }
  }

  /// <summary>
  /// A downloaded file (scan data or shared data): FileName, DocumentName, File.
  /// </summary>
  public class SugarCrmGetScanDataResponse : SugarCrmGetDocumentRevisionResponse
  {
    public SugarCrmGetScanDataResponse(SugarCrmBaseResponse response) : base(response)
    {
    }
  }
}
