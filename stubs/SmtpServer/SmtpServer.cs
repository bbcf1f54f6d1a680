// Stand-in for the mail server of the original (IIS's SMTP service), which can't be had here.
// Answers what Dalvotra.Smtp_mailer's MailSender sends: greeting 220; HELO 250; AUTH LOGIN 334, then 235
// for the password line; MAIL FROM and RCPT TO 250; DATA 354, the message up to the lone dot, 250; QUIT 221.
// Each message is written, as received, into the drop folder as an .eml file.
// Usage: mono SmtpServer.exe [address] [port] [drop folder]; defaults 127.0.0.1 25 C:\inetpub\mailroot\drop
// (on Linux a folder of that literal name under the working folder, the one testrun empties).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class SmtpServer
{
    static string Drop;

    static void Main(string[] args)
    {
        IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
        int port = args.Length > 1 ? int.Parse(args[1]) : 25;
        Drop = args.Length > 2 ? args[2] : @"C:\inetpub\mailroot\drop";
        Directory.CreateDirectory(Drop);
        TcpListener listener = new TcpListener(address, port);
        listener.Start();
        Console.WriteLine("SMTP stand-in on {0}:{1}, dropping into {2}", address, port, Path.GetFullPath(Drop));
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)).Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
            StreamReader reader = new StreamReader(stream, latin1);
            StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            writer.WriteLine("220 localhost SMTP stand-in ready");
            bool password = false;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string command = line.ToUpperInvariant();
                if (password) { password = false; writer.WriteLine("235 Authentication successful"); }
                else if (command.StartsWith("AUTH LOGIN")) { password = true; writer.WriteLine("334 UGFzc3dvcmQ6"); }
                else if (command.StartsWith("DATA"))
                {
                    writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                    StringBuilder message = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".")
                        message.Append(line).Append("\r\n");
                    string file = Path.Combine(Drop, DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N") + ".eml");
                    File.WriteAllText(file, message.ToString(), latin1);
                    writer.WriteLine("250 Queued as " + Path.GetFileName(file));
                }
                else if (command.StartsWith("QUIT")) { writer.WriteLine("221 Bye"); break; }
                else if (command.StartsWith("HELO") || command.StartsWith("MAIL FROM") || command.StartsWith("RCPT TO")) writer.WriteLine("250 OK");
                else writer.WriteLine("502 Command not implemented");
            }
        }
    }
}
