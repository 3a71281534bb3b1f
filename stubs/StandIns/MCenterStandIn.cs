// Stand-in for the HOT Profile MCenter upload API (POST <api>/mcenter/set_request_file, multipart/form-data), which
// 018 HotProfile.MeishiCenter.Request calls. It takes only a user_token that the HOT Profile stand-in of its host issued
// to that company_code and code (else HTTP 401), checks the fields and the file's MD5, keeps the file under the object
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
            foreach (var part in ReadMultipart(context.Request) ?? new List<FormPart>())
            {
                if (part.FileName != null && part.Name == "request_file")
                {
                    fileName = part.FileName;
                    file = part.Bytes;
                }
                else if (part.Name != null)
                    fields[part.Name] = part.Text;
            }
            Requests.Add(new Dictionary<string, string>(fields) { ["request_file"] = fileName });

            fields.TryGetValue("company_code", out string company);
            fields.TryGetValue("code", out string code);
            fields.TryGetValue("user_token", out string token);
            string md5;
            fields.TryGetValue("request_file_md5_hash", out md5);
            if (!Host.Get<HotProfileStandIn>().Issued(token, company, code))
                Reply(context, Answer(null, 401, "認証に失敗しました。"), status: 401);
            else if (file == null)
                Reply(context, Answer(null, 401, "request_file is missing"));
            else if (string.IsNullOrEmpty(md5))
                Reply(context, Answer(null, 403, "request_file_md5_hash is missing"));
            else if (file.LongLength > MaxFileBytes)
                Reply(context, Answer(null, 413, "request_file is larger than " + MaxFileBytes + " bytes"));
            else if (!string.Equals(Md5(file), md5, StringComparison.OrdinalIgnoreCase))
                Reply(context, Answer(null, 501, "request_file_md5_hash does not match request_file"));
            else
            {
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
