/*
 * Posts an UploadParam as JSON to the configured endpoint and reads the JSON reply into an
 * UploadResponse. The constructor fixes the endpoint and creates an error folder under the given
 * root. Request uses that folder whenever the reply lists errors: the reply is saved there as a
 * timestamped text file and logged. The response is still returned, so callers must check errors
 * themselves.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using AboutUtil;
using Newtonsoft.Json;

namespace AboutApplication.Ixmelix
{
    /// <summary>
    /// ユニメディアサービスAPIとHTTP通信を行うクラス
    /// </summary>
    public class IxmelixServiceSession
    {
        #region プロパティ

        /// <summary>
        /// 公開鍵
        /// </summary>
        public string PublicKey { get; private set; }

        /// <summary>
        /// ユニメディアサービスAPIのエンドポイント
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// エラー情報出力先ディレクトリパス
        /// </summary>
        public string ErrorDir { get; private set; }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Creates &lt;errorDirRoot&gt;\error at construction, so each Request can write error
        /// files without checking the folder again.
        /// </summary>
        public IxmelixServiceSession(string publicKey, string url, string errorDirRoot)
        {
            PublicKey = publicKey;
            Url = url;
            ErrorDir = Path.Combine(errorDirRoot, "error");
            if (!Directory.Exists(ErrorDir))
            {
                Directory.CreateDirectory(ErrorDir);
            }
        }

        #endregion

        #region public メソッド

        /// <summary>
        /// アップロード情報をJSONでPOSTし、応答を返す。応答にエラーがあればエラー情報出力先に書き出す。
        /// </summary>
        public UploadResponse Request(UploadParam param)
        {
            // The body is written by Newtonsoft.Json and the reply is read by
            // DataContractJsonSerializer. In both cases the JSON keys follow the lowercase
            // property names of UploadParam and UploadResponse exactly as written.
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(param));
            var request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            request.ContentLength = body.Length;
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }

            UploadResponse response;
            // HttpWebRequest.GetResponse throws WebException for non-success HTTP status codes, so
            // such replies never reach the errors check below.
            using (var webResponse = request.GetResponse())
            using (var responseStream = webResponse.GetResponseStream())
            {
                response = (UploadResponse)new DataContractJsonSerializer(typeof(UploadResponse)).ReadObject(responseStream);
            }

            // A null or empty errors list counts as success and returns without writing or logging
            // anything.
            if (response.errors != null && response.errors.Count > 0)
            {
                var path = OutputErrorFile(response);
                LogWriter.Write(LogLevel.Error, string.Format("ユニメディアサービスAPIがエラーを返しました。 詳細：{0}", path), Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));
            }
            return response;
        }

        #endregion

        #region private メソッド

        private string OutputErrorFile(UploadResponse response)
        {
            string path = null;
            var serializer = new DataContractJsonSerializer(typeof(UploadResponse));
            using (var outputStream = new MemoryStream())
            {
                serializer.WriteObject(outputStream, response);
                var responseData = Encoding.UTF8.GetString(outputStream.ToArray());
                // The name is the local time down to milliseconds in yyyyMMdd_HHmmssfff form. Two
                // error replies within the same millisecond get the same name, and the later one
                // overwrites the earlier because append is false.
                path = Path.Combine(ErrorDir, string.Format("{0}.txt", DateTime.Now.ToString("yyyyMMdd_HHmmssfff")));
                using (var streamWriter = new StreamWriter(path, false, Encoding.GetEncoding("UTF-8")))
                {
                    streamWriter.Write(responseData);
                }
            }
            return path;
        }

        #endregion
    }
}
