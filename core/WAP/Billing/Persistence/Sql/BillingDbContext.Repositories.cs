using SelbeLix.WAP.Billing.Common.DataContracts;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Linq;
using System.Linq.Expressions;
using SelbeLix.Diagnostics;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators;
using BillingCommon = SelbeLix.WAP.Billing.Common;
using System.Data.Entity;
using System.Dynamic;
using Microsoft.WindowsAzure.Management;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.DataContracts;
using static SelbeLix.WAP.Common.Constants;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Csp.Common;
using SelbeLix.Csp.Common.Models;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.WAP.Common.Utilities;
using System.Data.Common;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public partial class BillingDbContext
    {
        #region IBillingHourlyRepository

        /// <summary>
        /// Adds the specified record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public IBillingHourlyRecord Add(IBillingHourlyRecord record)
        {
            // The record is copied into a BillingHourlyData entity. The returned object is that
            // tracked entity, not the caller's instance.
            return BillingHourlyRecords.Add(new BillingHourlyData(record));
        }

        /// <summary>
        /// Gets the billing hourly records.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="take">The take.</param>
        /// <returns></returns>
        public virtual IQueryable<IBillingHourlyRecord> GetBillingHourlyRecords(
            Expression<Func<IBillingHourlyRecord, bool>> filter,
            Func<IQueryable<IBillingHourlyRecord>, IOrderedQueryable<IBillingHourlyRecord>> orderBy = null,
            int? take = null)
        {
            // The filter is applied first. Ordering and the optional take are then handed to
            // TakeOrdered. The result is still an unexecuted query, so it runs against the
            // database only when enumerated and needs this context to be alive.
            return TakeOrdered<IBillingHourlyRecord>(BillingHourlyRecords.Where(filter), orderBy, take);
        }
        /// <summary>
        /// Determines whether [is any billing hourly records] [the specified filter].
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>
        ///   <c>true</c> if [is any billing hourly records] [the specified filter]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAnyBillingHourlyRecords(Expression<Func<IBillingHourlyRecord, bool>> filter)
        {
            return BillingHourlyRecords.Any(filter);
        }
        #endregion

        #region IBillingDailyRepository

        /// <summary>
        /// Adds the specified records.
        /// </summary>
        /// <param name="records">The records.</param>
        public void Add(IEnumerable<IBillingDailyRecord> records)
        {
            // Select is lazy. The wrappers are created when AddRange enumerates them, so each
            // input is read once at that point. Nothing is written until the context saves.
            var dailyRecords = records.Select(s => new BillingDailyData(s));
            BillingDailyRecords.AddRange(dailyRecords);
        }

        /// <summary>
        /// Gets the billing daily records.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="take">The take.</param>
        /// <returns>
        /// IQueryable of IBillingDailyRecord.
        /// </returns>
        public IQueryable<IBillingDailyRecord> GetBillingDailyRecords(
            Expression<Func<IBillingDailyRecord, bool>> filter,
            Func<IQueryable<IBillingDailyRecord>, IOrderedQueryable<IBillingDailyRecord>> orderBy = null,
            int? take = null)
        {
            return TakeOrdered<IBillingDailyRecord>(BillingDailyRecords.Where(filter), orderBy, take);
        }

        /// <summary>
        /// Determines whether [is any billing daily records] [the specified filter].
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>
        ///   <c>true</c> if [is any billing daily records] [the specified filter]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAnyBillingDailyRecords(Expression<Func<IBillingDailyRecord, bool>> filter)
        {
            return BillingDailyRecords.Any(filter);
        }
        #endregion

        #region IBillingMonthlyUsageResourceSummaryRepository
        /// <summary>
        /// Adds the specified record.
        /// </summary>
        /// <param name="records">The record.</param>
        public void Add(IEnumerable<IBillingMonthlyResourceSummary> records)
        {
            // The inputs are wrapped one by one when AddRange enumerates the sequence. Nothing is
            // saved here.
            var monthlyRecords = records.Select(s => new BillingMonthlyResourceSummaryData(s));
            BillingMonthlyResourceSummaries.AddRange(monthlyRecords);
        }
        /// <summary>
        /// Adds the billing monthly resource summary.
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public IBillingMonthlyResourceSummary AddBillingMonthlyResourceSummary(IBillingMonthlyResourceSummary record)
        {
            return BillingMonthlyResourceSummaries.Add(new BillingMonthlyResourceSummaryData(record));
        }
        /// <summary>
        /// Gets the billing monthly resource summary.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public IEnumerable<IBillingMonthlyResourceSummary> GetBillingMonthlyResourceSummary(Expression<Func<IBillingMonthlyResourceSummary, bool>> filter)
        {
            // This returns a deferred query typed as IEnumerable. Any further filtering by the
            // caller happens in memory after the database query has run.
            return BillingMonthlyResourceSummaries.Where(filter);
        }

        /// <summary>
        /// Determines whether [is any billing monthly resource summary] [the specified filter].
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>
        ///   <c>true</c> if [is any billing monthly resource summary] [the specified filter]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAnyBillingMonthlyResourceSummary(Expression<Func<IBillingMonthlyResourceSummary, bool>> filter)
        {
            return BillingMonthlyResourceSummaries.Any(filter);
        }

        #endregion

        #region IBillingMonthlyRunningSummaryRepository
        /// <summary>
        /// Adds the specified record.
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public IBillingMonthlyResourceSummary AddRunningSummary(IBillingMonthlyResourceSummary record)
        {
            // The same IBillingMonthlyResourceSummary shape is stored in a separate
            // running-summary set. Which table a caller writes to depends on which Add method is
            // chosen.
            BillingMonthlyRunningSummaryData summaryData = new BillingMonthlyRunningSummaryData(record);
            return BillingMonthlyRunningSummaries.Add(summaryData);
        }

        /// <summary>
        /// Bulk counterpart of the single-record AddRunningSummary. Each input is wrapped in a
        /// running-summary entity, so the rows go to the running summaries and not to
        /// BillingMonthlyResourceSummaries, even though both use the same interface.
        /// </summary>
        public void AddRunningSummary(IEnumerable<IBillingMonthlyResourceSummary> records)
        {
            var monthlyRecords = records.Select(s => new BillingMonthlyRunningSummaryData(s));
            BillingMonthlyRunningSummaries.AddRange(monthlyRecords);
        }

        /// <summary>
        /// Gets the billing monthly running summary.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>
        /// Billing Monthly Running Summary
        /// </returns>
        public IEnumerable<IBillingMonthlyResourceSummary> GetBillingMonthlyRunningSummary(Expression<Func<IBillingMonthlyResourceSummary, bool>> filter)
        {
            return BillingMonthlyRunningSummaries.Where(filter);
        }

        /// <summary>
        /// Determines whether [is any billing monthly running summary] [the specified filter].
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>
        ///   <c>true</c> if [is any billing monthly running summary] [the specified filter]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAnyBillingMonthlyRunningSummary(Expression<Func<IBillingMonthlyResourceSummary, bool>> filter)
        {
            return BillingMonthlyRunningSummaries.Any(filter);
        }

        /// <summary>
        /// Determines whether [is record already present in database] [the specified subscription identifier].
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="meteredResourceId">The metered resource identifier.</param>
        /// <param name="startTime">The start time.</param>
        /// <returns>
        ///   <c>true</c> if [is record already present in database] [the specified subscription identifier]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsRecordAlreadyPresentInDB(string subscriptionId, long meteredResourceId, DateTime startTime)
        {
            // A record counts as a duplicate only when subscription, metered resource and start
            // time all match exactly. A start time that differs even slightly counts as a new
            // record. The meteredResourceId is compared against MeteredResourcePricingDataId.
            return BillingMonthlyRunningSummaries.Any(i => i.SubscriptionId == subscriptionId && i.MeteredResourcePricingDataId == meteredResourceId && i.StartTime == startTime);
        }

        #endregion

        #region IBillingMonthlyRepository
        public void Add(IEnumerable<IBillingMonthlyRecord> records)
        {
            // The wrappers are built lazily during AddRange, and the rows are only staged in the
            // context.
            var monthlyRecords = records.Select(s => new BillingMonthlyData(s));
            BillingMonthlyRecords.AddRange(monthlyRecords);
        }

        /// <summary>
        /// Adds the specified record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public IBillingMonthlyRecord Add(IBillingMonthlyRecord record)
        {
            return BillingMonthlyRecords.Add(new BillingMonthlyData(record));
        }

        /// <summary>
        /// Determines whether [is any billing monthly record] [the specified filter].
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>
        ///   <c>true</c> if [is any billing monthly record] [the specified filter]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAnyBillingMonthlyRecord(Expression<Func<IBillingMonthlyRecord, bool>> filter)
        {
            return BillingMonthlyRecords.Any(filter);
        }

        /// <summary>
        /// The result is deferred, so it executes on enumeration and needs the context to be alive.
        /// Extra LINQ calls on the returned IEnumerable run in memory.
        /// </summary>
        public virtual IEnumerable<IBillingMonthlyRecord> GetBillingMonthlyRecords(Expression<Func<IBillingMonthlyRecord, bool>> filter)
        {
            return BillingMonthlyRecords.Where(filter);
        }
        #endregion

        #region IBillingInvoiceRepository

        /// <summary>
        /// Adds the specified invoice data.
        /// </summary>
        /// <param name="records">The records.</param>
        public void Add(IEnumerable<IBillingInvoiceData> records)
        {
            // Only the invoice rows are staged here. Any line items on the records are not added.
            // AddInvoiceLineItems does that, one invoice at a time.
            var monthlyRecords = records.Select(s => new BillingInvoiceData(s));
            BillingInvoices.AddRange(monthlyRecords);
        }

        /// <summary>
        /// Adds the invoice line items.
        /// </summary>
        /// <param name="record">The record.</param>
        public void AddInvoiceLineItems(IBillingInvoiceData record)
        {
            // The invoice is built and added before its line items so that each line item can be
            // given billingInvoice.Id. If Id is generated by the database, it is not yet assigned
            // at this point, and the line items are tied to the parent only through whatever value
            // Id holds before saving.
            var billingInvoice = new BillingInvoiceData(record);
            BillingInvoices.Add(billingInvoice);
            // A null InvoiceLineItems makes this loop throw after the invoice has already been
            // added to the set. An empty collection adds the invoice with no lines.
            foreach (var invoiceLineItem in record.InvoiceLineItems)
            {
                InvoiceLineItems.Add(new BillingInvoiceLineItemData(invoiceLineItem, billingInvoice.Id));
            }
        }

        /// <summary>
        /// Determines whether [is any billing invoices] [the specified filter].
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>
        ///   <c>true</c> if [is any billing invoices] [the specified filter]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAnyBillingInvoices(Expression<Func<IBillingInvoiceData, bool>> filter)
        {
            return BillingInvoices.Any(filter);
        }

        #endregion

        #region IPricingRepository

        /// <summary>
        /// Gets the pricing profiles.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public IEnumerable<IPricingProfileData> GetPricingProfiles(Expression<Func<IPricingProfileData, bool>> filter)
        {
            // MeteredResourcePricing is loaded eagerly with each profile, so callers can read the
            // pricing after the context is gone without lazy loading.
            return PricingProfiles.Include(p => p.MeteredResourcePricing).Where(filter);
        }

        /// <summary>
        /// Determines whether [is any pricing profile] [the specified filter].
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>
        ///   <c>true</c> if [is any pricing profile] [the specified filter]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAnyPricingProfile(Expression<Func<IPricingProfileData, bool>> filter)
        {
            return PricingProfiles.Any(filter);
        }

        /// <summary>
        /// Adds the specified record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public IPricingProfileData Add(IPricingProfileData record)
        {
            return PricingProfiles.Add(new PricingProfileData(record));
        }

        /// <summary>
        /// Adds the specified records.
        /// </summary>
        /// <param name="records">The records.</param>
        public void Add(IEnumerable<IPricingProfileData> records)
        {
            var pricingProfiles = records.Select(s => new PricingProfileData(s));
            PricingProfiles.AddRange(pricingProfiles);
        }

        #endregion

        #region ISubscriptionInformationRepository

        /// <summary>
        /// Determines whether [is any subscription] [the specified filter].
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>
        ///   <c>true</c> if [is any subscription] [the specified filter]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAnySubscription(Expression<Func<ISubscriptionData, bool>> filter)
        {
            return Subscriptions.Any(filter);
        }

        /// <summary>
        /// Adds the specified record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public ISubscriptionData Add(ISubscriptionData record)
        {
            return Subscriptions.Add(new SubscriptionData(record));
        }

        /// <summary>
        /// Gets the subscription promotions.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public virtual IEnumerable<ISubscriptionPromotionData> GetSubscriptionPromotions(Expression<Func<ISubscriptionPromotionData, bool>> filter)
        {
            return SubscriptionPromotions.Where(filter);
        }

        /// <summary>
        /// Gets the user credits.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>The user credits for the user based on the filter</returns>
        public virtual IEnumerable<IUserCreditsData> GetUserCredits(Expression<Func<IUserCreditsData, bool>> filter)
        {
            return UserCredits.Where(filter);
        }

        /// <summary>
        /// Gets the user credits log.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public IEnumerable<IUserCreditsLogData> GetUserCreditsLog(Expression<Func<IUserCreditsLogData, bool>> filter)
        {
            return UserCreditsLog.Where(filter);
        }

        /// <summary>
        /// Adds the specified record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public IUserCreditsLogData Add(IUserCreditsLogData record)
        {
            return UserCreditsLog.Add(new UserCreditsLogData(record));
        }

        /// <summary>
        /// Get Suspended Invoice List
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IBillingInvoiceData> GetSuspendedInvoiceList()
        {
            // Only invoices whose subscription was suspended by the "InvoiceNotifier" marker are
            // returned, so suspensions set by any other value of SuspendedBy are left out. The
            // query runs at once through ToList, so callers get a fixed list rather than a query
            // that reruns against the database each time it is enumerated.
            return (from invoice in BillingInvoices
                    join sub in Subscriptions on invoice.SubscriptionId equals sub.SubscriptionId
                    where sub.SuspendedBy == "InvoiceNotifier"
                    select invoice).ToList();
        }

        /// <summary>
        /// Get OverDue Invoice List
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IBillingInvoiceData> GetOverDueInvoiceList()
        {
            // An invoice is returned only when it is marked OverDue and its subscription has some
            // non-null SuspendedBy. Overdue invoices on subscriptions that are not suspended are
            // left out. Unlike the suspended list, this one accepts any suspending value. The
            // result is read in full before returning.
            return (from invoice in BillingInvoices
                    join sub in Subscriptions on invoice.SubscriptionId equals sub.SubscriptionId
                    where invoice.PaymentStatus == InvoicePaymentStatusEnum.PaymentOverdue && sub.SuspendedBy != null
                    select invoice).ToList();
        }

        /// <summary>
        /// Get Tenant Profiles
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public IEnumerable<ITenantBasicProfile> GetTenantProfiles(Expression<Func<ITenantBasicProfile, bool>> filter)
        {
            return TenantProfiles.Where(filter);
        }
        #endregion
        #region IBillingDBSeeder

        public string UpdateLicenseExpiryDays()
        {
            // The work is delegated to a seeder that shares this context, so its changes are
            // tracked and saved together with this context.
            return new BillingDBSeeder(this).UpdateLicenseExpiryDays();
        }

        #endregion

        #region ICspRepository

        public IEnumerable<ILicensePurchaseLogData> GetLicensePurchaseLog(Expression<Func<ILicensePurchaseLogData, bool>> filter)
            => LicensePurchaseLog.Where(filter);

        #endregion

        #region IAddOnRequestStatusRepository

        public IEnumerable<IAddOnRequestStatusData> GetAddOnRequestStatus(Expression<Func<IAddOnRequestStatusData, bool>> filter)
            => AddOnRequestStatus.Include(p => p.Subscription).Where(filter);

        /// <summary>
        /// Adds the specified record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public IAddOnRequestStatusData Add(IAddOnRequestStatusData record)
            => AddOnRequestStatus.Add(new AddOnRequestStatusData(record));

        #endregion

        /// <summary>
        /// Summary generation is delegated to a fresh generator that queries through this context.
        /// isCoAdminSubsSummaryForUser is passed through unchanged.
        /// </summary>
        public BillingUserUsageSummary GetUserUsageSummary(
            BillingSubscriptionUsageSummary subscriptionSummary,
            DateTime month, 
            List<string> subscriptionIds, 
            string userId, 
            bool isCoAdminSubsSummaryForUser = false
            )
        {
            UserUsageSummaryGenerator summaryGenerator = new UserUsageSummaryGenerator();
            return summaryGenerator.Generate(subscriptionSummary, month, this, subscriptionIds, userId, isCoAdminSubsSummaryForUser);
        }

        public decimal GetNetExpenseOfUserAfterOfferCredits(string userId, string currencySymbol = null, List<string> coAdminSubIds = null)
        {
            // The month comes from GetCurrentMonth and not from the caller, so this figure always
            // reflects the running month.
            DateTime utcMonth = GetCurrentMonth();
            var userCostSummary = GetUserCostSummary(userId, utcMonth, coAdminSubIds, currencySymbol);
            // Net expense is billable cost plus tax minus this month's effective plan credits. For
            // example, a cost of 100 with tax of 18 and credits of 30 gives 88. The result can be
            // negative when credits exceed cost plus tax. It always uses the current month,
            // whatever month the caller has in mind.
            return (userCostSummary.TotalBillableCost + userCostSummary.TotalTaxAmount - userCostSummary.EffectiveMonthlyPlanCreditsSum);
        }

        /// <summary>
        /// The generator reads through this context. A null currencySymbol is passed as is.
        /// </summary>
        public UserCostSummary GetUserCostSummary(
                string userId,
                DateTime month,
                List<string> subscriptionIds,
                string currencySymbol = null
            )
        {
            UserUsageSummaryGenerator summaryGenerator = new UserUsageSummaryGenerator();
            return summaryGenerator.GetUserCostSummary(userId, month, this, subscriptionIds, currencySymbol);
        }
    }
}
