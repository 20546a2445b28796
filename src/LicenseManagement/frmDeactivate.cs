/*
 * A dialog for deactivating a license: the constructor checks the application, license and
 * computer id, shows a request code built from them and, if a valid deactivation code was passed
 * in, shows the confirm code at once. Pressing OK checks the typed code, stores it in dc, runs the
 * supplied deactivator callback and then derives the confirm code from dc. GenerateDCC does
 * nothing while dc is null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;


namespace LicenseManagement 
{
	public class frmDeactivate : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblDRC;
		public  System.Windows.Forms.TextBox txtDRC;
		private System.Windows.Forms.Label lblDC;
		public  System.Windows.Forms.TextBox txtDC;
		private System.Windows.Forms.Label lblDCC;
		public  System.Windows.Forms.TextBox txtDCC;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label txtMessage;
	    	
		private System.ComponentModel.Container components = null;

		public string application = null;
		public string license     = null;
		public string compId      = null;
		public string dc          = null;
		VoidDelegateOfVoid deactivator = null;

public frmDeactivate(string aApplication, string aLicense, string aCompId, string aDC, VoidDelegateOfVoid aDeactivator)
{
	InitializeComponent();

	txtMessage.Text = "Deactivation steps:\r\n1. Copy-paste the deactivation request code and send it to SELTALOR.\r\n2. Upon receiving the answer with the deactivation code, copy-paste it into the \"Deactivation code\" field below. Press OK to deactivate.\r\n3. Copy-paste the deactivation confirm code and send it to SELTALOR.\r\nPlease see User manual or help for more details and caveats.";

	Common.Assert(aApplication != null);
	Common.Assert(ClientStringProcess.StringPartError(aApplication,"") == null);
	if(aLicense != null) Common.Assert(ClientStringProcess.StringPartError(aLicense,"") == null);
	Common.Assert(aCompId      != null);
	Common.Assert(ClientStringProcess.StringPartError(aCompId,"") == null);
	
	application = aApplication;
	// A null license becomes the text "missing", so the request and confirm codes are built from a
	// non-null value.
	license     = (aLicense == null)? "missing" : aLicense;
	compId      = aCompId;
	// An invalid incoming code is reported and dropped, so dc stays null and no confirm code is
	// produced.
	if(aDC != null && !ClientStringProcess.CheckDC(aDC))
	{
		MessageBox.Show(this, "Wrong deactivation code.", "Deactivation error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		aDC = null;
	}
	dc          = aDC;
	if(dc != null) txtDC.Text  = dc;

	txtDRC.Text = ClientStringProcess.GenerateDRC(application, license, compId);

	GenerateDCC();

	// Focus goes to the confirm code if one was produced, otherwise to the request code, with the
	// text selected for copying.
	TextBox box = txtDCC.Text.Equals("")? txtDRC : txtDCC;
	box.SelectAll();
	box.Select();
	deactivator = aDeactivator;
}

protected override void Dispose( bool disposing )
{
	if (disposing) 
	{
		if(components != null) components.Dispose();
	}
	base.Dispose(disposing);
}


#region Windows Form Designer generated code
/// <summary>
/// This method is required for Windows Form Designer support - do not change
/// the contents of this method with the code editor.
/// </summary>

private void InitializeComponent()
{
	this.lblDCC = new System.Windows.Forms.Label();
	this.txtDCC = new System.Windows.Forms.TextBox();
	this.txtDC = new System.Windows.Forms.TextBox();
	this.lblDC = new System.Windows.Forms.Label();
	this.txtDRC = new System.Windows.Forms.TextBox();
	this.lblDRC = new System.Windows.Forms.Label();
	this.btnCancel = new System.Windows.Forms.Button();
	this.btnOk = new System.Windows.Forms.Button();
	this.txtMessage = new System.Windows.Forms.Label();
	this.SuspendLayout();
	// 
	// lblDCC
	// 
	this.lblDCC.Location = new System.Drawing.Point(16, 264);
	this.lblDCC.Name = "lblDCC";
	this.lblDCC.Size = new System.Drawing.Size(168, 24);
	this.lblDCC.TabIndex = 25;
	this.lblDCC.Text = "Deactivation &confirm code:";
	this.lblDCC.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
	// 
	// txtDCC
	// 
	this.txtDCC.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
	this.txtDCC.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
	this.txtDCC.Location = new System.Drawing.Point(40, 296);
	this.txtDCC.Name = "txtDCC";
	this.txtDCC.ReadOnly = true;
	this.txtDCC.Size = new System.Drawing.Size(544, 22);
	this.txtDCC.TabIndex = 30;
	this.txtDCC.Text = "";
	// 
	// txtDC
	// 
	this.txtDC.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
	this.txtDC.Location = new System.Drawing.Point(192, 224);
	this.txtDC.Name = "txtDC";
	this.txtDC.Size = new System.Drawing.Size(392, 22);
	this.txtDC.TabIndex = 20;
	this.txtDC.Text = "";
	// 
	// lblDC
	// 
	this.lblDC.Location = new System.Drawing.Point(48, 224);
	this.lblDC.Name = "lblDC";
	this.lblDC.Size = new System.Drawing.Size(135, 24);
	this.lblDC.TabIndex = 15;
	this.lblDC.Text = "&Deactivation code:";
	this.lblDC.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
	// 
	// txtDRC
	// 
	this.txtDRC.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
	this.txtDRC.Location = new System.Drawing.Point(192, 184);
	this.txtDRC.Name = "txtDRC";
	this.txtDRC.ReadOnly = true;
	this.txtDRC.Size = new System.Drawing.Size(390, 22);
	this.txtDRC.TabIndex = 10;
	this.txtDRC.Text = "";
	// 
	// lblDRC
	// 
	this.lblDRC.Location = new System.Drawing.Point(16, 184);
	this.lblDRC.Name = "lblDRC";
	this.lblDRC.Size = new System.Drawing.Size(168, 24);
	this.lblDRC.TabIndex = 5;
	this.lblDRC.Text = "Deactivation &request code:";
	this.lblDRC.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
	// 
	// btnCancel
	// 
	this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
	this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	this.btnCancel.Location = new System.Drawing.Point(325, 354);
	this.btnCancel.Name = "btnCancel";
	this.btnCancel.Size = new System.Drawing.Size(90, 27);
	this.btnCancel.TabIndex = 100;
	this.btnCancel.Text = "C&lose";
	// 
	// btnOk
	// 
	this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
	this.btnOk.Location = new System.Drawing.Point(205, 354);
	this.btnOk.Name = "btnOk";
	this.btnOk.Size = new System.Drawing.Size(90, 27);
	this.btnOk.TabIndex = 90;
	this.btnOk.Text = "OK";
	this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
	// 
	// txtMessage
	// 
	this.txtMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
	this.txtMessage.Location = new System.Drawing.Point(32, 16);
	this.txtMessage.Name = "txtMessage";
	this.txtMessage.Size = new System.Drawing.Size(552, 152);
	this.txtMessage.TabIndex = 102;
	this.txtMessage.Text = "Deactivation steps: ...";
	this.txtMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
	// 
	// frmDeactivate
	// 
	this.AcceptButton = this.btnOk;
	this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
	this.CancelButton = this.btnCancel;
	this.ClientSize = new System.Drawing.Size(618, 406);
	this.Controls.Add(this.txtMessage);
	this.Controls.Add(this.txtDRC);
	this.Controls.Add(this.txtDC);
	this.Controls.Add(this.txtDCC);
	this.Controls.Add(this.lblDRC);
	this.Controls.Add(this.lblDC);
	this.Controls.Add(this.lblDCC);
	this.Controls.Add(this.btnCancel);
	this.Controls.Add(this.btnOk);
	this.FormBorderStyle = FormBorderStyle.FixedDialog;
	this.MaximizeBox = false;
	this.MinimizeBox = false;
	this.Name = "frmDeactivate";
	this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
	this.Text = "Deactivate TelleRia";
	this.ResumeLayout(false);
}
#endregion


private void GenerateDCC()
{
	if(dc == null) return;
	txtDCC.Text = ClientStringProcess.GenerateDCC(application, license, compId, dc);
    }


void btnOk_Click(object sender, System.EventArgs e)
{
	try
	{
		// Resetting DialogResult keeps the form open after OK, so the message or the new confirm
		// code stays visible.
		DialogResult = DialogResult.None;
		
		string aDC = txtDC.Text.Trim();
		bool wrongDC = !ClientStringProcess.CheckDC(aDC);
		// An empty entry gets its own message; any other code that fails CheckDC is reported as
		// wrong.
		string error = aDC.Equals("")? "Empty deactivation code." :
			wrongDC? "Wrong deactivation code." : null;

		if(error != null)
		{
			MessageBox.Show(this, error, "Deactivation error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			txtDC.Select();
		}
		else
		{
			Cursor.Current = Cursors.WaitCursor;
			Thread.Sleep(1000);

			// dc is set before the callback and GenerateDCC, because GenerateDCC reads it.
			dc = aDC;
			if(deactivator != null) deactivator();
			GenerateDCC();
		}
		// After an error the box shows the last accepted code again, or is emptied if none was
		// accepted.
		txtDC.Text  = (dc == null)? "" : dc;
	}
	catch(Exception x) 
	{
		Common.TreatException(this, x);
	}
}
}

}
