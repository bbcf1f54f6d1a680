using System;
using System.IO;

namespace Dalvotra.Utils.Encoders{
	/// <summary>
	/// Used to generate base64 encoded output
	/// </summary>
	internal class Base64{
		/// <summary>
		/// Encodes the input bytes to the ascii bytes of base64
		/// </summary>
		/// <param name="input">The bytes to encode</param>
		/// <param name="lineBreaks">If true, lines are broken after 76 chars as MIME asks</param>
		public static byte[] Encode(byte[] input,bool lineBreaks){
			Base64FormattingOptions options=lineBreaks?Base64FormattingOptions.InsertLineBreaks:Base64FormattingOptions.None;
			return System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(input,options));
		}

		/// <summary>
		/// Encodes the rest of the stream to the ascii bytes of base64
		/// </summary>
		public static byte[] Encode(Stream input,bool lineBreaks){
			return Encode(StreamHelper.GenericReadStream(input),lineBreaks);
		}
	}
}
