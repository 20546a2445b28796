/*
 * Modal dialog that collects a migration template path, a source folder, a destination folder and
 * an open-destination flag for a folder migration. On load the fields are filled from Settings and
 * from marker strings defined in frmFileMigrationParameter. The browse buttons fill the text boxes
 * through file or folder dialogs. On OK the inputs are checked in a fixed order. Only when every
 * check passes is the source marker replaced by a real folder, the values saved to Settings, and
 * DialogResult set to OK. The caller then reads the public text boxes and chkOpen.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using TelleRia;
using System.IO;
using Shell32;

namespace ContentViewer
{
	/// <summary>
	/// Dialog that collects the migration template, source folder and
	/// destination folder used for a folder migration.
	/// </summary>
	public class frmFolderMigrationParameter : System.Windows.Forms.Form
	{
		public System.Windows.Forms.TextBox txtTemplatePath;
		private System.Windows.Forms.Label lblTemplatePath;
		private System.Windows.Forms.Label lblHtmlFolder;
		public System.Windows.Forms.TextBox txtHtmlFolder;
		private System.Windows.Forms.Label lblDestinationFolder;
		public System.Windows.Forms.TextBox txtDestinationFolder;
		private System.Windows.Forms.Button btnGetTemplatePath;
		private System.Windows.Forms.Button btnGetHtmlPath;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnGetFormPath;
		public System.Windows.Forms.CheckBox chkOpen;
		/// <summary>
		/// Current migration passed in by the caller, or null when there is none. It decides what
		/// the template box starts with and whether the template path is saved, and GetSrcPath
		/// passes it on.
		/// </summary>
		IMigrationPattern _crtMigration = null;
		private System.ComponentModel.Container components = null;

		public frmFolderMigrationParameter(IMigrationPattern aCrtMigration)
		{
			InitializeComponent();
			_crtMigration = aCrtMigration;
		}

		#region Windows designer code
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if(components != null)
					components.Dispose();
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmFolderMigrationParameter));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.lblTemplatePath = new System.Windows.Forms.Label();
			this.lblHtmlFolder = new System.Windows.Forms.Label();
			this.lblDestinationFolder = new System.Windows.Forms.Label();
			this.btnGetTemplatePath = new System.Windows.Forms.Button();
			this.btnGetHtmlPath = new System.Windows.Forms.Button();
			this.btnGetFormPath = new System.Windows.Forms.Button();
			this.txtTemplatePath = new System.Windows.Forms.TextBox();
			this.txtHtmlFolder = new System.Windows.Forms.TextBox();
			this.txtDestinationFolder = new System.Windows.Forms.TextBox();
			this.chkOpen = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(456, 160);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(90, 27);
			this.btnCancel.TabIndex = 100;
			this.btnCancel.Text = "Cancel";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(352, 160);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(90, 27);
			this.btnOK.TabIndex = 90;
			this.btnOK.Text = "Ok";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// lblTemplatePath
			// 
			this.lblTemplatePath.Location = new System.Drawing.Point(8, 24);
			this.lblTemplatePath.Name = "lblTemplatePath";
			this.lblTemplatePath.Size = new System.Drawing.Size(152, 19);
			this.lblTemplatePath.TabIndex = 5;
			this.lblTemplatePath.Text = "&Migration template path:";
			this.lblTemplatePath.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// lblHtmlFolder
			// 
			this.lblHtmlFolder.Location = new System.Drawing.Point(24, 64);
			this.lblHtmlFolder.Name = "lblHtmlFolder";
			this.lblHtmlFolder.Size = new System.Drawing.Size(135, 19);
			this.lblHtmlFolder.TabIndex = 20;
			this.lblHtmlFolder.Text = "&Source folder:";
			this.lblHtmlFolder.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// lblDestinationFolder
			// 
			this.lblDestinationFolder.Location = new System.Drawing.Point(24, 104);
			this.lblDestinationFolder.Name = "lblDestinationFolder";
			this.lblDestinationFolder.Size = new System.Drawing.Size(135, 19);
			this.lblDestinationFolder.TabIndex = 35;
			this.lblDestinationFolder.Text = "&Destination folder:";
			this.lblDestinationFolder.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// btnGetTemplatePath
			// 
			this.btnGetTemplatePath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnGetTemplatePath.Location = new System.Drawing.Point(568, 16);
			this.btnGetTemplatePath.Name = "btnGetTemplatePath";
			this.btnGetTemplatePath.Size = new System.Drawing.Size(48, 27);
			this.btnGetTemplatePath.TabIndex = 15;
			this.btnGetTemplatePath.Text = "...";
			this.btnGetTemplatePath.Click += new System.EventHandler(this.btnGetTemplatePath_Click);
			// 
			// btnGetHtmlPath
			// 
			this.btnGetHtmlPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnGetHtmlPath.Location = new System.Drawing.Point(568, 56);
			this.btnGetHtmlPath.Name = "btnGetHtmlPath";
			this.btnGetHtmlPath.Size = new System.Drawing.Size(48, 27);
			this.btnGetHtmlPath.TabIndex = 30;
			this.btnGetHtmlPath.Text = "...";
			this.btnGetHtmlPath.Click += new System.EventHandler(this.btnGetHtmlPath_Click);
			// 
			// btnGetFormPath
			// 
			this.btnGetFormPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnGetFormPath.Location = new System.Drawing.Point(568, 96);
			this.btnGetFormPath.Name = "btnGetFormPath";
			this.btnGetFormPath.Size = new System.Drawing.Size(48, 27);
			this.btnGetFormPath.TabIndex = 45;
			this.btnGetFormPath.Text = "...";
			this.btnGetFormPath.Click += new System.EventHandler(this.btnGetFormPath_Click);
			// 
			// txtTemplatePath
			// 
			this.txtTemplatePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtTemplatePath.Location = new System.Drawing.Point(168, 16);
			this.txtTemplatePath.Name = "txtTemplatePath";
			this.txtTemplatePath.Size = new System.Drawing.Size(384, 22);
			this.txtTemplatePath.TabIndex = 10;
			this.txtTemplatePath.Text = "";
			// 
			// txtHtmlFolder
			// 
			this.txtHtmlFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtHtmlFolder.Location = new System.Drawing.Point(168, 56);
			this.txtHtmlFolder.Name = "txtHtmlFolder";
			this.txtHtmlFolder.Size = new System.Drawing.Size(384, 22);
			this.txtHtmlFolder.TabIndex = 25;
			this.txtHtmlFolder.Text = "";
			// 
			// txtDestinationFolder
			// 
			this.txtDestinationFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtDestinationFolder.Location = new System.Drawing.Point(168, 96);
			this.txtDestinationFolder.Name = "txtDestinationFolder";
			this.txtDestinationFolder.Size = new System.Drawing.Size(384, 22);
			this.txtDestinationFolder.TabIndex = 40;
			this.txtDestinationFolder.Text = "";
			// 
			// chkOpen
			// 
			this.chkOpen.Location = new System.Drawing.Point(80, 136);
			this.chkOpen.Name = "chkOpen";
			this.chkOpen.Size = new System.Drawing.Size(272, 24);
			this.chkOpen.TabIndex = 50;
			this.chkOpen.Text = "&Open destination folder during migration";
			// 
			// frmFolderMigrationParameter
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(632, 212);
			this.Controls.Add(this.chkOpen);
			this.Controls.Add(this.txtDestinationFolder);
			this.Controls.Add(this.txtHtmlFolder);
			this.Controls.Add(this.txtTemplatePath);
			this.Controls.Add(this.btnGetFormPath);
			this.Controls.Add(this.btnGetHtmlPath);
			this.Controls.Add(this.btnGetTemplatePath);
			this.Controls.Add(this.lblDestinationFolder);
			this.Controls.Add(this.lblHtmlFolder);
			this.Controls.Add(this.lblTemplatePath);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(5000, 240);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(640, 240);
			this.Name = "frmFolderMigrationParameter";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Folder Migration Parameters";
			this.Load += new System.EventHandler(this.frmFolderMigrationParameter_Load);
			this.ResumeLayout(false);
		}
		#endregion
		/// <summary>
		/// Returns migration source folder, handling the special "<From MTPL>"
		/// option. If this option is used, than the folder is extraced from the
		/// Instance element in the migration template.
		/// </summary>
		private string GetSrcPath()
		{
			// The source marker is resolved to a file through the template, and that file's
			// directory becomes the folder, e.g. C:\site\index.htm gives C:\site.
			if (txtHtmlFolder.Text.Equals(frmFileMigrationParameter.CRTMIGRSRCPATH))
			{
				string file = frmFileMigrationParameter.GetSrcPath(this,
					_crtMigration, txtTemplatePath.Text);
				return Path.GetDirectoryName(file);
			}
			return txtHtmlFolder.Text;
		}
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The template must be an existing file unless it is the current-migration marker.
				if (!txtTemplatePath.Text.Equals(frmFileMigrationParameter.CRTMIGR) &&
					!File.Exists(txtTemplatePath.Text))
				{
					MessageBox.Show("Invalid migration template file.", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Warning );
					txtTemplatePath.Focus();
					return;
				}
				// The marker is accepted only when a current migration was passed in.
				if (txtTemplatePath.Text.Equals(frmFileMigrationParameter.CRTMIGR) && _crtMigration == null)
				{
					MessageBox.Show("No current migration exists.", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Warning );
					txtTemplatePath.Focus();
					return;
				}
				// GetSrcPath resolves the source marker here and again when the text box is
				// overwritten below.
				if (!Directory.Exists(GetSrcPath()))
				{
					MessageBox.Show("Invalid migration source folder.", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Warning );
					txtHtmlFolder.Focus();
					return;
				}
				if (!Directory.Exists(txtDestinationFolder.Text))
				{
					MessageBox.Show("Invalid migration destination folder.",
						ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Warning );
					txtDestinationFolder.Focus();
					return;
				}
				//Replace Instance option from Migration Template
				txtHtmlFolder.Text = GetSrcPath();
				//Save dialog settings
				if (_crtMigration == null)
					Settings.MigrationTemplateFile = txtTemplatePath.Text;
				// The source box now holds the resolved folder, so the marker is never saved; the
				// template path is saved only when there is no current migration.
				Settings.FolderMigrationSourceFolder = txtHtmlFolder.Text;
				Settings.FolderMigrationDestinationFolder = txtDestinationFolder.Text;
				Settings.OpenDestinationDir = chkOpen.Checked;
				// btnOK has no DialogResult of its own, so every failed check above returns with
				// the dialog still open.
				DialogResult = DialogResult.OK;
			}
			catch (Exception exc)
			{
				// Any exception goes to TreatException, and the dialog stays open because
				// DialogResult was not set.
				PelnoFenUtils.TreatException(exc);
			}
		}

		private void btnGetTemplatePath_Click(object sender, System.EventArgs e)
		{
			try
			{
				OpenFileDialog dlg = new OpenFileDialog();
				string fileName = txtTemplatePath.Text;
				// The marker is not a real path, so the file dialog starts from the saved template
				// file instead.
				if (fileName.Equals(frmFileMigrationParameter.CRTMIGR))
					fileName = Settings.MigrationTemplateFile;
				PelnoFenUtils.InitDialog( dlg, fileName, "Select migration template" );
				IDocument doc = DocumentFactory.GetDocument(
					ApplicationSettings.getDocumentType() );
				// The filter comes from the template pattern of the configured document type.
				dlg.Filter = doc.MigrationTemplateFilterPattern;
				dlg.RestoreDirectory = true;
				PelnoFenUtils.ActivateCrtApp();
				if (dlg.ShowDialog(this) == DialogResult.OK)
					txtTemplatePath.Text = dlg.FileName;
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException(exc);
			}
		}

		private void btnGetHtmlPath_Click(object sender, System.EventArgs e)
		{
			try
			{
				FolderBrowserDialog dlg = new FolderBrowserDialog();
				dlg.Description = "Select source folder";
				// The start folder goes through GetSrcPath, so a marker in the box opens at the
				// folder taken from the template.
				dlg.SelectedPath = GetSrcPath();
				dlg.ShowNewFolderButton = true;
				PelnoFenUtils.ActivateCrtApp();
				// Any result other than Cancel is taken as a choice.
				if (dlg.ShowDialog(this) != System.Windows.Forms.DialogResult.Cancel)
					txtHtmlFolder.Text = dlg.SelectedPath;
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException(exc);
			}
		}

		private void Old_btnGetHtmlPath_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Shell folder browser rooted at the drives list; the text box changes only if a
				// folder is returned.
				ShellClass shell = new ShellClass();
				Folder2 folder = (Folder2) shell.BrowseForFolder(this.Handle.ToInt32(), "Select source folder",
					0, ShellSpecialFolderConstants.ssfDRIVES);
				if (folder!=null)
					txtHtmlFolder.Text = folder.Self.Path;
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException(exc);
			}
		}

		private void btnGetFormPath_Click(object sender, System.EventArgs e)
		{
			try
			{
				FolderBrowserDialog dlg = new FolderBrowserDialog();
				dlg.Description = "Select destination folder";
				dlg.SelectedPath = txtDestinationFolder.Text;
				dlg.ShowNewFolderButton = true;
				PelnoFenUtils.ActivateCrtApp();
				if (dlg.ShowDialog(this) != System.Windows.Forms.DialogResult.Cancel)
					txtDestinationFolder.Text = dlg.SelectedPath;
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException(exc);
			}
		}

		private void frmFolderMigrationParameter_Load(object sender, System.EventArgs e)
		{
			try
			{
				if (_crtMigration == null)
					txtTemplatePath.Text = Settings.MigrationTemplateFile;
				else
					txtTemplatePath.Text = frmFileMigrationParameter.CRTMIGR;
				// The source always starts as the marker, not as the saved
				// FolderMigrationSourceFolder.
				txtHtmlFolder.Text = frmFileMigrationParameter.CRTMIGRSRCPATH;
				txtDestinationFolder.Text = Settings.FolderMigrationDestinationFolder;
				chkOpen.Checked = Settings.OpenDestinationDir;
			}
			catch(Exception exc)
			{
				PelnoFenUtils.TreatException(exc);
			}
		}
	}
}
