/*
 * Shows a modal prompt that says a named file already exists, and records which of five answers
 * the user picked in the public result string. Each choice button goes through Finish, which
 * stores a keyword and sets DialogResult to Cancel so the form closes. Callers must therefore read
 * result, not DialogResult. Cancel first asks for confirmation in a message box, and answering No
 * leaves the dialog open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ContentViewer
{
    /// <summary>
    /// Summary description for frmOvrwrAllSkipAllCancel.
    /// </summary>	
    public class frmOvrwrAllSkipAllCancel : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox pictWarning;
        private System.Windows.Forms.Label lblWarningMessage;
        private System.Windows.Forms.Button btnOverwrite;
        private System.Windows.Forms.Button btnOverwriteAll;
        private System.Windows.Forms.Button btnSkip;
        private System.Windows.Forms.Button btnSkipAll;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Read by the caller after the dialog closes; it stays "cancel" unless a handler calls
        /// Finish with another keyword.
        /// </summary>
        public string result = "cancel"; //overwrite,overwriteAll,skip,skipAll,cancel

        public frmOvrwrAllSkipAllCancel(Form aOwner, string aFileName)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // The file name goes straight into the label text, so it must not be null.
            TelleRia.PelnoFenUtils.Assert(aFileName != null);

            this.Owner = aOwner;
            lblWarningMessage.Text = "The file " + aFileName + " already exists.";
        }		

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmOvrwrAllSkipAllCancel));
            this.btnOverwrite = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblWarningMessage = new System.Windows.Forms.Label();
            this.pictWarning = new System.Windows.Forms.PictureBox();
            this.btnOverwriteAll = new System.Windows.Forms.Button();
            this.btnSkipAll = new System.Windows.Forms.Button();
            this.btnSkip = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnOverwrite
            // 
            this.btnOverwrite.Location = new System.Drawing.Point(32, 88);
            this.btnOverwrite.Name = "btnOverwrite";
            this.btnOverwrite.Size = new System.Drawing.Size(104, 27);
            this.btnOverwrite.TabIndex = 0;
            this.btnOverwrite.Text = "&Overwrite";
            this.btnOverwrite.Click += new System.EventHandler(this.btnOverwrite_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(512, 88);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(104, 27);
            this.btnCancel.TabIndex = 40;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblWarningMessage
            // 
            this.lblWarningMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblWarningMessage.Location = new System.Drawing.Point(80, 24);
            this.lblWarningMessage.Name = "lblWarningMessage";
            this.lblWarningMessage.Size = new System.Drawing.Size(536, 40);
            this.lblWarningMessage.TabIndex = 2;
            this.lblWarningMessage.Text = "The file xxxxxxxxxxxxxxxxxxxxxxxxxx.xx already exists.";
            // 
            // pictWarning
            // 
            this.pictWarning.Image = ((System.Drawing.Image)(resources.GetObject("pictWarning.Image")));
            this.pictWarning.Location = new System.Drawing.Point(32, 24);
            this.pictWarning.Name = "pictWarning";
            this.pictWarning.Size = new System.Drawing.Size(40, 40);
            this.pictWarning.TabIndex = 11;
            this.pictWarning.TabStop = false;
            // 
            // btnOverwriteAll
            // 
            this.btnOverwriteAll.Location = new System.Drawing.Point(152, 88);
            this.btnOverwriteAll.Name = "btnOverwriteAll";
            this.btnOverwriteAll.Size = new System.Drawing.Size(104, 27);
            this.btnOverwriteAll.TabIndex = 10;
            this.btnOverwriteAll.Text = "O&verwrite all";
            this.btnOverwriteAll.Click += new System.EventHandler(this.btnOverwriteAll_Click);
            // 
            // btnSkipAll
            // 
            this.btnSkipAll.Location = new System.Drawing.Point(392, 88);
            this.btnSkipAll.Name = "btnSkipAll";
            this.btnSkipAll.Size = new System.Drawing.Size(104, 27);
            this.btnSkipAll.TabIndex = 30;
            this.btnSkipAll.Text = "S&kip all";
            this.btnSkipAll.Click += new System.EventHandler(this.btnSkipAll_Click);
            // 
            // btnSkip
            // 
            this.btnSkip.Location = new System.Drawing.Point(272, 88);
            this.btnSkip.Name = "btnSkip";
            this.btnSkip.Size = new System.Drawing.Size(104, 27);
            this.btnSkip.TabIndex = 20;
            this.btnSkip.Text = "&Skip";
            this.btnSkip.Click += new System.EventHandler(this.btnSkip_Click);
            // 
            // frmOvrwrAllSkipAllCancel
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(650, 142);
            this.ControlBox = false;
            this.Controls.Add(this.btnSkip);
            this.Controls.Add(this.btnSkipAll);
            this.Controls.Add(this.btnOverwriteAll);
            this.Controls.Add(this.pictWarning);
            this.Controls.Add(this.lblWarningMessage);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOverwrite);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(5000, 202);
            this.MinimizeBox = false;
            this.Name = "frmOvrwrAllSkipAllCancel";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TelleRia";
            this.ResumeLayout(false);
        }
        #endregion

        private void btnOverwrite_Click(object sender, System.EventArgs e)
        {
            // Choice handlers differ only in the keyword they pass to Finish.
            Finish("overwrite");
        }

        private void btnOverwriteAll_Click(object sender, System.EventArgs e)
        {
            Finish("overwriteAll");
        }

        private void btnSkip_Click(object sender, System.EventArgs e)
        {
            Finish("skip");
        }

        private void btnSkipAll_Click(object sender, System.EventArgs e)
        {
            Finish("skipAll");
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult choice = MessageBox.Show(this,
                                                  "Are you sure you want to cancel the migration ?",
                                                  ApplicationSettings.getMessageBoxTitle(),
                                                  MessageBoxButtons.YesNo, 
                                                  MessageBoxIcon.Question);

            // btnCancel has DialogResult.Cancel set in the designer, and it is also the form's
            // CancelButton for Escape. Resetting the result to None here stops the click from
            // closing the form when the user answers No.
            this.DialogResult = DialogResult.None;

            if (choice.Equals(DialogResult.Yes))
            {
                this.DialogResult = DialogResult.Cancel;
                Finish("cancel");
            }
        }

        private void Finish(string aResult)
        {
            result = aResult;
            // Every answer, overwrite included, closes the form with Cancel; the actual choice
            // lives only in result.
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
