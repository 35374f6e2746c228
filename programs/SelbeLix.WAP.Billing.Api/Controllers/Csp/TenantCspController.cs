/*
 * Exposes Web API actions through which a subscription's owner manages CSP customers, users,
 * licenses, offers and customer subscriptions. Nearly every action first checks access against the
 * billing database and then hands the work to the shared CSP service provider. The check is either
 * that the WAP subscription id exists exactly once, or that it shares an admin with the
 * subscription that owns the CSP customer. Read actions cache their results on the server for a
 * fixed number of seconds, and write actions clear the named read caches so later reads fetch
 * fresh data. Creating a customer subscription can also queue one deployment record per created
 * subscription, depending on an app setting and an optional template file.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using SelbeLix.Billing.Operations;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.Csp.Common.Models;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Csp.Provider.Api;
using SelbeLix.Csp.Provider.PartnerCenter;
using SelbeLix.Infra.Common;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Operations;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Common;
using Microsoft.WindowsAzure.Server.Management;
using WebAPI.OutputCache;
using SelbeLixOpError = SelbeLix.Infra.Common.SelbeLixOpError;
using Utils = SelbeLix.WAP.Common.Utils;

namespace SelbeLix.WAP.Billing.Api.Controllers.Csp
{
    /// <summary>
    /// Web API creates a controller per request, so Init runs for every request and both service
    /// fields are built fresh each time.
    /// </summary>
    public class TenantCspController : BillingCommonApiController
    {
        /// <summary>
        /// Nearly every action calls this provider; if building it in Init failed, it stays null
        /// and any action that uses it throws.
        /// </summary>
        private ICspServiceProvider _cspServiceProvider;
        /// <summary>
        /// Used only to find the user's co-admin subscriptions in GetCspCustomerProfilesOfUser.
        /// </summary>
        private SubscriptionsService _subService;

        public TenantCspController()
        {
            Init();
        }

        /// <summary>
        /// Builds each service only if it is still null. A failure building the subscription
        /// service is discarded silently, while a failure building the CSP provider is logged; in
        /// both cases the field remains null.
        /// </summary>
        private void Init()
        {
            try
            {
                if (_subService == null)
                {
                    _subService = new SubscriptionsService(RepoFactory);
                }
            }
            catch (Exception) { }

            try
            {
                if (_cspServiceProvider == null)
                {
                    _cspServiceProvider = new ManagedApiServiceProvider(RepoFactory,RepoFactory);
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(GetType().Name, "CSP Service Initialization error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Cached on the server for 200 seconds. CacheOutput's ServerTimeSpan is in seconds, so 600
        /// below is ten minutes, 300 is five minutes and 86400 is one day.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 200)]
        public List<CspCustomerProfileOut> GetCspCustomerProfilesOfUser(string subscriptionId, string wapUserId)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            var customerList = new List<CspCustomerProfileOut>();
          
            // Collects WAP subscription ids from two sources: the user's eligible co-admin
            // subscriptions, then the subscriptions the user administers that are not deleted. A
            // subscription found in both is queried twice, and its customers appear twice in the
            // result.
            var subList = new List<string>();
            var uAndBsubs = _subService.GetUAndBCoAdminSubscriptions(wapUserId);
            var uAndBCoAdminSubs = _subService.GetEligibleCoAdminSubsForTenant(uAndBsubs).Select(s => s.SubscriptionID).ToList();
            subList.AddRange(uAndBCoAdminSubs);

            // The repository is disposed at the end of this block, so AddRange must enumerate the
            // query inside it.
            using (var db = RepoFactory.Create())
            {
                var clientUserSubIds = db.GetSubscriptions(s => s.AdminId == wapUserId && s.IsDeleted == false)
                .Select(s => s.SubscriptionId);
                subList.AddRange(clientUserSubIds);
            }

            // Makes one provider call per subscription, in list order, and concatenates the
            // results, so an empty id list yields an empty list.
            foreach (string extSubId in subList)
            {
                var customers = _cspServiceProvider.GetCustomersForSubscription(extSubId);
                customerList.AddRange(customers);
            }
            return customerList;
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public CspCustomerProfileOut GetCspCustomerProfileForSubscription(string wapUserId, string subscriptionId)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            return _cspServiceProvider.GetCspCustomerProfileForSubscription(wapUserId, subscriptionId);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public List<CspCustomerProfileOut> GetCspCustomersForSubscription(string subscriptionId)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            return _cspServiceProvider.GetCustomersForSubscription(subscriptionId);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public CspCustomerProfileAndInsightsOut GetCspCustomersForSubscriptionWithInsighsts(string subscriptionId)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            return _cspServiceProvider.GetCspCustomersForSubscriptionWithInsighsts(subscriptionId);
        }

        /// <summary>
        /// A POST because the subscription id list arrives in the body. The customers of each
        /// listed id are appended in list order.
        /// </summary>
        [HttpPost]
        [CacheOutput(ServerTimeSpan = 600)]
        public List<CspCustomerProfileOut> GetCspCustomersForSubscriptionList(string subscriptionId, List<string> subscriptionIdList)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            var customerList = new List<CspCustomerProfileOut>();
           
            foreach (var extSubId in subscriptionIdList)
            {
                var customers = _cspServiceProvider.GetCustomersForSubscription(extSubId);
                customerList.AddRange(customers);
            }
            return customerList;
        }

        /// <summary>
        /// After the POST succeeds, InvalidateCacheOutput clears the cached results of the named
        /// actions of this controller, so the next customer or user read goes back to the provider.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("GetCspCustomer")]
        [InvalidateCacheOutput("GetCspCustomersForSubscription")]
        [InvalidateCacheOutput("GetCspCustomersForSubscriptionList")]
        [InvalidateCacheOutput("GetCspUsers")]
        [CacheOutput(ServerTimeSpan = 600)]
        public CspCustomerUserOut CreateCspCustomerUser(string subscriptionId, [System.Web.Http.FromBody] CspCustomerUserIn customerUser)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            return _cspServiceProvider.CreateCustomerUser(customerUser);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public async Task<List<CspCustomerUserOut>> GetCspUsers(string subscriptionId, string customerId)
        {
            // Uses the customer-level check: the subscription must share an admin with the
            // subscription that owns customerId.
            CspSubscriptionHasPermission(subscriptionId, customerId);
            return await _cspServiceProvider.GetCustomerUsers(subscriptionId, customerId);
        }

        [HttpPost]
        public CspCustomerUserOut UpdateCspCustomerUser(string subscriptionId, [System.Web.Http.FromBody] CspCustomerUserIn customerUser)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            return _cspServiceProvider.UpdateCustomerUser(customerUser);
        }

        [HttpGet]
        public async Task<bool> IsCspDomainAvailable(string subscriptionId, string domainPrefix)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            return await _cspServiceProvider.IsDomainAvailable(domainPrefix);
        }

        [HttpGet]
        public bool HasCspCustomerProfile(string subscriptionId, string userId)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            return _cspServiceProvider.HasCustomerProfile(subscriptionId, userId);
        }

        [HttpGet]
        public bool IsUserAllowedToDeleteCspCustomerProfile(string subscriptionId, string userId)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            return _cspServiceProvider.IsUserAllowedToDeleteCustomerProfile(subscriptionId, userId);
        }

        /// <summary>
        /// Cached for a day, so offer changes at the provider can take up to a day to show through
        /// this action.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 86400)]
        public async Task<List<CspOfferOut>> GetCspOffers(string subscriptionId)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            return await _cspServiceProvider.GetOffersOut(subscriptionId);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 86400)]
        public List<CspOfferOut> GetCspOffersFromDb(string subscriptionId)
        {
            // subscriptionId serves only the access check; the provider's stored offers are
            // returned without filtering by subscription.
            AssertSubscriptionHasPermission(subscriptionId);
            return _cspServiceProvider.GetOffersOutFromDb();
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public async Task<List<CspOfferOut>> GetCspAddOnOffersByOfferId(string subscriptionId, string offerId)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            return await _cspServiceProvider.GetAddOnOffersByOfferId(offerId);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetCspCustomer")]
        [InvalidateCacheOutput("GetCspCustomersForSubscription")]
        [InvalidateCacheOutput("GetCspCustomersForSubscriptionList")]
        [CacheOutput(ServerTimeSpan = 600)]
        public async Task<CspCustomerIn> CreateCspCustomer(string subscriptionId, [System.Web.Http.FromBody] CspCustomerIn customerIn)
        {
            AssertSubscriptionHasPermission(subscriptionId);
            var retVal = await _cspServiceProvider.CreateCustomer(customerIn);
            //Nullify the user credentials to the front end,so that hacking not possible
            retVal.UserCredentials = null;
            return retVal;
        }

        [HttpPost]
        [InvalidateCacheOutput("GetCspCustomer")]
        [InvalidateCacheOutput("GetCspCustomersForSubscription")]
        [InvalidateCacheOutput("GetCspCustomersForSubscriptionList")]
        [CacheOutput(ServerTimeSpan = 600)]
        public Task<CspCustomerOut> AddExistingCspCustomer([System.Web.Http.FromBody] CspCustomerIn customerIn)
        {

            return _cspServiceProvider.AddExistingCustomer(customerIn);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public List<CspSubscriptionOut> GetCspCustomerSubscriptions(string subscriptionId, string customerTenantId)
        {
            CspSubscriptionHasPermission(subscriptionId, customerTenantId);
            return _cspServiceProvider.GetCustomerSubscriptions(customerTenantId, subscriptionId);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetCspCustomerSubscriptions")]
        [CacheOutput(ServerTimeSpan = 600)]
        public async Task<CspSubscriptionOut> GetCspSubscriptionAddOns(string subscriptionId, [System.Web.Http.FromBody] CspSubscriptionIn subscriptionIn, [FromUri]bool isPurchased)
        {
            CspSubscriptionHasPermission(subscriptionId, subscriptionIn.CustomerTenantId);
            return await _cspServiceProvider.GetSubscriptionAddOns(subscriptionId, subscriptionIn, isPurchased);
        }

        /// <summary>
        /// Cached for five minutes, and cleared by CspUserLicenseUpdate so that a license change
        /// shows on the next read.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 300)]
        public async Task<CspCustomerUserLicenseInfo> GetCustomerLicenseDetails(string subscriptionId, string customerTenantId, string customerUserId)
        {
            CspSubscriptionHasPermission(subscriptionId, customerTenantId);
            return await _cspServiceProvider.GetCustomerLicenseDetails(subscriptionId, customerTenantId, customerUserId);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetCspCustomerSubscriptions")]
        public async Task<CspOrderOut> CreateCspSubscriptionWithAddOns(string subscriptionId, [System.Web.Http.FromBody] List<CspOrderIn> subscriptionAddOnOrderIn)
        {
            // Expects one base order (IsAddOn false) plus any number of add-on orders. The first
            // non-add-on entry is the base, and any further non-add-on entries are ignored. With
            // no base entry, subscriptionOrderIn is null and reading its ReferenceCustomerId
            // throws before anything is created.
            var subscriptionOrderIn = subscriptionAddOnOrderIn.FirstOrDefault(x=>!x.IsAddOn);
            var addOnOrderIn = subscriptionAddOnOrderIn.Where(x=>x.IsAddOn).ToList();
            CspSubscriptionHasPermission(subscriptionId, subscriptionOrderIn.ReferenceCustomerId);
            // The base subscription is created outside the try, so a failure here reaches the
            // caller; everything after it is best-effort.
            var orderOut = await _cspServiceProvider.CreateSubscription(subscriptionOrderIn);
            try
            {
                await QueueCspSubscriptionCreateOperationTemplate(subscriptionId, subscriptionOrderIn, orderOut);

                // Add-ons need the id of the new base subscription, found by listing the
                // customer's subscriptions from this order; the first one becomes the parent of
                // every add-on. Example: if order O yields subscription S, each add-on gets
                // ParentSubscriptionId S and is created in turn.
                if (addOnOrderIn.Count > 0)
                {
                    var parentSubscription = _cspServiceProvider.GetCustomerSubscriptionsByOrder(subscriptionOrderIn.ReferenceCustomerId, orderOut.Id);
                    if (parentSubscription.Count > 0)
                    {
                        foreach (var addOnOrder in addOnOrderIn)
                        {
                            addOnOrder.ParentSubscriptionId = parentSubscription[0].Id;
                            await _cspServiceProvider.CreateAddOnSubscription(addOnOrder);
                        }
                    }
                    else
                    {
                        // Thrown inside the try, so unless it is treated as fatal it is only
                        // logged, and the base order is still returned to the caller.
                        throw new Exception("Parent Subscription not found for purchasing Add-Ons");
                    }
                }
            }
            catch (Exception ex)
            {
                // Fatal exceptions are logged and rethrown. All others, including a failed add-on
                // purchase, are logged and swallowed, so the caller gets orderOut even if queuing
                // or some add-ons failed. Add-ons created before a failure stay created.
                if (ExceptionExtensions.IsFatal(ex))
                {
                    Log.WriteError("TenantCspController.CreateCspSubscription.QueueCspSubscriptionCreateOperationTemplate", ex.ToString());
                    throw;
                }
                Log.WriteError("TenantCspController.CreateCspSubscription.QueueCspSubscriptionCreateOperationTemplate", ex.ToString());
            }
            return orderOut;
        }

        [HttpPost]
        [InvalidateCacheOutput("GetCspCustomerSubscriptions")]
        public async Task<CspOrderOut> CreateCspSubscription(string subscriptionId, [System.Web.Http.FromBody] CspOrderIn orderIn)
        {
            // Same flow as above without add-ons: a failure to create the subscription propagates,
            // while queuing failures other than fatal ones are only logged.
            CspSubscriptionHasPermission(subscriptionId, orderIn.ReferenceCustomerId);
            var orderOut = await _cspServiceProvider.CreateSubscription(orderIn);
            try
            {
                await QueueCspSubscriptionCreateOperationTemplate(subscriptionId, orderIn, orderOut);
            }
            catch (Exception ex)
            {
                if (ExceptionExtensions.IsFatal(ex))
                    throw;
                Log.WriteError("TenantCspController.CreateCspSubscription.QueueCspSubscriptionCreateOperationTemplate", ex.ToString());
            }
            return orderOut;
        }

        /// <summary>
        /// Turns a completed order into deployment records, one for each customer subscription the
        /// order produced. It returns without touching anything unless the app setting enables it.
        /// </summary>
        private async Task QueueCspSubscriptionCreateOperationTemplate(string subscriptionId, CspOrderIn orderIn, CspOrderOut orderOut)
        {
            using (var context = this.RepoFactory.Create())
            {
                if (IsRunCspSubscriptionCrudTemplates(context) == false)
                {
                    return;
                }
                string operation = "Create";
                // The template file is looked up by name in both folders under the application
                // base, together with the subscription's pricing profile.
                string[] templatespaths = new string[] { "Templates", "bin\\Templates" };
                string appBase = AppDomain.CurrentDomain.BaseDirectory;
                string opName = operation + "CspSubscriptionTemplate.json";
                ISubscriptionData sd = context.GetSubscriptionById(subscriptionId);
                string PricingProfileId = sd.PricingProfileId.ToString();
                // When no template file is found, both the name and the pricing profile are passed
                // to the template constructor as null.
                if (Utils.GetOperationTemplateFromFile(opName, appBase, templatespaths, PricingProfileId) == null)
                {
                    opName = null;
                    PricingProfileId = null;
                }
                CspCustomerProfileOut profile = ((ICspRepository)context).GetCustomerProfile(subscriptionId, orderIn.ReferenceCustomerId);
                // One order can yield several subscriptions, and each gets its own deployment
                // record.
                List<CspSubscriptionOut> customerSubs = _cspServiceProvider.GetCustomerSubscriptionsByOrder(orderIn.ReferenceCustomerId, orderOut.Id);
                CspSettings cspSettings = ManagedApiServiceProvider.GetCspSettings(context);
                foreach (CspSubscriptionOut customerSub in customerSubs)
                {
                    // The operation string goes both to the constructor and to
                    // CspSubscriptionOperation, and the admin credentials come from the stored CSP
                    // settings. IsAzureSubscription is true only when the offer id equals the
                    // fixed offer constant, compared ignoring case.
                    CspSubscriptionCrudTemplate template = new CspSubscriptionCrudTemplate(operation, PricingProfileId, opName)
                    {
                        SubscriptionId = subscriptionId,
                        CspSubscriptionOperation = operation,
                        CspCustomerSubscriptionId = customerSub.Id,
                        CspOfferId = customerSub.OfferId,
                        CspCustomerTenantId = profile.TenantId,
                        CspAdminUserName = cspSettings.UserName,
                        CspAdminPassword = cspSettings.Password,
                        Admin = sd.AdminId,
                        IsAzureSubscription = customerSub.OfferId.EqualsIgnoreCaseInvarientCulture("MS-AZR-0146P")
                    };
                    template.Name = "CspSubscriptionCrud";
                    template.AzureConnectApplicationPassword = "<AZURE_CONNECT_APPLICATION_PASSWORD>";
                    // Built from the customer profile's domain, so each customer tenant gets its
                    // own application id URL.
                    template.AzureConnectApplicationIdUrl = "https://" + profile.Domain + "/csp/selbelix/azureconnect";
                    template.AzureConnectApplicationHomePageUrl = "https://www.vendor.example/csp/azureconnect";
                    template.AzureConnectApplicationName = "CSP Azure Management DO NOT DELETE";
                    DeploymentData deployment = new DeploymentData(template.GetDeploymentData());
                    ((IOperationsDBContext)context).Deployments.Add(deployment);
                    // Saved once per iteration, so records saved before a later failure remain.
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns false when the setting is missing or when bool.TryParse rejects its value; only
        /// a value such as true or True turns it on.
        /// </summary>
        private bool IsRunCspSubscriptionCrudTemplates(ISelbeLixBillingRepository context)
        {
            bool isRunCspSubscriptionCrudTemplates = false;
            var isRunCspSubscriptionCrudTemplatesAppKeyValue = context.GetAppSetting("Csp", "IsInvokeCspSubscriptionCrudTemplates");
            if (isRunCspSubscriptionCrudTemplatesAppKeyValue != null)
            {
                bool.TryParse(isRunCspSubscriptionCrudTemplatesAppKeyValue.Value, out isRunCspSubscriptionCrudTemplates);
            }
            return isRunCspSubscriptionCrudTemplates;
        }

        [HttpPost]
        [InvalidateCacheOutput("GetCspCustomerSubscriptions")]
        public async Task<CspSubscriptionOut> UpdateCspSubscription(string subscriptionId, [System.Web.Http.FromBody] CspSubscriptionIn subscriptionIn)
        {
            CspSubscriptionHasPermission(subscriptionId, subscriptionIn.CustomerTenantId);
            return await _cspServiceProvider.UpdateCspSubscription(subscriptionIn);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetCspCustomerSubscriptions")]
        public async Task<CspOrderOut> CreateCspAddOnSubscription(string subscriptionId, [System.Web.Http.FromBody] CspOrderIn orderIn)
        {
            CspSubscriptionHasPermission(subscriptionId, orderIn.ReferenceCustomerId);
            return await _cspServiceProvider.CreateAddOnSubscription(orderIn);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetCspCustomerSubscriptions")]
        public async Task<CspAddonSubscriptionOut> UpdateCspAddOnQuantity(string subscriptionId, [System.Web.Http.FromBody] CspSubscriptionIn subscriptionIn)
        {
            CspSubscriptionHasPermission(subscriptionId, subscriptionIn.CustomerTenantId);
            return await _cspServiceProvider.UpdateAddOnQuantity(subscriptionId, subscriptionIn);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetCspCustomerSubscriptions")]
        public async Task<CspSubscriptionOut> UpgradeCspSubscription(string subscriptionId, [System.Web.Http.FromBody] CspSubscriptionIn subscriptionIn)
        {
            CspSubscriptionHasPermission(subscriptionId, subscriptionIn.CustomerTenantId);
            return await _cspServiceProvider.UpgradeSubscription(subscriptionIn);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetCustomerLicenseDetails")]
        public async Task<bool> CspUserLicenseUpdate(string subscriptionId, string customerId, string userId, [System.Web.Http.FromBody] CspLicenseIn input)
        {
            CspSubscriptionHasPermission(subscriptionId, customerId);
            return await _cspServiceProvider.CspUserLicenseUpdate(customerId, userId, input);
        }

        /// <summary>
        /// A GET that deletes. It clears the profile, customer list, user and subscription caches
        /// so that a deleted customer is not served from cache.
        /// </summary>
        [HttpGet]
        [InvalidateCacheOutput("GetCspCustomerProfilesOfUser")]
        [InvalidateCacheOutput("GetCspCustomersForSubscription")]
        [InvalidateCacheOutput("GetCspCustomersForSubscriptionList")]
        [InvalidateCacheOutput("GetCspUsers")]
        [InvalidateCacheOutput("GetCspCustomerSubscriptions")]
        public async Task<bool> DeleteCustomerProfile(string subscriptionId, string customerTenantId)
        {
            CspSubscriptionHasPermission(subscriptionId, customerTenantId);
            return await _cspServiceProvider.DeleteCustomerProfile(customerTenantId);
        }

        [HttpGet]
        [InvalidateCacheOutput("GetCspCustomerSubscriptions")]
        public async Task<CspSubscriptionOut> UpdateCspSubscriptionStatus(string customerId, string offerSubscriptionId, CspSubscriptionStatusEnum status)
        {
            var response = new CspSubscriptionOut();
            // Only Active and Suspended lead to a provider call; any other status returns an empty
            // CspSubscriptionOut and changes nothing.
            switch (status)
            {
                case CspSubscriptionStatusEnum.Active:
                    response = await _cspServiceProvider.ReactivateOfferSubscription(customerId, offerSubscriptionId);
                    break;
                case CspSubscriptionStatusEnum.Suspended:
                    response = await _cspServiceProvider.SuspendOfferSubscription(customerId, offerSubscriptionId);
                    break;
            }
            return response;
        }

        [HttpGet]
        public MarketDetails GetCspMarketDetails()
        {
            // Takes no subscription id and returns the provider's market details directly.
            return _cspServiceProvider.GetCspMarketDetails();
        }

        #region Private Methods

        /// <summary>
        /// Grants access only when exactly one billing subscription has this id; zero matches and
        /// duplicates both throw Access Denied.
        /// </summary>
        private void AssertSubscriptionHasPermission(string wapSubId)
        {
            var db = GetBillingDbContext();
            int wapSubIdCount = db.Subscriptions.Count(s => s.SubscriptionId == wapSubId);
            if (wapSubIdCount != 1)
                throw new SelbeLixOpError("Access Denied");
        }

        /// <summary>
        /// Finds the subscription that owns the CSP customer, takes that subscription's admin, and
        /// requires wapSubId to be a subscription with the same admin. Example: customer C belongs
        /// to S2, whose admin is A; a request with S1 administered by A passes, while S1
        /// administered by B throws Access Denied.
        /// </summary>
        private void CspSubscriptionHasPermission(string wapSubId, string customerId)
        {
            var db = GetBillingDbContext();
            // If no profile matches customerId, FirstOrDefault yields null, and reading
            // SubscriptionId throws a NullReferenceException rather than Access Denied.
            var subIdOfCustomer = db.CustomerProfile.FirstOrDefault(c => c.CustomerId == customerId).SubscriptionId;
            // The owning admin is looked up as a subquery inside a single count query, and the
            // count must be exactly one for access to be granted.
            int wapSubIdCount = db.Subscriptions.Where(s => s.SubscriptionId == wapSubId && s.AdminId == db.Subscriptions.Where(s1 => s1.SubscriptionId == subIdOfCustomer).Select(s1 => s1.AdminId).FirstOrDefault()).Count();
            if (wapSubIdCount != 1)
                throw new SelbeLixOpError("Access Denied");
        }

        #endregion

    }
}
