using System;
using System.Collections;

using Dalvotra.Utils;
using Dalvotra.Utils.Encoders;

namespace Dalvotra.Utils.Mail{
	/// <summary>
	/// This class is used to wrap the content according to the mime-settings
	/// </summary>
	internal class MimeContent{
		/// <summary>
		/// As defined by rfc2045
		/// </summary>
		public const double MimeVersion=1.0;

		/// <summary>
		/// This list contains all child content (for mixed and related content)
		/// </summary>
		private ArrayList _ChildContent=new ArrayList();
		/// <summary>
		/// The content type that identifies the contents of this part
		/// </summary>
		private string _ContentType=string.Empty;

		/// <summary>
		/// These are used for all sorts of description parameters for the content-type
		/// </summary>
		private Hashtable _ContentTypeDescription=new Hashtable();
		/// <summary>
		/// Determines how the content is encoded
		/// </summary>
		private EncodingType _TransportEncoding=EncodingType.QuotedPrintable;
		/// <summary>
		/// The byte-array containing the contents
		/// </summary>
		private byte[] _Content=new byte[0];

		/// <summary>
		/// We write all headers in ACsII encoding
		/// </summary>
		private System.Text.Encoding ASCII=System.Text.Encoding.ASCII;


		/// <summary>
		/// Inline or attachment
		/// </summary>
		private string _Disposition=string.Empty;

		private Hashtable _DispositionDescription=new Hashtable();

		/// <summary>
		/// The content-id that identifies this part of the content
		/// </summary>
		private string _ContentID=string.Empty;

		/// <summary>
		/// Determines whether new mime childs share the same boundary as this object
		/// </summary>
		private bool _ShareBoundary=false;

		/// <summary>
		/// This points to the root content of the object
		/// </summary>
		private MimeContent _RootContent;

		/// <summary>
		/// The boundary used by this part of the mime-body
		/// </summary>
		private byte[] BoundaryBytes;
		private string LastBoundary;

		/// <summary>
		/// This constructor initializes the root object
		/// </summary>
		public MimeContent(){
			// A part created with this constructor is its own root; children made by addMimeChild
			// inherit this root.
			RootContent=this;
		}

		/// <summary>
		/// A list of all child elements for this element
		/// </summary>
		private ArrayList ChildContent{
			get{
				return _ChildContent;
			}
			set{
				_ChildContent=value;
			}
		}

		/// <summary>
		/// The content-id used by this content
		/// </summary>
		public string ContentID{
			get{
				return _ContentID;
			}
			set{
				_ContentID=value;
			}
		}

		/// <summary>
		/// The content-type string
		/// </summary>
		public string ContentType{
			get{
				return _ContentType;
			}
			set{
				_ContentType=value;
			}
		}

		/// <summary>
		/// A hashtable for extra description parameters (like boundary)
		/// </summary>
		public Hashtable ContentTypeDescription{
			get{
				return _ContentTypeDescription;
			}
			set{
				_ContentTypeDescription=value;
			}
		}

		/// <summary>
		/// Either "inline" or "attachment"
		/// </summary>
		public string Disposition{
			get{
				return _Disposition;
			}
			set{
				_Disposition=value;
			}
		}

		/// <summary>
		/// A hashtable for extra description parameters
		/// </summary>
		public Hashtable DispositionDescription{
			get{
				return _DispositionDescription;
			}
			set{
				_DispositionDescription=value;
			}
		}

		/// <summary>
		/// Gets or sets the transport encoding used
		/// </summary>
		public EncodingType TransportEncoding{
			get{
				return _TransportEncoding;
			}
			set{
				// Setting Multipart adds a "boundary" parameter each time; Hashtable.Add throws if
				// the key is already there, so Multipart can only be set once per part.
				if(value==EncodingType.Multipart) ContentTypeDescription.Add("boundary",GenerateBoundary());
				_TransportEncoding=value;
			}
		}

		/// <summary>
		/// Determines whether Child mimecontent should use the same boundary specification
		/// </summary>
		public bool ShareBoundary{
			get{
				return _ShareBoundary;
			}
			set{
				_ShareBoundary=value;
			}
		}

		/// <summary>
		/// The byte array containing the contents
		/// </summary>
		public byte[] Content{
			get{
				// Each read rebuilds the header and body, including every child, so the result is
				// a fresh array every time.
				return MakeContent();
			}
			set{
				_Content=value;
			}
		}

		/// <summary>
		/// Gets or sets a pointer to the Root MimeContent
		/// </summary>
		public MimeContent RootContent{
			get{
				return _RootContent;
			}
			set{
				_RootContent=value;
			}
		}

		/// <summary>
		/// Adds a sub-mime entry
		/// </summary>
		/// <returns></returns>
		public MimeContent addMimeChild(){
			MimeContent m=new MimeContent();
			// Every descendant points at the same root, not at its direct parent.
			m.RootContent=this.RootContent;

			this.ChildContent.Add(m);
			return m;
		}

