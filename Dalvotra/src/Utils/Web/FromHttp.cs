using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;

namespace Dalvotra.Utils.Web{
	/// <summary>
	/// Reads pages and files from a web server
	/// </summary>
	internal class FromHttp{
		/// <summary>
		/// Reads the page at the url with a GET request
		/// </summary>
		public static string HtmlFromHttpGet(string url){
			return ReadText(Request(url,null));
		}

		/// <summary>
		/// Posts the form-encoded data to the url and reads the page it returns
		/// </summary>
		public static string HtmlFromHttpPost(string url,string data){
			return ReadText(Request(url,data));
		}

		/// <summary>
		/// Reads the file at the url with a GET request
		/// </summary>
		public static Stream StreamFromHttpGet(string url){
			return ReadStream(Request(url,null));
		}

		/// <summary>
		/// Posts the form-encoded data to the url and reads the file it returns
		/// </summary>
		public static Stream StreamFromHttpPost(string url,string data){
			return ReadStream(Request(url,data));
		}

		/// <summary>
		/// Form-encodes the pairs of the hashtable for a POST request
		/// </summary>
		public static string TransformPostData(Hashtable postData){
			StringBuilder sb=new StringBuilder();
			foreach(DictionaryEntry pair in postData){
				if(sb.Length!=0) sb.Append('&');
				sb.Append(Uri.EscapeDataString(pair.Key.ToString())).Append('=').Append(Uri.EscapeDataString(pair.Value+""));
			}
			return sb.ToString();
		}

		private static HttpWebResponse Request(string url,string postData){
			HttpWebRequest request=(HttpWebRequest)WebRequest.Create(url);
			if(postData!=null){
				byte[] body=Encoding.ASCII.GetBytes(postData);
				request.Method="POST";
				request.ContentType="application/x-www-form-urlencoded";
				request.ContentLength=body.Length;
				using(Stream requestStream=request.GetRequestStream())
					requestStream.Write(body,0,body.Length);
			}
			return (HttpWebResponse)request.GetResponse();
		}

		private static string ReadText(HttpWebResponse response){
			using(response){
				Encoding encoding=Encoding.Default;
				if((response.ContentType+"").IndexOf("charset=",StringComparison.OrdinalIgnoreCase)>=0)
					try{encoding=Encoding.GetEncoding(response.CharacterSet);}catch(ArgumentException){}
				using(StreamReader reader=new StreamReader(response.GetResponseStream(),encoding))
					return reader.ReadToEnd();
			}
		}

		private static Stream ReadStream(HttpWebResponse response){
			using(response)
				return new MemoryStream(StreamHelper.GenericReadStream(response.GetResponseStream()));
		}
	}
}
