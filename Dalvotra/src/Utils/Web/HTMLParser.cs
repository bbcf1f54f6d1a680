using System.Threading;
using mshtml;

namespace Dalvotra.Utils.Web{
	/// <summary>
	/// Builds an HTML document object model from a string
	/// </summary>
	internal class HTMLParser{
		/// <summary>
		/// Parses the html, waiting at most timeout milliseconds for the parse to finish
		/// </summary>
		/// <param name="timedout">Set when the parse did not finish in time</param>
		public HTMLDocument HTMLDocumentFromString(string html,int timeout,ref bool timedout){
			HTMLDocument doc=new HTMLDocument();
			Thread parse=new Thread(delegate(){doc.write(html);});
			parse.Start();
			timedout=!parse.Join(timeout);
			return doc;
		}
	}
}
