/*
 * Lets a signed-in user view and change their own name, email and password. Page_Load validates
 * the session and, on the first request, fills the form, disables saving for accounts on the guest
 * list and redirects public-access visitors. btnUpdate_Click requires the current password before
 * writing anything. Both paths find the user through GetUserId, which signs the visitor out when
 * the username does not map to a positive id.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace RalreLor.ContactBook
{
	/// <summary>
	/// Summary description for profile.
	/// </summary>
	public class ProfilePage : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.WebControls.TextBox tbEmail;
		protected System.Web.UI.WebControls.TextBox tbPassword;
		protected System.Web.UI.WebControls.TextBox tbNewPassword;
		protected System.Web.UI.WebControls.TextBox tbPasswordAgain;
		protected System.Web.UI.WebControls.Button btnUpdate;
		protected System.Web.UI.WebControls.Label lblUsername;
		protected System.Web.UI.WebControls.Label lblMessage;
	
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			btnUpdate.Click += new EventHandler(btnUpdate_Click);
		}

		private int GetUserId()
		{
			int id = Users.GetUserId(Users.GetUsername(Page));
			if(id <= 0)
				Users.SignOut(Page,true);
			return id;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			Users.Validate(Page,true);
			if(!Page.IsPostBack)
			{
				RefillData();
				// The username is uppercased before the lookup, so the match against the guest
				// list ignores the case the user typed.
				if(Array.IndexOf(Users.GetGuests(),Users.GetUsername(Page).ToUpper())>=0)
				{
					btnUpdate.Enabled=false;
					lblMessage.Text="<font color=\"red\">你不能修改该用户的资料。</font>";
				}
				if(Users.IsPublicAccess(Page))
					Response.Redirect("default.aspx");
			}
		}

		private void RefillData()
		{
			DataTable dt=Users.GetUser(GetUserId());
			lblUsername.Text = dt.Rows[0]["Username"].ToString();
			tbName.Text= dt.Rows[0]["Name"].ToString();
			tbEmail.Text = dt.Rows[0]["Email"].ToString();
		}

		#region 事件处理: 修改资料
		
		private void btnUpdate_Click(Object sender, System.EventArgs e)
		{
			string password = tbPassword.Text;
			string new_password = tbNewPassword.Text;
			string password_again = tbPasswordAgain.Text;
			string email = tbEmail.Text.Trim();
			int uid = GetUserId();
			// The current-password check is made up front, but its result is used only after the
			// name has been found non-empty.
			bool isValid = Users.UserExists(Users.GetUsername(Page),password);
			string name = tbName.Text.Trim();
			if(name.Length == 0)

				lblMessage.Text="<font color=\"red\">请输入你的姓名。</font>";
			else if(isValid)
			{
				// The email needs an "@" after at least one character, e.g. "a@b" passes while
				// "@b" and "ab" fail.
				if(email.Length > 0 && email.IndexOf("@")>0)
				{
					// Name and email are saved first, and the password is changed only after that
					// succeeds. Empty new and repeat boxes leave the password unchanged and keep
					// the success message; a mismatch replaces it with an error even though name
					// and email were already saved.
					if(Users.Update(uid, name,tbEmail.Text.Trim(),true))
					{
						lblMessage.Text = "你的资料已经更新成功。";
						if(new_password.Length > 0 && new_password.Equals(password_again)) 
						{
							Users.SetPassword(uid,new_password);
						}
						else if(!new_password.Equals(password_again))
							lblMessage.Text="<font color=\"red\">你必须提供一致的密码，且不能为空。</font>";
					}
					else
						lblMessage.Text="<font color=\"red\">更新用户资料失败。</font>";
				}
				else
					lblMessage.Text="<font color=\"red\">你必须提供有效的邮件地址。</font>";
			}
			else
				lblMessage.Text="<font color=\"red\">你提供的密码有错。</font>";
		}

		#endregion
	}

}
