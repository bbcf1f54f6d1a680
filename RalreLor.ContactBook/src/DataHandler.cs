/*
 * Opens a fresh Jet OLE DB connection for each call, built from the DatabasePath and optional
 * DatabasePassword app settings, runs one statement and closes the connection. Errors do not
 * propagate: they are stored in the shared static _errorMessage and signalled by -1 from
 * ExecuteNonQuery or null from the query methods, so callers must check for those values. The
 * OleDbCommand overloads attach the connection to a command the caller built with its parameters.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Configuration;

namespace RalreLor.ContactBook
{
	/// <summary>
	/// Summary description for DataHandler.
	/// </summary>
	public class DataHandler
	{
		/// <summary>
		/// Last error text, shared by all requests because it is static; it is overwritten on the
		/// next failure and never cleared on success.
		/// </summary>
		private static string _errorMessage;

		public DataHandler()
		{

		}

		public static string ConnectionString
		{
			get{
				string cs;
				string passwd_db = "";
				string passwd = DatabasePassword;
				// A missing setting yields null, which passes this check and produces an empty
				// password clause.
				if (passwd!="") passwd_db = string.Format("Jet OLEDB:Database Password={0};", passwd);
				try{
					cs = string.Format("Provider=Microsoft.Jet.OleDb.4.0;Data Source={0};",System.Configuration.ConfigurationSettings.AppSettings["DatabasePath"]) + passwd_db;
				}catch( Exception ex)
				{
					cs="";
					_errorMessage = ex.Message;
				}
				return cs;
			}
		}

		public static string DatabasePassword
		{
			get{
				string passwd;
				try{
					passwd = System.Configuration.ConfigurationSettings.AppSettings["DatabasePassword"];
				}catch( Exception ex){
					passwd = "";
					_errorMessage = ex.Message;
				}
				return passwd;
			}
		}

		public static string ErrorMessage
		{
			get{
				return _errorMessage;
			}
		}
		// 建立数据连接
		public static OleDbConnection GetConnection()
		{
			// Callers get null when no connection string could be built; the string is built twice
			// on this path.
			if ( ConnectionString == "" ) return null;
			OleDbConnection conn = new OleDbConnection(ConnectionString);
			try{
				conn.Open();
			}catch( Exception ex)
			{
				_errorMessage = ex.Message;
				return null;
			}
			return conn;
		}

		public static int ExecuteNonQuery(string sqlclause)
		{
			OleDbConnection conn = DataHandler.GetConnection();
			if ( conn == null ) return -1;
			OleDbCommand comm = conn.CreateCommand();
			comm.CommandText = sqlclause;
			int ret;
			try{
				ret = comm.ExecuteNonQuery();
			}catch( Exception ex ){
				_errorMessage = ex.Message;
				ret = -1;
			}
			// Close runs after the catch, so the connection is released after both success and SQL
			// errors.
			conn.Close();
			return ret;
		}

		public static int ExecuteNonQuery(OleDbCommand comm)
		{
			OleDbConnection conn = DataHandler.GetConnection();
			if ( conn == null ) return -1;
			comm.Connection = conn;
			int ret;
			try{
				ret = comm.ExecuteNonQuery();
			}catch( Exception ex ){
				_errorMessage = ex.Message;
				ret = -1;
			}
			conn.Close();
			return ret;
		}

		public static object QueryScalar(string sqlclause)
		{
			OleDbConnection conn = DataHandler.GetConnection();
			if ( conn == null ) return null;
			OleDbCommand comm = conn.CreateCommand();
			comm.CommandText = sqlclause;
			object ret;
			try{
				// ExecuteScalar also returns null when no row matches, which callers cannot tell
				// apart from a failure.
				ret = comm.ExecuteScalar();
			}catch( Exception ex ){
				_errorMessage = ex.Message;
				ret = null;
			}
			conn.Close();
			return ret;
		}

		public static object QueryScalar(OleDbCommand comm)
		{
			OleDbConnection conn = DataHandler.GetConnection();
			if ( conn == null ) return null;
			comm.Connection = conn;
			object ret;
			try{
				ret = comm.ExecuteScalar();
			}catch( Exception ex ){
				_errorMessage = ex.Message;
				ret = null;
			}
			conn.Close();
			return ret;
		}

		public static DataTable QueryDataTable(string sqlclause)
		{
			OleDbConnection conn = DataHandler.GetConnection();
			if ( conn == null ) return null;
			OleDbCommand comm = conn.CreateCommand();
			comm.CommandText = sqlclause;
			DataTable dt = new DataTable();
			try{
				OleDbDataAdapter da = new OleDbDataAdapter(comm);
				da.Fill(dt);
			}catch( Exception ex){
				_errorMessage = ex.Message;
				// A failed Fill returns null, not a partial table.
				dt = null;
			}
			conn.Close();
			return dt;
		}

		public static DataTable QueryDataTable(OleDbCommand comm)
		{
			OleDbConnection conn = DataHandler.GetConnection();
			if ( conn == null ) return null;
			comm.Connection = conn;
			DataTable dt = new DataTable();
			try{
				OleDbDataAdapter da = new OleDbDataAdapter(comm);
				da.Fill(dt);
			}catch( Exception ex){
				_errorMessage = ex.Message;
				dt = null;
			}
			conn.Close();
			return dt;
		}
	}
}
