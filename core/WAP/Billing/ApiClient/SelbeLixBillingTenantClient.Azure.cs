/*
 * Wraps the CSP controller endpoints of the billing service: customer profiles, customer users,
 * offers, subscriptions, add-ons, licenses and market details. Each method builds a tenant URL
 * from the subscription id, Urls.TenantCspPath and an action name, then adds optional query text
 * through CreateRequestUri. Reads use GET, and writes POST the input object as JSON. Every
 * response goes through EnsureSucessStatusCode before the body is deserialized into the return
 * type. Two update methods also write the subscription id into the caller's input object before
 * sending it.
 */
using SelbeLix.Csp.Common.Constants;
using SelbeLix.Csp.Common.Models;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.PortalCommon.Billing.ClassicAzure;
using SelbeLix.WAP.PortalCommon.Billing.ClassicAzure.DataContracts;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Billing.ApiClient.Tenant;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.PortalCommon.Billing.ClassicAzure.Storage.DataContracts;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.ApiClient
{
    public partial class SelbeLixBillingTenantClient
    {
        #region CSP
        /// <summary>
        /// wapUserId is URL-encoded into the query.
        /// </summary>
        public async Task<List<CspCustomerProfileOut>> GetCspCustomerProfilesOfUser(string wapUserId, string subscriptionId)
        {
            // Lists every CSP customer profile linked to the given portal user. The subscription
            // id selects the URL, and the user id is URL-encoded into the query.
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspCustomerProfilesOfUser");
            var uri = CreateRequestUri(uriString, $"wapUserId={System.Web.HttpUtility.UrlEncode(wapUserId)}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<CspCustomerProfileOut>>();
        }

        /// <summary>
        /// Same request shape as GetCspCustomerProfilesOfUser, but the response is deserialized as
        /// a single profile instead of a list.
        /// </summary>
        public async Task<CspCustomerProfileOut> GetCspCustomerProfileForSubscription(string wapUserId, string subscriptionId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspCustomerProfileForSubscription");
            var uri = CreateRequestUri(uriString, $"wapUserId={System.Web.HttpUtility.UrlEncode(wapUserId)}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspCustomerProfileOut>();
        }

        /// <summary>
        /// The subscription id appears both in the path and as a query parameter, so both carry the
        /// same value.
        /// </summary>
        public async Task<List<CspCustomerProfileOut>> GetCspCustomersForSubscription(string subscriptionId)
        {

            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspCustomersForSubscription");
            var uri = CreateRequestUri(uriString, $"subscriptionId={subscriptionId}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<CspCustomerProfileOut>>();
        }

        /// <summary>
        /// Same request as GetCspCustomersForSubscription under a different action. The response is
        /// one combined object holding profiles and insights, not a list.
        /// </summary>
        public async Task<CspCustomerProfileAndInsightsOut> GetCspCustomersForSubscriptionWithInsighsts(string subscriptionId)
        {

            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspCustomersForSubscriptionWithInsighsts");
            var uri = CreateRequestUri(uriString, $"subscriptionId={subscriptionId}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspCustomerProfileAndInsightsOut>();
        }

        /// <summary>
        /// The ids travel as a JSON array body rather than in the query, so any number of ids is
        /// posted in one request.
        /// </summary>
        public async Task<List<CspCustomerProfileOut>> GetCspCustomersForSubscriptionList(string subscriptionId, List<string> subscriptionIdList)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspCustomersForSubscriptionList");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<CspCustomerProfileOut>>();
        }

        /// <summary>
        /// Lists the users of one customer. customerId goes into the query as given, with no
        /// encoding call.
        /// </summary>
        public async Task<List<CspCustomerUserOut>> GetCspUsers(string subscriptionId, string customerId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspUsers");
            var uri = CreateRequestUri(uriString, $"customerId={customerId}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<CspCustomerUserOut>>();
        }

        /// <summary>
        /// Posts the new user as JSON and returns the user object the service sends back.
        /// </summary>
        public async Task<CspCustomerUserOut> CreateCspCustomerUser(string subscriptionId, CspCustomerUserIn customerUser)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "CreateCspCustomerUser");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, customerUser);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspCustomerUserOut>();
        }

        /// <summary>
        /// Same request shape as CreateCspCustomerUser under the "UpdateCspCustomerUser" action.
        /// </summary>
        public async Task<CspCustomerUserOut> UpdateCspCustomerUser(string subscriptionId, CspCustomerUserIn customerUser)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "UpdateCspCustomerUser");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, customerUser);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspCustomerUserOut>();
        }

        /// <summary>
        /// Sends domainPrefix in the query and reads a JSON boolean. Only a success status with a
        /// true or false body reaches the caller.
        /// </summary>
        public async Task<bool> IsCspDomainAvailable(string subscriptionId, string domainPrefix)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "IsCspDomainAvailable");
            var uri = CreateRequestUri(uriString, $"domainPrefix={domainPrefix}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<bool>();
        }

        /// <summary>
        /// Sends subscriptionId again as a query parameter next to the URL-encoded userId, and
        /// reads a JSON boolean.
        /// </summary>
        public async Task<bool> HasCspCustomerProfile(string subscriptionId, string userId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "HasCspCustomerProfile");
            var uri = CreateRequestUri(uriString, $"subscriptionId={subscriptionId}&userId={System.Web.HttpUtility.UrlEncode(userId)}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<bool>();
        }

        /// <summary>
        /// Same query layout as HasCspCustomerProfile. It answers whether this user may delete the
        /// profile.
        /// </summary>
        public async Task<bool> IsUserAllowedToDeleteCspCustomerProfile(string subscriptionId, string userId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "IsUserAllowedToDeleteCspCustomerProfile");
            var uri = CreateRequestUri(uriString, $"subscriptionId={subscriptionId}&userId={System.Web.HttpUtility.UrlEncode(userId)}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<bool>();
        }

        /// <summary>
        /// The response body is read back into the input type CspCustomerIn, not into an output
        /// type.
        /// </summary>
        public async Task<CspCustomerIn> CreateCspCustomer(string subscriptionId, CspCustomerIn customerIn)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "CreateCspCustomer");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, customerIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspCustomerIn>();
        }

        /// <summary>
        /// Posts the same CspCustomerIn shape as CreateCspCustomer, but reads the reply as
        /// CspCustomerOut.
        /// </summary>
        public async Task<CspCustomerOut> AddExistingCspCustomer(string subscriptionId, CspCustomerIn customerIn)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "AddExistingCspCustomer");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, customerIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspCustomerOut>();
        }

        /// <summary>
        /// Fetches the offer list from the "GetCspOffers" action. GetCspOffersFromDb below uses the
        /// same request and return type with a different action.
        /// </summary>
        public async Task<List<CspOfferOut>> GetCspOffers(string subscriptionId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspOffers");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<CspOfferOut>>();
        }

        /// <summary>
        /// Same request and return type as GetCspOffers. Only the action name differs.
        /// </summary>
        public async Task<List<CspOfferOut>> GetCspOffersFromDb(string subscriptionId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspOffersFromDb");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<CspOfferOut>>();
        }

        /// <summary>
        /// Looks up one offer by id and returns a single object. offerId is placed in the query as
        /// given.
        /// </summary>
        public async Task<CspOfferOut> GetCspOfferFromDb(string subscriptionId, string offerId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspOfferFromDb");
            var uri = CreateRequestUri(uriString, $"offerId={offerId}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspOfferOut>();
        }

        /// <summary>
        /// Returns the list of add-on offers for the given base offer id, using the same query key
        /// as GetCspOfferFromDb.
        /// </summary>
        public async Task<List<CspOfferOut>> GetCspAddOnOffersByOfferId(string subscriptionId, string offerId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspAddOnOffersByOfferId");
            var uri = CreateRequestUri(uriString, $"offerId={offerId}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<CspOfferOut>>();
        }

        /// <summary>
        /// Lists the subscriptions of one customer tenant, passed as customerTenantId in the query.
        /// </summary>
        public async Task<List<CspSubscriptionOut>> GetCspCustomerSubscriptions(string subscriptionId, string customerTenantId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspCustomerSubscriptions");
            var uri = CreateRequestUri(uriString, $"customerTenantId={customerTenantId}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<CspSubscriptionOut>>();
        }

        /// <summary>
        /// Interpolating a bool gives "True" or "False", so isPurchased=true sends
        /// "isPurchased=True". The subscription itself is the JSON body.
        /// </summary>
        public async Task<CspSubscriptionOut> GetCspSubscriptionAddOns(string subscriptionId, CspSubscriptionIn subscriptionIn, bool isPurchased)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspSubscriptionAddOns");
            var uri = CreateRequestUri(uriString, $"isPurchased={isPurchased}");

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspSubscriptionOut>();
        }

        /// <summary>
        /// Posts a list of orders in one request and returns one order result for the whole batch.
        /// </summary>
        public async Task<CspOrderOut> CreateCspSubscriptionWithAddOns(string subscriptionId, List<CspOrderIn> subscriptionAddOnOrderIn)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "CreateCspSubscriptionWithAddOns");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionAddOnOrderIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspOrderOut>();
        }

        /// <summary>
        /// Posts a single order. CreateCspAddOnSubscription uses the same shape under a different
        /// action.
        /// </summary>
        public async Task<CspOrderOut> CreateCspSubscription(string subscriptionId, CspOrderIn orderIn)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "CreateCspSubscription");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, orderIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspOrderOut>();
        }

        public async Task<CspSubscriptionOut> UpdateCspSubscription(string subscriptionId, CspSubscriptionIn subscriptionIn)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "UpdateCspSubscription");
            var uri = CreateRequestUri(uriString);
            // Overwrites the caller's WapSubscriptionId with the path subscription id before
            // sending, so the body always matches the URL. The caller's object keeps this value
            // afterwards.
            subscriptionIn.WapSubscriptionId = subscriptionId;

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspSubscriptionOut>();
        }

        /// <summary>
        /// Single-order POST to the "CreateCspAddOnSubscription" action, returning the order
        /// result.
        /// </summary>
        public async Task<CspOrderOut> CreateCspAddOnSubscription(string subscriptionId, CspOrderIn orderIn)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "CreateCspAddOnSubscription");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, orderIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspOrderOut>();
        }

        public async Task<CspSubscriptionOut> UpdateCspAddOnQuantity(string subscriptionId, CspSubscriptionIn subscriptionIn)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "UpdateCspAddOnQuantity");
            var uri = CreateRequestUri(uriString);
            // Same overwrite as UpdateCspSubscription. The caller's object is changed in place
            // before it is posted.
            subscriptionIn.WapSubscriptionId = subscriptionId;

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspSubscriptionOut>();
        }

        /// <summary>
        /// Unlike the two update methods above, this one posts subscriptionIn without setting
        /// WapSubscriptionId.
        /// </summary>
        public async Task<CspSubscriptionOut> UpgradeCspSubscription(string subscriptionId, CspSubscriptionIn subscriptionIn)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "UpgradeCspSubscription");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspSubscriptionOut>();
        }

        /// <summary>
        /// Both ids go in the query. The response is the license details for that one user.
        /// </summary>
        public async Task<CspCustomerUserLicenseInfo> GetCustomerLicenseDetails(string subscriptionId, string customerTenantId, string customerUserId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCustomerLicenseDetails");
            var uri = CreateRequestUri(uriString, $"customerTenantId={customerTenantId}&customerUserId={customerUserId}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspCustomerUserLicenseInfo>();
        }

        public async Task<bool> CspUserLicenseUpdate(string subscriptionId, string customerId, string userId, CspLicenseIn input)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "CspUserLicenseUpdate");
            // userId is URL-encoded, customerId is not. The license change is the JSON body, and
            // the reply is a JSON boolean.
            var uri = CreateRequestUri(uriString, $"customerId={customerId}&userId={System.Web.HttpUtility.UrlEncode(userId)}");

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<bool>();
        }

        /// <summary>
        /// Uses a GET request for the delete action and returns the service's boolean reply.
        /// </summary>
        public async Task<bool> DeleteCustomerProfile(string subscriptionId, string customerTenantId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "DeleteCustomerProfile");
            var uri = CreateRequestUri(uriString, $"customerTenantId={customerTenantId}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<bool>();
        }

        public async Task<CspSubscriptionOut> UpdateCspSubscriptionStatus(string subscriptionId, string customerId, string offerSubscriptionId, Common.Contracts.CspSubscriptionStatusEnum status)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "UpdateCspSubscriptionStatus");
            // An enum interpolates as its member name, so the status travels as text, not as a
            // number. The request is a GET even though it changes state.
            var uri = CreateRequestUri(uriString, $"customerId={customerId}&offerSubscriptionId={offerSubscriptionId}&status={status}");

            var response = await httpClient.GetAsync(uri.AbsoluteUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<CspSubscriptionOut>();
        }

        /// <summary>
        /// Fetches market details for the subscription with no query string.
        /// </summary>
        public async Task<MarketDetails> GetCspMarketDetails(string subscriptionId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantCspPath, "GetCspMarketDetails");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<MarketDetails>();
        }

        #endregion
    }
}
