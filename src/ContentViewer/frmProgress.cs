/*
 * Shows migration progress in a dialog and gathers each file's errors and warnings into text that
 * is written as a log file in the destination directory. Reporting runs in a cycle:
 * SetErrorReportContext sets the current mapping label and, for columns, a record number.
 * ReportError and ReportWarning file messages under that label in two hashtables. EndFile then
 * folds the hashtables into the running errors and warnings strings, rewrites the log through
 * OutputProblems and resets the context for the next file. Cancel and Cancel_Click end in
 * Interrupt, which sets interrupted and signals workerEnded. The progress handlers re-run
 * themselves on the UI thread with Invoke when the form is visible.
 */
namespace ContentViewer 
{
    using System;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.IO;
    using System.Threading;
    using System.Text;
    using TelleRia;
    /// <summary>
    /// Summary description for frmProgress.
    /// </summary>
    public class frmProgress : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set by Cancel(aExc); stays null when the cancel came from the user or from Terminate.
        /// </summary>
        public Exception exception = null;
        public Exception cannotCloseDocExc = null;
        public bool terminated = false;  // interrompe thread-ul principal
        /// <summary>
        /// Once true, Cancel and Cancel_Click return at once and ReportError drops new errors.
        /// </summary>
        public bool interrupted = false; // indica interruperea thread-ului principal
        /// <summary>
        /// AutoResetEvent: each Set releases one waiter and then the event resets itself.
        /// </summary>
        public AutoResetEvent workerEnded = new AutoResetEvent(false); // semnaleaza terminarea thread-ului de migrare
        /// <summary>
        /// Cancel sets this before running Cancel_Click, so programmatic cancels skip the Yes/No
        /// confirmation.
        /// </summary>
        private bool calledFromCancel = false; // pentru ca eventul / functia Cancel_Click este generata si atunci cand se inchide fereastra sau se apasa Escape

        private System.Windows.Forms.Label lblSrcDir;
        public System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblDestDir;
        private System.Windows.Forms.Label lblPosForFile;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.PictureBox pictWarning;
        private System.Windows.Forms.PictureBox pictError;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblStatusValue;
        private System.Windows.Forms.Label lblMTPL;
        private System.Windows.Forms.TextBox lblSourceName;
        private System.Windows.Forms.TextBox lblDestinationName;
        private System.Windows.Forms.TextBox lblMTPLName;

        /// <summary>
        /// Counted in EndFile: nrFiles counts every call, and the other two count files whose
        /// hashtable held at least one key.
        /// </summary>
        public int nrFilesWithErrors = 0;
        public int nrFilesWithWarnings = 0;
        public int nrFiles = 0;
        /// <summary>
        /// Running text for all files; each file with problems adds one section built by
        /// AddErrsWrns.
        /// </summary>
        public string errors = "";
        public string warnings = "";
        /// <summary>
        /// Keyed by the current mapping label, with "" used for messages reported before any
        /// context is set; the values are ArrayLists of message strings, and EndFile clears both
        /// hashtables.
        /// </summary>
        public Hashtable _errors = new Hashtable();
        public Hashtable _warnings = new Hashtable();
        /// <summary>
        /// Label built by SetErrorReportContext, e.g. "field mapping: title -&gt; Title"; EndFile
        /// resets it to "".
        /// </summary>
        private string mapping = "";
        private string mappingType = "";
        /// <summary>
        /// Record number put in front of Column messages; 0 means no prefix.
        /// </summary>
        private int nrLine = 0;
        private string destDir = null; // daca null, se calculeaza ca Path.GetDirectoryName(destination) - mai ales daca e setat dupa constructor
        /// <summary>
        /// Reader opened on the log after each write; it is closed before the next rewrite and in
        /// Dispose.
        /// </summary>
        public StreamReader logFile = null;

        private System.Windows.Forms.ProgressBar pgbProgress;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label crtFile;
        private System.Windows.Forms.Label crtFileNr;

