/*
 * Exception for a transfer target that cannot be found, with the standard message, inner-exception
 * and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace RenroVan.Model
{
    [Serializable]
    public class LocationNotFoundException : Exception
    {
        public LocationNotFoundException()
        {
        }

        public LocationNotFoundException(string message)
            : base(message)
        {
        }

        public LocationNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Needed alongside [Serializable] so the exception can be rebuilt from serialized data.
        /// </summary>
        protected LocationNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }


    }
}
