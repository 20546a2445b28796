using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// Owner-drawn menu item. Submenu entries get a 16x16 icon square and optional shortcut text;
/// top-level entries are drawn centered on the control colour.
/// </summary>
public class IconMenuItem : MenuItem {
   /// <summary>
   /// An item with this text measures zero width in the main menu.
   /// </summary>
   public const string controlItemName = "MenuItemForFillWithControlColor";
   private Icon m_Icon;
   public IconMenuItem() : this("", null, null, Shortcut.None) {}

   /// <summary>
   /// Bounds from the last top-level drawing, -1 until then; they are used to paint the menu bar
   /// past the item.
   /// </summary>
   private int right = -1;
   private int top = -1;
   private int height = -1;
   public static bool drawMenuBar = false;
   public static bool drawn = false;
   
   public IconMenuItem(string text, Icon icon, EventHandler onClick, Shortcut shortcut) : base(text, onClick, shortcut) {
      // Without OwnerDraw, OnMeasureItem and OnDrawItem would not be called.
      base.OwnerDraw = true;
      m_Icon = icon;
   }

   public IconMenuItem(string text, Icon icon, EventHandler onClick) : this(text, icon, onClick, Shortcut.None) {}

   public string ToString(Shortcut shortcut) {
      // Shown through KeysConverter, so for example Shortcut.CtrlS gives "Ctrl+S".
      return new KeysConverter().ConvertToString((Keys) shortcut);
   }

   public Icon Icon {
      get {
         return m_Icon;
      }
      set {
         m_Icon = value;
      }
   }

   private StringFormat DefaultStringFormat() {
      StringFormat aSF = new StringFormat();
      // Show underlines the character after '&'. Measuring uses the same format, so widths match
      // what is drawn.
      aSF.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
      return aSF;
   }
   
   private int TextSize(Graphics aGraphics, string aText) {
      StringFormat aSF = DefaultStringFormat();
      // The layout width of 10000 is large enough that menu text does not wrap.
      int result = (int) aGraphics.MeasureString(aText, SystemInformation.MenuFont, 10000, aSF).Width;
      aSF.Dispose(); aSF = null;
      return result;
   }

   private static int MenuItemHeight(Font aFont) {
      // At least 24 pixels. A font taller than 16 gets 8 pixels of padding, so 18 gives 26.
      return (aFont.Height > 16) ? aFont.Height + 8 : 24;
   }
   
   protected override void OnMeasureItem(MeasureItemEventArgs e) {
      base.OnMeasureItem(e);
      e.ItemHeight = MenuItemHeight(SystemInformation.MenuFont);
      if (Parent.Equals(GetMainMenu())) {
         bool isItemForFill = this.Text.Equals(controlItemName);
         e.ItemWidth = (isItemForFill) ? 0 : (TextSize(e.Graphics, this.Text));
      }
      else {
         // Text plus an icon square as wide as the item height plus a 2-pixel gap. For example,
         // height 24 and text 60 give 86. A shortcut adds its own text and half the height.
         e.ItemWidth = TextSize(e.Graphics, this.Text) + e.ItemHeight + 2;
         if (this.ShowShortcut && (this.Shortcut != Shortcut.None)) e.ItemWidth += TextSize(e.Graphics, this.ToString(this.Shortcut)) + e.ItemHeight / 2;
      }
   }

   protected override void OnDrawItem(DrawItemEventArgs e) {
      Brush aB;
      bool needDisposeBrush = false;
      Rectangle aR = e.Bounds;
      if (Parent.Equals(GetMainMenu())) {
         DrawAsTopLevel(e);
      }
      else {
         if ((e.State & DrawItemState.Selected) != 0) {
            aB = new LinearGradientBrush(aR, SystemColors.Highlight, SystemColors.Control, LinearGradientMode.Horizontal);
            needDisposeBrush = true;
         }
         else aB = SystemBrushes.Menu;
         e.Graphics.FillRectangle(aB, aR);
         // Only the gradient brush is created here; SystemBrushes.Menu is shared and must not be
         // disposed.
         if (needDisposeBrush) aB.Dispose();
         aB = null;
   
         // Centers a 16-pixel row vertically: a height of 24 gives an offset of 4.
         int unitHeight = (e.Bounds.Height - 16) / 2;
         Color aColor = ((e.State & DrawItemState.Selected) != 0) ? e.ForeColor : SystemColors.MenuText;
         aB = new SolidBrush(aColor);
         StringFormat aSF = DefaultStringFormat();
         e.Graphics.DrawString(this.Text, SystemInformation.MenuFont, aB, e.Bounds.Left+e.Bounds.Height+2, 
            e.Bounds.Top+unitHeight, aSF);
         if (this.ShowShortcut && (this.Shortcut != Shortcut.None)) {
            string aShortcut = this.ToString(this.Shortcut);
            int itemHeight = e.Bounds.Height;
            e.Graphics.DrawString(aShortcut, SystemInformation.MenuFont, aB, 
               e.Bounds.Right - this.TextSize(e.Graphics, aShortcut) - itemHeight,
               e.Bounds.Top+unitHeight);
   
         }
         aB.Dispose(); aB = null;
         aSF.Dispose(); aSF = null;
         
         Rectangle aIconRect = e.Bounds;
         aIconRect.X += unitHeight;
         aIconRect.Y += unitHeight;
         aIconRect.Width = aIconRect.Height = 16;
         if (m_Icon != null) e.Graphics.DrawIcon(m_Icon, aIconRect);
      }
   }
   
