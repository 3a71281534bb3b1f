/*
 * Fetches the department tree from the server. It logs in or takes the given tokens, loads the
 * location list to check an optional location id, then posts the company code, user code and token
 * to the departments endpoint. OutsideConfig must be set before loading, and its setter also
 * passes the config to InstillationlocationLoader.
 */
using AboutHotProfile;
using AboutHotProfile.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenroVan.Model
{
    public class OrganizationTreeLoader
    {
        private BcOutsideConfig _outsideConfig;
        /// <summary>
        /// Setting OutsideConfig copies it into the current InstillationlocationLoader; a loader
        /// assigned afterwards has no config until OutsideConfig is set again.
        /// </summary>
        public BcOutsideConfig OutsideConfig
        {
            get
            {
                return _outsideConfig;
            }
            set
            {
                _outsideConfig = value;
                InstillationlocationLoader.OutsideConfig = value;
            }
        }

        public LoginTokenGetter Login { get; set; }

        public PostAddressCreator PostAddressCreator { get; set; }

        public InstillationlocationLoader InstillationlocationLoader { get; set; }

        public OrganizationTreeLoader()
        {
            Login = new LoginTokenGetter();
            PostAddressCreator = new PostAddressCreator()
            {
                ApiVersion = "v1"
            };
            InstillationlocationLoader = new InstillationlocationLoader();
        }

        /// <summary>
        /// Logs in with OutsideConfig on every call, then runs the token overload.
        /// </summary>
        public Organizations Load(int? locationId)
        {
            if (OutsideConfig == null)
            {
                throw new InvalidOperationException("this.OutsideConfig can not be null.");
            }

            LoggedInTokens token = Login.DoLogin(OutsideConfig);
            return Load(locationId, token);
        }

        public Organizations Load(int? locationId, LoggedInTokens token)
        {
            if (token == null)
            {
                throw new ArgumentNullException("token");
            }

            if (OutsideConfig == null)
            {
                throw new InvalidOperationException("this.OutsideConfig can not be null.");
            }

            // The location list is fetched on every call, even when locationId is null, and is
            // used only for the existence check below.
            var locations = InstillationlocationLoader.Load(token);

            // A locationId that is not among the loaded locations raises LocationNotFoundException
            // before any department request is made.
            if (locationId != null && locations.All(l => l.Id != locationId))
            {
                throw new LocationNotFoundException();
            }

            IEnumerable<UriParameter> parameters = CreatePostData(token, locationId);
            var results = HotProfileRestClient.Post<Organizations>(OutsideConfig.Server, "departments/get_entry_list_nousers", parameters);
            // A null response, or one without departments, becomes an empty Organizations, so
            // callers never receive null; the unassigned data of a response lacking departments is
            // dropped.
            if (results == null)
            {
                return new Organizations();
            }

            if (results.Departments == null)
            {
                return new Organizations();
            }

            return results;
        }

        /// <summary>
        /// Both lists share the three login fields; a location id adds the
        /// search[transfer_tools_id] filter as a decimal string.
        /// </summary>
        private IEnumerable<UriParameter> CreatePostData(LoggedInTokens token, int? locationId)
        {
            if (locationId == null)
            {
                return new List<UriParameter>()
                {
                        new UriParameter() { Name = "company_code", Value = OutsideConfig.CompanyCode },
                        new UriParameter() { Name = "code", Value = OutsideConfig.User },
                        new UriParameter() { Name = "user_token", Value = token.UserToken }
                };
            }
            else
            {
                return new List<UriParameter>()
                {
                        new UriParameter() { Name = "company_code", Value = OutsideConfig.CompanyCode },
                        new UriParameter() { Name = "code", Value = OutsideConfig.User },
                        new UriParameter() { Name = "user_token", Value = token.UserToken },
                        new UriParameter() { Name = "search[transfer_tools_id]", Value = locationId.Value.ToString() }
                };
            }
        }
    }
}
