/*
 * Serves a tenant's billing views over HTTP: usage overviews, billing history and billing cycles,
 * daily and monthly resource summaries, CSV downloads, VM summaries, Azure Stack quota data and a
 * payment portal link. Most actions first work out which subscription ids the caller may see, from
 * SubscriptionHelper, the injected subscription service and the billing database, filtered by
 * month and optionally by currency. When a single other subscription is requested instead
 * (isUserUsage false), AssertSubscriptionHasPermission must pass before any rows are read. Rows
 * are then fetched per subscription and merged, or passed to a generator or repository that shapes
 * the result or the CSV. Each action opens a billing context in a using block, and the
 * id-resolving helpers open short-lived contexts of their own, so one request may hold two
 * contexts at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System.Globalization;
using SelbeLix.WAP.Billing.Api.Controllers;
using System.Linq.Expressions;
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators;
using WebAPI.OutputCache;
using Microsoft.WindowsAzure.Server.Management;
using Unity;
using SelbeLix.Billing.WAP.Services.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    /// <summary>
    /// The two services are filled by Unity property injection through the Dependency attribute, so
    /// they stay null if the controller is created outside the container; every action that
    /// resolves subscriptions or builds the portal link depends on them.
    /// </summary>
    public class TenantOverviewController : BillingCommonApiController
    {
        /// <summary>
        /// Service used to interact with WHMCS API
        /// </summary>
        [Dependency]
        public IWhcmsProviderService _whmcsService { get; set; }

        /// <summary>
        /// Service used to interact with Subscription API.
        /// </summary>
        [Dependency]
        public ISubscriptionsService _subService { get; set; }

        /// <summary>
        /// Output is cached on the server for 300 seconds, so usage recorded within that window
        /// does not appear until the cached response expires.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 300)]
        [HttpGet]
        public BillingUsageSummaryListOut ListOverview(string subscriptionId, string userId)
        {
            // A new generator is made per request and shares nothing with other calls; the context
            // it reads from is handed in and disposed by the using block once the summary is
            // returned.
            var generator = new BillingOverviewGenerator();
            using (var db = GetBillingDbContext())
            {
                // The month is taken from UtcNow, so the managed subscriptions of the new month
                // apply from the UTC month boundary, not the server's local one.
                var subIdList = db.GetManagedSubscriptionIdsOfUserForMonth(DateTime.UtcNow, userId);
                return generator.GenerateBillingOverviewSummary(userId, subIdList, db);
            }
        }

        /// <summary>
        /// showOnlyForSubscriptions switches between two id sources and two generator methods: when
        /// true, the ids that SubscriptionHelper accepts for the user feed the subscription-level
        /// summary; when false, this month's managed subscriptions, narrowed by co-admin
        /// eligibility, feed the regular overview.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 300)]
        [HttpPost]
        public BillingUsageSummaryListOut ListOverviewForSubscriptions(string subscriptionId, [FromUri]string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions = false)
        {
            List<string> subIdList = new List<string>();
            List<string> validSubscriptionIds = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(_subService, userId);

            using (var db = GetBillingDbContext())
            {
                var generator = new BillingOverviewGenerator();
                BillingUsageSummaryListOut overview = new BillingUsageSummaryListOut();
                if (showOnlyForSubscriptions)
                {
                    subIdList = validSubscriptionIds;
                    overview = generator.GenerateBillingOverviewSummaryForSubscriptions(userId, subIdList, db);
                }
                else
                {
                    var currentSubscriptionIdsList = _subService.GetSubscriptions(s => s.AdminId == userId).Select(i => i.SubscriptionId).ToList();                   
                    var managedSubIdList = db.GetManagedSubscriptionIdsOfUserForMonth(DateTime.UtcNow, userId);
                    // Only managed subscriptions that the subscription service accepts as eligible
                    // co-admin subscriptions for the tenant reach the generator.
                    subIdList = _subService.GetEligibleCoAdminSubIdsForTenant(managedSubIdList);
                    overview = generator.GenerateBillingOverviewSummary(userId, subIdList, db);
                }
                return overview;
            }
        }

        /// <summary>
        /// billingCycle is bound from the query string; its GetDateTime value picks both the month
        /// whose managed subscriptions are used and the cycle the repository reports on.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 300)]
        [HttpGet]
        [ActionName("ListBillingHistory")]
        public BillingUsageSummaryListOut ListBillingHistory(string userId, [FromUri] BillingCyclePeriodInput billingCycle)
        {
            using (var db = GetBillingDbContext())
            {
                var cycleDate = billingCycle.GetDateTime();
                var subIdList = db.GetManagedSubscriptionIdsOfUserForMonth(cycleDate, userId);
                var repo = new BillingHistoryRepository(db);
                return repo.GetBillingHistoryForTenant(cycleDate, userId, subIdList);
            }
        }

        /// <summary>
        /// With showOnlyForSubscriptions false, the posted ids the helper accepts lose every
        /// subscription the user owns (AdminId equals userId), and the rest are narrowed by
        /// co-admin eligibility; for example, posted A, B and C where the user owns A leave B and C
        /// to be checked.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 300)]
        [HttpPost]
        [ActionName("ListBillingHistoryForSubscriptions")]
        public BillingUsageSummaryListOut ListBillingHistoryForSubscriptions(string userId, [FromUri] BillingCyclePeriodInput billingCycle, List<string> subscriptionIdList, bool showOnlyForSubscriptions = false)
        {
            List<string> subIdList = new List<string>();
            List<string> eligibleSubIds = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(_subService, subscriptionIdList);
            if (showOnlyForSubscriptions)
            {
                subIdList = eligibleSubIds;
            }
            else
            {
                var currentSubscriptionIdsList = _subService.GetSubscriptions(s => s.AdminId == userId).Select(i => i.SubscriptionId).ToList();               
                // Except also drops duplicates, so an id posted twice is passed on once.
                var managedSubscriptionIds = eligibleSubIds.Except(currentSubscriptionIdsList).ToList();
                subIdList = _subService.GetEligibleCoAdminSubIdsForTenant(managedSubscriptionIds);
            }

            using (var db = GetBillingDbContext())
            {
                // This is the only generator here built with true and the user id; the CSV
                // download paths build it with false.
                var generator = new AdminOrTenantBillingHistoryGenerator(true, userId);
                var report = generator.GetBillingHistoriesForCycle(billingCycle, db, userId, subIdList);

                return report;
            }
        }

        /// <summary>
        /// The cycles cover the user's own billing plus the co-admin subscriptions that pass the
        /// service's eligibility check, so a tenant who only co-administers a subscription still
        /// gets its cycles.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 300)]
        [HttpGet]
        [ActionName("GetBillingCycles")]
        public IEnumerable<BillingCyclePeriod> GetBillingCycles(string userId)
        {
            var coAdminSubs = _subService.GetUAndBCoAdminSubscriptions(userId);
            var eligibleCoAdminSubIds = _subService.GetEligibleCoAdminSubsForTenant(coAdminSubs)
                .Select(s => s.SubscriptionID).ToList();

            using (var db = GetBillingDbContext())
            {
                return db.GetBillingCyclesForUser(userId, eligibleCoAdminSubIds);
            }
        }

        /// <summary>
        /// The id selection is the same as in ListBillingHistoryForSubscriptions: either the
        /// accepted posted ids, or those ids minus owned subscriptions and narrowed by co-admin
        /// eligibility.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 300)]
        [HttpPost]
        [ActionName("GetBillingCyclesForSubscriptions")]
        public IEnumerable<BillingCyclePeriod> GetBillingCyclesForSubscriptions([FromUri]string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions = false)
        {
            List<string> subIdList = new List<string>();
            List<string> eligibleSubIds = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(_subService, subscriptionIdList);
            if (showOnlyForSubscriptions)
            {
                subIdList = eligibleSubIds;
            }
            else
            {
                var currentSubscriptionIdsList = _subService.GetSubscriptions(s => s.AdminId == userId).Select(i => i.SubscriptionId).ToList();                
                var managedSubscriptionIds = eligibleSubIds.Except(currentSubscriptionIdsList).ToList();
                subIdList = _subService.GetEligibleCoAdminSubIdsForTenant(managedSubscriptionIds);
            }

            using (var db = GetBillingDbContext())
            {
                return db.GetBillingCyclesForUser(userId, subIdList);
            }
        }

        /// <summary>
        /// The posted subscription ids are handed to the context unchanged; the result is cached
        /// for 300 seconds like the other lookups.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 300)]
        [HttpPost]
        [ActionName("GetTenantFiltersForAzureStackQuota")]
        public TenantAzureStackQuotaFilterOut GetTenantFiltersForAzureStackQuota(string subscriptionId, List<string> subscriptionIdList)
        {
            using (var db = GetBillingDbContext())
            {
                return db.GetTenantFiltersForAzureStackQuota(subscriptionIdList);
            }
        }

        /// <summary>
        /// Without CacheOutput, every download builds a fresh CSV from the posted quota request.
        /// </summary>
        [HttpPost]
        public CsvDataOut DownloadAzureStackQuotaMonthlySummaryForSubscriptions(string subscriptionId, AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            using (var db = GetBillingDbContext())
            {
                var generator = new AdminOrTenantBillingHistoryGenerator(false);
                return generator.GetAzureStackQuotaMonthlySummaryCsv(db, azureStackQuotaOverviewIn);
            }
        }

        /// <summary>
        /// GetSummaryParams parses both dates and picks the ids: for user usage, every subscription
        /// the user owns or co-administers for the month of from, matching currencySymbol;
        /// otherwise only requestedSubscriptionId.
        /// </summary>
        [HttpGet]
        public IEnumerable<BillingResourceDailySummary> GetBillingResourceDailySummary(string subscriptionId, string requestedSubscriptionId, string from, string to, bool isUserUsage, string currencySymbol, string userId)
        {
            using (var db = GetBillingDbContext())
            {
                DateTime fromDate, toDate;
                List<BillingResourceDailySummary> records;
                List<string> subscriptionIds;
                GetSummaryParams(subscriptionId, requestedSubscriptionId, from, to, isUserUsage, currencySymbol, out fromDate, out toDate, out records, out subscriptionIds, userId);
                // The check runs before the loop, so a denied request throws SelbeLixOpError
                // before any usage row is read.
                if (!isUserUsage)
                {
                    AssertSubscriptionHasPermission(subscriptionId, requestedSubscriptionId, db);
                }

                // records grows across subscriptions, so the output is grouped by subscription in
                // list order, each block holding fees, then usage, then add-ons, then catalog
                // items, as laid down by GetContent.
                foreach (var subId in subscriptionIds)
                {
                    List<BillingResourceDailySummary> resourceDailySummary = db.GetBillingResourceDailySummary(subId, fromDate, toDate).ToList();

                    GetContent(db, fromDate, toDate, records, subId, resourceDailySummary);
                }

                return records;
            }
        }

        /// <summary>
        /// from and to must match yyyy-MM-dd exactly or ParseExact throws FormatException; a
        /// one-digit month or day is rejected.
        /// </summary>
        [HttpPost]
        public IEnumerable<BillingResourceDailySummary> GetBillingResourceDailySummaryForSubscriptions(string subscriptionId, string requestedSubscriptionId, string from, string to, bool isUserUsage, string currencySymbol, string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions = false)
        {
            using (var db = GetBillingDbContext())
            {
                DateTime fromDate = DateTime.ParseExact(from, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                DateTime toDate = DateTime.ParseExact(to, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                List<BillingResourceDailySummary> records = new List<BillingResourceDailySummary>();
                List<string> subscriptionIds = new List<string>();

                if (isUserUsage)
                {
                    // Only posted ids that SubscriptionHelper accepts for the logged-in user go
                    // further, whichever branch is taken.
                    List<string> eligibleSubIds = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(_subService, subscriptionIdList);
                    if (showOnlyForSubscriptions)
                    {
                        subscriptionIds = eligibleSubIds;
                    }
                    else
                    {
                        // This keeps every subscription of the month owned by the user, plus
                        // accepted posted ids that pass co-admin eligibility, restricted to
                        // currencySymbol when one is given.
                        subscriptionIds = GetOwnerAndCoadminSubIdsForMonth(fromDate, userId, eligibleSubIds, currencySymbol);
                    }

                }
                else
                {
                    // For another subscription's usage, the caller's subscription and the
                    // requested one must share an admin, or the request stops here.
                    AssertSubscriptionHasPermission(subscriptionId, requestedSubscriptionId, db);
                    subscriptionIds.Add(requestedSubscriptionId);
                }

                foreach (var subId in subscriptionIds)
                {
                    List<BillingResourceDailySummary> resourceDailySummary = db.GetBillingResourceDailySummary(subId, fromDate, toDate).ToList();

                    GetContent(db, fromDate, toDate, records, subId, resourceDailySummary);
                }

                return records;
            }
        }

        /// <summary>
        /// The context, parsed dates and id list are handed to GetDailyUsageCsvDataOut, which
        /// resolves the ids, checks permission and builds the CSV; subscriptionIds is passed by ref
        /// and replaced there.
        /// </summary>
        [HttpPost]
        public CsvDataOut DownloadDailyUsageForSubscriptions(string subscriptionId, string requestedSubscriptionId, string from, string to, bool isUserUsage, string currencySymbol, string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions = false)
        {
            using (var db = GetBillingDbContext())
            {
                DateTime fromDate = DateTime.ParseExact(from, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                DateTime toDate = DateTime.ParseExact(to, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                List<BillingResourceDailySummary> records = new List<BillingResourceDailySummary>();
                List<string> subscriptionIds = new List<string>();

                return GetDailyUsageCsvDataOut(subscriptionId, requestedSubscriptionId, isUserUsage, currencySymbol, userId, subscriptionIdList, showOnlyForSubscriptions, db, fromDate, toDate, ref subscriptionIds);
            }
        }

        /// <summary>
        /// Passing an empty list makes GetEligibleSubscriptionIdsForSummaryDownload fall back to
        /// the user's own valid subscriptions and this month's managed ones, instead of a posted
        /// selection.
        /// </summary>
        [HttpGet]
        public CsvDataOut DownloadDailyUsageForUser(string subscriptionId, string requestedSubscriptionId, string from, string to, bool isUserUsage, string currencySymbol, string userId, bool showOnlyForSubscriptions = false)
        {
            using (var db = GetBillingDbContext())
            {
                DateTime fromDate = DateTime.ParseExact(from, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                DateTime toDate = DateTime.ParseExact(to, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                List<BillingResourceDailySummary> records = new List<BillingResourceDailySummary>();
                List<string> subscriptionIds = new List<string>();

                return GetDailyUsageCsvDataOut(subscriptionId, requestedSubscriptionId, isUserUsage, currencySymbol, userId, new List<string>(), showOnlyForSubscriptions, db, fromDate, toDate, ref subscriptionIds);
            }
        }

        /// <summary>
        /// The ids are resolved before the permission check, but nothing is read until the check
        /// has passed; the ref parameter receives the list that was resolved.
        /// </summary>
        private CsvDataOut GetDailyUsageCsvDataOut(string subscriptionId, string requestedSubscriptionId, bool isUserUsage, string currencySymbol, string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions, SelbeLix.WAP.Billing.Persistence.Sql.BillingDbContext db, DateTime fromDate, DateTime toDate, ref List<string> subscriptionIds)
        {
            subscriptionIds = GetEligibleSubscriptionIdsForSummaryDownload(requestedSubscriptionId, isUserUsage, currencySymbol, userId, subscriptionIdList, showOnlyForSubscriptions, fromDate, subscriptionIds);
            if (!isUserUsage)
            {
                AssertSubscriptionHasPermission(subscriptionId, requestedSubscriptionId, db);
            }
            var generator = new AdminOrTenantBillingHistoryGenerator(false);
            return generator.GetDailyUsageCsvForSubscriptions(db, subscriptionId, requestedSubscriptionId, fromDate, toDate, isUserUsage, currencySymbol, subscriptionIds, showOnlyForSubscriptions);
        }

        /// <summary>
        /// This mirrors GetBillingResourceDailySummary, but each subscription's usage comes from
        /// the monthly summary query; fees, add-ons and catalog items are appended in the same way.
        /// </summary>
        [HttpGet]
        public IEnumerable<BillingResourceDailySummary> GetBillingResourceMonthlySummary(string subscriptionId, string requestedSubscriptionId, string from, string to, bool isUserUsage, string currencySymbol, string userId)
        {
            using (var db = GetBillingDbContext())
            {
                DateTime fromDate, toDate;
                List<BillingResourceDailySummary> records;
                List<string> subscriptionIds;
                GetSummaryParams(subscriptionId, requestedSubscriptionId, from, to, isUserUsage, currencySymbol, out fromDate, out toDate, out records, out subscriptionIds, userId);
                if (!isUserUsage)
                {
                    AssertSubscriptionHasPermission(subscriptionId, requestedSubscriptionId, db);
                }

                foreach (var subId in subscriptionIds)
                {
                    List<BillingResourceDailySummary> resourceDailySummary = db.GetBillingResourceMonthlySummary(subId, fromDate, toDate).ToList();
                    GetContent(db, fromDate, toDate, records, subId, resourceDailySummary);
                }

                return records;
            }
        }

        /// <summary>
        /// This follows GetBillingResourceDailySummaryForSubscriptions step by step and differs
        /// only in using the monthly usage query per subscription.
        /// </summary>
        [HttpPost]
        public IEnumerable<BillingResourceDailySummary> GetBillingResourceMonthlySummaryForSubscriptions(string subscriptionId, string requestedSubscriptionId, string from, string to, bool isUserUsage, string currencySymbol, string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions = false)
        {
            using (var db = GetBillingDbContext())
            {
                DateTime fromDate = DateTime.ParseExact(from, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                DateTime toDate = DateTime.ParseExact(to, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                List<BillingResourceDailySummary> records = new List<BillingResourceDailySummary>();
                List<string> subscriptionIds = new List<string>();

                if (isUserUsage)
                {
                    // A subscription the helper rejects is left out without an error, so an
                    // all-invalid selection yields an empty result.
                    List<string> eligibleSubIds = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(_subService, subscriptionIdList);
                    if (showOnlyForSubscriptions)
                    {
                        subscriptionIds = eligibleSubIds;
                    }
                    else
                    {
                        subscriptionIds = GetOwnerAndCoadminSubIdsForMonth(fromDate, userId, eligibleSubIds, currencySymbol);
                    }
                }
                else
                {
                    AssertSubscriptionHasPermission(subscriptionId, requestedSubscriptionId, db);
                    subscriptionIds.Add(requestedSubscriptionId);
                }

                foreach (var subId in subscriptionIds)
                {
                    List<BillingResourceDailySummary> resourceDailySummary = db.GetBillingResourceMonthlySummary(subId, fromDate, toDate).ToList();
                    GetContent(db, fromDate, toDate, records, subId, resourceDailySummary);
                }

                return records;
            }
        }

        /// <summary>
        /// This is the monthly counterpart of DownloadDailyUsageForSubscriptions and shares its id
        /// and permission handling through GetMonthlyUsageCsvOut.
        /// </summary>
        [HttpPost]
        public CsvDataOut DownloadMonthlySummaryForSubscriptions(string subscriptionId, string requestedSubscriptionId, string from, string to, bool isUserUsage, string currencySymbol, string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions = false)
        {
            using (var db = GetBillingDbContext())
            {
                DateTime fromDate = DateTime.ParseExact(from, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                DateTime toDate = DateTime.ParseExact(to, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                List<BillingResourceDailySummary> records = new List<BillingResourceDailySummary>();
                List<string> subscriptionIds = new List<string>();
                return GetMonthlyUsageCsvOut(subscriptionId, requestedSubscriptionId, isUserUsage, currencySymbol, userId, subscriptionIdList, showOnlyForSubscriptions, db, fromDate, toDate, ref subscriptionIds);
            }
        }

        /// <summary>
        /// The empty list sends id resolution down the user-based path, as in
        /// DownloadDailyUsageForUser.
        /// </summary>
        [HttpGet]
        public CsvDataOut DownloadMonthlySummaryForUser(string subscriptionId, string requestedSubscriptionId, string from, string to, bool isUserUsage, string currencySymbol, string userId, bool showOnlyForSubscriptions = false)
        {
            using (var db = GetBillingDbContext())
            {
                DateTime fromDate = DateTime.ParseExact(from, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                DateTime toDate = DateTime.ParseExact(to, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                List<BillingResourceDailySummary> records = new List<BillingResourceDailySummary>();
                List<string> subscriptionIds = new List<string>();
                return GetMonthlyUsageCsvOut(subscriptionId, requestedSubscriptionId, isUserUsage, currencySymbol, userId, new List<string>(), showOnlyForSubscriptions, db, fromDate, toDate, ref subscriptionIds);
            }
        }

        /// <summary>
        /// Same sequence as GetDailyUsageCsvDataOut: resolve ids, check permission for non-user
        /// usage, then build the CSV with the generator created with false.
        /// </summary>
        private CsvDataOut GetMonthlyUsageCsvOut(string subscriptionId, string requestedSubscriptionId, bool isUserUsage, string currencySymbol, string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions, SelbeLix.WAP.Billing.Persistence.Sql.BillingDbContext db, DateTime fromDate, DateTime toDate, ref List<string> subscriptionIds)
        {
            subscriptionIds = GetEligibleSubscriptionIdsForSummaryDownload(requestedSubscriptionId, isUserUsage, currencySymbol, userId, subscriptionIdList, showOnlyForSubscriptions, fromDate, subscriptionIds);
            if (!isUserUsage)
            {
                AssertSubscriptionHasPermission(subscriptionId, requestedSubscriptionId, db);
            }
            var generator = new AdminOrTenantBillingHistoryGenerator(false);
            return generator.GetMonthlyUsageCsvForSubscriptions(db, subscriptionId, requestedSubscriptionId, fromDate, toDate, isUserUsage, currencySymbol, subscriptionIds, showOnlyForSubscriptions);
        }

        /// <summary>
        /// This returns the rows of GetResourceInstances directly, one per metered resource, with
        /// no CSV step.
        /// </summary>
        [HttpGet]
        public IEnumerable<ResourceInstanceOut> GetResourceSummary(string subscriptionId, string requestedSubscriptionId, string from, string to, bool isUserUsage, string currencySymbol, string userId, bool showOnlyForSubscriptions = false)
        {
            using (var db = GetBillingDbContext())
            {
                return GetResourceInstances(subscriptionId, requestedSubscriptionId, from, to, isUserUsage, currencySymbol, userId, showOnlyForSubscriptions, db);
            }
        }

        /// <summary>
        /// The same aggregated rows feed the CSV, and from is parsed again because the generator
        /// takes the start date as a DateTime.
        /// </summary>
        [HttpGet]
        public CsvDataOut DownloadResourceUsageAsCsv(string subscriptionId, string requestedSubscriptionId, string from, string to, bool isUserUsage, string currencySymbol, string userId, bool showOnlyForSubscriptions = false)
        {
            using (var db = GetBillingDbContext())
            {
                var rows = GetResourceInstances(subscriptionId, requestedSubscriptionId, from, to, isUserUsage, currencySymbol, userId, showOnlyForSubscriptions, db);
                var generator = new AdminOrTenantBillingHistoryGenerator(false);
                return generator.GetResourceUsageCsvForSubscription(db, DateTime.ParseExact(from, "yyyy-MM-dd", CultureInfo.InvariantCulture), rows);
            }
        }

        /// <summary>
        /// The period's daily usage of the eligible subscriptions, one line per metered resource: its instances (distinct resources), units and costs.
        /// </summary>
        private List<ResourceInstanceOut> GetResourceInstances(string subscriptionId, string requestedSubscriptionId, string from, string to, bool isUserUsage, string currencySymbol, string userId, bool showOnlyForSubscriptions, SelbeLix.WAP.Billing.Persistence.Sql.BillingDbContext db)
        {
            DateTime fromDate = DateTime.ParseExact(from, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            DateTime toDate = DateTime.ParseExact(to, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // No posted selection exists on these GET paths, so empty lists go in and the ids come
            // from the user's valid and managed subscriptions, or from requestedSubscriptionId
            // alone when isUserUsage is false.
            var subscriptionIds = GetEligibleSubscriptionIdsForSummaryDownload(requestedSubscriptionId, isUserUsage, currencySymbol, userId, new List<string>(), showOnlyForSubscriptions, fromDate, new List<string>());
            if (!isUserUsage)
            {
                AssertSubscriptionHasPermission(subscriptionId, requestedSubscriptionId, db);
            }
            // The daily rows of all subscriptions are merged and grouped by
            // MeteredResourcePricingDataId; Count is the number of distinct ResourceId values as
            // text, and Units is the invariant-culture sum. For example, rows for R1, R1 and R2
            // with units 2, 3 and 5 give Count "2" and Units "10". The display name and currency
            // come from the first row of each group.
            return subscriptionIds.SelectMany(subId => db.GetBillingResourceDailySummary(subId, fromDate, toDate).ToList())
                .GroupBy(r => r.MeteredResourcePricingDataId)
                .Select(g => new ResourceInstanceOut
                {
                    MeteredResourceId = g.Key,
                    MeteredResourceDisplayName = g.First().MeteredResourceDisplayName,
                    Count = g.Select(r => r.ResourceId).Distinct().Count().ToString(),
                    Units = g.Sum(r => r.Units).ToString(CultureInfo.InvariantCulture),
                    Cost = g.Sum(r => r.Cost),
                    BillableUnits = g.Sum(r => r.BillableUnits),
                    BillableCost = g.Sum(r => r.BillableCost),
                    CurrencySymbol = g.First().CurrencySymbol,
                    ISOCurrencySymbol = g.First().ISOCurrencySymbol
                }).ToList();
        }

        /// <summary>
        /// Returns the ids a download or summary should cover. Without user usage,
        /// requestedSubscriptionId is appended to the list passed in and that list is returned.
        /// With user usage, the passed list is replaced: with showOnlyForSubscriptions it becomes
        /// the accepted ids; otherwise it becomes owner plus co-admin ids from the posted list, or,
        /// with no posted list, owner plus managed ids for the month of fromDate.
        /// </summary>
        private List<string> GetEligibleSubscriptionIdsForSummaryDownload(string requestedSubscriptionId, bool isUserUsage, string currencySymbol, string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions, DateTime fromDate, List<string> subscriptionIds)
        {
            if (isUserUsage)
            {
                List<string> eligibleSubIds;
                // A non-empty posted list is validated as given; when none is posted, the helper
                // is asked for the user's valid subscriptions by userId.
                if (!subscriptionIdList.IsNullOrEmpty())
                {
                    eligibleSubIds = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(_subService, subscriptionIdList);
                }
                else
                {
                    eligibleSubIds = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(_subService, userId);
                }

                if (showOnlyForSubscriptions)
                {
                    subscriptionIds = eligibleSubIds;
                }
                else
                {
                    if (!subscriptionIdList.IsNullOrEmpty())
                    {
                        // Posted ids are narrowed to eligible co-admin subscriptions, while every
                        // subscription of the month the user owns is kept; the currency filter
                        // applies to both.
                        subscriptionIds = GetOwnerAndCoadminSubIdsForMonth(fromDate, userId, eligibleSubIds, currencySymbol);
                    }
                    else
                    {
                        // With no posted selection, the managed subscriptions recorded for the
                        // month replace the posted list as the co-admin candidates.
                        subscriptionIds = GetOwnerAndManagedSubIdsForMonth(fromDate, userId, currencySymbol);
                    }
                }
            }
            else
            {
                subscriptionIds.Add(requestedSubscriptionId);
            }
            return subscriptionIds;
        }

        /// <summary>
        /// Cached for 300 seconds; month must be in yyyy-MM-dd form, and isAdmin arrives as a
        /// string and is converted with TryParseBool before reaching the repository.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 300)]
        [HttpPost]
        public List<VMSummaryOut> GetVMSummary([FromUri]string subscriptionId, [FromUri]string userId, [FromUri]string month, [FromUri]string isAdmin, List<string> subscriptionIdList)
        {
            var dateTimeMonth = DateTime
                .ParseExact(month, "yyyy-MM-dd", CultureInfo.InvariantCulture);

            List<string> eligibleSubIds = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(_subService, subscriptionIdList);

            using (var db = GetBillingDbContext())
            {
                var repo = new VMSummaryRepository(db);

                // No currency symbol is passed, so the default null switches the currency filter
                // off and all of the user's owned subscriptions, plus eligible co-admin ones, go
                // to the repository.
                var filteredSubscriptionIds = GetOwnerAndCoadminSubIdsForMonth(dateTimeMonth, userId, eligibleSubIds);
                return repo.GetVMSummary(dateTimeMonth, isAdmin.TryParseBool(false), filteredSubscriptionIds);
            }
        }

        /// <summary>
        /// The column order is read from the database on each call, since nothing is cached here.
        /// </summary>
        [HttpGet]
        public IEnumerable<string> GetCsvColumnOrderForVMSummary()
        {
            using (var db = GetBillingDbContext())
            {
                return db.GetCsvColumnOrderForVMSummary();
            }
        }

        /// <summary>
        /// Both dates are parsed and records always starts as a new empty list. The user-usage path
        /// uses GetAllSubscriptionIdsForMonth, which also drops subscriptions created after the
        /// month of fromDate; the other path returns only requestedSubscriptionId.
        /// </summary>
        private void GetSummaryParams(string subscriptionId, string requestedSubscriptionId, string from, string to, bool isUserUsage, string currencySymbol, out DateTime fromDate, out DateTime toDate, out List<BillingResourceDailySummary> records, out List<string> subscriptionIds, string userId)
        {
            fromDate = DateTime.ParseExact(from, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            toDate = DateTime.ParseExact(to, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            records = new List<BillingResourceDailySummary>();
            subscriptionIds = new List<string>();
            if (isUserUsage)
            {
                subscriptionIds = GetAllSubscriptionIdsForMonth(fromDate, userId, currencySymbol);
            }
            else
            {
                subscriptionIds.Add(requestedSubscriptionId);
            }
        }

        /// <summary>
        /// Appends one subscription's billable lines to the shared records list: the minimum
        /// monthly fee and one-time fee for the month of fromDate, each only when the query returns
        /// one, then the usage rows passed in, then add-ons for the range and service catalog items
        /// for the month.
        /// </summary>
        private static void GetContent(SelbeLix.WAP.Billing.Persistence.Sql.BillingDbContext db, DateTime fromDate, DateTime toDate, List<BillingResourceDailySummary> records, string subId, List<BillingResourceDailySummary> resourceDailySummary)
        {
            List<BillingResourceDailySummary> addOnDailySummary = db.GetSubscriptionAddOnSummary(subId, fromDate, toDate);
            BillingResourceDailySummary minimumFee = db.GetMinimumMonthlyFeeItemList(subId, fromDate);
            BillingResourceDailySummary oneTimeFee = db.GetOneTimeFeeItems(subId, fromDate);
            List<BillingResourceDailySummary> serviceCatalogItems = new ServiceCatalogTransactionLogRepository(db).GetServiceCatalogTransactionsItemList(subId, fromDate);
            // A subscription with no minimum fee or one-time fee adds nothing for it, rather than
            // a null entry.
            if (minimumFee != null)
            {
                records.Add(minimumFee);
            }
            if (oneTimeFee != null)
            {
                records.Add(oneTimeFee);
            }
            records.AddRange(resourceDailySummary);
            records.AddRange(addOnDailySummary);
            records.AddRange(serviceCatalogItems);
        }

        /// <summary>
        /// Gets subscriptions of a user which matching currency symbol
        /// </summary>
        private List<string> GetAllSubscriptionIdsForMonth(DateTime start, string userId, string currencySymbol = null)
        {
            // This context is separate from any the caller holds open, so each subscription lookup
            // reads through its own connection.
            using (var db = GetBillingDbContext())
            {
                List<ISubscriptionData> subscriptions = db.GetAllSubscriptionsForMonth(start, true).ToList();
                var u_b_coadminSubs = _subService.GetUAndBCoAdminSubscriptions(userId);
                // Co-admin candidates come from the subscription service, which is narrowed by
                // tenant eligibility to plain subscription ids for the Contains checks below.
                var subIds = _subService.GetEligibleCoAdminSubsForTenant(u_b_coadminSubs).Select(s => s.SubscriptionID).ToList();
                List<string> subIdsForLoggedInUser = new List<string>();
                bool shouldInclude = false;

                foreach (var subscription in subscriptions)
                {
                    string subscriptionCurrencySymbol = subscription.GetPricingProfile().ISOCurrencySymbol;
                    // With a currency given, a subscription must be owned by the user or be an
                    // eligible co-admin subscription, must have an ISO currency equal to
                    // currencySymbol ignoring case, and must not have been created in a later
                    // month than start. For example, "usd" matches "USD", while a subscription
                    // created the month after start is skipped.
                    if (!currencySymbol.IsNullOrEmpty())
                    {
                        shouldInclude = (userId == subscription.AdminId || subIds.Contains(subscription.SubscriptionId))
                        && subscriptionCurrencySymbol.ToUpper() == currencySymbol.ToUpper()// filter based on currency symbol
                        && start.GetDateTimeAtThisMonth() >= subscription.CreatedTime.GetDateTimeAtThisMonth();
                    }
                    else
                    {
                        shouldInclude = (userId == subscription.AdminId || subIds.Contains(subscription.SubscriptionId))
                        && start.GetDateTimeAtThisMonth() >= subscription.CreatedTime.GetDateTimeAtThisMonth();
                    }
                    // shouldInclude is reassigned on every pass, so each subscription is judged on
                    // its own values.
                    if (shouldInclude)
                    {
                        subIdsForLoggedInUser.Add(subscription.SubscriptionId);
                    }
                }

                return subIdsForLoggedInUser;
            }
        }

        /// <summary>
        /// Get SubscriptionIds which is either Owner or Coadmin for month and matching currency symbol if provided.
        /// </summary>
        private List<string> GetOwnerAndCoadminSubIdsForMonth(DateTime start, string userId, List<string> subscriptionIdList, string currencySymbol = null)
        {
            // The posted ids are validated, and those the user owns this month are removed; the
            // rest go through co-admin eligibility. The scan of all the month's subscriptions then
            // adds back every owned subscription through the AdminId test, so the result holds all
            // owned subscriptions plus the eligible posted ones, in the order the month query
            // returns them.
            using (var db = GetBillingDbContext())
            {
                List<string> validSubscriptionIds = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(_subService, subscriptionIdList);
                List<ISubscriptionData> subscriptions = db.GetAllSubscriptionsForMonth(start, true).ToList();
                List<string> currentSubscriptionIdsList = subscriptions.Where(i => i.AdminId == userId).Select(i => i.SubscriptionId).ToList();                

                var managedSubscriptionIds = validSubscriptionIds.Except(currentSubscriptionIdsList).ToList();                

                var u_coadminSubIds = _subService.GetEligibleCoAdminSubIdsForTenant(managedSubscriptionIds);
                List<string> subIdsForLoggedInUser = new List<string>();
                bool shouldInclude = false;

                // The returned flag is not needed here; the result is what the scan appended to
                // subIdsForLoggedInUser.
                shouldInclude = GetEligibleSubscriptionIds(userId, currencySymbol, subscriptions, u_coadminSubIds, subIdsForLoggedInUser, shouldInclude);

                return subIdsForLoggedInUser;
            }
        }

        /// <summary>
        /// Like GetOwnerAndCoadminSubIdsForMonth, but the co-admin candidates are the subscriptions
        /// the database records as managed by the user in the month of start, rather than a posted
        /// list.
        /// </summary>
        private List<string> GetOwnerAndManagedSubIdsForMonth(DateTime start, string userId, string currencySymbol = null)
        {
            using (var db = GetBillingDbContext())
            {
                List<ISubscriptionData> subscriptions = db.GetAllSubscriptionsForMonth(start, true).ToList();
                var managedSubscriptionIds = db.GetManagedSubscriptionIdsOfUserForMonth(start, userId);                
                var u_coadminSubIds = _subService.GetEligibleCoAdminSubIdsForTenant(managedSubscriptionIds);
                List<string> subIdsForLoggedInUser = new List<string>();
                bool shouldInclude = false;

                shouldInclude = GetEligibleSubscriptionIds(userId, currencySymbol, subscriptions, u_coadminSubIds, subIdsForLoggedInUser, shouldInclude);

                return subIdsForLoggedInUser;
            }
        }

        /// <summary>
        /// Appends to subIds each subscription that the user owns or that appears in
        /// eligibleSubscriptionIdsForCoAdmin, matching currencySymbol ignoring case when one is
        /// given; with no currency, currency is not checked. The return value is only the flag of
        /// the last subscription examined, or the passed-in shouldInclude when subscriptions is
        /// empty.
        /// </summary>
        private static bool GetEligibleSubscriptionIds(string userId, string currencySymbol, List<ISubscriptionData> subscriptions, List<string> eligibleSubscriptionIdsForCoAdmin, List<string> subIds, bool shouldInclude)
        {
            foreach (var subscription in subscriptions)
            {
                string subscriptionCurrencySymbol = subscription.GetPricingProfile().ISOCurrencySymbol;
                if (currencySymbol.IsNullOrEmpty())
                {
                    shouldInclude = (userId == subscription.AdminId || eligibleSubscriptionIdsForCoAdmin.Contains(subscription.SubscriptionId));
                }
                else
                {
                    shouldInclude = (userId == subscription.AdminId || eligibleSubscriptionIdsForCoAdmin.Contains(subscription.SubscriptionId))
                    && subscriptionCurrencySymbol.ToUpper() == currencySymbol.ToUpper();// filter based on currency symbol
                }
                if (shouldInclude)
                {
                    subIds.Add(subscription.SubscriptionId);
                }
            }
            return shouldInclude;
        }

        [HttpGet]
        public DefaultCsvSettingsOut GetDefaultCsvSettings()
        {
            using (var db = GetBillingDbContext())
            {
                return db.GetDefaultCsvSettings();
            }
        }

        [HttpGet]
        public IEnumerable<string> GetCsvColumnOrder(string subscriptionId)
        {
            using (var db = GetBillingDbContext())
            {
                return db.GetCsvColumnOrder(false);
            }
        }

        /// <summary>
        /// Assert requested subscription id has permission to view compute usage or prepaid usage
        /// </summary>
        static void AssertSubscriptionHasPermission(string subscriptionId, string requestedSubscriptionId, SelbeLix.WAP.Billing.Persistence.Sql.BillingDbContext db)
        {
            // Counts subscriptions with id subscriptionId whose AdminId equals the AdminId of
            // requestedSubscriptionId, and anything other than exactly one is denied. For example,
            // if the caller's subscription and the requested one have the same admin, the count is
            // 1 and the call is allowed; with different admins the count is 0 and SelbeLixOpError
            // is thrown.
            if (db.Subscriptions.Count(s => s.SubscriptionId == subscriptionId //current owner
                    && s.AdminId == db.Subscriptions.Where(s1 => s1.SubscriptionId == requestedSubscriptionId).Select(s1 => s1.AdminId).FirstOrDefault()) != 1)//resource owner
            {
                throw new SelbeLixOpError("Access denied");
            }
        }

        /// <summary>
        /// Get the external billing portal info for current subscribtion admin
        /// </summary>
        [HttpGet]
        public TenantBillingProviderInfo GetBillingProviderInfo(string subscriptionId)
        {
            // The portal link is built for the admin of the calling subscription, so co-admins are
            // sent to the owner's billing account.
            using (var db = GetBillingDbContext())
            {
                string adminId = db.GetSubscriptionById(subscriptionId).AdminId;

                // A blank or whitespace AdminId stops the request with an ApplicationException
                // before the external service is called.
                if (string.IsNullOrWhiteSpace(adminId))
                    throw new ApplicationException("Admin Email Id is not set for this subscription id. Please contact administrator.");

                string returnHref = "clientarea.php";
                // The injected provider service returns an auto-login link for the admin that
                // leads back to the given return page; the provider name in the result is a fixed
                // string.
                string redirectUrl = _whmcsService.GetWHMCSAutoAuthLink(adminId, returnHref);

                return new TenantBillingProviderInfo { ExternalProviderName = "WHMCS", PaymentPortalUrl = redirectUrl };
            }
        }

        /// <summary>
        /// The context is opened here and handed to the static calculator together with the
        /// subscription id and request, then closed once the metrics list is built.
        /// </summary>
        [HttpPost]
        public List<ResourceMetricResponse> GetResourceUsageMetrics(string subscriptionId, MeteredResourceMetricRequest input)
        {
            using (var db = GetBillingDbContext())
            {
                return ResourceUsageMetricsCalculator.GetResourceUsageMetrics(subscriptionId, input, db);
            }
        }

        /// <summary>
        /// Quota overviews are cached for 500 seconds, longer than the 300 used by the other cached
        /// actions.
        /// </summary>
        [HttpPost]
        [CacheOutput(ServerTimeSpan = 500)]
        public List<AzureStackQuotaOverviewOut> GetAzureStackQuotaOverviewForSubscriptions(AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            using (var db = GetBillingDbContext())
            {
                var repo = new AzureStackQuotaRepository(db);
                return repo.GetAzureStackQuotaOverviewForSubscriptions(azureStackQuotaOverviewIn);
            }
        }

        /// <summary>
        /// Trend data is read through the same repository type as the overview, and is also cached
        /// for 500 seconds.
        /// </summary>
        [HttpPost]
        [CacheOutput(ServerTimeSpan = 500)]
        public List<AzureStackQuotaTrendOut> GetAzureStackQuotaTrendForSubscription(AzureStackQuotaTrendIn azureStackQuotaTrendIn)
        {
            using (var db = GetBillingDbContext())
            {
                var repo = new AzureStackQuotaRepository(db);
                return repo.GetAzureStackQuotaTrendForSubscription(azureStackQuotaTrendIn);
            }
        }

    }
}
