/*
 * Helpers that let callers handle CRM replies and errors the same way everywhere. A reply with an
 * error description becomes a SugarCrmApiException that carries the reply, and a WebException is
 * reduced to its HTTP status code. Entry fields are read as strings or ints, with empty or zero as
 * the fallback.
 */
using System;
using System.Net;
using AboutSugarCrm;

namespace AboutApplication.Ixmelix
{
    public static class SugarCrmSessionHelper
    {
        public static void ThrowApiErrorIfExist(this SugarCrmBaseResponse response)
        {
            // A null or empty description counts as success.
            if (string.IsNullOrEmpty(response.ErrorDescription))
            {
                return;
            }
            throw new SugarCrmApiException(response.ErrorDescription, response);
        }

        public static int GetHttpError(this WebException exception)
        {
            var response = exception.Response as HttpWebResponse;
            // 0 stands for a failure that carries no HTTP response at all.
            var code = 0;
            if (response != null)
            {
                code = (int)response.StatusCode;
            }
            return code;
        }

        public static string GetString(this SugarCrmEntry response, string fieldName)
        {
            var value = response.Get(fieldName);
            if (value != null)
            {
                return value.ToString();
            }
            return string.Empty;
        }
        public static int GetInt(this SugarCrmEntry response, string fieldName)
        {
            var stringValue = GetString(response, fieldName);
            var value = 0;
            if (!string.IsNullOrEmpty(stringValue))
            {
                // TryParse leaves value at 0 when the text is not a valid int, so "12a" gives 0.
                int.TryParse(stringValue, out value);
            }
            return value;
        }
      
    }

    public class SugarCrmApiException : Exception
    {
        public SugarCrmBaseResponse Response { get; private set; }
      
        public SugarCrmApiException(string errorDescription, SugarCrmBaseResponse response)
            : base(errorDescription)
        {
            // Keeps the full reply so handlers can inspect more than the message.
            Response = response;
        }
    }
}
