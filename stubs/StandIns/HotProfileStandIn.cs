// Stand-in for the HOT Profile web API (<server>/api/v1/ and /api/v2/), which 022 AboutHotProfile (HotProfileSession,
// HotProfileRestClient), 002 and 004 call: POST tokens (company_code, code, password -> user_token, user_id), and with
// company_code, code, user_token: <module>/set_entry, <module>/get_entry_list, <module>/delete_entry,
// <module>/set_image_file (multipart "image"), daily_reports/set_file (multipart "file"), <module>/notification,
// <module>/get_entry (id; {"user": ..} for users, whose entry falls back to the login user), and for 004
// departments/get_entry_list_nousers (the "departments" records as a tree by parent_id, only those of
// search[transfer_tools_id] when given, and the "users" records without department_ids as the unassigned group).
// A list answers under the module's last path segment (business_cards/tags -> "tags").
// Form fields named "x[]" are lists. Records and their files are kept in memory per company code, and each login sees
// only its company's (delete_entry removes a record with its files); notifications are kept too. Every answer comes from
// them, errors as {"errors": {"flg": true, "messages": [..]}} (401 for a wrong login or token). The MCenter stand-in
// takes only the tokens this one issued (Issued).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace StandIns
{
    public class HotProfileStandIn : StandIn
    {
        private long m_nextId = 1;
        private readonly Dictionary<string, Dictionary<string, object>> m_tokens = new Dictionary<string, Dictionary<string, object>>();

        public HotProfileStandIn()
        {
            // Users for a stand-in started by hand: HOTPROFILE_USERS="company:code:password,..."
            foreach (var user in UsersFromEnvironment("HOTPROFILE_USERS").Where(u => u.Length == 3))
                AddUser(user[0], user[1], user[2]);
        }

        public override string Prefix => "/hotprofile/";

        /// <summary>Users: id, company_code, code, password.</summary>
        public List<Dictionary<string, object>> Users { get; } = new List<Dictionary<string, object>>();

        /// <summary>Records by company code, then module, then id; values are strings or lists of strings (fields "x[]").</summary>
        public Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, object>>>> Records { get; } = new Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, object>>>>();

        /// <summary>Uploaded files by "company code|module|id|image type or field name": file name and bytes.</summary>
        public Dictionary<string, KeyValuePair<string, byte[]>> Files { get; } = new Dictionary<string, KeyValuePair<string, byte[]>>();

        /// <summary>Notifications received (module, id, display_template_id, notification_method, user_ids).</summary>
        public List<Dictionary<string, object>> Notifications { get; } = new List<Dictionary<string, object>>();

        /// <summary>Deleted records as "module|id".</summary>
        public List<string> Deleted { get; } = new List<string>();

        public string AddUser(string companyCode, string code, string password)
        {
            string id = (m_nextId++).ToString();
            Users.Add(new Dictionary<string, object> { ["id"] = id, ["company_code"] = companyCode, ["code"] = code, ["password"] = password });
            return id;
        }

        /// <summary>The records of a company's module, by id.</summary>
        public Dictionary<string, Dictionary<string, object>> Module(string companyCode, string module)
        {
            if (!Records.TryGetValue(companyCode, out var modules)) Records[companyCode] = modules = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
            if (!modules.TryGetValue(module, out var records)) modules[module] = records = new Dictionary<string, Dictionary<string, object>>();
            return records;
        }

        /// <summary>Whether this stand-in issued the token at a login of that company code and user code.</summary>
        public bool Issued(string token, string companyCode, string code)
        {
            lock (this)
                return m_tokens.TryGetValue(token ?? "", out var login) && Equals(login["company_code"], companyCode) && Equals(login["code"], code);
        }

        public override void Handle(HttpListenerContext context, string path)
        {
            var form = ReadForm(context.Request, out var file);
            string[] parts = path.Trim('/').Split('/');
            if (parts.Length < 3 || parts[0] != "api")
            {
                Reply(context, Error("not found"), status: 404);
                return;
            }
            string action = parts[parts.Length - 1];
            string module = string.Join("/", parts.Skip(2).Take(parts.Length - 3));
            if (action == "tokens")
            {
                var user = Users.FirstOrDefault(u => Equals(u["company_code"], Text(form, "company_code")) && Equals(u["code"], Text(form, "code")) && Equals(u["password"], Text(form, "password")));
                if (user == null)
                {
                    Reply(context, Error("会社コード、ユーザーコードまたはパスワードが正しくありません。"), status: 401);
                    return;
                }
                string token = Guid.NewGuid().ToString("N");
                m_tokens[token] = user;
                Reply(context, JsonConvert.SerializeObject(new { user_token = token, user_id = user["id"], api_version = "1.0" }));
                return;
            }
            if (!Issued(Text(form, "user_token"), Text(form, "company_code"), Text(form, "code")))
            {
                Reply(context, Error("認証に失敗しました。"), status: 401);
                return;
            }
            string company = Text(form, "company_code");
            foreach (var key in new[] { "company_code", "code", "user_token" }) form.Remove(key);
            var records = Module(company, module);
            string id = Text(form, "id") ?? "";
            switch (action)
            {
                case "set_entry":
                    Reply(context, SetEntry(module, form, company));
                    return;
                case "get_entry_list":
                    int page = Math.Max(1, int.Parse(Text(form, "page[number]") ?? "1"));
                    int size = Math.Max(1, int.Parse(Text(form, "page[display_number]") ?? "100"));
                    var list = records.Values.Skip((page - 1) * size).Take(size).ToList();
                    Reply(context, JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        [module.Substring(module.LastIndexOf('/') + 1)] = list,
                        ["pages"] = new { total_count = records.Count, total_number = (records.Count + size - 1) / size, current_number = page, display_number = size },
                    }));
                    return;
                case "get_entry_list_nousers":
                    string location = Text(form, "search[transfer_tools_id]");
                    Reply(context, JsonConvert.SerializeObject(new
                    {
                        departments = Departments(records.Values, null).Where(d => location == null || Equals(records[(string)d["id"]].TryGetValue("transfer_tools_id", out var at) ? at : null, location)),
                        unassigned = new { name = "未所属", users = Module(company, "users").Values.Where(u => !(u.TryGetValue("department_ids", out var ids) && ((System.Collections.IEnumerable)ids).Cast<object>().Any())) },
                    }));
                    return;
                case "get_entry":
                    var entry = records.TryGetValue(id, out var found) ? found
                        : module == "users" ? Users.FirstOrDefault(u => Equals(u["id"], id) && Equals(u["company_code"], company))?.Where(p => p.Key != "password").ToDictionary(p => p.Key, p => p.Value) : null;
                    Reply(context, entry == null ? Error("レコードが存在しません。") : JsonConvert.SerializeObject(new Dictionary<string, object> { [module.TrimEnd('s')] = entry }));
                    return;
            }
            if (!records.ContainsKey(id))
            {
                Reply(context, Error("レコードが存在しません。"));
                return;
            }
            switch (action)
            {
                case "delete_entry":
                    records.Remove(id);
                    Deleted.Add(module + "|" + id);
                    foreach (string key in Files.Keys.Where(k => k.StartsWith(company + "|" + module + "|" + id + "|")).ToList()) Files.Remove(key);
                    break;
                case "set_image_file":
                case "set_file":
                    string kind = action == "set_file" ? Text(form, "field_name") : Text(form, "image_type");
                    if (file.Value == null || (action == "set_image_file" && !IsImage(file.Value)))
                    {
                        Reply(context, Error("画像ファイルではありません。"));
                        return;
                    }
                    Files[company + "|" + module + "|" + id + "|" + kind] = file;
                    break;
                case "notification":
                    form["module"] = module;
                    Notifications.Add(form);
                    break;
                default:
                    Reply(context, Error("not found"), status: 404);
                    return;
            }
            Reply(context, JsonConvert.SerializeObject(new { errors = new { flg = false, messages = new string[0] } }));
        }

        private string SetEntry(string module, Dictionary<string, object> form, string companyCode)
        {
            string email = Text(form, "email");
            if (!string.IsNullOrEmpty(email) && !email.Contains("@"))
                return Error("メールアドレスの形式が正しくありません。");
            foreach (var key in new[] { "user_id", "owner_user_id" })
            {
                string userId = Text(form, key);
                if (!string.IsNullOrEmpty(userId) && !Users.Any(u => Equals(u["id"], userId) && Equals(u["company_code"], companyCode)))
                    return Error("ユーザーが存在しません。" + userId);
            }
            var cards = Module(companyCode, "temporary_business_cards");
            var cardIds = (form.TryGetValue("temporary_business_card_ids", out var ids) ? (List<string>)ids : new List<string>()).ToList();
            if (!string.IsNullOrEmpty(Text(form, "client_temporary_business_card_id"))) cardIds.Add(Text(form, "client_temporary_business_card_id"));
            if (cardIds.Any(c => !cards.ContainsKey(c)))
                return Error("仮登録名刺が存在しません。");
            string id = Text(form, "id");
            if (string.IsNullOrEmpty(id) || !Module(companyCode, module).ContainsKey(id))
                id = (m_nextId++).ToString();
            form["id"] = id;
            Module(companyCode, module)[id] = form;
            object confirmation;
            form.TryGetValue("confirmation_user_ids", out confirmation);
            return JsonConvert.SerializeObject(new { id, errors = new { flg = false, messages = new string[0] }, confirmation_user_ids = confirmation ?? new List<string>() });
        }

        /// <summary>The departments under parentId (null: the top level), each with its child departments.</summary>
        private static IEnumerable<Dictionary<string, object>> Departments(IEnumerable<Dictionary<string, object>> records, string parentId)
        {
            return records.Where(r => Equals(r.TryGetValue("parent_id", out var parent) && !string.IsNullOrEmpty(parent as string) ? parent : null, parentId))
                .Select(r => new Dictionary<string, object>
                {
                    ["id"] = r["id"], ["name"] = Text(r, "name"), ["check_flg"] = Text(r, "check_flg") == "1",
                    ["departments"] = Departments(records, (string)r["id"]).ToList(),
                }).ToList();
        }

        private static string Text(Dictionary<string, object> form, string name)
        {
            return form.TryGetValue(name, out var value) ? value as string : null;
        }

        private static string Error(string message)
        {
            return JsonConvert.SerializeObject(new { errors = new { flg = true, messages = new[] { message } } });
        }

        private static bool IsImage(byte[] b)
        {
            return b.Length > 3 && ((b[0] == 0xFF && b[1] == 0xD8) || (b[0] == 0x89 && b[1] == 'P') || (b[0] == 'G' && b[1] == 'I') || (b[0] == 'B' && b[1] == 'M') || (b[0] == 'I' && b[1] == 'I') || (b[0] == 'M' && b[1] == 'M'));
        }

        /// <summary>The form fields (a field "x[]" as the list "x") and the multipart file, if any.</summary>
        private static Dictionary<string, object> ReadForm(HttpListenerRequest request, out KeyValuePair<string, byte[]> file)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            file = default(KeyValuePair<string, byte[]>);
            var parts = ReadMultipart(request);
            if (parts != null)
            {
                foreach (var part in parts)
                {
                    if (part.FileName != null)
                        file = new KeyValuePair<string, byte[]>(part.FileName, part.Bytes);
                    else if (part.Name != null)
                        pairs.Add(new KeyValuePair<string, string>(part.Name, part.Text));
                }
            }
            else
            {
                NameValueCollection query = HttpUtility.ParseQueryString(ReadBody(request), Encoding.UTF8);
                foreach (string key in query.AllKeys.Where(k => k != null))
                    foreach (string value in query.GetValues(key))
                        pairs.Add(new KeyValuePair<string, string>(key, value));
            }
            var form = new Dictionary<string, object>();
            foreach (var pair in pairs)
            {
                if (pair.Key.EndsWith("[]"))
                {
                    string name = pair.Key.Substring(0, pair.Key.Length - 2);
                    if (!form.TryGetValue(name, out var list)) form[name] = list = new List<string>();
                    ((List<string>)list).Add(pair.Value);
                }
                else
                    form[pair.Key] = pair.Value;
            }
            return form;
        }
    }
}
