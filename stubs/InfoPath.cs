// Stand-in for the InfoPath host (Microsoft.Office.Interop.InfoPath and .Xml), written from the callers in src/.
// It opens .xml forms into the MSXML2 replacement, and makes new forms from the template.xml that a form template
// (.xsn, a cabinet file) holds, unpacked with Debian's gcab. A form opened on a UI (STA) thread shows in a small window
// with a tree of its elements and attributes; the node picked there is the view's current field, and the box under the
// tree sets the picked field's value. The window stays usable while the program shows a modal dialog, as InfoPath,
// a program of its own, does. Forms opened on other threads (migrations) get no window, and changes to a window from
// another thread are posted to its own thread. An application object that has quit answers no more calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using MSXML2;

namespace Microsoft.Office.Interop.InfoPath.Xml
{
	public interface IXMLDOMNode : MSXML2.IXMLDOMNode { }
}

namespace Microsoft.Office.Interop.InfoPath
{
	public enum XdWindowType { xdEditor }

	public class Application
	{
		bool quit;
		public XDocuments XDocuments => quit ? throw Gone() : new XDocuments();
		public Windows Windows => quit ? throw Gone() : new Windows(XDocuments.List().Select(d => d.window));
		public void Quit(bool bForce) { foreach (_XDocument d in XDocuments.List()) XDocuments.Close(d); quit = true; }
		// an application that has quit answers no more calls, as a released COM server
		static Exception Gone() => new System.Runtime.InteropServices.COMException("The InfoPath application has quit.");
	}

	public class ApplicationClass : Application { }

	public class XDocuments : IEnumerable
	{
		static readonly List<XDocument> list = new List<XDocument>();
		static int newForms;

		internal static XDocument[] List() { lock (list) return list.ToArray(); }
		public int Count { get { lock (list) return list.Count; } }
		public IEnumerator GetEnumerator() => List().GetEnumerator();
		public XDocument Open(string varLocation, int dwBehavior) => Add(new XDocument(varLocation, varLocation));
		public XDocument New(string varURI, int dwBehavior) => Add(new XDocument(varURI, "Form" + Interlocked.Increment(ref newForms)));
		public XDocument NewFromSolution(string varURI) => New(varURI, 1);
		public void Close(_XDocument varIndex) { Forget(varIndex); varIndex.View.UI(f => f.Close()); }

		static XDocument Add(XDocument aDoc)
		{
			lock (list) list.Add(aDoc);
			if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
				aDoc.View.Show();
			return aDoc;
		}

		internal static void Forget(_XDocument aDoc)
		{
			lock (list) list.Remove((XDocument)aDoc);
			aDoc.closed = true;
		}
	}

	public class _XDocument
	{
		internal readonly DOMDocumentClass dom = new DOMDocumentClass();
		internal readonly Window2 window;
		internal volatile bool closed;

		internal _XDocument(string aLocation, string aURI)
		{
			if (aLocation.EndsWith(".xsn", StringComparison.OrdinalIgnoreCase)) LoadTemplate(aLocation);
			else dom.Doc.Load(aLocation);
			URI = aURI;
			Solution = new Solution { URI = new Uri(Path.GetFullPath(aLocation)).AbsoluteUri };
			View = new View(this);
			window = new Window2(View);
		}

		/// <summary>A new form from the template.xml that a form template (.xsn, a cabinet file) holds, unpacked with gcab.</summary>
		void LoadTemplate(string aXsn)
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			try {
				ProcessStartInfo gcab = new ProcessStartInfo("gcab", "-x -C \"" + dir + "\" \"" + aXsn + "\"") { UseShellExecute = false, RedirectStandardError = true };
				using (Process p = Process.Start(gcab)) {
					string error = p.StandardError.ReadToEnd();
					p.WaitForExit();
					if (p.ExitCode != 0) throw new IOException("Cannot unpack the form template " + aXsn + ": " + error.Trim());
				}
				string template = Path.Combine(dir, "template.xml");
				if (!File.Exists(template)) throw new FileNotFoundException("The form template " + aXsn + " holds no template.xml.");
				dom.Doc.Load(template);
			}
			finally { Directory.Delete(dir, true); }
		}

		public string URI { get; private set; }
		public IXMLDOMDocument DOM => dom;
		public Solution Solution { get; }
		public View View { get; }
		public ViewInfoObject[] ViewInfos => new[] { new ViewInfoObject() };

