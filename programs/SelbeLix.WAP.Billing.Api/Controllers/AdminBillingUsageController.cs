/*
 * Serves admin billing-usage endpoints. Usage-aggregation and meter maintenance calls go to a
 * lazily built UsageService. History, cycle, quota-filter, CSV and summary reads each open their
 * own billing database context and dispose it before returning. The daily and monthly resource
 * summaries share one path: GetSummaryParams parses the yyyy-MM-dd range and picks either the one
 * given subscription or every subscription matching the month and currency. GetContent then
 * appends each subscription's fee, resource, add-on and catalog rows to one list. Several read
 * endpoints are output cached on the server, so their answers can lag recent changes by up to the
 * cached span.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.Payment.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using Infra.Operations.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Billing.Persistence.Sql.Admin;
using SelbeLix.WAP.Billing.Persistence.Sql.Engine;
using SelbeLix.WAP.Billing.Common.Entities;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;
using SelbeLix.License;
using SelbeLix.WAP.Billing.Persistence.Sql.AzureStackQuota;
using SelbeLix.WAP.Billing.Common.Extensions;
using SelbeLix.WAP.Billing.Common.Contracts;
using WebAPI.OutputCache;


namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class AdminBillingUsageController : BillingCommonApiController
    {
        /// <summary>
        /// Created on first use by the UsageService property at the end of the class, and read only
        /// through that property.
        /// </summary>
        private UsageService _usageService;

        #region

        /// <summary>
        /// Get Usage aggregation status
        /// </summary>        
        [HttpGet]
        public UsageAggregationStatus GetUsageAggregationStatus()
        {
            return UsageService.GetUsageAggregationStatus();
        }

        #endregion

        [HttpGet]
        [ActionName("UpdateResourceNameForAzureStackRawUsage")]
        public bool UpdateResourceNameForAzureStackRawUsage(DateTime startTime)
        {
            // The start time is forwarded unchanged, and the returned flag comes straight from the
            // service.
            return UsageService.UpdateResourceNameForAzureStackRawUsage(startTime);
        }
        
        /// <summary>
        /// Add the new property for all azure stack meters for a given profile Id
        /// </summary>
        [HttpGet]
        [ActionName("AddNewPropertyForAllAzureStackMeters")]
        public bool AddNewPropertyForAllAzureStackMeters(int profileId, string key, string value)
        {
            // The profile id, key and value go to the service in one call, which applies them
            // across the profile's meters.
            return UsageService.AddNewPropertyForAllAzureStackMeters(profileId, key, value);
        }

        /// <summary>
        /// Returns the Billing History. This method can be used only by admin for other providers.
        /// </summary>
        /// <returns>BillingHistoryList</returns>
        [HttpGet]
        [ActionName("ListBillingHistory")]
        [CacheOutput(ServerTimeSpan = 60)]
        public BillingUsageSummaryListOut ListBillingHistory([FromUri] BillingCyclePeriodInput cycle)
        {
            // CacheOutput keeps this response on the server for 60 seconds, so identical cycle
            // queries within that span get the stored summary without reaching the database.
            using (var db = GetBillingDbContext())
            {
                var billingOperation = new BillingHistoryRepository(db);
                // The repository reads through the same context, so the summary must be built
                // before the using block disposes it.
                var billingSummary = billingOperation.GetBillingHistoryForBillingCycle(cycle);
                return billingSummary;
            }
        }

        /// <summary>
        /// Returns the Billing cycles
        /// </summary>
        /// <returns>BillingCyclesList</returns>        
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 60)]
        public IEnumerable<BillingCyclePeriod> GetBillingCycles()
        {
            // Results are gathered into a concrete list inside the using block, so nothing
            // returned depends on the context once it is disposed.
            List<BillingCyclePeriod> cycles = new List<BillingCyclePeriod>();
            using (var db = GetBillingDbContext())
            {
                var earliestDate = db.GetEarliestDateInBillingHistory();
                // Gives one entry per month from the earliest billing-history month up to the
                // current one. The end-date arithmetic below treats each entry as the first day of
                // its month.
                var months = db.GetMonthsTillCurrent(earliestDate);

                var currentDate = db.GetCurrentMonth();
                foreach (var date in months)
                {
                    // Example: a 30-day month starting on day 1 gives 1 + (30 - 1) = day 30, and a
                    // 28-day month gives day 28.
                    var endDate = date.AddDays(DateTime.DaysInMonth(date.Year, date.Month) - 1); // days in month -1 to get last date.
                    // IsCurrent is true only for the entry equal to the database's current month,
                    // so at most one cycle is flagged.
                    cycles.Add(new BillingCyclePeriod()
                    {
                        IsCurrent = (date == currentDate),
                        StartDate = date.ConsiderAsUtcTime(),
                        EndDate = endDate.ConsiderAsUtcTime()
                    });
                }
            }
            return cycles;
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 60)]
        [ActionName("GetFiltersForAzureStackQuota")]
        public AdminAzureStackQuotaFilterOut GetFiltersForAzureStackQuota()
        {
            using (var db = GetBillingDbContext())
            {
                // The filter values come straight from the context. The response is cached for 60
                // seconds like the other list reads.
                return db.GetFiltersForAzureStackQuota();
            }
        }

        /// <summary>
        /// Download the Azure Stack Quota MonthlySummary CSV
        /// </summary>
        [HttpPost]
        public CsvDataOut DownloadAzureStackQuotaMonthlySummary(AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            using (var db = GetBillingDbContext())
            {
                // Each CSV endpoint builds its own generator with the same false flag and hands it
                // the open context, so the CSV is produced before the context is disposed.
                var generator = new AdminOrTenantBillingHistoryGenerator(false);
                return generator.GetAzureStackQuotaMonthlySummaryCsv(db, azureStackQuotaOverviewIn);
            }
        }

        /// <summary>
        /// Download the Daily usage details.
        /// </summary>
        /// <returns>CsvDataOut</returns>
        [HttpGet]
        public CsvDataOut DownloadDailyUsage(string subscriptionId, int year, int month, string currencySymbol, bool isOverallUsage, bool isOverallDetailedUsage)
        {
            using (var db = GetBillingDbContext())
            {
                var generator = new AdminOrTenantBillingHistoryGenerator(false);
                // Both overall flags and the currency symbol pass through unchanged. The generator
                // decides how they shape the daily rows.
                return generator.GetDailyUsageCsv(db, subscriptionId, year, month, currencySymbol, isOverallUsage, isOverallDetailedUsage);
            }
        }

        /// <summary>
        /// Download the Monthly usage details.
        /// </summary>
        /// <returns>CsvDataOut</returns>
        [HttpGet]
        public CsvDataOut DownloadMonthUsage(string subscriptionId, int year, int month, string currencySymbol, bool isOverallUsage, bool isOverallDetailedUsage)
        {
            using (var db = GetBillingDbContext())
            {
                var generator = new AdminOrTenantBillingHistoryGenerator(false);
                // Same call shape as the daily download, but it asks the generator for monthly
                // rows instead.
                return generator.GetMonthlyUsageCsv(db, subscriptionId, year, month, currencySymbol, isOverallUsage, isOverallDetailedUsage);
            }
        }

        /// <summary>
        /// Returns the Daily Billing Summary for the resources
        /// </summary>
        /// <param name="subscriptionId">subscriptionId</param>
        /// <param name="from">billing start time</param>
        /// <param name="to">billing end time</param>
        /// <param name="isOverallDetailedUsage">isOverallDetailedUsage</param>
        /// <param name="currencySymbol">currencySymbol</param>
        /// <returns>BillingResourceDailySummary List</returns>
        [HttpGet]
        public IEnumerable<BillingResourceDailySummary> GetBillingResourceDailySummary(string subscriptionId, string from, string to, bool isOverallDetailedUsage, string currencySymbol)
        {
            using (var db = GetBillingDbContext())
            {
                DateTime fromDate, toDate;
                List<BillingResourceDailySummary> records;
                List<string> subscriptionIds;
                // Parses the range and resolves which subscriptions to include. A from or to value
                // that is not yyyy-MM-dd throws FormatException before any query runs.
                GetSummaryParams(subscriptionId, from, to, isOverallDetailedUsage, currencySymbol, out fromDate, out toDate, out records, out subscriptionIds);
                foreach (var sid in subscriptionIds)
                {
                    // ToList materialises this subscription's daily rows so GetContent can merge
                    // them with its fee and add-on rows.
                    var resourceDailySummary = db.GetBillingResourceDailySummary(sid, fromDate, toDate).ToList();
                    // Rows are appended per subscription, so the result groups all of one
                    // subscription's rows before the next one's.
                    GetContent(db, fromDate, toDate, records, sid, resourceDailySummary);
                }
                return records;
            }
        }

        /// <summary>
        /// Returns the Monthly Billing Summary for the resources
        /// </summary>
        /// <param name="subscriptionId">subscriptionId</param>
        /// <param name="from">billing start time</param>
        /// <param name="to">billing end time</param>
        /// <param name="isOverallDetailedUsage">isOverallDetailedUsage</param>
        /// <param name="currencySymbol">currencySymbol</param>
        /// <returns>BillingResourceDailySummary List</returns>
        [HttpGet]
        public IEnumerable<BillingResourceDailySummary> GetBillingResourceMonthlySummary(string subscriptionId, string from, string to, bool isOverallDetailedUsage, string currencySymbol)
        {
            using (var db = GetBillingDbContext())
            {
                DateTime fromDate, toDate;
                List<BillingResourceDailySummary> records;
                List<string> subscriptionIds;
                GetSummaryParams(subscriptionId, from, to, isOverallDetailedUsage, currencySymbol, out fromDate, out toDate, out records, out subscriptionIds);
                foreach (var sid in subscriptionIds)
                {
                    // Follows the same flow as the daily summary. Only this query differs: it
                    // returns monthly rows in the same record type.
                    var resourceDailySummary = db.GetBillingResourceMonthlySummary(sid, fromDate, toDate).ToList();
                    GetContent(db, fromDate, toDate, records, sid, resourceDailySummary);
                }
                return records;
            }
        }

        /// <summary>
        /// Returns the VM summary
        /// </summary>
        /// <param name="month">month</param>
        /// <param name="isAdmin">isAdmin</param>
        /// <returns>List of VMSummaryOut</returns>
        [HttpGet]
        public List<VMSummaryOut> GetVMSummary(string month, string isAdmin)
        {
            using (var db = GetBillingDbContext())
            {
                VMSummaryRepository vmSummaryRepository = new VMSummaryRepository(db);
                // Parsing is exact and uses the invariant culture, so a value in any other layout
                // throws FormatException instead of being read in the server's locale.
                DateTime monthDate = DateTime.ParseExact(month, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // The string flag is converted with TryParseBool, and the last argument is passed
                // as null.
                return vmSummaryRepository.GetVMSummary(monthDate, isAdmin.TryParseBool(), null);
            }
        }

        /// <summary>
        /// Fills all four outputs for both summary endpoints, and records always starts empty. With
        /// isOverallDetailedUsage true, the subscriptionId argument is ignored and the list comes
        /// from GetAllSubscriptionIdsForMonth with fromDate as the month. Otherwise the list holds
        /// just the given id.
        /// </summary>
        private void GetSummaryParams(string subscriptionId, string from, string to, bool isOverallDetailedUsage, string currencySymbol, out DateTime fromDate, out DateTime toDate, out List<BillingResourceDailySummary> records, out List<string> subscriptionIds)
        {
            fromDate = DateTime.ParseExact(from, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            toDate = DateTime.ParseExact(to, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            records = new List<BillingResourceDailySummary>();
            subscriptionIds = new List<string>();
            if (isOverallDetailedUsage) //if it is all then the start and end date will be the same for all subscriptions.
                subscriptionIds = GetAllSubscriptionIdsForMonth(fromDate, currencySymbol);
            else
                subscriptionIds.Add(subscriptionId);
        }

        /// <summary>
        /// Appends one subscription's rows to the shared list in a fixed order. First come the
        /// minimum monthly fee row and the one-time fee row, each only when not null. Then come the
        /// resource rows passed in, the add-on rows and the service catalog transaction rows. The
        /// fee and catalog lookups use only fromDate, while add-ons use the full range. The last
        /// parameter receives daily or monthly rows, depending on the caller.
        /// </summary>
        private static void GetContent(BillingDbContext db, DateTime fromDate, DateTime toDate, List<BillingResourceDailySummary> records, string subId, List<BillingResourceDailySummary> resourceMonthlySummary)
        {
            var addOnSummary = db.GetSubscriptionAddOnSummary(subId, fromDate, toDate);
            var minimumMonthlyFeeDataList = db.GetMinimumMonthlyFeeItemList(subId, fromDate);
            var oneTimeFeeItem = db.GetOneTimeFeeItems(subId, fromDate);
            var serviceCatalogTransactionsItemList = new ServiceCatalogTransactionLogRepository(db).GetServiceCatalogTransactionsItemList(subId, fromDate);

            if (minimumMonthlyFeeDataList != null)
                records.Add(minimumMonthlyFeeDataList);
            if (oneTimeFeeItem != null)
                records.Add(oneTimeFeeItem);
            records.AddRange(resourceMonthlySummary);
            records.AddRange(addOnSummary);
            records.AddRange(serviceCatalogTransactionsItemList);
        }

        /// <summary>
        /// Get all subscription ids for the given month and pricing profile
        /// </summary>
        /// <param name="start">month</param>
        /// <param name="currencySymbol">currency symbol</param>
        private List<string> GetAllSubscriptionIdsForMonth(DateTime start, string currencySymbol)
        {
            // Opens its own context, separate from the caller's, and disposes it once the
            // filtering is done.
            using (var db = GetBillingDbContext())
            {
                var subscriptions = db.GetAllSubscriptionsForMonth(start, true).ToList();
                var allSubscriptionIdsForMonth = new List<string>();
                bool isMatch = false;
                foreach (ISubscriptionData data in subscriptions)
                {
                    // This is the currency code of the subscription's pricing profile. It is
                    // compared case-insensitively by upper-casing both sides.
                    var csm = data.GetPricingProfile().ISOCurrencySymbol;
                    // When a currency is given, a subscription matches only if its currency agrees
                    // and its creation month, as reduced by GetDateTimeAtThisMonth, is not after
                    // the requested month. With a null or empty currency, only the creation-month
                    // test applies.
                    if (!currencySymbol.IsNullOrEmpty())
                        isMatch = csm.ToUpper() == currencySymbol.ToUpper() && start.GetDateTimeAtThisMonth() >= data.CreatedTime.GetDateTimeAtThisMonth();
                    else
                        isMatch = start.GetDateTimeAtThisMonth() >= data.CreatedTime.GetDateTimeAtThisMonth();
                    if (isMatch)
                        allSubscriptionIdsForMonth.Add(data.SubscriptionId);
                }
                return allSubscriptionIdsForMonth;
            }
        }

        /// <summary>
        /// Used to insert csv column names into csv file
        /// </summary>               
        [HttpGet]
        public IEnumerable<string> GetCsvColumnOrder(bool isOverallUsage)
        {
            using (var db = GetBillingDbContext())
            {
                // Column names come from the database, so CSV headers follow stored configuration;
                // isOverallUsage selects which set is returned.
                return db.GetCsvColumnOrder(isOverallUsage);
            }
        }

        /// <summary>
        /// Used to insert csv column names into csv file
        /// </summary>               
        [HttpGet]
        public IEnumerable<string> GetCsvColumnOrderForVMSummary()
        {
            using (var db = GetBillingDbContext())
            {
                // The VM summary CSV has its own stored column set, separate from the usage
                // columns.
                return db.GetCsvColumnOrderForVMSummary();
            }
        }
       
        /// <summary>
        /// Builds the service from RepoFactory on first access and reuses it for the rest of this
        /// controller instance.
        /// </summary>
        private UsageService UsageService
        {
            get
            {
                if (_usageService == null)
                {
                    _usageService = new UsageService(RepoFactory);
                }
                return _usageService;
            }
        }

    }
}
