/*
 * Serves admin billing-period and usage-history queries by forwarding request values to the one
 * AdminUsageHistoryProvider held from construction. The period list and the usage listing are
 * wrapped in 200 OK responses. The usage download returns the provider's own response message
 * untouched. The route's subscriptionId and location only select the action, and no action passes
 * them to the provider.
 */
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    /// <summary>
    /// Admin-side Web API controller for billing periods and usage history. Every route sits under
    /// the SelbeLix.Billing.Admin provider path for one subscription and location.
    /// </summary>
    public class AdminUsageHistoryController : ApiController
    {
        private readonly AdminUsageHistoryProvider usageHistoryProvider;

        internal AdminUsageHistoryController(AdminUsageHistoryProvider usageHistoryProvider)
        {
            this.usageHistoryProvider = usageHistoryProvider;
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/billingPeriods")]
        public async Task<object> GetBillingPeriods(string subscriptionId, string location)
        {
            // The method is declared as Task<object> but still returns an HttpResponseMessage,
            // which Web API sends as the response.
            var billingPeriods = await usageHistoryProvider.GetBillingPeriods();
            return Request.CreateResponse(HttpStatusCode.OK, billingPeriods);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/UsageHistory")]
        public async Task<HttpResponseMessage> ListUsageHistorysAsync(string subscriptionId, string location, DateTime startDate)
        {
            var usageHistory = await usageHistoryProvider.ListUsageHistoryAsync(startDate).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, usageHistory);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/DownloadUsage")]
        public async Task<HttpResponseMessage> DownloadUsageAsync(string subscriptionId, string location, string selectedSubscriptionId, DateTime startDate, bool isOverallUsage, bool isOverallDetailedUsage)
        {
            // Only the year and month of startDate reach the provider, so its day and time are
            // dropped: any startDate within a month yields the same request.
            // selectedSubscriptionId and both flags come from the query string and are passed on
            // separately from the route's subscriptionId.
            return await usageHistoryProvider.DownloadUsageAsync(selectedSubscriptionId,startDate.Year, startDate.Month,isOverallUsage,isOverallDetailedUsage);
        }


    }
}
