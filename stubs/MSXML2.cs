// Replacement for MSXML2 (the COM XML DOM), written from the callers in src/: the DOM members they use,
// doing the work with System.Xml. One wrapper object per XmlNode, so the same node always gives an Equals object;
// the wrapper is also the node type of the InfoPath stand-in (Microsoft.Office.Interop.InfoPath.Xml.IXMLDOMNode).
using System.Collections;
using System.Runtime.CompilerServices;
using System.Xml;

namespace MSXML2
{
	public enum DOMNodeType
	{
		NODE_INVALID, NODE_ELEMENT, NODE_ATTRIBUTE, NODE_TEXT, NODE_CDATA_SECTION, NODE_ENTITY_REFERENCE, NODE_ENTITY,
		NODE_PROCESSING_INSTRUCTION, NODE_COMMENT, NODE_DOCUMENT, NODE_DOCUMENT_TYPE, NODE_DOCUMENT_FRAGMENT, NODE_NOTATION
	}

	public interface IXMLDOMNode
	{
		DOMNodeType nodeType { get; }
		string nodeName { get; }
		string text { get; set; }
		string xml { get; }
		IXMLDOMNode parentNode { get; }
		IXMLDOMNode firstChild { get; }
		IXMLDOMNode lastChild { get; }
		IXMLDOMNode previousSibling { get; }
		IXMLDOMNode nextSibling { get; }
		IXMLDOMNodeList childNodes { get; }
		IXMLDOMNamedNodeMap attributes { get; }
		IXMLDOMDocument ownerDocument { get; }
		IXMLDOMNode appendChild(IXMLDOMNode newChild);
		IXMLDOMNode insertBefore(IXMLDOMNode newChild, IXMLDOMNode refChild);
		IXMLDOMNode removeChild(IXMLDOMNode childNode);
		IXMLDOMNode cloneNode(bool deep);
		IXMLDOMNode selectSingleNode(string queryString);
	}

	public interface IXMLDOMElement : IXMLDOMNode { }

	public interface IXMLDOMAttribute : IXMLDOMNode { }

	public interface IXMLDOMProcessingInstruction : IXMLDOMNode
	{
		string target { get; }
	}

	public interface IXMLDOMDocument : IXMLDOMNode
	{
		IXMLDOMElement documentElement { get; }
		bool loadXML(string bstrXML);
		IXMLDOMNode createTextNode(string data);
		IXMLDOMProcessingInstruction createProcessingInstruction(string target, string data);
	}

	public interface IXMLDOMNodeList : IEnumerable
	{
		int length { get; }
		IXMLDOMNode get_item(int index);
	}

	public interface IXMLDOMNamedNodeMap : IEnumerable
	{
		IXMLDOMNode getNamedItem(string name);
		IXMLDOMNode removeNamedItem(string name);
	}

	// named in src/ by using aliases only
	public interface IXMLDOMDocument2 : IXMLDOMDocument { }
	public interface DOMDocument : IXMLDOMDocument2 { }
	public interface IXMLDOMSelection : IXMLDOMNodeList { }
	public class SAXXMLReader { }

	public class DOMNode : IXMLDOMElement, IXMLDOMAttribute, IXMLDOMProcessingInstruction, Microsoft.Office.Interop.InfoPath.Xml.IXMLDOMNode
	{
		internal static readonly ConditionalWeakTable<XmlNode, DOMNode> wrappers = new ConditionalWeakTable<XmlNode, DOMNode>();
		internal readonly XmlNode n;

		internal DOMNode(XmlNode aNode) { n = aNode; }

		internal static DOMNode Wrap(XmlNode aNode) { return aNode == null ? null : wrappers.GetValue(aNode, x => new DOMNode(x)); }

		static XmlNode Unwrap(IXMLDOMNode aNode) { return ((DOMNode)aNode)?.n; }

		public DOMNodeType nodeType
		{
			get
			{
				XmlNodeType t = n.NodeType;
				return t == XmlNodeType.XmlDeclaration ? DOMNodeType.NODE_PROCESSING_INSTRUCTION
					: t > XmlNodeType.Notation ? DOMNodeType.NODE_TEXT : (DOMNodeType)t;
			}
		}
		public string nodeName => n.Name;
		public string target => n.Name;
		public string text { get => n.InnerText; set => n.InnerText = value; }
		public string xml => n.OuterXml;
		public IXMLDOMNode parentNode => Wrap(n.ParentNode);
		public IXMLDOMNode firstChild => Wrap(n.FirstChild);
		public IXMLDOMNode lastChild => Wrap(n.LastChild);
		public IXMLDOMNode previousSibling => Wrap(n.PreviousSibling);
		public IXMLDOMNode nextSibling => Wrap(n.NextSibling);
		public IXMLDOMNodeList childNodes => new NodeList(n.ChildNodes);
		public IXMLDOMNamedNodeMap attributes => n.Attributes == null ? null : new NamedNodeMap(n.Attributes);
		public IXMLDOMDocument ownerDocument => (IXMLDOMDocument)Wrap(n.OwnerDocument);
		public IXMLDOMNode appendChild(IXMLDOMNode newChild) => Wrap(n.AppendChild(Unwrap(newChild)));
		public IXMLDOMNode insertBefore(IXMLDOMNode newChild, IXMLDOMNode refChild) => Wrap(n.InsertBefore(Unwrap(newChild), Unwrap(refChild)));
		public IXMLDOMNode removeChild(IXMLDOMNode childNode) => Wrap(n.RemoveChild(Unwrap(childNode)));
		public IXMLDOMNode cloneNode(bool deep) => Wrap(n.CloneNode(deep));
		public IXMLDOMNode selectSingleNode(string queryString) => Wrap(n.SelectSingleNode(queryString));

		class NodeList : IXMLDOMNodeList
		{
			readonly XmlNodeList list;
			internal NodeList(XmlNodeList aList) { list = aList; }
			public int length => list.Count;
			public IXMLDOMNode get_item(int index) => Wrap(list[index]);
			public IEnumerator GetEnumerator() { foreach (XmlNode x in list) yield return Wrap(x); }
		}

		class NamedNodeMap : IXMLDOMNamedNodeMap
		{
			readonly XmlAttributeCollection map;
			internal NamedNodeMap(XmlAttributeCollection aMap) { map = aMap; }
			public IXMLDOMNode getNamedItem(string name) => Wrap(map[name]);
			public IXMLDOMNode removeNamedItem(string name) => Wrap(map.RemoveNamedItem(name));
			public IEnumerator GetEnumerator() { foreach (XmlNode x in map) yield return Wrap(x); }
		}
	}

	public class DOMDocumentClass : DOMNode, IXMLDOMDocument
	{
		public DOMDocumentClass() : base(new XmlDocument()) { wrappers.Add(n, this); }

		internal XmlDocument Doc => (XmlDocument)n;
		public IXMLDOMElement documentElement => (IXMLDOMElement)Wrap(Doc.DocumentElement);
		public bool loadXML(string bstrXML) { Doc.LoadXml(bstrXML); return true; }
		public IXMLDOMNode createTextNode(string data) => Wrap(Doc.CreateTextNode(data));
		public IXMLDOMProcessingInstruction createProcessingInstruction(string target, string data) => Wrap(Doc.CreateProcessingInstruction(target, data));
	}
}
