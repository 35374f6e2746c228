namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using SelbeLix.AzureStack.Billing.RP.Web.Providers;

    /// <summary>
    /// UsageAggregationStatusController is the controller that handles admin requests for Usage Aggregation Status.
    /// </summary>
    public class UsageAggregationStatusController : ApiController
    {
        /// <summary>
        /// UsageAggregationStatusProvider object.
        /// </summary>
        private readonly UsageAggregationStatusProvider usageAggregationStatusProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsageAggregationStatusController" /> class.
        /// </summary>
        /// <param name="usageAggregationStatusProvider">UsageAggregationStatusProvider object.</param>
        internal UsageAggregationStatusController(UsageAggregationStatusProvider usageAggregationStatusProvider)
        {
            // The provider is stored as given with no null check, so a null value only fails when
            // an action first uses it.
            this.usageAggregationStatusProvider = usageAggregationStatusProvider;
        }

        /// <summary>
        /// Get InProgress Status Information for AzureStack.
        /// </summary>
        /// <param name="subscriptionId">subscriptionId Id.</param>
        /// <param name="location">The location.</param>
        /// <returns>
        ///  The task for HttpResponseMessage.
        /// </returns>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/usageAggregationStatus")]
        public async Task<HttpResponseMessage> GetUsageAggregationStatusAsync(string subscriptionId, string location)
        {
            // subscriptionId and location are bound from the route but not used; the status
            // returned is the same for every subscription and location.
            var progressStatus = await this.usageAggregationStatusProvider.GetUsageAggregationStatusAsync().ConfigureAwait(false);

            // The status object is written with 200 whatever progress it reports; an in-progress
            // or failed aggregation is carried in the body, not in the status code.
            var response = this.Request.CreateResponse(HttpStatusCode.OK, progressStatus);

            return response;
        }

        /// <summary>
        /// Get AgentLog Information for UsageAggregation.
        /// </summary>
        /// <param name="subscriptionId">subscriptionId Id.</param>
        /// <param name="location">The location.</param>
        /// <returns>
        ///  The task for HttpResponseMessage.
        /// </returns>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/usageAggregationStatus/getAgentLogs")]
        public async Task<HttpResponseMessage> GetAgentLogsAsync(string subscriptionId, string location)
        {
            // Like the status action, this ignores the route values, so every subscription and
            // location gets the same agent logs.
            var agentLogs = await this.usageAggregationStatusProvider.GetAgentLogsAsync().ConfigureAwait(false);

            var response = this.Request.CreateResponse(HttpStatusCode.OK, agentLogs);

            return response;
        }
    }
}
