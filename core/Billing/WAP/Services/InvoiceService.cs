/*
 * Handles invoice work for subscription invoices and per-user invoices: reading and listing them,
 * editing them, approving them, changing their processing and payment status, and a few related
 * subscription, CSV and provider queries. Each public method creates its own repository from the
 * factory inside a using block, so every call is a separate unit of work and writes only take
 * effect through the SaveChanges calls made there. Three settings are read once in the constructor
 * and kept in fields; the listing, mapping and date-formatting methods reuse them. Edits are
 * refused once an invoice is Processed or Paid. Paid transitions save the new status first and
 * then send the notification email.
 */
namespace SelbeLix.Billing.WAP.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management.Automation;

    using SelbeLix.Billing.AppSettings.Model;
    using SelbeLix.Billing.WAP.Services.Contracts;
    using SelbeLix.Billing.WAP.Settings;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.WAP.Billing.Common.Settings;
    using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
    using SelbeLix.WAP.Common;

    using Newtonsoft.Json;

    public class InvoiceService : IInvoiceService
    {
        #region Private Fields

        /// <summary>
        /// Creates a new repository for every call; each method disposes the repository it creates
        /// before returning.
        /// </summary>
        readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;
        /// <summary>
        /// Settings helper built in the constructor from a repository that is disposed when the
        /// constructor ends, so only the flags copied out of it are used later.
        /// </summary>
        readonly InvoiceSettingsHelper invoiceSettings;

        /// <summary>
        /// When true, previous month's balance and late payment fee will be added in all invoices
        /// </summary>
        readonly bool _isPreviousBalanceAndLatePaymentFeeApplicable;

        /// <summary>
        /// When true, GetProviderNames adds three fixed provider names to the names the repository
        /// returns.
        /// </summary>
        readonly bool _isInvoiceLineItemsGroupedPerRP;

        /// <summary>
        /// Format string for due dates and billing periods in CustomizeDateTimeFormatForInvoice. It
        /// is empty when the CsvCustomSettings/DefaultDateFormatInCsv setting, or its value, is
        /// missing.
        /// </summary>
        readonly string dateTimeFormat;

        #endregion

        #region Constructor
        /// <summary>
        /// Reads settings once, so changes to the stored settings only show up in a new
        /// InvoiceService instance.
        /// </summary>
        public InvoiceService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
            using (var repo = _repositoryFactory.Create())
            {
                invoiceSettings = new InvoiceSettingsHelper(repo);
                _isPreviousBalanceAndLatePaymentFeeApplicable = invoiceSettings.IsPreviousBalanceAndLatePaymentFeeApplicable;
                _isInvoiceLineItemsGroupedPerRP = invoiceSettings.IsInvoiceLineItemsGroupedPerRP;
                dateTimeFormat = repo.GetAppSetting("CsvCustomSettings", "DefaultDateFormatInCsv")?.Value ?? string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Passes the usage records to the repository's cost calculation and returns its result,
        /// keyed by a long id, without changing it.
        /// </summary>
        public Dictionary<long, List<CostEstimateOut>> GetCostEstimate(List<UsageRecordIn> input)
        {
            using (var repo = _repositoryFactory.Create())
            {
                return repo.CalculateCostEstimate(input);
            }
        }

        /// <summary>
        /// Passes the call straight to the repository. The provider name and service type stay null
        /// when the caller leaves them out.
        /// </summary>
        public bool IsMrpEnabled(string subscriptionId, List<string> meterNameList, string providerName = null, string serviceType = null)
        {
            using (var repo = _repositoryFactory.Create())
            {
                return repo.IsMrpEnabled(subscriptionId, meterNameList, providerName, serviceType);
            }
        }

        /// <summary>
        /// Validates the invoice, then saves in two steps: the invoice header first, then its line
        /// items. Between the two steps the header change is already committed, so a failure while
        /// writing line items leaves the new header in place.
        /// </summary>
        public void UpdateInvoice(BillingInvoiceUpdateIn invoice)
        {
            using (var repo = _repositoryFactory.Create())
            {
                // Throws if the stored invoice is Processed or Paid. On success it sets
                // InvoiceLineItemsJson on the input, which UpdateInvoice then writes with the
                // header.
                var repoInvoice = ValidateAndUpdateInvoice(invoice, repo);
                repoInvoice.UpdateInvoice(invoice);
                repo.SaveChanges();
                repoInvoice.UpdateBillingInvoiceLineItem(invoice.InvoiceLineItems, invoice.Id, invoice.InvoiceStartTime);
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Same checks and two-step save as UpdateInvoice, but the line items are written through
        /// the repository's UpdateLineItems instead of UpdateBillingInvoiceLineItem.
        /// </summary>
        public void UpdateInvoiceLineItems(BillingInvoiceUpdateIn invoice)
        {
            using (var repo = _repositoryFactory.Create())
            {
                var repoInvoice = ValidateAndUpdateInvoice(invoice, repo);
                repoInvoice.UpdateInvoice(invoice);
                repo.SaveChanges();
                repoInvoice.UpdateLineItems(invoice.InvoiceLineItems, invoice.Id, invoice.InvoiceStartTime);
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Does not write to the database. It loads the stored invoice, refuses Processed or Paid
        /// invoices with SelbeLixOpError, and serializes the input line items into the input's
        /// InvoiceLineItemsJson. It returns the invoices repository so the caller can apply the
        /// update on the same repository.
        /// </summary>
        private static BillingInvoicesRepository ValidateAndUpdateInvoice(BillingInvoiceUpdateIn invoice, ISelbeLixBillingRepository repo)
        {
            var repoInvoice = new BillingInvoicesRepository(repo);

            var invoiceFromDb = repoInvoice.GetBillingInvoice(invoice.Id);

            // The Processed check runs first, so an invoice that is both Processed and Paid
            // reports the Processed message.
            if (invoiceFromDb.ProcessingStatus == InvoiceProcessingStatusEnum.Processed)
            {
                throw new SelbeLixOpError("Cannot update invoice that has already been processed successfully");
            }

            if (invoiceFromDb.PaymentStatus == InvoicePaymentStatusEnum.Paid)
            {
                throw new SelbeLixOpError("Cannot update invoice that has already been paid");
            }

            // The JSON is built from the incoming line items, so it replaces any stored JSON with
            // exactly what the caller sent.
            var lineItemsDictionary = InvoiceMapper.MapToBillingInvoiceLineItemDict(invoice.InvoiceLineItems);
            invoice.InvoiceLineItemsJson = JsonConvert.SerializeObject(lineItemsDictionary);
            return repoInvoice;
        }

        /// <summary>
        /// Per-user version of UpdateInvoice. It makes the same Processed and Paid checks and saves
        /// the header before the line items. Unlike the subscription path, it sets no line-item
        /// JSON.
        /// </summary>
        public void UpdateUserInvoice(BillingUserInvoiceUpdateIn invoice)
        {
            using (var repo = _repositoryFactory.Create())
            {
                var repoInvoice = new BillingUserInvoicesRepository(repo);
                var invoiceFromDb = repoInvoice.GetUserInvoiceById(invoice.Id);
                if (invoiceFromDb.ProcessingStatus == InvoiceProcessingStatusEnum.Processed)
                {
                    throw new SelbeLixOpError("Cannot update invoice that has already been processed successfully");
                }

                if (invoiceFromDb.PaymentStatus == InvoicePaymentStatusEnum.Paid)
                {
                    throw new SelbeLixOpError("Cannot update invoice that has already been paid");
                }

                repoInvoice.UpdateUserInvoice(invoice);
                repo.SaveChanges();
                repoInvoice.UpdateBillingUserInvoiceLineItem(invoice.UserInvoiceLineItems, invoice.Id, invoice.InvoiceStartTime);
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Approval of the whole batch is committed by the single SaveChanges after the repository
        /// call.
        /// </summary>
        public void ApproveInvoices(long[] invoiceIds)
        {
            using (var repo = _repositoryFactory.Create())
            {
                new BillingInvoicesRepository(repo).ApproveInvoices(invoiceIds);
                repo.SaveChanges();
            }
        }

        public void ApproveUserInvoices(long[] invoiceIds)
        {
            using (var repo = _repositoryFactory.Create())
            {
                new BillingUserInvoicesRepository(repo).ApproveUserInvoices(invoiceIds);
                repo.SaveChanges();
            }
        }

        public void ApproveInvoice(long invoiceId)
        {
            using (var repo = _repositoryFactory.Create())
            {
                new BillingInvoicesRepository(repo).ApproveInvoice(invoiceId);
                repo.SaveChanges();
            }
        }

        public void ApproveUserInvoice(long invoiceId)
        {
            using (var repo = _repositoryFactory.Create())
            {
                new BillingUserInvoicesRepository(repo).ApproveUserInvoice(invoiceId);
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Only changes the processing status and saves it. No payment or email logic runs here.
        /// </summary>
        public void MarkInvoiceAsInProgress(long invoiceId)
        {
            using (var repo = _repositoryFactory.Create())
            {
                new BillingInvoicesRepository(repo).MarkInvoiceAsInProgress(invoiceId);
                repo.SaveChanges();
            }
        }

        public void MarkInvoiceAsFailed(long invoiceId)
        {
            using (var repo = _repositoryFactory.Create())
            {
                new BillingInvoicesRepository(repo).MarkInvoiceAsFailed(invoiceId);
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Throws if the invoice is already Paid, so a second call cannot send a second paid email.
        /// </summary>
        public void MarkInvoiceAsPaid(long invoiceId)
        {
            using (var repo = _repositoryFactory.Create())
            {
                var invoice = new BillingInvoicesRepository(repo).GetBillingInvoice(invoiceId);

                if (invoice.PaymentStatus == InvoicePaymentStatusEnum.Paid)
                {
                    throw new SelbeLixOpError("Selected Invoice has already been paid for.");
                }

                invoice.PaymentStatus = InvoicePaymentStatusEnum.Paid;

                // The Paid status is saved before OnInvoicePaid runs, so it stays Paid even if
                // sending the email then fails.
                repo.SaveChanges();
                OnInvoicePaid(invoice, repo);
            }
        }

        /// <summary>
        /// Per-user version of MarkInvoiceAsPaid. The status is saved before OnUserInvoicePaid
        /// runs, which then also marks the user's other invoices through the repository.
        /// </summary>
        public void MarkUserInvoiceAsPaid(long invoiceId)
        {
            using (var repo = _repositoryFactory.Create())
            {
                var userInvoice = new BillingUserInvoicesRepository(repo).GetUserInvoiceById(invoiceId);

                if (userInvoice.PaymentStatus == InvoicePaymentStatusEnum.Paid)
                {
                    throw new SelbeLixOpError("Selected Invoice has already been paid for.");
                }

                userInvoice.PaymentStatus = InvoicePaymentStatusEnum.Paid;
                repo.SaveChanges();
                OnUserInvoicePaid(userInvoice, repo);
            }
        }

        /// <summary>
        /// Unlike OnInvoicePaid, this always sends the paid email; there is no ShouldSendEmail
        /// check. The subscription id is passed as null because a user invoice is not tied to one
        /// subscription. After the email, MarkUsersInvoicesAsPaid runs for the account user and the
        /// invoice's currency symbol, followed by its own SaveChanges.
        /// </summary>
        internal static void OnUserInvoicePaid(IBillingUserInvoiceData invoice, ISelbeLixBillingRepository repo)
        {
            // Dates in the email use a fixed yyyy-MM-dd pattern, not the configured CSV date
            // format; for example, a start of 1 March prints as the year, then -03-01.
            var invoiceStart = invoice.InvoiceStartTime.ToString("yyyy-MM-dd");
            var invoiceEnd = invoice.InvoiceEndTime.ToString("yyyy-MM-dd");
            var settingsReader = new SettingsReader(repo.GetAppSettings().ToList());
            var coreSettings = new CoreSettings(settingsReader);
            var notificationSettings = new NotificationsSettings(settingsReader);
            var userProfileSettings = new UserProfileSettings(settingsReader);

            var currentInvoiceTotal = invoice.GetCurrentUserInvoiceTotal().ToString();
            var emailHelper = new EmailHelper(notificationSettings, coreSettings, repo);
            emailHelper.SendInvoicePaidEmailMessage(invoice.AccountUserId, null,
                                                    currentInvoiceTotal,
                                                    invoiceStart,
                                                    invoiceEnd,
                                                    userProfileSettings.CompanyName,
                                                    notificationSettings.AdminEmailIds);

            new BillingUserInvoicesRepository(repo).MarkUsersInvoicesAsPaid(invoice.AccountUserId, invoice.CurrencySymbol);
            repo.SaveChanges();
        }

        /// <summary>
        /// Builds the output with the billing-profile mapping from GetBillingInvoiceOut, then fills
        /// in the formatted date strings.
        /// </summary>
        public BillingInvoiceOut GetInvoiceById(long invoiceId)
        {
            using (var repo = _repositoryFactory.Create())
            {
                var invoice = new BillingInvoicesRepository(repo).GetBillingInvoice(invoiceId);

                return CustomizeDateTimeFormatForInvoice(GetBillingInvoiceOut(repo, invoice));
            }
        }

        /// <summary>
        /// Used to get Invoices to be sent in an Email
        /// </summary>
        /// <param name="isSendAllInvoices"></param>
        /// <returns>Multiple Subscription Invoice Output</returns>
        public IList<BillingInvoiceOut> GetInvoices(bool isSendAllInvoices)
        {
            using (var repo = _repositoryFactory.Create())
            {
                List<IBillingInvoiceData> invoices;
                var invoicesRepo = new BillingInvoicesRepository(repo);

                // With isSendAllInvoices true, every invoice is returned. Otherwise, invoices that
                // are Processed or InProgress are left out, so failed or not-yet-processed ones
                // are included.
                if (isSendAllInvoices)
                {
                    invoices = invoicesRepo.GetAllBillingInvoices().ToList();
                }
                else
                {
                    // Get Invoices Other than Processed/InProgress 
                    var processingStatuses = new[] { InvoiceProcessingStatusEnum.Processed, InvoiceProcessingStatusEnum.InProgress };
                    invoices = invoicesRepo.GetBillingInvoices(i => !processingStatuses.Contains(i.ProcessingStatus)).ToList();
                }

                var billingInvoiceOuts = new List<BillingInvoiceOut>();
                foreach (var invoice in invoices)
                {
                    billingInvoiceOuts.Add(CustomizeDateTimeFormatForInvoice(GetBillingInvoiceOut(repo, invoice)));
                }

                return billingInvoiceOuts;
            }
        }

        /// <summary>
        /// Collects the user's own invoices (skipped when showOnlyForSubscriptions is true) and
        /// then the invoices of each co-admin subscription. Results are not de-duplicated, so an
        /// invoice that matches both the user and a listed subscription appears once per match.
        /// When showOnlyForSubscriptions is true and coAdminSubIds is null or empty, the mapper
        /// gets an empty list.
        /// </summary>
        public IList<BillingInvoiceOut> GetInvoicesForTenant(string emailId, List<string> coAdminSubIds,bool showOnlyForSubscriptions = false)
        {
            var invoices = new List<IBillingInvoiceData>();

            // A null list and an empty list are handled the same: no subscription lookups are
            // made.
            bool hasCoAdminSubs = (coAdminSubIds != null && coAdminSubIds.Count != 0);

            using (var repo = _repositoryFactory.Create())
            {
                var db = new BillingInvoicesRepository(repo);
                if (!showOnlyForSubscriptions)
                {
                    var userInvoices = db.GetBillingInvoices(i => i.AccountUserId == emailId).ToList();
                    invoices.AddRange(userInvoices);
                }
                
                if (hasCoAdminSubs)
                {
                    foreach (var subId in coAdminSubIds)
                    {
                        var subInvoices = db.GetBillingInvoices(i => i.SubscriptionId == subId).ToList();
                        invoices.AddRange(subInvoices);
                    }
                }
                var billingInvoicesOut = SubscriptionInvoiceOutMapper.MapToListOfInvoiceOut(invoices, _isPreviousBalanceAndLatePaymentFeeApplicable, repo);
                var invoiceOutList = new List<BillingInvoiceOut>();
                foreach (var invoice in billingInvoicesOut)
                {
                    invoiceOutList.Add(CustomizeDateTimeFormatForInvoice(invoice));
                }

                return billingInvoicesOut;
            }
        }

        /// <summary>
        /// Changes the given invoice object in place and returns that same instance. Due date and
        /// billing period both use dateTimeFormat, and the period reads as start, " - ", end.
        /// </summary>
        private BillingInvoiceOut CustomizeDateTimeFormatForInvoice(BillingInvoiceOut invoice)
        {
            invoice.InvoiceDueDateString = invoice.InvoiceDueDate.ToString(dateTimeFormat);
            invoice.BillingPeriodString = invoice.InvoiceStartTime.ToString(dateTimeFormat) + " - " + invoice.InvoiceEndTime.ToString(dateTimeFormat);
            return invoice;
        }

        /// <summary>
        /// Returns the mapped per-user invoices whose AccountUserId equals userId exactly.
        /// </summary>
        public IList<BillingUserInvoiceOut> GetUserInvoicesForTenant(string userId)
        {
            var userInvoices = new List<IBillingUserInvoiceData>();
            using (var repo = _repositoryFactory.Create())
            {
                var dasUserinvoices = new BillingUserInvoicesRepository(repo).GetBillingUserInvoices(i => i.AccountUserId == userId).ToList();
                userInvoices.AddRange(dasUserinvoices);

                return UserInvoiceOutMapper.MapToListOfUserInvoiceOut(userInvoices, _isPreviousBalanceAndLatePaymentFeeApplicable, repo);
            }
        }

        /// <summary>
        /// Uses an exact equality test on InvoiceStartTime, so month must be the same stored
        /// instant as the invoice start time, not just any time within that month.
        /// </summary>
        public IList<BillingInvoiceOut> GetBillingInvoicesForMonth(DateTime month)
        {
            using (var repo = _repositoryFactory.Create())
            {
                var invoices = new BillingInvoicesRepository(repo).GetBillingInvoices(i => i.InvoiceStartTime == month).ToList();
                return SubscriptionInvoiceOutMapper.MapToListOfInvoiceOut(invoices, _isPreviousBalanceAndLatePaymentFeeApplicable, repo);
            }
        }

        public IList<BillingUserInvoiceOut> GetBillingUserInvoicesForMonth(DateTime month)
        {
            using (var repo = _repositoryFactory.Create())
            {
                return UserInvoiceOutMapper.MapToListOfUserInvoiceOut( new BillingUserInvoicesRepository(repo).GetBillingUserInvoices(i => i.InvoiceStartTime == month).ToList(),
                                                        _isPreviousBalanceAndLatePaymentFeeApplicable, repo);
            }
        }

        /// <summary>
        /// InvoiceMonth is converted to UTC before the exact match on InvoiceStartTime. A status
        /// that is blank or "all" in any letter case returns every invoice for that month. Any
        /// other status is resolved by GetInvoicesForStatus, which throws on unknown values.
        /// </summary>
        public IList<BillingInvoiceOut> ListInvoices(InvoiceFilterInput filter)
        {
            using (var repo = _repositoryFactory.Create())
            {                
                List<IBillingInvoiceData> invoices;
                var invoiceMonth = filter.InvoiceMonth.ToUniversalTime();

                if (string.IsNullOrWhiteSpace(filter.InvoiceStatus) || "all".Equals(filter.InvoiceStatus.ToLower()))
                {
                    var dasInvoices = new BillingInvoicesRepository(repo);
                    invoices =
                        dasInvoices.GetBillingInvoices(i => i.InvoiceStartTime == invoiceMonth)
                                            .ToList();
                }
                else
                {
                    invoices = GetInvoicesForStatus(invoiceMonth, filter.InvoiceStatus, repo);
                }

                return SubscriptionInvoiceOutMapper.MapToListOfInvoiceOut(invoices, _isPreviousBalanceAndLatePaymentFeeApplicable, repo);
            }
        }

        /// <summary>
        /// Replaces AccountUserId with the billing profile id mapped to the invoice's subscription.
        /// If no mapping is found (null), it keeps the invoice's own AccountUserId.
        /// </summary>
        private static BillingInvoiceOut GetBillingInvoiceOut(ISelbeLixBillingRepository repo, IBillingInvoiceData invoice)
        {
            var billingProfilesRepo = new BillingProfilesRepository(repo);
            return new BillingInvoiceOut(invoice, invoice.InvoiceSendData, true)
            {
                AccountUserId = billingProfilesRepo.GetMappedBillingProfileIdForSubscription(invoice.SubscriptionId) ?? invoice.AccountUserId
            };
        }

        /// <summary>
        /// Per-user version of ListInvoices, with the same UTC conversion, the same "all" handling
        /// and the same delegation for specific statuses.
        /// </summary>
        public IList<BillingUserInvoiceOut> ListUserInvoices(InvoiceFilterInput filter)
        {
            using (var repo = _repositoryFactory.Create())
            {
                var dasUserInvoices = new BillingUserInvoicesRepository(repo);
                var invoiceMonth = filter.InvoiceMonth.ToUniversalTime();
                List<IBillingUserInvoiceData> userInvoicesList;
                if (string.IsNullOrWhiteSpace(filter.InvoiceStatus) || "all".Equals(filter.InvoiceStatus.ToLower()))
                {
                    userInvoicesList = dasUserInvoices.GetBillingUserInvoices(i => i.InvoiceStartTime == invoiceMonth).ToList();
                }
                else
                {
                    userInvoicesList = GetUserInvoicesForStatus(invoiceMonth, filter.InvoiceStatus, repo);
                }

                return UserInvoiceOutMapper.MapToListOfUserInvoiceOut(userInvoicesList, _isPreviousBalanceAndLatePaymentFeeApplicable, repo);
            }
        }

        /// <summary>
        /// The status text is tried as a processing status first, then as a payment status.
        /// Enum.TryParse without ignoreCase is case-sensitive and also accepts numeric strings, so
        /// "Paid" filters by payment status, "paid" throws, and any number takes the
        /// processing-status branch.
        /// </summary>
        private static List<IBillingInvoiceData> GetInvoicesForStatus(DateTime invoiceMonth, string status, ISelbeLixBillingRepository repo)
        {
            InvoiceProcessingStatusEnum processingStatus;
            InvoicePaymentStatusEnum paymentStatusEnum;

            if (Enum.TryParse(status, out processingStatus))
            {
                var dasInvoices = new BillingInvoicesRepository(repo);
                return dasInvoices.GetBillingInvoices(i => i.InvoiceStartTime == invoiceMonth && i.ProcessingStatus == processingStatus).ToList();
            }

            if (Enum.TryParse(status, out paymentStatusEnum))
            {
                var dasInvoices = new BillingInvoicesRepository(repo);
                return dasInvoices.GetBillingInvoices(i => i.InvoiceStartTime == invoiceMonth && i.PaymentStatus == paymentStatusEnum).ToList();
            }

            // Reached only when the text names neither enum. An empty string cannot reach here
            // from the List methods, because blank statuses are handled before the call.
            throw new SelbeLixOpError("Unknown Processing/Payment Status: " + status);
        }

        /// <summary>
        /// Mirrors GetInvoicesForStatus for user invoices, with the same parse order and the same
        /// error for unrecognized text.
        /// </summary>
        private static List<IBillingUserInvoiceData> GetUserInvoicesForStatus(DateTime invoiceMonth, string status, ISelbeLixBillingRepository repo)
        {
            InvoiceProcessingStatusEnum processingStatus;
            InvoicePaymentStatusEnum paymentStatusEnum;
            var dasUserInvoices = new BillingUserInvoicesRepository(repo);

            if (Enum.TryParse(status, out processingStatus))
            {
                return dasUserInvoices.GetBillingUserInvoices(i => i.InvoiceStartTime == invoiceMonth && i.ProcessingStatus == processingStatus).ToList();
            }

            if (Enum.TryParse(status, out paymentStatusEnum))
            {
                return dasUserInvoices.GetBillingUserInvoices(i => i.InvoiceStartTime == invoiceMonth && i.PaymentStatus == paymentStatusEnum).ToList();
            }

            throw new SelbeLixOpError("Unknown Processing/Payment Status: " + status);
        }

        /// <summary>
        /// Sends the paid email only when ShouldSendEmail approves it for this subscription and
        /// account user. Unlike OnUserInvoicePaid, it changes no other invoices and calls no
        /// SaveChanges.
        /// </summary>
        internal static void OnInvoicePaid(IBillingInvoiceData invoice, ISelbeLixBillingRepository db)
        {
            var settingsReader = new SettingsReader(db.GetAppSettings().ToList());

            var coreSettings = new CoreSettings(settingsReader);
            var notificationSettings = new NotificationsSettings(settingsReader);

            var emailHelper = new EmailHelper(notificationSettings, coreSettings, db);
            var sendSubscriptionEmail = emailHelper.ShouldSendEmail(invoice.SubscriptionId, invoice.AccountUserId);

            if (sendSubscriptionEmail)
            {
                var invoiceStart = invoice.InvoiceStartTime.ToString("yyyy-MM-dd");
                var invoiceEnd = invoice.InvoiceEndTime.ToString("yyyy-MM-dd");

                var userProfileSettings = new UserProfileSettings(settingsReader);

                var currentInvoiceTotal = invoice.GetCurrentInvoiceTotal().ToString();
                emailHelper.SendInvoicePaidEmailMessage(invoice.AccountUserId, 
                                                        invoice.SubscriptionId, 
                                                        currentInvoiceTotal,
                                                        invoiceStart, 
                                                        invoiceEnd,
                                                        userProfileSettings.CompanyName, 
                                                        notificationSettings.AdminEmailIds);
            }
        }

        /// <summary>
        /// Uses the current UTC time to pick the month. Only the admin id, subscription id, plan
        /// name and subscription name are copied from each row.
        /// </summary>
        public List<SubscriptionInfo> GetSubscriptionsDataForCurrentMonth()
        {
            var subscriptions = new List<SubscriptionInfo>();
            using (var repo = this._repositoryFactory.Create())
            {
                var subList = repo.GetAllSubscriptionsForMonth(DateTime.UtcNow, false);
                foreach(var s in subList)
                {
                    var subscription = new SubscriptionInfo();
                    subscription.AdminId = s.AdminId;
                    subscription.SubscriptionId = s.SubscriptionId;
                    subscription.PlanName = s.PlanName;
                    subscription.SubscriptionName = s.SubscriptionName;
                    subscriptions.Add(subscription);
                }
            }
            return subscriptions;
        }

        /// <summary>
        /// Joins the configured invoice CSV columns with ", ", with no separator after the last
        /// one. An entry containing a colon contributes only the text after its first colon; for
        /// example, entries "Id:Invoice No" and "Total" give "Invoice No, Total". An entry "a:b:c"
        /// contributes only "b". An empty configuration returns an empty string.
        /// </summary>
        public string GetInvoiceCsvColumnsName()
        {
            using (var repo = this._repositoryFactory.Create())
            {
                var columnNames = string.Empty;
                var invoiceCsvColumnOrder = repo.GetCsvColumnOrderForInvoice().ToList();
                for (var index = 0; index < invoiceCsvColumnOrder.Count(); index++)
                {
                    if (invoiceCsvColumnOrder[index].Contains(":"))
                    {
                        var splitColumnNames = invoiceCsvColumnOrder[index].Split(':');
                        columnNames += splitColumnNames[1];
                    }
                    else
                    {
                        columnNames += invoiceCsvColumnOrder[index];
                    }
                    columnNames += index < invoiceCsvColumnOrder.Count() - 1 ? ", " : string.Empty;
                }
                return columnNames;
            }
        }

        /// <summary>
        /// Merges the given properties into the subscription's stored properties, then saves once.
        /// Input keys are trimmed and compared exactly with stored keys. A value of "NULL" in any
        /// letter case deletes an existing key and is ignored for a new key. A null value throws on
        /// the Equals call.
        /// </summary>
        public void AddSubscriptionProperties(SubscriptionPropertiesIn input)
        {
            using (var repo = this._repositoryFactory.Create())
            {
                IEnumerable<ISubscriptionPropertiesData> existingProperties = repo.GetSubscriptionProperties(input.SubscriptionId);

                var existingPropertyKeys = existingProperties.Select(ep => ep.Key).ToList();
                var addedPropertyKeys = new List<string>();

                foreach (var item in input.CustomSubscriptionProperties)
                {
                    var propertyKey = item.Key.Trim();
                    // Matching existing properties are changed on the loaded entity, and that
                    // change is persisted by the SaveChanges after the loop.
                    if (existingPropertyKeys.Contains(propertyKey))
                    {
                        var modifiedProperty = existingProperties
                            .FirstOrDefault(ep => ep.Key == propertyKey 
                                && ep.SubscriptionId == input.SubscriptionId);

                        if (item.Value.Equals("NULL", StringComparison.InvariantCultureIgnoreCase))
                        {
                            repo.DeleteSubscriptionProperty(modifiedProperty);
                        }
                        else
                        {
                            modifiedProperty.Value = item.Value;
                        }
                    }
                    else
                    {
                        var isValueNull = item.Value.Equals("NULL", StringComparison.InvariantCultureIgnoreCase);
                        // Keys that become the same after trimming, such as "Tier" and "Tier ",
                        // would otherwise insert two rows; only the first one seen is added.
                        var isKeyAlreadyAddedInBatch = addedPropertyKeys.Contains(propertyKey);
                        if (!isValueNull && !isKeyAlreadyAddedInBatch)
                        {
                            repo.AddSubscriptionProperties(input.SubscriptionId, 
                                                                    propertyKey, item.Value, 
                                                                    DateTime.UtcNow);
                            addedPropertyKeys.Add(propertyKey);
                        }
                    }
                }
                repo.SaveChanges();
                
                // Checks the untrimmed input key, so only an exact "VacService" key triggers the
                // quota notification. The notification runs after the save, and for a "NULL" value
                // as well.
                if (input.CustomSubscriptionProperties.ContainsKey("VacService"))
                {
                    var licenseEmailNotificationHelper = new LicenseEmailNotificationHelper(repo);
                    licenseEmailNotificationHelper.SendEmailNotificationForConsumedQuota("MaxVACSubscriptions", null);
                }
            }
        }

        /// <summary>
        /// Adds the three fixed names "selbelix-billing", "Tax" and "UserCredits" to the list
        /// returned by the repository, only when line items are grouped per RP.
        /// </summary>
        public List<string> GetProviderNames()
        {
            using (var repo = _repositoryFactory.Create())
            {
                var providers = repo.GetProviderNames();
                if (_isInvoiceLineItemsGroupedPerRP)
                {
                    providers.AddRange(new List<string>{"selbelix-billing", "Tax", "UserCredits"});
                }
                return providers;
            }
        }

        /// <summary>
        /// Passes the count straight through from the repository.
        /// </summary>
        public int GetVacSubscriptionsCount()
        {
            using (var repo = _repositoryFactory.Create())
            {
                return repo.GetVacSubscriptionsCount();
            }
        }
    }
}
