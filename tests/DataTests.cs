using System;
using System.Data;
using System.Diagnostics;
using System.IO;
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
            Process p = Process.Start(new ProcessStartInfo("sqlite3", Path.Combine(dir, "contactbook.db") + " \".read " + Paths.Web("App_Data/contactbook.sql") + "\"") { UseShellExecute = false });
            p.WaitForExit();
        }

        [Fact]
        public void UserIsAddedFoundLoggedInAndDisabled()
        {
            Assert.True(Users.Add("alice", "secret", Users.UserTypes.User, "Alice", "a@x.example", true));
            int id = Users.GetUserId("alice");
            Assert.True(id > 0);
            Assert.True(Users.UserExists("alice", "secret"));
            Assert.False(Users.UserExists("alice", "wrong"));
            Assert.True(Users.IsEnabled("alice"));
            Assert.True(Users.Update(id, "Alice", "a@x.example", false));
            Assert.False(Users.IsEnabled(id));
            Assert.Equal(4, Users.Count);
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

        public static string Web(string path) { return Path.Combine(Root, "002_RalreLorContactBook/web", path); }
    }
}
