/*
 * Shows a warning that some template mappings contain errors, with the details in a read-only,
 * scrollable text box that the caller fills through txtMappingErrors. The OK button closes the
 * dialog with DialogResult.OK.
 */
namespace ContentViewer
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for frmReportMappingErrors.
	/// </summary>
	public class frmReportMappingErrors : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblWarning1;
		private System.Windows.Forms.PictureBox pictWarning;
		private System.Windows.Forms.Button btnOK;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Public so callers can set the text before showing the dialog; it is anchored on all
		/// sides, so it grows with the resizable form, whose minimum size is 565×304.
		/// </summary>
		public System.Windows.Forms.TextBox txtMappingErrors;

		public frmReportMappingErrors()
		//
		// Required for Windows Form Designer support
		//
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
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
		System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmReportMappingErrors));
		this.lblWarning1 = new System.Windows.Forms.Label();
		this.pictWarning = new System.Windows.Forms.PictureBox();
		this.btnOK = new System.Windows.Forms.Button();
		this.txtMappingErrors = new System.Windows.Forms.TextBox();
		this.SuspendLayout();
		// 
		// lblWarning1
		// 
		this.lblWarning1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		this.lblWarning1.Location = new System.Drawing.Point(88, 24);
		this.lblWarning1.Name = "lblWarning1";
		this.lblWarning1.Size = new System.Drawing.Size(440, 48);
		this.lblWarning1.TabIndex = 0;
		this.lblWarning1.Text = "Some of the mappings in the migration template contain errors and will be removed" +
			". See details below.";
		// 
		// pictWarning
		// 
		this.pictWarning.Image = ((System.Drawing.Image)(resources.GetObject("pictWarning.Image")));
		this.pictWarning.Location = new System.Drawing.Point(32, 32);
		this.pictWarning.Name = "pictWarning";
		this.pictWarning.Size = new System.Drawing.Size(40, 40);
		this.pictWarning.TabIndex = 9;
		this.pictWarning.TabStop = false;
		// 
		// btnOK
		// 
		this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
		this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.btnOK.Location = new System.Drawing.Point(240, 224);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(90, 27);
		this.btnOK.TabIndex = 6;
		this.btnOK.Text = "OK";
		// 
		// txtMappingErrors
		// 
		this.txtMappingErrors.AcceptsReturn = true;
		this.txtMappingErrors.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.txtMappingErrors.AutoSize = false;
		this.txtMappingErrors.Location = new System.Drawing.Point(32, 80);
		this.txtMappingErrors.Multiline = true;
		this.txtMappingErrors.Name = "txtMappingErrors";
		this.txtMappingErrors.ReadOnly = true;
		this.txtMappingErrors.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		this.txtMappingErrors.Size = new System.Drawing.Size(496, 120);
		this.txtMappingErrors.TabIndex = 10;
		this.txtMappingErrors.Text = "";
		// 
		// frmReportMappingErrors
		// 
		this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
		this.ClientSize = new System.Drawing.Size(559, 278);
		this.Controls.Add(this.txtMappingErrors);
		this.Controls.Add(this.pictWarning);
		this.Controls.Add(this.btnOK);
		this.Controls.Add(this.lblWarning1);
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.MinimumSize = new System.Drawing.Size(565, 304);
		this.Name = "frmReportMappingErrors";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "TelleRia";
		this.Load += new System.EventHandler(this.frmReportMappingErrors_Load);
		this.ResumeLayout(false);

		}
		#endregion
		private void frmReportMappingErrors_Load(object sender, System.EventArgs e)
		{
		
		}
	}
}
