using System;
using System.Collections;

namespace Dalvotra.Smtp_mailer {
	/// <summary>
	/// Base class for a collection of defined XHTML tags
	/// </summary>
	public class  XHTMLTagIncludeDefinitionCollection : IEnumerable
	{
		/// <summary>
		/// Gets or sets the collection of XHTML tags to include
		/// </summary>
		public static XHTMLTagIncludeDefinitionCollection Default
		{
			get { return _Default; }
			set { _Default = value; }
		}

		/// <summary> Holds all the html tags where a link or relation to external files will be, like img src="image.png" </summary>
		private static string[] UppercaseDefinitionElements = new string[]{"IMG", "SCRIPT", "LINK", "BODY"};
		/// <summary> Holds all the html tags where a link or relation to external files will be, like img src="image.png" </summary>
		private static string[] UppercaseDefinitionAttributes = new string[]{"SRC", "SRC", "HREF", "BACKGROUND"};
		/// <summary> Holds all the html tags where a link or relation to external files will be, like img src="image.png" </summary>
		private static string[] LowercaseDefinitionElements = new string[]{"img", "script", "link", "body"};
		/// <summary> Holds all the html tags where a link or relation to external files will be, like img src="image.png" </summary>
		private static string[] LowercaseDefinitionAttributes = new string[]{"src", "src", "href", "background"};

		/// <summary>
		/// This initializer runs after the definition arrays above because static fields initialize
		/// in textual order; moving it above them would build the default from null arrays.
		/// </summary>
		private static XHTMLTagIncludeDefinitionCollection _Default = LowercaseTagLowercaseAttributes;

		#region holders
		/// <summary>
		/// Elements and Attributes are parallel arrays: index i pairs a tag with its attribute, so
		/// both must keep the same length and order.
		/// </summary>
		internal string[] Elements, Attributes;
		#endregion

		#region My Constructors
		private XHTMLTagIncludeDefinitionCollection(string[] elements, string[] attributes)
		{
			Elements = elements;
			Attributes = attributes;
		}
		#endregion

		#region My Methods
		public IEnumerator GetEnumerator()
		{
			return new XHTMLTagIncludeDefinitionEnumerator(this);
		}
		#endregion

		#region Collection Comparement keywords
		/// <summary>
		/// Include uppercase tags with uppercase attributes,
		/// for example: "SRC", "HREF"
		/// </summary>
		public static XHTMLTagIncludeDefinitionCollection UppercaseTagUppercaseAttributes
		{
			// Each call builds a new collection but shares the static arrays, so writing into
			// Elements or Attributes changes every later collection too.
			get { return new XHTMLTagIncludeDefinitionCollection(UppercaseDefinitionElements, UppercaseDefinitionAttributes); }
		}

		/// <summary>
		/// Include lowercase tags named Source and Href,
		/// for example: "src", "href"
		/// </summary>
		public static XHTMLTagIncludeDefinitionCollection LowercaseTagLowercaseAttributes
		{
			get { return new XHTMLTagIncludeDefinitionCollection(LowercaseDefinitionElements, LowercaseDefinitionAttributes); }
		}

		/// <summary>
		/// Include uppercase tags with lowercase attributes,
		/// for example: "src", "href"
		/// </summary>
		public static XHTMLTagIncludeDefinitionCollection UppercaseTagLowercaseAttributes
		{
			get { return new XHTMLTagIncludeDefinitionCollection(UppercaseDefinitionElements, LowercaseDefinitionAttributes); }
		}
		/// <summary>
		/// Combines tagnames of two collections,
		/// wont remove duplicates
		/// </summary>
		public static XHTMLTagIncludeDefinitionCollection operator | (XHTMLTagIncludeDefinitionCollection c1, XHTMLTagIncludeDefinitionCollection c2)
		{
			// Combining appends c2 after c1 in both lists so the pairs stay aligned; four pairs
			// plus four pairs gives eight, with any duplicates kept.
			ArrayList resultElements = new ArrayList(c1.Elements);
			resultElements.AddRange(c2.Elements);
			ArrayList resultAttributes = new ArrayList(c1.Attributes);
			resultAttributes.AddRange(c2.Attributes);
			return new XHTMLTagIncludeDefinitionCollection(
				(string[])resultElements.ToArray(typeof(string)),
				(string[])resultAttributes.ToArray(typeof(string))
				);
		}

		#endregion
	}

	/// <summary>
	/// XHTML tag name definition to select first or second attribute in enumeration
	/// </summary>
	internal class XHTMLTagIncludeDefinition
	{
		public string Tag, Attribute;

		public XHTMLTagIncludeDefinition(string tag, string attribute)
		{
			Tag = tag;
			Attribute = attribute;
		}
	}

	/// <summary>
	/// Represents a collection of XHMTL tag enumeration
	/// </summary>
	internal class XHTMLTagIncludeDefinitionEnumerator : IEnumerator
	{
		private XHTMLTagIncludeDefinitionCollection Collection;
		private int Index = -1;

		internal XHTMLTagIncludeDefinitionEnumerator(XHTMLTagIncludeDefinitionCollection collection)
		{
			Collection = collection;
		}
		
		public void Reset()
		{
			Index = -1;
		}

		public Object Current
		{
			// Valid only after MoveNext has returned true; before the first call or after the end
			// the index is out of range and this throws.
			get { return new XHTMLTagIncludeDefinition(Collection.Elements[Index],
								 Collection.Attributes[Index]);
			}
		}
		
		public bool MoveNext()
		{
			// Only Elements decides the end, so Attributes must be at least as long.
			Index++;
			if (Collection.Elements.Length > Index)
				return true;
			return false;
		}
	}
}
