/*
 * Serves usage-report and dashboard queries: top-usage lists, lookup lists from metered-resource
 * pricing, resource counts and costs, and daily cost trends. Each public method creates its own
 * repository from the injected factory inside a using block. It runs its queries there, or hands
 * the context to reporting helpers and calculators, and materializes the results before the
 * context is disposed. Many methods cast the created repository to BillingDbContext, so the
 * factory must return that concrete type. Reporting windows run from a period start to one second
 * before the next month, or the next year.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using SelbeLix.Billing.WAP.Reports;
using SelbeLix.Billing.WAP.Reports.Helpers;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.Billing.WAP.Services
{
    public class UsageReportsService
    {
        /// <summary>
        /// Every method creates and disposes its own repository through this factory; no context is
        /// held between calls.
        /// </summary>
        private readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;

        public UsageReportsService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
        }

        public IList<IBillingMonthlyResourceSummary> GetTopDiskUsedVM(
            BillingCyclePeriodInput billingCycle, int reportCount)
        {
            using (var repo = _repositoryFactory.Create())
            {
                // ToList runs the query while the repository is still open; returning the bare
                // sequence could defer execution past disposal.
                return repo.GetTopDiskUsedVM(billingCycle, reportCount).ToList();
            }
        }

        public IList<IBillingMonthlyResourceSummary> GetTopUsageByResourceType(
            BillingCyclePeriodInput billingCycle, string providerName, string resourceName, string serviceType,
            int reportCount)
        {
            using (var repo = _repositoryFactory.Create())
            {
                return repo
                    .GetTopUsageByResourceType(billingCycle, providerName, resourceName, serviceType, reportCount)
                    .ToList();
            }
        }

        public IList<IBillingMonthlyResourceSummary> GetTopNicUsage(
            BillingCyclePeriodInput billingCycle, int reportCount)
        {
            using (var repo = _repositoryFactory.Create())
            {
                // Rows that share a subscription and start time are merged below, so the result
                // can hold fewer than reportCount entries.
                var nics = repo.GetTopNicUsage(billingCycle, reportCount).ToList();

                var uniqueSubIds = new List<IBillingMonthlyResourceSummary>();

                var subIdsWithDateAlreadyInList = new List<string>();
                foreach (var nic in nics)
                {
                    // The key joins the subscription id with the string form of StartTime, so two
                    // rows for one subscription on one start time collapse into one.
                    var uniqueKey = nic.SubscriptionId + nic.StartTime;
                    if (!subIdsWithDateAlreadyInList.Contains(uniqueKey))
                    {
                        subIdsWithDateAlreadyInList.Add(uniqueKey);
                        uniqueSubIds.Add(nic);
                    }
                    else
                    {
                        // The lookup always finds a row, because the key and the row are added
                        // together. Units are added onto that first kept summary object itself.
                        uniqueSubIds.FirstOrDefault(rr => rr.SubscriptionId + rr.StartTime == uniqueKey).Units += nic.Units;
                    }                        
                }
                return uniqueSubIds;
            }
        }

        public List<string> GetServiceTypeList(string providerName)
        {
            // An explicit cast; a factory returning another repository type throws
            // InvalidCastException here.
            using (var db = (BillingDbContext) _repositoryFactory.Create())
            {
                // Only pricing rows with collection enabled count, so service types whose pricing
                // rows are all disabled are not listed.
                return db.MeteredResourcePricing.Where(mrp => mrp.IsCollectionEnabled && mrp.ProviderName == providerName).Select(mrp => mrp.ServiceType).Distinct().ToList();
            }
        }

        public List<string> GetProviderNameList()
        {
            using (var db = (BillingDbContext) _repositoryFactory.Create())
            {
                return db.MeteredResourcePricing.Where(mrp => mrp.IsCollectionEnabled).Select(mrp => mrp.ProviderName).Distinct().ToList();
            }
        }

        public List<string> GetMeteredResourceNameList(string providerName, string serviceName)
        {
            List<string> meteredResourceNames = null;
            using (var db = (BillingDbContext)_repositoryFactory.Create())
            {
                // "ALL" returns display names across every service type of the provider instead of
                // filtering on one.
                if (serviceName == "ALL")
                {
                    meteredResourceNames = db.MeteredResourcePricing.Where(mrp => mrp.IsCollectionEnabled && mrp.ProviderName == providerName).Select(mrp => mrp.MeteredResourceDisplayName).Distinct().ToList();
                }
                else
                {
                    meteredResourceNames = db.MeteredResourcePricing.Where(mrp => mrp.IsCollectionEnabled && mrp.ServiceType == serviceName && mrp.ProviderName == providerName).Select(mrp => mrp.MeteredResourceDisplayName).Distinct().ToList();
                }
            }

            return meteredResourceNames;
        }

        public ResourceSummary GetResourcesSummary(
            BillingCyclePeriodInput billingCycle, bool isMonth)
        {
            var resourceStats = new ResourceSummary();
            using (var db = (BillingDbContext) _repositoryFactory.Create())
            {
                DateTime start = billingCycle.GetDateTime();
                // A month runs from start to 23:59:59 on its last day; otherwise the window spans
                // twelve months less one second.
                DateTime end = isMonth
                    ? start.AddMonths(1).AddSeconds(-1)
                    : start.AddMonths(12).AddSeconds(-1);

                // These subscription ids feed only the database count; the VM and CSP counts use
                // the time window directly.
                List<string> allotedSpacesSubs = GetEligibleSubscriptionIds(start, end, db); ;
                var actualDbCount = DatabasesReportingHelper.GetDbsCount(allotedSpacesSubs, end, db);
                var
                    actualVmCount = VirtualMachinesReportingHelper.GetVmsCount(false, start, end, db);
                var actualCspCount = CspReportingHelper.GetCspCount(start, end, string.Empty, db);

                // Costs stay "0.00" strings unless the matching count is nonzero, so no cost query
                // runs for a resource type with no instances.
                var totalCost = "0.00";
                var totalDbCost = "0.00";
                var totalCspCost = "0.00";
                var resTotalCostCalc = new ResourceTotalCostCalculator(db);
                if (actualVmCount != 0)
                {
                    totalCost = resTotalCostCalc.GetTotalCostOfResource("VirtualMachine", start, end);
                }
                if (actualDbCount != 0)
                {
                    // Database cost is requested under the "TotalAllottedSpace" resource name, not
                    // under a database-specific name.
                    totalDbCost = resTotalCostCalc.GetTotalCostOfResource("TotalAllottedSpace", start, end);
                }
                if (actualCspCount != 0)
                {
                    totalCspCost = resTotalCostCalc.GetTotalCostOfResource("CSP", start, end);
                }

                resourceStats.TotalVmCount = actualVmCount;
                resourceStats.TotalDbCount = actualDbCount;
                resourceStats.TotalCspCount = actualCspCount;

                resourceStats.TotalVmCost = totalCost;
                resourceStats.TotalDbCost = totalDbCost;
                resourceStats.TotalCspCost = totalCspCost;
            }

            return resourceStats;
        }

        /// <summary>
        /// Calculate the overview statistics for users for a given billing cycle
        /// 1. resource level stats
        /// 2. user cost summary for desired resources
        /// </summary>
        /// <returns>UserResourcesStatistics instance</returns>
        public UserResourcesStatistics GetUsersSummary(BillingCyclePeriodInput billingCycle)
        {
            // A new generator is built per call; it creates its own repositories through the
            // shared factory.
            var generator = new UserResourcesStatsGenerator(_repositoryFactory);

            return generator.GenerateStats(billingCycle);
        }

        /// <summary>
        /// Get top X users by cost
        /// </summary>
        /// <returns>Dictionary of users and their cost</returns>
        public Dictionary<string, decimal> GetTopUsersByCost(string isoCurrencySymbol, DateTime? month = null)
        {
            var generator = new UserResourcesStatsGenerator(_repositoryFactory);

            return generator.GetTopUsersByCost(isoCurrencySymbol, month);
        }

        public DashboardDataOut GetDashboardData()
        {
            using (var db = (BillingDbContext) _repositoryFactory.Create())
            {
                // Covers the current month so far for subscriptions; the resource counts below use
                // the full month up to eom.
                DateTime end = DateTime.UtcNow;             
                DateTime start = new DateTime(end.Year, end.Month, 1);
                DateTime eom = start.AddMonths(1).AddSeconds(-1);

                List<ISubscriptionData> subsPresentInCurMonthly = db.GetAllSubscriptionsForMonth(start, false).ToList();
                // Users are counted as distinct AdminId values, so one admin owning several
                // subscriptions counts once.
                int actualUserCount = subsPresentInCurMonthly.Select(i => i.AdminId).Distinct().ToList().Count;
                int actualSubsCount = subsPresentInCurMonthly.Count;

                // Subscriptions are selected by the same overlap rule as the summary report, using
                // month start and eom.
                var subIdsPresentInCurMonthly = GetEligibleSubscriptionIds(start, eom, db);
                var actualVmCount = VirtualMachinesReportingHelper.GetVmsCount(false, start, eom, db);
                var actualDbCount = DatabasesReportingHelper.GetDbsCount(subIdsPresentInCurMonthly, eom, db);
                var actualCspCount = CspReportingHelper.GetCspCount(start, eom, string.Empty, db);

                return new DashboardDataOut
                {
                    ActiveUsersCount = actualUserCount, 
                    ActiveSubscriptionsCount = actualSubsCount,
                    VmCount = actualVmCount,
                    DbCount = actualDbCount,
                    CspLicenseCount =  actualCspCount
                };
            }
        }

        public List<AzureStackQuotaOverviewOut> GetAzureStackQuotaOverviewForSubscriptions(
            AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            // No cast is needed here; the repository is passed straight to
            // AzureStackQuotaRepository.
            using (var db = _repositoryFactory.Create())
            {
                var repository = new AzureStackQuotaRepository(db);
                return repository.GetAzureStackQuotaOverviewForSubscriptions(azureStackQuotaOverviewIn);
            }
        }

        public List<AzureStackQuotaTrendOut> GetAzureStackQuotaTrendForSubscription(AzureStackQuotaTrendIn azureStackQuotaTrendIn)
        {
            using (var db = _repositoryFactory.Create())
            {
                var repository = new AzureStackQuotaRepository(db);
                return repository.GetAzureStackQuotaTrendForSubscription(azureStackQuotaTrendIn);
            }
        }

        private List<string> GetEligibleSubscriptionIds(DateTime startDate, DateTime endDate, BillingDbContext db)
        {
            // A subscription qualifies if it was created by endDate and is either not deleted or
            // was deleted on or after startDate. A subscription deleted mid-window therefore still
            // counts.
            var subIdsPresentInCurMonthly = db.Subscriptions
                .Where(s => (!s.IsDeleted || (s.IsDeleted && s.DeletedTime >= startDate)) && s.CreatedTime <= endDate)
                .Select(s => s.SubscriptionId).ToList();
            return subIdsPresentInCurMonthly;
        }

        public List<DailyCostSummaryOut> GetDashboardDailyCostSummary()
        {
            using (var db = (BillingDbContext)_repositoryFactory.Create())
            {
                // The earliest billing record bounds how many month starts the trend returns.
                var earliestBillingRecordDate = db.GetEarliestDateInBillingHistory();
                var monthStartList = db.GetMonthsForDashboardMonthlyTrend(earliestBillingRecordDate);
                var dailyCostSummaries = new List<DailyCostSummaryOut>();
                foreach (var monthStart in monthStartList)
                {
                    var dailyCostSummaryDetails = new List<DailyCostSummaryDetails>();
                    var monthEnd = monthStart.AddMonths(1).AddSeconds(-1);
                    var costPerDay = new List<decimal>();
                    // Results are keyed by ISO currency symbol, and each value lists per-day
                    // entries for the month.
                    var ccSummaryCollection = db.GetDailyCostSummary(monthStart, monthEnd);

                    foreach (var ccSummary in ccSummaryCollection)
                    {
                        var isoCurrencySymbol = ccSummary.Key;
                        // The display symbol comes from the first entry; it is null if the list is
                        // empty.
                        var currencySymbol = ccSummary.Value.Select(i => i.CurrencySymbol).FirstOrDefault();
                        // Reassigned for each currency, so each detail gets its own list.
                        costPerDay = ccSummary.Value.Select(i => i.CostPerDay).ToList();
                        var dailyCostSummaryDetail = new DailyCostSummaryDetails
                        {
                            CurrencySymbol = currencySymbol,
                            ISOCurrencySymbol = isoCurrencySymbol,
                            CostPerDay = costPerDay
                        };
                        dailyCostSummaryDetails.Add(dailyCostSummaryDetail);
                    }

                    var dailyCostSummary = new DailyCostSummaryOut
                    {
                        MonthStartTime = monthStart.ConsiderAsUtcTime(),
                        MonthEndTime = monthEnd.ConsiderAsUtcTime(),
                        DailyCostSummaryDetails = dailyCostSummaryDetails
                    };

                    dailyCostSummaries.Add(dailyCostSummary);
                }

                return dailyCostSummaries;
            }
        }

        /// <summary>
        /// Get total cost per resource type on the specified month for the specified currency. 
        /// If no month is specified it fetches the total cost on all months.
        /// It considers all the available resources.
        /// </summary>
        public List<ResourceCostOut> GetTotalCostPerResource(string isoCurrencySymbol, bool isFilterByServiceType = false, DateTime? month = null) {

            using (var db = (BillingDbContext)_repositoryFactory.Create())
            {
                var generator = new ResourceTotalCostCalculator(db);
                // A null month asks the calculator for totals over all months, as the summary
                // above describes.
                return generator.GetTotalCostPerResource(isoCurrencySymbol, isFilterByServiceType, month);
            }
        }

        public List<ResourceCountOut> GetAzureStackResourceCountForSubscriptions(DateTime from, DateTime to)
        {
            using (var db = (BillingDbContext)_repositoryFactory.Create())
            {
                // The from..to range is passed through unchanged; the context does the counting.
                return db.GetAzureStackResourceCountForSubscriptions(from, to);
            }
        }
    }
}
