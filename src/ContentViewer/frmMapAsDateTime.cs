/*
 * Dialog for mapping a source date/time field onto an InfoPath destination field. The user types a
 * format for each side, optional month-name tables and destination AM/PM markers. The constructor
 * fills the controls from a saved attribute table or from the default format, and the buttons
 * fill, clear or copy those values. On OK the controls are packed into an attribute Hashtable, and
 * CheckMapping runs ParseDateTime on both formats, compares their elements and test-converts a
 * sample source value. Each format is checked by rendering it for the fixed instant 2003-01-02
 * 04:05:06 and reading back which numbers appear where: 1 is month, 2 day, 2003 year, 4 hour, 5
 * minute and 6 second. The static checkers return Hashtables keyed "error", "warnings", "focus",
 * "info" or "result".
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using MSXML2;

using TelleRia;

namespace ContentViewer
{
    /// <summary>
    /// Summary description for frmMapAsDateTime.
    /// </summary>
    public class frmMapAsDateTime : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblSource;
        private System.Windows.Forms.Label lblDestination;
        private System.Windows.Forms.Label lbPrompt;
        public System.Windows.Forms.TextBox txtSource;
        private System.Windows.Forms.Button btnSrcStdIPath;
        private System.Windows.Forms.Button btnSrcClear;
        private System.Windows.Forms.Button btnSrcEnglish;
        public System.Windows.Forms.TextBox txtDestination;
        /// <summary>
        /// Paired with chkPM, as chkAM_small is with chkAM; the CheckedChanged handlers keep at
        /// most one box of each pair checked.
        /// </summary>
        public System.Windows.Forms.CheckBox chkPM_small;
        public System.Windows.Forms.CheckBox chkPM;
        private System.Windows.Forms.Button btnTakeIPathValue;
        private System.Windows.Forms.Button btnDestStdIPath;
        private System.Windows.Forms.Button btnDestClear;
        private System.Windows.Forms.Button btnDestEnglish;
        private System.Windows.Forms.Button btnDestCpySrc;
        private System.Windows.Forms.Label lblSrcMonths;
        private System.Windows.Forms.Label lblSrcJan;
        private System.Windows.Forms.Label lblSrcFeb;
        private System.Windows.Forms.Label lblSrcApr;
        private System.Windows.Forms.Label lblSrcMar;
        private System.Windows.Forms.Label lblSrcAug;
        private System.Windows.Forms.Label lblSrcJul;
        private System.Windows.Forms.Label lblSrcJun;
        private System.Windows.Forms.Label lblSrcMay;
        private System.Windows.Forms.Label lblSrcDec;
        private System.Windows.Forms.Label lblSrcNov;
        private System.Windows.Forms.Label lblSrcOct;
        private System.Windows.Forms.Label lblSrcSep;
        private System.Windows.Forms.Label lblDestMonths;
        private System.Windows.Forms.Label lblDestFeb;
        private System.Windows.Forms.Label lblDestJan;
        private System.Windows.Forms.Label lblDestDec;
        private System.Windows.Forms.Label lblDestNov;
        private System.Windows.Forms.Label lblDestOct;
        private System.Windows.Forms.Label lblDestSep;
        private System.Windows.Forms.Label lblDestAug;
        private System.Windows.Forms.Label lblDestJul;
        private System.Windows.Forms.Label lblDestJun;
        private System.Windows.Forms.Label lblDestMay;
        private System.Windows.Forms.Label lblDestApr;
        private System.Windows.Forms.Label lblDestMar;

        /// <summary>
        /// One box per month and side. GetMonthControl finds these boxes by name: "txt", then Src
        /// or Dest, then the first three letters of the English month. A renamed box breaks that
        /// lookup and the focus names built in CheckMapping.
        /// </summary>
        public System.Windows.Forms.TextBox txtSrcJan;
        public System.Windows.Forms.TextBox txtSrcFeb;
        public System.Windows.Forms.TextBox txtSrcApr;
        public System.Windows.Forms.TextBox txtSrcMar;
        public System.Windows.Forms.TextBox txtSrcAug;
        public System.Windows.Forms.TextBox txtSrcJul;
        public System.Windows.Forms.TextBox txtSrcJun;
        public System.Windows.Forms.TextBox txtSrcMay;
        public System.Windows.Forms.TextBox txtSrcDec;
        public System.Windows.Forms.TextBox txtSrcNov;
        public System.Windows.Forms.TextBox txtSrcOct;
        public System.Windows.Forms.TextBox txtSrcSep;
        public System.Windows.Forms.TextBox txtDestDec;
        public System.Windows.Forms.TextBox txtDestNov;
        public System.Windows.Forms.TextBox txtDestOct;
        public System.Windows.Forms.TextBox txtDestSep;
        public System.Windows.Forms.TextBox txtDestAug;
        public System.Windows.Forms.TextBox txtDestJul;
        public System.Windows.Forms.TextBox txtDestJun;
        public System.Windows.Forms.TextBox txtDestMay;
        public System.Windows.Forms.TextBox txtDestApr;
        public System.Windows.Forms.TextBox txtDestMar;
        public System.Windows.Forms.TextBox txtDestFeb;
        public System.Windows.Forms.TextBox txtDestJan;

        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnTakeSourceValue;
        public System.Windows.Forms.CheckBox chkAM;
        public System.Windows.Forms.CheckBox chkAM_small;

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Together with _ipPath, locates the bound InfoPath node whose current text the
        /// destination buttons read.
        /// </summary>
        IDocument _doc = null;
        string _ipPath = null;
        /// <summary>
        /// Sample source value; the Take source value button copies it in, and CheckMapping
        /// test-converts it.
        /// </summary>
        string _srcValue = null;
        /// <summary>
        /// Split at its "T" by DftIPathDateOrTimeFormat into a date half and a time half.
        /// </summary>
        public static string _dftIPathDateTime = "yyyy-MM-ddThh:mm:ss";
        /// <summary>
        /// English month names; index i is month i+1. The first three letters build both control
        /// names and attribute keys such as "srcJan" and "destJan".
        /// </summary>
        public static string[] _months =
            new string[] {"January", "February", "March", "April", "May", "June"
                             , "July", "August", "September", "October", "November", "December"};
        /// <summary>
        /// Element names in the order of their sample values. ParseDateTime reads _dtItem[idx - 1],
        /// where idx is 1 for month, 2 day, 3 year, 4 hour, 5 minute and 6 second.
        /// </summary>
        public static string[] _dtItem =
            new string[] { "month", "day", "year", "hour", "minute", "second" };
        /// <summary>
        /// Put in place of the located month in the split number list, followed by the one-based
        /// month number. It starts with the digit 1, so ParseDateTime takes its digit branch and
        /// then recognises the month by this prefix.
        /// </summary>
        public static string _monthMark = "1_monthmark";
        /// <summary>
        /// month is a zero-based index into _months; pos and len give where the month text starts
        /// and how long it is in the searched string.
        /// </summary>
        public struct MatchingMonthInfo { public int month, pos, len; }
        /// <summary>
        /// Attribute table built by the latest OK press; null before the first press.
        /// </summary>
        Hashtable _attr = null;

        /// <summary>
        /// Requires a non-null document, node path and sample value. aInit, when given, uses the
        /// same keys that btnOk_Click writes, so a saved mapping reopens as it was saved. Its
        /// srcValue and destValue entries must be present, because ToString is called on them
        /// directly.
        /// </summary>
        public frmMapAsDateTime(IDocument aDoc, string aIPPath, string aSrcValue, Hashtable aInit)
        {
            InitializeComponent();

            // Replaces the designer prompt. The boxes take format strings, which ModelFromFormat
            // renders for the sample instant.
            lbPrompt.Text = "Enter source and destination date / time formats (see Help for details)." +
                " Enter only relevant items (for instance, if field is date only, don't enter hour, minute and second).";
            PelnoFenUtils.Assert(aDoc != null);
            PelnoFenUtils.Assert(aIPPath != null);
            PelnoFenUtils.Assert(aSrcValue != null);

            _doc = aDoc;
            _ipPath = aIPPath;
            _srcValue = aSrcValue;

            if (aInit != null)
            {
                txtSource.Text = aInit["srcValue"].ToString();
                txtDestination.Text = aInit["destValue"].ToString();
                // A flag counts as set whenever its key is present, whatever its value. This
                // matches btnOk_Click, which writes the key only when the box is checked.
                chkAM.Checked = aInit["AM"] != null;
                chkAM_small.Checked = aInit["AM_small"] != null;
                chkPM.Checked = aInit["PM"] != null;
                chkPM_small.Checked = aInit["PM_small"] != null;

                object obj;
                foreach (string month in _months)
                {
                    obj = aInit["src" + month.Substring(0, 3)];
                    GetMonthControl("src", month).Text = PelnoFenUtils.String(obj);
                    obj = aInit["dest" + month.Substring(0, 3)];
                    GetMonthControl("dest", month).Text = PelnoFenUtils.String(obj);
                }
            }
            else
            {
                // Without a saved mapping, both sides start with the standard InfoPath format and
                // empty month tables.
                txtSource.Text = txtDestination.Text = _dftIPathDateTime;
            }

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMapAsDateTime));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lbPrompt = new System.Windows.Forms.Label();
            this.lblSource = new System.Windows.Forms.Label();
            this.txtSource = new System.Windows.Forms.TextBox();
            this.txtSrcJan = new System.Windows.Forms.TextBox();
            this.lblSrcJan = new System.Windows.Forms.Label();
            this.lblDestination = new System.Windows.Forms.Label();
            this.chkPM_small = new System.Windows.Forms.CheckBox();
            this.lblSrcMonths = new System.Windows.Forms.Label();
            this.txtSrcFeb = new System.Windows.Forms.TextBox();
            this.lblSrcFeb = new System.Windows.Forms.Label();
            this.txtSrcApr = new System.Windows.Forms.TextBox();
            this.lblSrcApr = new System.Windows.Forms.Label();
            this.txtSrcMar = new System.Windows.Forms.TextBox();
            this.lblSrcMar = new System.Windows.Forms.Label();
            this.txtSrcAug = new System.Windows.Forms.TextBox();
            this.lblSrcAug = new System.Windows.Forms.Label();
            this.txtSrcJul = new System.Windows.Forms.TextBox();
            this.lblSrcJul = new System.Windows.Forms.Label();
            this.txtSrcJun = new System.Windows.Forms.TextBox();
            this.lblSrcJun = new System.Windows.Forms.Label();
            this.txtSrcMay = new System.Windows.Forms.TextBox();
            this.lblSrcMay = new System.Windows.Forms.Label();
            this.txtSrcDec = new System.Windows.Forms.TextBox();
            this.lblSrcDec = new System.Windows.Forms.Label();
            this.txtSrcNov = new System.Windows.Forms.TextBox();
            this.lblSrcNov = new System.Windows.Forms.Label();
            this.txtSrcOct = new System.Windows.Forms.TextBox();
            this.lblSrcOct = new System.Windows.Forms.Label();
            this.txtSrcSep = new System.Windows.Forms.TextBox();
            this.lblSrcSep = new System.Windows.Forms.Label();
            this.txtDestDec = new System.Windows.Forms.TextBox();
            this.lblDestDec = new System.Windows.Forms.Label();
            this.txtDestNov = new System.Windows.Forms.TextBox();
            this.lblDestNov = new System.Windows.Forms.Label();
            this.txtDestOct = new System.Windows.Forms.TextBox();
            this.lblDestOct = new System.Windows.Forms.Label();
            this.txtDestSep = new System.Windows.Forms.TextBox();
            this.lblDestSep = new System.Windows.Forms.Label();
            this.txtDestAug = new System.Windows.Forms.TextBox();
            this.lblDestAug = new System.Windows.Forms.Label();
            this.txtDestJul = new System.Windows.Forms.TextBox();
            this.lblDestJul = new System.Windows.Forms.Label();
            this.txtDestJun = new System.Windows.Forms.TextBox();
            this.lblDestJun = new System.Windows.Forms.Label();
            this.txtDestMay = new System.Windows.Forms.TextBox();
            this.lblDestMay = new System.Windows.Forms.Label();
            this.txtDestApr = new System.Windows.Forms.TextBox();
            this.lblDestApr = new System.Windows.Forms.Label();
            this.txtDestMar = new System.Windows.Forms.TextBox();
            this.lblDestMar = new System.Windows.Forms.Label();
            this.txtDestFeb = new System.Windows.Forms.TextBox();
            this.lblDestFeb = new System.Windows.Forms.Label();
            this.lblDestMonths = new System.Windows.Forms.Label();
            this.txtDestJan = new System.Windows.Forms.TextBox();
            this.lblDestJan = new System.Windows.Forms.Label();
            this.btnSrcClear = new System.Windows.Forms.Button();
            this.btnSrcEnglish = new System.Windows.Forms.Button();
            this.btnDestCpySrc = new System.Windows.Forms.Button();
            this.txtDestination = new System.Windows.Forms.TextBox();
            this.btnTakeIPathValue = new System.Windows.Forms.Button();
            this.chkPM = new System.Windows.Forms.CheckBox();
            this.btnSrcStdIPath = new System.Windows.Forms.Button();
            this.btnDestStdIPath = new System.Windows.Forms.Button();
            this.btnDestEnglish = new System.Windows.Forms.Button();
            this.btnDestClear = new System.Windows.Forms.Button();
            this.btnTakeSourceValue = new System.Windows.Forms.Button();
            this.chkAM = new System.Windows.Forms.CheckBox();
            this.chkAM_small = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(240, 480);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(90, 27);
            this.btnOk.TabIndex = 136;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(472, 480);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 27);
            this.btnCancel.TabIndex = 140;
            this.btnCancel.Text = "Cancel";
            // 
            // lbPrompt
            // 
            this.lbPrompt.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lbPrompt.Location = new System.Drawing.Point(8, 24);
            this.lbPrompt.Name = "lbPrompt";
            this.lbPrompt.Size = new System.Drawing.Size(752, 64);
            this.lbPrompt.TabIndex = 3;
            this.lbPrompt.Text = "Enter the date / time value of January 2nd 2003, 4:05:06 AM, as it would appear in" +
                " both the source field and the destination field. Enter only relevant items (for" +
                " instance, if field is date only, don\'t enter hour, minute and second).";
            this.lbPrompt.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblSource
            // 
            this.lblSource.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblSource.Location = new System.Drawing.Point(160, 112);
            this.lblSource.Name = "lblSource";
            this.lblSource.Size = new System.Drawing.Size(64, 19);
            this.lblSource.TabIndex = 1;
            this.lblSource.Text = "&Source";
            // 
            // txtSource
            // 
            this.txtSource.Location = new System.Drawing.Point(32, 152);
            this.txtSource.Name = "txtSource";
            this.txtSource.Size = new System.Drawing.Size(304, 22);
            this.txtSource.TabIndex = 2;
            this.txtSource.Text = "";
            // 
            // txtSrcJan
            // 
            this.txtSrcJan.Location = new System.Drawing.Point(96, 264);
            this.txtSrcJan.Name = "txtSrcJan";
            this.txtSrcJan.Size = new System.Drawing.Size(72, 22);
            this.txtSrcJan.TabIndex = 36;
            this.txtSrcJan.Text = "";
            // 
            // lblSrcJan
            // 
            this.lblSrcJan.Location = new System.Drawing.Point(24, 264);
            this.lblSrcJan.Name = "lblSrcJan";
            this.lblSrcJan.Size = new System.Drawing.Size(64, 24);
            this.lblSrcJan.TabIndex = 11;
            this.lblSrcJan.Text = "January";
            this.lblSrcJan.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblDestination
            // 
            this.lblDestination.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblDestination.Location = new System.Drawing.Point(488, 112);
            this.lblDestination.Name = "lblDestination";
            this.lblDestination.Size = new System.Drawing.Size(176, 19);
            this.lblDestination.TabIndex = 7;
            this.lblDestination.Text = "&Destination (InfoPath)";
            // 
            // chkPM_small
            // 
            this.chkPM_small.Location = new System.Drawing.Point(696, 144);
            this.chkPM_small.Name = "chkPM_small";
            this.chkPM_small.Size = new System.Drawing.Size(48, 16);
            this.chkPM_small.TabIndex = 12;
            this.chkPM_small.Text = "pm";
            this.chkPM_small.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.chkPM_small.CheckedChanged += new System.EventHandler(this.chkPM_small_CheckedChanged);
            // 
            // lblSrcMonths
            // 
            this.lblSrcMonths.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblSrcMonths.Location = new System.Drawing.Point(112, 232);
            this.lblSrcMonths.Name = "lblSrcMonths";
            this.lblSrcMonths.Size = new System.Drawing.Size(64, 24);
            this.lblSrcMonths.TabIndex = 35;
            this.lblSrcMonths.Text = "&Months";
            this.lblSrcMonths.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtSrcFeb
            // 
            this.txtSrcFeb.Location = new System.Drawing.Point(96, 296);
            this.txtSrcFeb.Name = "txtSrcFeb";
            this.txtSrcFeb.Size = new System.Drawing.Size(72, 22);
            this.txtSrcFeb.TabIndex = 40;
            this.txtSrcFeb.Text = "";
            // 
            // lblSrcFeb
            // 
            this.lblSrcFeb.Location = new System.Drawing.Point(24, 296);
            this.lblSrcFeb.Name = "lblSrcFeb";
            this.lblSrcFeb.Size = new System.Drawing.Size(64, 24);
            this.lblSrcFeb.TabIndex = 85;
            this.lblSrcFeb.Text = "February";
            this.lblSrcFeb.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtSrcApr
            // 
            this.txtSrcApr.Location = new System.Drawing.Point(96, 360);
            this.txtSrcApr.Name = "txtSrcApr";
            this.txtSrcApr.Size = new System.Drawing.Size(72, 22);
            this.txtSrcApr.TabIndex = 48;
            this.txtSrcApr.Text = "";
            // 
            // lblSrcApr
            // 
            this.lblSrcApr.Location = new System.Drawing.Point(24, 360);
            this.lblSrcApr.Name = "lblSrcApr";
            this.lblSrcApr.Size = new System.Drawing.Size(64, 24);
            this.lblSrcApr.TabIndex = 89;
            this.lblSrcApr.Text = "April";
            this.lblSrcApr.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtSrcMar
            // 
            this.txtSrcMar.Location = new System.Drawing.Point(96, 328);
            this.txtSrcMar.Name = "txtSrcMar";
            this.txtSrcMar.Size = new System.Drawing.Size(72, 22);
            this.txtSrcMar.TabIndex = 44;
            this.txtSrcMar.Text = "";
            // 
            // lblSrcMar
            // 
            this.lblSrcMar.Location = new System.Drawing.Point(24, 328);
            this.lblSrcMar.Name = "lblSrcMar";
            this.lblSrcMar.Size = new System.Drawing.Size(64, 24);
            this.lblSrcMar.TabIndex = 87;
            this.lblSrcMar.Text = "March";
            this.lblSrcMar.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtSrcAug
            // 
            this.txtSrcAug.Location = new System.Drawing.Point(264, 296);
            this.txtSrcAug.Name = "txtSrcAug";
            this.txtSrcAug.Size = new System.Drawing.Size(72, 22);
            this.txtSrcAug.TabIndex = 64;
            this.txtSrcAug.Text = "";
            // 
            // lblSrcAug
            // 
            this.lblSrcAug.Location = new System.Drawing.Point(184, 296);
            this.lblSrcAug.Name = "lblSrcAug";
            this.lblSrcAug.Size = new System.Drawing.Size(72, 24);
            this.lblSrcAug.TabIndex = 97;
            this.lblSrcAug.Text = "August";
            this.lblSrcAug.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtSrcJul
            // 
            this.txtSrcJul.Location = new System.Drawing.Point(264, 264);
            this.txtSrcJul.Name = "txtSrcJul";
            this.txtSrcJul.Size = new System.Drawing.Size(72, 22);
            this.txtSrcJul.TabIndex = 60;
            this.txtSrcJul.Text = "";
            // 
            // lblSrcJul
            // 
            this.lblSrcJul.Location = new System.Drawing.Point(184, 264);
            this.lblSrcJul.Name = "lblSrcJul";
            this.lblSrcJul.Size = new System.Drawing.Size(72, 24);
            this.lblSrcJul.TabIndex = 95;
            this.lblSrcJul.Text = "July";
            this.lblSrcJul.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtSrcJun
            // 
            this.txtSrcJun.Location = new System.Drawing.Point(96, 424);
            this.txtSrcJun.Name = "txtSrcJun";
            this.txtSrcJun.Size = new System.Drawing.Size(72, 22);
            this.txtSrcJun.TabIndex = 56;
            this.txtSrcJun.Text = "";
            // 
            // lblSrcJun
            // 
            this.lblSrcJun.Location = new System.Drawing.Point(40, 424);
            this.lblSrcJun.Name = "lblSrcJun";
            this.lblSrcJun.Size = new System.Drawing.Size(48, 24);
            this.lblSrcJun.TabIndex = 93;
            this.lblSrcJun.Text = "June";
            this.lblSrcJun.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtSrcMay
            // 
            this.txtSrcMay.Location = new System.Drawing.Point(96, 392);
            this.txtSrcMay.Name = "txtSrcMay";
            this.txtSrcMay.Size = new System.Drawing.Size(72, 22);
            this.txtSrcMay.TabIndex = 52;
            this.txtSrcMay.Text = "";
            // 
            // lblSrcMay
            // 
            this.lblSrcMay.Location = new System.Drawing.Point(40, 392);
            this.lblSrcMay.Name = "lblSrcMay";
            this.lblSrcMay.Size = new System.Drawing.Size(48, 24);
            this.lblSrcMay.TabIndex = 91;
            this.lblSrcMay.Text = "May";
            this.lblSrcMay.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtSrcDec
            // 
            this.txtSrcDec.Location = new System.Drawing.Point(264, 424);
            this.txtSrcDec.Name = "txtSrcDec";
            this.txtSrcDec.Size = new System.Drawing.Size(72, 22);
            this.txtSrcDec.TabIndex = 78;
            this.txtSrcDec.Text = "";
            // 
            // lblSrcDec
            // 
            this.lblSrcDec.Location = new System.Drawing.Point(184, 424);
            this.lblSrcDec.Name = "lblSrcDec";
            this.lblSrcDec.Size = new System.Drawing.Size(72, 24);
            this.lblSrcDec.TabIndex = 105;
            this.lblSrcDec.Text = "December";
            this.lblSrcDec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtSrcNov
            // 
            this.txtSrcNov.Location = new System.Drawing.Point(264, 392);
            this.txtSrcNov.Name = "txtSrcNov";
            this.txtSrcNov.Size = new System.Drawing.Size(72, 22);
            this.txtSrcNov.TabIndex = 76;
            this.txtSrcNov.Text = "";
            // 
            // lblSrcNov
            // 
            this.lblSrcNov.Location = new System.Drawing.Point(184, 392);
            this.lblSrcNov.Name = "lblSrcNov";
            this.lblSrcNov.Size = new System.Drawing.Size(72, 24);
            this.lblSrcNov.TabIndex = 103;
            this.lblSrcNov.Text = "November";
            this.lblSrcNov.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtSrcOct
            // 
            this.txtSrcOct.Location = new System.Drawing.Point(264, 360);
            this.txtSrcOct.Name = "txtSrcOct";
            this.txtSrcOct.Size = new System.Drawing.Size(72, 22);
            this.txtSrcOct.TabIndex = 72;
            this.txtSrcOct.Text = "";
            // 
            // lblSrcOct
            // 
            this.lblSrcOct.Location = new System.Drawing.Point(184, 360);
            this.lblSrcOct.Name = "lblSrcOct";
            this.lblSrcOct.Size = new System.Drawing.Size(72, 24);
            this.lblSrcOct.TabIndex = 101;
            this.lblSrcOct.Text = "October";
            this.lblSrcOct.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtSrcSep
            // 
            this.txtSrcSep.Location = new System.Drawing.Point(264, 328);
            this.txtSrcSep.Name = "txtSrcSep";
            this.txtSrcSep.Size = new System.Drawing.Size(72, 22);
            this.txtSrcSep.TabIndex = 68;
            this.txtSrcSep.Text = "";
            // 
            // lblSrcSep
            // 
            this.lblSrcSep.Location = new System.Drawing.Point(184, 328);
            this.lblSrcSep.Name = "lblSrcSep";
            this.lblSrcSep.Size = new System.Drawing.Size(72, 24);
            this.lblSrcSep.TabIndex = 99;
            this.lblSrcSep.Text = "September";
            this.lblSrcSep.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDestDec
            // 
            this.txtDestDec.Location = new System.Drawing.Point(664, 424);
            this.txtDestDec.Name = "txtDestDec";
            this.txtDestDec.Size = new System.Drawing.Size(72, 22);
            this.txtDestDec.TabIndex = 128;
            this.txtDestDec.Text = "";
            // 
            // lblDestDec
            // 
            this.lblDestDec.Location = new System.Drawing.Point(584, 424);
            this.lblDestDec.Name = "lblDestDec";
            this.lblDestDec.Size = new System.Drawing.Size(72, 24);
            this.lblDestDec.TabIndex = 130;
            this.lblDestDec.Text = "December";
            this.lblDestDec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDestNov
            // 
            this.txtDestNov.Location = new System.Drawing.Point(664, 392);
            this.txtDestNov.Name = "txtDestNov";
            this.txtDestNov.Size = new System.Drawing.Size(72, 22);
            this.txtDestNov.TabIndex = 124;
            this.txtDestNov.Text = "";
            // 
            // lblDestNov
            // 
            this.lblDestNov.Location = new System.Drawing.Point(584, 392);
            this.lblDestNov.Name = "lblDestNov";
            this.lblDestNov.Size = new System.Drawing.Size(72, 24);
            this.lblDestNov.TabIndex = 128;
            this.lblDestNov.Text = "November";
            this.lblDestNov.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDestOct
            // 
            this.txtDestOct.Location = new System.Drawing.Point(664, 360);
            this.txtDestOct.Name = "txtDestOct";
            this.txtDestOct.Size = new System.Drawing.Size(72, 22);
            this.txtDestOct.TabIndex = 120;
            this.txtDestOct.Text = "";
            // 
            // lblDestOct
            // 
            this.lblDestOct.Location = new System.Drawing.Point(584, 360);
            this.lblDestOct.Name = "lblDestOct";
            this.lblDestOct.Size = new System.Drawing.Size(72, 24);
            this.lblDestOct.TabIndex = 126;
            this.lblDestOct.Text = "October";
            this.lblDestOct.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDestSep
            // 
            this.txtDestSep.Location = new System.Drawing.Point(664, 328);
            this.txtDestSep.Name = "txtDestSep";
            this.txtDestSep.Size = new System.Drawing.Size(72, 22);
            this.txtDestSep.TabIndex = 116;
            this.txtDestSep.Text = "";
            // 
            // lblDestSep
            // 
            this.lblDestSep.Location = new System.Drawing.Point(584, 328);
            this.lblDestSep.Name = "lblDestSep";
            this.lblDestSep.Size = new System.Drawing.Size(72, 24);
            this.lblDestSep.TabIndex = 124;
            this.lblDestSep.Text = "September";
            this.lblDestSep.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDestAug
            // 
            this.txtDestAug.Location = new System.Drawing.Point(664, 296);
            this.txtDestAug.Name = "txtDestAug";
            this.txtDestAug.Size = new System.Drawing.Size(72, 22);
            this.txtDestAug.TabIndex = 112;
            this.txtDestAug.Text = "";
            // 
            // lblDestAug
            // 
            this.lblDestAug.Location = new System.Drawing.Point(584, 296);
            this.lblDestAug.Name = "lblDestAug";
            this.lblDestAug.Size = new System.Drawing.Size(72, 24);
            this.lblDestAug.TabIndex = 122;
            this.lblDestAug.Text = "August";
            this.lblDestAug.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDestJul
            // 
            this.txtDestJul.Location = new System.Drawing.Point(664, 264);
            this.txtDestJul.Name = "txtDestJul";
            this.txtDestJul.Size = new System.Drawing.Size(72, 22);
            this.txtDestJul.TabIndex = 108;
            this.txtDestJul.Text = "";
            // 
            // lblDestJul
            // 
            this.lblDestJul.Location = new System.Drawing.Point(584, 264);
            this.lblDestJul.Name = "lblDestJul";
            this.lblDestJul.Size = new System.Drawing.Size(72, 24);
            this.lblDestJul.TabIndex = 120;
            this.lblDestJul.Text = "July";
            this.lblDestJul.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDestJun
            // 
            this.txtDestJun.Location = new System.Drawing.Point(496, 424);
            this.txtDestJun.Name = "txtDestJun";
            this.txtDestJun.Size = new System.Drawing.Size(72, 22);
            this.txtDestJun.TabIndex = 104;
            this.txtDestJun.Text = "";
            // 
            // lblDestJun
            // 
            this.lblDestJun.Location = new System.Drawing.Point(440, 424);
            this.lblDestJun.Name = "lblDestJun";
            this.lblDestJun.Size = new System.Drawing.Size(48, 24);
            this.lblDestJun.TabIndex = 118;
            this.lblDestJun.Text = "June";
            this.lblDestJun.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDestMay
            // 
            this.txtDestMay.Location = new System.Drawing.Point(496, 392);
            this.txtDestMay.Name = "txtDestMay";
            this.txtDestMay.Size = new System.Drawing.Size(72, 22);
            this.txtDestMay.TabIndex = 100;
            this.txtDestMay.Text = "";
            // 
            // lblDestMay
            // 
            this.lblDestMay.Location = new System.Drawing.Point(440, 392);
            this.lblDestMay.Name = "lblDestMay";
            this.lblDestMay.Size = new System.Drawing.Size(48, 24);
            this.lblDestMay.TabIndex = 116;
            this.lblDestMay.Text = "May";
            this.lblDestMay.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDestApr
            // 
            this.txtDestApr.Location = new System.Drawing.Point(496, 360);
            this.txtDestApr.Name = "txtDestApr";
            this.txtDestApr.Size = new System.Drawing.Size(72, 22);
            this.txtDestApr.TabIndex = 96;
            this.txtDestApr.Text = "";
            // 
            // lblDestApr
            // 
            this.lblDestApr.Location = new System.Drawing.Point(424, 360);
            this.lblDestApr.Name = "lblDestApr";
            this.lblDestApr.Size = new System.Drawing.Size(64, 24);
            this.lblDestApr.TabIndex = 114;
            this.lblDestApr.Text = "April";
            this.lblDestApr.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDestMar
            // 
            this.txtDestMar.Location = new System.Drawing.Point(496, 328);
            this.txtDestMar.Name = "txtDestMar";
            this.txtDestMar.Size = new System.Drawing.Size(72, 22);
            this.txtDestMar.TabIndex = 92;
            this.txtDestMar.Text = "";
            // 
            // lblDestMar
            // 
            this.lblDestMar.Location = new System.Drawing.Point(424, 328);
            this.lblDestMar.Name = "lblDestMar";
            this.lblDestMar.Size = new System.Drawing.Size(64, 24);
            this.lblDestMar.TabIndex = 112;
            this.lblDestMar.Text = "March";
            this.lblDestMar.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDestFeb
            // 
            this.txtDestFeb.Location = new System.Drawing.Point(496, 296);
            this.txtDestFeb.Name = "txtDestFeb";
            this.txtDestFeb.Size = new System.Drawing.Size(72, 22);
            this.txtDestFeb.TabIndex = 88;
            this.txtDestFeb.Text = "";
            // 
            // lblDestFeb
            // 
            this.lblDestFeb.Location = new System.Drawing.Point(424, 296);
            this.lblDestFeb.Name = "lblDestFeb";
            this.lblDestFeb.Size = new System.Drawing.Size(64, 24);
            this.lblDestFeb.TabIndex = 110;
            this.lblDestFeb.Text = "February";
            this.lblDestFeb.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblDestMonths
            // 
            this.lblDestMonths.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblDestMonths.Location = new System.Drawing.Point(376, 232);
            this.lblDestMonths.Name = "lblDestMonths";
            this.lblDestMonths.Size = new System.Drawing.Size(64, 24);
            this.lblDestMonths.TabIndex = 85;
            this.lblDestMonths.Text = "M&onths";
            this.lblDestMonths.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDestJan
            // 
            this.txtDestJan.Location = new System.Drawing.Point(496, 264);
            this.txtDestJan.Name = "txtDestJan";
            this.txtDestJan.Size = new System.Drawing.Size(72, 22);
            this.txtDestJan.TabIndex = 86;
            this.txtDestJan.Text = "";
            // 
            // lblDestJan
            // 
            this.lblDestJan.Location = new System.Drawing.Point(424, 264);
            this.lblDestJan.Name = "lblDestJan";
            this.lblDestJan.Size = new System.Drawing.Size(64, 24);
            this.lblDestJan.TabIndex = 107;
            this.lblDestJan.Text = "January";
            this.lblDestJan.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnSrcClear
            // 
            this.btnSrcClear.Location = new System.Drawing.Point(192, 232);
            this.btnSrcClear.Name = "btnSrcClear";
            this.btnSrcClear.Size = new System.Drawing.Size(64, 24);
            this.btnSrcClear.TabIndex = 20;
            this.btnSrcClear.Text = "Clear";
            this.btnSrcClear.Click += new System.EventHandler(this.btnSrcClear_Click);
            // 
            // btnSrcEnglish
            // 
            this.btnSrcEnglish.Location = new System.Drawing.Point(272, 232);
            this.btnSrcEnglish.Name = "btnSrcEnglish";
            this.btnSrcEnglish.Size = new System.Drawing.Size(64, 24);
            this.btnSrcEnglish.TabIndex = 24;
            this.btnSrcEnglish.Text = "English";
            this.btnSrcEnglish.Click += new System.EventHandler(this.btnSrcEnglish_Click);
            // 
            // btnDestCpySrc
            // 
            this.btnDestCpySrc.Location = new System.Drawing.Point(616, 232);
            this.btnDestCpySrc.Name = "btnDestCpySrc";
            this.btnDestCpySrc.Size = new System.Drawing.Size(120, 24);
            this.btnDestCpySrc.TabIndex = 84;
            this.btnDestCpySrc.Text = "Copy from source";
            this.btnDestCpySrc.Click += new System.EventHandler(this.btnDestCpySrc_Click);
            // 
            // txtDestination
            // 
            this.txtDestination.Location = new System.Drawing.Point(424, 152);
            this.txtDestination.Name = "txtDestination";
            this.txtDestination.Size = new System.Drawing.Size(216, 22);
            this.txtDestination.TabIndex = 8;
            this.txtDestination.Text = "";
            // 
            // btnTakeIPathValue
            // 
            this.btnTakeIPathValue.Location = new System.Drawing.Point(600, 184);
            this.btnTakeIPathValue.Name = "btnTakeIPathValue";
            this.btnTakeIPathValue.Size = new System.Drawing.Size(136, 27);
            this.btnTakeIPathValue.TabIndex = 18;
            this.btnTakeIPathValue.Text = "Take InfoPath value";
            this.btnTakeIPathValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTakeIPathValue.Click += new System.EventHandler(this.btnTakeIPathValue_Click);
            // 
            // chkPM
            // 
            this.chkPM.Location = new System.Drawing.Point(696, 160);
            this.chkPM.Name = "chkPM";
            this.chkPM.Size = new System.Drawing.Size(48, 16);
            this.chkPM.TabIndex = 14;
            this.chkPM.Text = "PM";
            this.chkPM.CheckedChanged += new System.EventHandler(this.chkPM_CheckedChanged);
            // 
            // btnSrcStdIPath
            // 
            this.btnSrcStdIPath.Location = new System.Drawing.Point(32, 184);
            this.btnSrcStdIPath.Name = "btnSrcStdIPath";
            this.btnSrcStdIPath.Size = new System.Drawing.Size(168, 27);
            this.btnSrcStdIPath.TabIndex = 4;
            this.btnSrcStdIPath.Text = "Standard InfoPath format";
            this.btnSrcStdIPath.Click += new System.EventHandler(this.btnSrcStdIPath_Click);
            // 
            // btnDestStdIPath
            // 
            this.btnDestStdIPath.Location = new System.Drawing.Point(424, 184);
            this.btnDestStdIPath.Name = "btnDestStdIPath";
            this.btnDestStdIPath.Size = new System.Drawing.Size(168, 27);
            this.btnDestStdIPath.TabIndex = 16;
            this.btnDestStdIPath.Text = "Standard InfoPath format";
            this.btnDestStdIPath.Click += new System.EventHandler(this.btnDestStdIPath_Click);
            // 
            // btnDestEnglish
            // 
            this.btnDestEnglish.Location = new System.Drawing.Point(536, 232);
            this.btnDestEnglish.Name = "btnDestEnglish";
            this.btnDestEnglish.Size = new System.Drawing.Size(64, 24);
            this.btnDestEnglish.TabIndex = 82;
            this.btnDestEnglish.Text = "English";
            this.btnDestEnglish.Click += new System.EventHandler(this.btnDestEnglish_Click);
            // 
            // btnDestClear
            // 
            this.btnDestClear.Location = new System.Drawing.Point(456, 232);
            this.btnDestClear.Name = "btnDestClear";
            this.btnDestClear.Size = new System.Drawing.Size(64, 24);
            this.btnDestClear.TabIndex = 80;
            this.btnDestClear.Text = "Clear";
            this.btnDestClear.Click += new System.EventHandler(this.btnDestClear_Click);
            // 
            // btnTakeSourceValue
            // 
            this.btnTakeSourceValue.Location = new System.Drawing.Point(208, 184);
            this.btnTakeSourceValue.Name = "btnTakeSourceValue";
            this.btnTakeSourceValue.Size = new System.Drawing.Size(128, 27);
            this.btnTakeSourceValue.TabIndex = 6;
            this.btnTakeSourceValue.Text = "Take source value";
            this.btnTakeSourceValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTakeSourceValue.Click += new System.EventHandler(this.btnTakeSourceValue_Click);
            // 
            // chkAM
            // 
            this.chkAM.Location = new System.Drawing.Point(648, 160);
            this.chkAM.Name = "chkAM";
            this.chkAM.Size = new System.Drawing.Size(48, 16);
            this.chkAM.TabIndex = 11;
            this.chkAM.Text = "AM";
            this.chkAM.CheckedChanged += new System.EventHandler(this.chkAM_CheckedChanged);
            // 
            // chkAM_small
            // 
            this.chkAM_small.Location = new System.Drawing.Point(648, 144);
            this.chkAM_small.Name = "chkAM_small";
            this.chkAM_small.Size = new System.Drawing.Size(48, 16);
            this.chkAM_small.TabIndex = 10;
            this.chkAM_small.Text = "am";
            this.chkAM_small.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.chkAM_small.CheckedChanged += new System.EventHandler(this.chkAM_small_CheckedChanged);
            // 
            // frmMapAsDateTime
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(770, 538);
            this.Controls.Add(this.chkAM);
            this.Controls.Add(this.chkAM_small);
            this.Controls.Add(this.btnTakeSourceValue);
            this.Controls.Add(this.btnDestClear);
            this.Controls.Add(this.btnDestEnglish);
            this.Controls.Add(this.btnDestStdIPath);
            this.Controls.Add(this.btnSrcStdIPath);
            this.Controls.Add(this.chkPM);
            this.Controls.Add(this.btnTakeIPathValue);
            this.Controls.Add(this.txtDestination);
            this.Controls.Add(this.txtDestDec);
            this.Controls.Add(this.txtDestNov);
            this.Controls.Add(this.txtDestOct);
            this.Controls.Add(this.txtDestSep);
            this.Controls.Add(this.txtDestAug);
            this.Controls.Add(this.txtDestJul);
            this.Controls.Add(this.txtDestJun);
            this.Controls.Add(this.txtDestMay);
            this.Controls.Add(this.txtDestApr);
            this.Controls.Add(this.txtDestMar);
            this.Controls.Add(this.txtDestFeb);
            this.Controls.Add(this.txtDestJan);
            this.Controls.Add(this.txtSrcDec);
            this.Controls.Add(this.txtSrcNov);
            this.Controls.Add(this.txtSrcOct);
            this.Controls.Add(this.txtSrcSep);
            this.Controls.Add(this.txtSrcAug);
            this.Controls.Add(this.txtSrcJul);
            this.Controls.Add(this.txtSrcJun);
            this.Controls.Add(this.txtSrcMay);
            this.Controls.Add(this.txtSrcApr);
            this.Controls.Add(this.txtSrcMar);
            this.Controls.Add(this.txtSrcFeb);
            this.Controls.Add(this.txtSrcJan);
            this.Controls.Add(this.txtSource);
            this.Controls.Add(this.btnDestCpySrc);
            this.Controls.Add(this.btnSrcEnglish);
            this.Controls.Add(this.btnSrcClear);
            this.Controls.Add(this.lblDestDec);
            this.Controls.Add(this.lblDestNov);
            this.Controls.Add(this.lblDestOct);
            this.Controls.Add(this.lblDestSep);
            this.Controls.Add(this.lblDestAug);
            this.Controls.Add(this.lblDestJul);
            this.Controls.Add(this.lblDestJun);
            this.Controls.Add(this.lblDestMay);
            this.Controls.Add(this.lblDestApr);
            this.Controls.Add(this.lblDestMar);
            this.Controls.Add(this.lblDestFeb);
            this.Controls.Add(this.lblDestMonths);
            this.Controls.Add(this.lblDestJan);
            this.Controls.Add(this.lblSrcDec);
            this.Controls.Add(this.lblSrcNov);
            this.Controls.Add(this.lblSrcOct);
            this.Controls.Add(this.lblSrcSep);
            this.Controls.Add(this.lblSrcAug);
            this.Controls.Add(this.lblSrcJul);
            this.Controls.Add(this.lblSrcJun);
            this.Controls.Add(this.lblSrcMay);
            this.Controls.Add(this.lblSrcApr);
            this.Controls.Add(this.lblSrcMar);
            this.Controls.Add(this.lblSrcFeb);
            this.Controls.Add(this.lblSrcMonths);
            this.Controls.Add(this.chkPM_small);
            this.Controls.Add(this.lblDestination);
            this.Controls.Add(this.lblSrcJan);
            this.Controls.Add(this.lblSource);
            this.Controls.Add(this.lbPrompt);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            this.MaximizeBox = false;
            this.Name = "frmMapAsDateTime";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TelleRia - map as date / time";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Copies the current text of the bound InfoPath node into the destination box, so the
        /// stored form of a real value can be seen. A path that resolves to no node only gives a
        /// warning, and exceptions go to TreatException instead of leaving the handler.
        /// </summary>
        private void btnTakeIPathValue_Click(object sender, System.EventArgs e)
        {
            try
            {
                IXMLDOMNode node = frmMain.GetNodeByPath(_doc.InfoPathDocument.DOM, _ipPath);
                if (node == null)
                    MessageBox.Show("No current node in InfoPath form"
                        , ApplicationSettings.getMessageBoxTitle()
                        , MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    txtDestination.Text = node.text;
            }
            catch (Exception ex)
            {
                PelnoFenUtils.TreatException(ex);
            }
        }

        /// <summary>
        /// Puts the sample source value given to the constructor into the source box.
        /// </summary>
        private void btnTakeSourceValue_Click(object sender, System.EventArgs e)
        {
            try
            {
                txtSource.Text = _srcValue;
            }
            catch (Exception ex)
            {
                PelnoFenUtils.TreatException(ex);
            }
        }

        /// <summary>
        /// Each handler acts only when its box becomes checked. Clearing the partner raises the
        /// partner's handler without effect, so the pair never loops, and at most one of am and AM
        /// stays checked.
        /// </summary>
        private void chkAM_small_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkAM_small.Checked)
                chkAM.Checked = false;
        }

        private void chkAM_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkAM.Checked)
                chkAM_small.Checked = false;
        }

        /// <summary>
        /// Same exclusive pairing for pm and PM.
        /// </summary>
        private void chkPM_small_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkPM_small.Checked)
                chkPM.Checked = false;
        }

        private void chkPM_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkPM.Checked)
                chkPM_small.Checked = false;
        }

        /// <summary>
        /// Maps "src" to the Src controls and any other value to the Dest controls. It then looks
        /// the box up by name, for example txtSrcJan for ("src", "January"), and asserts that the
        /// box exists.
        /// </summary>
        private Control GetMonthControl(string aSrcDest, string aMonth)
        {
            PelnoFenUtils.Assert(aSrcDest != null);
            PelnoFenUtils.Assert(aMonth != null);

            string srcDest = aSrcDest.Equals("src") ?
                "Src" : "Dest";

            string ctrlName = "txt" + srcDest + aMonth.Substring(0, 3);
            Control ctrl = PelnoFenUtils.GetControlNamed(this, ctrlName);
            PelnoFenUtils.Assert(ctrl != null);

            return ctrl;
        }

        /// <summary>
        /// True when every month box on that side is empty or whitespace; it stops at the first box
        /// with text.
        /// </summary>
        private bool MonthsAllEmpty(string aSrcDest)
        {
            PelnoFenUtils.Assert(aSrcDest.Equals("src") || aSrcDest.Equals("dest"));

            Control ctrl;
            foreach (string month in _months)
            {
                ctrl = GetMonthControl(aSrcDest, month);
                if (!ctrl.Text.Trim().Equals(""))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Empties all twelve month boxes of one side; used by Clear and after switching to the
        /// standard format.
        /// </summary>
        private void ClearMonths(string aSrcDest)
        {
            PelnoFenUtils.Assert(aSrcDest.Equals("src") || aSrcDest.Equals("dest"));

            Control ctrl;
            foreach (string month in _months)
            {
                ctrl = GetMonthControl(aSrcDest, month);
                ctrl.Text = "";
            }
        }

        /// <summary>
        /// Fills each month box with its full English name from _months, for example "January".
        /// </summary>
        private void SetToEnglish(string aSrcDest)
        {
            PelnoFenUtils.Assert(aSrcDest.Equals("src") || aSrcDest.Equals("dest"));

            Control ctrl;
            foreach (string month in _months)
            {
                ctrl = GetMonthControl(aSrcDest, month);
                ctrl.Text = month;
            }
        }

        /// <summary>
        /// Trims the boxes in place. btnOk_Click then stores trimmed names, and boxes holding only
        /// blanks become empty and are left out.
        /// </summary>
        private void TrimMonths(string aSrcDest)
        {
            PelnoFenUtils.Assert(aSrcDest.Equals("src") || aSrcDest.Equals("dest"));

            Control ctrl;
            foreach (string month in _months)
            {
                ctrl = GetMonthControl(aSrcDest, month);
                ctrl.Text = ctrl.Text.Trim();
            }
        }

        /// <summary>
        /// Checks that a month table is all-or-nothing. A null table counts as all empty.
        /// MonthsHash stores only trimmed non-empty names and returns null when none exist, so for
        /// a non-null table this is true only when all twelve months have names. The first month
        /// sets the expectation, and any month that differs returns false.
        /// </summary>
        private static bool MonthsEmptyAllSame(Hashtable aMonths)
        {
            if (aMonths == null)
                return true;

            bool first = true, firstIsNull = true;
            string val;
            foreach (string month in _months)
            {
                val = PelnoFenUtils.String(aMonths[month]);
                if (val != null)
                    PelnoFenUtils.Assert(!val.Trim().Equals(""));

                if (first)
                    firstIsNull = val == null;
                else
                    if ((val == null) != firstIsNull)
                    return false;
                first = false;
            }
            return true;
        }

        /// <summary>
        /// For example, if January holds "Mar" and March holds "mar", the first outer pass returns
        /// "March". The caller turns that name into the focus box txtSrcMar or txtDestMar.
        /// </summary>
        private static string TestDuplicatedMonths(Hashtable aMonths)
        {
            // returns a month whose value equals
            // the value of another month,
            // comparing in case insensitive mode
            if (aMonths == null)
                return null;

            string month, tstMonth;
            foreach (string thisMonth in _months)
            {
                month = PelnoFenUtils.String(aMonths[thisMonth]);
                if (month == null)
                    continue;
                PelnoFenUtils.Assert(!month.Trim().Equals(""));
                foreach (string otherMonth in _months)
                    if (thisMonth != otherMonth)
                    {
                        tstMonth = PelnoFenUtils.String(aMonths[otherMonth]);
                        if (tstMonth == null)
                            continue;
                        PelnoFenUtils.Assert(!tstMonth.Trim().Equals(""));
                        if (month.ToUpper().Equals(tstMonth.ToUpper()))
                            return otherMonth;
                    }
            }

            return null;
        }

        /// <summary>
        /// The date half is "yyyy-MM-dd" and the time half "hh:mm:ss".
        /// </summary>
        private static string DftIPathDateOrTimeFormat(bool aRequestTime)
        {
            int idx = _dftIPathDateTime.IndexOf("T");
            if (aRequestTime)
                return _dftIPathDateTime.Substring(idx + 1);
            else
                return _dftIPathDateTime.Substring(0, idx);
        }

        private static string DftIPathDateFormat()
        {
            return DftIPathDateOrTimeFormat(false);
        }

        private static string DftIPathTimeFormat()
        {
            return DftIPathDateOrTimeFormat(true);
        }

        /// <summary>
        /// Sets one side to the standard format. If that side's month table holds text, the user
        /// must confirm, because the table is then cleared. Cancel leaves everything unchanged and
        /// returns false.
        /// </summary>
        private bool SetStandardIPathFormat(string aSrcDest)
        {
            PelnoFenUtils.Assert(aSrcDest.Equals("src") || aSrcDest.Equals("dest"));

            Control ctrl = aSrcDest.Equals("src") ? txtSource : txtDestination;

            bool monthsAllEmpty = MonthsAllEmpty(aSrcDest);
            if (!monthsAllEmpty)
            {
                string ctrlDesc = aSrcDest.Equals("src") ? "source" : "destination";
                DialogResult res = MessageBox.Show("There are non-empty " + ctrlDesc + " months in the list.\n"
                    + "Setting the " + ctrlDesc + " date to standard InfoPath format\n"
                    + "will erase them all."
                    , ApplicationSettings.getMessageBoxTitle()
                    , MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                ctrl.Focus();
                if (res != DialogResult.OK)
                    return false;
            }

            ctrl.Text = _dftIPathDateTime;

            // For the destination only, narrows the format to the bound node's current value. A
            // value with "-" but no ":" gets the date half, one with ":" but no "-" gets the time
            // half, and anything else keeps the full format.
            IXMLDOMNode node = frmMain.GetNodeByPath(_doc.InfoPathDocument.DOM, _ipPath);
            if (node != null && aSrcDest.Equals("dest"))
            {
                string bndVal = node.text;
                bool hasDate = bndVal.IndexOf("-") >= 0;
                bool hasTime = bndVal.IndexOf(":") >= 0;
                if (hasDate && !hasTime)
                    ctrl.Text = DftIPathDateFormat();
                if (!hasDate && hasTime)
                    ctrl.Text = DftIPathTimeFormat();
            }

            ctrl.Focus();
            // The months are cleared only after the format is set, and only when the confirmation
            // was shown and accepted.
            if (!monthsAllEmpty)
                ClearMonths(aSrcDest);

            return true;
        }

        private void btnSrcStdIPath_Click(object sender, System.EventArgs e)
        {
            SetStandardIPathFormat("src");
        }

        /// <summary>
        /// A successful reset also clears the four AM/PM boxes, which belong to the destination
        /// format.
        /// </summary>
        private void btnDestStdIPath_Click(object sender, System.EventArgs e)
        {
            if (SetStandardIPathFormat("dest"))
                chkAM.Checked = chkAM_small.Checked = chkPM.Checked = chkPM_small.Checked = false;
        }

        private void btnSrcClear_Click(object sender, System.EventArgs e)
        {
            ClearMonths("src");
        }

        private void btnDestClear_Click(object sender, System.EventArgs e)
        {
            ClearMonths("dest");
        }

        private void btnSrcEnglish_Click(object sender, System.EventArgs e)
        {
            SetToEnglish("src");
        }

        private void btnDestEnglish_Click(object sender, System.EventArgs e)
        {
            SetToEnglish("dest");
        }

        /// <summary>
        /// Copies each source month box to its destination box, including empty ones.
        /// </summary>
        private void btnDestCpySrc_Click(object sender, System.EventArgs e)
        {
            foreach (string month in _months)
                GetMonthControl("dest", month).Text = GetMonthControl("src", month).Text;
        }

        /// <summary>
        /// Returns {index, length}. With aPrefix the search goes to PelnoFenUtils.IndexOfPrefix;
        /// otherwise it is a plain IndexOf, which gives -1 when the text is absent, paired with the
        /// search string's own length.
        /// </summary>
        private static int[] IndexAndLengthOfPrefix(string aIn, string aSrch, bool aPrefix)
        {
            return (aPrefix) 
                ? PelnoFenUtils.IndexOfPrefix(aIn, aSrch) 
                : new int[] { aIn.IndexOf(aSrch), aSrch.Length };
        }

        /// <summary>
        /// Selects format-string mode. ParseDateTime renders the entered text through
        /// ModelFromFormat, and GetNumbersArray finds the month by the digit 1 rather than by the
        /// month names.
        /// </summary>
        private static bool WorkWithDTFormat()
        {
            return true;
        }

        public static Hashtable GetMatchingMonth(string aDateTime, Hashtable aMonths, bool aAtMigration)
        {
            // Search for months in aDateTime, case insensitive.
            //
            // Return: if no match, hashtable containing "error" with error message.
            //         if match, hashtable containing either "error" with error message or
            //                                               "info" with value MatchingMonthInfo.

            PelnoFenUtils.Assert(aMonths != null);

            // Both the searched text and the month names are upper-cased, so matching ignores
            // case.
            string dateTime = aDateTime.ToUpper();

            string[] months = new string[12];
            int i;
            // Requires an entry for all twelve months, since ToString is called on each one;
            // ParseDateTime's all-or-nothing check provides that.
            for (i = 0; i < 12; i++)
                months[i] = aMonths[_months[i]].ToString().ToUpper();

            Hashtable ret = new Hashtable();

            int matchingPos = -1, matchingLen = -1, matchingMonth = -1;

            // "loose" is passed to FirstPrefixOfOneItem only during migration; otherwise null is
            // passed.
            string front = aAtMigration ? "loose" : null;

            // The result is read as match position, match length, then one or more zero-based
            // month indexes that match there; null means no month matched.
            int[] indsAndLens = PelnoFenUtils.FirstPrefixOfOneItem(dateTime, months, front);

            if (indsAndLens == null)
                ret["error"] = "Date contains no month.";
            else if (indsAndLens.Length > 3)
            {
                // Several months share the match. The first one whose configured name has exactly
                // the matched length wins; with a matched length of 4, a four-character name beats
                // a three-character one. If none fits, the error names the first two candidates.
                int reqLen = indsAndLens[1];
                for (i = 2; i < indsAndLens.Length; i++)
                {
                    int tmpMonth = indsAndLens[i];
                    if (aMonths[_months[tmpMonth]].ToString().Length == reqLen)
                    {
                        matchingMonth = tmpMonth;
                        break;
                    }
                }
                if (matchingMonth == -1)
                {
                    int month1 = indsAndLens[2];
                    int month2 = indsAndLens[3];
                    ret["error"] = "Date contains months "
                        + aMonths[_months[month1]].ToString() + " and "
                        + aMonths[_months[month2]].ToString() + ".";
                }
            }
            else
            {
                // A single candidate: position, length and one month index.
                PelnoFenUtils.Assert(indsAndLens.Length == 3);
                matchingMonth = indsAndLens[2];
            }

            if (ret["error"] != null)
                return ret;

            matchingPos = indsAndLens[0];
            matchingLen = indsAndLens[1];

            // During migration, a digit anywhere before the match rejects it, so a name is
            // accepted only when it comes before every number.
            if (aAtMigration)
            {
                string tstDate = aDateTime.Substring(0, matchingPos);
                char[] digits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
                if (tstDate.IndexOfAny(digits) >= 0)
                {
                    ret["error"] = "Date contains no month.";
                    return ret;
                }
            }
            else
            {
                PelnoFenUtils.Assert(!WorkWithDTFormat());
                // Test date for a second month occurrence.
                indsAndLens = PelnoFenUtils.FirstPrefixOfOneItem(dateTime, months, front, matchingPos + matchingLen);
                // A second search starts just past the first match. Any further month, the same
                // one or another, is reported as an error.
                if (indsAndLens != null)
                {
                    int matchingMonth2 = indsAndLens[2];
                    if (matchingMonth == matchingMonth2)
                        ret["error"] = "Date contains month " + aMonths[_months[matchingMonth]].ToString()
                            + " more than once";
                    else
                        ret["error"] = "Date contains months "
                            + aMonths[_months[matchingMonth]].ToString() + " and "
                            + aMonths[_months[matchingMonth2]].ToString() + ".";
                    return ret;
                }
            }

            MatchingMonthInfo info = new MatchingMonthInfo();
            info.month = matchingMonth;
            info.pos = matchingPos;
            info.len = matchingLen;
            ret["info"] = info;
            return ret;
        }

        private static Hashtable GetNumbersArray(string aDateTime, Hashtable aMonths)
        {
            // Splits the date / time into numbers and separators.
            // Numbers are returned as-is, the month (if aMonths != null)
            // is returned as _monthMark + monthNumber.
            //
            // Return: if successfull, hashtable containing "numbers" with ArrayList
            //         of strings as described above.
            //         if error happened, hashtable containing "error" with error message.

            PelnoFenUtils.Assert(aDateTime != null);
            aDateTime = aDateTime.Trim();
            PelnoFenUtils.Assert(!aDateTime.Equals(""));

            Hashtable ret = new Hashtable();
            ArrayList numbers = new ArrayList();

            // With a month table, the month is taken out first. Without one, the whole text is
            // split and the month stays a plain number such as "01".
            if (aMonths != null)
            {
                int i;

                MatchingMonthInfo info;
                info.month = -1;

                // In format mode the text is the rendered sample, where January shows as "01" or
                // "1". Replacing "01" by "1" leaves exactly one "1" to find. For example,
                // "2003-01-02T04:05:06" becomes "2003-1-02T04:05:06", the month sits at position 5
                // with length 1, and a second "1" would be reported as a duplicated month.
                if (WorkWithDTFormat())
                {
                    aDateTime = aDateTime.Replace("01", "1");
                    i = aDateTime.IndexOf("1");
                    if (i < 0)
                        ret["error"] = "Date contains no month.";
                    else if (aDateTime.IndexOf("1", i + 1) >= 0)
                        ret["error"] = "Duplicated month.";
                    if (ret["error"] != null)
                        return ret;

                    info.month = 0;
                    info.pos = i;
                    info.len = 1;
                }
                else
                {
                    // Outside format mode, the month is found by its configured name.
                    Hashtable matchInfo = GetMatchingMonth(aDateTime, aMonths, false);
                    if (matchInfo["error"] != null)
                        return matchInfo;
                    info = (MatchingMonthInfo)matchInfo["info"];
                }

                // The text before and after the month is split separately, with the marker and
                // one-based month, for example "1_monthmark1", placed between the two parts.
                numbers = PelnoFenUtils.SplitNumbers(aDateTime.Substring(0, info.pos));
                numbers.Add(_monthMark + (info.month + 1));
                numbers.AddRange(PelnoFenUtils.SplitNumbers(aDateTime.Substring(info.pos + info.len)));
            }
            else
                numbers = PelnoFenUtils.SplitNumbers(aDateTime);

            ret["numbers"] = numbers;

            return ret;
        }

        /// <summary>
        /// Checks a .NET custom date/time format and renders it for the sample instant, returning
        /// "result" or "error". Digits are refused, since they would be mixed up with the sample
        /// values that ParseDateTime reads back.
        /// </summary>
        public static Hashtable ModelFromFormat(string aDTFormat)
        {
            PelnoFenUtils.Assert(aDTFormat != null);

            Hashtable ret = new Hashtable();
            int i;
            for (i = 0; i < aDTFormat.Length; i++)
                if (aDTFormat[i] >= '0' && aDTFormat[i] <= '9')
                {
                    ret["error"] = "Digits in date / time format.";
                    return ret;
                }

            // Remove escape sequences from format
            char[] unescapedChars = new char[aDTFormat.Length];
            int j = 0;
            // A backslash drops itself and the next character, so escaped literals such as \t are
            // not checked below. A trailing backslash simply ends the copy.
            for (i = 0; i < aDTFormat.Length; i++)
                if (aDTFormat[i] == '\\')
                    i++;
                else
                    unescapedChars[j++] = aDTFormat[i];
            string frmt = new string(unescapedChars, 0, j);

            // Weekday names (ddd, dddd), month names (MMM, MMMM) and the AM/PM designator t cannot
            // be read back as numbers, so they are refused. A capital T passes as a literal.
            if (frmt.IndexOf("ddd") >= 0)
                ret["error"] = "Wrong date / time format: weekdays not allowed.";
            else if (frmt.IndexOf("MMM") >= 0)
                ret["error"] = "Wrong date / time format: MMM not allowed, use MM instead.";
            else if (frmt.IndexOf("t") >= 0)
                ret["error"] = "Wrong date / time format: un-escaped 't'.";
            if (ret["error"] != null)
                return ret;

            // January 2nd 2003 at 4:05:06; every element has a distinct value, 1 to 6 apart from
            // the year 2003.
            DateTime dt = new DateTime(2003, 1, 2, 4, 5, 6);

            try
            {
                // The leading "-" makes .NET treat even a one-letter format as custom. "d" alone
                // would be the short-date pattern, but "-d" renders "-2" and Substring(1) leaves
                // "2". An invalid format throws, and its message becomes the error.
                ret["result"] = dt.ToString("-" + aDTFormat).Substring(1);
            }
            catch (Exception ex)
            {
                ret["error"] = ex.Message;
            }
            return ret;
        }

        public static Hashtable ParseDateTime(string aSrcDest, string aDateTime, Hashtable aMonths)
        {
            // Parse date /time, left to right, checking for missing elements,
            // duplicate elements, wrong order.
            //
            // Return: for failed recognition, a hashtable containing "error" with error message.
            //         for successful recognition, a hashtable containing "info"
            //         that contains an ArrayList of digits formatted to phrase the array of
            //         elements in the date (_monthMark + monthNumber are replaced
            //         by _dtItem[i] for recognized date / time elements).
            //         Also, "warnings" with string.


            PelnoFenUtils.Assert(aSrcDest.Equals("src") || aSrcDest.Equals("dest"));
            const string wrongFormatText = "wrong date / time format: probably missing separators or un-escaped english letters.";

            Hashtable ret = new Hashtable();

            string warnings = null;

            string msgPrefix = aSrcDest.Equals("src") ? "Source" : "Destination";

            if (aDateTime == null)
            {
                ret["error"] = msgPrefix + " date missing.";
                return ret;
            }

            if (aDateTime.Trim().Equals(""))
            {
                ret["error"] = msgPrefix + " date empty.";
                return ret;
            }

            msgPrefix = aSrcDest.Equals("src") ? "Source date: " : "Destination date: ";

            // Month-table checks come first, so the error can point at a month box through
            // "focus"; "January" is used when the table is incomplete.
            if (!MonthsEmptyAllSame(aMonths))
            {
                ret["error"] = msgPrefix + "months must be either all empty or all non-empty.";
                ret["focus"] = "January";
                return ret;
            }

            string dup = TestDuplicatedMonths(aMonths);
            if (dup != null)
            {
                ret["error"] = msgPrefix + "duplicated months.";
                ret["focus"] = dup;
                return ret;
            }

            bool oldWay = !WorkWithDTFormat();

            // In format mode the entered text is replaced by its rendering for the sample instant;
            // for example "yyyy-MM-ddThh:mm:ss" gives "2003-01-02T04:05:06".
            if (!oldWay)
            {
                Hashtable hashFrmt = ModelFromFormat(aDateTime);
                if (hashFrmt["error"] != null)
                {
                    string err = (string)hashFrmt["error"];
                    // Lower-cases the first letter so the message reads on after the prefix, as in
                    // "Source date: digits in date / time format."
                    hashFrmt["error"] = msgPrefix + err.Substring(0, 1).ToLower() + err.Substring(1);
                    return hashFrmt;
                }
                aDateTime = hashFrmt["result"].ToString();
            }

            // false = not found, true = found
            bool[] found = new bool[7];

            // found is indexed 1 to 6 by element number, and slot 0 is unused. These flags record
            // AM/PM text seen after a time element, and a minute or second met before the elements
            // it needs.
            bool amAlone = false, amInSeparator = false, pmAlone = false, pmInSeparator = false,
                wrongTimeOrder = false;

            Hashtable numbersArrayRet = GetNumbersArray(aDateTime, aMonths);
            if (numbersArrayRet["error"] != null)
            {
                string err = (string)numbersArrayRet["error"];
                numbersArrayRet["error"] = msgPrefix + err.Substring(0, 1).ToLower() + err.Substring(1);
                return numbersArrayRet;
            }

            ArrayList numbersArray = (ArrayList)numbersArrayRet["numbers"];
            ArrayList info = new ArrayList();

            // Whether the last element read was hour, minute or second. It decides where AM/PM
            // text is looked for and when date and time values count as mixed.
            bool time = false;

            int i, idx;
            string number;
            for (i = 0; i < numbersArray.Count; i++)
            {
                number = numbersArray[i].ToString();
                // Separators start with a non-digit and are kept as {null, text}. The month marker
                // starts with "1", so it is handled as an element.
                if (!char.IsDigit(number[0]))
                {
                    if (time)
                    {
                        string tstStr = number.Trim().ToUpper();
                        // "AM" on its own, or followed by a non-letter, counts as standing alone;
                        // any other occurrence counts as part of a separator. Reaching tstStr[2]
                        // means the string is longer than "AM", so that index exists.
                        if (tstStr.Equals("AM") || (tstStr.StartsWith("AM") && !char.IsLetter(tstStr[2])))
                            amAlone = true;
                        else if (tstStr.IndexOf("AM") >= 0)
                            amInSeparator = true;

                        if (tstStr.Equals("PM") || (tstStr.StartsWith("PM") && !char.IsLetter(tstStr[2])))
                            pmAlone = true;
                        else if (tstStr.IndexOf("PM") >= 0)
                            pmInSeparator = true;
                    }
                    info.Add(new string[] { null, number });
                }
                else
                {
                    idx = 0;
                    if (number.StartsWith(_monthMark))
                        idx = 1;
                    else
                    {
                        try
                        {
                            // Convert.ToInt16 throws on text that is not a number or is out of the
                            // short range; this is reported as a format error.
                            idx = Convert.ToInt16(number);
                        }
                        catch
                        {
                            if (oldWay)
                                ret["error"] = msgPrefix 
                                    + "unexpected number " + number
                                    + " .";
                            else
                                ret["error"] = msgPrefix + wrongFormatText;

                            return ret;
                        }
                        // Maps sample values to element numbers: 2003 becomes 3 (year), while 1,
                        // 2, 4, 5 and 6 are already month, day, hour, minute and second. A
                        // two-digit year "03" converts to 3 directly.
                        idx = idx == 2003 ? 3 : idx;
                        // With a month table, a plain 1 is refused; the month has to arrive as the
                        // marker.
                        if (idx == 1 && aMonths != null)
                        {
                            ret["error"] = msgPrefix + "month number " + number + " found when months list is present";
                            return ret;
                        }
                    }
                    // Any other value, such as 0 or 7, cannot be a sample element.
                    if (idx < 1 || idx > 6)
                    {
                        if (oldWay)
                            ret["error"] = msgPrefix
                                + "unexpected number " + number
                                + " .";
                        else
                            ret["error"] = msgPrefix + wrongFormatText;
                        return ret;
                    }
                    if (found[idx])
                    {
                        ret["error"] = msgPrefix + "duplicate " + _dtItem[idx - 1] + ".";
                        return ret;
                    }

                    // A date element after a time element fails only if some date element came
                    // earlier, and the same holds for time after date. "04:05 2003-01-02" passes,
                    // but "2003 04:05 01-02" fails, because the month follows the time while the
                    // year was already found.
                    if (time && idx <= 3)
                    {
                        if (found[1] || found[2] || found[3])
                        {
                            ret["error"] = msgPrefix + "mixed date / time values.";
                        }
                    }
                    if (!time && idx > 3)
                    {
                        if (found[4] || found[5] || found[6])
                        {
                            ret["error"] = msgPrefix + "mixed date / time values.";
                        }
                    }
                    if (ret["error"] != null)
                        return ret;

                    found[idx] = true;
                    time = idx > 3;

                    // A minute needs an hour before it, and a second needs both. For example,
                    // "mm:hh" renders "05:04", which sets this flag and later fails as wrong time
                    // order.
                    if ((idx == 5 && !found[4]) || (idx == 6 && (!found[4] || !found[5])))
                        wrongTimeOrder = true;

                    // Builds a length code: "4" for a four-digit year, "3" for a three-digit year
                    // with a warning, and "2" otherwise. The code gets a "0" prefix when the
                    // number starts with 0, except for four-digit years. So "04" gives "02", "4"
                    // gives "2", "03" gives "02", "2003" gives "4", and the month marker gives
                    // "2".
                    int expLen = 2;
                    if (idx == 3)
                    {
                        // Year - make a 4 digit year, if allowed.
                        if (Convert.ToInt16(number) == 2003)
                            expLen = 4;
                        else
                        {
                            if (number.StartsWith("000"))
                            {
                                ret["error"] = "Wrong year number - too many leading 0's.";
                                return ret;
                            }
                            expLen = number.Length > 2 ? 3 : 2;
                            if (expLen == 3)
                                warnings = PelnoFenCode.AddWarnings(warnings, "3 - digit year.");
                        }
                    }

                    bool tstZero = expLen < 4 && number[0] == '0';
                    string thisNumber = tstZero ? "0" : "";
                    thisNumber += Convert.ToString(expLen);

                    info.Add(new string[] { _dtItem[idx - 1], thisNumber });
                }
            }

            // Completeness rules: a month or day needs a year, a day needs a month, a minute or
            // second needs an hour, and a second needs a minute. For example, "dd/yyyy" renders
            // "02/2003" and fails with a missing month.
            if (!found[1] && !found[2] && !found[3] && !found[4] && !found[5] && !found[6])
            {
                ret["error"] = msgPrefix + "all elements missing.";
                return ret;
            }
            if (!found[3] && (found[1] || found[2]))
            {
                ret["error"] = msgPrefix + "missing year.";
                return ret;
            }
            if (!found[1] && found[2])
            {
                ret["error"] = msgPrefix + "missing month.";
                return ret;
            }
            if (!found[4] && (found[5] || found[6]))
            {
                ret["error"] = msgPrefix + "missing hour.";
                return ret;
            }
            if (!found[5] && found[6])
            {
                ret["error"] = msgPrefix + "missing minute.";
                return ret;
            }
            if (ret["error"] != null)
                return ret;

            if (wrongTimeOrder)
            {
                ret["error"] = msgPrefix + "wrong time order.";
                return ret;
            }

            // One warning per marker; standing alone takes precedence over appearing inside a
            // separator.
            if (amAlone)
                warnings = PelnoFenCode.AddWarnings(warnings, "AM found in time zone - it will not be considered at conversion.");
            else if (amInSeparator)
                warnings = PelnoFenCode.AddWarnings(warnings, "AM found in separator in time zone - it will not be considered at conversion.");
            if (pmAlone)
                warnings = PelnoFenCode.AddWarnings(warnings, "PM found in time zone - it will not be considered at conversion.");
            else if (pmInSeparator)
                warnings = PelnoFenCode.AddWarnings(warnings, "PM found in separator in time zone - it will not be considered at conversion.");

            if (warnings != null)
                ret["warnings"] = warnings;

            ret["info"] = info;
            return ret;
        }

        /// <summary>
        /// Collects one side's month names from keys made of "src" or "dest" plus three letters.
        /// Names are trimmed, blanks are dropped, and each name is stored under the full English
        /// month. Returns null when none remain, which ParseDateTime treats as having no month
        /// table.
        /// </summary>
        public static Hashtable MonthsHash(System.Collections.Hashtable aAttrs, string aSrcDest)
        {
            PelnoFenUtils.Assert(aAttrs != null);
            PelnoFenUtils.Assert(aSrcDest.Equals("src") || aSrcDest.Equals("dest"));

            Hashtable months = new Hashtable();
            string val, tst;
            foreach (string month in _months)
            {
                val = PelnoFenUtils.String(aAttrs[aSrcDest + month.Substring(0, 3)]);
                if (val == null)
                    continue;
                tst = val.Trim();
                if (!tst.Equals(""))
                    months[month] = tst;
            }

            if (months.Count == 0)
                return null;

            return months;
        }

        /// <summary>
        /// Checks a complete attribute table in the form btnOk_Click writes and returns "error",
        /// "warnings" and "focus", where focus names the control to activate. A non-null aSrcValue
        /// is test-converted with Migration.ConvertDateTime, and its problems join the source
        /// warnings.
        /// </summary>
        public static Hashtable CheckMapping(Hashtable aAttr, string aSrcValue)
        {
            PelnoFenUtils.Assert(aAttr != null);

            // Check source
            string srcVal = PelnoFenUtils.String(aAttr["srcValue"]);
            Hashtable srcRet = ParseDateTime("src", srcVal, MonthsHash(aAttr, "src"));
            if (srcRet["error"] != null)
            {
                string focus = PelnoFenUtils.String(srcRet["focus"]);
                // A month name in focus becomes its month box, for example "March" gives
                // "txtSrcMar"; without focus the format box is used.
                srcRet["focus"] = (focus == null) ? "txtSource" : "txtSrc" + focus.Substring(0, 3);
                return srcRet;
            }

            // Check destination
            string destVal = PelnoFenUtils.String(aAttr["destValue"]);
            Hashtable destRet = ParseDateTime("dest", destVal, MonthsHash(aAttr, "dest"));
            if (destRet["error"] != null)
            {
                string focus = PelnoFenUtils.String(destRet["focus"]);
                destRet["focus"] = (focus == null) ? "txtDestination" : "txtDest" + focus.Substring(0, 3);
                return destRet;
            }

            ArrayList srcRecog = (ArrayList)srcRet["info"];
            ArrayList destRecog = (ArrayList)destRet["info"];

            Hashtable ret = new Hashtable();

            // Check AM / PM
            if ((aAttr["AM"] != null) && (aAttr["AM_small"] != null))
            {
                // Checked flags are present as keys whatever their value; am together with AM, or
                // pm together with PM, is a contradiction.
                ret["error"] = "Both am and AM set in destination.";
                ret["focus"] = "chkAM_small";
                return ret;
            }
            if ((aAttr["PM"] != null) && (aAttr["PM_small"] != null))
            {
                ret["error"] = "Both pm and PM set in destination.";
                ret["focus"] = "chkPM_small";
                return ret;
            }

            if ((aAttr["AM"] != null) || (aAttr["AM_small"] != null) || (aAttr["PM"] != null) || (aAttr["PM_small"] != null))
            {
                // If AM / PM, check that hour information was selected.
                bool foundInDest = false;
                int i;
                // Any AM/PM choice needs an "hour" element (_dtItem[3]) in the destination.
                for (i = 0; i < destRecog.Count; i++)
                {
                    string destItem = ((string[])destRecog[i])[0];
                    if ((destItem != null) && destItem.Equals(_dtItem[3]))
                    {
                        foundInDest = true;
                        break;
                    }
                }
                if (!foundInDest)
                {
                    ret["error"] = "AM / PM checked but no hour present.";
                    // Later assignments win, so the focus priority is am, then AM, then pm, then
                    // PM.
                    if (aAttr["PM"] != null) ret["focus"] = "chkPM";
                    if (aAttr["PM_small"] != null) ret["focus"] = "chkPM_small";
                    if (aAttr["AM"] != null) ret["focus"] = "chkAM";
                    if (aAttr["AM_small"] != null) ret["focus"] = "chkAM_small";
                    return ret;
                }
            }

            // inDest holds every element name, so the inDest checks below accept any recognised
            // element. Whether an element appears in both fields is decided by inSrc, the set of
            // elements found in the source.
            Hashtable inDest = new Hashtable();
            
            foreach (string elmt in _dtItem)
                inDest[elmt] = "";

            string missingInSrc = "";
            // Becomes true only when at least one destination element also occurs in the source;
            // otherwise nothing could be converted. Destination elements that are absent from the
            // source only produce the warning collected in missingInSrc.
            bool canProceed = false;

            Hashtable inSrc = new Hashtable();

            int j;
            string item;
            for (j = 0; j < srcRecog.Count; j++)
            {
                item = ((string[])srcRecog[j])[0];
                if ((item != null) && (inDest[item] != null))
                    inSrc[item] = "";
            }
            for (j = 0; j < destRecog.Count; j++)
            {
                item = ((string[])destRecog[j])[0];
                if (item != null)
                {
                    // For example, source "yyyy-MM-dd" with destination "yyyy-MM-ddThh:mm" gives
                    // missingInSrc " hour minute" and sets canProceed to true.
                    if ((inDest[item] != null) && (inSrc[item] == null))
                        missingInSrc += " " + item;
                    if ((inDest[item] != null) && (inSrc[item] != null))
                        canProceed = true;
                }
            }
            if (!canProceed)
            {
                ret["error"] = "All required destination elements are missing in the source field.";
                ret["focus"] = "txtSource";
                return ret;
            }

            // Calculate warnings
            if (missingInSrc != "")
            {
                missingInSrc = "Some required destination elements are missing in the source field:" + "\n"
                    + "   " + missingInSrc;
                srcRet["warnings"] = PelnoFenCode.AddWarnings((string)srcRet["warnings"], missingInSrc);
            }

            string warn = PelnoFenUtils.String(srcRet["warnings"]);

            // Run conversion
            if (aSrcValue != null)
            {
                // Test-converts the sample source value with these attributes; any formatted
                // problems are added to the source warnings.
                Hashtable convertRet = new Hashtable();
                Migration.ConvertDateTime(aSrcValue, aAttr, convertRet);
                string convertWarnings = PelnoFenCode.FormatErrorsAndWarnings(convertRet, aSrcValue);
                if (convertWarnings != null)
                    warn = PelnoFenCode.AddWarnings(warn, convertWarnings);
            }
            if (warn != null)
                warn = "Source field warnings:\n" + "\n" + warn + "\n";

            string destWarn = PelnoFenUtils.String(destRet["warnings"]);
            if (destWarn != null)
                destWarn = "Destination field warnings:\n" + "\n" + destWarn + "\n";

            // Sum everything up
            string warnings = PelnoFenCode.AddWarnings(warn, destWarn);
            // Each section built above ends with a newline; the last character of the combined
            // text is dropped.
            if (warnings != null)
                warnings = warnings.Substring(0, warnings.Length - 1);
            ret["warnings"] = warnings;

            // Focus goes to the source box when there are source warnings, otherwise to the
            // destination box when it has warnings.
            ret["focus"] = warn != null ? "txtSource" : destWarn != null ? "txtDestination" : null;

            return ret;
        }

        /// <summary>
        /// Trims all boxes, writes them into a fresh _attr and checks it with CheckMapping. An
        /// error is shown and focus returns to the named control. Warnings offer OK to accept or
        /// Cancel to go back. Only a result without an error sets DialogResult to OK, which closes
        /// the dialog.
        /// </summary>
        private void btnOk_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Trimmed text is written back, so the stored values match what the boxes show.
                txtSource.Text = txtSource.Text.Trim();
                txtDestination.Text = txtDestination.Text.Trim();
                TrimMonths("src");
                TrimMonths("dest");

                _attr = new Hashtable();
                _attr["type"] = "date / time";
                _attr["srcValue"] = txtSource.Text;
                _attr["destValue"] = txtDestination.Text;
                // Flags are stored only when checked; the readers test whether the key is present.
                if (chkAM.Checked)
                    _attr["AM"] = "checked";
                if (chkAM_small.Checked)
                    _attr["AM_small"] = "checked";
                if (chkPM.Checked)
                    _attr["PM"] = "checked";
                if (chkPM_small.Checked)
                    _attr["PM_small"] = "checked";

                string tmp;
                // Only month boxes with text are stored, so MonthsHash and the constructor see
                // empty months as absent keys.
                foreach (string month in _months)
                {
                    tmp = GetMonthControl("src", month).Text;
                    if (!tmp.Equals(""))
                        _attr["src" + month.Substring(0, 3)] = tmp;
                    tmp = GetMonthControl("dest", month).Text;
                    if (!tmp.Equals(""))
                        _attr["dest" + month.Substring(0, 3)] = tmp;
                }

                string error, warnings, focus;
                Hashtable ret = CheckMapping(_attr, _srcValue);
                {
                    error = PelnoFenUtils.String(ret["error"]);
                    warnings = PelnoFenUtils.String(ret["warnings"]);
                    focus = PelnoFenUtils.String(ret["focus"]);
                    Control ctrl = (focus == null) ? null : PelnoFenUtils.GetControlNamed(this, focus);

                    // Any error or warning must come with a focus naming an existing control,
                    // since ctrl.Focus() is called below.
                    PelnoFenUtils.Assert(!(error != null || warnings != null) || (ctrl != null));

                    if (error != null)
                        MessageBox.Show(error, ApplicationSettings.getMessageBoxTitle()
                            , MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else if (warnings != null)
                    {
                        warnings += "\n\n" + "Press OK to ignore warnings, Cancel to return to mapping.";
                        DialogResult res = MessageBox.Show(warnings, ApplicationSettings.getMessageBoxTitle()
                            , MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                        // Cancel turns the outcome into an empty error. The dialog stays open and
                        // focus moves to the warned control.
                        if (res == DialogResult.Cancel)
                            error = "";
                    }

                    if (error == null)
                        DialogResult = DialogResult.OK;
                    else
                        ctrl.Focus();
                }
            }
            catch (Exception ex)
            {
                PelnoFenUtils.TreatException(ex);
            }
        }

        /// <summary>
        /// Returns the table built by the latest OK press, or null if OK was never pressed.
        /// </summary>
        public Hashtable Attributes() { return _attr; }
    }
}
