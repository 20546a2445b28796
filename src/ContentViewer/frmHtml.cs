/*
 * Form that shows a local HTML file in a hosted WebBrowser ActiveX control, with a caller-given
 * caption. The constructor rejects a missing file before setting the title or navigating.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AxSHDocVw;

namespace ContentViewer
{
	/// <summary>
	/// Shows an HTML file in an embedded browser.
	/// </summary>
	public class frmHtml : System.Windows.Forms.Form
	{
		public AxWebBrowser axHtml;
		private System.ComponentModel.Container components = null;

		public frmHtml(string strHtmlFile, string strTitle)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The form throws HtmlFormException instead of opening on a file that does not exist.
			if(!System.IO.File.Exists(strHtmlFile)) throw new HtmlFormException("Html file does not exist.");
			
			this.Text = strTitle;

			// Navigate takes its optional arguments as by-ref objects, so locals are needed; e
			// fills all three remaining slots.
			object o = 0;
			object e = "";

			axHtml.Navigate(strHtmlFile, ref o, ref e, ref e, ref e);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if(components != null)
					components.Dispose();

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmHtml));
			this.axHtml = new AxSHDocVw.AxWebBrowser();
			((System.ComponentModel.ISupportInitialize)(this.axHtml)).BeginInit();
			this.SuspendLayout();
			// 
			// axHtml
			// 
			this.axHtml.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.axHtml.Enabled = true;
			this.axHtml.Location = new System.Drawing.Point(10, 9);
			this.axHtml.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axHtml.OcxState")));
			this.axHtml.Size = new System.Drawing.Size(499, 314);
			this.axHtml.TabIndex = 0;
			// 
			// frmHtml
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(518, 328);
			this.Controls.Add(this.axHtml);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmHtml";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Help";
			((System.ComponentModel.ISupportInitialize)(this.axHtml)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
