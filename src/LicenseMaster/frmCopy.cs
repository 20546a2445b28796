using System;
using System.Windows.Forms;

namespace LicenseMaster
{
	/// <summary>
	/// Shows a text in a read-only box, selected, so that it can be copied.
	/// </summary>
	public class frmCopy : System.Windows.Forms.Form
	{
		public  System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtText;
		private System.Windows.Forms.Button btnOk;

		public frmCopy(string aText)
		{
			InitializeComponent();
			// Bare \n breaks become Environment.NewLine so the multiline box shows them. aText
			// must not be null.
			txtText.Text = aText.Replace("\n", Environment.NewLine);
			txtText.SelectAll();
		}

		private void InitializeComponent()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.txtText = new System.Windows.Forms.TextBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(12, 9);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(400, 20);
			this.lblName.TabIndex = 0;
			// 
			// txtText
			// 
			this.txtText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.txtText.Location = new System.Drawing.Point(12, 32);
			this.txtText.Multiline = true;
			this.txtText.Name = "txtText";
			this.txtText.ReadOnly = true;
			this.txtText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtText.Size = new System.Drawing.Size(400, 300);
			this.txtText.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(167, 342);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(90, 27);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			// 
			// frmCopy
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(424, 380);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.txtText);
			this.Controls.Add(this.btnOk);
			this.MinimizeBox = false;
			this.Name = "frmCopy";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