        private void Interrupt()
        {
            // interrupted is set before workerEnded is signalled, so code released by the event
            // can already check it.
            interrupted = true; 
            workerEnded.Set();
        }
        public void Cancel(Exception aExc)
        {
            // Repeated cancels after an interrupt do nothing.
            if (interrupted)
                return;
            exception = aExc;
            calledFromCancel = true;
            // When the form is visible, Invoke runs Cancel_Click on the UI thread, because it sets
            // DialogResult.
            if (this.Visible)
                this.Invoke( new EventHandler( Cancel_Click ) );
            else
                Cancel_Click(null, null);
        }
        public void Cancel()
        {
            Cancel(null);
        }
        public void Terminate()
        {
            // terminated is set first, then the cancel runs without a confirmation.
            terminated = true;
            Cancel();
        }
        public void Cancel_Click(object sender, System.EventArgs e) 
        {
            // btnCancel.DialogResult is Cancel, and the button applies it before raising Click, so
            // it is reset here; otherwise a "No" answer would still close the dialog. Escape
            // reaches here through CancelButton.
            DialogResult = DialogResult.None;
            if (interrupted)
                return;
            if (!calledFromCancel)
            {
                DialogResult dr = MessageBox.Show("Are you sure you want to cancel the migration ?", ApplicationSettings.getMessageBoxTitle(),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr != DialogResult.Yes)
                    return;
            }
            // Cancel is set only after confirmation or when called through Cancel.
            DialogResult = DialogResult.Cancel;
            Interrupt();
        }

        // sets errors (aErrWrn == errors) or warnings (aErrWrn == warnings) string for 1 file and adds to it to
        // the error/warnings that were reported related to that file before
        // addErrsWrns are adaugate ca string pentru ca apoi sa se faca logging la ele destul de rar (fisierele de log pot
        // fi multe);
        // aFileName este MigrationFolder-relative pt. ca altfel pot fi foarte lungi
        private string AddErrsWrns(string aErrWrn, string aFileName, Hashtable aErrWrnHash)
        {
            // Example: the hash {"": ["t"], "field mapping: a -> b": ["v"]} for file x.html
            // appends "\n-----...\n\nfile: x.html\n\n    t\n\nfield mapping: a -> b\n    v\n". The
            // global list comes first, and the other keys follow in Hashtable order, which is
            // unspecified.
            PelnoFenUtils.Assert(aErrWrn != null);
            PelnoFenUtils.Assert(aFileName != null);
            PelnoFenUtils.Assert(aErrWrnHash != null);
            // A file with no messages adds no section.
            if (aErrWrnHash.Count == 0)
                return aErrWrn;
            aErrWrn += "\n--------------------------------------------------" + "\n\nfile: " + aFileName + "\n";
            ArrayList errWrnAL = (ArrayList)aErrWrnHash[""]; // mesajele "globale" - de ex. reasezare tabel
            if (errWrnAL != null)
            {
                foreach (string err in errWrnAL)
                    aErrWrn += "\n    " + err;
                // The removal happens before the foreach over Keys, so the hashtable is not
                // changed while it is being enumerated.
                aErrWrnHash.Remove(""); // ca sa nu apara de 2 ori
                aErrWrn += "\n";
            }
            foreach (object key in aErrWrnHash.Keys) // pentru fiecare tip de mapping - element, pluriel, colonne
            {
                aErrWrn += "\n" + (string)key;
                errWrnAL = (ArrayList)aErrWrnHash[key];
                foreach (string err in errWrnAL)
                    aErrWrn += "\n    " + err;
                aErrWrn += "\n";                
            }
            return aErrWrn;
        }
        
