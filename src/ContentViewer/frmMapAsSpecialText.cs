/*
 * Lets the user choose how a source value is mapped as special text: as a number with a dot, comma
 * or no decimal separator, or as text without blanks. The chosen options are kept as strings in a
 * Hashtable under the keys "format" and "decSeparator". The constructor loads an existing table
 * into the radio buttons. On OK, the table is updated, CheckMapping validates it and test-converts
 * the source value, and any warnings must be accepted before the dialog closes.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Collections;
using System.Windows.Forms;

using TelleRia;

namespace ContentViewer
{
	/// <summary>
	/// Summary description for frmMapAsSpecialText.
	/// </summary>
	public class frmMapAsSpecialText : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox groupBox1;
		/// <summary>
		/// rdDot, rdComma and rdNone sit inside groupBox1, while rdNumber and rdTxtNoBlanks sit
		/// directly on the form, so WinForms treats them as two independent exclusive groups.
		/// </summary>
		private System.Windows.Forms.RadioButton rdDot;
		private System.Windows.Forms.RadioButton rdComma;
		private System.Windows.Forms.RadioButton rdNone;
		private System.Windows.Forms.RadioButton rdNumber;
        private System.Windows.Forms.RadioButton rdTxtNoBlanks;

        /// <summary>
        /// Only these exact, case-sensitive strings pass; null, "Number" or " number" all return
        /// false.
        /// </summary>
        public static bool FormatOK(string aFormat)
        {
            if (aFormat == null)
                return false;
            return aFormat.Equals("number") || aFormat.Equals("txtNoBlanks");
        }
        public static bool DecSepOK(string aDecSep)
        {
            if (aDecSep == null)
                return false;
            return aDecSep.Equals("dot") || aDecSep.Equals("comma") || aDecSep.Equals("none");
        }
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        public frmMapAsSpecialText(Hashtable aAttrs, string aSrcValue)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            PelnoFenUtils.Assert(aSrcValue != null);
            _srcValue = aSrcValue;
            // _attr is the caller's own table reference, so the OK handler writes the user's
            // choices straight into it rather than into a copy.
            _attr = aAttrs;
            // A null table means a new mapping and defaults to number with dot; a non-null table
            // must already hold valid values for both keys or the asserts below fail.
            string format = aAttrs == null ? "number" : (string)aAttrs["format"];
            string decSeparator = aAttrs == null ? "dot" : (string)aAttrs["decSeparator"];
            PelnoFenUtils.Assert(FormatOK(format));
            PelnoFenUtils.Assert(DecSepOK(decSeparator));
			if (format.Equals("txtNoBlanks"))
                rdTxtNoBlanks.Checked = true;
			else
				rdNumber.Checked = true;
			RadioButton decSep = decSeparator.Equals("dot") ? rdDot : (decSeparator.Equals("comma") ? rdComma : rdNone);
			decSep.Checked = true;
			// The separator group is usable only for the number format.
			groupBox1.Enabled =  rdNumber.Checked;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if(components != null)
					components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMapAsSpecialText));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rdNone = new System.Windows.Forms.RadioButton();
            this.rdComma = new System.Windows.Forms.RadioButton();
            this.rdDot = new System.Windows.Forms.RadioButton();
            this.rdNumber = new System.Windows.Forms.RadioButton();
            this.rdTxtNoBlanks = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(80, 232);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(90, 27);
            this.btnOk.TabIndex = 81;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(184, 232);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 27);
            this.btnCancel.TabIndex = 90;
            this.btnCancel.Text = "Cancel";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rdNone);
            this.groupBox1.Controls.Add(this.rdComma);
            this.groupBox1.Controls.Add(this.rdDot);
            this.groupBox1.Location = new System.Drawing.Point(120, 24);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(192, 112);
            this.groupBox1.TabIndex = 20;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "decimal separator";
            // 
            // rdNone
            // 
            this.rdNone.Location = new System.Drawing.Point(24, 72);
            this.rdNone.Name = "rdNone";
            this.rdNone.TabIndex = 40;
            this.rdNone.Text = "n&one (1000)";
            // 
            // rdComma
            // 
            this.rdComma.Location = new System.Drawing.Point(24, 48);
            this.rdComma.Name = "rdComma";
            this.rdComma.Size = new System.Drawing.Size(144, 24);
            this.rdComma.TabIndex = 30;
            this.rdComma.Text = "&comma (1000,00)";
            // 
            // rdDot
            // 
            this.rdDot.Location = new System.Drawing.Point(24, 24);
            this.rdDot.Name = "rdDot";
            this.rdDot.Size = new System.Drawing.Size(112, 24);
            this.rdDot.TabIndex = 25;
            this.rdDot.Text = "&dot (1000.00)";
            // 
            // rdNumber
            // 
            this.rdNumber.Location = new System.Drawing.Point(32, 32);
            this.rdNumber.Name = "rdNumber";
            this.rdNumber.Size = new System.Drawing.Size(80, 24);
            this.rdNumber.TabIndex = 10;
            this.rdNumber.Text = "&number";
            this.rdNumber.CheckedChanged += new System.EventHandler(this.rdNumber_CheckedChanged);
            // 
            // rdTxtNoBlanks
            // 
            this.rdTxtNoBlanks.Location = new System.Drawing.Point(32, 168);
            this.rdTxtNoBlanks.Name = "rdTxtNoBlanks";
            this.rdTxtNoBlanks.Size = new System.Drawing.Size(144, 24);
            this.rdTxtNoBlanks.TabIndex = 15;
            this.rdTxtNoBlanks.Text = "&text without blanks";
            // 
            // frmMapAsSpecialText
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(346, 286);
            this.Controls.Add(this.rdTxtNoBlanks);
            this.Controls.Add(this.rdNumber);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmMapAsSpecialText";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "TelleRia - map as special text";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		/// <summary>
		/// Returns an empty table when everything is fine, an "error" entry for the first bad key,
		/// or a "warnings" entry from a trial conversion. The format is checked before the
		/// separator, and a valid separator is required even for txtNoBlanks.
		/// </summary>
		public static Hashtable CheckMapping(System.Collections.Hashtable aAttr, string aSrcValue)
		{
			PelnoFenUtils.Assert(aAttr != null);

			Hashtable ret = new Hashtable();

			string format = (string)aAttr["format"];
			string decSeparator = (string)aAttr["decSeparator"];

			if (format == null)
				ret["error"] = "Missing format.";
			else if (format.Trim().Equals(""))
				ret["error"] = "Wrong format: <blank> .";
			else if (!FormatOK(format))
				ret["error"] = "Wrong format: " + format + " .";
			else
				if (decSeparator == null)
				ret["error"] = "Missing decimal separator.";
			else if (decSeparator.Trim().Equals(""))
				ret["error"] = "Wrong decimal separator: <blank> .";
			else if (!DecSepOK(decSeparator))
				ret["error"] = "Wrong decimal separator: " + decSeparator + " .";	

			if (ret["error"] != null) return ret;

            // With a null source value only the attributes are validated and no trial conversion
            // runs.
            if (aSrcValue != null)
            {
                Hashtable errAndWarns = new Hashtable();
                Migration.ConvertSpecialText(aSrcValue, aAttr, errAndWarns);
                string ws = PelnoFenCode.FormatErrorsAndWarnings(errAndWarns, aSrcValue);
                if (ws != null)
                    ret["warnings"] = PelnoFenCode.AddWarnings((string)ret["warnings"], ws);
            }

			return ret;
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (_attr == null)
				{
					_attr = new Hashtable();
					_attr["type"] = "special text";
					_attr["decSeparator"] = "dot";
				}

				// For txtNoBlanks the separator keeps its earlier value, which is either validated
				// or defaulted to dot, so CheckMapping still accepts it.
				_attr["format"] = rdNumber.Checked ? "number" : (rdTxtNoBlanks.Checked ? "txtNoBlanks" : null);
				PelnoFenUtils.Assert(_attr["format"] != null);
				if (rdNumber.Checked)
				{
                    _attr["decSeparator"] = rdDot.Checked ? "dot" : (rdComma.Checked ? "comma" : (rdNone.Checked ? "none" : null));
					PelnoFenUtils.Assert(_attr["decSeparator"] != null);
				}

				Hashtable ret = CheckMapping(_attr, _srcValue);
				// The radio buttons can only produce valid strings, so only warnings are expected
				// here.
				PelnoFenUtils.Assert(ret["error"] == null);
				
				string possibleWarns = PelnoFenUtils.String(ret["warnings"]);
				
				// possible warnings at the conversion of the components
				if (possibleWarns != null)
				{
					possibleWarns += "\n\nPress OK to ignore warnings, Cancel to return to mapping.";

					// OK accepts the warnings and closes the dialog. Cancel keeps it open, with
					// _attr already holding the new values.
					DialogResult dr = MessageBox.Show(possibleWarns, ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
					if (dr == DialogResult.OK)
                        possibleWarns = null;
				}
				
				if (possibleWarns == null)
					DialogResult = DialogResult.OK;

			}
			catch (Exception ex)
			{
				TelleRia.PelnoFenUtils.TreatException(ex);
			}
		}

		public Hashtable Attributes()
		{
			return _attr;
		}
		Hashtable _attr = null;
        string _srcValue = null;

		/// <summary>
		/// Keeps the separator group in step with the format choice after the constructor's initial
		/// setting.
		/// </summary>
		private void rdNumber_CheckedChanged(object sender, System.EventArgs e)
		{
			groupBox1.Enabled = rdNumber.Checked;
		}

	}
}
