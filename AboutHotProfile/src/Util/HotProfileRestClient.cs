/*
 * Sends form or multipart POSTs to the remote API and deserializes the JSON reply into the
 * requested type. Post and PostFile build the body and call Send with an address from CreateUri.
 * Send maps a request that got no reply at all to DisconnectedException. When the server replies
 * with an error status, Send still returns the parsed error JSON, so callers check Error as they
 * would for a normal reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace AboutHotProfile.Util
{
    /// <summary>
    /// HOT Profile Web API への送信パラメータ
    /// </summary>
    public class UriParameter
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// HOT Profile Web API の呼び出し (フォーム POST、JSON の応答)。サーバーに届かなければ DisconnectedException
    /// </summary>
    public static class HotProfileRestClient
    {
        /// <summary>
        /// server の API に path をフォームで POST し、応答の JSON を T にして返す。
        /// server に "/api/" が無ければ "api/v1/" を補う。
        /// </summary>
        public static T Post<T>(string server, string path, IEnumerable<UriParameter> parameters)
        {
            // Names and values are percent-encoded and a null value is sent as empty, e.g. name "a
            // b" with value null gives "a%20b=".
            string body = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            return Send<T>(CreateUri(server, path), "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body));
        }

        /// <summary>
        /// パラメータとファイル (fileField) を multipart/form-data で POST する
        /// </summary>
        public static T PostFile<T>(string server, string path, IEnumerable<UriParameter> parameters, string fileField, string filePath)
        {
            // A fresh random boundary per request makes a clash with the content unlikely;
            // parameter values are written as given, without escaping.
            string boundary = "----HotProfile" + Guid.NewGuid().ToString("N");
            using (MemoryStream body = new MemoryStream())
            {
                foreach (UriParameter p in parameters)
                {
                    Write(body, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, p.Name, p.Value));
                }
                Write(body, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n", boundary, fileField, Path.GetFileName(filePath)));
                // The whole file is read into memory first, so a missing file throws before any
                // request is made.
                byte[] file = File.ReadAllBytes(filePath);
                body.Write(file, 0, file.Length);
                Write(body, string.Format("\r\n--{0}--\r\n", boundary));
                return Send<T>(CreateUri(server, path), "multipart/form-data; boundary=" + boundary, body.ToArray());
            }
        }

        /// <summary>
        /// server と path から API のアドレスを作る (path の前後の "/" は問わない)
        /// </summary>
        public static Uri CreateUri(string server, string path)
        {
            // All trailing slashes are trimmed to exactly one. If the server's path lacks "/api/",
            // a case-sensitive check, "api/v1/" is added, so path "/tokens/" becomes
            // server/api/v1/tokens. server must be an absolute URI, or new Uri throws.
            string baseUrl = server.TrimEnd('/') + "/";
            if (!new Uri(baseUrl).AbsolutePath.Contains("/api/"))
            {
                baseUrl += "api/v1/";
            }
            return new Uri(baseUrl + path.Trim('/'));
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static T Send<T>(Uri uri, string contentType, byte[] body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = contentType;
            request.ContentLength = body.Length;

            string json;
            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    json = reader.ReadToEnd();
                }
            }
            catch (WebException ex) when (ex.Response == null)
            {
                // 応答が無い (名前解決・接続・タイムアウトの失敗)
                throw new About.Exceptions.DisconnectedException(About.Exceptions.DisconnectedException.DefaultMessage, ex);
            }
            catch (WebException ex)
            {
                // エラーの状態でも API はエラー内容を JSON で返す。JSON でなければそのまま投げる
                using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                {
                    json = reader.ReadToEnd();
                }
                // If the error body is not JSON, or parses to null, throw; rethrows the original
                // WebException with its stack. Otherwise the parsed error reply is returned
                // instead of throwing.
                T error = default(T);
                try
                {
                    error = JsonConvert.DeserializeObject<T>(json);
                }
                catch (JsonException)
                {
                }
                if (error == null)
                {
                    throw;
                }
                return error;
            }
            // On success the reply is parsed as is; callers check Error on the returned object.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