        /// <summary>
        /// Should be called at the end of each file migration
        /// </summary>
        /// <param name="aFileName">File name (no path)</param>
        public void  EndFile(string aFileName, IMigrationPattern aMTPL) 
        {
            PelnoFenUtils.Assert(aFileName != null);
            PelnoFenUtils.Assert(aMTPL != null);
            if (aMTPL.SourceIsTableCSV) // fisierul .csv migrat este langa cel .html destinatie, dar cu nume precum cel sursa .csv
                aFileName = Path.GetFileNameWithoutExtension(aFileName) + PelnoFenCode.GetExtension(aMTPL.HtmlFilePath);
            nrFiles++;
            // The counts are taken before the hashtables are folded in and cleared below.
            if (_errors.Count > 0)
                nrFilesWithErrors++;
            if (_warnings.Count > 0)
                nrFilesWithWarnings++;
            errors = AddErrsWrns(errors, aFileName, _errors);
            warnings = AddErrsWrns(warnings, aFileName, _warnings);
            try
            {
                // Exceptions are swallowed here, so a log write failure does not stop the file
                // loop.
                OutputProblems();
            }
            catch // exceptiile se prind in Worker pe etapa OutputProblems()
            {
            }
            // With mapping reset to "", messages reported before the next SetErrorReportContext go
            // to the file's global section.
            _errors.Clear();
            _warnings.Clear(); // ca sa nu se mai repete la fisierul urmator (eroarea/warning-ul era chiar in MTPL)
            mapping = "";
            mappingType = "";
            nrLine = 0;
        }
        
        /// <summary>
        /// Should be called after each migrated file, because when creating the .txt file at the end of each migration,
        /// the ListView will already be updated. Also, writes errors and warnings into the log file. Throws exceptions.
        /// </summary>
        public void OutputProblems()
        {
            // Rewrites the whole log from the running strings each time (append is false) rather
            // than adding to it. Nothing is written while no file has errors or warnings, and I/O
            // exceptions propagate to the caller.
            PelnoFenUtils.Assert(destDir != null);
            string allLogging = "";
            if (nrFilesWithErrors > 0)
                allLogging += "\nERRORS:\n" + errors + "\n";
            if (nrFilesWithWarnings > 0)
                allLogging += "\n\n\nWARNINGS:\n" + warnings + "\n";
            if (!allLogging.Equals(""))
            {
                // The open reader holds the log file, so it is closed before the file is
                // overwritten.
                if (logFile != null)
                    logFile.Close();
                string fileName = destDir + "\\TelleRiaMigrationLog.txt";
                StreamWriter tw = new StreamWriter(fileName, false, System.Text.Encoding.UTF8);
                tw.Write(allLogging.Replace("\n", "\r\n"));
                tw.Close();
                // The reader is left open on the new log for later use and is closed by the next
                // rewrite or by Dispose.
                logFile = new StreamReader(fileName);
            }
        }

        // se cheama numai in thread-ul principal
        // cu signal-us sa nu se faca update-ul in thread-ul Worker - devine prea complicat
        private void UpdateStatus(object sender, System.EventArgs e)
        {
            // Errors take precedence over warnings; with neither, the label keeps "OK" from the
            // constructor and both icons stay hidden.
            if (nrFilesWithErrors > 0)
            {
                pictError.Show();
                pictWarning.Hide();
                lblStatusValue.Text = "errors in " + nrFilesWithErrors.ToString() + " files";
            }
            else if (nrFilesWithWarnings > 0)
            {
                pictWarning.Show();
                pictError.Hide();
                lblStatusValue.Text = "warnings in " + nrFilesWithWarnings.ToString() + " files";
            }
        }

