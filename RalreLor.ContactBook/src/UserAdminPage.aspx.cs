/*
 * Lets an administrator page through, add, enable or disable, and delete user accounts. Page_Load
 * checks that the visitor is logged in and an administrator, and on the first request binds page
 * one and updates the user-count messages. The grid's page events and the numeric page links both
 * go through BindDataGrid, which also sets the link range. Add and delete call CheckUserCount
 * after rebinding, so the add button is disabled once the user limit is reached.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using RalreVan.WebControls;

namespace RalreLor.ContactBook
{
	public class UserAdminPage : System.Web.UI.Page
	{
		/// <summary>
		/// 控件声明
		/// </summary>
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.WebControls.TextBox tbEmail;
		protected System.Web.UI.WebControls.TextBox tbUsername;
		protected System.Web.UI.WebControls.TextBox tbPassword;
		protected System.Web.UI.WebControls.TextBox tbPasswordAgain;
		protected System.Web.UI.WebControls.Button btnAddUser;
		protected System.Web.UI.WebControls.DataGrid dgUsers;
		protected System.Web.UI.WebControls.CheckBox cbEnabled;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Label lblHeadMessage;

        /// <summary>
        /// Page links run from 1 to the page count, and the control is hidden when there is a
        /// single page.
        /// </summary>
        protected RalreVan.WebControls.NumericLinks skPagerLinks;

        /// <summary>
        /// 在页面开始执行之前引用
        /// </summary>
        /// <param name="e"></param>
        override protected void OnInit(EventArgs e)
        {
            base.OnInit(e);

            //事件初始化
            dgUsers.PageIndexChanged += new DataGridPageChangedEventHandler(dgUsers_PageIndexChanged);
            btnAddUser.Click += new EventHandler(btnAddUser_Click);
            skPagerLinks.Command += new CommandEventHandler(skPagerLinks_Command);
        }

        /// <summary>
        /// 为页号链接绑定命令事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void skPagerLinks_Command(object sender, CommandEventArgs e)
        {
            // The links are 1-based and BindDataGrid is 0-based, so link "3" shows page index 2.
            int pageNumber = int.Parse(e.CommandArgument.ToString());
            BindDataGrid(pageNumber - 1);
        }

		#region 页面载入事件
		private void Page_Load(object sender, System.EventArgs e)
		{
			Users.Validate(this.Page, true);

			// Anyone logged in without the administrator role is sent to the default page.
			if( !Users.IsInRole(Users.GetUsername(this.Page), Users.UserTypes.Administrator) )
				Response.Redirect("default.aspx");

			// Only the first request binds here; postbacks rebind in their event handlers.
			if (!this.Page.IsPostBack)
			{
				BindDataGrid(0);
				CheckUserCount();
            }
		}
		#endregion

		#region 检测用户数量
		private void CheckUserCount()
		{
			btnAddUser.ToolTip = "";
			btnAddUser.Enabled = true;
			lblMessage.Text = "";
            
			// With MaxUsers set to 50, the button is disabled when the count reaches 50, not 51.
			if (Users.Count >= int.Parse(Settings.GetValue("MaxUsers")))
			{
				string tempStr = "已经达到最大用户数量";
				lblMessage.Text = "<font color=\"red\">"+tempStr+"</font>";
				btnAddUser.ToolTip = tempStr;
				btnAddUser.Enabled = false;
			}

			lblHeadMessage.Text = "用户总数:"+Users.Count;
		}
		#endregion

		#region 删除用户
		protected void btnDeleteItem_Click(object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			int userID = int.Parse(e.CommandArgument.ToString());
			// The account named "Admin" is never deleted or toggled.
			if (Users.GetUserId("Admin") == userID)
				return;
            
			Users.Delete(userID);
			BindDataGrid(dgUsers.CurrentPageIndex);
			CheckUserCount();
		}
		#endregion

		#region 用户状态
		protected void btnToggleStatus_Click(object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			int userID = int.Parse(e.CommandArgument.ToString());
			if (Users.GetUserId("Admin") == userID)
				return;

			bool IsAlreadyEnable = Users.IsEnabled(userID);

            // The bool prints as True or False, so disabling enabled user 7 gives "UPDATE Users
            // SET Enabled=False WHERE ID=7".
            string strSql = "UPDATE Users SET Enabled="+!IsAlreadyEnable+" WHERE ID="+userID;
            DataHandler.ExecuteNonQuery(strSql);

			// Rebinds the page chosen in the numeric links, converted to a 0-based index.
			BindDataGrid(skPagerLinks.SelectedNumber - 1);
		}
		#endregion

		#region 数据绑定
		private void BindDataGrid(int iPageIndex)
		{
            // Pages the Users table with the newest registration first.
            OleDbDataPaging dataPage = new OleDbDataPaging("Users","*","ID","","RegisterDate DESC");
            dataPage.UsingJointSql = true;
            DataTable dt = dataPage.GetDataPage(iPageIndex,dgUsers.PageSize);

			dgUsers.DataSource = dt;
			dgUsers.DataBind();

            skPagerLinks.StartNumber = 1;
            // The page count is read from the table's ExtendedProperties entry "PageCount".
            skPagerLinks.EndNumber = (int)dt.ExtendedProperties["PageCount"];
            skPagerLinks.Visible = (skPagerLinks.EndNumber > 1);
        }
		#endregion

		#region DataGrid翻页事件
		private void dgUsers_PageIndexChanged(object sender, DataGridPageChangedEventArgs e)
		{
			BindDataGrid(e.NewPageIndex);
		}
		#endregion

        #region 新增
        private void btnAddUser_Click(object sender, EventArgs e)
		{
			string password = tbPassword.Text;
			string passwordAgain = tbPasswordAgain.Text;
			string userName = tbUsername.Text.Trim();
			string email = tbEmail.Text.Trim();
			string fullName = tbName.Text.Trim();

			// Checks run in order (name, username, matching non-empty passwords, email), and only
			// the first failure is shown.
			if (fullName.Length == 0)
				lblMessage.Text = "<font color=\"red\">请输入用户的姓名。</font>";
			else if (!Users.IsValidUsername(userName))
				lblMessage.Text = "<font color=\"red\">请输入有效的用户名。<br/>用户名只能包含字母、数值和“.”。且第一个字符必须是字母，“.”不能是最后一个字符。</font>";
			else if (password.Length > 0 && password.Equals(passwordAgain))
			{
                // IndexOf must be above zero, so "@" cannot be the first character: "a@b" passes
                // and "@b" fails.
                if(email.Length>0 && email.IndexOf("@")>0)
                {
                    // A false result means the username is empty or already taken.
                    if(Users.Add(userName, password, Users.UserTypes.User, fullName, email, cbEnabled.Checked))
                    {
                        BindDataGrid(dgUsers.CurrentPageIndex);
                        // Only the username and email boxes are cleared; the name box and the
                        // enabled checkbox keep their values.
                        tbUsername.Text = "";
                        tbEmail.Text = "";
                        CheckUserCount();

                        lblMessage.Text = "用户 <strong>"+userName+"</strong> 已经添加成功。";
                    }
                    else
                        lblMessage.Text = "<font color=\"red\">你提供的用户名为空或者系统已经存在相同的用户名。</font>";
                }
                else
                    lblMessage.Text = "<font color=\"red\">你必须提供有效的邮件地址。</font>";
			}
			else
				lblMessage.Text = "<font color=\"red\">你必须提供一致的密码，且不能为空。</font>";
		}
		#endregion
       
	}
}
