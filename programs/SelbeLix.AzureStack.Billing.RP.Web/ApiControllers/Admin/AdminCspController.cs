/*
 * Exposes admin-only HTTP endpoints for CSP customer profiles and CSP offers, all under the
 * SelbeLix.Billing.Admin provider route for a subscription and location. Each action awaits one
 * CspProvider call and wraps the outcome in an HttpResponseMessage. Signup approval and rejection
 * are exposed as GET routes, not POST. Publishing to the gallery combines the provider's offer
 * list with settings from BillingRpConfiguration and hands them to a gallery publisher.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;

    using ApiModels.Request;
    using Common;
    using SelbeLix.Csp.Common.Models;
    using SelbeLix.AzureStack.Billing.Extension.DataModels;
    using Providers;
    using SelbeLix.AzureStack.Billing.Gallery;
    using System.Linq;

    public class AdminCspController : ApiController
    {
        /// <summary>
        /// Provider supplied at construction that every action delegates to; the controller keeps
        /// no other state.
        /// </summary>
        private readonly CspProvider cspProvider;

        internal AdminCspController(CspProvider cspProvider)
        {
            this.cspProvider = cspProvider;
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/csp/getCustomerProfiles")]
        public async Task<HttpResponseMessage> GetAllCspCustomerProfilesAsync(string subscriptionId, string location)
        {
            // The subscriptionId and location route values are bound but not passed on, so the
            // provider returns every profile regardless of them.
            var result = await cspProvider.GetAllCspCustomerProfilesAsync().ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, result);

        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/csp/approve/{tenantSubscriptionId}/cutomerProfileId/{customerTenantId}")]
        public async Task<HttpResponseMessage> ApproveCspCustomerSignupRequestAsync(string tenantSubscriptionId, string customerTenantId)
        {
            // The route spells its literal segment "cutomerProfileId", and callers must use that
            // exact spelling to reach this action. A provider exception propagates instead of
            // producing the OK below.
            await this.cspProvider.ApproveCspCustomerSignupRequestAsync(tenantSubscriptionId, customerTenantId).ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/csp/reject/{tenantSubscriptionId}/cutomerProfileId/{customerTenantId}")]
        public async Task<HttpResponseMessage> RejectCspCustomerSignupRequestAsync(string tenantSubscriptionId, string customerTenantId)
        {
            // Takes the same two identifiers as approval, in the same order.
            await this.cspProvider.RejectCspCustomerSignupRequestAsync(tenantSubscriptionId, customerTenantId).ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/csp")]
        public async Task<HttpResponseMessage> ListCspOffersAsync(string subscriptionId, string location)
        {
            // Uses the same admin listing that the publish action filters.
            var offers = await cspProvider.ListCspOffersForAdminAsync().ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, offers);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/csp/{cspOfferId}")]
        public async Task<HttpResponseMessage> GetCspOfferAsync(string subscriptionId, string location, string cspOfferId)
        {
            var result = await cspProvider.GetCspOfferByIdAsync(cspOfferId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpPost]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/csp/publishToGallery")]
        public async Task<HttpResponseMessage> PublishCspOffersToGalleryAsync(
            string subscriptionId, 
            string location, 
            PublishCspOfferToGalleryRequest input)
        {
            // Loads every admin offer and then keeps only those whose Id appears in
            // input.CspOfferIds. For example, ids {A, B, X} against offers {A, B, C} publish A and
            // B. An unknown id such as X is dropped without error.
            var allOffers = await cspProvider.ListCspOffersForAdminAsync().ConfigureAwait(false);
            var offersToPublish = allOffers.Where(c => input.CspOfferIds.Contains(c.Id)).ToList();

            var publicationAgent = new CspOfferGalleryItemsPublisher();
            // Connection and credential settings are read from BillingRpConfiguration on each call
            // and passed to the publisher under these key names.
            var parameters = new Dictionary<string, object>
            {
                { "AadTenantDirectoryName", BillingRpConfiguration.AadTenantDirectoryName },
                { "azUserName", BillingRpConfiguration.AadAdminUsername },
                { "azPassword", BillingRpConfiguration.AadAdminPassword },
                { "AdminArmEndpoint", BillingRpConfiguration.AdminArmEndpoint},
                { "PortalEndpointSuffix", BillingRpConfiguration.PortalEndpointSuffix},
                { "CABillingRpEndpoint", BillingRpConfiguration.BillingMasRpEndpointUri}
            };

             var result = await publicationAgent.PublishCspOffersToGallery(offersToPublish, parameters);
             // Success is read from the nested Result.IsSuccess of the publisher's return value.
             if(result.Result.IsSuccess)
             {
                // Count is the number of requested ids, not offers actually published. In the A,
                // B, X example it reports 3.
                return Request.CreateResponse(HttpStatusCode.OK, new { result, count = input.CspOfferIds.Count });
             }

            // A failed publication still returns the full result object alongside the requested
            // count.
            return Request.CreateResponse(HttpStatusCode.InternalServerError, new { result, count = input.CspOfferIds.Count });
        }
    }
}
