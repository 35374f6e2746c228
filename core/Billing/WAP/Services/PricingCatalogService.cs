/*
 * Combines billing-repository data with WAP host data to build pricing catalogs, metered pricing
 * lists and add-on purchase details. Each method opens its own repository from the injected
 * factory in a using block and disposes it before returning, so no repository is shared between
 * calls. When the build is WAP, the constructor initializes the WAP admin helper from all app
 * settings before any method here reads it through GetWAPHelper. Settings lookups fall back to
 * fixed defaults when a row is missing. Host failures are logged with the full exception and
 * rethrown as SelbeLixOpError carrying only the short message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.Contracts;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.API;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.Billing.WAP.Settings;
using Constants = SelbeLix.WAP.Billing.Common.Settings.Constants;
using SelbeLix.WAP.Common;
using Microsoft.WindowsAzure.Management.Models;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;

namespace SelbeLix.Billing.WAP.Services
{
    /// <summary>
    /// Holds no state besides the repository factory, so each call reads current data rather than
    /// cached values.
    /// </summary>
    internal class PricingCatalogService
    {
        /// <summary>
        /// Also cast to IOperationsDBContextFactory in HasVacSubscription, so the injected object
        /// must implement that interface too, or that call throws InvalidCastException.
        /// </summary>
        private readonly ISelbeLixBillingRepositoryFactory _factory;

        public PricingCatalogService(ISelbeLixBillingRepositoryFactory factory)
        {
           _factory = factory;

            // Non-WAP builds skip helper initialization entirely.
            if (BillingBuildConfigurationHelper.IsWap())
            {
                InitWAPAdminHelper();
            }
        }

        private void InitWAPAdminHelper()
        {
            IList<IAppSettingData> appSettings;
            // The settings are materialized with ToList inside the using block so the list is
            // still readable after the repository is disposed.
            using (var repo = _factory.Create())
            {
                appSettings = repo.GetAppSettings().ToList();
                
            }
            WAPAdminHelper.InitWAPHelper(new CoreSettings(new SettingsReader(appSettings)));
        }

        /// <summary>
        /// Reads MiscSettings/PriceCatalogsTheme and returns "SimplePriceCatalog.html" when the row
        /// is absent.
        /// </summary>
        public string GetPriceCatalogsTheme()
        {
            using (var repo = _factory.Create())
            {
                var settingData = repo.GetAppSetting("MiscSettings",
                    "PriceCatalogsTheme");

                return settingData != null ? settingData.Value : "SimplePriceCatalog.html";
            }
        }

        /// <summary>
        /// Same pattern as the theme lookup, with "GridAndTiles" as the default when the row is
        /// absent.
        /// </summary>
        public string GetPriceCatalogsViewOptions()
        {
            using (var repo = _factory.Create())
            {
                var settingData = repo.GetAppSetting("MiscSettings",
                    "PriceCatalogsViewOptions");

                return settingData != null ? settingData.Value : "GridAndTiles";
            }
        }

        public int GetAddOnPurchaseLimit()
        {
            using (var repo = _factory.Create())
            {
                var settingData = repo.GetAppSetting("MiscSettings",
                    "MaximumPurchaseLimitForAddOnAtAnInstance");
                
                // A missing row yields 5; a present row is parsed with TryParseInt, which is
                // passed 0 as its fallback argument.
                return settingData != null ? settingData.Value.TryParseInt(0) : 5;
            }
        }

        public PricingCatalogSettings GetPricingCatalogSettings()
        {
            using (var repo = _factory.Create())
            {
                // ToList runs before the repository is disposed, so PricingCatalogSettings
                // receives a fully loaded list.
                return new PricingCatalogSettings(new SettingsReader(repo.GetAppSettings().ToList()));
            }
        }

        /// <summary>
        /// Looks up the given key under the TaxRate section and returns null, not a default, when
        /// no row exists.
        /// </summary>
        public string GetTaxRateSetting(string key)
		{
			using (var repo = _factory.Create())
			{
				var settingData = repo.GetAppSetting("TaxRate", key);

				return settingData != null ? settingData.Value : null;
			}
		}

        /// <summary>
        /// Pairs each pricing profile with each requested public plan whose PricingProfileId quota
        /// names that profile. Output follows profile sequence order first, then planIds order, so
        /// duplicate plan ids give duplicate catalogs. Example: profiles in sequence [7, 3] and
        /// planIds [A→3, B→7] yield [B, A].
        /// </summary>
        public async Task<IEnumerable<PricingCatalog>> ListPricingCatalog(List<string> planIds)
        {
            try
            {
                var serviceName = Constants.RegisteredServiceName;
                var quotaName = "PricingProfileId";

                using (var db = _factory.Create())
                {
                    var result = new List<PricingCatalog>();
                    // All public plans are fetched once before the loops and then searched in
                    // memory for each plan id.
                    var wapplans = await WAPAdminHelper.GetWAPHelper().GetAllPublicPlans();
                    
                    foreach (var pricing in db.GetPricingProfilesBySequenceNumber())
                    {
                        foreach (var planId in planIds)
                        {
                            var plan = wapplans.FirstOrDefault(pl => pl.Id == planId);

                            // Ids absent from the public plan list are skipped, as is any plan
                            // whose display name is "billingonly" in any letter case.
                            if (plan == null || plan.DisplayName.ToLowerInvariant() == "billingonly")
                                continue;

                            // The profile id is read from the plan's quota for the registered
                            // service; TryParseInt is passed 0 as its fallback.
                            var profileId = WAPAdminHelper.GetPlanProfileId(serviceName, quotaName, plan).TryParseInt(0);

                            // A null entry from the profile sequence is logged, together with the
                            // plan name, and skipped rather than failing the whole list.
                            if (pricing == null)
                            {
                                var message =
                                    string.Format(
                                        "Pricing Profile with Id '{0}' is not found. Plan: {1}",
                                        profileId, plan.DisplayName);
                                Log.WriteError(GetType().Name, message);
                                continue;
                            }
                            
                            // Profiles without a catalog name never produce an entry, even when
                            // the id matches.
                            if (string.IsNullOrEmpty(pricing.CatalogName) || pricing.Id != profileId)
                                continue;

                            var pricingProfile = new PricingProfile(pricing);
                            // PlanSettings comes from the first service quota for the registered
                            // service. If a plan has none, FirstOrDefault returns null and reading
                            // Settings throws, which the catch below wraps.
                            var priceCatalog = new PricingCatalog(plan)
                            {
                                ProfileId = profileId,
                                PricingProfile = pricingProfile,
                                InvitationCode = plan.InvitationCode,
                                PlanSettings =
                                    plan.ServiceQuotas.FirstOrDefault(
                                        x => x.ServiceName.Equals(Constants.RegisteredServiceName))
                                        .Settings.ToDictionary(k => k.Key, k => k.Value),
                            };

                            result.Add(priceCatalog);
                        }
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                // The thrown error carries only ex.Message; the stack trace appears only in the
                // logged finalMessage.
                var message = string.Format("Exception when fetching Pricing Catalog from host.\nException:\n{0}",
                    ex.Message);
                var finalMessage = string.Format("{0}\nFull Exception:\n{1}", message, ex);
                Log.WriteError(GetType().Name, finalMessage);
                throw new SelbeLixOpError(message);
            }
        }

		/// <summary>
		/// Keeps the public add-ons that carry a PricingProfileId quota value for the registered
		/// service, so add-ons not tied to billing are dropped.
		/// </summary>
		public async Task<List<PlanAddOn>> ListAllPublicBillingAddOns()
        {
            try
            {
                var serviceName = Constants.RegisteredServiceName;
                var quotaName = "PricingProfileId";

                var billingAddOns = new List<PlanAddOn>();
                var addOns = await WAPAdminHelper.GetWAPHelper().GetAllPublicAddOns();
                foreach (var addOn in addOns)
                {
                    // A null quota means the add-on has no pricing profile setting for this
                    // service.
                    var quota = WAPAdminHelper.GetAddOnQuotaValue(serviceName, quotaName, addOn);

                    if (quota != null)
                    {
                        billingAddOns.Add(addOn);
                    }
                }

                return billingAddOns;
            }
            catch (Exception ex)
            {
                var message = string.Format("Exception when fetching Add-On details from host.\nException:\n{0}",
                    ex.Message);
                var finalMessage = string.Format("{0}\nFull Exception:\n{1}", message, ex);
                Log.WriteError(GetType().Name, finalMessage);
                throw new SelbeLixOpError(message);
            }
        }

        /// <summary>
        /// Returns private billing add-on ids trimmed and lower-cased, the form
        /// ListMeteredPricingData compares against.
        /// </summary>
        public List<string> ListAllPrivateBillingAddOns()
        {
            try
            {
                var serviceName = Constants.RegisteredServiceName;
                var quotaName = "PricingProfileId";

                var privateAddOns = new List<string>();
                // The wait is capped at five seconds, but reading Result afterwards blocks until
                // the task finishes anyway. A failed task surfaces as an AggregateException, which
                // is wrapped into SelbeLixOpError below.
                var listTask = WAPAdminHelper.GetWAPHelper().GetAdminClient().ListAddOnsAsync(false);
                listTask.Wait(TimeSpan.FromSeconds(5));
                // ListAddOnsAsync is called with false, and the State filter then keeps only
                // private add-ons.
                var addOns = listTask.Result.Where(s => s.State == PlanState.Private).ToList();

                foreach (var addOn in addOns)
                {
                    var quota = WAPAdminHelper.GetAddOnQuotaValue(serviceName, quotaName, addOn);

                    if (quota != null)
                    {
                        // Normalizing here matches the Trim().ToLowerInvariant() applied to
                        // metered resource names in ListMeteredPricingData.
                        privateAddOns.Add(addOn.Id.Trim().ToLowerInvariant());
                    }
                }

                return privateAddOns;
            }
            catch (Exception ex)
            {
                var message = string.Format("Exception when fetching Private Add-On details from host.\nException:\n{0}",
                    ex.Message);
                var finalMessage = string.Format("{0}\nFull Exception:\n{1}", message, ex);
                Log.WriteError(GetType().Name, finalMessage);
                throw new SelbeLixOpError(message);
            }
        }

        /// <summary>
        /// The first element is always the subscription's own profile id, followed by any base
        /// profile ids mapped to it.
        /// </summary>
        public List<int> GetPricingProfileBySubscriptionId(string subscriptionId)
        {
            using (var repo = _factory.Create())
            {
                var priceProfileIds = new List<int>();
                var pricingProfile = repo.GetPricingProfileBySubscriptionId(subscriptionId);
                priceProfileIds.Add(pricingProfile.Id);
                var profileMappings = repo.GetBaseProfileMappingsForId(pricingProfile.Id);
                priceProfileIds.AddRange(profileMappings);

                return priceProfileIds;
            }
        }

        public List<IMeteredResourcePricingData> GetMeterPricingForSubscription(string subscriptionId)
        {
            using (var repo = _factory.Create())
            {
                // Distinct pricing-data ids come from the subscription's monthly records. Example:
                // records referencing 4, 4 and 9 lead to two lookups.
                var ids = repo.GetBillingMonthlyRecords(m => m.SubscriptionId == subscriptionId)
                    .Select(i => i.MeteredResourcePricingDataId)
                    .Distinct();
                var result = new List<IMeteredResourcePricingData>();
                // ToList completes the id query before the per-id GetMeteredPricingData calls run
                // on the same repository.
                foreach (var id in ids.ToList())
                {
                    result.Add(repo.GetMeteredPricingData(id));
                }
                return result;
            }
        }

        /// <summary>
        /// Returns collection-enabled pricing rows for one profile. On WAP deployments it also
        /// removes rows named after private billing add-ons. Example: with private list ["backup"],
        /// a row named " Backup " is trimmed, lower-cased and removed.
        /// </summary>
        public IEnumerable<IMeteredResourcePricingData> ListMeteredPricingData(int pricingProfileId)
        {
            var privateAddOns = new List<string>();
            // This uses RPSettingsService.IsWapDeployment rather than the constructor's build
            // check; when it is false, no host call is made and the list stays empty.
            if(RPSettingsService.IsWapDeployment())
            {
                privateAddOns = ListAllPrivateBillingAddOns();
            }
            using (var repo = _factory.Create())
            {
                // Rows are filtered again by profile id in memory, so only rows of the requested
                // profile are returned.
                var result = repo.ListMeteredPricingData(pricingProfileId)
                    .Where(mrp => mrp.PricingProfileId == pricingProfileId && mrp.IsCollectionEnabled).ToList();
                
                // An empty private list means nothing to exclude, so the unfiltered list is
                // returned as is.
                if (privateAddOns.Count == 0)
                {
                    return result;
                }

                result = result.Where(mrp => !privateAddOns.Contains(mrp.MeteredResourceName.Trim().ToLowerInvariant())).ToList();
                return result;
            }
        }

        /// <summary>
        /// Creates a subscription through the WAP helper and returns only its new subscription id.
        /// </summary>
        public async Task<ClientSubscription> CreateNewSubscription(string clientEmail, string planId, string subscriptionFriendlyName = null, string invitationCode = null)
        {
            try
            {
                var wapHelper = WAPAdminHelper.GetWAPHelper();

                // Both checks must be true; when HasVacSubscription is false, the short-circuit
                // skips the second database query.
                var isTenantExists = HasVacSubscription(clientEmail) && IsMappedWithWAPTenant(clientEmail);
                var opResult = await wapHelper.CreateSubscription(clientEmail, planId, subscriptionFriendlyName, invitationCode, isTenantExists);
                if (!opResult.IsSuccess)
                {
                    // A failed result becomes a plain Exception so the catch below reports it with
                    // the same wording as other failures.
                    throw new Exception(opResult.Message);
                }

                // An unsuccessful result throws above and is rethrown as SelbeLixOpError. If
                // Result is not an AdminSubscription, the `as` cast yields null and reading
                // SubscriptionID throws, which is wrapped the same way.
                var adminSubscription = opResult.Result as AdminSubscription;

                return new ClientSubscription()
                {
                    SubscriptionId = adminSubscription.SubscriptionID
                };

            }
            catch (Exception ex)
            {
                // Unlike the other catch blocks, this one does not log, and the original exception
                // is not attached to the thrown error.
                throw new SelbeLixOpError(string.Format("Error creating a new subscription. Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// True only when some completed operation exists on a deployment named "VAC - Tenant Add"
        /// owned by this email.
        /// </summary>
        private bool HasVacSubscription(string clientEmail)
        {
            using (var db = ((IOperationsDBContextFactory)_factory).Create())
            {
                return db.Operations.Any(o => o.Deployment.OwnerEmailId == clientEmail &&
                                                      o.Deployment.DeploymentName == "VAC - Tenant Add" &&
                                                      o.ExecutionStatus == OperationExecutionStatus.Completed);
            }
        }
        /// <summary>
        /// True when any subscription of the user has a property with key "VacService"; the ids are
        /// loaded into a list first and then used as the Contains filter.
        /// </summary>
        private bool IsMappedWithWAPTenant(string clientEmail)
        {
            using (var db = _factory.Create())
            {
                var subscriptions = db.GetSubscriptionIdsOfUser(clientEmail).ToList();
                return
                    db.GetSubscriptionProperties(
                        s => subscriptions.Contains(s.SubscriptionId) &&
                             s.Key.Equals("VacService")).Any();
            }
        }

        /// <summary>
        /// Passes the admin id to GetSubscriptionIdsOfUser and returns its sequence directly.
        /// </summary>
        public IEnumerable<string> ListTenantSubscriptionIds(string adminId)
        {
            using (var db = _factory.Create())
            {
                return db.GetSubscriptionIdsOfUser(adminId);
            }
        }

        /// <summary>
        /// SaveChanges must run before the using block ends, or the status update made by
        /// UpdateAddOnRequestStatus is not persisted.
        /// </summary>
        public void RetryAddOnPurchase(string subscriptionId, string addOnId)
        {
            using (var db = _factory.Create())
            {
                db.UpdateAddOnRequestStatus(subscriptionId, addOnId);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Stamps the request as Paid and adds the same object purchaseCount times, so every list
        /// entry references one instance. A count of zero or less passes an empty list. The method
        /// has no await, so it runs synchronously.
        /// </summary>
        public async Task RequestToSubscribeAddOn(IAddOnRequestStatusData requestIn, int purchaseCount)
        {
            using (var db = _factory.Create())
            {
                var requestList = new List<IAddOnRequestStatusData>();
                // The created and updated times come from two separate UtcNow reads, so they can
                // differ slightly.
                requestIn.CreatedTime = DateTime.UtcNow;
                requestIn.RequestStatus = AddOnStatusEnum.Paid;
                requestIn.UpdatedTime = DateTime.UtcNow;
                for (var i = 0; i < purchaseCount; i++)
                {
                    requestList.Add(requestIn);
                }
                db.AddAddOnPurchaseRequests(requestList);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Resolves the subscription's plan on the host, takes that plan's public add-ons,
        /// optionally filters them by name, then fills in prices, counts and limits from the
        /// repository, and finally sorts.
        /// </summary>
        public async Task<List<AddOnPurchaseDetails>> GetAddOnDetails(string subscriptionId, Query gridOptions)
        {
            string planId = null;
            try
            {
                var subscription = await WAPAdminHelper.GetWAPHelper().GetAdminSubscription(subscriptionId);
                planId = subscription.PlanId;
            }
            catch (Exception ex)
            {
                // Host lookups are logged and wrapped separately so the message says which step
                // failed.
                var mesage = "Error getting Plan Id for subscription: " + subscriptionId + ". Error: " + ex.Message;
                var finalMessage = string.Format("{0}\nFull Exception:\n{1}", mesage, ex);
                Log.WriteError(GetType().Name, finalMessage);
                throw new SelbeLixOpError(mesage);
            }

            var addOns = new List<PlanAddOn>();
            try
            {
				addOns = (await WAPAdminHelper.GetWAPHelper().GetAdminClient().GetPlanAsync(planId)).AddOns.Where(s => s.State == PlanState.Public).ToList();
            }
            catch (Exception ex)
            {
                var mesage = "Error getting Add-Ons for subscription: " + subscriptionId + ". Error: " + ex.Message;
                var finalMessage = string.Format("{0}\nFull Exception:\n{1}", mesage, ex);
                Log.WriteError(GetType().Name, finalMessage);
                throw new SelbeLixOpError(mesage);
            }
            var filterString = gridOptions != null ? gridOptions.Filter : null;

            // The filter is a case-insensitive substring match on DisplayName; a null or empty
            // filter keeps every add-on.
            if (gridOptions != null && !string.IsNullOrEmpty(filterString))
            {
                addOns = addOns.Where(a => a.DisplayName.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }

            // Read once before the loop, so every entry shares the same per-instance limit.
            var purchaseLimitAtAnInstance = GetAddOnPurchaseLimit();

            using (var repo = _factory.Create())
            {
                var subscription = repo.GetSubscriptionById(subscriptionId);
                // This reads PricingProfileId.Value, so a subscription with no pricing profile
                // throws InvalidOperationException. Unlike the WAP calls above, that exception is
                // not wrapped in SelbeLixOpError.
                var pricingProfileId = subscription.PricingProfileId.Value;
                var pricingProfile = repo.GetPricingProfileById(pricingProfileId);
                var addOnDetails = new List<AddOnPurchaseDetails>();

                foreach (var addOn in addOns)
                {
                    // GetAddOnFee opens its own repository for each add-on, separate from the repo
                    // used here.
                    var addOnFee = GetAddOnFee(pricingProfileId, addOn.Id);
                    var count = repo.GetAddOnsForSubscription(subscriptionId, addOn.Id);
                    // PurchaseLimit is MaxOccurrencesPerPlan minus the purchased count; for
                    // example, max 3 with 1 bought gives 2. A negative result is treated as
                    // unlimited by the sort. AddOnRequestStatus is queried with the same
                    // subscription id on every pass, so all entries get the same value.
                    addOnDetails.Add(new AddOnPurchaseDetails()
                    {
                        SubscriptionId = subscriptionId,
                        AddOnId = addOn.Id,
                        MonthlyPrice = addOnFee,
                        PricingProfileId = pricingProfileId,
                        PurchasedAddOnCount = count,
                        PurchaseLimitAtAnInstance = purchaseLimitAtAnInstance,
                        CurrencySymbol = pricingProfile.CurrencySymbol,
                        MaxOccurrencesPerPlan = addOn.MaxOccurrencesPerPlan,
                        PurchaseLimit = addOn.MaxOccurrencesPerPlan - count,
                        PlanName = subscription.PlanName,
                        DisplayName = addOn.DisplayName,
                        AddOnRequestStatus = GetSubscriptionAddOnsRequestStatus(subscriptionId).AddOnRequestStatus
                    });
                }

                var sortProperty = gridOptions != null ? gridOptions.SortProperty : null;
                var sortDirection = gridOptions != null ? gridOptions.SortDirection : null;
                // Sorting needs both a property and a direction. The direction is lower-cased, so
                // "Descending" works, and any value other than "descending" sorts ascending.
                if (gridOptions != null && !string.IsNullOrEmpty(sortProperty) && !string.IsNullOrEmpty(sortDirection))
                {
                    sortDirection = sortDirection.ToLowerInvariant();
                    addOnDetails = SortAddOnPurchaseList(addOnDetails, sortProperty, sortDirection);
                }

                return addOnDetails;
            }
        }

        /// <summary>
        /// Unknown sort properties fall through to sorting by DisplayName.
        /// </summary>
        private List<AddOnPurchaseDetails> SortAddOnPurchaseList(List<AddOnPurchaseDetails> addOnDetails, string sortProperty, string sortDirection)
        {
            //in case of sorting records those that qualify for unlimited purchase are sorted separately and then concatenated to the actual list.
            switch (sortProperty)
            {
                case "PlanName":
                    return sortDirection == "descending" ? addOnDetails.OrderByDescending(i => i.PlanName).ToList() : addOnDetails.OrderBy(i => i.PlanName).ToList();

                case "MaxOccurrencesPerPlan":
                    // Entries with a negative PurchaseLimit count as unlimited and are placed at
                    // one end rather than ordered by value.
                    var unlimitedAddOns = addOnDetails.Where(i => i.PurchaseLimit < 0).ToList();//record that qualify forunlimited purchase.

                    if (sortDirection == "descending")
                    {
                        // Unlimited entries lead a descending list. Entries whose PurchaseLimit is
                        // exactly 0 match neither filter and are left out for this sort key.
                        // Example: limits [2, -1, 5, 0] give [-1, 5, 2].
                        var addOnDetailsDes = addOnDetails.Where(i => i.PurchaseLimit > 0).OrderByDescending(i => i.PurchaseLimit).ToList();
                        unlimitedAddOns.AddRange(addOnDetailsDes);

                        return unlimitedAddOns;
                    }
                    else
                    {
                        // Ascending puts unlimited entries last; the same example gives [2, 5,
                        // -1].
                        var addOnDetailsAsc = addOnDetails.Where(i => i.PurchaseLimit > 0).OrderBy(i => i.PurchaseLimit).ToList();
                        addOnDetailsAsc.AddRange(unlimitedAddOns);

                        return addOnDetailsAsc;
                    }
                case "PurchasedAddOnCount":
                    return sortDirection == "descending" ?
                        addOnDetails.OrderByDescending(i => i.PurchasedAddOnCount).ToList() :
                        addOnDetails.OrderBy(i => i.PurchasedAddOnCount).ToList();

                case "AddOnRequestStatus":
                    return sortDirection == "descending" ?
                      addOnDetails.OrderByDescending(i => i.AddOnRequestStatus).ToList() :
                      addOnDetails.OrderBy(i => i.AddOnRequestStatus).ToList();

                default:
                    return sortDirection == "descending" ? addOnDetails.OrderByDescending(i => i.DisplayName).ToList() : addOnDetails.OrderBy(i => i.DisplayName).ToList();
            }
        }

        /// <summary>
        /// Matches the add-on id exactly against metered resource names and returns null when no
        /// row matches. SingleOrDefault throws InvalidOperationException when more than one row
        /// matches.
        /// </summary>
        private decimal? GetAddOnFee(int pricingProfileId, string addOnId)
        {
            using (var repo = _factory.Create())
            {
                var meteredResource = repo.ListMeteredPricingData(pricingProfileId).SingleOrDefault(mrp => mrp.MeteredResourceName == addOnId);

                return meteredResource == null ? null : (decimal?)meteredResource.MonthlyUnitPrice;
            }
        }

        /// <summary>
        /// Wraps the repository's status for the subscription in a response object without changing
        /// it.
        /// </summary>
        public SubscriptionAddOnsRequestStatus GetSubscriptionAddOnsRequestStatus(string subscriptionId)
        {
            using (var repo = _factory.Create())
            {
                var addOnRequestStatus = repo.GetSubscriptionAddOnsRequestStatus(subscriptionId);

                return new SubscriptionAddOnsRequestStatus
                {
                    AddOnRequestStatus = addOnRequestStatus
                };
            }
        }
    }
}
