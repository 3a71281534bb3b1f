// Stand-in for the program's own REST service (RestService.svc), whose URLs 009's UrlCreator builds and which 017's
// Workers/RestResponseClient calls: GET {base}/auth/{user}/auth_key.{json|xml}?password=<SHA-1 hex of the UTF-8
// password>, {base}/applications.{fmt} and
// {base}/indexes/{app}[/{source}].{fmt}?text=field:value|*:*&sort=&reverse=&start_index=&page=&fields=&session_id=.
// It answers from the users, applications and documents it is given, in the shapes of 009's data contracts (JSON as
// DataContractJsonSerializer reads it, XML as DataContractSerializer reads it: namespace "", members in name order).
// Base URL: host.BaseUrl + "RestService.svc/v1".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class RestServiceStandIn : StandIn
    {
        public override string Prefix => "/RestService.svc/";

        class App { public string Id, Title, Parent; }
        class Doc { public string Id, App, Source; public List<KeyValuePair<string, string>> Fields; }
        /// <summary>A list member; XML names each entry ItemName.</summary>
        class Items { public string ItemName; public IEnumerable<object> Values; }

        private readonly Dictionary<string, string> m_passwords = new Dictionary<string, string>();
        private readonly Dictionary<string, DateTime> m_sessions = new Dictionary<string, DateTime>();
        private readonly List<App> m_apps = new List<App>();
        private readonly List<Doc> m_docs = new List<Doc>();

        public void AddUser(string user, string password) { lock (this) m_passwords[user] = password; }

        public void AddApplication(string appId, string title, string parentId = null)
        {
            lock (this) m_apps.Add(new App { Id = appId, Title = title, Parent = parentId });
        }

        /// <summary>Adds a document to an application (and document source): names and values in turn.</summary>
        public void AddDocument(string appId, string source, params string[] namesAndValues)
        {
            lock (this)
                m_docs.Add(new Doc
                {
                    Id = (m_docs.Count + 1).ToString(), App = appId, Source = source,
                    Fields = Enumerable.Range(0, namesAndValues.Length / 2)
                        .Select(i => new KeyValuePair<string, string>(namesAndValues[2 * i], namesAndValues[2 * i + 1])).ToList()
                });
        }

        public override void Handle(HttpListenerContext context, string path)
        {
            string raw = context.Request.RawUrl;
            string query = raw.Contains("?") ? raw.Substring(raw.IndexOf('?') + 1) : "";
            var q = HttpUtility.ParseQueryString(query, Encoding.UTF8);
            bool xml = path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase);
            if (!xml && !path.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                Reply(context, "unknown format", "text/plain", 404);
                return;
            }
            // "v1/indexes/app/source.json" -> indexes, app, source
            var seg = path.Substring(0, path.LastIndexOf('.')).Split('/').Skip(1).Select(s => HttpUtility.UrlDecode(s, Encoding.UTF8)).ToArray();
            string root;
            object body;
            if (seg.Length == 3 && seg[0] == "auth")
            {
                string session = seg[2] == "auth_key" ? Authenticate(seg[1], q["password"]) : null;
                if (session == null)
                {
                    Reply(context, "authentication refused", "text/plain", 401);
                    return;
                }
                root = "auth";
                body = Obj("expires", m_sessions[session], "is_enabled", true, "session_id", session);
            }
            else if (!IsValid(q["session_id"]))
            {
                Reply(context, "no valid session", "text/plain", 401);
                return;
            }
            else if (seg[0] == "applications" && seg.Length == 1)
            {
                root = "applications";
                body = AppNode(new App());
            }
            else if (seg[0] == "indexes" && (seg.Length == 2 || seg.Length == 3) && m_apps.Any(a => a.Id == seg[1]))
            {
                root = "result";
                body = Search(context, seg[1], seg.Length == 3 ? seg[2] : null, q, query);
            }
            else
            {
                root = null;
                body = null;
            }
            if (body == null)
                Reply(context, "not found", "text/plain", 404);
            else if (xml)
            {
                XNamespace i = "http://www.w3.org/2001/XMLSchema-instance";
                var element = ToXml(root, body, i);
                element.Add(new XAttribute(XNamespace.Xmlns + "i", i.NamespaceName));
                Reply(context, element.ToString(SaveOptions.DisableFormatting), "application/xml");
            }
            else
            {
                var text = new StringWriter();
                using (var writer = new JsonTextWriter(text) { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat })
                    ToJson(body).WriteTo(writer);
                Reply(context, text.ToString());
            }
        }

        private string Authenticate(string user, string passwordHash)
        {
            string password;
            if (!m_passwords.TryGetValue(user, out password) || !string.Equals(Sha1(password), passwordHash, StringComparison.OrdinalIgnoreCase))
                return null;
            string session = Guid.NewGuid().ToString("N");
            var expires = DateTime.UtcNow.AddHours(1);
            m_sessions[session] = new DateTime(expires.Ticks - expires.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            return session;
        }

        private bool IsValid(string session) => session != null && m_sessions.ContainsKey(session) && m_sessions[session] > DateTime.UtcNow;

        private static string Sha1(string text)
        {
            using (var sha1 = SHA1.Create())
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        private object AppNode(App app)
        {
            return Obj("app_id", app.Id, "app_title", app.Title, "document_count", (long)m_docs.Count(d => d.App == app.Id),
                "applications", new Items { ItemName = "applications", Values = m_apps.Where(a => a.Parent == app.Id).Select(AppNode).ToList() });
        }

        private object Search(HttpListenerContext context, string app, string source, System.Collections.Specialized.NameValueCollection q, string query)
        {
            string text = q["text"] ?? "", sort = q["sort"];
            bool reverse = string.Equals(q["reverse"], "true", StringComparison.OrdinalIgnoreCase);
            int start = int.Parse(q["start_index"] ?? "0"), page = int.Parse(q["page"] ?? "0");
            var fields = (q["fields"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // "field:value" matches documents whose field has that value, "*:*" (or nothing) all, a bare value any field.
            int colon = text.IndexOf(':');
            string field = colon < 0 ? null : text.Substring(0, colon), value = colon < 0 ? text : text.Substring(colon + 1);
            var found = m_docs.Where(d => d.App == app && (source == null || d.Source == source)
                && (text == "" || text == "*:*" || d.Fields.Any(f => (field == null || f.Key == field) && f.Value == value))).ToList();
            if (!string.IsNullOrEmpty(sort))
                found = found.OrderBy(d => d.Fields.FirstOrDefault(f => f.Key == sort).Value ?? "", StringComparer.Ordinal).ToList();
            if (reverse)
                found.Reverse();
            // page is the number of documents a reply holds, 0 for all from start_index on.
            var taken = found.Skip(start).Take(page == 0 ? int.MaxValue : page).ToList();
            bool next = start + taken.Count < found.Count;
            string url = context.Request.Url.GetLeftPart(UriPartial.Authority) + context.Request.RawUrl;
            return Obj("searched_total_count", found.Count, "next_result", next, "next_start_index", next ? start + taken.Count : 0, "next_page", page,
                "next_url", next ? Regex.Replace(url, @"(?<=[?&]start_index=)\d+", (start + taken.Count).ToString()) : null,
                "indexes", new Items { ItemName = "item", Values = taken.Select(d => Obj("id", d.Id, "alert_icon", null, "fields", new Items
                {
                    ItemName = "item",
                    Values = (fields.Length == 0 ? d.Fields : fields.SelectMany(n => d.Fields.Where(f => f.Key == n)))
                        .Select(f => Obj("name", f.Key, "value", f.Value)).ToList()
                })).ToList() },
                "search_metadata", Obj("app_id", app, "document_source", source, "text", text, "sort", sort, "reverse", reverse, "query_string", query,
                    "start_index", start, "page", page, "url", url, "fields", new Items { ItemName = "name", Values = fields }));
        }

        /// <summary>A data contract object: its members in name order, as the serializers write and expect them.</summary>
        private static SortedDictionary<string, object> Obj(params object[] namesAndValues)
        {
            var obj = new SortedDictionary<string, object>(StringComparer.Ordinal);
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
                obj[(string)namesAndValues[i]] = namesAndValues[i + 1];
            return obj;
        }

        private static JToken ToJson(object value)
        {
            if (value is SortedDictionary<string, object> obj)
                return new JObject(obj.Select(m => new JProperty(m.Key, ToJson(m.Value))));
            if (value is Items items)
                return new JArray(items.Values.Select(ToJson));
            return new JValue(value);
        }

        private static XElement ToXml(string name, object value, XNamespace i)
        {
            if (value is SortedDictionary<string, object> obj)
                return new XElement(name, obj.Select(m => ToXml(m.Key, m.Value, i)));
            if (value is Items items)
                return new XElement(name, items.Values.Select(v => ToXml(items.ItemName, v, i)));
            return value == null ? new XElement(name, new XAttribute(i + "nil", true)) : new XElement(name, value);
        }
    }
}
