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

        public abstract void Handle(HttpListenerContext context, string path);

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
