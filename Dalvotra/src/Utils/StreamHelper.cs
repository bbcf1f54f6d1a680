/*
 * Reads a stream into a byte array: a MemoryStream returns its whole content via ToArray, others
 * are copied in 256-byte chunks until Read returns zero.
 */
using System.IO;

namespace Dalvotra.Utils{
	/// <summary>
	/// Used to create byte[] arrays out of streams
	/// </summary>
	internal class StreamHelper{
		public static byte[] GenericReadStream(Stream stream){
			if(stream is MemoryStream) return ((MemoryStream) stream).ToArray();
			else{
				MemoryStream ostream=new MemoryStream();
				byte[] buffer=new byte[256];
				int read=stream.Read(buffer,0,buffer.Length);
				ostream.Write(buffer,0,read);

				// The loop ends once Read returns zero; that final empty write adds nothing.
				while(read>0){
					read=stream.Read(buffer,0,buffer.Length);
					ostream.Write(buffer,0,read);
				}

				return ostream.ToArray();
			}
		}
	}
}
