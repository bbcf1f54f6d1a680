/*
 * Serves the main contact-list page. It checks the visitor's login, then lists the contact rows of
 * one account in a paged grid. The list can be narrowed by group, by index letter or by a field
 * search. Which account is used comes from GetUserId, which swaps in the configured public account
 * while public mode is on, so listing, searching, exporting and deleting all follow that mode.
 * Search state and the chosen index letter live in ViewState, and the listing handlers end by
 * calling BindDataGrid, which gets rows from GetDataSource and filters them on the DataTable's
 * DefaultView.
 */
namespace RalreLor.ContactBook
{
    using System;
    using System.IO;
    using System.Data;
    using System.Data.OleDb;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    public class DefaultPage : Page
    {
        protected TextBox tbSearchText;
        protected DropDownList ddlFields;
        protected DropDownList ddlGroup;
        protected Button btnSearch;
        protected Button btnShowAll;
        protected DataGrid dgContactBook;
        protected LinkButton btnIndexAll;
        protected LinkButton btnIndexA;
        protected LinkButton btnIndexB;
        protected LinkButton btnIndexC;
        protected LinkButton btnIndexD;
        protected LinkButton btnIndexE;
        protected LinkButton btnIndexF;
        protected LinkButton btnIndexG;
        protected LinkButton btnIndexH;
        protected LinkButton btnIndexI;
        protected LinkButton btnIndexJ;
        protected LinkButton btnIndexK;
        protected LinkButton btnIndexL;
        protected LinkButton btnIndexM;
        protected LinkButton btnIndexN;
        protected LinkButton btnIndexO;
        protected LinkButton btnIndexP;
        protected LinkButton btnIndexQ;
        protected LinkButton btnIndexR;
        protected LinkButton btnIndexS;
        protected LinkButton btnIndexT;
        protected LinkButton btnIndexU;
        protected LinkButton btnIndexV;
        protected LinkButton btnIndexW;
        protected LinkButton btnIndexX;
        protected LinkButton btnIndexY;
        protected LinkButton btnIndexZ;
        protected LinkButton btnIndex0;
        protected LinkButton btnExit;
        protected LinkButton btnPublicBook;
        protected HtmlGenericControl linkUserAdmin;
        protected HtmlGenericControl linkMainMenu;
        protected HtmlGenericControl linkImportToPublic;
        protected Label lblUser;
        protected Label lblMessage;
        protected Label lblSearchMessage;
        protected LinkButton btnContactBook;
        protected LinkButton btnImport;
        protected LinkButton btnExport;
        protected LinkButton btnDownloadPhotos;
        protected LinkButton btnDeleteAll;
        protected HyperLink lnkLogin;
        protected Panel authorPanel;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            dgContactBook.PageIndexChanged += new DataGridPageChangedEventHandler(dgContactBook_PageIndexChanged);
            btnExit.Click += new EventHandler(btnExit_Click);
            btnShowAll.Click += new EventHandler(btnShowAll_Click);
            // All index link buttons share one handler, FilterIndexChanged, which tells them apart
            // only by their Text.
            btnIndexAll.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexA.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexB.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexC.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexD.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexE.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexF.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexG.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexH.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexI.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexJ.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexK.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexL.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexM.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexN.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexO.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexP.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexQ.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexR.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexS.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexT.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexU.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexV.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexW.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexX.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexY.Click += new EventHandler(this.FilterIndexChanged);
            btnIndexZ.Click += new EventHandler(this.FilterIndexChanged);
            btnIndex0.Click += new EventHandler(this.FilterIndexChanged);
            btnSearch.Click += new EventHandler(btnSearch_Click);
            ddlGroup.SelectedIndexChanged += new EventHandler(ddlGroup_Changed);
            btnContactBook.Click += new EventHandler(btnContactBook_Click);
            btnImport.Click += new EventHandler(btnImport_Click);
            btnExport.Click += new EventHandler(btnExport_Click);
            btnDeleteAll.Click += new EventHandler(btnDeleteAll_Click);
        }

        /// <summary>
        /// Removes every entry of the account GetUserId resolves, so in public mode it empties the
        /// public book rather than the user's own.
        /// </summary>
        private void btnDeleteAll_Click(object sender, EventArgs e)
        {
            int u = GetUserId();
            string sql = "SELECT ID FROM ContactBook WHERE UserId=" + u;
            DataTable dt = DataHandler.QueryDataTable(sql);
            for(int i = 0; i < dt.Rows.Count; i++)
            {
                int id = (int) dt.Rows[i][0];
                // Each entry's photo files are removed before its record, then the grid goes back
                // to page 0 once the loop ends.
                ContactBook.DeletePhotoFiles(id, this.Page);
                ContactBook.Delete(id);
            }
            BindDataGrid(0);
        }

