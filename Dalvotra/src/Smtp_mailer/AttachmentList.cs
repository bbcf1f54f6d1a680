using System;
using System.Collections;

namespace Dalvotra.Smtp_mailer {
	/// <summary>
	/// Coordinates the files to be attahced in mail
	/// </summary>
	public class AttachmentList : ArrayList
	{
		/// <summary>
		/// Add a new attachment to the mail
		/// </summary>
		/// <param name="filename">Full file path</param>
		public int Add(string filename)
		{
			// Only strings are stored, so every element can be read back as a file path.
			return base.Add(filename);
		}
		override public int Add(Object value)
		{
			if (value is string) {
				return base.Add(value);
			}
			throw new InvalidOperationException("not valid, value should be a string");
		}
	}
}
