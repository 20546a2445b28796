using System;
using System.Windows.Forms;
using TelleRia;
using InfoPath = Microsoft.Office.Interop.InfoPath;

namespace ContentViewer
{
	/// <summary>
	/// Choice of the mapping destination: one of the forms open in InfoPath, or a form file.
	/// </summary>
	public class frmChooseInfoPathTemplate : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblOpenForms;
		private System.Windows.Forms.ListBox lstOpenForms;
		private System.Windows.Forms.Button btnFile;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		public string mInfoPathTemplateURI = null;

		public frmChooseInfoPathTemplate(string aURI)
		{
			InitializeComponent();
			mInfoPathTemplateURI = aURI;
			InfoPath.Application ip = frmMain.GetInfoPathApplicationOrThrow();
			foreach (InfoPath.XDocument xd in ip.XDocuments)
				lstOpenForms.Items.Add(xd.URI);
			// aURI is preselected when it is among the open forms; otherwise the first form is.
			lstOpenForms.SelectedIndex = Math.Max(lstOpenForms.Items.IndexOf(aURI), 0);
		}

		// file dialog for an InfoPath form or template; aPath: initial path, aResult: chosen path
		public static DialogResult OpenInfoPathFileDialog(IWin32Window aOwner, string aPath, out string aResult)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			PelnoFenUtils.InitDialog(dlg, aPath, "Select mapping destination file");
			dlg.Filter = DocumentFactory.GetDocument(ApplicationSettings.getDocumentType()).InfoPathTemplateFilterPattern;
			dlg.RestoreDirectory = true;
			DialogResult result = dlg.ShowDialog(aOwner);
			// On cancel aResult gets back aPath, so a caller may use it either way.
			aResult = result == DialogResult.OK ? dlg.FileName : aPath;
			return result;
		}

		#region Windows designer code
		/// <summary>
		/// A double click in the list acts as OK.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblOpenForms = new System.Windows.Forms.Label();
			this.lstOpenForms = new System.Windows.Forms.ListBox();
			this.btnFile = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblOpenForms.Location = new System.Drawing.Point(8, 8);
			this.lblOpenForms.Size = new System.Drawing.Size(400, 19);
			this.lblOpenForms.Text = "&Forms open in InfoPath:";
			this.lstOpenForms.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lstOpenForms.HorizontalScrollbar = true;
			this.lstOpenForms.Location = new System.Drawing.Point(8, 32);
			this.lstOpenForms.Size = new System.Drawing.Size(504, 148);
			this.lstOpenForms.TabIndex = 10;
			this.lstOpenForms.DoubleClick += new System.EventHandler(this.btnOK_Click);
			this.btnFile.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnFile.Location = new System.Drawing.Point(8, 192);
			this.btnFile.Size = new System.Drawing.Size(120, 27);
			this.btnFile.TabIndex = 20;
			this.btnFile.Text = "Form &file ...";
			this.btnFile.Click += new System.EventHandler(this.btnFile_Click);
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.Location = new System.Drawing.Point(320, 192);
			this.btnOK.Size = new System.Drawing.Size(90, 27);
			this.btnOK.TabIndex = 30;
			this.btnOK.Text = "Ok";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(422, 192);
			this.btnCancel.Size = new System.Drawing.Size(90, 27);
			this.btnCancel.TabIndex = 40;
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(520, 228);
			this.Controls.AddRange(new Control[] {this.lblOpenForms, this.lstOpenForms, this.btnFile, this.btnOK, this.btnCancel});
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Choose mapping destination";
			this.ResumeLayout(false);
		}
		#endregion

		private void btnFile_Click(object sender, System.EventArgs e)
		{
			try
			{
				string path = null;
				if (OpenInfoPathFileDialog(this, mInfoPathTemplateURI, out path) == DialogResult.OK)
				{
					mInfoPathTemplateURI = path;
					// Choosing a file closes the dialog at once with OK, and the list selection is
					// ignored.
					DialogResult = DialogResult.OK;
				}
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException(exc, this);
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// With nothing selected the dialog stays open and mInfoPathTemplateURI keeps its
			// value.
			if (lstOpenForms.SelectedItem == null)
				return;
			mInfoPathTemplateURI = (string)lstOpenForms.SelectedItem;
			DialogResult = DialogResult.OK;
		}
	}
}
