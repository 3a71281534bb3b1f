/*
 * Creates a velmetix_request record on the scan server through its set_entry method. The rest_data
 * JSON combines the session id that UserApi.LoginAsync stores with the JSON of a copy of the
 * request data, so login must run first. A reply with a number above zero is raised as
 * ScanServerApiException carrying its description; otherwise the parsed reply is returned.
 */
using HotProfile.MeishiCenter.Request.Data;
using HotProfile.MeishiCenter.Request.Exceptions;
using HotProfile.MeishiCenter.Request.Extensions;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Core.ScanServer
{
    internal class RequestApi
    {
        public static async Task<RequestSetEntryResponse> SetEntryAsync(ScanServerRequestData postData)
        {
            var config = MeishiRequest.Current.Config.ScanServerConnectionConfig;
            // Doubled braces are literal braces in string.Format; {0} lands inside quotes, while
            // {1} is the data's JSON inserted without quotes.
            var restData = string.Format(CultureInfo.InvariantCulture, "{{\"session\":\"{0}\", \"module_name\":\"velmetix_request\", \"name_value_list\":{1}}}", MeishiRequest.Current.Config.ScanServerConnectionConfig.SessionId, postData.Copy().ToJson());

            var postParams = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair < string, string > ("method", "set_entry"),
                new KeyValuePair < string, string > ("input_type", "JSON"),
                new KeyValuePair < string, string > ("response_type", "JSON"),
                new KeyValuePair < string, string > ("rest_data", restData),
            };

            var response = (await RestClientFactory.GetRestClient().PostAsync(config.ApiUrl, postParams).ConfigureAwait(false))
                .FromJson<RequestSetEntryResponse>();

            // Zero or a negative number counts as success.
            if (response.Number > 0)
            {
                throw new ScanServerApiException(response.Description);
            }

            return response;
        }
    }
}
