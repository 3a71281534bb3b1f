// Stand-in host: one HttpListener on 127.0.0.1 that hands each request to the stand-in whose path prefix it starts with.
// It stands for the outside servers that the code talks to; no run calls a host that the code or its settings name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns
{
    /// <summary>One outside server: answers the requests under its Prefix (for example "/sugarcrm/").</summary>
    public abstract class StandIn
    {
        public abstract string Prefix { get; }

        /// <summary>The host serving this stand-in, through which it reaches the others it serves.</summary>
        public StandInHost Host { get; internal set; }

        public abstract void Handle(HttpListenerContext context, string path);

        /// <summary>The users of a stand-in started by hand: the environment variable's comma-separated entries, each split
        /// at its colons into at most fields parts (the last keeps the rest).</summary>
        protected static IEnumerable<string[]> UsersFromEnvironment(string variable, int fields = int.MaxValue)
        {
            return (Environment.GetEnvironmentVariable(variable) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(user => user.Split(new[] { ':' }, fields));
        }

        protected static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                return reader.ReadToEnd();
        }

        protected static byte[] ReadBytes(HttpListenerRequest request)
        {
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        /// <summary>One part of a multipart/form-data body: its field name, its file name (null for a text field), its bytes.</summary>
        protected class FormPart
        {
            public string Name;
            public string FileName;
            public byte[] Bytes;

            public string Text => Encoding.UTF8.GetString(Bytes);
        }

        /// <summary>The parts of a multipart/form-data request (names and texts UTF-8); null when it is not multipart.</summary>
        protected static List<FormPart> ReadMultipart(HttpListenerRequest request)
        {
            string contentType = request.ContentType ?? "";
            int at = contentType.IndexOf("boundary=", StringComparison.Ordinal);
            if (at < 0) return null;
            var parts = new List<FormPart>();
            string body = Latin1.GetString(ReadBytes(request));
            string boundary = "--" + contentType.Substring(at + 9).Trim('"');
            foreach (var part in body.Split(new[] { boundary }, StringSplitOptions.None).Skip(1))
            {
                int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0) continue;
                string head = part.Substring(0, split);
                string value = part.Substring(split + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                string fileName = HeadValue(head, "filename");
                parts.Add(new FormPart
                {
                    Name = HeadValue(head, "name"),
                    FileName = fileName == null ? null : Encoding.UTF8.GetString(Latin1.GetBytes(fileName)),
                    Bytes = Latin1.GetBytes(value),
                });
            }
            return parts;
        }

        private static string HeadValue(string head, string key)
        {
            int at = head.IndexOf(" " + key + "=\"", StringComparison.Ordinal);
            if (at < 0) return null;
            at += key.Length + 3;
            return head.Substring(at, head.IndexOf('"', at) - at);
        }

        protected static void Reply(HttpListenerContext context, string text, string contentType = "application/json", int status = 200, Encoding encoding = null)
        {
            Reply(context, (encoding ?? Encoding.UTF8).GetBytes(text ?? ""), contentType + "; charset=" + (encoding ?? Encoding.UTF8).WebName, status);
        }

        protected static void Reply(HttpListenerContext context, byte[] body, string contentType, int status = 200)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.OutputStream.Close();
        }
    }

    /// <summary>Serves the given stand-ins on http://127.0.0.1:Port/ until disposed.</summary>
    public class StandInHost : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly List<StandIn> m_standIns;
        private readonly Thread m_thread;

        public int Port { get; }

        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        public StandInHost(int port, params StandIn[] standIns)
        {
            Port = port == 0 ? FreePort() : port;
            m_standIns = standIns.OrderByDescending(s => s.Prefix.Length).ToList();
            foreach (var standIn in m_standIns) standIn.Host = this;
            m_listener.Prefixes.Add(BaseUrl);
            m_listener.Start();
            m_thread = new Thread(Serve) { IsBackground = true };
            m_thread.Start();
        }

        public T Get<T>() where T : StandIn => m_standIns.OfType<T>().First();

        public static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Dispatch(context));
            }
        }

        private void Dispatch(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                var standIn = m_standIns.FirstOrDefault(s => path.StartsWith(s.Prefix, StringComparison.OrdinalIgnoreCase));
                if (standIn == null)
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }
                lock (standIn)
                    standIn.Handle(context, path.Substring(standIn.Prefix.Length));
            }
            catch (Exception ex)
            {
                try
                {
                    var body = Encoding.UTF8.GetBytes(ex.Message);
                    context.Response.StatusCode = 500;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception) { }
            }
        }

        public void Dispose()
        {
            try { m_listener.Stop(); m_listener.Close(); } catch (Exception) { }
        }
    }
}
