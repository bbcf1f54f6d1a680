using System.Text;

namespace Dalvotra.Utils.Encoders{
	/// <summary>
	/// Used to generate quoted-printable encoded output
	/// </summary>
	internal class QuotedPrintable{
		/// <summary>
		/// Encodes the input bytes to q-p bytes
		/// </summary>
		/// <param name="input">The bytes to encode</param>
		/// <param name="truncate">If true, this function will try to make a RFC2045 compliant output with all lines &lt;76 chars</param>
		/// <returns></returns>
		public static byte[] Encode(byte[] input,bool truncate){
			return System.Text.Encoding.ASCII.GetBytes(Encode(input,true,truncate));
		}

		/// <summary>
		/// Encodes the input to q-p output
		/// </summary>
		/// <param name="input">The bytes to encode</param>
		/// <param name="retString">Argument is ignored, this function alwaus returns a string</param>
		/// <param name="truncate">Truncate the line to 76 chars max.</param>
		/// <returns>an ascii string</returns>
		public static string Encode(byte[] input,bool retString,bool truncate){
			int cIndex=0;
			System.Text.StringBuilder sb=new System.Text.StringBuilder();
			foreach(byte x in input){
				// Bare CR and bare LF each reset the column count, so line length is measured from
				// the last break of either kind.
				if(x==13 || x==10){ //we need the character index to start at 0, so we can correctly truncate lines within 76 chars
					cIndex=0;
					sb.Append((char)x);
				}
				else if((x>=33 && x<=60) || (x>=64 && x<=126) || x==63){
					sb.Append((char)x);
					cIndex++;
				}
				else{
					// The hex digits are lowercase, e.g. byte 10 would give "=0a" and 255 gives
					// "=ff".
					sb.Append("="+x.ToString("x",System.Globalization.CultureInfo.InvariantCulture).PadLeft(2,'0'));
					cIndex+=3;
				}
				if(truncate){
					// At column 73 a soft break "=" CR LF is added, so no line is longer than 74
					// characters including the "=".
					if(cIndex==73){
						sb.Append("=\r\n");
						cIndex=0;
					}
					else if(cIndex>73){
						// When an escape pushes past 73, the break goes in front of that
						// three-character escape so it is not split; the escape then starts the
						// new line at column 3.
						sb.Insert(sb.Length-3,"=\r\n");
						cIndex=3;
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Encodes the input to q-p output
		/// </summary>
		/// <param name="input">The bytes to encode</param>
		/// <param name="encoding">The encoding of the string</param>
		/// <param name="truncate">Truncate the line to 76chars</param>
		/// <returns></returns>
		public static byte[] Encode(string input,Encoding encoding,bool truncate){
			return Encode(encoding.GetBytes(input),truncate);
		}

		/// <summary>
		/// Encodes the input to q-p output
		/// </summary>
		/// <param name="input">The bytes to encode</param>
		/// <param name="encoding">The encoding of the string</param>
		/// <param name="retString">Ignored. The output is always a string</param>
		/// <param name="truncate">Truncate the line to 76chars</param>
		/// <returns></returns>
		public static string Encode(string input,Encoding encoding,bool retString,bool truncate){
			// The retString argument is ignored and the byte overload is called with true for it.
			return Encode(encoding.GetBytes(input),true,truncate);
		}
	}
}
