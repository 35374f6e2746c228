using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    /// <summary>
    /// Computes monthly billing history based on provided parameters
    /// Ths calculation is based on the cycle pricing profile for each subscription.
    /// Subscription's billing cycle runs from 1st to last day of the month.
    /// </summary>
    public class BillingHistoryCalculator
    {
        /// <summary>
        /// These three statics are shared process-wide state that every call reads, so they must be
        /// set before computing and concurrent callers with different tenants would see each
        /// other's values.
        /// </summary>
        public static bool IsForTenant { get; set; }

        public static string TenantUserId { get; set; }

        public static BillingDbContext DbContext { get; set; }

        /// <summary>
        /// find the subscriptions from DB
        /// compute the consumption and costs for all subscriptions
        /// compute the credit balance of each user
        /// </summary>
        /// <param name="cycle"></param>
        /// <param name="userId">
        /// null for all subscriptions under all users,
        /// empty string for orphaned subscriptions,
        /// non empty for all the subscription of the user
        /// </param>
        /// <param name="subscriptionIds"></param>
        /// <returns></returns>
        public static BillingUsageSummaryListOut ComputeBillingHistoriesForCycle(
            BillingCyclePeriodInput cycle, string userId = null, List<string> subscriptionIds = null)
        {
            BillingUsageSummaryListOut result = new BillingUsageSummaryListOut();

            //subscription validation
            var validSubs = GetValidSubscriptionIdsForLoggedInUser(subscriptionIds);

            DateTime month = cycle.GetDateTime();

            DateTime now = DateTime.UtcNow;

            var subscriptions = GetEligibleSubscriptions(cycle, userId, validSubs);
            var userUsagesDict = new Dictionary<string, List<BillingUserUsageSummary>>();

            // Credits for every user are loaded once and handed to each subscription instead of
            // being queried per subscription.
            List<UserCreditsInfo> userCreditsList = DbContext.ListUserCredits();

            foreach (var subscription in subscriptions)
            {
                ProcessSubscription(subscription, month, userUsagesDict, result, validSubs, userCreditsList);
            }

            // This must run after every subscription is processed, because it adds each
            // subscription's credit balance into the user summary created for it.
            CalculateUserCredits(result.Subscriptions, userUsagesDict);

            result.Users = userUsagesDict;


            // Derived fields are initialised only after credit balances are summed, so they see
            // the final totals.
            foreach (var users in result.Users)
            {
                users.Value.ForEach(us =>
                {
                    us.InitDerivedFields();
                });
            }

            // The currency symbols list is exactly the upper-cased keys used to group users.
            result.CurrencySymbols = userUsagesDict.Keys.ToList();

            // Only a past month can re-enable the download buttons, and only while no invoice has
            // been generated for it; otherwise the flag keeps its default.
            if (!now.IsOfSameMonth(month))
            {
                BillingInvoicesRepository invRep = new BillingInvoicesRepository(DbContext);
                if (!invRep.IsInvoiceGeneratedForMonth(month))
                {
                    result.ShouldDisableDownloadUsageButtons = false;
                }
            }

            return result;
        }

        private static List<ISubscriptionData> GetEligibleSubscriptions(BillingCyclePeriodInput cycle, string userId, List<string> subscriptionIds)
        {
            List<ISubscriptionData> subscriptions;
            // With IsIncludeAllSubscriptions set, the month, user and id filters are ignored; live
            // subscriptions plus those deleted within the last 90 days are returned.
            if (cycle.IsIncludeAllSubscriptions)
            {
                var deletedTimeMin = DateTime.UtcNow - TimeSpan.FromDays(90);
                subscriptions = new List<ISubscriptionData>(DbContext.Subscriptions
                    .Include("PricingProfile")
                    .Where(bs => bs.IsDeleted == false || bs.DeletedTime >= deletedTimeMin).Distinct());
            }
            else{
                var validSubs = GetValidSubscriptionIdsForLoggedInUser(subscriptionIds);
                subscriptions = GetSubscriptionsForBillingCycle(cycle.GetDateTime(), userId, validSubs);
            }

            return subscriptions;
        }

        private static List<ISubscriptionData> GetSubscriptionsForBillingCycle(DateTime cycleStart, string userId, List<string> subscriptionIds)
        {
            List<ISubscriptionData> subscriptions = new List<ISubscriptionData>();
            List<ISubscriptionData> allSubscriptionsForAMonth = new List<ISubscriptionData>();
            if (IsForTenant)
            {
                var validSubs = GetValidSubscriptionIdsForLoggedInUser(subscriptionIds);
                var subs = GetSubscriptionsOfTenant(userId, validSubs, cycleStart);
                allSubscriptionsForAMonth = new List<ISubscriptionData>(subs.OrderBy(i => i.SubscriptionId));
            }
            else
            {
                //get all non demo subscriptions
                allSubscriptionsForAMonth = DbContext.GetAllSubscriptionsForMonth(cycleStart, true).OrderBy(i => i.SubscriptionId).ToList();
            }
            // Input is ordered by SubscriptionId, and Contains skips entries already added, so the
            // same subscription reached twice, for example as tenant and co-admin, is processed
            // once.
            foreach (var subscription in allSubscriptionsForAMonth)
            {
                // bug fix 11377:
                // in the console, for ExchangeMailbox or ExchangeActiveSyncDevice if a tenant belongs to 2 different billing graphs,
                // logically we have to create 2 different subscriptions with same exchange organization id.
                // if anyone deletes one of the moab unbilled hour, then total cost of those resouerces will be wrong.
                // because both the subscriptions will have different subscriptionIds.
                // so to fix this, below line will check if any sub is already present in the list which will get sent down for processing.
                if (subscription.SubscriptionName != null && !subscriptions.Contains(subscription)
                    && (cycleStart.GetDateTimeAtThisMonth() >= subscription.CreatedTime.GetDateTimeAtThisMonth()))         // bug fix 10856: adding check to see if subscription was created during the time period which is being checked for.
                {
                    subscriptions.Add(subscription);
                }
            }

            return subscriptions;
        }

        private static List<SubscriptionData> GetSubscriptionsOfTenant(string userId, List<string> coAdminSubIds, DateTime cycleStart)
        {
            List<SubscriptionData> subs = new List<SubscriptionData>();
            List<SubscriptionData> allTenantSubscriptions = DbContext.GetAllTenantSubscriptionsForMonth(cycleStart, userId, true);


            // Co-admin subscriptions are appended to the tenant's own list even if they already
            // appear there; the caller removes repeats.
            if (!coAdminSubIds.IsNullOrEmpty())
            {
                var validSubs = GetValidSubscriptionIdsForLoggedInUser(coAdminSubIds);

                foreach (var cosubid in coAdminSubIds)
                {
                    SubscriptionData cosub = DbContext.GetSubscriptionWithPricingProfile(cosubid);
                    subs.Add(cosub);
                }
            }
            return allTenantSubscriptions.Concat(subs).ToList();
        }

        private static void ProcessSubscription(ISubscriptionData subscription, DateTime month,
            Dictionary<string, List<BillingUserUsageSummary>> userUsagesDict,
            BillingUsageSummaryListOut result, List<string> subscriptionIds, List<UserCreditsInfo> userCreditsList)
        {
            // For a tenant every subscription is reported under the tenant's user id; otherwise
            // under the subscription's admin.
            string loggedInTenantUserId = IsForTenant ? TenantUserId : subscription.AdminId;

            var subDataToReturn = DbContext.GetSubscriptionSummaryForBillingHistory(
                subscription, subscription.GetPricingProfile(), month, userCreditsList, loggedInTenantUserId, IsForTenant);

            // A null summary means the subscription contributes nothing, so it is neither grouped
            // nor added to the result.
            if (subDataToReturn == null)
            {
                return;
            }

            // Currency codes are upper-cased so that "usd" and "USD" share one group.
            string subscriptionISOCurrencySymbol = subDataToReturn.ISOCurrencySymbol.ToUpperInvariant();

            if (!userUsagesDict.ContainsKey(subscriptionISOCurrencySymbol))
            {
                userUsagesDict.Add(subscriptionISOCurrencySymbol, new List<BillingUserUsageSummary>());
            }

            // Each user gets at most one usage summary per currency; later subscriptions of the
            // same user in that currency only add to result.Subscriptions.
            bool currentUserAlreadyExists =
                userUsagesDict[subscriptionISOCurrencySymbol].Any(s => s.UserId == loggedInTenantUserId);
            if (userUsagesDict.ContainsKey(subscriptionISOCurrencySymbol) && currentUserAlreadyExists == false)
            {
                var validSubs = GetValidSubscriptionIdsForLoggedInUser(subscriptionIds);

                var userSummary = DbContext.GetUserUsageSummary(
                   subDataToReturn, month, validSubs, loggedInTenantUserId, false);
                if (userSummary != null)
                {
                    userUsagesDict[subscriptionISOCurrencySymbol].Add(userSummary);
                }
            }
            result.Subscriptions.Add(subDataToReturn);
        }

        private static void CalculateUserCredits(List<BillingSubscriptionUsageSummary> subs, Dictionary<string, List<BillingUserUsageSummary>> userUsagesDict)
        {
            foreach (var s in subs)
            {
                string subscriptionISOCurrencySymbol = s.ISOCurrencySymbol.ToUpperInvariant();
                if (userUsagesDict.ContainsKey(subscriptionISOCurrencySymbol))
                {
                    string userId = s.UserId;
                    // Credit is added only to a user summary that already exists in the
                    // subscription's currency; otherwise it is dropped from user totals.
                    var user = userUsagesDict[subscriptionISOCurrencySymbol].FirstOrDefault(u => u.UserId == userId);
                    if (user != null)
                    {
                        user.CreditBalance += s.CreditBalance;
                    }
                }
            }
        }

        private static List<string> GetValidSubscriptionIdsForLoggedInUser(List<string> subscriptionIds)
        {
            if (!subscriptionIds.IsNullOrEmpty())
            {
                return DbContext.GetSubscriptions(s => subscriptionIds.Contains(s.SubscriptionId)).Select(i => i.SubscriptionId).ToList();
            }
            return null;
        }
    }
}
