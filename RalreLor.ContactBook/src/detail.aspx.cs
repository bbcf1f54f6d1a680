/*
 * Shows one contact entry, chosen by the id query-string value, after the same login or
 * public-ticket check the list page uses. Ownership is checked with BelongToContactBook against
 * GetUserId, which in public mode means the public account; a failed check shows only a message.
 * The row is stored in BookItem before pnlDetail is data-bound, and the semicolon-separated Photos
 * value becomes linked images.
 */
namespace RalreLor.ContactBook
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    
    public class DetailPage : Page
    {
        protected Panel pnlDetail;
        protected Panel pnlPhotos;
        protected LinkButton btnModify;
        protected HtmlGenericControl linkEditing;
        protected Label lblMessage;

        // Data from DataSource
        private int id;
        public DataRow BookItem;
        public DateTime BlankDate;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            
            // init event handlers
            btnModify.Command += new CommandEventHandler(btnModify_Click);
        }

        private void Page_Load(object sender, EventArgs e)
        {
            if (!Users.AlreadyLogin(this.Page) && Settings.GetValue("AllowPublic") == "1")
                Users.SetPublicTickets(this.Page);
            else
                Users.Validate(this.Page, true);

            if (!this.Page.IsPostBack)
            {
                // get item ID
                id = int.Parse(Request.QueryString["id"]);
                DataTable bookItems = ContactBook.GetBookItem(id);

                // default values
                btnModify.CommandArgument = id.ToString();
                if (!ContactBook.BelongToContactBook(GetUserId(), id))
                {
                    lblMessage.Text = "<font color=\"red\">你无权查看该通讯簿记录。</font>";
                }
                else
                {
                    if (Users.IsPublicAccess(this.Page))
                        linkEditing.Visible = false;
                    
                    if (bookItems.Rows.Count > 0)
                    {
                        BookItem = bookItems.Rows[0];
                        // BookItem is assigned first so that bindings evaluated during
                        // pnlDetail.DataBind find the loaded row.
                        pnlDetail.DataBind();

                        // photos
                        pnlPhotos.Controls.Clear();
                        string photos = BookItem["Photos"].ToString();

                        if (photos == "")
                        {
                            LiteralControl noPhoto = new LiteralControl("<p>还没有上传照片。</p>");
                            pnlPhotos.Controls.Add(noPhoto);
                        }
                        else
                        {
                            // Each semicolon-separated entry becomes one link plus image, used as
                            // both href and src; an empty Photos value shows a no-photos note
                            // instead.
                            string[] photoArray = photos.Split(';');
                            // Add images
                            LiteralControl imgCtl = new LiteralControl();
                            string imgTemplate = "<a href=\"{0}\" target=\"_blank\"><img src=\"{0}\" border=\"0\" hspace=\"5\" vspace=\"10\" /></a><br />\n";
                            for (int i = 0; i < photoArray.Length; i++)
                                imgCtl.Text += string.Format(imgTemplate, photoArray[i]);

                            pnlPhotos.Controls.Add(imgCtl);
                        }// end photo
                    }// end bookItems
                }
            }
        }

        private int GetUserId()
        {
            // Same rule as the list page: sign out on an unresolved id, then use the public
            // account in public mode.
            int u = Users.GetUserId(Users.GetUsername(this.Page));
            if (u <= 0)
                Users.SignOut(this.Page, true);

            if (ContactBook.IsPublicMode(this.Page))
            {
                string publicAccount = Settings.GetValue("PublicAccount");
                u = Users.GetUserId(publicAccount);
            }
            return u;
        }

        private void btnModify_Click(object sender, CommandEventArgs e)
        {
            Response.Redirect("update.aspx?id=" + e.CommandArgument);
        }
    }
}
