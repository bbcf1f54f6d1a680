/*
 * Sends one message through a raw SMTP conversation on a TcpClient. SendMail connects to the
 * resolved server, greets with HELO, optionally runs AUTH LOGIN, then sends MAIL FROM, one RCPT TO
 * per recipient, DATA with the message's RawEmail, and QUIT. Each command is written by
 * WriteBuffer or WriteSecretBuffer and is followed by check, which reads one reply and compares
 * its leading status code. Every read and write is appended to the shared LogBuilder, and that log
 * is put into the exception thrown at the first unexpected reply.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Text;
using Dalvotra.Utils.Encoders;
using Microsoft.Win32;

namespace Dalvotra.Smtp_mailer {
	public enum MailSenderAuthenticationMethod {BasicAuthentication, None} 
	public class MailSender
	{
		/// <summary>
		/// This log is only ever appended to and never reset, so an exception's log holds every
		/// exchange made through this MailSender instance so far.
		/// </summary>
		private StringBuilder LogBuilder = new StringBuilder();
		private IPAddress SMTPServerIP
		{
			get
			{
				// The server name is resolved again on every access, and only the first address in
				// the returned list is used.
				return Dns.Resolve(SMTPServer).AddressList[0];
			}
		}
		#region My Mail server properties
		public string SMTPServer = String.Empty;
		public int SMTPServerPort = 25;
		public MailSenderAuthenticationMethod AuthenticationMethod = MailSenderAuthenticationMethod.None;
		public string Username, Password;
		#endregion

		public void SendMail(MailMessage msg)
		{
			TcpClient s = new TcpClient();
			// When the socket is closed, it waits up to one second for any unsent data before it
			// is dropped.
			s.LingerState = new LingerOption(true, 1);

			try {
				try {
					s.Connect(new IPEndPoint(SMTPServerIP, SMTPServerPort));
				} catch (Exception ex) {
					throw new MailSenderException("Tcp error connecting to server", ex); 
				}
				// The server must open with a 220 greeting before any command is sent.
				if (!check(s.GetStream(), "220")) throw new MailSenderException("SMTP error trying to connect server, Log:\r\n" + LogBuilder.ToString(), null);
				WriteBuffer(s.GetStream(), "HELO " + Environment.MachineName);
				if (!check(s.GetStream(), "250")) throw new MailSenderException("Server refused, Log:\r\n" + LogBuilder.ToString(), null);

				switch (AuthenticationMethod) {
					case MailSenderAuthenticationMethod.BasicAuthentication:
						// The Base64-encoded username is sent with AUTH LOGIN. A 334 reply is the
						// prompt for the password, and a 235 reply confirms the login.
						WriteBuffer(s.GetStream(), "AUTH LOGIN " + Encoding.ASCII.GetString(Base64.Encode(Encoding.ASCII.GetBytes(Username), false)));
						if (!check(s.GetStream(), "334")) throw new MailSenderException("User not known, log:\r\n" + LogBuilder.ToString(), null);
						// The password goes through WriteSecretBuffer, so the log shows asterisks
						// instead of its encoding.
						WriteSecretBuffer(s.GetStream(), Encoding.ASCII.GetString(Base64.Encode(Encoding.ASCII.GetBytes(Password), false)));
						if (!check(s.GetStream(), "235")) throw new MailSenderException("Authentication failed, log:\r\n" + LogBuilder.ToString(), null);
					break;

					default:
					break;
				}

				//Sender
				WriteBuffer(s.GetStream(), "MAIL FROM: <" + msg.From.Email + ">");
				if (!check(s.GetStream(), "250")) throw new MailSenderException("Server refused to send mail from the sender, Log:\r\n" + LogBuilder.ToString(), null);
			
				// To, CC and BCC recipients all get the same RCPT TO command, so the envelope does
				// not tell them apart. If the server refuses any one address, the whole send is
				// aborted.
				foreach (Recipient recipient in msg.To) {
					// /Recipients
					WriteBuffer(s.GetStream(), "RCPT TO: <" + recipient.Email + ">");
					if (!check(s.GetStream(), "250")) throw new MailSenderException("Server refused to send to recipient <" + recipient.Email + ">, Log:\r\n" + LogBuilder.ToString(), null);
				}

				//CC's to
				foreach (Recipient recipient in msg.CC) {
					WriteBuffer(s.GetStream(), "RCPT TO: <" + recipient.Email + ">");
					if (!check(s.GetStream(), "250")) throw new MailSenderException("Server refused to send to recipient <" + recipient.Email + ">, Log:\r\n" + LogBuilder.ToString(), null);
				}

				//BCC to
				foreach (Recipient recipient in msg.BCC) {
					WriteBuffer(s.GetStream(), "RCPT TO: <" + recipient.Email + ">");
					if (!check(s.GetStream(), "250")) throw new MailSenderException("Server refused to send to recipient <" + recipient.Email + ">, Log:\r\n" + LogBuilder.ToString(), null);
				}

				// Content
				WriteBuffer(s.GetStream(), "DATA");
				// From this point on, failures throw a plain Exception rather than
				// MailSenderException.
				if (!check(s.GetStream(), "354")) throw new Exception("Failed to send data, Log:\r\n" + LogBuilder.ToString());
				WriteBuffer(s.GetStream(), msg.RawEmail);
				// WriteBuffer appends CRLF, so this sends CRLF.CRLF, which ends the DATA section.
				WriteBuffer(s.GetStream(), "\r\n.");
				if (!check(s.GetStream(), "250")) throw new Exception("Failed after sending data, Log:\r\n" + LogBuilder.ToString());

				// QUIT
				WriteBuffer(s.GetStream(), "QUIT");
				if (!check(s.GetStream(), "221")) throw new Exception("Failed quiting session, Log:\r\n" + LogBuilder.ToString());
			} finally {
				// This runs on success and on every exception path, so the connection is closed
				// however the conversation ends.
				s.Close();
			}
		}
		
		/// <summary>
		/// Check if the returned string of the SMTP action begins with the expected response number
		/// If the number is not escpected throw an exception should happen eventually
		/// </summary>
		/// <param name="stream">The network stream that has to be checked</param>
		/// <param name="expectedResponse">The expected response</param>
		private bool check(NetworkStream stream, string expectedResponse)
		{
			string reply = this.ReadBuffer(stream);
			// Only the reply's first characters are compared. With an expected "250", a reply of
			// "250 OK" returns true and "550 denied" returns false.
			if(reply.Substring(0,expectedResponse.Length).Equals(expectedResponse))
				return true;
			else
				return false;
		}

		private string ReadBuffer(NetworkStream stream)
		{
			if (!stream.CanRead) return string.Empty;
			string returnval;
			byte[] buffer = new byte[1024];
			int len = stream.Read(buffer, 0, buffer.Length);
			returnval = this.StringFromBinary(buffer);
			// This appends the four-character "\r\nS:" prefix plus the len characters actually
			// received, so unused buffer bytes stay out of the log.
			LogBuilder.Append("\r\nS:" + returnval, 0, len+4);
			return returnval;
		}

		private void WriteBuffer(NetworkStream stream, byte[] data)
		{
			if (!stream.CanWrite) return;
			LogBuilder.Append("\r\nC:" + StringFromBinary(data));

			stream.Write(data, 0, data.Length);
		}
		private void WriteBuffer(NetworkStream stream, string data)
		{
			if (!stream.CanWrite) return;
			LogBuilder.Append("\r\nC:" + data);
			// Each command gets its CRLF line ending here, so callers pass bare command text.
			byte[] sendBuffer = BinaryFromString(data+"\r\n");
			stream.Write(sendBuffer, 0, sendBuffer.Length);
		}
		private void WriteSecretBuffer(NetworkStream stream, string data)
		{
			if (!stream.CanWrite) return;
			LogBuilder.Append("\r\nC:*****");
			byte[] sendBuffer = BinaryFromString(data+"\r\n");
			stream.Write(sendBuffer, 0, sendBuffer.Length);
		}
		/*
		// Used to convert a byte array to a string
		*/
		private string StringFromBinary(byte[] binary)
		{
			ASCIIEncoding ascii = new ASCIIEncoding();
			return ascii.GetString(binary);
		}

		/*
		// Used to convert a string to a byte array
		*/
		private byte[] BinaryFromString(string str)
		{
			// ASCIIEncoding turns any character above 0x7F into '?', so message text has to be
			// ASCII already to arrive unchanged.
			ASCIIEncoding ascii = new ASCIIEncoding();
			return ascii.GetBytes(str);
		}
	}


	[Serializable]
	public class MailSenderException : Exception
	{
		public MailSenderException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public MailSenderException(string message) : base(message)
		{
		}
	}
}
