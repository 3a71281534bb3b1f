/*
 * Uploads one request file to the HotProfile API's mcenter/set_request_file endpoint as a
 * multipart form and parses the JSON reply into MCenterApiSetRequestFilesResponse. The form
 * carries the configured company code, user code and token, a privilege flag and the file's MD5
 * hash. Every setting is read from MeishiRequest.Current.Config, so that config must be filled in
 * before the call.
 */
using HotProfile.MeishiCenter.Request.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Core.HotProfile
{
    internal class MCenterApi
    {
        public static async Task<MCenterApiSetRequestFilesResponse> SetRequestFiles(FileInfo file)
        {
            var config = MeishiRequest.Current.Config.HotProfileConnectionConfig;

            var baseUrl = config.ApiUrl;
            // The base URL's own path is kept with any trailing slash trimmed, so a base path of
            // /api/ gives /api/mcenter/set_request_file with no double slash.
            var url = new Uri(baseUrl, $"{baseUrl.LocalPath.TrimEnd('/')}/mcenter/set_request_file");

            var postParams = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("company_code", config.CompanyCode),
                new KeyValuePair<string, string>("code", config.UserCode),
                new KeyValuePair<string, string>("user_token", config.UserToken),
                new KeyValuePair<string, string>("privilege_flg", (MeishiRequest.Current.Config.ApplicationType == ApplicationType.SmartPhoneApp).ToString(CultureInfo.InvariantCulture).ToLowerInvariant()),
                new KeyValuePair<string, string>("request_file_md5_hash", file.GetMd5Hash()),
            };

            // No status check happens here; callers inspect IsError on the parsed reply.
            return (await RestClientFactory.GetRestClient().MultipartAsync(url, postParams, file, "request_file").ConfigureAwait(false))
                .FromJson<MCenterApiSetRequestFilesResponse>();
        }
    }
}
