/*
 * HotProfile connection settings; CompanyCode and CompanyName are sent in each scan server entry
 * as customer id and company name.
 */
using System;

namespace HotProfile.MeishiCenter.Request
{
    public class HotProfileConnectionConfig
    {
        public Uri ApiUrl { get; set; }
        public string CompanyCode { get; set; }
        public string CompanyName { get; set; }
        public string UserCode { get; set; }
        public string UserId { get; set; }
        public string UserToken { get; set; }
    }
}
