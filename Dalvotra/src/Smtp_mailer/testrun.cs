/*
 * A manual test driver. It deletes old .eml files from a local drop folder, builds a message with
 * one To, one CC and one BCC recipient, and reads its HTML body from a local web server with full
 * logging. It then prints that log and sends the message through the local SMTP server using basic
 * authentication.
 */
using System;
using System.IO;
using System.Collections;
using Microsoft.Win32;


namespace Dalvotra.Smtp_mailer {
	class testrun
	{
		[STAThread]
		public static void Main() 
		{
			// Clean eml directory for new clean tests
			foreach (String file in Directory.GetFiles(@"C:\inetpub\mailroot\drop", "*.eml"))
				try {File.Delete(file);} catch {}

			ArrayList tests = new ArrayList();
			tests.Add("http://localhost/smtp-mailer-tests/html-with-background.htm");
			tests.Add("http://localhost/smtp-mailer-tests/html-with-base-image.htm");
			tests.Add("http://localhost/smtp-mailer-tests/html-with-domainrel-image.htm");
			tests.Add("http://localhost/smtp-mailer-tests/html-with-external-css.htm");
			tests.Add("http://localhost/smtp-mailer-tests/html-with-external-script.htm");
			tests.Add("http://localhost/smtp-mailer-tests/html-with-flash.htm");
			tests.Add("http://localhost/smtp-mailer-tests/html-with-image.htm");
			tests.Add("http://localhost/smtp-mailer-tests/html-with-localimage.htm");
			
			
			{
				{
					// Any failure is printed to the console instead of ending the run, and the
					// ReadLine that follows keeps the window open.
					try {
						MailMessage message = new MailMessage();
						message.From.Email = "sender@host.example";
						message.From.Name = "sender";
						message.BCC.Add("bcc_recipient@host.example", "recipient");
						message.CC.Add("cc_recipient@host.example", "recipient");
						message.To.Add("recipient@host.example", "recipient");
						message.Subject = "html-test: google";
						MailMessage.SMTPSender.SMTPServer = "127.0.0.1";
						// Both log flags are set, so the log printed afterwards covers successes
						// as well as failures of the HTML read.
						HTMLReaderOptions options = HTMLReaderOptions.IncludeEverything;
						options.Log.LogFailures = true;
						options.Log.LogSuccesses = true;
						message.ReadHTMLBody("http://127.0.0.1/smtp-mailer-tests/", options);
						
						
						System.Console.WriteLine(options.Log.Message);
						message.SendMe("127.0.0.1", MailMessage.SMTPSender.SMTPServerPort, MailSenderAuthenticationMethod.BasicAuthentication, "Test User", "<password>");
					} catch (Exception ex) {
						System.Console.Write(ex);
					}
					System.Console.ReadLine();
				}
			}
		}
	}
}
