/*
 * Forwards tenant-side Azure Stack quota requests (filters, overview, monthly CSV summary and
 * trend) to the billing main endpoint through one tenant client built per instance. The
 * constructor reads the endpoint address and credentials from BillingRpConfiguration and the
 * caller's principal name from the current HTTP request. It must therefore run while a request is
 * in progress, or HttpContext.Current is null. Each method awaits one client call. Helper reshapes
 * the filter result, the CSV download is wrapped into an attachment response, and the overview and
 * trend lists pass through unchanged.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;

    using SelbeLix.AzureStack.Billing.Extension.DataModels;
    using SelbeLix.AzureStack.Billing.RP.Web.Common;
    using SelbeLix.WAP.Billing.ApiClient;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;

    /// <summary>
    /// Provider methods for Usage And Quota REST APIs
    /// </summary>
    internal class TenantUsageAndQuotaProvider
    {
        /// <summary>
        /// private variable to hold Billing Tenant client reference
        /// </summary>
        private readonly SelbeLixBillingTenantClient tenantClient;

        /// <summary>
        /// Default constructor for Provider class
        /// </summary>
        internal TenantUsageAndQuotaProvider()
        {
            // The Uri constructor throws when the configured value is null or not a well-formed
            // absolute address, so a bad setting fails here rather than on the first call.
            Uri baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            // GetValues returns null when the header is absent, so the null-conditional leaves the
            // user id null instead of throwing; if the header repeats, only its first value is
            // kept.
            string onBehalfOfUserId = System.Web.HttpContext.Current.Request.Headers.GetValues("x-ms-client-principal-name")?.FirstOrDefault();
            // The endpoint credentials come from shared configuration, but the principal name is
            // fixed at construction, so each instance stays tied to the request that created it.
            tenantClient = new SelbeLixBillingTenantClient(baseUri, BillingRpConfiguration.BillingMainRpEndpointUsername, BillingRpConfiguration.BillingMainRpEndpointPassword, onBehalfOfUserId);
        }

        /// <summary>
        /// Method to GetTenantFiltersForAzureStackQuotaAsync
        /// </summary>
        /// <param name="subscriptionId">subscriptionId</param>
        /// <param name="subscriptionIds">subscriptionIds(list of subscriptions)</param>
        /// <returns>TenantAzureStackQuotaFilterOutModel</returns>
        public async Task<TenantAzureStackQuotaFilterOutModel> GetTenantFiltersForAzureStackQuotaAsync(string subscriptionId, System.Collections.Generic.List<string> subscriptionIds)
        {
            var tenantAzureStackQuotaFilterOut = await tenantClient.GetTenantFiltersForAzureStackQuota(subscriptionId, subscriptionIds);
            // Converts the client's filter contract into the extension data model that callers of
            // this provider receive.
            return Helper.GetTenantAzureStackQuotaFilterOut(tenantAzureStackQuotaFilterOut);
        }

        /// <summary>
        /// Method to GetAzureStackQuotaOverviewForSubscriptionsAsync
        /// </summary>
        /// <param name="subscriptionId">subscriptionId</param>
        /// <param name="azureStackQuotaOverviewIn">azureStackQuotaOverviewIn</param>
        /// <returns>AzureStackQuotaOverviewOut List</returns>
        public async Task<System.Collections.Generic.List<AzureStackQuotaOverviewOut>> GetAzureStackQuotaOverviewForSubscriptionsAsync(string subscriptionId, AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            var subscriptionUsageAndQuotaSummaryOut = await tenantClient.GetAzureStackQuotaOverviewForSubscriptions(subscriptionId, azureStackQuotaOverviewIn);
            // The list from the client is returned as is, with no filtering or reshaping.
            return subscriptionUsageAndQuotaSummaryOut;
        }

        /// <summary>
        /// Method to DownloadAzureStackQuotaMonthlySummaryForSubscriptionsAsync
        /// </summary>
        /// <param name="subscriptionId">subscriptionId</param>
        /// <param name="azureStackQuotaOverviewIn">azureStackQuotaOverviewIn</param>
        /// <returns>HttpResponseMessage with CSV attachment</returns>
        public async Task<HttpResponseMessage> DownloadAzureStackQuotaMonthlySummaryForSubscriptionsAsync(string subscriptionId, AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            var quotaMonthlyCsv = await tenantClient.DownloadAzureStackQuotaMonthlySummaryForSubscriptions(subscriptionId, azureStackQuotaOverviewIn);

            // The status is always 200 here, and the bytes in Data become the body unchanged.
            HttpResponseMessage response = new HttpResponseMessage(System.Net.HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(quotaMonthlyCsv.Data)
            };
            // An attachment disposition makes browsers save the body as a file, named with the
            // FileName returned alongside the data.
            response.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
            {
                FileName = quotaMonthlyCsv.FileName,
            };
            // Marks the body as CSV.
            response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/csv");
            return response;
        }

        /// <summary>
        /// Method to GetAzureStackQuotaTrendForSubscription
        /// </summary>
        /// <param name="subscriptionId">subscriptionId</param>
        /// <param name="quotaIn">quotaIn</param>
        /// <returns>AzureStackQuotaTrend</returns>
        public async Task<System.Collections.Generic.List<AzureStackQuotaTrendOut>> GetAzureStackQuotaTrendForSubscription(string subscriptionId, AzureStackQuotaTrendIn quotaIn)
        {
            var azureStackQuotaTrend = await tenantClient.GetAzureStackQuotaTrendForSubscription(subscriptionId, quotaIn);
            // As with the overview, the trend list is passed straight through.
            return azureStackQuotaTrend;
        }

    }

}
