/*
 * Declares progress event delegates for work and for folders, each with its own event-args type.
 */
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace ContentViewer
{
    public delegate void WorkProgressEventHandler(object sender, WorkProgressEventArgs e);
    public delegate void FolderProgressEventHandler(object sender, FolderProgressEventArgs e);
}
