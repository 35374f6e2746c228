/*
 * Stores and reads one billing-usage snapshot per billing cycle, keyed by the cycle's start time,
 * and builds filtered per-tenant or per-subscription views of a snapshot. The read paths follow a
 * fixed order: find the snapshot, select the subscriptions, fill each one's resource lines from
 * the monthly running summaries and pricing rows, collect the matching user usages grouped by
 * upper-case currency, read display flags from app settings, then compute derived fields. The
 * selected subscription and usage objects come straight from the stored snapshot and are changed
 * in place. No save call is made in this class.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Linq;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    public class BillingHistoryRepository
    {
        /// <summary>
        /// The same context is handed to the billing profiles repository, so both read through one
        /// context instance.
        /// </summary>
        private readonly BillingDbContext db;
        private readonly BillingProfilesRepository billingProfilesRepository;

        /// <summary>
        /// Casts the interface to BillingDbContext, so any other implementation throws
        /// InvalidCastException here.
        /// </summary>
        public BillingHistoryRepository(ISelbeLixBillingRepository db)
        {
            this.db = (BillingDbContext)db;
            this.billingProfilesRepository = new BillingProfilesRepository(db);
        }

        /// <summary>
        /// A cycle's snapshot is matched by StartTime alone; if several rows share that start time,
        /// the first one returned is updated.
        /// </summary>
        public void AddOrUpdateBillingHistoryForCycle(BillingUsageSummaryListOut billingHistory, BillingCyclePeriodInput billingCycle)
        {
            var startTime = billingCycle.GetDateTime();
            var existingBillingHistory = db.BillingHistory.FirstOrDefault(bh => bh.StartTime == startTime);

            if (existingBillingHistory == null)
            {
                AddBillingHistoryForCycle(billingHistory, billingCycle);
                return;
            }

            UpdateBillingHistoryForCycle(billingHistory, existingBillingHistory);
        }

        /// <summary>
        /// Adds a row without checking for an existing one with the same StartTime;
        /// AddOrUpdateBillingHistoryForCycle makes that check first, so calling this directly can
        /// create a second row for the cycle.
        /// </summary>
        public void AddBillingHistoryForCycle(BillingUsageSummaryListOut billingHistory, BillingCyclePeriodInput billingCycle)
        {
            var utcNow = DateTime.UtcNow;
            var startTime = billingCycle.GetDateTime();
            // EndTime is the last day of the start time's month, so each row covers one calendar
            // month.
            var endTime = startTime.GetDateTimeForLastDayInThisMonth();

            db.BillingHistory.Add(new BillingHistoryData
            {
                BillingHistory = billingHistory,
                StartTime = startTime,
                EndTime = endTime,
                UpdatedTime = utcNow
            });
        }

        /// <summary>
        /// The stored snapshot is replaced as a whole rather than merged, and UpdatedTime is
        /// stamped in UTC.
        /// </summary>
        public void UpdateBillingHistoryForCycle(BillingUsageSummaryListOut billingHistory, BillingHistoryData existingHistory)
        {
            var utcNow = DateTime.UtcNow;

            existingHistory.BillingHistory = billingHistory;
            existingHistory.UpdatedTime = utcNow;
        }

        /// <summary>
        /// Returns an empty BillingUsageSummaryListOut rather than null when no snapshot has this
        /// start time.
        /// </summary>
        public BillingUsageSummaryListOut GetBillingHistoryForBillingCycle(BillingCyclePeriodInput billingCycle)
        {
            var startTime = billingCycle.GetDateTime();
            var historyData = db.BillingHistory.FirstOrDefault(bh => bh.StartTime == startTime);

            if (historyData != null)
            {
                var billingHistory = historyData.BillingHistory;

                // Each subscription's admin id becomes its mapped billing profile id, falling back
                // to the subscription's UserId when no mapping is returned.
                billingHistory.Subscriptions.ForEach(s => s.AccountAdminEmailId = billingProfilesRepository.GetMappedBillingProfileIdForSubscription(s.SubscriptionId) ?? s.UserId);

                return billingHistory;
            }

            return new BillingUsageSummaryListOut();
        }

        /// <summary>
        /// Builds the tenant view: subscriptions owned by userId, plus any subscriptions whose ids
        /// are in managedSubIds, which are shown as co-admin subscriptions.
        /// </summary>
        public BillingUsageSummaryListOut GetBillingHistoryForTenant(DateTime startTime, string userId, List<string> managedSubIds)
        {
            // A non-empty managedSubIds list is what makes the caller a co-admin; a null or empty
            // list skips the co-admin subscription step.
            var isUserACoAdmin = !managedSubIds.IsNullOrEmpty();

            var historyData = db.BillingHistory.FirstOrDefault(bh => bh.StartTime == startTime);

            if (historyData != null)
            {
                var billingHistory = historyData.BillingHistory;

                var result = new BillingUsageSummaryListOut();
                var userSubs = billingHistory.Subscriptions.Where(s => s.UserId == userId).ToList();
                UpdateResourcesInSubscriptionSummary(userSubs, startTime);
                result.Subscriptions = userSubs; 

                var userUsagesDict = new Dictionary<string, List<BillingUserUsageSummary>>();

                if (result.Subscriptions.Any())
                {
                    // Owner usages are added before co-admin usages, so within each currency list
                    // the owner entries come first.
                    UpdateSubscriptionsUsageOfUser(userId, billingHistory, result, userUsagesDict);
                }

                UpdateCoAdminSubscriptionsUsageOfUser(billingHistory, startTime, userId, managedSubIds, result, isUserACoAdmin, userUsagesDict);
                result.Users = userUsagesDict;

                // Currency symbols are exactly the usage dictionary's keys, so a currency appears
                // only if at least one usage row was collected for it.
                result.CurrencySymbols = userUsagesDict.Keys.ToList().ConvertAll(k => k.ToUpperInvariant());

                UpdateAppSettingsOfOverview(result);

                // Derived fields are computed last, after every usage has been added and
                // relabelled.
                foreach (var u in result.Users)
                {
                    u.Value.ForEach(us => us.InitDerivedFields());
                }

                return result;
            }

            return new BillingUsageSummaryListOut();
        }

        /// <summary>
        /// Selects subscriptions by id rather than by owner. The usage step still filters usages by
        /// userId, so usages of other users on these subscriptions are left out.
        /// </summary>
        public BillingUsageSummaryListOut GetBillingHistoryForSubscriptions(DateTime startTime, string userId, List<string> subIds)
        {
            var historyData = db.BillingHistory.FirstOrDefault(bh => bh.StartTime == startTime);

            if (historyData != null)
            {
                var billingHistory = historyData.BillingHistory;

                var result = new BillingUsageSummaryListOut();
                var userSubs = billingHistory.Subscriptions.Where(s => subIds.Contains(s.SubscriptionId)).ToList();
                UpdateResourcesInSubscriptionSummary(userSubs, startTime);
                result.Subscriptions = userSubs; 

                var userUsagesDict = new Dictionary<string, List<BillingUserUsageSummary>>();

                // When none of subIds match a stored subscription, Users stays empty and
                // CurrencySymbols is an empty list.
                if (result.Subscriptions.Any())
                {
                    UpdateSubscriptionsUsageOfUser(userId, billingHistory, result, userUsagesDict);
                }

                result.Users = userUsagesDict;

                result.CurrencySymbols = userUsagesDict.Keys.ToList().ConvertAll(k => k.ToUpperInvariant());
                UpdateAppSettingsOfOverview(result);

                foreach (var u in result.Users)
                {
                    u.Value.ForEach(us => us.InitDerivedFields());
                }

                return result;
            }

            return new BillingUsageSummaryListOut();
        }

        /// <summary>
        /// Rebuilds the Resources list of each given subscription from the monthly running
        /// summaries for the same start time, ordered by display name.
        /// </summary>
        private void UpdateResourcesInSubscriptionSummary(List<BillingSubscriptionUsageSummary> subscriptionSummary, DateTime startTime)
        {
            foreach (var summary in subscriptionSummary)
            {
                var resources = new List<BillingResourceSummary>();
                // Runs one query per subscription, plus one pricing lookup per summary record.
                var summaryRecords = db.BillingMonthlyRunningSummaries.Where(s => s.StartTime == startTime && s.SubscriptionId == summary.SubscriptionId).OrderBy(m => m.MeteredResourceDisplayName).ToList();

                summary.AccountAdminEmailId = billingProfilesRepository.GetMappedBillingProfileIdForSubscription(summary.SubscriptionId) ?? summary.UserId;

                foreach (var summaryRecord in summaryRecords)
                {
                    var resourceData = db.MeteredResourcePricing.FirstOrDefault(p => p.Id == summaryRecord.MeteredResourcePricingDataId);

                    // A summary record whose pricing row is missing is logged and skipped, so the
                    // subscription simply shows fewer resource lines.
                    if (resourceData == null)
                    {
                        var errorMessage = string.Format("BillingHistoryRepository.UpdateResourcesInSubscriptionSummary: Metered Resource with Id: {0} is no where to be found", summaryRecord.MeteredResourcePricingDataId);
                        Log.WriteError("BillingHistoryRepository", errorMessage);
                        continue;
                    }

                    var resourceSummary = new BillingResourceSummary
                    {
                        Cost = summaryRecord.BillableCost,
                        CurrencySymbol = summary.CurrencySymbol,
                        UnitDisplayName = resourceData.UnitDisplayName,
                        MeteredResourceDisplayName = resourceData.MeteredResourceDisplayName,
                        MeteredResourceName = summaryRecord.MeteredResourceName,
                        MeteredResourcePricingDataId = summaryRecord.MeteredResourcePricingDataId,
                        Units = summaryRecord.Units
                    };

                    // Example: MonthlyUnitCredits 1 in a 30-day month gives 1 × 24 × 30 = 720
                    // hours.
                    var maxHours = resourceData.MonthlyUnitCredits * 24 * startTime.GetDaysInMonth();
                    resourceSummary.InitComputedFields(maxHours);

                    resources.Add(resourceSummary);
                }

                // Replaces any Resources list the stored subscription already had.
                summary.Resources = resources;
            }
        }

        /// <summary>
        /// Collects every usage row of userId across all currencies, labels it with an " (Owner)"
        /// suffix, marks it as the owner's, and files it under its upper-case ISO currency.
        /// </summary>
        private void UpdateSubscriptionsUsageOfUser(string userId, BillingUsageSummaryListOut billingHistory, BillingUsageSummaryListOut result, Dictionary<string, List<BillingUserUsageSummary>> userUsagesDict)
        {
            var subs = result.Subscriptions.GroupBy(s => s.ISOCurrencySymbol.ToUpperInvariant()).Select(s => s.FirstOrDefault()).ToList();

            // The usage rows are the snapshot's own objects, so the appended suffix also changes
            // the snapshot held by the context.
            var usUsages = billingHistory.Users.SelectMany(s => s.Value).Where(i => i.UserId == userId).ToList();
            foreach (var u in usUsages)
            {
                var ccyUpperCase = u.ISOCurrencySymbol.ToUpperInvariant();
                u.UserId = u.UserId + " (Owner)";
                u.IsOwner = true;

                if (!userUsagesDict.ContainsKey(ccyUpperCase))
                {
                    userUsagesDict.Add(ccyUpperCase, new List<BillingUserUsageSummary>());
                }

                userUsagesDict[ccyUpperCase].Add(u);
            }
        }

        /// <summary>
        /// Adds each subscription's CreditBalance to the owner entry whose id is the subscription's
        /// UserId plus " (Owner)" in the same currency. If no entry has that id, the dereference
        /// throws NullReferenceException.
        /// </summary>
        private void CalculateUserCredits(List<BillingSubscriptionUsageSummary> subs, Dictionary<string, List<BillingUserUsageSummary>> userUsagesDict)
        {
            foreach (var s in subs)
            {
                var ccyUpperCase = s.ISOCurrencySymbol.ToUpperInvariant();
                if (userUsagesDict.ContainsKey(ccyUpperCase))
                {
                    var userId = s.UserId + " (Owner)";
                    userUsagesDict[ccyUpperCase].FirstOrDefault(u => u.UserId == userId).CreditBalance += s.CreditBalance;
                }
            }
        }
        /// <summary>
        /// Adds managed subscriptions as co-admin subscriptions, then relabels and adds the usage
        /// rows of those subscriptions.
        /// </summary>
        private void UpdateCoAdminSubscriptionsUsageOfUser(BillingUsageSummaryListOut billingHistory, DateTime startTime, string userId, List<string> managedSubIds, BillingUsageSummaryListOut result, bool isUserACoAdmin, Dictionary<string, List<BillingUserUsageSummary>> userUsagesDict)
        {
            if (isUserACoAdmin)
            {
                var coAdminSubs = billingHistory.Subscriptions.Where(s => managedSubIds.Contains(s.SubscriptionId)).ToList();
                UpdateResourcesInSubscriptionSummary(coAdminSubs, startTime);
                result.CoAdminSubscriptions.AddRange(coAdminSubs);
            }

            // The usage step runs only when the co-admin subscription list has entries, so managed
            // ids that match no stored subscription add no usages.
            if (result.CoAdminSubscriptions.Any())
            {
                var usUsages = billingHistory.Users.SelectMany(s => s.Value).Where(i => managedSubIds.Contains(i.SubId)).ToList();
                foreach (var u in usUsages)
                {
                    var ccyUpperCase = u.ISOCurrencySymbol.ToUpperInvariant();
                    // Each managed-subscription usage is relabelled with the caller's own userId
                    // and a " (Co-Admin)" suffix, whichever user originally incurred it.
                    u.UserId = userId + " (Co-Admin)";
                    u.IsOwner = false;

                    if (!userUsagesDict.ContainsKey(ccyUpperCase))
                    {
                        userUsagesDict.Add(ccyUpperCase, new List<BillingUserUsageSummary>());
                    }

                    userUsagesDict[ccyUpperCase].Add(u);
                }
            }
        }

        private void UpdateAppSettingsOfOverview(BillingUsageSummaryListOut result)
        {
            // set the flag from table AppSettings, that determines whether remaining days should be displayed in overview blade of portal
            var miscSettingData = db.GetAppSettings("MiscSettings");
            // First throws InvalidOperationException if any of these keys is missing from
            // MiscSettings. Each flag is parsed with false passed as the fallback.
            result.ShowRemainingDaysInOverviewTile = miscSettingData.First(x => x.Key == "ShowRemainingDaysInOverviewTile").Value.TryParseBool(false);
            result.ShowOverviewTileText = miscSettingData.First(x => x.Key == "ShowOverviewTileText").Value.TryParseBool(false);
            // The tile text is taken as stored, without parsing.
            result.TenantOverviewTileText = miscSettingData.First(x => x.Key == "TenantOverviewTileText").Value;

            result.ShowEstimatedTotalBillInOverviewTab = miscSettingData.First(x => x.Key == "ShowEstimatedTotalBillInOverviewTab").Value.TryParseBool(false);
            result.HideTaxInUI = miscSettingData.First(x => x.Key == "HideTaxInUI").Value.TryParseBool(false);
        }
    }
}
