/*
 * Administrator page that loads system-wide settings into form controls, writes edits back through
 * Settings, and checks a remote XML feed for a newer release. Page_Load turns away
 * non-administrators, adds the public-access keys if they are absent, and fills the controls on
 * the first request only. Postbacks then reach btnSave_Click or btnCheckUpdate_Click, which OnInit
 * wired up. On/off flags are stored as the strings "1" and "0". The update check compares dotted
 * version strings number by number through IsUpdatedVersion.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;

namespace RalreLor.ContactBook
{
	/// <summary>
	/// 系统选项
	/// </summary>
	public class OptionsPage : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox tbMaxUsers;
		protected System.Web.UI.WebControls.TextBox tbMaxItems;
		protected System.Web.UI.WebControls.TextBox tbMaxPhotos;
		protected System.Web.UI.WebControls.TextBox tbSMTPAddress;
		protected System.Web.UI.WebControls.TextBox tbSMTPUsername;
		protected System.Web.UI.WebControls.TextBox tbSMTPPassword;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Button btnCheckUpdate;
		protected System.Web.UI.WebControls.Label lblUpdateMessage;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.CheckBox cbAllowUserLogon;
		protected System.Web.UI.WebControls.CheckBox cbAllowRegistration;
		protected System.Web.UI.WebControls.CheckBox cbEmailNotification;
		protected System.Web.UI.WebControls.CheckBox cbEnableRegisteredUser;
		protected System.Web.UI.WebControls.CheckBox cbSMTPAdminOnly;
		protected System.Web.UI.WebControls.TextBox tbPublicAccount;
		protected System.Web.UI.WebControls.CheckBox cbAllowPublic;
	
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			btnSave.Click += new EventHandler(btnSave_Click);
			btnCheckUpdate.Click +=new EventHandler(btnCheckUpdate_Click);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Validate runs before the role check so an unauthenticated request is handled first;
			// a signed-in user who is not an administrator is then sent to default.aspx.
			Users.Validate(Page,true);		
			//验证
			if(!Users.IsInRole(Users.GetUsername(Page),Users.UserTypes.Administrator))
				Response.Redirect("default.aspx");
			// Controls are filled only on the first request, because on postback view state
			// carries the administrator's edits and refilling would overwrite them before the
			// click handler reads them.
			if(!Page.IsPostBack)
			{
				// 兼容老版本
				if(! Settings.HasKey("AllowPublic"))
				{
					Settings.Add("AllowPublic","0");
					Settings.Add("PublicAccount","Public");
				}
				RefillData();
			}
		}
	
		private void RefillData()
		{
			// A checkbox is checked only when its setting is exactly "1", so a missing or any
			// other value shows as unchecked.
			cbAllowUserLogon.Checked = Settings.GetValue("AllowUserLogon") == "1";
			cbAllowRegistration.Checked = Settings.GetValue("AllowRegistration") == "1";
			cbEmailNotification.Checked = Settings.GetValue("EmailNotification") == "1";
			cbEnableRegisteredUser.Checked = Settings.GetValue("EnableRegisteredUser") == "1";
			cbSMTPAdminOnly.Checked = Settings.GetValue("SMTPAdminOnly") == "1";
			
			tbMaxUsers.Text = Settings.GetValue("MaxUsers");
			tbMaxItems.Text = Settings.GetValue("MaxBookItemEachUser");
			tbMaxPhotos.Text = Settings.GetValue("MaxPhotoNum");
			tbSMTPAddress.Text= Settings.GetValue("SMTPAddress");
			tbSMTPUsername.Text= Settings.GetValue("SMTPUsername");
			tbSMTPPassword.Text= Settings.GetValue("SMTPPassword");
			lblUpdateMessage.Text="系统当前版本: <strong>" + Settings.GetValue("CurrentVersion") +"</strong>";
			cbAllowPublic.Checked = Settings.GetValue("AllowPublic") == "1";
			tbPublicAccount.Text = Settings.GetValue("PublicAccount");
		}
	
		#region 事件处理: 检查更新、保存系统选项
		
		private void btnSave_Click(Object sender, System.EventArgs e)
		{
			// Checkbox states become 1 or 0 so they are stored in the same "1"/"0" form that
			// RefillData compares against.
			int bAllowUserLogon = cbAllowUserLogon.Checked ? 1:0;
			int bAllowRegistration = cbAllowRegistration.Checked ? 1:0;
			int bEmailNotification = cbEmailNotification.Checked ? 1:0;
			int bEnableRegisteredUser = cbEnableRegisteredUser.Checked ? 1:0;
			int bSMTPAdminOnly = cbSMTPAdminOnly.Checked ? 1 : 0;
			int bAllowPublic = cbAllowPublic.Checked ? 1 : 0;
			
			try
			{
				// All three limits are parsed before any SetValue call, so a non-numeric or
				// out-of-range entry jumps to the catch and no setting is written; writing the
				// parsed number also normalises input, e.g. " 050 " is stored as "50".
				int maxUsers = int.Parse(tbMaxUsers.Text.Trim());
				int maxItems = int.Parse(tbMaxItems.Text.Trim()); 
				int maxPhotos = int.Parse(tbMaxPhotos.Text.Trim());
				Settings.SetValue("AllowUserLogon",bAllowUserLogon.ToString());
				Settings.SetValue("AllowRegistration",bAllowRegistration.ToString());
				Settings.SetValue("EmailNotification",bEmailNotification.ToString());
				Settings.SetValue("EnableRegisteredUser",bEnableRegisteredUser.ToString());
				Settings.SetValue("MaxUsers",maxUsers.ToString());
				Settings.SetValue("MaxBookItemEachUser",maxItems.ToString());
				Settings.SetValue("MaxPhotoNum",maxPhotos.ToString());
				Settings.SetValue("SMTPAdminOnly",bSMTPAdminOnly.ToString());
				Settings.SetValue("SMTPAddress",tbSMTPAddress.Text.Trim());
				Settings.SetValue("SMTPUsername",tbSMTPUsername.Text.Trim());
				Settings.SetValue("SMTPPassword",tbSMTPPassword.Text.Trim());
				Settings.SetValue("AllowPublic",bAllowPublic.ToString());
				
				// AllowPublic has already been written from the checkbox; when the named public
				// account does not exist, it is overwritten with "0" and the checkbox cleared,
				// while the other settings stay saved.
				if(Users.UserExists(tbPublicAccount.Text.Trim()))
				{
					Settings.SetValue("PublicAccount",tbPublicAccount.Text.Trim());
					lblMessage.Text="你对系统选项的修改已经保存。";
				}
				else
				{
					Settings.SetValue("AllowPublic","0");
					cbAllowPublic.Checked=false;
					lblMessage.Text= "<font color=\"red\">你输入的公开帐号不存在，请重新输入。</font>";
				}
			}
			catch(Exception)
			{
				lblMessage.Text= "<font color=\"red\">无法保存对系统选项进行的修改。</font>";
			}
		}

		/// <summary>
		/// When loading the feed from UpdateUrl fails, only the message is set; doc stays empty, so
		/// DocumentElement is null and the rest of the method is skipped.
		/// </summary>
		private void btnCheckUpdate_Click(Object sender, EventArgs e)
		{
			XmlDocument doc=new XmlDocument();
			string update_url = Settings.GetValue("UpdateUrl");
			try
			{
				XmlReaderSettings readerSettings = new XmlReaderSettings();
				readerSettings.DtdProcessing = DtdProcessing.Ignore;
				using(XmlReader reader = XmlReader.Create(update_url, readerSettings))
					doc.Load(reader);
			}
			catch(Exception)
			{
				lblUpdateMessage.Text="无法连接服务器以获取更新信息。";
			}
			if(doc.DocumentElement!=null)
			{
				string product=Settings.GetValue("Product");
				// Picks the product element whose name attribute equals the Product setting.
				XmlNode node=doc.SelectSingleNode("/updates/product[@name='"+product+"']");
				if(node!=null)
				{
					string currentVersion=Settings.GetValue("CurrentVersion");
					// Children are read by position: the first is the version, the second the
					// change log, the third the download URL and the fourth the release date, so
					// the feed must keep this order and each element must have a text child.
					string updateVersion=node.ChildNodes[0].FirstChild.Value;
					string downloadUrl=node.ChildNodes[2].FirstChild.Value;
					string changeLog=node.ChildNodes[1].FirstChild.Value;
					string releaseDate=node.ChildNodes[3].FirstChild.Value;
					// True means the installed version is at least as new as the feed's version.
					bool isNewestVersion=IsUpdatedVersion(currentVersion, updateVersion);
					lblUpdateMessage.Text="<p>检查到<b>"+product+"</b>的最新版本为<b>"+updateVersion+"</b>(发布于"+releaseDate+
						") 。你的当前版本为<b>"+currentVersion+"</b>，你的通讯簿系统<b>"+(isNewestVersion?"是":"不是")+"最新</b>的。</p>";
					lblUpdateMessage.Text+="\n<p>下载地址: <a href=\""+downloadUrl+"\">"+product+" v"+updateVersion+"</a></p>";
					lblUpdateMessage.Text+="\n<div style=\"border:1px solid #E0E0E0;padding:5px;background-color:#FFFFF0\">"+
						changeLog+"</div>";
				}
				else
					lblUpdateMessage.Text="找不到该产品的更新信息。";
			}
		}

		/// <summary>
		/// 比较版本大小
		/// </summary>
		/// <returns> 当前版本不低于更新版本则返回真 </returns>
		private bool IsUpdatedVersion(string currentVerion, string updateVersion)
		{
			// Splits both versions on dots and compares each part as an integer, treating a
			// missing part as 0; e.g. 1.2 against 1.10 gives 2 < 10 and returns false, while 2.0
			// against 2 finds every part equal and returns true.
			string[] currentArray = currentVerion.Split('.');
			string[] updateArray = updateVersion.Split('.');

			for(int i=0;i<Math.Max(currentArray.Length,updateArray.Length);i++)
			{
				int intCur = i<currentArray.Length ? int.Parse(currentArray[i]) : 0;
				int intUp = i<updateArray.Length ? int.Parse(updateArray[i]) : 0;

				if( intCur < intUp )
					return false;
				if( intCur > intUp )
					return true;
			}
			// Every part is equal, so the current version counts as not older.
			return true;
		}

		#endregion
	}
}
