/*
 * Stores and reads contact entries in the ContactBook table through DataHandler, one row per
 * contact keyed by ID and owned by a UserId; UserId 0 holds the public book. Writes use OleDb
 * positional ? placeholders, so the order of Parameters.Add calls must match the column order in
 * the SQL text. Photos are kept as one semicolon-separated string in the Photos column; GetPhotos
 * splits it and the photo methods rebuild it. Public mode is a session flag that is set and
 * cleared here and read by pages.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web.UI;
using System.IO;

namespace RalreLor.ContactBook
{
	/// <summary>
	/// ContactBook 类
	/// </summary>
	public class ContactBook
	{
        /// <summary>
        /// Counts the user's existing rows first, and only the user named "Admin" bypasses the
        /// limit. Returns true only when exactly one row was inserted; a connection or SQL failure
        /// makes DataHandler return -1, so the result is false.
        /// </summary>
        public static bool Add(int userid, string name, string group, string nickname, char index, bool ismale, DateTime birthday, string job, string ph_office, string ph_home, string ph_mobile, string addr, string postcode, string qq, string msn, string yahoo, string skype, string email, string homepage, string comment, bool isLunar)
		{
            int current_items = GetItemCount(userid);
			if (current_items >= int.Parse(Settings.GetValue("MaxBookItemEachUser")) && userid != Users.GetUserId("Admin")) return false;

			OleDbCommand comm = new OleDbCommand();
			comm.CommandText="INSERT INTO ContactBook(UserId,[Name],[Group],Nickname,[Index],Male,Birthday,Job,OfficePhone,HomePhone,MobilePhone,Address,Postcode,IM_QQ,IM_MSN,IM_Yahoo,IM_Skype,Email,Homepage,Comment,IsLunarDate) Values(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
			comm.Parameters.Add("@p1", userid);
			comm.Parameters.Add("@p2", name);
			comm.Parameters.Add("@p3", group);
			comm.Parameters.Add("@p4", nickname);
			// The index character is bound as a one-character string.
			comm.Parameters.Add("@p5", index + "");
			comm.Parameters.Add("@p6", ismale);
            // Birthday is bound with an explicit DBDate type instead of one inferred from the
            // value.
            OleDbParameter parm = comm.Parameters.Add("@p7", OleDbType.DBDate);
            parm.Value = birthday;
			comm.Parameters.Add("@p8", job);
			comm.Parameters.Add("@p9", ph_office);
			comm.Parameters.Add("@p10", ph_home);
			comm.Parameters.Add("@p11", ph_mobile);
			comm.Parameters.Add("@p12", addr);
			comm.Parameters.Add("@p13", postcode);
			comm.Parameters.Add("@p14", qq);
			comm.Parameters.Add("@p15", msn);
			comm.Parameters.Add("@p16", yahoo);
			comm.Parameters.Add("@p17", skype);
			comm.Parameters.Add("@p18", email);
			comm.Parameters.Add("@p19", homepage);
			comm.Parameters.Add("@p20", comment);
			comm.Parameters.Add("@p21", isLunar);
			int ret_cnt = DataHandler.ExecuteNonQuery(comm);
			return (ret_cnt==1);
		}

        public static bool Update(int id, string name, string group, string nickname, Char index, bool ismale, DateTime birthday, string job, string ph_office, string ph_home, string ph_mobile, string addr, string postcode, string qq, string msn, string yahoo, string skype, string email, string homepage, string comment, bool isLunar)
		{
			OleDbCommand comm = new OleDbCommand();
			// The row ID is concatenated into the SQL, while the twenty ? placeholders bind in
			// order p1 to p20. LastModified is set by the database's Now().
			comm.CommandText="UPDATE ContactBook SET [Name]=?,[Group]=?,Nickname=?,[Index]=?,Male=?,Birthday=?,Job=?,OfficePhone=?,HomePhone=?,MobilePhone=?,Address=?,Postcode=?,IM_QQ=?,IM_MSN=?,IM_Yahoo=?,IM_Skype=?,Email=?,Homepage=?,Comment=?,IsLunarDate=?,LastModified=Now() WHERE ID=" + id;
			comm.Parameters.Add("@p1", name);
			comm.Parameters.Add("@p2", group);
			comm.Parameters.Add("@p3", nickname);
			comm.Parameters.Add("@p4", index + "");
			comm.Parameters.Add("@p5", ismale);
            OleDbParameter parm = comm.Parameters.Add("@p6", OleDbType.DBDate);
            parm.Value = birthday;
			comm.Parameters.Add("@p7", job);
			comm.Parameters.Add("@p8", ph_office);
			comm.Parameters.Add("@p9", ph_home);
			comm.Parameters.Add("@p10", ph_mobile);
			comm.Parameters.Add("@p11", addr);
			comm.Parameters.Add("@p12", postcode);
			comm.Parameters.Add("@p13", qq);
			comm.Parameters.Add("@p14", msn);
			comm.Parameters.Add("@p15", yahoo);
			comm.Parameters.Add("@p16", skype);
			comm.Parameters.Add("@p17", email);
			comm.Parameters.Add("@p18", homepage);
			comm.Parameters.Add("@p19", comment);
			comm.Parameters.Add("@p20", isLunar);
			int ret_cnt = DataHandler.ExecuteNonQuery(comm);
			return (ret_cnt==1);
		}

		public static bool Delete(int id)
		{
            string cmd = "DELETE FROM ContactBook WHERE ID=" + id;
            // True only if exactly one row was removed; photo files on disk are left alone (see
            // DeletePhotoFiles).
            int ret_cnt = DataHandler.ExecuteNonQuery(cmd);

			return (ret_cnt==1);
		}

		// 获得公共联系簿
		public static DataTable GetPublicBook()
		{
			// Public entries are the rows whose UserId is 0.
			return DataHandler.QueryDataTable("SELECT * FROM ContactBook WHERE UserId=0 ORDER BY [Name]");
		}

		// 获得个人联系簿
		public static DataTable GetPrivateBook(int userid)
		{
            return DataHandler.QueryDataTable("SELECT * FROM ContactBook WHERE UserId=" + userid + " ORDER BY [Name]");
		}

		// 获得联系簿条目
		public static DataTable GetBookItem(int id)
		{
			return DataHandler.QueryDataTable("SELECT * FROM ContactBook WHERE ID=" + id);
		}

		public static DataTable GetBookByIndex(char index)
		{
			OleDbCommand comm = new OleDbCommand();
			comm.CommandText = "SELECT * FROM ContactBook WHERE [Index]=? ORDER BY [Name]";
			// Matches rows across all users, not just one book.
			comm.Parameters.Add("@p1", index + "");
            return DataHandler.QueryDataTable(comm);
		}

		public static int GetItemCount(int userid)
		{
			// A failed query returns null, which makes the int cast throw.
			return (int)DataHandler.QueryScalar("SELECT Count(ID) FROM ContactBook WHERE UserId=" + userid);
		}

		public static DataTable GetGroups(int userid)
		{
			// Each distinct group name among the user's rows becomes one row; AddItemPage binds
			// these to its group drop-down.
			return DataHandler.QueryDataTable("SELECT DISTINCT [Group] FROM ContactBook WHERE UserId=" + userid);
		}

		// SearchField: field=XXX;value=YYY
		public static DataTable SearchBook(string field, string value)
		{
			// Strips surrounding brackets from the field name, doubles any inner ']' and rewraps
			// it, so "Name" and "[Name]" both give [Name] and "a]b" gives [a]]b]. The value is
			// wrapped in % for a substring LIKE match over every user's rows.
			string column = "[" + (field ?? "").Trim(new char[]{'[', ']'}).Replace("]", "]]") + "]";
			OleDbCommand comm = new OleDbCommand();
			comm.CommandText = "SELECT * FROM ContactBook WHERE " + column + " LIKE ?";
			comm.Parameters.Add("@p1", "%" + value + "%");
			return DataHandler.QueryDataTable(comm);
		}

		public static bool AddPhoto(int id, string url)
		{
			OleDbCommand comm = new OleDbCommand();
			comm.CommandText = "UPDATE ContactBook SET Photos=? WHERE ID=?";
			// Reads the current list first: with "a.jpg" stored and url "b.jpg", the new value is
			// "a.jpg;b.jpg". A blank column becomes just the url, and a NULL column reads as
			// DBNull, whose ToString is empty.
			string oldphoto = DataHandler.QueryScalar("SELECT Photos FROM ContactBook WHERE ID="+id).ToString();
			if ( oldphoto.Trim().Length==0) oldphoto=url;
			else oldphoto+=";"+url;
			
			// 超出额定数量则无法上传
			string[] ph = oldphoto.Split(new char[]{';'});
			// The count is checked after appending, so with MaxPhotoNum 3 a fourth photo is
			// refused and nothing is written.
			if (ph.Length>int.Parse(Settings.GetValue("MaxPhotoNum"))) return false;
			
			comm.Parameters.Add("@p1", oldphoto);
			comm.Parameters.Add("@p2", id);
			int ret_cnt = DataHandler.ExecuteNonQuery(comm);
			return (ret_cnt==1);
		}

		/// <summary>
		/// index is zero-based. An index outside the list removes nothing but still rewrites the
		/// column. Files on disk stay; the three-argument overload also deletes the file.
		/// </summary>
		public static void DeletePhoto(int id, int index)
		{
			string newstr = "";
			string[] photos = GetPhotos(id);
			if (photos.Length>0)
			{
				for (int i=0;i<photos.Length;i++)
				{
					if (i==index) continue;	// delete i-th photo
					newstr += photos[i] + ";";
				}
                // remove last ';'
                newstr = newstr.Trim(new char[] { ';' });
                // Removing the only remaining photo leaves an empty string in the column.
                OleDbCommand comm = new OleDbCommand();
				comm.CommandText = "UPDATE ContactBook SET Photos=? WHERE ID=" + id;
				comm.Parameters.Add("@p1", newstr);
				DataHandler.ExecuteNonQuery(comm);
			}
		}

		/// <summary>
		/// Deletes the file for each stored relative path, ignoring failures such as a missing
		/// file; the Photos column itself is left unchanged.
		/// </summary>
		public static void DeletePhotoFiles(int id, Page page)
		{
			string[] photos = GetPhotos(id);
			for (int i=0;i<photos.Length;i++)
			{
				try{
					File.Delete(page.Server.MapPath(photos[i]));
				}catch(Exception){}
			}			
		}

		/// <summary>
		/// Like the two-argument DeletePhoto, but also deletes the removed entry's file; any file
		/// error is ignored, so the column update still runs.
		/// </summary>
		public static void DeletePhoto(int id, int index, Page page)
		{
			string newstr = "";
			string[] photos = GetPhotos(id);
			if (photos.Length>0)
			{
				for (int i=0;i<photos.Length;i++)
					if (i==index) // delete i-th photo
					{
						try{
							File.Delete(page.Server.MapPath(photos[i]));
						}catch( Exception ){
						}
					}
					else newstr += photos[i] + ";";
                // remove last ';'
                newstr = newstr.Trim(new char[] { ';' });
                OleDbCommand comm = new OleDbCommand();
				comm.CommandText = "UPDATE ContactBook SET Photos=? WHERE ID=" + id;
				comm.Parameters.Add("@p1", newstr);
				DataHandler.ExecuteNonQuery(comm);
			}
		}

		public static string[] GetPhotos(int id)
		{
            string photoStr = DataHandler.QueryScalar("SELECT Photos FROM ContactBook WHERE ID=" + id).ToString();
            // Trimming ';' and spaces first means " ;a.jpg;" yields one element, and an empty or
            // NULL column yields an empty array rather than one empty string.
            photoStr = photoStr.Trim(new char[] { ';', ' ' });
            if (photoStr == "") return new string[] { };
            else return photoStr.Split(new char[] { ';' });
        }

		// 检查itemid所属条目是否存在个人联系簿userid中
		public static bool BelongToContactBook(int userid, int itemid)
		{
			string str = "SELECT Count(ID) FROM ContactBook WHERE ID=" + itemid + " AND UserId=" + userid;
			int r = (int)DataHandler.QueryScalar(str);
			return (r>0);
		}

		public static bool IsPublicMode(Page Page)
		{
			// The session key only needs to exist: EnablePublicMode stores true and
			// DisablePublicMode removes the key, so the stored value is never read.
			string attr = Settings.SessionPrefix + "_PublicMode";
			return (Page.Session[attr]!=null);
		}

		public static void EnablePublicMode(Page Page)
		{
			string attr = Settings.SessionPrefix + "_PublicMode";
			Page.Session[attr] = true;
		}

		public static void DisablePublicMode(Page Page)
		{
			string attr = Settings.SessionPrefix + "_PublicMode";
			Page.Session.Remove(attr);
		}

		public static bool ImportContactBook(int fromUserId, int toUserId)
		{
			// Copies every row of the source user to the target user in one INSERT…SELECT; ID,
			// Photos and LastModified are not in the copied columns, so running it twice
			// duplicates the rows. The affected count is not checked, so true comes back whenever
			// no exception escapes.
			string strSQL = "INSERT INTO ContactBook(UserId,[Name],[Group],Nickname,[Index],Male,Birthday,Job,OfficePhone,HomePhone,MobilePhone,Address,Postcode,IM_QQ,IM_MSN,IM_Yahoo,IM_Skype,Email,Homepage,Comment,IsLunarDate)\nSELECT " + toUserId + ",[Name],[Group],Nickname,[Index],Male,Birthday,Job,OfficePhone,HomePhone,MobilePhone,Address,Postcode,IM_QQ,IM_MSN,IM_Yahoo,IM_Skype,Email,Homepage,Comment,IsLunarDate FROM ContactBook WHERE UserId=" + fromUserId;
			try{
				DataHandler.ExecuteNonQuery(strSQL);
				return true;
			}catch(Exception){
				return false;
			}
		}

		public static int ExportToExcel(int fromUserId, string destExcelFile, string targetSheet)
		{
			// Only writes into an existing workbook file; a missing file returns 0 without
			// querying. columns and headers are parallel comma lists, and defs lists value
			// replacements: Male true/false to sex labels, and the default 1900-01-01 birthday to
			// blank.
			if (File.Exists(destExcelFile))
			{
				string columns = "Name,Group,Nickname,Male,Birthday,Job,OfficePhone,HomePhone,MobilePhone,Address,Postcode,IM_QQ,IM_MSN,Email,Homepage,Comment";
				string headers = "姓名,分组,呢称,性别,生日,职业,办公电话,住宅电话,移动电话,联系地址,邮编,QQ,MSN,电子邮箱,个人主页,备注";
				string defs = "Male:True=男,False=女;Birthday:1900-1-1=, 0:00:00=";
				string SQL = "SELECT [Name],[Group],Nickname,Male,Birthday,Job, OfficePhone,HomePhone,MobilePhone,Address,Postcode,IM_QQ,IM_MSN,Email,Homepage,Comment FROM ContactBook WHERE UserId=" + fromUserId + " ORDER BY [Group], [Index]";
				DataTable dt = DataHandler.QueryDataTable(SQL);
				return Tools.ExportDataToExcel(dt, destExcelFile, targetSheet, columns, headers, defs);
			}
			return 0;
		}

	}
}
