using System;
using System.Collections;
using System.Text;
using System.Net.Sockets;
using System.IO;

using Dalvotra.Utils;

namespace Dalvotra.Smtp_mailer{
	/// <summary>
	/// Writes mail messages as files into a mail server's pickup directory.
	/// </summary>
	public class MailPickup{

		/// <summary>
		/// Opens the IIS-server mailpickup dir.
		/// </summary>
		/// <param name="msg"></param>
		public void WriteToDir(MailMessage msg, string path){
			// "c:\\inetpub\\mailroot\\pickup\\" is the default folder on 
			// IIS5 for placing outgoing messages.
			string pickup_dir = path;

			// First be sure that the right path syntax was provided by the caller
			if (pickup_dir.LastIndexOf("\\") != pickup_dir.Length - 1) {
				// A trailing backslash is added if missing, so the file name can be appended
				// directly.
				pickup_dir += "\\";
			}

			// Check to be sure the directory structure exists before trying to 
			// create a file there.
			if (!Directory.Exists(pickup_dir)) {
				// The directory must exist beforehand; it is not created here.
				throw new Exception("pickup dir does not exists");
			}

			// The file is created before anything is written; if writing later throws, the file
			// stays in the folder, possibly incomplete, and the stream is closed.
			FileStream fs = File.Create(pickup_dir+createFileName());
			try{

				IEnumerator toEnum=msg.To.GetEnumerator();
				IEnumerator ccEnum=msg.CC.GetEnumerator();
				IEnumerator bccEnum=msg.BCC.GetEnumerator();

				//Windows XP scheint wirklich nur auf die Headers zu schauen.
				while(toEnum.MoveNext()){
					// To, CC and BCC recipients all become X-Receiver lines in front of the raw
					// message.
					WriteBuffer(fs,"X-Receiver:"+((Recipient)toEnum.Current).Email);
				}
				while(ccEnum.MoveNext()){
					WriteBuffer(fs,"X-Receiver:"+((Recipient)ccEnum.Current).Email);
				}
				while(bccEnum.MoveNext()){
					WriteBuffer(fs,"X-Receiver:"+((Recipient)bccEnum.Current).Email);
				}

				WriteBuffer(fs,"X-Sender:"+msg.From.Email);

				// The raw message follows the envelope lines, followed by one more CR LF.
				WriteBuffer(fs,msg.RawEmail);
			}finally{
				fs.Close();
			}
		}

		/// <summary>
		/// Opens the IIS-server mailpickup dir.
		/// </summary>
		/// <param name="msg"></param>
		public void WriteToDir(MailMessage msg){
			// Uses the fixed default IIS pickup folder.
			this.WriteToDir(msg,"c:\\inetpub\\mailroot\\pickup\\");
		}

		/// <summary>
		/// Makes a unique name for the mail file that will be written in the dir
		/// </summary>
		/// <returns></returns>
		private string createFileName(){
			// Each call seeds its Random from a new Guid, so calls in quick succession get
			// different names.
			Random rnd=new Random(Guid.NewGuid().GetHashCode());
			System.Text.StringBuilder sb=new System.Text.StringBuilder("");
			for(int i=5;i>0;i--){
				sb.Append(rnd.Next().ToString("x",System.Globalization.CultureInfo.InvariantCulture));
			}
			return sb.ToString()+".eml";
		}

		/// <summary>
		/// Turns a string into a binary string
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		private byte[] BinaryFromString(string str){
			System.Text.ASCIIEncoding enc=new System.Text.ASCIIEncoding();
			// ASCII encoding turns any non-ASCII character into '?'.
			return enc.GetBytes(str);
		}

		/// <summary>
		/// Writes a raw binary buffer to the stream
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="data"></param>
		private void WriteBuffer(Stream stream, byte[] data){
			if(!stream.CanWrite) return;
			stream.Write(data,0,data.Length);
		}

		/// <summary>
		/// Writes a raw string to the stream
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="data"></param>
		private void WriteBuffer(Stream stream, string data){
			if(!stream.CanWrite) return;
			// Every string write ends with CR LF.
			byte[] buffer=this.BinaryFromString(data+"\r\n");
			stream.Write(buffer,0,buffer.Length);
		}
	}
}
