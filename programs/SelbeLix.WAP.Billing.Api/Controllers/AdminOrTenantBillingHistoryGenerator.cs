/*
 * Builds billing history results and CSV exports of usage, quota, subscription and add-on data,
 * either across all subscriptions or limited to one tenant. The constructor fixes the tenant mode
 * and user id, and GetBillingHistoriesForCycle copies them and the given context into static
 * properties of BillingHistoryCalculator before it computes. Each CSV method gets public instance
 * properties by reflection, a column order and rows from the database, then passes them with the
 * default CSV settings to CsvColumnOrderingHelper. The bytes go into a CsvDataOut named from a
 * report prefix plus the start date in the settings' file-name format. Daily and monthly detail
 * exports share GetSummaryParams to pick subscription ids and GetContent to append fee, add-on and
 * service-catalog rows for each subscription.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    /// <summary>
    /// Holds only the tenant mode and user id set at construction; every database access goes
    /// through a context passed in by the caller, except GetRows, which opens its own.
    /// </summary>
    internal class AdminOrTenantBillingHistoryGenerator : BillingCommonApiController
    {
        /// <summary>
        /// True when results must be limited to one tenant; it is copied into
        /// BillingHistoryCalculator on every history request.
        /// </summary>
        private readonly bool isForTenant;
        /// <summary>
        /// Tenant user id; the constructor requires it when isForTenant is true and otherwise
        /// allows it to be null.
        /// </summary>
        private readonly string tenantUserId;

        /// <summary>
        /// A tenant-mode instance with a null or empty user id throws ArgumentException, so no
        /// tenant-mode generator exists without an id. Admin mode accepts the default null.
        /// </summary>
        public AdminOrTenantBillingHistoryGenerator(
            bool isForTenant,
            string tenantUserId = null)
        {
            this.isForTenant = isForTenant;
            this.tenantUserId = tenantUserId;
            if (isForTenant && string.IsNullOrEmpty(tenantUserId))
                throw new ArgumentException("Tenant UserId should be passed");
        }

        public BillingUsageSummaryListOut GetBillingHistoriesForCycle(BillingCyclePeriodInput cycle,
            BillingDbContext db, string userId = null, List<string> subscriptionIds = null)
        {
            // BillingHistoryCalculator is configured through static properties, so all three must
            // be assigned before the compute call. They remain set after this method returns and
            // are replaced by the next caller.
            BillingHistoryCalculator.IsForTenant = isForTenant;
            BillingHistoryCalculator.TenantUserId = tenantUserId;
            BillingHistoryCalculator.DbContext = db;
            return BillingHistoryCalculator
                .ComputeBillingHistoriesForCycle(cycle, userId, subscriptionIds);
        }

        /// <summary>
        /// Collects the subscriptions that belong in a billing cycle. Tenant mode validates the
        /// requested ids and loads the tenant's own and co-admin subscriptions; admin mode loads
        /// every subscription for the month. The list is sorted by SubscriptionId, and entries
        /// without a name, repeats and subscriptions created after the cycle month are dropped.
        /// </summary>
        private List<ISubscriptionData> GetSubscriptionsForBillingCycle(
            BillingDbContext db,
            DateTime cycleStart,
            string userId,
            List<string> subscriptionIds)
        {
            var result = new List<ISubscriptionData>();
            var allSubsForPeriod = new List<ISubscriptionData>();

            if (isForTenant)
            {
                // Only ids that SubscriptionHelper accepts for the logged-in user are passed on.
                // GetSubscriptionsOfTenant runs the same check on them again.
                var validSubIds =
                SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(db, subscriptionIds);                
                var subsList = GetSubscriptionsOfTenant(db, userId, validSubIds, cycleStart);
                // The SubscriptionData list is upcast to ISubscriptionData so both branches fill
                // the same variable.
                allSubsForPeriod = subsList.OrderBy(i => i.SubscriptionId)
                                           .ToList<ISubscriptionData>();
            }
            else
            {
                var userSubs = db.GetAllSubscriptionsForMonth(cycleStart, true);
                allSubsForPeriod = userSubs.OrderBy(i => i.SubscriptionId)
                                           .ToList();
            }

            foreach (var sub in allSubsForPeriod)
            {
                if (sub.SubscriptionName == null)
                    continue;

                // Contains relies on the Equals of the ISubscriptionData implementation. A
                // co-admin subscription that is also one of the tenant's own is therefore kept
                // once only if Equals treats the two objects as equal.
                if (result.Contains(sub))
                    continue;


                // handling partial usage
                var addSubtoResult = cycleStart.GetDateTimeAtThisMonth()
                                        >= sub.CreatedTime.GetDateTimeAtThisMonth();
                // The subscription is kept only when the cycle-start value from
                // GetDateTimeAtThisMonth is not earlier than the one for its creation time. A
                // subscription created during the cycle month passes, and one created in a later
                // month does not.
                if (addSubtoResult)
                    result.Add(sub);
            }

            return result;
        }
        /// <summary>
        /// Returns the tenant's own subscriptions for the month first, followed by each valid
        /// co-admin subscription loaded with its pricing profile. Duplicates are not removed here.
        /// A null or empty coAdminSubIds returns just the own subscriptions.
        /// </summary>
        public List<SubscriptionData> GetSubscriptionsOfTenant(BillingDbContext db,
                string userId, List<string> coAdminSubIds, DateTime cycleStart)
        {
            var subsList = new List<SubscriptionData>();
            var ownSubscriptions = db.GetAllTenantSubscriptionsForMonth(cycleStart, userId, true);

            if (!coAdminSubIds.IsNullOrEmpty())
            {
                var validSubIds =
                    SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(db, coAdminSubIds);
                // Each id causes its own GetSubscriptionWithPricingProfile query, so the cost
                // grows with the number of co-admin ids.
                foreach (var subId in validSubIds)
                {
                    var coAdminSub = db.GetSubscriptionWithPricingProfile(subId);
                    subsList.Add(coAdminSub);
                }
            }
            return ownSubscriptions.Concat(subsList).ToList();
        }

        /// <summary>
        /// Covers the whole calendar month from year and month: start is the first day, and end
        /// comes from GetDateTimeForLastDayInThisMonth. isOverallUsage switches the columns,
        /// properties and rows to per-subscription summaries; otherwise daily resource rows are
        /// produced for one subscription or, when detailed, for every matching subscription.
        /// </summary>
        public CsvDataOut GetDailyUsageCsv(BillingDbContext db,
            string subscriptionId, int year, int month, string currencySymbol,
            bool isOverallUsage, bool isOverallDetailedUsage)
        {
            var start = new DateTime(year, month, 1);
            var end = start.GetDateTimeForLastDayInThisMonth();
            var colOrder = db.GetCsvColumnOrder(isOverallUsage).ToList();

            var props = isOverallUsage
                ? GetSubscriptionSummaryPropertyInfo()
                : GetDailyResourcePropertyInfo();

            // The cast lets the ternary combine the List of BillingSubscriptionUsageSummary with
            // the List of BillingResourceDailySummary under one IEnumerable of object.
            var rows = isOverallUsage
                ? (IEnumerable<object>)GetRows(new BillingCyclePeriodInput(year, month), currencySymbol)
                : GetDailySummay(db, subscriptionId, start,
                        end, currencySymbol, isOverallUsage, isOverallDetailedUsage);

            return GetCsvDataOut(db, subscriptionId,
            isOverallUsage, isOverallDetailedUsage, props, rows, start, colOrder);
        }

        /// <summary>
        /// Builds the quota report for the requested period. The column order comes from
        /// GetCsvColumnOrderForAzSQuota with false, and the rows come from the quota overview for
        /// the requested subscriptions.
        /// </summary>
        public CsvDataOut GetAzureStackQuotaMonthlySummaryCsv(BillingDbContext db,AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            var start = azureStackQuotaOverviewIn.QuotaPeriod.StartDate;
            var end = azureStackQuotaOverviewIn.QuotaPeriod.EndDate;

            var biillingRepository = new AzureStackQuotaRepository(db);
            var colOrder = biillingRepository.GetCsvColumnOrderForAzSQuota(false);

            var props = typeof(AzureStackQuotaResourceOut).GetProperties(System.Reflection.BindingFlags.Public |
                                                            System.Reflection.BindingFlags.Instance |
                                                            System.Reflection.BindingFlags.GetProperty);
            var azsOutputs= biillingRepository.GetAzureStackQuotaOverviewForSubscriptions(azureStackQuotaOverviewIn);

            // Flattens the quota resources of every subscription into one row list and keeps only
            // resources with ConsumedQuota above zero. A resource with zero consumption produces
            // no row.
            var rows = azsOutputs.SelectMany(azs => azs.AzureStackQuotaResources)
                 .Where(azs => azs.ConsumedQuota > 0).ToList();
            // The file name uses the first subscription's name. With no subscriptions the name is
            // null, which concatenates as empty, giving MonthlyQuotaConsumptionReport__ followed
            // by the date.
            return GetCsvDataOutForAzSQuota(db, props, rows,
                azsOutputs.FirstOrDefault()?.SubscriptionName,
                start, colOrder);
        }

        /// <summary>
        /// Writes the resource-instance rows exactly as the caller supplies them, in the order
        /// given by GetCsvColumnOrderForResourceUsage. start only affects the file name.
        /// </summary>
        public CsvDataOut GetResourceUsageCsvForSubscription(BillingDbContext db, DateTime start,
            IEnumerable<ResourceInstanceOut> resourceSummaryAsCsv)
        {
            var biillingRepository = new ResourceUtilizationRepository(db);
            var colOrder = biillingRepository.GetCsvColumnOrderForResourceUsage();
            var props = typeof(ResourceInstanceOut).GetProperties(System.Reflection.BindingFlags.Public |
                                                            System.Reflection.BindingFlags.Instance |
                                                            System.Reflection.BindingFlags.GetProperty);            

            var rows = resourceSummaryAsCsv;
            return GetCsvDataOutForResourceUsage(db, props, rows, start, colOrder);
        }

        /// <summary>
        /// Shared CSV step for the resource usage report: it formats the bytes with the default
        /// settings and names the file ResourceUsageReport_ plus the formatted start date.
        /// </summary>
        private CsvDataOut GetCsvDataOutForResourceUsage(BillingDbContext db, System.Reflection.PropertyInfo[] props, IEnumerable<object> rows, DateTime start, List<string> colOrder)
        {
            var csvSettings = db.GetDefaultCsvSettings();
            byte[] csvContentBytes = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder,
                                                                props, rows, csvSettings);
            var fileName = "ResourceUsageReport_" + start.ToString(csvSettings.DateFormatForCsvFileName) + ".csv";

            return new CsvDataOut(fileName, csvContentBytes);
        }

        /// <summary>
        /// Builds the subscription summary report for the cycle. start is the first day of the
        /// cycle's month and is used only in the file name; the rows come from
        /// GetSubscriptionSummaryForMonth.
        /// </summary>
        public CsvDataOut GetSubscriptionMonthlySummaryCsv(BillingDbContext db, BillingCyclePeriodInput billingCycle)
        {
            var start = new DateTime(billingCycle.Year, billingCycle.Month, 1);

            var biillingRepository = new ResourceUtilizationRepository(db);
            var colOrder = biillingRepository.GetCsvColumnOrderForSubscriptionSummary();
            var props = typeof(SubscriptionInfo).GetProperties(System.Reflection.BindingFlags.Public |
                                                            System.Reflection.BindingFlags.Instance |
                                                            System.Reflection.BindingFlags.GetProperty);

            var rows =db.GetSubscriptionSummaryForMonth(billingCycle);
            return GetCsvDataOutForSubscriptionSummary(db, props, rows, start, colOrder);
        }

        /// <summary>
        /// Daily rows come only from subscriptionIdList, and subscriptionId,
        /// requestedSubscriptionId and isUserUsage only shape the file name. Columns use the
        /// non-overall order, matching the BillingResourceDailySummary properties.
        /// </summary>
        public CsvDataOut GetDailyUsageCsvForSubscriptions(BillingDbContext db,
                                                string subscriptionId,
                                                string requestedSubscriptionId,
                                                DateTime start, DateTime end,
                                                bool isUserUsage,
                                                string currencySymbol,
                                                List<string> subscriptionIdList,
                                                bool showOnlyForSubscriptions = false)
        {
            var props = GetDailyResourcePropertyInfo();
            var rows = new List<BillingResourceDailySummary>();
            var dbColumns = db.GetCsvColumnOrder(false).ToList();

            // Fills rows in place; the rows list must exist before this call because
            // GetDailySummaryData appends to it and returns nothing.
            GetDailySummaryData(db, start, end, rows, subscriptionIdList);

            return GetCsvDataOutForTenant(db, subscriptionId, isUserUsage, requestedSubscriptionId, props,
                rows, start, dbColumns);
        }


        /// <summary>
        /// Same as GetDailyUsageCsv except that the detail rows come from the monthly resource
        /// summary instead of the daily one. The overall branch still builds its rows from the
        /// billing history for the cycle.
        /// </summary>
        public CsvDataOut GetMonthlyUsageCsv(BillingDbContext db,
                                    string subscriptionId,
                                    int year, int month,
                                    string currencySymbol,
                                    bool isOverallUsage,
                                    bool isOverallDetailedUsage)
        {
            var start = new DateTime(year, month, 1);
            var end = start.GetDateTimeForLastDayInThisMonth();
            var colOrder = db.GetCsvColumnOrder(isOverallUsage).ToList();

            var props = isOverallUsage
                ? GetSubscriptionSummaryPropertyInfo()
                : GetDailyResourcePropertyInfo();

            var rows = isOverallUsage
                ? (IEnumerable<object>)GetRows(new BillingCyclePeriodInput(year, month), currencySymbol)
                : GetMonthlySummay(db, subscriptionId, start, /* showing report start date as start */
                        end, currencySymbol, isOverallUsage, isOverallDetailedUsage);

            return GetCsvDataOut(db, subscriptionId,
            isOverallUsage, isOverallDetailedUsage, props, rows, start, colOrder);
        }


        /// <summary>
        /// Monthly counterpart of GetDailyUsageCsvForSubscriptions: the rows list is filled from
        /// the monthly summary for each id in subscriptionIdList. The file is named the same way,
        /// through GetCsvDataOutForTenant.
        /// </summary>
        public CsvDataOut GetMonthlyUsageCsvForSubscriptions(BillingDbContext db,
                                                string subscriptionId,
                                                string requestedSubscriptionId,
                                                DateTime start, DateTime end,
                                                bool isUserUsage,
                                                string currencySymbol,
                                                List<string> subscriptionIdList,
                                                bool showOnlyForSubscriptions = false)
        {
            var props = GetDailyResourcePropertyInfo();
            var rows = new List<BillingResourceDailySummary>();
            var dbColumns = db.GetCsvColumnOrder(false).ToList();

            GetMonthlySummaryData(db, start, end, rows, subscriptionIdList);

            return GetCsvDataOutForTenant(db, subscriptionId, isUserUsage, requestedSubscriptionId, props,
                rows, start, dbColumns);
        }

        /// <summary>
        /// Chooses the file name from the two flags. Overall or detailed exports are named
        /// UsageReport_Subscriptions_ plus the date. Only when both flags are false does the name
        /// become MonthlyUsageReport_, the subscription id and the date, whether the daily or the
        /// monthly export called it.
        /// </summary>
        private CsvDataOut GetCsvDataOut(BillingDbContext db,
        string subscriptionId,
        bool isOverallUsage,
        bool isOverallDetailedUsage,
        System.Reflection.PropertyInfo[] props,
        IEnumerable<object> rows,
        DateTime start,
        List<string> colOrder)
        {
            var csvSettings = db.GetDefaultCsvSettings();
            byte[] csvContentBytes = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder,
                                                                props, rows, csvSettings);
            var fileName = "UsageReport_Subscriptions_" + start.ToString(csvSettings.DateFormatForCsvFileName) + ".csv";
            if (!isOverallUsage && !isOverallDetailedUsage)
                fileName = "MonthlyUsageReport_" + subscriptionId + "_" + start.ToString(csvSettings.DateFormatForCsvFileName) + ".csv";

            return new CsvDataOut(fileName, csvContentBytes);
        }

        /// <summary>
        /// Shared CSV step for the quota report; the subscription name is inserted between the
        /// prefix and the formatted start date.
        /// </summary>
        private CsvDataOut GetCsvDataOutForAzSQuota(BillingDbContext db,
            System.Reflection.PropertyInfo[] props,
            IEnumerable<object> rows, string subscriptionName,
            DateTime start,
            List<string> colOrder)
        {
            var csvSettings = db.GetDefaultCsvSettings();
            byte[] csvContentBytes = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder,
                                                                props, rows, csvSettings);
            var fileName = "MonthlyQuotaConsumptionReport_" + subscriptionName + "_" + start.ToString(csvSettings.DateFormatForCsvFileName) + ".csv";

            return new CsvDataOut(fileName, csvContentBytes);
        }

        /// <summary>
        /// Shared CSV step for the subscription summary; the file name is
        /// MonthlySubscriptionSummaryReport_ plus the formatted start date.
        /// </summary>
        private CsvDataOut GetCsvDataOutForSubscriptionSummary(BillingDbContext db, 
            System.Reflection.PropertyInfo[] props, 
            IEnumerable<object> rows, 
            DateTime start, 
            List<string> colOrder)
        {
            var csvSettings = db.GetDefaultCsvSettings();
            byte[] csvContentBytes = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder,
                                                                props, rows, csvSettings);
            var fileName = "MonthlySubscriptionSummaryReport_" + start.ToString(csvSettings.DateFormatForCsvFileName) + ".csv";

            return new CsvDataOut(fileName, csvContentBytes);
        }

        /// <summary>
        /// For a user's own usage (isUserUsage true) the name is UsageHistory_ plus the date.
        /// Otherwise the requested subscription id is appended after the date.
        /// </summary>
        private CsvDataOut GetCsvDataOutForTenant(BillingDbContext db,
                                        string subscriptionId,
                                        bool isUserUsage,
                                        string requestedSubscriptionId,
                                        System.Reflection.PropertyInfo[] props,
                                        IEnumerable<object> rows,
                                        DateTime start,
                                        List<string> colOrder)
        {
            var csvSettings = db.GetDefaultCsvSettings();
            byte[] csvContentBytes = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder,
                                                                props, rows, csvSettings);
            var fileName = "UsageHistory_" + start.ToString(csvSettings.DateFormatForCsvFileName) + ".csv";
            if (!isUserUsage)
                fileName = "UsageHistory_" + start.ToString(csvSettings.DateFormatForCsvFileName) + "_" + requestedSubscriptionId + ".csv";

            return new CsvDataOut(fileName, csvContentBytes);
        }

        /// <summary>
        /// Gets the subscription ids and an empty record list from GetSummaryParams, then fills the
        /// list with the daily data for each id. isOverallUsage is accepted but not read here.
        /// </summary>
        private List<BillingResourceDailySummary> GetDailySummay(BillingDbContext db,
                                                                string subscriptionId,
                                                                DateTime fromDate,
                                                                DateTime toDate,
                                                                string currencySymbol,
                                                                bool isOverallUsage,
                                                                bool isOverallDetailedUsage)
        {
            List<BillingResourceDailySummary> records;
            List<string> subscriptionIds;
            GetSummaryParams(db, subscriptionId, isOverallDetailedUsage, currencySymbol,
                fromDate, toDate, out records, out subscriptionIds);
            GetDailySummaryData(db, fromDate, toDate, records, subscriptionIds);

            return records;
        }

        /// <summary>
        /// For each id in order, loads the daily resource summary for the range and has GetContent
        /// append that subscription's fee rows, resource rows, add-ons and service-catalog entries
        /// to records. An empty id list leaves records unchanged.
        /// </summary>
        private static void GetDailySummaryData(BillingDbContext db,
            DateTime fromDate, DateTime toDate,
            List<BillingResourceDailySummary> records, List<string> subscriptionIds)
        {
            foreach (var subId in subscriptionIds)
            {
                // ToList runs the query now, so GetContent receives a materialized list.
                var resourceDailySummary = db.GetBillingResourceDailySummary(subId, fromDate, toDate).ToList();
                GetContent(db, fromDate, toDate, records, subId, resourceDailySummary);
            }
        }

        /// <summary>
        /// Monthly twin of GetDailySummay: it uses the same id selection, with the rows taken from
        /// GetBillingResourceMonthlySummary.
        /// </summary>
        private List<BillingResourceDailySummary> GetMonthlySummay(BillingDbContext db,
                                                                    string subscriptionId,
                                                                    DateTime fromDate,
                                                                    DateTime toDate,
                                                                    string currencySymbol,
                                                                    bool isOverallUsage,
                                                                    bool isOverallDetailedUsage)
        {
            List<BillingResourceDailySummary> records;
            List<string> subscriptionIds;
            GetSummaryParams(db, subscriptionId, isOverallDetailedUsage, currencySymbol,
                fromDate, toDate, out records, out subscriptionIds);
            GetMonthlySummaryData(db, fromDate, toDate, records, subscriptionIds);

            return records;
        }

        /// <summary>
        /// Like GetDailySummaryData, it appends to the caller's list in the order of
        /// subscriptionIds, one subscription's block after another.
        /// </summary>
        private static void GetMonthlySummaryData(BillingDbContext db,
            DateTime fromDate, DateTime toDate,
            List<BillingResourceDailySummary> records, List<string> subscriptionIds)
        {
            foreach (var subId in subscriptionIds)
            {
                var resourceMonthlySummary =
                    db.GetBillingResourceMonthlySummary(subId, fromDate, toDate).ToList();
                GetContent(db, fromDate, toDate, records, subId, resourceMonthlySummary);
            }
        }

        /// <summary>
        /// Opens and disposes its own context instead of using the caller's. A null billing history
        /// gives an empty list.
        /// </summary>
        private List<BillingSubscriptionUsageSummary> GetRows(
                                BillingCyclePeriodInput cycle, string currencySymbol)
        {
            using (var db = GetBillingDbContext())
            {
                List<BillingSubscriptionUsageSummary> subscriptions = new List<BillingSubscriptionUsageSummary>();
                var subscriptionUsages = new BillingHistoryRepository(db)
                        .GetBillingHistoryForBillingCycle(cycle);

                if (subscriptionUsages == null)
                    return subscriptions;

                subscriptions = subscriptionUsages.Subscriptions;
                // Keeps only subscriptions whose currency equals currencySymbol with ==, which is
                // case-sensitive, unlike the upper-cased comparison in
                // GetAllSubscriptionIdsForMonth. A null currencySymbol keeps only entries whose
                // symbol is null.
                return subscriptions.Where(s => s.ISOCurrencySymbol == currencySymbol).ToList();
            }
        }

        /// <summary>
        /// Appends one subscription's rows in a fixed order: the minimum monthly fee and the
        /// one-time fee (each only when not null), then the resource summary, the add-on summary
        /// and the service-catalog transactions. The minimum fee, one-time fee and service-catalog
        /// lookups use only fromDate, not the range.
        /// </summary>
        private static void GetContent(BillingDbContext db, DateTime fromDate, DateTime toDate,
            List<BillingResourceDailySummary> records, string subId,
            List<BillingResourceDailySummary> resourceMonthlySummary)
        {
            var billingAddOnSummaryItems = db.GetSubscriptionAddOnSummary(subId, fromDate, toDate);
            var minFeeItems = db.GetMinimumMonthlyFeeItemList(subId, fromDate);
            var subscriptionCreationFeeItems = db.GetOneTimeFeeItems(subId, fromDate);

            var serviceCatalogTransactionLogRepository = new ServiceCatalogTransactionLogRepository(db);
            var serviceCatalogTransactionsList = serviceCatalogTransactionLogRepository.GetServiceCatalogTransactionsItemList(subId, fromDate);

            if (minFeeItems != null)
            {
                records.Add(minFeeItems);
            }

            if (subscriptionCreationFeeItems != null)
            {
                records.Add(subscriptionCreationFeeItems);
            }

            records.AddRange(resourceMonthlySummary);
            records.AddRange(billingAddOnSummaryItems);
            records.AddRange(serviceCatalogTransactionsList);
        }

        /// <summary>
        /// Always starts with an empty records list. Detailed usage selects every subscription for
        /// the month that matches the currency; otherwise the list holds just subscriptionId, even
        /// when it is null.
        /// </summary>
        private void GetSummaryParams(BillingDbContext db,
            string subscriptionId, bool isOverallDetailedUsage,
            string currencySymbol, DateTime fromDate, DateTime toDate,
            out List<BillingResourceDailySummary> records,
            out List<string> subscriptionIds)
        {
            records = new List<BillingResourceDailySummary>();
            subscriptionIds = new List<string>();
            if (isOverallDetailedUsage)
                subscriptionIds = GetAllSubscriptionIdsForMonth(
                        db, fromDate, currencySymbol);
            else
                subscriptionIds.Add(subscriptionId);
        }

        /// <summary>
        /// Loads every subscription for the month and keeps those created no later than the start
        /// month. When a currency is given, the subscription's pricing-profile currency must also
        /// match.
        /// </summary>
        private List<string> GetAllSubscriptionIdsForMonth(BillingDbContext db,
            DateTime start, string currencySymbol)
        {
            var subscriptions = db.GetAllSubscriptionsForMonth(start, true).ToList();
            var subscriptionIds = new List<string>();
            bool addToList = false;
            foreach (var subscription in subscriptions)
            {
                // Every subscription's pricing profile is read, even when no currency filter
                // applies.
                string subscriptionCurrencySymbol = subscription.GetPricingProfile().ISOCurrencySymbol;
                if (!currencySymbol.IsNullOrEmpty())
                {
                    // Both sides are upper-cased, so usd and USD match. addToList is reassigned on
                    // each pass, so no result carries over from the previous subscription.
                    addToList =
                        subscriptionCurrencySymbol.ToUpper() == currencySymbol.ToUpper()
                        && start.GetDateTimeAtThisMonth() >= subscription.CreatedTime.GetDateTimeAtThisMonth();
                }
                else
                {
                    addToList =
                        start.GetDateTimeAtThisMonth() >= subscription.CreatedTime.GetDateTimeAtThisMonth();
                }

                if (addToList)
                    subscriptionIds.Add(subscription.SubscriptionId);
            }

            return subscriptionIds;
        }

        /// <summary>
        /// Public instance properties of BillingResourceDailySummary, used as the candidate CSV
        /// columns for daily and monthly detail rows.
        /// </summary>
        private static System.Reflection.PropertyInfo[] GetDailyResourcePropertyInfo()
        {
            return typeof(BillingResourceDailySummary).GetProperties(System.Reflection.BindingFlags.Public |
                                                            System.Reflection.BindingFlags.Instance |
                                                            System.Reflection.BindingFlags.GetProperty);
        }

        /// <summary>
        /// Public instance properties of BillingSubscriptionUsageSummary, used when an export lists
        /// one summary row per subscription.
        /// </summary>
        private static System.Reflection.PropertyInfo[] GetSubscriptionSummaryPropertyInfo()
        {
            return typeof(BillingSubscriptionUsageSummary).GetProperties(System.Reflection.BindingFlags.Public |
                                                            System.Reflection.BindingFlags.Instance |
                                                            System.Reflection.BindingFlags.GetProperty);
        }

        /// <summary>
        /// Builds the add-on summary report for the cycle. The rows come from
        /// GetAddOnSummaryForMonth and the columns from GetCsvColumnOrderForAddOnSummary; start is
        /// used only in the file name.
        /// </summary>
        public CsvDataOut GetAddOnMonthlySummaryAsCsv(BillingDbContext db, BillingCyclePeriodInput billingCycle)
        {
            var start = new DateTime(billingCycle.Year, billingCycle.Month, 1);

            var billingRepository = new ResourceUtilizationRepository(db);
            var colOrder = billingRepository.GetCsvColumnOrderForAddOnSummary();
            var props = typeof(AddOnSummaryOut).GetProperties(System.Reflection.BindingFlags.Public |
                                                            System.Reflection.BindingFlags.Instance |
                                                            System.Reflection.BindingFlags.GetProperty);

            var rows = db.GetAddOnSummaryForMonth(billingCycle);
            return GetCsvDataOutForAddOnSummary(db, props, rows, start, colOrder);
        }

        /// <summary>
        /// Shared CSV step for the add-on summary; the file name is MonthlyAddOnSummaryReport_ plus
        /// the formatted start date.
        /// </summary>
        private CsvDataOut GetCsvDataOutForAddOnSummary(BillingDbContext db,
            System.Reflection.PropertyInfo[] props,
            IEnumerable<object> rows,
            DateTime start,
            List<string> colOrder)
        {
            var csvSettings = db.GetDefaultCsvSettings();
            byte[] csvContentBytes = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder,
                                                                props, rows, csvSettings);
            var fileName = "MonthlyAddOnSummaryReport_" + start.ToString(csvSettings.DateFormatForCsvFileName) + ".csv";

            return new CsvDataOut(fileName, csvContentBytes);
        }

    }

}
