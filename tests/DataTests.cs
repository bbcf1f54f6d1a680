using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using RalreLor.ContactBook;
using Xunit;

namespace Tests
{
    public class DataTests
    {
        public DataTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cbtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
            // sqlite3 runs the script with .read; waiting for it to exit means the database is
            // complete before the test body runs.
            Process p = Process.Start(new ProcessStartInfo("sqlite3", Path.Combine(dir, "contactbook.db") + " \".read " + Paths.Web("App_Data/contactbook.sql") + "\"") { UseShellExecute = false });
            p.WaitForExit();
        }

        static int AddContact(int user, string name, string group)
        {
            Assert.True(ContactBook.Add(user, name, group, "nick", name[0], true, new DateTime(1980, 2, 3), "job", "010", "020", "139", "addr", "100000", "qq", "msn", "yahoo", "skype", name + "@x.example", "http://x.example", "comment", false));
            // The newest contact is taken to be the one with the highest ID. The cast to int works
            // because integers come back as Int32.
            return (int)DataHandler.QueryScalar("SELECT Max(ID) FROM ContactBook");
        }

        [Fact]
        public void UserIsAddedFoundLoggedInAndDisabled()
        {
            Assert.True(Users.Add("alice", "secret", Users.UserTypes.User, "Alice", "a@x.example", true));
            // A second user with the same name is refused.
            Assert.False(Users.Add("alice", "other", Users.UserTypes.User, "Alice", "a@x.example", true));
            int id = Users.GetUserId("alice");
            Assert.True(id > 0);
            Assert.True(Users.UserExists("alice", "secret"));
            Assert.False(Users.UserExists("alice", "wrong"));
            Assert.True(Users.IsEnabled("alice"));
            Assert.True(Users.Update(id, "Alice", "a@x.example", false));
            Assert.False(Users.IsEnabled(id));
            Assert.True(Users.IsInRole("Admin", Users.UserTypes.Administrator));
            Assert.Equal(4, Users.Count);
            // With four users already present, a MaxUsers of 4 refuses a fifth.
            Settings.SetValue("MaxUsers", "4");
            Assert.False(Users.Add("bob", "secret", Users.UserTypes.User, "Bob", "b@x.example", true));
            Assert.True(Users.Delete(id));
            // An unknown or deleted name gives -1.
            Assert.Equal(-1, Users.GetUserId("alice"));
        }

