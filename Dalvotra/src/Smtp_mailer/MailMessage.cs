namespace Dalvotra.Smtp_mailer
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Text;
	using System.Net.Sockets;
	using System.Threading;
	using System.Xml;
	using mshtml;
	using System.Runtime.InteropServices;

	using Encoding=System.Text.Encoding;
	using Dalvotra.Utils;
	using Dalvotra.Utils.Encoders;
	using Dalvotra.Utils.Mail;
	using Dalvotra.Utils.Web;


	/// <summary>
	/// A simple class for constructing and delivering MIME mail messages using SMTP.
	/// </summary>
	public class MailMessage
	{
		/// <summary>
		/// The default settings for delivering SMTP mail messages
		/// </summary>
		public static MailSender SMTPSender = new MailSender();

		/// <summary>
		/// Addresses to which to send the email
		/// </summary>
		public RecipientList To { get{ return _To; } set{ _To = value; } } private RecipientList _To = new RecipientList();

		/// <summary>
		/// Addresses to which to carbon copy the email
		/// </summary>
		public RecipientList CC { get{ return _CC; } set{ _CC = value; } } private RecipientList _CC = new RecipientList();

		/// <summary>
		/// Addresses to which to blind carbon copy the email
		/// </summary>
		public RecipientList BCC { get{ return _BCC; } set{ _BCC = value; } } private RecipientList _BCC = new RecipientList();

		/// <summary>
		/// Address from which to send the email
		/// </summary>
		public EmailAccount From { get{ return _From; } set{ _From = value; } } private EmailAccount _From = new EmailAccount("","");
		
		///<summary>
		/// Time of message
		///</summary>
		public DateTime Time { get{return _Time;} set{_Time = value;} }private DateTime _Time = DateTime.Now;

		/// <summary>
		/// Custom RFC822 Headers
		/// </summary>
		public Hashtable CustomHeaders {get{return _CustomHeaders;} set{_CustomHeaders = value;} } private Hashtable _CustomHeaders = new Hashtable();

		/// <summary>
		/// Priority of the mail message
		/// </summary>
		public MailPriority Priority {get{return _Priority;} set{_Priority = value;}} private MailPriority _Priority = MailPriority.Normal;

		/// <summary>
		/// Subject of the email
		/// </summary>
		public string Subject{get{ return _Subject; } set{ _Subject = value; } } private string _Subject = string.Empty;
		
		/// <summary>
		/// HTML version of the email body
		/// </summary>
		public string HTMLBody{get{ return _HTMLBody; } set{ _HTMLBody = value; } } private string _HTMLBody = string.Empty;

		/// <summary>
		/// The top-level body of the email message
		/// </summary>
		public string Body{get{ return _Body; } set{ _Body = value; } } private string _Body = string.Empty;
		private string Mailer = "Dalvotra smtp-mailer v1.3";

		private Encoding _Encoding = System.Text.Encoding.Default;

		/// <summary>File Attachments collection</summary>
		public AttachmentList Attachments{get{ return _Attachments; } set{ _Attachments = value; } } private AttachmentList _Attachments = new AttachmentList();

		/// <summary>includes Collection</summary>
		public IncludeList Includes{get{ return _Includes; } set{ _Includes = value; } } private IncludeList _Includes = new IncludeList();

		private Hashtable _PreReadAttachments = new Hashtable();
		private Hashtable _PreReadIncludes = new Hashtable();

		internal byte[] RawEmail
		{
			get
			{
				return makeEmail();
			}
		}

		private byte[] makeEmail()
		{
			MimeContent mimeTree = new MimeContent();

			StringBuilder mimeHeaders = new StringBuilder();

			if(this.From.Name.Length != 0)
				mimeHeaders.AppendFormat("From: =?{0}?Q?{1}?= <{2}>\r\n",_Encoding.BodyName,QuotedPrintable.Encode(this.From.Name,_Encoding,true,false),HeaderText(this.From.Email));
			else
				mimeHeaders.AppendFormat("From: {0}\r\n", HeaderText(this.From.Email));

			mimeHeaders.AppendFormat("Date: {0}\r\n", SMTPDate(this.Time));

			if(this.Subject.Length != 0)
				mimeHeaders.AppendFormat("Subject: =?{0}?Q?{1}?=\r\n",_Encoding.BodyName,QuotedPrintable.Encode(this.Subject,_Encoding,true,false));
			else
				mimeHeaders.AppendFormat("Subject: \r\n");

			foreach(Recipient recipient in this.To)
				if(recipient.Name.Length != 0)
					mimeHeaders.AppendFormat("To: =?{0}?Q?{1}?= <{2}>\r\n",_Encoding.BodyName,QuotedPrintable.Encode(recipient.Name,_Encoding,true,false),HeaderText(recipient.Email));
				else
					mimeHeaders.AppendFormat("To: {0}\r\n", HeaderText(recipient.Email));

			foreach(Recipient recipient in this.CC)
				if(recipient.Name != string.Empty)
					mimeHeaders.AppendFormat("CC: =?{0}?Q?{1}?= <{2}>\r\n",_Encoding.BodyName,QuotedPrintable.Encode(recipient.Name,_Encoding,true,false),HeaderText(recipient.Email));
				else
					mimeHeaders.AppendFormat("CC: {0}\r\n", HeaderText(recipient.Email));

			foreach(string key in CustomHeaders.Keys)
				mimeHeaders.AppendFormat("{0}: {1}\r\n",HeaderText(key), HeaderText(CustomHeaders[key].ToString()));

			if(this.From.Company != null)
				mimeHeaders.AppendFormat("X-Company: {0}\r\n", HeaderText(From.Company));
			
			mimeHeaders.AppendFormat("X-Mailer: {0}\r\n", Mailer);
			mimeHeaders.AppendFormat("X-Priority: {0}\r\n", (int)this.Priority);
			mimeHeaders.AppendFormat("MIME-Version: {0}\r\n", "1.0");
			
			// Each build works on copies of what was read, so building again, or on two threads at
			// once, adds nothing to them.
			Hashtable preReadAttachments = (Hashtable)_PreReadAttachments.Clone();
			Hashtable preReadIncludes = (Hashtable)_PreReadIncludes.Clone();
			foreach(string fileName in Attachments)
			{
				string preferredKey = fileName.Substring(fileName.LastIndexOfAny(new Char[]{'\\', '/'}) + 1);
				byte[] encodedAttachment;
				using(FileStream attachmentStream = System.IO.File.OpenRead(fileName))
					encodedAttachment = Base64.Encode(attachmentStream, true);
				while(preReadAttachments.ContainsKey(preferredKey))
						preferredKey = "_" + preferredKey;
				preReadAttachments.Add(preferredKey, encodedAttachment);
			}

			foreach(String[] includefile in Includes)
			{
				string fileName = includefile[1];
				string includeKey = includefile[0];

				string nameOnly = fileName.Substring(fileName.LastIndexOfAny(new Char[]{'\\', '/'}) + 1);
				byte[] encodedAttachment;
				using(Stream attachmentStream = System.IO.File.OpenRead(fileName))
					encodedAttachment = Base64.Encode(attachmentStream, true);
				preReadIncludes[new string[]{includeKey, nameOnly}] = encodedAttachment;
			}

			if(preReadAttachments.Keys.Count > 0)
			{
				mimeTree.ContentType = "Multipart/Mixed";
				mimeTree.TransportEncoding = EncodingType.Multipart;
				foreach(DictionaryEntry f in preReadAttachments)
				{
					string nameOnly = (string)f.Key;
					string extension = nameOnly.Substring(nameOnly.LastIndexOf(".") + 1);

					byte[] encodedAttachment = (byte[])f.Value;
					MimeContent attachment = mimeTree.addMimeChild();
					attachment.Content = encodedAttachment;
					attachment.ContentType = MimeHelper.MimeTypeFromExtension(extension);
					attachment.TransportEncoding = EncodingType.Base64;
					attachment.ContentTypeDescription.Add("name", nameOnly);
					attachment.Disposition = "attachment";
					attachment.DispositionDescription.Add("filename", (nameOnly.Trim() == string.Empty ? "attachment" : nameOnly));
				}
				mimeTree = mimeTree.addMimeChild();
			}
			
			if(preReadIncludes.Keys.Count > 0)
			{
				mimeTree.ContentType = "Multipart/related";
				mimeTree.ContentTypeDescription.Add("type", "multipart/alternative");
				mimeTree.TransportEncoding = EncodingType.Multipart;
				foreach(DictionaryEntry f in preReadIncludes)
				{
					string extension = "";
					string nameOnly = ((string[])f.Key)[1];
					string idKey = ((string[])f.Key)[0];

					int p = nameOnly.LastIndexOf(".") + 1;
					if (p > 0)
					{
						extension = nameOnly.Substring(p);
						// Trim the extension off
						nameOnly = nameOnly.Substring(0,p - 1);
					}

					byte[] encodedAttachment = (byte[])f.Value;
					MimeContent include = mimeTree.addMimeChild();
					include.Content = encodedAttachment;
					include.ContentType = MimeHelper.SafeMimeTypeFromExtension(extension);
					include.TransportEncoding = EncodingType.Base64;
					include.ContentTypeDescription.Add("name", (nameOnly.Trim().Length == 0 ? "include" : nameOnly ));
					include.ContentID = idKey;
				}
				mimeTree = mimeTree.addMimeChild();
			}
			
			if(HTMLBody != string.Empty)
			{
				mimeTree.ContentType = "Multipart/Alternative";
				mimeTree.TransportEncoding = EncodingType.Multipart;
				MimeContent HTMLBodyMIME = mimeTree.addMimeChild();
				HTMLBodyMIME.ContentType = "text/html";
				HTMLBodyMIME.ContentTypeDescription.Add("charset",_Encoding.BodyName);
				HTMLBodyMIME.TransportEncoding = EncodingType.QuotedPrintable;
				HTMLBodyMIME.Content = QuotedPrintable.Encode(HTMLBody,_Encoding, true);
				
				MimeContent TextBodyMIME = mimeTree.addMimeChild();
				TextBodyMIME.ContentType = "text/plain";
				TextBodyMIME.ContentTypeDescription.Add("charset",_Encoding.BodyName);
				TextBodyMIME.TransportEncoding = EncodingType.QuotedPrintable;
				TextBodyMIME.Content = QuotedPrintable.Encode(Body,_Encoding, true);
			}
			else if (Body != string.Empty)
			{
				mimeTree.ContentType = "text/plain";
				mimeTree.ContentTypeDescription.Add("charset",_Encoding.BodyName);
				mimeTree.TransportEncoding = EncodingType.QuotedPrintable;
				mimeTree.Content = QuotedPrintable.Encode(Body,_Encoding, true);
			}
			else
			{
				mimeTree.ContentType = "text/html";
				mimeTree.ContentTypeDescription.Add("charset",_Encoding.BodyName);
				mimeTree.TransportEncoding = EncodingType.QuotedPrintable;
				mimeTree.Content = QuotedPrintable.Encode(HTMLBody,_Encoding, true);
			}

			byte[] o = _Encoding.GetBytes(mimeHeaders.ToString());
			byte[] q = mimeTree.RootContent.Content;
			byte[] combined = new byte[o.Length + q.Length];
			System.Array.Copy(o, 0, combined, 0, o.Length);
			System.Array.Copy(q, 0, combined, o.Length, q.Length );
			return combined;
		}

		/// <summary>
		/// Unfolds a header value so that it stays on a single header line
		/// </summary>
		private static string HeaderText(string value)
		{
			if (value == null) return value;
			return value.Replace("\r", string.Empty).Replace("\n", string.Empty);
		}

		/// <summary>
		/// Return a datetime formated to the email smtp spec
		/// </summary>
		private string SMTPDate(DateTime dateIn)
		{
			string[] months = {"Jan" , "Feb" , "Mar" , "Apr" , "May" , "Jun" , "Jul" , "Aug" , "Sep" , "Oct" , "Nov" , "Dec"};
			StringBuilder sTime = new StringBuilder("");
			sTime.AppendFormat("{0}, {1} {2} {3} ", 
				dateIn.DayOfWeek.ToString().Substring(0, 3),
				dateIn.Day,
				months[dateIn.Month-1],
				dateIn.Year.ToString()
				);

			sTime.AppendFormat("{0}:{1}:{2}",
				dateIn.Hour.ToString().PadLeft(2,'0'),
				dateIn.Minute.ToString().PadLeft(2,'0'),
				dateIn.Second.ToString().PadLeft(2,'0')
				);
			sTime.AppendFormat(" {0}", GetUniversalTimeOffset(dateIn));
			return sTime.ToString();
		}

		private string GetUniversalTimeOffset(DateTime dateIn)
		{
			StringBuilder sOffset = new StringBuilder();
			TimeSpan ts = TimeZone.CurrentTimeZone.GetUtcOffset(dateIn);
			int hours = Math.Abs(ts.Hours);
			int minutes = Math.Abs(ts.Minutes);
			sOffset.AppendFormat("{0}{1}{2}",
				(ts >= TimeSpan.Zero? "+" : "-"),
				hours.ToString().PadLeft(2,'0'),
				minutes.ToString().PadLeft(2,'0')
				);
			return sOffset.ToString();
		}

		/// <summary>
		/// Use the given encoding for the message.
		/// </summary>
		public void SetEncoding(Encoding encoding)
		{
			_Encoding = encoding;
		}

		/// <summary>
		/// Explicitly state the encoding to use when building the message.
		/// </summary>
		public void SetEncoding(string encodingName)
		{
			_Encoding = Encoding.GetEncoding(encodingName);
		}


		/// <summary>
		/// Explicitly state the encoding to use when building the message.
		/// </summary>
		public void SetEncoding(int encodingCodepage)
		{
			_Encoding = Encoding.GetEncoding(encodingCodepage);
		}

		/// <summary>
		/// Include an attachment in the mail message
		/// </summary>
		public void ReadAttachment(System.Web.HttpPostedFile aspNetUpload)
		{
			string fileName = aspNetUpload.FileName.Substring(aspNetUpload.FileName.LastIndexOfAny(new Char[]{'\\', '/'}) + 1);
			ReadAttachment(fileName, aspNetUpload.InputStream);
		}

		/// <summary>
		/// Include an attachment in the mail message
		/// </summary>
		public void ReadAttachment(string url)
		{
			string fileName = url.Substring(url.LastIndexOfAny(new Char[]{'\\', '/'}) + 1);
			ReadAttachment(fileName, FromHttp.StreamFromHttpGet(url));
		}
		
		/// <summary>
		/// Include an attachment in the mail message
		/// </summary>
		public void ReadAttachment(string url, Hashtable postData)
		{
			string fileName = url.Substring(url.LastIndexOfAny(new Char[]{'\\', '/'}) + 1);
			ReadAttachment(fileName, FromHttp.StreamFromHttpPost(url, FromHttp.TransformPostData(postData)));
		}
		
		/// <summary>
		/// Include an attachment in the mail message
		/// </summary>
		public void ReadAttachment(string name, Stream attachmentStream)
		{
			byte[] encodedAttachment = Base64.Encode(attachmentStream, true);
			while(_PreReadAttachments.ContainsKey(name))
				name = "_" + name;
			_PreReadAttachments.Add(name, encodedAttachment);
		}
		
		/// <summary>
		/// Include an include in the mail message
		/// </summary>
		public void ReadInclude(string includeKey, System.Web.HttpPostedFile aspNetUpload)
		{
			string fileName = aspNetUpload.FileName.Substring(aspNetUpload.FileName.LastIndexOfAny(new Char[]{'\\', '/'}) + 1);
			ReadInclude(includeKey, fileName, aspNetUpload.InputStream);
		}

		/// <summary>
		/// Include an attachment in the mail message
		/// </summary>
		public void ReadInclude(string includeKey, string url)
		{
			string fileName = url.Substring(url.LastIndexOfAny(new Char[]{'\\', '/'}) + 1);
			ReadInclude(includeKey, fileName, FromHttp.StreamFromHttpGet(url));
		}

		/// <summary>
		/// Include an attachment in the mail message
		/// </summary>
		public void ReadInclude(string includeKey, string url, Hashtable postData)
		{
			string fileName = url.Substring(url.LastIndexOfAny(new Char[]{'\\', '/'}) + 1);
			ReadInclude(includeKey, fileName, FromHttp.StreamFromHttpPost(url, FromHttp.TransformPostData(postData)));
		}

		/// <summary>
		/// Include an attachment in the mail message
		/// </summary>
		public void ReadInclude(string includeKey, string filename, Stream includeStream)
		{
			string[] key = new string[]{includeKey, filename};
			byte[] encodedAttachment = Base64.Encode( includeStream, true);
			_PreReadIncludes[key] = encodedAttachment;
		}

		/// <summary>
		/// Posts given HTML data to a URL and includes the result as the top-level email body
		/// Resulting HTML is parsed for references to images, scripts, and stylesheets and other
		/// pages so they can also be downloaded and included in the message.
		/// </summary>
		public void ReadHTMLBody(string url, Hashtable postData)
		{
			ReadHTMLBody(url, postData, HTMLReaderOptions.Default);
		}

		/// <summary>
		/// Posts given HTML data to a URL and includes the result as the top-level email body
		/// Resulting HTML is parsed according to the passed in HTMLReaderOptions and downloaded
		/// so that it can be included in the message.
		/// </summary>
		public void ReadHTMLBody(string url, Hashtable postData, HTMLReaderOptions options)
		{
			HTMLBody = FromHttp.HtmlFromHttpPost(url, FromHttp.TransformPostData(postData));
			if (options.Parse)
			{
				ParseHtmlBody(url, options);
			}
		}

		/// <summary>
		/// Read html from a url, parse it to include references
		/// </summary>
		public void ReadHTMLBody(string url)
		{
			ReadHTMLBody(url, HTMLReaderOptions.Default);
		}

		/// <summary>
		/// Read html from a url, parse it to include references
		/// </summary>
		public void ReadHTMLBody(string url, HTMLReaderOptions options)
		{
			HTMLBody = FromHttp.HtmlFromHttpGet(url);

			if (options.Parse)
			{
				ParseHtmlBody(url, options);
			}
		}

		private void ParseHtmlBody(string url, HTMLReaderOptions options)
		{
			HTMLDocument doc = null;
			try
			{
				IDGenerator idGen = new IDGenerator();
				Uri baseURL = new Uri(url);
				bool timedout = false;
				HTMLParser parser = new HTMLParser();
				doc = parser.HTMLDocumentFromString(HTMLBody,options.ParseTimeout, ref timedout);
				options.Log._ParseCompleted = ! timedout;
				MailMessage.HtmlParserHelper.Parse(baseURL, doc, idGen, this, options);
				HTMLBody = doc.documentElement.outerHTML;
			}
			catch(Exception ex)
			{
				options.Log._CatastrophicFailure = true;
				if (options.Log.LogFailures)
				{
					options.Log.LogFailure(string.Format("Fatal error parsing: '{0}' \r\n{1}",url,ex));
				}
			}
			finally
			{
				if (doc != null) doc.close();
				doc = null;
			}
		}


		/// read an external xml, include links outlined in xhtmlParsing
		public void ReadXHTMLBody(string url)
		{
			ReadXHTMLBody(url, XHTMLTagIncludeDefinitionCollection.Default);
		}

		public void ReadXHTMLBody(string url,XHTMLTagIncludeDefinitionCollection tagIncludeDefinition)
		{
			IDGenerator idGen = new IDGenerator();
			ReadHTMLBody(url);
			XmlDocument xmlDoc = new XmlDocument();
			try
			{
				xmlDoc.LoadXml(HTMLBody);
			}
				
			catch
			{
				throw new Exception("URL target cannot be read as a valid XML document.");
			}

			Uri baseURL = new Uri(url.Substring(0, url.LastIndexOfAny(new char[]{'/','\\'})+1));

			XmlNode baseNode = xmlDoc.SelectSingleNode("//base/@href");
			if (baseNode != null)
				baseURL = new Uri(baseURL, baseNode.Value);

			foreach(XHTMLTagIncludeDefinition  tagDef in tagIncludeDefinition)
			{
				foreach(XmlNode node in xmlDoc.SelectNodes("//" + tagDef.Tag + "[@" + tagDef.Attribute + "]"))
				{
					string includeFrom = node.Attributes[tagDef.Attribute].Value;
					string idKey = "include"+idGen.GetNextID().ToString();
					
					includeFrom = new Uri(baseURL, includeFrom).ToString();
					
					ReadInclude(idKey,includeFrom);
					node.Attributes[tagDef.Attribute].Value = "cid:"+idKey;
				}
			}
			
			HTMLBody = xmlDoc.OuterXml;

		}

		/// <summary>
		/// Send this message to each of the given addresses in turn.
		/// This avoids having to do the following to send the same email to multiple list of addresses:
		/// MailMessage msg = new MailMessage();
		/// msg.Subject = "test";
		/// msg.Body = "This is a test";
		/// msg.To.Add("address@one.example");
		/// msg.SendMe(); //Send to first address
		/// msg.To.Clear() ; //remove first address
		/// msg.To.Add("address@two.example");
		/// msg.SendMe(); //Send to second
		/// msg.To.Clear(); //remove second address
		/// msg.To.Add("address@three.example");
		/// msg.SendMe(); //Send to third
		/// Will clear the To field, add each address to it and send each as its own email.
		/// </summary>
		/// <param name="emailAdresses"></param>
		public void SendTo(String[] emailAdresses)
		{
			
			foreach(object emailAddress in emailAdresses)
			{
				this._To.Clear();
				if(emailAddress is String)
				{
					this._To.Add(emailAddress as string);
				}
				else
				{
					this._To.Add(emailAddress);
				}
				this.SendMe();
			}
		}

		/// <summary>
		/// Sends the message via SMTP on a separate thread
		/// </summary>
		public void SendMeAsync()
		{
			SendMeAsync(ThreadPriority.Normal);
		}

		/// <summary>
		/// Sends the message via SMTP on a separate thread with the given priority
		/// </summary>
		public void SendMeAsync(ThreadPriority priority)
		{
			System.Threading.Thread sendMailThread = new System.Threading.Thread(new System.Threading.ThreadStart(SendMe));
			sendMailThread.Priority = priority;
			sendMailThread.Start();
		}

		/// <summary>
		/// Send the message using the SMTP server specified in MailMessage.SMTPSender.
		/// </summary>
		public void SendMe()
		{
			SMTPSender.SendMail(this);
		}

		/// <summary>
		/// Send the message using the SMTP server at the given address
		/// </summary>
		public void SendMe(string server)
		{
			MailSender sender = new MailSender();

			sender.SMTPServer = server;
			sender.SendMail(this);
		}

		/// <summary>
		/// Send the message using the SMTP server at the given address and port
		/// </summary>
		public void SendMe(string server, int port)
		{
			MailSender sender = new MailSender();

			sender.SMTPServer = server;
			sender.SMTPServerPort = port;
			sender.SendMail(this);
		}

		/// <summary>
		/// Send the message using the SMTP server at the given address and port, 
		/// using SMTP AUTH with the given credentials
		/// </summary>
		public void SendMe(string server, int port, MailSenderAuthenticationMethod authenticationMethod, string username, string password)
		{
			MailSender sender = new MailSender();

			sender.SMTPServer = server;
			sender.SMTPServerPort = port;
			sender.AuthenticationMethod = authenticationMethod;
			sender.Username = username;
			sender.Password = password;
			sender.SendMail(this);
		}

		/// <summary>
		/// Writes the message to a directory in a format that Microsoft SMTP can process.
		/// </summary>
		public void BatchMe()
		{
			MailPickup mp = new MailPickup();
			mp.WriteToDir(this);
		}

		/// <summary>
		/// Writes the message to a directory in a format that Microsoft SMTP can process.
		/// </summary>
		public void BatchMe(string path)
		{
			MailPickup mp = new MailPickup();
			mp.WriteToDir(this, path);
		}

		#region helpers

		internal sealed class HtmlParserHelper
		{
			
			internal static void Parse(Uri baseURL, HTMLDocument doc, IDGenerator idGen, MailMessage msg, HTMLReaderOptions options)
			{

				if (options.IncludeImages)
				{
					includeImages(baseURL, doc, idGen, msg, options.Log);
				}

				if (options.MakeLinksAbsolute)
				{
					fixLinks(baseURL, doc, idGen, msg, options.Log);
				}

				if (options.IncludeExternalScripts)
				{
					IncludeExternalScripts(baseURL, doc, idGen, msg, options.Log);
				}

				if (options.IncludeExternalStyleSheets)
				{
					IncludeExternalStyleSheets(baseURL, doc, idGen, msg, options.Log);
				}
			}

			internal static void IncludeExternalStyleSheets(Uri baseURL, HTMLDocument doc, IDGenerator idGen, MailMessage msg, HTMLReaderLogWriter log)
			{
				foreach(IHTMLStyleSheet css in doc.styleSheets)
				{
					string cssURL = "";
					try
					{
						if (css.href.Length == 0) continue;
						cssURL = MakeAbsoluteURL(baseURL,css.href);
						
						string cssKey = "style" + idGen.GetNextID().ToString();
						
						msg.ReadInclude(cssKey,cssURL);
						css.href = "cid:"+cssKey;
						if (log.LogSuccesses) log.LogSuccess(string.Format("included stylesheet '{0}'", cssURL));
					}
					catch(Exception ex)
					{
						if (cssURL.Length != 0)
						{
							if (log.LogFailures) log.LogFailure(string.Format("failed to include styleheet '{0}\r\n{1}'" ,cssURL, ex));
						}
					}
				}

			}

			internal static void IncludeExternalScripts(Uri baseURL, HTMLDocument doc, IDGenerator idGen, MailMessage msg, HTMLReaderLogWriter log)
			{
				foreach(HTMLScriptElement scriptFile in doc.scripts)
				{
					string scriptURL = "";
					try
					{
						if (scriptFile.src.Length == 0) continue;
						scriptURL = MakeAbsoluteURL(baseURL,scriptFile.src);
						
						string scriptKey = "script" + idGen.GetNextID().ToString();
						
						msg.ReadInclude(scriptKey,scriptURL);
						scriptFile.src = "cid:"+scriptKey;
						if (log.LogSuccesses) log.LogSuccess(string.Format("included script '{0}'",scriptURL));
					}
					catch(Exception ex)
					{
						if (scriptURL.Length != 0)
						{
							if (log.LogFailures) log.LogFailure(string.Format("failed to include script '{0}\r\n{1}'" ,scriptURL, ex));
						}
					}
				}
			}

			internal static void fixLinks(Uri baseURL, HTMLDocument doc, IDGenerator idGen, MailMessage msg, HTMLReaderLogWriter log)
			{
				foreach(HTMLAnchorElement link in doc.links)
				{
					string linkURL = "";
					string previous = "";
					try
					{
						if (link.href.Length == 0) continue;
						previous = link.href;
						linkURL = MakeAbsoluteURL(baseURL,previous);
						link.href = linkURL;
						if (log.LogSuccesses) log.LogSuccess(string.Format("link made absolute '{0}' -> '{1}'",previous,linkURL));
					}
					catch(Exception ex)
					{
						if (previous.Length != 0)
						{
							if (log.LogFailures) log.LogFailure(string.Format("failed to make link absolute '{0}' -> '{1}'\r\n {2}" ,previous, linkURL, ex));
						}
					}
				}

				foreach(HTMLFormElement form in doc.forms)
				{
					string destinationURL = "";
					string previous = "";
					try
					{
						if (form.action.Length == 0) continue;
						previous = form.action;
						destinationURL = MakeAbsoluteURL(baseURL,form.action);
						form.action = destinationURL;
						if (log.LogSuccesses) log.LogSuccess(string.Format("form action absolute '{0}' -> '{1}'",previous,destinationURL));
					}
					catch(Exception ex)
					{
						if (previous.Length != 0)
						{
							if (log.LogFailures) log.LogFailure(string.Format("failed to make form action absolute '{0}' -> '{1}'\r\n {2}" ,previous, destinationURL, ex));
						}
					}
				}

			}

			internal static void includeFrames(Uri baseURL, HTMLDocument doc, IDGenerator idGen, MailMessage msg, HTMLReaderLogWriter log, HTMLReaderOptions options)
			{
				string frameURL = "";
				for(object i = doc.frames.length-1; (int)i > -1 ; i = (int)i-1)
				{
					try
					{
						HTMLWindow2Class framedoc = (HTMLWindow2Class)doc.frames.item(ref i);
						
						string framekey = "frame" + idGen.GetNextID();
						
						frameURL = MakeAbsoluteURL(baseURL, framedoc.location.href);

						msg.ReadInclude(framekey, frameURL);
						framedoc.location.href = "cid:" +framekey;
						HtmlParserHelper.Parse(baseURL, framedoc.document as HTMLDocument, idGen, msg, options);
						if(log.LogSuccesses) log.LogSuccess(string.Format("included frame '{0}'",frameURL));

					}
					catch(Exception ex)
					{
						if (frameURL.Length != 0)
						{
							if(log.LogFailures) log.LogFailure(string.Format("failed to include frame '{0}'\r\n{1}", frameURL, ex));
						}
					}
				}
			}

			internal static void includeImages(Uri baseURL, HTMLDocument doc, IDGenerator idGen, MailMessage msg, HTMLReaderLogWriter log)
			{
				if (doc.body is IHTMLBodyElement)
				{
					IHTMLBodyElement bodyelement = doc.body as IHTMLBodyElement;
					if (bodyelement != null)
					{
						string backgroundURL = bodyelement.background;
						if (backgroundURL != null && backgroundURL.Length != 0)
						{
							string absoluteURL = MakeAbsoluteURL(baseURL,backgroundURL);
							try
							{	
								string imageKey = "image"+idGen.GetNextID().ToString();

								msg.ReadInclude(imageKey,absoluteURL);
								bodyelement.background = "cid:"+imageKey;
								if (log.LogSuccesses) log.LogSuccess(string.Format("included image '{0}'",absoluteURL));
							}
							catch(Exception ex)
							{
								if (log.LogFailures) log.LogFailure(string.Format("failed to include image '{0}'\r\n{1}",absoluteURL,ex));
							}
						}
					}
				}

				foreach(HTMLImg image in doc.images)
				{	
					string absoluteURL = "";
					try
					{
						if (image.src.Length == 0) continue;
						absoluteURL = MakeAbsoluteURL(baseURL,image.src);
						string imageKey = "image"+idGen.GetNextID().ToString();
						
						msg.ReadInclude(imageKey,absoluteURL);
						image.src = "cid:"+imageKey;
						if (log.LogSuccesses) log.LogSuccess(string.Format("included image '{0}'",absoluteURL));
					}
					catch(Exception ex)
					{
						if (absoluteURL.Length != 0) { if (log.LogFailures) log.LogFailure(string.Format("failed to include image '{0}\r\n{1}'" , absoluteURL, ex)); }
					}
				}
			}

			private static string MakeAbsoluteURL(Uri baseURL, string relURL)
			{
				if (relURL.StartsWith("about:blank"))
				{
					return new Uri(baseURL, relURL.Substring(11)).ToString();
				}
				else if (relURL.StartsWith("url:"))
				{
					return new Uri(baseURL, relURL.Substring(4)).ToString();
				}
				return new Uri(baseURL, relURL).ToString();
			}

		}

		#endregion
	}

}
