/*
 * Runs the invoice side of billing enforcement inside one repository scope. It moves unpaid
 * invoices to ApproachingDueDate or Overdue by comparing today's UTC date with a due date built
 * from the invoice start and two settings. It then mails the account user once per stage,
 * re-enables subscriptions whose suspended invoices are no longer overdue, and disables
 * subscriptions that have overdue invoices. DoProcessing runs these steps in a fixed order, and
 * each step saves its own changes, so later steps query data that already holds the earlier steps'
 * updates. Suspension is recorded in the subscription's SuspendedBy field, which LowCreditsChecker
 * also reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using Subscription = Microsoft.WindowsAzure.Server.Management.Subscription;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.Billing.WAP.Services;
using System.Data.Entity;
using SelbeLix.WAP.Billing.Common.Agent;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    /// <summary>
    /// Overrides DoProcessing from BillingJobProcessorBase. The repository factory passed to the
    /// base constructor is the RepoFactory used for each run.
    /// </summary>
    internal class InvoiceNotifier : BillingJobProcessorBase
    {
        /// <summary>
        /// Source tag passed to every Log.WriteError call in this class.
        /// </summary>
        public static readonly string LogSourceName = "InvoiceNotificationProcessor";
        /// <summary>
        /// Supplies InvoiceDueDate and NotificationEmailDate, the day offsets used both in the
        /// in-memory date math and in the SQL date filters below.
        /// </summary>
        private readonly InvoiceNotifierSettings settings;
        /// <summary>
        /// The notification and core settings are used only to build an EmailHelper when a mail is
        /// queued.
        /// </summary>
        private readonly NotificationsSettings notificationsSettings;
        private readonly CoreSettings coreSettings;

        public InvoiceNotifier(InvoiceNotifierSettings settings, NotificationsSettings _notificationsSettings, CoreSettings _coreSettings, string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory) : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            this.settings = settings;
            this.notificationsSettings = _notificationsSettings;
            this.coreSettings = _coreSettings;
        }

        /// <summary>
        /// Opens one repository for the whole run and disposes it at the end. An exception stops
        /// the remaining steps and is only logged. The method returns false whether or not the
        /// steps succeeded.
        /// </summary>
        internal async override Task<bool> DoProcessing()
        {
            try
            {
                using (var db = RepoFactory.Create())
                {
                    // Process Over-due Invoices
                    MarkOverDueInvoices(db);
                    
                    // Process Un-paid Invoices
                    ProcessUnPaidInvoices(db);

                    // Unsuspend subscription if auto suspend enabled
                    UnsuspendApplicableSubscriptions(db);

                    // Suspend overdue subscriptions if auto suspend enabled
                    SuspendOverdueSubscriptions(db);
                }
            }
            catch(Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception when processing invoices.\nException:\n{0}", ex.ToString());
            }

            return await Task.FromResult<bool>(false);
        }

        /// <summary>
        /// Reclassifies every invoice that is neither Paid nor Overdue. Overdue invoices are
        /// excluded from the query, so once marked they are never moved back here.
        /// ApproachingDueDate invoices are revisited on each run and can still become Overdue.
        /// </summary>
        private void MarkOverDueInvoices(ISelbeLixBillingRepository db)
        {
            DateTime today = DateTime.UtcNow.Date;

            InvoicePaymentStatusEnum[] paymentStatuses = { InvoicePaymentStatusEnum.Paid, InvoicePaymentStatusEnum.Overdue };
            // ToList materializes the query before the loop, so the SaveChanges calls inside it
            // don't run while the query's data reader is still open.
            foreach (var invoice in new BillingInvoicesRepository(db).GetBillingInvoices(i => !paymentStatuses.Contains(i.PaymentStatus)).ToList())
            {
                // The try is per invoice, so a failing invoice is logged with its Id and the rest
                // are still processed.
                try
                {
                    // Do no consider invoice for which invoice total is Zero
                    if (invoice.GetCurrentInvoiceTotal() <= 0)
                        continue;

                    // The due date is the start plus one month plus InvoiceDueDate-1 days. For
                    // example, a start on the 1st with InvoiceDueDate 10 gives the 10th of the
                    // following month, and NotificationEmailDate 3 puts the approaching threshold
                    // on the 7th.
                    DateTime dueDate = invoice.InvoiceStartTime.AddMonths(1).AddDays(settings.InvoiceDueDate - 1);//Assumption : InvoiceDueDate will be lesser than next month's total days
                    DateTime invoiceApproachingDueDate = dueDate.AddDays(-settings.NotificationEmailDate);
                    
                    // Both comparisons are strict. In that example the 11th onward is Overdue, the
                    // 8th through the 10th are ApproachingDueDate, and the 7th or earlier leaves
                    // the status unchanged.
                    if (today > dueDate)
                    {
                        invoice.PaymentStatus = InvoicePaymentStatusEnum.Overdue;
                        db.SaveChanges();
                    }
                    else if (today > invoiceApproachingDueDate)
                    {
                        invoice.PaymentStatus = InvoicePaymentStatusEnum.ApproachingDueDate;
                        db.SaveChanges();
                    }
                }
                catch(Exception ex)
                {
                    Log.WriteError(LogSourceName, "Exception when marking Invoice as Payment 'OverDue' or 'Approaching Due'. Id: {0}\nException:\n{1}", invoice.Id, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Reads the company name from the stored app settings once per run and passes it to both
        /// mail passes. Overdue mails are sent before approaching ones.
        /// </summary>
        private void ProcessUnPaidInvoices(ISelbeLixBillingRepository db)
        {
            DateTime today = DateTime.UtcNow.Date;

            string companyName = new UserProfileSettings(
                (ISettingsReader)new SelbeLix.Billing.WAP.Settings.SettingsReader(db.GetAppSettings().ToList())
                ).CompanyName;

            SendInvoiceOverdueMails(db, today, companyName);
            SendInvoiceDueDateApproachingMail(db, today, companyName);
        }

        private void SendInvoiceDueDateApproachingMail(ISelbeLixBillingRepository db, DateTime dayToday, string companyName)
        {
            // Repeats the approaching-threshold arithmetic with DbFunctions so EF can translate it
            // to SQL. The NotificationStatus filter casts to int, so it depends on the numeric
            // order of the enum members. Once the status is raised to DueDateApproaching below,
            // later runs no longer select this invoice for this stage.
            foreach (var invoice in new BillingInvoicesRepository(db).GetBillingInvoices(i => i.PaymentStatus != InvoicePaymentStatusEnum.Paid &&
                                                                                            (int)i.NotificationStatus < (int)InvoiceNotificationStatusEnum.DueDateApproaching &&
                                                                                            dayToday > DbFunctions.AddDays(DbFunctions.AddDays(DbFunctions.AddMonths(i.InvoiceStartTime, 1), settings.InvoiceDueDate - 1), -settings.NotificationEmailDate)).ToList())
            {
                string userId = invoice.AccountUserId;
                string lastMonthUsageAmount = invoice.GetCurrentInvoiceTotal().ToString(System.Globalization.CultureInfo.CurrentCulture);
                string rechargeAmountString = GetBillingPeriodAsString(invoice.InvoiceStartTime);
                InvoiceNotifierHelper.MailContent mailContent = InvoiceNotifierHelper.GetNotificationMailContent(invoice.SubscriptionId, companyName);

                // The status is raised even when AddEmailToQueue sends nothing, whether because
                // the content is null or ShouldSendEmail declines, so the invoice is not retried
                // for this stage.
                AddEmailToQueue(userId, mailContent, lastMonthUsageAmount, rechargeAmountString, db);
                invoice.NotificationStatus = InvoiceNotificationStatusEnum.DueDateApproaching;
                db.SaveChanges();
            }
        }
        
        private void SendInvoiceOverdueMails(ISelbeLixBillingRepository db, DateTime dayToday, string companyName)
        {
            // Same pattern as the approaching pass, but filtered on the due date itself. An
            // invoice handled here gets NotificationStatus Overdue and drops out of later overdue
            // runs.
            foreach (var invoice in new BillingInvoicesRepository(db).GetBillingInvoices(i => i.PaymentStatus != InvoicePaymentStatusEnum.Paid &&
                                                                                             (int)i.NotificationStatus < (int)InvoiceNotificationStatusEnum.Overdue &&
                                                                                             dayToday > DbFunctions.AddDays(DbFunctions.AddMonths(i.InvoiceStartTime, 1), settings.InvoiceDueDate - 1)).ToList())
            {
                string userId = invoice.AccountUserId;
                string lastMonthUsageAmount = invoice.GetCurrentInvoiceTotal().ToString(System.Globalization.CultureInfo.InvariantCulture);
                string rechargeAmountString = GetBillingPeriodAsString(invoice.InvoiceStartTime);
                InvoiceNotifierHelper.MailContent mailContent = InvoiceNotifierHelper.GetDueDateMailContent(invoice.SubscriptionId, companyName);

                AddEmailToQueue(userId, mailContent, lastMonthUsageAmount, rechargeAmountString, db);
                invoice.NotificationStatus = InvoiceNotificationStatusEnum.Overdue;
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Get subscriptions having no invoice with payment status Overdue
        /// </summary>
        /// <param name="db"></param>
        private void UnsuspendApplicableSubscriptions(ISelbeLixBillingRepository db)
        {
            // Groups the repository's suspended-invoice list by subscription. A subscription whose
            // group still holds an Overdue invoice stays suspended. The rest are enabled through
            // the WAP admin client, and their SuspendedBy is cleared.
            foreach (var subscriptionKvp in db.GetSuspendedInvoiceList().GroupBy(x => x.SubscriptionId, x => x).ToDictionary(x => x.Key, x => x.ToList())) 
            {
                string subscriptionId = subscriptionKvp.Key;
                if (subscriptionKvp.Value.Any(x => x.PaymentStatus == InvoicePaymentStatusEnum.Overdue))
                    continue;
				// Blocks for at most two minutes on the admin call before the local record is
				// updated.
				WAPAdminHelper.GetWAPHelper().GetAdminClient().EnableSubscriptionAsync(subscriptionId).Wait(TimeSpan.FromMinutes(2));
                db.GetSubscriptions(x => x.SubscriptionId == subscriptionId).SingleOrDefault().SuspendedBy = null;
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Get Invoices having Payment status OverDue but not paid and suspend the respective subscriptions
        /// </summary>
        /// <param name="db"></param>
        private void SuspendOverdueSubscriptions(ISelbeLixBillingRepository db)
        {
            // Each subscription in the overdue-invoice list is disabled once, however many overdue
            // invoices it has. Its SuspendedBy is set to this processor's marker, which
            // LowCreditsChecker's reactivation check does not match.
            foreach (var overdueInvoice in db.GetOverDueInvoiceList().GroupBy(x => x.SubscriptionId, x => x).ToDictionary(x => x.Key, x => x.ToList()))
            {
                string subscriptionId = overdueInvoice.Key;

                WAPAdminHelper.GetWAPHelper().GetAdminClient().DisableSubscriptionAsync(subscriptionId).Wait(TimeSpan.FromMinutes(2));
                db.GetSubscriptions(x => x.SubscriptionId == subscriptionId).FirstOrDefault().SuspendedBy = "InvoiceNotifier";
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Builds and sends one notification for an invoice stage. It returns without sending when
        /// the helper produced no content or when ShouldSendEmail declines this subscription and
        /// user.
        /// </summary>
        private void AddEmailToQueue(string userId, InvoiceNotifierHelper.MailContent mailContent, string dueAmount, string billingPeriodString, ISelbeLixBillingRepository db)
        {
            if (mailContent == null)
            {
                return;
            }

            EmailHelper emailHelper = new EmailHelper(this.notificationsSettings, this.coreSettings, db);

            if (emailHelper.ShouldSendEmail(mailContent.SubscriptionId, userId))
            {
                DateTime now = DateTime.UtcNow;

                string mailSubject = mailContent.Subject;
                string templateFileName = mailContent.TemplateName;

                string mailTitle = mailContent.MailTitle;
                var subscriptionId = mailContent.SubscriptionId;
                // MailBodyGenerator fills these placeholder keys into the named template. The
                // timestamp is UTC, formatted to the minute.
                var tags = new Dictionary<string, string>
                {
                    { "<%MailTitle%>", mailTitle},
                    { "<%Timestamp%>", now.ToString("yyyy-MM-dd HH:mm") },
                    { "<%UserId%>", userId },
                    { "<%SubscriptionId%>", subscriptionId},
                    { "<%BillingPeriod>", billingPeriodString},
                    { "<%DueAmount%>", dueAmount}
                };

                string mailBody = MailBodyGenerator.GetMailBody(templateFileName, tags);

                emailHelper.SendMail(userId, mailSubject, mailBody, null, null, null);
            }
        }

        /// <summary>
        /// Returns the cycle as "first - last", with both dates in yyyy-MM-dd. The first date is
        /// the cycle start, and the end is whatever GetDateTimeForLastDayInThisMonth returns for
        /// that start.
        /// </summary>
        private string GetBillingPeriodAsString(DateTime cycleStartTime)
        {
            string monthFirstDate = cycleStartTime.ToString("yyyy-MM-dd");
            string monthLastDate = SelbeLix.WAP.Billing.Common.DateTimeExtensions.GetDateTimeForLastDayInThisMonth(cycleStartTime).ToString("yyyy-MM-dd");

            return string.Format("{0} - {1}", monthFirstDate, monthLastDate);
        }
    }
}
