using System;
using System.Collections;
using System.Net.NetworkInformation;
using System.Windows.Forms;


namespace LicenseManagement 
{
	/// <summary>
	/// Offline activation dialog: shows the activation request code for the license number entered
	/// and closes with OK only once the vendor's activation code for that request is entered.
	/// </summary>
	public class frmActivate : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblLicense;
		public  System.Windows.Forms.TextBox txtLicense;
		private System.Windows.Forms.Label lblARC;
		public  System.Windows.Forms.TextBox txtARC;
		private System.Windows.Forms.Label lblAC;
		public  System.Windows.Forms.TextBox txtAC;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label txtMessage;

		public string application = null;
		public string license     = "";
		public string compId      = null;
		public string randomizer  = null;
		string ac = null;

public frmActivate(string aApplication, string aLicense, string aCompId, string aRandomizer)
{
	InitializeComponent();

	txtMessage.Text = "Activation steps:\r\n1. Enter the license number.\r\n2. Copy-paste the activation request code and send it to SELTALOR.\r\n3. Upon receiving the answer with the activation code, copy-paste it into the \"Activation code\" field below. Press OK to activate.\r\nPlease see User manual or help for more details and caveats.";

	Common.Assert(aApplication != null);
	Common.Assert(ClientStringProcess.StringPartError(aApplication,"") == null);
	Common.Assert(aCompId      != null);
	Common.Assert(ClientStringProcess.StringPartError(aCompId,"") == null);

	application = aApplication;
	compId      = aCompId;
	// A missing or malformed randomizer is replaced, and the one used is kept for the next request.
	randomizer  = (aRandomizer != null && ClientStringProcess.CheckARCRandomizer(aRandomizer))?
		aRandomizer : ClientStringProcess.GenerateARCRandomizer();
	txtLicense.Text = (aLicense == null)? "" : aLicense;
	// Setting the text above raises TextChanged only when the text changes, so an empty or null
	// license would leave no request code without this call.
	GenerateARC();
	txtLicense.Select();
}

/// <summary>
/// Loopback interfaces, empty addresses and all-zero addresses are skipped, and duplicates are
/// dropped. The sort keeps the id the same whatever order the interfaces come in, so addresses
/// 00AABBCCDDEE and 001122334455 give "001122334455-00AABBCCDDEE". With no usable interface the id
/// is "0".
/// </summary>
public static string GetComputerId()
{
	ArrayList macs = new ArrayList();
	foreach(NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
	{
		if(nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
		string mac = nic.GetPhysicalAddress().ToString();
		if(!mac.Equals("") && !mac.Equals("000000000000") && !macs.Contains(mac)) macs.Add(mac);
	}
	macs.Sort();
	return (macs.Count == 0)? "0" : String.Join("-", (string[]) macs.ToArray(typeof(string)));
}

/// <summary>
/// This holds only while the set of network addresses is unchanged, since the id is rebuilt from
/// them on every call.
/// </summary>
public static bool CheckComputerId(string aCompId)
{
	return GetComputerId().Equals(aCompId);
}

/// <summary>
/// The company that the accepted activation code names.
/// </summary>
public string CompanyId()
{
	return (ac == null)? null : ClientStringProcess.ACCompany(ac);
}


#region Windows Form Designer generated code
private void InitializeComponent()
{
	this.lblLicense = new System.Windows.Forms.Label();
	this.txtLicense = new System.Windows.Forms.TextBox();
	this.lblARC = new System.Windows.Forms.Label();
	this.txtARC = new System.Windows.Forms.TextBox();
	this.lblAC = new System.Windows.Forms.Label();
	this.txtAC = new System.Windows.Forms.TextBox();
	this.btnCancel = new System.Windows.Forms.Button();
	this.btnOk = new System.Windows.Forms.Button();
	this.txtMessage = new System.Windows.Forms.Label();
	this.SuspendLayout();
	// 
	// lblLicense
	// 
	this.lblLicense.Location = new System.Drawing.Point(16, 184);
	this.lblLicense.Name = "lblLicense";
	this.lblLicense.Size = new System.Drawing.Size(168, 24);
	this.lblLicense.TabIndex = 5;
	this.lblLicense.Text = "&License number:";
	this.lblLicense.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
	// 
	// txtLicense
	// 
	this.txtLicense.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
	this.txtLicense.Location = new System.Drawing.Point(192, 184);
	this.txtLicense.Name = "txtLicense";
	this.txtLicense.Size = new System.Drawing.Size(392, 22);
	this.txtLicense.TabIndex = 10;
	this.txtLicense.TextChanged += new System.EventHandler(this.txtLicense_TextChanged);
	// 
	// lblARC
	// 
	this.lblARC.Location = new System.Drawing.Point(16, 224);
	this.lblARC.Name = "lblARC";
	this.lblARC.Size = new System.Drawing.Size(168, 24);
	this.lblARC.TabIndex = 15;
	this.lblARC.Text = "Activation &request code:";
	this.lblARC.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
	// 
	// txtARC
	// 
	this.txtARC.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
	this.txtARC.Location = new System.Drawing.Point(192, 224);
	this.txtARC.Name = "txtARC";
	this.txtARC.ReadOnly = true;
	this.txtARC.Size = new System.Drawing.Size(392, 22);
	this.txtARC.TabIndex = 20;
	// 
	// lblAC
	// 
	this.lblAC.Location = new System.Drawing.Point(16, 264);
	this.lblAC.Name = "lblAC";
	this.lblAC.Size = new System.Drawing.Size(168, 24);
	this.lblAC.TabIndex = 25;
	this.lblAC.Text = "&Activation code:";
	this.lblAC.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
	// 
	// txtAC
	// 
	this.txtAC.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
	this.txtAC.Location = new System.Drawing.Point(192, 264);
	this.txtAC.Name = "txtAC";
	this.txtAC.Size = new System.Drawing.Size(392, 22);
	this.txtAC.TabIndex = 30;
	// 
	// btnCancel
	// 
	this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
	this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	this.btnCancel.Location = new System.Drawing.Point(325, 354);
	this.btnCancel.Name = "btnCancel";
	this.btnCancel.Size = new System.Drawing.Size(90, 27);
	this.btnCancel.TabIndex = 100;
	this.btnCancel.Text = "C&ancel";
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
	this.txtMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
	// 
	// frmActivate
	// 
	this.AcceptButton = this.btnOk;
	this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
	this.CancelButton = this.btnCancel;
	this.ClientSize = new System.Drawing.Size(618, 406);
	this.Controls.Add(this.txtMessage);
	this.Controls.Add(this.txtLicense);
	this.Controls.Add(this.txtARC);
	this.Controls.Add(this.txtAC);
	this.Controls.Add(this.lblLicense);
	this.Controls.Add(this.lblARC);
	this.Controls.Add(this.lblAC);
	this.Controls.Add(this.btnCancel);
	this.Controls.Add(this.btnOk);
	this.FormBorderStyle = FormBorderStyle.FixedDialog;
	this.MaximizeBox = false;
	this.MinimizeBox = false;
	this.Name = "frmActivate";
	this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
	this.Text = "Activate TelleRia";
	this.ResumeLayout(false);
}
#endregion


/// <summary>
/// While the trimmed license is malformed, the request code stays blank, and OK then reports the
/// license error.
/// </summary>
private void GenerateARC()
{
	license = txtLicense.Text.Trim();
	txtARC.Text = (ClientStringProcess.StringPartError(license, "") == null)?
		ClientStringProcess.GenerateARC(application, license, compId, randomizer) : "";
}

void txtLicense_TextChanged(object sender, System.EventArgs e)
{
	GenerateARC();
}

void btnOk_Click(object sender, System.EventArgs e)
{
	try
	{
		// The dialog stays open unless every check below passes, because btnOk has no DialogResult
		// of its own.
		DialogResult = DialogResult.None;

		string aAC = txtAC.Text.Trim();
		string error = ClientStringProcess.StringPartError(license, "license number");
		if(error == null)
			error = aAC.Equals("")? "Empty activation code." :
				!ClientStringProcess.CheckAC(txtARC.Text, aAC)? "Wrong activation code." : null;

		if(error != null)
		{
			MessageBox.Show(this, error, "Activation error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			txtAC.Select();
		}
		else
		{
			// CompanyId reads this, so it stays null until an activation succeeds.
			ac = aAC;
			DialogResult = DialogResult.OK;
		}
	}
	catch(Exception x) 
	{
		// A failing check is reported and leaves the dialog open, since DialogResult is still
		// None.
		Common.TreatException(this, x);
	}
}
}

}
