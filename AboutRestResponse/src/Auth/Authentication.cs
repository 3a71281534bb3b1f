/*
 * Maps an auth response: whether authentication is enabled, the issued session id and its expiry
 * time.
 */
using System;
using System.Runtime.Serialization;


namespace AboutRestResponse.Auth
{
    [DataContract(Namespace = "", Name = "auth")]
    public class Authentication
    {
        [DataMember]
        public bool is_enabled;

        [DataMember]
        public string session_id;

        [DataMember]
        public DateTime expires;
    }
}
