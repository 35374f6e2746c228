/*
 * Builds billing reports for an administrator view or for one tenant's view, chosen once in the
 * constructor: a billing history summary for a cycle, and CSV files of resource usage, quota
 * consumption, subscription summaries and add-on summaries. Each CSV method picks a row type,
 * loads rows from the BillingDbContext or a repository, and fetches a column order. It then passes
 * the row type's public properties, the rows, the column order and the default CSV settings to
 * CsvColumnOrderingHelper. Finally it names the file from the report kind and the period start.
 * Per-resource reports first gather subscription IDs, then append each subscription's fee,
 * resource, add-on and service catalog rows into one shared list.
 */
using SelbeLix.WAP.Billing.Common.Contracts.AzureStack;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    /// <summary>
    /// GetBillingDbContext, used by GetRows, comes from BillingCommonApiController; the other
    /// methods work on the context the caller passes in and never dispose it.
    /// </summary>
    class AdminOrTenantBillingHistoryGenerator : BillingCommonApiController
    {
        /// <summary>
        /// Selects the tenant branch in GetSubscriptionsForBillingCycle and is forwarded to
        /// BillingHistoryCalculator before every history computation.
        /// </summary>
        private readonly bool isForTenant;
        /// <summary>
        /// Must be non-empty when isForTenant is true; the admin view may leave it null.
        /// </summary>
        private readonly string tenantUserId;

        public AdminOrTenantBillingHistoryGenerator(bool isForTenant, string tenantUserId=null)
        {
            this.isForTenant = isForTenant;
            this.tenantUserId = tenantUserId;
            // A tenant generator with a null or empty user ID is rejected; the fields are already
            // assigned, but the instance never reaches the caller when this throws.
            if (isForTenant && String.IsNullOrEmpty(tenantUserId))
            {
                throw new ArgumentException("Tenant UserId should be passed");
            }
        }

        public BillingUsageSummaryListOut GetBillingHistoriesForCycle(BillingCyclePeriodInput cycle, BillingDbContext db, string userId = null, List<string> subscriptionIds = null)
        {
            // All three values must be assigned before ComputeBillingHistoriesForCycle runs,
            // because that call receives only the cycle, user and subscription filter; each call
            // overwrites whatever the previous call left there.
            BillingHistoryCalculator.IsForTenant = isForTenant;
            BillingHistoryCalculator.TenantUserId = tenantUserId;
            BillingHistoryCalculator.DbContext = db;
            return BillingHistoryCalculator.ComputeBillingHistoriesForCycle(cycle, userId, subscriptionIds);
        }
        /// <summary>
        /// In the tenant view, the requested IDs are validated for the logged-in user and the
        /// tenant's own and co-admin subscriptions are loaded; in the admin view, every
        /// subscription the context reports for the month is loaded. Both lists are sorted by
        /// SubscriptionId, so the result keeps that order.
        /// </summary>
        private List<Common.Contracts.ISubscriptionData> GetSubscriptionsForBillingCycle(BillingDbContext db, DateTime cycleStart, string userId, List<string> subscriptionIds)
        {
            List<Common.Contracts.ISubscriptionData> subs = new List<Common.Contracts.ISubscriptionData>();
            List<Common.Contracts.ISubscriptionData> allSubs = new List<Common.Contracts.ISubscriptionData>();
            if (isForTenant)
            {
                // The IDs returned here are passed on as co-admin IDs, and
                // GetSubscriptionsOfTenant validates them a second time.
                var allUserSubIds = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(db, subscriptionIds);
                allSubs = new List<Common.Contracts.ISubscriptionData>(GetSubscriptionsOfTenant(db, userId, allUserSubIds, cycleStart).OrderBy(i => i.SubscriptionId));
            }
            else
            {
                allSubs = db.GetAllSubscriptionsForMonth(cycleStart, isReportingForBilling: true).OrderBy(i => i.SubscriptionId).ToList();
            }
            foreach (var s in allSubs)
            {
                // Subscriptions with a null name are left out of the result.
                if (s.SubscriptionName != null)
                {
                    // Contains relies on the element type's equality, so a subscription that
                    // appears as both tenant-owned and co-admin is kept once only when that
                    // equality treats the two objects as equal.
                    if (!subs.Contains(s))
                    {
                        // Keeps a subscription only if its creation, mapped through
                        // GetDateTimeAtThisMonth, is not later than the cycle start mapped the
                        // same way; a subscription created after the cycle is skipped.
                        if (cycleStart.GetDateTimeAtThisMonth()>= s.CreatedTime.GetDateTimeAtThisMonth())
                        {
                            subs.Add(s);
                        }
                    }
                }
            }
            return subs;
        }

        /// <summary>
        /// Returns the tenant's own subscriptions for the month followed by one entry per validated
        /// co-admin ID; Concat keeps duplicates. A null or empty coAdminSubIds gives just the
        /// tenant's own list.
        /// </summary>
        public List<SubscriptionData> GetSubscriptionsOfTenant(BillingDbContext db, string userId, List<string> coAdminSubIds, DateTime cycleStart)
        {
            List<SubscriptionData> allTenantSubIds = new List<SubscriptionData>();
            List<SubscriptionData> subs
                = db.GetAllTenantSubscriptionsForMonth(cycleStart, userId, isReportingForBilling: true);
            if(!coAdminSubIds.IsNullOrEmpty())
            {
                var validSubIds = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(db, coAdminSubIds); // Validate all co-admin subscriptions also
                foreach(var subId in validSubIds)
                {
                    // This is one database lookup per validated ID, so the cost grows with the
                    // number of co-admin subscriptions.
                    var coAdminSub = db.GetSubscriptionWithPricingProfile(subId);
                    allTenantSubIds.Add(coAdminSub);
                }
            }
            return subs.Concat(allTenantSubIds).ToList();
        }

        /// <summary>
        /// The report covers one calendar month: start is day 1 of year/month and end comes from
        /// GetDateTimeForLastDayInThisMonth. new DateTime throws ArgumentOutOfRangeException for a
        /// month outside 1 to 12.
        /// </summary>
        public CsvDataOut GetDailyUsageCsv(BillingDbContext db, string subscriptionId, int year, int month, string currencySymbol, bool isOverallUsage, bool isOverallDetailedUsage)
        {
            var start = new DateTime(year, month, 1);
            var end = start.GetDateTimeForLastDayInThisMonth();
            // The column order is chosen by the same flag that chooses the row type below, so the
            // columns match the rows.
            var colOrder = db.GetCsvColumnOrder(isOverallUsage).ToList();
            System.Reflection.PropertyInfo[] props;
            IEnumerable<Object> rows;
            if (!isOverallUsage)
            {
                // props and rows are always switched together, so the property list describes the
                // type of the rows handed to the CSV helper.
                props = GetDailyResourcePropertyInfo();
                rows = GetDailySummay(db, subscriptionId, start, end, currencySymbol, isOverallUsage, isOverallDetailedUsage);
            }
            else
            {
                props = GetSubscriptionSummaryPropertyInfo();
                // GetRows opens its own context instead of using db, and reads stored billing
                // history filtered by currency.
                rows = GetRows(new BillingCyclePeriodInput(year, month), currencySymbol);
            }
            return GetCsvDataOut(db, subscriptionId, isOverallUsage, isOverallDetailedUsage, props, rows, start, colOrder);
        }

        public CsvDataOut GetAzureStackQuotaMonthlySummaryCsv(BillingDbContext db, AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            // The period's start dates the file name; the repository call receives the whole input
            // and applies the period itself.
            var start = azureStackQuotaOverviewIn.QuotaPeriod.StartDate;
            var end = azureStackQuotaOverviewIn.QuotaPeriod.EndDate;
            var azureStackQuotaRepository = new AzureStackQuotaRepository(db);
            var colOrder = azureStackQuotaRepository.GetCsvColumnOrderForAzSQuota(false);
            var props = typeof(AzureStackQuotaResourceOut).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty);
            var subqutoaOverviewList = azureStackQuotaRepository.GetAzureStackQuotaOverviewForSubscriptions(azureStackQuotaOverviewIn);
            // Resources from all returned subscriptions are flattened into one list, and only
            // those with ConsumedQuota above zero become rows.
            var rows = subqutoaOverviewList.SelectMany(azs => azs.AzureStackQuotaResources).Where(azs => azs.ConsumedQuota > decimal.Zero).ToList();
            // The file name uses the first overview's SubscriptionName; with no overviews
            // FirstOrDefault yields null, and the concatenation gives an empty name segment.
            return GetCsvDataOutForAzSQuota(db, props, rows, subqutoaOverviewList.Select(s => s.SubscriptionName).FirstOrDefault(), start, colOrder);
        }

        /// <summary>
        /// Rows come straight from GetSubscriptionSummaryForMonth and are described by
        /// SubscriptionInfo's properties, with the column order taken from
        /// ResourceUtilizationRepository.
        /// </summary>
        public CsvDataOut GetSubscriptionMonthlySummaryCsv(BillingDbContext db, BillingCyclePeriodInput billingCycle)
        {
            var start = new DateTime(billingCycle.Year, billingCycle.Month, 1);
            var resourceUtilizationRepository = new ResourceUtilizationRepository(db);
            var colOrder = resourceUtilizationRepository.GetCsvColumnOrderForSubscriptionSummary();
            var props = typeof(Common.DataContracts.SubscriptionInfo).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty);
            var rows = db.GetSubscriptionSummaryForMonth(billingCycle);
            return GetCsvDataOutForSubscriptionSummary(db, props, rows, start, colOrder);
        }

        /// <summary>
        /// Rows are built from subscriptionIdList over the explicit start and end, not from
        /// subscriptionId; start also dates the file name.
        /// </summary>
        public CsvDataOut GetDailyUsageCsvForSubscriptions(BillingDbContext db, string subscriptionId, string requestedSubscriptionId, DateTime start, DateTime end,
                                            bool isUserUsage, string currencySymbol, List<string> subscriptionIdList, 
                                            bool showOnlyForSubscriptions = false)
        {
            var props = GetDailyResourcePropertyInfo();
            List<BillingResourceDailySummary> cycleSummary = new List<BillingResourceDailySummary>();
            var colOrder = db.GetCsvColumnOrder(false).ToList();
            // cycleSummary is filled in place, one subscription's rows after another in the order
            // of subscriptionIdList.
            GetDailySummaryData(db, start, end, cycleSummary, subscriptionIdList);
            var rows = cycleSummary;
            return GetCsvDataOutForTenant(db, subscriptionId, isUserUsage, requestedSubscriptionId, props, rows, start, colOrder);
        }

        /// <summary>
        /// This matches GetDailyUsageCsv except that the per-resource branch reads monthly rather
        /// than daily resource summaries.
        /// </summary>
        public CsvDataOut GetMonthlyUsageCsv(BillingDbContext db, string subscriptionId, int year, int month, string currencySymbol, bool isOverallUsage, bool isOverallDetailedUsage)
        {
            var start = new DateTime(year, month, 1);
            var end = start.GetDateTimeForLastDayInThisMonth();
            var colOrder = db.GetCsvColumnOrder(isOverallUsage).ToList();
            System.Reflection.PropertyInfo[] props;
            IEnumerable<Object> rows;
            if (!isOverallUsage)
            {
                props = GetDailyResourcePropertyInfo();
                rows = GetMonthlySummay(db, subscriptionId, start, end, currencySymbol, isOverallUsage, isOverallDetailedUsage);
            }
            else
            {
                props = GetSubscriptionSummaryPropertyInfo();
                rows = GetRows(new BillingCyclePeriodInput(year, month), currencySymbol);
            }
            return GetCsvDataOut(db, subscriptionId, isOverallUsage, isOverallDetailedUsage, props, rows, start, colOrder);
        }

        /// <summary>
        /// This is the monthly counterpart of GetDailyUsageCsvForSubscriptions, using the same row
        /// type and column order with monthly resource summaries.
        /// </summary>
        public CsvDataOut GetMonthlyUsageCsvForSubscriptions(BillingDbContext db, string subscriptionId, string requestedSubscriptionId, DateTime start, DateTime end,
                                            bool isUserUsage, string currencySymbol, List<string> subscriptionIdList,
                                            bool showOnlyForSubscriptions = false)
        {
            var props = GetDailyResourcePropertyInfo();
            List<BillingResourceDailySummary> cycleSummary = new List<BillingResourceDailySummary>();
            var colOrder = db.GetCsvColumnOrder(false).ToList();
            GetMonthlySummaryData(db, start, end, cycleSummary, subscriptionIdList);
            var rows = cycleSummary;
            return GetCsvDataOutForTenant(db, subscriptionId, isUserUsage, requestedSubscriptionId, props, rows, start, colOrder);
        }

        private CsvDataOut GetCsvDataOut(BillingDbContext db, string subscriptionId, bool isOverallUsage, bool isOverallDetailedUsage, System.Reflection.PropertyInfo[] props, IEnumerable<object> rows, DateTime start, List<string> colOrder)
        {
            DefaultCsvSettingsOut setting = db.GetDefaultCsvSettings();
            var csvContent = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder, props, rows, setting);
            var fileName = string.Format("UsageReport_Subscriptions_{0}.csv", start.ToString(setting.DateFormatForCsvFileName));
            // The per-subscription name is used only when both overall flags are false; for
            // subscription "abc" the file is MonthlyUsageReport_abc_ followed by start in
            // setting.DateFormatForCsvFileName. If either flag is true, the
            // UsageReport_Subscriptions name is kept. The daily and monthly reports share this
            // naming.
            if (!isOverallUsage && !isOverallDetailedUsage)
            {
                fileName = string.Format("MonthlyUsageReport_{0}_{1}.csv", subscriptionId, start.ToString(setting.DateFormatForCsvFileName));
            }

            return new CsvDataOut(fileName, csvContent);
        }

        private CsvDataOut GetCsvDataOutForAzSQuota(BillingDbContext db, System.Reflection.PropertyInfo[] props, IEnumerable<object> rows, string subscriptionName, DateTime start, List<string> colOrder)
        {
            DefaultCsvSettingsOut setting = db.GetDefaultCsvSettings();
            var csvContent = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder, props, rows, setting);
            return new CsvDataOut("MonthlyQuotaConsumptionReport_" + subscriptionName + "_" + start.ToString(setting.DateFormatForCsvFileName) + ".csv", csvContent);
        }

        private CsvDataOut GetCsvDataOutForSubscriptionSummary(BillingDbContext db, System.Reflection.PropertyInfo[] props, IEnumerable<object> rows, DateTime start, List<string> colOrder)
        {
            DefaultCsvSettingsOut setting = db.GetDefaultCsvSettings();
            var csvContent = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder, props, rows, setting);
            return new CsvDataOut("MonthlySubscriptionSummaryReport_" + start.ToString(setting.DateFormatForCsvFileName) + ".csv", csvContent);
        }

        private CsvDataOut GetCsvDataOutForTenant(BillingDbContext db, string subscriptionId, bool isUserUsage, string requestedSubscriptionId, System.Reflection.PropertyInfo[] props, IEnumerable<object> rows, DateTime start, List<string> colOrder)
        {
            DefaultCsvSettingsOut setting = db.GetDefaultCsvSettings();
            var csvContent = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder, props, rows, setting);
            var fileName = string.Format("UsageHistory_{0}.csv", start.ToString(setting.DateFormatForCsvFileName));
            // A user's own usage is named by date only; otherwise requestedSubscriptionId is
            // appended after the date.
            if (!isUserUsage)
            {
                fileName = string.Format("UsageHistory_{0}_{1}.csv", start.ToString(setting.DateFormatForCsvFileName), requestedSubscriptionId);
            }
            return new CsvDataOut(fileName, csvContent);
        }

        /// <summary>
        /// GetSummaryParams supplies a fresh record list and the subscription IDs to cover, and the
        /// daily data is then appended into that list.
        /// </summary>
        private List<BillingResourceDailySummary> GetDailySummay(BillingDbContext db, string subscriptionId, DateTime fromDate, DateTime toDate, string currencySymbol, bool isOverallUsage, bool isOverallDetailedUsage)
        {
            List<BillingResourceDailySummary> records;
            List<string> subscriptionIds;
            this.GetSummaryParams(db, subscriptionId, isOverallDetailedUsage, currencySymbol, fromDate, toDate, out records, out subscriptionIds);
            GetDailySummaryData(db, fromDate, toDate, records, subscriptionIds);

            return records;
        }

        /// <summary>
        /// Each subscription's rows are appended as one contiguous block, in list order; an empty
        /// ID list leaves records untouched.
        /// </summary>
        private static void GetDailySummaryData(BillingDbContext db, DateTime fromDate, DateTime toDate, List<BillingResourceDailySummary> records, List<string> subscriptionIds)
        {
            foreach (var subId in subscriptionIds)
            {
                var resourceMonthlySummary = db.GetBillingResourceDailySummary(subId, fromDate, toDate).ToList();
                GetContent(db, fromDate, toDate, records, subId, resourceMonthlySummary);
            }
        }

        private List<BillingResourceDailySummary> GetMonthlySummay(BillingDbContext db, string subscriptionId, DateTime fromDate, DateTime toDate, string currencySymbol, bool isOverallUsage, bool isOverallDetailedUsage)
        {
            List<BillingResourceDailySummary> records;
            List<string> subscriptionIds;
            this.GetSummaryParams(db, subscriptionId, isOverallDetailedUsage, currencySymbol, fromDate, toDate, out records, out subscriptionIds);
            GetMonthlySummaryData(db, fromDate, toDate, records, subscriptionIds);
            return records;
        }

        /// <summary>
        /// This is the same as GetDailySummaryData, but the resource rows come from the monthly
        /// summary query.
        /// </summary>
        private static void GetMonthlySummaryData(BillingDbContext db, DateTime fromDate, DateTime toDate, List<BillingResourceDailySummary> records, List<string> subscriptionIds)
        {
            foreach (var subId in subscriptionIds)
            {
                var resourceMonthlySummary = db.GetBillingResourceMonthlySummary(subId, fromDate, toDate).ToList();
                GetContent(db, fromDate, toDate, records, subId, resourceMonthlySummary);
            }
        }

        /// <summary>
        /// Returns an empty list when no billing history exists for the cycle. The currency check
        /// uses ==, so it is exact and case-sensitive, unlike the uppercase comparison in
        /// GetAllSubscriptionIdsForMonth.
        /// </summary>
        private List<BillingSubscriptionUsageSummary> GetRows(BillingCyclePeriodInput cycle, string currencySymbol)
        {
            // This context is created and disposed here, separate from any context the caller
            // holds.
            using (var db = GetBillingDbContext())
            {
                List<BillingSubscriptionUsageSummary> subscriptionSummaries = new List<BillingSubscriptionUsageSummary>();
                var monthlySummary = new BillingHistoryRepository(db).GetBillingHistoryForBillingCycle(cycle);
                if (monthlySummary == null)
                    return subscriptionSummaries;
                subscriptionSummaries = monthlySummary.Subscriptions;
                return subscriptionSummaries.Where(s => s.ISOCurrencySymbol == currencySymbol).ToList();
            }
        }

        /// <summary>
        /// Per subscription, rows go in this order: the minimum monthly fee, the one-time fee,
        /// resource summaries, add-on rows, then service catalog transactions.
        /// </summary>
        private static void GetContent(BillingDbContext db, DateTime fromDate, DateTime toDate, List<BillingResourceDailySummary> records, string subId, List<BillingResourceDailySummary> resourceMonthlySummary)
        {
            // add addon, minumum monthly fee and OTC details
            var addonSummaryRows = db.GetSubscriptionAddOnSummary(subId, fromDate, toDate);
            var minMonthlyItems = db.GetMinimumMonthlyFeeItemList(subId, fromDate);
            var oneTimeFeeItem = db.GetOneTimeFeeItems(subId, fromDate);

            var serviceCatalogSummaryRows = new ServiceCatalogTransactionLogRepository(db).GetServiceCatalogTransactionsItemList(subId, fromDate);

            // The two single-item queries may return null and are then skipped. The three
            // collections go through AddRange, which throws ArgumentNullException for a null
            // collection.
            if (minMonthlyItems != null)
            {
                records.Add(minMonthlyItems);
            }
            if (oneTimeFeeItem != null)
            {
                records.Add(oneTimeFeeItem);
            }

            records.AddRange(resourceMonthlySummary);
            records.AddRange(addonSummaryRows);
            records.AddRange(serviceCatalogSummaryRows);
        }

        private void GetSummaryParams(BillingDbContext db, string subscriptionId, bool isOverallDetailedUsage, string currencySymbol, DateTime fromDate, DateTime toDate, out List<BillingResourceDailySummary> records, out List<string> subscriptionIds)
        {
            records = new List<BillingResourceDailySummary>();
            subscriptionIds = new List<string>();
            // A detailed overall report covers every month subscription that passes the currency
            // and creation checks. Otherwise only the given subscriptionId is used, and it is
            // added even when null.
            if (isOverallDetailedUsage)
            {
                subscriptionIds = GetAllSubscriptionIdsForMonth(db, fromDate, currencySymbol);
                return;
            }
            subscriptionIds.Add(subscriptionId);
        }

        private List<string> GetAllSubscriptionIdsForMonth(BillingDbContext db, DateTime start, string currencySymbol)
        {
            // Each subscription's pricing profile currency is read even when no currency filter
            // applies.
            var monthSubs = db.GetAllSubscriptionsForMonth(start, isReportingForBilling: true).ToList();
            List<string> subscriptionIds = new List<string>();
            bool currencyMatches = false;
            foreach (var sub in monthSubs)
            {
                var pricingProfileCurrency = sub.GetPricingProfile().ISOCurrencySymbol;
                // A null or empty currencySymbol disables the currency filter, leaving only the
                // creation-month check.
                if (!currencySymbol.IsNullOrEmpty())
                {
                    // Both sides are uppercased, so "usd" matches "USD"; the subscription must
                    // also have been created no later than the requested month.
                    currencyMatches = pricingProfileCurrency.ToUpper() == currencySymbol.ToUpper() && start.GetDateTimeAtThisMonth() >= sub.CreatedTime.GetDateTimeAtThisMonth();
                }
                else
                {                    
                    currencyMatches = start.GetDateTimeAtThisMonth() >= sub.CreatedTime.GetDateTimeAtThisMonth();
                }
                // currencyMatches is reassigned on every iteration, so no result carries over from
                // the previous subscription.
                if (currencyMatches)
                {
                    subscriptionIds.Add(sub.SubscriptionId);
                }
            }
            return subscriptionIds;
        }

        private static System.Reflection.PropertyInfo[] GetDailyResourcePropertyInfo()
        {
            // The public instance properties of the row type are the candidate CSV columns passed
            // to CsvColumnOrderingHelper together with the column order.
            return typeof(BillingResourceDailySummary).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty);
        }

        private static System.Reflection.PropertyInfo[] GetSubscriptionSummaryPropertyInfo()
        {
            return typeof(BillingSubscriptionUsageSummary).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty);
        }

        /// <summary>
        /// Add-on summary rows for the cycle are described by AddOnSummaryOut's properties, and the
        /// file is dated by the first day of the cycle's month.
        /// </summary>
        public CsvDataOut GetAddOnMonthlySummaryAsCsv(BillingDbContext db, BillingCyclePeriodInput billingCycle)
        {
            var start = new DateTime(billingCycle.Year, billingCycle.Month, 1);
            var resourceUtilizationRepository = new ResourceUtilizationRepository(db);
            var colOrder = resourceUtilizationRepository.GetCsvColumnOrderForAddOnSummary();
            var props = typeof(AddOnSummaryOut).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty);
            var rows = db.GetAddOnSummaryForMonth(billingCycle);
            return GetCsvDataOutForAddOnSummary(db, props, rows, start, colOrder);
        }
        private CsvDataOut GetCsvDataOutForAddOnSummary(BillingDbContext db, System.Reflection.PropertyInfo[] props, IEnumerable<object> rows, DateTime start, List<string> colOrder)
        {
            DefaultCsvSettingsOut setting = db.GetDefaultCsvSettings();
            var csvContent = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder, props, rows, setting);
            return new CsvDataOut("MonthlyAddOnSummaryReport_" + start.ToString(setting.DateFormatForCsvFileName) + ".csv", csvContent);
        }        
    }
}
