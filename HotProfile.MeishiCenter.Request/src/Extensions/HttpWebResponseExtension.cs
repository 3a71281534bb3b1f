using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class HttpWebResponseExtension
    {
        public static async Task<string> GetContentStringAsync(this HttpWebResponse httpWebResponse)
        {
            // An unknown length is reported as -1, so a body sent without a Content-Length is still
            // read; only an explicit zero length is treated as empty.
            if (httpWebResponse.ContentLength == 0)
                return string.Empty;

            using (var resStream = httpWebResponse.GetResponseStream())
            using (var sr = new StreamReader(resStream, Encoding.UTF8))
            {
                return await sr.ReadToEndAsync().ConfigureAwait(false);
            }
        }
    }
}
