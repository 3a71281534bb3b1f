/*
 * Fetches the list of transfer targets from the server for the configured company and user. The
 * parameterless Load logs in with OutsideConfig through LoginTokenGetter and hands the resulting
 * token to the overload. The overload posts company code, user code and user token to
 * transfer_tools/get_entry_list and unwraps the Locations array. OutsideConfig has no default and
 * must be assigned before either Load is called, since both the login and the request read it.
 */
using AboutHotProfile.Util;
using System.Collections.Generic;
using System.Linq;

namespace RenroVan.Model
{
    /// <summary>
    /// ログインを必要とする流し込み先一覧取得。
    /// </summary>
    public class InstillationlocationLoader
    {
        public LoginTokenGetter Login { get; set; }
        /// <summary>
        /// Supplies server, company code and user; the constructor leaves it null.
        /// </summary>
        public BcOutsideConfig OutsideConfig { get; set; }

        public PostAddressCreator PostAddressCreator { get; set; }

        public InstillationlocationLoader()
        {
            this.Login = new LoginTokenGetter();
            this.PostAddressCreator = new PostAddressCreator() { ApiVersion = "v1" };
        }

        /// <summary>
        /// 流し込み先の一覧を取得する。
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Instillationlocation> Load()
        {
            var result = this.Login.DoLogin(this.OutsideConfig);
            return this.Load(result);
        }


        /// <summary>
        /// 流し込み先の一覧を取得する。
        /// </summary>
        /// <param name="token">ログイン済みトークン情報</param> 
        /// <returns></returns>
        public IEnumerable<Instillationlocation> Load(LoggedInTokens token)
        {
            var parameter = this.CreatePostData(token);
            var result = HotProfileRestClient.Post<Model.Instillationlocations>(OutsideConfig.Server, "transfer_tools/get_entry_list", parameter);
            // A null reply or a missing transfer_tools array yields an empty sequence rather than
            // null, so callers can enumerate the result without checks.
            if (result == null || result.Locations == null)
            {
                return Enumerable.Empty<Instillationlocation>();
            }
            return result.Locations;
        }

        private IEnumerable<UriParameter> CreatePostData(LoggedInTokens token)
        {
            var returnValue = new List<UriParameter>
            {
                new UriParameter() { Name = "company_code", Value = this.OutsideConfig.CompanyCode },
                new UriParameter() { Name = "code", Value = this.OutsideConfig.User },
                new UriParameter() { Name = "user_token", Value = token.UserToken },                
            };
            return returnValue;
        }
    }
}
