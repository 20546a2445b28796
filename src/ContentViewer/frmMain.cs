/*
 * Runs a desktop tool that maps cells of a source document (an HTML page, a table CSV, or another
 * form converted to XML) onto nodes of an InfoPath form, saves those mappings as a migration
 * template, and migrates single files or whole folders with it. Main probes for InfoPath, handles
 * two installer arguments and refuses a second running copy. It then either runs a console batch
 * migration for /m or opens this window. In the window the converted source is shown in an
 * embedded web browser, and context-menu and double-click handlers on its cells read the node
 * selected in InfoPath, turn it into an indexed path with PathString, confirm conflicts and store
 * the mapping in the template of the one open document held in _openedDocument. A polling timer
 * follows the InfoPath selection and recolours mapped cells, while migrations run on a worker
 * thread from NewMigrationThread that reports to a modal progress form the UI thread waits on.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AxSHDocVw;
using TelleRia;
using LicenseManagement;
using LicenseMaster;
using Microsoft.Office.Interop.InfoPath;
using MSXML2;
using mshtml;

using PelnoFenIPath = TelleRia.InfoPathXDocument;
using LicenseData = LicenseMaster.LicMaster.LicenseData;

namespace ContentViewer
{
	public partial class frmMain : System.Windows.Forms.Form
	{
		#region Inner classes
		
		/// <summary>
		/// Binds one source cell id to this form so that a context-menu item's Click event, which
		/// carries no cell information, can forward to the matching frmMain method.
		/// OnContextMenuHandler makes one instance for the plain menu items, and
		/// AddFieldMappingItems makes a separate instance per VTS submenu so each submenu carries
		/// its own tsvType.
		/// </summary>
		private class DelegateWithData
		{
			string   _id     = null;
			frmMain  _parent = null;
			/// <summary>
			/// Read only by the four map-as handlers; it stays Field for the plain menu and is
			/// overwritten by AddFieldMappingItems with Table, Row, Column or Field before any item
			/// can be clicked.
			/// </summary>
			public  TSVType  tsvType = TSVType.Field;
			
			public DelegateWithData (string aId, frmMain aParent)
			{
				_id     = aId;
				_parent = aParent;
			}
			
			/// <summary>
			/// The delete, display and record-migration handlers pass only the id, because they act
			/// on the source cell as a whole rather than on one mapping level.
			/// </summary>
			public void MenuDelMappings_Click (object sender, EventArgs e)
			{
				_parent.DeleteMappings (_id);
			}
			
			public void MenuDisplayMappings_Click (object sender, EventArgs e)
			{
				_parent.DisplayMappings (_id);
			}
			
			public void MenuMigrateRecord_Click (object sender, EventArgs e)
			{
				_parent.MigrateRecord (_id);
			}
			
			public void MenuMapAsText_Click (object sender, EventArgs e)
			{
				_parent.MapAsText (_id, tsvType);
			}
			
			public void MenuMapAsCheckBox_Click (object sender, EventArgs e)
			{
				_parent.MapAsCheckBox (_id, tsvType);
			}
			
			public void MenuMapAsDateTime_Click (object sender, EventArgs e)
			{
				_parent.MapAsDateTime (_id, tsvType);
			}
			
			public void MenuMapAsSpecialText_Click (object sender, EventArgs e)
			{
				_parent.MapAsSpecialText (_id, tsvType);
			}
		}
		
		/// <summary>
		/// Packages the arguments of one migration run so that Migrate can serve as a parameterless
		/// thread entry point; NewMigrationThread creates it and wraps Migrate in a Thread that the
		/// caller starts once the progress form is ready.
		/// </summary>
		private class MigrationThread
		{
			private string strTemplateFile = null;
			/// <summary>
			/// Selects MigrateFile when true and MigrateFolderContent when false; BatchMigrate
			/// passes whether the destination is not an existing directory, so a path that is not a
			/// folder means a single-file run.
			/// </summary>
			private bool isFile = false;
			private frmProgress showProgress = null;
			private string  strSource  = null;
			private string  strDest    = null;
			/// <summary>
			/// In-memory InfoPath document used as the model; MigrateFileOrFolder sets it only when
			/// migrating with the currently open template, and BatchMigrate always passes null.
			/// </summary>
			private PelnoFenIPath modelIPath = null;
			private Migration objMigration = null;
			/// <summary>
			/// Extra options such as SourceIsTableCSV or migrate_record; handed to MigrateFile
			/// only, so a folder run never sees them.
			/// </summary>
			private Hashtable addtInfo = null;
			
			public MigrationThread (string aTemplateFile, bool aFile, frmProgress aShowProgress,
				string aSrc, string aDest, PelnoFenIPath aIPModel, bool aAskOvrAll, Hashtable aAddtInfo)
			{
				// Template, progress form and destination are required, while the source may be
				// null, as in record migration where the data travels in the extra options
				// instead.
				PelnoFenUtils.Assert (aTemplateFile != null);
				PelnoFenUtils.Assert (aShowProgress != null);
				PelnoFenUtils.Assert (aDest         != null);
				
				strTemplateFile = aTemplateFile;
				showProgress    = aShowProgress;
				isFile          = aFile;
				strSource       = aSrc;
				strDest         = aDest;
				modelIPath      = aIPModel;
				addtInfo = aAddtInfo;
				
				// Loading the template here means an empty template fails in the constructor,
				// before any thread exists: a migration pattern with no entries throws
				// MigrationException, which the calling menu handler or batch code reports.
				objMigration = new Migration (strTemplateFile, aAskOvrAll);
				if (objMigration.GetMigrationPattern().Count == 0)
					throw new MigrationException ("No mappings in migration template.");
			}
			
			/// <summary>
			/// Runs on the worker thread: it subscribes the progress form to the file and folder
			/// status events, gives the migration direct access to the form, then runs the file or
			/// folder migration and tells the form how the run ended.
			/// </summary>
			public void Migrate ()
			{
				objMigration.FileMigrationStatusChanged
					+= new WorkProgressEventHandler(showProgress.MigrationStatusChanged);
				objMigration.FolderMigrationStatusChanged
					+= new FolderProgressEventHandler(showProgress.FolderMigrationStatusChanged);
					
				objMigration.progress = showProgress;
				
				try
				{
					if (isFile)
						objMigration.MigrateFile (strSource, strDest, modelIPath, addtInfo);
					else
						objMigration.MigrateFolderContent (strSource, strDest, modelIPath);
					// Terminate is reached only after the migration returns normally;
					// ShowFinalMessage and BatchMigrate later read the form's terminated and
					// exception fields to tell finished, cancelled and failed runs apart.
					showProgress.Terminate ();
				}
				catch (Exception exc)
				{
					// No exception leaves the worker thread; it is handed to the progress form
					// instead, and BatchMigrate rethrows the form's exception once the worker has
					// ended.
					showProgress.Cancel (exc);
				}
			}
		}
		
		/// <summary>
		/// Caches the path variants of one selected InfoPath node, one slot per TSVType, so
		/// GetDisplayInfo can ask for the same variant once per mapping without recomputing it.
		/// Slot 0 holds the node path given to the constructor; the others are derived from it on
		/// first request with MigrationPattern.StandardPath.
		/// </summary>
		private class IPPaths
		{
			/// <summary>
			/// Parallel arrays: known[k] turns true once paths[k] has been filled, so even a null
			/// result from StandardPath is stored and not computed again.
			/// </summary>
			private string[] paths = new string[4];
			private bool[] known = new bool[4];
			private PelnoFenIPath doc = null;
			
			public IPPaths (PelnoFenIPath aDoc, string aNodePath)
			{
				PelnoFenUtils.Assert (aDoc != null);
				PelnoFenUtils.Assert (aNodePath != null);
				
				doc = aDoc;
				paths[0] = aNodePath;
				known[0] = true;
			}
			
			public string Path (TSVType aTSVType)
			{
				int k;
				switch (aTSVType)
				{
					// Slot mapping is Field 0, Column 1, Row 2, with Table and any other value
					// sharing slot 3. For example Path(TSVType.Row) on a fresh instance calls
					// StandardPath(paths[0], Row, doc) once and returns the stored string on every
					// later call.
					case TSVType.Field:  k     = 0;   break;
					case TSVType.Column: k     = 1;   break;
					case TSVType.Row:    k     = 2;   break;
					default:             k     = 3;   break;
				}
				
				if (known[k] == false)
				{
					paths[k] = MigrationPattern.StandardPath (paths[0], aTSVType, doc);
					known[k] = true;
				}
				return paths[k];
			}
		}
		
		#endregion
		
		#region Interop Declarations
		
		/// <summary>
		/// Window message identifiers; WndProc compares incoming messages against the non-client
		/// paint, non-client activate and set-cursor ones.
		/// </summary>
		private const int WM_SIZE        =  0x5;
		private const int WM_ACTIVATE    =  0x6;
		private const int WM_SETCURSOR   = 0x20;
		private const int WM_NCPAINT     = 0x85;
		private const int WM_NCACTIVATE  = 0x86;
		private const int WM_CHAR        = 0x102;
		
		/// <summary>
		/// Win32 RedrawWindow, used by DrawMenuBarAfterNCActivate to invalidate a strip of the
		/// window including its frame; the update region handle is passed as zero so only the
		/// rectangle counts.
		/// </summary>
		[DllImport ("user32.dll")] private static extern bool RedrawWindow(IntPtr hWnd, [In] ref RECT lprcUpdate, IntPtr hrgnUpdate,
																		uint flags);
		
		#endregion
		
		#region Private member data
		
		/// <summary>
		/// The one mapping document the window works on, or null when none is open; OpenDocument
		/// replaces it, while PerformCleanup and CloseDocumentIfNecessary drop it. Handlers reached
		/// from the cell context menu rely on OnContextMenuHandler having checked it.
		/// </summary>
		private IDocument _openedDocument = null;
		/// <summary>
		/// Page shown in the browser when no document is open; PerformCleanup navigates back to it.
		/// </summary>
		private string _defaultDocumentPath = ApplicationSettings.getDefaultDocumentPath();
		
		/// <summary>
		/// Set once in frmMain_Load and returned by MainForm() so static helpers can parent message
		/// boxes and change the cursor; it is still null while Main probes InfoPath before the
		/// window exists.
		/// </summary>
		private static frmMain _mainForm = null;
		
		private System.Windows.Forms.StatusBar sbMain;
		/// <summary>
		/// Polls the InfoPath selection every 100 milliseconds; frmMain_Load wires it, OpenDocument
		/// starts it, PerformCleanup stops it, and each tick stops and restarts it itself.
		/// </summary>
		private System.Windows.Forms.Timer _syncTimer = new System.Windows.Forms.Timer ();
		
		/// <summary>
		/// Arguments left after Main removed the switches; the first one is opened as a migration
		/// template on first activation.
		/// </summary>
		private string[] _args = null;
		/// <summary>
		/// Both Activated and Shown run frmMain_Activated, so this flag makes the start-up file
		/// open and the license checks happen only on the first of those calls.
		/// </summary>
		private bool _firstActivation = true;
		
		private IContainer components;
		private AxSHDocVw.AxWebBrowser axWebViewer;
		private ImageList imgListMain;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox srcDoc;
		private System.Windows.Forms.TextBox destDoc;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ToolTip toolTip1;
		private HTMLDocumentEvents2_Event _docEvent = null;
		
		/// <summary>
		/// Help viewer started from the Help menu; CloseHelp kills it before another is started and
		/// when the window closes.
		/// </summary>
		private Process helpProcess = null;
		
		/// <summary>
		/// True while a migration's progress dialog is open; timer ticks then return at once
		/// without stopping the timer, so selection polling resumes as soon as the flag is cleared.
		/// </summary>
		private bool refreshBlocked = false;
		
			/// <summary>
			/// Asks WndProc to pass a WParam of 1 with the next non-client paint; set by
			/// DrawMenuBarAfterNCActivate and cleared after that paint.
			/// </summary>
			private bool forceDrawMenuBar = false;
		/// <summary>
		/// Set when a non-client activate message arrives and cleared on every idle, so
		/// DrawMenuBarAfterNCActivate only acts between an activation and the next idle.
		/// </summary>
		private bool ncActivateGot = false;
			/// <summary>
			/// The read-only path box that last had focus; the idle handler puts focus back on it
			/// when neither box is focused, starting with srcDoc.
			/// </summary>
			private TextBox lastFocus = null;
		
		#endregion
		#region Constructor
		
		/// <summary>
		/// Only stores the arguments; window setup continues in frmMain_Load. The idle handler is
		/// attached to the application-wide Idle event rather than to the form.
		/// </summary>
		public frmMain (string[] aArgs)
		{
			InitializeComponent();
			
			_args = aArgs;
			
				System.Windows.Forms.Application.Idle += new EventHandler (FrmMain_Idle);
		}
		
		#endregion
		#region methods
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) components.Dispose();
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated methods
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
			this.sbMain = new System.Windows.Forms.StatusBar();
			this.axWebViewer = new AxSHDocVw.AxWebBrowser();
			this.imgListMain = new ImageList(this.components);
			this.srcDoc = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.destDoc = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.axWebViewer)).BeginInit();
			this.SuspendLayout();
			// 
			// sbMain
			// 
			this.sbMain.Location = new System.Drawing.Point(0, 405);
			this.sbMain.Name = "sbMain";
			this.sbMain.Size = new System.Drawing.Size(681, 25);
			this.sbMain.TabIndex = 1;
			// 
			// axWebViewer
			// 
			this.axWebViewer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.axWebViewer.Enabled = true;
			this.axWebViewer.Location = new System.Drawing.Point(8, 96);
			this.axWebViewer.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebViewer.OcxState")));
			this.axWebViewer.Size = new System.Drawing.Size(665, 304);
			this.axWebViewer.TabIndex = 0;
			this.axWebViewer.TabStop = false;
			this.axWebViewer.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(this.axWebViewer_DocumentComplete);
			this.axWebViewer.BeforeNavigate2 += new AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(this.axWebViewer_BeforeNavigate2);
			// 
			// imgListMain
			// 
			this.imgListMain.ImageSize = new System.Drawing.Size(16, 16);
			this.imgListMain.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgListMain.ImageStream")));
			this.imgListMain.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// srcDoc
			// 
			this.srcDoc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.srcDoc.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.srcDoc.Location = new System.Drawing.Point(200, 32);
			this.srcDoc.Name = "srcDoc";
			this.srcDoc.ReadOnly = true;
			this.srcDoc.Size = new System.Drawing.Size(472, 27);
			this.srcDoc.TabIndex = 4;
			this.srcDoc.Text = "<none>";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(24, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(168, 24);
			this.label1.TabIndex = 3;
			this.label1.Text = "Mapping source file:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// destDoc
			// 
			this.destDoc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.destDoc.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.destDoc.Location = new System.Drawing.Point(200, 64);
			this.destDoc.Name = "destDoc";
			this.destDoc.ReadOnly = true;
			this.destDoc.Size = new System.Drawing.Size(472, 27);
			this.destDoc.TabIndex = 6;
			this.destDoc.Text = "<none>";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(-8, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(200, 24);
			this.label2.TabIndex = 5;
			this.label2.Text = "Mapping destination file:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(681, 430);
			this.Controls.Add(this.destDoc);
			this.Controls.Add(this.srcDoc);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.axWebViewer);
			this.Controls.Add(this.sbMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.Closed += new System.EventHandler(this.frmMain_Closed);
			this.Activated += new System.EventHandler(this.frmMain_Activated);
			this.Shown += new System.EventHandler(this.frmMain_Activated);		// Mono without a window manager never raises Activated
			((System.ComponentModel.ISupportInitialize)(this.axWebViewer)).EndInit();
			this.ResumeLayout(false);

		}
		
		#endregion Windows Form Designer generated methods
		
		/// <summary>
		/// Returns the window registered in frmMain_Load, or null before that, for example during
		/// Main's InfoPath probe.
		/// </summary>
		public static frmMain MainForm ()
		{
			return _mainForm;
		}
		
		/// <summary>
		/// Returns the InfoPath node the cursor is in: the first context node, but only when there
		/// are at least two context nodes and nothing is selected. A selection, or fewer than two
		/// context nodes, gives null, which GetInfoPathNode_ErrMsg reports as no current field.
		/// </summary>
		public static IXMLDOMNode GetCurrentInfoPathNode (PelnoFenIPath aDoc)
		{
			PelnoFenUtils.Assert (aDoc != null);
			XMLNodes contextNodes = PelnoFenCode.GetContextNodes (aDoc.Doc, null);
			XMLNodes selectedNodes = PelnoFenCode.GetSelectedNodes (aDoc.Doc);
			if ((contextNodes.Count < 2) || (selectedNodes.Count != 0))
				return null;
			return (IXMLDOMNode)(object)contextNodes[0];
		}
		
		/// <summary>
		/// Public entry that turns an InfoPath node into the indexed path stored in mappings and
		/// read back by GetNodeByPath.
		/// </summary>
		public static string PathString (IXMLDOMNode aNode)
		{
			return PathString_Base (aNode);
		}
		
		/// <summary>
		/// Builds a slash-separated path from the document element down to recNode, each element
		/// step written as name[i] where i counts earlier element siblings with the same name,
		/// starting at 0; non-element nodes such as attributes keep a bare name. For example the
		/// third item element under list under root fields gives fields[0]/list[0]/item[2]. A null
		/// node gives an empty string.
		/// </summary>
		private static string PathString_Base (IXMLDOMNode recNode)
		{
			if (recNode == null)
				return "";
			
			// The first pass counts the nodes from recNode up to and including the document node;
			// subtracting one drops the document, so the item example counts item, list, fields
			// and document as 4 and keeps 3 steps.
			int nrLevels = 0;
			for (IXMLDOMNode node = recNode; node != null; node = PelnoFenUtils.ParentNode (node))
				nrLevels++;
			nrLevels--;
			
			string[] steps = new string[nrLevels];
			// Steps are filled from the end backward, so the root lands at index 0 and string.Join
			// yields root-first order.
			int crt = nrLevels - 1;
			while (true)
			{
				PelnoFenUtils.Assert (recNode.nodeType != DOMNodeType.NODE_DOCUMENT);
				string step = recNode.nodeName;
				if (PelnoFenUtils.IsElement (recNode))
				{
					int index = 0;
					// Only element siblings with the same nodeName count, so text nodes and
					// differently named elements in between do not shift the index.
					for (IXMLDOMNode prev = recNode.previousSibling; prev != null; prev = prev.previousSibling)
						if (PelnoFenUtils.IsElement (prev) && prev.nodeName.Equals (recNode.nodeName))
							index++;
					step = step + "[" + index.ToString() + "]";
				}
				// The second walk must produce exactly as many steps as the first counted: one too
				// many is caught here, too few leaves crt above -1 after the loop, and both are
				// reported as a document inconsistency.
				if (crt < 0)
					throw new Exception (PelnoFenIPath.DocInconsistency);
				steps[crt--] = step;
				recNode = PelnoFenUtils.ParentNode (recNode);
				if (recNode.nodeType == DOMNodeType.NODE_DOCUMENT)
					break;
			}
			if (crt != -1)
				throw new Exception (PelnoFenIPath.DocInconsistency);
			return string.Join ("/", steps);
		}
		
		/// <summary>
		/// Returns aPath with its last aLevel slash-separated steps removed, scanning from the end
		/// and counting slashes. For a[0]/b[0]/c[1], level 1 gives a[0]/b[0], level 2 gives a[0],
		/// level 0 the whole path, and level 3 null because the scan runs off the start.
		/// </summary>
		public static string AncestorPath (string aPath, int aLevel)
		{
			PelnoFenUtils.Assert (aPath != null);
			PelnoFenUtils.Assert (aLevel >= 0);
			
			int nrLeft = aLevel;
			int k;
			for (k = aPath.Length - 1; k >= 0; k--)
			{
				if (nrLeft == 0)
					break;
				if (aPath[k] == '/')
					nrLeft--;
			}
			// A null result also comes from an empty path, and from a path whose last counted
			// slash is its first character, such as /a with level 1.
			return (k < 0)? null: aPath.Substring (0, k + 1);
		}
		
		/// <summary>
		/// Text before the last slash, or null when there is none: a[0]/b[0] gives a[0], and a[0]
		/// gives null.
		/// </summary>
		public static string ParentPath (string aPath)
		{
			PelnoFenUtils.Assert (aPath != null);
			int pos = aPath.LastIndexOf ("/");
			return (pos < 0)? null: aPath.Substring (0, pos);
		}
		
		public static IXMLDOMNode GetNodeByPath (IXMLDOMNode aNode, string aPath)
		{
			return GetNodeByPath_Base (aNode, aPath);
		}
		
		/// <summary>
		/// Inverse of PathString_Base: starting at aNode, each name[i] step moves to the i-th child
		/// whose nodeName equals name, counting from 0, and a final step without brackets is read
		/// as an attribute name. Any step without a match returns null, and a bracketless step
		/// before the last one throws.
		/// </summary>
		private static IXMLDOMNode GetNodeByPath_Base (IXMLDOMNode aNode, string aPath)
		{
			PelnoFenUtils.Assert (aPath != null);
			IXMLDOMNode node = aNode;
			if (node == null)
				return null;
			// An empty path addresses aNode itself; one leading slash is accepted and dropped.
			if (aPath.Equals (""))
				return node;
			
			if (aPath[0] == '/')
				aPath = aPath.Substring (1);
			
			string[] steps = aPath.Split (new char[] {'/'});
			for (int k = 0; k < steps.Length; k++)
			{
				// Splitting item[2] on both brackets gives item, 2 and an empty string, so
				// parts[1] is the index; a bare attribute name gives a single part.
				string[] parts = steps[k].Split (new char[] {'[', ']'});
				string name = parts[0];
				if (parts.Length == 1)
				{
					if (k != steps.Length - 1)
						throw new Exception ("Invalid XML node path: " + aPath);
					return node.attributes.getNamedItem (name);
				}
				
				node = node.firstChild;
				if (node == null)
					return null;
				// A non-numeric index makes int.Parse throw, and the exception reaches the caller.
				int index = int.Parse (parts[1]);
				// found starts at -1 so the first match becomes 0; the loop stops on the index-th
				// match, or ends with node null when the children run out.
				int found = -1;
				for (; node != null; node = node.nextSibling)
				{
					if (string.Compare (node.nodeName, name) == 0)
						found++;
					if (found == index)
						break;
				}
				if (node == null)
					return null;
			}
			return node;
		}
		
		/// <summary>
		/// GetInfoPathApplicationOrThrow either returns a non-null application or throws, so this
		/// returns true or throws; Main turns a throw into a start-up failure message.
		/// </summary>
		static bool CanLinkToInfoPath ()
		{
			return GetInfoPathApplicationOrThrow() != null;
		}
		
		/// <summary>
		/// True when either support file is missing beside the executable; Main uses it to explain
		/// a failed start whose message does not mention InfoPath.
		/// </summary>
		static bool CannotFindOwnFiles ()
		{
			string strPrg = PelnoFenUtils.ProgramDirectory ();
			return (File.Exists (strPrg + "\\FormData.dtd") == false) ||
					(File.Exists (strPrg + "\\HTML_skeleton.html") == false);
		}
		
		/// <summary>
		/// Under Mono the other instances are named after the runtime, with TelleRia.exe on their command line.
		/// </summary>
		static int NrInstancesUnderMono ()
		{
			int nr = 0;
			// The command line of each runtime process is read from /proc, and any process whose
			// file cannot be read is skipped without counting.
			foreach (Process proc in Process.GetProcessesByName ("mono-sgen"))
				try { if (File.ReadAllText ("/proc/" + proc.Id + "/cmdline").Contains ("TelleRia.exe")) nr++; } catch {}
			return nr;
		}
		
		/// <summary>
		/// Quits if other incompatible instances of the program are present.
		/// </summary>
		static void ExitIfOtherInstancesPresent ()
		{
			// The single-instance test below looks processes up by this name, so the program stops
			// when it runs under any other process name.
			if ("TelleRia".Equals (Process.GetCurrentProcess().ProcessName) == false)
			{
				MessageBox.Show ("Program not properly installed: process name is not TelleRia. The program"
					+ " will now exit.", ApplicationSettings.getMessageBoxTitle(),
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				Process.GetCurrentProcess().Kill();
			}
			
			// The total includes this process, so anything other than one means another copy is
			// running; Kill ends the process at once, and Main never reaches its message loop.
			if (1 != Process.GetProcessesByName ("TelleRia").Length + NrInstancesUnderMono ())
			{
				MessageBox.Show ("You may not start more than one instance of TelleRia 1.0."
					+ " The program will now exit.", ApplicationSettings.getMessageBoxTitle(),
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				Process.GetCurrentProcess().Kill();
			}
		}
		
		/// <summary>
		/// STAThread is needed because the form hosts the web browser ActiveX control and talks to
		/// InfoPath and MSHTML through COM. The returned value becomes the process exit code.
		/// </summary>
		[STAThread]
		static int Main (string[] aArgs)
		{
			// InfoPath is probed before anything else because both the installer check below and a
			// normal start need the answer.
			string strExcInfo = null;
			bool   bConnected = false;
			
			try
			{
				bConnected = CanLinkToInfoPath ();
			}
			catch (Exception exc)
			{
				// The type is matched by name suffix so a DoNotDisplayException, thrown when the
				// user cancels the connection retry, leaves strExcInfo null; the failure message
				// then falls back to the generic InfoPath hints.
				if (exc.GetType().ToString().EndsWith ("DoNotDisplayException") == false)
					strExcInfo = exc.Message;
			}
			
			if (aArgs.Length > 0)
			{
				// Installer probe: answers through the exit code only, 0 when InfoPath could be
				// reached and -1 otherwise, without opening the window or running the instance
				// check.
				if (aArgs[0].Equals ("TelleRia_Install_Check_For_IPath"))
					return bConnected? 0: -1;
					
				// Uninstall deactivation runs without a confirmation message and returns 0 even
				// when it fails, after showing the error.
				if (aArgs[0].Equals ("TelleRia_Uninstall_Deactivate"))
				{
					try
					{
						Deact (false);
					}
					catch (Exception exc)
					{
						string strMsg = "Error during progarm deactivation: " + exc.Message +
							"\nThe program may have not been properly deactivated."; 
						MessageBox.Show (strMsg, "TelleRia Uninstall",
							MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					return 0;
				}
			}
			
			// Checked only after the installer arguments, so those two modes work even while a
			// copy of the program is open.
			ExitIfOtherInstancesPresent();
			
			if (!bConnected)
			{
				string strMsg = "TelleRia has encountered a problem and cannot be started.";
				if (strExcInfo != null)
					strMsg += "\nProblem message:\n" + strExcInfo;
				// The InfoPath hints are shown when no message was captured or the message
				// mentions InfoPath in any letter case; otherwise a missing support file is
				// offered as the likely cause.
				if ((strExcInfo == null) || (strExcInfo.ToLower().IndexOf ("infopath") >= 0))
				{
					strMsg += "\nIt seems InfoPath SP1 (or higher) cannot be found.";
					strMsg += "\n\nPossible causes: " +
						"\n  - InfoPath SP1 or higher is not installed on this system" +
						"\n  - InfoPath was installed before the .NET framework"
						+ "\nSee the TelleRia installation instructions for details." +
						"\nIf none of the above causes applies to you, and if the .NET framework 1.1 works well, try reinstalling InfoPath SP1 or higher.";
				}
				else if (CannotFindOwnFiles ())
					strMsg += "\n\nLooks like the program's executable file is in the wrong directory. You may have accidentally moved" +
								" or copied it to another directory, for instance when trying to make a shortcut to it.";
				
				MessageBox.Show (strMsg, ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return -1;
			}
			
			// Every argument is lowercased, file paths included, before the switches are matched;
			// recognised switches are set to null and the array is then passed to
			// PelnoFenUtils.Pack.
			int nrArgsWithoutSwitch = 0;
			for (int k = 0; k < aArgs.Length; k++)
			{
				aArgs[k] = aArgs[k].ToLower ();
				if (aArgs[k].Equals ("/check_assertions"))
				{
					// Turns assertion checking on in both this program's utilities and the license
					// library.
					PelnoFenUtils.assert = LicenseManagement.Common.assert = true;
					aArgs[k] = null;
				}
				else if (aArgs[k].Equals ("/displaykeys"))
				{
					LicMaster.displayGUIDs = 20;
					aArgs[k] = null;
				}
				else nrArgsWithoutSwitch++;
			}
			aArgs = PelnoFenUtils.Pack (aArgs);
			
			LicMaster.applicationName = "TelleRia";
			
			try
			{
				// Batch mode runs entirely from here and never creates the window; its return
				// value is the exit code.
				if ((aArgs.Length > 0) && (aArgs[0].Equals ("/m")))
					return BatchMigrate (aArgs);
				// Blocks until the main window closes.
				System.Windows.Forms.Application.Run (new frmMain (aArgs));
				Trace.Flush();
				return 0;
			}
			catch (Exception exc)
			{
				MessageBox.Show ("An error of type " + exc.GetType().ToString() + " occured. TelleRia will now terminate." +
					"\n\nError message: " + exc.Message, ApplicationSettings.getMessageBoxTitle(),
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return -1;
			}
			finally
			{
				// Temporary files are removed on every path out of the try, including the
				// batch-mode return and the error path.
				PelnoFenCode.DeleteTemporaries();
			}
		}

		/// <summary>
		/// True when aIndex is inside the array and that argument is not a switch. With /m t.xml /s
		/// src, index 2 holds /s, so the destination counts as missing.
		/// </summary>
		static bool NoSwitchArg (string[] aArgs, int aIndex)
		{
			PelnoFenUtils.Assert (aArgs != null);
			PelnoFenUtils.Assert (aIndex >= 0);
			return (aIndex < aArgs.Length) && (aArgs[aIndex].StartsWith("/") == false);
		}
		
		/// <summary>
		/// Maps each switch to the position of its first occurrence in aArgs, or -1 when absent;
		/// later repeats are ignored, and arguments that are not listed switches look up null and
		/// are skipped. For /m t d /p /w /p with switches /s, /p and /w the result is /s -1, /p 3,
		/// /w 4.
		/// </summary>
		static Hashtable GetArgIndex (string[] aArgs, string[] aSwitches)
		{
			PelnoFenUtils.Assert (aArgs != null);
			PelnoFenUtils.Assert (aSwitches != null);
			PelnoFenUtils.Assert (aSwitches.Length > 0);
			
			Hashtable result = new Hashtable ();
			foreach (string strSwitch in aSwitches)
				result[strSwitch] = -1;
			for (int k = 0; k < aArgs.Length; k++)
				if ((result[aArgs[k]] != null) && ((int)result[aArgs[k]] == -1))
					result[aArgs[k]] = k;
			return result;
		}
		
		/// <summary>
		/// Parses the batch command line /m template destination [/s source] [/p] [/w] and runs the
		/// migration; errors go to the console and give -1. Demo mode refuses batch runs with a
		/// message box.
		/// </summary>
		static int BatchMigrate (string[] args)
		{
			PelnoFenUtils.Assert (args[0].Equals ("/m"));
			
			if (LicMaster.IsActivated == false)
			{
				MessageBox.Show ("Batch migration not available in demo mode.",
					ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return -1;
			}
			
			// The template and destination are positional, at indexes 1 and 2 directly after /m.
			string strMTPL = NoSwitchArg (args, 1)? args[1]: null;
			string strDest = NoSwitchArg (args, 2)? args[2]: null;
			Hashtable index = GetArgIndex (args, new string[] {"/s", "/p", "/w"});
			int srcSwitchIndex = (int)index["/s"];
			int srcArgIndex    = srcSwitchIndex + 1;
			// Source is null when /s is absent, and an empty string when /s is the last argument
			// or is followed by another switch, which the error check below reports as a missing
			// source.
			string strSrc = (srcSwitchIndex == -1)? null: (NoSwitchArg (args, srcArgIndex)? args[srcArgIndex]: "");
			
			// Comparing with > 0 works because index 0 always holds /m, so a present switch has
			// index 1 or more and an absent one -1.
			bool showProgress = (int)index["/p"] > 0;
			bool askOvrAll = (int)index["/w"] > 0;
			
			// Only the first problem is reported, checked in the order template, destination,
			// source.
			string strErr = (strMTPL == null)? "Missing MTPL file.":
							(strDest == null)?  "Missing destination file / directory.":
								"".Equals (strSrc)? "Missing source file / directory.":
													null; 
			if (strErr != null)
			{
				strErr = "error: " + strErr + "\n" +
					"syntax: " + "TelleRia /m <MTPL file> <destination file / dir.>\n" +
					"          [/s <source file / dir.>] [/p] [/w]";
				Console.WriteLine (strErr);
				return -1;
			}
			
			try
			{
				BatchMigrate (strMTPL, strSrc, strDest, showProgress, askOvrAll);
				return 0;
			}
			catch (Exception exc)
			{
				Console.WriteLine ("error: " + exc.Message);
			}
			return -1;
		}
		
		/// <summary>
		/// Runs one batch migration and waits for it. The mode comes from the destination: an
		/// existing directory selects a folder migration with the log inside it, anything else a
		/// single-file migration with the log beside the file; for example out\result.xml that is
		/// not a directory migrates one file and logs into out.
		/// </summary>
		static void BatchMigrate (string aMTPL, string aSrc, string aDest, bool aShowProgress, bool aAskOvrAll)
		{
			PelnoFenUtils.Assert (aMTPL != null);
			PelnoFenUtils.Assert (aDest != null);			// There's no default generation of a destination directory
			
			bool bCreateDest = Directory.Exists (aDest) == false;
			
			try
			{
				// Relative paths are resolved against the current directory, and a malformed path
				// is rethrown with a message naming which argument was wrong.
				aMTPL = Path.GetFullPath (aMTPL);
			}
			catch (Exception exc)
			{
				throw new Exception ("Invalid MTPL path: " + exc.Message);
			}
			try
			{
				aDest = Path.GetFullPath (aDest);
			}
			catch (Exception exc)
			{
				throw new Exception ("Invalid destination file: " + exc.Message);
			}
			
			string strLogDir = bCreateDest? Path.GetDirectoryName (aDest): aDest;
			
			try
			{
				// Any log from an earlier run is removed first; a failure to delete it is ignored.
				File.Delete (strLogDir + "\\TelleRiaMigrationLog.txt");
			}
			catch {};
			
			// The progress form is created even when it is never shown, because the worker reports
			// to it and the results are read from it afterward.
			frmProgress frmProg = new frmProgress (null, aSrc, aDest, aMTPL);
			Thread thr = NewMigrationThread (aMTPL, bCreateDest, frmProg,
				aSrc, aDest, null, aAskOvrAll, null);
			// With /p the worker starts from the form's Shown event; without it the worker starts
			// at once and no window appears.
			if (aShowProgress)
				frmProg.Shown += delegate { thr.Start (); };	// not before: Mono makes the window visible before its handle exists
			else
				thr.Start ();
			
			if (aShowProgress)
				frmProg.ShowDialog ();			// This will block until _progress.terminated = true
				
			// Waiting on workerEnded holds this thread until the worker is done in both modes, so
			// exception and log state are read only after it finishes.
			frmProg.workerEnded.WaitOne ();
            
			// A failed run is rethrown here, so the batch caller prints it and exits with -1.
			if (frmProg.exception != null)
				throw frmProg.exception;
			
			string strLogPath = strLogDir + "\\TelleRiaMigrationLog.txt";
			try
			{
				// Problems recorded during the run are written to the log; a failure to write or
				// close it becomes an exception naming the log path.
				frmProg.OutputProblems ();
			}
			catch
			{
				throw new Exception ("Could not create log file " + strLogPath + " .");
			}
			try
			{
				if (frmProg.logFile != null)
					frmProg.logFile.Close ();
			}
			catch
			{
				throw new Exception ("Problems closing log file " + strLogPath + " .");
			}
		}
		
		/// <summary>
		/// Completes window setup after the constructor: resets to the no-document state, builds
		/// the menu and toolbar, restores the saved window bounds and wires the selection timer
		/// without starting it. Registering as the main form last means MainForm() stays null until
		/// everything above is done.
		/// </summary>
		private void frmMain_Load(object sender, System.EventArgs e)
		{
			Text = "TelleRia";
			PerformCleanup ();
			
			AddMenu (this);
			AddToolbar (this);
			
			// The saved array holds left, top, width and height in that order, the same order
			// frmMain_Closed writes; null means nothing has been saved yet.
			int[] ints = Settings.MainWindowPosition;
			if (ints != null)
			{
				Left   = ints[0];
				Top    = ints[1];
				Width  = ints[2];
				Height = ints[3];
			}
			
			_syncTimer.Tick += new System.EventHandler (TimerEventProcessor);
			_syncTimer.Interval = 100;
			
			PelnoFenUtils.Assert ( _mainForm == null);
			_mainForm = this;
		}
		
		/// <summary>
		/// Not calling the base method also keeps the KeyDown event from being raised for the form.
		/// </summary>
		protected override void OnKeyDown (KeyEventArgs args)
		{
			args.Handled = true;     // neutralize Alt + F4
		}
		
		/// <summary>
		/// The first call, from either Activated or Shown, opens _args[0] as a migration template
		/// and runs the license checks; later calls only find the flag already cleared and do
		/// nothing.
		/// </summary>
		private void frmMain_Activated(object sender, System.EventArgs e)
		{
			bool bFirstActivation = _firstActivation;
			_firstActivation = false;
			string strArg = (!bFirstActivation || (_args.Length <= 0))? null: _args[0];
			
			if (PelnoFenUtils.False ())		// debug
			{
				StreamWriter writer = new StreamWriter ("I:\\proj\\InfoPath\\Sample\\trace.txt", false);
				writer.Write (strArg == null? "<null>": strArg); 
				writer.Close ();
			}
			
			if (strArg != null)
			{
				try
				{
					// The document class comes from ApplicationSettings; a load or open failure is
					// reported and start-up continues with no document.
					IDocument appDoc = DocumentFactory.GetDocument(ApplicationSettings.getDocumentType());
					appDoc.Load (strArg);
					OpenDocument (appDoc);
				}
				catch (Exception exc)
				{
					PelnoFenUtils.TreatException (exc);
				}
			}
			
			if (bFirstActivation)
			{
				// An active license whose stored computer id differs from the current one must be
				// dropped or the program ends; choosing Yes clears the stored license and marks
				// the local copy inactive, so the demo-mode message below follows.
				PelnoFenUtils.ActivateCrtApp ();		// get correct behavior with modal messages displayed at program startup 
				LicMaster.LicenseData licData = LicMaster.RetrieveLicData ();
				if (licData.active && (Settings.CompId != frmActivate.GetComputerId()))
				{
					DialogResult result = MessageBox.Show (this, "It appears that TelleRia has been activated on a different computer."
						+ " It is also possible that the NIC boards of the system have been changed since activation."
						+ " Please see user manual or help for further details.\nDo you want to deactivate the program"
						+ " and continue in demo mode ? If you press No, TelleRia will terminate.",
						ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.YesNo, MessageBoxIcon.Error);
					if (result == DialogResult.No)
						Process.GetCurrentProcess().Kill();
						
					LicMaster.ClearLicenseData ();
					licData.active = false;
				}
				
				// In demo mode the remaining number of file migrations is shown once at start-up.
				if (licData.active == false)
					MessageBox.Show (this, "TelleRia is running in demo mode. You have " + licData.nrFileMigrations
						+ " file migrations left.\nTo activate the program, select menu item Help / Activate program."
						, ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
		
		private void frmMain_Closed (object sender, System.EventArgs e)
		{
			// Bounds are stored only in the normal state, so a maximized or minimized size is
			// never saved as the restore size.
			if (WindowState == FormWindowState.Normal)
			{
				int[] ints = new int[4];
				ints[0] = Left;
				ints[1] = Top;
				ints[2] = Width;
				ints[3] = Height;
				Settings.MainWindowPosition = ints;
			}
			
			CloseHelp();
		}
		
		/// <summary>
		/// Loads an icon embedded as a resource named Icons.&lt;name&gt; in this form's namespace.
		/// </summary>
		private System.Drawing.Icon IconFromApp (string aName)
		{
			return new System.Drawing.Icon(this.GetType(), "Icons." + aName);
		}
		
		/// <summary>
		/// Builds the File, Mapping, Migrate and Help menus. Close carries the Alt+F4 shortcut and
		/// calls Close, so the save prompt in frmMain_Closing still runs; the two Mapping items
		/// call DeleteMappings with an empty string for all mappings and with currentInfoPathField
		/// for the selected InfoPath field.
		/// </summary>
		private void AddMenu (frmMain defaultForm)
		{
			// Main menu
			MainMenu mainMenu = new MainMenu();
			
			// File
			MenuItem fileMenu = new IconMenuItem ();
			fileMenu.Text = "&File";
			fileMenu.MenuItems.Add (new IconMenuItem ("&New ...", IconFromApp ("NEW.ICO"), new System.EventHandler(mnuFileMenuNew_Click), Shortcut.CtrlN));
			fileMenu.MenuItems.Add (new IconMenuItem ("&Open ...", IconFromApp ("open.ico"), new System.EventHandler(mnuFileMenuOpen_Click), Shortcut.CtrlO));
			fileMenu.MenuItems.Add (new IconMenuItem ("&Save", IconFromApp ("save.ico"), new System.EventHandler(mnuFileMenuSave_Click), Shortcut.CtrlS));
			fileMenu.MenuItems.Add (new IconMenuItem ("Save &As ...", null, new System.EventHandler(mnuFileMenuSaveAs_Click)));
			fileMenu.MenuItems.Add ("-");
			fileMenu.MenuItems.Add (new IconMenuItem ("&Close", null, new System.EventHandler(mnuFileMenuExit_Click), Shortcut.AltF4));
			mainMenu.MenuItems.Add (fileMenu);

			// Mapping
			MenuItem mappingsMenu = new IconMenuItem ();
			mappingsMenu.Text = "&Mapping";
			mappingsMenu.MenuItems.Add (new IconMenuItem ("&Clear mappings", null, new System.EventHandler(mnuFileClearMappings_Click)));
			mappingsMenu.MenuItems.Add (new IconMenuItem ("&Delete mappings for current InfoPath field", null,
				new System.EventHandler (mnuFileDeleteMappingsForIPathField_Click)));
			mainMenu.MenuItems.Add (mappingsMenu);

			// Migrate
			MenuItem migrateMenu = new IconMenuItem ();
			migrateMenu.Text = "Mig&rate";
			migrateMenu.MenuItems.Add (new IconMenuItem ("F&ile ...", IconFromApp ("MIGRATEFILE.ICO"), new System.EventHandler(mnuMigrateMenuMigrateFile_Click)));
			migrateMenu.MenuItems.Add (new IconMenuItem ("F&older ...", IconFromApp ("MIGRATE.ICO"), new System.EventHandler(mnuMigrateMenuMigrateContent_Click)));
			mainMenu.MenuItems.Add (migrateMenu);

			// Help
			MenuItem helpMenu = new IconMenuItem ();
			helpMenu.Text = "&Help";
			helpMenu.MenuItems.Add (new IconMenuItem("&Help", IconFromApp ("help.ICO"), new System.EventHandler(mnuHelpMenuHelp_Click), Shortcut.F1));
			helpMenu.MenuItems.Add ("-");
			helpMenu.MenuItems.Add (new IconMenuItem("Acti&vate product", null,
				new System.EventHandler(mnuHelpMenuSimpleActivate_Click)));
			helpMenu.MenuItems.Add (new IconMenuItem("&Deactivate product", null,
				new System.EventHandler(mnuHelpMenuSimpleDeactivate_Click)));
			helpMenu.MenuItems.Add ("-");
			helpMenu.MenuItems.Add (new IconMenuItem("&About", null, new System.EventHandler(mnuHelpMenuAbout_Click)));
			mainMenu.MenuItems.Add(helpMenu);
			
			defaultForm.Menu = mainMenu;
		}
		
		/// <summary>
		/// Adds two flat toolbars: a narrow one without buttons, and the command bar whose buttons
		/// mainToolbar_ButtonClick dispatches by their Tag strings. ImageIndex values point into
		/// imgListMain, so reordering that image list changes the icons.
		/// </summary>
		private void AddToolbar (frmMain defaultForm)
		{
			// Menu bar
			System.Windows.Forms.ToolBar toolBarMenuBar = new ToolBar();
			toolBarMenuBar.Appearance 	= System.Windows.Forms.ToolBarAppearance.Flat;
			toolBarMenuBar.BorderStyle 	= System.Windows.Forms.BorderStyle.None;
			toolBarMenuBar.ButtonSize = new Size (6, 6);
			toolBarMenuBar.Divider = true;
			defaultForm.Controls.Add(toolBarMenuBar);

			// Command bar
			System.Windows.Forms.ToolBar toolBarCommandBar = new ToolBar();
			toolBarCommandBar.Appearance 	= System.Windows.Forms.ToolBarAppearance.Flat;
			toolBarCommandBar.BorderStyle 	= System.Windows.Forms.BorderStyle.None;
			toolBarCommandBar.ButtonSize = new Size (16, 16);
			toolBarCommandBar.Divider = true;
			toolBarCommandBar.Wrappable = false;
			toolBarCommandBar.ImageList = imgListMain;
			toolBarCommandBar.ButtonClick += new ToolBarButtonClickEventHandler (mainToolbar_ButtonClick);
			
			ToolBarButton oButtonExit 		= new System.Windows.Forms.ToolBarButton();
			oButtonExit.ToolTipText 		= "Exit";
			oButtonExit.Tag 				= "EXIT";
			oButtonExit.ImageIndex			= 4;
			
			ToolBarButton oButtonNew 		= new System.Windows.Forms.ToolBarButton();
			oButtonNew.ToolTipText 			= "New";
			oButtonNew.Tag 					= "NEW";
			oButtonNew.ImageIndex			= 0;
			
			ToolBarButton oButtonOpen 		= new System.Windows.Forms.ToolBarButton();
			oButtonOpen.ToolTipText 		= "Open";
			oButtonOpen.Tag 				= "OPEN";
			oButtonOpen.ImageIndex			= 1;
			
			ToolBarButton oButtonSave 		= new System.Windows.Forms.ToolBarButton();
			oButtonSave.ToolTipText 		= "Save";
			oButtonSave.Tag 				= "SAVE";
			oButtonSave.ImageIndex			= 2;
			
			ToolBarButton oButtonSep1       = new System.Windows.Forms.ToolBarButton();
			oButtonSep1.Style               = ToolBarButtonStyle.Separator;
			
			ToolBarButton oButtonMigFold 	= new System.Windows.Forms.ToolBarButton();
			oButtonMigFold.ToolTipText 		= "Migrate folder";
			oButtonMigFold.Tag 				= "MIGRATE FOLDER";
			oButtonMigFold.ImageIndex		= 6;
			
			ToolBarButton oButtonMigFile 	= new System.Windows.Forms.ToolBarButton();
			oButtonMigFile.ToolTipText 		= "Migrate file";
			oButtonMigFile.Tag 				= "MIGRATE FILE";
			oButtonMigFile.ImageIndex		= 7;
			
			ToolBarButton oButtonSep2       = new System.Windows.Forms.ToolBarButton();
			oButtonSep2.Style               = ToolBarButtonStyle.Separator;
			
			ToolBarButton oButtonHelp 		= new System.Windows.Forms.ToolBarButton();
			oButtonHelp.ToolTipText 		= "Help";
			oButtonHelp.Tag 				= "HELP";
			oButtonHelp.ImageIndex			= 3;
			
			// Buttons appear in the order they are added, with separators after Save and after the
			// two migration buttons.
			toolBarCommandBar.Buttons.Add (oButtonNew);
			toolBarCommandBar.Buttons.Add (oButtonOpen);
			toolBarCommandBar.Buttons.Add (oButtonSave);
			toolBarCommandBar.Buttons.Add (oButtonSep1);
			
			toolBarCommandBar.Buttons.Add (oButtonMigFold);
			toolBarCommandBar.Buttons.Add (oButtonMigFile);
			toolBarCommandBar.Buttons.Add (oButtonSep2);
				
			toolBarCommandBar.Buttons.Add (oButtonHelp);
			
			defaultForm.Controls.Add(toolBarCommandBar);
		}
		
		/// <summary>
		/// Navigation is asynchronous: this returns before the page loads, and
		/// axWebViewer_DocumentComplete attaches the event handlers once it has.
		/// </summary>
		private void LoadDocumentInWebViewer (AxSHDocVw.AxWebBrowser aBrowser, string aDocPath)
		{
			PelnoFenUtils.Assert (aBrowser != null);
			object  objInt    =  0;
			object  objString =  "";
			
			aBrowser.Navigate (aDocPath, ref objInt, ref objString, ref objString, ref objString);
		}
		
		private void LoadViewerDocumentFromFile (string aPath)
		{
			LoadDocumentInWebViewer (axWebViewer, aPath); 
		}
		
		private void LoadViewerDocument (XmlDocument aDoc)
		{
			PelnoFenUtils.Assert (aDoc != null);
			// XML output is saved to the temporary writing path, and the browser then navigates to
			// the reading path PelnoFenCode supplies.
			aDoc.Save (PelnoFenCode.TempHTMLPathForWriting ());
			LoadViewerDocumentFromFile (PelnoFenCode.TempHTMLPathForReading());
		}
		
		private void LoadViewerDocument (string aContents, Encoding aEncoding)
		{
			PelnoFenUtils.Assert (aContents != null);
			// Raw markup is written with the given encoding to the temporary file before
			// navigation.
			PelnoFenCode.WriteTempHTML (aContents, aEncoding);
			LoadViewerDocumentFromFile (PelnoFenCode.TempHTMLPathForReading());
		}
		
		private void LoadViewerDocument (IHTMLDocument3 aDoc)
		{
			PelnoFenUtils.Assert (aDoc != null);
			// The parsed document is serialized back through the outerHTML of its root element and
			// written as UTF-8.
			LoadViewerDocument (aDoc.documentElement.outerHTML, Encoding.UTF8);
		}
		
		/// <summary>
		/// Creates a new InfoPath application object, retrying every 100 milliseconds until one is
		/// created; it never returns null. Every 20th failed attempt asks Retry or Cancel, so
		/// attempts 1 to 19 are silent, the 20th asks, and after Retry the 40th asks next; Cancel
		/// throws DoNotDisplayException, which Main keeps out of its failure message.
		/// </summary>
		public static Microsoft.Office.Interop.InfoPath.Application GetInfoPathApplicationOrThrow ()
		{
			int nrTries = 1;
			while (true)
			{
				try
				{
					Microsoft.Office.Interop.InfoPath.Application result = new Microsoft.Office.Interop.InfoPath.ApplicationClass ();
					if (result != null)
						return result;
					PelnoFenCode.LogError ("new InfoPath.ApplicationClass () returned null");
				}
				catch (Exception exc)
				{
					PelnoFenCode.LogError (exc.Message);
				}
				Thread.Sleep (100);
				
				if ((nrTries % 20) == 0)
				{
					PelnoFenUtils.ActivateCrtApp ();
					
					// MainForm() is null when this runs from Main, so the question then has no
					// owner window.
					DialogResult result = MessageBox.Show (MainForm(), "Problems connecting to InfoPath.\nInfoPath SP1 or higher may be missing,"
						+ " in which case you should close the application. Or you may be experiencing a timing problem,"
						+ " in which case you should wait a few seconds and press the Retry button.", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
					
					if (result == DialogResult.Cancel)
						throw new DoNotDisplayException ("Cannot connect to InfoPath.");
				}
				
				nrTries++;
			}
		}
		
		/// <summary>
		/// This method returns an open document with a particular URI, or null if none can be found.
		/// </summary>
		/// <param name="aURI">
		/// The URI of the document to be returned.
		/// </param>
		/// <returns>
		/// A <see cref="Microsoft.Office.Interop.InfoPath._XDocument"/>
		/// instance having the URI aURI, if such an exists, or null, if not.
		/// </returns>
		public static Microsoft.Office.Interop.InfoPath._XDocument GetExistingIPathDocument (string aURI)
		{
			// Gets InfoPath through GetInfoPathApplicationOrThrow and compares each open
			// document's URI with case-sensitive string.Compare, so the same file spelled with
			// different letter case is not found.
			Microsoft.Office.Interop.InfoPath.Application ipApp = GetInfoPathApplicationOrThrow();
			foreach (Microsoft.Office.Interop.InfoPath.XDocument doc in ipApp.XDocuments)
				if (string.Compare (aURI, doc.URI.ToString()) == 0)
					return doc;
			return null;
		}
		
		/// <summary>
		/// This method returns an InfoPath document using its URI.
		/// It looks for a document opened with that URI, and opens a new one if none exists.
		/// </summary>
		/// <param name="aURI">
		/// Document URI.
		/// </param>
		/// <returns>
		/// A <see cref="Microsoft.Office.Interop.InfoPath._XDocument"/>
		/// </returns>
		public static Microsoft.Office.Interop.InfoPath._XDocument GetIPathDocument_NoTest (string aURI)
		{
			Microsoft.Office.Interop.InfoPath._XDocument doc = GetExistingIPathDocument (aURI);
			if (doc != null)
				return doc;
				
			Microsoft.Office.Interop.InfoPath.Application ipApp = GetInfoPathApplicationOrThrow();
			// A .xsn path, in any letter case, creates a new form from that template; any other
			// path is opened as an existing form.
			doc = aURI.ToUpper().EndsWith (".XSN")?
				ipApp.XDocuments.NewFromSolution (aURI):
				ipApp.XDocuments.Open (aURI, 2);
			
			// The main form's cursor is set to the wait cursor when the window exists.
			if (MainForm() != null)
				MainForm().ForceChangeCursor (Cursors.WaitCursor);
			
			return doc;
		}
		
		/// <summary>
		/// Treats the document as ready once GetContextNodes succeeds, trying four times 200
		/// milliseconds apart, about 0.8 seconds per round. Any exception counts as not ready;
		/// after each failed round the user chooses Retry or Cancel, and Cancel throws
		/// DoNotDisplayException.
		/// </summary>
		public static Microsoft.Office.Interop.InfoPath._XDocument GetInfoPathDocument (Microsoft.Office.Interop.InfoPath._XDocument aDoc)
		{
			PelnoFenUtils.Assert (aDoc != null);
			string sMsg;
			DialogResult result;
			
			while (true)
			{
				for (int k = 0; k < 4; k++)
				{
					try
					{
					PelnoFenCode.GetContextNodes (aDoc, null);
						return aDoc;
					}
					catch {};
					Thread.Sleep (200);
				}
				
				PelnoFenUtils.ActivateCrtApp ();
				sMsg = "The InfoPath document\n" + aDoc.URI + "\nappears not to have finished opening.";
				result = MessageBox.Show (sMsg, ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.RetryCancel,
						MessageBoxIcon.Question);
						
				if (result != DialogResult.Retry)
					throw new DoNotDisplayException ("Cannot open InfoPath document.");
			}
		}
		
		public static Microsoft.Office.Interop.InfoPath._XDocument GetInfoPathDocument (string aURI)
		{
			Microsoft.Office.Interop.InfoPath._XDocument doc = GetIPathDocument_NoTest (aURI);
			// A null document is returned as is, without the readiness probe.
			if (doc == null)
				return null;
			return GetInfoPathDocument (doc);
		}
		
		private void SetSrcDestDocText (System.Windows.Forms.TextBox aBox, string aText)
		{
			PelnoFenUtils.Assert (srcDoc.Equals (aBox) || (destDoc.Equals (aBox)));
			PelnoFenUtils.Assert (aText != null);
			
			aBox.Text = aText;
			aBox.Select (1000000, 0);		// Show end of file name, which is more important
			toolTip1.SetToolTip (aBox, aText.Equals ("<none>")? "": aText); 
		}
		
		/// <summary>
		/// Returns the window to the no-document state. It only drops _openedDocument without
		/// closing it, so callers that own an open document close it first, as TimerEventProcessor
		/// does.
		/// </summary>
		private void PerformCleanup()
		{
			LoadViewerDocumentFromFile (_defaultDocumentPath);
			_openedDocument = null;
			Text = "TelleRia";
			SetSrcDestDocText (srcDoc, "<none>");
			SetSrcDestDocText (destDoc, "<none>");
			_syncTimer.Stop ();
		}
		
		private void axWebViewer_DocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e)
		{
			// Runs for every completed navigation, so handlers are attached again to each newly
			// loaded page, the default page included; failures are reported instead of propagating
			// into the browser control.
			try
			{
				AttachEvents();
			}
			catch (Exception exc)
			{ 
				PelnoFenUtils.TreatException (exc);  
			} 
		}
		
		private void axWebViewer_BeforeNavigate2(object sender, AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event e)
		{
			try
			{
				// We accept it every time as it's safer.
				// Trying to cancel it may crash the browser window.
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);  
			} 
		}
		
		private void mainToolbar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			try
			{
				// Buttons are identified by their Tag string; a tag without a case trips the
				// assertion.
				switch (e.Button.Tag.ToString())
				{
					case "EXIT":				mnuFileMenuExit_Click		(sender, e);			break;
					case "NEW":					mnuFileMenuNew_Click		(sender, e);			break;
					case "OPEN":				mnuFileMenuOpen_Click		(sender, e);			break;
					case "SAVE":				mnuFileMenuSave_Click		(sender, e);			break;
					case "SAVE AS":				mnuFileMenuSaveAs_Click		(sender, e);			break;
					case "MIGRATE FOLDER":		mnuMigrateMenuMigrateContent_Click(sender, e);	break;
					case "MIGRATE FILE":		mnuMigrateMenuMigrateFile_Click(sender, e);		break;
					case "HELP":				mnuHelpMenuHelp_Click		(sender, e);			break;
					default: PelnoFenUtils.Assert (false, "Toolbar button " + e.Button.Tag.ToString() + " not implemented.");	break;
				}
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		/// <summary>
		/// Returns the current InfoPath node of the open document, or null after telling the user
		/// there is none; every caller stops on null.
		/// </summary>
		private IXMLDOMNode GetInfoPathNode_ErrMsg ()
		{
			IXMLDOMNode aNode = GetCurrentInfoPathNode (_openedDocument.InfoPathDocument);
			if (aNode == null)
				MessageBox.Show ("No current InfoPath field.", ApplicationSettings.getMessageBoxTitle(),
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return aNode;
		}
		
		/// <summary>
		/// Converts an InfoPath path into the variant stored for the given TSVType, computed
		/// against the open document.
		/// </summary>
		public string StandardPath (string aIPPath, TSVType aTSVType)
		{
			return MigrationPattern.StandardPath (aIPPath, aTSVType, _openedDocument.InfoPathDocument);
		}
		
		/// <summary>
		/// For table CSV sources the cell id is converted with TableCSVId before lookup, so reads
		/// use the same key form as AddMapping, ConfirmWarningsIfAny and DeleteMappings.
		/// </summary>
		private Hashtable GetMapping (IMigrationPattern aMTPL, string aIPPath, string aId, TSVType aTSVType)
		{
			string strId = aMTPL.SourceIsTableCSV? PelnoFenCode.TableCSVId (aId): aId;
			return aMTPL.GetMapping (aIPPath, strId, aTSVType, _openedDocument.InfoPathDocument);
		}
		
		/// <summary>
		/// Stores the mapping under the same converted id that GetMapping reads; MapAsText passes a
		/// null aMapping, since plain text has no attributes.
		/// </summary>
		private void AddMapping (IMigrationPattern aMTPL, string aIPPath, string aId, TSVType aTSVType, Hashtable aMapping)
		{
			string strId = aMTPL.SourceIsTableCSV? PelnoFenCode.TableCSVId (aId): aId;
			aMTPL.addMapping (aIPPath, strId, aTSVType, _openedDocument.InfoPathDocument, aMapping);
		}
		
		/// <summary>
		/// Collects every conflict for a planned mapping of type aType into one warning and asks OK
		/// or Cancel; it returns false only when the user cancels, and true without asking when
		/// nothing was found. The checks are an existing mapping of the pair with another type, a
		/// VTS column mapping of another type for field mappings, an XFDF cell holding Off for
		/// non-check types, and other mappings already on the source or destination field or
		/// column.
		/// </summary>
		private bool ConfirmWarningsIfAny (string aType, string aId, string aIPPath, IMigrationPattern aMTPL, TSVType aTSVType)
		// aId: can be a table CSV id.
		{
			PelnoFenUtils.Assert (aId != null);
			PelnoFenUtils.Assert (aIPPath != null);
			PelnoFenUtils.Assert (aType != null);
			PelnoFenUtils.Assert (aMTPL != null);
			
			string strId = aMTPL.SourceIsTableCSV? PelnoFenCode.TableCSVId (aId): aId;
			string strWarning = null;
			
			Hashtable mapping = GetMapping (aMTPL, aIPPath, aId, aTSVType);
			Hashtable vtsColumnMapping = null;
			bool alreadyMapped = false;
			
			// An existing mapping of the same type is not a warning; it only sets alreadyMapped,
			// which suppresses the XFDF hint below.
			if (mapping != null)
			{
				string strDupType = mapping["type"].ToString();
				if (strDupType.Equals (aType) == false)
					strWarning = "A mapping of type " + strDupType + " already exists.";
				else
					alreadyMapped = true;
			}
			
			// The VTS column check is made only when no type conflict was found yet and the
			// planned mapping is field-level.
			if ((strWarning == null) && (aTSVType == TSVType.Field))
			{
				vtsColumnMapping = GetMapping (aMTPL, aIPPath, aId, TSVType.Column);
				if (vtsColumnMapping != null)
				{
					string strDupType = vtsColumnMapping["type"].ToString();
					if (strDupType.Equals (aType) == false)
						strWarning = "A VTS column mapping of type " + strDupType + " already exists.";
				}
			}
		
			// The XFDF hint applies to new non-check mappings whose source file ends in .xfdf, in
			// any letter case, and whose cell text matches Off through PelnoFenUtils.EqualStrings;
			// it is joined to earlier warnings with a blank line.
			if (alreadyMapped == false)
			{
				if (aType.Equals ("check") == false)
				{
					string extn = PelnoFenCode.GetExtension (_openedDocument.SourcePath);
					if (extn.ToLower().Equals (".xfdf")
						&& PelnoFenUtils.EqualStrings (SrcElemById (aId).innerText, "Off", true))
					{
						string strNV = "Source template is XFDF and source field contains \"Off\", so the field"
							+ " might very well be a check box field.";
						strWarning = (strWarning == null)? strNV: strWarning + "\n\n" + strNV;
					}
				}
			}
			
			string strWar = "";
			bool bSrcFieldMapped = false, bDestFieldMapped = false;
			
			// Field-level reuse warnings are raised only for a new field mapping, using the
			// AnyMappingForField overload that takes the TSVType, and say which side is already
			// mapped.
			if ((mapping == null) && (aTSVType == TSVType.Field))
			{
				bSrcFieldMapped = aMTPL.AnyMappingForField ("src", strId, aTSVType, null);
				bDestFieldMapped = aMTPL.AnyMappingForField ("dest", aIPPath, aTSVType, _openedDocument.InfoPathDocument);
				if (bSrcFieldMapped && bDestFieldMapped)
					strWar = "Both the source and destination fields are";
				else if (bSrcFieldMapped)
					strWar = "The source field is";
				else if (bDestFieldMapped)
					strWar = "The destination field is";
				if (bSrcFieldMapped || bDestFieldMapped)
					strWar += " already mapped to other fields.";
			}
			
			// Column-level reuse is checked when the pair has neither a direct nor a VTS column
			// mapping, skipping any side already reported at field level. These texts start with a
			// newline so they can follow the field text; when only the destination column is
			// mapped, strWar becomes a newline plus that sentence, and the leading newline is cut
			// below.
			if ((mapping == null) && (vtsColumnMapping == null))
			{
				bool bSrcColumnMapped = !bSrcFieldMapped && aMTPL.AnyMappingForField ("src", strId, null);
				bool bDestColumnMapped = !bDestFieldMapped && aMTPL.AnyMappingForField ("dest", aIPPath, _openedDocument.InfoPathDocument);
				if (bSrcColumnMapped && bDestColumnMapped)
					strWar = "\nBoth the source and destination columns are";
				else if (bSrcColumnMapped)
					strWar += "\nThe source column is";
				else if (bDestColumnMapped)
					strWar += "\nThe destination column is";
				if (bSrcColumnMapped || bDestColumnMapped)
					strWar += " already mapped to other columns.";
			}
			
			if (strWar.IndexOf ("\n") == 0)
				strWar = strWar.Substring ("\n".Length);
			if (strWar.Length > 0)
				strWarning = (strWarning == null)? strWar: strWarning + "\n\n" + strWar;
				
			// A continue question is appended, and Cancel aborts the mapping.
			if (strWarning != null)
			{
				strWarning = strWarning + "\n\nDo you want to continue ?";
				DialogResult result = MessageBox.Show (strWarning, ApplicationSettings.getMessageBoxTitle(),
					MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
				if (result == DialogResult.Cancel)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Common end of every mapping action: recolours the cells for the current InfoPath
		/// selection, marks the template as changed so save prompts appear, and records a non-null
		/// mapping as the last one of its type, which GetDefaultMapping offers as the starting
		/// point next time.
		/// </summary>
		private void EndMapping (Hashtable aMapping)
		{
			DisplayStatusCells (_openedDocument.getInfoPathSelectedNode());
			_openedDocument.MappingsChanged = true;
			if (aMapping != null)
				_openedDocument.MigrationTemplateSchema.SetLastMappingInfo (aMapping);
		}
		
		/// <summary>
		/// Maps the cell as plain text for the current InfoPath node: path, confirmation,
		/// AddMapping without attributes, then EndMapping; errors are reported here because the
		/// callers are menu and double-click handlers.
		/// </summary>
		private void MapAsText (string aId, TSVType aTSVType)
		{
			PelnoFenUtils.Assert (aId != null);
			
			try
			{
				IXMLDOMNode aNode = GetInfoPathNode_ErrMsg();
				if (aNode == null)
					return;
					
				string strIPPath = PathString (aNode);
				IMigrationPattern mtpl = _openedDocument.MigrationTemplateSchema;
				if (ConfirmWarningsIfAny ("text", aId, strIPPath, mtpl, aTSVType) == false)
					return;
				
				AddMapping (mtpl, strIPPath, aId, aTSVType, null);
				EndMapping (null);
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}

		/// <summary>
		/// Chooses the values a mapping dialog starts with: the existing mapping of this pair for
		/// aTSVType, and for field mappings without one also its VTS column mapping, but only when
		/// its type equals aType; otherwise the last mapping of that type, which may be null. For
		/// example a cell already mapped as check that is opened with date / time falls back to the
		/// last date / time mapping.
		/// </summary>
		private Hashtable GetDefaultMapping (IMigrationPattern aMtpl, string aIPPath, string aId, TSVType aTSVType,
			string aType)
		{
			PelnoFenUtils.Assert (aMtpl != null);
			PelnoFenUtils.Assert (aTSVType != TSVType.WrongValue);
			PelnoFenUtils.Assert (aId != null);
			PelnoFenUtils.Assert (Migration.SpecialMappingType (aType));
			
			Hashtable result = GetMapping (aMtpl, aIPPath, aId, aTSVType); 
			if ((result == null) && (aTSVType == TSVType.Field))			// when aTSVType is something else we don't do this part on purpose
				result = GetMapping (aMtpl, aIPPath, aId, TSVType.Column);
				
			return ((result != null) && result["type"].Equals (aType))?
						result:
						aMtpl.GetLastMappingInfo (aType);
		}
		
		/// <summary>
		/// Maps the cell as a check box through frmMapAsCheckBox, prefilled from GetDefaultMapping
		/// or, when that gives nothing, from a fresh default.
		/// </summary>
		private void MapAsCheckBox (string aId, TSVType aTSVType)
		{
			PelnoFenUtils.Assert (aId != null);
			
			try
			{
				IXMLDOMNode    aNode   = GetInfoPathNode_ErrMsg();
				if (aNode == null)
					return;
					
				string         strIPPath = PathString (aNode);
				IMigrationPattern mtpl = _openedDocument.MigrationTemplateSchema;
				if (ConfirmWarningsIfAny ("check", aId, strIPPath, mtpl, aTSVType) == false)
					return;
					
				frmMapAsCheckBox frmAsCheck = new frmMapAsCheckBox (_openedDocument, strIPPath, SrcElemById (aId).innerText);
				
				Hashtable mapping = GetDefaultMapping (mtpl, strIPPath, aId, aTSVType, "check");
				// The fresh default marks both source values case-insensitive, leaves the on value
				// absent, sets the off value to empty or to Off for .xfdf sources, and leaves both
				// destination values empty. When an earlier mapping supplies the values, the
				// dialog's takenIPathOffValue and takenIPathOnValue flags are set instead.
				if (mapping == null)
				{
					mapping = new Hashtable ();
					mapping["srcOnCaseIns"] = mapping["srcOffCaseIns"] = "true";
					mapping["srcOffValue"] = "";
					if (PelnoFenCode.GetExtension (_openedDocument.SourcePath).ToLower().Equals (".xfdf"))
						mapping["srcOffValue"] = "Off";
					mapping["destOnValue"] = mapping["destOffValue"] = "";
				}
				else
					frmAsCheck.takenIPathOffValue = frmAsCheck.takenIPathOnValue = true;
					
				// An absent source value ticks the matching anything-else box, while a present
				// value, even an empty one, fills the text box; with the fresh default the on side
				// is therefore anything else and the off side an explicit empty or Off value. A
				// case flag is ticked whenever its key exists, whatever its value.
				string str = (string)mapping["srcOnValue"];
				if (str != null)
					frmAsCheck.txtSourceOnValue.Text = str;
				if (mapping["srcOnCaseIns"] != null)
					frmAsCheck.chkOnValueCI.Checked = true;
				frmAsCheck.chkOnValueAnythingElse.Checked = str == null? true: false;
				
				str = (string)mapping["srcOffValue"];
				if (str != null)
					frmAsCheck.txtSourceOffValue.Text = str;
				if (mapping["srcOffCaseIns"] != null)
					frmAsCheck.chkOffValueCI.Checked = true;
				frmAsCheck.chkOffValueAnythingElse.Checked = str == null? true: false;
				
				frmAsCheck.txtDestinationOnValue.Text  = (string)mapping["destOnValue"];
				frmAsCheck.txtDestinationOffValue.Text = (string)mapping["destOffValue"];

				// Only OK stores the dialog's attributes, which then also become the last check
				// mapping.
				if (frmAsCheck.ShowDialog (this) == DialogResult.OK)
				{
					mapping = frmAsCheck.Attributes();
					AddMapping (mtpl, strIPPath, aId, aTSVType, mapping);
					EndMapping (mapping);
				}
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		/// <summary>
		/// Finds the source cell with this id by scanning every td of the page in the browser and
		/// comparing its id attribute with case-sensitive string.Compare; it returns null when none
		/// matches.
		/// </summary>
		private IHTMLElement SrcElemById (string aId)
		{
			PelnoFenUtils.Assert (aId != null);
			PelnoFenUtils.Assert (aId.Equals("") == false);

			IHTMLDocument2 docHTML = (IHTMLDocument2)axWebViewer.Document;
			IHTMLElementCollection aTdsCol = (IHTMLElementCollection)docHTML.all.tags("td");

			foreach (IHTMLElement aCurrent in aTdsCol)
			{
				object srcId =  aCurrent.getAttribute("id", 0);
				if (srcId == null)
					continue;
				if (String.Compare (srcId.ToString(), aId) == 0)
					return aCurrent;
			}
			return null;
		}
		
		/// <summary>
		/// Same flow as MapAsCheckBox with the date / time dialog, which receives the default
		/// mapping directly, possibly null.
		/// </summary>
		private void MapAsDateTime (string aId, TSVType aTSVType)
		{
			PelnoFenUtils.Assert (aId != null);
			
			try
			{
				IXMLDOMNode aNode = GetInfoPathNode_ErrMsg();
				if (aNode == null)
					return;
					
				string strIPPath = PathString (aNode);
				IMigrationPattern mtpl = _openedDocument.MigrationTemplateSchema;
				if (ConfirmWarningsIfAny ("date / time", aId, strIPPath, mtpl, aTSVType) == false)
					return;
				
				Hashtable mapping = GetDefaultMapping (mtpl, strIPPath, aId, aTSVType, "date / time");
				
				frmMapAsDateTime frmAsDateTime = new frmMapAsDateTime (_openedDocument, strIPPath,
					SrcElemById (aId).innerText, mapping);

				if (frmAsDateTime.ShowDialog (this) == DialogResult.OK)
				{
					mapping = frmAsDateTime.Attributes();
					AddMapping (mtpl, strIPPath, aId, aTSVType, mapping);
					EndMapping (mapping);
				}
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		/// <summary>
		/// Same flow with the special text dialog, given the default mapping, possibly null, and
		/// the cell text.
		/// </summary>
		private void MapAsSpecialText (string aId, TSVType aTSVType)
		{
			PelnoFenUtils.Assert (aId != null);
			
			try
			{
				IXMLDOMNode aNode = GetInfoPathNode_ErrMsg();
				if (aNode == null)
					return;
					
				string strIPPath = PathString (aNode);
				IMigrationPattern mtpl = _openedDocument.MigrationTemplateSchema;
				if (ConfirmWarningsIfAny ("special text", aId, strIPPath, mtpl, aTSVType) == false)
					return;
				
				Hashtable mapping = GetDefaultMapping (mtpl, strIPPath, aId, aTSVType, "special text");

				frmMapAsSpecialText frmAsSpec = new frmMapAsSpecialText (mapping, SrcElemById (aId).innerText);

				if (frmAsSpec.ShowDialog (this) == DialogResult.OK)
				{
					mapping = frmAsSpec.Attributes();
					AddMapping (mtpl, strIPPath, aId, aTSVType, mapping);
					EndMapping (mapping);
				}
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}

		/// <summary>
		/// Decides whether the VTS table, row, column and field submenus are offered: the cell's id
		/// must not start with field_, the cell must sit in a table whose every td, nested tables
		/// included, has rowspan and colspan of 1, and PelnoFenCode.InTSV must place the InfoPath
		/// node inside a VTS.
		/// </summary>
		private bool CanMapTSV (IHTMLElement aTD, IXMLDOMNode aIPNode)
		{
			PelnoFenUtils.Assert (aTD != null);
			PelnoFenUtils.Assert (aIPNode != null);
			
			string id = ProgramId (aTD);
			if (id.StartsWith ("field_"))
				return false;
				
			IHTMLElement table = EnclosingElement (aTD, "table");
			if (table == null)
				return false;
			foreach (IHTMLElement td in ((IHTMLElement2)table).getElementsByTagName ("td"))
			{
				object rowspan = td.getAttribute ("rowspan", 0);
				object colspan = td.getAttribute ("colspan", 0);
				if ((int)rowspan != 1 || (int)colspan != 1)
					return false;
 			}
			return PelnoFenCode.InTSV (_openedDocument.InfoPathDocument, aIPNode);
		}
		
		/// <summary>
		/// Returns true for any non-null arguments, so the table and row submenus are enabled
		/// whenever CanMapTSV offers them.
		/// </summary>
		private bool CanMapTSVTableRow (IHTMLElement aTD, IXMLDOMNode aIPNode)
		{
			PelnoFenUtils.Assert (aTD != null);
			PelnoFenUtils.Assert (aIPNode != null);
			
			return true;
		}
		
		/// <summary>
		/// Walks from aElem itself up through its parents and returns the first whose tag name
		/// PelnoFenUtils.Contains finds in aTagNames, or null when the top is reached or aElem is
		/// null.
		/// </summary>
		private IHTMLElement EnclosingElement (IHTMLElement aElem, string[] aTagNames)
		{
			PelnoFenUtils.Assert (aTagNames != null);
			PelnoFenUtils.Assert (aTagNames.Length > 0);
			
			for (IHTMLElement elem = aElem; elem != null; elem = elem.parentElement)
				if (PelnoFenUtils.Contains (aTagNames, elem.tagName, true, false))
					return elem;
			return null;
		}
		
		private IHTMLElement EnclosingElement (IHTMLElement aElem, string aTagName)
		{
			return EnclosingElement (aElem, new string[] {aTagName});
		}

		/// <summary>
		/// Only ids starting with field_ or rectbl_ after trimming are returned; any other id, or a
		/// missing element or id, gives null. For example ' field_3 ' gives field_3, and cell9
		/// gives null.
		/// </summary>
		private string ProgramId (IHTMLElement aElem)
		{
			string strRes = (aElem == null)? null: aElem.id;
			if (strRes == null)
				return null;
			strRes = strRes.Trim();
			if ((strRes.StartsWith ("field_") == false) && (strRes.StartsWith ("rectbl_") == false))
				return null;
			return strRes;
		}
		
		/// <remarks> 
		/// It may return null; it returns "upper-level" if aElem's enclosing td or th is at an upper level.
		/// </remarks>
		private string EnclosingTDId (IHTMLElement aElem)
		{
			// A td without a program id is taken to belong to an enclosing layout table, hence
			// upper-level.
			IHTMLElement td = EnclosingElement (aElem, new string[] {"td", "th"});
			
			if (td == null)
				return null;
			if (td.tagName.ToUpper().Trim().Equals ("TH"))
				return "TH";
				
			string aRes = ProgramId (td);
			if (aRes != null)
				return aRes;
			return "upper-level";
		}
		
		/// <summary>
		/// Null, from a click outside any cell, refuses silently; TH and upper-level refuse with a
		/// warning; any other id is accepted.
		/// </summary>
		private bool IsMappable_WarnIfNot (string aId)
		{
			if (aId == null)
				return false;
			else if (aId.Equals ("TH") || aId.Equals ("upper-level"))
			{
				string aMsg = aId.Equals ("TH")?
								"TH elements cannot be mapped.":
								"This cell is in an upper-level table and cannot be mapped.";
				MessageBox.Show (this, aMsg, ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Each call makes its own DelegateWithData carrying aTSVType, so the four map-as items of
		/// one VTS submenu all map at that level.
		/// </summary>
		private void AddFieldMappingItems (MenuItem aItem, string aId, TSVType aTSVType)
		{
			DelegateWithData  delData = new DelegateWithData (aId, this);
			delData.tsvType = aTSVType;
			
			MenuItem itemMapAsText = new MenuItem ("Map as &text");
			itemMapAsText.Click += new System.EventHandler (delData.MenuMapAsText_Click);
			aItem.MenuItems.Add (itemMapAsText);
			
			MenuItem itemMapAsCheckBox = new MenuItem ("Map as &check box");
			itemMapAsCheckBox.Click += new System.EventHandler (delData.MenuMapAsCheckBox_Click);
			aItem.MenuItems.Add (itemMapAsCheckBox);
			
			MenuItem itemMapAsDateTime = new MenuItem ("Map as date / &time");
			itemMapAsDateTime.Click += new System.EventHandler (delData.MenuMapAsDateTime_Click);
			aItem.MenuItems.Add (itemMapAsDateTime);
			
			MenuItem itemMapAsSpecialText = new MenuItem ("Map as &special text");
			itemMapAsSpecialText.Click += new System.EventHandler (delData.MenuMapAsSpecialText_Click);
			aItem.MenuItems.Add (itemMapAsSpecialText);
		}
		
		/// <summary>
		/// Builds the cell context menu when a document is open, the clicked cell is mappable and
		/// InfoPath has a current node. VTS-capable cells get table, row, column and field
		/// submenus, other cells four flat map-as items; all get delete and display items enabled
		/// only when the source cell has any mapping, and table CSV sources may also get Migrate
		/// record.
		/// </summary>
		private bool OnContextMenuHandler (IHTMLEventObj pEvtObj)
		{
			if (_openedDocument == null)
				return false;
			
			try
			{
				IHTMLElement htmlElement = pEvtObj.srcElement;
				// The search starts from the clicked element, so a click on text inside a cell
				// resolves to that cell.
				IHTMLElement td = EnclosingElement (htmlElement, new string[] {"td", "th"});
				
				string id = EnclosingTDId (td);

				if (IsMappable_WarnIfNot (id))
				{
					IXMLDOMNode aXSNModelNode = GetInfoPathNode_ErrMsg();
					if (aXSNModelNode == null)
						return false;

					DelegateWithData delData = new DelegateWithData (id, this);
					ContextMenu  cm  = new ContextMenu();
					
					if (CanMapTSV (td, aXSNModelNode))
					{
						MenuItem itemMapTable = new MenuItem ("Map VTS t&able");
						itemMapTable.Enabled = CanMapTSVTableRow (td, aXSNModelNode);
						AddFieldMappingItems (itemMapTable, id, TSVType.Table);
						cm.MenuItems.Add (itemMapTable);
						
						MenuItem itemMapRow = new MenuItem ("Map VTS &row");
						itemMapRow.Enabled = CanMapTSVTableRow (td, aXSNModelNode);
						AddFieldMappingItems (itemMapRow, id, TSVType.Row);
						cm.MenuItems.Add (itemMapRow);
						
						MenuItem itemMapColumn = new MenuItem ("Map VTS c&olumn");
						itemMapColumn.Enabled = true;
						AddFieldMappingItems (itemMapColumn, id, TSVType.Column);
						cm.MenuItems.Add (itemMapColumn);
						
						MenuItem itemMapField = new MenuItem ("Map field");
						itemMapField.Enabled = true;
						AddFieldMappingItems (itemMapField, id, TSVType.Field);
						cm.MenuItems.Add (itemMapField);
					}
					else
					{
						MenuItem itemMapAsText = new MenuItem ("Map as &text");
						itemMapAsText.Click += new System.EventHandler (delData.MenuMapAsText_Click);
						cm.MenuItems.Add (itemMapAsText);
						
						MenuItem itemMapAsCheckBox = new MenuItem ("Map as &check box");
						itemMapAsCheckBox.Click += new System.EventHandler (delData.MenuMapAsCheckBox_Click);
						cm.MenuItems.Add (itemMapAsCheckBox);
						
						MenuItem itemMapAsDateTime = new MenuItem ("Map as date / &time");
						itemMapAsDateTime.Click += new System.EventHandler (delData.MenuMapAsDateTime_Click);
						cm.MenuItems.Add (itemMapAsDateTime);
						
						MenuItem itemMapAsSpecialText = new MenuItem ("Map as &special text");
						itemMapAsSpecialText.Click += new System.EventHandler (delData.MenuMapAsSpecialText_Click);
						cm.MenuItems.Add (itemMapAsSpecialText);
					}
					
					cm.MenuItems.Add ("-");

					PelnoFenUtils.Assert (_openedDocument != null);
					IMigrationPattern mtpl = _openedDocument.MigrationTemplateSchema;
					PelnoFenUtils.Assert (mtpl != null);
					// Table CSV ids are converted first, so the check uses the same key form as
					// the stored mappings.
					string strId = mtpl.SourceIsTableCSV? PelnoFenCode.TableCSVId (id): id;
					bool anyMapping = mtpl.AnyMappingForField ("src", strId, null);
					MenuItem itemDelMappings = new MenuItem ("&Delete mappings");
					itemDelMappings.Click += new System.EventHandler (delData.MenuDelMappings_Click);
					itemDelMappings.Enabled = anyMapping;
					cm.MenuItems.Add (itemDelMappings);
					
					MenuItem itemDisplayMappings = new MenuItem ("D&isplay mappings");
					itemDisplayMappings.Click += new System.EventHandler (delData.MenuDisplayMappings_Click);
					itemDisplayMappings.Enabled = anyMapping;
					cm.MenuItems.Add (itemDisplayMappings);
					
					// Migrate record is offered for table CSV sources except ids ending in _0, and
					// enabled only when the template has at least one mapping.
					if (mtpl.SourceIsTableCSV && !id.EndsWith ("_0"))
					{
						cm.MenuItems.Add ("-");
							
						MenuItem itemMigRecord = new MenuItem ("&Migrate record");
						itemMigRecord.Click += new System.EventHandler (delData.MenuMigrateRecord_Click);
						itemMigRecord.Enabled = mtpl.Count > 0;
						cm.MenuItems.Add (itemMigRecord);
					}

					// The menu opens at the event's x and y, taken as coordinates within this
					// form.
					cm.Show (this, new Point (pEvtObj.x, pEvtObj.y));
				}
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
			return false;     // allow the elem to show its own cm when exceptions are thrown or the elem isn't mappable.
		}
		
		/// <summary>
		/// A double-click maps the cell as plain text at field level, with the same checks and
		/// confirmation as the menu item.
		/// </summary>
		private bool OnDblClickhandler (IHTMLEventObj pEvtObj)
		{
			try
			{
				string id = EnclosingTDId (pEvtObj.srcElement);
				if (IsMappable_WarnIfNot (id))
					MapAsText (id, TSVType.Field); 
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException(exc);
			}
			return false;
		}
		
		private bool IgnoreEvent (IHTMLEventObj pEvtObj)
		{
			return false;
		}
		
		private void IgnoreKeyDown (IHTMLEventObj pEvtObj)
		{
			pEvtObj.returnValue = false;
		}
		
		/// <summary>
		/// A path counts as temporary when Path.GetFullPath changes it or cannot parse it. An
		/// absolute local path comes back unchanged and is not temporary; a relative name such as
		/// form.xml is expanded and so counts as temporary, as does any string GetFullPath rejects,
		/// which leaves strCan empty.
		/// </summary>
		public static bool IsTempIPathURI (string aPath)
		{
			PelnoFenUtils.Assert (aPath != null);
			string strCan = "";
			try
			{
				strCan = Path.GetFullPath (aPath);
			}
			catch {};
			return aPath.Equals (strCan) == false;
		}
		
		/// <summary>
		/// If the URI of aDoc points to a temporary location,
		/// the method returns the file path corresponding to aDoc.Solution.URI.
		/// The method expects aDoc to be non-null.
		/// </summary>
		/// <param name="aDoc">
		/// A <see cref="Microsoft.Office.Interop.InfoPath._XDocument"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
		public static string PermanentPath (Microsoft.Office.Interop.InfoPath._XDocument aDoc)
		{
			PelnoFenUtils.Assert (aDoc != null);
			string result = aDoc.URI;
			// For a temporary URI the form's template location is returned instead, converted from
			// a URI to a local path with Uri.LocalPath.
			if (IsTempIPathURI (result))
				result = new Uri (((Solution)aDoc.Solution).URI).LocalPath;
			return result;
		}
		
		/// <summary>
		/// Asks what to do when a new mapping targets an InfoPath template or temporary document.
		/// Cancel returns null and the caller abandons the open; OK proposes the same name with
		/// .xml in place of .xsn, so forms\order.xsn suggests forms\order.xml, and returns the
		/// chosen file or null if the save dialog is dismissed; any other answer returns aIPTP
		/// unchanged.
		/// </summary>
		private string WarnSaveIPathTemplateToXML (string aIPTP)
		{
			PelnoFenUtils.Assert (aIPTP != null);
			
			PelnoFenUtils.ActivateCrtApp ();			// so as to get correct behavior on modal messages displayed at program startup
			
			frmWarnSaveIPathTemplateToXML dlg = new frmWarnSaveIPathTemplateToXML ();
			DialogResult result = dlg.ShowDialog (this);
			if (result == DialogResult.Cancel)
				return null;
			if (result == DialogResult.OK)
			{
				string aFile = aIPTP;
				if (aFile.ToUpper().EndsWith (".XSN"))
					aFile = aFile.Substring (0, aFile.Length - ".xsn".Length) + ".xml";
				SaveFileDialog dlgSave = new SaveFileDialog ();
				PelnoFenUtils.InitDialog (dlgSave, aFile, "Save destination file file as");
				dlgSave.Filter = "InfoPath XML files|*.xml";
				dlgSave.RestoreDirectory = true;
				if (dlgSave.ShowDialog (this) != DialogResult.OK)
					return null;
				return dlgSave.FileName;
			}
			return aIPTP;
		}
		
		/// <summary>
		/// Opens a source and destination pair as the current mapping document in three stages. The
		/// source is converted first without touching the current document; the InfoPath
		/// destination is opened next and the previous document closed, where a failure closes
		/// aNewDoc and rethrows; finally aNewDoc becomes current and its stored mappings are
		/// checked, where a failure resets the window with PerformCleanup.
		/// </summary>
		private void OpenDocument (IDocument aNewDoc, string aIPPath)
		{
			PelnoFenUtils.Assert (aNewDoc != null);
			
			string strHtmlFilePath = aNewDoc.SourcePath;
			string strExtn = PelnoFenCode.GetExtension (strHtmlFilePath).ToLower();
			bool aHTMLNotXML = strExtn.Equals (".htm") || strExtn.Equals (".html");
			IMigrationPattern mtpl = aNewDoc.MigrationTemplateSchema;
			bool bTableCSV = mtpl.SourceIsTableCSV;
			IHTMLDocument3 docHTML = null;
			XmlDocument xmlDoc = null;
			int nrColsCSVTable = -1;
			string strCSVT = "";
			
			try
			{
				// HTML sources are imported as they are, table CSV sources rendered for rows from
				// to to, and any other source converted to an XML document for display.
				if (aHTMLNotXML)
					docHTML = PelnoFenCode.ImportHTML (strHtmlFilePath, null);
				else if (bTableCSV)
				{
					strCSVT = PelnoFenCode.ConvertCSVTable (strHtmlFilePath, null, mtpl.encoding, mtpl.headings, mtpl.from, mtpl.to);
					// A second rendering of row 1 only is written to FakeHTMLPath;
					// CheckAndReportMappingErrors reads that file for table CSV sources.
					string strFake = PelnoFenCode.ConvertCSVTable (strHtmlFilePath, null, mtpl.encoding, mtpl.headings, 1, 1);
					StreamWriter writer = new StreamWriter (PelnoFenCode.FakeHTMLPath (), false, Encoding.UTF8);
					writer.Write (strFake);
					writer.Close ();
				}
				else
					xmlDoc = PelnoFenCode.ConvertSourceForm (strHtmlFilePath, mtpl.encoding, mtpl.headings);
			}
			catch (Exception exc)
			{
				throw new Exception ("Error loading mapping source file: " + exc.Message); 
			}

			string strXMLFilePath = (aIPPath == null)? aNewDoc.DestinationPath: aIPPath;
			try
			{
				try
				{
					// True when InfoPath did not already have a document with this URI open.
					aNewDoc.DestDocOpenedByTelleRia = GetExistingIPathDocument (strXMLFilePath) == null;
					aNewDoc.SetInfoPathDocument (new PelnoFenIPath (strXMLFilePath), strXMLFilePath);
				}
				catch (Exception exc)
				{
					throw new Exception ("Error loading mapping destination file: " + exc.Message);
				}
				
				// The save-as-XML question is asked only for a new mapping, where aIPPath is
				// given, and only when that destination is a .xsn template or a temporary URI.
				bool newIPath = strXMLFilePath.ToUpper().EndsWith(".XSN") || IsTempIPathURI (strXMLFilePath);
				if (newIPath && (aIPPath != null))
				{
					string newPath = WarnSaveIPathTemplateToXML(aNewDoc.DestinationPath);
					if (newPath == null)
					{
						// Cancelling here happens before the current document is closed, so the
						// previously open document stays in place.
						aNewDoc.Close();
						return;			// cancelled by user
					}
					if (newPath.Equals (aNewDoc.DestinationPath) == false)
					{
						Cursor.Current = Cursors.WaitCursor;
						aNewDoc.InfoPathDocument.SaveAs(newPath);
						aNewDoc.SetInfoPathDocument (aNewDoc.InfoPathDocument);
					}
				}
				
				if (_openedDocument != null)
				{
					// When both documents use the same InfoPath form, the ownership flag moves to
					// aNewDoc before the old document is closed, so closing the old one leaves the
					// shared form open.
					if (aNewDoc.DestDocURI.Equals (_openedDocument.DestDocURI))
					{
						aNewDoc.DestDocOpenedByTelleRia = _openedDocument.DestDocOpenedByTelleRia;
						_openedDocument.DestDocOpenedByTelleRia = false;		// close it only when aNewDoc is finished
					}
  				_openedDocument.Close ();
				}

				// The viewer is loaded only after the previous document was closed, from the form
				// converted in the first stage.
				if (aHTMLNotXML)
					LoadViewerDocument (docHTML);
				else if (bTableCSV)
					LoadViewerDocument (strCSVT, Encoding.UTF8);
				else
					LoadViewerDocument (xmlDoc);
			}
			catch (Exception exc)
			{
				aNewDoc.Close();
				throw exc;
			}
			
			// _openedDocument may have been modified at this point even if an exception has been thrown !
			// cleanup needed if a exception is thrown from this point on
			
			try
			{
				// From here aNewDoc is current, so a failure leaves a half-set-up window that
				// PerformCleanup resets.
				_openedDocument = aNewDoc;
				// Records the source and destination paths in the template, as MigrateFileOrFolder
				// also does before saving a temporary copy.
				_openedDocument.MigrationTemplateSchema.HtmlFilePath = strHtmlFilePath;
				_openedDocument.MigrationTemplateSchema.FormFilePath = _openedDocument.DestinationPath;

				SetSrcDestDocText (srcDoc, strHtmlFilePath);
				SetSrcDestDocText (destDoc, _openedDocument.DestDocURI);
				Text = "TelleRia - new mapping";
				
				// A null template file means a new mapping, whose source and destination are kept
				// in Settings; an opened template puts its own name in the title and in Settings
				// instead.
				string strMTPL = aNewDoc.MigrationTemplateFile;
				if (strMTPL != null)
				{
					Text = "TelleRia - " + strMTPL;
					Settings.MigrationTemplateFile = strMTPL;
					sbMain.Text = "";
				}
				else
				{
					Settings.NewMappingFieldsTemplate = _openedDocument.SourcePath;
					Settings.NewMappingInfoPathTemplate = _openedDocument.DestinationPath;
				}
				
				CheckAndReportMappingErrors (nrColsCSVTable);
			}
			catch (Exception exc)
			{
				PerformCleanup();
				PelnoFenUtils.TreatException (exc, MessageBoxIcon.Error);
			}

			// The timer starts even after a failed commit; its first tick then finds no document,
			// clears the status bar and does not restart.
			_syncTimer.Start ();
			PelnoFenUtils.ActivateCrtApp ();			// so as to show the messages behind the toolbar
		}
		
		private void OpenDocument (IDocument aNewDoc)
		{
			OpenDocument (aNewDoc, null);
		}

		private void OnCursorChanged_ForEvtHandler (object sender, EventArgs e)
		{
			OnCursorChanged (e);
		}
		
		/// <summary>
		/// Sets Cursor.Current when aCrs is non-null and different, and raises the form's
		/// CursorChanged through Invoke on the UI thread whenever the cursors differed; a null aCrs
		/// always counts as different.
		/// </summary>
		public void ForceChangeCursor (Cursor aCrs)
		{
			bool bDiff = !Cursor.Current.Equals (aCrs);
			if (aCrs != null)
				if (bDiff)
					Cursor.Current = aCrs;
			// It's important to call this here.
			// The context menu needs it later, but the word cursor seems to be reset before, when the
			// selection is made.
			// In other cases, it's OK to skip the call when aCrs is null and the cursors are the same.
			if (bDiff)
				Invoke (new EventHandler (OnCursorChanged_ForEvtHandler));
		}
		
		/// <summary>
		/// Asks to save a changed template, then shows the new mapping dialog and opens the chosen
		/// pair. PelnoFenCode.inNewMappingTemplate is raised for the whole dialog and open, and the
		/// finally block resets it and the helper state the dialog may leave behind, whether the
		/// user confirmed, cancelled or an error occurred.
		/// </summary>
		private void mnuFileMenuNew_Click(object sender, System.EventArgs e)
		{
			if (SaveDocumentIfNecessary () == DialogResult.Cancel)
				return;
				
			try
			{
				PelnoFenCode.inNewMappingTemplate = true;
				frmNewMappingTemplate dlg = new frmNewMappingTemplate ();
				if (dlg.ShowDialog (this) == DialogResult.OK)
				{
					Cursor.Current = Cursors.WaitCursor;
					IDocument newDoc = DocumentFactory.GetDocument(ApplicationSettings.getDocumentType());
					// The dialog's choices are copied into the new template before OpenDocument,
					// which reads SourceIsTableCSV, encoding, headings, from and to when
					// converting the source.
					newDoc.SourcePath = dlg.txtFieldsTemplate.Text;
					IMigrationPattern mig = newDoc.MigrationTemplateSchema;
					mig.SourceIsTableCSV = dlg.tableCSV;
					mig.from = dlg.from;
					mig.to = dlg.to;
					mig.encoding = dlg.encoding;
					mig.headings = dlg.headings;
					
					OpenDocument (newDoc, dlg.txtInfoPathTemplate.Text);
				}
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
			finally
			{
				PelnoFenCode.SetWbkToBeClosed (null);
				PelnoFenCode.ClearExcelCSV();
				PelnoFenCode.inNewMappingTemplate = false;
			}
		}
		
		/// <summary>
		/// The open dialog starts at the last template and uses the filter of a fresh document of
		/// the configured type; OpenDocument then gets no destination override, so no save-as-XML
		/// question is asked.
		/// </summary>
		private void mnuFileMenuOpen_Click(object sender, System.EventArgs e)
		{
			if (SaveDocumentIfNecessary () == DialogResult.Cancel)
				return;

			try
			{
				OpenFileDialog dlg = new OpenFileDialog ();
				PelnoFenUtils.InitDialog (dlg, Settings.MigrationTemplateFile, "Open migration template");
				IDocument newDoc = DocumentFactory.GetDocument(ApplicationSettings.getDocumentType());
				dlg.Filter = newDoc.MigrationTemplateFilterPattern;
				dlg.RestoreDirectory = true;
				
				if (dlg.ShowDialog (this) == DialogResult.OK)
				{
					Cursor.Current = Cursors.WaitCursor;
					newDoc.Load (dlg.FileName);
					OpenDocument (newDoc);
				}
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		/// <summary>
		/// Validates one mapping's attributes by type and returns an error text or null. The type
		/// is lowercased; text needs no attributes, so its empty checkResult gives null, and an
		/// unknown type is reported by name.
		/// </summary>
		private string CheckMapping (Hashtable aMapping)
		{
			PelnoFenUtils.Assert (aMapping != null);

			string strType = PelnoFenUtils.String (aMapping["type"]);
			if (strType == null)
				return "Field type missing.";
			strType = strType.ToLower();
			
			Hashtable checkResult = new Hashtable();
			if (strType.Equals ("check"))
				checkResult = frmMapAsCheckBox.CheckMapping (aMapping, null);
			else if (strType.Equals ("date / time"))
				checkResult = frmMapAsDateTime.CheckMapping (aMapping, null);
			else if (strType.Equals ("special text"))
				checkResult = frmMapAsSpecialText.CheckMapping (aMapping, null);
			else if (!strType.Equals ("text"))
				return "Unknown field type \"" + strType + "\".";
			return (string)checkResult["error"];
		}
		
		/// <summary>
		/// Checks one stored mapping, given as source id, InfoPath path and TSVType name, and
		/// records the first problem under the key from MigrationPattern.Mapping: a missing source
		/// element, a missing destination node, or invalid attributes.
		/// </summary>
		private void CheckMappingAndPutInList (string[] aMapping, SortedList aWrongMappings, IHTMLDocument3 aDocHTML)
		{
			PelnoFenUtils.Assert (aMapping != null);
			PelnoFenUtils.Assert (aWrongMappings != null);
			PelnoFenUtils.Assert (aDocHTML != null);

			IMigrationPattern mtpl = _openedDocument.MigrationTemplateSchema;
			MSXML2.IXMLDOMDocument ipDoc = _openedDocument.InfoPathDocument.DOM;

			string strSrc    = aMapping[0];
			string strIPPath = aMapping[1];
			TSVType  aTSVType  = MigrationPattern.TSVTypeFromString (aMapping[2]);
			
			string strKey = MigrationPattern.Mapping (strSrc, strIPPath, aTSVType);
			
			// For table CSV sources the element looked up is the source id with _0 appended.
			string aMapSourceId = mtpl.SourceIsTableCSV? strSrc + "_0": strSrc;
			string id_msg       = aTSVType.ToString().ToLower();

			// GetNodeByPath starts from the InfoPath DOM document, so the first path step matches
			// its root element.
			if (aDocHTML.getElementById(aMapSourceId) == null)
				aWrongMappings[strKey] = "Source " + id_msg + " missing.";
			else if (GetNodeByPath (ipDoc, strIPPath) == null)
				aWrongMappings[strKey] = "Destination " + id_msg + " missing.";
			else
			{
				string aErrorMsg = CheckMapping (mtpl.GetMapping (strIPPath, strSrc, aTSVType));
				if (aErrorMsg != null)
					aWrongMappings[strKey] = aErrorMsg;
			}
		}
		
		/// <summary>
		/// Validates every stored mapping and every saved last-mapping default of the non-text
		/// types, shows all problems in one dialog, and then deletes the faulty mappings and
		/// defaults from the template. Mapping checks use the page just written for display, or the
		/// one-row page for table CSV sources.
		/// </summary>
		private void CheckAndReportMappingErrors (int nrColsCSVTable)
		{
			SortedList errorInfo = new SortedList ();
			IMigrationPattern mtpl = _openedDocument.MigrationTemplateSchema;
			string[,] mappings = mtpl.GetMappings ();

			// HTML source document
			IHTMLDocument3 docHTML = PelnoFenUtils.LoadHTML (mtpl.SourceIsTableCSV?
				PelnoFenCode.FakeHTMLPath (): PelnoFenCode.TempHTMLPathForReading());
			
			// Errors in mapping (e.g. an old mapping no longer checks against the template)
			for (int k = 0; k < mappings.GetLength (0); k++)
			{
				string[] aMapping = new string[3];
				aMapping[0] = mappings[k, 0];
				aMapping[1] = mappings[k, 1];
				aMapping[2] = mappings[k, 2];
				CheckMappingAndPutInList (aMapping, errorInfo, docHTML);
			}
			
			// The copy is taken before the default checks are added, so savedList holds only
			// mapping keys; it decides below which entries are reformatted for display and which
			// mappings are deleted.
			SortedList savedList = (SortedList)(errorInfo.Clone());
			ArrayList lastMappingsToDelete = new ArrayList();
			foreach (string type in Migration.MappingTypes().Keys)
			{
				if (type.Equals ("text"))
					continue;
				Hashtable lastMapping = mtpl.GetLastMappingInfo (type);
				if (lastMapping == null)
					continue;
				string strError = CheckMapping (lastMapping);
				if (strError != null)
				{
					errorInfo["last " + type + " mapping:"] = strError;
					lastMappingsToDelete.Add (type);
				}
			}

			// Fill the message to warn the user of errors in mapping
			if (errorInfo.Keys.Count > 0)
			{
				string mtplErrMsg = null;
				foreach (object src in errorInfo.Keys)
				{
					string strSource = (string)src;		// really a string
					// bracket is sometimes used internally to identify the VTS column,
					// so display it as such to the user.
					// strSource is like "src_field\n -> dest_field" or
					// "last <type> mapping:"
					if (savedList[src] != null)
					{
						// Fields splits the key back into source, destination and an optional
						// bracket part; with no bracket part, field_3 mapped to fields[0]/a[0]
						// shows as field_3 -> fields[0]/a[0] :.
						string[] fields = MigrationPattern.Fields(strSource);
						strSource = fields[2] == null?	"":
										"[" + fields[2] + "] ";
						strSource += fields[0] + " -> " + fields[1] + " :";
					}
					
					// Each entry is followed by its error on an indented line, and entries are
					// separated by a blank line.
					strSource = strSource + "\r\n  " + (string)errorInfo[src];
					mtplErrMsg = (mtplErrMsg == null)? strSource: mtplErrMsg + "\r\n\r\n" + strSource;
				}
				
				frmReportMappingErrors dlg = new frmReportMappingErrors ();
				dlg.txtMappingErrors.Text = mtplErrMsg;
				dlg.ShowDialog (this);
			}

			// Errors in mapping file: (e.g. check boxes with multiple mappings)
			// Current implementation deletes all the involved mappings in the template.
			_openedDocument.DeleteMappings (savedList.Keys);
			
			// Faulty defaults are removed separately, since they are not mappings.
			foreach (string type in lastMappingsToDelete)
				mtpl.DeleteLastMappingInfo (type);
		}

		private void mnuFileMenuSave_Click(object sender, System.EventArgs e)
		{
			Save (SaveMode.SamePath);
		}
		
		private void mnuFileMenuSaveAs_Click(object sender, System.EventArgs e)
		{
			Save (SaveMode.ChoosePath);
		}
		
		private enum SaveMode
		{
			SamePath,
			ChoosePath
		}
		
		/// <summary>
		/// Saves the template, asking for a path for Save As or when it has never been saved.
		/// Nothing happens for an unchanged template with SamePath, and a template without mappings
		/// is refused with a warning. Errors are reported rather than thrown, so
		/// SaveDocumentIfNecessary reads MappingsChanged afterward to learn whether saving
		/// succeeded.
		/// </summary>
		private void Save (SaveMode aMode)
		{
			try
			{
				if ((_openedDocument == null) || (_openedDocument.MigrationTemplateSchema.Count == 0))
				{
					MessageBox.Show ("No mappings to save.", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				
				if ((_openedDocument.MappingsChanged == false) && (aMode == SaveMode.SamePath))
					return;
				
				string strFile = _openedDocument.MigrationTemplateFile;
				if ((aMode == SaveMode.ChoosePath) || (strFile == null))
				{
					SaveFileDialog dlgSave = new SaveFileDialog ();
					PelnoFenUtils.InitDialog (dlgSave, Settings.MigrationTemplateFile, null);
					dlgSave.Filter = _openedDocument.MigrationTemplateFilterPattern;
					dlgSave.RestoreDirectory = true;
					
					if (dlgSave.ShowDialog (this) != DialogResult.OK)
						return;
					strFile = dlgSave.FileName;
				}
				
				Cursor.Current = Cursors.WaitCursor;
				_openedDocument.Save (strFile);
				// The saved path becomes the starting point of later open and save dialogs and
				// appears in the title.
				Settings.MigrationTemplateFile = strFile;
				Text = "TelleRia - " + strFile;
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		private void CloseDocumentIfNecessary ()
		{
			if (_openedDocument != null)
				_openedDocument.Close ();
			_openedDocument = null;
		}

		/// <summary>
		/// Prompts only when a template with at least one mapping has unsaved changes; aYesNo drops
		/// the Cancel button, for the timer's error path. Yes saves, and a save that was cancelled
		/// or failed still leaves MappingsChanged set, so Cancel is returned and the caller stops;
		/// No returns OK without saving.
		/// </summary>
		private DialogResult SaveDocumentIfNecessary (bool aYesNo)
		// a return value of Cancel means the user said Cancel or wanted to save but something went wrong.
		{
			if ((_openedDocument != null) && (_openedDocument.MappingsChanged) && (_openedDocument.MigrationTemplateSchema.Count > 0))
			{
				DialogResult res = MessageBox.Show ("The migration template has changed, save it ?",
					ApplicationSettings.getMessageBoxTitle(),
					aYesNo? MessageBoxButtons.YesNo: MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Warning);
				if (res.Equals (DialogResult.Yes))
				{
					Save (SaveMode.SamePath);
					if (_openedDocument.MappingsChanged)
						return DialogResult.Cancel;
				}
				else if (res.Equals (DialogResult.Cancel))
					return DialogResult.Cancel;
			}
			return DialogResult.OK;
		}
		
		private DialogResult SaveDocumentIfNecessary ()
		{
			return SaveDocumentIfNecessary (false);
		}
		
		/// <summary>
		/// Cancelling the save prompt keeps the window open; otherwise the document is closed
		/// before the window goes.
		/// </summary>
		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				if (SaveDocumentIfNecessary () == DialogResult.Cancel)
					e.Cancel = true;
				else
					CloseDocumentIfNecessary();
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);  
			} 
		}
		
		private void mnuFileMenuExit_Click(object sender, System.EventArgs e)
		{
			try
			{
				Close();
			}
			catch (Exception exc) 
			{ 
				PelnoFenUtils.TreatException(exc); 
			}
		}
		
		/// <summary>
		/// Creates the job, which already throws MigrationException for a template without
		/// mappings, and wraps its Migrate in a thread that is not started; the thread is passed to
		/// PelnoFenCode.AssignMigrationThreadId before it is returned.
		/// </summary>
		private static Thread NewMigrationThread (string aTemplateFile, bool aFile, frmProgress aShowProgress,
			string aSrc, string aDest, PelnoFenIPath aIPModel, bool aAskOvrAll, Hashtable aAddtInfo)
		{
			MigrationThread thrJob = new MigrationThread (aTemplateFile, aFile, aShowProgress, aSrc,
				aDest, aIPModel, aAskOvrAll, aAddtInfo);
			Thread result = new Thread (new ThreadStart (thrJob.Migrate));
			PelnoFenCode.AssignMigrationThreadId (result);
			return result;
		}
		
		/// <summary>
		/// Tells the user how a run ended: finished when terminated, cancelled when not terminated
		/// and without exception, or interrupted with the exception's message and a warning icon.
		/// When any file had errors or warnings the counts are added, the log is written and the
		/// user may open it.
		/// </summary>
		private void ShowFinalMessage (frmProgress aProgress, string aDest)
		{
			PelnoFenUtils.ActivateCrtApp ();		// get correct behavior of modal messages displayed when the program terminates
			string logPath = aDest + "\\TelleRiaMigrationLog.txt";
			
			string strMsg = aProgress.terminated? "Migration finished.":
							(aProgress.exception == null)? "Migration cancelled.":
							"Migration interrupted by errors:\n\n" + aProgress.exception.Message;
			
			MessageBoxIcon icon = MessageBoxIcon.Information;
			if (!aProgress.terminated && (aProgress.exception != null))
				icon = MessageBoxIcon.Warning;
				
			int nrError = aProgress.nrFilesWithErrors;
			int nrWarning = aProgress.nrFilesWithWarnings;
			int nrTotal = aProgress.nrFiles;
			
			if ((nrError == 0) && (nrWarning == 0))
				MessageBox.Show (strMsg, ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, icon);
			else
			{
				strMsg += "\n";
				
				// For example 2 files with errors out of 10 adds There were errors for 2 out of 10
				// files.
				if (nrError > 0)
					strMsg += "\nThere were errors for "
							+ nrError.ToString() + " out of " + nrTotal.ToString () + " files.";
				if (nrWarning > 0)
					strMsg += "\nThere were warnings for "
							+ nrWarning.ToString() + " out of " + nrTotal.ToString () + " files.";
								
				try
				{
					// A failure to write the log replaces the view question with a plain warning
					// that no log was created.
					aProgress.OutputProblems ();
					strMsg += "\n A log file named TelleRiaMigrationLog.txt was created in the destination directory.\n Do you want to view it now ?";
					DialogResult result = MessageBox.Show (strMsg, ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
					if (result == DialogResult.Yes)
						PelnoFenUtils.StartProcess (logPath, null);
				}
				catch
				{
					strMsg += "\n A log file could not be created.";
					MessageBox.Show (strMsg, ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				try
				{
					if (aProgress.logFile != null)
						aProgress.logFile.Close ();
				}
				catch
				{
					MessageBox.Show ("Problems closing log file.", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			
			// A run that was interrupted and could not close its InfoPath documents gets a
			// separate warning.
			if (aProgress.interrupted && (aProgress.cannotCloseDocExc != null))
				MessageBox.Show ("Problems closing InfoPath document(s).", ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Runs one interactive migration on a worker thread behind a modal progress form.
		/// folderWithContent decides whether the destination is a folder: without extra info it is
		/// a folder run whenever aFile is false, and with extra info only when SourceIsTableCSV is
		/// set, so a table CSV file migration writes into a folder while a record migration writes
		/// one file.
		/// </summary>
		private void MigrateFileOrFolder (bool aFile, string aMTPL, string aSource, string aDestination,
			bool aOpenResult, LicenseData aLicenseData, Hashtable aAddtInfo)
		{
			PelnoFenUtils.Assert (aMTPL != null);
			PelnoFenUtils.Assert (aDestination != null);
			PelnoFenUtils.Assert (aLicenseData != null);
			
			bool folderWithContent = aAddtInfo == null? !aFile: aAddtInfo ["SourceIsTableCSV"] != null;
			
			try
			{
				PelnoFenIPath migrationModel = null;
				// With CRTMIGR the open template is saved to a temporary template file in the
				// current directory with its source and destination paths filled in, and the open
				// InfoPath document serves as the model; that file is deleted after the run.
				if (aMTPL.Equals (frmFileMigrationParameter.CRTMIGR))
				{
					PelnoFenUtils.Assert (_openedDocument != null);
					IMigrationPattern mtpl = _openedDocument.MigrationTemplateSchema;
					aMTPL = "TelleRiaTempMTPL.xml";
					mtpl.FormFilePath = _openedDocument.DestinationPath;
					mtpl.HtmlFilePath = _openedDocument.SourcePath;
					mtpl.saveToFile (aMTPL);
					
					migrationModel = _openedDocument.InfoPathDocument;
				}
				
				aMTPL = Path.GetFullPath (aMTPL);
				aDestination = Path.GetFullPath (aDestination);
				
				try
				{
					if (folderWithContent)
					{
						// The destination folder is opened before the run starts when the user
						// asked to see the result.
						if (aOpenResult)
							PelnoFenUtils.StartProcess (aDestination, "");	// no quotes: Mono keeps them in the file name
					}
				}
				catch (Exception exc)
				{
					MessageBox.Show ("Cannot open directory \n  " + aDestination
						+ "\nProblem: " + exc.Message, ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}

				// The log goes into the destination folder, or beside the destination file.
				string strLogDir = folderWithContent? aDestination: Path.GetDirectoryName (aDestination);

				try
				{
					File.Delete (strLogDir + "\\TelleRiaMigrationLog.txt");
				}
				catch {};

				frmProgress progress = new frmProgress (this, aSource, aDestination, aMTPL);
				
				Thread thrMigration = NewMigrationThread (aMTPL, aFile, progress, aSource, aDestination,
					migrationModel, true, aAddtInfo);
				
				// The form's wait cursor and refreshBlocked stay in place for the whole run, so
				// timer ticks neither query InfoPath nor repaint cells meanwhile.
				Cursor = Cursors.WaitCursor;
				refreshBlocked = true;
				progress.Shown += delegate { thrMigration.Start (); };	// not before: Mono makes the window visible before its handle exists
				progress.ShowDialog (this);			// This will block until _progress.terminated = true
				// After the dialog closes, WaitOne holds the UI thread until the worker is done,
				// before its results are read and the temporary template deleted.
				progress.workerEnded.WaitOne ();
				Cursor = Cursors.Default;
				refreshBlocked = false;
				
				// Compared as full paths because aMTPL was made absolute above.
				if (aMTPL.Equals (Path.GetFullPath ("TelleRiaTempMTPL.xml")))
					File.Delete (aMTPL);
					
				try
				{
					if (folderWithContent == false)
					{
						// A single-file result is opened in InfoPath only after a run that
						// terminated normally.
						if (aOpenResult && progress.terminated)
							GetIPathDocument_NoTest (aDestination);
					}
				}
				catch (Exception exc)
				{
					MessageBox.Show ("Cannot open file \n  " + aDestination
						+ "\nProblem: " + exc.Message, ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				
				int nrRemainingMigr = 0;
				// In demo mode one file migration is consumed after each run, whatever its
				// outcome; demo runs are never folder runs, because IsMigrationAvailable refuses
				// those.
				if (aLicenseData.active == false)
				{
					PelnoFenUtils.Assert (!folderWithContent);
					nrRemainingMigr = LicMaster.DecreaseNrFileMigrations (1);
				}
				ShowFinalMessage (progress, strLogDir);
				if (aLicenseData.active == false)
					MessageBox.Show ("You have " + nrRemainingMigr + " file migrations left.",
						ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}

		private void MigrateFileOrFolder (bool aFile, string aMTPL, string aSource, string aDestination,
			bool aOpenResult, LicenseData aLicenseData)
		{
			MigrateFileOrFolder (aFile, aMTPL, aSource, aDestination, aOpenResult, aLicenseData, null);
		}
		
		private void mnuMigrateMenuMigrateFile_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The dialog receives the open template, or null when nothing is open.
				IMigrationPattern mtpl = (_openedDocument == null)? null: _openedDocument.MigrationTemplateSchema;
				frmFileMigrationParameter dlg = new frmFileMigrationParameter (mtpl);
				if (dlg.ShowDialog (this) == DialogResult.OK)
				{
					string strMTPL = dlg.txtTemplatePath.Text;
					// The license is checked after the dialog because the answer depends on
					// whether the chosen template reads table CSV.
					LicenseData licData = IsFileMigrationAvailable (strMTPL);
					if (licData == null)
						return;
					// The hashtable is always passed, so folderWithContent depends only on the
					// table CSV choice.
					Hashtable hash = new Hashtable ();
					if (dlg.tableCSV)
						hash ["SourceIsTableCSV"] = "true";
					MigrateFileOrFolder (true, strMTPL, dlg.txtHtmlPath.Text, dlg.txtFormPath.Text,
						dlg.chkOpen.Checked, licData, hash);
				}
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		private void mnuMigrateMenuMigrateContent_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Folder runs are refused in demo mode before the dialog is even shown.
				LicenseData licData = IsMigrationAvailable (false);
				if (licData == null)
					return;
					
				IMigrationPattern mtpl = (_openedDocument == null)? null: _openedDocument.MigrationTemplateSchema;
				frmFolderMigrationParameter dlg = new frmFolderMigrationParameter (mtpl);
				if (dlg.ShowDialog (this) == DialogResult.OK)
					MigrateFileOrFolder (false, dlg.txtTemplatePath.Text, dlg.txtHtmlFolder.Text,
						dlg.txtDestinationFolder.Text, dlg.chkOpen.Checked, licData);
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		/// <summary>
		/// Returns the license data when the run is allowed, otherwise null after an error box. An
		/// active license allows everything; in demo mode folder and table CSV runs are refused,
		/// and file runs are refused once no file migrations are left.
		/// </summary>
		private LicenseData IsMigrationAvailable (bool aDestIsFile, bool aTableCSV)
		{
			string strExp = null;
			LicenseData licData = LicMaster.RetrieveLicData ();
			if (licData.active == false)
			{
				if (aDestIsFile == false)
	 				strExp = aTableCSV? "Table CSV file migration not available in demo mode.":
	 									"Folder migration not available in demo mode.";
				else if (licData.nrFileMigrations == 0)
					strExp = "You have no more file migrations left.";
			}
			if (strExp != null)
			{
				MessageBox.Show (this, strExp, ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
			return licData;
		}
		
		private LicenseData IsMigrationAvailable (bool aFile)
		{
			return IsMigrationAvailable (aFile, false);
		}
		
		/// <summary>
		/// Loads the chosen template, or uses the open one for CRTMIGR, only to learn whether it
		/// reads table CSV, which counts as a non-file run and is refused in demo mode.
		/// </summary>
		private LicenseData IsFileMigrationAvailable (string aMTPLFile)
		{
			PelnoFenUtils.Assert (aMTPLFile != null);
			IMigrationPattern mtpl = null;
			if (aMTPLFile.Equals (frmFileMigrationParameter.CRTMIGR))
			{
				PelnoFenUtils.Assert (_openedDocument != null);
				mtpl = _openedDocument.MigrationTemplateSchema;
			}
			else
			{
				mtpl = MigrationFactory.getMigration(ApplicationSettings.getMigrationType());
				mtpl.loadFromFile (aMTPLFile);
			}
			PelnoFenUtils.Assert (mtpl != null);
			
			bool destIsFile = !mtpl.SourceIsTableCSV;
			return IsMigrationAvailable (destIsFile, mtpl.SourceIsTableCSV);
		}
		
		/// <summary>
		/// aWhich selects what to delete: an empty string means every mapping, currentInfoPathField
		/// every mapping whose destination is the selected InfoPath node, and anything else is a
		/// source cell id, converted for table CSV sources. The user confirms only when something
		/// matches; otherwise a note says there is nothing to delete.
		/// </summary>
		private void DeleteMappings (string aWhich)
		{
			try
			{
				if (_openedDocument == null)
				{
					MessageBox.Show ("No open document.", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				
				IMigrationPattern mtpl = _openedDocument.MigrationTemplateSchema;
				// strType is empty, dest or src and is passed along with strId to both the
				// existence check and the deletion.
				string strType   = aWhich.Equals ("currentInfoPathField")? "dest" :
						(aWhich.Equals ("")? "": "src");
				string strId = aWhich.Equals ("currentInfoPathField")?
							_openedDocument.getInfoPathSelectedNode():
							(mtpl.SourceIsTableCSV? PelnoFenCode.TableCSVId (aWhich): aWhich);
				if ((mtpl != null) && ((aWhich.Equals ("")? (mtpl.Count > 0):
										mtpl.AnyMappingForField (strType, strId, _openedDocument.InfoPathDocument))))
				{
					string strMessage = aWhich.Equals ("")? "Delete all mappings ?":
										aWhich.Equals ("currentInfoPathField")? "Delete all mappings for current InfoPath field ?":
										"Delete all mappings for source field ?";
					DialogResult result = MessageBox.Show (strMessage, ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OKCancel,
						MessageBoxIcon.Warning);
					if (result.Equals (DialogResult.OK) == false)
						return;

					_openedDocument.DeleteMappings (strType, strId);
					DisplayStatusCells (_openedDocument.getInfoPathSelectedNode());
				}
				else
					MessageBox.Show ("No mappings available.", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		private void mnuFileClearMappings_Click(object sender, System.EventArgs e)
		{
			DeleteMappings ("");
		}
		
		private void mnuFileDeleteMappingsForIPathField_Click(object sender, System.EventArgs e)
		{
			DeleteMappings ("currentInfoPathField");
		}
		
		/// <summary>
		/// Lists every mapping of a source cell, grouped as field, row, column and table sections;
		/// each section begins with two newlines, and the first two characters are cut so the box
		/// does not start blank.
		/// </summary>
		private void DisplayMappings (string aId)
		{
			try
			{
				IPPaths pth = new IPPaths (_openedDocument.InfoPathDocument, _openedDocument.getInfoPathSelectedNode());
				IMigrationPattern mtpl = _openedDocument.MigrationTemplateSchema;
				string[,] mappings = mtpl.GetMappings ();

				Hashtable info = GetDisplayInfo (pth, aId, mappings);
				string strRes = (string)info[TSVType.Field] + (string)info[TSVType.Row]
								+ (string)info[TSVType.Column] + (string)info[TSVType.Table];
				PelnoFenUtils.Assert (!mappings.Equals (""));
				MessageBox.Show (this, strRes.Substring (2), ApplicationSettings.getMessageBoxTitle(),
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		/// <summary>
		/// Migrates the data around the chosen cell: the markup of the cell's parent element is
		/// wrapped in a minimal body and table and passed as migrate_record, together with the open
		/// template and no source path. Without a SourceIsTableCSV entry the run writes one file
		/// and, in demo mode, uses up one file migration.
		/// </summary>
		private void MigrateRecord (string aId)
		{
			try
			{
				LicenseData licData = IsMigrationAvailable (true);
				if (licData == null)
					return;
				
				frmTableCSVRecMigrationParameter frmTriPar = new frmTableCSVRecMigrationParameter ();

				if (frmTriPar.ShowDialog (this) != DialogResult.OK)
					return;

				IHTMLElement tr = SrcElemById (aId);
				PelnoFenUtils.Assert (tr != null);
				Hashtable hash = new Hashtable ();
				hash ["migrate_record"] = "<body><table>" + tr.parentElement.outerHTML + "</table></body>"; 
				MigrateFileOrFolder (true, frmFileMigrationParameter.CRTMIGR, null,
					frmTriPar.txtFormPath.Text, frmTriPar.chkOpen.Checked, licData, hash);
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		/// <summary>
		/// Kills the help viewer if it is still running; any error is ignored.
		/// </summary>
		private void CloseHelp ()
		{
			try
			{
				if ((helpProcess != null) && (!helpProcess.HasExited))
					helpProcess.Kill ();
			}
			catch {}
		}
		
		/// <summary>
		/// The previous viewer is closed first so only one help process is tracked.
		/// </summary>
		private void mnuHelpMenuHelp_Click(object sender, System.EventArgs e)
		{
			try
			{
				CloseHelp ();
				string strHelp = PelnoFenUtils.ProgramDirectory() + "\\TelleRia.chm";
				helpProcess = PelnoFenUtils.StartProcess (strHelp, null);
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		/// <summary>
		/// Drops the stored computer id when frmActivate.CheckComputerId rejects it, then stores
		/// the current id when none is left.
		/// </summary>
		private void RefreshComputerId ()
		{
			if ((Settings.CompId != null) && (! frmActivate.CheckComputerId (Settings.CompId)))
				Settings.CompId = null;

			if (Settings.CompId == null)
				Settings.CompId = frmActivate.GetComputerId();
		}
		
		/// <summary>
		/// A license typed into the dialog is kept even without OK, together with its randomizer,
		/// and both are passed in on the next attempt; on OK the license, computer id and company
		/// information are stored and the program is marked activated.
		/// </summary>
		private void mnuHelpMenuActivate_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;		// FormsActivator may take some time...
		
				if (LicMaster.IsActivated)
				{
					MessageBox.Show ("This product is already activated.", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				Cursor.Current = Cursors.WaitCursor;		// FormsActivator may take some time...

				frmActivate frmActivate = new frmActivate ("SWTelleRia",
					Settings.ActLicense, frmActivate.GetComputerId(), Settings.ActRandomizer);
				DialogResult result = frmActivate.ShowDialog (this);

				if (frmActivate.license.Equals("") == false)
				{
					Settings.ActLicense = frmActivate.license;
					Settings.ActRandomizer = frmActivate.randomizer;
				}
				if (result == DialogResult.OK)
				{
					Settings.ActRandomizer = null;
					Settings.ActLicense = Settings.License = frmActivate.license;
					Settings.CompId = frmActivate.GetComputerId();
					LicMaster.additionalInfo = frmActivate.CompanyId();
					LicMaster.IsActivated = true;
					Settings.DC = null;
					MessageBox.Show (this, "TelleRia has been activated", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		/// <summary>
		/// Marks the program as not activated when it was, optionally confirming with a message;
		/// the uninstall path in Main calls it without one.
		/// </summary>
		private static void Deact (bool aShowMessage)
		{
			if (LicMaster.IsActivated)
			{
				LicMaster.IsActivated = false;
				if (aShowMessage)
					MessageBox.Show ("TelleRia has been deactivated", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
		
		private static void Deact ()
		{
			Deact (true);
		}

		/// <summary>
		/// Also runs when the program is not activated, so the user can fetch the confirmation code
		/// again. The computer id is refreshed first, and Deact is handed to frmDeactivate as a
		/// delegate.
		/// </summary>
		private void mnuHelpMenuDeactivate_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;		// FormsActivator may take some time...
				
				if (LicMaster.IsActivated == false)
				{
					DialogResult result = MessageBox.Show ("This product is not activated.\nPress OK to retrieve again the deactivation confirm code.", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
					if (result != DialogResult.OK)
						return;
				}
				RefreshComputerId ();

 				VoidDelegateOfVoid deactDelegate = new VoidDelegateOfVoid(Deact);  
 				
 				frmDeactivate frmDeactivate = new frmDeactivate ("SWTelleRia",
					Settings.License, Settings.CompId, Settings.DC, deactDelegate);
 				frmDeactivate.ShowDialog (this);
 				
 				Settings.DC = frmDeactivate.dc;
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		/// <summary>
		/// On OK the dialog's name, company and txtAC entries are stored together with the current
		/// computer id, and the program is marked activated.
		/// </summary>
		private void mnuHelpMenuSimpleActivate_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;		// FormsActivator may take some time...
		
				if (LicMaster.IsActivated)
				{
					MessageBox.Show ("This product is already activated.", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				Cursor.Current = Cursors.WaitCursor;		// FormsActivator may take some time...

				frmSimpleActivate frmActivate = new frmSimpleActivate (
					Settings.License, Settings.ActLicense);
				if (frmActivate.ShowDialog (this) == DialogResult.OK)
				{
					Cursor.Current = Cursors.WaitCursor;

					Settings.CompId = LicenseManagement.frmActivate.GetComputerId();
					Settings.License = frmActivate.txtName.Text;
					Settings.ActLicense = frmActivate.txtCompany.Text;
					LicMaster.additionalInfo = frmActivate.txtAC.Text;
					LicMaster.IsActivated = true;
					Settings.DC = null;
					MessageBox.Show (this, "TelleRia has been activated", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		/// <summary>
		/// Refuses with a note when not activated; otherwise Deact shows its confirmation.
		/// </summary>
		private void mnuHelpMenuSimpleDeactivate_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;		// FormsActivator may take some time...
				
				if (LicMaster.IsActivated == false)
				{
					DialogResult result = MessageBox.Show ("This product is not activated.", ApplicationSettings.getMessageBoxTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				Deact ();
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		private void mnuHelpMenuAbout_Click(object sender, System.EventArgs e)
		{
			try
			{
				frmAbout frm = new frmAbout();
				frm.ShowDialog (this);
			}
			catch (Exception exc)
			{
				PelnoFenUtils.TreatException (exc);
			}
		}
		
		/// <summary>
		/// Appends one line to the section of aTSVType, and the first line also adds the section
		/// heading. Two field mappings give two newlines, Field mappings:, then each mapping on its
		/// own indented line.
		/// </summary>
		private void AddMappingToToolTipText (Hashtable aTTT, string aMapping, TSVType aTSVType)
		{
			string cur = (string)aTTT[aTSVType];
			PelnoFenUtils.Assert (cur != null);
			if (cur.Equals (""))
				cur += "\n\n" + aTSVType.ToString() + " mappings:";
			cur = cur + "\n  " + aMapping;
			aTTT[aTSVType] = cur;
		}
		
		/// <summary>
		/// Describes the mappings of one source cell for both the text sections and the cell
		/// colour. The cell id is converted to its column, row and table forms with StandardId; a
		/// mapping counts when its source equals the form for its own TSVType, and a null form
		/// skips that type. Flags such as bg_field or bg_TSV_active are signalled by key presence,
		/// with an empty value.
		/// </summary>
		private Hashtable GetDisplayInfo (IPPaths aIPSelectedNode, string aId, string[,] aMappings)
		{
			try
			{
				Hashtable aTTT = new Hashtable ();
				aTTT["bg"] = aTTT[TSVType.Field] = aTTT[TSVType.Row] = aTTT[TSVType.Column] = aTTT[TSVType.Table] = "";
				IMigrationPattern mtpl = _openedDocument.MigrationTemplateSchema;
				string strId = mtpl.SourceIsTableCSV? PelnoFenCode.TableCSVId (aId): aId;
				string columnId = MigrationPattern.StandardId (strId, TSVType.Column);
				string rowId = MigrationPattern.StandardId (strId, TSVType.Row);
				string tableId = MigrationPattern.StandardId (strId, TSVType.Table);

				int nrMappings = (aMappings == null)? 0: aMappings.GetLength(0);
				for (int k = 0; k < nrMappings; k++)
				{
					string srcId = aMappings[k, 0];
					string ipVal = aMappings[k, 1];
					string tsvType = aMappings[k, 2];
					
					TSVType type = MigrationPattern.TSVTypeFromString (tsvType);
					string id;
					switch (type)
					{
						case TSVType.Column:    id = columnId; break;
						case TSVType.Row:       id = rowId;    break;
						case TSVType.Table:     id = tableId;  break;
						default:                id = strId;    break;
					}
					if (id == null)
						continue;
					if (id.Equals (srcId) == false)
						continue;
						
					Hashtable mapping = mtpl.GetMapping (ipVal, srcId, type);
					string info = ipVal + " as " + mapping["type"].ToString();
					AddMappingToToolTipText (aTTT, info, type); 

					string pth = aIPSelectedNode.Path (type);
					// _active is appended when the mapping's destination equals the selected
					// node's path for that TSVType, taken from the IPPaths cache.
					string bg = (type == TSVType.Field)? "bg_field": "bg_TSV";
					if (aIPSelectedNode.Equals ("").Equals (false) && ipVal.Equals (pth))
						bg = bg + "_active";
					aTTT[bg] = "";
				}
				return aTTT;
			}
			catch
			{
				// Any failure while reading mappings is rethrown as a document inconsistency.
				throw new Exception (PelnoFenIPath.DocInconsistency);
			}
		}
		
		/// <summary>
		/// Returns the first table element of the page, or null when there is none.
		/// </summary>
		private IHTMLElement GetCSVTableElem (IHTMLDocument2 aDoc)
		{
			IHTMLElementCollection tables = (IHTMLElementCollection)aDoc.all.tags("table");
			foreach (IHTMLElement tbl in tables)
				return tbl;
			return null;
		}
		
		/// <summary>
		/// Colours every source td that has an id, for HTML sources only those whose id starts with
		/// rectbl_, by the mappings GetDisplayInfo finds for the selected InfoPath node.
		/// </summary>
		private void DisplayStatusCells (string aIPSelectedNode)
		{
			IHTMLDocument2 docHTML = (IHTMLDocument2)axWebViewer.Document;
			IPPaths ipSelectedNode = new IPPaths (_openedDocument.InfoPathDocument, aIPSelectedNode);
			string extn = PelnoFenCode.GetExtension(_openedDocument.MigrationTemplateSchema.HtmlFilePath).ToLower();
			bool rectblSourceFormatSupported = extn.Equals(".htm") || extn.Equals(".html");
			IMigrationPattern mtpl = _openedDocument.MigrationTemplateSchema;
			bool tableCSVSrc = false;
			IHTMLElement tabl = tableCSVSrc? GetCSVTableElem (docHTML): null;
			
			string clsNms = "", cols = "";
			string[,] mappings = mtpl.GetMappings();
			IHTMLElementCollection srcElements =
				tableCSVSrc?	(IHTMLElementCollection)docHTML.all.tags("col"):
								(IHTMLElementCollection)docHTML.all.tags("td");
			
			
			foreach(IHTMLElement currentTD in srcElements)
			{
				string sCurrentID = PelnoFenUtils.String (currentTD.getAttribute("id", 0));
				if (sCurrentID == null)
					continue;
				if (rectblSourceFormatSupported && (sCurrentID.StartsWith ("rectbl_") == false))
					continue;
					
				Hashtable dispInfo = GetDisplayInfo (ipSelectedNode, sCurrentID, mappings);

				if (mtpl.SourceIsTableCSV && (tableCSVSrc != false))
				{
					string tableCSVId = PelnoFenCode.TableCSVId (sCurrentID);
					tableCSVId = tableCSVId.Substring ("field_".Length);
					if (dispInfo["bg_field_active"] != null)
						clsNms = clsNms + " col" + tableCSVId + "_active";
					else if (dispInfo["bg_field"] != null)
						cols = cols + " col" + tableCSVId + "_mapped";
				}
				else
				{
					// The first matching flag wins: active field, active VTS, mapped field, mapped
					// VTS, else no image. For example a cell with a VTS mapping on the selected
					// node and a field mapping elsewhere shows the active VTS image.
					string strImage = "";
					if (dispInfo["bg_field_active"] != null)
						strImage = "url(bgActive.gif)";
					else if (dispInfo["bg_TSV_active"] != null)
						strImage = "url(bgActiveTSV.gif)";
					else if (dispInfo["bg_field"] != null)
						strImage = "url(bgMapped.gif)";
					else if (dispInfo["bg_TSV"] != null)
						strImage = "url(bgMappedTSV.gif)";
						
					// The style is written only when it differs, so repeated passes over all cells
					// only touch cells whose image changes.
					if (currentTD.style.backgroundImage != strImage)
						currentTD.style.backgroundImage = strImage;
				}
			}
			
			if (mtpl.SourceIsTableCSV && (tableCSVSrc != false))
			{
				string cols2 = ("field_value" + clsNms + cols).Trim();
				if (cols2.Equals (tabl.className) == false)
					tabl.className = cols2;
			}
		}
		
		/// <summary>
		/// True only for a DoNotDisplayException: another type makes the cast throw, which is
		/// caught, and null casts to null, so both give false.
		/// </summary>
		public static bool IsDoNotDisplayException (Exception aExc)
		{
			DoNotDisplayException dnde = null;
			try
			{
				dnde = (DoNotDisplayException)aExc;
			}
			catch {};
			return dnde != null;
		}
		
		/// <summary>
		/// Follows the InfoPath selection. While refreshBlocked is set it returns at once and the
		/// timer keeps running; otherwise the timer is stopped during the work, so ticks cannot
		/// pile up while a message box pumps messages, and restarted only when a document is still
		/// open and nothing failed.
		/// </summary>
		private void TimerEventProcessor(object sender, System.EventArgs e)
		{
			if (refreshBlocked)
				return;
				
			_syncTimer.Stop();
			
			try
			{
				if (_openedDocument != null)
				{
					string ipSelectedNode = _openedDocument.getInfoPathSelectedNode();
					string txtInfPathCur = "InfoPath current field: " + (ipSelectedNode.Equals ("")? "none": ipSelectedNode);
					// Cells are recoloured only when the status text shows the selection has
					// changed.
					if (sbMain.Text != txtInfPathCur)
					{
						Cursor.Current = Cursors.WaitCursor;
						sbMain.Text = txtInfPathCur;
						toolTip1.SetToolTip (sbMain, ipSelectedNode);
						DisplayStatusCells (ipSelectedNode);
					}
					
					if (PelnoFenUtils.False())		// test only
						MessageBox.Show (destDoc.Text, "Debug",
							MessageBoxButtons.OK, MessageBoxIcon.Information);
					
					_syncTimer.Start();
				}
			}
			catch (Exception exc)
			{
				// On any failure the user is told, offered a Yes or No save, the document closed
				// unless the exception is a DoNotDisplayException, and the window reset; the timer
				// is left stopped.
				PelnoFenUtils.TreatException (exc);
				
				try
				{
					SaveDocumentIfNecessary (true);
				}
				catch
				{
					MessageBox.Show ("Couldn't save mappings", ApplicationSettings.getMessageBoxTitle(), 
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				
				if (!IsDoNotDisplayException (exc))
				{
					try
					{
						CloseDocumentIfNecessary();
					}
					catch {}
				}

				PerformCleanup();
			}
			// With no document the status bar and its tooltip are cleared, which also happens on
			// the first tick after a failed open.
			if (_openedDocument == null)
			{
				sbMain.Text = "";
				toolTip1.SetToolTip (sbMain, "");
			}
		}
		
		/// <summary>
		/// Interop declarations
		/// </summary>
		public struct RECT
		{
			/// <summary>
			/// Same field order as the Win32 RECT, left, top, right, bottom, so it can be passed by
			/// reference to RedrawWindow.
			/// </summary>
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}
		
		/// <summary>
		/// Once a menu item has drawn itself and a non-client activation has been seen, invalidates
		/// a strip of the window from 10 pixels left of its right edge, frame included, and marks
		/// the next non-client paint to be forced. Clearing IconMenuItem.drawn limits this to one
		/// redraw per drawing.
		/// </summary>
		private void DrawMenuBarAfterNCActivate ()
		{
			if (IconMenuItem.drawn && ncActivateGot)
			{
				PelnoFenUtils.Trace (1, "DrawMenuBarAfterNCActivate");
				forceDrawMenuBar = true;
				RECT oRect = new RECT();

				oRect.Left = Width - 10;
				oRect.Top = 0;
				oRect.Right = oRect.Bottom = 20000;
				RedrawWindow(Handle, ref oRect, IntPtr.Zero,
					(uint) (0x0001|0x0400));	// RDW_INVALIDATE (0x0001)|RDW_FRAME (0x0400) 

				IconMenuItem.drawn = false;
			}
		}

		/// <summary>
		/// For the form's own window, a non-client paint runs with IconMenuItem.drawMenuBar set and
		/// returns early, and a non-client activation is recorded. Every other message gets the
		/// default processing, a menu-bar redraw attempt and, for set-cursor, the wait cursor put
		/// back when the form's Cursor is the wait cursor.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m) 
		{
			if (m.HWnd == Handle)
			{
				PelnoFenUtils.Trace (1, "WndProc Message = " + m.Msg.ToString ("X"));
				if (m.Msg == WM_NCPAINT)
				{
					IconMenuItem.drawMenuBar = true;
					// A WParam of 1 asks for the whole frame instead of the passed region; the
					// original value is restored after base processing and both flags are cleared.
					IntPtr param = m.WParam;
					if (forceDrawMenuBar==true)
						m.WParam = (IntPtr)1;
					base.WndProc(ref m);
					m.WParam = param;
					forceDrawMenuBar = IconMenuItem.drawMenuBar = false;
					return;
				}
				
				// Only recorded here; the redraw itself happens after base processing below.
				if (m.Msg == WM_NCACTIVATE)
					ncActivateGot = true;
			}
			
			base.WndProc(ref m);
			DrawMenuBarAfterNCActivate();
			
			// After default processing, Cursor.Current is set back to the wait cursor whenever the
			// form's Cursor is the wait cursor.
			if (m.Msg == WM_SETCURSOR)
				if (Cursor == Cursors.WaitCursor)
					Cursor.Current = Cursor;
		}
		
			/// <summary>
			/// Runs each time the message queue empties. A transient wait cursor set through
			/// Cursor.Current is replaced by the form's own Cursor, which stays the wait cursor
			/// during a migration.
			/// </summary>
			private void FrmMain_Idle (object sender, EventArgs e)
		{
			if (Cursor.Current == Cursors.WaitCursor)
				Cursor.Current = Cursor;
			// Focus is kept in one of the two path boxes: when neither has it, the one that had it
			// last, or srcDoc at first, is focused again.
			TextBox current =
				srcDoc.Focused? srcDoc:
					destDoc.Focused? destDoc: null;
			lastFocus = (current == null)?
							(lastFocus == null? srcDoc: lastFocus):
							current;
			if (current == null)
				lastFocus.Focus ();
			// A pending menu-bar redraw is attempted, then the activation record is cleared so
			// later messages do not repeat it.
			DrawMenuBarAfterNCActivate();
			ncActivateGot = false;
			
			// Temporary files are deleted only while this window is the active form, which is not
			// the case while one of its modal dialogs is open.
			if (Equals (ActiveForm))
				PelnoFenCode.DeleteTemporaries();
		}
		
		#endregion
	}
}
