namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using SelbeLix.AzureStack.Billing.RP.Web.Providers;
    using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;

    /// <summary>
    /// AdminUsageAndQuotaController is the controller that handles admin requests for Get Filters for AzureStack Quota.
    /// </summary>
    public class AdminUsageAndQuotaController : ApiController
    {
        /// <summary>
        /// AdminUsageAndQuotaProvider object.
        /// </summary>
        private readonly AdminUsageAndQuotaProvider adminUsageAndQuotaProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdminUsageAndQuotaController" /> class.
        /// </summary>
        /// <param name="adminUsageAndQuotaProvider">AdminUsageAndQuotaProvider object.</param>
        internal AdminUsageAndQuotaController(AdminUsageAndQuotaProvider adminUsageAndQuotaProvider)
        {
            // The provider is stored as given; no null check is made here, so a null provider only
            // fails when an action first calls it.
            this.adminUsageAndQuotaProvider = adminUsageAndQuotaProvider;
        }

        /// <summary>
        /// Get filters for AzureStackQuota.
        /// </summary>
        /// <returns>
        ///  The task for HttpResponseMessage.
        /// </returns>
        [HttpPost]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminUsageAndQuota/getAdminFiltersForAzureStackQuota")]
        public async Task<HttpResponseMessage> GetTenantFiltersForAzureStackQuotaAsync()
        {
            // The route binds subscriptionId and location, but neither is passed on, so the
            // filters returned do not depend on the subscription or location in the URL.
            var filterInfoList = await this.adminUsageAndQuotaProvider.GetAdminFiltersForAzureStackQuotaAsync().ConfigureAwait(false);

            // The filter list is serialized as returned with status 200; failures from the
            // provider surface as exceptions, not as a different status code here.
            var response = this.Request.CreateResponse(HttpStatusCode.OK, filterInfoList);

            return response;
        }

        /// <summary>
        /// Get the Subscription Filter for a User.
        /// </summary>
        /// <param name="userId">User Id.</param>
        /// <returns>
        ///  The task for HttpResponseMessage.
        /// </returns>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminUsageAndQuota/getSubscriptionIdFilterForUser/{userId}")]
        public async Task<HttpResponseMessage> GetSubscriptionIdFilterForUserAsync(string userId)
        {
            // The userId route segment is passed through unchecked; any validation or not-found
            // handling belongs to the provider, and this action always answers 200 when the call
            // completes.
            var response = await this.adminUsageAndQuotaProvider.GetSubscriptionIdFilterForUser(userId).ConfigureAwait(false);

            return this.Request.CreateResponse(HttpStatusCode.OK, response);
        }

        /// <summary>
        /// Gets the AzureStack quota overview.
        /// </summary>
        /// <param name="azureStackQuotaOverviewIn">AzureStackQuotaOverviewIn object.</param>
        /// <returns>
        /// The task for HttpResponseMessage.
        /// </returns>
        [HttpPost]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminUsageAndQuota/getAzureStackQuotaSnapInForSubscriptions")]
        public async Task<HttpResponseMessage> GetAzureStackQuotaSnapInForSubscriptionsAync(AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            // The request body is forwarded as bound by Web API, so a missing or malformed body
            // reaches the provider as null.
            var result = await this.adminUsageAndQuotaProvider.GetAzureStackQuotaOverviewForAdminAsync(azureStackQuotaOverviewIn).ConfigureAwait(false);

            return this.Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Downloads the AzureStack quota monthly summary.
        /// </summary>
        /// <param name="azureStackQuotaOverviewIn">AzureStackQuotaOverviewIn object.</param>
        /// <returns>
        /// The task for HttpResponseMessage.
        /// </returns>
        [HttpPost]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminUsageAndQuota/downloadAzureStackQuotaSummary")]
        public async Task<HttpResponseMessage> DownloadAzureStackQuotaMonthlySummaryAsync(AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            // The provider builds the whole HttpResponseMessage, including content and headers for
            // the download, so it is returned directly instead of being wrapped by CreateResponse.
            return await this.adminUsageAndQuotaProvider.DownloadAzureStackQuotaMonthlySummaryAsync(azureStackQuotaOverviewIn).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the AzureStack quota trend.
        /// </summary>
        /// <param name="azureStackQuotaOverviewIn">AzureStackQuotaTrendIn object.</param>
        /// <returns>
        /// The task for HttpResponseMessage.
        /// </returns>
        [HttpPost]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminUsageAndQuota/getAzureStackQuotaTrendForSubscriptions")]
        public async Task<HttpResponseMessage> GetAzureStackQuotaTrendForSubscriptionsAsync(AzureStackQuotaTrendIn azureStackQuotaOverviewIn)
        {
            // Takes an AzureStackQuotaTrendIn even though the parameter is named like the overview
            // input; the trend provider call receives it unchanged.
            var result = await this.adminUsageAndQuotaProvider.GetAzureStackQuotaTrendForAdminAsync(azureStackQuotaOverviewIn).ConfigureAwait(false);

            return this.Request.CreateResponse(HttpStatusCode.OK, result);
        }
    }
}
