// Stand-in for the BlaynMail web API (the contact list of a mail-delivery service) that 003 AboutBlaynMail calls under
// <server>/: POST authenticate/login (username, password, api_key → <authenticate><access_token>), GET authenticate/logout;
// GET contact/list/search and contact/trash/search (XML <contacts><contact>…), contact/detail/search (XML <contact>),
// contact/list/export (Shift_JIS CSV under the column headings) and contact/import/usage (the heading row), each filtered
// by keywords (a value containing it), email or any field name, paged by offset/limit, sorted by sortOrder;
// POST contact/detail/create|update, contact/list/delete and contact/trash/delete (contactIDs), and the multipart uploads
// contact/import/all (rows created, or updated by E-Mail) and contact/import/delete (listed E-Mails to the trash).
// Contacts are kept in memory as field name → value ("contactID", c0, c1, c15 = E-Mail, …); every answer comes from what it
// was sent. A refused login is answered with <error> and no token; a call without a valid token with 401 and <error>.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace StandIns
{
    public class BlaynMailStandIn : StandIn
    {
        private static readonly Encoding ShiftJis = Encoding.GetEncoding("shift_jis");
        private readonly List<string[]> m_users = new List<string[]>();
        private readonly HashSet<string> m_tokens = new HashSet<string>();
        private readonly List<Dictionary<string, string>> m_contacts = new List<Dictionary<string, string>>();
        private int m_lastId;

        public override string Prefix => "/blaynmail/";

        /// <summary>Column heading of a field in CSV exports and imports; a field not listed is headed by its name.</summary>
        public Dictionary<string, string> Headings { get; } = new Dictionary<string, string> { ["c0"] = "会社名", ["c1"] = "氏名", ["c15"] = "E-Mail" };

        public BlaynMailStandIn()
        {
            // Users for a stand-in started by hand: BLAYNMAIL_USERS="user:password:apikey,…".
            m_users.AddRange(UsersFromEnvironment("BLAYNMAIL_USERS"));
        }

        public void AddUser(string user, string password, string apiKey)
        {
            lock (this) m_users.Add(new[] { user, password, apiKey });
        }

        /// <summary>Creates a contact from its fields; returns its contactID. Tests seed contacts with it.</summary>
        public string AddContact(IDictionary<string, string> fields)
        {
            lock (this)
            {
                var contact = new Dictionary<string, string> { ["contactID"] = (++m_lastId).ToString(), ["trash"] = "0" };
                Set(contact, fields);
                m_contacts.Add(contact);
                return contact["contactID"];
            }
        }

        /// <summary>Sets fields of the contact contactID; false when there is none in the list. Tests change contacts with it.</summary>
        public bool UpdateContact(string contactID, IDictionary<string, string> fields)
        {
            lock (this)
            {
                var contact = m_contacts.FirstOrDefault(c => c["trash"] == "0" && c["contactID"] == contactID);
                if (contact != null) Set(contact, fields);
                return contact != null;
            }
        }

        /// <summary>Copies of the contacts in the list (trash = false) or in the trash, without the trash flag.</summary>
        public List<Dictionary<string, string>> Contacts(bool trash = false)
        {
            lock (this)
                return m_contacts.Where(c => c["trash"] == (trash ? "1" : "0"))
                    .Select(c => c.Where(f => f.Key != "trash").ToDictionary(f => f.Key, f => f.Value)).ToList();
        }

        public override void Handle(HttpListenerContext context, string path)
        {
            var request = context.Request;
            byte[] file = null;
            NameValueCollection form;
            if (request.HttpMethod == "GET")
                form = HttpUtility.ParseQueryString(request.RawUrl.Contains("?") ? request.RawUrl.Substring(request.RawUrl.IndexOf('?') + 1) : "", Encoding.UTF8);
            else if ((request.ContentType ?? "").StartsWith("multipart/form-data"))
            {
                form = new NameValueCollection();
                foreach (var part in ReadMultipart(request))
                {
                    if (part.Name == "upfile")
                        file = part.Bytes;
                    else
                        form[part.Name] = part.Text;
                }
            }
            else
                form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(ReadBytes(request)), Encoding.UTF8);

            if (path == "authenticate/login")
            {
                if (!m_users.Any(u => u[0] == form["username"] && u[1] == form["password"] && (u.Length < 3 || u[2] == form["api_key"])))
                {
                    Reply(context, Error("ログインに失敗しました。"), "text/xml");
                    return;
                }
                string token = Guid.NewGuid().ToString("N");
                m_tokens.Add(token);
                Reply(context, new XElement("authenticate", new XElement("access_token", token)).ToString(), "text/xml");
                return;
            }
            if (!m_tokens.Contains(form["access_token"] ?? ""))
            {
                Reply(context, Error("access_token が正しくありません。"), "text/xml", 401);
                return;
            }
            var list = m_contacts.Where(c => c["trash"] == "0").ToList();
            switch (path)
            {
                case "authenticate/logout":
                    m_tokens.Remove(form["access_token"]);
                    Reply(context, new XElement("authenticate", new XElement("result", "ok")).ToString(), "text/xml");
                    return;
                case "contact/list/search":
                    Reply(context, ContactsXml(Page(Filter(list, form), form)).ToString(), "text/xml");
                    return;
                case "contact/trash/search":
                    Reply(context, ContactsXml(Page(Filter(m_contacts.Where(c => c["trash"] == "1"), form), form)).ToString(), "text/xml");
                    return;
                case "contact/detail/search":
                    var found = Filter(list, form).FirstOrDefault();
                    Reply(context, found == null ? Error("該当するコンタクトがありません。") : ContactXml(found).ToString(), "text/xml");
                    return;
                case "contact/list/export":
                    Reply(context, Csv(Page(Filter(list, form), form)), "text/csv", 200, ShiftJis);
                    return;
                case "contact/import/usage":
                    Reply(context, Line(Headings.Values), "text/csv", 200, ShiftJis);
                    return;
                case "contact/detail/create":
                case "contact/detail/update":
                    var fields = form.AllKeys.Where(k => k != "access_token" && k != "contactID").ToDictionary(k => k, k => form[k]);
                    string id = path.EndsWith("create") ? AddContact(fields) : form["contactID"];
                    if (!path.EndsWith("create") && !UpdateContact(id, fields))
                    {
                        Reply(context, Error("該当するコンタクトがありません。"), "text/xml");
                        return;
                    }
                    Reply(context, new XElement("contact", new XElement("contactID", id)).ToString(), "text/xml");
                    return;
                case "contact/list/delete":
                case "contact/trash/delete":
                    var ids = form.GetValues("contactIDs") ?? new string[0];
                    int count = 0;
                    foreach (var contact in m_contacts.Where(c => ids.Contains(c["contactID"])).ToList())
                    {
                        count++;
                        if (path == "contact/list/delete")
                            contact["trash"] = "1";
                        else if (contact["trash"] == "1")
                            m_contacts.Remove(contact);
                        else
                            count--;
                    }
                    Reply(context, Result(count), "text/xml");
                    return;
                case "contact/import/all":
                case "contact/import/delete":
                    if (file == null)
                    {
                        Reply(context, Error("upfile がありません。"), "text/xml", 400);
                        return;
                    }
                    Reply(context, Result(Import(Rows(file), path.EndsWith("delete"))), "text/xml");
                    return;
            }
            Reply(context, Error("unknown API " + path), "text/xml", 404);
        }

        /// <summary>Imported rows: by E-Mail, an existing contact is updated (or sent to the trash), another is created.</summary>
        private int Import(List<Dictionary<string, string>> rows, bool delete)
        {
            int count = 0;
            foreach (var row in rows)
            {
                row.TryGetValue("c15", out string email);
                var contact = string.IsNullOrEmpty(email) ? null : m_contacts.FirstOrDefault(c => c["trash"] == "0" && c.ContainsKey("c15") && c["c15"] == email);
                if (delete)
                {
                    if (contact == null) continue;
                    contact["trash"] = "1";
                }
                else if (contact != null)
                    Set(contact, row);
                else
                    AddContact(row);
                count++;
            }
            return count;
        }

        private void Set(Dictionary<string, string> contact, IEnumerable<KeyValuePair<string, string>> fields)
        {
            foreach (var field in fields.Where(f => f.Key != "contactID" && f.Key != "trash"))
                contact[field.Key] = field.Value ?? "";
        }

        /// <summary>Contacts whose value contains keywords and equals every other field given (email is c15).</summary>
        private static List<Dictionary<string, string>> Filter(IEnumerable<Dictionary<string, string>> contacts, NameValueCollection form)
        {
            var paging = new[] { "access_token", "offset", "limit", "keywords", "sortOrder", "beginDate", "endDate", "beginError", "endError", "type" };
            string keywords = form["keywords"];
            var result = contacts.Where(c => string.IsNullOrEmpty(keywords) || c.Any(f => f.Key != "trash" && f.Value.Contains(keywords)));
            foreach (string key in form.AllKeys.Where(k => k != null && !paging.Contains(k)))
            {
                string name = key == "email" ? "c15" : key, value = form[key];
                result = result.Where(c => c.ContainsKey(name) && c[name] == value);
            }
            result = result.OrderBy(c => int.Parse(c["contactID"]));
            return (form["sortOrder"] == "DESC" ? result.Reverse() : result).ToList();
        }

        private static IEnumerable<Dictionary<string, string>> Page(List<Dictionary<string, string>> contacts, NameValueCollection form)
        {
            int.TryParse(form["offset"], out int offset);
            var page = contacts.Skip(offset);
            return int.TryParse(form["limit"], out int limit) && limit > 0 ? page.Take(limit) : page;
        }

        private static XElement ContactXml(Dictionary<string, string> contact)
        {
            return new XElement("contact", contact.Where(f => f.Key != "trash").Select(f => new XElement(System.Xml.XmlConvert.EncodeLocalName(f.Key), f.Value)));
        }

        private static XElement ContactsXml(IEnumerable<Dictionary<string, string>> contacts)
        {
            return new XElement("contacts", contacts.Select(ContactXml));
        }

        private string Csv(IEnumerable<Dictionary<string, string>> contacts)
        {
            var names = new List<string>();
            foreach (var contact in contacts)
                names.AddRange(contact.Keys.Where(k => k != "trash" && !names.Contains(k)));
            var sb = new StringBuilder(Line(names.Select(n => Headings.TryGetValue(n, out string h) ? h : n)));
            foreach (var contact in contacts)
                sb.Append(Line(names.Select(n => contact.TryGetValue(n, out string v) ? v : "")));
            return sb.ToString();
        }

        private static string Line(IEnumerable<string> values)
        {
            return string.Join(",", values.Select(v => "\"" + v.Replace("\"", "\"\"") + "\"")) + "\r\n";
        }

        /// <summary>The rows of an uploaded CSV (UTF-8, else Shift_JIS) by field name, read through the column headings.</summary>
        private List<Dictionary<string, string>> Rows(byte[] file)
        {
            string text;
            try { text = new UTF8Encoding(false, true).GetString(file); }
            catch (ArgumentException) { text = ShiftJis.GetString(file); }
            var rows = new List<Dictionary<string, string>>();
            var lines = ParseCsv(text.TrimStart('\uFEFF'));
            if (lines.Count == 0) return rows;
            var names = lines[0].Select(h => Headings.FirstOrDefault(p => p.Value == h).Key ?? h).ToArray();
            foreach (var fields in lines.Skip(1))
                rows.Add(Enumerable.Range(0, Math.Min(names.Length, fields.Length)).ToDictionary(i => names[i], i => fields[i]));
            return rows;
        }

        /// <summary>Comma-separated lines, a value in double quotes ("" for a quote) may hold commas and line breaks.</summary>
        private static List<string[]> ParseCsv(string text)
        {
            var lines = new List<string[]>();
            var fields = new List<string>();
            var value = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted && c == '"' && i + 1 < text.Length && text[i + 1] == '"') { value.Append('"'); i++; }
                else if (c == '"') quoted = !quoted;
                else if (!quoted && c == ',') { fields.Add(value.ToString()); value.Clear(); }
                else if (!quoted && (c == '\r' || c == '\n'))
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    fields.Add(value.ToString()); value.Clear();
                    lines.Add(fields.ToArray()); fields.Clear();
                }
                else value.Append(c);
            }
            if (value.Length > 0 || fields.Count > 0) { fields.Add(value.ToString()); lines.Add(fields.ToArray()); }
            return lines;
        }

        private static string Error(string message)
        {
            return new XElement("error", new XElement("message", message)).ToString();
        }

        private static string Result(int count)
        {
            return new XElement("result", new XElement("count", count)).ToString();
        }
    }
}
