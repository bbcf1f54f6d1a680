/*
 * Self-registration page for new users. CheckUserCountAndRegistration disables the register button
 * when registration is switched off or the user count has reached MaxUsers; it runs on the first
 * request and again after each successful sign-up. btnRegister_Click checks the form in a fixed
 * order: reserved name, name, email, username format, then matching passwords. It then adds an
 * account that is active at once only when EnableRegisteredUser is "1", and can mail the details
 * from a template.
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
	/// 用户注册页面
	/// </summary>
	public class RegisterPage : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.WebControls.TextBox tbEmail;
		protected System.Web.UI.WebControls.TextBox tbUsername;
		protected System.Web.UI.WebControls.TextBox tbPassword;
		protected System.Web.UI.WebControls.TextBox tbPasswordAgain;
		protected System.Web.UI.WebControls.Button btnRegister;
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.WebControls.Label lblMessage;
	
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			btnRegister.Click += new EventHandler(btnRegister_Click);
			btnBack.Click += new EventHandler(btnBack_Click);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!Page.IsPostBack)
			{
				CheckUserCountAndRegistration();
			}
		}

		/// <summary>
		/// 检查用户系统容量与用户注册限制
		/// </summary>
		private void CheckUserCountAndRegistration()
		{
			// 重置按钮
			btnRegister.ToolTip="";
			// The button and message are reset first so a later call re-enables the button if the
			// limits no longer apply.
			btnRegister.Enabled=true;
			lblMessage.Text = "";

			// 检查是否允许用户注册
			if(Settings.GetValue("AllowRegistration")=="0")
			{
				string msg = "抱歉，我们暂不接受新用户注册。";
				lblMessage.Text= "<font color=\"red\">" + msg + "</font>";
				btnRegister.ToolTip=msg;
				btnRegister.Enabled=false;
			}

			// 检查用户数
			if(Users.Count >= int.Parse(Settings.GetValue("MaxUsers")))
			{
				string msg = "用户已满，不再接受用户注册。";
				lblMessage.Text= "<font color=\"red\">" + msg + "</font>";
				btnRegister.ToolTip=msg;
				btnRegister.Enabled=false;
			}
		}
	
		private void btnBack_Click(Object sender, System.EventArgs e)
		{
			Response.Redirect("../login.aspx");
		}	

		private void btnRegister_Click(Object sender, System.EventArgs e)
		{
			string password = tbPassword.Text;
			string password_again = tbPasswordAgain.Text;
			string name = tbName.Text.Trim();
			string username = tbUsername.Text.Trim();
			string email = tbEmail.Text.Trim();
			// 使用email通知
			bool isValidated=false;
			if(Settings.GetValue("EnableRegisteredUser")=="1")
				isValidated=true;
			bool isNotification=false;
			if(Settings.GetValue("EmailNotification")=="1")
				isNotification=true;
			// 检查是否为系统保留
			string[] guests = Users.GetGuests();
			// 更多的验证...
			if(Array.IndexOf(guests,username.ToUpper())>=0)
				lblMessage.Text="<font color=\"red\">你输入的登录名为系统保留，请尝试使用其他的登录名。</font>";
			else if(name.Length == 0)
				lblMessage.Text="<font color=\"red\">请输入你的姓名。</font>";
			else
			{
				// The email needs an "@" that is not the first character.
				if(email.Length == 0 || email.IndexOf("@") <= 0)
					lblMessage.Text="<font color=\"red\">你必须提供有效的邮件地址。</font>";
				else if(!Users.IsValidUsername(username))
					lblMessage.Text="<font color=\"red\">请输入有效的登录名。<br/>登录名只能包含字母、数值和“.”。"
						+"且第一个字符必须是字母，“.”不能是最后一个字符。</font>";
				else if(password.Length == 0 || !password.Equals(password_again))
					lblMessage.Text="<font color=\"red\">你必须提供一致的密码，且不能为空。</font>";
				else if(Users.Add(username,password,Users.UserTypes.User,name,email,isValidated))
				{
					// Rechecks the limits so the button is disabled if this sign-up filled the
					// last slot; the message set there is replaced by the success text below.
					CheckUserCountAndRegistration();
					
					// 消息显示
					lblMessage.Text= "用户 <strong>"+username+"</strong> 已经注册成功，" 
						+ (isValidated ? "请返回登录页面登录你的通讯簿":"请等待管理员审核后开通")
						+ "。";
					
					// 发送EMAIL通知
					if(isNotification)
					{
						// The template file is read from this page's folder, and its %NAME%,
						// %LOGIN%, %PASSWORD% and %EMAIL% markers are replaced with the form
						// values before the mail is sent to the new user's address.
						System.IO.StreamReader objStreamReader = System.IO.File.OpenText(Server.MapPath("email.template"));
						string str = objStreamReader.ReadToEnd();
						objStreamReader.Close();
						str = str.Replace("%NAME%",tbName.Text.Trim());
						str = str.Replace("%LOGIN%", username);
						str = str.Replace("%PASSWORD%",password);
						str = str.Replace("%EMAIL%", email);
						Tools.SendMail("Admin","no-reply@mail.com",email,"你的通讯簿注册信息",str,false);
					}
				}
				else
					lblMessage.Text="<font color=\"red\">你提供的用户名为空或者系统已经存在相同的用户名。</font>";
			}
		}
	}

}
