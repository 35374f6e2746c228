/*
 * Keeps one cost row per scope and start time, and reads a calendar month of those rows back as
 * daily trends for each scope. When a row with the same start time and scope id already exists, a
 * write changes its cost fields in place; otherwise it adds a new row. The three read methods
 * differ only in their filter: scope type, scope type plus one scope id, or a list of subscription
 * ids. Each read groups the matching rows by scope id and passes them to a shared builder that
 * makes one trend entry per group. No save call is made here, so added or changed rows stay
 * pending on the shared context.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts.DailyTenantCostReport;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Usage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    public class DailyTenantCostReportRepository
    {
        private readonly BillingDbContext db;
        public DailyTenantCostReportRepository(ISelbeLixBillingRepository db)
        {
            // The interface is cast to the concrete context, so any other implementation throws
            // InvalidCastException at construction.
            this.db = (BillingDbContext)db;
        }

        #region Public methods

        public void AddOrUpdateDailyTenantCost(DailyTenantCostReportIn dailyCostIn)
        {
            // The lookup key is StartTime plus ScopeId only; currency and scope type are not
            // compared, and if several rows match, only the first one is updated.
            var existing = db.DailyTenantCostReport.Where(dt => dt.StartTime == dailyCostIn.StartTime && dt.ScopeId == dailyCostIn.ScopeId).FirstOrDefault();
            if (existing == null)
            {
                // Create new record
                AddDailyTenantCost(dailyCostIn);
            }
            else
            {
                // Update existing record
                UpdateDailyTenantCost(dailyCostIn, existing);
            }
        }

        public List<DailyTenantCostTrend> GetDailyTenantCostReportTrendForAdmin(DailyTenantCostTrendInForAdmin dataIn)
        {
            var dailyCostTrend = new List<DailyTenantCostTrend>();

            var monthCycle = dataIn.BillingCycleIn;
            // Half-open month window: for month 12 of year Y, start is day 1 of month 12 and
            // AddMonths gives day 1 of January of Y+1, so the `< endTime` test covers exactly
            // December.
            var startTime = new DateTime(monthCycle.Year, monthCycle.Month, 1);
            var endTime = startTime.AddMonths(1);

            var dailyTenantCostDict = db.DailyTenantCostReport
                // Filter
                .Where(dt => dt.ScopeTypeString == dataIn.ScopeType.ToString()
                    && dt.ISOCurrencyCode.ToUpper() == dataIn.ISOCurrencyCode.ToUpper()
                    && dt.StartTime >= startTime && dt.StartTime < endTime)
                // Group by scope id
                .GroupBy(i => i.ScopeId)
                // Return (ScopeId, List<DailyTenantCostReportData>) pair for each group
                .ToDictionary(i => i.Key, i => i.ToList());

            // ToDictionary never returns null, so in practice this returns early when no rows fall
            // in the month.
            if (dailyTenantCostDict.IsNullOrEmpty())
            {
                // No data
                return dailyCostTrend;
            }

            // Get daily cost trend
            GetDailyTenantCostTrend(dailyCostTrend, dailyTenantCostDict);

            return dailyCostTrend;
        }

        public List<DailyTenantCostTrend> GetDailyTenantCostReportTrendForTenant(DailyTenantCostTrendInForTenant dataIn)
        {
            var dailyCostTrend = new List<DailyTenantCostTrend>();

            // BillingCycleIn is read through the admin input type, so the runtime input must be an
            // instance of it or the cast throws.
            var monthCycle = ((DailyTenantCostTrendInForAdmin)dataIn).BillingCycleIn;
            var startTime = new DateTime(monthCycle.Year, monthCycle.Month, 1);
            var endTime = startTime.AddMonths(1);

            var dailyTenantCostDict = db.DailyTenantCostReport
                // Filter
                .Where(dt => dt.ScopeTypeString == dataIn.ScopeType.ToString()
                    && dt.ScopeId == dataIn.ScopeId
                    && dt.ISOCurrencyCode.ToUpper() == dataIn.ISOCurrencyCode.ToUpper()
                    && dt.StartTime >= startTime && dt.StartTime < endTime)
                // Group by scope id
                .GroupBy(i => i.ScopeId)
                // Return (ScopeId, List<DailyTenantCostReportData>) pair for each group
                .ToDictionary(i => i.Key, i => i.ToList());

            if (dailyTenantCostDict.IsNullOrEmpty())
            {
                // No data
                return dailyCostTrend;
            }

            // Get daily cost trend
            GetDailyTenantCostTrend(dailyCostTrend, dailyTenantCostDict);

            return dailyCostTrend;
        }

        public List<DailyTenantCostTrend> GetDailyTenantCostReportTrendForTenantSubscriptions(DailyTenantCostTrendInForTenantSubscriptions dataIn)
        {
            var dailyCostTrend = new List<DailyTenantCostTrend>();

            var monthCycle = dataIn.BillingCycleIn;
            var startTime = new DateTime(monthCycle.Year, monthCycle.Month, 1);
            var endTime = startTime.AddMonths(1);
            var subscriptionList = dataIn.SubscriptionIdList;

            var dailyTenantCostDict = db.DailyTenantCostReport
                // Filter
                .Where(dt => subscriptionList.Contains(dt.ScopeId)
                    && dt.ISOCurrencyCode.ToUpper() == dataIn.ISOCurrencyCode.ToUpper()
                    && dt.StartTime >= startTime && dt.StartTime < endTime)
                // Group by subscription id
                .GroupBy(i => i.ScopeId)
                // Return (SubscriptionId, List<DailyTenantCostReportData>) pair for each group
                .ToDictionary(i => i.Key, i => i.ToList());

            if (dailyTenantCostDict.IsNullOrEmpty())
            {
                // No data
                return dailyCostTrend;
            }

            // Get daily cost trend
            GetDailyTenantCostTrend(dailyCostTrend, dailyTenantCostDict);

            return dailyCostTrend;
        }
        #endregion
        #region Private methods

        private void AddDailyTenantCost(DailyTenantCostReportIn dailyCostIn)
        {
            db.DailyTenantCostReport.Add(new DailyTenantCostReportData(dailyCostIn));
        }

        private void UpdateDailyTenantCost(DailyTenantCostReportIn dailyCostIn, DailyTenantCostReportData exisiting)
        {
            // Only the five cost fields and UpdatedTime (in UTC) change; currency, symbol and the
            // key columns keep their stored values.
            var timeNow = DateTime.UtcNow;
            exisiting.ActualTotalCost = dailyCostIn.ActualTotalCost;
            exisiting.TotalCredits = dailyCostIn.TotalCredits;
            exisiting.TaxAmount = dailyCostIn.TaxAmount;
            exisiting.UserCredits = dailyCostIn.UserCredits;
            exisiting.BillableCost = dailyCostIn.BillableCost;
            exisiting.UpdatedTime = timeNow;
        }

        private void GetDailyTenantCostTrend(List<DailyTenantCostTrend> dailyCostTrendList, Dictionary<string, List<DailyTenantCostReportData>> dailyTenantCostDict)
        {
            // Get daily cost trend and save into dailyCostTrend
            foreach (var dailyTenantCosts in dailyTenantCostDict)
            {
                var dailyTenantCostTrendList = new List<DailyTenantCostModel>();

                var scopeId = dailyTenantCosts.Key;
                // GroupBy never produces an empty group, so the first row exists, and its scope
                // type stands for the whole group.
                var scopeType = dailyTenantCosts.Value.FirstOrDefault().ScopeTypeEnum;
                if (scopeType == Common.Contracts.ScopeTypeEnum.Subscription)
                {
                    // Subscription scopes show the subscription name looked up by id, while other
                    // scope types show the raw scope id; the ScopeId field below always keeps the
                    // raw key.
                    scopeId = db.GetSubscriptionById(scopeId).SubscriptionName;
                }

                foreach (var dt in dailyTenantCosts.Value)
                {
                    // Day is the day of month of StartTime, so a row starting on the 15th gives
                    // 15; entries keep the query's row order and are not sorted by day.
                    var dailyTenantCostTrendModel = new DailyTenantCostModel(dt.StartTime.Day, dt.ISOCurrencyCode, dt.CurrencySymbol, dt.BillableCost);
                    dailyTenantCostTrendList.Add(dailyTenantCostTrendModel);
                }

                dailyCostTrendList.Add(new DailyTenantCostTrend()
                {
                    ScopeId = dailyTenantCosts.Key,
                    DisplayName = scopeId,
                    DailyTenantCostList = dailyTenantCostTrendList
                });
            }
        }

        #endregion
    }
}
