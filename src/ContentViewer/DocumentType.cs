/*
 * Lists the kinds of document the viewer handles; one kind is declared.
 */
namespace ContentViewer
{
    public enum DocumentType
    {
        doctypeHtmlFile
    }
}
