using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TelleRia;

namespace ContentViewer
{
	/// <summary>
	/// Shows a table CSV file and lets the user choose the first and last row used for mapping.
	/// </summary>
	public class frmTableCSVMappingRange : System.Windows.Forms.Form
	{
		private AxSHDocVw.AxWebBrowser axTable;
		private System.Windows.Forms.Label lblRows;
		private System.Windows.Forms.Label lblFrom;
		public System.Windows.Forms.TextBox txtFrom;
		private System.Windows.Forms.Label lblTo;
		public System.Windows.Forms.TextBox txtTo;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private Hashtable info = null;
		private int nrRows = 0;
		private int from = 0;

		// aFrom == 0: all rows
		public frmTableCSVMappingRange(int aNrRows, int aFrom, int aTo)
		{
			InitializeComponent();
			// from must be set before SetNrRows, which resets the range to all rows only while
			// from is 0. A given range survives a later SetConvertCSVTable.
			from = aFrom;
			SetNrRows(aNrRows);
			if (aFrom > 0)
			{
				txtFrom.Text = aFrom.ToString();
				txtTo.Text = aTo.ToString();
			}
		}

		private void SetNrRows(int aNrRows)
		{
			nrRows = aNrRows;
			lblRows.Text = "Number of rows: " + nrRows;
			if (from == 0)
			{
				txtFrom.Text = "1";
				txtTo.Text = nrRows.ToString();
			}
		}

		// converts the table CSV file to the table shown, keeping its counts ("nr_rows", "nr_cols")
		public void SetConvertCSVTable(string aPath, int aEncoding, bool aHeadings)
		{
			Cursor.Current = Cursors.WaitCursor;
			Hashtable vInfo = new Hashtable();
			PelnoFenCode.WriteTempHTML(PelnoFenCode.ConvertCSVTable(aPath, vInfo, aEncoding, aHeadings), Encoding.UTF8);
			// info is replaced only after the conversion succeeded, so an exception leaves the
			// previous table info or null.
			info = vInfo;
			// "nr_rows" is expected as an int; a missing key makes the cast fail.
			SetNrRows((int)info["nr_rows"]);
		}

		// null if SetConvertCSVTable was not called
		public Hashtable InfoCSVTableConverted()
		{
			return info;
		}

		#region Windows designer code
		private void InitializeComponent()
		{
			this.axTable = new AxSHDocVw.AxWebBrowser();
			this.lblRows = new System.Windows.Forms.Label();
			this.lblFrom = new System.Windows.Forms.Label();
			this.txtFrom = new System.Windows.Forms.TextBox();
			this.lblTo = new System.Windows.Forms.Label();
			this.txtTo = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.axTable)).BeginInit();
			this.SuspendLayout();
			this.axTable.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.axTable.Location = new System.Drawing.Point(8, 8);
			this.axTable.Size = new System.Drawing.Size(576, 300);
			this.axTable.TabIndex = 0;
			this.lblRows.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.lblRows.Location = new System.Drawing.Point(8, 320);
			this.lblRows.Size = new System.Drawing.Size(200, 19);
			this.lblFrom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.lblFrom.Location = new System.Drawing.Point(8, 352);
			this.lblFrom.Size = new System.Drawing.Size(72, 19);
			this.lblFrom.Text = "&First row:";
			this.txtFrom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.txtFrom.Location = new System.Drawing.Point(80, 349);
			this.txtFrom.Size = new System.Drawing.Size(64, 22);
			this.txtFrom.TabIndex = 10;
			this.lblTo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.lblTo.Location = new System.Drawing.Point(160, 352);
			this.lblTo.Size = new System.Drawing.Size(72, 19);
			this.lblTo.Text = "&Last row:";
			this.txtTo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.txtTo.Location = new System.Drawing.Point(232, 349);
			this.txtTo.Size = new System.Drawing.Size(64, 22);
			this.txtTo.TabIndex = 20;
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.Location = new System.Drawing.Point(392, 346);
			this.btnOK.Size = new System.Drawing.Size(90, 27);
			this.btnOK.TabIndex = 30;
			this.btnOK.Text = "Ok";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(494, 346);
			this.btnCancel.Size = new System.Drawing.Size(90, 27);
			this.btnCancel.TabIndex = 40;
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(592, 384);
			this.Controls.AddRange(new Control[] {this.axTable, this.lblRows, this.lblFrom, this.txtFrom, this.lblTo, this.txtTo, this.btnOK, this.btnCancel});
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Table CSV mapping range";
			this.Load += new System.EventHandler(this.frmTableCSVMappingRange_Load);
			((System.ComponentModel.ISupportInitialize)(this.axTable)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private void frmTableCSVMappingRange_Load(object sender, System.EventArgs e)
		{
			try
			{
				// the table of the last conversion
				if (File.Exists(PelnoFenCode.TempHTMLPathForReading()))
				{
					// Navigate takes its optional arguments by reference as objects, which is why
					// these locals exist.
					object o = 0;
					object s = "";
					axTable.Navigate(PelnoFenCode.TempHTMLPathForReading(), ref o, ref s, ref s, ref s);
				}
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
				// Text that is not a number throws. TreatException reports it and the dialog stays
				// open.
				int vFrom = Convert.ToInt32(txtFrom.Text.Trim()), vTo = Convert.ToInt32(txtTo.Text.Trim());
				// For example, with 20 rows the range 1..20 is accepted, while 0..5, 5..3 and
				// 1..21 are rejected.
				if (vFrom < 1 || vTo < vFrom || vTo > nrRows)
				{
					MessageBox.Show("Rows must be in the range 1 to " + nrRows + ", the first not after the last.",
						ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					txtFrom.Focus();
					return;
				}
				DialogResult = DialogResult.OK;
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException(exc, this);
			}
		}
	}
}
