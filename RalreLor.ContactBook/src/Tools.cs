/*
 * Static helpers for a web application. SendMail builds a message and sends it through an SMTP
 * server whose address and credentials come from Settings. ExportDataToExcel inserts rows of a
 * DataTable into a worksheet over an OLE DB connection to the workbook file, using IsNumerics to
 * decide which values go in as numbers. SetConfirmMessage puts a browser confirm dialog on a
 * control's click.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Data;

using System.Web.UI.WebControls;
using Dalvotra.Smtp_mailer;

namespace RalreLor.ContactBook
{
	public class Tools
	{
		public static bool SendMail(string fromName, string from, string to, string subject, string body, bool html)
		{
			bool blnRet = false;

			//创建一个 MailMessage 对象
			MailMessage msg = new MailMessage();

			//设置发件人
			msg.From = new EmailAccount(fromName, from);
    	
			//设置邮件主题 
			msg.Subject = subject ;
			
			if(html)
				msg.HTMLBody = body;
			else
				msg.Body = body;

			// to is a semicolon-separated list, and each part is added as given, including the
			// empty part a trailing semicolon leaves. An empty to returns false before any
			// settings are read.
			if(to.Length > 0)
			{
				string [] mailTos = to.Split(';');
				for(int i = 0; i < mailTos.Length; i ++)
					msg.To.Add(mailTos[i]);
			}
			else
				return false;

			// get smtp info
			string smtp = Settings.GetValue("SMTPAddress");
			string username = Settings.GetValue("SMTPUsername");
			string password = Settings.GetValue("SMTPPassword");
			
			int smtpPort = 25;
			string smtpServer = smtp;

			// get smtp port
			int index = smtp.IndexOf(':');
			if(index > 0)
			{
				smtpPort = int.Parse(smtp.Substring(index + 1));
				smtpServer = smtp.Substring(0, index);						
			}

			// Send Msg
			try
			{
				// A non-empty SMTPUsername switches to basic authentication. Only
				// MailSenderException is caught and reported as false; other exceptions propagate.
				if(username != "")
					msg.SendMe(smtpServer, smtpPort, MailSenderAuthenticationMethod.BasicAuthentication, username, password);
				else
					msg.SendMe(smtpServer, smtpPort);

				blnRet = true;
			}
			catch(MailSenderException)
			{
				blnRet = false;
			}

			return blnRet;
		}
		
		public static int ExportDataToExcel(DataTable dtsrc, string xlsfile, string sheet, string srccolumns, 
			string xlscolumns, string replaceColumns)
		{
			// HDR=Yes makes the sheet's first row supply the column names that the INSERT column
			// list refers to.
			string ConStr = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=""Excel 8.0;HDR=Yes;"";";
			ConStr = string.Format(ConStr, xlsfile);
			OleDbConnection conn = new OleDbConnection(ConStr);
			OleDbCommand cmd = new OleDbCommand();
			cmd.Connection = conn;
      
			// srccolumns and xlscolumns are comma lists matched by position. replaceColumns has
			// the form col:from=to,from=to;col2:from=to.
			string[] srcColumns = srccolumns.Replace(", ", ",").Split(',');
			string[] replace_columns = replaceColumns.Split(';');
			
			xlscolumns = xlscolumns.Replace(", ", ",");
			// For example, xlscolumns a,b gives INSERT INTO [sheet]([a], [b]) VALUES({0}), and {0}
			// is filled for each row with one ? per source column.
			string CmdText = "INSERT INTO [" + sheet + "](["+ xlscolumns.Replace(",", "], [") + "]) VALUES({0})";	
			
			int result = 0;

			cmd.Connection.Open();
			try
			{
				for(int iRow = 0; iRow < dtsrc.Rows.Count; iRow ++)
				{
					string sqlRow = "";
					// Parameters are cleared for each row because the command object is reused.
					cmd.Parameters.Clear();
					for(int iCol = 0; iCol < srcColumns.Length; iCol ++)
					{
						string srcValue = dtsrc.Rows[iRow][srcColumns[iCol].Trim()].ToString();

						for(int i_replace_col = 0; i_replace_col < replace_columns.Length; i_replace_col ++)
						{
							// A rule applies when its entry starts with the untrimmed source
							// column name and a colon. Its pairs run in order as substring Replace
							// calls, so later pairs see earlier results.
							if(replace_columns[i_replace_col].StartsWith(srcColumns[iCol] + ":"))
							{
								string[] mapValues = replace_columns[i_replace_col].Substring(replace_columns[i_replace_col].IndexOf(':') + 1).Split(',');
								foreach(string mapValue in mapValues)
								{
									string[] values = mapValue.Split('=');
									srcValue = srcValue.Replace(values[0], values[1]);
								}
							}
						}						

						double numValue;
						// Values that match the pattern and parse under the invariant culture are
						// stored as doubles. For example, -3.5 becomes a number, while 1,000 stays
						// text.
						if(IsNumerics(srcValue) && double.TryParse(srcValue, NumberStyles.Float, CultureInfo.InvariantCulture, out numValue))
							cmd.Parameters.AddWithValue("@p" + iCol, numValue);
						else
							cmd.Parameters.AddWithValue("@p" + iCol, srcValue);
						
						sqlRow += "?" + (iCol < srcColumns.Length - 1 ? "," : "");
					}
			
					cmd.CommandText = string.Format(CmdText, sqlRow);
					// Sums the affected-row counts. Any exception sets the result to -1 and stops
					// the loop, and the connection is then closed.
					result += cmd.ExecuteNonQuery();
				}
			}
			catch(Exception)
			{
				result = -1;
			}
			
			cmd.Connection.Close();

			return result;
		}	

		public static bool IsNumerics(string numValue) 
		{
			// The pattern allows an optional sign, digits, and an optional dot followed by at
			// least one digit. So .5 passes and 5. fails.
			if (numValue.Length == 0) 
				 return false;
			
			if (Regex.IsMatch(numValue, @"^[\+\-]?\d*([\.]\d+)?$")) 
				 return true;			
			else 
				 return false;
		}
		
		public static void SetConfirmMessage(WebControl control, string confirmMessage)
		{ 
			// Replaces any existing onclick. The message is HTML-encoded before it is placed
			// inside the single-quoted script string, and returning false when the user cancels
			// stops the click's default action.
			control.Attributes["onclick"] = "if (window.confirm('" + control.Page.Server.HtmlEncode(confirmMessage) + "')){return true;} else {return false;}";
		}
	}
}