        private void btnDownloadPhotos_Click(object sender, EventArgs e)
        {
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            string templatePath = Server.MapPath("common/ContactBookTemplate.xls");
            // The copy gets a fresh GUID name in the temp folder, so two exports running at once
            // write to different files.
            string exportPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            if(File.Exists(templatePath))
            {
                bool copied = false;
                try
                {
                    File.Copy(templatePath, exportPath, true);
                    copied = true;
                }
                catch(IOException)
                {
                    // On a failed copy only the message is set; copied stays false, so no export
                    // runs and nothing is sent.
                    lblMessage.Text = "<font color=\"Red\">无法创建导出文件！</font>";
                }
                if(copied)
                {
                    int u = GetUserId();

                    int count = ContactBook.ExportToExcel(u, exportPath, "我的通讯簿$");
                    // The workbook is read into memory and the temp copy deleted before any
                    // response is written, so the file is removed whether or not rows were
                    // exported.
                    byte[] workbook = File.ReadAllBytes(exportPath);
                    File.Delete(exportPath);
                    // A count of zero or less is treated as nothing exported: the page stays and
                    // shows a message instead of offering a download.
                    if(count > 0)
                    {
                        Response.ContentType = "application/vnd.ms-excel";
                        Response.AddHeader("Content-Disposition", "attachment; filename=ContactBook.xls");
                        Response.BinaryWrite(workbook);
                        // Response.End stops the page here so no page markup is appended after the
                        // workbook bytes.
                        Response.End();
                    }
                    else
                        lblMessage.Text = "<font color=\"Red\">没有导出任何数据！</font>";
                }
            }
        }
        
        private void btnImport_Click(object sender, EventArgs e)
        {
            // Unlike GetUserId, me is always the signed-in account and is not swapped in public
            // mode; u is the public account's id, and both go to ImportContactBook.
            int u = Users.GetUserId(Settings.GetValue("PublicAccount"));
            int me = Users.GetUserId(Users.GetUsername(this.Page));
            ContactBook.ImportContactBook(me, u);
            // rebind
            BindDataGrid(0);
        }

        protected void btnDeleteItem_Click(object sender, CommandEventArgs e)
        {
            // The id comes from the row button's CommandArgument; if BelongToContactBook rejects
            // it for the current account, the click does nothing and shows no message.
            int id = int.Parse(e.CommandArgument.ToString());
            if (!ContactBook.BelongToContactBook(GetUserId(), id))
                return;
            ContactBook.DeletePhotoFiles(id, this.Page);
            ContactBook.Delete(id);
            // rebind DataGrid
            InitGroup();
            BindDataGrid(0);
        }
        
        protected void btnUpdateItem_Click(object sender, CommandEventArgs e)
        {
            int id = int.Parse(e.CommandArgument.ToString());
            Response.Redirect("update.aspx?id=" + id);
        }
        
        private void btnSearch_Click(object sender, EventArgs e)
        {
            // With search on, GetDataSource runs the field search on every later bind, including
            // paging and group changes, until Show All sets it off; the index letter is cleared at
            // the same time.
            ViewState["search"] = "on";
            ViewState["name_index"] = "";
            BindDataGrid(0);
        }

        private void btnShowAll_Click(object sender, EventArgs e)
        {
            ViewState["search"] = "off";
            ViewState["name_index"] = "";
            BindDataGrid(0);
        }

        private void FilterIndexChanged(object sender, EventArgs e)
        {
            LinkButton button = (LinkButton) sender;
            string name_index;
            // The all button clears the index filter and the other button maps to index "0"; any
            // other button's text, such as A, is used as the index value itself.
            if (button.Text == "所有")
                name_index = "";
            else if (button.Text == "其他" )
                name_index = "0";
            else
                name_index = button.Text;
            ViewState["name_index"] = name_index;
            BindDataGrid(0);
        }

        private void ddlGroup_Changed(object sender, EventArgs e)
        {
            // Keeps the current page; BindDataGrid clamps it if the newly filtered list has fewer
            // pages.
            BindDataGrid(dgContactBook.CurrentPageIndex);
        }

        private void btnContactBook_Click(object sender, EventArgs e)
        {
            if(ContactBook.IsPublicMode(this.Page))
                // Switch to normal mode
                ContactBook.DisablePublicMode(this.Page);
            else
                // Swithc to public mode
                ContactBook.EnablePublicMode(this.Page);
            // After toggling the mode, a redirect reloads the page so the first-request setup in
            // Page_Load runs again for the other account.
            ReloadContactBook();
        }

