// Stand-in for Microsoft.ApplicationBlocks.ExceptionManagement, written from the callers in src/:
// the base class of the program's exceptions, and Publish, which writes an exception to the trace.
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Microsoft.ApplicationBlocks.ExceptionManagement
{
	[Serializable]
	public class BaseApplicationException : ApplicationException
	{
		public BaseApplicationException() {}
		public BaseApplicationException(string message) : base(message) {}
		public BaseApplicationException(string message, Exception inner) : base(message, inner) {}
		protected BaseApplicationException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	public static class ExceptionManager
	{
		public static void Publish(Exception exception)
		{
			Trace.WriteLine(exception.ToString());
		}
	}
}
