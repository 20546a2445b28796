using System;
using System.IO;
using System.Windows.Forms;

namespace ContentViewer
{
	/// <summary>
	/// Choice of the sheet of an Excel workbook used as mapping source.
	/// </summary>
	public class frmTakeExcelSheet : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblSheets;
		private System.Windows.Forms.ListBox lstSheets;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		public string sheet = null;

		public frmTakeExcelSheet(string aWorkbook, string[] aSheets)
		{
			InitializeComponent();
			lblSheets.Text = "&Sheets of " + Path.GetFileName(aWorkbook) + ":";
			lstSheets.Items.AddRange(aSheets);
			// The first sheet is preselected. With no sheets nothing is selected, and OK then does
			// nothing.
			if (aSheets.Length > 0)
				lstSheets.SelectedIndex = 0;
		}

		#region Windows designer code
		private void InitializeComponent()
		{
			this.lblSheets = new System.Windows.Forms.Label();
			this.lstSheets = new System.Windows.Forms.ListBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblSheets.Location = new System.Drawing.Point(8, 8);
			this.lblSheets.Size = new System.Drawing.Size(296, 19);
			this.lstSheets.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lstSheets.Location = new System.Drawing.Point(8, 32);
			this.lstSheets.Size = new System.Drawing.Size(296, 148);
			this.lstSheets.TabIndex = 10;
			this.lstSheets.DoubleClick += new System.EventHandler(this.btnOK_Click);
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.Location = new System.Drawing.Point(112, 192);
			this.btnOK.Size = new System.Drawing.Size(90, 27);
			this.btnOK.TabIndex = 20;
			this.btnOK.Text = "Ok";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(214, 192);
			this.btnCancel.Size = new System.Drawing.Size(90, 27);
			this.btnCancel.TabIndex = 30;
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(312, 228);
			this.Controls.AddRange(new Control[] {this.lblSheets, this.lstSheets, this.btnOK, this.btnCancel});
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Choose Excel sheet";
			this.ResumeLayout(false);
		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// With nothing selected the dialog stays open and sheet stays null.
			if (lstSheets.SelectedItem == null)
				return;
			sheet = (string)lstSheets.SelectedItem;
			DialogResult = DialogResult.OK;
		}
	}
}
