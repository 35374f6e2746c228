/*
 * Exposes admin HTTP POST endpoints for tenant quota and usage data, each under a route scoped to
 * one subscription. Each action takes the subscription id from the route and its input from the
 * request body, awaits one call on the provider, and returns the result. Three actions wrap the
 * provider's result in a 200 OK response, while the download action returns the provider's own
 * response message unchanged. The controller keeps no state besides the provider it receives at
 * construction.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    using SelbeLix.AzureStack.Billing.Extension.DataModels;
    using SelbeLix.AzureStack.Billing.RP.Web.Providers;
    using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;

    public class TenantUsageAndQuotaController : ApiController
    {
        /// <summary>
        /// Every action delegates to this provider, so the provider does all of the lookup and
        /// shaping of the data.
        /// </summary>
        private readonly TenantUsageAndQuotaProvider tenantUsageAndQuotaProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TenantUsageAndQuotaController"/> class.
        /// </summary>
        internal TenantUsageAndQuotaController(TenantUsageAndQuotaProvider tenantUsageAndQuotaProvider)
        {
            this.tenantUsageAndQuotaProvider = tenantUsageAndQuotaProvider;
        }

        /// <summary>
        /// Gets the tenant filters azure stack quota asynchronous.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="subscriptionIds">The Subscription ids</param>
        /// <returns></returns>
        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantUsageAndQuota/getTenantFiltersForAzureStackQuota")]
        public async Task<HttpResponseMessage> GetTenantFiltersForAzureStackQuotaAsync(string subscriptionId, List<string> subscriptionIds)
        {
            // The route's guid constraint means only GUID-shaped subscription ids reach this call,
            // and Web API binds the list of ids from the request body.
            var tenants = await this.tenantUsageAndQuotaProvider.GetTenantFiltersForAzureStackQuotaAsync(subscriptionId, subscriptionIds).ConfigureAwait(false);
            // Content negotiation serializes the tenants into the 200 body, so the provider's
            // return shape is the response shape.
            return Request.CreateResponse(HttpStatusCode.OK, tenants);
        }

        /// <summary>
        /// Gets the azure stack quota snap in for subscriptions asynchronous.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="azureStackQuotaOverviewIn">The azure stack quota overview in.</param>
        /// <returns></returns>
        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantUsageAndQuota/getAzureStackQuotaSnapInForSubscriptions")]
        public async Task<HttpResponseMessage> GetAzureStackQuotaSnapInForSubscriptionsAync(string subscriptionId, AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            var overview = await this.tenantUsageAndQuotaProvider.GetAzureStackQuotaOverviewForSubscriptionsAsync(subscriptionId, azureStackQuotaOverviewIn).ConfigureAwait(false);
            // This always answers 200 when the provider call completes, so any failure has to
            // surface as an exception from the provider.
            return Request.CreateResponse(HttpStatusCode.OK, overview);
        }

        /// <summary>
        /// Download azure stack quota monthly summary for subscriptions asynchronous.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="azureStackQuotaOverviewIn">The azure stack quota overview in.</param>
        /// <returns></returns>
        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantUsageAndQuota/downloadAzureStackQuotaSummary")]
        public async Task<HttpResponseMessage> DownloadAzureStackQuotaMonthlySummaryForSubscriptionsAsync(string subscriptionId, AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            // The provider builds the whole HttpResponseMessage here, including its content and
            // status, and not just a data object.
            var httpResponseMessage = await this.tenantUsageAndQuotaProvider.DownloadAzureStackQuotaMonthlySummaryForSubscriptionsAsync(subscriptionId, azureStackQuotaOverviewIn).ConfigureAwait(false);
            // Returned as is, with no status or content changed, unlike the other actions.
            return httpResponseMessage;
        }

        /// <summary>
        /// Posts trend input for one subscription and returns the trend result as 200 OK.
        /// </summary>
        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantUsageAndQuota/getAzureStackQuotaTrendForSubscriptions")]
        public async Task<HttpResponseMessage> GetAzureStackQuotaTrendForSubscriptionAsync(string subscriptionId, AzureStackQuotaTrendIn azureStackQuotaOverviewIn)
        {
            var azureStackQuotaTrendOut = await this.tenantUsageAndQuotaProvider.GetAzureStackQuotaTrendForSubscription(subscriptionId, azureStackQuotaOverviewIn).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, azureStackQuotaTrendOut);
        }
    }
}
