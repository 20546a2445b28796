using System.Reflection;
using System.Windows.Forms;

namespace ContentViewer
{
	/// <summary>
	/// The program's name and version.
	/// </summary>
	public class frmAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Button btnOK;

		public frmAbout()
		{
			InitializeComponent();
			// Taken from the executing assembly, so it follows its version attribute.
			lblVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		#region Windows designer code
		/// <summary>
		/// OK is both the accept and the cancel button, so Enter and Esc both close the dialog.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
			this.lblName.Location = new System.Drawing.Point(16, 16);
			this.lblName.Size = new System.Drawing.Size(280, 32);
			this.lblName.Text = "TelleRia";
			this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblVersion.Location = new System.Drawing.Point(16, 56);
			this.lblVersion.Size = new System.Drawing.Size(280, 19);
			this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(111, 88);
			this.btnOK.Size = new System.Drawing.Size(90, 27);
			this.btnOK.TabIndex = 10;
			this.btnOK.Text = "Ok";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(312, 128);
			this.Controls.AddRange(new Control[] {this.lblName, this.lblVersion, this.btnOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About TelleRia";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
