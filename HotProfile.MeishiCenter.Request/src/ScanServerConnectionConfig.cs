/*
 * Scan server credentials; the internal UserId is sent as each entry's assigned user id.
 */
using System;

namespace HotProfile.MeishiCenter.Request
{
    public class ScanServerConnectionConfig
    {
        public Uri ApiUrl { get; set; }
        public string UserCode { get; set; }
        public string Password { get; set; }
        internal string UserId { get; set; }
        internal string SessionId { get; set; }
    }
}
