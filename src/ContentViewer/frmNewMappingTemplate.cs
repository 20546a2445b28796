/*
 * Asks for a mapping source file and a mapping destination that is an InfoPath form or template,
 * both prefilled from Settings on load. The browse buttons open file pickers, or a chooser among
 * open InfoPath documents. OK checks that both exist. For CSV, XLS or Excel-sheet sources it then
 * collects a sheet name and import options through further dialogs. The caller reads the two text
 * boxes and the public option fields after the dialog returns OK.
 */
using System;
using System.IO;
using System.Resources;
using System.Windows.Forms;

using TelleRia;
using InfoPath = Microsoft.Office.Interop.InfoPath;

namespace ContentViewer
{
	/// <summary>
	/// Summary description for frmNewMappingTemplate.
	/// </summary>
	public class frmNewMappingTemplate : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblFieldsTemplate;
		private System.Windows.Forms.Label lblInfoPathTemplate;
		public System.Windows.Forms.TextBox txtFieldsTemplate;
		public System.Windows.Forms.TextBox txtInfoPathTemplate;
		
		private System.Windows.Forms.Button btnOpenFieldsTemplate;
		private System.Windows.Forms.Button btnOpenInfoPathTemplate;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Output fields filled by btnOK_Click from frmCSVOptions; they change only when the source
		/// is CSV or Excel.
		/// </summary>
		public bool tableCSV = false;
		public bool headings = false;
		public int encoding= 0;
		public int from = 0;
		public int to = 0;
		public int nrCols = 0;
		public frmNewMappingTemplate()
		{
			InitializeComponent();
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

		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmNewMappingTemplate));
            this.lblFieldsTemplate = new System.Windows.Forms.Label();
            this.lblInfoPathTemplate = new System.Windows.Forms.Label();
            this.txtFieldsTemplate = new System.Windows.Forms.TextBox();
            this.txtInfoPathTemplate = new System.Windows.Forms.TextBox();
            this.btnOpenFieldsTemplate = new System.Windows.Forms.Button();
            this.btnOpenInfoPathTemplate = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblFieldsTemplate
            // 
            this.lblFieldsTemplate.Location = new System.Drawing.Point(16, 24);
            this.lblFieldsTemplate.Name = "lblFieldsTemplate";
            this.lblFieldsTemplate.Size = new System.Drawing.Size(128, 27);
            this.lblFieldsTemplate.TabIndex = 5;
            this.lblFieldsTemplate.Text = "Mapping &source file:";
            this.lblFieldsTemplate.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // lblInfoPathTemplate
            // 
            this.lblInfoPathTemplate.Location = new System.Drawing.Point(16, 96);
            this.lblInfoPathTemplate.Name = "lblInfoPathTemplate";
            this.lblInfoPathTemplate.Size = new System.Drawing.Size(152, 26);
            this.lblInfoPathTemplate.TabIndex = 15;
            this.lblInfoPathTemplate.Text = "Mapping &destination file:";
            this.lblInfoPathTemplate.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtFieldsTemplate
            // 
            this.txtFieldsTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFieldsTemplate.Location = new System.Drawing.Point(16, 56);
            this.txtFieldsTemplate.Name = "txtFieldsTemplate";
            this.txtFieldsTemplate.Size = new System.Drawing.Size(480, 22);
            this.txtFieldsTemplate.TabIndex = 10;
            this.txtFieldsTemplate.Text = "";
            // 
            // txtInfoPathTemplate
            // 
            this.txtInfoPathTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtInfoPathTemplate.Location = new System.Drawing.Point(16, 128);
            this.txtInfoPathTemplate.Name = "txtInfoPathTemplate";
            this.txtInfoPathTemplate.Size = new System.Drawing.Size(480, 22);
            this.txtInfoPathTemplate.TabIndex = 20;
            this.txtInfoPathTemplate.Text = "";
            // 
            // btnOpenFieldsTemplate
            // 
            this.btnOpenFieldsTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpenFieldsTemplate.Location = new System.Drawing.Point(518, 56);
            this.btnOpenFieldsTemplate.Name = "btnOpenFieldsTemplate";
            this.btnOpenFieldsTemplate.Size = new System.Drawing.Size(29, 26);
            this.btnOpenFieldsTemplate.TabIndex = 11;
            this.btnOpenFieldsTemplate.Text = "...";
            this.btnOpenFieldsTemplate.Click += new System.EventHandler(this.btnOpenFieldsTemplate_Click);
            // 
            // btnOpenInfoPathTemplate
            // 
            this.btnOpenInfoPathTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpenInfoPathTemplate.Location = new System.Drawing.Point(518, 128);
            this.btnOpenInfoPathTemplate.Name = "btnOpenInfoPathTemplate";
            this.btnOpenInfoPathTemplate.Size = new System.Drawing.Size(29, 26);
            this.btnOpenInfoPathTemplate.TabIndex = 30;
            this.btnOpenInfoPathTemplate.Text = "...";
            this.btnOpenInfoPathTemplate.Click += new System.EventHandler(this.btnOpenInfoPathTemplate_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(272, 184);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 27);
            this.btnOK.TabIndex = 40;
            this.btnOK.Text = "Ok";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(376, 184);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 27);
            this.btnCancel.TabIndex = 50;
            this.btnCancel.Text = "Cancel";
            // 
            // frmNewMappingTemplate
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(562, 234);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnOpenInfoPathTemplate);
            this.Controls.Add(this.btnOpenFieldsTemplate);
            this.Controls.Add(this.txtInfoPathTemplate);
            this.Controls.Add(this.txtFieldsTemplate);
            this.Controls.Add(this.lblInfoPathTemplate);
            this.Controls.Add(this.lblFieldsTemplate);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(5000, 262);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(570, 262);
            this.Name = "frmNewMappingTemplate";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New migration template";
            this.Load += new System.EventHandler(this.frmNewMappingTemplate_Load);
            this.ResumeLayout(false);

		}

		private void btnOpenFieldsTemplate_Click(object sender, System.EventArgs e)
		{
			try
			{
                IDocument doc = DocumentFactory.GetDocument(ApplicationSettings.getDocumentType());
				OpenFileDialog dlg = new OpenFileDialog();
				PelnoFenUtils.InitDialog(dlg, txtFieldsTemplate.Text, "Select mapping source file");
                // The file filter is built from the extension of whatever path is currently typed
                // in.
                dlg.Filter = HtmlDocument.FieldTemplateFilterPttrn(PelnoFenCode.GetExtension(txtFieldsTemplate.Text));
				dlg.RestoreDirectory = true ;
				if (dlg.ShowDialog(this) == DialogResult.OK)
					txtFieldsTemplate.Text = dlg.FileName;
                doc = null;
			}
			catch (Exception ex)
			{
				TelleRia.PelnoFenUtils.TreatException(ex);
			}
		}

		private void btnOpenInfoPathTemplate_Click(object sender, System.EventArgs e)
		{
			try
			{
                InfoPath.Application ip = frmMain.GetInfoPathApplicationOrThrow();

                // With no InfoPath documents open there is nothing to pick from, so a plain file
                // dialog is used. Activate then brings this form back to the front.
                if (ip.XDocuments.Count == 0)
                {
                    string path = null;
                    DialogResult res = frmChooseInfoPathTemplate.OpenInfoPathFileDialog(this, txtInfoPathTemplate.Text, out path);
                    if (res == DialogResult.OK)
                        txtInfoPathTemplate.Text = path;
                    Activate();
                    return;
                }
				// Otherwise the user picks among open documents, and the chosen URI replaces the
				// text.
				using (frmChooseInfoPathTemplate dlgIP = new frmChooseInfoPathTemplate(txtInfoPathTemplate.Text))
					if (dlgIP.ShowDialog(this) == DialogResult.OK)
						txtInfoPathTemplate.Text = dlgIP.mInfoPathTemplateURI;
			}
			catch (Exception ex)
			{
				TelleRia.PelnoFenUtils.TreatException(ex);
			}
		}
        /// <summary>
        /// Accepts a URI that exactly matches (case-sensitive) an open InfoPath document's URI, or
        /// else a path to an existing file.
        /// </summary>
        private bool ValidIPathURI(string aURI)
        {
            InfoPath.Application ip = frmMain.GetInfoPathApplicationOrThrow();
            foreach (InfoPath.XDocument xd in ip.XDocuments)
            {
                if (aURI.Equals(xd.URI.ToString()))
                    return true;
            }

            return File.Exists(aURI);
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Shared Excel and CSV state is reset on every OK attempt before any new workbook
                // is opened.
                PelnoFenCode.ClearExcelCSV();
                PelnoFenCode.SetWbkToBeClosed(null);
                string path = txtFieldsTemplate.Text;
                // A source passes if it is an ordinary file or a reference that ExcelSheetExists
                // accepts.
                if (System.IO.File.Exists(path) != true && !PelnoFenCode.ExcelSheetExists(path, true))
                {
                    MessageBox.Show("Mapping source file does not exist.", ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    txtFieldsTemplate.Focus();
                    return;
                }

                if (ValidIPathURI(txtInfoPathTemplate.Text) != true)
                {
                    MessageBox.Show("Mapping destination file does not exist.", ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    txtInfoPathTemplate.Focus();
                    return;
                }

                // Upper-casing makes the extension test case-insensitive: "data.csv" becomes
                // "DATA.CSV" and matches.
                string upperCasePath = path.ToUpper();
                if (upperCasePath.EndsWith(".CSV") || upperCasePath.EndsWith(".XLS") || PelnoFenCode.IsExcelSheetPath(path))
                {
                    PelnoFenCode.SheetInfo si = null;
                    if (upperCasePath.EndsWith(".XLS"))
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        si = PelnoFenCode.GetSheetInfo(path, true);
                        // When GetSheetInfo reports status 0, the workbook path is registered with
                        // SetWbkToBeClosed.
                        if (si.wbStatus == 0)
                            PelnoFenCode.SetWbkToBeClosed(path);

                        string sheet = null;
                        // A workbook with one sheet is taken directly; with more, the user picks
                        // one.
                        if (si.sheets.Length == 1)
                            sheet = si.sheets[0];
                        else
                        {
                            using (frmTakeExcelSheet dlg2 = new frmTakeExcelSheet(path, si.sheets))
                            {
                                // Cancelling returns without setting DialogResult, so this form
                                // stays open.
                                if (dlg2.ShowDialog(this) != DialogResult.OK)
                                    return;
                                sheet = dlg2.sheet;
                            }
                        }
                        // For example, "C:\a.xls" with sheet "S2" becomes "C:\a.xls::S2".
                        path = path + "::" + sheet;
                    }
                    Cursor.Current = Cursors.WaitCursor;
                    using (frmCSVOptions dlg = new frmCSVOptions(path))
                    {
                        if (dlg.ShowDialog(this) != DialogResult.OK)
                            return;

                        encoding = dlg.GetEncodingNumber();
                        tableCSV = dlg.rdTable.Checked;
                        headings = dlg.chkHeadings.Checked;
                        nrCols = dlg.nrCols;
                        // from and to are copied only for a row range; otherwise they keep their
                        // earlier values, 0 on a fresh form.
                        if (dlg.rdRows.Checked)
                        {
                            from = dlg.from;
                            to = dlg.to;
                        }
                    }
                    // The text box receives the sheet-qualified path so the caller sees the exact
                    // source that was configured.
                    txtFieldsTemplate.Text = path;
                }
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                TelleRia.PelnoFenUtils.TreatException(ex);
            }
        }

		private void frmNewMappingTemplate_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Prefills both paths from the last saved choices.
				txtFieldsTemplate.Text = Settings.NewMappingFieldsTemplate;
				txtInfoPathTemplate.Text = Settings.NewMappingInfoPathTemplate;
			}
			catch (Exception ex)
			{
				TelleRia.PelnoFenUtils.TreatException(ex);
			}
		}
	}
}
