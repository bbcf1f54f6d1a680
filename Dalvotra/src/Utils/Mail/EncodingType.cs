namespace Dalvotra.Utils.Mail {
	/// <summary>
	/// Encoding type for email
	/// </summary>
	internal enum EncodingType {Multipart
					   , QuotedPrintable
					   , Base64
	}
}
