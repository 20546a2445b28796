using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Threading;
using Microsoft.Office.Interop.InfoPath;
using MSXML2;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Text;
using System.Windows.Forms;
using PelnoFenApplicationSettings = ContentViewer.ApplicationSettings;
using VSimfrmMain = ContentViewer.frmMain;
using mshtml;
using System.Xml;
using System.Xml.Schema;
namespace TelleRia {
	/// <summary>
	/// Static helper collection for the viewer; every member is static and shared by all forms and
	/// threads of the process.
	/// </summary>
	public class PelnoFenUtils
	{
		/// <summary>
		/// Assert only forwards to Debug.Assert while this is true, so by default every Assert call
		/// in this class does nothing and the shown preconditions are not enforced.
		/// </summary>
		public static bool assert = false;
		private static string leading0 = "0000000000000000000000000000000000000000000000000000000000000000";
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError=true)] public static extern IntPtr SetFocus(IntPtr hWnd);
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError=true)] public static extern IntPtr SetForegroundWindow(IntPtr hWnd);
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError=true)] public static extern IntPtr SetActiveWindow(IntPtr hWnd);
		public static string Quote(string aStr) {
			string quoteMark = "\"";
			return quoteMark + aStr + quoteMark;
		}		
		public static bool False() {
			return false;
		}
		/// <summary>
		/// Returns null when the file exists or can be created, otherwise the reason. Probing
		/// creates and then deletes the file; if that delete fails, the empty file is left behind.
		/// </summary>
		public static string FileCannotBeCreated(string aFilePath) {
			Assert(aFilePath != null);
			if (File.Exists(aFilePath)) {
				return null;
			} else {
				try {
					FileStream lStream = File.Create(aFilePath);
					if (lStream != null) {
						try {
							lStream.Close();
							File.Delete(aFilePath);
						} catch {/*not critical*/}
					}
					return null;
				} catch (Exception lExc) {
					return lExc.Message;
				}
			}
		}
		public static string ProgramDirectory() {
			string lExe = System.Reflection.Assembly.GetExecutingAssembly().Location;
			return Path.GetDirectoryName(lExe);
		}
		/// <summary>
		/// Detection only happens on the first Read, so CurrentEncoding is read after it. Without a
		/// byte order mark the reader's default (UTF-8) is returned.
		/// </summary>
		public static Encoding AutoDetectEncoding(string aFileName) {
			Assert(aFileName != null);
			StreamReader lReader = new StreamReader(aFileName);
			lReader.Read();
			Encoding lEnc = lReader.CurrentEncoding;
			lReader.Close();
			return lEnc;
		}
		public static int ExecuteCommand(string aProgram, string aArguments) {
			System.Diagnostics.Process lProc = new System.Diagnostics.Process();
			lProc.StartInfo = new System.Diagnostics.ProcessStartInfo(aProgram, aArguments);
			lProc.Start();
			lProc.WaitForExit();
			return (lProc.ExitCode >= 232 && lProc.ExitCode <= 237) ? lProc.ExitCode + 768 : lProc.ExitCode;	// Unix keeps 8 bits: link_excel's 1000-1005 arrive as 232-237
		}
		public static System.Diagnostics.Process StartProcess(string aProgram, string aArguments) {
			System.Diagnostics.Process lProc = new System.Diagnostics.Process();
			lProc.StartInfo = new System.Diagnostics.ProcessStartInfo(aProgram, aArguments);
			lProc.Start();
			return lProc;
		}
		public static void AddTextWriterTraceListener(string aFileName) {
			Assert(aFileName != null);
			Stream lStream = File.Create(aFileName);
			System.Diagnostics.TextWriterTraceListener lListener = new System.Diagnostics.TextWriterTraceListener(lStream);
			System.Diagnostics.Trace.Listeners.Add(lListener);
		}
		/// <summary>
		/// Compares the path text only, ignoring case, so different spellings of the same file
		/// compare unequal.
		/// </summary>
		public static bool SameFile(string aPath1, string aPath2) {
			Assert(aPath1 != null);
			Assert(aPath2 != null);
			return aPath1.ToUpper().Equals(aPath2.ToUpper());
		}
		/// <summary>
		/// Falls back to the XPath parent when parentNode is null, which covers attributes, since
		/// they have no parentNode in the DOM.
		/// </summary>
		public static IXMLDOMNode ParentNode(IXMLDOMNode aNode) {
			if (aNode == null) {
				return null;
			}
			IXMLDOMNode lParent = aNode.parentNode;
			if (lParent != null) {
				return lParent;
			}
			return aNode.selectSingleNode("..");
		}
		public static IXMLDOMNode FirstElemChild(IXMLDOMNode aNode) {
			if (aNode==null)	return null;
			IXMLDOMNode lCh	= aNode.firstChild;
			if (lCh == null)	return null;
			return ( lCh.nodeType == DOMNodeType.NODE_ELEMENT)? lCh: NextSiblingElem(lCh);
		}
		public static IXMLDOMNode NextSiblingElem(IXMLDOMNode aNode) {
			if (aNode == null)	return null;
			for (IXMLDOMNode lS= aNode.nextSibling; lS != null; lS = lS.nextSibling)
				if (lS.nodeType == DOMNodeType.NODE_ELEMENT)
					return lS;
			return null;
		}
		public static IXMLDOMNode PrevSiblingElem(IXMLDOMNode aNode) {
			if (aNode == null)	return null;
			for (IXMLDOMNode lS= aNode.previousSibling; lS != null; lS = lS.previousSibling)
				if (lS.nodeType == DOMNodeType.NODE_ELEMENT)
					return lS;
			return null;
		}
		public static IXMLDOMNode NextSiblingElemNamed(IXMLDOMNode aNode, string aName) {
			if (aNode == null)	return null;
			for (IXMLDOMNode lS= aNode.nextSibling; lS != null; lS = lS.nextSibling)
				if (lS.nodeType == DOMNodeType.NODE_ELEMENT && lS.nodeName.Equals(aName))
					return lS;		
			return null;
		}
		public static IXMLDOMNode PrevSiblingElemNamed(IXMLDOMNode aNode, string aName) {
			if (aNode == null)	return null;
			for (IXMLDOMNode lS= aNode.previousSibling; lS != null; lS = lS.previousSibling)
				if (lS.nodeType == DOMNodeType.NODE_ELEMENT && lS.nodeName.Equals(aName))
					return lS;		
			return null;
		}
		/// <summary>
		/// Looks only at the nearest element siblings on each side, skipping non-element nodes
		/// between them.
		/// </summary>
		public static bool HasImmediateSiblingElemOfSameName(IXMLDOMNode aNode) {
			Assert(aNode != null);
			string lName = aNode.nodeName;
			IXMLDOMNode lAux = PrevSiblingElem(aNode);
			if (lAux != null && lAux.nodeName.Equals(lName))	
				return true;
			lAux = NextSiblingElem(aNode);
			if (lAux != null && lAux.nodeName.Equals(lName))	
				return true;
			return false;
		}
		public static bool HasSiblingElemOfSameName(IXMLDOMNode aNode) {
			Assert(aNode != null);
			string lName = aNode.nodeName;
			return(NextSiblingElemNamed(aNode, lName) != null	||
				   PrevSiblingElemNamed(aNode, lName) != null);
		}
		public static bool IsElement(IXMLDOMNode aNode) {
			Assert(aNode != null);
			return aNode.nodeType.Equals(DOMNodeType.NODE_ELEMENT);
		}
		public static bool IsTextRelatedNode(IXMLDOMNode aNode) {
			Assert(aNode != null);
			DOMNodeType lType = aNode.nodeType;
			return (lType.Equals(DOMNodeType.NODE_TEXT) ||
				lType.Equals(DOMNodeType.NODE_CDATA_SECTION));
		}
		/// <summary>
		/// Copies by reserializing and reparsing the XML, so the copy shares no nodes with aDoc.
		/// </summary>
		public static IXMLDOMDocument DuplicateDocument(IXMLDOMDocument aDoc) {
			Assert(aDoc != null);
			DOMDocumentClass lDoc = new DOMDocumentClass();
			lDoc.loadXML(aDoc.xml);
			return lDoc;
		}
		public delegate GetNodesListActions GetNodesListCondition(IXMLDOMNode aNode);
		public class GetNodesListActions
		{
			public bool addNode = false;
			public bool breakNow = false;
		}
		/// <summary>
		/// The start node is tested by the condition first, then its attributes and children are
		/// walked; breakNow on the start node itself is ignored.
		/// </summary>
		public static ArrayList GetNodesList(IXMLDOMNode aNode, bool aRecursive, GetNodesListCondition aCondition) {
			Assert(aCondition != null);
			ArrayList lList = new ArrayList();
			if (aCondition(aNode).addNode) lList.Add(aNode);
			GetNodesList(aNode, aRecursive, aCondition, lList);
			return lList;
		}
		/// <summary>
		/// Depth-first walk in document order. For each element, attributes are visited before
		/// children. breakNow in the attribute loop stops only the attribute loop, while breakNow
		/// on a child ends the walk of this level, so siblings after it are skipped but callers
		/// higher up continue.
		/// </summary>
		private static void GetNodesList(IXMLDOMNode aNode, bool aRecursive, GetNodesListCondition aCondition,
							ArrayList aList) {
			Assert(aNode != null);
			Assert(aCondition != null);
			Assert(aList != null);
			GetNodesListActions lAction;
			if (IsElement(aNode)) {
				foreach (IXMLDOMNode lN in aNode.attributes) {
					lAction = aCondition(lN);
					if (lAction.addNode) aList.Add(lN);
					if (lAction.breakNow) break;
				}
			}
			IXMLDOMNode lChild;
			for(lChild = aNode.firstChild; lChild != null; lChild = lChild.nextSibling) {
				lAction = aCondition(lChild);
				if (lAction.addNode) aList.Add(lChild);
				if (lAction.breakNow) return;
				if (aRecursive) GetNodesList(lChild, aRecursive, aCondition, aList);
			}
		}
		private static GetNodesListActions IsElementOrAttribute(IXMLDOMNode aNode) {
			Assert(aNode != null);
			GetNodesListActions lActions = new GetNodesListActions();
			lActions.addNode = aNode.nodeType.Equals(DOMNodeType.NODE_ELEMENT) ||
					  			aNode.nodeType.Equals(DOMNodeType.NODE_ATTRIBUTE);
			return lActions;
		}		
		public static ArrayList GetElementAndAttributeDescendants(IXMLDOMNode aNode) {
			return GetNodesList(aNode, true, IsElementOrAttribute);
		}
		private static GetNodesListActions IsProcInstr(IXMLDOMNode aNode) {
			Assert(aNode != null);
			GetNodesListActions lActions = new GetNodesListActions();
			lActions.addNode = aNode.nodeType.Equals(DOMNodeType.NODE_PROCESSING_INSTRUCTION);
			return lActions;
		}		
		public static ArrayList GetPIDescendants(IXMLDOMNode aNode) {
			return GetNodesList(aNode, true, IsProcInstr);
		}
		/// <summary>
		/// Apostrophes are not escaped, so the result is meant for text or double-quoted
		/// attributes. The ampersand is replaced first so later entities are not double-escaped.
		/// </summary>
		public static string XMLText(string aText) {
			Assert(aText != null);
			aText = aText.Replace("&", "&amp;");
			aText = aText.Replace("<", "&lt;");
			aText = aText.Replace(">", "&gt;");
			aText = aText.Replace("\"", "&quot;");
			return aText;
		}
		/// <summary>
		/// An invalid path leaves an empty initial directory; FileName may already have been set
		/// from the path before the failure.
		/// </summary>
		public static void InitDialog(FileDialog aDialog, string aPath, string aTitle) {
			Assert(aDialog != null);
			if (aTitle != null) aDialog.Title = aTitle;
			try {
				aDialog.InitialDirectory = Path.GetDirectoryName(aPath);
				aDialog.FileName = Path.GetFileName(aPath);
			} catch {
				aDialog.InitialDirectory = "";
			}
		}
		public static Form MainForm() {
			IntPtr lHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
			return (Form)Form.FromHandle(lHandle);
		}
		public static void ActivateCrtApp() {
			ActivateForm(VSimfrmMain.MainForm());
		}
		public static void ActivateForm(Form aForm) {
			if (aForm != null) aForm.Activate();
		}
		public static void BringCrtAppOnTopAndActivate() {
			IntPtr lHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
			Form lForm = (Form)Form.FromHandle(lHandle);
			if (lForm != null) lForm.Activate();
		}
		public delegate void VoidDelegateOfObject(object aObj);
		public delegate void VoidDelegateOfVoid();
		/// <summary>
		/// Blocks the calling thread until the form becomes visible, polling every 100 ms, so it
		/// must not run on the form's own UI thread.
		/// </summary>
		public static void PrepareDialogOnMinimized(Form aForm) {
			if (aForm == null) return;
			aForm.Invoke(new VoidDelegateOfVoid(aForm.Activate));
			while(!aForm.Visible) System.Threading.Thread.Sleep(100);
		}
		/// <summary>
		/// Width changes are clamped by MinimumSize and MaximumSize, so the limit in the way must
		/// be moved before Width is set. A limit that equaled the old width is moved with it, to
		/// keep a fixed-width form fixed. A zero limit means unset and is left as it is.
		/// </summary>
		public static void AdjustWidth(Form aForm, int aWidth) {
			Assert(aForm != null);
			Assert(aWidth >0);
			int lCrtWidth = aForm.Width;
			Size lMin = aForm.MinimumSize;
			Size lMax = aForm.MaximumSize;
			//adjust the min and max first
			if (lMin.Width > aWidth || lMin.Width == lCrtWidth)
				lMin.Width = aWidth;
			if (lMax.Width != 0 && (lMax.Width < aWidth || lMax.Width == lCrtWidth))
				lMax.Width = aWidth;
			//shrink: must adjust the min first
			if (aWidth < lCrtWidth) {
				aForm.MinimumSize = lMin;
				aForm.Width = aWidth;
				aForm.MaximumSize = lMax;
			}
			//enlarge: must adjust the max first
			if (aWidth > lCrtWidth) {
				aForm.MaximumSize = lMax;
				aForm.Width = aWidth;
				aForm.MinimumSize = lMin;
			}	
		}
		/// <summary>
		/// Exceptions the main form marks as not for display are dropped silently. A failure while
		/// publishing is swallowed so the message box still appears.
		/// </summary>
		public static void TreatException(Exception aExc, MessageBoxIcon aLevel, Form aActiveForm) {
			Assert (aExc != null);
			if (VSimfrmMain.IsDoNotDisplayException(aExc)) return;
			ActivateCrtApp();
			try {
				ExceptionManager.Publish(aExc);
			} catch {
			}
			MessageBox.Show(aActiveForm, aExc.Message, PelnoFenApplicationSettings.getMessageBoxTitle(),
							MessageBoxButtons.OK, aLevel);
		}
		public static void TreatException(Exception aExc, MessageBoxIcon aLevel) {
			TreatException(aExc, aLevel, null);
		}
		public static void TreatException(Exception aExc, Form aActiveForm) {
			TreatException(aExc, MessageBoxIcon.Exclamation, aActiveForm);
		}
		public static void TreatException(Exception aExc) {
			TreatException(aExc, MessageBoxIcon.Exclamation);
		}
		public static void Break() {
			//after break, simply do Debug / General / <exception calss> / Break
		}
		public static void Assert(bool aCondition, string aMessage) {
			if (assert) System.Diagnostics.Debug.Assert(aCondition, aMessage);
		}
		public static void Assert(bool aCondition) {
			if (assert) System.Diagnostics.Debug.Assert(aCondition);
		}
		public static Control GetControlNamed(Form aForm, string aName) {
			Assert(aForm != null);
			Assert(aName != null);
			foreach (Control lC in aForm.Controls)
				if (lC.Name.Equals(aName)) return lC;
			return null;
		}
		/// <summary>
		/// Repeated multiplication, so results beyond int range wrap around silently. Exp(x, 0) is
		/// 1.
		/// </summary>
		public static int Exp(int aBase, int aPower) {
			Assert(aPower >= 0);
			int lValue = 1;
			for (int lCnt = 0; lCnt < aPower; lCnt++) lValue *= aBase;
			return lValue;
		}
		/// <summary>
		/// Only space, tab and newline count as blank; carriage return and other whitespace make
		/// the text non-empty. An empty string is blank.
		/// </summary>
		public static bool IsEmpty(string aText) {
			Assert(aText != null);
			for (int lCnt = 0; lCnt < aText.Length; lCnt++)
				if (" \t\n".IndexOf(aText[lCnt]) == -1) return false;
			return true;
		}
		public static bool IsNullOrEmpty(string aText) {
			return aText == null || IsEmpty(aText);
		}
		public static string String(object aObj) {
			return (aObj == null)? null: aObj.ToString();
		}
		public static string StringNZ(object aObj) {
			return (aObj == null)? "": aObj.ToString();
		}
		/// <summary>
		/// A conversion failure is rethrown as is when there is no message, otherwise it is
		/// replaced by a plain Exception carrying aErrMsg.
		/// </summary>
		private static int Atoi(string aString, string aErrMsg) {
			Assert(aString != null);
			try {
				return Convert.ToInt32(aString.Trim());
			} catch (Exception lExc) {
				if (aErrMsg == null) throw lExc;
				throw new Exception (aErrMsg);
			}
		}
		public static int AtoI(string aString, string aErrMsg) {
			Assert(aErrMsg != null);
			return Atoi(aString, aErrMsg);
		}
		public static int AtoI(string aString) {
			return Atoi(aString, null);
		}
		/// <summary>
		/// Pads with zeros up to aNrLeading0 characters and never truncates. Example: ItoA(7, 3)
		/// gives "007". A negative value counts its minus sign, so -5 with width 3 gives "0-5".
		/// Widths beyond the 64 characters of leading0 make Substring throw.
		/// </summary>
		public static string ItoA(int aInt, int aNrLeading0) {
			Assert(aNrLeading0 >0);
			string lOut = aInt.ToString();
			return (lOut.Length >= aNrLeading0)? lOut:
				leading0.Substring(0,aNrLeading0 - lOut.Length) + lOut;
		}
		/// <summary>
		/// Every item is preceded by a newline, so the result starts with one; an empty list gives
		/// "". Items must be strings or the loop throws.
		/// </summary>
		public static string String(ArrayList aArray) {
			string lRes = "";
			foreach (string lS in aArray) lRes += "\n" + lS;
			return lRes;
		}
		public static string[] Pack(string[] aStringArray) {
			Assert(aStringArray != null);
			int lS		= 0;
			int lNr     = 0;
			//count the non-null entries
			for (int lI=0; lI < aStringArray.Length; lI++)
				if (aStringArray[lI] != null) lNr++;
			//allocate the packed array
			string[] lPackedArray = new string[lNr];
			//put the non-null entries in it
			for (int lI=0; lI < aStringArray.Length; lI++)
				if (aStringArray[lI] != null) lPackedArray[lS++] = aStringArray[lI];
			return lPackedArray;
		}
		/// <summary>
		/// Splits text into alternating runs of non-digits and digits, in order. Example: "ab12c3"
		/// gives "ab", "12", "c", "3". An empty string gives an empty list.
		/// </summary>
		public static ArrayList SplitNumbers(string aStr) {
			Assert(aStr != null);
			ArrayList lArray = new ArrayList();
			for (int lStart = 0; lStart < aStr.Length; ) {
				int lEnd = lStart;
				//skip non-numbers
				for (; lEnd < aStr.Length; lEnd++)
					if (Char.IsDigit(aStr[lEnd])) break;
				if (lEnd > lStart) lArray.Add(aStr.Substring(lStart, lEnd - lStart));
				lStart = lEnd;
				//skip the numbers
				for (; lEnd < aStr.Length; lEnd++)
					if (!Char.IsDigit(aStr[lEnd])) break;
				if (lEnd > lStart) lArray.Add(aStr.Substring(lStart, lEnd - lStart));
				lStart = lEnd;
			}
			return lArray;
		}
		/// <summary>
		/// Finds the position from aPosStart where the longest leading part of aSrch occurs,
		/// returning [position, length]. It returns [-1, 0] when not even the first character
		/// occurs. Only a strictly longer match replaces an earlier one, so the leftmost of equal
		/// matches is kept. Example: "xabyabc" with "abc" gives [4, 3].
		/// </summary>
		public static int[] IndexOfPrefix(string aIn, string aSrch, int aPosStart) {
			Assert(aIn != null);
			Assert(aSrch != null);
			Assert(aPosStart >=0);
			int lPos = -1;
			int lLen = 0;
			for (int lI = aPosStart; lI < aIn.Length; lI++) {
				int lCnt = 0;
				for (lCnt = 0; lCnt<aSrch.Length && lI+lCnt<aIn.Length; lCnt++)
					if (aSrch[lCnt] != aIn[lI+lCnt]) break;
				if (lCnt > lLen) {
					lLen = lCnt;
					lPos = lI;
				}
			}
			int[] lAux = new int[2];
			lAux[0] = lPos;
			lAux[1] = lLen;
			return lAux;
		}
		public static int[] IndexOfPrefix(string aIn, string aSrch) {
			return IndexOfPrefix(aIn, aSrch, 0);
		}
		public static int GetCommonLength(string aStr1, int aPosStart1, string aStr2, int aPosStart2) {
			Assert(aStr1 != null);
			Assert(aPosStart1 >= 0);
			Assert(aStr2 != null);
			Assert(aPosStart2 >= 0);
			int lLen = 0;
			for (lLen = 0; lLen + aPosStart1 < aStr1.Length && lLen + aPosStart2 < aStr2.Length; lLen++)
				if (aStr1[lLen+aPosStart1] != aStr2[lLen+aPosStart2]) break;
			return lLen;
		}
		/// <summary>
		/// Scans aIn from aPosStart and stops at the first position where any item shares a prefix.
		/// The result is [position, matched length, indexes of all items tied for that best match],
		/// or null when nothing matches. "loose" accepts partial matches; "looseFavorExact" also
		/// accepts them but lets a complete item beat a longer partial one. Any other mode,
		/// including null, accepts only complete items.
		/// </summary>
		public static int[] FirstPrefixOfOneItem(string aIn, string[] aItems, string aSearchMode, int aPosStart) {
			Assert(aIn != null);
			Assert(aItems != null);
			Assert(aItems.Length > 0);
			Assert(aPosStart >= 0);
			bool lLooseSearch = false;
			bool lExact = false;
			if (aSearchMode != null) {
				lLooseSearch = aSearchMode.Equals("loose");
				lExact = aSearchMode.Equals("looseFavorExact");
				if (lExact) lLooseSearch = true;
			}
			for (int lI = aPosStart; lI < aIn.Length; lI++) {
				int lMaxCnt = 0;
				Boolean lIsCrtExact = false;
				ArrayList lPartialsFound = new ArrayList();
				for (int lItem = 0; lItem < aItems.Length; lItem++) {
					int lCommonLen = GetCommonLength(aIn, lI, aItems[lItem], 0);
					if (lCommonLen == 0) continue;
					bool lIsExact = (lCommonLen==aItems[lItem].Length);
					if (!lLooseSearch && !lIsExact)
						continue;
					bool lReplace = false;
					bool lCancel = false;
					if (lExact) {
						// Exact mode: a complete match beats any partial one whatever the lengths,
						// and between matches of the same kind the longer one wins. Equal lengths
						// of the same kind are kept side by side as ties.
						if (lIsCrtExact && !lIsExact) lCancel = true;
						else if (lIsExact && !lIsCrtExact) lReplace = true;
						else if (lCommonLen > lMaxCnt) lReplace = true;
						else if (lCommonLen < lMaxCnt) lCancel = true;
					} else {
						if (lCommonLen > lMaxCnt) lReplace = true;
						else if (lCommonLen < lMaxCnt) lCancel = true;
					}
					if (lCancel) continue;
					if (lReplace) lPartialsFound.Clear();
					lPartialsFound.Add(lItem);
					lMaxCnt = lCommonLen;
					lIsCrtExact = lIsExact;
				}
				if (lMaxCnt > 0) {
					Assert(lPartialsFound.Count > 0);
					int[] lRes = new int[lPartialsFound.Count + 2];
					lRes[0] = lI;
					lRes[1] = lMaxCnt;
					for (int lCnt = 0; lCnt < lPartialsFound.Count; lCnt++)
						lRes[2+lCnt] = (int)lPartialsFound[lCnt];
					return lRes;
				}
			}
			return null;
		}	
		public static int[] FirstPrefixOfOneItem(string aIn, string[] aItems, string aSearchMode) {
			return FirstPrefixOfOneItem(aIn, aItems, aSearchMode, 0);
		}
		public static string BigInitLetter(string aString) {
			Assert(aString != null);
			if (aString.Length == 0) return aString;
			return aString.Substring(0, 1).ToUpper() + aString.Substring(1);
		}
		public static bool EqualStrings(string aText1, string aText2, bool aCaseInsensitive) {
			Assert(aText1 != null);
			Assert(aText2 != null);
			if (!aCaseInsensitive) 
				return aText1.Equals(aText2);
			return aText1.ToUpper().Equals(aText2.ToUpper());
		}
		/// <summary>
		/// Null entries are skipped. Trimming, when enabled, applies to both sides.
		/// </summary>
		public static bool Contains(string[] aStringArray, string aString, bool aCaseIns, bool aLeaveBlanks) {
			Assert(aStringArray != null);
			Assert(aStringArray.Length > 0);
			Assert(aString != null);
			string lS = (aCaseIns)? aString.ToUpper(): aString;
			lS = (aLeaveBlanks)? lS: lS.Trim();
			foreach (string lT in aStringArray) {
				if (lT == null) continue;
				string lTemp = (aCaseIns)? lT.ToUpper(): lT;
				lTemp = (aLeaveBlanks)? lTemp: lTemp.Trim();
				if (lTemp.Equals(lS)) return true;
			}
			return false;
		}
		public static string RemoveCharacter(string aString, Char aChar) {
			if (aString != null)  
				aString = aString.Replace(new String(aChar, 1), "");
			return aString;
		}
		//
		//	Removes characters from a string
		//		aString: is the original string
		//		aChar: points to a function that receives as argument 
		//				one char out of aString and returns a boolean result
		//				whether or not the char has to be removed from aString
		//		aRemoved: the chars removed, as
		//					a) keys in the hashtable
		//					b) maped to "" in the hashtable
		//
		public delegate bool ConditionForRemoveChar(Char aChar);
		public static string RemoveCharacters(string aString, ConditionForRemoveChar aRemoveChar, 
												IDictionary aRemoved) {
			if (aString != null && aRemoveChar != null) {
				Char [] lChars = new char[aString.Length];
				int lS = 0;
				for (int lI=0; lI < aString.Length; lI++)
					if (aRemoveChar(aString[lI])) {
						// Removed characters are recorded as keys mapped to the empty string, so
						// duplicates collapse into one entry.
						if (aRemoved != null) aRemoved[aString[lI]] = "";
					} else lChars[lS++] = aString[lI];
				aString = new String(lChars, 0, lS);
			}
			return aString;
		}
		public static string RemoveCharacters(string aString, ConditionForRemoveChar aRemoveChar) {
			return RemoveCharacters(aString, aRemoveChar, null);
		}
		//
		//  Removes multiple characters from a string
		//		aString: is the original string
		//		aChars: collection of Char
		//		aRemoved: the characters removed, as
		//					a) keys in the hastable
		//					b) mapped to "" in the hashtable
		class RemoveCharactersHelper {
			public ICollection toRemove = null;
			private Hashtable _remove = null;
			/// <summary>
			/// The lookup table is built on first use from toRemove, so a later change to toRemove
			/// is not seen by this helper.
			/// </summary>
			public bool Remove(char aChar) {
				Assert(toRemove != null);
				if (_remove == null) {
					_remove = new Hashtable();
					foreach (char lC in toRemove) _remove[lC] = "";
				}
				return (_remove[aChar] != null);
			}
		}
		public static string RemoveCharacters(string aString, ICollection aChars, IDictionary aRemoved) {
			if (aString != null && aChars != null) {
				RemoveCharactersHelper lHelper = new RemoveCharactersHelper();
				lHelper.toRemove = aChars;
				aString = RemoveCharacters(aString, new ConditionForRemoveChar(lHelper.Remove), aRemoved);
			}
			return aString;
		}
		public static string RemoveCharacters(string aString, ICollection aChars) {
			return RemoveCharacters(aString, aChars, null);
		}
		//
		//	Replaces some characters with other characters
		//		aString: the original string
		//		aReplaceChar: function that receives as argument a char out of aString 
		//					  and returns the char it has to be replaced with
		//		aReplaced: the replacements performed, as
		//					a) key& value in the hashtable	
		//
		public delegate char ReplaceCharWithChar(char aChar);
		public static string ReplaceCharacters(string aString, ReplaceCharWithChar aReplaceChar,
													IDictionary aReplaced) {
			if (aString != null && aReplaceChar != null) {
				Char [] lChars = new char[aString.Length];
				int lS = 0;
				for (int lI=0; lI < aString.Length; lI++) {
					char lC1 = aString[lI];
					char lC2 = aReplaceChar(lC1);
					lChars[lS++] = lC2;
					if (!lC2.Equals(lC1) && aReplaced != null) aReplaced[lC1] = lC2;
				}
				aString = new string(lChars, 0, lS);
			}
			return aString;
		}
		public static string ReplaceCharacters(string aString, ReplaceCharWithChar aReplaceChar) {
			return ReplaceCharacters(aString, aReplaceChar, null);
		}
		//
		//	Replaces some characters with other strings
		//		aString: the original string
		//		aReplaceWith: maps a char to either a char (then ReplaceCharacters(... , IDictionary, ...)
		//						is invoked for aReplace), or a string (then
		//						ReplaceCharacters(...ReplaceCharWithString...) is invoked for aReplace)
		//						The Dictionary does not change in ReplaceCharacters(string, IDictionary, IDictionary)
		//		aReplaced: the replacements performed, as
		//					a) key: a String.Char(1), value the short item that was replaced
		//					b) maps a String(1,char) to either a char or a string obtained from the Dictionary
		class ReplaceCharactersHelper {
			public IDictionary toReplace = null;
			public Char ReplaceWithChar(char aChar) {
				Assert(toReplace != null);
				object lObj = toReplace[aChar];
				return (lObj==null)? aChar : (Char)lObj;
			}
			public string ReplaceWithString(char aChar) {
				Assert(toReplace != null);
				return (string)toReplace[aChar];
			}
			public bool StringReplacer() {
				bool lStringReplacer = false;
				foreach(object lObj in toReplace.Values)
					try {
						PelnoFenUtils.String((string)lObj);
						lStringReplacer = true;
						break;
					} catch {}
				return lStringReplacer;
			}
		}
		/// <summary>
		/// Picks the string replacer as soon as any value in the dictionary casts to string; a null
		/// value also passes that cast, so it selects the string path too. Otherwise every value
		/// must be a char, or the cast in ReplaceWithChar throws.
		/// </summary>
		public static string ReplaceCharacters(string aString, IDictionary aReplaceWith, IDictionary aReplaced) {
			if (aString != null && aReplaceWith != null) {
				//check whether aReplaceWith is a dictionary that maps chars to chars or chars to strings
				ReplaceCharactersHelper lHelper = new ReplaceCharactersHelper();
				lHelper.toReplace = aReplaceWith;
				if (lHelper.StringReplacer())
					aString = ReplaceCharacters(aString, new ReplaceCharWithString(lHelper.ReplaceWithString), 
						aReplaced);
				else
					aString = ReplaceCharacters(aString, new ReplaceCharWithChar(lHelper.ReplaceWithChar),
						aReplaced);
			}
			return aString;
		}
		public static string ReplaceCharacters(string aString, IDictionary aChars) {
			return ReplaceCharacters(aString, aChars, null);
		}
		public static string ReplaceCharacter(string aString, Char aChar, string aReplace) {
			Assert(aReplace != null);
			if (aString != null)  
				aString = aString.Replace(new String(aChar, 1), aReplace);
			return aString;
		}
		public delegate string ReplaceCharWithString(char aChar);
		/// <summary>
		/// aReplaced is cleared and reused as the char-to-string map for the actual replacement, so
		/// the caller's dictionary ends up holding exactly the replacements applied. Each char is
		/// looked up once per occurrence, and the last lookup result is the one kept.
		/// </summary>
		public static string ReplaceCharacters(string aString, ReplaceCharWithString aReplaceChar,
													IDictionary aReplaced) {
			if (aString != null && aReplaceChar != null) {
				if (aReplaced == null) aReplaced = new Hashtable();
				else aReplaced.Clear();
				for (int lI=0; lI < aString.Length; lI++) {
					string lRepl = aReplaceChar(aString[lI]);
					if (lRepl != null) aReplaced[aString[lI]] = lRepl;
				}
				aString = ReplaceCharactersWithStrings(aString, aReplaced);
			}
			return aString;
		}
		public static string ReplaceCharacters(string aString, ReplaceCharWithString aReplaceChar) {
			return ReplaceCharacters(aString, aReplaceChar, null);
		}
		/// <summary>
		/// Each char of aString is replaced in one pass, so a string inserted for one char is never
		/// rewritten by another key.
		/// </summary>
		private static string ReplaceCharactersWithStrings(string aString, IDictionary aReplaceWith) {
			Assert(aString != null);
			Assert(aReplaceWith != null);
			StringBuilder lResult = new StringBuilder();
			foreach(char lC in aString)
				lResult.Append(aReplaceWith.Contains(lC) ? (string)aReplaceWith[lC] : new String(lC,1));
			return lResult.ToString();
		}
		//	removes all white space characters
		//
		//		aString: the original string
		//
		public static string RemoveWhitespace(string aString) {
			return RemoveCharacters(aString, new ConditionForRemoveChar(Char.IsWhiteSpace));
		}
		/// <summary>
		/// Occurrences are counted without overlap, since the search resumes after each match.
		/// Example: "aaaa" with "aa" gives 2.
		/// </summary>
		public static int NrOfOccurences(string aString, string aSubstring) {
			if (aString == null) return 0;
			Assert(aSubstring != null);
			Assert(aSubstring.Length > 0);
			int lRetVal = 0;
			int lPos = 0;
			int lSubstrLength = aSubstring.Length;
			while (true) {
				lPos = aString.IndexOf(aSubstring, lPos);
				if (lPos < 0) break;
				lRetVal ++;
				lPos += lSubstrLength;
			}
			return lRetVal;
		}
		public delegate object OrderFunction(object aObject);
		/// <summary>
		/// Keys come from aOrderFunction, and an item whose key equals an earlier one overwrites
		/// it, so duplicates keep only the last item. The keys must be mutually comparable, or
		/// SortedList throws.
		/// </summary>
		public static SortedList Order(ICollection aCollection, OrderFunction aOrderFunction) {
			Assert(aOrderFunction != null);
			if (aCollection == null) return null;
			SortedList lSorted = new SortedList();
			foreach (object lItem in aCollection)
				lSorted[aOrderFunction(lItem)] = lItem;
			return lSorted;
		}
		/// <summary>
		/// Turns the first validation warning or error into an exception, which aborts loading at
		/// that point.
		/// </summary>
		private static void XMLValidationCallback(object sender, ValidationEventArgs args) {
			throw new XmlException(args.Message); 
		}
		public static void LoadAndValidate(XmlDocument aDoc, string aDocPath) {
			LoadAndValidate(aDoc, aDocPath, new ValidationEventHandler(XMLValidationCallback));
		}
		public static void LoadAndValidate(XmlDocument aDoc, string aDocPath, ValidationEventHandler aHandler) {
			Assert(aDoc != null);
			Assert(aDocPath != null);
			Assert(aHandler != null);
			XmlTextReader lReader = new XmlTextReader(aDocPath);
			XmlValidatingReader lValid = new XmlValidatingReader(lReader);
			lValid.ValidationType = ValidationType.DTD;
			lValid.ValidationEventHandler += aHandler;
			try {
				aDoc.Load(lValid);
			} finally {
				lValid.Close();
			}
		}
		public static void ValidateDoc(XmlDocument aDoc, string aDTDPath) {
			ValidateDoc(aDoc, aDTDPath, new ValidationEventHandler(XMLValidationCallback));
		}
		/// <summary>
		/// Swaps in a DOCTYPE named "form" that points to aDTDPath, validates a serialized copy,
		/// and then restores the original DOCTYPE in finally. On both success and failure aDoc
		/// therefore keeps its original DOCTYPE. The root element name is not checked against
		/// "form" here.
		/// </summary>
		public static void ValidateDoc(XmlDocument aDoc, string aDTDPath, ValidationEventHandler aHandler) {
			Assert(aDoc != null);
			Assert(aDTDPath != null);
			Assert(aHandler != null);
			XmlDocumentType lDTD = aDoc.DocumentType;
			if (lDTD != null) aDoc.RemoveChild(lDTD);
			XmlDocumentType lNewDTD;
			lNewDTD = aDoc.CreateDocumentType("form", null, aDTDPath, null);
			aDoc.InsertBefore(lNewDTD, aDoc.DocumentElement);
			XmlValidatingReader lValid = null;
			try {
				XmlTextReader lReader;
				lReader = new XmlTextReader(aDoc.OuterXml, XmlNodeType.Document, null);
				lReader.XmlResolver = new XmlUrlResolver();
				lValid = new XmlValidatingReader(lReader);
				lValid.ValidationType = ValidationType.DTD;
				lValid.ValidationEventHandler += aHandler;
				XmlDocument lTestDoc = new XmlDocument();
				lTestDoc.Load(lValid);
				lTestDoc = null;
			}finally {
				if (lValid != null) lValid.Close();
				aDoc.RemoveChild(lNewDTD);
				if (lDTD != null) aDoc.InsertBefore(lDTD, aDoc.DocumentElement);
			}
		}
		public static void LoadHTMLString(IHTMLDocument2 aDoc, string aStr) {
			Assert(aDoc != null);
			Assert(aStr != null);
			aDoc.write(new object[1] {aStr});
		}
		public static void LoadHTMLByteArray(IHTMLDocument2 aDoc, byte[] aArray) {
			Assert(aDoc != null);
			Assert(aArray != null);
			aDoc.write(new object[1] {aArray});
		}
		class EventHandlers
		{
			public bool ready = false;
			public void onreadystatechange(IHTMLEventObj pEvtObj)
			{
				IHTMLDocument2 doc2 = (IHTMLDocument2)pEvtObj.srcElement.document;
				if (doc2.readyState.Equals("complete"))
					ready = true;
			}
		}
		class OpenHTMLHelperThread
		{
			private string				_URL = null;
			public Exception			exception = null;
			public IHTMLDocument2		doc = null;
			public OpenHTMLHelperThread(string aURL) {
				Assert(aURL != null);
				_URL = aURL;
			}
			public void OpenHTML() {
				try {
					HTMLDocumentClass lDoc = new HTMLDocumentClass();
					EventHandlers lMyHandlers = new EventHandlers();
					lDoc.onreadystatechange += new HTMLDocumentEvents2_onreadystatechangeEventHandler(lMyHandlers.onreadystatechange);
					lDoc.open("text/html", "_blank", lDoc);
					lDoc.open(_URL,"","", lDoc);
					// ready is set only by the readystatechange handler reaching "complete", and
					// ForceDoEvents pumps nothing, so this loop spins until that event arrives.
					while (!lMyHandlers.ready) 
						ForceDoEvents();					
					doc = (IHTMLDocument2)lDoc;
				} catch (Exception lExc) {
					exception = lExc;
				}
			}
			private static void ForceDoEvents() {
			}
		}

		/// <summary>
		/// Opens the document on a separate thread and polls every 100 ms until either a document
		/// or an exception is set; if neither is ever set, this call waits forever.
		/// </summary>
		private static IHTMLDocument2 CoreOpenHTML(string aURL) {
			OpenHTMLHelperThread lHelper = new OpenHTMLHelperThread(aURL);
			Thread lThread = new Thread(new ThreadStart(lHelper.OpenHTML));
			lThread.Start();
			while (lHelper.doc == null && lHelper.exception == null)
				System.Threading.Thread.Sleep(100);
			if (lHelper.exception != null) 
				throw lHelper.exception;
			return lHelper.doc;
		}
		/// <summary>
		/// With aDoc given, the loaded markup is written into it and null is returned; otherwise a
		/// new document holding the markup is returned.
		/// </summary>
		public static HTMLDocumentClass LoadHTML(IHTMLDocument2 aDoc, string aURL) {
			IHTMLDocument2 lOpenedDoc = CoreOpenHTML(aURL);
			if (False()) MessageBox.Show(lOpenedDoc.body.parentElement.outerHTML, 
							"Testing", MessageBoxButtons.OK, MessageBoxIcon.Information);
			if (aDoc != null) {
				aDoc.write(lOpenedDoc.body.parentElement.outerHTML);
				return null;
			} else {
				HTMLDocumentClass lDoc = new HTMLDocumentClass();
				lDoc.IHTMLDocument2_write(lOpenedDoc.body.parentElement.outerHTML);
				return lDoc;
			}
		}
		public static HTMLDocumentClass LoadHTML(string aURL) {
			return LoadHTML(null, aURL);
		}
		/// <summary>
		/// The reader is built with the 1252 encoding but with byte order mark detection on, so
		/// files with a BOM are still read in their marked encoding.
		/// </summary>
		private static void _LoadHTML(IHTMLDocument2 aDoc, string aURL) {
			Assert(aDoc != null);
			Assert(aURL != null);
			System.Text.Encoding lEncoding = System.Text.Encoding.GetEncoding("windows-1252");
			StreamReader lReader = new StreamReader(aURL, lEncoding, true);
			//got to use the 1252 encoding, because we are going to carry the file on our own in a string (trust me)
			string lHTML = lReader.ReadToEnd();
			lReader.Close();
			LoadHTMLString(aDoc, lHTML);
		}
		//***********************************Record Time
		public class RunTimeRecord {
			public DateTime beginTime = DateTime.MinValue;
			public int level = 0;
			public double milisecondsTotalPrevTime = 0;
			public int nrCalls = 0;
			public int nrRecCalls = 0;				
			/* beginTime& level are obvious
			 * milisecondsTotalPrevTime= nr of miliseconds the timer was cumulated since
			 * 					the recorder was initialized until the innermost EndRecordTime was called
			 * nrCalls = 		nr of times BeginRecordTime was called (sort of work load)
			 * nrRecCalls = 	nr of times BeginRecordTime called, consodering the recursions
			 */
		}
		private static Hashtable _recordedTime = new Hashtable();
		public static RunTimeRecord RecordTime(string aFncName) {
			Assert(aFncName != null);
			Assert(aFncName.Length > 0);
			return (RunTimeRecord)_recordedTime[aFncName];
		}
		/// <summary>
		/// Calls can nest: only the outermost Start (level 0) sets beginTime and counts in nrCalls,
		/// while nrRecCalls counts every call. Example: Start, Start, End, End adds one call, two
		/// recursive calls and one time span.
		/// </summary>
		public static void StartRecordTime(string aFncName) {
			Assert(aFncName != null);  
			Assert(aFncName.Length > 0);
			if (_recordedTime[aFncName] == null)
				_recordedTime[aFncName] =  new RunTimeRecord();
			RunTimeRecord lRec = RecordTime(aFncName);
			if (lRec.level == 0) {
				lRec.beginTime = DateTime.Now;
				lRec.nrCalls++;
			}
			lRec.level ++;
			lRec.nrRecCalls ++;
		}
		/// <summary>
		/// aCompletely forces level to 0, which closes the span whatever the nesting depth. Time is
		/// added only when level returns to 0, and an End with no matching Start does nothing.
		/// </summary>
		public static void EndRecordTime(string aFncName, bool aCompletely) {
			Assert(aFncName != null);
			Assert(aFncName.Length > 0);
			RunTimeRecord lRec = RecordTime(aFncName);
			Assert(lRec != null);
			if (lRec == null || lRec.level == 0) return; //ignored,uninitialized timer, nothing will be accumulated
			
			if (aCompletely) {
				lRec.level = 0;		//only this time, from now on, everything should work decent
			} else if (lRec.level > 0)
				lRec.level --;
			if (lRec.level == 0) {//only this time will add to the counter
				TimeSpan lTime = DateTime.Now.Subtract(lRec.beginTime);
				lRec.milisecondsTotalPrevTime += lTime.TotalMilliseconds;
			}
		}
		public static void EndRecordTime(string aFncName) {
			EndRecordTime(aFncName, false);
		}
		/// <summary>
		/// Times aFncName only while the timer named aCondition is open (level above 0).
		/// </summary>
		public static void StartRecordTime(string aFncName, string aCondition) {
			RunTimeRecord lRec = RecordTime(aCondition);
			if (lRec != null && lRec.level > 0) StartRecordTime(aFncName);
		}
		public static void EndRecordTime(string aFncName, bool aCompletely, string aCondition) {
			RunTimeRecord lRec = RecordTime(aCondition);
			if (lRec != null && lRec.level > 0) EndRecordTime(aFncName, aCompletely);
		}
		public static void ClearRecordTimes() {
			_recordedTime.Clear();
			StartRecordTime("total effective time from last clear");
		}
		/// <summary>
		/// Truncates to three decimals of milliseconds, with no rounding. Example: 12.34567 gives
		/// 12.345.
		/// </summary>
		private static String DisplayString(double aTime) {
			long lInt = (long)aTime;
			long lDec = (long)((aTime-lInt)*1000);
			return ("" + (lInt + (1.0 * lDec) / 1000));
		}
		/// <summary>
		/// Closing every timer completely adds each open span to its total before display; the
		/// overall timer is then started again. Timers closed here stay closed, so later End calls
		/// for them do nothing until they are restarted.
		/// </summary>
		public static void DisplayRecordTimes(bool aPrecise) {
			string lRes = "recorded times:\n";
			foreach (string lKey in _recordedTime.Keys) {
				EndRecordTime(lKey, true);
				RunTimeRecord lRec = RecordTime(lKey);
				string lTime = (aPrecise)? DisplayString(lRec.milisecondsTotalPrevTime):
					"" + ((long)lRec.milisecondsTotalPrevTime);
				lRes += "\n" + lKey + ": " + lTime + "ms, " + 
					lRec.nrCalls + " calls";
			}
			System.Windows.Forms.MessageBox.Show(lRes, "Testing", 
				MessageBoxButtons.OK, MessageBoxIcon.Information);
			StartRecordTime("total effective time from last clear");
		}
		public static void DisplayRecordTimes() {
			DisplayRecordTimes(false);
		}
		
		/// <summary>
		/// lTracelevel is fixed at -1, so neither condition can hold and nothing is written.
		/// </summary>
		public static void Trace(int aId, string aToTrace) {
			int lTracelevel = -1;
			if (lTracelevel == 0 || lTracelevel == aId) {
				StreamWriter lFile = new StreamWriter(ProgramDirectory()+"\\trace.txt", true);
				lFile.Write(DateTime.Now.TimeOfDay.ToString() + ": " + aToTrace + "\n");
				lFile.Close();
			}
		}
		/// <summary>
		/// Returns null when the subkey does not exist, rather than aDefaultValue; the default
		/// applies only when the value is missing under an existing subkey.
		/// </summary>
		public static string GetSubKeyValue(Microsoft.Win32.RegistryKey aKey, string aSubKey, string aName,
												   string aDefaultValue) {
			Assert(aKey != null);
			Assert(aSubKey != null);
			Assert(aName != null);
			string lRes = null;
		    Microsoft.Win32.RegistryKey lPcKey = aKey.OpenSubKey(aSubKey);
			if (lPcKey != null) {
				lRes = (string)lPcKey.GetValue(aName, aDefaultValue);
				lPcKey.Close();
			}
			return lRes;
		}
		/// <summary>
		/// Looks up the server executable registered for the InfoPath COM class and reports whether
		/// any running process has that exact main module path. The comparison is case-sensitive.
		/// </summary>
		public static bool IsInfoPathActive() {
			Microsoft.Win32.RegistryKey lRootKey = Microsoft.Win32.Registry.ClassesRoot;
			Microsoft.Win32.RegistryKey lAppKey = lRootKey.OpenSubKey("InfoPath.ExternalApplication\\CLSID");
			if (lAppKey == null) return false;
			string lValue = lAppKey.GetValue("").ToString();
			lAppKey.Close();
			Microsoft.Win32.RegistryKey lKey = lRootKey.OpenSubKey("CLSID\\" + lValue + "\\LocalServer32");
			if (lKey == null) return false;
			string lStrFileName = lKey.GetValue("").ToString();
			lKey.Close();
			System.Diagnostics.Process[] lProcesses = System.Diagnostics.Process.GetProcesses();
			foreach(System.Diagnostics.Process lProc in lProcesses) {
				try {
					if (lProc.MainModule.FileName.Equals(lStrFileName))
						return true;
				} catch {
					//modules of system processes are not accessible
				}
			}
			return false;
		}	
	}
}
