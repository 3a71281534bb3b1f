/*
 * Chooses the HTTP client for requests and supplies a default one. GetRestClient prefers the
 * client in MeishiRequest.Current.Config. WebRequestRestClient builds each HttpWebRequest through
 * CreateRequest, which applies the configured proxy, and sends it through SendAsync, which writes
 * an optional body and returns the whole response as text. Its three methods differ only in the
 * body: none for GET, a form-encoded string for POST, and fields followed by one file for
 * multipart.
 */
using HotProfile.MeishiCenter.Request.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request
{
    internal static class RestClientFactory
    {
        /// <summary>
        /// The caller's client (Config.RestClient), else the HTTP client below.
        /// </summary>
        public static IRestClient GetRestClient()
        {
            // Reads MeishiRequest.Current.Config, so the config must be set first; with no client
            // configured, every call builds a new WebRequestRestClient.
            return MeishiRequest.Current.Config.RestClient ?? new WebRequestRestClient();
        }
    }

    /// <summary>
    /// The default IRestClient: HttpWebRequest through Config.WebProxyConfig when set. An HTTP error
    /// status comes out as a WebException holding the HttpWebResponse, as ExceptionExtension reads it.
    /// </summary>
    internal class WebRequestRestClient : IRestClient
    {
        public Task<string> GetAsync(Uri url)
        {
            return SendAsync(CreateRequest(url, "GET"), null);
        }

        public Task<string> PostAsync(Uri url, IEnumerable<KeyValuePair<string, string>> postData)
        {
            var request = CreateRequest(url, "POST");
            request.ContentType = "application/x-www-form-urlencoded";
            // Keys and values are URL-encoded and joined with "&"; for example, the pair a and "x
            // y" becomes "a=x+y". The body is sent as UTF-8.
            var body = string.Join("&", postData.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value)));
            return SendAsync(request, Encoding.UTF8.GetBytes(body));
        }

        public Task<string> MultipartAsync(Uri url, IEnumerable<KeyValuePair<string, string>> postData, FileInfo file, string fileParam)
        {
            // A new GUID in "N" form (32 hex digits) after four dashes, so the boundary is
            // unlikely to occur in the content; each delimiter line adds two more leading dashes.
            var boundary = "----" + Guid.NewGuid().ToString("N");
            var request = CreateRequest(url, "POST");
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            var head = new StringBuilder();
            foreach (var pair in postData)
            {
                // Field values are written as they are, without encoding, one part per pair.
                head.Append($"--{boundary}\r\nContent-Disposition: form-data; name=\"{pair.Key}\"\r\n\r\n{pair.Value}\r\n");
            }
            // The file part's header, with its content type taken from the file through
            // GetContentType.
            head.Append($"--{boundary}\r\nContent-Disposition: form-data; name=\"{fileParam}\"; filename=\"{file.Name}\"\r\nContent-Type: {file.GetContentType()}\r\n\r\n");
            var body = new MemoryStream();
            var bytes = Encoding.UTF8.GetBytes(head.ToString());
            body.Write(bytes, 0, bytes.Length);
            // The whole file is read into memory and placed between the header and the closing
            // delimiter.
            bytes = File.ReadAllBytes(file.FullName);
            body.Write(bytes, 0, bytes.Length);
            // The closing delimiter ends with "--" and comes after the file bytes.
            bytes = Encoding.UTF8.GetBytes($"\r\n--{boundary}--\r\n");
            body.Write(bytes, 0, bytes.Length);
            return SendAsync(request, body.ToArray());
        }

        private static HttpWebRequest CreateRequest(Uri url, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            var proxy = MeishiRequest.Current.Config.WebProxyConfig;
            // The proxy is set only when configured; otherwise HttpWebRequest keeps its default.
            if (proxy != null) request.Proxy = proxy;
            return request;
        }

        private static async Task<string> SendAsync(HttpWebRequest request, byte[] body)
        {
            // GET passes null, so no ContentLength is set and no request stream is opened.
            if (body != null)
            {
                // ContentLength is set before the request stream is opened.
                request.ContentLength = body.Length;
                using (var stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
                }
            }
            // The response is read as UTF-8 whatever charset the server declares.
            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }
    }
}
