/*
 * Dialog that gathers a migration template, a source file, a destination (file or folder) and an
 * "open afterwards" flag, then saves them to Settings on OK. The template box is resolved through
 * IndicatedMigration into an IMigrationPattern, and that migration's SourceIsTableCSV sets
 * tableCSV. tableCSV decides whether the destination is a folder or a file, which labels are
 * shown, which browse dialog opens and which Settings are read and written. The two marker
 * constants let the fields mean "use the passed-in migration" and "use the template's own source
 * path" instead of literal paths.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using TelleRia;

namespace ContentViewer
{
	public class frmFileMigrationParameter : System.Windows.Forms.Form
	{
		/// <summary>
		/// Marker shown in the template box when a migration was passed in. IndicatedMigration then
		/// returns that object instead of loading a file, and the template browse button seeds its
		/// dialog from Settings.MigrationTemplateFile instead.
		/// </summary>
		public const String CRTMIGR = "<Current migration>";
		/// <summary>
		/// Marker for the source box. While it is present, GetSrcPath takes the path from the
		/// resolved migration's HtmlFilePath.
		/// </summary>
		public const String CRTMIGRSRCPATH = "<From MTPL>";
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblTemplatePath;
		private System.Windows.Forms.Label lblHtmlFile;
		private System.Windows.Forms.Label lblDestinationFile;
		public System.Windows.Forms.TextBox txtTemplatePath;
		public System.Windows.Forms.TextBox txtHtmlPath;
		public System.Windows.Forms.TextBox txtFormPath;
		private System.Windows.Forms.Button btnGetTemplatePath;
		private System.Windows.Forms.Button btnGetHtmlPath;
		private System.Windows.Forms.Button btnGetFormPath;
		public System.Windows.Forms.CheckBox chkOpen;
		/// <summary>
		/// When non-null, the template box starts as CRTMIGR, and OK leaves
		/// Settings.MigrationTemplateFile unchanged.
		/// </summary>
		public		IMigrationPattern _crtMigration = null;
		/// <summary>
		/// Overwritten whenever a template resolves. If the template box is empty at load, the
		/// value set by the caller before showing the form is kept (false by default).
		/// </summary>
		public		bool tableCSV = false;

		public frmFileMigrationParameter(IMigrationPattern aCrtMigration)
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			_crtMigration = aCrtMigration;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmFileMigrationParameter));
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblTemplatePath = new System.Windows.Forms.Label();
			this.lblHtmlFile = new System.Windows.Forms.Label();
			this.lblDestinationFile = new System.Windows.Forms.Label();
			this.txtTemplatePath = new System.Windows.Forms.TextBox();
			this.txtHtmlPath = new System.Windows.Forms.TextBox();
			this.txtFormPath = new System.Windows.Forms.TextBox();
			this.btnGetTemplatePath = new System.Windows.Forms.Button();
			this.btnGetHtmlPath = new System.Windows.Forms.Button();
			this.btnGetFormPath = new System.Windows.Forms.Button();
			this.chkOpen = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnOk.Location = new System.Drawing.Point(352, 160);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(90, 27);
			this.btnOk.TabIndex = 90;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(456, 160);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(90, 27);
			this.btnCancel.TabIndex = 100;
			this.btnCancel.Text = "Cancel";
			// 
			// lblTemplatePath
			// 
			this.lblTemplatePath.Location = new System.Drawing.Point(8, 24);
			this.lblTemplatePath.Name = "lblTemplatePath";
			this.lblTemplatePath.Size = new System.Drawing.Size(152, 16);
			this.lblTemplatePath.TabIndex = 5;
			this.lblTemplatePath.Text = "&Migration template path:";
			this.lblTemplatePath.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// lblHtmlFile
			// 
			this.lblHtmlFile.Location = new System.Drawing.Point(24, 64);
			this.lblHtmlFile.Name = "lblHtmlFile";
			this.lblHtmlFile.Size = new System.Drawing.Size(135, 19);
			this.lblHtmlFile.TabIndex = 15;
			this.lblHtmlFile.Text = "&Source file path:";
			this.lblHtmlFile.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// lblDestinationFile
			// 
			this.lblDestinationFile.Location = new System.Drawing.Point(24, 104);
			this.lblDestinationFile.Name = "lblDestinationFile";
			this.lblDestinationFile.Size = new System.Drawing.Size(135, 19);
			this.lblDestinationFile.TabIndex = 25;
			this.lblDestinationFile.Text = "&Destination file path:";
			this.lblDestinationFile.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// txtTemplatePath
			// 
			this.txtTemplatePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtTemplatePath.Location = new System.Drawing.Point(168, 16);
			this.txtTemplatePath.Name = "txtTemplatePath";
			this.txtTemplatePath.Size = new System.Drawing.Size(392, 22);
			this.txtTemplatePath.TabIndex = 10;
			this.txtTemplatePath.Text = "";
			this.txtTemplatePath.Validating += new System.ComponentModel.CancelEventHandler(this.txtTemplatePath_Validating);
			// 
			// txtHtmlPath
			// 
			this.txtHtmlPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtHtmlPath.Location = new System.Drawing.Point(168, 56);
			this.txtHtmlPath.Name = "txtHtmlPath";
			this.txtHtmlPath.Size = new System.Drawing.Size(392, 22);
			this.txtHtmlPath.TabIndex = 20;
			this.txtHtmlPath.Text = "";
			// 
			// txtFormPath
			// 
			this.txtFormPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtFormPath.Location = new System.Drawing.Point(168, 96);
			this.txtFormPath.Name = "txtFormPath";
			this.txtFormPath.Size = new System.Drawing.Size(392, 22);
			this.txtFormPath.TabIndex = 30;
			this.txtFormPath.Text = "";
			// 
			// btnGetTemplatePath
			// 
			this.btnGetTemplatePath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnGetTemplatePath.Location = new System.Drawing.Point(576, 16);
			this.btnGetTemplatePath.Name = "btnGetTemplatePath";
			this.btnGetTemplatePath.Size = new System.Drawing.Size(38, 24);
			this.btnGetTemplatePath.TabIndex = 11;
			this.btnGetTemplatePath.Text = "...";
			this.btnGetTemplatePath.Click += new System.EventHandler(this.btnGetTemplatePath_Click);
			this.btnGetTemplatePath.Validating += new System.ComponentModel.CancelEventHandler(this.txtTemplatePath_Validating);
			// 
			// btnGetHtmlPath
			// 
			this.btnGetHtmlPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnGetHtmlPath.Location = new System.Drawing.Point(576, 55);
			this.btnGetHtmlPath.Name = "btnGetHtmlPath";
			this.btnGetHtmlPath.Size = new System.Drawing.Size(38, 25);
			this.btnGetHtmlPath.TabIndex = 21;
			this.btnGetHtmlPath.Text = "...";
			this.btnGetHtmlPath.Click += new System.EventHandler(this.btnGetHtmlPath_Click);
			// 
			// btnGetFormPath
			// 
			this.btnGetFormPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnGetFormPath.Location = new System.Drawing.Point(576, 96);
			this.btnGetFormPath.Name = "btnGetFormPath";
			this.btnGetFormPath.Size = new System.Drawing.Size(38, 24);
			this.btnGetFormPath.TabIndex = 31;
			this.btnGetFormPath.Text = "...";
			this.btnGetFormPath.Click += new System.EventHandler(this.btnGetFormPath_Click);
			// 
			// chkOpen
			// 
			this.chkOpen.Location = new System.Drawing.Point(72, 136);
			this.chkOpen.Name = "chkOpen";
			this.chkOpen.Size = new System.Drawing.Size(248, 40);
			this.chkOpen.TabIndex = 40;
			this.chkOpen.Text = "&Open destination file after migration";
			// 
			// frmFileMigrationParameter
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnCancel;
			this.CausesValidation = false;
			this.ClientSize = new System.Drawing.Size(634, 212);
			this.Controls.Add(this.chkOpen);
			this.Controls.Add(this.btnGetFormPath);
			this.Controls.Add(this.btnGetHtmlPath);
			this.Controls.Add(this.btnGetTemplatePath);
			this.Controls.Add(this.txtFormPath);
			this.Controls.Add(this.txtHtmlPath);
			this.Controls.Add(this.txtTemplatePath);
			this.Controls.Add(this.lblDestinationFile);
			this.Controls.Add(this.lblHtmlFile);
			this.Controls.Add(this.lblTemplatePath);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(5000, 240);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(642, 240);
			this.Name = "frmFileMigrationParameter";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "File Migration Parameters";
			this.Load += new System.EventHandler(this.frmFileMigrationParameter_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The template is filled and resolved first because that can change tableCSV, and the
		/// destination and checkbox values read afterwards depend on it.
		/// </summary>
		private void frmFileMigrationParameter_Load(object sender, System.EventArgs e)
		{
			try
			{
				if (_crtMigration == null)
					txtTemplatePath.Text = Settings.MigrationTemplateFile;
				else
					txtTemplatePath.Text = CRTMIGR;
				if (!PelnoFenUtils.IsEmpty(txtTemplatePath.Text))
					ChangeFileFolderSettings();
				txtHtmlPath.Text = CRTMIGRSRCPATH;
				txtFormPath.Text = tableCSV ? Settings.FolderMigrationDestinationFolder : Settings.FileMigrationDestinationFile;
				chkOpen.Checked = tableCSV ? Settings.OpenDestinationDir : Settings.OpenDestinationFile;
			}
			catch(Exception exc)
			{
				PelnoFenUtils.TreatException(exc, this);
			}
		}

		private void btnGetTemplatePath_Click(object sender, System.EventArgs e)
		{
			try
			{
				OpenFileDialog tOpenFileDlg = new OpenFileDialog();
				String path = txtTemplatePath.Text;
				// The marker is not a real path, so the dialog starts from the stored template
				// file instead.
				if (path.Equals(CRTMIGR))
					path = Settings.MigrationTemplateFile;
				PelnoFenUtils.InitDialog(tOpenFileDlg, path, "Select migration template");
				tOpenFileDlg.Filter = DocumentFactory.GetDocument(ApplicationSettings.getDocumentType()).MigrationTemplateFilterPattern;
				tOpenFileDlg.RestoreDirectory = true;
				PelnoFenUtils.ActivateCrtApp();
				if ( tOpenFileDlg.ShowDialog(this) == DialogResult.OK )
				{
					txtTemplatePath.Text = tOpenFileDlg.FileName;
					// Resolve the new template at once so tableCSV and the destination labels
					// follow it.
					ChangeFileFolderSettings();
				}
			}
			catch(Exception exc)
			{
				PelnoFenUtils.TreatException(exc, this);
			}
		}

		/// <summary>
		/// A CRTMIGR path yields aCrtMigration, and an error if that is null. Any other path builds
		/// a migration of the configured type and loads it from the file. Every failure is reported
		/// in a message box owned by aForm and turns into a null return, so callers test for null
		/// instead of catching.
		/// </summary>
		public static IMigrationPattern IndicatedMigration(System.Windows.Forms.Form aForm,
			IMigrationPattern aCrtMigration, String aPath)
		{
			PelnoFenUtils.Assert(aPath != null);
			IMigrationPattern tMigration = aCrtMigration;
			try
			{
				if (aPath.Equals(CRTMIGR))
				{
					if (tMigration == null)
						throw new Exception("No current migration exists.");
				}
				else
				{
					tMigration = MigrationFactory.getMigration(ApplicationSettings.getMigrationType());
					tMigration.loadFromFile(aPath);
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show(aForm, exc.Message, ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation);
				return null;
			}
			return tMigration;
		}
		IMigrationPattern IndicatedMigration()
		{
			return IndicatedMigration(this, _crtMigration, txtTemplatePath.Text);
		}
		/// <summary>
		/// Returns null when the template cannot be resolved; the user has already seen the message
		/// at that point.
		/// </summary>
		public static String GetSrcPath(System.Windows.Forms.Form aForm,
			IMigrationPattern aCrtMigration, String aMigrationPath)
		{
			IMigrationPattern tMigration = IndicatedMigration(aForm, aCrtMigration, aMigrationPath);
			if (tMigration == null)
				return null;
			else
				return PelnoFenCode.WbkPathOrPath(tMigration.HtmlFilePath);
		}
		/// <summary>
		/// A path typed or browsed by the user is used as is. Only the marker needs the template to
		/// be resolved.
		/// </summary>
		String GetSrcPath()
		{
			if (!txtHtmlPath.Text.Equals(CRTMIGRSRCPATH))
				return PelnoFenCode.WbkPathOrPath(txtHtmlPath.Text);
			return GetSrcPath(this, _crtMigration, txtTemplatePath.Text);
		}

		private void btnGetHtmlPath_Click(object sender, System.EventArgs e)
		{
			try
			{
				OpenFileDialog tOpenFileDlg = new OpenFileDialog();
				String tInitialPath = GetSrcPath();
				// Null means the template failed to resolve, so focus moves to the template browse
				// button instead of opening the dialog.
				if (tInitialPath == null)
				{
					btnGetTemplatePath.Focus();
					return;
				}
				PelnoFenUtils.InitDialog(tOpenFileDlg, tInitialPath, "Select source file");
				// The file filter is built from the extension of the current source path, so the
				// dialog offers files of the same kind.
				tOpenFileDlg.Filter = HtmlDocument.FieldTemplateFilterPttrn(PelnoFenCode.GetExtension(tInitialPath));
				tOpenFileDlg.RestoreDirectory = true;
				PelnoFenUtils.ActivateCrtApp();
				if ( tOpenFileDlg.ShowDialog(this) == DialogResult.OK )
					txtHtmlPath.Text = tOpenFileDlg.FileName;
			}
			catch(Exception exc)
			{
				PelnoFenUtils.TreatException(exc, this);
			}
		}

		private void btnGetFormPath_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Folder mode picks a directory. File mode uses an open dialog with
				// CheckFileExists off, so a destination name that does not exist yet can be
				// chosen.
				if (tableCSV)
				{
					FolderBrowserDialog tFolderDlg = new FolderBrowserDialog();
					tFolderDlg.Description = "Select destination folder";
					tFolderDlg.SelectedPath = txtFormPath.Text;
					tFolderDlg.ShowNewFolderButton = true;
					PelnoFenUtils.ActivateCrtApp();
					if (tFolderDlg.ShowDialog(this) != DialogResult.Cancel)
						txtFormPath.Text = tFolderDlg.SelectedPath;
				}
				else
				{
					OpenFileDialog tOpenFileDlg = new OpenFileDialog();
					PelnoFenUtils.InitDialog(tOpenFileDlg, txtFormPath.Text, "Select destination file");
					IDocument document = DocumentFactory.GetDocument(ApplicationSettings.getDocumentType());
					tOpenFileDlg.Filter = document.InfoPathFormFilterPattern;
					tOpenFileDlg.RestoreDirectory = true;
					tOpenFileDlg.CheckFileExists = false;
					PelnoFenUtils.ActivateCrtApp();
					if (tOpenFileDlg.ShowDialog(this) == DialogResult.OK)
						txtFormPath.Text = tOpenFileDlg.FileName;
				}
			}
			catch(Exception exc)
			{
				PelnoFenUtils.TreatException(exc, this);
			}
		}

		/// <summary>
		/// Re-resolves the template first, which also refreshes tableCSV. The else-if chain then
		/// stops at the first failing check, shows a message and focuses the matching field.
		/// forceAccept becomes true only when the checks pass or the user agrees to overwrite.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (!ChangeFileFolderSettings())
				{
					txtTemplatePath.Focus();
					return;
				}
				bool forceAccept = false;
				String tSrcPath;
				tSrcPath = GetSrcPath();
				if ( !System.IO.File.Exists(tSrcPath) )
				{
					MessageBox.Show("Invalid migration source file:\n  " + GetSrcPath(),
						ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					txtHtmlPath.Focus();
				}
				else if ( !tableCSV && System.IO.File.Exists(txtFormPath.Text) )
				{
					// Choosing OK here accepts at once, so the FileCannotBeCreated check in the
					// later branch is not reached for an existing file.
					DialogResult tRes =
						MessageBox.Show("Destination file already exists, replace ?",
						ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
					if (tRes == DialogResult.Cancel)
						txtFormPath.Focus();
					else
						forceAccept = true;
				}
				else if ( tableCSV && !System.IO.Directory.Exists(txtFormPath.Text) )
				{
					MessageBox.Show("Invalid migration destination folder.",
						ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					txtFormPath.Focus();
				}
				else if ( !tableCSV )
				{
					// A non-null result is shown to the user as the invalid path, and the dialog
					// stays open.
					String tPath = PelnoFenUtils.FileCannotBeCreated(txtFormPath.Text);
					if ( tPath != null )
					{
						MessageBox.Show("Invalid destination file path: " + tPath,
							ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						txtFormPath.Focus();
					}
					else
						forceAccept = true;
				}
				else
					forceAccept = true;
				if (forceAccept)
				{
					// Replaces the marker with the resolved source path before saving, so Settings
					// gets a real path. This resolves the template again.
					txtHtmlPath.Text = GetSrcPath();
					if (_crtMigration == null)
						Settings.MigrationTemplateFile = txtTemplatePath.Text;
					Settings.FileMigrationSourceFile = txtHtmlPath.Text;
					if (tableCSV)
					{
						Settings.FolderMigrationDestinationFolder = txtFormPath.Text;
						Settings.OpenDestinationDir = chkOpen.Checked;
					}
					else
					{
						Settings.FileMigrationDestinationFile = txtFormPath.Text;
						Settings.OpenDestinationFile = chkOpen.Checked;
					}
					// Setting DialogResult closes the modal dialog with OK. The failing branches
					// leave it unset, so the form stays open.
					this.DialogResult = DialogResult.OK;
				}
			}
			catch(Exception exc)
			{
				PelnoFenUtils.TreatException(exc, this);
			}
		}

		/// <summary>
		/// A null migration is ignored, leaving tableCSV and the labels as they were.
		/// </summary>
		private void ChangeFileFolderSettings(IMigrationPattern aMigration)
		{
			if (aMigration == null)
				return;
			tableCSV = aMigration.SourceIsTableCSV;
			if (tableCSV)
			{
				lblDestinationFile.Text = "&Destination folder:";
				chkOpen.Text = "&Open destination folder during migration";
			}
			else
			{
				lblDestinationFile.Text = "&Destination file path:";
				chkOpen.Text = "&Open destination file after migration";
			}
		}
		/// <summary>
		/// Returns whether the template resolved. On false, IndicatedMigration has already shown
		/// the error.
		/// </summary>
		private bool ChangeFileFolderSettings()
		{
			IMigrationPattern tMigration = IndicatedMigration();
			if (tMigration != null)
				ChangeFileFolderSettings(tMigration);
			return tMigration != null;
		}

		/// <summary>
		/// Skips the check when focus goes to a focused OK or Cancel button, since OK re-resolves
		/// anyway and Cancel discards. It also skips when focus stays between the template box and
		/// its browse button. Otherwise a failed resolve moves focus back to the sender instead of
		/// setting e.Cancel.
		/// </summary>
		private void txtTemplatePath_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (ActiveControl.Equals(btnCancel) || ActiveControl.Equals(btnOk))
				if (ActiveControl.Focused)
					return;
			if (ActiveControl.Equals(txtTemplatePath) || ActiveControl.Equals(btnGetTemplatePath))
				return;
			if (!ChangeFileFolderSettings())
				ActiveControl = (System.Windows.Forms.Control)sender;
		}
	}
}
