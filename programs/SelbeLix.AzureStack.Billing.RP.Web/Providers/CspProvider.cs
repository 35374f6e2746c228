/*
 * Wraps the billing admin and tenant API clients for CSP customer, subscription, user, offer and
 * license operations. Admin calls go through one admin client obtained at construction. Tenant
 * calls ask the client factory for a tenant client on every access. Most methods forward their
 * arguments and return the client's result unchanged. The overview-essentials method combines
 * several tenant calls into totals, and the isAdmin flag, fixed at construction, gates only the
 * two admin offer reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Csp.Common.Models;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.AzureStack.Billing.Extension.DataModels;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    class CspProvider
    {
        /// <summary>
        /// Resolved once in the constructor, so every admin call made through this instance uses
        /// the same client object.
        /// </summary>
        private SelbeLixBillingAdminClient AdminClient { get; }
        /// <summary>
        /// Expression-bodied, so MainRpClientFactory.GetTenantClient runs again on each access
        /// instead of the result being kept in a field.
        /// </summary>
        private SelbeLixBillingTenantClient TenantClient => MainRpClientFactory.GetTenantClient();

        /// <summary>
        /// Set only by the constructor; the admin offer list and offer lookup methods throw
        /// ArgumentException when it is false.
        /// </summary>
        private readonly bool isAdmin;

        internal CspProvider(bool isAdmin)
        {
            this.isAdmin = isAdmin;
            AdminClient = MainRpClientFactory.GetAdminClient();
        }

        public async Task<List<CspCustomerProfileOutModel>> GetAllCspCustomerProfilesAsync()
        {
            var customerProfiles = await AdminClient.GetAllCspCustomerProfiles();
            // The admin client's profiles are mapped to out models by the helper, whereas the
            // tenant-side methods return the client's models as they are.
            return Helper.GetCspCustomerProfileOutModelList(customerProfiles);
        }

        public async Task<MarketDetails> GetCspMarketDetails(string subscriptionId)
        {
            var marketDetails = await TenantClient.GetCspMarketDetails(subscriptionId);
            return marketDetails;
        }

        public async Task ApproveCspCustomerSignupRequestAsync(string subscriptionId, string customerTenantId)
        {
            // Unlike the admin offer reads, this goes straight to the admin client without
            // checking isAdmin.
            await AdminClient.ApproveCspCustomerSignupRequest(subscriptionId, customerTenantId);
        }

        public async Task RejectCspCustomerSignupRequestAsync(string subscriptionId, string customerTenantId)
        {
            await AdminClient.RejectCspCustomerSignupRequest(subscriptionId, customerTenantId);
        }

        public async Task<List<CspCustomerProfileOut>> GetCspCustomerProfilesAsync(string subscriptionId, string userId)
        {
            var customerProfiles = await TenantClient.GetCspCustomersForSubscription(subscriptionId);
            return customerProfiles;
        }

        public async Task<List<CspCustomerProfileOut>> GetCspCustomerProfilesOfUserAsync(string subscriptionId, string userId)
        {
            var customerProfiles = await TenantClient.GetCspCustomerProfilesOfUser(userId, subscriptionId);
            return customerProfiles;
        }

        public async Task<CspCustomerProfileOut> GetFirstCspCustomerProfileAsync(string stackSubscriptionId)
        {
            var cspCustomerProfilesList = await TenantClient.GetCspCustomersForSubscription(stackSubscriptionId);
            // FirstOrDefault gives null when the subscription has no customer profiles, so callers
            // must handle a null profile.
            var firstCspCustomerProfile = cspCustomerProfilesList.FirstOrDefault();

            return firstCspCustomerProfile;
        }

        /// <summary>
        /// Builds dashboard totals: the number of customer profiles found for the subscription
        /// list, plus subscription and user counts summed over those profiles. For example, two
        /// profiles, one with 3 subscriptions and 2 users and one with 1 subscription and 4 users,
        /// yield 2 profiles, 4 subscriptions and 6 users.
        /// </summary>
        public async Task<CspOverviewEssentialsOut> GetCspOverviewEssentials(string userId, List<string> subscriptionList)
        {
            var customerProfilesCount = 0;
            var subscriptionsCount = 0;
            var usersCount=0;
            
            // The first list entry serves as the stack subscription id; an empty list passes null
            // on, and a null list makes FirstOrDefault throw ArgumentNullException.
            var stackSubscriptionId = subscriptionList.FirstOrDefault();
            var customerProfileList = await GetCspCustomersForSubscriptionListAsync(stackSubscriptionId, subscriptionList);
            customerProfilesCount = customerProfileList.Count;
                       
            // Each profile costs two awaited tenant calls made one after another, so the time
            // taken grows with the number of profiles.
            foreach (var profile in customerProfileList)
            {
                // Queries with the profile's own subscription and tenant ids, not with the stack
                // subscription id used to find the profiles.
                var subscriptionList2 = await GetCspSubscriptionsAsync(profile.SubscriptionId, profile.TenantId);
                subscriptionsCount = subscriptionsCount + subscriptionList2.Count;

                var usersList = await GetCspUsersAsync(profile.SubscriptionId, profile.TenantId);
                usersCount = usersCount + usersList.Count;
            }

            var cspOverviewEssentials = new CspOverviewEssentialsOut(userId, customerProfilesCount, subscriptionsCount, usersCount);

            return cspOverviewEssentials;
        }

        public async Task<List<CspCustomerProfileOut>> GetCspCustomersForSubscriptionListAsync(string stackSubscriptionId, List<string> subscriptionList)
        {
            var cspCustomerProfiles = await TenantClient.GetCspCustomersForSubscriptionList(stackSubscriptionId, subscriptionList);
            return cspCustomerProfiles;
        }

        public async Task<List<CspSubscriptionOut>> GetCspSubscriptionsAsync(string stackSubscriptionId, string cspTenantId)
        {
            var cspSubscriptionList = await TenantClient.GetCspCustomerSubscriptions(stackSubscriptionId, cspTenantId);
            return cspSubscriptionList;
        }

        public async Task<List<CspCustomerUserOut>> GetCspUsersAsync(string stackSubscriptionId, string cspTenantId)
        {
            var cspUserList = await TenantClient.GetCspUsers(stackSubscriptionId, cspTenantId);
            return cspUserList;
        }

        public async Task<CspOrderOut> PurchaseCspOfferAsync(string subscriptionId, CspOrderIn cspOrderIn)
        {
            // Places a new order that creates a CSP subscription; PurchaseMoreLicensesAsync below
            // instead updates an existing subscription.
            var cspOrderOut = await TenantClient.CreateCspSubscription(subscriptionId, cspOrderIn);
            return cspOrderOut;
        }

        public async Task<CspSubscriptionOut> PurchaseMoreLicensesAsync(string subscriptionId, CspSubscriptionIn cspSubIn)
        {
            var cspSubscription = await TenantClient.UpdateCspSubscription(subscriptionId, cspSubIn);
            return cspSubscription;
        }

        public async Task<CspCustomerUserOut> CreateCspCustomerUser(string subscriptionId, CspCustomerUserIn customerUserIn)
        {
            var custUser = await TenantClient.CreateCspCustomerUser(subscriptionId, customerUserIn);
            return custUser;
        }

        public async Task<CspCustomerIn> CreateCspCustomerProfile(string subscriptionId, CspCustomerIn customerIn)
        {
            // Returns the client's result typed as the input model CspCustomerIn, while
            // AddExistingCspCustomer returns a CspCustomerOut.
            var customer = await TenantClient.CreateCspCustomer(subscriptionId, customerIn);
            return customer;
        }

        public async Task<CspCustomerOut> AddExistingCspCustomer(string subscriptionId, CspCustomerIn customerIn)
        {
            var customer = await TenantClient.AddExistingCspCustomer(subscriptionId, customerIn);
            return customer;
        }

        public async Task<List<CspOfferOut>> ListCspOffersForAdminAsync()
        {
            // Non-admin instances fail here before any client call is made.
            if (!isAdmin)
            {
                throw new ArgumentException("Bad request");
            }

            var offers = await AdminClient.GetCspOffers();

            return offers;
        }

        public async Task<CspOfferOut> GetCspOfferByIdAsync(string cspOfferId)
        {
            if (!isAdmin)
            {
                throw new ArgumentException("Bad request");
            }

            // The client returns a list, and only an entry whose Id exactly equals cspOfferId
            // (case-sensitive string equality) is kept; null comes back when none matches.
            var offer = (await AdminClient.GetCspOfferById(cspOfferId)).FirstOrDefault(o => o.Id == cspOfferId);

            return offer;
        }

        public async Task<List<CspOfferOut>> ListCspOffersForTenantAsync(string subscriptionId, string location)
        {
            var offers = await TenantClient.GetCspOffers(subscriptionId);
            return offers;
        }

        public async Task<List<CspOfferOut>> ListCspOffersFromDbForTenantAsync(string subscriptionId, string location)
        {
            var offers = await TenantClient.GetCspOffers(subscriptionId);
            return offers;
        }

        public async Task DeleteCspAsync(string subscriptionId, string location, string name)
        {
            var cspDeletionResult = await Task.FromResult(false);
        }

        public async Task<List<string>> GetCspEnabledSubscriptionIds(List<string> subscriptionIdList)
        {
            // Sends the candidate ids to the admin client and returns the ids it reports as
            // CSP-enabled.
            var cspEnabledSubscriptionIdList = await AdminClient.GetCspEnabledSubscriptions(subscriptionIdList);
            return cspEnabledSubscriptionIdList;
        }

        public async Task<CspCustomerUserLicenseInfo> GetCspCutsomerUserLicenses(string subscriptionId, string customerTenantId, string customerUserId)
        {
            // Returns the license details of one user of one customer tenant, as reported by the
            // tenant client.
            return await TenantClient.GetCustomerLicenseDetails(subscriptionId, customerTenantId, customerUserId);
        }
        public async Task<bool> AssignLicensesToCustomerUser(string subscriptionId, string customerId, string userId, CspLicenseIn input)
        {
            // Returns the tenant client's boolean outcome of the license update unchanged.
            return await TenantClient.CspUserLicenseUpdate(subscriptionId, customerId, userId, input);
        }
    }
}