        // aici nu am o functie ca ReportError, ReportWarning ca sa pot sa stochez optim (numai 3 string-uri, nu
        // mixt: aMessage si ce e in mapping)
        public void SetErrorReportContext(string aSrcField, string aDestField, string aTSVType)
        {
            // Example: "field_title", "Title" with a Field type gives "field mapping: title ->
            // Title". Other sources use elements 0 and 2 of GetRectableElements, and element 1
            // only for Column. Only Column and Field are accepted.
            PelnoFenUtils.Assert(aSrcField != null);
            PelnoFenUtils.Assert(aDestField != null);
            TSVType type = MigrationPattern.TSVTypeFromString(aTSVType);
            PelnoFenUtils.Assert(type == TSVType.Column || type == TSVType.Field); 
            mappingType = type.ToString();
            mapping = mappingType.ToLower() + " mapping: ";
            if (aSrcField.StartsWith("field_"))
                mapping += aSrcField.Substring("field_".Length);
            else
            {
                string[] rt = MigrationPattern.GetRectableElements(aSrcField);
                mapping += "recordtable " + rt[0];
                if (type == TSVType.Column)
                    mapping += " record no. " + rt[1];
                mapping += " field " + rt[2];
            }
            mapping += " -> " +  aDestField;
            // A new mapping context starts without a record number.
            nrLine = 0;
        }
        
        public void SetErrorReportContext(int aRecordNr)
        {
            // Needs a Column context set earlier; the number must be positive because 0 means "no
            // record number".
            PelnoFenUtils.Assert(mappingType.Equals("Column")); // se cheama numai din
            // ImportColumns
            PelnoFenUtils.Assert(aRecordNr > 0);
            nrLine = aRecordNr;
        }

        private string ErrWrnWithRecNr(string aErrWrn)
        {
            // Example: with mappingType "Column", nrLine 3 and "bad date", the result is "record
            // no. 3: bad date".
            if (!mappingType.Equals("Column"))
                return aErrWrn;
            else if (nrLine == 0)
                return aErrWrn;
            else
                return "record no. " + nrLine.ToString() + ": " + aErrWrn;
        }

        public void ReportError(string aError)
        {
            PelnoFenUtils.Assert(aError != null);
            if (interrupted)
                return;
            // The list for the current mapping is created on first use.
            if (_errors[mapping] == null)
                _errors[mapping] = new ArrayList();
            ((ArrayList)_errors[mapping]).Add(ErrWrnWithRecNr(aError));
        }

        public void ReportWarning(string aWarning)
        {
            PelnoFenUtils.Assert(aWarning != null);
            // Unlike ReportError, this does not check interrupted, so warnings are still recorded
            // after an interrupt.
            if (_warnings[mapping] == null)
                _warnings[mapping] = new ArrayList();
            ((ArrayList)_warnings[mapping]).Add(ErrWrnWithRecNr(aWarning));
        }

        public frmProgress(Form aOwner, string aSrc, string aDest, string aMTPL)
        {
            InitializeComponent();
            PelnoFenUtils.Assert(aDest != null);
            PelnoFenUtils.Assert(aMTPL != null);

            Owner = aOwner;
            // Taken as a directory; SetDestination or SetForFileMigration can replace it later.
            destDir = aDest;
            // A null source is shown as empty text.
            lblSourceName.Text =  aSrc == null ? "" : aSrc;
            lblDestinationName.Text = aDest;
            lblMTPLName.Text = aMTPL;
            lblStatusValue.Text = "OK";
            toolTip1.SetToolTip(lblSourceName, aSrc);
            toolTip1.SetToolTip(lblDestinationName, aDest);
            toolTip1.SetToolTip(lblMTPLName, aMTPL);

            pictWarning.Hide();
            pictError.Hide();
            // Centres the dialog on its owner, then clamps it to the owner's parent size, or to
            // the screen working area when there is no parent, with 0 as the lower bound. Example:
            // owner X=100, Width=400 and dialog Width=500 give x=50; with maxWidth 520,
            // 50+500>520, so x=20.
            if (Owner != null)
            {
                StartPosition = FormStartPosition.Manual;
                int x = Owner.Location.X + (Owner.Width - this.Width) / 2;
                int y = Owner.Location.Y + (Owner.Height - this.Height) / 2;
                Rectangle r = Screen.GetWorkingArea(this);
                int maxWidth = Owner.Parent == null ? r.Width : Owner.Parent.Width;
                int maxHeight = Owner.Parent == null ? r.Height : Owner.Parent.Height;
                if (x + this.Width > maxWidth)
                    x = maxWidth - this.Width;
                if (y + this.Height > maxHeight)
                    y = maxHeight - this.Height;
                if (x < 0)
                    x = 0;
                if (y < 0)
                    y = 0;
                this.Location = new Point(x, y);
            }
        }

