/*
 * Declares a serializable exception type with no state of its own; each constructor passes its
 * message and inner exception straight to Exception.
 */
using System;

namespace ContentViewer
{
    [Serializable]
    public class DoNotDisplayException : Exception
    {
        public DoNotDisplayException() { }
        public DoNotDisplayException(string message) : base(message) { }
        public DoNotDisplayException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Formatter-based deserialization calls this to restore the base fields.
        /// </summary>
        protected DoNotDisplayException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

}
