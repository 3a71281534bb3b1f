/*
 * HTTP transport the API classes obtain from RestClientFactory; each call yields text that the
 * callers parse as JSON.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request
{
    public interface IRestClient
    {
        Task<string> GetAsync(System.Uri url);

        Task<string> PostAsync(System.Uri url, IEnumerable<KeyValuePair<string, string>> postData);

        /// <summary>
        /// Sends postData as form fields with the file under the field name fileParam.
        /// </summary>
        Task<string> MultipartAsync(System.Uri url, IEnumerable<KeyValuePair<string, string>> postData, FileInfo file, string fileParam);
    }
}
