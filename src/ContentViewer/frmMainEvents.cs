using mshtml;

namespace ContentViewer
{
	public partial class frmMain
	{
		// connects the document events of the page just loaded in the viewer
		private void AttachEvents ()
		{
			// The handlers are removed from the previous document first, so a reload does not
			// leave them on the old one. Removing through new delegate objects works because
			// delegates compare equal by target and method.
			if (_docEvent != null)
			{
				_docEvent.oncontextmenu -= new HTMLDocumentEvents2_oncontextmenuEventHandler (OnContextMenuHandler);
				_docEvent.ondblclick    -= new HTMLDocumentEvents2_ondblclickEventHandler (OnDblClickhandler);
				_docEvent.onselectstart -= new HTMLDocumentEvents2_onselectstartEventHandler (IgnoreEvent);
				_docEvent.ondragstart   -= new HTMLDocumentEvents2_ondragstartEventHandler (IgnoreEvent);
				_docEvent.onkeydown     -= new HTMLDocumentEvents2_onkeydownEventHandler (IgnoreKeyDown);
			}
			
			_docEvent = (HTMLDocumentEvents2_Event)axWebViewer.Document;
			_docEvent.oncontextmenu += new HTMLDocumentEvents2_oncontextmenuEventHandler (OnContextMenuHandler);
			_docEvent.ondblclick    += new HTMLDocumentEvents2_ondblclickEventHandler (OnDblClickhandler);
			_docEvent.onselectstart += new HTMLDocumentEvents2_onselectstartEventHandler (IgnoreEvent);
			_docEvent.ondragstart   += new HTMLDocumentEvents2_ondragstartEventHandler (IgnoreEvent);
			_docEvent.onkeydown     += new HTMLDocumentEvents2_onkeydownEventHandler (IgnoreKeyDown);
		}
	}
}
