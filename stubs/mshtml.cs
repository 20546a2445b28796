// Replacement for the mshtml COM library (the HTML DOM), written from the callers in src/:
// documents and elements over HtmlAgilityPack, with the events the program and AxWebBrowser use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace mshtml
{
	public delegate bool HTMLDocumentEvents2_oncontextmenuEventHandler(IHTMLEventObj pEvtObj);
	public delegate bool HTMLDocumentEvents2_ondblclickEventHandler(IHTMLEventObj pEvtObj);
	public delegate bool HTMLDocumentEvents2_onselectstartEventHandler(IHTMLEventObj pEvtObj);
	public delegate bool HTMLDocumentEvents2_ondragstartEventHandler(IHTMLEventObj pEvtObj);
	public delegate void HTMLDocumentEvents2_onkeydownEventHandler(IHTMLEventObj pEvtObj);
	public delegate void HTMLDocumentEvents2_onreadystatechangeEventHandler(IHTMLEventObj pEvtObj);

	public interface HTMLDocumentEvents2_Event
	{
		event HTMLDocumentEvents2_oncontextmenuEventHandler oncontextmenu;
		event HTMLDocumentEvents2_ondblclickEventHandler ondblclick;
		event HTMLDocumentEvents2_onselectstartEventHandler onselectstart;
		event HTMLDocumentEvents2_ondragstartEventHandler ondragstart;
		event HTMLDocumentEvents2_onkeydownEventHandler onkeydown;
		event HTMLDocumentEvents2_onreadystatechangeEventHandler onreadystatechange;
	}

	public interface IHTMLDocument2
	{
		IHTMLElementCollection all { get; }
		IHTMLElement body { get; }
		string readyState { get; }
		void write(params object[] psarray);
	}

	public interface IHTMLDocument3
	{
		IHTMLElement documentElement { get; }
		IHTMLElement getElementById(string v);
		IHTMLElementCollection getElementsByTagName(string v);
	}

	public interface IHTMLElement
	{
		string id { get; set; }
		string className { get; set; }
		string tagName { get; }
		string innerText { get; set; }
		string outerHTML { get; }
		IHTMLElement parentElement { get; }
		object children { get; }
		object document { get; }
		IHTMLStyle style { get; }
		object getAttribute(string strAttributeName, int lFlags);
		void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
	}

	public interface IHTMLElement2
	{
		IHTMLElementCollection getElementsByTagName(string v);
	}

	public interface IHTMLStyle
	{
		string backgroundImage { get; set; }
	}

	public interface IHTMLElementCollection : IEnumerable
	{
		int length { get; }
		object tags(object tagName);
	}

	public interface IHTMLEventObj
	{
		IHTMLElement srcElement { get; }
		int x { get; }
		int y { get; }
		object returnValue { get; set; }
	}

	public class HTMLDocumentClass : IHTMLDocument2, IHTMLDocument3, HTMLDocumentEvents2_Event
	{
		private string _text = "";
		private readonly Dictionary<HtmlNode, Element> _wrappers = new Dictionary<HtmlNode, Element>();
		internal HtmlDocument Html = new HtmlDocument();
		internal event EventHandler Changed;

		public event HTMLDocumentEvents2_oncontextmenuEventHandler oncontextmenu;
		public event HTMLDocumentEvents2_ondblclickEventHandler ondblclick;
		public event HTMLDocumentEvents2_onselectstartEventHandler onselectstart;
		public event HTMLDocumentEvents2_ondragstartEventHandler ondragstart;
		public event HTMLDocumentEvents2_onkeydownEventHandler onkeydown;
		public event HTMLDocumentEvents2_onreadystatechangeEventHandler onreadystatechange;

		public HTMLDocumentClass() { Parse(); }

		public string readyState { get { return "complete"; } }
		public IHTMLElementCollection all { get { return Collect(Html.DocumentNode.Descendants()); } }
		public IHTMLElement body { get { return Wrap(Html.DocumentNode.Descendants("body").FirstOrDefault()); } }
		public IHTMLElement documentElement { get { return Wrap(Html.DocumentNode.ChildNodes.FirstOrDefault(n => n.NodeType == HtmlNodeType.Element)); } }

		public IHTMLElement getElementById(string v)
		{
			return Wrap(Html.DocumentNode.Descendants().FirstOrDefault(n => n.Attributes["id"] != null && n.Attributes["id"].DeEntitizeValue == v));
		}
		public IHTMLElementCollection getElementsByTagName(string v) { return Collect(Html.DocumentNode.Descendants(v.ToLower())); }

		// "text/html" opens the document empty for writing; any other url (a file path or file: URL) loads that file.
		public object open(string url, object name = null, object features = null, object replace = null)
		{
			if (url == "text/html") { _text = ""; Parse(); return this; }
			string path = url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
			byte[] bytes = File.ReadAllBytes(path);
			Match m = Regex.Match(Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 4096)),
				@"<meta[^>]+charset\s*=\s*[""']?([\w-]+)", RegexOptions.IgnoreCase);
			Encoding enc = Encoding.GetEncoding(1252);
			try { if (m.Success) enc = Encoding.GetEncoding(m.Groups[1].Value); } catch (ArgumentException) {}
			using (StreamReader r = new StreamReader(new MemoryStream(bytes), enc, true)) _text = r.ReadToEnd();
			Parse();
			if (onreadystatechange != null) onreadystatechange(new EventObj(documentElement, 0, 0));
			return this;
		}

		public void write(params object[] psarray)
		{
			foreach (object o in psarray)
				_text += o as string ?? new StreamReader(new MemoryStream((byte[])o), Encoding.GetEncoding(1252), true).ReadToEnd();
			Parse();
		}
		public void IHTMLDocument2_write(params object[] psarray) { write(psarray); }

		// Raises the document's "oncontextmenu" or "ondblclick" event with aSrc as srcElement and (aX, aY) as x, y,
		// as the browser does for a right click or a double click; gives the handler's answer (true: default action).
		public bool FireEvent(string aEvent, IHTMLElement aSrc, int aX, int aY)
		{
			EventObj e = new EventObj(aSrc, aX, aY);
			if (aEvent == "oncontextmenu") return oncontextmenu == null || oncontextmenu(e);
			if (aEvent == "ondblclick") return ondblclick == null || ondblclick(e);
			throw new ArgumentException("Unknown event " + aEvent);
		}

		private void Parse()
		{
			Html = new HtmlDocument();
			Html.LoadHtml(_text);
			_wrappers.Clear();
			HtmlNode html = Ensure(Html.DocumentNode, "html");
			Ensure(html, "body");
		}

		// Like a browser, gives every document an html and a body element around the parsed content.
		private HtmlNode Ensure(HtmlNode aParent, string aName)
		{
			HtmlNode n = Html.DocumentNode.Descendants(aName).FirstOrDefault();
			if (n != null) return n;
			n = Html.CreateElement(aName);
			foreach (HtmlNode c in aParent.ChildNodes.ToList())
				if (c.Name != "head" && !(c.NodeType == HtmlNodeType.Comment && aParent == Html.DocumentNode)) { c.Remove(); n.AppendChild(c); }
			aParent.AppendChild(n);
			return n;
		}

		internal Element Wrap(HtmlNode aNode)
		{
			if (aNode == null || aNode.NodeType != HtmlNodeType.Element) return null;
			Element e;
			if (!_wrappers.TryGetValue(aNode, out e)) _wrappers[aNode] = e = new Element(this, aNode);
			return e;
		}

		internal IHTMLElementCollection Collect(IEnumerable<HtmlNode> aNodes)
		{
			return new ElementCollection(aNodes.Where(n => n.NodeType == HtmlNodeType.Element).Select(n => (IHTMLElement)Wrap(n)).ToList());
		}

		internal void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
	}

	internal class ElementCollection : IHTMLElementCollection
	{
		private readonly List<IHTMLElement> _items;
		public ElementCollection(List<IHTMLElement> aItems) { _items = aItems; }
		public int length { get { return _items.Count; } }
		public object tags(object tagName)
		{
			string t = tagName.ToString().ToUpper();
			return new ElementCollection(_items.Where(e => e.tagName == t).ToList());
		}
		public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
	}

	internal class EventObj : IHTMLEventObj
	{
		public EventObj(IHTMLElement aSrc, int aX, int aY) { srcElement = aSrc; x = aX; y = aY; }
		public IHTMLElement srcElement { get; private set; }
		public int x { get; private set; }
		public int y { get; private set; }
		public object returnValue { get; set; }
	}

	internal class Element : IHTMLElement, IHTMLElement2, IHTMLStyle
	{
		private readonly HTMLDocumentClass _doc;
		internal readonly HtmlNode Node;
		public Element(HTMLDocumentClass aDoc, HtmlNode aNode) { _doc = aDoc; Node = aNode; }

		public string id { get { return Attr("id") ?? ""; } set { SetAttr("id", value); } }
		public string className { get { return Attr("class") ?? ""; } set { SetAttr("class", value); } }
		public string tagName { get { return Node.Name.ToUpper(); } }
		public string outerHTML { get { return Node.OuterHtml; } }
		public IHTMLElement parentElement { get { return _doc.Wrap(Node.ParentNode); } }
		public object children { get { return _doc.Collect(Node.ChildNodes); } }
		public object document { get { return _doc; } }
		public IHTMLStyle style { get { return this; } }
		public IHTMLElementCollection getElementsByTagName(string v) { return _doc.Collect(Node.Descendants(v.ToLower())); }

		// Decoded text as a browser shows it: runs of white space as one blank, <br> as a line break.
		public string innerText
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				Text(Node, sb);
				string s = Regex.Replace(sb.ToString(), "[ \t\r\n]+", " ").Replace(" \0", "\0").Replace("\0 ", "\0");
				return s.Trim(' ').Replace("\0", "\r\n");
			}
			set
			{
				Node.RemoveAllChildren();
				Node.AppendChild(Node.OwnerDocument.CreateTextNode((value ?? "").Replace("&", "&amp;").Replace("<", "&lt;")
					.Replace(">", "&gt;").Replace("\u00A0", "&nbsp;")));
				_doc.OnChanged();
			}
		}
		private static void Text(HtmlNode aNode, StringBuilder aSb)
		{
			if (aNode.NodeType == HtmlNodeType.Text) aSb.Append(HtmlEntity.DeEntitize(((HtmlTextNode)aNode).Text));
			else if (aNode.Name == "br") aSb.Append('\0');
			else if (aNode.NodeType == HtmlNodeType.Element && aNode.Name != "script" && aNode.Name != "style")
				foreach (HtmlNode c in aNode.ChildNodes) Text(c, aSb);
		}

		// rowspan and colspan come as numbers (1 when absent), as the browser gives them.
		public object getAttribute(string strAttributeName, int lFlags)
		{
			string n = strAttributeName.ToLower();
			string v = Attr(n == "classname" ? "class" : n);
			if (n == "rowspan" || n == "colspan") return v == null ? 1 : int.Parse(v.Trim());
			return v;
		}
		public void setAttribute(string strAttributeName, object AttributeValue, int lFlags)
		{
			SetAttr(strAttributeName.ToLower(), Convert.ToString(AttributeValue));
		}

		string IHTMLStyle.backgroundImage
		{
			get
			{
				Match m = Regex.Match(Attr("style") ?? "", @"background-image\s*:\s*([^;]*)", RegexOptions.IgnoreCase);
				return m.Success ? m.Groups[1].Value.Trim() : "";
			}
			set
			{
				string rest = Regex.Replace(Attr("style") ?? "", @"background-image\s*:[^;]*;?\s*", "", RegexOptions.IgnoreCase).Trim();
				SetAttr("style", ((string.IsNullOrEmpty(value) ? "" : "background-image: " + value + "; ") + rest).Trim());
			}
		}

		private string Attr(string aName)
		{
			HtmlAttribute a = Node.Attributes[aName];
			return a == null ? null : a.DeEntitizeValue;
		}
		private void SetAttr(string aName, string aValue)
		{
			Node.SetAttributeValue(aName, (aValue ?? "").Replace("&", "&amp;").Replace("\"", "&quot;"));
			_doc.OnChanged();
		}
	}
}
