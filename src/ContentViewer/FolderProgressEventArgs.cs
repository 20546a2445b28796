using System;

namespace ContentViewer
{
	/// <summary>
	/// Custom event data for references/Update with progress window.
	/// </summary>
	public class FolderProgressEventArgs : EventArgs
	{
		/// <summary>
		///   1-based.  If _totalItems == -1, it means
		///   calculating the number of log entries.
		/// </summary>
        public int _currentItem = 0;

		/// <summary>
		///   It is -1 if calculating
		///   the number of log entries.
		/// </summary>
		public int _totalItems = 0;

		/// <summary>
		///   File being currently processed; or the file responsible for the
        ///       UnrecoverableErrorException which caused the current failure
        ///       (even for batch processing); it is null if calculating
		///   the number of log entries.
		/// </summary>
		public String _crtFile = null;

        /// <summary>
        ///   This is "1" for single file processing, "1/2" or
        ///       "15 (of 35)" for batch form file processing,
        ///       and "15/32" (or "15 (of 37)") for batch form file processing.
        ///   "" if calculating the number of log entries.
        /// </summary>
		public String _crtFileNr = null;

		/// <summary>
		/// Fields start at 0 and null; a total of -1 means log entries are still being counted.
		/// </summary>
		public FolderProgressEventArgs()
		{
		}
	}
}
