using System;

namespace HotProfile.MeishiCenter.Request.Exceptions
{
    /// <summary>
    /// An error answer (number &gt; 0) of the scan server.
    /// </summary>
    public class ScanServerApiException : Exception
    {
        public ScanServerApiException(string message) : base(message)
        {
        }
    }
}
