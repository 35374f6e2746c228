/*
 * Holds per-database state for aggregation: a lazily built price cache, a subscription mapping
 * cache, the promotions flag, and a subscription-to-pricing-profile cache. The two lazy caches are
 * built once under _initLock with double-checked null tests. Each is filled in a temporary object
 * and then assigned whole, so readers never see a half-filled cache. Pricing profile lookups try
 * the cache, then the database, and in WAP deployments the WAP admin API last, which writes the
 * subscription back to the database. IsWapDeployment, set by InitializeSubscriptionCache, decides
 * whether lookups use and fill the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.WindowsAzure.Server.AdminManagement;

using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Pricing;
using SelbeLix.WAP.Common;

using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    internal class PerDbAggregatorAgentContext
    {
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;

        #region Common fields

        /// <summary>
        /// Both stay null until a property getter first builds them.
        /// </summary>
        private MeteredResourcePriceCache _priceCache;
        private SubscriptionMappingCache _subscriptionMappingCache;

        public IAgentManager AgentManager { get; set; }

        public bool IsPromotionsFeatureEnabled { get; set; }

        /// <summary>
        /// Denote WAP deployment vs MAS deployment. 
        /// </summary>
        public bool IsWapDeployment { get; set; }

        #endregion

        /// <summary>
        /// Both lazy caches share this lock, so building one waits for the other.
        /// </summary>
        private readonly object _initLock = new object();

        /// <summary>
        /// The first access can block and query the database. If building throws, _priceCache stays
        /// null and the next access tries again.
        /// </summary>
        public MeteredResourcePriceCache PriceCache
        {
            get
            {
                InitializePriceCache();
                return _priceCache;
            }
        }

        public SubscriptionMappingCache SubscriptionMappingCacheData
        {
            get
            {
                InitializeSubscriptionMappingCache();
                return _subscriptionMappingCache;
            }
        }

        #region Privates

        public PerDbAggregatorAgentContext(ISelbeLixBillingRepositoryFactory repoFactory)
        {
            _repoFactory = repoFactory;
        }

        /// <summary>
        /// Initializes the cache. Safe to be called multiple times
        /// </summary>
        public void InitializePriceCache()
        {
            if (_priceCache != null)
                return;

            lock (_initLock)
            {
                if (_priceCache != null)
                    return;

                var tempPriceCache = new MeteredResourcePriceCache();
                var ufc = new UnitMultiplierCalculator();
                var calc = new PricingCustomFormulaCalculator();

                using (var repo = _repoFactory.Create())
                {
                    // Note: We only do this for enabled pricing
                    var enabledPricinginfo = repo.ListMeteredPricingData().Where(m => m.IsCollectionEnabled).ToList();
                    foreach (var data in enabledPricinginfo)
                    {
                        // Formulas are parsed once here and stored on the data object, so later
                        // price calculations reuse the parsed form.
                        var unitMultiplierFormulaParsed = ufc.ParseUnitMultiplier(data.UnitMultiplierFormula, data, null, false);
                        data.UnitMultiplierFormulaParsed = unitMultiplierFormulaParsed;
                        SetCustomForumlaParsed(data, calc);

                        tempPriceCache.MeteredResourcePricingData.Add(data.Id, data);
                        // Entries whose data yield equal keys share one list. For example, two
                        // prices for the same resource under one profile become a two-item list
                        // that the match finder picks from.
                        var key = new MeteredResourcePriceCacheItemKey(data);
                        if (!tempPriceCache.ContainsKey(key))
                        {
                            tempPriceCache.Add(key,new List<IMeteredResourcePricingData>());
                        }
                        tempPriceCache[key].Add(data);
                    }
                }

                _priceCache = tempPriceCache;
            }
        }

        public void InitializeSubscriptionMappingCache()
        {
            if (_subscriptionMappingCache != null)
                return;

            lock (_initLock)
            {
                if (_subscriptionMappingCache != null)
                    return;
               
                var tmpSubscriptionMappingCache = new SubscriptionMappingCache();

                using (var repo = _repoFactory.Create())
                {
                    SubscriptionMapperRepository sub = new SubscriptionMapperRepository(repo);
                    // The setter writes a static field in SubscriptionMappingCache, so loading the
                    // mapping for this database replaces the one every context sees.
                    tmpSubscriptionMappingCache.SubscriptionMappingCacheData = sub.GetAllSubscriptionMappingDictionary();
                }

                _subscriptionMappingCache = tmpSubscriptionMappingCache;
            }
        }

        /// <summary>
        /// When the Features / IsPromotionsFeatureEnabled setting is missing, the flag keeps its
        /// current value, which is false on a new context.
        /// </summary>
        public void InitFeatures()
        {
            using (var repo = _repoFactory.Create())
            {
                var dbSetting = repo.GetAppSetting("Features", "IsPromotionsFeatureEnabled");
                if (dbSetting != null)
                {
                    IsPromotionsFeatureEnabled = dbSetting.Value.TryParseBool(false);
                }
            }
        }

        /// <summary>
        /// Maps subscription id to pricing profile id. It can also hold -1 for a subscription whose
        /// lookup found nothing, and later calls then return -1 without looking again.
        /// </summary>
        private readonly Dictionary<string, int> _subscriptionCache = new Dictionary<string, int>();
        private readonly object _initSubscriptionsLock = new object();

        /// <summary>
        /// Only non-deleted subscriptions with a pricing profile are added. Ids already present
        /// keep their old value, so a profile changed in the database is not picked up here.
        /// </summary>
        public void InitializeSubscriptionCache(bool isWapDeployment = true)
        {
            IsWapDeployment = isWapDeployment;

            lock (_initSubscriptionsLock)
            {
                using (var repo = _repoFactory.Create())
                {
                    var allSubscription = repo.GetSubscriptions(s => s.IsDeleted == false);                   

                    if (allSubscription == null)
                        return;

                    foreach (var v in allSubscription)
                    {
                        // Skipping known ids keeps Add from throwing on a repeat call.
                        if (_subscriptionCache.ContainsKey(v.SubscriptionId))
                        {
                            continue;
                        }

                        if (v.PricingProfileId.HasValue)
                        {
                            int pricingProfileId = v.PricingProfileId.Value;
                            _subscriptionCache.Add(v.SubscriptionId, pricingProfileId);
                        }

                    }
                }
            }
        }

        public int GetSubscriptionPricingProfileId(string subscriptionId)
        {

            // The cache is read under the same lock that guards additions to it.
            lock (_initSubscriptionsLock)
            {
                // The cache is used only in WAP deployments; in other deployments every call goes
                // to the database.
                if (IsWapDeployment && _subscriptionCache.ContainsKey(subscriptionId))
                {
                    return _subscriptionCache[subscriptionId];
                }
            }
            // else query the DB
            int pricingProfileId = -1;
            // The lock is not held during the database and WAP lookups, so other threads can read
            // the cache while this one waits.
            using (var repo = _repoFactory.Create())
            {
                var sub = repo.GetSubscriptionById(subscriptionId);
                if (sub != null)
                {
                    if (sub.PricingProfileId.HasValue)
                    {
                        pricingProfileId = sub.PricingProfileId.Value;
                    }
                }
            }

            // Zero or a negative value counts as no profile. Only WAP deployments fall back to the
            // admin API; in others, a subscription without a profile yields -1.
            if (pricingProfileId <= 0)
            {
                if (IsWapDeployment)
                {
                    pricingProfileId = GetPricingProfileIdFromWAP(subscriptionId);
                }
            }
            lock (_initSubscriptionsLock)
            {
                // Another thread may have stored this id in the meantime; the first value stored
                // is kept.
                if (!_subscriptionCache.ContainsKey(subscriptionId))
                {
                    if (IsWapDeployment)
                    {
                        _subscriptionCache.Add(subscriptionId, pricingProfileId);
                    }
                }
            }
            int cachedPricingProfileId;
            lock (_initSubscriptionsLock)
            {
                // A cached value wins over the one this call computed. In non-WAP deployments
                // nothing is cached, so the database result is returned.
                return _subscriptionCache.TryGetValue(subscriptionId, out cachedPricingProfileId) ? cachedPricingProfileId : pricingProfileId;
            }
        }

        /// <summary>
        /// Reads the database only, with no cache and no WAP fallback; it returns -1 when the
        /// subscription is missing or has no profile.
        /// </summary>
        public int GetPricingProfileIdForSubscription(string subscriptionId)
        {
            int pricingProfileId = -1;
            using (var repo = _repoFactory.Create())
            {
                var sub = repo.GetSubscriptionById(subscriptionId);
                if (sub != null)
                {
                    if (sub.PricingProfileId.HasValue)
                    {
                        pricingProfileId = sub.PricingProfileId.Value;
                    }
                }
            }
            return pricingProfileId;
        }

        private int GetPricingProfileIdFromWAP(string subscriptionId)
        {
            try
            {
                // A faulted task makes Wait throw an AggregateException, which the catch below
                // logs before returning -1.
                Task<AdminSubscription> task = WAPAdminHelper.GetWAPHelper().GetAdminSubscription(subscriptionId); 
                task.Wait(TimeSpan.FromSeconds(90));
                var adminSub = task.Result;
                
                // A missing service, a missing setting or a non-integer value all fall through to
                // -1 without logging.
                var serv = adminSub.Services.FirstOrDefault(ss => ss.Type == "SelbeLixBilling");
                if (serv != null)
                {
                    var setting = serv.BaseQuotaSettings.FirstOrDefault(pp => pp.Key == "PricingProfileId");
                    if (setting != null)
                    {
                        if (Int32.TryParse(setting.Value, out var id))
                        {
                            // Persist this.
                            SaveSubscriptionToDB(subscriptionId, id, adminSub);
                            // The id is returned even when saving failed, because
                            // SaveSubscriptionToDB logs and swallows its own errors.
                            return id;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteWarning(AggregatorAgentContext.LogSourceName, "Error getting Pricing Profile for Subscription: {0}.\nError:\n{1}", subscriptionId, e.ToString());
            }
            return -1;
        }

        /// <summary>
        /// The row is written with adminSub.SubscriptionID; the subscriptionId argument appears
        /// only in the warning. Co-admin names are joined with commas, and only the exception
        /// message is logged on failure.
        /// </summary>
        private void SaveSubscriptionToDB(string subscriptionId, int pricingProfileId, AdminSubscription adminSub)
        {
            try
            {
                using (var repo = _repoFactory.Create())
                {
                    string coadmins = null;
                    if (adminSub.CoAdminNames != null)
                    {
                        coadmins = string.Join(",", adminSub.CoAdminNames);
                    }
                    repo.Add(new SubscriptionData
                    {
                        AdminId = adminSub.AccountAdminLiveEmailId,
                        CoAdminIds = coadmins,
                        CreatedTime = adminSub.Created,
                        State = (int) adminSub.State,
                        PricingProfileId = pricingProfileId,
                        QuotaUpdatedTime = DateTime.UtcNow,
                        SubscriptionId = adminSub.SubscriptionID,
                        SubscriptionName = adminSub.SubscriptionName,
                        UpdatedTime = DateTime.UtcNow,
                    });
                    repo.SaveChanges();
                }
            }
            catch (Exception e)
            {
                Log.WriteWarning(AggregatorAgentContext.LogSourceName, "Error saving Subscription to db: {0}. PricingProfileId: {1}\nError:\n{2}", subscriptionId, pricingProfileId, e.Message);
            }
        }

        private void SetCustomForumlaParsed(IMeteredResourcePricingData pricingData, PricingCustomFormulaCalculator cfc)
        {
            // An empty or whitespace formula leaves CustomFormulaParsed as it was.
            if (string.IsNullOrWhiteSpace(pricingData.CustomFormula))
                return;
            var customFormulaParsed = cfc.ParseExpression(pricingData.CustomFormula, pricingData, false);
            pricingData.CustomFormulaParsed = customFormulaParsed;
        }

        #endregion
    }
}
