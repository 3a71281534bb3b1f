/*
 * Plain data for saved connections: a top-level object with two flags and a list of per-server
 * records, each holding server, code, user, password and a remember flag.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AboutWpfControl
{
    public class HotProfileSavedConnection
    {
        public bool MuiMode { set; get; }
        public bool LastLoginedByEnglishUser { set; get; }
        /// <summary>
        /// The constructor does not create this list, so it stays null until a caller assigns one.
        /// </summary>
        public List<HotProfileConnectionRecord> ConnectionRecords { set; get; }
        public HotProfileSavedConnection()
        {
            this.LastLoginedByEnglishUser = false;
        }
    }

    public class HotProfileConnectionRecord
    {
        public string Server { set; get; }
        public string Code { set; get; }
        public string User { set; get; }
        public string Password { set; get; }
        public bool RememberMe { set; get; }
    }
}
