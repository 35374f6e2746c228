/*
 * A Web API controller for administering CSP. It reads and saves the CSP settings group, completes
 * a partner consent by exchanging an auth code for a refresh token, and passes customer, offer,
 * subscription, signup, license and market queries to a CSP service provider. The provider and the
 * subscriptions service are built lazily on first use by each controller instance. The settings
 * service lives in a static field that every constructor call overwrites, so all instances use the
 * one built most recently. Output-cache attributes keep GET results on the server for the given
 * number of seconds, and the state-changing actions clear the cached results of the named related
 * actions.
 */
using SelbeLix.Csp.Common.Models;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Csp.Provider.Api;
using SelbeLix.Csp.Provider.PartnerCenter;
using SelbeLix.Csp.Provider.PartnerCenter.Common;
using SelbeLix.Infra.Common;
using SelbeLix.WAP.BillingDataService.ServiceData;
using SelbeLix.WAP.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.Infra.Operations.DeploymentService.Utils;
using System.Configuration;
using SelbeLix.WAP.BillingDataService.ServiceData.Common;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.WAPDataServices;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using WebAPI.OutputCache;
using WebApi.OutputCache.Core.Cache;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.Billing.WAP.Services.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLixOpError = SelbeLix.Infra.Common.SelbeLixOpError;

namespace SelbeLix.WAP.Billing.Api.Controllers.Csp
{
    /// <summary>
    /// Admin API for Csp:
    /// Configure  the CSP offers etc.
    /// </summary>
    
    public class AdminCspController : BillingCommonApiController
    {
        /// <summary>
        /// Holds the provider after the first successful read of CspServiceProvider. It stays null
        /// after a failed creation, so the next read tries again.
        /// </summary>
        private ICspServiceProvider _cspServiceProvider;
        private SubscriptionsService _subService;
        /// <summary>
        /// This is static and shared across all controller instances and requests.
        /// InitSessionSettings replaces it whenever a controller is constructed.
        /// </summary>
        private static SettingsService _settingsService;

        public AdminCspController()
        {
            // If SettingsService cannot be created, the constructor throws SelbeLixOpError and no
            // controller instance exists to serve the request.
            InitSessionSettings();
        }

        /// <summary>
        /// The provider is created on first use and then reused for the life of this controller
        /// instance. A creation failure is logged and rethrown as SelbeLixOpError.
        /// </summary>
        protected ICspServiceProvider CspServiceProvider
        {
            get
            {
                if (_cspServiceProvider == null)
                {
                    try
                    {
                        _cspServiceProvider = new ManagedApiServiceProvider(RepoFactory, RepoFactory);
                    }
                    catch (Exception e)
                    {
                        Log.WriteError(GetType().Name, "CSP Service Initialization error: {0}", e.ToString());
                        throw new SelbeLixOpError("CSP Service Initialization error: " + e.Message, e.ToString());
                    }
                }
                return _cspServiceProvider;
            }
        }

        /// <summary>
        /// Uses the same lazy pattern as CspServiceProvider. Creation errors are logged with the
        /// full exception text and rethrown as SelbeLixOpError, and the field stays null so a later
        /// read retries.
        /// </summary>
        protected SubscriptionsService SubService
        {
            get
            {
                if (_subService == null)
                {
                    try
                    {
                        _subService = new SubscriptionsService(RepoFactory);
                    }
                    catch (Exception e)
                    {
                        Log.WriteError(GetType().Name, "Subscriptions Service Initialization error: {0}", e.ToString());
                        throw new SelbeLixOpError("Subscriptions Service Initialization error: " + e.Message, e.ToString());
                    }
                }
                return _subService;
            }
        }

        private void InitSessionSettings()
        {
            try
            {
                _settingsService = new SettingsService(RepoFactory);
            }
            catch (Exception e)
            {
                // Unlike the two lazy properties, only e.Message goes into the log and the thrown
                // error. The full exception text is not recorded.
                string message = "Settings Service Initialization error." + e.Message;
                Log.WriteError(GetType().Name, message);
                throw new SelbeLixOpError(message);
            }
        }
        private static SettingsService SettingService
        {
            get
            {
                return _settingsService;
            }
        }

        #region Common

        /// <summary>
        /// Gets the output-cache provider that the HttpConfiguration resolves for this request.
        /// SaveCspAdminSettingsAsync hands it to SettingsGroupService.
        /// </summary>
        private IApiOutputCache GetCacheProvider(HttpRequestMessage request)
        {
            return Configuration.CacheOutputConfiguration().GetCacheOutputProvider(request);
        }

