/*
 * Turns failures from the upload and registration steps into the library's own exceptions, whose
 * message reads "Code = prefix:httpStatus:apiStatus" and then "Error = text". A WebException
 * carrying an HTTP response becomes FaildUploadFileException with that status, one without becomes
 * DisconectException, and any other exception becomes FaildUploadFileException without a status. A
 * separate method builds the exception for an answer that arrived with HTTP success but reports an
 * error.
 */
using HotProfile.MeishiCenter.Request.Core;
using HotProfile.MeishiCenter.Request.Core.HotProfile;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class ExceptionExtension
    {
        public static async Task<Exception> CreateMeishiRequestException<T>(this Exception ex, CodePrefixType code)
        {
            if (ex is WebException webEx)
            {
                if (webEx.Response != null)
                {
                    if (webEx.Response is HttpWebResponse webRes)
                    {
                        var message = string.Empty;
                        var httpStatusCode = (int)webRes.StatusCode;
                        // Only the MCenter upload answer has a parsed error body; for any other T
                        // the message falls back to the exception text.
                        if (typeof(T) == typeof(MCenterApiSetRequestFilesResponse))
                        {
                            var resContent = await webRes.GetContentStringAsync().ConfigureAwait(false);
                            if (!string.IsNullOrEmpty(resContent))
                            {
                                // A body that cannot be parsed clears the message, so the
                                // exception text is used instead.
                                try
                                {
                                    var response = DeserializeExtension.FromJson<MCenterApiSetRequestFilesResponse>(resContent);
                                    message = response?.Message;
                                }
                                catch (Exception)
                                {
                                    message = string.Empty;
                                }
                            }
                        }
                        if (string.IsNullOrEmpty(message))
                        {
                            message = ex.CreateErrorMessage(code, httpStatusCode);
                        }
                        else
                        {
                            message = CreateErrorMessage(code, httpStatusCode, null, message);
                        }
                        return new Exceptions.FaildUploadFileException(message, ex, new Exceptions.FaildUploadFileExceptionParameter() { CodePrefix = code, HttpStatus = httpStatusCode });
                    }
                }
                // Reached both with no response and with a response that is not HTTP, so no status
                // goes into the message.
                return new Exceptions.DisconectException(ex.CreateErrorMessage(code), ex) { CodePrefix = code };
            }
            else
            {
                return new Exceptions.FaildUploadFileException(ex.CreateErrorMessage(code), ex, new Exceptions.FaildUploadFileExceptionParameter() { CodePrefix = code });
            }
        }

        public static Exceptions.FaildUploadFileException CreateFaildUploadFileException(this Core.HotProfile.MCenterApiSetRequestFilesResponse mCenterApiSetRequestFilesResponse)
        {
            if (mCenterApiSetRequestFilesResponse == null) throw new ArgumentNullException(nameof(mCenterApiSetRequestFilesResponse));

            // A response without an error gives null, and the caller throws only when a value
            // comes back.
            if (!mCenterApiSetRequestFilesResponse.IsError) return null;

            var code = CodePrefixType.HotProfile;
            // The HTTP exchange succeeded, so OK is recorded and the failure is carried by the API
            // status code.
            var httpStatus = (int)HttpStatusCode.OK;
            var apiStatus = (int)mCenterApiSetRequestFilesResponse.StatusCode;
            // Messages are joined with spaces; a missing list gives an empty message.
            var messages = string.Join(" ", mCenterApiSetRequestFilesResponse.Errors?.Messages ?? Enumerable.Empty<string>());
            return new Exceptions.FaildUploadFileException(CreateErrorMessage(code, httpStatus, apiStatus, messages),
                new Exceptions.FaildUploadFileExceptionParameter()
                {
                    CodePrefix = code,
                    HttpStatus = httpStatus,
                    StatusCode = mCenterApiSetRequestFilesResponse.StatusCode
                });
        }

        private static string CreateErrorMessage(this Exception ex, CodePrefixType codePrefix, int? statusCode = null)
        {
            return CreateErrorMessage(codePrefix, statusCode, null, ex.Message);
        }

        private static string CreateErrorMessage(CodePrefixType codePrefix, int? httpStatus, int? apiStatus, string errorMessage)
        {
            // Null statuses join as empty text: prefix P with HTTP 404 and no API status gives
            // "P:404:".
            var code = string.Join(":", codePrefix.GetStringValue(), httpStatus, apiStatus);
            return string.Join(Environment.NewLine,
                $"Code = {code}",
                $"Error = {errorMessage}");
        }
    }
}
