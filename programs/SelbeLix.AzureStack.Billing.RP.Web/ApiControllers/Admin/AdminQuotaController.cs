/*
 * Serves admin HTTP endpoints under the SelbeLix.Billing.Admin provider path for reading,
 * creating, updating, cloning and deleting quotas scoped to a subscription and location. Each
 * action passes its route values, and any body, straight to the shared QuotaProvider, then turns
 * the provider's answer into an HTTP response. Two kinds of quota are handled: resource-definition
 * quotas addressed by name, and billing quotas addressed by integer id or by name. The
 * billing-quota write actions return 200 only when the provider reports Success and 500 otherwise,
 * with the status value in the body either way.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    using SelbeLix.AzureStack.Billing.RP.Web.Extensions;
    using SelbeLix.AzureStack.Billing.RP.Web.Providers;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using Microsoft.Azure.ResourceProvider.Contracts.ResourceManagement;
    using Microsoft.Azure.ResourceProvider.WebApiLayer;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using SelbeLix.WAP.Billing.Common.Contracts;

    public class AdminQuotaController : ApiController
    {
        /// <summary>
        /// Set once by the constructor; every action delegates to this one provider instance.
        /// </summary>
        private readonly QuotaProvider quotaProvider;

        /// <summary>
        /// The provider is supplied by whoever builds the controller; the controller never creates
        /// one itself.
        /// </summary>
        internal AdminQuotaController(QuotaProvider quotaProvider)
        {
            this.quotaProvider = quotaProvider;
        }

        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{locationName}/quotas/{quotaName}")]
        public async Task<HttpResponseMessage> PutQuotaAsync(string subscriptionId, string locationName, string quotaName)
        {
            // The body is read as a resource definition, while the route values go to the provider
            // as separate arguments; nothing here checks that the two agree.
            var quota = await this.Request.Content.ReadAsAsync<ResourceDefinition<SubscriptionWideResourceIdentifier>>().ConfigureAwait(false);

            var result = await this.quotaProvider.CreateOrUpdateQuotaAsync(subscriptionId, locationName, quotaName, quota).ConfigureAwait(false);

            // The provider decides between creation and update: IsCreated true gives 201 Created,
            // false gives 200 OK, and the body is the stored value in both cases.
            return Request.CreateResponse(
                result.IsCreated ? HttpStatusCode.Created : HttpStatusCode.OK,
                result.Value);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{locationName}/quotas/{quotaName}")]
        public async Task<HttpResponseMessage> GetQuotaAsync(string subscriptionId, string locationName, string quotaName)
        {
            ResourceDefinition<SubscriptionWideResourceIdentifier> result =
                await
                    this.quotaProvider.SelectQuotaAsync(subscriptionId, locationName, quotaName)
                        .ConfigureAwait(false);

            // The status is 200 whatever the provider returns, so the body may be whatever value
            // the provider hands back.
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{locationName}/quotas")]
        public async Task<HttpResponseMessage> ListQuotasAsync(string subscriptionId, string locationName)
        {
            var result =
                await this.quotaProvider.ListQuotasAsync(subscriptionId, locationName).ConfigureAwait(false);

            // This list uses the camel-casing response helper, whereas the other actions use the
            // default CreateResponse serialization.
            return Request.CreateRpResponseCamelCased(
                HttpStatusCode.OK,
                result);
        }

        /// <summary>
        /// The fixed "ListBillingQuotas" segment shares its position with {quotaName}; attribute
        /// routing prefers literal segments, so this path reaches this action and not
        /// GetQuotaAsync.
        /// </summary>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{locationName}/quotas/ListBillingQuotas")]
        public async Task<HttpResponseMessage> ListBillingQuotasAsync(string subscriptionId, string locationName)
        {
            var result = await this.quotaProvider.ListBillingQuotasAsync(subscriptionId, locationName).ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{locationName}/quotas/GetBillingQuotaById/{quotaId}")]
        public async Task<HttpResponseMessage> GetBillingQuotaByIdAsync(string subscriptionId, string locationName, int quotaId)
        {
            // quotaId must parse as an int for this route to match at all.
            var result = await this.quotaProvider.GetBillingQuotaByIdAsync(subscriptionId, locationName, quotaId).ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{locationName}/quotas/AddBillingQuota/{name}")]
        public async Task<HttpResponseMessage> AddBillingQuotaAsync(string subscriptionId, string locationName, string name, [FromBody] BillingQuotaSettings billingQuotaSettings)
        {
            QuotaProcessingStatusEnum quotaProcessingResult = await this.quotaProvider.AddBillingQuotaAsync(subscriptionId, locationName, name, billingQuotaSettings).ConfigureAwait(false);

            // Example: Success gives 200 with Success in the body; any other status value gives
            // 500 with that value in the body.
            return Request.CreateResponse(((quotaProcessingResult == QuotaProcessingStatusEnum.Success) ? HttpStatusCode.OK : HttpStatusCode.InternalServerError), quotaProcessingResult);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{locationName}/quotas/CloneBillingQuota/{quotaId}")]
        public async Task<HttpResponseMessage> CloneBillingQuotaAsync(string subscriptionId, string locationName, int quotaId)
        {
            // Every clone is requested with the same fixed name string, so the caller cannot
            // choose the new quota's name here.
            QuotaProcessingStatusEnum quotaProcessingResult = await this.quotaProvider.CloneBillingQuotaAsync(subscriptionId, locationName, quotaId, "Change_Quota_Name").ConfigureAwait(false);

            return Request.CreateResponse(((quotaProcessingResult == QuotaProcessingStatusEnum.Success) ? HttpStatusCode.OK : HttpStatusCode.InternalServerError), quotaProcessingResult);
        }

        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{locationName}/quotas/UpdateBillingQuotaAsync/")]
        public async Task<HttpResponseMessage> UpdateBillingQuotaAsync(string subscriptionId, string locationName, [FromBody] BillingQuotaIn quotaIn)
        {
            // The route carries no quota id, so the provider must find the quota to update from
            // the body's contents.
            QuotaProcessingStatusEnum quotaProcessingResult = await this.quotaProvider.UpdateBillingQuotaAsync(subscriptionId, locationName, quotaIn).ConfigureAwait(false);

            return Request.CreateResponse(((quotaProcessingResult == QuotaProcessingStatusEnum.Success) ? HttpStatusCode.OK : HttpStatusCode.InternalServerError), quotaProcessingResult);
        }

        [HttpDelete]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{locationName}/quotas/{quotaId}")]
        public async Task<HttpResponseMessage> DeleteQuotaAsync(string subscriptionId, string locationName, int quotaId)
        {
            // This path matches the GET by {quotaName} but uses DELETE, and the segment must parse
            // as an int billing-quota id.
            QuotaProcessingStatusEnum quotaProcessingResult = await this.quotaProvider.DeleteBillingQuotaAsync(subscriptionId, locationName, quotaId);

            return Request.CreateResponse(((quotaProcessingResult == QuotaProcessingStatusEnum.Success) ? HttpStatusCode.OK : HttpStatusCode.InternalServerError), quotaProcessingResult);
        }
    }
}
