namespace Dalvotra.Smtp_mailer {
	/// <summary>
	/// Priority for a mail
	/// </summary>
	public	enum MailPriority {High=1, Normal=3, Low=5}
}
