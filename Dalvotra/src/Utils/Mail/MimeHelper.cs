using System;
using Dalvotra.Utils;
using Dalvotra.Utils.Encoders;

namespace Dalvotra.Utils.Mail{
	/// <summary>
	/// Used to generate the right mime types for certain extensions
	/// </summary>
	internal class MimeHelper{
		/// <summary>
		/// The three arrays are parallel: the index of an extension here selects its type in
		/// MimeTypes and SafeMimeTypes, so entries must be added or removed at the same position in
		/// all three.
		/// </summary>
		private static string[] Extensions=new string[]{"txt","xml","htm","html","gif","jpg","jpeg","png","bmp","tif","zip","pdf","doc","js","vbs","css"};

		/// <summary>
		/// These are the mimetypes for the files, as described by RFC 2045
		/// </summary>
		private static string[] MimeTypes={
										  "text/plain",
										  "text/xml",
										  "text/html",
										  "text/html",
										  "image/gif",
										  "image/jpeg",
										  "image/jpeg",
										  "image/png",
										  "image/bmp",
										  "image/tiff",
										  "application/zip",
										  "application/pdf",
										  "application/msword",
										  "text/plain",
										  "text/plain",
										  "text/css"
									  };
		/// <summary>
		/// These are mimetypes for the files as described by RFC 2046 section 4.5.6 (in fact they are less versatile than RFC 2045 mimetypes, but safer for use with popular mailreaders)
		/// </summary>
		private static string[] SafeMimeTypes={
												  "text/plain",
												  "text/plain",
												  "text/plain",
												  "text/plain",
												  "image/gif",
												  "image/jpeg",
												  "image/jpeg",
												  "image/png",
												  "image/bmp",
												  "image/tiff",
												  "application/zip",
												  "application/pdf",
												  "application/msword",
												  "text/plain",
												  "text/plain",
												  "text/plain"
											  };

		/// <summary>
		/// Generates a save mime type for the string in the Extension parameter
		/// </summary>
		/// <param name="Extension"></param>
		/// <returns></returns>
		public static string SafeMimeTypeFromExtension(string Extension){
			// The match is exact and case-sensitive, so "JPG" or ".jpg" is not found; a null
			// Extension is searched like any other value and simply falls through to the default.
			int i=Array.IndexOf(Extensions,Extension);
			if(i!=-1){
				// For example "html" is index 3, which gives "text/plain" here and "text/html" in
				// MimeTypes.
				return SafeMimeTypes[i];
			}else
				return "application/octet-stream";
		}

		/// <summary>
		/// Generates as complete as possible a mime type for the string in the Extension parameter
		/// </summary>
		/// <param name="Extension"></param>
		/// <returns></returns>
		public static string MimeTypeFromExtension(string Extension){
			// Same lookup as SafeMimeTypeFromExtension; anything not listed gets
			// "application/octet-stream".
			int i=Array.IndexOf(Extensions,Extension);
			if(i!=-1){
				return MimeTypes[i];
			}else
				return "application/octet-stream";
		}

	}
}
