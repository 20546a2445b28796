using System;
using TelleRia;

namespace ContentViewer
{
    /// <summary>
    /// Summary description for DocumentFactory.
    /// </summary>

    #region Exceptions

    [Serializable()]
	public class DocumentFactoryException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
	{
		public DocumentFactoryException() {}
		public DocumentFactoryException(string message) : base(message) {}
		public DocumentFactoryException(string message, Exception inner) : base(message,inner) {}

		//Required for Serialization
		protected DocumentFactoryException(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) :
			base(info,context){}
	}

	#endregion


	public class DocumentFactory
	{
		// Static 
		public static IDocument GetDocument(DocumentType docType)
		{
			IDocument document = null;
			switch(docType)
			{
				case DocumentType.doctypeHtmlFile :
				{
					document = new HtmlDocument();
					break;
				}
				default:
				{
					throw new DocumentFactoryException("This DocumentType is not implemented.");
				}
			}

			return document;
		}
			
		// Constructor
		public DocumentFactory() {}
	}
}
