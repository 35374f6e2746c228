/*
 * Exposes tenant-scoped HTTP endpoints for CSP offers, CSP subscriptions, customer profiles,
 * customer users and licenses, all delegating to one injected CspProvider. Each action reads route
 * values, the request body and, for several actions, the caller's principal name from the
 * x-ms-client-principal-name header. It calls the provider and wraps whatever comes back in a 200
 * response. Many actions first resolve CSP customer profiles for the calling subscription and then
 * act on the first profile's TenantId or SubscriptionId. The controller keeps no state of its own
 * beyond the provider reference.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using System.Linq;
using System.Net;
using System.Net.Http;
using SelbeLix.AzureStack.Billing.Extension.DataModels;
using SelbeLix.Csp.Common.Models;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Tenant
{
    /// <summary>
    /// Every action returns HttpStatusCode.OK on completion, so provider exceptions are the only
    /// way a failure reaches the client through this class.
    /// </summary>
    public class TenantCspController : ApiController {

        /// <summary>
        /// Set once in the constructor and shared by every action; the controller adds no caching
        /// or validation of its own around it.
        /// </summary>
        private readonly CspProvider cspProvider;

        // Init CspProvider via constructor
        internal TenantCspController(CspProvider cspProvider)
        {
            this.cspProvider = cspProvider;
        }

        /// <summary>
        /// The guid constraint means requests whose subscriptionId segment is not a GUID never
        /// reach this action.
        /// </summary>
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/cspOffers/{cspOfferId}/purchase")]
        [HttpPut]
        public async Task<HttpResponseMessage> PurchaseCspOfferAsync(string subscriptionId, string location, string cspOfferId, [FromBody]PurchaseLicenseModel cspPurchaseOrder)
        {
            // HttpHeaders.GetValues throws when the header is absent, so every action that reads
            // it needs the header to be present; only the first value is used.
            var tenantUpn = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            // Profiles are looked up from the route subscription plus the CSP-enabled subscription
            // ids sent in the body, and the code expects at least one profile to come back.
            var customerProfiles = await cspProvider.GetCspCustomersForSubscriptionListAsync(subscriptionId, cspPurchaseOrder.CspEnabledSubscriptions);
            var customerProfile = customerProfiles.FirstOrDefault();
            var cspOrderIn = cspPurchaseOrder.CspOrderIn;
            // The order is stamped with the customer's tenant and the caller's principal name
            // before submission, overwriting any values the client put in those fields.
            cspOrderIn.ReferenceCustomerId = customerProfile.TenantId;
            cspOrderIn.WapUserId = tenantUpn;
            var lineItem = cspOrderIn.LineItems.FirstOrDefault();
            // The purchase is placed under the resolved profile's SubscriptionId rather than the
            // route subscriptionId, so the two can differ when the profile belongs to another
            // listed subscription.
            var orderOut = await cspProvider.PurchaseCspOfferAsync(customerProfile.SubscriptionId, cspOrderIn).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, orderOut);
        }

        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/cspSubscriptions/{cspSubscriptionId}/purchaseMoreLicenses")]
        [HttpPut]
        public async Task<HttpResponseMessage> PurchaseMoreLicensesAsync(string subscriptionId, string location, string cspSubscriptionId, [FromBody]PurchaseLicenseModel cspPurchaseOrder)
        {
            var cspSubscriptionIn = cspPurchaseOrder.CspSubscriptionIn;
            var customerProfiles = await cspProvider.GetCspCustomersForSubscriptionListAsync(subscriptionId, cspPurchaseOrder.CspEnabledSubscriptions);
            // The customer tenant comes from the first resolved profile, while WapSubscriptionId
            // on the next line is set to the route subscription.
            cspSubscriptionIn.CustomerTenantId = customerProfiles.FirstOrDefault().TenantId;
            cspSubscriptionIn.WapSubscriptionId = subscriptionId;
            // FirstOrDefault is evaluated again here and yields the same first profile as above,
            // whose SubscriptionId selects where the licenses are bought.
            var cspSubscriptionOut = await cspProvider.PurchaseMoreLicensesAsync(customerProfiles.FirstOrDefault().SubscriptionId, cspSubscriptionIn).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, cspSubscriptionOut);
        }

        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/cspSubscriptions/{cspSubscriptionId}")]
        [HttpGet]
        public async Task<HttpResponseMessage> GetCspSubscriptionAsync(string subscriptionId, string location, string cspSubscriptionId)
        {
            // Only the first customer profile of the subscription is considered, so its tenant
            // decides which CSP subscriptions are searched.
            var customerProfile = await cspProvider.GetFirstCspCustomerProfileAsync(subscriptionId);
            var cspSubscriptions = await cspProvider.GetCspSubscriptionsAsync(subscriptionId, customerProfile.TenantId).ConfigureAwait(false);
            // Matching is an exact string comparison on Id; if nothing matches, FirstOrDefault
            // yields null and the response is still 200 with an empty body.
            var cspSubscription = cspSubscriptions.FirstOrDefault(c => c.Id == cspSubscriptionId);
            return Request.CreateResponse(HttpStatusCode.OK, cspSubscription);
        }

        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/getCspCustomersForSubscriptionList")]
        [HttpPost]
        public async Task<HttpResponseMessage> GetCspCustomersForSubscriptionListAsync(string subscriptionId, string location, [FromBody] List<string> stackSubscriptionsList)
        {
            // Returns all resolved profiles, unlike the purchase actions, which keep only the
            // first.
            var customerProfiles = await cspProvider.GetCspCustomersForSubscriptionListAsync(subscriptionId, stackSubscriptionsList);
            return Request.CreateResponse(HttpStatusCode.OK, customerProfiles);
        }

        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/getCspOverviewEssentials")]
        [HttpPost]
        public async Task<HttpResponseMessage> GetCspOverviewEssentialsAsync(string subscriptionId, string location, [FromBody] List<string> stackSubscriptionsList)
        {
            var tenantUpn = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            // The provider is keyed by the caller's principal name and the body list; the route
            // subscriptionId is not passed along.
            var cspSubOut = await cspProvider.GetCspOverviewEssentials(tenantUpn, stackSubscriptionsList);
            return Request.CreateResponse(HttpStatusCode.OK, cspSubOut);
        }

        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/cspSubscriptions")]
        [HttpPost]
        public async Task<HttpResponseMessage> ListCspSubscriptionsAsync(string subscriptionId, string location, [FromBody] List<string> cspEnabledSubscriptionList)
        {
            var cspCustomerProfiles = await cspProvider.GetCspCustomersForSubscriptionListAsync(subscriptionId, cspEnabledSubscriptionList);
            // Subscriptions are listed for the first profile's own SubscriptionId and TenantId,
            // the same pair the purchase actions rely on.
            var cspSubOut = await cspProvider.GetCspSubscriptionsAsync(cspCustomerProfiles.FirstOrDefault().SubscriptionId, cspCustomerProfiles.FirstOrDefault().TenantId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, cspSubOut);
        }

        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/cspCustomerUsers")]
        [HttpGet]
        public async Task<HttpResponseMessage> ListCspCustomerUsersAsync(string subscriptionId)
        {
            var tenantUpn = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            // Profiles here are filtered by the calling user, not by a list of subscriptions, and
            // users are then read for the first profile's tenant.
            var customerProfiles = await cspProvider.GetCspCustomerProfilesOfUserAsync(subscriptionId, tenantUpn);
            var customerUsers = await cspProvider.GetCspUsersAsync(subscriptionId, customerProfiles.FirstOrDefault().TenantId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, customerUsers);
        }

        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/cspCustomerUsers/createCspCustomerUser")]
        [HttpPut]
        public async Task<HttpResponseMessage> CreateCspCustomerUser(string subscriptionId, string location, [FromBody]CspCustomerUserIn cspUserIn)
        {
            var tenantUpn = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            // The user is created for the route subscription with the body passed through
            // unchanged.
            var outputTask = await cspProvider.CreateCspCustomerUser(subscriptionId, cspUserIn).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, outputTask);
        }

        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/CspOffers")]
        [HttpGet]
        public async Task<HttpResponseMessage> GetCspOfferAsync(string subscriptionId, string location)
        {
            // Offers are read from the database for the given subscription and location.
            var cspOffers = await cspProvider.ListCspOffersFromDbForTenantAsync(subscriptionId, location).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, cspOffers);
        }

        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/cspMarketDetails")]
        [HttpGet]
        public async Task<HttpResponseMessage> GetCspMarketDetailsAsync(string subscriptionId)
        {
            // Market details depend only on the subscription id.
            var marketDetails = await cspProvider.GetCspMarketDetails(subscriptionId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, marketDetails);
        }

        // This method returns the customer profiles that belong to this tenant user
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/cspCustomerProfiles")]
        [HttpGet]
        public async Task<HttpResponseMessage> ListCspCustomerProfilesAsync(string subscriptionId, string location)
        {
            var tenantUpn = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            // Same user-filtered profile lookup as ListCspCustomerUsersAsync, but returning every
            // profile instead of resolving users.
            var customerProfiles = await cspProvider.GetCspCustomerProfilesOfUserAsync(subscriptionId, tenantUpn).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, customerProfiles);
        }

        /// <summary>
        /// Unlike most routes here, subscriptionId carries no guid constraint, so any segment value
        /// matches.
        /// </summary>
        [Route("subscriptions/{subscriptionId}/providers/SelbeLix.Billing/locations/{location}/Csp/createCspCustomerProfile")]
        [HttpPost]
        public async Task<HttpResponseMessage> CreateCspCustomerProfile(string subscriptionId, string location, [FromBody]CspCustomerIn customerProfileIn)
        {
            var tenantUpn = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            // The caller's principal name replaces any WapUserId in the body, tying the new
            // profile to the requesting user.
            customerProfileIn.WapUserId = tenantUpn;
            var customerProfileOut = await cspProvider.CreateCspCustomerProfile(subscriptionId, customerProfileIn).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, customerProfileOut);
        }
        /// <summary>
        /// Mirrors CreateCspCustomerProfile, including the WapUserId stamping, but hands the
        /// profile to AddExistingCspCustomer to attach an existing CSP customer.
        /// </summary>
        [Route("subscriptions/{subscriptionId}/providers/SelbeLix.Billing/locations/{location}/Csp/onboardExistingCspCustomerProfile")]
        [HttpPost]
        public async Task<HttpResponseMessage> OnboardExistingCspCustomerProfile(string subscriptionId, string location, [FromBody]CspCustomerIn customerProfileIn)
        {
            var tenantUpn = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            customerProfileIn.WapUserId = tenantUpn;
            var customerProfileOut = await cspProvider.AddExistingCspCustomer(subscriptionId, customerProfileIn).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, customerProfileOut);
        }

        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/cspEnabledSubscriptions")]
        [HttpPost]
        public async Task<HttpResponseMessage> GetCspEnabledSubscriptionIdsAsync(string subscriptionId, [FromBody]List<string> subscriptionIdList)
        {
            // The result depends only on the body list; the route subscriptionId is not forwarded.
            var subscriptionIds = await cspProvider.GetCspEnabledSubscriptionIds(subscriptionIdList).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, subscriptionIds);
        }

        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/cspCustomerUserLicenses/customerTenantId/{customerTenantId}/customerUserId/{customerUserId}")]
        [HttpGet]
        public async Task<HttpResponseMessage> GetCspCutsomerUserLicenses(string subscriptionId, string customerTenantId, string customerUserId)
        {
            // The customer tenant and user come straight from the route, not from a resolved
            // profile, so the caller chooses which tenant is queried.
            var licenseSummary = await cspProvider.GetCspCutsomerUserLicenses(subscriptionId, customerTenantId, customerUserId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, licenseSummary);
        }

        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/Csp/assignLicenses/customerTenantId/{customerTenantId}/customerUserId/{customerUserId}")]
        [HttpPost]
        public async Task<HttpResponseMessage> AssignLicensesToCustomerUser(string subscriptionId, string customerTenantId, string customerUserId, [FromBody]CspLicenseIn cspLicenseIn)
        {
            // Whatever the provider returns is sent with 200, so callers must read the body to
            // learn whether the assignment took effect.
            var isSucessfull = await cspProvider.AssignLicensesToCustomerUser(subscriptionId, customerTenantId, customerUserId, cspLicenseIn).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, isSucessfull);
        }
    }
}