        [Fact]
        public void ContactIsAddedUpdatedListedAndDeleted()
        {
            int admin = Users.GetUserId("Admin"), guest = Users.GetUserId("Guest");
            int id = AddContact(guest, "Zhang", "Friends");
            AddContact(guest, "Li", "Work");
            AddContact(admin, "Wang", "Friends");
            Assert.True(ContactBook.Update(id, "Zhang San", "Family", "zs", 'Z', false, new DateTime(1981, 4, 5), "j", "1", "2", "3", "a", "p", "q", "m", "y", "s", "e@x.example", "h", "c", true));
            DataRow row = ContactBook.GetBookItem(id).Rows[0];
            Assert.Equal("Zhang San", row["Name"]);
            Assert.Equal(false, row["Male"]);
            Assert.Equal(new DateTime(1981, 4, 5), row["Birthday"]);
            Assert.IsType<DateTime>(row["LastModified"]);
            // Wang belongs to Admin, so the guest's private book holds only Li and Zhang San, in
            // this order.
            Assert.Equal(new[] { "Li", "Zhang San" }, ContactBook.GetPrivateBook(guest).Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
            // Groups are sorted here, so the query's order does not matter. Friends is gone
            // because the update moved Zhang to Family.
            Assert.Equal(new[] { "Family", "Work" }, ContactBook.GetGroups(guest).Rows.Cast<DataRow>().Select(r => (string)r["Group"]).OrderBy(g => g));
            Assert.Single(ContactBook.SearchBook("Name", "San").Rows);
            // AddContact passes the first letter of the name as the index character, so 'L' finds
            // Li.
            Assert.Equal("Li", ContactBook.GetBookByIndex('L').Rows.Cast<DataRow>().Single()["Name"]);
            Assert.True(ContactBook.BelongToContactBook(guest, id));
            Assert.False(ContactBook.BelongToContactBook(admin, id));
            Assert.True(ContactBook.Delete(id));
            // Of the guest's two contacts, one is left.
            Assert.Equal(1, ContactBook.GetItemCount(guest));
        }

        [Fact]
        public void ItemLimitSparesOnlyAdmin()
        {
            Settings.SetValue("MaxBookItemEachUser", "1");
            AddContact(Users.GetUserId("Guest"), "One", "G");
            // With a limit of 1, the guest's second contact is refused, while Admin adds two under
            // the same limit.
            Assert.False(ContactBook.Add(Users.GetUserId("Guest"), "Two", "G", "", 'T', true, DateTime.Now, "", "", "", "", "", "", "", "", "", "", "", "", "", false));
            AddContact(Users.GetUserId("Admin"), "One", "G");
            AddContact(Users.GetUserId("Admin"), "Two", "G");
        }

        [Fact]
        public void PhotosAreAddedUpToTheLimitAndDeleted()
        {
            int id = AddContact(Users.GetUserId("Guest"), "Photo", "G");
            Assert.Empty(ContactBook.GetPhotos(id));
            for (int i = 0; i < 3; i++)
                Assert.True(ContactBook.AddPhoto(id, "photos/" + id + "_" + i + ".JPG"));
            // The seeded MaxPhotoNum of 3 refuses a fourth photo.
            Assert.False(ContactBook.AddPhoto(id, "photos/too_many.JPG"));
            // Photo positions count from 0, so 1 removes the middle one.
            ContactBook.DeletePhoto(id, 1);
            Assert.Equal(new[] { "photos/" + id + "_0.JPG", "photos/" + id + "_2.JPG" }, ContactBook.GetPhotos(id));
        }

        [Fact]
        public void BookIsImportedIntoAnotherUsers()
        {
            int guest = Users.GetUserId("Guest"), pub = Users.GetUserId("Public");
            AddContact(guest, "A", "G");
            AddContact(guest, "B", "G");
            Assert.True(ContactBook.ImportContactBook(guest, pub));
            Assert.Equal(2, ContactBook.GetItemCount(pub));
            // Importing copies the contacts, so the source user still has its two.
            Assert.Equal(2, ContactBook.GetItemCount(guest));
        }

        [Fact]
        public void SettingsAreReadSetAddedAndRemoved()
        {
            Assert.Equal("3", Settings.GetValue("MaxPhotoNum"));
            Settings.SetValue("MaxPhotoNum", "5");
            Assert.Equal("5", Settings.GetValue("MaxPhotoNum"));
            Assert.False(Settings.HasKey("NewKey"));
            Settings.Add("NewKey", "value");
            Assert.True(Settings.HasKey("NewKey"));
            Settings.Remove("NewKey");
            // A removed or unknown key reads as an empty string, not null.
            Assert.Equal("", Settings.GetValue("NewKey"));
        }

        [Fact]
        public void PagingGivesTheSecondPageOfTwentyFiveRows()
        {
            // Adds Key00 to Key24. The filter below matches all 25, and they are ordered by [Key].
            for (int i = 0; i < 25; i++)
                Settings.Add("Key" + i.ToString("00"), "" + i);
            OleDbDataPaging paging = new OleDbDataPaging("Settings", "*", "ID", "[Key] LIKE 'Key1%' OR [Key] LIKE 'Key0%' OR [Key] LIKE 'Key2%'", "[Key]");
            // Page index 1 with 10 rows a page gives Key10 to Key19, and 25 rows make 3 pages,
            // rounded up.
            DataTable page = paging.GetDataPage(1, 10);
            Assert.Equal(3, page.ExtendedProperties["PageCount"]);
            Assert.Equal(25, page.ExtendedProperties["RecordCount"]);
            Assert.Equal(Enumerable.Range(10, 10).Select(i => "Key" + i), page.Rows.Cast<DataRow>().Select(r => (string)r["Key"]));
            paging.UsingJointSql = false;
            // With UsingJointSql off, the call with 5 and 10 must end on Key20 to Key24, the five
            // rows after the first twenty.
            Assert.Equal(new[] { "Key20", "Key21", "Key22", "Key23", "Key24" }, paging.GetDataPage(5, 10).Rows.Cast<DataRow>().Select(r => (string)r["Key"]));
        }

        [Fact]
        public void ExportToExcelWritesRowsUnderTheirHeaders()
        {
            int guest = Users.GetUserId("Guest");
            AddContact(guest, "Excel", "G");
            string xls = Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "export.xls");
            // Before the template is copied, the file does not exist, so the export writes no rows
            // and gives 0.
            Assert.Equal(0, ContactBook.ExportToExcel(guest, xls, "我的通讯簿$"));
            File.Copy(Paths.Web("common/ContactBookTemplate.xls"), xls);
            // the page runs in the culture of Web.config
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("zh-CN");
            Assert.Equal(1, ContactBook.ExportToExcel(guest, xls, "我的通讯簿$"));
            using (FileStream stream = File.OpenRead(xls))
            {
                // The sheet is opened without the $ that the export's Jet-style name carries; the
                // OleDb workbook writer strips it too.
                ISheet sheet = new HSSFWorkbook(stream).GetSheet("我的通讯簿");
                IRow header = sheet.GetRow(0), row = sheet.GetRow(1);
                Func<string, ICell> cell = name => row.GetCell(header.Cells.First(c => c.StringCellValue == name).ColumnIndex);
                Assert.Equal("Excel", cell("姓名").StringCellValue);
                Assert.Equal("男", cell("性别").StringCellValue);
                // The postal code is a number cell, so the export hands it over as a double, the
                // only type the OleDb workbook writer stores as a number.
                Assert.Equal(100000, cell("邮编").NumericCellValue);
                // The birthday is text, formatted in the zh-CN culture set above.
                Assert.Equal("1980/2/3", cell("生日").StringCellValue);
            }
        }

