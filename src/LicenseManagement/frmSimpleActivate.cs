using System;
using System.Windows.Forms;
using KeyGen;


namespace LicenseManagement 
{
	/// <summary>
	/// Activation by serial: closes with OK only when the activation code checks against the name
	/// and company entered.
	/// </summary>
	public class frmSimpleActivate : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblName;
		public  System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblCompany;
		public  System.Windows.Forms.TextBox txtCompany;
		private System.Windows.Forms.Label lblAC;
		public  System.Windows.Forms.TextBox txtAC;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;

public frmSimpleActivate(string aName, string aCompany)
{
	InitializeComponent();
	// Null arguments show as empty fields.
	txtName.Text    = (aName == null)? "" : aName;
	txtCompany.Text = (aCompany == null)? "" : aCompany;
}


#region Windows Form Designer generated code
private void InitializeComponent()
{
	this.lblName = new System.Windows.Forms.Label();
	this.txtName = new System.Windows.Forms.TextBox();
	this.lblCompany = new System.Windows.Forms.Label();
	this.txtCompany = new System.Windows.Forms.TextBox();
	this.lblAC = new System.Windows.Forms.Label();
	this.txtAC = new System.Windows.Forms.TextBox();
	this.btnCancel = new System.Windows.Forms.Button();
	this.btnOk = new System.Windows.Forms.Button();
	this.SuspendLayout();
	// 
	// lblName
	// 
	this.lblName.Location = new System.Drawing.Point(16, 24);
	this.lblName.Name = "lblName";
	this.lblName.Size = new System.Drawing.Size(130, 24);
	this.lblName.TabIndex = 5;
	this.lblName.Text = "&Name:";
	this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
	// 
	// txtName
	// 
	this.txtName.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
	this.txtName.Location = new System.Drawing.Point(152, 24);
	this.txtName.Name = "txtName";
	this.txtName.Size = new System.Drawing.Size(320, 22);
	this.txtName.TabIndex = 10;
	// 
	// lblCompany
	// 
	this.lblCompany.Location = new System.Drawing.Point(16, 64);
	this.lblCompany.Name = "lblCompany";
	this.lblCompany.Size = new System.Drawing.Size(130, 24);
	this.lblCompany.TabIndex = 15;
	this.lblCompany.Text = "&Company:";
	this.lblCompany.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
	// 
	// txtCompany
	// 
	this.txtCompany.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
	this.txtCompany.Location = new System.Drawing.Point(152, 64);
	this.txtCompany.Name = "txtCompany";
	this.txtCompany.Size = new System.Drawing.Size(320, 22);
	this.txtCompany.TabIndex = 20;
	// 
	// lblAC
	// 
	this.lblAC.Location = new System.Drawing.Point(16, 104);
	this.lblAC.Name = "lblAC";
	this.lblAC.Size = new System.Drawing.Size(130, 24);
	this.lblAC.TabIndex = 25;
	this.lblAC.Text = "&Activation code:";
	this.lblAC.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
	// 
	// txtAC
	// 
	this.txtAC.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
	this.txtAC.Location = new System.Drawing.Point(152, 104);
	this.txtAC.Name = "txtAC";
	this.txtAC.Size = new System.Drawing.Size(320, 22);
	this.txtAC.TabIndex = 30;
	// 
	// btnCancel
	// 
	this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
	this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	this.btnCancel.Location = new System.Drawing.Point(260, 150);
	this.btnCancel.Name = "btnCancel";
	this.btnCancel.Size = new System.Drawing.Size(90, 27);
	this.btnCancel.TabIndex = 100;
	this.btnCancel.Text = "C&ancel";
	// 
	// btnOk
	// 
	this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
	this.btnOk.Location = new System.Drawing.Point(140, 150);
	this.btnOk.Name = "btnOk";
	this.btnOk.Size = new System.Drawing.Size(90, 27);
	this.btnOk.TabIndex = 90;
	this.btnOk.Text = "OK";
	this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
	// 
	// frmSimpleActivate
	// 
	this.AcceptButton = this.btnOk;
	this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
	this.CancelButton = this.btnCancel;
	this.ClientSize = new System.Drawing.Size(490, 196);
	this.Controls.Add(this.txtName);
	this.Controls.Add(this.txtCompany);
	this.Controls.Add(this.txtAC);
	this.Controls.Add(this.lblName);
	this.Controls.Add(this.lblCompany);
	this.Controls.Add(this.lblAC);
	this.Controls.Add(this.btnCancel);
	this.Controls.Add(this.btnOk);
	this.FormBorderStyle = FormBorderStyle.FixedDialog;
	this.MaximizeBox = false;
	this.MinimizeBox = false;
	this.Name = "frmSimpleActivate";
	this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
	this.Text = "Activate TelleRia";
	this.ResumeLayout(false);
}
#endregion


void btnOk_Click(object sender, System.EventArgs e)
{
	// The dialog stays open unless the code checks, because btnOk has no DialogResult of its own.
	DialogResult = DialogResult.None;
	bool good;
	// A code that does not even decode counts as wrong.
	try { good = Checker.check(txtName.Text, txtCompany.Text, txtAC.Text) == Generator.GOOD_MARK; }
	catch { good = false; }

	// An empty code is reported as empty rather than wrong, even when the check also failed.
	string error = txtAC.Text.Trim().Equals("")? "Empty activation code." :
		!good? "Wrong activation code." : null;
	if(error != null)
	{
		MessageBox.Show(this, error, "Activation error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		txtAC.Select();
	}
	else
		DialogResult = DialogResult.OK;
}
}

}
