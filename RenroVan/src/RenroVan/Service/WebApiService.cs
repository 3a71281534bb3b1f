/*
 * Talks to the web API on behalf of one logged-in user. Login stores the server and credentials,
 * posts them to /tokens and keeps the returned token and user id in fields. It must therefore run
 * before any other call, since every later request sends company code, user code and that token.
 * GetCardOwnerModels splits a request into a department query and an unassigned query. Each query
 * is paged through departments/get_user_entry_list and grouped per user into CardOwnerModel.
 * GetUserModel fetches one user from users/get_entry.
 */
using RenroVan.Model;
using RenroVan.Service.Internal.Messages;
using RenroVan.Service.Internal.Messages.Departments;
using RenroVan.Service.Internal.Messages.Users;
using AboutHotProfile.Util;
using System.Collections.Generic;
using System.Linq;

namespace RenroVan.Service
{
    /// <summary>
    /// Webapiからデータを取得する
    /// </summary>
    sealed class WebApiService
    {
        /// <summary>
        /// Set by Login and reused by every later request.
        /// </summary>
        private string _server;
        private string _companyCode;
        private string _userCode;
        private string _password;

        /// <summary>
        /// Token and id from the /tokens reply; they stay null and zero until Login succeeds.
        /// </summary>
        private string _token;
        private int _userId;
        
        public WebApiService()
        {
            
        }
        
        /// <summary>
        /// Webapiへログインする
        /// </summary>
        /// <param name="server"></param>
        /// <param name="companyCode"></param>
        /// <param name="userCode"></param>
        /// <param name="password"></param>
        public void Login(string server, string companyCode, string userCode, string password)
        {
            _server = server;
            _companyCode = companyCode;
            _userCode = userCode;
            _password = password;

            var result = GetTokensResult();
            _token = result.UserToken;
            _userId = result.UserId;
        }

        /// <summary>
        /// ログイン情報を取得します
        /// </summary>
        /// <returns></returns>
        private TokensResult GetTokensResult()
        {
            var param = new List<UriParameter>()
            {
                new UriParameter() {Name = "company_code", Value = _companyCode},
                new UriParameter() {Name = "code", Value = _userCode},
                new UriParameter() {Name = "password", Value = _password},
            };
            // Credentials go as form parameters; the token in the reply is what later calls send
            // in place of the password.
            return HotProfileRestClient.Post<TokensResult>(_server, "/tokens", param);
        }

        /// <summary>
        /// WEBAPIからデータを取得します
        /// </summary>
        /// <returns></returns>
        internal IEnumerable<CardOwnerModel> InternalGetCardOwnerModels(IEnumerable<int> departmentIds = null, bool containUnassignedUsers = false, string searchText = null)
        {
            // Department filtering and the unassigned filter are exclusive within one call;
            // GetCardOwnerModels issues them as two separate calls.
            if (departmentIds != null && containUnassignedUsers)
            {
                throw new System.ArgumentException("排他で指定する必要があります");
            }
            // Keyed by user id, collecting every entry for that user across all pages, one entry
            // per department.
            var dictionary = new Dictionary<int, List<GetUserEntryListResult.UserResult>>();

            // Page size sent with each request; pages are numbered from 1.
            const int displayNumber = 1000;
            int pageNumber = 1;
            while (true)
            {
                var param = new List<UriParameter>()
                {
                    new UriParameter() {Name = "company_code", Value = _companyCode},
                    new UriParameter() {Name = "code", Value = _userCode},
                    new UriParameter() {Name = "user_token", Value = _token},
                    new UriParameter() {Name = "page[number]", Value = pageNumber.ToString()},
                    new UriParameter() {Name = "page[display_number]", Value = displayNumber.ToString()},
                };
                if (containUnassignedUsers)
                {
                    param.Add(new UriParameter() { Name = "search[unassigned_users]", Value = 1.ToString() });
                }
                if (departmentIds != null)
                {
                    // Each id becomes its own repeated search[departments_id][] parameter; for
                    // example, ids 4 and 9 add two parameters.
                    param.AddRange(departmentIds.Select(item => new UriParameter() {Name = "search[departments_id][]", Value = item.ToString()}));
                }
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    param.Add(new UriParameter() { Name = "search[name]", Value = searchText });
                }
                try
                {
                    var result = HotProfileRestClient.Post<GetUserEntryListResult>(_server, "/departments/get_user_entry_list", param);
                    foreach (var user in result.Users)
                    {
                        List<GetUserEntryListResult.UserResult> users;
                        // The first entry for an id creates the list; later entries, from other
                        // departments or pages, are appended to it.
                        if (!dictionary.TryGetValue(user.Id, out users))
                        {
                            users = new List<GetUserEntryListResult.UserResult>();
                            dictionary[user.Id] = users;
                        }
                        users.Add(user);
                    }

                    // Stops when paging info is missing or this page has reached the total. For
                    // example, TotalNumber 3 ends after page 3, and TotalNumber 0 ends after page
                    // 1.
                    if (result?.Pages == null || result.Pages.TotalNumber <= pageNumber)
                    {
                        break;
                    }
                }
                catch (About.Exceptions.DisconnectedException)
                {
                    throw;
                }
                catch
                {
                    break;
                }
                pageNumber++;
            }

            var returnValue = new List<CardOwnerModel>();
            // Id, enabled flag, code, name, private flag and default tags come from the first
            // entry. Department ids are gathered from all entries, skipping nulls.
            foreach (var array in dictionary.Values)
            {
                returnValue.Add(new CardOwnerModel
                    (
                    array[0].Id, 
                    array[0].Enable == 1,
                    array.Where(n => n.DepartmentId != null).Select(n => n.DepartmentId.Value),
                    array[0].Code, array[0].Name,
                    array[0].BusinessCardPrivateFlg,
                    array[0].DefaultTags
                    ));
            }
            return returnValue;
        }

        /// <summary>
        /// Webapiから所属者情報を取得します
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CardOwnerModel> GetCardOwnerModels(IEnumerable<int> departmentIds = null, bool containUnassignedUsers = false, string searchText = null)
        {
            var returnValue = new List<CardOwnerModel>();
            // A null or empty id list skips the department query.
            if (departmentIds != null && departmentIds.Count() > 0)
            {
                returnValue.AddRange(InternalGetCardOwnerModels(departmentIds, false, searchText));
            }
            // Runs as a second query, and its results are appended without removing users that
            // appear in both.
            if (containUnassignedUsers) 
            {
                returnValue.AddRange(InternalGetCardOwnerModels(null, true, searchText));
            }

            return returnValue;
        }

        /// <summary>
        /// Webapiからユーザー情報を取得します
        /// </summary>
        /// <returns></returns>
        public UserModel GetUserModel(long userId)
        {
            var param = new List<UriParameter>()
            {
                new UriParameter() {Name = "company_code", Value = _companyCode},
                new UriParameter() {Name = "code", Value = _userCode},
                new UriParameter() {Name = "user_token", Value = _token},
                new UriParameter() {Name = "id", Value = userId.ToString()},
            };
            var result = HotProfileRestClient.Post<GetEntryResult>(_server, "/users/get_entry", param);

            // A null enable_flg counts as not enabled.
            return new UserModel(result.User.Id, result.User.Code, result.User.Enable.GetValueOrDefault(), result.User.Name, result.User.DepartmentIds);
        }
    }
}
