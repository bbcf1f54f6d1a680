/*
 * Lets a logged-in user send a mail message, with an optional uploaded attachment, through the
 * SMTP server named in settings. Page_Load fills in the sender from the user's record and the
 * recipient from the mail query value. It disables sending for public visitors and, unless
 * SMTPAdminOnly is "0", for non-administrators. SendMail_Click builds the message, saves any
 * attachment to a temp file, sends with or without basic authentication, and deletes the temp file
 * in a finally block.
 */
namespace RalreLor.ContactBook
{
    using System;
    using System.IO;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Dalvotra.Smtp_mailer;

    public class EmailPage : Page
    {
        protected TextBox tbTo;
        protected TextBox tbFrom;
        protected TextBox tbFromName;
        protected TextBox tbSubject;
        protected TextBox tbBody;
        protected CheckBox cbHtmlFormat;
        protected Button btnSend;
        protected Label lblMessage;

        private void Page_Load(object sender, EventArgs e)
        {
            Users.Validate(this.Page, false);
            if (!this.Page.IsPostBack)
            {
                if (Users.IsPublicAccess(this.Page))
                {
                    btnSend.Enabled = false;
                    lblMessage.Text = "<font color=\"Red\">为防止垃圾邮件，你必须在登录后才能发送邮件。</font>";
                }
                else
                {
                    DataTable user = Users.GetUser(this.GetUserId());
                    tbTo.Text = Request.QueryString["mail"];
                    tbFrom.Text = user.Rows[0]["Email"].ToString();
                    tbFromName.Text = user.Rows[0]["Name"].ToString();
                    // Sending is allowed when SMTPAdminOnly is exactly "0" or the user is an
                    // administrator; any other setting value limits it to administrators.
                    bool enable = (Settings.GetValue("SMTPAdminOnly") == "0" || 
                                Users.IsInRole(Users.GetUsername(this.Page), Users.UserTypes.Administrator));
                    btnSend.Enabled = enable;
                    if (!enable)
                        lblMessage.Text = "<font color=\"Red\">邮件发送功能目前仅对管理员开放。</font>";
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.btnSend.Click += new System.EventHandler(this.SendMail_Click);
        }

        private int GetUserId()
        {
            // Unlike the other pages' versions, there is no public-mode swap here, and an
            // unresolved id calls SignOut with false.
            int u = Users.GetUserId(Users.GetUsername(this.Page));
            if (u <= 0)
                Users.SignOut(this.Page, false);
            return u;
        }
        #region Event Handlers

        protected void SendMail_Click(object sender, EventArgs e) 
        {
            DataTable user = Users.GetUser(this.GetUserId());
            MailMessage message = new MailMessage();
            string fromName = tbFromName.Text.Trim();
            string fromMail = tbFrom.Text.Trim();
            message.From = new EmailAccount(fromName, fromMail);
            message.Subject = tbSubject.Text;
            if (cbHtmlFormat.Checked)
                message.HTMLBody = tbBody.Text;
            else
                message.Body = tbBody.Text;
			
			string[] dests = tbTo.Text.Trim().Split(';');
			for (int i = 0; i < dests.Length; i++) 
			    if (dests[i].Trim().Length > 0)
			        message.To.Add(dests[i].Trim(), dests[i].Split('@')[0].Trim());
			
			// Upload file
            HttpPostedFile Attachment = Request.Files["attachment"];
            // The timestamp text depends on the server culture, so its separators are stripped
            // below and a GUID is added to keep each saved name unique.
            string file_name = System.DateTime.Now.ToString();
            bool uploaded = false;
			
			if ((Attachment != null) && (Attachment.ContentLength > 0)) 
			{
				string ext = "";
                // An extension is taken only from a dot after the first character, so a name like
                // .hidden gets none.
                int i = Attachment.FileName.LastIndexOf('.');
                if (i > 0)
                     ext = Attachment.FileName.Substring(i);
				
                // Replace '-' ':' '/' ' '
                file_name = file_name.Replace("-", "");
                file_name = file_name.Replace(":", "");
                file_name = file_name.Replace("/", "");
                file_name = file_name.Replace(" ", "_");
                file_name = file_name + "_" + Guid.NewGuid().ToString("N") + ext;

                file_name = Path.Combine(Path.GetTempPath(), file_name);
                Attachment.SaveAs(file_name);

                message.Attachments.Add(file_name);
                uploaded = true;
			}

			// SMTP settings
			string kv = Settings.GetValue("SMTPAddress");
			string user_mail = Settings.GetValue("SMTPUsername");
			string user_pass = Settings.GetValue("SMTPPassword");

			int port = 25;
			string smtpServer = kv;

			// SMTPAddress may carry a port after a colon: "host:587" gives server host and port
			// 587. With no colon, or a colon at position 0, port 25 is used with the whole value
			// as the server.
			int k = kv.IndexOf(':');
			if (k > 0) 
			{
			    port = Int32.Parse(kv.Substring(k + 1));
			    smtpServer = kv.Substring(0, k);
			}
			
			try 
            {
				// A non-empty SMTPUsername switches to basic authentication using the stored SMTP
				// password.
				if (user_mail != "") 
					message.SendMe(smtpServer, port, MailSenderAuthenticationMethod.BasicAuthentication, user_mail, user_pass);
				else
					message.SendMe(smtpServer, port);
                lblMessage.Text = "你的邮件已经发送成功!";
            }
            catch (MailSenderException)
            {
                // Only mail-sender failures are reported on the page; other exceptions propagate,
                // but the finally block still removes the temp file.
                lblMessage.Text = "<font color=\"Red\">你的邮件发送失败!</font>";
            }
            finally
            {
                if(uploaded)
                    File.Delete(file_name);
            }
        }

        #endregion
    }
}
