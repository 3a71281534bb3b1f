// Stand-in for the update server of the updater (015): Settings.LatestVersionUrl (ver.txt, the latest version) and
// Settings.InstallerAddress (the installer zip). PUT /update/<name> keeps a file; GET /update/<name> answers it, 404 if none.
using System;
using System.Collections.Generic;
using System.Net;

namespace StandIns
{
    public class UpdateServerStandIn : StandIn
    {
        private readonly Dictionary<string, byte[]> m_files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public override string Prefix => "/update/";

        /// <summary>Names of the files asked for, in order.</summary>
        public List<string> Requests { get; } = new List<string>();

        public override void Handle(HttpListenerContext context, string path)
        {
            if (context.Request.HttpMethod == "PUT")
            {
                m_files[path] = ReadBytes(context.Request);
                Reply(context, "", "text/plain", 201);
                return;
            }
            Requests.Add(path);
            byte[] body;
            if (m_files.TryGetValue(path, out body))
                Reply(context, body, path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? "application/zip" : "text/plain");
            else
                Reply(context, "no such file: " + path, "text/plain", 404);
        }
    }
}
