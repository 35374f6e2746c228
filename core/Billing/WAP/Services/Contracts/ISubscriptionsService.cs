/*
 * Defines the contract for subscription management. It covers counting, filtered queries, add,
 * update and delete with a separate delete-permission check, and monthly summaries for
 * subscriptions and add-ons. It also covers quota validation and updates on the same batch type,
 * plan name lookup and co-admin subscription eligibility. Only the interface is declared here,
 * with no ordering rules between members.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.WAPContracts;
using Microsoft.WindowsAzure.Server.AdminManagement.DataContracts;
using Microsoft.WindowsAzure.Server.Management;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SelbeLix.Billing.WAP.Services.Contracts
{
    public interface ISubscriptionsService
    {
        int GetActiveSubscriptionsCount();
        /// <summary>
        /// The filter is an expression tree rather than a delegate, so an implementation can
        /// inspect or translate the predicate instead of only invoking it.
        /// </summary>
        IEnumerable<ISubscriptionData> GetSubscriptions(Expression<Func<ISubscriptionData, bool>> filter);
        List<SubscriptionInfo> GetSubscriptionSummaryForMonth(BillingCyclePeriodInput billingCycle);
        ISubscriptionData Add(ISubscriptionData subscription);
        ISubscriptionData Update(ISubscriptionData subscription);
        void DeleteSubscription(string subscriptionId);
        void AddOrUpdateSubscriptionProperties(string subscriptionId, DateTime createdTime);
        void UpdatePromoDetailsForExistingSubscriptions(int id, PromotionDetails promotionDetails);
        bool IsAllowedToDeleteSubscription(string subscriptionId);
        QuotaUpdateResultBatch UpdateQuota(QuotaUpdateBatch quotaUpdateBatch);
        string GetWAPPlanNameForSubscription(string subscriptionId);
        /// <summary>
        /// ValidateQuota takes the same batch type as UpdateQuota, so a batch can be checked before
        /// it is applied.
        /// </summary>
        bool ValidateQuota(QuotaUpdateBatch quotaUpdateBatch);
        List<Subscription> GetUAndBCoAdminSubscriptions(string coAdminId);
        List<Subscription> GetEligibleCoAdminSubsForTenant(List<Subscription> coAdminSubscriptions);
        /// <summary>
        /// This is the id-only form of GetEligibleCoAdminSubsForTenant, taking and returning
        /// subscription id strings.
        /// </summary>
        List<string> GetEligibleCoAdminSubIdsForTenant(List<string> coAdminSubscriptions);
        List<AddOnSummaryOut> GetAddOnSummaryForMonth(BillingCyclePeriodInput billingCycle);
    }
}
