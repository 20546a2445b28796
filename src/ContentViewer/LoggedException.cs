/*
 * Declares an exception deriving from ApplicationException rather than Exception, whose
 * constructors only forward their arguments to the base.
 */
using System;

namespace ContentViewer
{
    public class LoggedException : ApplicationException
    {
        public LoggedException() : base() { }

        public LoggedException(string errorMessage) : base(errorMessage) { }

        public LoggedException(string errorMessage, Exception innerException) : base(errorMessage, innerException) { }
    }
}
