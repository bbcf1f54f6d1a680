using System;
using System.Collections;

namespace Dalvotra.Smtp_mailer {
	/// <summary>
	/// Coordinates a list of files to include in mail
	/// </summary>
	public class IncludeList : ArrayList
	{
		/// <summary>
		/// Adds a new Include to the list
		/// </summary>
		/// <param name="key">Will be the CID of the file</param>
		/// <param name="filename">Full file path</param>
		public int Add(string key, string filename)
		{
			// Each entry is a two-element array, the key first and the file path second; consumers
			// rely on that order.
			return base.Add(new String[]{key, filename});
		}
		/// <summary>
		/// Any string array is accepted, so its length and order are not checked here.
		/// </summary>
		override public int Add(Object a)
		{
			if (a is String[]) {
				return base.Add(a);
			}
			throw new InvalidOperationException("not valid, add a Key and Filename");
		}
	}
}
