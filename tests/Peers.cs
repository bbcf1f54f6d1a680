/*
 * Small local servers and MIME helpers for the tests. SmtpPeer listens on a loopback port the
 * system picks, serves one SMTP client at a time on a background thread, and records each command
 * line and each DATA message for tests to inspect. WebPeer does the same for HTTP, serving the
 * Files dictionary or echoing a POST body. Disposing either one stops its listener, and the
 * exception the blocked accept call then throws ends its thread. Mime pulls one part's body out of
 * raw message text and decodes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tests
{
    /// <summary>An SMTP peer for the tests: records what the client sends, refuses what it is told to.</summary>
    class SmtpPeer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free loopback port, and Port reads the port chosen once
        /// Start has run.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Commands = new List<string>();
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// The default prefix is a NUL character, which SMTP command lines do not begin with, so
        /// nothing is refused unless a test sets this. For example, "RCPT TO: &lt;unknown" refuses
        /// only that recipient.
        /// </summary>
        public string RefusePrefix = "\0";
        public string Password;
        /// <summary>
        /// Incremented only when ReadLine returns null, meaning the client closed the connection
        /// without sending QUIT.
        /// </summary>
        public int Closed;

        public SmtpPeer()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        void Accept()
        {
            try
            {
                // Each connection is served to the end before the next is accepted. Stop in
                // Dispose makes the blocked AcceptTcpClient throw SocketException, which ends the
                // loop.
                while (true)
                    using (TcpClient client = _listener.AcceptTcpClient())
                        Serve(new StreamReader(client.GetStream(), Encoding.ASCII), new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true });
            }
            catch (SocketException) { }
        }

        void Serve(StreamReader reader, StreamWriter writer)
        {
            writer.WriteLine("220 test peer");
            string line, last = "";
            while ((line = reader.ReadLine()) != null)
            {
                lock (this) Commands.Add(line);
                // The AUTH branches below overwrite this reply, but DATA keeps it. So the reply
                // sent after a message is 250 unless the DATA line itself matches the prefix.
                string reply = line.StartsWith(RefusePrefix, StringComparison.Ordinal) ? "550 refused" : "250 OK";
                // The line after AUTH LOGIN is the base64 password, and it gets 235 only if it
                // decodes to Password, otherwise 535. AUTH LOGIN itself is answered with a 334
                // prompt.
                if (last.StartsWith("AUTH LOGIN")) reply = Encoding.ASCII.GetString(Convert.FromBase64String(line)) == Password ? "235 OK" : "535 bad password";
                else if (line.StartsWith("AUTH LOGIN")) reply = "334 UGFzc3dvcmQ6";
                else if (line == "DATA")
                {
                    writer.WriteLine("354 go on");
                    StringBuilder message = new StringBuilder();
                    while ((line = reader.ReadLine()) != ".") message.Append(line).Append("\r\n");
                    lock (this) Messages.Add(message.ToString());
                }
                else if (line == "QUIT") { writer.WriteLine("221 bye"); return; }
                writer.WriteLine(reply);
                last = line;
            }
            Closed++;
        }

        public void Dispose() { _listener.Stop(); }
    }

    /// <summary>A web server for the tests: serves the given files, and echoes a POST's body into a page.</summary>
    class WebPeer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        public readonly string Root;

        public WebPeer()
        {
            // A TcpListener on port 0 is used only to learn a free port. It is released so
            // HttpListener can take that port under the Root prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Root);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = _listener.GetContext();
                    // The path is trimmed of its leading slash to match Files keys, so Root +
                    // "pages/page.htm" is looked up as "pages/page.htm".
                    string path = context.Request.Url.AbsolutePath.TrimStart('/'), body;
                    // A POST to any path comes back as a page with the raw request body in a
                    // paragraph, so tests can see how the form data was encoded.
                    if (context.Request.HttpMethod == "POST")
                        body = "<html><body><p>" + new StreamReader(context.Request.InputStream).ReadToEnd() + "</p></body></html>";
                    else if (!Files.TryGetValue(path, out body))
                        context.Response.StatusCode = 404;
                    // A missing file leaves body null, so the 404 goes out with an empty text/html
                    // body.
                    byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                    context.Response.ContentType = "text/html";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
            catch (HttpListenerException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose() { _listener.Close(); }
    }

    static class Mime
    {
        /// <summary>The body of the first MIME part whose headers hold the given text.</summary>
        public static string Part(string message, string header)
        {
            // The part's body starts after the first blank line that follows the header text, and
            // ends at the blank line before the next boundary or at the trimmed end of the
            // message. For example, with "H: x\r\n\r\nbody\r\n\r\n--b" and "H:", the blank line is
            // at 4, so start is 8, end is 12, and the result is "body". If the header is absent,
            // IndexOf gets a start of -1 and throws.
            int start = message.IndexOf("\r\n\r\n", message.IndexOf(header)) + 4;
            int end = message.IndexOf("\r\n\r\n--", start);
            return message.Substring(start, (end < 0 ? message.TrimEnd().Length : end) - start);
        }

        public static string QuotedPrintable(string text)
        {
            MemoryStream bytes = new MemoryStream();
            // Soft line breaks "=\r\n" are dropped first. Each "=XX" then becomes that byte and
            // any other character its low byte, and the bytes are read as UTF-8, so "=C3=BC" gives
            // "ü". An "=" not followed by two hex digits matches neither branch and is skipped.
            foreach (Match m in Regex.Matches(text.Replace("=\r\n", ""), "=([0-9a-fA-F]{2})|[^=]"))
                bytes.WriteByte(m.Groups[1].Success ? Convert.ToByte(m.Groups[1].Value, 16) : (byte)m.Value[0]);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        /// <summary>
        /// Convert.FromBase64String ignores whitespace, so bodies wrapped over several lines decode
        /// without joining.
        /// </summary>
        public static string Base64(string text) { return Encoding.UTF8.GetString(Convert.FromBase64String(text)); }
    }
}
