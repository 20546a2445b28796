/*
 * Presents a fixed dialog that defines how one source field value maps onto a check box in the
 * destination document. The user enters source on and off values, or marks either as "anything
 * else", optionally case-insensitive. The user also copies the destination on and off values from
 * the node that _ipPath selects in the destination DOM. On OK, btnOk_Click packs the inputs into
 * an attribute Hashtable, validates it with the static CheckMapping, adds its own checks, and only
 * then sets DialogResult.OK. The caller reads the mapping back through Attributes().
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using TelleRia;

namespace ContentViewer
{
    /// <summary>
    /// Summary description for frmMapAsCheckBox.
    /// </summary>
    public class frmMapAsCheckBox : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Supplies the destination DOM for the take buttons and the SourcePath used for the XFDF
        /// check; the constructor asserts it is non-null.
        /// </summary>
        private IDocument _doc = null;
        /// <summary>
        /// Path handed to frmMain.GetNodeByPath to find the destination node; it is not checked for
        /// null here.
        /// </summary>
        private string _ipPath = null;
        /// <summary>
        /// Sample source value passed to CheckMapping so it can report warnings on how the mapping
        /// treats it.
        /// </summary>
        private string _srcValue = null;
        /// <summary>
        /// Attribute table built by the latest OK press and returned by Attributes().
        /// </summary>
        private Hashtable _attr = null;

        /// <summary>
        /// Set when a take button succeeds; btnOk_Click will not close the dialog until both flags
        /// are true. They are public, so a caller can preset them.
        /// </summary>
        public bool takenIPathOnValue = false;
        public bool takenIPathOffValue = false;

        private System.Windows.Forms.Label lblSource;
        private System.Windows.Forms.Label lblDestination;
        private System.Windows.Forms.Label lblOnValue;
        private System.Windows.Forms.Label lblOffValue;
        public System.Windows.Forms.TextBox txtSourceOnValue;
        public System.Windows.Forms.TextBox txtDestinationOnValue;
        private System.Windows.Forms.Button btnTakeIPathOnValue;
        public System.Windows.Forms.TextBox txtSourceOffValue;
        public System.Windows.Forms.TextBox txtDestinationOffValue;
        private System.Windows.Forms.Button btnTakeIPathOffValue;
        private System.Windows.Forms.Button btnOk;
        public System.Windows.Forms.CheckBox chkOnValueAnythingElse;
        public System.Windows.Forms.CheckBox chkOffValueAnythingElse;
        public System.Windows.Forms.CheckBox chkOnValueCI;
        public System.Windows.Forms.CheckBox chkOffValueCI;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// aSrcValue must be non-null here, although CheckMapping itself accepts a null source
        /// value and then skips the sample warnings.
        /// </summary>
        public frmMapAsCheckBox(IDocument aDoc, string aIPPath, string aSrcValue)
        {
            InitializeComponent();
            PelnoFenUtils.Assert(aDoc != null);
            PelnoFenUtils.Assert(aSrcValue != null);
            _doc = aDoc;
            _ipPath = aIPPath;
            _srcValue = aSrcValue;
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMapAsCheckBox));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblOnValue = new System.Windows.Forms.Label();
            this.lblSource = new System.Windows.Forms.Label();
            this.txtSourceOnValue = new System.Windows.Forms.TextBox();
            this.txtSourceOffValue = new System.Windows.Forms.TextBox();
            this.btnTakeIPathOnValue = new System.Windows.Forms.Button();
            this.lblOffValue = new System.Windows.Forms.Label();
            this.lblDestination = new System.Windows.Forms.Label();
            this.txtDestinationOffValue = new System.Windows.Forms.TextBox();
            this.txtDestinationOnValue = new System.Windows.Forms.TextBox();
            this.btnTakeIPathOffValue = new System.Windows.Forms.Button();
            this.chkOnValueAnythingElse = new System.Windows.Forms.CheckBox();
            this.chkOffValueAnythingElse = new System.Windows.Forms.CheckBox();
            this.chkOnValueCI = new System.Windows.Forms.CheckBox();
            this.chkOffValueCI = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(160, 256);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(90, 27);
            this.btnOk.TabIndex = 81;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(320, 256);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 27);
            this.btnCancel.TabIndex = 82;
            this.btnCancel.Text = "Cancel";
            // 
            // lblOnValue
            // 
            this.lblOnValue.Location = new System.Drawing.Point(32, 80);
            this.lblOnValue.Name = "lblOnValue";
            this.lblOnValue.Size = new System.Drawing.Size(61, 24);
            this.lblOnValue.TabIndex = 3;
            this.lblOnValue.Text = "O&n value";
            // 
            // lblSource
            // 
            this.lblSource.Location = new System.Drawing.Point(152, 16);
            this.lblSource.Name = "lblSource";
            this.lblSource.Size = new System.Drawing.Size(48, 19);
            this.lblSource.TabIndex = 4;
            this.lblSource.Text = "Source";
            // 
            // txtSourceOnValue
            // 
            this.txtSourceOnValue.Location = new System.Drawing.Point(120, 64);
            this.txtSourceOnValue.Name = "txtSourceOnValue";
            this.txtSourceOnValue.Size = new System.Drawing.Size(104, 22);
            this.txtSourceOnValue.TabIndex = 4;
            this.txtSourceOnValue.Text = "";
            // 
            // txtSourceOffValue
            // 
            this.txtSourceOffValue.Location = new System.Drawing.Point(120, 160);
            this.txtSourceOffValue.Name = "txtSourceOffValue";
            this.txtSourceOffValue.Size = new System.Drawing.Size(104, 22);
            this.txtSourceOffValue.TabIndex = 24;
            this.txtSourceOffValue.Text = "";
            // 
            // btnTakeIPathOnValue
            // 
            this.btnTakeIPathOnValue.Location = new System.Drawing.Point(408, 96);
            this.btnTakeIPathOnValue.Name = "btnTakeIPathOnValue";
            this.btnTakeIPathOnValue.Size = new System.Drawing.Size(136, 24);
            this.btnTakeIPathOnValue.TabIndex = 20;
            this.btnTakeIPathOnValue.Text = "&Take InfoPath value";
            this.btnTakeIPathOnValue.Click += new System.EventHandler(this.btnTakeIPathOnValue_Click);
            // 
            // lblOffValue
            // 
            this.lblOffValue.Location = new System.Drawing.Point(32, 176);
            this.lblOffValue.Name = "lblOffValue";
            this.lblOffValue.Size = new System.Drawing.Size(61, 24);
            this.lblOffValue.TabIndex = 23;
            this.lblOffValue.Text = "O&ff value";
            // 
            // lblDestination
            // 
            this.lblDestination.Location = new System.Drawing.Point(408, 16);
            this.lblDestination.Name = "lblDestination";
            this.lblDestination.Size = new System.Drawing.Size(136, 19);
            this.lblDestination.TabIndex = 12;
            this.lblDestination.Text = "Destination (InfoPath)";
            // 
            // txtDestinationOffValue
            // 
            this.txtDestinationOffValue.Location = new System.Drawing.Point(408, 160);
            this.txtDestinationOffValue.Name = "txtDestinationOffValue";
            this.txtDestinationOffValue.ReadOnly = true;
            this.txtDestinationOffValue.Size = new System.Drawing.Size(104, 22);
            this.txtDestinationOffValue.TabIndex = 36;
            this.txtDestinationOffValue.TabStop = false;
            this.txtDestinationOffValue.Text = "";
            // 
            // txtDestinationOnValue
            // 
            this.txtDestinationOnValue.Location = new System.Drawing.Point(408, 64);
            this.txtDestinationOnValue.Name = "txtDestinationOnValue";
            this.txtDestinationOnValue.ReadOnly = true;
            this.txtDestinationOnValue.Size = new System.Drawing.Size(104, 22);
            this.txtDestinationOnValue.TabIndex = 16;
            this.txtDestinationOnValue.TabStop = false;
            this.txtDestinationOnValue.Text = "";
            // 
            // btnTakeIPathOffValue
            // 
            this.btnTakeIPathOffValue.Location = new System.Drawing.Point(408, 192);
            this.btnTakeIPathOffValue.Name = "btnTakeIPathOffValue";
            this.btnTakeIPathOffValue.Size = new System.Drawing.Size(136, 24);
            this.btnTakeIPathOffValue.TabIndex = 40;
            this.btnTakeIPathOffValue.Text = "T&ake InfoPath value";
            this.btnTakeIPathOffValue.Click += new System.EventHandler(this.btnTakeIPathOffValue_Click);
            // 
            // chkOnValueAnythingElse
            // 
            this.chkOnValueAnythingElse.Location = new System.Drawing.Point(120, 96);
            this.chkOnValueAnythingElse.Name = "chkOnValueAnythingElse";
            this.chkOnValueAnythingElse.Size = new System.Drawing.Size(120, 24);
            this.chkOnValueAnythingElse.TabIndex = 12;
            this.chkOnValueAnythingElse.Text = "Anything e&lse";
            this.chkOnValueAnythingElse.CheckedChanged += new System.EventHandler(this.chkOnValueAnythingElse_Changed);
            // 
            // chkOffValueAnythingElse
            // 
            this.chkOffValueAnythingElse.Location = new System.Drawing.Point(120, 192);
            this.chkOffValueAnythingElse.Name = "chkOffValueAnythingElse";
            this.chkOffValueAnythingElse.Size = new System.Drawing.Size(120, 24);
            this.chkOffValueAnythingElse.TabIndex = 32;
            this.chkOffValueAnythingElse.Text = "Anything el&se";
            this.chkOffValueAnythingElse.CheckedChanged += new System.EventHandler(this.chkOffValueAnythingElse_Changed);
            // 
            // chkOnValueCI
            // 
            this.chkOnValueCI.Location = new System.Drawing.Point(240, 64);
            this.chkOnValueCI.Name = "chkOnValueCI";
            this.chkOnValueCI.Size = new System.Drawing.Size(136, 24);
            this.chkOnValueCI.TabIndex = 8;
            this.chkOnValueCI.Text = "&case insensitive";
            // 
            // chkOffValueCI
            // 
            this.chkOffValueCI.Location = new System.Drawing.Point(240, 160);
            this.chkOffValueCI.Name = "chkOffValueCI";
            this.chkOffValueCI.Size = new System.Drawing.Size(136, 24);
            this.chkOffValueCI.TabIndex = 28;
            this.chkOffValueCI.Text = "case &insensitive";
            // 
            // frmMapAsCheckBox
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(586, 306);
            this.Controls.Add(this.chkOffValueCI);
            this.Controls.Add(this.chkOnValueCI);
            this.Controls.Add(this.chkOffValueAnythingElse);
            this.Controls.Add(this.chkOnValueAnythingElse);
            this.Controls.Add(this.btnTakeIPathOffValue);
            this.Controls.Add(this.txtDestinationOffValue);
            this.Controls.Add(this.txtDestinationOnValue);
            this.Controls.Add(this.txtSourceOffValue);
            this.Controls.Add(this.txtSourceOnValue);
            this.Controls.Add(this.lblDestination);
            this.Controls.Add(this.lblOffValue);
            this.Controls.Add(this.btnTakeIPathOnValue);
            this.Controls.Add(this.lblSource);
            this.Controls.Add(this.lblOnValue);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmMapAsCheckBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "TelleRia - map as check box";
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Copies the destination node's text into the read-only on-value box. If the path resolves
		/// to no node, a warning is shown and the flag keeps its value. Exceptions go to
		/// PelnoFenUtils.TreatException, so the dialog stays open.
		/// </summary>
		private void btnTakeIPathOnValue_Click(object sender, System.EventArgs e)
		{
			try
			{
                MSXML2.IXMLDOMNode ipNode = frmMain.GetNodeByPath(_doc.InfoPathDocument.DOM, _ipPath);
                if (ipNode == null)
                    MessageBox.Show("No current node in InfoPath form",
                        ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                {
                    txtDestinationOnValue.Text = ipNode.text;
                    takenIPathOnValue = true;
                }
			}
			catch(Exception ex)
			{
				PelnoFenUtils.TreatException(ex);
			}
		}

        /// <summary>
        /// Works like the on-value handler but fills the off-value box and its flag.
        /// </summary>
        private void btnTakeIPathOffValue_Click(object sender, System.EventArgs e)
        {
            try
            {
                MSXML2.IXMLDOMNode ipNode = frmMain.GetNodeByPath(_doc.InfoPathDocument.DOM, _ipPath);
                if (ipNode == null)
                    MessageBox.Show("No current node in InfoPath form",
                        ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                {
                    txtDestinationOffValue.Text = ipNode.text;
                    takenIPathOffValue = true;
                }
            }
            catch(Exception ex)
            {
                PelnoFenUtils.TreatException(ex);
            }
        }

        /// <summary>
        /// With "anything else" checked, the typed source value and its case flag no longer apply,
        /// so both are disabled. btnOk_Click then leaves srcOnValue out of the attributes entirely.
        /// </summary>
        private void chkOnValueAnythingElse_Changed(object sender, System.EventArgs e)
        {
            try
            {
                if (chkOnValueAnythingElse.Checked)
                {
                    chkOnValueCI.Enabled = false;
                    txtSourceOnValue.Enabled = false;
                }
                else
                {
                    chkOnValueCI.Enabled = true;
                    txtSourceOnValue.Enabled = true;
                }
            }
            catch(Exception ex)
            {
                PelnoFenUtils.TreatException(ex);
            }
        }

        /// <summary>
        /// Mirrors the on-value handler for the off-value box and its case flag.
        /// </summary>
        private void chkOffValueAnythingElse_Changed(object sender, System.EventArgs e)
        {
            try
            {
                if (chkOffValueAnythingElse.Checked)
                {
                    chkOffValueCI.Enabled = false;
                    txtSourceOffValue.Enabled = false;
                }
                else
                {
                    chkOffValueCI.Enabled = true;
                    txtSourceOffValue.Enabled = true;
                }
            }
            catch(Exception ex)
            {
                PelnoFenUtils.TreatException(ex);
            }
        }

        /// <summary>
        /// Validates a mapping attribute table without touching any form. It returns a new
        /// Hashtable that is empty when all is well. On a problem it holds "error" and "focus",
        /// where focus is the name of the control to focus. If the sample value produces warnings
        /// it holds "warnings" and "focus" instead. Source values are checked before destination
        /// values, and only the first error is kept.
        /// </summary>
        public static Hashtable CheckMapping(Hashtable aAttr, string aSrcValue)
        {
            PelnoFenUtils.Assert(aAttr != null);
            string error = null;
            string focus = null;

            string srcOnValue = PelnoFenUtils.String(aAttr["srcOnValue"]);
            string srcOffValue = PelnoFenUtils.String(aAttr["srcOffValue"]);
            string destOnValue = PelnoFenUtils.String(aAttr["destOnValue"]);
            string destOffValue = PelnoFenUtils.String(aAttr["destOffValue"]);

            // A missing source value means "anything else", so if both are missing nothing tells
            // on from off.
            if ((srcOnValue == null) && (srcOffValue == null))
            {
                error = "Cannot have \"anything else\" on both source values.";
                focus = "chkOnValueAnythingElse";
            }
            else if ((srcOnValue != null) && (srcOffValue != null))
            {
                // String.Equals is case-sensitive, so the next test catches values that differ
                // only in case when either side is flagged case-insensitive. For example, "Yes"
                // and "YES" with srcOnCaseIns set both upper-case to "YES" and fail; without
                // either flag they pass.
                if (srcOnValue.Equals(srcOffValue))
                {
                    error = "Source on and off values are equal.";
                    focus = "txtSourceOnValue";
                }
                else if (((aAttr["srcOnCaseIns"] != null)
                    || (aAttr["srcOffCaseIns"] != null))
                    && srcOnValue.ToUpper().Equals(srcOffValue.ToUpper()))
                {
                    error = "Source on and off values are case-insensitive-equal.";
                    focus = "txtSourceOnValue";
                }
            }
            // Destination checks run only after the source values pass, so focus lands on the
            // first problem.
            if (error == null)
            {
                if (destOnValue == null)
                {
                    error = "Destination on value missing.";
                    focus = "btnTakeIPathOnValue";
                }
                else if (destOffValue == null)
                {
                    error = "Destination off value missing.";
                    focus = "btnTakeIPathOffValue";
                }
                else if (destOnValue.Equals(destOffValue))
                {
                    error = "Destination on and off values are equal.";
                    focus = "btnTakeIPathOnValue";
                }
            }
            Hashtable result = new Hashtable();
            if (error != null)
            {
                result["error"] = error;
                result["focus"] = focus;
            }
            else if (aSrcValue != null)
            {
                // Sample warnings are computed only for an otherwise valid mapping.
                // Migration.GetCheckBoxMatch fills warningsHash, and any formatted text comes back
                // with focus on the source on-value box.
                Hashtable warningsHash = new Hashtable();
                Migration.GetCheckBoxMatch(aSrcValue, aAttr, warningsHash);
                string warnings = PelnoFenCode.FormatErrorsAndWarnings(warningsHash, aSrcValue);
                if (warnings != null)
                {
                    result["warnings"] = warnings;
                    result["focus"] = "txtSourceOnValue";
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the attribute table from the controls and validates it. The dialog closes with OK
        /// only when no error remains and the user accepts any warnings.
        /// </summary>
        private void btnOk_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Trimming writes back into the boxes, so the user sees exactly the values that
                // are stored and compared.
                txtSourceOnValue.Text = txtSourceOnValue.Text.Trim();
                txtSourceOffValue.Text = txtSourceOffValue.Text.Trim();
                txtDestinationOnValue.Text = txtDestinationOnValue.Text.Trim();
                txtDestinationOffValue.Text = txtDestinationOffValue.Text.Trim();

                _attr = new Hashtable();
                _attr["type"] = "check";
                // Leaving out the key, rather than storing an empty string, is how "anything else"
                // is encoded. An empty box with the option unchecked stores "" as a real value.
                // The case flag is stored as "yes" only when checked.
                if (!chkOnValueAnythingElse.Checked)
                {
                    _attr["srcOnValue"] = txtSourceOnValue.Text;
                    if (chkOnValueCI.Checked)
                        _attr["srcOnCaseIns"] = "yes";
                }
                if (!chkOffValueAnythingElse.Checked)
                {
                    _attr["srcOffValue"] = txtSourceOffValue.Text;
                    if (chkOffValueCI.Checked)
                        _attr["srcOffCaseIns"] = "yes";
                }
                _attr["destOnValue"] = txtDestinationOnValue.Text;
                _attr["destOffValue"] = txtDestinationOffValue.Text;
                // CheckMapping's focus is a control name, resolved here through GetControlNamed.
                // The assert requires that every error names a control that exists on this form.
                Hashtable result = CheckMapping(_attr, _srcValue);
                string error = PelnoFenUtils.String(result["error"]);
                string warnings = PelnoFenUtils.String(result["warnings"]);
                string focus = PelnoFenUtils.String(result["focus"]);
                Control ctrl = focus == null ? null : PelnoFenUtils.GetControlNamed(this, focus);
                PelnoFenUtils.Assert((error == null) || (ctrl != null));
                // These checks run after CheckMapping, so a missing or equal destination value is
                // reported first. They apply only when no earlier error exists.
                if ((error == null) && !takenIPathOnValue)
                {
                    error = "Destination on value was not taken from InfoPath.";
                    ctrl = btnTakeIPathOnValue;
                }
                if ((error == null) && !takenIPathOffValue)
                {
                    error = "Destination off value was not taken from InfoPath.";
                    ctrl = btnTakeIPathOffValue;
                }
                if (error != null)
                {
                    MessageBox.Show(error, ApplicationSettings.getMessageBoxTitle(),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ctrl.Focus();
                }
                else
                {
                    // For an XFDF source file, an off value that does not match "Off" adds a
                    // warning rather than an error. The comparison uses the off case flag. The
                    // check is skipped when the off value is "anything else". Focus falls to the
                    // off box only if CheckMapping gave none.
                    string ext = PelnoFenCode.GetExtension(_doc.SourcePath);
                    if (ext.ToLower().Equals(".xfdf") && !chkOffValueAnythingElse.Checked)
                    {
                        if (!PelnoFenUtils.EqualStrings(
                            txtSourceOffValue.Text,
                            "Off", chkOffValueCI.Checked))
                        {
                            warnings = PelnoFenCode.AddWarnings(warnings,
                                "The mapping source file is XFDF but the source off value does not match \"Off\".");
                            if (ctrl == null)
                                ctrl = txtSourceOffValue;
                        }
                    }
                    if (warnings != null)
                    {
                        warnings +=
                            "\n\nPress OK to ignore warnings, Cancel to return to mapping.";
                        // Choosing Cancel sets error to an empty string, not null. The later test
                        // then keeps the dialog open and moves focus instead of closing.
                        DialogResult choice = MessageBox.Show(warnings,
                            ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Warning);
                        if (choice == DialogResult.Cancel)
                            error = "";
                    }
                    // Setting DialogResult closes the modal dialog. btnCancel closes with Cancel
                    // through its own DialogResult property.
                    if (error == null)
                        DialogResult = DialogResult.OK;
                    else
                        ctrl.Focus();
                }
            }
            catch(Exception ex)
            {
                PelnoFenUtils.TreatException(ex);
            }
        }

        /// <summary>
        /// Returns the table built by the most recent OK press, or null if OK was never pressed.
        /// </summary>
        public Hashtable Attributes() { return _attr; }
    }
}
