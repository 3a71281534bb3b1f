/*
 * Logs in by posting the company code, user code and password from a connection config to the
 * "tokens" endpoint and returning the deserialized tokens. DoLogin builds the form parameters
 * through CreatePostData and hands them to the REST client.
 */
using AboutHotProfile.Util;
using System.Collections.Generic;

namespace RenroVan.Model
{
    /// <summary>
    /// Meishicenterサーバへのログインを行う。
    /// </summary>
    public class LoginTokenGetter : ILoginTokenGetter
    {        
        /// <summary>
        /// Settable after construction, which replaces the creator the constructor made.
        /// </summary>
        public PostAddressCreator PostAddressCreator { get; set; }
        
        public LoginTokenGetter()
        {
            // The API version is fixed to "v1" at construction.
            this.PostAddressCreator = new PostAddressCreator() { ApiVersion = "v1" };
        }

        /// <summary>
        /// Meishicenterへのログインを行う。
        /// </summary>
        /// <param name="connectionSettings"></param>
        /// <returns></returns>
        public LoggedInTokens DoLogin(BcOutsideConfig connectionSettings)
        {
            // The result is whatever the client returns; no check is made here for a failed login.
            return HotProfileRestClient.Post<LoggedInTokens>(connectionSettings.Server, "tokens", this.CreatePostData(connectionSettings));
        }

        /// <summary>
        /// Sends the same three parameter names, in the same order, that WebApiService uses for its
        /// own token request.
        /// </summary>
        private IEnumerable<UriParameter> CreatePostData(BcOutsideConfig connectionSettings)
        {
            var returnValue = new List<UriParameter>
            {
             new UriParameter() { Name = "company_code", Value = connectionSettings.CompanyCode },
             new UriParameter() { Name = "code", Value = connectionSettings.User },
             new UriParameter() { Name = "password", Value = connectionSettings.Password },
            };
            return returnValue;
        }
    }
}
