/*
 * Wraps the pricing catalog controller endpoints. They list plan and metered pricing, create a
 * subscription, list a tenant's subscription ids, and request, retry and inspect add-on purchases.
 * Each method forms a tenant URL from the subscription id and an action name, sends a GET or a
 * JSON POST, and runs EnsureSucessStatusCode before reading the typed reply. One method,
 * ListTenantSubscriptionIds, blocks on its tasks instead of awaiting them.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Billing.ApiClient.Tenant;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.License;

namespace SelbeLix.WAP.Billing.ApiClient
{
    public partial class SelbeLixBillingTenantClient
    {
        /// <summary>
        /// The plan ids are posted as a JSON array. The reply is a single catalog object, not one
        /// entry per id.
        /// </summary>
        public async Task<PricingCatalogs> ListPlanPricingCatalog(string subscriptionId, List<string> planIds)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPricingCatalogPath, "ListPlanPricingCatalog");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, planIds);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<PricingCatalogs>();
        }

        /// <summary>
        /// profileId is an int, so it is written into the query as plain digits.
        /// </summary>
        public async Task<IEnumerable<MeteredResourcePricingOut>> ListMeteredPricingData(string subscriptionId, int profileId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPricingCatalogPath, "ListMeteredPricingData");
            var uri = CreateRequestUri(uriString, $"profileId={profileId}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<IEnumerable<MeteredResourcePricingOut>>();
        }

        /// <summary>
        /// GET with no query string. It returns the metered pricing that applies to this
        /// subscription.
        /// </summary>
        public async Task<IList<MeteredResourcePricingOut>> ListMeteredPricingForSubscription(string subscriptionId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPricingCatalogPath, "ListMeteredPricingForSubscription");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<IList<MeteredResourcePricingOut>>();
        }

        public async Task<Common.Contracts.API.ClientSubscription> CreateNewSubscription(string subscriptionId, string userId, string planId, string planName, string invitationCode)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPricingCatalogPath, "CreateNewSubscription");
            // All four values are URL-encoded. A null invitationCode encodes to null, which
            // interpolates as empty, so the query ends with "invitationCode=". The request is a
            // GET even though it creates a subscription.
            var uri = CreateRequestUri(uriString, $"userId={HttpUtility.UrlEncode(userId)}&planId={HttpUtility.UrlEncode(planId)}&planName={HttpUtility.UrlEncode(planName)}&invitationCode={HttpUtility.UrlEncode(invitationCode)}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<Common.Contracts.API.ClientSubscription>();
        }

        /// <summary>
        /// Blocking call. .Result waits on the HTTP request and then on deserialization, and any
        /// failure in those tasks arrives wrapped in an AggregateException.
        /// </summary>
        public IEnumerable<string> ListTenantSubscriptionIds(string subscriptionId, string adminId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPricingCatalogPath, "ListTenantSubscriptionIds");
            var uri = CreateRequestUri(uriString, $"adminId={HttpUtility.UrlEncode(adminId)}");

            var response = httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead).Result;

            EnsureSucessStatusCode(response);

            var subscriptionIds = response.Content.ReadAsAsync<IEnumerable<string>>().Result;

            return subscriptionIds;
        }

        public async Task RequestToSubscribeAddOn(string subscriptionId, AddOnRequestIn input)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPricingCatalogPath, "RequestToSubscribeAddOn");
            // The subscription id is already in the path and is sent again in the query. The
            // add-on request is the JSON body.
            string queryString = $"subscriptionId={subscriptionId}";
            var uri = CreateRequestUri(uriString, queryString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Both ids go in the query of a GET. Nothing is read back on success.
        /// </summary>
        public async Task RetryAddOnPurchase(string subscriptionId, string addOnId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPricingCatalogPath, "RetryAddOnPurchase");
            string queryString = $"subscriptionId={subscriptionId}&addOnId={addOnId}";
            var uri = CreateRequestUri(uriString, queryString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);
        }

        public async Task<List<AddOnPurchaseDetails>> GetAddOnDetails(string subscriptionId, Microsoft.WindowsAzure.Management.Models.Query gridOptions)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPricingCatalogPath, "GetAddOnDetails");
            // gridOptions.AsQueryString is appended after "&" as given, so it must already be
            // valid query text. A null gridOptions throws NullReferenceException.
            string queryString = $"subscriptionId={subscriptionId}&{gridOptions.AsQueryString}";
            var uri = CreateRequestUri(uriString, queryString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<AddOnPurchaseDetails>>();
        }

        /// <summary>
        /// Repeats the subscription id in the query and returns the add-on request status object.
        /// </summary>
        public async Task<SubscriptionAddOnsRequestStatus> GetSubscriptionAddOnsStatus(string subscriptionId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPricingCatalogPath, "GetSubscriptionAddOnsStatus");
            string queryString = $"subscriptionId={subscriptionId}";
            var uri = CreateRequestUri(uriString, queryString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<SubscriptionAddOnsRequestStatus>();
        }
    }
}
