/*
 * Reads an XML node into a flat list of named entries and writes it back out. Parse first copies
 * the node's namespace-free attributes, then makes one entry per namespace-free child element.
 * Each such entry keeps the element's text as Value and builds its element children into model
 * objects through ObjectCreator with the shared ContextHandler. Output writes list-free entries as
 * attributes and the rest as child elements, and the Name, Caption, Explanation and Category
 * getters look entries up by name.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	/// <summary>
	/// One named entry. Attribute-style entries use only Value, while entries read from child
	/// elements may also fill List.
	/// </summary>
	public class ResourceAttribute
	{
		public ResourceAttribute()
		{
			_name = "";
			_value = "";
			_list = new List<IBasicModelElement>();
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public IList<IBasicModelElement> List
		{
			get { return _list; }
		}

		private string _name;
		private string _value;
		private List<IBasicModelElement> _list;
	}

	public class Resource
	{
		public Resource(ContextHandler handler)
		{
			_attributes = new List<ResourceAttribute>();
			Handler = handler;
		}

		public void Parse(IXPathNavigable attach)
		{
			PhaseAttribute(attach);
			PhaseElement(attach);
		}

		/// <summary>
		/// Only attributes with no namespace URI are kept, in document order.
		/// </summary>
		protected virtual void PhaseAttribute(IXPathNavigable attach)
		{
			if (attach == null) {
				return;
			}
			var nav = attach.CreateNavigator();
			if (!nav.MoveToFirstAttribute()) {
				return;
			}
			do {
				if (string.IsNullOrEmpty(nav.NamespaceURI)) {
					ResourceAttribute newattr = new ResourceAttribute();
					newattr.Name = nav.Name;
					newattr.Value = nav.Value;
					Attributes.Add(newattr);
				}
			} while (nav.MoveToNextAttribute());
		}
	
		protected virtual void PhaseElement(IXPathNavigable attach)
		{
			if (attach == null) {
				return;
			}
			var nav = attach.CreateNavigator();
			if (!nav.MoveToFirstChild()) {
				return;
			}
			do {
				CreateElement(nav);
			} while (nav.MoveToNext());
		}

		/// <summary>
		/// Works on a clone from CreateNavigator, so moving into the children does not disturb the
		/// caller's loop over siblings.
		/// </summary>
		private void CreateElement(IXPathNavigable attach)
		{
			if (attach == null) {
				return;
			}
			var nav = attach.CreateNavigator();
			if (!string.IsNullOrEmpty(nav.NamespaceURI)) {
				return;
			}
			ResourceAttribute newattr = new ResourceAttribute();
			newattr.Name = nav.LocalName;
			// A child element with no content at all produces no entry, because the method returns
			// before Attributes.Add.
			if (!nav.MoveToFirstChild()) {
				return;
			}
			do {
				if (nav.NodeType == XPathNodeType.Element) {
					IBasicModelElement elm = Common.PhotoMovie.ObjectCreator.CreateElement(nav.LocalName);
					elm.Initialize(Handler);
					elm.Parse(nav);
					newattr.List.Add(elm);
				} else {
					// Any non-element child, such as text, overwrites Value, so when there are
					// several text pieces the last one wins.
					newattr.Value = nav.Value;
				}
			} while (nav.MoveToNext());
			Attributes.Add(newattr);
		}

		public void Output(IXPathNavigable dest, XmlDocument xmldoc)
		{
			var nav = dest.CreateNavigator();
			var myelm = xmldoc.CreateElement(GetType().Name);
			var mywriter = myelm.CreateNavigator();
			foreach (ResourceAttribute attr in Attributes) {
				// An entry with an empty List becomes an attribute; otherwise it becomes a child
				// element, and its Value is not written. For example, a child element Caption
				// holding only the text Hi is written back as an attribute Caption with value Hi.
				if (attr.List.Count == 0) {
					mywriter.CreateAttribute(null, attr.Name, null, attr.Value);
				} else {
					var childelm = xmldoc.CreateElement(attr.Name);
					var childwriter = childelm.CreateNavigator();
					foreach (IBasicModelElement elm in attr.List) {
						elm.Output(childwriter, xmldoc);
					}
					mywriter.AppendChild(childwriter);
				}
			}
			nav.AppendChild(mywriter);
		}

		public ResourceAttribute GetAttribute(string name)
		{
			foreach (var a in _attributes) {
				if (a.Name == name) {
					return a;
				}
			}
			return null;
		}

		/// <summary>
		/// Cached on first read as the first entry named Name, or the empty string if there is
		/// none; entries added later do not change the cached value. Caption, Explanation and
		/// Category below work the same way.
		/// </summary>
		public string Name
		{
			get {
				if (_name == null) {
					_name = string.Empty;
					foreach (var item in _attributes) {
						if (item.Name == "Name") {
							_name = item.Value;
							break;
						}
					}
				}
				return _name;
			}
		}

		public string Caption
		{
			get {
				if (_caption == null) {
					_caption = string.Empty;
					foreach (var item in _attributes) {
						if (item.Name == "Caption") {
							_caption = item.Value;
							break;
						}
					}
				}
				return _caption;
			}
		}

		public string Explanation
		{
			get {
				if (_explanation == null) {
					_explanation = string.Empty;
					foreach (var item in _attributes) {
						if (item.Name == "Explanation") {
							_explanation = item.Value;
							break;
						}
					}
				}
				return _explanation;
			}
		}

		public string Category
		{
			get {
				if (_category == null) {
					_category = string.Empty;
					foreach (var item in _attributes) {
						if (item.Name == "Category") {
							_category = item.Value;
							break;
						}
					}
				}
				return _category;
			}
		}

		protected ContextHandler Handler { get; set; }

		public ICollection<ResourceAttribute> Attributes
		{
			get { return _attributes; }
		}

		private string _name;
		private string _caption;
		private string _explanation;
		private string _category;
		private List<ResourceAttribute> _attributes;
	}
}
