/*
 * Central data access for usage billing. It covers raw usage records, hourly and daily rollups,
 * monthly resource and running summaries, invoices and final monthly bills. It also covers
 * add-ons, pricing profiles, subscriptions, promotions, credits, license purchases, add-on request
 * status, and cost and usage summaries. Reads take Expression<Func<T, Boolean>> rather than a
 * delegate, so the predicate arrives as an expression tree that a LINQ provider can translate
 * instead of running in memory. Writes go through Add overloads chosen by record type, and
 * IRepository supplies transactions and saves.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;

using Microsoft.WindowsAzure.Server.Management;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IUsageRepository : IRepository
    {
        #region Data aggregators

        /// <summary>
        /// Declared beside the inherited IRepository.BeginTransaction; both return a
        /// DbContextTransaction.
        /// </summary>
        DbContextTransaction BeginDbTransaction();

        /// <summary>
        /// Takes the SQL text and a params object[] of parameters, so values can be passed
        /// separately instead of being joined into the text.
        /// </summary>
        int ExecuteSqlCommand(string sql, params object[] parameters);
        #endregion
        
        #region Misc

        /// <summary>
        /// Add is overloaded by element type, and C# picks the overload at compile time from the
        /// argument's static type. Through IEnumerable&lt;T&gt; covariance, a List of a class
        /// implementing IUsageRecord binds to the raw usage Add. An argument whose class implements
        /// two of these record interfaces makes the call ambiguous.
        /// </summary>
        void Add(IEnumerable<IUsageExtensionProcessingStatus> records);

        /// <summary>
        /// The filter is a lambda over the status rows, for example s =&gt; !s.IsProcessed
        /// &amp;&amp; s.RetryCount &lt; 3.
        /// </summary>
        IEnumerable<IUsageExtensionProcessingStatus> GetUsageExtensionProcessingStatus(Expression<Func<IUsageExtensionProcessingStatus, bool>> filter);

        /// <summary>
        /// The IsAny methods return only a Boolean for the same predicate shape as the matching Get
        /// method, so a caller that needs only existence can use them.
        /// </summary>
        Boolean IsAnyRawUsageRecords(Expression<Func<IUsageRecord, Boolean>> filter);

        /// <summary>
        /// Returns IQueryable, so a caller can add more operators before enumerating. orderBy maps
        /// a query to its ordered form, such as a lambda that calls OrderBy on it. take is an
        /// optional Int32 row cap, and both default to null.
        /// </summary>
        IQueryable<IUsageRecord> GetRawUsageRecords(Expression<Func<IUsageRecord, Boolean>> filter,
                                                                     Func<IQueryable<IUsageRecord>, IOrderedQueryable<IUsageRecord>> orderBy = null,
                                                                     Int32? take = null);

        System.Boolean UpdateResourceNameForAzureStackRawUsage(DateTime startTime);

        System.Boolean AddNewPropertyForAllAzureStackMeters(Int32 profileId, String key, String value);

        #endregion

        #region Raw Usage Record

        void Add(IEnumerable<IUsageRecord> usageRecords);

        void Add(IUsageRecord usageRecord);

        #endregion

        #region Hourly Summary

        /// <summary>
        /// The single-record hourly Add returns an IBillingHourlyRecord, while the list form
        /// returns void. AddBillingHourlyRecord in the usage store region has the same
        /// single-record signature.
        /// </summary>
        IBillingHourlyRecord Add(IBillingHourlyRecord record);

        void Add(IEnumerable<IBillingHourlyRecord> records);

        Boolean IsAnyBillingHourlyRecords(Expression<Func<IBillingHourlyRecord, Boolean>> filter);

        IQueryable<IBillingHourlyRecord> GetBillingHourlyRecords(Expression<Func<IBillingHourlyRecord, Boolean>> filter,
                                                                     Func<IQueryable<IBillingHourlyRecord>, IOrderedQueryable<IBillingHourlyRecord>> orderBy = null,
                                                                     Int32? take = null);

        #endregion

        #region Daily Summary

        void Add(IEnumerable<IBillingDailyRecord> records);

        Boolean IsAnyBillingDailyRecords(Expression<Func<IBillingDailyRecord, Boolean>> filter);

        IQueryable<IBillingDailyRecord> GetBillingDailyRecords(Expression<Func<IBillingDailyRecord, Boolean>> filter,
                                                                     Func<IQueryable<IBillingDailyRecord>, IOrderedQueryable<IBillingDailyRecord>> orderBy = null,
                                                                     Int32? take = null);

        #endregion

        #region Consolidated Monthly Summary

        /// <summary>
        /// The same IBillingMonthlyResourceSummary type serves both the consolidated monthly
        /// summary and the running summary, so the method name, not the record type, selects
        /// between them.
        /// </summary>
        void Add(IEnumerable<IBillingMonthlyResourceSummary> records);

        Boolean IsAnyBillingMonthlyResourceSummary(Expression<Func<IBillingMonthlyResourceSummary, Boolean>> filter);

        IEnumerable<IBillingMonthlyResourceSummary> GetBillingMonthlyResourceSummary(Expression<Func<IBillingMonthlyResourceSummary, Boolean>> filter);

        IBillingMonthlyResourceSummary AddBillingMonthlyResourceSummary(IBillingMonthlyResourceSummary record);
        #endregion

        #region Invoice records

        void Add(IEnumerable<IBillingInvoiceData> records);

        void AddInvoiceLineItems(IBillingInvoiceData record);

        Boolean IsAnyBillingInvoices(Expression<Func<IBillingInvoiceData, Boolean>> filter);

        #endregion
        
        #region Running Summary records

        /// <summary>
        /// This cannot be another Add overload, because
        /// Add(IEnumerable&lt;IBillingMonthlyResourceSummary&gt;) already exists with the same
        /// parameter type.
        /// </summary>
        void AddRunningSummary(IEnumerable<IBillingMonthlyResourceSummary> records);

        IBillingMonthlyResourceSummary AddRunningSummary(IBillingMonthlyResourceSummary record);

        Boolean IsAnyBillingMonthlyRunningSummary(Expression<Func<IBillingMonthlyResourceSummary, Boolean>> filter);

        IEnumerable<IBillingMonthlyResourceSummary> GetBillingMonthlyRunningSummary(Expression<Func<IBillingMonthlyResourceSummary, Boolean>> filter);

        #endregion

        #region Monthly Final Bill

        void Add(IEnumerable<IBillingMonthlyRecord> records);

        IBillingMonthlyRecord Add(IBillingMonthlyRecord record);

        Boolean IsAnyBillingMonthlyRecord(Expression<Func<IBillingMonthlyRecord, Boolean>> filter);

        IEnumerable<IBillingMonthlyRecord> GetBillingMonthlyRecords(Expression<Func<IBillingMonthlyRecord, Boolean>> filter);

        #endregion

        #region SubscriptionAddOn

        Boolean IsAnyAddOnList(Expression<Func<ISubscriptionAddOnData, Boolean>> filter);

        IEnumerable<ISubscriptionAddOnData> GetAddOnList(Expression<Func<ISubscriptionAddOnData, Boolean>> filter);

        #endregion

        #region PricingProfile

        IEnumerable<IPricingProfileData> GetPricingProfiles(Expression<Func<IPricingProfileData, Boolean>> filter);

        Boolean IsAnyPricingProfile(Expression<Func<IPricingProfileData, Boolean>> filter);

        void Add(IEnumerable<IPricingProfileData> records);

        IPricingProfileData Add(IPricingProfileData record);

        #endregion
        
        #region Subscription

        IEnumerable<ISubscriptionData> GetSubscriptions(Expression<Func<ISubscriptionData, Boolean>> filter);

        Boolean IsAnySubscription(Expression<Func<ISubscriptionData, Boolean>> filter);

        ISubscriptionData Add(ISubscriptionData record);

        #endregion

        #region Minimum Monthly Fee

        IEnumerable<ISubscriptionMinimumMonthlyFeeData> GetUnProcessedMinimumMonthlyFeeDataForSubscription(Expression<Func<ISubscriptionMinimumMonthlyFeeData, Boolean>> filter);

        #endregion

        #region SubscriptionPromotion
        
        IEnumerable<ISubscriptionPromotionData> GetSubscriptionPromotions(Expression<Func<ISubscriptionPromotionData, Boolean>> filter);

        #endregion

        #region UserCredit
        
        IEnumerable<IUserCreditsData> GetUserCredits(Expression<Func<IUserCreditsData, Boolean>> filter);

        #endregion

        #region UserCreditLog

        IEnumerable<IUserCreditsLogData> GetUserCreditsLog(Expression<Func<IUserCreditsLogData, Boolean>> filter);

        IUserCreditsLogData Add(IUserCreditsLogData record);

        #endregion
        
        #region Misc Functions

        /// <summary>
        /// Overload of the running-summary read, keyed by subscription id and a month DateTime
        /// instead of an expression, and returning a List.
        /// </summary>
        List<IBillingMonthlyResourceSummary> GetBillingMonthlyRunningSummary(String subscriptionId, DateTime month);

        /// <summary>
        /// Alerts is resolved relative to the enclosing namespaces, so it names a nested Alerts
        /// namespace under SelbeLix.WAP.Billing.Common.Contracts or an ancestor.
        /// </summary>
        IEnumerable<Alerts.IAlertRuleData> GetAlertDefsToBeChecked();

        IEnumerable<IBillingInvoiceData> GetSuspendedInvoiceList();

        IEnumerable<IBillingInvoiceData> GetOverDueInvoiceList();

        String UpdateLicenseExpiryDays();

        #endregion

        #region CspPaymnet
        /// <summary>
        /// ILicensePurchaseLogData is written with its full namespace because no using directive
        /// names it.
        /// </summary>
        IEnumerable<SelbeLix.Csp.Common.Models.ILicensePurchaseLogData> GetLicensePurchaseLog(Expression<Func<SelbeLix.Csp.Common.Models.ILicensePurchaseLogData, Boolean>> filter);
        #endregion

        #region AddOnRequestStatus
        IEnumerable<IAddOnRequestStatusData> GetAddOnRequestStatus(Expression<Func<IAddOnRequestStatusData, Boolean>> filter);

        IAddOnRequestStatusData Add(IAddOnRequestStatusData record);
        #endregion

        #region PlanAddOnReference
        IEnumerable<IPlanAddOnReference> GetPlanAddOnReference(Expression<Func<IPlanAddOnReference, Boolean>> filter);

        /// <summary>
        /// Add, update and delete each carry the notification event's creation time. Add and update
        /// take a PlanAddOnReference, while delete needs only the subscription, add-on and instance
        /// ids.
        /// </summary>
        IPlanAddOnReference AddPlanAddOnReference(String subscriptionId, PlanAddOnReference planAndAddOnReference, DateTime NotificationEventTimeCreated);

        IPlanAddOnReference UpdatePlanAddOnReference(String subscriptionId, PlanAddOnReference planAndAddOnReference, DateTime NotificationEventTimeCreated);

        void DeletePlanAddOnReference(String subscriptionId, String addOnId, String addOnInstanceId, DateTime NotificationEventTimeCreated);
        #endregion
        #region UsageStoreApi database methods
        /// <summary>
        /// AddUsageRecords takes the same IEnumerable&lt;IUsageRecord&gt; as the raw usage Add,
        /// while the daily and hourly forms here return the record.
        /// </summary>
        void AddUsageRecords(IEnumerable<IUsageRecord> data);

        IBillingDailyRecord AddBillingDailyRecord(IBillingDailyRecord data);

        IBillingHourlyRecord AddBillingHourlyRecord(IBillingHourlyRecord data);
        #endregion

        #region Usage And Cost Summary
        /// <summary>
        /// Optional parameters such as userId = null and isCoAdminSubsSummaryForUser = false have
        /// their defaults compiled into each caller. Changing a default here has no effect on a
        /// caller until that caller is rebuilt.
        /// </summary>
        BillingUserUsageSummary GetUserUsageSummary(BillingSubscriptionUsageSummary subscriptionSummary, DateTime month, 
                                                    List<String> subscriptionIds, String userId = null, Boolean isCoAdminSubsSummaryForUser = false);

        UserCostSummary GetUserCostSummary(String userId, DateTime month, List<String> subscriptionIds, String currencySymbol = null);

        /// <summary>
        /// Takes the subscription and its pricing profile as objects, with the month, the user
        /// credit list, a tenant user id and a Boolean for the tenant case.
        /// </summary>
        BillingSubscriptionUsageSummary GetSubscriptionSummaryForBillingHistory(ISubscriptionData subscription, IPricingProfileData pricingProfile,
                                                                                DateTime month, List<UserCreditsInfo> userCreditsList,
                                                                                String tenantUserId, Boolean isForTenant);

        UsageAggregationStatus GetUsageAggregationStatus();

        /// <summary>
        /// Returns a Decimal for one user. currencySymbol and coAdminSubIds are optional and
        /// default to null.
        /// </summary>
        decimal GetNetExpenseOfUserAfterOfferCredits(String userId, String currencySymbol = null,
                                                    List<String> coAdminSubIds = null);
        #endregion UsageAndCostSummary
    }
}
