using System;
using System.Collections;

namespace Dalvotra.Smtp_mailer {
	/// <summary>
	/// An email account or address
	/// </summary>
	public class EmailAccount {
		/// <summary>Full display name</summary>
		public string Name;
		/// <summary>Email address</summary>
		public string Email;
		/// <summary>Company name</summary>
		public string Company;
		/// <summary>
		/// Create a new email address
		/// </summary>
		/// <param name="name">Full diplay name</param>
		/// <param name="email">Email address</param>
		public EmailAccount(string name, string email)
		{
			Name = name;
			Email = email;
		}
		/// <summary>
		/// Create a new email address
		/// </summary>
		/// <param name="name">Full diplay name</param>
		/// <param name="email">Email address</param>
		/// <param name="company">Company name</param>
		public EmailAccount(string name, string email, string company)
		{
			Name = name;
			Email = email;
			Company = company;
		}

		/// <summary>
		/// Returns the full display name and email address
		/// </summary>
		public override string ToString()
		{
			if (Name.Length > 0){
				return Name+" <" + Email + ">";
			}
			return Email;
		}
	}

	/// <summary>
	/// Coordinates an array of email recipients
	/// </summary>
	public class RecipientList : ArrayList
	{

		/// <summary>
		/// Add a new Recipient to the recipient list
		/// </summary>
		/// <param name="emailAdress">The email adress of a recipient, new recipient will have emailadress of same value and no name will be set</param>
		public int Add(string emailAdress)
		{
			// The name is set to an empty string rather than null so ToString on the recipient
			// still works.
			return Add(new Recipient("", emailAdress));
		}
		/// <summary>
		/// Add a new Recipient to the recipient list
		/// </summary>
		/// <param name="emailadress">The email adress of a recipient</param>
		/// <param name="name">The name of the recipient</param>
		public int Add(string emailadress, string name)
		{
			return Add(new Recipient(name, emailadress));
		}
		/// <summary>
		/// Rejecting anything but a Recipient keeps every element castable in the foreach loops
		/// that send RCPT TO commands.
		/// </summary>
		override public int Add(Object value)
		{
			if (value is Recipient) {
				return base.Add(value);
			}
			// Strings passed as Object land here, so callers must use the typed overloads to add
			// by address.
			throw new InvalidOperationException("not valid, add a (string) or (string, string)");
		}
	}

	/// <summary>
	/// An email recipient
	/// </summary>
	public class Recipient : EmailAccount
	{
		/// <summary>
		/// Create a new recipient
		/// </summary>
		/// <param name="name">Full display name</param>
		/// <param name="email">email address</param>
		public Recipient(string name, string email)
			: base(name, email)
		{}
	}
}