   private void DrawMenuBarWithControlColor(DrawItemEventArgs e) {
      TelleRia.PelnoFenUtils.Trace(1, "DrawMenuBarWithControlColor Text = " + Text);
      Version aVersion = System.Environment.OSVersion.Version;
      // This runs only when drawMenuBar is set and the OS version is 5.0. It fills the bar from
      // the recorded right edge.
      if (drawMenuBar && aVersion.Major == 5 && aVersion.Minor == 0) {
         // The width of 20000 reaches past the end of any menu bar.
         Rectangle aR = new Rectangle(right, top, 20000, height);
         e.Graphics.FillRectangle(SystemBrushes.Control, aR);
      }
   }

   private void DrawAsTopLevel(DrawItemEventArgs e) {
      right = e.Bounds.Right;
      top = e.Bounds.Top;
      height = e.Bounds.Height;
      // drawn marks that the last top-level item has been painted.
      if (Index == Parent.MenuItems.Count - 1) drawn = true;
      if (Index == Parent.MenuItems.Count - 1) DrawMenuBarWithControlColor(e);
      if (Index > 0) {
         // This assumes every top-level sibling is an IconMenuItem; any other type makes the cast
         // throw.
         IconMenuItem anBeforeMenuItem = (IconMenuItem) Parent.MenuItems[Index-1];
         if (anBeforeMenuItem.right > e.Bounds.Left) anBeforeMenuItem.DrawMenuBarWithControlColor(e);
      }

      // Selected or hot-lit items get the gradient, and only then is the brush owned and disposed
      // here.
      bool needDisposeBrush = ((e.State & DrawItemState.Selected) != 0) || ((e.State & DrawItemState.HotLight) != 0);
      Brush aB = needDisposeBrush
	      ? new LinearGradientBrush(e.Bounds, SystemColors.Highlight, SystemColors.Control, LinearGradientMode.Horizontal)
	      : SystemBrushes.Control;
      e.Graphics.FillRectangle(aB, e.Bounds);
      if (needDisposeBrush) aB.Dispose();
      aB = null;

      // Centers the text horizontally. For example, width 60 and text 40 give an offset of 10.
      int unitWidth = (e.Bounds.Width - TextSize(e.Graphics, Text)) / 2;
      int unitHeight = (e.Bounds.Height - 16) / 2;
      Color aColor = needDisposeBrush ? SystemColors.HighlightText : SystemColors.MenuText;
      aB = new SolidBrush(aColor);
      StringFormat aSF = DefaultStringFormat();
      e.Graphics.DrawString(Text, SystemInformation.MenuFont, aB, 
         e.Bounds.Left + unitWidth,
         e.Bounds.Top + unitHeight, aSF);
      aB.Dispose(); aB = null;
      aSF.Dispose(); aSF = null;
   }
}

/// <summary>
/// Makes the protected measure and draw methods of a plain MenuItem callable from outside.
/// </summary>
public class HelperMainMenuItem : MenuItem {
    public HelperMainMenuItem(string aText) : base(aText) {}
    public void Measure(MeasureItemEventArgs e) {
        OnMeasureItem(e);
	}
    public void Draw(DrawItemEventArgs e) {
        OnDrawItem(e);
	}
}

public class PelnoFenMainMenuItem : MenuItem
{
	private HelperMainMenuItem origItem = null;

	public PelnoFenMainMenuItem(string aText) :base(aText)
	{
		this.OwnerDraw=true;
		origItem = new HelperMainMenuItem(aText);
	}
	protected override void OnMeasureItem(MeasureItemEventArgs e)
	{
		base.OnMeasureItem(e);
        origItem.Measure(e);
	}
	protected override void OnDrawItem(DrawItemEventArgs e)
	{
        // A copy of the arguments with SystemColors.Control as background; everything else is
        // passed unchanged.
        DrawItemEventArgs anEventArgs
           = new DrawItemEventArgs(e.Graphics, e.Font, e.Bounds, e.Index, e.State, e.ForeColor, SystemColors.Control);
		base.OnDrawItem(anEventArgs);
        origItem.Draw(anEventArgs);
	}
}
