/*
 * Handles the add-contact page. On first load it checks access, fills the group drop-down from the
 * user's existing groups, and disables adding once the user's item count reaches the configured
 * maximum. On the Add click it takes the group from the drop-down, or from the free-text box when
 * the empty-valued "new group" entry is selected. It then parses the birthday and passes every
 * trimmed field to ContactBook.Add. GetUserId turns the current login into a database ID, and
 * swaps in the configured public account when the session carries the public-mode flag.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;

namespace RalreLor.ContactBook
{
	/// <summary>
	/// Summary description for AddItem.
	/// </summary>
	public class AddItemPage : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.WebControls.TextBox tbGroup;
		protected System.Web.UI.WebControls.TextBox tbNickname;
		protected System.Web.UI.WebControls.TextBox tbBirthday;
		protected System.Web.UI.WebControls.TextBox tbJob;
		protected System.Web.UI.WebControls.TextBox tbOfficePhone;
		protected System.Web.UI.WebControls.TextBox tbHomePhone;
		protected System.Web.UI.WebControls.TextBox tbMobilePhone;
		protected System.Web.UI.WebControls.TextBox tbAddress;
		protected System.Web.UI.WebControls.TextBox tbPostcode;
		protected System.Web.UI.WebControls.TextBox tbIM_QQ;
		protected System.Web.UI.WebControls.TextBox tbIM_MSN;
		protected System.Web.UI.WebControls.TextBox tbIM_Yahoo;
		protected System.Web.UI.WebControls.TextBox tbIM_Skype;
		protected System.Web.UI.WebControls.TextBox tbEmail;
		protected System.Web.UI.WebControls.TextBox tbHomepage;
		protected System.Web.UI.WebControls.TextBox tbComment;
		protected System.Web.UI.WebControls.RadioButtonList rgSex;
		protected System.Web.UI.WebControls.DropDownList ddlGroup;
		protected System.Web.UI.WebControls.DropDownList ddlNameIndex;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.WebControls.CheckBox cbLunarDate;

		protected System.Web.UI.WebControls.Label lblMessage;

	
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Wires the Add button's click handler; without it the button posts back but no
			// contact is added.
			btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			bool addSucc = false;
			// InitGroups adds a final drop-down item with an empty value, so choosing it means the
			// typed new group name is used instead.
			string newgrp = ddlGroup.SelectedValue=="" ? tbGroup.Text.Trim() : ddlGroup.SelectedValue;
			string name = tbName.Text.Trim();
			string bday = tbBirthday.Text.Trim();
			DateTime birthday;

			// An empty birthday is stored as 1 Jan 1900; the export definitions in
			// ContactBook.ExportToExcel include a rule for this date.
			DateTime defDate = new DateTime(1900,1,1);
			try{
                if (bday!="")
                    birthday = DateTime.Parse(bday);
                else
                    birthday = defDate;
			}
			catch(Exception)
			{
				// An unparseable birthday stops the handler before any database call; the message
				// is written as HTML into the label.
				lblMessage.Text = "<font color=\"red\">生日: 无效的日期格式! </font>";
				return;
			}

			// An empty name or group skips the insert, leaving addSucc false.
			// ddlNameIndex.SelectedValue[0] takes the first character of the selected index value,
			// rgSex's value must parse as "True" or "False", and the comment is HTML-encoded
			// before storage.
			if ( name!="" && newgrp!="" )
				addSucc = ContactBook.Add(GetUserId(), 
					name,
					newgrp,
					tbNickname.Text.Trim(),
					ddlNameIndex.SelectedValue[0],
					bool.Parse(rgSex.SelectedValue),
					birthday,
					tbJob.Text.Trim(),
					tbOfficePhone.Text.Trim(),
					tbHomePhone.Text.Trim(),
					tbMobilePhone.Text.Trim(),
					tbAddress.Text.Trim(),
					tbPostcode.Text.Trim(),
					tbIM_QQ.Text.Trim(),
					tbIM_MSN.Text.Trim(),
					tbIM_Yahoo.Text.Trim(),
					tbIM_Skype.Text.Trim(),
					tbEmail.Text.Trim(),
					tbHomepage.Text.Trim(),
					Server.HtmlEncode(tbComment.Text.Trim()),
					cbLunarDate.Checked
				);
			// Any false result shows this same red message, whether it came from empty input, a
			// full book or a failed insert.
			if (addSucc) lblMessage.Text="该信息已经成功添加到你的通讯簿中。";
			else lblMessage.Text="<font color=\"red\">姓名和分组均不能为空。</font>";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Users signed in as the public account are sent to the default page; Validate then
			// redirects to the login page if no valid user is signed in.
			if (Users.IsPublicAccess(this.Page))
				Response.Redirect("default.aspx");

			Users.Validate(this.Page, true);

			if (!Page.IsPostBack)
			{
				// Groups and the limit check are built only on the first request and are not
				// rebuilt on postback.
				InitGroups();
				// Disable button "Add" if exceeding MaxBookItemEachUser
				if (ContactBook.GetItemCount(GetUserId()) >= int.Parse(Settings.GetValue("MaxBookItemEachUser")))
				{
					// Disabling the button is the page's own guard; ContactBook.Add repeats the
					// limit check for every user except the one named "Admin".
					btnAdd.Enabled=false;
					lblMessage.Text="<font color=\"red\">你的通讯簿已满，无法再添加条目! </font>";
				}
			}
		}

		private bool IsPublicMode()
		{
			string attr = Settings.SessionPrefix + "_PublicMode";
			// Public mode is signalled by the mere presence of the session key, whatever value it
			// holds.
			return (Session[attr]!=null);
		}

		private int GetUserId()
		{
			// An unknown user (ID -1 or 0) is signed out and redirected. The public-mode override
			// comes after that check, so it only replaces an ID that was valid.
			int id = Users.GetUserId(Users.GetUsername(this.Page));
			if (id<=0) Users.SignOut(this.Page, true);
			if (IsPublicMode())
			{
				string pa = Settings.GetValue("PublicAccount");
				id = Users.GetUserId(pa);
			}
			return id;
		}

		private void InitGroups()
		{
			int uid = GetUserId();
			DataTable dt = ContactBook.GetGroups(uid);
			ddlGroup.DataSource = dt;
			ddlGroup.DataTextField = "Group";
			ddlGroup.DataValueField = "Group";
			ddlGroup.DataBind();

			// The "new group" choice is appended after binding, so it always sits last; its
			// client-side onchange calls BringNewGroupBox.
			ddlGroup.Items.Add(new ListItem("新组...", ""));
			ddlGroup.Attributes["onchange"]="BringNewGroupBox()";
		}
	}
}
