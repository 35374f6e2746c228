/*
 * Serves a tenant's usage history download. The caller's principal name is read from a request
 * header and passed, with the subscription id and start date, to the billing history provider, and
 * the provider's response message is returned unchanged.
 */
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Tenant
{
    public class TenantBillingHistoryController : ApiController
    {
        private readonly BillingHistoryProvider billingHistoryProvider;

        internal TenantBillingHistoryController(BillingHistoryProvider billingHistoryProvider)
        {
            this.billingHistoryProvider = billingHistoryProvider;
        }

        /// <summary>
        /// Download the tenant usage history from the given start date
        /// </summary>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/invoices/{index}/DownloadUsageHistory")]
        public async Task<HttpResponseMessage> DownloadUsageHistoryAsync(string subscriptionId, DateTime startDate)
        {
            // GetValues throws if the header is missing; only its first value is used as the user
            // name.
            var username = this.Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            var downloadResponse = await billingHistoryProvider.DownloadUsageHistoryAsync(subscriptionId, username, startDate);
            return downloadResponse;
        }
    }
}
