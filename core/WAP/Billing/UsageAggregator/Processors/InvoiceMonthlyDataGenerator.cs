/*
 * Builds monthly invoices for each subscription from unprocessed monthly resource summaries,
 * add-ons, minimum monthly fee bundles and one-time fees, and then emails the new invoices.
 * DoProcessing takes its cut-off month from the state that BillingMonthlySummaryAggregator
 * records, so it depends on that processor having run first. It invoices nothing while
 * ShouldProceed finds unprocessed records at or before the cut-off. Each eligible subscription
 * goes to ProcessForPaug, which creates one HourlyUsageBasedInvoiceGenerator per month to invoice.
 * When the invoice email settings allow it, NotifyInvoiceToUser then makes PDFs, sends mail and
 * marks the invoices as notified through its own repository.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Exceptions;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.Billing.WAP.Services;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    /// <summary>
    /// This class provides the implementation for the creation of monthly summary information from billing monthly records.
    /// </summary>
    internal class InvoiceMonthlyDataGenerator : AggregatorBase
    {
        /// <summary>
        /// Handed to EmailHelper in NotifyInvoiceToUser together with coreSettings; this class does
        /// not read either one directly.
        /// </summary>
        private readonly NotificationsSettings notificationsSettings;
        private readonly CoreSettings coreSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="InvoiceMonthlyDataGenerator"/> class.
        /// </summary>
        public InvoiceMonthlyDataGenerator(JobProcessorBaseSettings settings, NotificationsSettings notificationsSettings,
                CoreSettings coreSettings, string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory
            ) : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            this.notificationsSettings = notificationsSettings;
            this.coreSettings = coreSettings;
        }

        /// <summary>
        /// Gets the state name of processor.
        /// </summary>
        /// <value>The state name.</value>
        public static string StateName
        {
            get { return typeof(InvoiceMonthlyDataGenerator).Name; }
        }

        /// <summary>
        /// Does the processing.
        /// </summary>
        /// <returns>Task.</returns>
        internal override async Task<bool> DoProcessing()
        {
            using (var db = this.RepoFactory.Create())
            {
                // The cut-off comes from another processor's saved state rather than from the
                // clock.
                var monthlySummaryState = this.stateManager.GetState(BillingMonthlySummaryAggregator.StateName);
                var latestMonthToProcess = monthlySummaryState.LastProcessedTime;
                // The cut-off is moved into the month of LastProcessedTime by
                // GetDateTimeAtThisMonth and then back one month, so records from the month
                // holding LastProcessedTime are never included.
                latestMonthToProcess = latestMonthToProcess.GetDateTimeAtThisMonth().AddMonths(-1);
                var subscriptions = db.GetSubscriptions().ToList();
                // When any hourly, daily or monthly record at or before the cut-off is still
                // unprocessed, the run skips both invoicing and notification.
                if (ShouldProceed(latestMonthToProcess, db))
                {
                    foreach (var sub in subscriptions)
                    {
                        // ToLowerInvariant makes the match ignore case, so "BillingOnly" and
                        // "BILLINGONLY" are skipped too.
                        if (sub.SubscriptionName.ToLowerInvariant() != "billingonly")
                        {
                            var pricingProfile = db.GetPricingProfiles(p => p.Id == sub.PricingProfileId).FirstOrDefault();
                            // An unknown pricing profile is logged and only that subscription is
                            // skipped; the loop goes on with the rest.
                            if (pricingProfile == null)
                            {
                                var errorMesssage = $"Subscription '{sub.SubscriptionId}' contains invalid Pricing Profile Id '{sub.PricingProfileId}'";
                                this.agentManager.LogError("MonthlyInvoiceGenerator", errorMesssage);
                            }
                            else
                            {
                                ProcessForPaug(sub, latestMonthToProcess, pricingProfile, db);
                            }
                        }
                    }

                    var areInvoiceNotificationMailEnabled=db.GetAppSetting(GroupConstants.InvoiceEmailNotification,
                        SelbeLix.WAP.Billing.Common.Settings.Constants.IsEmailNotificationEnabledForInvoices);

                    // A missing setting counts as disabled, and false is passed as the fallback
                    // for values that fail to parse.
                    bool isInvoiceMailEnabled= areInvoiceNotificationMailEnabled == default ? false : 
                        areInvoiceNotificationMailEnabled.Value.TryParseBool(false);
                    if (isInvoiceMailEnabled)
                    {
                        var invoiceGenerationIntervalType = db.GetAppSetting(GroupConstants.InvoiceMonthlyDataGenerator,
                        SelbeLix.WAP.Billing.Common.Settings.Constants.InvoiceGeneration)?.Value;

                        // This is an exact, case-sensitive match; a missing setting gives null,
                        // and Equals on the literal then returns false.
                        if ("Subscription".Equals(invoiceGenerationIntervalType))
                        {
                            NotifyInvoiceToUser();
                        }
                    }
                }
            }
            // The result is always false, wrapped in an already completed task.
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Determines whether [should proceed] [the specified latest month to process].
        /// </summary>
        /// <param name="latestMonthToProcess">The latest month to process.</param>
        /// <param name="db">The databse.</param>
        /// <returns><c>true</c> if [should proceed] [the specified latest month to process]; otherwise, <c>false</c>.</returns>
        private static bool ShouldProceed(DateTime latestMonthToProcess, ISelbeLixBillingRepository db)
        {
            // The bound is inclusive, so a record whose StartTime equals the cut-off still blocks
            // processing.
            var hourlyRecords = db.GetBillingHourlyRecords(b => !b.IsProcessed && b.StartTime <= latestMonthToProcess).ToList();

            var dailyRecords = db.GetBillingDailyRecords(b => !b.IsProcessed && b.StartTime <= latestMonthToProcess).ToList();

            var monthlyRecords = db.GetBillingMonthlyRecords(b => !b.IsProcessed && b.StartTime <= latestMonthToProcess).ToList();
            // True only when all three queries return nothing.
            return !hourlyRecords.Any() && !dailyRecords.Any() && !monthlyRecords.Any();
        }

        /// <summary>
        /// Processes the paug.
        /// </summary>
        /// <param name="sub">The subscription.</param>
        /// <param name="latestMonthToProcess">The latest month to process.</param>
        /// <param name="pricingProfile">The pricing profile.</param>
        /// <param name="db">The database.</param>
        private void ProcessForPaug(ISubscriptionData sub, DateTime latestMonthToProcess,
            IPricingProfileData pricingProfile, ISelbeLixBillingRepository db)
        {
            // Summaries are grouped by StartTime, and each distinct StartTime becomes one invoice
            // month below.
            Dictionary<DateTime, List<IBillingMonthlyResourceSummary>> monthlyResourceSummaryData = db.GetBillingMonthlyResourceSummary(
                    b => !b.IsProcessed && b.StartTime <= latestMonthToProcess && b.SubscriptionId == sub.SubscriptionId)
                .GroupBy(b => b.StartTime)
                .ToDictionary(b => b.Key, b => b.ToList());

            var interimMonth = monthlyResourceSummaryData.Keys.OrderBy(st => st).ToList();
            // This widens the cut-off to the end of the last day of its month, so add-ons, bundles
            // and one-time fees dated anywhere in that month are counted.
            var lastMonthToProcess = latestMonthToProcess.GetDateTimeForLastDayInThisMonth().GetDateTimeAtEndOfDay();
            var addOnData = db.GetAddOnList(i => i.SubscriptionId == sub.SubscriptionId && i.CreatedTime <= lastMonthToProcess).ToList();
            // Add-ons lead to invoices only when there are no usage summaries. Months run from the
            // month of the earliest add-on up to, but not including, the current UTC month, not
            // the cut-off. For example, with the earliest add-on in January and April now,
            // January, February and March are generated with empty usage.
            if (addOnData.Any() && !interimMonth.Any())
            {
                var intialMonth = addOnData.Select(i => i.CreatedTime).OrderBy(ct => ct).First().GetDateTimeAtThisMonth();
                var toProcessMonth = DateTime.UtcNow.GetDateTimeAtThisMonth();
                for (DateTime i = intialMonth; i < toProcessMonth; i = i.AddMonths(1))
                {
                    var processor = new HourlyUsageBasedInvoiceGenerator(new List<BillingMonthlyResourceSummaryData>());
                    processor.GenerateInvoiceForMonth(i, sub, pricingProfile, db, this.agentManager, this.stateManager);
                }
            }

            var bundles = db.GetUnProcessedMinimumMonthlyFeeDataForSubscription(i => i.SubscriptionId == sub.SubscriptionId && i.EndTime <= lastMonthToProcess && !i.IsProcessed).ToList();
            // Bundles follow the same rule as add-ons, keyed on the earliest bundle StartTime, and
            // are only used when there are no usage summaries.
            if (bundles.Any() && !interimMonth.Any())
            {
                var intialMonth = bundles.Select(i => i.StartTime).OrderBy(st => st).First().GetDateTimeAtThisMonth();
                var toProcessMonth = DateTime.UtcNow.GetDateTimeAtThisMonth();
                for (DateTime i = intialMonth; i < toProcessMonth; i = i.AddMonths(1))
                {
                    var processor = new HourlyUsageBasedInvoiceGenerator(new List<BillingMonthlyResourceSummaryData>());
                    processor.GenerateInvoiceForMonth(i, sub, pricingProfile, db, this.agentManager, this.stateManager);
                }
            }


            // When summaries exist they alone choose the months, in ascending order, each with its
            // own summary list.
            if (interimMonth.Any())
            {
                foreach (var month in interimMonth)
                {
                    var processor = new HourlyUsageBasedInvoiceGenerator(monthlyResourceSummaryData[month]);
                    processor.GenerateInvoiceForMonth(month, sub, pricingProfile, db, this.agentManager, this.stateManager);
                }
            }

            //For one time fee work
            List<ISubscriptionData> oneTimeFeeData = db.GetSubscriptions(s => s.SubscriptionId == sub.SubscriptionId
                        && s.ShouldApplyOneTimeFee == true && s.OneTimeFeeExpiryDate <= lastMonthToProcess).ToList();

            // The one-time fee path runs only when add-ons, bundles and summaries are all absent,
            // starting from the month of the earliest expiry date.
            if (oneTimeFeeData.Any() && !addOnData.Any() && !bundles.Any() && !interimMonth.Any())
            {
                var intialMonth = oneTimeFeeData.Select(i => i.OneTimeFeeExpiryDate).OrderBy(ct => ct).First().GetDateTimeAtThisMonth();
                var toProcessMonth = DateTime.UtcNow.GetDateTimeAtThisMonth();
                for (DateTime i = intialMonth; i < toProcessMonth; i = i.AddMonths(1))
                {
                    var processor = new HourlyUsageBasedInvoiceGenerator(new List<BillingMonthlyResourceSummaryData>());
                    processor.GenerateInvoiceForMonth(i, sub, pricingProfile, db, this.agentManager, this.stateManager);
                }
            }


        }

        /// <summary>
        /// Notifies the invoice to user.
        /// </summary>
        private void NotifyInvoiceToUser()
        {
            using (var repository = this.RepoFactory.Create())
            {
                // Only invoices not yet flagged as notified are picked up.
                var invoices = new BillingInvoicesRepository(repository).GetBillingInvoices(i => !i.IsNotifiedToUser).ToList();
                // The PDF service gets the factory, while EmailHelper shares this method's
                // repository.
                var pdfGeneratorService=new PdfGeneratorService(this.RepoFactory);
                var emailHelper = new EmailHelper(notificationsSettings, coreSettings, repository);

                foreach (var invoice in invoices)
                {
                    var shouldSendEmail = emailHelper
                        .ShouldSendEmail(invoice.SubscriptionId, invoice.AccountUserId);

                    // Invoices for which ShouldSendEmail is false are still flagged below, so they
                    // are not looked at again on later runs.
                    if (shouldSendEmail)
                    {
                        var pdfresult = pdfGeneratorService.GenerateInvoicePDF(invoice.Id);
                        emailHelper.SendInvoiceNotification(invoice.AccountUserId, invoice.InvoiceStartTime, pdfresult.Data);
                    }

                    invoice.IsNotifiedToUser = true;
                }

                // All the notified flags are saved together in one call after the loop.
                repository.SaveChanges();
            }
        }
    }
}
