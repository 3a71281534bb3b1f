/*
 * Exception that carries the SugarCRM response that caused it, so handlers can inspect the reply.
 */
using System;

namespace AboutSugarCrm
{
    public class SugarCrmInvalidException : Exception
    {
        public SugarCrmBaseResponse Response { get; private set; }
        public SugarCrmInvalidException(SugarCrmBaseResponse response, string message) : base(message)
        {
            Response = response;
        }
    }
}
