/*
 * Handles subscription notification calls over HTTP: a PUT creates or updates one subscription,
 * and GETs list all subscriptions or return one. Each action hands its work to the shared provider
 * and wraps the result in a response. The PUT first reads the caller's principal name from a
 * request header, then passes it on with the parsed body.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Azure.ResourceProvider.Contracts;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers
{
    public class SubscriptionsController : ApiController
    {
        /// <summary>
        /// Supplied through the constructor and used by every action; the controller keeps no other
        /// state.
        /// </summary>
        private readonly SubscriptionProvider subscriptionProvider;

        internal SubscriptionsController(SubscriptionProvider subscriptionProvider)
        {
            this.subscriptionProvider = subscriptionProvider;
        }

        /// <summary>
        /// Create a new subscription
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}")]
        public async Task<HttpResponseMessage> PutSubscription(string subscriptionId)
        {
            // GetValues throws when the header is absent, so such a request fails before the body
            // is read; if several values are sent, only the first is used.
            var adminPortalId = this.Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();

            var subscriptionRequest = await Request.Content.ReadAsAsync<SubscriptionNotificationDefinition>();
            var subscription = await subscriptionProvider.CreateOrUpdateSubscriptionAsync(subscriptionId, adminPortalId, subscriptionRequest);

            // The provider reports whether the subscription was new: a new one is answered with
            // 201 Created, an existing one that was updated with 200 OK.
            var httpStatusCode = subscription.IsCreated ? HttpStatusCode.Created : HttpStatusCode.OK;
            var response = Request.CreateResponse<SubscriptionNotificationDefinition>(httpStatusCode, subscription.Value);

            return response;
        }

        /// <summary>
        /// Get all subscription notifications
        /// </summary>
        [HttpGet]
        [Route("subscriptions")]
        public async Task<HttpResponseMessage> ListSubscriptions()
        {
            var subscriptions = await subscriptionProvider.ListSubscriptionsAsync();
            var response = Request.CreateResponse(HttpStatusCode.OK, subscriptions);

            return response;
        }

        /// <summary>
        /// Get a subscription notification
        /// </summary>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}")]
        public async Task<HttpResponseMessage> GetSubscription(string subscriptionId)
        {
            // The guid route constraint keeps non-GUID ids from matching this action; whatever the
            // provider returns is sent with 200.
            var subscription = await subscriptionProvider.GetSubscriptionAsync(subscriptionId);
            var response = Request.CreateResponse(HttpStatusCode.OK, subscription);

            return response;
        }
    }
}