		/// <summary>
		/// Generates the byte[] array containing headers and contents
		/// </summary>
		/// <returns></returns>
		internal byte[] MakeContent(){
			//first make header
			byte[] header=this.MakeHeader();
			int length=header.Length;

			if(this.TransportEncoding==EncodingType.Multipart){
				//set boundaries
				byte[] Boundaries=new byte[this.BoundaryBytes.Length+8];
				byte[] LastBoundary=new byte[0];

				System.Array.Copy(this.BoundaryBytes,0,Boundaries,6,this.BoundaryBytes.Length);
				//create boundaries
				//CR LF CR LF -- Boundary CR LF...CONTENT...CR LF

				Boundaries[0]=(byte)'\r';
				Boundaries[1]=(byte)'\n';

				Boundaries[2]=(byte)'\r';
				Boundaries[3]=(byte)'\n';

				Boundaries[4]=(byte)'-';
				Boundaries[5]=(byte)'-';

				Boundaries[this.BoundaryBytes.Length+6]=(byte)'\r';
				Boundaries[this.BoundaryBytes.Length+7]=(byte)'\n';

				//contents
				object[] contents=new object[this.ChildContent.Count];
				int index=0;
				// Children are gathered last-added first, so the output lists them in reverse
				// order of addMimeChild.
				for(int i=this.ChildContent.Count-1;i>=0;i-=1){
					byte[] temp=((MimeContent)this.ChildContent[i]).Content;
					contents[index]=temp;
					length+=temp.Length+Boundaries.Length;
					index++;
				}

				// This local array is always empty here, so it adds no length.
				length+=LastBoundary.Length;

				//creating new buffer
				byte[] result=new byte[length];

				//copy headers
				System.Array.Copy(header,0,result,0,header.Length);
				int j=header.Length;
				foreach(byte[] a in contents){
					//copy content
					System.Array.Copy(a,0,result,j,a.Length);
					//copy boundary
					j+=a.Length;

					// A separator follows every child, including the last one.
					System.Array.Copy(Boundaries,0,result,j,Boundaries.Length);
					j+=Boundaries.Length;
				}
				// The last two bytes, the CR LF of the final separator, are overwritten with "--"
				// to close the multipart body; with no children this hits the header's own
				// boundary line.
				result[result.Length-1]=(byte)'-';
				result[result.Length-2]=(byte)'-';
				return result;
			}else{
				//We only have content, no childs
				byte[] result=new byte[header.Length+this._Content.Length];

				System.Array.Copy(header,0,result,0,header.Length);
				System.Array.Copy(this._Content,0,result,header.Length,this._Content.Length);
				return result;
			}
		}

		/// <summary>
		/// Make a mime header
		/// </summary>
		/// <returns></returns>
		private byte[] MakeHeader(){
			System.Text.StringBuilder sb=new System.Text.StringBuilder();
			sb.AppendFormat("Content-Type: {0}",this.ContentType);
			//maak het content-description deel
			foreach(string val in this.ContentTypeDescription.Keys){
				// Parameter order follows Hashtable enumeration, not insertion order; each value
				// is quoted and put on its own folded line.
				sb.AppendFormat(";\r\n\t{0}=\"{1}\"",val,this.ContentTypeDescription[val]);
			}
			sb.Append("\r\n");

			if(this.TransportEncoding!=EncodingType.Multipart){
				sb.AppendFormat("Content-Transfer-Encoding: {0}\r\n",this.EncodingType2String(this.TransportEncoding));
			}
			if(Disposition.Length!=0){
				/*
				Content-Disposition: inline
				Content-Disposition: inline; filename=file1.txt
				Content-Disposition: attachment; filename=genome.jpeg; modification-date="Wed, 12 Feb 1997 16:29:51 -0500";
				*/
				sb.AppendFormat("Content-Disposition: {0}",this.Disposition);
				//maak het content-description deel
				foreach(string val in this.DispositionDescription.Keys){
					sb.AppendFormat(";\r\n\t{0}=\"{1}\"",val,this.DispositionDescription[val]);
				}
				sb.Append("\r\n");
			}
			if(this.ContentID.Length!=0){
				sb.AppendFormat("Content-ID: <{0}>\r\n",this.ContentID);
			}
			// A multipart header ends with a blank line followed by the opening delimiter, which
			// is why MakeContent adds no separator before the first child.
			if(this.TransportEncoding==EncodingType.Multipart){
				sb.Append("\r\n");
				sb.AppendFormat("--{0}\r\n",this.ContentTypeDescription["boundary"].ToString());
			}
			else{
				sb.Append("\r\n");
			}
			
			// Headers are ASCII-encoded, so non-ASCII characters in any value come out as '?'.
			return ASCII.GetBytes(sb.ToString());
		}

		private string GenerateBoundary(){
			// With ShareBoundary set, no new boundary is made once this instance holds one:
			// LastBoundary and BoundaryBytes keep it; a fresh part gets a new one.
			if(!this.ShareBoundary || LastBoundary==null){
				string boundary;
				// Five random non-negative ints in hex follow the "--PART_" prefix; the Random is
				// seeded from a new Guid, so parts made in quick succession get different boundaries.
				Random rnd=new Random(Guid.NewGuid().GetHashCode());
				System.Text.StringBuilder adder=new System.Text.StringBuilder("--PART_");
				for(int i=5;i>0;i--){
					adder.Append(rnd.Next().ToString("x"));
				}
				boundary=adder.ToString();
				this.BoundaryBytes=this.ASCII.GetBytes(boundary);
				LastBoundary=boundary;
			}
			return LastBoundary;
		}

		private string EncodingType2String(EncodingType type){
			if(type==EncodingType.QuotedPrintable)return "quoted-printable";
			// Every type other than quoted-printable is reported as base64.
			return "base64";
		}

	}
}
