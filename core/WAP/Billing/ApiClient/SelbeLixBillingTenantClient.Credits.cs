/*
 * Fetches the credit records for a tenant subscription, using the user credits controller path
 * taken from Urls.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;

using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.ApiClient
{
    public partial class SelbeLixBillingTenantClient
    {
        #region Credits
        /// <summary>
        /// Builds the URL from the subscription id and action alone; no query string is sent.
        /// Returns the deserialized list of credit records.
        /// </summary>
        public async Task<List<UserCreditsInfo>> GetUserCredits(string subscriptionId, string userId)
        {
            string uriString = CreateTenantUserCreditsUri(subscriptionId, "ListUserCredits");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<UserCreditsInfo>>();
        }

        /// <summary>
        /// Binds the user credits controller to CreateTenantUri, so every credits call shares the
        /// same path layout.
        /// </summary>
        private string CreateTenantUserCreditsUri(string subscriptionId, string action)
        {
            return CreateTenantUri(subscriptionId, Urls.TenantUserCreditsPath, action);
        }
        #endregion
    }
}
