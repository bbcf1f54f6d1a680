/*
 * Reads and writes key/value rows in a Settings table through parameterised OLE DB commands sent
 * to DataHandler, and exposes two appSettings entries. Each method that takes a key does nothing
 * for an empty key, returning an empty string or false where it must return something. Because
 * key.Length is read first, a null key throws.
 */
using System;
using System.Data.OleDb;

namespace RalreLor.ContactBook
{
	public class Settings
	{
		public static string GetValue(string key)
		{
			if (key.Length > 0)
			{
				OleDbCommand cmd = new OleDbCommand();
				// OLE DB binds ? markers by position, so parameters must be added in placeholder
				// order. Their names are not matched.
				cmd.CommandText = "SELECT [Value] FROM [Settings] WHERE [Key]=?";
				cmd.Parameters.Add("@p1", key);

				// Concatenating with "" turns a null or DBNull result into an empty string, so a
				// missing key and an empty value look the same.
				return DataHandler.QueryScalar(cmd) + "";
			}
			else
				return string.Empty;
		}

		public static void SetValue(string key, string value)
		{
			if (key.Length > 0)
			{
				OleDbCommand cmd = new OleDbCommand();
				cmd.CommandText = "UPDATE [Settings] SET [Value]=? WHERE [Key]=?";
				// The value is added first because it fills the first ?. Updating a key that does
				// not exist changes no rows and adds none.
				cmd.Parameters.Add("@p1", value);
				cmd.Parameters.Add("@p2", key);

				DataHandler.ExecuteNonQuery(cmd);
			}
		}

		public static void Add(string key, string value)
		{
			if (key.Length > 0)
			{
				OleDbCommand cmd = new OleDbCommand();
				cmd.CommandText = "INSERT INTO [Settings]([Key], [Value]) VALUES(?, ?)";
				cmd.Parameters.Add("@p1", key);
				cmd.Parameters.Add("@p2", value);

				DataHandler.ExecuteNonQuery(cmd);					
			}		
		}

		public static void Remove(string key)
		{			
			if (key.Length > 0)
			{
				OleDbCommand cmd = new OleDbCommand();
				cmd.CommandText = "DELETE FROM [Settings] WHERE [Key]=?";
				cmd.Parameters.Add("@p1", key);

				DataHandler.ExecuteNonQuery(cmd);			
			}
		}

		public static bool HasKey(string key)
		{
			if (key.Length > 0)
			{
				OleDbCommand cmd = new OleDbCommand();
				cmd.CommandText = "SELECT Count(ID) FROM [Settings] WHERE [Key]=?";
				cmd.Parameters.Add("@p1", key);

				object o = DataHandler.QueryScalar(cmd);
				// Returns true only when exactly one row matches and the count comes back as a
				// boxed int. Duplicate keys give false.
				return o.Equals(1);
			}
			else
				return false;
		}

		public static string SessionPrefix
		{
            get { return System.Configuration.ConfigurationSettings.AppSettings["SessionPrefix"]; }
		}

		public static string LoginPage
		{
			get { return System.Configuration.ConfigurationSettings.AppSettings["LoginPage"]; }
		}
	}
}