        [Fact]
        public void DatabaseThatCannotBeOpenedGivesNoConnection()
        {
            AppDomain.CurrentDomain.SetData("DataDirectory", "/nonexistent");
            // With the folder missing, GetConnection gives null instead of throwing, and
            // ErrorMessage names the database file.
            Assert.Null(DataHandler.GetConnection());
            Assert.Contains("contactbook.db", DataHandler.ErrorMessage);
        }

        [Fact]
        public void DateInfoGivesTheWeekdayAndTheLunarDate()
        {
            // The cases cover the first day of the first month, a day 30, a leap month and a day
            // in the 廿 tens.
            Assert.Equal("星期一", new DateInfo(new DateTime(2026, 12, 14)).Weekday);
            Assert.Equal("正月初一", new DateInfo(new DateTime(2026, 2, 17)).LunarDate);
            Assert.Equal("腊月三十", new DateInfo(new DateTime(2024, 2, 9)).LunarDate);
            Assert.Equal("闰六月十五", new DateInfo(new DateTime(2025, 8, 8)).LunarDate);
            Assert.Equal("冬月廿一", new DateInfo(new DateTime(2026, 12, 29)).LunarDate);
        }
    }

    static class Paths
    {
        public static string Root
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "ContactBook.slnx"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        /// <summary>
        /// The path is relative to the web folder; an empty path gives the folder itself.
        /// </summary>
        public static string Web(string path) { return Path.Combine(Root, "RalreLor.ContactBook/web", path); }
    }
}
