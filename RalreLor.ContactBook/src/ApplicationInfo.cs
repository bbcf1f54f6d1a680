/*
 * Holds fixed application identity strings and reads the SessionMode app setting, which chooses
 * session-based login over forms authentication.
 */
using System;

namespace RalreLor.ContactBook
{
	public class ApplicationInfo
	{
		public static string Name {get{return "ContactBook_MU";}}
        public static string Title { get { return "我的通讯簿(正式版)"; } }
		public static string GUID {get{return "8E066B3A-45C0-46FA-BA37-CE3AF4D3146B";}}
		public static string Authors{get{return "Wang Lin";}}
		public static string SupportUrl{get{return "http://support.example";}}

		public static bool SessionMode
		{
			get{
				string tmp = System.Configuration.ConfigurationSettings.AppSettings["SessionMode"];
				// "true" in any case, or exactly "1", enables session mode.
				return(tmp.ToLower()=="true" || tmp=="1");
			}
		}
	}
}
