/*
 * Records and reads monthly resource usage per subscription and provider in the billing database
 * context, and builds "popular resources or services" statistics from billing monthly records.
 * AddOrUpdateResourceUtilization chooses between inserting fresh rows and updating tracked
 * minimum, maximum and current values for the month. GetPopularResourceOrServicseFilters produces
 * monthly, quarterly and yearly cycle options covering the span of stored records. Those options
 * feed GetPopularResourcesOrServices, which turns each cycle into a date range, counts matching
 * records per resource display name or service type, and attaches a usage share for each. CSV
 * column orders come from comma-separated app settings.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    public class ResourceUtilizationRepository
    {
        /// <summary>
        /// The concrete context is needed because the methods use its sets and its GetAppSetting
        /// and GetMeteredPricingData helpers, which are not reached through the interface here.
        /// </summary>
        private readonly BillingDbContext db;

        public ResourceUtilizationRepository(ISelbeLixBillingRepository db)
        {
            // The cast throws InvalidCastException if the injected repository is some other
            // implementation of the interface.
            this.db = (BillingDbContext)db;
        }        

        /// <summary>
        /// The month is matched by exact equality on StartTime, so currentMonth must be the same
        /// normalized value that was stored when the rows were first added.
        /// </summary>
        public void AddOrUpdateResourceUtilization(string subscriptionId, string adminId, List<ResourceUsageIn> resourceUsageList, string provider, DateTime currentMonth)
        {
            var existingData = db.ResourceUtilization.Where(i => i.SubscriptionId == subscriptionId && i.Provider.Equals(provider) && i.StartTime == currentMonth);

            // If any row exists for the subscription, provider and month, the whole list goes down
            // the update path; no new rows are inserted in that case.
            if (!existingData.IsNullOrEmpty())
            {
                UpdateResourceUtilization(existingData, subscriptionId, resourceUsageList, provider, currentMonth);
            }
            else
            {
                AddResourceUtilization(subscriptionId, adminId, resourceUsageList, provider, currentMonth);
            }
        }

        /// <summary>
        /// Inserts one row per incoming resource. Min, max and current all start at the reported
        /// CurrentValue, so a later update compares against that first reading.
        /// </summary>
        private void AddResourceUtilization(string subscriptionId, string adminId, List<ResourceUsageIn> resourceUsageList, string provider, DateTime currentMonth)
        {
            foreach (ResourceUsageIn resource in resourceUsageList)
            {
                db.ResourceUtilization.Add(new ResourceUtilizationData
                {
                    SubscriptionId = subscriptionId,
                    AdminId = adminId,
                    Provider = provider,
                    ResourceName = resource.DisplayName,
                    ResourceUnitDisplayName = resource.UnitDisplayName,
                    MaxValue = resource.CurrentValue,
                    CurrentValue = resource.CurrentValue,
                    MinValue = resource.CurrentValue,
                    Limit = resource.Limit,
                    StartTime = currentMonth,
                    UpdatedTime = DateTime.UtcNow,
                    UpdatedBy = "System"
                });
            }
        }

        /// <summary>
        /// Each incoming resource is matched to its stored row by ResourceName equal to the
        /// incoming DisplayName. The limit and UpdatedTime are overwritten on every call, while min
        /// and max are only widened.
        /// </summary>
        private void UpdateResourceUtilization(IQueryable<ResourceUtilizationData> existingData, string subscriptionId, List<ResourceUsageIn> resourceUsageList, string provider, DateTime currentMonth)
        {
            foreach (ResourceUsageIn resource in resourceUsageList)
            {
                ResourceUtilizationData data = existingData.FirstOrDefault(r => r.ResourceName == resource.DisplayName);

                UpdateMinMaxAndCurrentValue(resource, data);

                data.Limit = resource.Limit;
                data.UpdatedTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// A stored MinValue or MaxValue of zero is treated as no reading yet, and all three values
        /// are reset to the new reading. Example: min 5, max 20 and a reading of 3 give min 3, max
        /// 20 and current 3. Min 0 with a reading of 8 gives 8 for all three.
        /// </summary>
        private static void UpdateMinMaxAndCurrentValue(ResourceUsageIn resource, ResourceUtilizationData dataToUpdate)
        {
            long currentValue = resource.CurrentValue;

            if (dataToUpdate.MinValue != 0 && dataToUpdate.MaxValue != 0)
            {
                if (currentValue <= dataToUpdate.MinValue)
                {
                    dataToUpdate.MinValue = currentValue;
                }

                if (currentValue >= dataToUpdate.MaxValue)
                {
                    dataToUpdate.MaxValue = currentValue;
                }

                dataToUpdate.CurrentValue = currentValue;
            }
            else
            {
                dataToUpdate.CurrentValue = dataToUpdate.MinValue = dataToUpdate.MaxValue = currentValue;
            }
        }

        /// <summary>
        /// Returns the current value of the first row matching subscription, provider, resource
        /// name and month, or 0 when no row matches.
        /// </summary>
        public long GetResourceCountForSubscription(string subscriptionId, string provider, string resourceName, DateTime currentMonth)
        {
            ResourceUtilizationData result = db.ResourceUtilization.FirstOrDefault(i => i.SubscriptionId == subscriptionId && i.Provider == provider && i.ResourceName == resourceName && i.StartTime == currentMonth);

            return result != null ? result.CurrentValue : 0;
        }

        public long GetResourceCountForUser(string adminId, string provider, string resourceName, DateTime currentMonth)
        {
            // Sums current values across every subscription owned by the admin for that resource
            // and month. The rows are loaded before summing, and an empty match gives 0.
            return this.db.ResourceUtilization.Where(i => i.AdminId == adminId && i.Provider == provider && i.ResourceName == resourceName && i.StartTime == currentMonth).ToList().Sum(i => i.CurrentValue);
        }

        public IEnumerable<IResourceUtilizationData> GetResourceUtilization(System.Linq.Expressions.Expression<Func<IResourceUtilizationData, bool>> filter)
        {
            // The query is deferred and only runs when the caller enumerates the result.
            return db.ResourceUtilization.Where(filter);
        }

        public List<string> GetCsvColumnOrderForSubscriptionSummary()
        {
            // The setting value is split on commas and each piece is trimmed, so a value such as
            // "A, B" yields "A" and "B".
            return this.db.GetAppSetting("CsvCustomSettings", "CsvColumnOrderForSubscriptionSummary").Value.SplitX(',').Select(s => s.Trim()).ToList();
        }

        public List<string> GetCsvColumnOrderForAddOnSummary()
        {
            return this.db.GetAppSetting("CsvCustomSettings", "CsvColumnOrderForSubscriptionSummary").Value.SplitX(',').Select(s => s.Trim()).ToList();
        }

        public List<string> GetCsvColumnOrderForResourceUsage()
        {
            return this.db.GetAppSetting("CsvCustomSettings", "CsvColumnOrderForResourceUsage").Value.SplitX(',').Select(s => s.Trim()).ToList();
        }

        /// <summary>
        /// For each requested cycle, the result gets one entry holding per-name counts and each
        /// count's share of that cycle's total.
        /// </summary>
        public List<PopularResourceOrServicseDataOut> GetPopularResourcesOrServices(PopularResourcesOrServicesIn popularResourcesAndServicesIn)
        {
            // These defaults cover the current month and are only kept when GetStartAndEndTime
            // leaves them unchanged.
            DateTime startTime = DateTime.UtcNow.GetDateTimeAtThisMonth();
            DateTime endTime = startTime.GetDateTimeForLastDayInThisMonth();
            List<PopularResourceOrServicseDataOut> result = new List<PopularResourceOrServicseDataOut>();

            foreach (BillingCycleFilterOption cycle in popularResourcesAndServicesIn.BillingCycleFilterOptions)
            {
                // A fresh dictionary per cycle keeps counts from one cycle out of the next.
                Dictionary<string, int> resourceInstanceDict = new Dictionary<string, int>();
                GetStartAndEndTime(popularResourcesAndServicesIn, ref startTime, ref endTime, cycle);

                // Only records lying wholly inside the range with a positive unit count are
                // counted. The total is the denominator for every share in this cycle.
                var billingMonthlyRecords = this.db.BillingMonthlyRecords.Where(mr => mr.StartTime >= startTime && mr.EndTime <= endTime && mr.Units > 0).ToList();
                int totalInstanceCount = billingMonthlyRecords.Count;

                if (popularResourcesAndServicesIn.PopularResourcesOrServicesType == PopularResourcesOrServicesEnum.Resources)
                {
                    // Records are grouped by pricing id, but several ids can share a display name.
                    // GetResourceDict merges those groups, so the counts are keyed by name.
                    var billingMonthlyRecordsResourceGrouped = billingMonthlyRecords.GroupBy(x => x.MeteredResourcePricingDataId).ToDictionary(x => x.Key, x => x.ToList());

                    foreach (KeyValuePair<long, List<BillingMonthlyData>> monthlyRecordGroup in billingMonthlyRecordsResourceGrouped)
                    {
                        string resourceName = this.db.GetMeteredPricingData(monthlyRecordGroup.Key).MeteredResourceDisplayName;
                        int resourceCount = monthlyRecordGroup.Value.Count;

                        GetResourceDict(resourceInstanceDict, resourceName, resourceCount);                        
                    }

                    GetResourceOrServiceStatistics(result, cycle, totalInstanceCount, resourceInstanceDict);
                }
                else
                {
                    // In service mode the service type is itself the key, so each group maps to
                    // one name.
                    var billingMonthlyRecordsServiceTypeGrouped = billingMonthlyRecords.GroupBy(x => x.ServiceType).ToDictionary(x => x.Key, x => x.ToList());

                    foreach (KeyValuePair<string, List<BillingMonthlyData>> monthlyRecordGroup in billingMonthlyRecordsServiceTypeGrouped)
                    {
                        string serviceName = monthlyRecordGroup.Key;
                        int serviceCount = monthlyRecordGroup.Value.Count;

                        GetResourceDict(resourceInstanceDict, serviceName, serviceCount);
                    }

                    GetResourceOrServiceStatistics(result, cycle, totalInstanceCount, resourceInstanceDict);
                }
            }

            return result;
        }        

        public List<PopularResourceOrServicseFilterOut> GetPopularResourceOrServicseFilters()
        {
            List<PopularResourceOrServicseFilterOut> result = new List<PopularResourceOrServicseFilterOut>();

            // Distinct start times of all billing monthly records, used only for their earliest
            // and latest values.
            List<DateTime> billingMonthlyRecordsTimeFilter = (from o in this.db.BillingMonthlyRecords.OrderBy(o => o.StartTime) select o.StartTime).Distinct().ToList();

            // Min throws when there are no billing monthly records.
            DateTime firstTimeFilter = billingMonthlyRecordsTimeFilter.Min();

            DateTime lastTimeFilter = billingMonthlyRecordsTimeFilter.Max();

            List<BillingCycleFilterOption> monthsFilterOptionList = new List<BillingCycleFilterOption>();

            List<BillingCycleFilterOption> quarterFilterOptionList = new List<BillingCycleFilterOption>();

            List<BillingCycleFilterOption> yearFilterOptionList = new List<BillingCycleFilterOption>();

            // Steps a month at a time from the earliest to the latest start time. Each step adds
            // one month option, while quarter and year options are only added when not already
            // present.
            for (DateTime period = firstTimeFilter; period <= lastTimeFilter; period = period.AddMonths(1))
            {
                GetMonthFilters(monthsFilterOptionList, period);

                GetQuarterFilters(quarterFilterOptionList, period);

                GetYearFilters(yearFilterOptionList, period);
            }

            // The result always holds three entries, in the order monthly, quarterly, yearly.
            result.Add(new PopularResourceOrServicseFilterOut
            {
                BillingCycleType = BillingCycleEnum.Monthly,
                BillingCycleFilterOptionList = monthsFilterOptionList
            });

            result.Add(new PopularResourceOrServicseFilterOut
            {
                BillingCycleType = BillingCycleEnum.Quarterly,
                BillingCycleFilterOptionList = quarterFilterOptionList
            });

            result.Add(new PopularResourceOrServicseFilterOut
            {
                BillingCycleType = BillingCycleEnum.Yearly,
                BillingCycleFilterOptionList = yearFilterOptionList
            });

            return result;
        }

        private static void GetYearFilters(List<BillingCycleFilterOption> yearFilterOptionList, DateTime period)
        {
            BillingCycleFilterOption yearFilter = new BillingCycleFilterOption
            {
                IsQuarter = false,
                MonthOrQuarter = 0,
                Year = period.Year,
            };

            // Deduplication compares DisplayName, so one option is kept per year no matter how
            // many months fall in it.
            if (!yearFilterOptionList.Any(bc => bc.DisplayName == yearFilter.DisplayName))
            {
                yearFilterOptionList.Add(yearFilter);
            }
        }

        /// <summary>
        /// A quarter is identified by its first month: months 1–3 map to 1, 4–6 to 4, 7–9 to 7 and
        /// 10–12 to 10. GetStartAndEndTime relies on this when it builds a quarter's range from
        /// MonthOrQuarter.
        /// </summary>
        private static void GetQuarterFilters(List<BillingCycleFilterOption> quarterFilterOptionList, DateTime period)
        {
            BillingCycleFilterOption quarterFilter = new BillingCycleFilterOption();

            if (period.Month < 4)
            {
                quarterFilter.IsQuarter = true;
                quarterFilter.MonthOrQuarter = 1;
                quarterFilter.Year = period.Year;
            }
            else if (period.Month >= 4 && period.Month < 7)
            {
                quarterFilter.IsQuarter = true;
                quarterFilter.MonthOrQuarter = 4;
                quarterFilter.Year = period.Year;
            }
            else if (period.Month >= 7 && period.Month < 10)
            {
                quarterFilter.IsQuarter = true;
                quarterFilter.MonthOrQuarter = 7;
                quarterFilter.Year = period.Year;
            }
            else
            {
                quarterFilter.IsQuarter = true;
                quarterFilter.MonthOrQuarter = 10;
                quarterFilter.Year = period.Year;
            }

            // Consecutive months in the same quarter yield the same DisplayName, so only the first
            // is added.
            if (!quarterFilterOptionList.Any(bc => bc.DisplayName == quarterFilter.DisplayName))
            {
                quarterFilterOptionList.Add(quarterFilter);
            }
        }

        /// <summary>
        /// No duplicate check is needed because the caller's loop visits each month once.
        /// </summary>
        private static void GetMonthFilters(List<BillingCycleFilterOption> monthsFilterOptionList, DateTime period)
        {
            monthsFilterOptionList.Add(
                new BillingCycleFilterOption
                {
                    IsQuarter = false,
                    MonthOrQuarter = period.Month,
                    Year = period.Year,
                });
        }

        /// <summary>
        /// Builds one output entry for the cycle. For example, with a total of 10 records and a
        /// name counted 3 times, InstanceCount is 3 and OverallUsage is GetPercentage of 3 against
        /// 10.
        /// </summary>
        private static void GetResourceOrServiceStatistics(List<PopularResourceOrServicseDataOut> result, BillingCycleFilterOption cycle, int totalInstanceCount, Dictionary<string, int> resourceInstanceDict)
        {
            List<PopularResourceOrServiceStatistics> popularResourceOrServiceStatistics = new List<PopularResourceOrServiceStatistics>();

            foreach (KeyValuePair<string, int> resource in resourceInstanceDict)
            {
                popularResourceOrServiceStatistics.Add(new PopularResourceOrServiceStatistics
                {
                    DisplayName = resource.Key,
                    InstanceCount = resource.Value,
                    OverallUsage = resource.Value.GetPercentage(totalInstanceCount)
                });
            }

            result.Add(new PopularResourceOrServicseDataOut
            {
                Cycle = cycle.DisplayName,
                PopularResourceOrServiceStatistics = popularResourceOrServiceStatistics
            });
        }

        /// <summary>
        /// Adds the count under the name, or adds it to the existing total when the name was
        /// already seen in this cycle.
        /// </summary>
        private static void GetResourceDict(Dictionary<string, int> resourceInstanceDict, string resourceName, int resourceCount)
        {
            if (!resourceInstanceDict.ContainsKey(resourceName))
            {
                resourceInstanceDict.Add(resourceName, resourceCount);
            }
            else
            {
                resourceInstanceDict[resourceName] += resourceCount;
            }
        }

        /// <summary>
        /// The range type comes from the request's BillingCycleType, not from the option itself, so
        /// every option in one request is read the same way.
        /// </summary>
        private static void GetStartAndEndTime(PopularResourcesOrServicesIn popularResourcesAndServicesIn, ref DateTime startTime, ref DateTime endTime, BillingCycleFilterOption cycle)
        {
            switch (popularResourcesAndServicesIn.BillingCycleType)
            {
                case BillingCycleEnum.Monthly:
                    // For a monthly cycle, MonthOrQuarter holds the month number.
                    startTime = new DateTime(cycle.Year, cycle.MonthOrQuarter, 1);
                    endTime = startTime.GetDateTimeForLastDayInThisMonth();
                    break;
                case BillingCycleEnum.Quarterly:
                    // For a quarterly cycle, MonthOrQuarter holds the quarter's first month.
                    // Adding two months reaches its last month; for example, 7 gives a range from
                    // month 7 to the last day of month 9.
                    startTime = new DateTime(cycle.Year, cycle.MonthOrQuarter, 1);
                    endTime = startTime.AddMonths(2).GetDateTimeForLastDayInThisMonth();
                    break;
                case BillingCycleEnum.Yearly:
                    // The year range always spans month 1 through the last day of month 12,
                    // whatever MonthOrQuarter holds.
                    startTime = new DateTime(cycle.Year, 1, 1);
                    endTime = startTime.AddMonths(11).GetDateTimeForLastDayInThisMonth();
                    break;
                // Any other cycle type leaves the ranges as they were, which is the previous
                // cycle's range or the current-month default.
                default:
                    break;
            }
        }
    }

}