        [HttpGet]
        public async Task<CspSettingsOut> GetCspAdminSettings()
        {
            // Awaiting an already completed task adds no real asynchrony. The settings are read
            // synchronously from the billing database.
            await Task.FromResult(false);
            return GetCspAdminSettingsOut();
        }

        /// <summary>
        /// Fails with SelbeLixOpError when the consent State does not match the stored session
        /// state. In that case no setting is changed.
        /// </summary>
        [HttpPut]
        public async Task UpdateCspRefreshToken(CspAdminConsentResponseIn consentResponse) =>
            await FetchAndUpdateToken(consentResponse);

        [HttpPost]
        public async Task<CspSettingsOut> SaveCspAdminSettings(CspSettingsOut settings)
        {
            // After persisting, the response is built by reading the settings back from the
            // database, not by echoing the input. The caller sees the stored values with Password
            // blanked. The bool returned by the save is not checked.
            await SaveCspAdminSettingsAsync(settings);
            return GetCspAdminSettingsOut();
        }

        #endregion Common

        #region Settings
        private async Task FetchAndUpdateToken(CspAdminConsentResponseIn consentResponse)
        {
            // The State in the consent response must equal the stored
            // CSPMfaRefreshTokenSessionState setting before any token exchange is attempted.
            if (string.Equals(SettingService.GetAppSetting("Csp", "CSPMfaRefreshTokenSessionState").Value, consentResponse.State))
            {
                // Starts from the stored MFA parameters and switches them to the auth-code grant
                // with the code from the consent response. GetRefreshToken can then exchange that
                // code for a refresh token.
                MFAParams mfaParams = SettingService.GetMFASettings();
                mfaParams.AuthenticationCode = consentResponse.AuthCode;
                mfaParams.GrantType = GrantTypeEnum.AuthCode;
                UpdateNewRefreshToken(await GetRefreshToken(mfaParams));
            }
            else 
            {
                Log.WriteError(GetType().Name, "Error saving the partner consent. Session state doesn't match.");
                throw new SelbeLixOpError("Error saving the partner consent. Session state doesn't match.");
            }
        }