        private void UpdateContactBookLink()
        {
            // The link names the book the user would switch to, not the one being shown.
            if(ContactBook.IsPublicMode(this.Page))
            {
                btnContactBook.Text = "我的通讯簿";
                btnContactBook.ToolTip = "查看我自己的通讯簿";
            }
            else
            {
                btnContactBook.Text = "公共通讯簿";
                btnContactBook.ToolTip = "管理公开的通讯簿";
            }
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // A visitor who is not logged in gets public tickets when AllowPublic is "1"; everyone
            // else must pass Users.Validate.
            if (!Users.AlreadyLogin(this.Page) && Settings.GetValue("AllowPublic") == "1")
                Users.SetPublicTickets(this.Page);
            else
                Users.Validate(this.Page, true);
            this.UpdateContactBookLink();

            int u = GetUserId();
            string today = DateTime.Now.ToLongDateString() + " " + DateInfo.Now.Weekday + " 农历" + DateInfo.Now.LunarDate;
            // Setup runs only on the first request and only when an account id resolved; on
            // postbacks the handlers rebind the grid themselves.
            if ( u > 0 && !this.Page.IsPostBack)
            {
                // add confirmation to the delete-all button
                Tools.SetConfirmMessage(btnDeleteAll, "你确定要删除所有的通讯簿条目？");

                DataTable user_dt = Users.GetUser(u);
                if (user_dt.Rows.Count > 0)
                {
                    string lbl_user = user_dt.Rows[0]["Name"].ToString();
                    // Falls back to the Username column when the Name column is empty.
                    if (lbl_user.Length == 0)
                        lbl_user = user_dt.Rows[0]["Username"].ToString();
                    lblUser.Text = "用户: " + "<strong>" + Server.HtmlEncode(lbl_user) + "</strong>" + ", " + today;
                }

                // Init Query groups
                InitGroup();

                // Bind DataGrid
                BindDataGrid(0);

                // Check if public access
                if (Users.IsPublicAccess(this.Page))
                {
                    linkMainMenu.Visible = false;
                    lnkLogin.Visible = true;
                    authorPanel.Visible = false;
                    // don't need to edit
                    dgContactBook.Columns[dgContactBook.Columns.Count - 1].Visible = false;
                }
                else
                {
                    // Check if allow access user admin
                    linkUserAdmin.Visible = Users.IsInRole(Users.GetUsername(this.Page), Users.UserTypes.Administrator);
                    if (ContactBook.IsPublicMode(this.Page))
                        linkImportToPublic.Visible = true;
                    lnkLogin.Visible = false;                    
                }
            }
        }

