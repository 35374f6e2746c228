/*
 * Declares the contract for a CSP service provider, plus an enum that gives each provider kind a
 * fixed integer value. Its members cover customers and customer profiles, customer users and their
 * licences, offers and add-ons, subscriptions, orders, and signup or deletion requests. All of
 * them exchange the Csp* models from the common models namespace, except GetOffers, which hands
 * back the Partner Center SDK's Offer type directly. Some members return Task and must be awaited,
 * while others run synchronously. The interface itself imposes no call order.
 */
using SelbeLix.Csp.Common.Models;
using Microsoft.Store.PartnerCenter.Models.Offers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelbeLix.Csp.Provider.Api
{
    /// <summary>
    /// The members have explicit values of 100, 200 and 300, so their integer casts do not depend
    /// on declaration order. A new member given no value would take the previous value plus one,
    /// for example 301 after CrestApi.
    /// </summary>
    public enum CspProviderType
    {
        PartnerCenterManagedApi = 100,
        PartnerCenterRestApi = 200,
        CrestApi = 300,
    }

    public interface ICspServiceProvider
    {
        Task<List<CspCustomerLicensesUsageInsightsOut>> GetCustomerLicensesUsageInsights(string customerTenantId);
        Task<List<CspCustomerLicensesDeploymentsInsightsOut>> GetCustomerLicensesDeploymentsInsights(string customerTenantId);
        Task<CspCustomerProfileOut> GetCustomer(string customerTenantId);
        Task<List<CspCustomerProfileOut>> GetCustomers();
        Task<CspCustomerIn> CreateCustomer(CspCustomerIn cspCustomerIn);
        /// <summary>
        /// This call is synchronous. The optional wapSubscriptionId defaults to null when it is
        /// omitted.
        /// </summary>
        List<CspSubscriptionOut> GetCustomerSubscriptions(string customerTenantId, string wapSubscriptionId = null);
        Task<List<CspCustomerUserOut>> GetCustomerUsers(string subscriptionId, string customerTenantId);
        CspCustomerUserOut CreateCustomerUser(CspCustomerUserIn customerUser);
        CspCustomerUserOut UpdateCustomerUser(CspCustomerUserIn customerUser);
        Task<List<CspLicenseOut>> GetAssignedLicenseOfCustomerUser(string customerTenantId, string customerUserId);
        Task<bool> CspUserLicenseUpdate(string customerId, string userId, CspLicenseIn LicenseIn);
        Task<CspCustomerUserLicenseInfo> GetCustomerLicenseDetails(string subscriptionId, string customerTenantId, string customerUserId);
        Task<bool> CustomerProfileDeletionForTestAccount(string customerTenantId);
        /// <summary>
        /// This is the only member that returns raw SDK Offer objects instead of CspOfferOut, and
        /// it filters by an ISO country code string.
        /// </summary>
        Task<List<Offer>> GetOffers(string isoCountryCode);
        /// <summary>
        /// The optional subscriptionId defaults to null, so the call can be made without any
        /// subscription.
        /// </summary>
        Task<List<CspOfferOut>> GetOffersOut(string subscriptionId = null);
        Task<CspOfferOut> GetOfferById(string offerId);
        Task<List<CspOfferOut>> GetAddOnOffersByOfferId(string offerId);
        Task<CspSubscriptionOut> SuspendOfferSubscription(string customerTenantId, string offerSubscriptionId);
        Task<CspSubscriptionOut> ReactivateOfferSubscription(string customerTenantId, string offerSubscriptionId);
        /// <summary>
        /// The isPurchased flag is passed in alongside the subscription input, and the result is a
        /// single subscription model rather than a list.
        /// </summary>
        Task<CspSubscriptionOut> GetSubscriptionAddOns(string subscriptionId, CspSubscriptionIn subscriptionIn, bool isPurchased);
        List<CspSubscriptionOut> GetCustomerSubscriptionsByOrder(string customerTenantId, string orderId);
        Task<CspSubscriptionOut> UpdateCspSubscription(CspSubscriptionIn subscriptionIn);
        Task<CspOrderOut> CreateAddOnSubscription(CspOrderIn cspOrderIn);
        /// <summary>
        /// This member takes the wapSubscriptionId separately from the input model. It returns the
        /// add-on specific CspAddonSubscriptionOut, not CspSubscriptionOut.
        /// </summary>
        Task<CspAddonSubscriptionOut> UpdateAddOnQuantity(string wapSubscriptionId, CspSubscriptionIn subscriptionIn);
        Task<CspSubscriptionOut> UpgradeSubscription(CspSubscriptionIn subscriptionIn);
        Task<bool> IsDomainAvailable(string domainPrefix);
        List<CspOfferOut> GetOffersOutFromDb();
        CspOfferOut GetCspOfferById(string offerId);
        Task<CspOrderOut> CreateSubscription(CspOrderIn cspOrderIn);
        Task<List<CspCustomerProfileOut>> GetCustomerProfiles();

        Task<CspCustomerOut> AddExistingCustomer(CspCustomerIn cspCustomerIn);
        List<CspCustomerProfileOut> GetCustomersForSubscription(string subscriptionId);
        CspCustomerProfileOut GetCspCustomerProfileForSubscription(string wapUserId, string subscriptionId);
        CspCustomerProfileAndInsightsOut GetCspCustomersForSubscriptionWithInsighsts(string subscriptionId);
        Task<bool> DeleteCustomerProfile(string customerTenantId);
        /// <summary>
        /// Returns a plain Task with no result, so callers learn only of completion or an
        /// exception.
        /// </summary>
        Task DeleteCustomerProfilesForSubscription(string subscriptionId);

        List<CspCustomerProfileOut> GetCspCustomerProfilesOfUser(string customerTenantId);

        /// <summary>
        /// These request-handling members are void and synchronous, so the caller gets no success
        /// value back.
        /// </summary>
        void ApproveCustomerSignupRequest(string subscriptionId, string customerTenantId);

        List<CspCustomerProfileOut> GetAllCustomerProfiles();

        List<CspCustomerInformationOut> GetAllCspCustomerSubscriptions();

        void RejectCustomerSignupRequest(string subscriptionId, string customerTenantId);

        void DeleteCustomerProfileRequest(string subscriptionId, string customerTenantId);
        bool HasCustomerProfile(string subscriptionId, string userId);

        MarketDetails GetCspMarketDetails();

        bool IsUserAllowedToDeleteCustomerProfile(string subscriptionId, string userId);

    }
}
