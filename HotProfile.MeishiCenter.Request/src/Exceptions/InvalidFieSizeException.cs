using System;

namespace HotProfile.MeishiCenter.Request.Exceptions
{
    /// <summary>
    /// The request zip is larger than Variables.ZipSizeMBLimit.
    /// </summary>
    public class InvalidFieSizeException : Exception
    {
        public InvalidFieSizeException() : base($"The request file is larger than {Core.Variables.ZipSizeMBLimit} MB.")
        {
        }
    }
}
