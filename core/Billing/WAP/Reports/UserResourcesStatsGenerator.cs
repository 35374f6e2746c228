/*
 * Builds per-user cost statistics for a billing month and ranks users by cost. GenerateStats uses
 * one database context to load currency symbols, split the month into week intervals and find the
 * admins of subscriptions alive in the month. It then closes that context and asks a
 * UserCostSummaryGenerator for each user's cost in each week, storing the results by week number.
 * The shared currency totals dictionary filled along the way feeds the top-users update at the
 * end. GetTopUsersByCost separately sums daily billable costs per admin for one month and
 * currency.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.Report;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using System.Collections.Generic;
using System;
using System.Linq;

namespace SelbeLix.Billing.WAP.Reports
{
    internal class UserResourcesStatsGenerator
    {
        private readonly ISelbeLixBillingRepositoryFactory repoFactory;

        public UserResourcesStatsGenerator(ISelbeLixBillingRepositoryFactory repoFactory)
        {
            this.repoFactory = repoFactory;
        }

        public UserResourcesStatistics GenerateStats(BillingCyclePeriodInput billingCycle)
        {
            UserResourcesStatistics result = new UserResourcesStatistics();
            DateTime start = billingCycle.GetDateTime();
            // end is the last second of the month; a start of 1 March gives 31 March 23:59:59.
            DateTime end = start.AddMonths(1).AddSeconds(-1);
            List<TimeInterval> timeIntervals;
            List<string> usersOfPortal;
            int noOfWeeks;
            CurrencyCodeToUsersTotalCostsDict currencyToUserTotalCostDict;
            using (BillingDbContext db = (BillingDbContext)repoFactory.Create())
            {
                InitCurrencySymbols(result, db);

                timeIntervals = GetTimeIntervals(start, true);

                // A subscription counts if it was created by end and either is not deleted or was
                // deleted on or after start. Because && binds tighter than ||, the condition reads
                // (IsDeleted && start <= DeletedTime) || !IsDeleted.
                usersOfPortal = db.Subscriptions.Where(s => (s.IsDeleted && start <= s.DeletedTime || !s.IsDeleted) && s.CreatedTime <= end).Select(s => s.AdminId)
                    .Distinct().ToList();
            }
            // This is the number of intervals actually produced, which is fewer for a month still
            // in progress. It becomes the divisor for monthly fees.
            noOfWeeks = timeIntervals.Count;
            currencyToUserTotalCostDict = new CurrencyCodeToUsersTotalCostsDict();
            UserCostSummaryGenerator userCostSummaryGenerator = new UserCostSummaryGenerator(repoFactory, currencyToUserTotalCostDict, result);
            foreach (TimeInterval ti in timeIntervals)
            {
                UserToTotalCostDict userToTotalCosts = new UserToTotalCostDict() { Period = ti };
                foreach (string userId in usersOfPortal)
                {
                    CostPerCurrency totalCostSummaryPerSubscription = userCostSummaryGenerator.GetUserCostSummaryOfAnUserForAPeriod(userId, start, end, ti, noOfWeeks);
                    if (!userToTotalCosts.ContainsKey(userId))
                    {
                        userToTotalCosts.Add(userId, totalCostSummaryPerSubscription);
                    }
                }

                WeekToUsersTotalCostDict userTotalCost = result.UserTotalCost;
                if (!userTotalCost.ContainsKey(ti.WeekNumber.ToString()))
                {
                    userTotalCost.Add(ti.WeekNumber.ToString(), userToTotalCosts);
                }
            }

            // This runs only after all weeks and users, so the ranking sees every cost added to
            // the shared dictionary.
            result.UpdateTopUsersDict(currencyToUserTotalCostDict);

            return result;
        }

        /// <summary>
        /// Only isMonth true produces intervals; false returns an empty list.
        /// </summary>
        private static List<TimeInterval> GetTimeIntervals(DateTime start, bool isMonth)
        {
            List<TimeInterval> timeIntervals = new List<TimeInterval>();
            DateTime endDate;
            DateTime now = DateTime.UtcNow;
            if (isMonth)
            {
                //for a month, the dates must be from start (1) till the last day of the week (to them and including them).
                int noOfWeeks = DateTime.DaysInMonth(start.Year, start.Month) / 7;
                for (int i = 0; i < noOfWeeks; i++)
                {
                    endDate = (start.AddDays(7)).AddSeconds(-1);
                    timeIntervals.Add(new TimeInterval() { StartDate = start, EndDate = endDate, WeekNumber = i + 1 });
                    // Stops at the week containing the current UTC time. For a future month no
                    // break happens and all four intervals are produced.
                    if (now >= start && now <= endDate)
                    {
                        break; //bail out if we are in the middle of the month and week is not complete.
                    }
                    else
                    {
                        // The next interval starts at midnight of the day after endDate.
                        start = endDate.AddDays(1).GetDateTimeAtMidNight();
                    }
                }

                // With isMonth the list has at least one entry, so index is valid. The last
                // interval is stretched to one second before the first start plus one month; in a
                // 31-day month, days 22 to 28 become 22 to 31. An in-progress week is stretched
                // the same way.
                int index = timeIntervals.Count - 1;
                TimeInterval lastRow = timeIntervals[index];
                endDate = timeIntervals[0].StartDate;
                endDate = endDate.AddMonths(1);
                lastRow.EndDate = endDate.AddSeconds(-1);
            }
            return timeIntervals;
        }

        /// <summary>
        /// All pricing profiles are loaded into memory. For each distinct upper-cased ISO code, the
        /// display symbol of the first matching profile is used, with one CurrencySymbols.Add per
        /// code.
        /// </summary>
        private static void InitCurrencySymbols(UserResourcesStatistics result, BillingDbContext db)
        {
            //init currency symbols
            List<PricingProfileData> pp = db.PricingProfiles.Select(s => s).ToList();
            List<string> currencyCodes = pp.Select(p => p.ISOCurrencySymbol.ToUpperInvariant()).Distinct().ToList();
            foreach (string code in currencyCodes)
            {
                string cd = pp.FirstOrDefault(p => p.ISOCurrencySymbol.ToUpperInvariant() == code).CurrencySymbol;
                result.CurrencySymbols.Add(cd);
                if (!result.ISOCurrencySymbols.ContainsKey(code))
                {
                    result.ISOCurrencySymbols.Add(code, cd);
                }
            }
        }

        /// <summary>
        /// Without month, the current UTC month is used; end is the end of that month's last day.
        /// </summary>
        public Dictionary<string, decimal> GetTopUsersByCost(string isoCurrencySymbol, DateTime? month)
        {
            DateTime start = DateTimeExtensions.GetDateTimeAtThisMonth(DateTime.UtcNow);
            if (month.HasValue)
            {
                start = DateTimeExtensions.GetDateTimeAtThisMonth(month.Value);
            }

            DateTime end = start.GetDateTimeForLastDayInThisMonth().GetDateTimeAtEndOfDay();

            Dictionary<string, decimal> userToCostDict = new Dictionary<string, decimal>();

            using (BillingDbContext db = (BillingDbContext)repoFactory.Create())
            {
                //get the users for the time period.
                List<string> userIdList = db.Subscriptions.Where(s => (s.IsDeleted && start <= s.DeletedTime || !s.IsDeleted) && s.CreatedTime <= end).Select(s => s.AdminId).Distinct().ToList();
                // Only profiles whose ISOCurrencySymbol equals isoCurrencySymbol exactly are kept.
                // A user with no matching subscription still appears, with cost 0.
                List<int> pricingProfileIds = db.GetPricingProfileIds(p=>p.ISOCurrencySymbol == isoCurrencySymbol).ToList();
                GetUserToCostDict(start, end, userToCostDict, db, userIdList, pricingProfileIds);
            }

            return userToCostDict.OrderByDescending(t => t.Value).ToDictionary(k => k.Key, v => v.Value);

        }

        /// <summary>
        /// userIdList must hold distinct ids, because Dictionary.Add throws on a duplicate key; the
        /// caller's Distinct ensures this.
        /// </summary>
        private static void GetUserToCostDict(DateTime start, DateTime end, Dictionary<string, decimal> userToCostDict, BillingDbContext db, List<string> userIdList, List<int> pricingProfileIds)
        {
            foreach (string userId in userIdList)
            {

                List<BillingResourceDailySummary> sds = new List<BillingResourceDailySummary>();
                // Uses the same alive-during-the-month filter as the user query, narrowed to this
                // admin and the selected pricing profiles.
                foreach (string subId in db.GetSubscriptions(s => s.AdminId == userId && pricingProfileIds.Contains(s.PricingProfileId.Value) && (s.IsDeleted && start <= s.DeletedTime || !s.IsDeleted) && s.CreatedTime <= end).Select(s => s.SubscriptionId).ToList())
                {
                    IEnumerable<BillingResourceDailySummary> subSummaries = db.GetBillingResourceDailySummary(subId, start, end);
                    sds.AddRange(subSummaries);
                }

                // Daily billable costs from start to end across all the user's matching
                // subscriptions form one total.
                decimal cost = sds.Sum(d => d.BillableCost);
                userToCostDict.Add(userId, cost);
            }
        }
    }
}