        // after construction
        public void SetSource(string aSrc)
        {
            // Called off the UI thread while the form is shown, the method re-runs itself on the
            // UI thread through Invoke and returns; the other setters and handlers below follow
            // the same pattern.
            if (Visible && InvokeRequired) { Invoke(new MethodInvoker(delegate { SetSource(aSrc); })); return; }    // Mono: the migration thread changes the shown window on its own thread only
            PelnoFenUtils.Assert(aSrc != null);
            lblSourceName.Text = aSrc;
            toolTip1.SetToolTip(lblSourceName, aSrc);
        }

        // after construction
        public void SetDestination(bool aFile, string aDestination)
        {
            if (Visible && InvokeRequired) { Invoke(new MethodInvoker(delegate { SetDestination(aFile, aDestination); })); return; }
            PelnoFenUtils.Assert(aDestination != null);
            lblDestinationName.Text = aDestination;
            toolTip1.SetToolTip(lblDestinationName, aDestination);
            // For a file destination the log goes next to it, e.g. "C:\out\a.html" gives "C:\out".
            destDir = aFile ? Path.GetDirectoryName(aDestination) : aDestination;
        }
        
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
                // Releases the file handle held by the log reader.
                if (logFile != null)
                    logFile.Close();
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
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmProgress));
            this.pgbProgress = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.crtFile = new System.Windows.Forms.Label();
            this.crtFileNr = new System.Windows.Forms.Label();
            this.lblSrcDir = new System.Windows.Forms.Label();
            this.lblDestDir = new System.Windows.Forms.Label();
            this.lblPosForFile = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pictWarning = new System.Windows.Forms.PictureBox();
            this.pictError = new System.Windows.Forms.PictureBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblStatusValue = new System.Windows.Forms.Label();
            this.lblMTPL = new System.Windows.Forms.Label();
            this.lblMTPLName = new System.Windows.Forms.TextBox();
            this.lblSourceName = new System.Windows.Forms.TextBox();
            this.lblDestinationName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // pgbProgress
            // 
            this.pgbProgress.Location = new System.Drawing.Point(16, 224);
            this.pgbProgress.Name = "pgbProgress";
            this.pgbProgress.Size = new System.Drawing.Size(456, 18);
            this.pgbProgress.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(208, 272);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(16, 176);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(456, 18);
            this.progressBar1.TabIndex = 2;
            // 
            // crtFile
            // 
            this.crtFile.Location = new System.Drawing.Point(16, 144);
            this.crtFile.Name = "crtFile";
            this.crtFile.Size = new System.Drawing.Size(328, 16);
            this.crtFile.TabIndex = 3;
            this.crtFile.Text = "current file: ";
            this.crtFile.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // crtFileNr
            // 
            this.crtFileNr.Location = new System.Drawing.Point(360, 144);
            this.crtFileNr.Name = "crtFileNr";
            this.crtFileNr.Size = new System.Drawing.Size(112, 16);
            this.crtFileNr.TabIndex = 4;
            this.crtFileNr.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblSrcDir
            // 
            this.lblSrcDir.Location = new System.Drawing.Point(8, 48);
            this.lblSrcDir.Name = "lblSrcDir";
            this.lblSrcDir.Size = new System.Drawing.Size(136, 16);
            this.lblSrcDir.TabIndex = 6;
            this.lblSrcDir.Text = "source directory: ";
            this.lblSrcDir.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // lblDestDir
            // 
            this.lblDestDir.Location = new System.Drawing.Point(8, 72);
            this.lblDestDir.Name = "lblDestDir";
            this.lblDestDir.Size = new System.Drawing.Size(136, 16);
            this.lblDestDir.TabIndex = 10;
            this.lblDestDir.Text = "destination directory: ";
            this.lblDestDir.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // lblPosForFile
            // 
            this.lblPosForFile.Location = new System.Drawing.Point(16, 96);
            this.lblPosForFile.Name = "lblPosForFile";
            this.lblPosForFile.Size = new System.Drawing.Size(96, 16);
            this.lblPosForFile.TabIndex = 11;
            this.lblPosForFile.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // pictWarning
            // 
            this.pictWarning.Image = ((System.Drawing.Image)(resources.GetObject("pictWarning.Image")));
            this.pictWarning.Location = new System.Drawing.Point(72, 96);
            this.pictWarning.Name = "pictWarning";
            this.pictWarning.Size = new System.Drawing.Size(24, 24);
            this.pictWarning.TabIndex = 12;
            this.pictWarning.TabStop = false;
            // 
            // pictError
            // 
            this.pictError.Image = ((System.Drawing.Image)(resources.GetObject("pictError.Image")));
            this.pictError.Location = new System.Drawing.Point(72, 96);
            this.pictError.Name = "pictError";
            this.pictError.Size = new System.Drawing.Size(24, 24);
            this.pictError.TabIndex = 13;
            this.pictError.TabStop = false;
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(96, 96);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(48, 16);
            this.lblStatus.TabIndex = 14;
            this.lblStatus.Text = "status: ";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // lblStatusValue
            // 
            this.lblStatusValue.Location = new System.Drawing.Point(152, 96);
            this.lblStatusValue.Name = "lblStatusValue";
            this.lblStatusValue.Size = new System.Drawing.Size(200, 16);
            this.lblStatusValue.TabIndex = 15;
            this.lblStatusValue.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // lblMTPL
            // 
            this.lblMTPL.Location = new System.Drawing.Point(8, 24);
            this.lblMTPL.Name = "lblMTPL";
            this.lblMTPL.Size = new System.Drawing.Size(136, 16);
            this.lblMTPL.TabIndex = 16;
            this.lblMTPL.Text = "MTPL path: ";
            this.lblMTPL.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // lblMTPLName
            // 
            this.lblMTPLName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblMTPLName.Location = new System.Drawing.Point(152, 24);
            this.lblMTPLName.Name = "lblMTPLName";
            this.lblMTPLName.ReadOnly = true;
            this.lblMTPLName.Size = new System.Drawing.Size(320, 15);
            this.lblMTPLName.TabIndex = 17;
            this.lblMTPLName.Text = "";
            this.lblMTPLName.WordWrap = false;
            // 
            // lblSourceName
            // 
            this.lblSourceName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblSourceName.Location = new System.Drawing.Point(152, 48);
            this.lblSourceName.Name = "lblSourceName";
            this.lblSourceName.ReadOnly = true;
            this.lblSourceName.Size = new System.Drawing.Size(320, 15);
            this.lblSourceName.TabIndex = 18;
            this.lblSourceName.Text = "";
            this.lblSourceName.WordWrap = false;
            // 
            // lblDestinationName
            // 
            this.lblDestinationName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblDestinationName.Location = new System.Drawing.Point(152, 72);
            this.lblDestinationName.Name = "lblDestinationName";
            this.lblDestinationName.ReadOnly = true;
            this.lblDestinationName.Size = new System.Drawing.Size(320, 15);
            this.lblDestinationName.TabIndex = 19;
            this.lblDestinationName.Text = "";
            this.lblDestinationName.WordWrap = false;
            // 
            // frmProgress
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(490, 326);
            this.ControlBox = false;
            this.Controls.Add(this.lblDestinationName);
            this.Controls.Add(this.lblSourceName);
            this.Controls.Add(this.lblMTPLName);
            this.Controls.Add(this.lblMTPL);
            this.Controls.Add(this.lblStatusValue);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblDestDir);
            this.Controls.Add(this.lblSrcDir);
            this.Controls.Add(this.crtFileNr);
            this.Controls.Add(this.crtFile);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.pgbProgress);
            this.Controls.Add(this.pictError);
            this.Controls.Add(this.pictWarning);
            this.Controls.Add(this.lblPosForFile);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmProgress";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Tag = "";
            this.Text = "TelleRia - Folder migration";
            this.ResumeLayout(false);

        }
        #endregion

        public void SetForFileMigration()
        {
            if (Visible && InvokeRequired) { Invoke(new MethodInvoker(SetForFileMigration)); return; }
            Text = "TelleRia - File migration";
            lblSrcDir.Text = "source file:";
            lblDestDir.Text = "destination file:";
            // With the designer layout, lblPosForFile.Right is 16+96=112 and lblSrcDir.Right is
            // 8+136=144, so fullShift is -32. Labels and text boxes move 32 left and the boxes
            // grow by 32 (lblSourceName goes from 152/320 to 120/352), keeping their right edge at
            // 472.
            int fullShift = lblPosForFile.Right - lblSrcDir.Right;
            lblSrcDir.Left += fullShift;
            lblSourceName.Left += fullShift;
            lblDestDir.Left += fullShift;
            lblDestinationName.Left += fullShift;
            lblMTPL.Left += fullShift;
            lblMTPLName.Left += fullShift;
            lblStatus.Left += fullShift;
            lblStatusValue.Left += fullShift;
            lblSourceName.Width -= fullShift;
            lblDestinationName.Width -= fullShift;
            lblMTPLName.Width -= fullShift;
            // Reads the destination text that is already displayed, so it must hold a file path by
            // the time this runs.
            destDir = Path.GetDirectoryName(lblDestinationName.Text);
        }

        public void SetForTableCSVFileMigration()
        {
            if (Visible && InvokeRequired) { Invoke(new MethodInvoker(SetForTableCSVFileMigration)); return; }
            Text = "TelleRia - Table CSV file migration";
            // No layout shift, and destDir is left as it is.
            lblSrcDir.Text = "source file:"; // acest apel e inainte de setarea valorii proprietatii
        }

        public void MigrationStatusChanged(object sender, WorkProgressEventArgs aEvtArgs)
        {
            if (Visible && InvokeRequired) { Invoke(new MethodInvoker(delegate { MigrationStatusChanged(sender, aEvtArgs); })); return; }
            pgbProgress.Minimum = 0;
            // Maximum is set before Value, because ProgressBar throws when Value is outside
            // Minimum..Maximum.
            pgbProgress.Maximum = aEvtArgs.TotalItems;
            pgbProgress.Value = aEvtArgs.CurrentItem;
        }
        
        public void FolderMigrationStatusChanged(object sender, FolderProgressEventArgs aEvtArgs)
        {
            if (Visible && InvokeRequired) { Invoke(new MethodInvoker(delegate { FolderMigrationStatusChanged(sender, aEvtArgs); })); return; }
            progressBar1.Minimum = 0;
            // This bar tracks files across the folder, while pgbProgress tracks items within the
            // current file.
            progressBar1.Maximum = aEvtArgs._totalItems;
            progressBar1.Value = aEvtArgs._currentItem;
            // because TransheetPart doesn't have check *CsvFile for null
            if (aEvtArgs._crtFile != null)
                crtFile.Text = aEvtArgs._crtFile;
            if (aEvtArgs._crtFileNr != null)
                crtFileNr.Text = aEvtArgs._crtFileNr;
            // The status icons and label are refreshed after each folder progress event, only
            // while the dialog is shown.
            if (Visible)
                Invoke( new EventHandler( UpdateStatus ) );
        }
    }
}
