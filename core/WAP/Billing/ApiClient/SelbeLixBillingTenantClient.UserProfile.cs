/*
 * Reads and writes tenant user profiles and profile settings through the user profile controller.
 * Each method forms a tenant URL from the subscription id and an action name, and URL-encodes the
 * user id into the query where one is needed. The profile lookup turns 404 into a PortalException
 * with NotFound before the general check. Every other failure becomes an HttpException through
 * EnsureSucessStatusCode.
 */
using SelbeLix.Csp.Common.Models;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Billing.ApiClient.Tenant;
using SelbeLix.Common;

namespace SelbeLix.WAP.Billing.ApiClient
{
    public partial class SelbeLixBillingTenantClient
    {
        #region UserProfile

        /// <summary>
        /// get the profile of the tenant
        /// </summary>
        public async Task<TenantFullProfile> GetTenantProfile(string subscriptionId, string userId)
        {
            // The method name says GetTenantProfile, but it calls the "GetTenantProfileByUserId"
            // action.
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantUserProfilePath, "GetTenantProfileByUserId");

            // userId is URL-encoded before it is inserted into the query.
            string queryString = string.Format("userId={0}", HttpUtility.UrlEncode(userId));
            var uri = CreateRequestUri(uriString, queryString);


            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            // Must run before EnsureSucessStatusCode so that a missing profile reaches the caller
            // as NotFound rather than as a generic 500 HttpException.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new PortalException(response.ReasonPhrase, HttpStatusCode.NotFound);
            }

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<TenantFullProfile>();
        }

        /// <summary>
        /// create the profile of the tenant
        /// </summary>
        public async Task<TenantBasicProfile> CreateUserProfile(string subscriptionId, string userId, TenantBasicProfileIn tenantBasicProfile)
        {
            // Posts the basic profile as JSON with the encoded userId in the query, and returns
            // the stored profile.
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantUserProfilePath, "CreateUserProfile");
            string queryString = string.Format("userId={0}", HttpUtility.UrlEncode(userId));
            var uri = CreateRequestUri(uriString, queryString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, tenantBasicProfile);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<TenantBasicProfile>();
        }

        /// <summary>
        /// update the profile of the tenant
        /// </summary>
        public async Task<TenantBasicProfile> UpdateTenantProfile(string subscriptionId, string userId, TenantBasicProfileUpdateIn tenantBasicProfile)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantUserProfilePath, "UpdateTenantProfile");
            string queryString = "userId=" + HttpUtility.UrlEncode(userId);
            var uri = CreateRequestUri(uriString, queryString);

            // Uses PUT, unlike CreateUserProfile, which uses POST. The reply is the updated
            // profile.
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, tenantBasicProfile);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<TenantBasicProfile>();
        }


        /// <summary>
        /// Gets the user profile settings - e.g.: creare user profile when user registers for a new subscription
        /// </summary>
        /// <returns>The User Profile settings</returns>
        public async Task<UserProfileSettingsOut> GetUserProfileSettings(string subscriptionId)
        {
            // GET with no query string. It returns the profile settings object.
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantUserProfilePath, "GetUserProfileSettings");
            var uri = CreateRequestUri(uriString);


            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<UserProfileSettingsOut>();
        }

        /// <summary>
        /// Gets the options for creating user profile - query parameters for GetTenantProfile</summary>
        /// <param name="subscriptionId">The subscription ID</param>
        /// <returns>The create user profile options.</returns>
        public async Task<CreateUserProfileOption> GetCreateUserProfileOptions(string subscriptionId)
        {
            // GET with no query string. It returns the options object for creating a profile.
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantUserProfilePath, "GetCreateUserProfileOptions");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CreateUserProfileOption>();
        }

        #endregion
    }

}