        /// <summary>
        /// Writes four settings in the Csp group: the token itself (encrypted), an expiry 75 days
        /// after the current UTC time in invariant-culture format, the active flag set to "True",
        /// and a new GUID as the session state. The new GUID means a consent response carrying the
        /// previous state no longer matches in FetchAndUpdateToken.
        /// </summary>
        private static void UpdateNewRefreshToken(string refreshToken)
        {
            SettingService.AddAppSetting(CreateSetting("CSPMfaRefreshToken", refreshToken, true));
            SettingService.AddAppSetting(CreateSetting("CSPMfaRefreshTokenExpiryDate", DateTime.UtcNow.AddDays(75).ToString(CultureInfo.InvariantCulture)));
            SettingService.AddAppSetting(CreateSetting("IsCSPMfaRefreshTokenActive", bool.TrueString));
            SettingService.AddAppSetting(CreateSetting("CSPMfaRefreshTokenSessionState", Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// Every setting built here goes in group "Csp" and is marked as updated by "Admin". Only
        /// the refresh token is saved with isEncrypted set to true.
        /// </summary>
        private static AppSettingInfo CreateSetting(string key, string value, bool isEncrypted = false)
        {
            AppSettingInfo setting = new AppSettingInfo()
            {
                Group = "Csp",
                Key = key,
                Value = value,
                UpdatedByUser = "Admin"
            };
            setting.IsEncrypted = isEncrypted;
            return setting;
        }

        private async Task<string> GetRefreshToken(MFAParams mfaParams) =>
            await CspMFAHelper.GetRefreshTokenFromAuthCode(mfaParams);

        private CspSettingsOut GetCspAdminSettingsOut()
        {
            // Loads the Csp group of app settings through SettingsReader into CspSettings, and
            // DataMapper copies the values onto the output object. Password is then cleared so it
            // is never returned to the caller.
            CspSettings CspSettings = new CspSettings(new SelbeLix.Billing.WAP.Settings.SettingsReader(GetBillingDbContext().GetAppSettings("Csp")));
            CspSettingsOut cspSettingsOut = new CspSettingsOut();
            DataMapper.Map(CspSettings, cspSettingsOut);
            cspSettingsOut.Password = string.Empty;
            return cspSettingsOut;
        }

        /// <summary>
        /// Serializes the incoming settings to JSON and passes them, with group "Csp", to the
        /// handler registered under the name "CspAdminSettings". The handler receives the request's
        /// output-cache provider. The handler's bool result is returned.
        /// </summary>
        private async Task<bool> SaveCspAdminSettingsAsync(CspSettingsOut settings)
        {
            IApiOutputCache outCache = GetCacheProvider(Request);
            ISettingsGroupHandler handler = new SettingsGroupService(RepoFactory, outCache).GetHandler(nameof(CspAdminSettings));
            string serializedSettings = JsonConvert.SerializeObject(settings);

            return await handler.Persist("Csp", serializedSettings);
        }
        #endregion Settings

        #region Customers
        /// <summary>
        /// Not output-cached, so each call reaches the provider.
        /// </summary>
        [HttpGet]
        public async Task<CspCustomerProfileOut> GetCustomer(string customerId)
        {
            CspCustomerProfileOut customer = await CspServiceProvider.GetCustomer(customerId);
            return customer;
        }

        [HttpGet]
        public async Task<List<CspCustomerProfileOut>> GetCustomers()
        {
            List<CspCustomerProfileOut> customers = await CspServiceProvider.GetCustomers();
            return customers;
        }

        /// <summary>
        /// 86400 seconds means the server keeps this result for 24 hours before calling the
        /// provider again.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 86400)]
        public async Task<List<CspCustomerProfileOut>> GetCustomerProfiles()
        {
            List<CspCustomerProfileOut> customerProfiles = await CspServiceProvider.GetCustomerProfiles();
            return customerProfiles;
        }

        #endregion

        #region Offers

        /// <summary>
        /// Cached for 24 hours. Offers added later do not show up here until the cache entry
        /// expires.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 86400)]
        public async Task<List<CspOfferOut>> ListCspOffers()
        {
            List<CspOfferOut> offers = await CspServiceProvider.GetOffersOut(null);
            return offers;
        }

        /// <summary>
        /// Reads the offers through the provider's database-backed call instead of GetOffersOut. It
        /// is also cached for 24 hours.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 86400)]
        public List<CspOfferOut> ListCspOffersFromDb()
        {
            List<CspOfferOut> offers = CspServiceProvider.GetOffersOutFromDb();
            return offers;
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 86400)]
        public async Task<List<CspOfferOut>> GetCspOfferById(string offerId)
        {
            // The full offer list is fetched and narrowed to the offers whose Id equals offerId.
            List<CspOfferOut> offer = (await CspServiceProvider.GetOffersOut(null)).Where(o => o.Id == offerId).ToList();
            return offer;
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 86400)]
        public CspOfferOut GetCspOfferByIdFromDb(string offerId)
        {
            // Returns the first offer whose Id matches, or null when none does.
            return CspServiceProvider.GetOffersOutFromDb().FirstOrDefault(i => i.Id == offerId);
        }

        /// <summary>
        /// Add-on offers use a 600-second (10-minute) cache, much shorter than the 24 hours used
        /// for base offers.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public async Task<List<CspOfferOut>> GetCspAddOnOffersByOfferId(string offerId)
        {
            List<CspOfferOut> offers = await CspServiceProvider.GetAddOnOffersByOfferId(offerId);
            return offers;
        }

        #endregion Offers

        #region Subscription

        /// <summary>
        /// Cached for 10 minutes. GetCspSubscriptionAddOns clears this action's cached output.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public List<CspSubscriptionOut> GetCspCustomerSubscriptions(string customerTenantId)
        {
            List<CspSubscriptionOut> subscriptions = CspServiceProvider.GetCustomerSubscriptions(customerTenantId, null);
            return subscriptions;
        }

        #endregion Subscription

        #region CustomerAccounts

        [HttpPost]
        [CacheOutput(ServerTimeSpan = 600)]
        public async Task<CspCustomerIn> CreateCspCustomer([FromBody] CspCustomerIn customerIn)
        {
            CspCustomerIn customerData = await CspServiceProvider.CreateCustomer(customerIn);
            return customerData;

        }

        /// <summary>
        /// Collects the user's subscription ids from two sources: co-admin subscriptions filtered
        /// by GetEligibleCoAdminSubsForTenant, then non-deleted subscriptions whose AdminId is the
        /// user. Each id is looked up in turn and the profiles are joined in that order. An id
        /// found in both lists is queried twice and its profiles appear twice.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 200)]
        public List<CspCustomerProfileOut> GetCspCustomerProfilesOfUser(string wapUserId)
        {

            List<CspCustomerProfileOut> customerProfiles = new List<CspCustomerProfileOut>();

            List<string> userSubscriptions = new List<string>();

            List<Subscription> uCoAdminSubscription = SubService.GetUAndBCoAdminSubscriptions(wapUserId);

            List<string> coadminSubscriptions = SubService.GetEligibleCoAdminSubsForTenant(uCoAdminSubscription).Select(s => s.SubscriptionID).ToList();


            userSubscriptions.AddRange(coadminSubscriptions);

            var ownedSubscriptions = SubService.GetSubscriptions(s => s.AdminId == wapUserId && !s.IsDeleted).Select(s => s.SubscriptionId);

            userSubscriptions.AddRange(ownedSubscriptions);

            foreach (var subscription in userSubscriptions)
            {
                List<CspCustomerProfileOut> customerProfilesOut = CspServiceProvider.GetCustomersForSubscription(subscription);
                customerProfiles.AddRange(customerProfilesOut);
            }

            return customerProfiles;

        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public List<CspCustomerProfileOut> GetCspCustomersForSubscription(string subscriptionId)
        {
            List<CspCustomerProfileOut> customerProfiles = CspServiceProvider.GetCustomersForSubscription(subscriptionId);
            return customerProfiles;
        }

        /// <summary>
        /// Returns profiles in the same order as the input ids, with no de-duplication. An empty
        /// list gives an empty result without calling the provider.
        /// </summary>
        [HttpPost]
        [CacheOutput(ServerTimeSpan = 600)]
        public List<CspCustomerProfileOut> GetCspCustomersForSubscriptionList(List<string> subscriptionIdList)
        {
            List<CspCustomerProfileOut> customerProfiles = new List<CspCustomerProfileOut>();

            foreach (var subscription in subscriptionIdList)
            {
                List<CspCustomerProfileOut> customerProfilesOut = CspServiceProvider.GetCustomersForSubscription(subscription);
                customerProfiles.AddRange(customerProfilesOut);
            }

            return customerProfiles;

        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public async Task<List<CspCustomerUserOut>> GetCspUsers(string customerId)
        {
            List<CspCustomerUserOut> users = await CspServiceProvider.GetCustomerUsers(string.Empty , customerId);
            return users;
        }

        /// <summary>
        /// No cache attribute, so every availability check goes to the provider.
        /// </summary>
        [HttpGet]
        public async Task<bool> IsCspDomainAvailable(string domainPrefix)
        {
            return await CspServiceProvider.IsDomainAvailable(domainPrefix);
        }

        /// <summary>
        /// Cached for 200 seconds. Approve, reject and delete signup actions clear this cache.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 200)]
        public List<CspCustomerProfileOut> GetAllCspCustomerProfiles()
        {
            var profiles = CspServiceProvider.GetAllCustomerProfiles();
            return profiles;
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 200)]
        public List<CspCustomerInformationOut> GetAllCspCustomerSubscriptions()
        {
            if (CspServiceProvider == null)
                return new List<CspCustomerInformationOut>();
            var profiles = CspServiceProvider.GetAllCspCustomerSubscriptions();
            return profiles;
        }

        /// <summary>
        /// The status match is exact and case-sensitive. "Active" reactivates the subscription and
        /// "Suspended" suspends it. Any other value returns an empty CspSubscriptionOut without
        /// calling the provider. On success the cached GetAllCspCustomerSubscriptions output is
        /// cleared.
        /// </summary>
        [HttpGet]
        [InvalidateCacheOutput(nameof(GetAllCspCustomerSubscriptions))]
        public async Task<CspSubscriptionOut> UpdateCspSubscriptionStatus(string customerId, string offerSubscriptionId, string status)
        {
            var subscription = new CspSubscriptionOut();
            switch (status)
            {
                case "Active":
                    subscription = await CspServiceProvider.ReactivateOfferSubscription(customerId, offerSubscriptionId);
                    break;
                case "Suspended":
                    subscription = await CspServiceProvider.SuspendOfferSubscription(customerId, offerSubscriptionId);
                    break;
            }
            return subscription;
        }


        /// <summary>
        /// Always returns the literal "success". Errors from the provider propagate as exceptions.
        /// The cached customer profile list is cleared.
        /// </summary>
        [HttpGet]
        [InvalidateCacheOutput(nameof(GetAllCspCustomerProfiles))]
        public string ApproveCspCustomerSignupRequest(string subscriptionId, string customerTenantId)
        {
            CspServiceProvider.ApproveCustomerSignupRequest(subscriptionId, customerTenantId);
            return "success";
        }

        /// <summary>
        /// Returns the provider's answer directly, with no caching.
        /// </summary>
        [HttpGet]
        public bool HasCspCustomerProfile(string subscriptionId, string userId)
        {
            return CspServiceProvider.HasCustomerProfile(subscriptionId, userId);
        }

        /// <summary>
        /// The permission check runs first and throws "Access Denied" before the provider is
        /// called. The result is cached for 10 minutes, and cached customer subscriptions are
        /// cleared.
        /// </summary>
        [HttpPost]
        [CacheOutput(ServerTimeSpan = 600)]
        [InvalidateCacheOutput(nameof(GetCspCustomerSubscriptions))]
        public async Task<CspSubscriptionOut> GetCspSubscriptionAddOns(string subscriptionId, [FromBody] CspSubscriptionIn subscriptionIn, [FromUri] bool isPurchased)
        {
            CspSubscriptionHasPermission(subscriptionId, subscriptionIn.CustomerTenantId); // RBAC for checking user has permission to access the subscription
            CspSubscriptionOut subscriptionOut = await CspServiceProvider.GetSubscriptionAddOns(subscriptionId, subscriptionIn, isPurchased);
            return subscriptionOut;
        }

        #endregion CustomerAccounts

        #region Rejection and Deletion
        /// <summary>
        /// Mirrors the approve action. It returns "success" and clears the cached
        /// GetAllCspCustomerProfiles output.
        /// </summary>
        [HttpGet]
        [InvalidateCacheOutput(nameof(GetAllCspCustomerProfiles))]
        public string RejectCspCustomerSignupRequest(string subscriptionId, string customerTenantId)
        {
            CspServiceProvider.RejectCustomerSignupRequest(subscriptionId, customerTenantId);
            return "success";
        }

        /// <summary>
        /// Removes a customer profile. It returns "success" and clears the cached profile list.
        /// </summary>
        [HttpDelete]
        [InvalidateCacheOutput(nameof(GetAllCspCustomerProfiles))]
        public string DeleteCspCustomerProfile(string subscriptionId, string customerTenantId)
        {
            CspServiceProvider.DeleteCustomerProfileRequest(subscriptionId, customerTenantId);
            return "success";
        }

        #endregion

        #region UserLicenseInformation

        /// <summary>
        /// License details for one customer user are cached for 300 seconds (5 minutes).
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 300)]
        public async Task<CspCustomerUserLicenseInfo> GetCustomerLicenseDetails(string subscriptionId , string customerTenantId , string customerUserId)
        {
            CspCustomerUserLicenseInfo users = await CspServiceProvider.GetCustomerLicenseDetails(subscriptionId , customerTenantId , customerUserId);
            return users;
        }

