/*
 * Fetches the details of the logged-in user by posting the company code, user code, token and the
 * token's user id to users/get_entry/. When the response holds no user, it returns an empty
 * UserDetail instead.
 */
using AboutHotProfile.Util;
using System.Collections.Generic;

namespace RenroVan.Model
{
    /// <summary>
    /// ユーザー詳細の読込機
    /// </summary>
    public class UserDetailsLoader
    {
        /// <summary>
        /// ポストアドレス作成機
        /// </summary>
        public PostAddressCreator PostAddressCreator { get; set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public UserDetailsLoader()
        {
            PostAddressCreator = new PostAddressCreator
            {
                ApiVersion = "v1"
            };
        }

        /// <summary>
        /// ユーザー詳細の読込を行う
        /// </summary>
        /// <returns>ユーザー詳細</returns>
        public UserDetail Load(BcOutsideConfig config, LoggedInTokens token)
        {
            var response = HotProfileRestClient.Post<UserDetailsResponse>(config.Server, "users/get_entry/", CreatePostData(config, token));
            // A null response or a missing user gives a new UserDetail with Id 0 and null fields,
            // so callers never receive null from this method.
            if ((response == null) || (response.User == null))
            {
                return new UserDetail();
            }

            return response.User;
        }

        private IEnumerable<UriParameter> CreatePostData(BcOutsideConfig config, LoggedInTokens token)
        {
            // company_code and code come from the config, and user_token and id come from the
            // token, so the details loaded are those of the token's own user.
            return new List<UriParameter>
            {
                new UriParameter
                {
                    Name = "company_code",
                    Value = config.CompanyCode
                },
                new UriParameter
                {
                    Name = "code",
                    Value = config.User
                },
                new UriParameter
                {
                    Name = "user_token",
                    Value = token.UserToken
                },
                new UriParameter
                {
                    Name = "id",
                    Value = token.UserId.ToString()
                }
            };
        }
    }
}
