/*
 * Exposes tenant billing overview queries as HTTP endpoints under a subscription-scoped route.
 * Each action reads the caller's principal name from the x-ms-client-principal-name header and
 * passes it, together with route and body values, to a shared BillingOverviewProvider. Every
 * action awaits the provider and wraps its result in a 200 OK response. No exception handling is
 * done here, so provider errors propagate unchanged. The controller keeps no state besides the
 * provider, so the actions need no call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.AzureStack.Billing.Extension.DataModels;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Tenant
{
    /// <summary>
    /// The {subscriptionId:guid} constraint on every route means a request whose subscription
    /// segment is not a GUID matches none of these actions.
    /// </summary>
    public class TenantBillingOverviewController : ApiController
    {
        /// <summary>
        /// Set once in the constructor and shared by all actions, it is the only source of response
        /// data.
        /// </summary>
        private readonly BillingOverviewProvider overviewProvider;

        /// <summary>
        /// Stores the provider reference as given, without a null check, so a null provider fails
        /// only when an action runs.
        /// </summary>
        internal TenantBillingOverviewController(BillingOverviewProvider overviewProvider)
        {
            this.overviewProvider = overviewProvider;
        }

        /// <summary>
        /// Get metered service and resource details
        /// </summary>
        [HttpGet]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/overviews/meteredResources")]
        public async Task<HttpResponseMessage> GetMeteredResources(string subscriptionId)
        {
            // HttpHeaders.GetValues throws when the header is absent, so every action requires
            // x-ms-client-principal-name on the request. FirstOrDefault takes the first value if
            // the header repeats.
            var clientPrincipalName = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();

            // Only the route subscription id reaches the provider here, and no body is read.
            return
                Request.CreateResponse(HttpStatusCode.OK, await overviewProvider.GetMeteredResources(subscriptionId));
        }

        /// <summary>
        /// Get billing periods based on subscription ids
        /// </summary>
        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/overviews/billingPeriods")]
        public async Task<HttpResponseMessage> GetBillingPeriods(string subscriptionId, [FromBody] List<string> subscriptionIdList)
        {
            // The route subscriptionId is not forwarded; only the body list of ids and the
            // principal name reach the provider.
            var clientPrincipalName = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();

            return
                Request.CreateResponse(
                    HttpStatusCode.OK,
                    await overviewProvider.GetBillingPeriodsForSubscription(subscriptionIdList, clientPrincipalName));
        }

        /// <summary>
        /// Get user level subscription overview for current billing period.
        /// </summary>
        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/overviews/userCurrentOverview")]
        public async Task<HttpResponseMessage> GetUserCurrentOverview(string subscriptionId, [FromBody] List<string> subscriptionIdList)
        {
            // Forwards the route id, the principal name and the body list, in that order.
            var clientPrincipalName = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();

            return
                Request.CreateResponse(HttpStatusCode.OK, await overviewProvider.GetUserCurrentOverview(subscriptionId, clientPrincipalName, subscriptionIdList));
        }

        /// <summary>
        /// OverviewSummaryInModel carries Category, StartDate, EndDate and SubscriptionIdList, and
        /// each action forwards only the fields its provider method takes. A request without a body
        /// leaves dataIn null, so reading its properties then throws.
        /// </summary>
        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/overviews/list")]
        public async Task<HttpResponseMessage> ListOverviews(string subscriptionId, [FromBody] OverviewSummaryInModel dataIn)
        {
            var clientPrincipalName = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();

            return
                Request.CreateResponse(
                    HttpStatusCode.OK,
                    await overviewProvider.ListOverviews(
                        subscriptionId,
                        dataIn.Category,
                        clientPrincipalName,
                        dataIn.SubscriptionIdList));
        }

        /// <summary>
        /// Takes the same inputs as ListOverviews, with dataIn.StartDate added between the
        /// principal name and the id list.
        /// </summary>
        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/overviews/listBillingHistory")]
        public async Task<HttpResponseMessage> ListBillingHistory(string subscriptionId, [FromBody] OverviewSummaryInModel dataIn)
        {
            var clientPrincipalName = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();

            return
                Request.CreateResponse(
                    HttpStatusCode.OK,
                    await overviewProvider.ListBillingHistory(
                        subscriptionId,
                        dataIn.Category,
                        clientPrincipalName,
                        dataIn.StartDate,
                        dataIn.SubscriptionIdList));
        }

        /// <summary>
        /// Uses the same argument order as GetUserCurrentOverview and differs only in which
        /// provider method it calls.
        /// </summary>
        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/overviews/subscriptionCurrentOverview")]
        public async Task<HttpResponseMessage> GetSubscriptionCurrentOverview(string subscriptionId, [FromBody] List<string> subscriptionIds)
        {
            var clientPrincipalName = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();

            return
                Request.CreateResponse(
                    HttpStatusCode.OK,
                    await overviewProvider.GetSubscriptionCurrentOverview(subscriptionId, clientPrincipalName, subscriptionIds));
        }

        /// <summary>
        /// Forwards StartDate but neither Category nor EndDate.
        /// </summary>
        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/overviews/subscriptionOverviewForBillingPeriod")]
        public async Task<HttpResponseMessage> GetSubscriptionOverviewForBillingPeriod(string subscriptionId, [FromBody] OverviewSummaryInModel dataIn)
        {
            var clientPrincipalName = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();

            return
                Request.CreateResponse(
                    HttpStatusCode.OK,
                    await overviewProvider.GetSubscriptionOverviewForBillingPeriod(subscriptionId, clientPrincipalName, dataIn.StartDate, dataIn.SubscriptionIdList));
        }

        /// <summary>
        /// This is the only action that forwards both StartDate and EndDate to the provider.
        /// </summary>
        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/overviews/subscriptionConsumptionForBillingPeriod")]
        public async Task<HttpResponseMessage> GetSubscriptionConsumptionForBillingPeriod(string subscriptionId, [FromBody] OverviewSummaryInModel dataIn)
        {
            var clientPrincipalName = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();

            return
                Request.CreateResponse<object>(
                    HttpStatusCode.OK,
                    await overviewProvider.GetSubscriptionConsumptionForBillingPeriod(subscriptionId, clientPrincipalName, dataIn.StartDate, dataIn.EndDate, dataIn.SubscriptionIdList));
        }
    }
}
