// Stand-in for the HOT Profile MCenter upload API (POST <api>/mcenter/set_request_file, multipart/form-data), which
// 018 HotProfile.MeishiCenter.Request calls. It checks the fields and the file's MD5, keeps the file under the object
// path it answers with, and answers errors with the status codes of the API (401, 403, 413, 501) in the JSON body.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace StandIns
{
    public class MCenterStandIn : StandIn
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        public override string Prefix => "/hotprofile-mcenter/";

        /// <summary>Files kept, by the object path answered for them.</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        /// <summary>The form fields of every upload received, in order (the file as request_file = its name).</summary>
        public List<Dictionary<string, string>> Requests { get; } = new List<Dictionary<string, string>>();

        /// <summary>Largest file taken; a larger one is answered with 413.</summary>
        public long MaxFileBytes { get; set; } = 200L * 1024 * 1024;

        /// <summary>Answers wait until this is set (tests reset it to keep a call running).</summary>
        public ManualResetEventSlim Hold { get; } = new ManualResetEventSlim(true);

        public override void Handle(HttpListenerContext context, string path)
        {
            Hold.Wait();
            if (!path.EndsWith("mcenter/set_request_file") || context.Request.HttpMethod != "POST")
            {
                Reply(context, Answer(null, 404, "not found"), status: 404);
                return;
            }
            var fields = new Dictionary<string, string>();
            byte[] file = null;
            string fileName = null;
            string contentType = context.Request.ContentType ?? "";
            int at = contentType.IndexOf("boundary=", StringComparison.Ordinal);
            if (at >= 0)
            {
                string body = Latin1.GetString(ReadBytes(context.Request));
                string boundary = "--" + contentType.Substring(at + 9).Trim('"');
                foreach (var part in body.Split(new[] { boundary }, StringSplitOptions.None).Skip(1))
                {
                    int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    if (split < 0) continue;
                    string head = part.Substring(0, split);
                    string value = part.Substring(split + 4);
                    if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                    string name = HeadValue(head, "name");
                    if (HeadValue(head, "filename") != null && name == "request_file")
                    {
                        fileName = Encoding.UTF8.GetString(Latin1.GetBytes(HeadValue(head, "filename")));
                        file = Latin1.GetBytes(value);
                    }
                    else if (name != null)
                        fields[name] = Encoding.UTF8.GetString(Latin1.GetBytes(value));
                }
            }
            Requests.Add(new Dictionary<string, string>(fields) { ["request_file"] = fileName });

            string md5;
            fields.TryGetValue("request_file_md5_hash", out md5);
            if (file == null)
                Reply(context, Answer(null, 401, "request_file is missing"));
            else if (string.IsNullOrEmpty(md5))
                Reply(context, Answer(null, 403, "request_file_md5_hash is missing"));
            else if (file.LongLength > MaxFileBytes)
                Reply(context, Answer(null, 413, "request_file is larger than " + MaxFileBytes + " bytes"));
            else if (!string.Equals(Md5(file), md5, StringComparison.OrdinalIgnoreCase))
                Reply(context, Answer(null, 501, "request_file_md5_hash does not match request_file"));
            else
            {
                fields.TryGetValue("company_code", out string company);
                string objectPath = "request_files/" + company + "/" + fileName;
                Files[objectPath] = file;
                Reply(context, Answer(objectPath, 200, null));
            }
        }

        public static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }

        private static string HeadValue(string head, string key)
        {
            int at = head.IndexOf(" " + key + "=\"", StringComparison.Ordinal);
            if (at < 0) return null;
            at += key.Length + 3;
            return head.Substring(at, head.IndexOf('"', at) - at);
        }

        private static string Answer(string objectPath, int status, string error)
        {
            return JsonConvert.SerializeObject(new
            {
                object_path = objectPath,
                errors = new { flg = error != null, messages = error == null ? new string[0] : new[] { error } },
                status_code = status.ToString(),
                message = error ?? "OK",
            });
        }
    }
}
