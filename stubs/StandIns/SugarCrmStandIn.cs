// Stand-in for a SugarCRM REST v2 server (service/v2/rest.php), which 011 AboutSugarCrm, 002, 004 and, as the scan
// server, 018 call. Form body method/input_type/response_type/rest_data (rest_data raw JSON or URL-encoded); arguments
// taken by position as SugarCRM does. Modules, entries, relationships and uploaded files are kept in memory; every
// answer comes from what it was sent (users are entries of the module Users: user_name, user_hash = md5 of the password).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    /// <summary>
    /// Answers each request by parsing the form body, or the query string when the body is empty,
    /// and taking the positional arguments of rest_data. It then dispatches on method to handlers
    /// that work on in-memory data. Every call but login first needs a session id that login
    /// issued. Entries, links and files live in the public dictionaries, which tests can seed and
    /// read. Where clauses and order_by strings are evaluated by Query rather than by a database.
    /// </summary>
    public class SugarCrmStandIn : StandIn
    {
        private readonly string m_prefix;
        private readonly Dictionary<string, string> m_sessions = new Dictionary<string, string>();

        public SugarCrmStandIn() : this("/sugarcrm/") { }

        /// <summary>A second SugarCRM-style server (for example the scan server) under its own prefix.</summary>
        public SugarCrmStandIn(string prefix)
        {
            m_prefix = prefix;
            // Users for a stand-in started by hand: SUGARCRM_USERS="name:password,name2:password2".
            foreach (var user in UsersFromEnvironment("SUGARCRM_USERS", 2))
                AddUser(user[0], user[1]);
        }

        public override string Prefix => m_prefix;

        /// <summary>Entries by module, in the order they were created; each holds "id", "deleted", dates and its fields.</summary>
        public Dictionary<string, List<Dictionary<string, string>>> Modules { get; } = new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Uploaded files by kind (document_revision, scandata, businesscard_image, shareddata, note_attachment), then id.</summary>
        public Dictionary<string, Dictionary<string, Dictionary<string, string>>> Files { get; } = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

        /// <summary>Related ids by "module|id|link".</summary>
        public Dictionary<string, List<string>> Links { get; } = new Dictionary<string, List<string>>();

        /// <summary>Adds a user who can log in; returns its id.</summary>
        public string AddUser(string userName, string password)
        {
            lock (this)
                return SetEntry("Users", new Dictionary<string, string> { ["user_name"] = userName, ["user_hash"] = Md5(password), ["status"] = "Active" });
        }

        /// <summary>The entries of a module (empty when it has none).</summary>
        public List<Dictionary<string, string>> Entries(string module)
        {
            lock (this)
                return Module(module).Select(e => new Dictionary<string, string>(e)).ToList();
        }

        /// <summary>Creates an entry, or updates the one with fields["id"]; returns its id. Tests seed entries with it.</summary>
        public string SetEntry(string module, IDictionary<string, string> fields)
        {
            lock (this)
            {
                fields.TryGetValue("id", out string id);
                var entry = string.IsNullOrEmpty(id) ? null : Module(module).FirstOrDefault(e => e["id"] == id);
                string now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                if (entry == null)
                {
                    entry = new Dictionary<string, string> { ["id"] = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id, ["deleted"] = "0", ["date_entered"] = now };
                    Module(module).Add(entry);
                }
                foreach (var field in fields.Where(f => f.Key != "id" && f.Key != "new_with_id"))
                    entry[field.Key] = field.Value;
                entry["date_modified"] = now;
                return entry["id"];
            }
        }

        /// <summary>
        /// input_type and response_type are read but never used: rest_data is always parsed as JSON
        /// and the answer is always JSON, where SugarCRM also takes and gives PHP-serialized data.
        /// </summary>
        public override void Handle(HttpListenerContext context, string path)
        {
            string body = Encoding.UTF8.GetString(ReadBytes(context.Request));
            if (body.Length == 0) body = context.Request.Url.Query.TrimStart('?');
            var form = ParseForm(body);
            form.TryGetValue("method", out string method);
            form.TryGetValue("rest_data", out string restData);
            JToken data = string.IsNullOrWhiteSpace(restData) ? null : JToken.Parse(restData);
            var args = data is JObject o ? o.Properties().Select(p => p.Value).ToList() : data is JArray a ? a.ToList() : new List<JToken>();
            Reply(context, JsonConvert.SerializeObject(Call(method ?? "", args)));
        }

        private object Call(string method, List<JToken> args)
        {
            // Any valid session reaches every module and entry, since no per-user access rules are
            // applied here, unlike SugarCRM.
            if (method == "login") return Login(Arg(args, 0) as JObject);
            if (!m_sessions.ContainsKey(Str(Arg(args, 0)) ?? "")) return Error(11, "Invalid Session ID", "The session ID is invalid");
            string module = Str(Arg(args, 1));
            switch (method)
            {
                case "logout":
                    m_sessions.Remove(Str(args[0]));
                    return null;
                case "get_entry_list":
                    var found = Filter(module, Str(Arg(args, 2)), Bool(Arg(args, 8)));
                    found = Order(found, Str(Arg(args, 3)));
                    int offset = Int(Arg(args, 4)), max = Int(Arg(args, 7));
                    var page = found.Skip(offset).Take(max > 0 ? max : 20).ToList();
                    var list = EntryList(module, page.Select(e => e["id"]), StrList(Arg(args, 5)), Arg(args, 6));
                    list["next_offset"] = offset + page.Count;
                    list["total_count"] = found.Count;
                    return list;
                case "get_entry":
                    return EntryList(module, new[] { Str(Arg(args, 2)) }, StrList(Arg(args, 3)), Arg(args, 4));
                case "get_entries":
                    return EntryList(module, StrList(Arg(args, 2)), StrList(Arg(args, 3)), Arg(args, 4));
                case "get_entries_count":
                    return new { result_count = Filter(module, Str(Arg(args, 2)), Bool(Arg(args, 3))).Count };
                case "set_entry":
                    return new { id = Save(module, NameValues(Arg(args, 2))) };
                case "set_entries":
                    return new { ids = (Arg(args, 2) as JArray ?? new JArray()).Select(l => Save(module, NameValues(l))).ToArray() };
                case "set_relationship":
                    return new { created = Relate(module, Str(Arg(args, 2)), Str(Arg(args, 3)), StrList(Arg(args, 4))), failed = 0, deleted = 0 };
                case "set_relationships":
                    var modules = StrList(Arg(args, 1));
                    var ids = StrList(Arg(args, 2));
                    var linkNames = StrList(Arg(args, 3));
                    var related = Arg(args, 4) as JArray ?? new JArray();
                    int created = 0;
                    for (int i = 0; i < modules.Count; i++)
                        created += Relate(modules[i], ids[i], linkNames[i], related.Count > i && related[i] is JArray r ? StrList(r) : new List<string> { Str(related.ElementAtOrDefault(i)) });
                    return new { created, failed = 0, deleted = 0 };
                case "get_relationships":
                    var links = Links.TryGetValue(module + "|" + Str(Arg(args, 2)) + "|" + Str(Arg(args, 3)), out var linked) ? linked : new List<string>();
                    var query = Query.Parse(Str(Arg(args, 4)));
                    var relatedEntries = links.Select(Find).Where(e => e.Item2 != null && query(e.Item2)).ToList();
                    return new JObject
                    {
                        ["entry_list"] = new JArray(relatedEntries.Select(e => EntryJson(e.Item1, e.Item2, StrList(Arg(args, 5))))),
                        ["relationship_list"] = new JArray(),
                    };
                // The fields are only the keys found on stored entries, each reported as a varchar
                // that is not required and is labelled by its own name. SugarCRM reports a
                // module's defined fields with their real types and labels, even when the module
                // has no entries.
                case "get_module_fields":
                    var names = Module(module).SelectMany(e => e.Keys).Distinct().Where(f => StrList(Arg(args, 2)).Count == 0 || StrList(Arg(args, 2)).Contains(f));
                    return new JObject
                    {
                        ["module_name"] = module,
                        ["module_fields"] = new JObject(names.Select(f => new JProperty(f, new JObject { ["name"] = f, ["type"] = "varchar", ["label"] = f, ["required"] = 0, ["options"] = new JArray() }))),
                        ["link_fields"] = new JObject(Links.Keys.Where(k => k.StartsWith(module + "|", StringComparison.OrdinalIgnoreCase)).Select(k => k.Split('|')[2]).Distinct().Select(l => new JProperty(l, new JObject { ["name"] = l, ["type"] = "link" }))),
                    };
            }
            // Any other set_ or get_ method is taken as a file kind and stored or read, so an
            // unknown method name is accepted here, where SugarCRM answers it with an error.
            if (method.StartsWith("set_")) return SetFile(method.Substring(4), args);
            if (method.StartsWith("get_")) return GetFile(method.Substring(4), args);
            return Error(1000, "Invalid Method", "No method " + method);
        }

        /// <summary>set_entry(ies) as SugarCRM saves: an id it does not hold is created only with new_with_id, otherwise the save updates no row.</summary>
        private string Save(string module, Dictionary<string, string> fields)
        {
            if (fields.TryGetValue("id", out string id) && !string.IsNullOrEmpty(id) && Module(module).All(e => e["id"] != id)
                && !(fields.TryGetValue("new_with_id", out string withId) && new[] { "1", "-1", "true", "True" }.Contains(withId)))
                return id;
            return SetEntry(module, fields);
        }

        /// <summary>
        /// The language and currency returned are the same fixed values for every user, where
        /// SugarCRM returns the logged-in user's own settings.
        /// </summary>
        private object Login(JObject auth)
        {
            string user = Str(auth?["user_name"]), password = Str(auth?["password"]);
            var entry = Module("Users").FirstOrDefault(e => e.TryGetValue("user_name", out string u) && u == user
                && e.TryGetValue("user_hash", out string hash) && string.Equals(hash, password, StringComparison.OrdinalIgnoreCase) && e["deleted"] != "1");
            if (entry == null) return Error(10, "Invalid Login", "Login attempt failed please check the username and password");
            string session = Guid.NewGuid().ToString("N");
            m_sessions[session] = entry["id"];
            return new JObject
            {
                ["id"] = session,
                ["module_name"] = "Users",
                ["name_value_list"] = NameValueList(new Dictionary<string, string> { ["user_id"] = entry["id"], ["user_name"] = user, ["user_language"] = "en_us", ["user_currency_id"] = "-99", ["user_currency_name"] = "US Dollars" }),
            };
        }

        private JObject EntryList(string module, IEnumerable<string> ids, List<string> select, JToken linkFields)
        {
            var entries = new JArray();
            var relationships = new JArray();
            foreach (string id in ids)
            {
                var entry = Module(module).FirstOrDefault(e => e["id"] == id);
                if (entry == null || entry["deleted"] == "1")
                {
                    // What SugarCRM answers for an id it can't give: the entry with a warning and deleted = 1. Its id is the
                    // one asked for when the entry exists but is deleted, and empty for an id never stored (stock SugarCRM
                    // echoes it in both cases; 011's writer tells the two apart by it, as the server it was written for did).
                    entries.Add(new JObject { ["id"] = entry == null ? "" : id, ["module_name"] = module, ["name_value_list"] = NameValueList(new Dictionary<string, string> { ["warning"] = "Access to this object is denied since it has been deleted or does not exist", ["deleted"] = "1" }) });
                    relationships.Add(new JArray());
                    continue;
                }
                entries.Add(EntryJson(module, entry, select));
                var links = new JArray();
                foreach (var link in linkFields as JArray ?? new JArray())
                {
                    string name = Str(link["name"]);
                    var records = Links.TryGetValue(module + "|" + id + "|" + name, out var linked) ? linked.Select(Find).Where(r => r.Item2 != null) : Enumerable.Empty<Tuple<string, Dictionary<string, string>>>();
                    links.Add(new JObject { ["name"] = name, ["records"] = new JArray(records.Select(r => NameValueList(Select(r.Item2, StrList(link["value"]))))) });
                }
                relationships.Add(links);
            }
            return new JObject { ["result_count"] = entries.Count, ["entry_list"] = entries, ["relationship_list"] = relationships };
        }

        private static JObject EntryJson(string module, Dictionary<string, string> entry, List<string> select)
        {
            return new JObject { ["id"] = entry["id"], ["module_name"] = module, ["name_value_list"] = NameValueList(Select(entry, select)) };
        }

        private static Dictionary<string, string> Select(Dictionary<string, string> entry, List<string> select)
        {
            return select.Count == 0 ? entry : select.Where(entry.ContainsKey).Distinct().ToDictionary(f => f, f => entry[f]);
        }

        private static JObject NameValueList(Dictionary<string, string> fields)
        {
            return new JObject(fields.Select(f => new JProperty(f.Key, new JObject { ["name"] = f.Key, ["value"] = f.Value })));
        }

        private List<Dictionary<string, string>> Filter(string module, string query, bool deleted)
        {
            var match = Query.Parse(query);
            return Module(module).Where(e => (deleted || e["deleted"] != "1") && match(e)).ToList();
        }

        private static List<Dictionary<string, string>> Order(List<Dictionary<string, string>> entries, string orderBy)
        {
            IOrderedEnumerable<Dictionary<string, string>> ordered = null;
            foreach (var part in (orderBy ?? "").Split(',').Select(p => p.Trim().Split(' ')).Where(p => p[0].Length > 0))
            {
                string field = Query.Field(part[0]);
                bool descending = part.Length > 1 && part[part.Length - 1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                Func<Dictionary<string, string>, string> key = e => e.TryGetValue(field, out string v) ? v : "";
                var comparer = Comparer<string>.Create(Query.Compare);
                ordered = ordered == null
                    ? (descending ? entries.OrderByDescending(key, comparer) : entries.OrderBy(key, comparer))
                    : (descending ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer));
            }
            return ordered?.ToList() ?? entries;
        }

        private int Relate(string module, string id, string link, List<string> relatedIds)
        {
            string key = module + "|" + id + "|" + link;
            if (!Links.ContainsKey(key)) Links[key] = new List<string>();
            var added = relatedIds.Where(r => r != null && !Links[key].Contains(r)).ToList();
            Links[key].AddRange(added);
            return added.Count;
        }

        private object SetFile(string kind, List<JToken> args)
        {
            var record = args.Skip(1).OfType<JObject>().FirstOrDefault() is JObject file
                ? file.Properties().ToDictionary(p => p.Name, p => Str(p.Value))
                : new Dictionary<string, string> { ["id"] = Str(Arg(args, 1)), ["filename"] = Str(Arg(args, 2)), ["file"] = Str(Arg(args, 3)), ["revision"] = Str(Arg(args, 4)) };
            if (string.IsNullOrEmpty(record.TryGetValue("id", out string id) ? id : null)) record["id"] = Guid.NewGuid().ToString();
            if (!Files.ContainsKey(kind)) Files[kind] = new Dictionary<string, Dictionary<string, string>>();
            Files[kind][record["id"]] = record;
            return new { id = record["id"] };
        }

        private object GetFile(string kind, List<JToken> args)
        {
            string id = Arg(args, 1) is JObject o ? Str(o["id"]) : Str(Arg(args, 1));
            if (!Files.TryGetValue(kind, out var files) || !files.TryGetValue(id ?? "", out var record))
                return Error(20, "Record Not Found", "No " + kind + " with id " + id);
            string V(string key, string otherwise) => record.TryGetValue(key, out string v) && v != null ? v : otherwise;
            var answer = new JObject
            {
                ["id"] = id, ["filename"] = V("filename", ""), ["file"] = V("file", ""), ["document_name"] = V("document_name", V("filename", "")),
                ["revision"] = V("revision", "1"), ["related_module_id"] = V("related_module_id", ""), ["related_module_name"] = V("related_module_name", ""),
            };
            return new JObject { [kind == "note_attachment" ? "note_attachment" : "document_revision"] = answer };
        }

        private List<Dictionary<string, string>> Module(string module)
        {
            module = module ?? "";
            if (!Modules.ContainsKey(module)) Modules[module] = new List<Dictionary<string, string>>();
            return Modules[module];
        }

        private Tuple<string, Dictionary<string, string>> Find(string id)
        {
            foreach (var module in Modules)
            {
                var entry = module.Value.FirstOrDefault(e => e["id"] == id && e["deleted"] != "1");
                if (entry != null) return Tuple.Create(module.Key, entry);
            }
            return Tuple.Create<string, Dictionary<string, string>>(null, null);
        }

        private static JObject Error(int number, string name, string description)
        {
            return new JObject { ["name"] = name, ["number"] = number, ["description"] = description };
        }

        /// <summary>Splits method=..&amp;rest_data=..; a value starting with { or [ is raw JSON (not URL-decoded: its + stays +).</summary>
        private static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            var keys = Regex.Matches(body, @"(?:^|&)(method|input_type|response_type|rest_data|application_name)=");
            for (int i = 0; i < keys.Count; i++)
            {
                int start = keys[i].Index + keys[i].Length;
                int end = i + 1 < keys.Count ? keys[i + 1].Index : body.Length;
                string value = body.Substring(start, end - start).TrimEnd('&');
                form[keys[i].Groups[1].Value] = value.StartsWith("{") || value.StartsWith("[") ? value : WebUtility.UrlDecode(value);
            }
            return form;
        }

        /// <summary>A name_value_list as {"f":"v"}, {"f":{"name":"f","value":"v"}} or [{"name":"f","value":"v"}].</summary>
        private static Dictionary<string, string> NameValues(JToken list)
        {
            var fields = new Dictionary<string, string>();
            if (list is JObject o)
                foreach (var p in o.Properties())
                    fields[p.Name] = p.Value is JObject pair ? Str(pair["value"]) : Str(p.Value);
            else if (list is JArray a)
                foreach (var pair in a.OfType<JObject>())
                    fields[Str(pair["name"])] = Str(pair["value"]);
            return fields;
        }

        private static JToken Arg(List<JToken> args, int index) => index < args.Count ? args[index] : null;

        private static string Str(JToken token) => token == null || token.Type == JTokenType.Null ? null : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);

        private static List<string> StrList(JToken token) => token is JArray a ? a.Select(Str).ToList() : new List<string>();

        private static int Int(JToken token) => int.TryParse(Str(token), out int n) ? n : 0;

        private static bool Bool(JToken token) => new[] { "1", "-1", "true", "True" }.Contains(Str(token));

        public static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>The where clause of get_entry_list: AND, OR, NOT, parentheses, = != &lt;&gt; &lt; &gt; &lt;= &gt;=, IN, LIKE, IS [NOT] NULL.</summary>
        private class Query
        {
            private readonly List<string> m_tokens;
            private int m_at;

            private Query(string text)
            {
                m_tokens = Regex.Matches(text, @"'(?:[^']|'')*'|-?\d+(?:\.\d+)?|<>|!=|<=|>=|[=<>(),]|[\w.]+").Cast<Match>().Select(m => m.Value).ToList();
            }

            public static Func<Dictionary<string, string>, bool> Parse(string text)
            {
                return string.IsNullOrWhiteSpace(text) ? (e => true) : new Query(text).Or();
            }

            public static string Field(string name) => name.Substring(name.LastIndexOf('.') + 1);

            /// <summary>
            /// Two values that both parse as decimals compare as numbers, so 10 sorts after 9.
            /// SugarCRM leaves this to its database, where a text column compares them as text.
            /// </summary>
            public static int Compare(string a, string b)
            {
                if (decimal.TryParse(a, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal x) && decimal.TryParse(b, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal y))
                    return x.CompareTo(y);
                return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            }

            private bool Eat(string word)
            {
                if (m_at >= m_tokens.Count || !m_tokens[m_at].Equals(word, StringComparison.OrdinalIgnoreCase)) return false;
                m_at++;
                return true;
            }

            private Func<Dictionary<string, string>, bool> Or()
            {
                var left = And();
                while (Eat("OR")) { var l = left; var r = And(); left = e => l(e) || r(e); }
                return left;
            }

            private Func<Dictionary<string, string>, bool> And()
            {
                var left = Not();
                while (Eat("AND")) { var l = left; var r = Not(); left = e => l(e) && r(e); }
                return left;
            }

            private Func<Dictionary<string, string>, bool> Not()
            {
                if (Eat("NOT")) { var inner = Not(); return e => !inner(e); }
                if (Eat("(")) { var inner = Or(); Eat(")"); return inner; }
                return Condition();
            }

            private Func<Dictionary<string, string>, bool> Condition()
            {
                string field = Field(m_tokens[m_at++]);
                Func<Dictionary<string, string>, string> value = e => e.TryGetValue(field, out string v) ? v : null;
                if (Eat("IS")) { bool not = Eat("NOT"); Eat("NULL"); return e => (value(e) == null) != not; }
                bool negate = Eat("NOT");
                if (Eat("IN"))
                {
                    Eat("(");
                    var values = new List<string>();
                    while (m_at < m_tokens.Count && !Eat(")")) { if (m_tokens[m_at] != ",") values.Add(Literal(m_tokens[m_at])); m_at++; }
                    return e => value(e) != null && values.Any(v => Compare(value(e), v) == 0) != negate;
                }
                if (Eat("LIKE"))
                {
                    var like = new Regex("^" + string.Concat(Literal(m_tokens[m_at++]).Select(c => c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()))) + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    return e => value(e) != null && like.IsMatch(value(e)) != negate;
                }
                string op = m_tokens[m_at++];
                string operand = m_tokens[m_at++];
                Func<Dictionary<string, string>, string> other = operand.StartsWith("'") || char.IsDigit(operand[0]) || operand[0] == '-'
                    ? (Func<Dictionary<string, string>, string>)(e => Literal(operand))
                    : (e => e.TryGetValue(Field(operand), out string v) ? v : null);
                return e =>
                {
                    string a = value(e), b = other(e);
                    if (a == null || b == null) return false;
                    int c = Compare(a, b);
                    switch (op)
                    {
                        case "=": return c == 0;
                        case "<": return c < 0;
                        case ">": return c > 0;
                        case "<=": return c <= 0;
                        case ">=": return c >= 0;
                        default: return c != 0;
                    }
                };
            }

            private static string Literal(string token) => token.StartsWith("'") ? token.Substring(1, token.Length - 2).Replace("''", "'") : token;
        }
    }
}
