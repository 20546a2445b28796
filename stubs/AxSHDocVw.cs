// Stand-in for the embedded browser AxSHDocVw.AxWebBrowser (an ActiveX host), written from the callers in src/:
// it loads the page given to Navigate into an mshtml document and draws the page's tables as rows of cells
// (nested tables flattened: their rows come as rows of their own); a right click or a double click on a cell
// raises the document's contextmenu or dblclick event. The text just before a table (a field's name) is drawn
// above it; a page without tables is drawn as its text.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using HtmlAgilityPack;
using mshtml;

namespace AxSHDocVw
{
	public class DWebBrowserEvents2_BeforeNavigate2Event
	{
		public object pDisp;
		public object uRL;
		public bool cancel;
		public DWebBrowserEvents2_BeforeNavigate2Event(object pDisp, object uRL) { this.pDisp = pDisp; this.uRL = uRL; }
	}

	public class DWebBrowserEvents2_DocumentCompleteEvent
	{
		public object pDisp;
		public object uRL;
		public DWebBrowserEvents2_DocumentCompleteEvent(object pDisp, object uRL) { this.pDisp = pDisp; this.uRL = uRL; }
	}

	public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object sender, DWebBrowserEvents2_BeforeNavigate2Event e);
	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);

	public class AxWebBrowser : ScrollableControl, ISupportInitialize
	{
		private const int Pad = 4, MinWidth = 24, MaxWidth = 320;
		private HTMLDocumentClass _doc;
		private string _text;
		// The cells of the last layout with their rectangles (in page coordinates), for drawing and hitting.
		private readonly List<KeyValuePair<Rectangle, IHTMLElement>> _cells = new List<KeyValuePair<Rectangle, IHTMLElement>>();
		private readonly List<KeyValuePair<Point, string>> _labels = new List<KeyValuePair<Point, string>>();

		public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		public AxWebBrowser()
		{
			AutoScroll = true;
			DoubleBuffered = true;
			ResizeRedraw = true;
			BackColor = Color.White;
		}

		public AxHost.State OcxState { get; set; }
		public object Document { get { return _doc; } }
		public void BeginInit() {}
		public void EndInit() {}

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			DWebBrowserEvents2_BeforeNavigate2Event before = new DWebBrowserEvents2_BeforeNavigate2Event(this, URL);
			if (BeforeNavigate2 != null) BeforeNavigate2(this, before);
			if (before.cancel) return;
			HTMLDocumentClass doc = new HTMLDocumentClass();
			doc.open(URL);
			if (_doc != null) _doc.Changed -= DocChanged;
			_doc = doc;
			_doc.Changed += DocChanged;
			LayoutCells();
			AutoScrollPosition = Point.Empty;
			Invalidate();
			if (DocumentComplete != null) DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent(this, URL));
		}

		private void DocChanged(object sender, EventArgs e) { Invalidate(); }

		// Each row holds the cells of a tr that contain no table; columns line up within a table.
		private void LayoutCells()
		{
			_cells.Clear();
			_labels.Clear();
			_text = null;
			Dictionary<HtmlNode, List<int>> widths = new Dictionary<HtmlNode, List<int>>();
			List<KeyValuePair<HtmlNode, List<HtmlNode>>> rows = new List<KeyValuePair<HtmlNode, List<HtmlNode>>>();
			foreach (HtmlNode tr in _doc.Html.DocumentNode.Descendants("tr"))
			{
				List<HtmlNode> cells = tr.ChildNodes.Where(c => (c.Name == "td" || c.Name == "th") && !c.Descendants("table").Any()).ToList();
				if (cells.Count == 0) continue;
				HtmlNode table = tr.Ancestors("table").FirstOrDefault() ?? _doc.Html.DocumentNode;
				List<int> w;
				if (!widths.TryGetValue(table, out w)) widths[table] = w = new List<int>();
				for (int i = 0; i < cells.Count; i++)
				{
					int cw = Math.Min(MaxWidth, Math.Max(MinWidth, TextRenderer.MeasureText(CellText(_doc.Wrap(cells[i])), Font).Width + 2 * Pad));
					if (i < w.Count) w[i] = Math.Max(w[i], cw); else w.Add(cw);
				}
				rows.Add(new KeyValuePair<HtmlNode, List<HtmlNode>>(table, cells));
			}
			int rowHeight = Font.Height + 6, y = Pad, right = 0;
			HtmlNode lastTable = null;
			foreach (KeyValuePair<HtmlNode, List<HtmlNode>> row in rows)
			{
				if (lastTable != null && row.Key != lastTable) y += rowHeight / 2;
				HtmlNode before = (row.Key == lastTable) ? null : row.Key.PreviousSibling;
				while (before != null && before.NodeType != HtmlNodeType.Element) before = before.PreviousSibling;
				string label = (before == null || before.Name == "table") ? "" : CellText(_doc.Wrap(before));
				if (label != "")
				{
					_labels.Add(new KeyValuePair<Point, string>(new Point(Pad, y), label));
					y += rowHeight;
				}
				lastTable = row.Key;
				int x = Pad;
				for (int i = 0; i < row.Value.Count; i++)
				{
					int w = widths[row.Key][i];
					_cells.Add(new KeyValuePair<Rectangle, IHTMLElement>(new Rectangle(x, y, w, rowHeight), _doc.Wrap(row.Value[i])));
					x += w;
				}
				right = Math.Max(right, x);
				y += rowHeight;
			}
			if (_cells.Count == 0)
			{
				_text = _doc.body.innerText;
				Size s = TextRenderer.MeasureText(_text, Font, new Size(Math.Max(1, ClientSize.Width - 2 * Pad), 0), TextFormatFlags.WordBreak);
				right = s.Width;
				y = s.Height + Pad;
			}
			AutoScrollMinSize = new Size(right + Pad, y + Pad);
		}

		private static string CellText(IHTMLElement aCell) { return aCell.innerText.Replace("\r\n", " "); }

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_doc == null) return;
			Graphics g = e.Graphics;
			g.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
			if (_text != null)
			{
				g.DrawString(_text, Font, Brushes.Black, new RectangleF(Pad, Pad, ClientSize.Width - 2 * Pad, AutoScrollMinSize.Height));
				return;
			}
			Rectangle clip = e.ClipRectangle;
			clip.Offset(-AutoScrollPosition.X, -AutoScrollPosition.Y);
			using (StringFormat f = new StringFormat(StringFormatFlags.NoWrap))
			{
				f.Trimming = StringTrimming.EllipsisCharacter;
				f.LineAlignment = StringAlignment.Center;
				foreach (KeyValuePair<Point, string> l in _labels)
					g.DrawString(l.Value, Font, Brushes.DimGray, new RectangleF(l.Key.X, l.Key.Y, ClientSize.Width, Font.Height + 6), f);
				foreach (KeyValuePair<Rectangle, IHTMLElement> c in _cells)
				{
					if (!c.Key.IntersectsWith(clip)) continue;
					if (c.Value.style.backgroundImage != "") g.FillRectangle(Brushes.LightSteelBlue, c.Key);
					g.DrawRectangle(Pens.Silver, c.Key);
					g.DrawString(CellText(c.Value), Font, Brushes.Black,
						new RectangleF(c.Key.X + Pad, c.Key.Y, c.Key.Width - 2 * Pad, c.Key.Height), f);
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Right) Fire("oncontextmenu", e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (e.Button == MouseButtons.Left) Fire("ondblclick", e);
		}

		// The cell under the mouse is the event's srcElement (the body when no cell is hit).
		private void Fire(string aEvent, MouseEventArgs e)
		{
			if (_doc == null) return;
			Point p = new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);
			IHTMLElement src = _cells.Where(c => c.Key.Contains(p)).Select(c => c.Value).FirstOrDefault() ?? _doc.body;
			_doc.FireEvent(aEvent, src, e.X, e.Y);
		}
	}
}
