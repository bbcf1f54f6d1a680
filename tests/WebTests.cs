/*
 * Drives the contact book web application through Browser sessions against one ContactBookSite,
 * which the xUnit class fixture shares with every test in the class. Tests log in, post form
 * fields by control name, click links by their text, and assert on the returned HTML, which is
 * mostly Chinese UI messages. The site and its database are shared, so most tests that change
 * Settings or Users rows through _site.Sql set them back, and several tests use their own users or
 * groups. This keeps their contacts apart from those of other tests.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class WebTests : IClassFixture<ContactBookSite>
    {
        readonly ContactBookSite _site;

        public WebTests(ContactBookSite site) { _site = site; }

        static Browser Admin() { return Browser.LoggedIn("Admin", "admin"); }

        // Adds a contact through AddItem.aspx
        static void AddContact(Browser browser, string name, string index, string group)
        {
            browser.Get("AddItem.aspx");
            // The mobile number is "139" plus the name's length, so "张三" and "李四" both get 1392
            // and "Other" gets 1395. The phone search and the update form check below rely on
            // this.
            browser.Post("tbName", name, "ddlNameIndex", index, "ddlGroup", "", "tbGroup", group, "tbMobilePhone", "139" + name.Length, "tbEmail", "c@x.example", "btnAdd", "添加");
            Assert.Contains("该信息已经成功添加到你的通讯簿中。", browser.Html);
        }

        // Adds an enabled user with the password pw through UserAdminPage.aspx
        static void AddUser(Browser admin, string username)
        {
            admin.Get("UserAdminPage.aspx");
            admin.Post("tbName", "Name " + username, "tbEmail", username + "@x.example", "tbUsername", username, "tbPassword", "pw", "tbPasswordAgain", "pw", "btnAddUser", "添加用户");
            Assert.Contains("用户 <strong>" + username + "</strong> 已经添加成功。", admin.Html);
        }

        static string[] Names(Browser browser)
        {
            // Takes the link text of every detail.aspx?id= anchor, which is the list of contact
            // names as rendered.
            return Regex.Matches(browser.Html, @"detail\.aspx\?id=\d+"">([^<]+)<").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void LogIn()
        {
            Browser browser = new Browser();
            browser.Get("login.aspx");
            // The logon button is an image button, so a click posts its x and y coordinates
            // instead of a value.
            browser.Post("tbUsername", "Admin", "tbPassword", "wrong", "btnLogon.x", "5", "btnLogon.y", "5");
            Assert.Contains("错误的用户名或登录密码", browser.Html);
            browser.Post("btnRegister.x", "5", "btnRegister.y", "5");
            Assert.EndsWith("/common/register.aspx", browser.Url);
            // Logging in with the lower-case name "admin" reaches the account shown as
            // Administrator.
            Assert.Contains("用户: <strong>Administrator</strong>", Browser.LoggedIn("admin", "admin").Html);
            // A display name that holds markup must come back HTML-encoded. The row is restored
            // right after, so later logins see Guest again.
            _site.Sql("UPDATE Users SET [Name]='<i>Guest</i>' WHERE Username='Guest'");
            Assert.Contains("用户: <strong>&lt;i&gt;Guest&lt;/i&gt;</strong>", Browser.LoggedIn("Guest", "guest").Html);
            _site.Sql("UPDATE Users SET [Name]='Guest' WHERE Username='Guest'");

            _site.Sql("UPDATE Settings SET [Value]='0' WHERE [Key]='AllowUserLogon'");
            Assert.Contains("系统暂时关闭普通用户登录。", Browser.LoggedIn("Guest", "guest").Html);
            // This turns user logon back on and disables the Public account, so its login must
            // show the disabled message and the disabled button image.
            _site.Sql("UPDATE Settings SET [Value]='1' WHERE [Key]='AllowUserLogon'; UPDATE Users SET Enabled=0 WHERE Username='Public'");
            Browser disabled = Browser.LoggedIn("Public", "public");
            Assert.Contains("你的用户账号已被禁用或还未开通。", disabled.Html);
            Assert.Contains("images/login_button_disabled.gif", disabled.Html);
            _site.Sql("UPDATE Users SET Enabled=1 WHERE Username='Public'");

            browser.Get("login.aspx");
            string db = System.IO.Path.Combine(_site.Web, "App_Data/contactbook.db");
            // With the database file moved away, the login post can't open it. The file is moved
            // back before any assertion, so a failing assert can't leave the shared site without
            // its database. The error page must not name the file.
            System.IO.File.Move(db, db + ".away");
            browser.Post("tbUsername", "Admin", "tbPassword", "admin", "btnLogon.x", "5", "btnLogon.y", "5");
            System.IO.File.Move(db + ".away", db);
            Assert.Contains("打开数据库。", browser.Html);
            Assert.DoesNotContain("contactbook.db", browser.Html);
        }

        [Fact]
        public void Register()
        {
            // Turns email notification on, so that registering sends the mail checked below
            // through _site.Mails().
            _site.Sql("UPDATE Settings SET [Value]='1' WHERE [Key]='EmailNotification'");
            Browser browser = new Browser();
            browser.Get("common/register.aspx");
            string[] user = { "tbName", "Carol", "tbEmail", "carol@x.example", "tbUsername", "carol", "tbPassword", "pw", "tbPasswordAgain", "pw", "btnRegister", "注册" };
            // Each invalid post is the valid field list with one pair appended, and the asserted
            // message matches that pair. The cases are a reserved name, a mismatched password, a
            // name starting with a digit, 31 characters ending in '!', and an existing name.
            browser.Post(user.Concat(new[] { "tbUsername", "guest" }).ToArray());
            Assert.Contains("你输入的登录名为系统保留", browser.Html);
            browser.Post(user.Concat(new[] { "tbPasswordAgain", "other" }).ToArray());
            Assert.Contains("你必须提供一致的密码，且不能为空。", browser.Html);
            browser.Post(user.Concat(new[] { "tbUsername", "1carol" }).ToArray());
            Assert.Contains("请输入有效的登录名。", browser.Html);
            browser.Post(user.Concat(new[] { "tbUsername", new string('c', 30) + "!" }).ToArray());
            Assert.Contains("请输入有效的登录名。", browser.Html);
            browser.Post(user.Concat(new[] { "tbUsername", "admin" }).ToArray());
            Assert.Contains("系统已经存在相同的用户名。", browser.Html);
            browser.Post(user);
            Assert.Contains("用户 <strong>carol</strong> 已经注册成功，请返回登录页面登录你的通讯簿。", browser.Html);
            // The registration mail's plain part, once decoded from quoted-printable, must carry
            // the login name and the password on CRLF-ended lines.
            Assert.Contains(_site.Mails(), m => m.Contains("To: carol@x.example") && Mime.QuotedPrintable(Mime.Part(m, "text/plain")).Contains("登录名: carol\r\n密码: pw\r\n"));
            Assert.Contains("用户: <strong>Carol</strong>", Browser.LoggedIn("carol", "pw").Html);
            browser.Post("btnBack", "返回");
            Assert.EndsWith("/login.aspx", browser.Url);
            _site.Sql("UPDATE Settings SET [Value]='0' WHERE [Key]='AllowRegistration'");
            Assert.Contains("抱歉，我们暂不接受新用户注册。", browser.Get("common/register.aspx"));
            _site.Sql("UPDATE Settings SET [Value]='1' WHERE [Key]='AllowRegistration'");
        }

        [Fact]
        public void AddViewEditSearchFilterAndDeleteContacts()
        {
            Browser browser = Browser.LoggedIn("Guest", "guest");
            browser.Get("AddItem.aspx");
            browser.Post("tbName", "Bad", "tbGroup", "G", "tbBirthday", "not a date", "btnAdd", "添加");
            Assert.Contains("生日: 无效的日期格式!", browser.Html);
            AddContact(browser, "张三", "Z", "朋友");
            AddContact(browser, "李四", "L", "同事");
            AddContact(browser, "Other", "0", "同事");
            browser.Get("default.aspx");
            // Reads 张三's record id from its list link. The detail, update and photo paths below
            // are built from that id.
            string zhang = Regex.Match(browser.Html, @"detail\.aspx\?id=(\d+)"">张三<").Groups[1].Value;

            browser.Get("detail.aspx?id=" + zhang);
            Assert.Contains("<td>张三</td>", browser.Html);
            Assert.Contains("还没有上传照片。", browser.Html);
            // Another user, Admin included, is refused this Guest-owned record.
            Assert.Contains("你无权查看该通讯簿记录。", Admin().Get("detail.aspx?id=" + zhang));
            browser.Click("修改");
            Assert.EndsWith("/update.aspx?id=" + zhang, browser.Url);

            // The value is 1392: "139" plus the two characters of 张三.
            Assert.Contains("value=\"139" + "张三".Length + "\"", browser.Html);
            browser.Post("tbNickname", "小张", "tbBirthday", "1990-5-1", "tbComment", "a & b", "btnUpdate", "更新");
            Assert.Contains("该通讯簿条目已经成功更新。", browser.Html);
            Assert.Contains("<option selected=\"selected\" value=\"朋友\">", browser.Html);
            // A .txt upload adds no photo option. The GIF is stored as photos/<id>_0.GIF with the
            // extension upper-cased, and the test also checks that the file exists on disk.
            browser.Upload("photo", "me.txt", new byte[] { 1 }, "btnUpload", "上传照片");
            Assert.DoesNotContain("<option value=\"photos/", browser.Html);
            browser.Upload("photo", "me.gif", Encoding.ASCII.GetBytes("GIF89a"), "btnUpload", "上传照片");
            Assert.Contains("<option value=\"photos/" + zhang + "_0.GIF\">", browser.Html);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(_site.Web, "photos/" + zhang + "_0.GIF")));
            browser.Click("查看");
            Assert.Contains("<td>小张</td>", browser.Html);
            // The birthday entered as 1990-5-1 is displayed as 1990/5/1.
            Assert.Contains("<td>1990/5/1</td>", browser.Html);
            Assert.Contains("<img src=\"photos/" + zhang + "_0.GIF\"", browser.Html);
            browser.Get("update.aspx?id=" + zhang);
            // The comment "a & b" must come back encoded inside the textarea.
            Assert.Contains("a &amp; b</textarea>", browser.Html);
            browser.Post("btnDelete", "删除照片");
            Assert.DoesNotContain("<option value=\"photos/", browser.Html);
            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(_site.Web, "photos/" + zhang + "_0.GIF")));

            browser.Get("default.aspx");
            Assert.Contains("星期", browser.Html);
            Assert.Contains("农历", browser.Html);
            browser.Post("ddlFields", "[Name]", "tbSearchText", "张", "btnSearch", "搜索");
            Assert.Equal(new[] { "张三" }, Names(browser));
            browser.Post("ddlFields", "Birthday", "tbSearchText", "1990-5-1", "btnSearch", "搜索");
            Assert.Equal(new[] { "张三" }, Names(browser));
            browser.Post("ddlFields", "Birthday", "tbSearchText", "yesterday", "btnSearch", "搜索");
            Assert.Contains("无效的日期格式!", browser.Html);
            // Phone 1392 matches 张三 and 李四 but not Other (1395). The order of results is not
            // fixed, so both sides are sorted before comparing.
            browser.Post("ddlFields", "Phone", "tbSearchText", "1392", "btnSearch", "搜索");
            Assert.Equal(new[] { "张三", "李四" }.OrderBy(n => n), Names(browser).OrderBy(n => n));
            browser.Post("ddlFields", "Job", "tbSearchText", "", "btnSearch", "搜索");
            Assert.Contains("搜索内容不能为空!", browser.Html);
            browser.Post("btnShowAll", "显示所有");
            Assert.Equal(3, Names(browser).Length);
            browser.Click("L");
            Assert.Equal(new[] { "李四" }, Names(browser));
            // Other was added with index "0", and it is listed under the 其他 link rather than under
            // a letter.
            browser.Click("其他");
            Assert.Equal(new[] { "Other" }, Names(browser));
            browser.Click("所有");
            // Posting __EVENTTARGET as ddlGroup imitates the dropdown's auto-postback, which
            // filters the list to the 同事 group.
            browser.Post("__EVENTTARGET", "ddlGroup", "ddlGroup", "同事");
            Assert.Equal(new[] { "Other", "李四" }.OrderBy(n => n), Names(browser).OrderBy(n => n));

            browser.Get("default.aspx");
            // Clicks the first 删除 link, which removes one of the three contacts.
            browser.Click("删除");
            Assert.Equal(2, Names(browser).Length);
            browser.Click("删除所有条目");
            Assert.Empty(Names(browser));
        }

        [Fact]
        public void ListPagesTenAtATime()
        {
            Browser browser = Browser.LoggedIn("Admin", "admin");
            // Eleven contacts with zero-padded names, Page00 to Page10, give two pages of ten.
            // Only Page10 is expected among the Page names on page 2, and the prefix filter leaves
            // out any other contacts in Admin's book.
            for (int i = 0; i < 11; i++)
                AddContact(browser, "Page" + i.ToString("00"), "P", "Paging");
            browser.Get("default.aspx");
            Assert.Contains("共 2 页。", browser.Html);
            Assert.Equal(10, Names(browser).Length);
            browser.Click("2");
            Assert.Equal(new[] { "Page10" }, Names(browser).Where(n => n.StartsWith("Page")));
            // Empties Admin's book again, so these contacts don't reach other tests.
            browser.Click("删除所有条目");
        }

        [Fact]
        public void PublicBookAndImport()
        {
            Browser browser = Browser.LoggedIn("Guest", "guest");
            // Shared goes into the group 公开. The public book does not list it until 导入我的通讯簿 is
            // clicked, and after that it appears in both books.
            AddContact(browser, "Shared", "S", "公开");
            browser.Get("default.aspx");
            browser.Click("公共通讯簿");
            Assert.DoesNotContain(">Shared<", browser.Html);
            browser.Click("导入我的通讯簿");
            Assert.Contains(">Shared<", browser.Html);
            browser.Click("我的通讯簿");
            Assert.Contains(">Shared<", browser.Html);

            // A session without a login is sent to login.aspx until AllowPublic is 1. After that
            // it sees the public book read-only: a login link, no add page, no delete links, and
            // email refused.
            Browser visitor = new Browser();
            visitor.Get("default.aspx");
            Assert.EndsWith("/login.aspx", visitor.Url);
            _site.Sql("UPDATE Settings SET [Value]='1' WHERE [Key]='AllowPublic'");
            visitor = new Browser();
            visitor.Get("default.aspx");
            Assert.Contains(">Shared<", visitor.Html);
            Assert.Contains("href=\"login.aspx\"", visitor.Html);
            Assert.DoesNotContain("AddItem.aspx", visitor.Html);
            Assert.DoesNotContain(">删除<", visitor.Html);
            Assert.Contains("为防止垃圾邮件，你必须在登录后才能发送邮件。", visitor.Get("email.aspx?mail=a@x.example"));
            _site.Sql("UPDATE Settings SET [Value]='0' WHERE [Key]='AllowPublic'");
        }

        [Fact]
        public void ExportToExcel()
        {
            // A fresh user, so the first export sees an empty book and reports that no data was
            // exported.
            AddUser(Admin(), "exporter");
            Browser browser = Browser.LoggedIn("exporter", "pw");
            browser.Click("导出到 Excel");
            Assert.Contains("没有导出任何数据！", browser.Html);
            AddContact(browser, "Excel", "E", "Export");
            browser.Get("default.aspx");
            browser.Click("导出到 Excel");
            Assert.Equal("application/vnd.ms-excel", browser.ContentType);
            // The workbook arrives in the response body, and no ContactBook.xls may remain on disk
            // under common.
            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(_site.Web, "common/ContactBook.xls")));
            // Row 1, cell 0 of the 我的通讯簿 sheet must hold the contact's name, read with NPOI's HSSF
            // workbook reader.
            NPOI.SS.UserModel.ISheet sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(new System.IO.MemoryStream(browser.Body)).GetSheet("我的通讯簿");
            Assert.Equal("Excel", sheet.GetRow(1).GetCell(0).StringCellValue);
        }

        [Fact]
        public void SendEmail()
        {
            Browser browser = Admin();
            browser.Get("email.aspx?mail=friend@x.example");
            Assert.Contains("value=\"friend@x.example\"", browser.Html);
            // The recipient comes from the mail query value, and the sender field is filled with
            // admin@localhost.
            Assert.Contains("value=\"admin@localhost\"", browser.Html);
            // Upload posts a multipart form that holds the file field plus the other fields.
            // cbHtmlFormat set to on sends tbBody as HTML.
            browser.Upload("attachment", "note.txt", Encoding.UTF8.GetBytes("attached note"), "tbSubject", "Hello", "tbBody", "<b>mail body</b>", "cbHtmlFormat", "on", "btnSend", "发送");
            Assert.Contains("你的邮件已经发送成功!", browser.Html);
            // The recipient's display name is written as a UTF-8 Q encoded-word, so the mail is
            // found by that exact header.
            string mail = _site.Mails().Single(m => m.Contains("To: =?utf-8?Q?friend?= <friend@x.example>"));
            Assert.Equal("attached note", Mime.Base64(Mime.Part(mail, "Content-Disposition: attachment")));
            Assert.Equal("<b>mail body</b>", Mime.QuotedPrintable(Mime.Part(mail, "text/html")));

            _site.Sql("UPDATE Settings SET [Value]='127.0.0.1:1' WHERE [Key]='SMTPAddress'");
            browser.Get("email.aspx?mail=friend@x.example");
            browser.Post("tbSubject", "Hello", "tbBody", "mail body", "btnSend", "发送");
            Assert.Contains("你的邮件发送失败!", browser.Html);
            _site.Sql("UPDATE Settings SET [Value]='127.0.0.1:" + (ContactBookSite.Port + 2) + "' WHERE [Key]='SMTPAddress'; UPDATE Settings SET [Value]='1' WHERE [Key]='SMTPAdminOnly'");
            Assert.Contains("邮件发送功能目前仅对管理员开放。", Browser.LoggedIn("Guest", "guest").Get("email.aspx?mail=a@x.example"));
            _site.Sql("UPDATE Settings SET [Value]='0' WHERE [Key]='SMTPAdminOnly'");
        }

        [Fact]
        public void Profile()
        {
            Browser guest = Browser.LoggedIn("Guest", "guest");
            // Guest is refused when it opens its own profile page.
            Assert.Contains("你不能修改该用户的资料。", guest.Get("profile.aspx"));
            AddUser(Admin(), "dave");
            Browser browser = Browser.LoggedIn("dave", "pw");
            browser.Get("profile.aspx");
            // The current password must match before anything changes, and a new password must
            // match its repeat. A valid update renames the user to David, and the new password
            // then logs in.
            browser.Post("tbName", "David", "tbPassword", "wrong", "btnUpdate", "更新");
            Assert.Contains("你提供的密码有错。", browser.Html);
            browser.Post("tbName", "David", "tbPassword", "pw", "tbNewPassword", "new", "tbPasswordAgain", "other", "btnUpdate", "更新");
            Assert.Contains("你必须提供一致的密码，且不能为空。", browser.Html);
            browser.Post("tbName", "David", "tbPassword", "pw", "tbNewPassword", "new", "tbPasswordAgain", "new", "btnUpdate", "更新");
            Assert.Contains("你的资料已经更新成功。", browser.Html);
            Assert.Contains("用户: <strong>David</strong>", Browser.LoggedIn("dave", "new").Html);
        }

        [Fact]
        public void UserAdmin()
        {
            Browser browser = Admin();
            browser.Get("UserAdminPage.aspx");
            // A post with an empty tbName is rejected with the prompt for the user's name.
            browser.Post("tbName", "", "tbUsername", "x", "btnAddUser", "添加用户");
            Assert.Contains("请输入用户的姓名。", browser.Html);
            // Ten more users push the list past one page, and the Admin row is on page 2.
            for (int i = 0; i < 10; i++)
                AddUser(browser, "many" + i);
            Assert.Contains("<strong>1</strong>", browser.Html);
            browser.Click("2");
            Assert.Contains("<strong>2</strong>", browser.Html);
            Assert.Contains("<td>Admin</td>", browser.Html);

            // Moves many9's RegisterDate a day ahead, after which its row, shown enabled, is on
            // the page loaded next. The row-targeted clicks below pick that row by its cell text.
            _site.Sql("UPDATE Users SET RegisterDate=datetime('now', '+1 day') WHERE Username='many9'");
            browser.Get("UserAdminPage.aspx");
            Assert.Matches(@"<td>many9</td>\s*<td>Name many9</td>\s*<td>many9@x.example</td>\s*<td>True</td>", browser.Html);
            // Toggling 开通/禁用 disables many9, which then gets the disabled message at login. After
            // deletion the same login gets the wrong-credentials message.
            browser.Click("开通/禁用", "<td>many9</td>");
            Assert.Matches(@"<td>many9</td>\s*<td>Name many9</td>\s*<td>many9@x.example</td>\s*<td>False</td>", browser.Html);
            Assert.Contains("你的用户账号已被禁用或还未开通。", Browser.LoggedIn("many9", "pw").Html);
            browser.Click("删除", "<td>many9</td>");
            Assert.DoesNotContain("<td>many9</td>", browser.Html);
            Assert.Contains("错误的用户名或登录密码", Browser.LoggedIn("many9", "pw").Html);
            Browser guest = Browser.LoggedIn("Guest", "guest");
            guest.Get("UserAdminPage.aspx");
            Assert.EndsWith("/default.aspx", guest.Url);
            // The guest session is handed the admin's page and URL, so its post is built from the
            // admin's form. The user must still not be created.
            guest.Html = browser.Html; guest.Url = browser.Url;
            guest.Post("tbName", "Name sneak", "tbEmail", "sneak@x.example", "tbUsername", "sneak", "tbPassword", "pw", "tbPasswordAgain", "pw", "btnAddUser", "添加用户");
            Assert.Contains("错误的用户名或登录密码", Browser.LoggedIn("sneak", "pw").Html);
        }

        [Fact]
        public void Options()
        {
            Browser browser = Admin();
            browser.Get("options.aspx");
            Assert.Contains("系统当前版本: <strong>1.0.0</strong>", browser.Html);
            browser.Post("btnCheckUpdate", "检查更新");
            // Checking for updates must report 1.1.0 as the latest version and mark the running
            // 1.0.0 as not up to date.
            Assert.Contains("最新版本为<b>1.1.0</b>", browser.Html);
            Assert.Contains("<b>不是最新</b>", browser.Html);
            // Saving is refused while the public account names a user that doesn't exist. With
            // Public it is saved.
            browser.Post("tbMaxPhotos", "5", "tbPublicAccount", "Nobody", "btnSave", "保存");
            Assert.Contains("你输入的公开帐号不存在，请重新输入。", browser.Html);
            browser.Post("tbMaxPhotos", "4", "tbPublicAccount", "Public", "btnSave", "保存");
            Assert.Contains("你对系统选项的修改已经保存。", browser.Html);
            browser.Get("options.aspx");
            Browser guest = Browser.LoggedIn("Guest", "guest");
            guest.Get("options.aspx");
            Assert.EndsWith("/default.aspx", guest.Url);
            // The guest posts from the admin's form, and MaxPhotos must stay at the saved 4.
            guest.Html = browser.Html; guest.Url = browser.Url;
            guest.Post("tbMaxPhotos", "9", "btnSave", "保存");
            Assert.Contains("value=\"4\"", browser.Get("options.aspx"));
        }
    }
}
