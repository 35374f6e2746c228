/*
 * Result shapes for an admin's Azure Stack quota filter, nested from billing periods to eligible
 * users, then each user's subscriptions, then each subscription's quota resources per provider.
 * Every class has a parameterless constructor that starts its collections empty, so a fresh object
 * can be filled with Add without null checks. The other constructors store the caller's lists and
 * dictionaries by reference, so later changes to them show through, and a null argument leaves
 * that property null.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class AdminAzureStackQuotaFilterOut
    {
        /// <summary>
        /// Each list starts empty rather than null, so callers can enumerate a result that has no
        /// matches.
        /// </summary>
        public AdminAzureStackQuotaFilterOut()
        {
            BillingCyclePeriods = new List<BillingCyclePeriod>();
            EligibleUsersInBillingPeriod = new List<AdminAzureStackQuotaEligibleUsersOut>();
            EligibleSubscriptionsForUser = new List<AdminAzureStackQuotaEligibleSubscriptionsOut>();
            QuotaResourcesForSubscriptions = new List<AdminAzureStackQuotaSubscriptionResourcesOut>();
        }
        public List<BillingCyclePeriod> BillingCyclePeriods { get; set; }
        public List<AdminAzureStackQuotaEligibleUsersOut> EligibleUsersInBillingPeriod { get; set; }
        public List<AdminAzureStackQuotaEligibleSubscriptionsOut> EligibleSubscriptionsForUser { get; set; }
        public List<AdminAzureStackQuotaSubscriptionResourcesOut> QuotaResourcesForSubscriptions { get; set; }
    }

    public class AdminAzureStackQuotaSubscriptionResourcesOut
    {
        public AdminAzureStackQuotaSubscriptionResourcesOut()
        {
            this.QuotaResourcesList = new List<AdminAzureStackQuotaResourcesOut>();
        }

        /// <summary>
        /// Period is kept both here and on every entry of quotaResourcesList; nothing checks that
        /// they agree.
        /// </summary>
        public AdminAzureStackQuotaSubscriptionResourcesOut(string subscriptionId, string subscriptionName, BillingCyclePeriod period, List<AdminAzureStackQuotaResourcesOut> quotaResourcesList)
        {
            this.SubscriptionId = subscriptionId;
            this.SubscriptionName = subscriptionName;
            this.Period = period;
            this.QuotaResourcesList = quotaResourcesList;
        }

        public string SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public BillingCyclePeriod Period { get; set; }
        public List<AdminAzureStackQuotaResourcesOut> QuotaResourcesList { get; set; }
    }

    public class AdminAzureStackQuotaResourcesOut
    {
        public AdminAzureStackQuotaResourcesOut()
        {
            this.QuotaResources = new List<string>();
        }

        /// <summary>
        /// quotaResources is stored as given; only the parameterless constructor guarantees a
        /// non-null list.
        /// </summary>
        public AdminAzureStackQuotaResourcesOut(string quotaProvider, BillingCyclePeriod period, List<string> quotaResources)
        {
            this.QuotaProvider = quotaProvider;
            this.Period = period;
            this.QuotaResources = quotaResources;
        }
        public string QuotaProvider { get; set; }
        public List<string> QuotaResources { get; set; }
        public BillingCyclePeriod Period { get; set; }
    }

    public class AdminAzureStackQuotaEligibleUsersOut
    {
        
        public AdminAzureStackQuotaEligibleUsersOut()
        {
            this.EligibleUsers = new List<string>();
        }

        /// <summary>
        /// Links one billing period to the users eligible in it; an empty list means none, while a
        /// null argument leaves EligibleUsers null.
        /// </summary>
        public AdminAzureStackQuotaEligibleUsersOut(BillingCyclePeriod period, List<string> eligibleUser)
        {
            this.Period = period;
            this.EligibleUsers = eligibleUser;
        }

        public List<string> EligibleUsers { get; set; }
        public BillingCyclePeriod Period { get; set; }
    }

    public class AdminAzureStackQuotaEligibleSubscriptionsOut
    {
        public AdminAzureStackQuotaEligibleSubscriptionsOut()
        {
            this.EligibleSubscriptions = new Dictionary<string, string>();
        }

        public AdminAzureStackQuotaEligibleSubscriptionsOut(BillingCyclePeriod period, string userId, Dictionary<string, string> subscriptions)
        {
            this.UserId = userId;
            this.Period = period;
            this.EligibleSubscriptions = subscriptions;
        }

        public string UserId { get; set; }
        public BillingCyclePeriod Period { get; set; }
        /// <summary>
        /// Dictionary keys are unique, so calling Add with the same key twice throws; use the
        /// indexer to overwrite an entry instead.
        /// </summary>
        public Dictionary<string, string> EligibleSubscriptions { get; set; }
    }
}
