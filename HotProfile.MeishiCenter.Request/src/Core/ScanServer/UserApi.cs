/*
 * Logs in to the scan server by posting the configured user code and the MD5 hash of the password
 * as the rest_data of the login method. On success it stores the returned session id and user id
 * in ScanServerConnectionConfig, where RequestApi.SetEntryAsync later reads the session id. A
 * number above zero throws ScanServerApiException before anything is stored.
 */
using HotProfile.MeishiCenter.Request.Exceptions;
using HotProfile.MeishiCenter.Request.Extensions;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Core.ScanServer
{
    internal class UserApi
    {
        public static async Task<UserLoginResponse> LoginAsync()
        {
            var config = MeishiRequest.Current.Config.ScanServerConnectionConfig;
            // rest_data is a one-element JSON array holding the password hash and the user name.
            var restData = string.Format(CultureInfo.InvariantCulture, "[{{\"password\":\"{0}\",\"user_name\":\"{1}\"}}]",
                                         config.Password.GetMd5Hash(),
                                         config.UserCode);

            var postParams = new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("method", "login"),
                new KeyValuePair<string, string>("input_type", "JSON"),
                new KeyValuePair<string, string>("response_type", "JSON"),
                new KeyValuePair<string, string>("rest_data", restData),
            };

            var response = (await RestClientFactory.GetRestClient().PostAsync(config.ApiUrl, postParams).ConfigureAwait(false))
                .FromJson<UserLoginResponse>();

            if (response.Number > 0)
            {
                throw new ScanServerApiException(response.Description);
            }

            MeishiRequest.Current.Config.ScanServerConnectionConfig.SessionId = response.Id;
            // Needs the reply to carry name_value_list.user_id, whose value becomes the stored
            // user id.
            MeishiRequest.Current.Config.ScanServerConnectionConfig.UserId = response.NameValueList.UserId.Value;

            return response;
        }
    }
}