		public void SaveAs(string bstrURL)
		{
			dom.Doc.Save(bstrURL);
			URI = bstrURL;
			View.UI(f => f.Text = bstrURL);
		}
	}

	public class XDocument : _XDocument
	{
		internal XDocument(string aLocation, string aURI) : base(aLocation, aURI) { }
	}

	public class Solution
	{
		public string URI { get; internal set; }
	}

	public class ViewInfoObject
	{
		public string Name => View.ViewName;
	}

	public class XMLNodes : List<Xml.IXMLDOMNode> { }

	public class XMLNodesCollection : XMLNodes { }

	public class Window
	{
		public XdWindowType WindowType => XdWindowType.xdEditor;
	}

	public class Window2 : Window
	{
		readonly View view;
		internal Window2(View aView) { view = aView; }
		public int Width { get => view.form?.Width ?? 0; set => view.UI(f => f.Width = value); }
		public int Height { get => view.form?.Height ?? 0; set => view.UI(f => f.Height = value); }
	}

	public class Windows : List<Window>
	{
		internal Windows(IEnumerable<Window> aWindows) : base(aWindows) { }
	}

	/// <summary>The form's only view. Its current node (the pick) is the document element until a field is picked.</summary>
	public class View
	{
		internal const string ViewName = "View 1";
		readonly _XDocument doc;
		volatile XmlNode pick;
		internal Form form;
		TreeView tree;
		readonly Dictionary<XmlNode, TreeNode> items = new Dictionary<XmlNode, TreeNode>();

		internal View(_XDocument aDoc)
		{
			doc = aDoc;
			pick = aDoc.dom.Doc.DocumentElement;
		}

		public string Name => ViewName;
		public Window Window => doc.window;

		public void SwitchView(string bstrName) { }

		/// <summary>The node (or the pick) and its ancestor elements up to the document element.</summary>
		public XMLNodesCollection GetContextNodes(object varNode, object varViewContext)
		{
			XmlNode x = Current();
			if (varNode is DOMNode node) x = node.n;
			XMLNodesCollection result = new XMLNodesCollection();
			for (; x != null && !(x is XmlDocument); x = (x as XmlAttribute)?.OwnerElement ?? x.ParentNode)
				result.Add(DOMNode.Wrap(x));
			return result;
		}

		/// <summary>Empty when the pick is a field, else the picked group.</summary>
		public XMLNodesCollection GetSelectedNodes()
		{
			XmlNode x = Current();
			XMLNodesCollection result = new XMLNodesCollection();
			if (!IsField(x)) result.Add(DOMNode.Wrap(x));
			return result;
		}

		public void SelectText(Xml.IXMLDOMNode pxmlDOMNode, object varViewContext) { Pick(pxmlDOMNode, IsField); }

		public void SelectNodes(Xml.IXMLDOMNode pxmlDOMNodeStart, object varxmlDOMNodeEnd, object varViewContext) { Pick(pxmlDOMNodeStart, Repeated); }

		// a leaf element, or an attribute that is neither a namespace declaration nor xsi:nil / xsi:type
		static bool IsField(XmlNode x) => x is XmlAttribute ? x.NamespaceURI != "http://www.w3.org/2000/xmlns/" && x.NamespaceURI != "http://www.w3.org/2001/XMLSchema-instance"
			: x is XmlElement && !x.ChildNodes.OfType<XmlElement>().Any();

		static bool Repeated(XmlNode x) => x is XmlElement && x.ParentNode.ChildNodes.OfType<XmlElement>().Count(s => s.Name == x.Name) > 1;

		XmlNode Current()
		{
			if (doc.closed) throw new InvalidOperationException("The InfoPath document " + doc.URI + " is closed.");
			return pick;
		}

		void Pick(Xml.IXMLDOMNode aNode, Func<XmlNode, bool> aCanPick)
		{
			Current();
			XmlNode x = ((DOMNode)aNode).n;
			if (!aCanPick(x)) throw new ArgumentException("Cannot select " + x.Name + " in the view.");
			pick = x;
			UI(f => { if (items.TryGetValue(x, out TreeNode t)) tree.SelectedNode = t; });
		}

		internal void Show()
		{
			tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
			tree.Nodes.Add(Item(doc.dom.Doc.DocumentElement));
			tree.ExpandAll();
			tree.SelectedNode = items[pick];
			TextBox value = new TextBox { Dock = DockStyle.Bottom, ReadOnly = true };
			tree.AfterSelect += (s, e) => { pick = (XmlNode)e.Node.Tag; value.ReadOnly = !IsField(pick); value.Text = value.ReadOnly ? "" : pick.InnerText; };
			// the picked field's value, as the user types it
			value.TextChanged += (s, e) => { if (!value.ReadOnly && pick.InnerText != value.Text) pick.InnerText = value.Text; };
			form = new Form { Text = doc.URI, Width = 320, Height = 480 };
			form.Controls.Add(tree);
			form.Controls.Add(value);
			form.FormClosed += (s, e) => XDocuments.Forget(doc);
			// out of Mono's list of open forms, which a modal dialog of the program would disable: InfoPath is a program of its own
			form.Shown += (s, e) => typeof(System.Windows.Forms.Application).GetMethod("RemoveForm", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, new object[] { form });
			form.Show();
		}

		TreeNode Item(XmlNode x)
		{
			TreeNode result = new TreeNode(x is XmlAttribute ? "@" + x.Name : x.Name) { Tag = x };
			items[x] = result;
			if (x is XmlElement)
				foreach (XmlNode c in x.Attributes.Cast<XmlNode>().Where(IsField).Concat(x.ChildNodes.OfType<XmlElement>()))
					result.Nodes.Add(Item(c));
			return result;
		}

		internal void UI(Action<Form> aChange)
		{
			Form f = form;
			if (f == null || f.IsDisposed) return;
			if (f.InvokeRequired) f.BeginInvoke(aChange, f);
			else aChange(f);
		}
	}
}
