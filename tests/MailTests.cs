/*
 * Exercises a mail message type from end to end. It builds MIME text from bodies, attachments and
 * includes, sends over SMTP to a local SmtpPeer, writes batch files, and pulls HTML pages and
 * their resources from a local WebPeer. Most tests start from Message(), read the encoded result
 * through Raw, and check single parts with the Mime helpers, which undo quoted-printable and
 * base64 so the content can be compared as text. Tests that send mail poll the peer's lists with
 * short sleeps, since the peer records on its own thread.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Dalvotra.Smtp_mailer;
using Dalvotra.Utils.Mail;
using Xunit;

namespace Tests
{
    public class MailTests
    {
        /// <summary>
        /// Minimal message that every test starts from: a sender, one To recipient, a subject and a
        /// plain body. Tests add CC, BCC, HTML or parts on top of it.
        /// </summary>
        static MailMessage Message()
        {
            MailMessage msg = new MailMessage();
            msg.From = new EmailAccount("Sender", "sender@host.example");
            msg.To.Add("to@host.example", "To");
            msg.Subject = "Subject";
            msg.Body = "plain body";
            return msg;
        }

        /// <summary>
        /// RawEmail holds the whole encoded message. ASCII is enough to read it, because the
        /// non-ASCII text the tests put in comes back only after the Mime helpers undo the transfer
        /// encoding.
        /// </summary>
        static string Raw(MailMessage msg) { return Encoding.ASCII.GetString(msg.RawEmail); }

        [Fact]
        public void PlainHtmlAndAttachmentBecomePartsThatDecodeBack()
        {
            string file = Path.GetTempFileName();
            // The non-ASCII characters and a run of 120 characters make the attachment's base64
            // carry UTF-8 bytes and wrap onto several lines.
            File.WriteAllText(file, "attached ünïcode text, long enough to wrap: " + new string('x', 120));
            MailMessage msg = Message();
            msg.Body = "plain body, ümlaut";
            msg.HTMLBody = "<p>html body</p>";
            msg.Attachments.Add(file);
            msg.Includes.Add("inc", file);
            // Raw is called a second time below and the Content-ID must still appear once, so
            // building RawEmail twice does not repeat the include.
            string raw = Raw(msg);
            Assert.Contains("Content-Type: Multipart/Mixed", raw);
            Assert.Contains("MIME-Version: 1.0\r\n", raw);
            Assert.Single(Regex.Matches(Raw(msg), "Content-ID: <inc>").Cast<Match>());
            // With ShareBoundary set, a MimeContent switched to multipart encoding carries a
            // boundary= parameter in its own content.
            MimeContent shared = new MimeContent { ShareBoundary = true };
            shared.TransportEncoding = EncodingType.Multipart;
            Assert.Contains("boundary=", Encoding.ASCII.GetString(shared.Content));
            // The plain part's Content-Type is folded, with charset on a tab-indented continuation
            // line, so the search text includes the fold. Decoding the part's quoted-printable
            // body gives back the UTF-8 text.
            Assert.Equal("plain body, ümlaut", Mime.QuotedPrintable(Mime.Part(raw, "text/plain;\r\n\tcharset")));
            Assert.Equal("<p>html body</p>", Mime.QuotedPrintable(Mime.Part(raw, "text/html")));
            string attachment = Mime.Part(raw, "filename=\"" + Path.GetFileName(file) + "\"");
            // The base64 body must be wrapped. Convert.FromBase64String skips the CRLFs when
            // Mime.Base64 decodes it, so the text still matches the file.
            Assert.Contains("\r\n", attachment);
            Assert.Equal(File.ReadAllText(file), Mime.Base64(attachment));
        }

        [Fact]
        public void SendMeSpeaksSmtpWithAuthLoginToEveryRecipient()
        {
            // The peer accepts only this password, so the AUTH LOGIN exchange must send it intact,
            // space included.
            using (SmtpPeer peer = new SmtpPeer { Password = "pass word" })
            {
                MailMessage msg = Message();
                msg.CC.Add("cc@host.example", "CC");
                msg.BCC.Add("bcc@host.example", "BCC");
                msg.CustomHeaders["X-Custom"] = "custom value";
                msg.Priority = MailPriority.High;
                msg.SendMe("127.0.0.1", peer.Port, MailSenderAuthenticationMethod.BasicAuthentication, "user", "pass word");
                // AUTH LOGIN carries the base64 user name on the same line, and the password
                // follows on the next line.
                Assert.Contains("AUTH LOGIN " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user")), peer.Commands);
                // Recipients are announced in To, CC, BCC order, each with its own RCPT command.
                Assert.Equal(new[] { "RCPT TO: <to@host.example>", "RCPT TO: <cc@host.example>", "RCPT TO: <bcc@host.example>" }, peer.Commands.Where(c => c.StartsWith("RCPT")));
                string sent = peer.Messages.Single();
                Assert.Contains("X-Custom: custom value\r\n", sent);
                Assert.Contains("X-Priority: 1\r\n", sent);
                // BCC gets an RCPT command but must not appear anywhere in the message text.
                Assert.DoesNotContain("bcc@host.example", sent);
            }
        }

        [Fact]
        public void ARefusingServerGivesMailSenderException()
        {
            using (SmtpPeer peer = new SmtpPeer { Password = "right", RefusePrefix = "RCPT TO: <unknown" })
            {
                // With the wrong password the peer answers 535, and SendMe throws
                // MailSenderException.
                Assert.Throws<MailSenderException>(() => Message().SendMe("127.0.0.1", peer.Port, MailSenderAuthenticationMethod.BasicAuthentication, "user", "wrong"));
                // The peer serves on its own thread, so this waits up to 20 × 50 ms for it to see
                // the connection close without QUIT. The peer serves one session at a time, so the
                // next send also waits for this one to end.
                for (int i = 0; i < 20 && peer.Closed == 0; i++) Thread.Sleep(50);
                Assert.Equal(1, peer.Closed);
                MailMessage msg = Message();
                msg.To.Add("unknown@host.example");
                // The added recipient matches RefusePrefix and gets 550, which again throws, and
                // no DATA message is recorded. This call omits the authentication arguments.
                Assert.Throws<MailSenderException>(() => msg.SendMe("127.0.0.1", peer.Port));
                Assert.Empty(peer.Messages);
            }
        }

        [Fact]
        public void SendToSendsOneMessageEachAndSendMeAsyncUsesTheDefaultSender()
        {
            using (SmtpPeer peer = new SmtpPeer())
            {
                // SMTPSender is static, so the server and port set here apply to SendTo and
                // SendMeAsync without being passed.
                MailMessage.SMTPSender.SMTPServer = "127.0.0.1";
                MailMessage.SMTPSender.SMTPServerPort = peer.Port;
                MailMessage msg = Message();
                msg.Attachments.Add(Path.GetTempFileName());
                // SendTo makes one SMTP message per address, each with that single address in its
                // To header.
                msg.SendTo(new[] { "one@host.example", "two@host.example" });
                Assert.Equal(2, peer.Messages.Count);
                Assert.Contains("To: two@host.example", peer.Messages[1]);
                // The second message still holds exactly one attachment, so sending to several
                // addresses does not add the attachment again.
                Assert.Single(Regex.Matches(peer.Messages[1], "Content-Disposition: attachment").Cast<Match>());
                // SendMeAsync returns before delivery, so the loop waits up to 100 × 50 ms for the
                // third message to arrive.
                Message().SendMeAsync();
                for (int i = 0; i < 100 && peer.Messages.Count < 3; i++) Thread.Sleep(50);
                Assert.Equal(3, peer.Messages.Count);
            }
        }

        [Fact]
        public void BatchMeWritesReceiversAndSenderBeforeTheMessage()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            MailMessage msg = Message();
            msg.BCC.Add("bcc@host.example");
            msg.BatchMe(dir);
            string written = File.ReadAllText(Directory.GetFiles(dir, "*.eml").Single());
            // The envelope comes first and has no space after each colon: one X-Receiver line per
            // recipient, To then BCC, then X-Sender, then the From header.
            Assert.StartsWith("X-Receiver:to@host.example\r\nX-Receiver:bcc@host.example\r\nX-Sender:sender@host.example\r\nFrom: ", written);
            // Assert.Throws needs the exact type, so a missing directory must raise a plain
            // Exception rather than a subclass.
            Assert.Throws<Exception>(() => msg.BatchMe(Path.Combine(dir, "missing")));
        }

        [Fact]
        public void ReadHtmlBodyIncludesImagesScriptsAndStyleSheetsAndMakesLinksAbsolute()
        {
            using (WebPeer web = new WebPeer())
            {
                web.Files["pages/page.htm"] = "<html><head><link rel=\"stylesheet\" href=\"style.css\"><script>var y = 2;</script><script src=\"/script.js\"></script></head>" +
                    "<body background=\"back.gif\"><p>Grüße Zoë €</p><img src=\"image.gif\"><a href=\"other.htm\">other</a><form></form><form action=\"post.aspx\"></form></body></html>";
                web.Files["pages/style.css"] = "p { color: red }";
                web.Files["script.js"] = "var x = 1;";
                web.Files["pages/image.gif"] = "GIF89a";
                web.Files["pages/back.gif"] = "GIF89a back";
                MailMessage msg = Message();
                // IncludeEverything pulls stylesheets, scripts and images into the message.
                // Logging both successes and failures lets the counts and the log text be checked.
                HTMLReaderOptions options = HTMLReaderOptions.IncludeEverything;
                options.Log.LogSuccesses = options.Log.LogFailures = true;
                msg.ReadHTMLBody(web.Root + "pages/page.htm", options);
                Assert.Equal(6, options.Log.Successes);
                Assert.Equal(0, options.Log.Failures);
                // The script path /script.js starts with a slash, so it resolves against the host
                // root rather than the page's pages/ folder.
                Assert.Contains("included script '" + web.Root + "script.js'", options.Log.Message);
                Assert.Contains("<p>Grüße Zoë €</p>", msg.HTMLBody);
                // Included resources are referred to by cid: links. The remaining relative link
                // and form action become absolute URLs under the pages/ folder.
                foreach (string reference in new[] { "href=\"cid:style", "src=\"cid:script", "background=\"cid:image", "src=\"cid:image",
                    "href=\"" + web.Root + "pages/other.htm\"", "action=\"" + web.Root + "pages/post.aspx\"" })
                    Assert.Contains(reference, msg.HTMLBody);
                string raw = Raw(msg);
                // The included parts make the message multipart/related, and the stylesheet part
                // decodes back to the CSS that was served.
                Assert.Contains("Content-Type: Multipart/related", raw);
                Assert.Equal("p { color: red }", Mime.Base64(Mime.Part(raw, "Content-ID: <style")));
            }
        }

        [Fact]
        public void HtmlIsReadByPostAndXhtmlWithItsIncludes()
        {
            using (WebPeer web = new WebPeer())
            {
                MailMessage msg = Message();
                // Passing a Hashtable makes ReadHTMLBody POST the values. The peer echoes the
                // request body, which shows the space and the ampersand percent-encoded.
                msg.ReadHTMLBody(web.Root + "form", new Hashtable { { "name", "a b&c" } });
                Assert.Contains("name=a%20b%26c", msg.HTMLBody);

                web.Files["x/page.xhtml"] = "<html><body><img src=\"image.gif\"/></body></html>";
                web.Files["x/image.gif"] = "GIF89a";
                msg.ReadXHTMLBody(web.Root + "x/page.xhtml");
                // The image in the XHTML page is included under the content id include0, and its
                // part carries the bytes that were served.
                Assert.Contains("src=\"cid:include0\"", msg.HTMLBody);
                Assert.Equal("GIF89a", Mime.Base64(Mime.Part(Raw(msg), "Content-ID: <include0>")));
            }
        }

        [Fact]
        public void AttachmentsAndIncludesAreReadFromUrlsAndStreams()
        {
            using (WebPeer web = new WebPeer())
            {
                web.Files["files/report.txt"] = "report text";
                MailMessage msg = Message();
                // The URL's last segment, report.txt, becomes the attachment's file name.
                // ReadInclude takes the content id and the file name, and reads the data from the
                // stream.
                msg.ReadAttachment(web.Root + "files/report.txt");
                msg.ReadInclude("logo", "logo.gif", new MemoryStream(Encoding.ASCII.GetBytes("GIF89a logo")));
                string raw = Raw(msg);
                Assert.Equal("report text", Mime.Base64(Mime.Part(raw, "filename=\"report.txt\"")));
                Assert.Equal("GIF89a logo", Mime.Base64(Mime.Part(raw, "Content-ID: <logo>")));
            }
        }
    }
}
