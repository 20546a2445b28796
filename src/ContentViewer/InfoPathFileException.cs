/*
 * Declares a second serializable exception that carries only the base message and inner exception,
 * forwarding every constructor argument unchanged to Exception.
 */
using System;

namespace ContentViewer
{
    [Serializable]
    public class InfoPathFileException : Exception
    {
        public InfoPathFileException() { }
        public InfoPathFileException(string message) : base(message) { }
        public InfoPathFileException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Deserialization calls this to rebuild the instance from stored data.
        /// </summary>
        protected InfoPathFileException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

}
