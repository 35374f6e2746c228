/*
 * Builds the usage summary for one subscription and month. Simulation requests use the caller's
 * context, while live requests use a fresh context that is disposed afterwards. The summary is
 * filled from the subscription, its pricing profile and its add-on fees. Next,
 * PaugSubscriptionUsageSummaryGenerator sets its fields, active notifications are counted and user
 * credits are applied. InitDerivedFields runs last. Credit application reads TotalCost,
 * TotalIncludedOfferCredits and TaxAmount from the summary, so it must run after the calls that
 * fill it.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators
{

    internal class SubscriptionUsageSummaryGenerator
    {

        static void Init(BillingDbContext db)
        {
            if (isInited) return;


            isInited = true;
        }
        static bool isInited = false;

        public BillingSubscriptionUsageSummary GetSubscriptionSummary(SubscriptionUsageSummaryParams args)
        {
            ISubscriptionData subscription = args.Subscription;
            IPricingProfileData pricingProfileData = args.PricingProfile;

            // Uses args.Db directly and does not dispose it, so that context stays owned by the
            // caller.
            if (args.IsSimulationSource) //simulation data comes from SQL on same connection
            {
                return ComputeSubscriptionSummary(args, subscription, pricingProfileData, args.Db);
            }

            //in Live source we donot have an ongoing transaction to use new database context, because its about usage
            using (var dbContext = new BillingDbContext(DbContextHelper.GetDatabaseSettingFromWebConfigOrLocalKeyValueStore()))
            {
                // This context lives only for this call and is disposed when the summary is
                // returned.
                return ComputeSubscriptionSummary(args, subscription, pricingProfileData, dbContext);
            }

        }

        private BillingSubscriptionUsageSummary ComputeSubscriptionSummary(SubscriptionUsageSummaryParams args, ISubscriptionData subscription, IPricingProfileData pricingProfileData, BillingDbContext dbContext)
        {
            Init(dbContext);

            // A null subscription or null pricing profile yields a null summary. Only the missing
            // profile is logged.
            if (subscription == null)
            {
                return null;
            }

            if (pricingProfileData == null)
            {
                var logMsg = String.Format("SubscriptionUsageSummaryGenerator.GetSubscriptionSummary: Subscription '{0}' contains invalid Pricing Profile Id: {1}", subscription.SubscriptionId, subscription.PricingProfileId);
                Log.WriteError(GetType().Name, logMsg);
                return null;
            }

            // Add-ons are read with args.Db and the simulation flag rather than dbContext. Live
            // runs pass args.Db through as given.
            var subscriptionAddOnSummaries = SubscriptionAddOnUserCostSummaryGenerator.GetSubscriptionAddOnFixedFee(subscription.SubscriptionId, args.Month, args.IsSimulationSource, args.Db);
            var addOnFee = subscriptionAddOnSummaries.Select(i => i.AddOnMonthlyFee).Sum();

            // IsCurrentPeriod below compares this value with args.Month by exact equality, so
            // args.Month must be a cycle start value.
            var currentBillingCycleStartTime = dbContext.GetCurrentMonth();
            var selectedBillingCycleStartTime = args.Month;
            var selectedBillingCycleEndTime = selectedBillingCycleStartTime.GetDateTimeForLastDayInThisMonth();
            // The remaining days are counted from the selected cycle start, not from the current
            // cycle.
            var neededDays = BillingSubscriptionUsageSummary.GetDaysRemainingInBillingCycle(selectedBillingCycleStartTime);

            BillingSubscriptionUsageSummary summary = new BillingSubscriptionUsageSummary
            {
                AccountAdminEmailId = args.TenantUserId, //this api only support tenant user id
                CurrencySymbol = pricingProfileData.CurrencySymbol,
                ISOCurrencySymbol = pricingProfileData.ISOCurrencySymbol,
                Region = pricingProfileData.Region,
                IsGlobalTaxSettingOn = dbContext.GetGlobalTaxSetting(),
                IsStandardTaxRateApplicable = pricingProfileData.IsStandardTaxRateApplicable,
                IsMinimumMonthlyFeeApplicable = pricingProfileData.IsMinimumMonthlyFeeApplicable,
                MinimumMonthlyFee = pricingProfileData.MonthlyFee,
                BillingCycleStartTime = selectedBillingCycleStartTime,
                BillingCycleEndTime = selectedBillingCycleEndTime,
                CurrentBillingCycleStartTime = currentBillingCycleStartTime,
                IsCurrentPeriod = currentBillingCycleStartTime == selectedBillingCycleStartTime,
                DaysRemainingInBillingCycle = neededDays,
                PlanName = subscription.PlanName,
                SubscriptionId = subscription.SubscriptionId,
                SubscriptionName = subscription.SubscriptionName,
                SubscriptionProvisionedDate = subscription.CreatedTime,
                IsDeleted = subscription.IsDeleted,
                SubscriptionDeletedTime = subscription.DeletedTime,
                SubscriptionState = (Microsoft.WindowsAzurePack.Samples.DataContracts.SubscriptionState)subscription.State,
                HasUsageHistory = true,
                AddOnMonthlyFee = addOnFee,
                AddOnList = subscriptionAddOnSummaries,
            };

            // These setters run in this order because the credit step reads cost and tax fields
            // already placed on the summary.
            PaugSubscriptionUsageSummaryGenerator.SetPaugFields(summary, subscription, pricingProfileData, selectedBillingCycleStartTime, args.IsForTenant, args.IsSimulationSource, args.Db);
            SetMiscFields(summary, subscription, args.IsSimulationSource, args.Db);
            SetUserCreditsAppliedForSubscription(summary, args.UserCreditsList, args.IsSimulationSource, args.Db);

            // Runs after every setter so the derived values see the final field values.
            summary.InitDerivedFields();

            return summary;
        }


        private static void SetMiscFields(BillingSubscriptionUsageSummary summary, ISubscriptionData subscription, bool isSimulationSource = false, BillingDbContext dbContext = null)
        {
            int activeNotificationsCount = 0;
            // Counts the subscription's notifications that are not dismissed. Simulation reads
            // through the passed context; live opens and disposes its own.
            if (isSimulationSource)
                activeNotificationsCount = dbContext.Notifications
                .Count(n => n.SubscriptionID == subscription.SubscriptionId
                             && n.IsDismissed == false);
            else
                using (var db = new BillingDbContext(DbContextHelper.GetDatabaseSettingFromWebConfigOrLocalKeyValueStore()))
                {
                    activeNotificationsCount = db.Notifications
                        .Count(n => n.SubscriptionID == subscription.SubscriptionId
                                     && n.IsDismissed == false);
                }

            summary.ActiveNotificationsCount = activeNotificationsCount;
        }
        private static void SetUserCreditsAppliedForSubscription(BillingSubscriptionUsageSummary summary, List<Common.Contracts.UserCreditsInfo> userCreditsList, bool isSimulationSource = false, BillingDbContext dbContext = null)
        {
            // The value returned by SetCreditsForSubscription is stored here only; the summary
            // fields it sets are the actual result.
            decimal includedUserCredits = 0m;
            if (isSimulationSource)
                includedUserCredits = SetCreditsForSubscription(summary, userCreditsList, includedUserCredits, dbContext);
            else
                using (var db = new BillingDbContext(DbContextHelper.GetDatabaseSettingFromWebConfigOrLocalKeyValueStore()))
                {
                    includedUserCredits = SetCreditsForSubscription(summary, userCreditsList, includedUserCredits, db);
                }
        }

        private static decimal SetCreditsForSubscription(BillingSubscriptionUsageSummary summary, List<Common.Contracts.UserCreditsInfo> userCreditsList, decimal includedUserCredits, BillingDbContext db)
        {
            // Picks the first credit entry for the account admin whose currency symbol matches
            // without regard to case.
            var userCredit = userCreditsList.FirstOrDefault(u => u.UserId == summary.AccountAdminEmailId && u.ISOCurrencySymbol.ToUpper() == summary.ISOCurrencySymbol.ToUpper());
            // Credits are set only when the subscription exists under the same admin. Otherwise
            // includedUserCredits keeps its passed value of zero.
            var subExists = db.Subscriptions.Any(i => i.SubscriptionId == summary.SubscriptionId && i.AdminId == summary.AccountAdminEmailId);
            if (summary.IsCurrentPeriod & subExists)
            {
                // In the current period, only a positive balance counts; a missing entry or a
                // balance of zero or less gives zero.
                includedUserCredits = userCredit != null && userCredit.CreditBalance > 0 ? userCredit.CreditBalance : 0;           
            }
            if (!summary.IsCurrentPeriod & subExists)
            {
                var repoBillingInvoices = new BillingInvoicesRepository(db);
                // For past periods the applied credit comes from the invoice line, which is stored
                // negative, so it is negated.
                includedUserCredits = repoBillingInvoices.GetAmountFromInvoiceLineItem(summary.SubscriptionId, summary.BillingCycleStartTime, "UserCreditsDisplayName") * -1;
            }
            // Example: TotalCost 120, offer credits 20, tax 10 and credits 50 give Fee 100,
            // BillableCostOnUI 110 and 50 applied. If offer credits were 150 instead, Fee would
            // stay at zero, not go negative.
            decimal Fee = Math.Max(summary.TotalCost - summary.TotalIncludedOfferCredits, 0);
            summary.BillableCostOnUI = Fee + summary.TaxAmount;
            decimal creditsApplied = Math.Min(summary.BillableCostOnUI, includedUserCredits);
            summary.CreditBalance = creditsApplied;
            // In the current period the applied amount is taken off the shared list entry. Later
            // subscriptions of the same admin and currency then see the reduced balance.
            if (summary.IsCurrentPeriod && userCredit != null)
                userCredit.CreditBalance -= creditsApplied;
            // Returns the credits that were available, not the amount actually applied.
            return includedUserCredits;
        }
    }
}
