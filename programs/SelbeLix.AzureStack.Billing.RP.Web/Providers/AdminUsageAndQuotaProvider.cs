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
    internal class AdminUsageAndQuotaProvider
    {

        /// <summary>
        /// private variable to hold Billing Admin client reference
        /// </summary>
        private readonly SelbeLixBillingAdminClient adminClient;

        /// <summary>
        /// Default constructor for Provider class
        /// </summary>
        internal AdminUsageAndQuotaProvider()
        {
            // Configuration is read once per provider instance, so an endpoint or credential
            // change reaches requests only through providers constructed after it; an invalid base
            // URI throws here, before any call is made.
            Uri baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            adminClient = new SelbeLixBillingAdminClient(baseUri, BillingRpConfiguration.BillingMainRpEndpointUsername, BillingRpConfiguration.BillingMainRpEndpointPassword);
        }

        /// <summary>
        /// Method to GetAdminFiltersForAzureStackQuota
        /// </summary>
        /// <returns>SimplifiedAdminAzureStackFilterOutModel</returns>
        public async Task<SimplifiedAdminAzureStackFilterOutModel> GetAdminFiltersForAzureStackQuotaAsync()
        {
            // The raw filter result is wrapped in the simplified model before being returned, so
            // callers never see the client's contract type.
            var adminAzureStackQuotaFilterOut = await adminClient.GetFiltersForAzureStackQuota();
            return new SimplifiedAdminAzureStackFilterOutModel(adminAzureStackQuotaFilterOut);
        }

        /// <summary>
        /// Method to GetSubscriptionIdFilterForUser
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns>SubscriptionIdFilter Dictionary</returns>
        public async Task<System.Collections.Generic.Dictionary<string,string>> GetSubscriptionIdFilterForUser(string userId)
        {
            // The full admin filter set is fetched on every call just to pick one user's
            // subscriptions, so the cost grows with the number of users the billing service
            // returns.
            var adminAzureStackQuotaFilterOut = await adminClient.GetFiltersForAzureStackQuota();
            // FirstOrDefault yields null when no entry matches the user, in which case an
            // empty dictionary is returned; with duplicate entries for one user only the first is used.
            return adminAzureStackQuotaFilterOut.EligibleSubscriptionsForUser.FirstOrDefault((azs => azs.UserId == userId))?.EligibleSubscriptions ?? new System.Collections.Generic.Dictionary<string, string>();
        }

        /// <summary>
        /// Method to GetAzureStackQuotaOverviewForAdminAsync
        /// </summary>
        /// <param name="azureStackQuotaOverviewIn">azureStackQuotaOverviewIn</param>
        /// <returns>AzureStackQuotaOverviewOut List</returns>
        public async Task<System.Collections.Generic.List<AzureStackQuotaOverviewOut>> GetAzureStackQuotaOverviewForAdminAsync(AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            var azureStackQuotaOverviewForAdmin = await adminClient.GetAzureStackQuotaOverviewForSubscriptions(azureStackQuotaOverviewIn);
            return azureStackQuotaOverviewForAdmin;
        }

        /// <summary>
        /// Method to DownloadAzureStackQuotaMonthlySummaryAsync
        /// </summary>
        /// <param name="azureStackQuotaOverviewIn">azureStackQuotaOverviewIn</param>
        /// <returns>HttpResponseMessage with CSV attachment</returns>
        public async Task<HttpResponseMessage> DownloadAzureStackQuotaMonthlySummaryAsync(AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            var quotaMonthlyCsv = await adminClient.DownloadAzureStackQuotaMonthlySummary(azureStackQuotaOverviewIn);

            // The CSV bytes are sent as they came back from the billing service; nothing here
            // checks that Data is non-null or that the status was a success.
            HttpResponseMessage response = new HttpResponseMessage(System.Net.HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(quotaMonthlyCsv.Data)
            };
            // An "attachment" disposition makes browsers save the body as a file under FileName
            // instead of rendering it inline.
            response.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
            {
                FileName = quotaMonthlyCsv.FileName,
            };
            // The content type is set after construction because ByteArrayContent sets none
            // itself, and without it clients could not tell the payload is CSV.
            response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/csv");
            return response;
        }

        /// <summary>
        /// Method to GetAzureStackQuotaTrendForAdminAsync
        /// </summary>
        /// <param name="azureStackQuotaOverviewIn">azureStackQuotaOverviewIn</param>
        /// <returns>AzureStackQuotaTrend</returns>
        public async Task<System.Collections.Generic.List<AzureStackQuotaTrendOut>> GetAzureStackQuotaTrendForAdminAsync(AzureStackQuotaTrendIn azureStackQuotaOverviewIn)
        {
            // The trend input is passed through unchanged; any validation of the requested range
            // happens in the billing service.
            var azureStackQuotaTrend = await adminClient.GetAzureStackQuotaTrendForSubscription(azureStackQuotaOverviewIn);
            return azureStackQuotaTrend;
        }

    }
}
