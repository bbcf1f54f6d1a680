/*
 * Manages the Users table and the current login. Passwords are stored only as MD5 hashes with a
 * fixed string appended, so Add, SetPassword and the two-argument UserExists must all hash the
 * same way. The login comes either from session keys built from Settings.SessionPrefix or from
 * forms authentication, as chosen by ApplicationInfo.SessionMode; GetUsername, SignOut,
 * SetPublicTickets and AlreadyLogin each branch on it. Validate and IsPublicAccess combine these
 * to gate pages, as AddItemPage does on load.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.Security;

namespace RalreLor.ContactBook
{
	/// <summary>
	/// Users 类
	/// </summary>
	public class Users
	{
		/// <summary>
		/// The numeric values go into the Type column and also index UserTypeNames, whose entry 0
		/// covers an unknown type.
		/// </summary>
		public enum UserTypes {User=1, Administrator=2, VIP=3};
		public static string[] UserTypeNames = new string[]{"未知", "普通用户", "管理员", "VIP用户"};

		public Users()
		{
		}

		// Only administrators can call this function
		public static bool Add(string username, string password, Users.UserTypes type, string name, string email, bool enabled)
		{
			// if exceeding MaxUsers return false
			int current_users = (int)DataHandler.QueryScalar("SELECT Count(ID) FROM Users");
			// The limit counts all rows, disabled users included.
			if (current_users >= int.Parse(Settings.GetValue("MaxUsers"))) return false;

			OleDbCommand comm = new OleDbCommand();
			comm.CommandText="INSERT INTO Users(Username,[Password],[Type],[Name],Email,Enabled) Values(?,?,?,?,?,?)";
			// Only the hash is stored; the plain password never reaches the database.
			string pwd = HashPassword(password);
			comm.Parameters.Add("@p1", username);
			comm.Parameters.Add("@p2", pwd);
			comm.Parameters.Add("@p3", (int)type);
			comm.Parameters.Add("@p4", name);
			comm.Parameters.Add("@p5", email);
			comm.Parameters.Add("@p6", enabled);
			int ret_cnt = DataHandler.ExecuteNonQuery(comm);
			return (ret_cnt==1);
		}

		// Only administrators can call this function
		public static bool Update(int id, string name, string email, bool enabled)
		{
			OleDbCommand comm = new OleDbCommand();
			comm.CommandText="UPDATE Users SET [Name]=?, Email=?, Enabled=? WHERE ID=" + id;
			comm.Parameters.Add("@p1", name);
			comm.Parameters.Add("@p2", email);
			comm.Parameters.Add("@p3", enabled);
			int ret_cnt = DataHandler.ExecuteNonQuery(comm);
			return (ret_cnt==1);
		}

		public static DataTable GetUser(int id)
		{
			string cmd = "SELECT * FROM Users WHERE ID=" + id;
			return DataHandler.QueryDataTable(cmd);
		}

		public static bool SetPassword(int id, string password)
		{
			string pwd = HashPassword(password);
			OleDbCommand comm = new OleDbCommand();
			comm.CommandText = "UPDATE Users SET [Password]=? WHERE ID=" + id;
			comm.Parameters.Add("@p1", pwd);
			int ret_cnt = DataHandler.ExecuteNonQuery(comm);
			return (ret_cnt==1);
		}

		public static string HashPassword(string password)
		{
			string cryptokey = "PLACEHOLDER_CRYPTO_KEY";
			// Appends a fixed key string to the password and returns FormsAuthentication's
			// uppercase hex MD5 digest; changing the key makes every stored hash fail to match at
			// login.
			return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(password+cryptokey, "md5");
		}

		// Only administrators can call this function
		public static bool Delete(int id)
		{
			// Contact rows are removed only after the user row is deleted; if that second delete
			// fails, the user is still reported as deleted.
			int ret_cnt = DataHandler.ExecuteNonQuery("DELETE FROM Users WHERE ID=" + id);
			if ( ret_cnt > 0 )
			{
				// Delete the contact book also
				DataHandler.ExecuteNonQuery("DELETE FROM ContactBook WHERE UserId=" + id);
				return true;
			}
			else return false;
		}

		// Returns the user name if authenticated and the specified username exists,
		// or returns empty string if no user available
		public static string GetUsername(Page P)
		{
			if (ApplicationInfo.SessionMode)
			{
				string user = Settings.SessionPrefix + "_USER";
				// In session mode the name comes from the _USER session key; otherwise it comes
				// from the forms identity, which is empty when no one is signed in.
				if (P.Session[user]==null) return "";
				else return P.Session[user].ToString();
			}
			else return P.User.Identity.Name;
		}

		// Get the ID of the specified user
		public static int GetUserId(string username)
		{
			OleDbCommand comm = new OleDbCommand();
			comm.CommandText="SELECT ID FROM Users WHERE Username=?";
			comm.Parameters.Add("@p1", username);
			object o = DataHandler.QueryScalar(comm);
			// -1 means either no matching username or a failed query.
			if (o==null) return -1;
			else return (int)o;
		}

		// Check if the specified user is still enabled
		public static bool IsEnabled(int id)
		{
			string str = "SELECT Enabled FROM Users WHERE ID=" + id;
			object o = DataHandler.QueryScalar(str);

			// o is null for an unknown ID, so callers must pass an existing user.
			return o.Equals(true);
		}

		public static bool IsEnabled(string username)
		{
			OleDbCommand comm = new OleDbCommand();
			comm.CommandText="SELECT Enabled FROM Users WHERE Username=?";
			comm.Parameters.Add("@p1", username);
			object o = DataHandler.QueryScalar(comm);

			return o.Equals(true);
		}

		// Check if user status exists
		public static bool UserExists(string username)
		{
			// Blank names are rejected without a query. Equals(1) holds only for exactly one
			// match, so a duplicated username counts as not existing.
			if (username.Trim().Length==0) return false;

			OleDbCommand comm = new OleDbCommand();
			comm.CommandText = "SELECT Count(ID) FROM Users WHERE Username=?";
			comm.Parameters.Add("@p1", username);
			object o = DataHandler.QueryScalar(comm);

			return o.Equals(1);
		}

		public static bool UserExists(string username, string password)
		{
			OleDbCommand comm = new OleDbCommand();
			comm.CommandText = "SELECT Count(ID) FROM Users WHERE Username=? AND [Password]=?";
			comm.Parameters.Add("@p1", username);
			// Compares hashes, so this matches only if the stored password was hashed with the
			// same key.
			comm.Parameters.Add("@P2", HashPassword(password));
			object o = DataHandler.QueryScalar(comm);

			return o.Equals(1);
		}

		public static bool IsInRole(string username, UserTypes type)
		{
			OleDbCommand comm = new OleDbCommand();
			comm.CommandText="SELECT Count(ID) FROM Users WHERE Username=? AND [Type]=?";
			comm.Parameters.Add("@p1", username);
			comm.Parameters.Add("@P2", (int)type);
			object o = DataHandler.QueryScalar(comm);

			return o.Equals(1);
		}

		public static int Count
		{
			get{
				return (int)DataHandler.QueryScalar("SELECT Count(ID) FROM Users");
			}
		}

		public static void SignOut(Page P, bool bRedirect)
		{
			if (ApplicationInfo.SessionMode)
			{
				P.Session.Remove(Settings.SessionPrefix + "_USER");
				P.Session.Remove(Settings.SessionPrefix + "_TYPE");
				// Session mode removes only the _USER and _TYPE keys, so other session entries
				// such as the public-mode flag survive sign-out.
				if (bRedirect) P.Response.Redirect(Settings.LoginPage);
			}
			else
			{
				System.Web.Security.FormsAuthentication.SignOut();
				if (bRedirect) P.Response.Redirect(Settings.LoginPage);
			}
		}

		public static void Validate(Page P, bool bRedirect)
		{
			string user = GetUsername(P);
			// Fails when no name is signed in or the name no longer matches exactly one user row.
			// The else pairs with the inner if, so with bRedirect false the response ends with a
			// message instead.
			if ( user.Length==0 || !UserExists(user))
				if (bRedirect) P.Response.Redirect(Settings.LoginPage);
				else
				{
					P.Response.Clear();
					P.Response.Write("无效的用户。");
					P.Response.End();
				}
		}

		// Returns an array of username of guest users
		public static string[] GetGuests()
		{
			string guests = System.Configuration.ConfigurationSettings.AppSettings["Guests"];
			// Names are upper-cased and split on commas or semicolons, so comparisons against them
			// must upper-case too.
			return guests.ToUpper().Split(new char[]{',',';'});
		}

		// According to RFC1855 user name rules
		public static bool IsValidUsername(string name)
		{
			// A letter first, then word characters, optionally followed by dot-separated word
			// groups: "a.b_1" matches, while "1ab" and "a..b" do not.
			string pattern = @"^[A-Za-z]\w*(\.\w+)*$";
			return Regex.IsMatch(name, pattern, RegexOptions.Singleline);
		}

		public static void SetPublicTickets(Page Page)
		{
			string public_account = Settings.GetValue("PublicAccount");
			if ( ApplicationInfo.SessionMode )
			{
				// Signs the session in as the public account with the ordinary user type; in forms
				// mode a non-persistent cookie is issued instead.
				Page.Session[Settings.SessionPrefix + "_USER"] = public_account;
				Page.Session[Settings.SessionPrefix + "_TYPE"] = Users.UserTypes.User;
			}
			else FormsAuthentication.SetAuthCookie(public_account, false);
		}

		public static bool AlreadyLogin(Page Page)
		{
			// The nested if/else pairs up so that session mode checks only the _USER key and forms
			// mode checks only IsAuthenticated.
			if (ApplicationInfo.SessionMode)
			 if (Page.Session[Settings.SessionPrefix + "_USER"] != null) return true;
			 else return false;
			else
			 if (Page.User.Identity.IsAuthenticated) return true;
			 else return false;
		}

		/// <summary>
		/// 检查是否被允许公共访问
		/// </summary>
		/// <returns></returns>
		public static bool IsPublicAccess(Page Page)
		{
			string pa = Settings.GetValue("PublicAccount").ToLower();
			// Public access needs a configured public account, AllowPublic set to exactly "1", and
			// a current login that matches the account case-insensitively.
			if (pa.Length==0) return false;

			if (Settings.GetValue("AllowPublic")=="1" && Users.GetUsername(Page).ToLower()==pa)
				return true;
			else
				return false;
		}
	}
}