        #endregion

        #region Market details

        /// <summary>
        /// Passes the provider's market details through with no caching.
        /// </summary>
        [HttpGet]
        public MarketDetails GetCspMarketDetails()
        {
            return CspServiceProvider.GetCspMarketDetails();
        }


        #endregion

        #region Private 

        /// <summary>
        /// Passes only if exactly one subscription row has both of these: the subscription id
        /// recorded on the customer's profile, and the same AdminId as wapSubId. For example, if
        /// the customer's profile points to S2 and wapSubId S1 has admin U, S2 must have admin U.
        /// Any other count throws SelbeLixOpError "Access Denied".
        /// </summary>
        private void CspSubscriptionHasPermission(string wapSubId, string customerId)
        {
            BillingDbContext db = GetBillingDbContext();
            //Get subscription id corresponding to the customer id
            var subIdOfCustomer = db.CustomerProfile.FirstOrDefault(c => c.CustomerId == customerId)?.SubscriptionId;
            //check if the admin id of given subId matches with subId gotten from customer id
            if ((from s in db.Subscriptions
                 where (s.SubscriptionId == subIdOfCustomer) && (s.AdminId == (from s1 in db.Subscriptions
                                                                               where s1.SubscriptionId == wapSubId
                                                                               select s1.AdminId).FirstOrDefault())
                 select s).Count() != 1)
            {
                throw new SelbeLix.WAP.Common.SelbeLixOpError("Access Denied");
            }
        }

        #endregion

    }
}
