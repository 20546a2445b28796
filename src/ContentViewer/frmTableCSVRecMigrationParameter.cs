using System;
using System.IO;
using System.Windows.Forms;
using TelleRia;

namespace ContentViewer
{
	/// <summary>
	/// Destination form file for the migration of one record of a table CSV file.
	/// </summary>
	public class frmTableCSVRecMigrationParameter : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblFormPath;
		public System.Windows.Forms.TextBox txtFormPath;
		private System.Windows.Forms.Button btnGetFormPath;
		public System.Windows.Forms.CheckBox chkOpen;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public frmTableCSVRecMigrationParameter()
		{
			InitializeComponent();
			// The fields start from the last saved choices.
			txtFormPath.Text = Settings.FileMigrationDestinationFile;
			chkOpen.Checked = Settings.OpenDestinationFile;
		}

		#region Windows designer code
		private void InitializeComponent()
		{
			this.lblFormPath = new System.Windows.Forms.Label();
			this.txtFormPath = new System.Windows.Forms.TextBox();
			this.btnGetFormPath = new System.Windows.Forms.Button();
			this.chkOpen = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblFormPath.Location = new System.Drawing.Point(8, 24);
			this.lblFormPath.Size = new System.Drawing.Size(152, 19);
			this.lblFormPath.Text = "&Destination file path:";
			this.lblFormPath.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.txtFormPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.txtFormPath.Location = new System.Drawing.Point(168, 21);
			this.txtFormPath.Size = new System.Drawing.Size(384, 22);
			this.txtFormPath.TabIndex = 10;
			this.btnGetFormPath.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnGetFormPath.Location = new System.Drawing.Point(568, 16);
			this.btnGetFormPath.Size = new System.Drawing.Size(48, 27);
			this.btnGetFormPath.TabIndex = 20;
			this.btnGetFormPath.Text = "...";
			this.btnGetFormPath.Click += new System.EventHandler(this.btnGetFormPath_Click);
			this.chkOpen.Location = new System.Drawing.Point(168, 56);
			this.chkOpen.Size = new System.Drawing.Size(384, 24);
			this.chkOpen.TabIndex = 30;
			this.chkOpen.Text = "&Open destination file after migration";
			this.btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnOK.Location = new System.Drawing.Point(424, 96);
			this.btnOK.Size = new System.Drawing.Size(90, 27);
			this.btnOK.TabIndex = 40;
			this.btnOK.Text = "Ok";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(526, 96);
			this.btnCancel.Size = new System.Drawing.Size(90, 27);
			this.btnCancel.TabIndex = 50;
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(628, 136);
			this.Controls.AddRange(new Control[] {this.lblFormPath, this.txtFormPath, this.btnGetFormPath, this.chkOpen, this.btnOK, this.btnCancel});
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Record migration";
			this.ResumeLayout(false);
		}
		#endregion

		private void btnGetFormPath_Click(object sender, System.EventArgs e)
		{
			try
			{
				OpenFileDialog tOpenFileDlg = new OpenFileDialog();
				PelnoFenUtils.InitDialog(tOpenFileDlg, txtFormPath.Text, "Select destination file");
				tOpenFileDlg.Filter = DocumentFactory.GetDocument(ApplicationSettings.getDocumentType()).InfoPathFormFilterPattern;
				tOpenFileDlg.RestoreDirectory = true;
				// The destination may be a new file, so the file does not have to exist yet.
				tOpenFileDlg.CheckFileExists = false;
				if (tOpenFileDlg.ShowDialog(this) == DialogResult.OK)
					txtFormPath.Text = tOpenFileDlg.FileName;
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException(exc, this);
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// A blank path gives "no path". Otherwise FileCannotBeCreated returns a reason, or
				// null when the path can be used.
				string error = txtFormPath.Text.Trim().Equals("") ? "no path" : PelnoFenUtils.FileCannotBeCreated(txtFormPath.Text);
				if (error != null)
				{
					MessageBox.Show("Invalid destination file path: " + error, ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					txtFormPath.Focus();
					return;
				}
				// An existing file needs confirmation, and Cancel keeps the dialog open for
				// another path.
				if (File.Exists(txtFormPath.Text) && MessageBox.Show("Destination file already exists, replace ?",
						ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
				{
					txtFormPath.Focus();
					return;
				}
				// The settings are saved only after every check passed, so a cancelled dialog
				// leaves them unchanged.
				Settings.FileMigrationDestinationFile = txtFormPath.Text;
				Settings.OpenDestinationFile = chkOpen.Checked;
				DialogResult = DialogResult.OK;
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException(exc, this);
			}
		}
	}
}
