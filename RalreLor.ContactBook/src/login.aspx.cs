/*
 * Handles the login form. It first checks that a database connection can be opened, ending the
 * response with an error note if not, then checks the credentials with Users.UserExists. A valid
 * user is still refused, by disabling the login button with a tooltip, when ordinary-user logins
 * are switched off or the account is not enabled. Otherwise the user is recorded in session keys
 * or in a forms-authentication cookie, depending on ApplicationInfo.SessionMode, and sent to
 * default.aspx.
 */
namespace RalreLor.ContactBook
{
    using System;
    using System.Data;
    using System.Data.OleDb;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.Security;


    public class LoginPage : Page
    {
        protected TextBox tbUsername;
        protected TextBox tbPassword;
        protected ImageButton btnLogon;
        protected ImageButton btnRegister;
        protected Image iconExclaimation;
		
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // set event handlers
            btnLogon.Click += new ImageClickEventHandler(btnLogon_Click);
            btnRegister.Click += new ImageClickEventHandler(btnRegister_Click);
        }

        #region Event Handlers
        
        private void btnLogon_Click(object sender, ImageClickEventArgs e)
        {
            string username = tbUsername.Text.Trim();
            // The username is trimmed but the password is used exactly as typed.
            string password = tbPassword.Text;

            // Check database connection
            OleDbConnection con = DataHandler.GetConnection();
            if(con == null)
            {
                // Response.End stops the request here, so the credential check below never runs
                // without a database.
                Response.Flush();
                string info = "无法使用指定的连接字符串打开数据库。请检查数据库路径是否正确(数据库路径在 Web.config 文件中设置)。";
                    
                Response.Write("<font size=\"2\" face=\"Verdana\">" + info + "</font>");
                Response.End();
            }
            else
            {
                // The connection only serves as a probe and is closed at once.
                con.Close();
            }
            
            // Check username and password
            if(Users.UserExists(username, password))
            {
                bool isActive = Users.IsEnabled(username);
                // Administrators get the administrator type name; everyone else is recorded under
                // the user type name.
                string type = Users.IsInRole(username, Users.UserTypes.Administrator) ? 
                    Users.UserTypeNames[(int)Users.UserTypes.Administrator] : Users.UserTypeNames[(int)Users.UserTypes.User];
                        
                // The AllowUserLogon switch is checked only for accounts in the User role, and a
                // value of "0" blocks them.
                if ( Users.IsInRole(username, Users.UserTypes.User) && 
                    Settings.GetValue("AllowUserLogon") == "0") 
                {
                    btnLogon.Enabled = false;
                    btnLogon.ImageUrl = "images/login_button_disabled.gif";
                    btnLogon.ToolTip = "系统暂时关闭普通用户登录。";
                }
                else if(!isActive) 
                {
                    btnLogon.Enabled = false;
                    btnLogon.ImageUrl = "images/login_button_disabled.gif";
                    btnLogon.ToolTip = "你的用户账号已被禁用或还未开通。";
                }
                else 
                {
                    if(ApplicationInfo.SessionMode) 
                    {
                        // Session mode stores the username and type under keys built from
                        // Settings.SessionPrefix; cookie mode stores only the username, in a
                        // non-persistent cookie.
                        Session[Settings.SessionPrefix + "_USER"] = username;
                        Session[Settings.SessionPrefix + "_TYPE"] = type;
                    } 
                    else
                        FormsAuthentication.SetAuthCookie(username, false);

                    Response.Redirect("default.aspx");
                }                
            }
            else
            {
                // Wrong credentials show the warning icon with a tooltip and clear the username
                // box.
                iconExclaimation.Visible = true;
                iconExclaimation.ToolTip = "错误的用户名或登录密码";
                tbUsername.Text = "";
            }
        }

        private void btnRegister_Click(object sender, ImageClickEventArgs e)
        {
            Response.Redirect("common/register.aspx");
        }

        #endregion
    }
}
