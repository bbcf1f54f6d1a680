/*
 * Edits one contact-book entry and its photos. On the first request, Page_Load reads the entry id
 * from the query string and copies it into every button's CommandArgument so each postback carries
 * it back. It fills the groups, photos and fields only when the entry belongs to the current book.
 * Each handler parses that id again and checks ownership through CanEditItem before changing
 * anything. GetUserId decides whose book that is: normally the signed-in user's, but the
 * configured public account's when the session is in public mode.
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
	/// Summary description for update.
	/// </summary>
	public class UpdateItemPage : System.Web.UI.Page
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
		protected System.Web.UI.WebControls.DropDownList ddlPhotos;
		protected System.Web.UI.WebControls.Button btnUpdate;
		protected System.Web.UI.WebControls.Button btnUpload;
		protected System.Web.UI.WebControls.Button btnDelete;
		protected System.Web.UI.WebControls.LinkButton btnView;
		protected System.Web.UI.WebControls.CheckBox cbLunarDate;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Label lblPhotoMax;
		/// <summary>
		/// Set only in Page_Load on the first request; each request gets a new page instance, so
		/// the handlers read the id from CommandArgument instead.
		/// </summary>
		private int id;
	
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Command events hand each handler the CommandArgument that holds the entry id.
			btnUpdate.Command +=new CommandEventHandler(btnUpdate_Click);
			btnUpload.Command +=new CommandEventHandler(btnUpload_Click);
			btnDelete.Command +=new CommandEventHandler(btnDelete_Click);
			btnView.Command +=new CommandEventHandler(btnView_Click);
		}

		private void btnView_Click(object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			Response.Redirect("detail.aspx?id=" + e.CommandArgument);
		}

		#region 事件处理: 更新条目，上传相片，删除相片

		private void btnUpdate_Click(object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			bool retVal = false;
			string name = tbName.Text.Trim();
			// An empty selected value is the new-group item appended by InitGroups, so the typed
			// group name is used instead.
			string group = (ddlGroup.SelectedValue == "" ? tbGroup.Text.Trim() : ddlGroup.SelectedValue);
			int id = int.Parse(btnUpdate.CommandArgument);
			if(!CanEditItem(id))
				return;
			string birthday = tbBirthday.Text.Trim();
			// An empty birthday is stored as 1900-01-01, and RefillData turns that date back into
			// an empty box.
			DateTime date = new DateTime(1900, 1, 1);

			try
			{
				// DateTime.Parse reads the text using the current culture's date format.
				if (birthday != "")
					date = DateTime.Parse(birthday);
			}
			catch (Exception)
			{
				lblMessage.Text = "<font color=\"red\">生日: 无效的日期格式! </font>";
				return ;
			}

			// When name or group is empty, Update is not called and retVal stays false, so the
			// same message covers that case and a false return from Update.
			if(name!="" && group!="")
				retVal= ContactBook.Update(
					id,
					name,
					group,
					tbNickname.Text.Trim(),
					ddlNameIndex.SelectedValue[0],
					bool.Parse(rgSex.SelectedValue),
					// 生日_需特殊处理
					date,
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
					cbLunarDate.Checked);

			if(retVal)
				lblMessage.Text="该通讯簿条目已经成功更新。";
			else
				lblMessage.Text="<font color=\"red\">姓名和分组均不能为空。</font>";

			// The group list is rebuilt so a newly typed group appears, then selected.
			InitGroups();
			SelectItemByValue(ddlGroup, group);
		}

		private void btnUpload_Click(object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			System.Web.HttpPostedFile file = Request.Files["photo"];
			if(file != null && file.ContentLength > 0)
			{
				string ext ="";
				// 只支持JPG、PNG、GIF格式(注意：IE的BUG)
				if(file.FileName.ToUpper().EndsWith(".JPG"))
					ext=".JPG";
				else if(file.FileName.ToUpper().EndsWith(".PNG"))
					ext=".PNG";
				else if(file.FileName.ToUpper().EndsWith(".GIF"))
					ext=".GIF";
				else 
					return;
				int uid = int.Parse(e.CommandArgument.ToString());
				if(!CanEditItem(uid))
					return;
				string[] dt = ContactBook.GetPhotos(uid);
				if(dt.Length < int.Parse(Settings.GetValue("MaxPhotoNum")))
				{
					// Files are named entry id, underscore and current photo count; e.g. entry 42
					// with 2 photos saves a PNG as photos/42_2.PNG.
					string path = "photos/" + e.CommandArgument + "_" + dt.Length + ext;
					file.SaveAs(Server.MapPath(path));
					ContactBook.AddPhoto(uid,path);
					InitPhotos(uid);
				}
				else
					btnUpload.Enabled=false;
			}
		}

		private void btnDelete_Click(object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			// An empty list has nothing to delete; otherwise the photo is identified by its
			// position in the list.
			if(ddlPhotos.Items.Count == 0) return ;
			int id = int.Parse(e.CommandArgument.ToString());
			if(!CanEditItem(id))
				return;
			ContactBook.DeletePhoto(id,ddlPhotos.SelectedIndex,Page);
			InitPhotos(id);
		}
		private bool CanEditItem(int id)
		{
			if(ContactBook.BelongToContactBook(GetUserId(), id))
				return true;
			lblMessage.Text="<font color=\"red\">你无权编辑该通讯簿记录。</font>";
			return false;
		}
		#endregion

		/// <summary>
		/// Public-access visitors are redirected even before the session is validated.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// 控制访客权限
			if (Users.IsPublicAccess(Page))
				Response.Redirect("default.aspx");
			
			Users.Validate(Page,true);
			if(!Page.IsPostBack)
			{
				// A missing or non-numeric id makes int.Parse throw.
				id = int.Parse(Request.QueryString["id"]); 
				btnUpdate.CommandArgument = id.ToString();
				btnUpload.CommandArgument = id.ToString();
				btnDelete.CommandArgument = id.ToString();
				btnView.CommandArgument = id.ToString();
				// For an entry outside the current book every button is disabled and the fields
				// stay empty.
				if(!ContactBook.BelongToContactBook(GetUserId(), id))
					{
						lblMessage.Text="<font color=\"red\">你无权编辑该通讯簿记录。</font>";
						btnDelete.Enabled=false;
						btnUpdate.Enabled=false;
						btnUpload.Enabled=false;
						btnView.Enabled=false;
						return;
					}

				InitGroups();
				InitPhotos(id);
				RefillData(id);
			}
		}

		private void RefillData(int id)
		{
			DataTable dt=ContactBook.GetBookItem(id); 
			if(dt.Rows.Count > 0)
			{
				tbName.Text= dt.Rows[0]["Name"].ToString();
				SelectItemByValue(ddlNameIndex, dt.Rows[0]["Index"].ToString());
				SelectItemByValue(ddlGroup, dt.Rows[0]["Group"].ToString());
				tbNickname.Text= dt.Rows[0]["Nickname"].ToString();
				// True in Male selects the first radio item, false the second.
				rgSex.SelectedIndex = ((bool)dt.Rows[0]["Male"]? 0 : 1);
				DateTime d = (DateTime)dt.Rows[0]["Birthday"];
				tbBirthday.Text = d.ToShortDateString();
				// The stored 1900-01-01 shows as an empty box, so saving again keeps that same
				// date.
				if(d == new DateTime(1900,1,1)) 
						tbBirthday.Text="";
				tbJob.Text= dt.Rows[0]["Job"].ToString();
				tbOfficePhone.Text= dt.Rows[0]["OfficePhone"].ToString();
				tbHomePhone.Text= dt.Rows[0]["HomePhone"].ToString();
				tbMobilePhone.Text= dt.Rows[0]["MobilePhone"].ToString();
				tbAddress.Text= dt.Rows[0]["Address"].ToString();
				tbPostcode.Text= dt.Rows[0]["Postcode"].ToString();
				tbIM_QQ.Text= dt.Rows[0]["IM_QQ"].ToString();
				tbIM_MSN.Text= dt.Rows[0]["IM_MSN"].ToString();
				tbIM_Yahoo.Text= dt.Rows[0]["IM_Yahoo"].ToString();
				tbIM_Skype.Text= dt.Rows[0]["IM_Skype"].ToString();
				tbEmail.Text= dt.Rows[0]["Email"].ToString();
				tbHomepage.Text= dt.Rows[0]["Homepage"].ToString();
				tbComment.Text= Server.HtmlDecode(dt.Rows[0]["Comment"].ToString());
				cbLunarDate.Checked=(bool)dt.Rows[0]["IsLunarDate"];
			}
		}

		private bool IsPublicMode()
		{
			// Public mode is on whenever any value is stored under the session key built from
			// SessionPrefix.
			string session_id = Settings.SessionPrefix + "_PublicMode";
			if (Session[session_id] != null)
				return true;
			return false;
		}

		private int GetUserId()
		{
			int id = Users.GetUserId(Users.GetUsername(Page));
			if(id <= 0)
				Users.SignOut(Page,true);

			// 在公开状态下，编辑条目需要控制权限
			if(IsPublicMode())
			{
				// In public mode the public account's id replaces the user's, so ownership checks,
				// groups and edits all use the public book.
				string public_account = Settings.GetValue("PublicAccount");
				id = Users.GetUserId(public_account);
			}

			return id;
		}

		private void InitGroups()
		{
			int uid = GetUserId();
			// 绑定数据
			DataTable dt = ContactBook.GetGroups(uid);
			ddlGroup.DataSource=dt;
			ddlGroup.DataTextField="Group";
			ddlGroup.DataValueField="Group";
			ddlGroup.DataBind();
			// The new-group item has an empty value and goes last; changing the list runs the
			// BringNewGroupBox client script.
			ddlGroup.Items.Add(new ListItem("新组...",""));
			ddlGroup.Attributes["onchange"]="BringNewGroupBox()";
		}

		private void InitPhotos(int id)
		{
			string[] dt = ContactBook.GetPhotos(id);
			ddlPhotos.DataSource=dt;
			ddlPhotos.DataBind();

			// 显示第一张相片
			ddlPhotos.Attributes["onchange"]="PreviewPhoto()";
			string maxNum = Settings.GetValue("MaxPhotoNum");
			lblPhotoMax.Text= maxNum;
			// Upload stays enabled only while the photo count is below MaxPhotoNum.
			btnUpload.Enabled = dt.Length < int.Parse(maxNum);
		}

		/// <summary>
		/// 设置DropDownList的选择项
		/// </summary>
		private void SelectItemByValue(DropDownList list,string value)
		{
			// 找出对应的选项
			for(int i=0;i<list.Items.Count;i++)
			{
				// Values must match exactly; when no item matches, the selection is left
				// unchanged.
				if(value == list.Items[i].Value)
				{
					list.Items[i].Selected=true;
					break;
				}
			}			
		}
	}

}
