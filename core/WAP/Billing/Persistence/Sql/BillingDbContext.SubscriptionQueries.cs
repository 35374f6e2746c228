/*
 * Holds the subscription queries of the billing context: soft-deleting subscriptions, removing a
 * user's tenant and payment records once they have no non-deleted subscriptions, counting and
 * listing subscriptions, picking the subscriptions that belong to a billing month, finding
 * earliest creation dates, and building filter dictionaries from quota records and subscriptions.
 * Throughout, "active" means IsDeleted is false. Deleted subscriptions are kept as rows so that
 * the month filters can still bill them for the months up to their deletion.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.Common.Models;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Agent;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota;

using SubscriptionState = Microsoft.WindowsAzurePack.Samples.DataContracts.SubscriptionState;
using SubscriptionDataState = SelbeLix.WAP.Billing.Common.Contracts.State;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public partial class BillingDbContext
    {
        /// <summary>
        /// Cancelled maps to Disabled rather than Deleted, and any state not listed here, including
        /// unknown values, falls through to Active.
        /// </summary>
        private static SubscriptionState MapResourceProviderSubscriptionState(ISubscriptionData subscription)
        {
            switch (subscription.State)
            {
                case SubscriptionDataState.Cancelled:
                    return SubscriptionState.Disabled;

                case SubscriptionDataState.Suspended:
                    return SubscriptionState.Suspended;

                case SubscriptionDataState.Deleted:
                    return SubscriptionState.Deleted;

                default:
                    return SubscriptionState.Active;
            }
        }

        #region Sql specific methods

        public void DeleteSubscription(string subscriptionId)
        {
            // SingleOrDefault throws if two rows share the id; an unknown id simply does nothing.
            var subscriptionData = Subscriptions.SingleOrDefault(i => i.SubscriptionId == subscriptionId);

            if (subscriptionData != null)
            {
                // Soft delete: the row stays and DeletedTime, in UTC, is what
                // FilterSubscriptionsForMonth compares against later.
                subscriptionData.IsDeleted = true;
                subscriptionData.DeletedTime = DateTime.UtcNow;

                // This call will not update the additional properties if the feature is disabled
                UpdateSubscriptionPropertiesIfApplicable(subscriptionData.SubscriptionId, "DeleteAfterDays");
            }
        }

        //this call should be from content types where this check is valid.
        private void UpdateSubscriptionPropertiesIfApplicable(string subId, string propertyName)
        {
            var isSubscriptionExpiryFeatureEnabled = GetAppSetting("MiscSettings", "IsSubscriptionExpiryFeatureEnabled");
            // A missing setting or a value that TryParseBool cannot read both leave the feature
            // off.
            var isFeatureEnabled = isSubscriptionExpiryFeatureEnabled == null ? false : isSubscriptionExpiryFeatureEnabled.Value.TryParseBool(false);

            if (isFeatureEnabled)
            {
                // The stored value is the current UTC time in the current culture's text form
                // followed by ",true".
                UpdateSubscriptionProperties(subId, propertyName, string.Format("{0},true", DateTime.UtcNow));
            }
        }

        public void DeleteUserProfileAndPaymentProfileOfUserIfApplicable(string subscriptionId)
        {
            // Single throws when the id is unknown. The count below runs against the database, so
            // the soft delete from DeleteSubscription must already be saved, or this subscription
            // still counts itself and nothing is removed.
            var userId = Subscriptions.Single(i => i.SubscriptionId == subscriptionId).AdminId;

            if (GetActiveSubscriptionsCountOfUser(userId) == 0)
            {
                DeleteUserProfileAndPaymentProfileOfUser(userId);
            }
        }

        public void DeleteUserProfileAndPaymentProfileOfUser(string tenantUserId)
        {
            var basicProfile = GetTenantProfileByUserId(tenantUserId);

            // Without a basic profile, nothing is removed.
            if (basicProfile == null)
                return;

            var paymentProfile = GetTenantPaymentProfileByBasicProfileId(basicProfile.Id);

            if (paymentProfile != null)
            {
                // Payments go first, then the payment profile, then each card method: its
                // card-specific record before the general payment method with the same id. Card
                // methods are only removed when a payment profile exists.
                DeleteTenantPayments(paymentProfile.Id);

                DeleteTenantPaymentProfile(basicProfile.Id);

                var paymentMethods = GetCreditCardPaymentMethodsOfUser(tenantUserId);

                foreach(var paymentMethod in paymentMethods)
                {
                    DeleteCreditCardPaymentMethod(paymentMethod.Id);

                    DeletePaymentMethod(paymentMethod.Id);
                }
            }

            // The basic profile is always removed last, whether or not a payment profile was
            // found.
            DeleteTenantProfile(basicProfile.Id);
        }

        public IEnumerable<ISubscriptionData> GetActiveSubscriptionsList()
        {
            return Subscriptions.Where(s => s.IsDeleted == false).ToList();
        }

        public int GetActiveSubscriptionsCount()
        {
            return Subscriptions.Count(s => s.IsDeleted == false);
        }

        public int GetActiveUsersCount()
        {
            // Distinct admin ids, so a user with three active subscriptions counts once.
            return Subscriptions.Where(s => s.IsDeleted == false).Select(s => s.AdminId).Distinct().Count();
        }

        public int GetActiveSubscriptionsCountOfUser(string userId)
        {
            return Subscriptions.Count(s => s.IsDeleted == false && s.AdminId == userId);
        }

        public int GetNumberOfSubscriptionsAssociatedWithPricingProfile(int profileId)
        {
            return Subscriptions.Count(p => p.PricingProfileId == profileId && p.IsDeleted == false);
        }

        public List<SubscriptionData> GetActiveSubscriptionsAssociatedWithPricingProfile(int profileId)
        {
            return Subscriptions.Where(p => p.PricingProfileId == profileId && p.IsDeleted == false).ToList();
        }

        public List<SubscriptionData> GetFixedPaymentPlanSubscriptions()
        {
            // This query has no IsDeleted filter, so deleted fixed-payment subscriptions are
            // returned too.
            return Subscriptions.Include("PricingProfile").Where(s => s.PricingProfile != null && s.PricingProfile.PlanType == PlanTypeEnum.FixedPayment).ToList();
        }

        public IEnumerable<ISubscriptionData> GetAllSubscriptionsForMonth(DateTime month, bool includePricingProfile)
        {
            // The whole table, optionally with PricingProfile, is loaded and then filtered in
            // memory by month.
            IQueryable<SubscriptionData> subs = Subscriptions.AsQueryable();
            if (includePricingProfile)
            {
                subs = subs.Include("PricingProfile");
            }
            var filteredSubscriptions = subs.ToList();
            return FilterSubscriptionsForMonth(month, filteredSubscriptions);
        }

        public List<string> GetAllUsersForMonth(DateTime month)
        {
            // Every subscription is loaded; the month filter and distinct admin ids are applied in
            // memory.
            var filteredSubscriptions = Subscriptions.AsQueryable().ToList();
            var users = FilterSubscriptionsForMonth(month, filteredSubscriptions);

            var usersList = new List<string>();
            if (users.IsNullOrEmpty())
            {
                return usersList;
            }

            usersList = users.Select((sub) => sub.AdminId).Distinct().ToList();

            return usersList;
        }

        public List<SubscriptionData> GetAllTenantSubscriptionsForMonth(DateTime month, string adminId, bool includePricingProfile)
        {
            IQueryable<SubscriptionData> subs = Subscriptions.AsQueryable();
            if (includePricingProfile)
            {
                subs = subs.Include("PricingProfile");
            }
            // The admin filter runs in the database and the month filter runs afterwards in
            // memory.
            var filteredSubscriptions = subs.Where(s => s.AdminId == adminId).ToList();
            return FilterSubscriptionsForMonth(month, filteredSubscriptions);
        }

        private static List<SubscriptionData> FilterSubscriptionsForMonth(DateTime month, List<SubscriptionData> subscriptions)
        {
            // The requested month and each DeletedTime pass through the same
            // GetDateTimeAtThisMonth helper, so they are compared on equal terms.
            var monthStart = month.GetDateTimeAtThisMonth();

            // CreatedTime is not checked, so every non-deleted subscription is kept for any month.
            var nonDeletedActiveSubs = subscriptions.Where(s => s.IsDeleted == false);
            // A deleted subscription is kept when its normalized deletion time is at or after the
            // normalized month, so a subscription deleted in March still shows up for March and
            // earlier months but not for April.
            var deletedSubsForMonth = subscriptions.Where(s => s.IsDeleted == true && monthStart <= s.DeletedTime.GetDateTimeAtThisMonth());
            // The two sets differ on IsDeleted, so Union only concatenates them here.
            var subsForMonth = nonDeletedActiveSubs.Union(deletedSubsForMonth).ToList();

            return subsForMonth;
        }

        public List<SubscriptionData> GetFilterdSubscriptions(DateTime month, List<string> subscriptionIdList)
        {
            // Only subscriptions whose ids appear in the list are loaded, and the month rule is
            // then applied to them.
            var subscriptions = Subscriptions.Where(s => subscriptionIdList.Contains(s.SubscriptionId)).ToList();
            var filteredSubscriptions = FilterSubscriptionsForMonth(month, subscriptions);
            return filteredSubscriptions;
        }

        public DateTime? GetEarliestDateOfUserSubscription(string adminId)
        {
            // DefaultIfEmpty on a nullable sequence gives a single null, so Min returns null for
            // an admin with no subscriptions instead of throwing.
            return Subscriptions.Where(x => x.AdminId == adminId).ToList().Select(s => new DateTime?(s.CreatedTime)).DefaultIfEmpty().Min();
        }

        public DateTime? GetEarliestSubscriptionCreatedDate()
        {
            // Same null-on-empty pattern, evaluated in the database across all subscriptions.
            return Subscriptions.Select(s => (DateTime?)s.CreatedTime).DefaultIfEmpty().Min();
        }

        public DateTime? GetEarliestQuotaCreatedDate(List<string> subscriptionIds)
        {
            // One query runs per subscription id; the results are merged in memory, and the method
            // returns null if no quota records match.
            return subscriptionIds.SelectMany(sub => AzureStackQuotaDailyRecords.Where(x => x.SubscriptionId == sub)).ToList().Select(s => new DateTime?(s.CreatedTime)).DefaultIfEmpty().Min();
        }

        public DateTime? GetEarliestQuotaCreatedDate()
        {
            return AzureStackQuotaDailyRecords.Select(s => (DateTime?)s.CreatedTime).DefaultIfEmpty().Min();
        }


        public Dictionary<string, List<string>> GetAzureStackTenantFilterForQuota(List<string> subscriptionIds)
        {
            // Quota records for all the given subscriptions are fetched once and then grouped in
            // memory.
            var azureStackDataForSubscription = subscriptionIds.SelectMany(sub => AzureStackQuotaDailyRecords.Where(x => x.SubscriptionId == sub)).ToList();
            var distinctServiceProviders = azureStackDataForSubscription.Select((d) => d.ServiceProvider).Distinct().ToList();

            var tenantResourceFilter = new Dictionary<string, List<string>>();

            //create resource provider - resource type key-value pair
            foreach (var serviceProvider in distinctServiceProviders)
            {
                // The distinct resource display names seen under this service provider.
                var resources = azureStackDataForSubscription.Where(res => res.ServiceProvider == serviceProvider).Select(q => q.ResourceDisplayName).Distinct().ToList();

                // Keys are already distinct, but a null ServiceProvider would make Add throw.
                tenantResourceFilter.Add(serviceProvider, resources);
            }

            return tenantResourceFilter;
        }

        public Dictionary<string, List<string>> GetAzureStackFilterForQuota()
        {
            // Only non-deleted subscriptions are used, so users whose subscriptions are all
            // deleted get no entry.
            var subscriptions = Subscriptions.Where(x => x.IsDeleted == false).ToList();
            var distinctUserIds = subscriptions.Select((s) => s.AdminId).Distinct().ToList();

            Dictionary<string, List<string>> azureStackSubscriptionFilter = new Dictionary<string, List<string>>();

            //create userID - subscription key-value pair
            foreach (var user in distinctUserIds)
            {
                // Each user maps to the ids of their own active subscriptions, in query order.
                var resources = subscriptions.Where(sub => sub.AdminId == user).Select(s => s.SubscriptionId).ToList();
                azureStackSubscriptionFilter.Add(user, resources);
            }

            return azureStackSubscriptionFilter;
        }

        #endregion
    }
}
