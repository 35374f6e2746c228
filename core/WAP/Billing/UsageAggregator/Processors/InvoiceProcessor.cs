/*
 * Sends approved billing invoices to WHMCS and records the outcome on each invoice. The
 * constructor reads the flags once and creates the WHMCS invoice processor only when WHMCS sync is
 * enabled. Each DoProcessing run first checks that this processor exists and that the license
 * allows it. It can then promote freshly created invoices to Approved, and finally dispatches
 * every Approved invoice. All invoices in one run share one repository context, and each change is
 * saved as soon as it is made. The outcome is stored as the invoice's processing status plus a new
 * message placed on top of its history.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Providers.WHMCS;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    class InvoiceProcessor : AggregatorBase
    {
        public static readonly string LogSourceName = "InvoiceProcessor";
        public static string StateName { get { return typeof(InvoiceProcessor).Name; } }
        readonly IBillingInvoiceProcessor _processor;
        private readonly InvoiceProcessorSettings _settings;
        private WHMCSSettings _whmcsSettings;
        private readonly CoreSettings _coreSettings;
        /// <summary>
        /// Read once at construction, so a changed setting only applies to a new instance.
        /// </summary>
        private readonly Boolean isAutoApproveInvoices;
        /// <summary>
        /// Limits the "no approved invoices" info log to once every seven minutes. MinValue makes
        /// the first empty check log at once. Example: logged at 10:00, empty checks at 10:05 stay
        /// silent and the check at 10:08 logs again.
        /// </summary>
        private DateTime noApprovedInvoicesLastInfoRaisedTime = DateTime.MinValue;

        public InvoiceProcessor(InvoiceProcessorSettings settings, WHMCSSettings whmcsSettings, CoreSettings coreSettings, string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;
            _whmcsSettings = whmcsSettings;

            _coreSettings = coreSettings;

            isAutoApproveInvoices = settings.IsAutoApproveInvoices.TryParseBool();
            var sendInvoicesWithZeroAmount = settings.IsDispatchInvoicesWithZeroAmount.TryParseBool();

            // When sync is off, _processor stays null and every DoProcessing run returns false
            // straight away.
            if (whmcsSettings.SyncToEnabled.TryParseBool())
            {
                var isUpdateInvoiceProductLineItemDescription = whmcsSettings.IsUpdateInvoiceProductLineItemDescription.TryParseBool(true);
                var url = new Uri(whmcsSettings.Url);

                _processor = new WHMCSInvoiceProcessor(url.AbsoluteUri, whmcsSettings.UserName, whmcsSettings.Password, TimeSpan.FromDays(15), isUpdateInvoiceProductLineItemDescription, sendInvoicesWithZeroAmount);
            }

        }

        internal override async Task<bool> DoProcessing()
        {
            if (_processor == null)
                return await Task.FromResult(false);


            if (!LicenseHelper.IsWHMCSLicenseEnabled(_coreSettings))
                return false;

            // Runs before the Approved query, so invoices approved here go out in the same run.
            // Its exceptions are rethrown, which ends this run before anything is dispatched.
            if (isAutoApproveInvoices)
                AutoApproveInvoices();

            using (var context = RepoFactory.Create())
            {
                // A cheap existence check, so the invoices are only loaded when there is something
                // to send.
                var isAnyApprovedInvoice = context.IsAnyBillingInvoices(i => i.ProcessingStatus == InvoiceProcessingStatusEnum.Approved);

                if (!isAnyApprovedInvoice)
                {
                    var pastTimeSinceLastInfoMessage = DateTime.UtcNow - noApprovedInvoicesLastInfoRaisedTime;
                    var minutesToCheckAgain = 7;
                    if (pastTimeSinceLastInfoMessage >= TimeSpan.FromMinutes(minutesToCheckAgain))
                    {
                        Log.WriteInfo(LogSourceName, "InvoiceProcessor: No Invoices found dispatch for past {0} time.", pastTimeSinceLastInfoMessage);
                        noApprovedInvoicesLastInfoRaisedTime = DateTime.UtcNow;
                    }
                    return await Task.FromResult(false);
                }

                
                var invoiceRepo = new BillingInvoicesRepository(context);

                var invoicesToProcess = invoiceRepo.GetBillingInvoices( i => i.ProcessingStatus == InvoiceProcessingStatusEnum.Approved).ToList();
              
                Log.WriteInfo(LogSourceName, "InvoiceProcessor: Fetched {0} Invoices to dispatch.", invoicesToProcess.Count);
                foreach (var billingInvoiceData in invoicesToProcess)
                {
                    // Each invoice catches its own failures and is marked Error. One bad invoice
                    // does not stop the rest of the loop.
                    ProcessApprovedInvoice(billingInvoiceData, context);
                }
            }
            
            return await Task.FromResult(true);
        }


        /// <summary>
        /// Moves every FreshCreated invoice to Approved and saves them all in one SaveChanges.
        /// Errors are logged and rethrown to DoProcessing.
        /// </summary>
        private void AutoApproveInvoices()
        {
            try
            {
                using (var context = RepoFactory.Create())
                {
                    var isAnyUnprocessedInvoice = context.IsAnyBillingInvoices(i => i.ProcessingStatus == InvoiceProcessingStatusEnum.FreshCreated);

                    if (!isAnyUnprocessedInvoice)
                        return;

                    var invoiceRepo = new BillingInvoicesRepository(context);

                    var invoicesToProcess = invoiceRepo.GetBillingInvoices( i => i.ProcessingStatus == InvoiceProcessingStatusEnum.FreshCreated).ToList();

                    Log.WriteInfo(LogSourceName, "InvoiceProcessor: {0} Invoices to be auto approved.", invoicesToProcess.Count);
                    foreach (var data in invoicesToProcess)
                        data.ProcessingStatus = InvoiceProcessingStatusEnum.Approved;
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while auto-approving Invoices.\nException: " + ex.ToString());
                throw;
            }
        }

        

        /// <summary>
        /// Subscription and WHMCS mapping are checked before the external call. A missing
        /// subscription throws into the catch below, while a missing or blank mapping JSON marks
        /// the invoice Error directly. Either way the invoice leaves the Approved set.
        /// </summary>
        private void ProcessApprovedInvoice(IBillingInvoiceData invoice, ISelbeLixBillingRepository context)
        {
            try
            {
                var subscriptionData = context.GetSubscriptionById(invoice.SubscriptionId);
                if (subscriptionData == null)
                {
                    throw new ApplicationException("Invoice Processor: Subscription missing in DB. Id: " + invoice.SubscriptionId);
                }

                var azurePackSubscription = context.GetBillingProviderUserProduct(invoice.SubscriptionId);
                if (azurePackSubscription == null || string.IsNullOrWhiteSpace(azurePackSubscription.AdditionalInfoJson))
                {
                    UpdateInvoiceToError(invoice, "No WHMCS mapping found for this subscription",context);
                    return;
                }

                // Saved as Processing before calling WHMCS. The dispatch query selects only
                // Approved, so an invoice already in progress is not sent again if the call fails
                // midway or the process stops.
                invoice.ProcessingStatus = InvoiceProcessingStatusEnum.Processing;
                context.SaveChanges();
                var invoiceSendData = _processor.Process(invoice, subscriptionData, azurePackSubscription.AdditionalInfoJson);

                AddOrUpdateInvoiceSendData(invoiceSendData, context);
            }
            catch (Exception ex)
            {
                var errorStr = "Error while processing Invoice for sending.\nException: " + ex.ToString();
                UpdateInvoiceToError(invoice, errorStr, context);
            }
        }

        /// <summary>
        /// Sets the invoice to Error, prepends the message and saves. A failed invoice is therefore
        /// not picked up again until its status is changed back to Approved.
        /// </summary>
        private static void UpdateInvoiceToError(IBillingInvoiceData invoice, string errorStr, ISelbeLixBillingRepository context)
        {
            Log.WriteError(typeof(InvoiceProcessor).Name, errorStr);

            invoice.ProcessingStatus = InvoiceProcessingStatusEnum.Error;
            invoice.Messages = GetNewMessage(invoice, errorStr);
            context.SaveChanges();
        }

        /// <summary>
        /// Reloads the invoice by the InvoiceId returned from the send, not from the object that
        /// was sent. It then maps the send status to a processing status and stores the send data
        /// together with the new message.
        /// </summary>
        private void AddOrUpdateInvoiceSendData(IBillingInvoiceSendData invoiceSendData, ISelbeLixBillingRepository context)
        {
            var repo = new BillingInvoicesRepository(context);

            var billingInvoiceData = repo.GetBillingInvoice(invoiceSendData.InvoiceId);

            string msg;
            switch (invoiceSendData.SendStatus)
            {
                // Both success variants count as Sent.
                case InvoiceSendStatusEnum.Sucess:
                case InvoiceSendStatusEnum.SuccessButRecordsNotFound:
                    billingInvoiceData.ProcessingStatus = InvoiceProcessingStatusEnum.Sent;
                    msg = "Processed Sucessfully with status: " + invoiceSendData.SendStatus;
                    break;
                case InvoiceSendStatusEnum.Error:
                    billingInvoiceData.ProcessingStatus = InvoiceProcessingStatusEnum.Error;
                    msg = "Processing Error : " + invoiceSendData.SendResultMessages;
                    break;
                // Invoices that are not yet sent or will be retried stay Processing. Since only
                // Approved invoices are dispatched, they are not picked up again in later runs.
                case InvoiceSendStatusEnum.NoneFailedWillRetry:
                case InvoiceSendStatusEnum.None:
                    billingInvoiceData.ProcessingStatus = InvoiceProcessingStatusEnum.Processing;
                    msg = "Starting Processing: " + invoiceSendData.SendResultMessages;
                    break;
                // Any unknown or unlisted send state cancels the invoice.
                case InvoiceSendStatusEnum.Unknown:
                default:
                    billingInvoiceData.ProcessingStatus = InvoiceProcessingStatusEnum.Cancelled;
                    msg = "Unknown Send state after Processing. Cancelling Invoice. " + invoiceSendData.SendResultMessages;
                    break;
            }

            billingInvoiceData.Messages = GetNewMessage(billingInvoiceData, msg);

            repo.AddOrUpdateInvoiceSendData(billingInvoiceData, invoiceSendData);
            context.SaveChanges();
        }

        /// <summary>
        /// Puts the new entry above the old history, with a "---" divider between them. Example:
        /// "Processing Error : x\n\tat UTC Time: &lt;now&gt;\n---\n&lt;previous messages&gt;". A
        /// null history formats as empty text.
        /// </summary>
        public static string GetNewMessage(IBillingInvoiceData invoice, string newMessage)
        {
            return string.Format("{0}\n\tat UTC Time: {1}\n---\n{2}",
                                 newMessage,
                                 DateTime.UtcNow.ToString(CultureInfo.InvariantCulture),
                                 invoice.Messages);
        }

        /// <summary>
        /// Same newest-first format for the user invoice type.
        /// </summary>
        public static string GetNewMessage(IBillingUserInvoiceData invoice, string newMessage)
        {
            return string.Format("{0}\n\tat UTC Time: {1}\n---\n{2}",
                                 newMessage,
                                 DateTime.UtcNow.ToString(CultureInfo.InvariantCulture),
                                 invoice.Messages);
        }
    }
}
