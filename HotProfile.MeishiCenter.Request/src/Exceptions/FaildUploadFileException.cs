using HotProfile.MeishiCenter.Request.Core;
using HotProfile.MeishiCenter.Request.Core.HotProfile;
using System;

namespace HotProfile.MeishiCenter.Request.Exceptions
{
    /// <summary>
    /// An upload or request that the server refused or that failed on the way; Parameter tells where and
    /// with which status.
    /// </summary>
    public class FaildUploadFileException : Exception
    {
        public FaildUploadFileException(string message, FaildUploadFileExceptionParameter parameter) : this(message, null, parameter)
        {
        }

        public FaildUploadFileException(string message, Exception innerException, FaildUploadFileExceptionParameter parameter) : base(message, innerException)
        {
            Parameter = parameter;
        }

        public FaildUploadFileExceptionParameter Parameter { get; private set; }
    }

    public class FaildUploadFileExceptionParameter
    {
        public CodePrefixType CodePrefix { get; set; }
        public int? HttpStatus { get; set; }
        public MCenterApiStatusCode? StatusCode { get; set; }
    }
}
