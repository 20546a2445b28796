using System.Windows.Forms;
using TelleRia;

namespace ContentViewer
{
	/// <summary>
	/// Summary description for ApplicationSettings.
	/// </summary>
	public class ApplicationSettings
	{
        /// <summary>
        /// Only HTML file documents are supported; DocumentFactory.GetDocument throws for any other
        /// type.
        /// </summary>
        public static DocumentType getDocumentType()
        {
            return DocumentType.doctypeHtmlFile;
        }

        /// <summary>
        /// The migration pattern type passed to MigrationFactory whenever HtmlDocument creates a
        /// pattern.
        /// </summary>
        public static MigrationType getMigrationType()
        {
            return MigrationType.allowMultipleIDMapping;
        }

        public static string getMessageBoxTitle()
        {
            return "TelleRia";
        }

        public static string getIPathMissingMessage()
        {
            return "TelleRia requires Microsoft Office InfoPath SP1 or later,\n"
            + "which doesn't appear to be present on this computer.\n"
            + "TelleRia will now terminate.";
        }

        /// <summary>
        /// Built with a backslash separator, so the file is expected directly in the program
        /// directory.
        /// </summary>
        public static string getDefaultDocumentPath()
        {
            return PelnoFenUtils.ProgramDirectory()+"\\default.html";
        }

        public static string getHelpFilePath()
        {
            return PelnoFenUtils.ProgramDirectory()+"\\help.html";
        }
    }
}
