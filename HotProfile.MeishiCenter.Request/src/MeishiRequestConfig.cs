/*
 * Host settings read through MeishiRequest.Current.Config; ApplicationType picks the request
 * device name and ServiceName is sent as OEM info.
 */
using HotProfile.MeishiCenter.Request.Core;

namespace HotProfile.MeishiCenter.Request
{
    public class MeishiRequestConfig
    {
        public ApplicationType ApplicationType { get; set; }
        public string ServiceName { get; set; }
        public System.Net.IWebProxy WebProxyConfig { get; set; }
        public HotProfileConnectionConfig HotProfileConnectionConfig { get; set; }
        public ScanServerConnectionConfig ScanServerConnectionConfig { get; set; }
        public IRestClient RestClient { get; set; }
    }
}
