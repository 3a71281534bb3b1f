using HotProfile.MeishiCenter.Request.Core;
using System;

namespace HotProfile.MeishiCenter.Request.Exceptions
{
    /// <summary>
    /// A call that got no HTTP response (connection failed).
    /// </summary>
    public class DisconectException : Exception
    {
        public DisconectException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public CodePrefixType CodePrefix { get; set; }
    }
}
