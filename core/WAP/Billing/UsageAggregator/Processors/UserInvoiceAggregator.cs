/*
 * Copies grouped billing invoices into per-user invoices and, when enabled, emails each user a PDF
 * of their invoice. DoProcessing acts only when the InvoiceGeneration app setting is "User" and
 * the invoice generator's last processed date is earlier than today but in the same month.
 * ProcessInvoices then adds and updates each user's invoices in two separate transactions.
 * NotifyInvoiceToUser opens its own repository, reads the invoices not yet flagged as notified and
 * sets that flag after each email.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal class UserInvoiceAggregator : BillingJobProcessorBase
    {
        public static readonly string LogSourceName = "UserInvoiceAggregator";
        private readonly UserInvoiceAggregatorSettings settings;
        private readonly NotificationsSettings notificationsSettings;
        private readonly CoreSettings coreSettings;

        public UserInvoiceAggregator(UserInvoiceAggregatorSettings settings, NotificationsSettings _notificationsSettings, CoreSettings _coreSettings, String instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            this.settings = settings;
            this.notificationsSettings = _notificationsSettings;
            this.coreSettings = _coreSettings;
        }

        internal override async Task<bool> DoProcessing()
        {
            try
            {
                using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
                {
                    // Both times are cut to midnight, so the check below compares days. Example:
                    // last processed on the 3rd and today the 5th of the same month runs; last
                    // processed on the 28th of one month and today the 2nd of the next is skipped.
                    DateTime lastInvoicProcessedTime = stateManager.GetState(InvoiceMonthlyDataGenerator.StateName).LastProcessedTime.GetDateTimeAtMidNight();
                    DateTime timeNow = DateTime.UtcNow.GetDateTimeAtMidNight();
                    // Without the InvoiceGeneration setting nothing runs; the comparison with
                    // "User" below is case-sensitive.
                    var settingValue = db.GetAppSetting("InvoiceMonthlyDataGenerator", "InvoiceGeneration");
                    if (settingValue == null)
                    {
                        return await Task.FromResult<bool>(false);
                    }
                    var billingInvoicesRepository = new BillingInvoicesRepository(db);
                    if (settingValue.Value.Equals("User"))
                    {
                        if (timeNow > lastInvoicProcessedTime && timeNow.IsOfSameMonth(lastInvoicProcessedTime))
                        {
                            ProcessInvoices(billingInvoicesRepository.GroupAllInvoices(), db);

                            // check setting is enabled for invoice group
                            IAppSettingData isInvoiceNotificationEnabled = db.GetAppSetting("InvoiceEmailNotification", "IsEmailNotificationEnabledForInvoices");
                            // A missing setting gives null, which ?? turns into false, so emails
                            // go out only when the setting is present and parses as true.
                            if (isInvoiceNotificationEnabled?.Value.TryParseBool() ?? false)
                            {
                                NotifyInvoiceToUser();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string errorMessage = string.Format("Exception when processing invoices.\nException:\n{0}", e);
                Log.WriteError(LogSourceName, errorMessage);
            }
            return await Task.FromResult<bool>(false);
        }

        /// <summary>
        /// Each pair's key is the account user id and its value that user's grouped invoices.
        /// Exceptions are caught per step and per user, so one user's failure neither stops the
        /// other users nor skips the update step for the same user.
        /// </summary>
        private static void ProcessInvoices(List<KeyValuePair<string, List<IBillingInvoiceData>>> invoicesToProcess, ISelbeLixBillingRepository db)
        {
            BillingUserInvoicesRepository billingUserInvoicesRepository = new BillingUserInvoicesRepository(db);
            foreach (var pair in invoicesToProcess)
            {
                string accountUserId = pair.Key;
                List<IBillingInvoiceData> billingInvoicesForUser = pair.Value;

                try
                {
                    // The transaction commits only after SaveChanges succeeds; if either throws,
                    // disposing the uncommitted transaction rolls it back.
                    using (DbContextTransaction dbTransaction = db.BeginTransaction())
                    {
                        billingUserInvoicesRepository.AddUserInvoices(billingInvoicesForUser, accountUserId);
                        db.SaveChanges();
                        dbTransaction.Commit();
                    }
                }
                catch (Exception e)
                {
                    string errorMessage = string.Format(string.Format("Exception when processing invoice for user: {0}.\nException:\n{1}", accountUserId, e));
                    Log.WriteError(LogSourceName, errorMessage);
                }

                try
                {
                    // Update last processed time of the invoice whether it is new or already updated
                    using (DbContextTransaction dbTransaction = db.BeginTransaction())
                    {
                        billingUserInvoicesRepository.UpdateUserInvoices(billingInvoicesForUser);
                        db.SaveChanges();
                        dbTransaction.Commit();
                    }
                }
                catch (Exception e)
                {
                    string errorMessage = string.Format(string.Format("Exception when updating invoices for user: {0}.\nException:\n{1}", accountUserId, e));
                    Log.WriteError(LogSourceName, errorMessage);
                }
            }
        }

        private void NotifyInvoiceToUser()
        {
            using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
            {
                List<IBillingUserInvoiceData> userInvoices = new BillingUserInvoicesRepository(db).GetBillingUserInvoices(i => !i.IsNotifiedToUser).ToList();
                PdfGeneratorService generator = new PdfGeneratorService(this.RepoFactory);
                EmailHelper emailHelper = new EmailHelper(this.notificationsSettings, this.coreSettings, db);
                foreach (var invoice in userInvoices)
                {
                    // Users for whom ShouldSendEmailToUser is false keep IsNotifiedToUser false,
                    // so their invoices are read again on every run.
                    if (emailHelper.ShouldSendEmailToUser(invoice.AccountUserId))
                    {
                        var invoicePDF = generator.GenerateUserInvoicePDF(invoice.Id);
                        // If the generator returns null, null is passed in place of the PDF data.
                        emailHelper.SendInvoiceNotification(invoice.AccountUserId, invoice.InvoiceStartTime, invoicePDF?.Data);
                        // Each flag is saved right after its email, so an exception mid-loop keeps
                        // the flags of users already emailed.
                        invoice.IsNotifiedToUser = true;
                        db.SaveChanges();
                    }
                }
                db.SaveChanges();
            }
        }
    }
}
