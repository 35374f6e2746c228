/*
 * Declares the data-access contract for customer profiles, license and event logs, offers and
 * their linked records, and customer subscriptions, all keyed by string identifiers. Instances
 * come from ICspRepositoryFactory.Create and implement IDisposable, so callers should dispose each
 * one when finished. One member is asynchronous and the rest are synchronous.
 */
using SelbeLix.Csp.Common.Models;
using SelbeLix.Csp.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelbeLix.Csp.Persistence.Sql
{
    /// <summary>
    /// Combines IDisposable with IRepository, so any implementation must satisfy both contracts as
    /// well as the members below.
    /// </summary>
    public interface ICspRepository : IDisposable, IRepository
    {
        /// <summary>
        /// Takes a free-form status string and a TenantSignupStateEnum as two separate inputs, so
        /// callers supply both state values.
        /// </summary>
        void AddCspCustomerProfile(CspCustomerOut customerData, string subscriptionId, string wapUserId, string status, TenantSignupStateEnum signupState);
        
        void ApproveCustomerProfile(string subscriptionId, string wapUserId, string status);

        void RejectCustomerProfile(string subscriptionId, string customerTenantId);

        void DeleteCustomerProfileRequest(string subscriptionId ,string CustomerTenantId);

        /// <summary>
        /// Shares its parameter list with the ByAgent variant below, so a caller must pick the
        /// entry point by name, not by signature.
        /// </summary>
        void AddOrUpdateCustomerSubscriptionsInLicenseLog(List<CspSubscriptionOut> customerSubscriptionsList, string subscriptionId, string customerTenantId, string wapUserId);

        void AddOrUpdateCustomerSubscriptionsInLicenseLogByAgent(List<CspSubscriptionOut> customerSubscriptionsList, string subscriptionId, string customerTenantId, string wapUserId);

        void UpdateLicenseLog(string customerId);

        string GetDefaultCspCustomerDomainSuffix();

        CspCustomerProfileOut GetCustomerProfile(string subscriptionId, string customerId);
        /// <summary>
        /// This is the only member that returns a Task and takes no filter arguments; callers must
        /// await it.
        /// </summary>
        Task<List<CspCustomerProfileOut>> GetCustomerProfiles();

        List<CspCustomerProfileOut> GetCustomersForsubscription(string subscriptionId);

        List<CustomerProfileData> GetAllCustomerProfiles();

        bool DoesCustomerProfileExistForSubscription(string customerProfileId, string subscriptionId);

        string GetCustomerDomain(string customerProfileId);

        List<CspCustomerProfileOut> GetCspCustomerProfilesOfUser(string wapUserId);
        /// <summary>
        /// Returns a single profile for a user and subscription pair, whereas
        /// GetCspCustomerProfilesOfUser returns every profile for the user.
        /// </summary>
        CspCustomerProfileOut GetCspCustomerProfileForSubscription(string wapUserId, string subscriptionId);

        bool HasCustomerProfile(string subscriptionId, string userId);

        void MarkCustomerProfileAsDeleted(string customerTenantId);

        CustomerProfileData GetCustomerProfileDataForCustomer(string customerTenantId);

        bool IsUserAllowedToDeleteCustomerProfile(string subscriptionId, string userId);

        List<string> GetExistingOfferIdsForWapSubscription(string subscriptionId);

        void UpdateEventsLog(string subscriptionId, string customerTenantId, string eventMessage, bool errored, string updatedBy);

        List<CspOfferOut> GetOffersOut();

        CspOfferOut GetCspOfferById(string offerId);

        BaseOfferData GetBaseOfferById(string offerId);

        BaseOfferLinksData GetBaseOfferLinkByOfferId(string offerId);

        /// <summary>
        /// The base offer and its categories, products, links, link headers, prerequisite offers
        /// and upgrade targets are each added through separate calls.
        /// </summary>
        void AddBaseOffer(BaseOfferData offer);

        void AddBaseOfferCategory(BaseOfferCategoryData category);

        void AddBaseOfferProduct(BaseOfferProductData product);

        void AddBaseOfferLinks(BaseOfferLinksData link);

        void AddBaseOfferLinkHeader(BaseOfferLinkHeaderData linkHeader);

        void AddPreRequisiteOffer(PreRequisiteOfferData preRequestOffrer);

        void AddUpgradeTargetOffer(UpgradeTargetOfferData targetOffer);

        /// <summary>
        /// Takes a single list covering all customers rather than one customer's subscriptions.
        /// </summary>
        void AddOrUpdateCspCustomerSubscriptions(List<CspCustomerSubscriptionsIn> allCspCustomerSubscriptionsList);

        List<CustomerSubscriptions> GetAllCspCustomerSubscriptions();

        List<CustomerSubscriptions> GetAllCspUsageBasedSubscriptions();

        void UpdateCspCustomerSubscriptionStatus(string customerId, CspSubscriptionOut subscription);
    }
}
