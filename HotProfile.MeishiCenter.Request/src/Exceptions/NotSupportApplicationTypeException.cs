/*
 * An exception carrying only a message; it adds nothing to the base Exception.
 */
using System;

namespace HotProfile.MeishiCenter.Request.Exceptions
{
    public class NotSupportApplicationTypeException : Exception
    {
        public NotSupportApplicationTypeException(string message) : base(message)
        {
        }
    }
}
