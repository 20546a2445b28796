using System.Windows.Forms;

namespace ContentViewer
{
	/// <summary>
	/// Warns that the mapping destination is an InfoPath template or a new form.
	/// OK: save it as .xml file first; Ignore: go on with it as it is; Cancel: stop.
	/// </summary>
	public class frmWarnSaveIPathTemplateToXML : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblWarning;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnContinue;
		private System.Windows.Forms.Button btnCancel;

		public frmWarnSaveIPathTemplateToXML()
		{
			InitializeComponent();
		}

		#region Windows designer code
		/// <summary>
		/// Each button carries its DialogResult, so a click closes the dialog with OK, Ignore or
		/// Cancel without a handler.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblWarning = new System.Windows.Forms.Label();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnContinue = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblWarning.Location = new System.Drawing.Point(16, 16);
			this.lblWarning.Size = new System.Drawing.Size(424, 64);
			this.lblWarning.Text = "The mapping destination is an InfoPath template or a new form, not a form file.\n"
				+ "It is recommended to save it as an .xml file first and to map onto that file.";
			this.btnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnSave.Location = new System.Drawing.Point(16, 88);
			this.btnSave.Size = new System.Drawing.Size(136, 27);
			this.btnSave.TabIndex = 10;
			this.btnSave.Text = "&Save as .xml file ...";
			this.btnContinue.DialogResult = System.Windows.Forms.DialogResult.Ignore;
			this.btnContinue.Location = new System.Drawing.Point(168, 88);
			this.btnContinue.Size = new System.Drawing.Size(136, 27);
			this.btnContinue.TabIndex = 20;
			this.btnContinue.Text = "C&ontinue as it is";
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(320, 88);
			this.btnCancel.Size = new System.Drawing.Size(120, 27);
			this.btnCancel.TabIndex = 30;
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnSave;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(456, 128);
			this.Controls.AddRange(new Control[] {this.lblWarning, this.btnSave, this.btnContinue, this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = ApplicationSettings.getMessageBoxTitle();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
