/*
 * Runs a modal dialog that collects options for importing a CSV file: the text encoding, whether
 * the file is read as a table or as a record, whether its first row holds headings, and which rows
 * to map. The constructor fills the encoding combo and then analyzes the file with the selected
 * encoding. The Hashtable returned by that analysis decides which heading option is allowed and
 * which warning is shown. Changing the encoding runs the analysis again, and each change of
 * content type, range or headings refreshes the heading checkbox and the warning. The public
 * fields and controls expose the chosen options.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using TelleRia;


namespace ContentViewer
{
	/// <summary>
	/// Options dialog for importing a CSV file.
	/// </summary>
	public class frmCSVOptions : System.Windows.Forms.Form
	{
        /// <summary>
        /// Maps each display name in the combo to its code page number. The separator line goes
        /// into the combo only and never gets an entry here, which is what AdjustEncodingIndex
        /// tests for.
        /// </summary>
        public Hashtable encNumbers = new Hashtable(); // aEncName => int
        private string csvPath = null;
        /// <summary>
        /// Space-separated code page numbers that are always offered first. AddAllEncodings skips
        /// these numbers so they are not listed twice.
        /// </summary>
        private string defaultEncs = "1252 65001 20127 10000 28591 850";   

		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblEncoding;
		public System.Windows.Forms.ComboBox cmbEncoding;

        public System.Windows.Forms.RadioButton rdRecord;
        public System.Windows.Forms.RadioButton rdTable; 
        private System.Windows.Forms.Button btnRange;
        private System.Windows.Forms.GroupBox grpRange;
        public System.Windows.Forms.RadioButton rdRows;
        public System.Windows.Forms.RadioButton rdAll;
        
		private System.Windows.Forms.GroupBox grpCSVContent;
        private System.Windows.Forms.Button btnAllEncodings;
        public System.Windows.Forms.CheckBox chkHeadings;

        private System.Windows.Forms.Label lblTooMany;
        private System.Windows.Forms.Label lblChoose;
        private System.Windows.Forms.PictureBox pictWarning;
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Result of the last AnalyzeCSV run. The keys read here are nr_rows, nr_cols, nr_fields,
        /// nr_headings and last_full_row, plus empty_headings, dupl_headings and diff_row_length,
        /// which are tested only for presence.
        /// </summary>
        Hashtable property = null;
        /// <summary>
        /// The row and column counts start from the analysis and are replaced by the counts from
        /// the range dialog's conversion.
        /// </summary>
        public int nrRows = 0, nrCols = 0;
        public int from = 0, to = 0;

        /// <summary>
        /// Encoding and headings setting of the last conversion done in the range dialog.
        /// btnRange_Click compares against these to decide whether to convert again.
        /// </summary>
        int lastUsedEncoding = 0;
        bool lastUsedHeadings = false;

        /// <summary>
        /// Combo text right after filling, which is the first encoding added. It is the fallback
        /// when the combo text is not a known encoding.
        /// </summary>
        string defaultEncName = null;

	    public frmCSVOptions(string aCSVPath)
		{
			InitializeComponent();
            
			csvPath = aCSVPath;
            AddStoredEncodings();
            defaultEncName = cmbEncoding.Text;

            // GetEncodingNumber needs the combo text to be a key of encNumbers, so
            // AddStoredEncodings must run before this call.
            property = PelnoFenCode.AnalyzeCSV(csvPath, GetEncodingNumber());
            
            nrRows = (int)property["nr_rows"];            
            nrCols = (int)property["nr_cols"];

            // Starts as table, all rows and headings on. UpdateChkHeading then clears the headings
            // box if the analysis rules headings out.
            rdTable.Checked = rdAll.Checked = chkHeadings.Checked = true;
            // Stays disabled until a partial range is picked in btnRange_Click.
            rdRows.Enabled = false;
            UpdateChkHeading();
            UpdateWarning();

            // For an Excel sheet path the encoding controls are disabled and the first encoding
            // stays selected.
            if (PelnoFenCode.IsExcelSheetPath(aCSVPath)) cmbEncoding.Enabled = btnAllEncodings.Enabled = lblEncoding.Enabled = false;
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

		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmCSVOptions));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cmbEncoding = new System.Windows.Forms.ComboBox();
            this.lblEncoding = new System.Windows.Forms.Label();
            this.rdRecord = new System.Windows.Forms.RadioButton();
            this.rdTable = new System.Windows.Forms.RadioButton();
            this.grpCSVContent = new System.Windows.Forms.GroupBox();
            this.grpRange = new System.Windows.Forms.GroupBox();
            this.btnRange = new System.Windows.Forms.Button();
            this.rdRows = new System.Windows.Forms.RadioButton();
            this.rdAll = new System.Windows.Forms.RadioButton();
            this.btnAllEncodings = new System.Windows.Forms.Button();
            this.chkHeadings = new System.Windows.Forms.CheckBox();
            this.pictWarning = new System.Windows.Forms.PictureBox();
            this.lblChoose = new System.Windows.Forms.Label();
            this.lblTooMany = new System.Windows.Forms.Label();
            this.grpCSVContent.SuspendLayout();
            this.grpRange.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnOk.Location = new System.Drawing.Point(84, 328);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(90, 27);
            this.btnOk.TabIndex = 80;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(204, 328);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 27);
            this.btnCancel.TabIndex = 90;
            this.btnCancel.Text = "Cancel";
            // 
            // cmbEncoding
            // 
            this.cmbEncoding.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.cmbEncoding.Location = new System.Drawing.Point(104, 32);
            this.cmbEncoding.Name = "cmbEncoding";
            this.cmbEncoding.Size = new System.Drawing.Size(238, 24);
            this.cmbEncoding.TabIndex = 2;
            this.cmbEncoding.SelectedIndexChanged += new System.EventHandler(this.cmbEncoding_SelectedIndexChanged);
            this.cmbEncoding.Leave += new System.EventHandler(this.cmbEncoding_Leave);
            // 
            // lblEncoding
            // 
            this.lblEncoding.Location = new System.Drawing.Point(32, 32);
            this.lblEncoding.Name = "lblEncoding";
            this.lblEncoding.Size = new System.Drawing.Size(72, 24);
            this.lblEncoding.TabIndex = 1;
            this.lblEncoding.Text = "&encoding:";
            this.lblEncoding.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // rdRecord
            // 
            this.rdRecord.Location = new System.Drawing.Point(16, 56);
            this.rdRecord.Name = "rdRecord";
            this.rdRecord.Size = new System.Drawing.Size(72, 24);
            this.rdRecord.TabIndex = 11;
            this.rdRecord.Text = "&record";
            // 
            // rdTable
            // 
            this.rdTable.Location = new System.Drawing.Point(16, 24);
            this.rdTable.Name = "rdTable";
            this.rdTable.Size = new System.Drawing.Size(56, 24);
            this.rdTable.TabIndex = 10;
            this.rdTable.Text = "&table";
            this.rdTable.CheckedChanged += new System.EventHandler(this.rdTable_CheckedChanged);
            // 
            // grpCSVContent
            // 
            this.grpCSVContent.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.grpCSVContent.Controls.Add(this.rdRecord);
            this.grpCSVContent.Controls.Add(this.rdTable);
            this.grpCSVContent.Location = new System.Drawing.Point(32, 128);
            this.grpCSVContent.Name = "grpCSVContent";
            this.grpCSVContent.Size = new System.Drawing.Size(104, 96);
            this.grpCSVContent.TabIndex = 10;
            this.grpCSVContent.TabStop = false;
            this.grpCSVContent.Text = "CSV content";
            // 
            // grpRange
            // 
            this.grpRange.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.grpRange.Controls.Add(this.btnRange);
            this.grpRange.Controls.Add(this.rdRows);
            this.grpRange.Controls.Add(this.rdAll);
            this.grpRange.Location = new System.Drawing.Point(168, 176);
            this.grpRange.Name = "grpRange";
            this.grpRange.Size = new System.Drawing.Size(176, 120);
            this.grpRange.TabIndex = 20;
            this.grpRange.TabStop = false;
            this.grpRange.Text = "mapping range";
            // 
            // btnRange
            // 
            this.btnRange.Location = new System.Drawing.Point(32, 80);
            this.btnRange.Name = "btnRange";
            this.btnRange.Size = new System.Drawing.Size(128, 23);
            this.btnRange.TabIndex = 21;
            this.btnRange.Text = "&Select";
            this.btnRange.Click += new System.EventHandler(this.btnRange_Click);
            // 
            // rdRows
            // 
            this.rdRows.Location = new System.Drawing.Point(16, 56);
            this.rdRows.Name = "rdRows";
            this.rdRows.Size = new System.Drawing.Size(152, 24);
            this.rdRows.TabIndex = 20;
            this.rdRows.Text = "r&ows ...";
            // 
            // rdAll
            // 
            this.rdAll.Location = new System.Drawing.Point(16, 24);
            this.rdAll.Name = "rdAll";
            this.rdAll.Size = new System.Drawing.Size(56, 24);
            this.rdAll.TabIndex = 18;
            this.rdAll.Text = "a&ll";
            this.rdAll.CheckedChanged += new System.EventHandler(this.rdAll_CheckedChanged);
            // 
            // btnAllEncodings
            // 
            this.btnAllEncodings.Location = new System.Drawing.Point(64, 72);
            this.btnAllEncodings.Name = "btnAllEncodings";
            this.btnAllEncodings.Size = new System.Drawing.Size(128, 23);
            this.btnAllEncodings.TabIndex = 5;
            this.btnAllEncodings.Text = "&All encodings";
            this.btnAllEncodings.Click += new System.EventHandler(this.btnAllEncodings_Click);
            // 
            // chkHeadings
            // 
            this.chkHeadings.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.chkHeadings.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.chkHeadings.Location = new System.Drawing.Point(168, 128);
            this.chkHeadings.Name = "chkHeadings";
            this.chkHeadings.Size = new System.Drawing.Size(136, 48);
            this.chkHeadings.TabIndex = 14;
            this.chkHeadings.Text = "&headings";
            this.chkHeadings.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.chkHeadings.CheckedChanged += new System.EventHandler(this.chkHeadings_CheckedChanged);
            // 
            // pictWarning
            // 
            this.pictWarning.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.pictWarning.Image = ((System.Drawing.Image)(resources.GetObject("pictWarning.Image")));
            this.pictWarning.Location = new System.Drawing.Point(32, 240);
            this.pictWarning.Name = "pictWarning";
            this.pictWarning.Size = new System.Drawing.Size(32, 32);
            this.pictWarning.TabIndex = 91;
            this.pictWarning.TabStop = false;
            // 
            // lblChoose
            // 
            this.lblChoose.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblChoose.Location = new System.Drawing.Point(72, 240);
            this.lblChoose.Name = "lblChoose";
            this.lblChoose.Size = new System.Drawing.Size(80, 40);
            this.lblChoose.TabIndex = 92;
            this.lblChoose.Text = "choose table";
            // 
            // lblTooMany
            // 
            this.lblTooMany.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblTooMany.Location = new System.Drawing.Point(24, 280);
            this.lblTooMany.Name = "lblTooMany";
            this.lblTooMany.Size = new System.Drawing.Size(128, 23);
            this.lblTooMany.TabIndex = 93;
            this.lblTooMany.Text = "(too many fields)";
            this.lblTooMany.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // frmCSVOptions
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(376, 380);
            this.Controls.Add(this.lblTooMany);
            this.Controls.Add(this.lblChoose);
            this.Controls.Add(this.pictWarning);
            this.Controls.Add(this.chkHeadings);
            this.Controls.Add(this.lblEncoding);
            this.Controls.Add(this.cmbEncoding);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.grpCSVContent);
            this.Controls.Add(this.btnAllEncodings);
            this.Controls.Add(this.grpRange);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(10000, 408);
            this.MinimumSize = new System.Drawing.Size(384, 408);
            this.Name = "frmCSVOptions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TelleRia - CSV options";
            this.grpCSVContent.ResumeLayout(false);
            this.grpRange.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Returns null for any text that cannot be converted to an integer or that
        /// Encoding.GetEncoding rejects, so callers can drop it without an error.
        /// </summary>
        private string GetEncName(string aEncNumber)
        /* Return the name of the specified encoding. */
        {
            PelnoFenUtils.Assert(aEncNumber != null);
            try
            {
                Encoding vEnc = Encoding.GetEncoding(Convert.ToInt32(aEncNumber));
                /* Encoding might be an integer code page */
                return vEnc.EncodingName;
            }
            catch
            {
                return null;
            }
        }

        private void AddEncodingToCombo(string aEncName, string aEncNumber)
        /* Add an encoding to both the combo and the hash. */
        {
            PelnoFenUtils.Assert(aEncName != null);
            PelnoFenUtils.Assert(aEncNumber != null);
            cmbEncoding.Items.Add(aEncName);
            // A duplicate name overwrites its number here while the combo gets a second item.
            encNumbers[aEncName] = Convert.ToInt32(aEncNumber);
            // The first encoding added becomes the selection while the combo is still empty.
            if (PelnoFenUtils.IsEmpty(cmbEncoding.Text)) cmbEncoding.Text = aEncName;
        }

        public int GetEncodingNumber()
        /* Get the current encoding */
        {
            // The combo text must be a key of encNumbers, because unboxing a missing entry's null
            // to int throws.
            return (int)encNumbers[cmbEncoding.Text];
        }

        private void AddDefaultEncodings()
        {
            // Clearing both collections together keeps the combo and the hash in step.
            cmbEncoding.Items.Clear();
            encNumbers.Clear();
            foreach (string vEncNumber in defaultEncs.Split(' '))
            {
                string vEncName = GetEncName(vEncNumber);
                if (vEncName != null) AddEncodingToCombo(vEncName, vEncNumber);
            }
        }

        private void AddStoredEncodings()
        /* Add the default and the stored encodings to the combo. */
        {
            AddDefaultEncodings();

            // Only numbers that resolve are collected here and written back at the end, so
            // unusable entries are pruned from Settings.Encodings.
            string vEncNumbersStored = "";
            string vEncNumbers = PelnoFenUtils.StringNZ(Settings.Encodings);

            // The separator is added only when something is stored. It has no hash entry.
            if (!vEncNumbers.Equals("")) cmbEncoding.Items.Add("----------------");

            // Example: an empty setting splits into one empty string, Convert.ToInt32 fails on it,
            // GetEncName returns null, and nothing is added.
            foreach (string vEncNumber in vEncNumbers.Split(' '))
            {
                string vEncName = GetEncName(vEncNumber);
                if (vEncName != null)
                {
                    AddEncodingToCombo(vEncName, vEncNumber);
                    vEncNumbersStored = vEncNumbersStored + " " + vEncNumber;
                }
            }
            Settings.Encodings = vEncNumbersStored.Trim();
        }

        private void AddAllEncodings()
        /* Add all encodings to the combo. */
        {
            AddDefaultEncodings();
            cmbEncoding.Items.Add("----------------");

            string[] vDefaults = defaultEncs.Split(' ');
            Hashtable vDefaultsHash = new Hashtable();
            foreach (string vEnc in vDefaults) vDefaultsHash[vEnc] = "";

            // SortedList is keyed by encoding name, so the appended encodings appear in
            // alphabetical order.
            SortedList vEncs = new SortedList();
            string vEncNumbersStored = "";

            // Probes every number from 1 to 65535, which is slow; btnAllEncodings_Click shows a
            // wait cursor for this.
            for (int vEncNumber = 1; vEncNumber <= 65535; vEncNumber++)
            {

                string vEnc = vEncNumber.ToString();
                if (vDefaultsHash[vEnc] != null) continue;
                string vEncName = GetEncName(vEnc);
                if (vEncName != null) vEncs.Add(vEncName, vEnc);
            }

            for (int vEncIndex = 0; vEncIndex < vEncs.Count; vEncIndex++)
            {
                string vEncNumber = (string)vEncs.GetByIndex(vEncIndex);
                AddEncodingToCombo((string)vEncs.GetKey(vEncIndex), vEncNumber);
                vEncNumbersStored = vEncNumbersStored + " " + vEncNumber;
            }
            // The full list becomes the stored list, so the next AddStoredEncodings shows all of
            // these encodings.
            Settings.Encodings = vEncNumbersStored.Trim();
        }

        /// <summary>
        /// Returns null when headings are allowed, otherwise the reason text shown on the checkbox.
        /// </summary>
        private string CanHaveHeadings(Hashtable aProp, bool aTable)
        /* Return why the file cannot have headings */
        {
            PelnoFenUtils.Assert(aProp != null);
            int vHeadings = (int)aProp["nr_headings"];
            // Example: nr_headings 3 with nr_cols 5 gives "empty strings". In record mode,
            // last_full_row 3 gives "too many rows"; table mode skips that check.
            if (vHeadings == 0 || vHeadings < (int)aProp["nr_cols"] || aProp["empty_headings"] != null) return "empty strings";
            else if (aProp["dupl_headings"] != null) return "duplicate strings";
            else if (aTable) return null;
            else if ((int)aProp["last_full_row"] > 2) return "too many rows";
            else return null;
        }

        private bool ShouldChooseTable(Hashtable aProp, bool aHeadings)
        /* Should we ask user to select as table? */
        {
            PelnoFenUtils.Assert(aProp != null);
            int vFields = (int)aProp["nr_fields"];
            if (aHeadings) vFields -= (int)aProp["nr_headings"];
            // True when there are more than 50 fields and at least twice as many as nr_cols.
            // Example: 120 fields minus 10 headings leaves 110; with nr_cols 40, 110 is at least
            // 80, so true; with nr_cols 60, 110 is less than 120, so false.
            return vFields > 50 && !(vFields < 2 * (int)aProp["nr_cols"]);
        }

        private bool ShouldSelectRange(Hashtable aProp)
        /* Should we ask user to select a mapping range? */
        {
            PelnoFenUtils.Assert(aProp != null);
            return (int)aProp["nr_rows"] > 100;
        }

        private void UpdateChkHeading()
        {
            // Does nothing while no analysis result exists yet.
            if (property == null) return;
            string vWhy = CanHaveHeadings(property, rdTable.Checked);
            chkHeadings.Enabled = vWhy == null;
            // Unchecking keeps a disabled box from still reporting headings.
            if (!chkHeadings.Enabled) chkHeadings.Checked = false;
            chkHeadings.Text = vWhy == null ? "&headings" : "no headings (" + vWhy + ")";
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            string vWarnings = "";
            if (rdTable.Checked)
            {
                // The range warning applies only when "all" is chosen and there are more than 100
                // rows.
                if (rdAll.Checked && ShouldSelectRange(property))
                    vWarnings += "There are many lines in the table, you should select a mapping range.\n";
                if (property["diff_row_length"] != null)
                    vWarnings += "The table lines contain different numbers of cells.\n";
            }
            else if (ShouldChooseTable(property, chkHeadings.Checked))
                vWarnings += "There are many fields and lines, looks like this should be a table file.\n";

            if (!vWarnings.Equals(""))
            {
                DialogResult vResult = MessageBox.Show(this,
                    "Warnings:\n\n" + vWarnings + "\nPress OK to ignore warnings, Cancel to return to the CSV options dialog.",
                    ApplicationSettings.getMessageBoxTitle(),
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Warning);
                // Cancel returns without setting DialogResult, so the options dialog stays open.
                if (vResult == DialogResult.Cancel) return;
            }

            // Setting DialogResult closes the modal dialog with OK.
            this.DialogResult = DialogResult.OK;
        }

        private void UpdateWarning()
        {
            if (property == null) return;
            // Everything is shown by default and the last branch hides it again. The table
            // suggestion takes priority over the range suggestion.
            pictWarning.Visible = lblChoose.Visible = lblTooMany.Visible = true;

            if (!rdTable.Checked && ShouldChooseTable(property, chkHeadings.Checked))
            {
                // The table warning sits left-aligned under the content group.
                pictWarning.Left = grpCSVContent.Left;
                lblChoose.Left = pictWarning.Right + 4;
                lblChoose.TextAlign = ContentAlignment.TopLeft;
                lblTooMany.TextAlign = ContentAlignment.TopCenter;
                lblChoose.Text = "choose\ntable";
                lblTooMany.Text = "(too many fields)";
            }
            else if (rdAll.Checked && ShouldSelectRange(property))
            {
                // The range warning is right-aligned beside the range group, and the table warning
                // sits at the left under the content group.
                pictWarning.Left = lblTooMany.Right - pictWarning.Width;
                lblChoose.Left = pictWarning.Left - lblChoose.Width - 4;
                lblChoose.TextAlign = lblTooMany.TextAlign = ContentAlignment.TopRight;
                lblChoose.Text = "select\nrange";
                lblTooMany.Text = "(too many rows)";
            }
            else pictWarning.Visible = lblChoose.Visible = lblTooMany.Visible = false;
        }

        private void rdTable_CheckedChanged(object sender, System.EventArgs e)
        {
            // The mapping range only matters in table mode.
            grpRange.Enabled = rdTable.Checked;
            UpdateChkHeading();
            UpdateWarning();
        }

        private void rdAll_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateWarning();
        }

        private void btnRange_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The current from and to values are passed in as the starting range.
                frmTableCSVMappingRange vFormRange = new frmTableCSVMappingRange(nrRows, from, to);
                int vEncoding = (int)encNumbers[cmbEncoding.Text];

                // Conversion is requested only when there is no row count yet or the encoding or
                // headings differ from the last conversion. Otherwise SetConvertCSVTable is not
                // called.
                if (nrRows == 0 
                    || !vEncoding.Equals(lastUsedEncoding)
                    || lastUsedHeadings != chkHeadings.Checked
                    )
                    vFormRange.SetConvertCSVTable(csvPath, vEncoding, chkHeadings.Checked);
                DialogResult vResult = vFormRange.ShowDialog(this);

                // Counts and last-used settings are updated whenever a conversion result exists,
                // even if the range dialog was cancelled.
                if (vFormRange.InfoCSVTableConverted() != null)
                {
                    Hashtable vInfo = vFormRange.InfoCSVTableConverted();
                    nrRows = (int)vInfo["nr_rows"];
                    nrCols = (int)vInfo["nr_cols"];
                    lastUsedEncoding = vEncoding;
                    lastUsedHeadings = chkHeadings.Checked;
                }

                if (vResult == DialogResult.OK)
                {
                    // Non-numeric text makes Convert.ToInt32 throw, which the catch below passes
                    // to TreatException.
                    int vFrom = Convert.ToInt32(vFormRange.txtFrom.Text.Trim()), vTo = Convert.ToInt32(vFormRange.txtTo.Text.Trim());
                    // Example: with nrRows 250, picking 1 to 250 selects "all", while 1 to 100
                    // enables and checks "rows 1 to 100".
                    if (vFrom == 1 && vTo == nrRows) rdAll.Checked = true;
                    else
                    {
                        from = vFrom;
                        to = vTo;
                        rdRows.Enabled = rdRows.Checked = true;
                        rdRows.Text = "rows " + from.ToString() + " to " + to.ToString();
                    }
                }
            }
            catch (Exception vException) { PelnoFenUtils.TreatException(vException, this); }
        }

        private void btnAllEncodings_Click(object sender, System.EventArgs e)
        {
            // The wait cursor covers the long scan in AddAllEncodings.
            Cursor.Current = Cursors.WaitCursor;
            AddAllEncodings();
        }
        private void AdjustEncodingIndex()
        {
            // Restores a valid name when the text is the separator line or a typed name that is
            // not in the hash.
            if (encNumbers[cmbEncoding.Text] == null) cmbEncoding.Text = defaultEncName != null ? defaultEncName : (string)cmbEncoding.Items[0];
        }

        private void cmbEncoding_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            AdjustEncodingIndex();
            // The analysis depends on the encoding, so the file is analyzed again before the
            // controls are refreshed.
            property = PelnoFenCode.AnalyzeCSV(csvPath, GetEncodingNumber());
            UpdateChkHeading();
            UpdateWarning();

        }

        private void cmbEncoding_Leave(object sender, System.EventArgs e)
        {
            // Resetting an unknown typed name on leaving lets later GetEncodingNumber calls find a
            // key.
            AdjustEncodingIndex();
        }

        private void chkHeadings_CheckedChanged(object sender, System.EventArgs e)
        {
            // Headings change the field count used by ShouldChooseTable, so the warning may
            // change.
            UpdateWarning();
        }
    }
}
