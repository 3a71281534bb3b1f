// Stand-in for an SMTP mail server (011's mail alert commands send through SmtpClient): a plain SMTP listener on
// 127.0.0.1 (no TLS, no AUTH offered) that keeps every message it is sent, with its subject and body decoded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace StandIns
{
    /// <summary>
    /// Accepts one SMTP connection at a time on a background thread and reads its commands line by
    /// line. At the end of each DATA block it decodes the subject and body, adds the message to
    /// Messages under a lock, then calls Received.
    /// </summary>
    public class SmtpStandIn : IDisposable
    {
        public class Message
        {
            public string From;
            public List<string> To = new List<string>();
            public string Data;
            public string Subject;
            public string Body;
        }

        private readonly TcpListener m_listener;

        public List<Message> Messages { get; } = new List<Message>();

        /// <summary>Called with each message kept (StandIns.exe prints it).</summary>
        public Action<Message> Received;

        public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;

        /// <summary>Listens on port, or on a free port when it is 0.</summary>
        public SmtpStandIn(int port = 0)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = m_listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                try { using (client) Session(client.GetStream()); }
                catch (Exception) { }
            }
        }

        private void Session(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            writer.WriteLine("220 127.0.0.1 stand-in ESMTP");
            var message = new Message();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Commands are taken in any order, so RCPT or DATA before MAIL gets 250 here,
                // where an SMTP server answers 503. RSET also gets 250 without clearing the
                // recipients already gathered, while an SMTP server's RSET discards them.
                string verb = line.Split(' ')[0].ToUpperInvariant();
                if (verb == "EHLO") { writer.WriteLine("250-127.0.0.1"); writer.WriteLine("250 8BITMIME"); }
                else if (verb == "MAIL") { message = new Message { From = Address(line) }; writer.WriteLine("250 OK"); }
                else if (verb == "RCPT") { message.To.Add(Address(line)); writer.WriteLine("250 OK"); }
                else if (verb == "DATA")
                {
                    writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                    var data = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".") data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                    message.Data = data.ToString();
                    Decode(message);
                    lock (Messages) Messages.Add(message);
                    Received?.Invoke(message);
                    writer.WriteLine("250 OK");
                }
                else if (verb == "QUIT") { writer.WriteLine("221 Bye"); return; }
                else if (verb == "HELO" || verb == "RSET" || verb == "NOOP") writer.WriteLine("250 OK");
                else writer.WriteLine("502 Command not implemented");
            }
        }

        private static string Address(string line) => Regex.Match(line, "<([^>]*)>").Groups[1].Value;

        /// <summary>Subject (encoded words B/Q) and body (base64, quoted-printable or as sent) of a single-part message.</summary>
        private static void Decode(Message message)
        {
            int split = message.Data.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string head = Regex.Replace(message.Data.Substring(0, split), @"\r\n[ \t]+", " ");
            string body = message.Data.Substring(split + 4);
            string Header(string name) => Regex.Match(head, "^" + name + @":[ \t]*(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            Encoding charset = Charset(Regex.Match(Header("Content-Type"), @"charset=""?([\w-]+)", RegexOptions.IgnoreCase).Groups[1].Value);
            string transfer = Header("Content-Transfer-Encoding").ToLowerInvariant();
            message.Body = transfer == "base64" ? charset.GetString(Convert.FromBase64String(body.Replace("\r\n", "")))
                : transfer == "quoted-printable" ? charset.GetString(QuotedPrintable(Regex.Replace(body, "=\r\n", ""), false))
                : body;
            message.Subject = Regex.Replace(Header("Subject"), @"=\?([\w-]+)\?([BbQq])\?([^?]*)\?=\s*", m => Charset(m.Groups[1].Value).GetString(
                m.Groups[2].Value.ToUpperInvariant() == "B" ? Convert.FromBase64String(m.Groups[3].Value) : QuotedPrintable(m.Groups[3].Value, true)));
        }

        private static Encoding Charset(string name) => string.IsNullOrEmpty(name) ? Encoding.ASCII : Encoding.GetEncoding(name);

        private static byte[] QuotedPrintable(string text, bool underscoreIsSpace)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2])) { bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16)); i += 2; }
                else bytes.AddRange(Encoding.UTF8.GetBytes(underscoreIsSpace && text[i] == '_' ? " " : text[i].ToString()));
            }
            return bytes.ToArray();
        }

        public void Dispose()
        {
            try { m_listener.Stop(); } catch (Exception) { }
        }
    }
}
