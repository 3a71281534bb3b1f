/*
 * Serializable exception for scan-server login failures, with message, inner-exception and
 * deserialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace RenroVan.Exceptions
{
    /// <summary>
    ///     スキャンサーバへのログインに関しての例外
    /// </summary>
    [global::System.Serializable]
    public class ScanServerLoginException : Exception
    {
        public ScanServerLoginException(string message) : base(message) { }

        public ScanServerLoginException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Lets the runtime rebuild the exception from SerializationInfo, as the Serializable
        /// attribute requires.
        /// </summary>
        protected ScanServerLoginException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
    }
}
