using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MSXML2;
using AxSHDocVw;
using Microsoft.Office.Interop.InfoPath;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace TelleRia
{
		/// <summary>
		/// InfoPathXDocument contains an Microsoft.Office.Interop.InfoPath._XDocument object, and the global URI and permanent path of the document.
		/// For computation reasons, InfoPathXDocument also contains the map of the InDoc nodes.
		/// </summary>
		public class InfoPathXDocument 
	{
		private static Mutex _mutex = new Mutex(false);	// mutex (recursive (reentrant)) to protect static section
		private static int _inside = 0;							// number of threads inside (i.e. > 0 => mutex owner) 

            //
            // Node Types description class - used by the "NodeType" function
            //
            // for VarItems and OptSections the "viewType" member does not hold the actual node type
            // when the node is recognized to be a VarItem or an OptSection, the "viewType" member is set to "VarItemOrOptSection"
            // To decide the exact node type see "DecideGroupViewType" method exported in PelnoFenCode namespace
            //
		private class NodeInfo
		{
			public PelnoFenCode.NodeViewType viewType = PelnoFenCode.NodeViewType.UnknownNode;
			public int fieldPartLength = -1;
			public int rowDepth = -1;
		}

		#region THe fields of the object are:
    
		// the InfoPath document		
		private _XDocument _doc	=	null;	

		// the URI of the document: if url = http://localhost/test/t4/forms/template.xml
		//     uri = /test/t4 
		private		string	_URI = null;
		// the permanent path of the document
		private		string	_permPath;
		// InfoPath doc can be closed either by this pice of software or 
		//		by the user directly through the InfoPath application
		// Anyway, if the document is closed, this variable should be TRUE		
		private  		bool			_doNotReopen =	false;	
      // The cached Node Type Table - see the "NodeInfo" structure
      private		Hashtable _nodeTypes = null;


		#endregion

		#region CTORs
		/************************************************************/
		/// <summary>
		/// The default CTOR: it initializes the object from the InfoPath document
		/// </summary>
		/// <param name="aDoc">the _XDocument being contained in the InfoPathXDocument object</param>
		public InfoPathXDocument(_XDocument aDoc)
		{
			SetTo(aDoc);
		}


		/// <summary>
		///		Initializes the object from the URI of the document
		/// </summary>
		/// <param name="aURI">The URI of the InfoPath document</param>
		public InfoPathXDocument(string aURI)
		{
			try
			{	
				SetTo(ContentViewer.frmMain.GetIPathDocument_NoTest(aURI));
			}
			catch (Exception ex)
			{
				// SetTo may already have set _doc before the check inside Doc threw, so the
				// half-built document is closed before the error is passed on.
				if (_doc	!=	null)
					this.Close();
				throw (ex);
			}
		}
		#endregion


		#region Memeber functions
		private void SetTo(_XDocument aDoc)
		{
			if (aDoc	!= null)
			{
				_doc		=	ContentViewer.frmMain.GetInfoPathDocument(aDoc);
				if (_doc != null)
				{
					_URI		=	String.Copy(_doc.URI);
					_permPath=  String.Copy(ContentViewer.frmMain.PermanentPath(_doc));
				  // Reading Doc runs GetDoc under the mutex. That checks the document, may reopen
				  // it and builds the node type table, so _doc can change here.
				  _doc		=	Doc;            // GetDoc is called from within the Property
				}
			}
		}

		/// <summary>
		/// The InfoPath document, verified (and reopened if needed) before being returned
		/// </summary>
		public _XDocument Doc
		{
			get
			{
				// The mutex is static, so every instance shares it, and a .NET Mutex can be
				// re-entered by the thread that owns it. _inside counts how deep the current owner
				// has nested.
				_mutex.WaitOne();
				_inside++;
				// The exception is kept and thrown only after the mutex is released, so a failing
				// GetDoc never leaves the mutex held.
				Exception exception = null;
				try
				{
					GetDoc();
				}
				catch (Exception ex)
				{
					exception = ex;
				}
				_inside--;
				_mutex.ReleaseMutex();
				if (exception != null)
					throw exception;
				// _doc is read after GetDoc, which may have replaced it with a reopened document.
				return _doc;
			}
		}

		/// <summary>
		/// The DOM of the InfoPath document
		/// </summary>
		public IXMLDOMDocument DOM
		{
			get
			{
				return (IXMLDOMDocument)Doc.DOM;
			}
		}

		/// <summary>
		/// Closes the specified InfoPath document, and optionally the InfoPath application when no documents are left
		/// </summary>
		/// <param name="aDoc">the document to close</param>
		/// <param name="aCloseAppIfNoDocs">true to quit InfoPath if no documents remain open</param>
		public static void Close(_XDocument aDoc, bool aCloseAppIfNoDocs)
		{
			PelnoFenUtils.Assert(aDoc != null);

			Microsoft.Office.Interop.InfoPath.Application app = ContentViewer.frmMain.GetInfoPathApplicationOrThrow();
			app.XDocuments.Close(aDoc);

			if (aCloseAppIfNoDocs)
			{
				if (PelnoFenUtils.False())
				{
					int docCount = app.XDocuments.Count;
					int windowCount = app.Windows.Count;
					string message = "XDocuments.Count: " + docCount.ToString() + "\nWindows.Count: " + windowCount.ToString();
					MessageBox.Show(message, "Testing", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}

				// InfoPath is quit when no window remains.
				if (app.Windows.Count == 0)
					app.Quit(false);

				// It is also quit when the only window left is an editor window and no documents
				// remain open.
				else if (app.Windows.Count == 1 && app.XDocuments.Count == 0 && app.Windows[0].WindowType == XdWindowType.xdEditor)
					app.Quit(false);
			}
		}

		/// <summary>
		/// Closes the contained document and resets the object
		/// </summary>
		/// <param name="aCloseAppIfNoDocs">true to quit InfoPath if no documents remain open</param>
		public void Close(bool aCloseAppIfNoDocs)
		{
			Exception exception = null;
			try
			{
				Close(_doc, aCloseAppIfNoDocs);
			}
			catch (Exception ex)
			{
				exception = ex;
			}
			// The object is reset even when closing fails, and only then is the error passed on.
			_doc = null;
			_URI = _permPath = null;
			if (exception != null)
				throw exception;
		}

		public void Close()
		{
			this.Close(true);
		}

		/// <summary>
		/// Saves the document at the specified path and updates the URI and the permanent path
		/// </summary>
		/// <param name="aPath">the new path of the document</param>
		public void SaveAs(string aPath)
		{
			PelnoFenUtils.Assert(_doc != null);

			Doc.SaveAs(aPath);
			// The saved document's URI becomes the new URI, so GetDoc's URI check matches the
			// saved document.
			_URI		=	String.Copy(_doc.URI);
			_permPath=  String.Copy(ContentViewer.frmMain.PermanentPath(_doc));
		}

      /// <summary>
      /// The second part of the InfoPath document init
      /// It computes all needed structures
      /// </summary>
      private void GetDoc()
      {
         // do nothing
         if (_doc == null)
            return;

         // check initialization
         PelnoFenUtils.Assert(_URI != null);

         // This loop will (try to) reopen the doc
         // after the (try to) reopen, it (try to) fetch again the nodeTypes
         for(;;)
         {   // try to reopen the docuemnt
            // Once the user has declined, or a reopen has failed, this flag stays set and every
            // later access fails without showing the dialog again.
            if (_doNotReopen)
            {   // for example, we showed a nice splash screen; no need to reshow
               throw new ContentViewer.DoNotDisplayException();
            }

            // The document counts as closed unless the context check below succeeds and the URI
            // still matches.
            bool docClosed					 =	true;  // the result
            // If this check code breaks,
            // 1) either the InfoPath document crashed or closed
            // 2) the user manually deleted Processing Instructions (highly improbably)
            // 3) the user switched this document with the content of another
            try
            {   
               // executed when everything works fine
               PelnoFenCode.GetContextNodes(_doc, null);

               // in a very rare case, an InfoPath document can crash,
               // crash the XDocument object, and yet maintain its PIs
               // this is the way we finally check it
               if (_doc.URI.Equals(_URI))
               {
                  // turn off the closed flag
                  docClosed			=	false;
               }
            }
            catch 
            {
               PelnoFenUtils.False();
            }

            // nothing wrong; do nothing
            if (!docClosed && _nodeTypes != null)
               return;

            // Will fetch the node types in any case
            _nodeTypes = null;

            // Clean up
            if ( docClosed )
            {
               PelnoFenUtils.ActivateCrtApp();  // gets the focus

               DialogResult result = MessageBox.Show("InfoPath document closed: \n  "
                  + _permPath
                  + "\nDo you want to try to reopen it ?", 
                  ContentViewer.ApplicationSettings.getMessageBoxTitle(),
                  MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

               if ( result != DialogResult.Yes )
               {
                  _doNotReopen =   true;
                  throw new ContentViewer.DoNotDisplayException("InfoPath document closed.");
               }
               else
               {
                  // The document is reopened from the permanent path, because the old URI belongs
                  // to the closed instance.
                  _XDocument document = ContentViewer.frmMain.GetInfoPathDocument(_permPath);

                  if (document == null)
                  {
                     PelnoFenUtils.ActivateCrtApp();
                     MessageBox.Show("Cannot reopen document.", ContentViewer.ApplicationSettings.getMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                     _doNotReopen =   true;
                     throw new ContentViewer.DoNotDisplayException("InfoPath document closed.");
                  }
                  else
                  {
                     _doc = document;
                     // The new URI is stored so the next pass's URI comparison matches the
                     // reopened document.
                     _URI = String.Copy(_doc.URI);
                  }
               }
            }
            // If the table cannot be built, the document is checked again. While it is still valid
            // the error is real and is thrown. Otherwise the loop repeats, sees the document as
            // closed and offers to reopen it.
            try
            {
               if (_nodeTypes == null)
                  GetNodeTypes();
            }
            catch(Exception ex)
            {
               // If the document is still valid, the failure is genuine: throw it
               // otherwise the next loop will try to reopen the document
               bool docValid = false;
               try
               {
                  PelnoFenCode.GetContextNodes(_doc, null);
                  docValid = true;
               }
               catch 
               { 
               }

               if (docValid)
                  throw (ex);
            }
         }
      }

		/// <summary>
		/// Returns the viewType of the corresponding node, as found in _nodeTypes table (fetched from the InfoPath doc)
		/// If the node is not found, returns UnknownNode
		/// </summary>
		/// <param name="aTypes">The table to look for the node in</param>
		/// <param name="aNodePath">Path of the node (as returned by PathString method)</param>
		/// <returns>the viewType of the node whose path is aNodePath</returns>
		private	PelnoFenCode.NodeViewType	NodeType(Hashtable aTypes, string aNodePath)	
		{ 
         PelnoFenUtils.Assert(aTypes != null);
			PelnoFenUtils.Assert(aNodePath != null);
			
			NodeInfo nodeInfo = (NodeInfo)aTypes[aNodePath];

			if (nodeInfo == null)		
				return PelnoFenCode.NodeViewType.UnknownNode;
			else
				return nodeInfo.viewType;
		}

		/// <summary>
		/// Used by GetNodeTypes only, returns the NodeInfo object in the table, or creates one if it doesn't exist
		/// </summary>
		/// <param name="aTypes">The table containing the node info (nodeTypes)</param>
		/// <param name="aNodePath">The path of the node</param>
		/// <returns>The node info for the node specified, or an empty one (viewType = UnknownNode), which the caller can modify</returns>
		private	NodeInfo	NodeInfoForSet(	Hashtable	aTypes,
												 string		aNodePath )
		{ 
         PelnoFenUtils.Assert(aTypes	!=	null);
			PelnoFenUtils.Assert(aNodePath!=	null);
      
			NodeInfo nodeInfo			= (NodeInfo)aTypes[aNodePath];

			if (nodeInfo == null)		
				aTypes[aNodePath]		= (nodeInfo = new NodeInfo());

			return nodeInfo;
		}


		/// <summary>
		/// Returns the node view type for the specified node
		/// </summary>
		/// <param name="aNode">The node</param>
		/// <param name="aNodePath">The PathString of the node</param>
		/// <returns>The view type</returns>
		private PelnoFenCode.NodeViewType NodeTypeForMark(	IXMLDOMNode aNode,
																		string aNodePath										)
		{
         PelnoFenUtils.Assert(aNode		!=	null);
			PelnoFenUtils.Assert(aNode.nodeType == DOMNodeType.NODE_ELEMENT || aNode.nodeType == DOMNodeType.NODE_ATTRIBUTE);
			PelnoFenUtils.Assert(aNodePath	!=	null);

			PelnoFenCode.NodeViewType currentNodeType =		NodeType(_nodeTypes, aNodePath);

			// Determines var items and optional sections, which are used in the mapping computing
			// both are represented by (empty) fields
			// the node type of these nodes must be determined
			if( currentNodeType == PelnoFenCode.NodeViewType.VarItemOrOptSection )
			{
				// decides the exact node type
				return PelnoFenCode.DecideGroupViewType( aNode );
			}

			return currentNodeType;
		}

		/*****************************************************************************/
		/// <summary>
		/// Obsolete: asserts and returns UnknownNode
		/// </summary>
		/// <param name="aNode">The node to test</param>
		/// <param name="aNodePath">The PathString of the node</param>
		/// <returns>UnknownNode</returns>
		public PelnoFenCode.NodeViewType NotNeeded_NodeType(IXMLDOMNode aNode, string aNodePath)
		{ 
			// Reaching this method trips the assert. It always returns UnknownNode.
			PelnoFenUtils.Assert(false);

			return PelnoFenCode.NodeViewType.UnknownNode;
		}

		public PelnoFenCode.NodeViewType NotNeeded_NodeType(IXMLDOMNode aNode) 
		{ 
			return NotNeeded_NodeType(aNode, ContentViewer.frmMain.PathString(aNode));
		}

		
		/// <summary>
		/// Returns the node path of the row where the node specified by aNodePath belongs
		/// </summary>
		/// <param name="aNodePath">The path of the node</param>
		/// <returns>the node path for the row node if aNodePath references a node inside a row; null for a field node or for the document</returns>
		public string RowNodePath(string aNodePath)
		{ 
			PelnoFenUtils.Assert(aNodePath != null);
			PelnoFenUtils.Assert(_nodeTypes != null);

			// node is the document, return
			if (aNodePath.Equals(""))
				return null;

         // This throws DocInconsistency when the path is not in the table, for example when the
         // document changed after the table was built.
         int fieldPartLength = FieldPartLength(aNodePath);
         if (fieldPartLength == -1)
            return null;

         // The field part is cut off the end to leave the row path. Example: a 12-character path
         // with a field part of 4 gives its first 8 characters. A field part of 0, used for a VTS
         // row, returns the whole path; -1 means there is no row, so null is returned.
         return aNodePath.Substring(0, aNodePath.Length - fieldPartLength);
      }

		public static string UnknNodeMet = "Unknown node met.";
		static public string DocInconsistency = "InfoPath document inconsistency; possibly changed during mapping.";

		/// <summary>
		/// Popuates/synchronizes/calculates the node type table out of the document
		/// </summary>
		private void GetNodeTypes()
		{
         PelnoFenUtils.Assert(_doc != null);
			
         // create it locally to avoid side effects when a dolog or other event occures when the table is not complete
			Hashtable nodeTypes = new Hashtable();

			// geting elements and attributes
			ArrayList nodes    = PelnoFenUtils.GetElementAndAttributeDescendants((IXMLDOMNode)_doc.DOM);

      // set all nodes to hidden view type
      NodeInfo nodeInfo;
			// Every node first gets an entry marked Hidden, so the lookup by path in the view loop
			// below always finds one. Nodes that appear in no view stay Hidden.
			foreach(IXMLDOMNode node in nodes)
			{
				nodeInfo = NodeInfoForSet(	nodeTypes, ContentViewer.frmMain.PathString(node));
				nodeInfo.viewType = PelnoFenCode.NodeViewType.Hidden;
			}

			// get the current view name
			string savedViewName = _doc.View.Name;
		
			// must come back at end
         string path;

         // this will be set to the first node in the document; we'll ask the cursor to select it
         // at the end
         IXMLDOMNode firstNodeReference = null;

         // for each view, using its name
         // (views from an InfoPath document have unique names)
         foreach (ViewInfoObject viewInfo in _doc.ViewInfos) 
			{
				// switch view (by name)
				_doc.View.SwitchView(viewInfo.Name);

				// for each node
				foreach(IXMLDOMNode node in nodes)
				{
					// MainForm can be null, for example when no main window exists; the wait
					// cursor is then skipped.
					if (ContentViewer.frmMain.MainForm() != null) ContentViewer.frmMain.MainForm().ForceChangeCursor(Cursors.WaitCursor);

					path = ContentViewer.frmMain.PathString(node);
               nodeInfo = (NodeInfo) nodeTypes[path];

					// already found in a previous view
               if (nodeInfo.viewType != PelnoFenCode.NodeViewType.Hidden)
               {
               }
               else
               {
                  // elements having element children are not fields

                  if(node.nodeType == DOMNodeType.NODE_ELEMENT && PelnoFenUtils.FirstElemChild(node) != null)
                  {
                     // Only leaf elements and attributes can be fields.
                     continue;
                  }

                  // Decides if the current node points to a field in the document
                  // Slow code follows
                  if (!PelnoFenCode.IsFieldNode(_doc, node))
                  {
                     continue;
                  }

                  // Determines wether node (element or attribute) is a field
                  nodeInfo.viewType      = PelnoFenCode.NodeViewType.Field;
                  // This keeps the first field found across all views, so the cursor can be placed
                  // on it at the end.
                  firstNodeReference	= firstNodeReference == null ? node : firstNodeReference;
                  
                  // Slow code follows
						  XMLNodesCollection context = PelnoFenCode.GetContextNodes(_doc, node);

                  if (context == null)
                  {
                     continue;
                  }
						
                  // must get the row depth for queryformula relative to row
                  if (context.Count >= 2)
                  {               
                     // The VTS row node is assumed to be a simple node; for the other node's the length of the part indicates the node location
                     nodeInfo.fieldPartLength = PelnoFenCode.IsVTSRow(_doc, node) ?  
									0 : (context.Count == 2 ?
                           -1 : // only one part => the field is not repeated => don't allocate space for it
                           FieldPartLength(path, ContentViewer.frmMain.PathString((IXMLDOMNode)context[1])));
                  }

                  // no need to fill the first item; is always a field
                  for (int i = 1; i < context.Count; i++)
                  {
                     IXMLDOMNode crtNode = (IXMLDOMNode)context[i];

                     path	= ContentViewer.frmMain.PathString(crtNode);
                     nodeInfo = NodeInfoForSet(nodeTypes, path);

                     nodeInfo.viewType = PelnoFenCode.DecideGroupViewType(crtNode);
                  }
               }
            }
         }
               
         // we return to the saved view - visible one
         _doc.View.SwitchView(savedViewName);
			
         
         try
         {
            // Failures are ignored. Selecting the first field only places the cursor and must not
            // stop the table from being built.
            _doc.View.SelectText((Microsoft.Office.Interop.InfoPath.Xml.IXMLDOMNode)firstNodeReference, System.Reflection.Missing.Value);
         }
         catch
         {
         }
			
         // if everything goes fine, it sets the value
         _nodeTypes     = nodeTypes;
         // cleanup to avoid memory leaks
         nodes.Clear();
		}

      /// <summary>
      /// Immediately recalculates the _nodeTypes table, verifying if the _doc is still valid
      /// </summary>
      public void RefreshNodeTypes()
      {
         // Clearing the table forces the Doc getter to check the document and rebuild the table
         // right away.
         _nodeTypes     = null;
         _doc           = this.Doc;
         
      }

		/// <summary>
		/// Returns the query formula length of the specified nodePath
		/// For document templates this is the total length of the path
		/// for a row specified in a datacollection consists in the row repeating section length too
		/// </summary>
		/// <param name="aPath">the specified XMLDOM node handled by PathString</param>
		/// <returns>the query formula length for that node</returns>
		private int FieldPartLength(string aPath)
		{ 
			PelnoFenUtils.Assert(aPath != null);

			NodeInfo nodeInfo			= (NodeInfo)_nodeTypes[aPath];

			if (nodeInfo == null)		
				throw new Exception(DocInconsistency);

			return nodeInfo.fieldPartLength;
		}

		/// <summary>
		/// Returns the query formula length for field aPath (both are PathString return values)
		/// </summary>
		/// <param name="aPath">PathString of the field</param>
		/// <param name="aRowPath">PathString of the context node of that field</param>
		/// <returns>The query formula length</returns>
		private static int FieldPartLength(string aPath, string aRowPath)
		{
			PelnoFenUtils.Assert(aPath != null);
			PelnoFenUtils.Assert(aRowPath != null);
			PelnoFenUtils.Assert(aPath.StartsWith(aRowPath));
			
			// This assumes aRowPath is a prefix of aPath, as the assert checks. The result is the
			// number of extra characters.
			return aPath.Length - aRowPath.Length;
		}
      
		/// <summary>
		/// Depth of aNodePath relative to aRowPath
		/// aNodePath STARTS WITH aRowPath
		/// </summary>
		/// <param name="aPath"></param>
		/// <param name="aRowPath"></param>
		/// <returns></returns>
		private static int RowDepth(string aPath, string aRowPath)
		{
			PelnoFenUtils.Assert(aPath != null);
			PelnoFenUtils.Assert(aRowPath != null);
			PelnoFenUtils.Assert(aPath.StartsWith(aRowPath));

			// Each '/' in the remaining part counts as one level below the row. Example: a
			// remainder of "/b/c" gives a depth of 2.
			string theRest = aPath.Substring(aRowPath.Length);

			int nodeCounter = 0;
			for (int i = 0; i < theRest.Length; i++)
				if (theRest[i].Equals('/'))
					nodeCounter++;

			// there will be at least a slash
			PelnoFenUtils.Assert(nodeCounter > 0);

			return nodeCounter;
		}

		/// <summary>
		///		Returns the row depth for aNodePath, suitable for marking nodes in the XInDoc
		/// </summary>
		/// <param name="aPath"></param>
		/// <returns></returns>
		private string RowDepthForMark(string aPath)
		{
			PelnoFenUtils.Assert(aPath != null);

			string rowPath = RowNodePath(aPath);

			// An empty string means the mark carries no row depth; only the letter is written.
			if (rowPath == null)  // it's a field
				return "";

			return RowDepth(aPath, rowPath).ToString();
		}

		/// <summary>
		/// Marks node types in the document, by adding processing instructions containig the nodes viewTypes
		/// Incapsulates the private version to recompute nodeTypes when its _doc value(reference) is changed
		/// </summary>
		/// <param name="aRefreshNodeTypes">true if the InfoPathXDocument nodeTypes table must be recalculated when an unknown node is met</param>
		public void MarkNodeTypesInXML(bool aRefreshNodeTypes)
		{ 
			try
			{
				MarkNodeTypesInXMLOrThrow();
			}
			catch(Exception ex)
			{
            // The message text identifies the exception thrown when an unknown node is met. Only
            // that case is retried, once, after the table is rebuilt. A second failure is passed
            // on to the caller.
            if (aRefreshNodeTypes && ex.Message.Equals(UnknNodeMet))
				{
					RefreshNodeTypes();
					MarkNodeTypesInXMLOrThrow();
				}
				else
					throw ex;
			}
		}

      /// <summary>
      /// Performs the real PI insertion.
      /// </summary>
      private void MarkNodeTypesInXMLOrThrow()
      {
         for(;;)
         {
				// The reference is kept only to compare it against _doc afterwards.
				_XDocument savedDoc	= _doc;  // must preserve the reference for this doc
				// the document can change during the marking
				MarkNodeTypesInXMLOrThrow_Unsafe();
				// DOM goes through Doc, which can reopen the document partway through marking. In
				// that case the pass is repeated until one full pass runs against the same _doc it
				// started with.
				if (savedDoc.Equals(_doc))
					// if document of the object hasn't changed update took part normally
					return;
			}
      }
      
      private static string NodeTypesMark = "SW_TelleRia_MarkNodeTypes";

      private void MarkNodeTypesInXMLOrThrow_Unsafe()
      {
			// 1st table: holds the newly created Processing Instructions (PIs)
			// the key is the node path of the element, and the value is the newly created PI as concatenation (nodeView1 + nodeView2 + ...)
			Hashtable nodeTypesToMark	=	new Hashtable();

			// 2nd table: uses node path as key, and the current processed node as value
			Hashtable nodesPath			=	new Hashtable();

			// fetching all nodes in the tree
			ArrayList xDocNodes			=	PelnoFenUtils.GetElementAndAttributeDescendants((IXMLDOMNode)_doc.DOM);

			foreach(IXMLDOMNode node in xDocNodes)
			{
				// the current processed element
				string thePath			= ContentViewer.frmMain.PathString(node);

				// A VarItemOrOptSection entry is resolved to its exact type here, so that combined
				// value is never written into a mark.
				PelnoFenCode.NodeViewType nodeType =  NodeTypeForMark(node, thePath);

				// Throwing exception for unknown nodes
				if (nodeType == PelnoFenCode.NodeViewType.UnknownNode)
					// we'll update the nodeTypesTable and maybe the problem is going to be solved
					throw new Exception(UnknNodeMet);
			
				// if node is an element, adds the XInDoc PI to the node
				// if it is an attribute, adds the XInDoc PI to the attribute's parentNode
				bool  elementNode		=	node.nodeType == DOMNodeType.NODE_ELEMENT;
				// Attributes share their parent element's mark, so their entries are keyed by the
				// parent's path.
				string  thisNodePath	=	elementNode ? thePath : ContentViewer.frmMain.ParentPath(thePath);

				// getting the corresponding node (aim: adding XInDoc PI)
				string pathNodeView		= nodeTypesToMark[thisNodePath] as string;

				if (pathNodeView == null)
					pathNodeView = "";

				// if it's an element, the view type (and row depth) is put in front
				// if it's an attribute field, its name is appended
				if (elementNode) 
				{
					// The mark starts with the first letter of the view type name, e.g. Field
					// gives "F" and Hidden gives "H". EncodedNodeType reads only that letter back.
					string depthKey		= 
						nodeType.ToString().Substring(0,1);  
                     
					// Only fields and hidden nodes carry a row depth after the letter, e.g. "F2"
					// for a node two levels below its row.
					if (depthKey.Equals("F") ||depthKey.Equals("H"))
						depthKey += RowDepthForMark(thePath); 
            
					// marks element
					pathNodeView		=	depthKey + " " + pathNodeView;
					nodesPath[thePath]	=	node;
				}
				else
                     if (nodeType.Equals(PelnoFenCode.NodeViewType.Field))
									// attributes: like dummy fields
									pathNodeView	+= node.nodeName + @" ";

				nodeTypesToMark[thisNodePath] = pathNodeView;
			}


			// Adding the PIs to the XInDoc tree
			foreach (string pathParentNode in nodeTypesToMark.Keys)
			{
				IXMLDOMProcessingInstruction newPI	
					= DOM.createProcessingInstruction(NodeTypesMark, (string)nodeTypesToMark[pathParentNode]);
            ((IXMLDOMNode)nodesPath[pathParentNode]).appendChild(newPI);
			}
			nodeTypesToMark.Clear();
			nodesPath.Clear();
			xDocNodes.Clear();
		}

		private static string NodeTypeEncoding(IXMLDOMNode aEncNode)
		{
			PelnoFenUtils.Assert(aEncNode != null);

			// Gets the last node with the NodeTypesMark target
			// the aEncNode node can contain more of that node
			for(IXMLDOMNode childNode = aEncNode.lastChild; childNode != null; childNode = childNode.previousSibling)
			{
				if (childNode.nodeType != DOMNodeType.NODE_PROCESSING_INSTRUCTION)
					continue;

				IXMLDOMProcessingInstruction nodePI	=	(IXMLDOMProcessingInstruction)childNode;

				if (nodePI.target.Equals(NodeTypesMark))
					return nodePI.text.Trim();
			}
			return null;
		}

		/// <summary>
		/// Deletes all node type marks in the aDoc
		/// </summary>
		/// <param name="aDoc"></param>
		static public void DeleteNodeTypeMarks(IXMLDOMDocument aDoc)
		{
         PelnoFenUtils.Assert(aDoc != null);

			// Only PIs with this tool's target are removed; other processing instructions stay.
			foreach (IXMLDOMNode node in PelnoFenUtils.GetPIDescendants(aDoc))
			{
				IXMLDOMProcessingInstruction pi = (IXMLDOMProcessingInstruction)node;
				if (pi.target.Equals(NodeTypesMark))
					pi.parentNode.removeChild(pi);
			}
		}

		private static PelnoFenCode.NodeViewType EncodedNodeType(string aEnc)
		{
         PelnoFenUtils.Assert(aEnc!= null);
			// An empty encoding gives UnknownNode. Any other leading letter also gives
			// UnknownNode.
			if (aEnc.Length == 0)
				return PelnoFenCode.NodeViewType.UnknownNode;

			// Here it's cheaper to write explicitely node types
			// each check involves only one char comparison instructions
			return aEnc[0].Equals('F') ?
				PelnoFenCode.NodeViewType.Field :	aEnc[0].Equals('H') ? 
				PelnoFenCode.NodeViewType.Hidden :	aEnc[0].Equals('O') ? 
				PelnoFenCode.NodeViewType.OptSection :	aEnc[0].Equals('V') ? 
				PelnoFenCode.NodeViewType.VarItem  :  PelnoFenCode.NodeViewType.UnknownNode;
			
		}

		/// <summary>
		/// Returns marked node type encoding in the XInDoc
		/// </summary>
		/// <param name="aNode">the node</param>
		/// <returns>a string containing the node type (in the XInDoc language)</returns>
		public static string MarkedNodeEncoding(IXMLDOMNode aNode)
		{
         PelnoFenUtils.Assert(aNode != null);
			PelnoFenUtils.Assert(aNode.nodeType == DOMNodeType.NODE_ELEMENT || aNode.nodeType == DOMNodeType.NODE_ATTRIBUTE);

			// get the parent node if current node is an attribute
			IXMLDOMNode encNode		=	aNode.nodeType == DOMNodeType.NODE_ELEMENT ?
				aNode : PelnoFenUtils.ParentNode(aNode);

			return NodeTypeEncoding(encNode);
		}

		/// <summary>
		/// Returns marked node type in the XInDoc
		/// </summary>
		/// <param name="aNode">the node</param>
		/// <param name="aEncoding">the encoding; can be null</param>
		/// <returns>a PelnoFenCode.NodeViewType value</returns>
		public static PelnoFenCode.NodeViewType MarkedNodeType(IXMLDOMNode aNode, string aEncoding)
		{
			// A null encoding means the node or its parent has no mark.
			if (aEncoding == null)
				return PelnoFenCode.NodeViewType.UnknownNode;

			if (aNode.nodeType == DOMNodeType.NODE_ELEMENT)
			{
				PelnoFenCode.NodeViewType viewTypeForElement	=	 EncodedNodeType(aEncoding);

				// Determines var items and optional sections, which are used in the mapping computing
				// the node type of these nodes must be determined
				if(viewTypeForElement == PelnoFenCode.NodeViewType.VarItemOrOptSection )
				{
					// decides the exact node type
					return PelnoFenCode.DecideGroupViewType( aNode );
				}

				return viewTypeForElement;
			}
			else
				// if the encoding doesn't contain the attribute, it is not part of a field
				return
					aEncoding.IndexOf(" ") == -1 ? PelnoFenCode.NodeViewType.UnknownNode :
					aEncoding.IndexOf(aNode.nodeName, aEncoding.IndexOf(" ") + 1) >= 0 ? 
					PelnoFenCode.NodeViewType.Field : PelnoFenCode.NodeViewType.Hidden;
		}

		/// <summary>
		/// Returns marked node type in the XInDoc
		/// </summary>
		/// <param name="aNode">the node</param>
		/// <returns>a PelnoFenCode.NodeViewType value</returns>
		public static PelnoFenCode.NodeViewType MarkedNodeType(IXMLDOMNode aNode)
		{
			return MarkedNodeType(aNode, MarkedNodeEncoding(aNode));
		}

		/// <summary>
		/// Returns the row depth decimal string from aEncoding
		/// </summary>
		/// <param name="aEncoding"></param>
		/// <returns></returns>
		private static int RowDepth(string aEncoding)
		{
			PelnoFenUtils.Assert(aEncoding != null);

			// A bare letter such as "O" carries no depth and gives -1.
			if (aEncoding.Length == 1)
				return -1;

			if (!Char.IsDigit(aEncoding[1]))
				return -1;

			int digitsEnd = 1;
			while (digitsEnd < aEncoding.Length && Char.IsDigit(aEncoding[digitsEnd]))
				digitsEnd++;

			// This reads the digits right after the letter. Example: "F12 id" gives 12 and "H0"
			// gives 0. Convert.ToInt16 throws above 32767.
			int rowDepth = Convert.ToInt16(aEncoding.Substring(1, digitsEnd - 1));

			PelnoFenUtils.Assert(rowDepth >= 0);
			
			return rowDepth;
		}

      /// <summary>
      /// Returns the row node of aNode
      /// </summary>
      /// <param name="aNode">A marked XInDoc node </param>
      /// <param name="aEncoding">the encoding of aNode; if null, null is returned</param>
      /// <returns>the row node of aNode</returns>
      public static IXMLDOMNode MarkedRowNode(IXMLDOMNode aNode, string aEncoding)
		{
			// get the parent node if current node is an attribute
			IXMLDOMNode encNode			=  aNode.nodeType == DOMNodeType.NODE_ELEMENT ? 
				aNode : PelnoFenUtils.ParentNode(aNode);

			if (aEncoding == null)
				return null;

			// node at level 0; it is unprobably to be called for special nodes
			if (aEncoding[0].Equals('O') ||
				 aEncoding[0].Equals('V'))
				return encNode;

			int rowDepth				 =		RowDepth(aEncoding);

			if (rowDepth < 0)
				return null;
			else
			{
				IXMLDOMNode rowNode	 = encNode;
				// The row node lies rowDepth parents above the element that holds the mark. A
				// depth of 0 returns that element itself.
				for (; rowDepth > 0; rowDepth--)
				{
					rowNode				 = rowNode.parentNode;

					// there must be a row node at this level when we compute the row depth
					PelnoFenUtils.Assert(rowNode != null);
					PelnoFenUtils.Assert(PelnoFenUtils.IsElement(rowNode));
				}

				return rowNode;
			}
		}

      /// <summary>
      /// Returns aNode's row node
      /// </summary>
      /// <param name="aNode">The field node</param>
      /// <returns> the row node of aNode</returns>
      public static IXMLDOMNode MarkedRowNode(IXMLDOMNode aNode)
      {
         return MarkedRowNode(aNode, MarkedNodeEncoding(aNode));
      }

      /// <summary>
      /// A struct containing various infos about one marked node
      /// </summary>
      public class MarkedNodeInfo
      {
			// the view type of the aNode
			public PelnoFenCode.NodeViewType viewType	= PelnoFenCode.NodeViewType.UnknownNode;

			public int rowDepth = -1;
      }

      /// <summary>
      /// Returns info about the node specified
      /// </summary>
      /// <param name="aNode"></param>
      /// <returns></returns>
      public static MarkedNodeInfo GetMarkedNodeInfo(IXMLDOMNode aNode)
      {
         MarkedNodeInfo result		= new MarkedNodeInfo();
         string         encoding		= MarkedNodeEncoding(aNode);

         result.viewType				= MarkedNodeType(aNode, encoding);
         // The row depth is read from the same encoding string, so both values come from one mark.
         // An element with no mark gives a null encoding, and keeps the row depth -1.
         result.rowDepth				= encoding == null ? -1 : RowDepth(encoding);

         return result;
      }

		public static bool VarItem(MarkedNodeInfo aNodeInfo, IXMLDOMNode aNode)
		{
			PelnoFenUtils.Assert(aNodeInfo != null);
			PelnoFenUtils.Assert(aNode != null);

			// A field element at row depth 0 is the row node itself, and it counts as a variable
			// item too.
			return aNodeInfo.viewType == PelnoFenCode.NodeViewType.VarItem ||
				(aNodeInfo.viewType == PelnoFenCode.NodeViewType.Field && PelnoFenUtils.IsElement(aNode) && aNodeInfo.rowDepth == 0);
		}

		#endregion
	}
}