        /// <summary>
        /// Resolves the signed-in user's id and calls SignOut when it is zero or less; in public
        /// mode it then replaces the id with that of the PublicAccount setting.
        /// </summary>
        private int GetUserId()
        {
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

        /// <summary>
        /// The requested page index is passed on unchecked; BindDataGrid clamps it to the pages
        /// that exist.
        /// </summary>
        private void dgContactBook_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
        {
            BindDataGrid(e.NewPageIndex);
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            Users.SignOut(this.Page, true);
        }

        private void ReloadContactBook()
        {
            Response.Redirect("default.aspx");
        }

        #region DataGrid Methods

        /// <summary>
        /// Builds a RowFilter from the selected group and index letter and doubles single quotes so
        /// a value like O'Neil stays one literal. For example, group Work with index A gives
        /// [Group]='Work' AND [Index]='A'; an empty value adds no clause.
        /// </summary>
        private void BindDataGrid(int newPageIndex)
        {
            string filterExpr = "";
            string group = ddlGroup.SelectedValue;
            // Appending "" turns a missing ViewState entry into an empty string, which means no
            // index filter.
            string name_index = ViewState["name_index"] + "";
            if (group != "")
                filterExpr = "[Group]='" + group.Replace("'", "''") + "'";

            if (name_index != "")
            {
                if (group == "")
                    filterExpr = "[Index]='" + name_index.Replace("'", "''") + "'";
                else
                    filterExpr += " AND [Index]='" + name_index.Replace("'", "''") + "'";
            }

            DataTable contactBook_dt = GetDataSource();
            // A null source means GetDataSource rejected the search and already set
            // lblSearchMessage; the grid and counts are left as they were.
            if (contactBook_dt != null)
            {
                if (filterExpr.Length > 0)
                    contactBook_dt.DefaultView.RowFilter = filterExpr;

                // set records data source
                dgContactBook.DataSource = contactBook_dt;
                // The page count uses integer division: 25 rows at 10 per page gives 24/10+1 = 3,
                // and 0 rows gives -1/10+1 = 1, so there is at least one page.
                int top = (contactBook_dt.DefaultView.Count - 1) / dgContactBook.PageSize + 1;
                // An index past the last page falls back to the last page; asking for index 5 when
                // there are 3 pages shows index 2.
                dgContactBook.CurrentPageIndex = newPageIndex < top ? newPageIndex : top - 1;
                dgContactBook.DataBind();
                lblMessage.Text = "总共找到 " + contactBook_dt.DefaultView.Count 
                    + " 条通讯簿记录，共 " + top + " 页。";
                lblSearchMessage.Text = "";
            }
        }

        /// <summary>
        /// Returns the search result while ViewState search is on, otherwise the full book of
        /// GetUserId's account. Each search query adds the UserId condition as an integer.
        /// </summary>
        private DataTable GetDataSource()
        {
            if (ViewState["search"] + "" == "on")
            {
                // do search
                string field = ddlFields.SelectedValue;
                if (field == "Birthday")
                {
                    string value = tbSearchText.Text.Trim();
                    // An empty date searches for 1900-01-01; a date that cannot be parsed clears
                    // the box, sets a message and returns null.
                    DateTime dt = new DateTime(1900, 1, 1);
                    try
                    {
                        if (value != "")
                            dt = DateTime.Parse(value);
                    }
                    catch (Exception)
                    {
                        lblSearchMessage.Text = "<font color=\"red\">无效的日期格式! </font>";
                        tbSearchText.Text = "";
                        return null;
                    }
                    
                    string sql = "SELECT * FROM ContactBook WHERE Birthday=? " + "AND UserId=" + GetUserId();
                    OleDbCommand cmd = new OleDbCommand();
                    cmd.CommandText = sql;
                    // OleDb parameters bind by position to each ? placeholder, so the name given
                    // here does not matter.
                    OleDbParameter pBirthday = cmd.Parameters.Add("@p1", OleDbType.DBDate);
                    pBirthday.Value = dt;

                    return DataHandler.QueryDataTable(cmd);
                }
                else if (field == "Phone")
                {
                    string searchContent = "%" + tbSearchText.Text.Trim() + "%";
                    // The % on each side makes a contains-match, and a length of 2 means the
                    // trimmed text was empty.
                    if (searchContent.Length == 2)
                    {
                        lblSearchMessage.Text = "<font color=\"red\">请输入电话号码! </font>";
                        return null;
                    }

                    string sql = "SELECT * FROM ContactBook WHERE (OfficePhone LIKE ? " + 
                        " OR " + " HomePhone LIKE ? " + " OR " + "MobilePhone LIKE ?) " +
                        "AND UserId=" + GetUserId();

                    OleDbCommand cmd = new OleDbCommand();
                    cmd.CommandText = sql;
                    // The same value is added three times because each of the three ? placeholders
                    // needs its own positional parameter.
                    cmd.Parameters.Add("@p1", searchContent);
                    cmd.Parameters.Add("@p2", searchContent);
                    cmd.Parameters.Add("@p3", searchContent);

                    return DataHandler.QueryDataTable(cmd);
                }
                else
                {
                    string searchContent = "%" + tbSearchText.Text.Trim() + "%";
                    if (searchContent.Length == 2)
                    {
                        lblSearchMessage.Text = "<font color=\"red\">搜索内容不能为空! </font>";
                        return null;
                    }

                    // only fields offered in the list may be searched
                    if (ddlFields.Items.FindByValue(field) == null)
                        return null;
                    
                    string sql = "SELECT * FROM ContactBook WHERE " + field + " LIKE " + " ? " +
                        "AND UserId=" + GetUserId();
                    OleDbCommand cmd = new OleDbCommand();
                    cmd.CommandText = sql;
                    cmd.Parameters.Add("@p1", searchContent);

                    return DataHandler.QueryDataTable(cmd);
                }
            }
            
            // do query
            return ContactBook.GetPrivateBook(GetUserId());
        }
        #endregion

        #region Group list methods

        /// <summary>
        /// Binds the group names of GetUserId's account, then adds an all-groups item with an empty
        /// value and selects it. BindDataGrid reads that empty value as no group filter.
        /// </summary>
        private void InitGroup()
        {
            int u = GetUserId();
            DataTable dt = ContactBook.GetGroups(u);

            ddlGroup.DataSource = dt;
            ddlGroup.DataTextField = "Group";
            ddlGroup.DataValueField = "Group";
            ddlGroup.DataBind();

            ddlGroup.Items.Add(new ListItem("所有组", ""));
            ddlGroup.SelectedIndex = ddlGroup.Items.Count - 1;
        }

        #endregion
    }
}
