/*
 * Serves tenant quota data over HTTP. Two GET endpoints under a subscription and location each
 * pass both route values to the shared QuotaProvider. Each returns the provider's list with status
 * 200.
 */
using SelbeLix.AzureStack.Billing.Extension.DataModels;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using Microsoft.Azure.ResourceProvider.Contracts.ResourceManagement;
using Microsoft.AzureStack.ResourceProvider.Contracts;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Tenant
{
    public class TenantQuotaController : ApiController
    {
        readonly QuotaProvider quotaProvider;

        /// <summary>
        /// Internal, so only code inside this assembly can build the controller and must hand it
        /// the provider; both actions use this one instance.
        /// </summary>
        internal TenantQuotaController(QuotaProvider quotaProvider)
        {
            this.quotaProvider = quotaProvider;
        }

        /// <summary>
        /// The guid constraint means a subscriptionId that is not a GUID never reaches this action,
        /// while location accepts any text segment.
        /// </summary>
        [HttpGet]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/quotas/ListQuotas")]
        public async Task<HttpResponseMessage> ListQuotasAsync(string subscriptionId, string location)
        {
            IList<ResourceDefinition<SubscriptionWideResourceIdentifier>> quotaList = await quotaProvider.ListQuotasAsync(subscriptionId, location).ConfigureAwait(false);

            return Request.CreateResponse(System.Net.HttpStatusCode.OK, quotaList);
        }

        [HttpGet]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/quotas/ListQuotaSettings")]
        public async Task<HttpResponseMessage> ListQuotasSettingForSubscriptionListAsync(string subscriptionId, string location)
        {
            // Unlike ListQuotas, this returns the subscription's billing quota settings as
            // BillingQuotaOutModel objects rather than resource definitions.
            List<BillingQuotaOutModel> resultList = await quotaProvider.ListBillingQuotasAsync(subscriptionId, location).ConfigureAwait(false);
            return Request.CreateResponse(System.Net.HttpStatusCode.OK, resultList);
        }
    }
}
