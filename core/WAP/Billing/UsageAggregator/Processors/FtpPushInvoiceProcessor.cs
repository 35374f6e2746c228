/*
 * Pushes approved billing invoices to an FTP or SFTP server as CSV files, one file per grouping
 * key taken from each invoice's start time. DoProcessing reads a date window from settings and can
 * auto-approve pending invoices first. It then picks the per-subscription or per-user path, using
 * a flag that AutoApproveInvoices sets from an app setting. Each path loads Approved invoices in
 * the window, drops negative totals (and zero totals unless enabled), maps them to output rows and
 * hands them to BulkProcessInvoices. Each group is marked ProcessingStarted and saved, uploaded,
 * then marked ProcessingComplete, or Error if the group fails.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    /// <summary>
    /// Every repository context used here comes from RepoFactory, which is the factory passed to
    /// the base constructor; each DoProcessing call is one full pass.
    /// </summary>
    internal class FtpPushInvoiceProcessor : AggregatorBase
    {
        // Private members.
        private readonly FtpPushInvoiceSettings _settings;
        /// <summary>
        /// _settings and _ftpPushSettings both reference the same settings object given to the
        /// constructor; the code reads through _ftpPushSettings.
        /// </summary>
        private readonly FtpPushInvoiceSettings _ftpPushSettings;
        /// <summary>
        /// Read only for its LogLevel, which gates the debug copies of the file content in SendFtp.
        /// </summary>
        private readonly CoreSettings _coreSettings;

        /// <summary>
        /// These three switches are parsed once in the constructor, so a changed settings value
        /// needs a new processor instance to take effect.
        /// </summary>
        private readonly bool isEnabled;
        private readonly bool isAutoApproveInvoices;
        private readonly bool isDispatchInvoicesWithZeroAmount;

        /// <summary>
        /// Set only in AutoApproveInvoices from the InvoiceMonthlyDataGenerator app setting; when
        /// auto-approve is off it keeps its default false and DoProcessing takes the per-user path.
        /// </summary>
        private bool isInvoiceGeneretedPersubscription;

        /// <summary>
        ///     This is to ensure we bother only after 7 mins to check
        ///     if there are items to be processed.
        /// </summary>
        DateTime noApprovedInvoicesLastInfoRaisedTime = DateTime.MinValue;


        /// <summary>
        /// Source name passed to every Log call in this class, including the static error helpers.
        /// </summary>
        public static readonly string LogSourceName =
            "FtpPushInvoiceProcessor";

        #region .ctor

        /// <summary>
        /// The boolean switches are parsed here with false passed as the fallback to TryParseBool.
        /// </summary>
        public FtpPushInvoiceProcessor(FtpPushInvoiceSettings ftpPushSettings, CoreSettings coreSettings,
            string instanceIdentifier, IStateManager stateManager,
            IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(ftpPushSettings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = ftpPushSettings;
            _ftpPushSettings = ftpPushSettings;
            _coreSettings = coreSettings;

            isEnabled = ftpPushSettings.Enabled.TryParseBool(false);
            isAutoApproveInvoices = ftpPushSettings.IsAutoApproveInvoices.TryParseBool(false);
            isDispatchInvoicesWithZeroAmount = ftpPushSettings.IsDispatchInvoicesWithZeroAmount.TryParseBool(false);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true on every path, including when processing is disabled or nothing was sent.
        /// </summary>
        internal async override Task<bool> DoProcessing()
        {
            // The window defaults to a fixed start date in the code through the current UTC time;
            // each bound is replaced only when its setting parses with DateTime.TryParse, so a
            // blank or malformed value keeps the default.
            var fromDate = new DateTime(2012, 01, 01);
            var toDate = DateTime.UtcNow;
            DateTime parsedDate;
            if (DateTime.TryParse(_ftpPushSettings.ProcessFromDate, out parsedDate)) fromDate = parsedDate;
            if (DateTime.TryParse(_ftpPushSettings.ProcessToDate, out parsedDate)) toDate = parsedDate;

            // A disabled processor does nothing beyond parsing the dates above.
            if (!isEnabled)
            {
                return await Task.FromResult(true);
            }

            //Auto approve invoices
            if (isAutoApproveInvoices)
            {
                // Must run before the branch below because it is what sets
                // isInvoiceGeneretedPersubscription.
                AutoApproveInvoices();
            }
            if (isInvoiceGeneretedPersubscription)
            {
                await ProcessInvoicesPerSubscriptionAsync(fromDate, toDate);
            }
            else
            {
                await ProcessInvoicesPerUserAsync(fromDate, toDate);
            }

            return await Task.FromResult( true);
        }

        /// <summary>
        /// Selects Approved invoices whose start and end both fall inside the window, so an invoice
        /// that crosses either bound is skipped. This context also feeds the mapper and the
        /// column-order lookup, while status updates go through a separate context opened in
        /// ProcessInvoices.
        /// </summary>
        async Task ProcessInvoicesPerSubscriptionAsync(DateTime startFromDate, DateTime endDate)
        {
            using (ISelbeLixBillingRepository context = RepoFactory.Create())
            {


                var repository = new BillingInvoicesRepository(context);
                List<IBillingInvoiceData> toSendInvoices = new List<IBillingInvoiceData>();
                // The existence check avoids the load when nothing matches; its predicate must
                // stay identical to the one passed to GetBillingInvoices below.
                if (context.IsAnyBillingInvoices(i => i.ProcessingToFtpServerStatus == InvoiceProcessingStatusEnum.Approved
                                                    && i.InvoiceStartTime >= startFromDate && i.InvoiceEndTime <= endDate))
                {
                    var invoices = repository
                        .GetBillingInvoices(i => i.ProcessingToFtpServerStatus == InvoiceProcessingStatusEnum.Approved
                                                    && i.InvoiceStartTime >= startFromDate && i.InvoiceEndTime <= endDate)
                        .ToList();


                    // Keeps an invoice when zero-amount dispatch is on or its total is positive.
                    // With totals 0, 12.5 and -3 and the switch off, only 12.5 survives; with it
                    // on all three pass here and the next steps drop -3.
                    toSendInvoices = invoices.Where(i => isDispatchInvoicesWithZeroAmount || i.GetCurrentInvoiceTotal() > 0).ToList();

                    // Because the filter above already removes negatives when zero-amount dispatch
                    // is off, this warning fires only when that switch is on.
                    foreach (var invoice in toSendInvoices.Where(i => i.GetCurrentInvoiceTotal() < 0).ToList())
                    {
                        Log.WriteWarning(LogSourceName, $"FtpPushInvoiceProcessor: ERROR: Negative Invoice ammount, NOT Sending it. Invoice Id: {invoice.Id}. AccountUserId: {invoice.AccountUserId}. SubscriptionId: {invoice.SubscriptionId}");
                    }

                    toSendInvoices = toSendInvoices.Where(i => i.GetCurrentInvoiceTotal() >= 0).ToList();




                }
                // The empty-result message is throttled through
                // noApprovedInvoicesLastInfoRaisedTime, which both paths share. If the last
                // message was five minutes ago, nothing is logged and the timestamp stays; at
                // seven minutes or more it logs (debug builds only) and the timestamp resets to
                // now in any build.
                if (toSendInvoices.Count == 0)
                {
                    int moduleCheckTaskEveryMins = 7;
                    if (noApprovedInvoicesLastInfoRaisedTime == DateTime.MinValue
                            || (DateTime.UtcNow - noApprovedInvoicesLastInfoRaisedTime >= TimeSpan.FromMinutes(moduleCheckTaskEveryMins))
                        )
                    {
                        if (BillingBuildConfigurationHelper.IsDebug())
                        {
                            Log.WriteInfo(LogSourceName, $"FtpPushInvoiceProcessor: No Invoices found to dispatch for past {DateTime.UtcNow - noApprovedInvoicesLastInfoRaisedTime} time.");
                        }

                        noApprovedInvoicesLastInfoRaisedTime = DateTime.UtcNow;
                    }

                    await Task.FromResult(false);
                }

                if (BillingBuildConfigurationHelper.IsDebug())
                {
                    Log.WriteInfo(LogSourceName, $"FtpPushInvoiceProcessor: Fetched {toSendInvoices.Count} Invoices to dispatch.");
                }

                // The previous-balance and late-payment-fee switch is read from the invoice app
                // settings on every pass and handed to the mapper.
                var isPreviousBalanceAndLatePaymentFeeApplicable =
                    repository.GetInvoiceAppSetting("IsPreviousBalanceAndLatePaymentFeeApplicable").TryParseBool(false);

                var listToProcess = SubscriptionInvoiceOutMapper.MapToListOfInvoiceOut(toSendInvoices,
                    isPreviousBalanceAndLatePaymentFeeApplicable, context);

                // Subscription rows go in the first argument and null in the second, so only the
                // subscription branch of BulkProcessInvoices runs.
                BulkProcessInvoices(listToProcess, null, context);
            }





        }
        /// <summary>
        /// Mirrors the per-subscription path over user invoices, with the same Approved status,
        /// date window, filtering and shared throttle timestamp; totals come from
        /// GetCurrentUserInvoiceTotal and rows from UserInvoiceOutMapper.
        /// </summary>
        async Task ProcessInvoicesPerUserAsync(DateTime startFromDate, DateTime endDate)
        {
            using (ISelbeLixBillingRepository context = RepoFactory.Create())
            {
                var userInvoicesRepo = new BillingUserInvoicesRepository(context);
                List<IBillingUserInvoiceData> toSendInvoices = new List<IBillingUserInvoiceData>();
                if (userInvoicesRepo.IsAnyBillingUserInvoices(i => i.ProcessingToFtpServerStatus == InvoiceProcessingStatusEnum.Approved
                                                    && i.InvoiceStartTime >= startFromDate && i.InvoiceEndTime <= endDate))
                {
                    var invoices = userInvoicesRepo
                        .GetBillingUserInvoices(i => i.ProcessingToFtpServerStatus == InvoiceProcessingStatusEnum.Approved
                                                    && i.InvoiceStartTime >= startFromDate && i.InvoiceEndTime <= endDate)
                        .ToList();


                    // As in the subscription path, negatives reach the warning below only when
                    // zero-amount dispatch is on.
                    toSendInvoices = invoices.Where(i => isDispatchInvoicesWithZeroAmount || i.GetCurrentUserInvoiceTotal() > 0).ToList();

                    foreach (var invoice in toSendInvoices.Where(i => i.GetCurrentUserInvoiceTotal() < 0).ToList())
                    {
                        Log.WriteWarning(LogSourceName, $"FtpPushInvoiceProcessor: ERROR: Negative Invoice ammount, NOT Sending it. User Invoice Id: {invoice.Id}. AccountUserId: {invoice.AccountUserId}.");
                    }

                    toSendInvoices = toSendInvoices.Where(i => i.GetCurrentUserInvoiceTotal() >= 0).ToList();




                }
                if (toSendInvoices.Count == 0)
                {
                    int moduleCheckTaskEveryMins = 7;
                    if (noApprovedInvoicesLastInfoRaisedTime == DateTime.MinValue
                            || (DateTime.UtcNow - noApprovedInvoicesLastInfoRaisedTime >= TimeSpan.FromMinutes(moduleCheckTaskEveryMins))
                        )
                    {
                        if (BillingBuildConfigurationHelper.IsDebug())
                        {
                            Log.WriteInfo(LogSourceName, $"FtpPushInvoiceProcessor: No Invoices found to dispatch for past {DateTime.UtcNow - noApprovedInvoicesLastInfoRaisedTime} time.");
                        }

                        noApprovedInvoicesLastInfoRaisedTime = DateTime.UtcNow;
                    }

                    await Task.FromResult(false);
                }

                if (BillingBuildConfigurationHelper.IsDebug())
                {
                    Log.WriteInfo(LogSourceName, $"FtpPushInvoiceProcessor: Fetched {toSendInvoices.Count} Invoices to dispatch.");
                }

                var isPreviousBalanceAndLatePaymentFeeApplicable =
                    userInvoicesRepo.GetInvoiceAppSetting("IsPreviousBalanceAndLatePaymentFeeApplicable").TryParseBool(false);

                var listToProcess = UserInvoiceOutMapper.MapToListOfUserInvoiceOut(toSendInvoices,
                    isPreviousBalanceAndLatePaymentFeeApplicable, context);

                // User rows go in the second argument, so only the user branch of
                // BulkProcessInvoices runs.
                BulkProcessInvoices(null, listToProcess, context);
            }





        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The table is chosen by the InvoiceMonthlyDataGenerator setting in the InvoiceGeneration
        /// group: an exact, case-sensitive "Subscription" selects subscription invoices, anything
        /// else user invoices. Every invoice not yet ProcessingComplete becomes Approved, including
        /// ones left in Error or ProcessingStarted, so they are sent again on this pass. Any
        /// exception is logged and rethrown, aborting DoProcessing.
        /// </summary>
        void AutoApproveInvoices()
        {
            try
            {
                using (var context = RepoFactory.Create())
                {
                    var monthlyDataGeneratorSetting = context.GetAppSetting("InvoiceMonthlyDataGenerator", "InvoiceGeneration").Value;
                    isInvoiceGeneretedPersubscription = monthlyDataGeneratorSetting.Equals("Subscription");

                    if (isInvoiceGeneretedPersubscription)
                    {
                        var repository = new BillingInvoicesRepository(context);
                        var invoicesToApprove = repository.GetBillingInvoices(i => i.ProcessingToFtpServerStatus != InvoiceProcessingStatusEnum.ProcessingComplete)
                            .ToList();
                        // Returning here skips SaveChanges, which has nothing to commit.
                        if (invoicesToApprove.Count == 0)
                        {
                            return;
                        }

                        if (BillingBuildConfigurationHelper.IsDebug())
                        {
                            Log.WriteInfo(LogSourceName, $"FtpPushInvoiceProcessor: {invoicesToApprove.Count} Invoices to be auto approved.");
                        }

                        foreach (var invoice in invoicesToApprove)
                        {
                            invoice.ProcessingToFtpServerStatus = InvoiceProcessingStatusEnum.Approved;
                        }
                    }
                    else
                    {
                        var repository = new BillingUserInvoicesRepository(context);
                        var invoicesToApprove = repository.GetBillingUserInvoices(i => i.ProcessingToFtpServerStatus != InvoiceProcessingStatusEnum.ProcessingComplete)
                            .ToList();
                        if (invoicesToApprove.Count == 0)
                        {
                            return;
                        }

                        if (BillingBuildConfigurationHelper.IsDebug())
                        {
                            Log.WriteInfo(LogSourceName, $"FtpPushInvoiceProcessor: {invoicesToApprove.Count} Invoices to be auto approved.");
                        }

                        foreach (var userInvoice in invoicesToApprove)
                        {
                            userInvoice.ProcessingToFtpServerStatus = InvoiceProcessingStatusEnum.Approved;
                        }
                    }
                    // A single save commits every status change made in the chosen branch.
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName,
                    "Exception while auto-approving Invoices.\nException: " + ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// The CSV column order is read once and shared by both branches. Each branch runs only
        /// when its list has items, and the public instance properties of the matching output type
        /// supply the values the CSV helper lays out in that order.
        /// </summary>
        private void BulkProcessInvoices(List<BillingInvoiceOut> invoicesToprocess, List<BillingUserInvoiceOut> userInvoiceToProcess,
            ISelbeLixBillingRepository context)
        {
            var colOrder = context.GetCsvColumnOrderForInvoice().ToList();
            if (!invoicesToprocess.IsNullOrEmpty())
            {
                var props = typeof(BillingInvoiceOut).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
                this.ProcessInvoices(invoicesToprocess, colOrder, props);
            }
            if (!userInvoiceToProcess.IsNullOrEmpty())
            {
                var props = typeof(BillingUserInvoiceOut).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
                this.ProcessUserInvoices(userInvoiceToProcess, colOrder, props);
            }
        }
        /// <summary>
        /// Opens its own context, so status changes here are saved independently of the caller's
        /// context. Invoices are grouped by the value GetDateTimeAtThisMonth returns for their
        /// start time; each group becomes one CSV file and one upload, and a failure stays within
        /// its group.
        /// </summary>
        void ProcessInvoices(List<BillingInvoiceOut> invoicesToprocess, List<string> colOrder, PropertyInfo[] props)
        {
            using (var context = RepoFactory.Create())
            {
                var repository = new BillingInvoicesRepository(context);
                foreach (var group in invoicesToprocess.GroupBy(i => i.InvoiceStartTime.GetDateTimeAtThisMonth()))
                {
                    try
                    {
                        Log.WriteInfo(LogSourceName,
                            $"FtpPushInvoiceProcessor: Start Processing Invoices for Month: '{group.Key}'. Count: '{group.Count()}'");
                        // The group key is the invoice cycle date used in the file name.
                        string fileName = GetFileName(group.Key);
                        var defaultCsvSettings = context.GetDefaultCsvSettings() ;
                        var content = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder, props, group, defaultCsvSettings);

                        foreach (var invoice in group)
                        {
                            // Each output row is matched back to its stored invoice by
                            // subscription id and start time; rows with no match are skipped.
                            var inv = repository
                            .GetBillingInvoices(i => i.SubscriptionId == invoice.Subscription_Id && i.InvoiceStartTime == invoice.InvoiceStartTime)
                            .FirstOrDefault();
                            if (inv != null)
                            {
                                inv.ProcessingToFtpServerStatus = InvoiceProcessingStatusEnum.ProcessingStarted;
                            }

                        }

                        // ProcessingStarted is saved before the upload, so an interruption between
                        // upload and completion leaves these invoices in ProcessingStarted rather
                        // than Approved.
                        context.SaveChanges();
                        SendFtp(fileName, content);

                        foreach (var invoice in group)
                        {
                            var inv = repository
                                .GetBillingInvoices(i => i.SubscriptionId == invoice.Subscription_Id && i.InvoiceStartTime == invoice.InvoiceStartTime)
                                .FirstOrDefault();
                            if (inv != null)
                            {
                                // Reached only after SendFtp returns without throwing.
                                inv.ProcessingToFtpServerStatus = InvoiceProcessingStatusEnum.ProcessingComplete;
                            }
                        }

                        context.SaveChanges();
                        Log.WriteInfo(LogSourceName,
                            $"FtpPushInvoiceProcessor: Completed Processing Invoices for Month: '{group.Key}'. Count: '{group.Count()}'");


                    }
                    catch (Exception ex)
                    {
                        // Fatal exceptions propagate and stop the run; any other is logged, every
                        // invoice in the group is marked Error with the exception message, and the
                        // loop moves on to the next group.
                        if (ex.IsFatal())
                        {
                            throw;
                        }
                        Log.WriteError(LogSourceName, "Exception while FTP Push of Invoices.\nException: " + ex.ToString());
                        foreach (var invoice in group)
                        {
                            UpdateInvoiceToError(new BillingInvoiceData(invoice), "Invoice Ftp Push Error: " + ex.Message, context);
                        }
                    }

                }




            }
        }
        /// <summary>
        /// Same flow as ProcessInvoices over user invoices, matching stored rows by account user id
        /// and start time instead of subscription id.
        /// </summary>
        void ProcessUserInvoices(List<BillingUserInvoiceOut> invoicesToprocess, List<string> colOrder, PropertyInfo[] props)
        {
            using (var context = RepoFactory.Create())
            {
                var repository = new BillingUserInvoicesRepository(context);
                foreach (var group in invoicesToprocess.GroupBy(i => i.InvoiceStartTime.GetDateTimeAtThisMonth()))
                {
                    try
                    {
                        Log.WriteInfo(LogSourceName,
                            $"FtpPushInvoiceProcessor: Start Processing Invoices for Month: '{group.Key}'. Count: '{group.Count()}'");
                        string fileName = GetFileName(group.Key);
                        var defaultCsvSettings = context.GetDefaultCsvSettings();
                        var content = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder, props, group, defaultCsvSettings);

                        foreach (var invoice in group)
                        {
                            var inv = repository
                            .GetBillingUserInvoices(i => i.AccountUserId == invoice.AccountUserId && i.InvoiceStartTime == invoice.InvoiceStartTime)
                            .FirstOrDefault();
                            if (inv != null)
                            {
                                inv.ProcessingToFtpServerStatus = InvoiceProcessingStatusEnum.ProcessingStarted;
                            }

                        }

                        context.SaveChanges();
                        SendFtp(fileName, content);

                        foreach (var invoice in group)
                        {
                            var inv = repository
                                .GetBillingUserInvoices(i => i.AccountUserId == invoice.AccountUserId && i.InvoiceStartTime == invoice.InvoiceStartTime)
                                .FirstOrDefault();
                            if (inv != null)
                            {
                                inv.ProcessingToFtpServerStatus = InvoiceProcessingStatusEnum.ProcessingComplete;
                            }
                        }

                        context.SaveChanges();
                        Log.WriteInfo(LogSourceName,
                            $"FtpPushInvoiceProcessor: Completed Processing Invoices for Month: '{group.Key}'. Count: '{group.Count()}'");


                    }
                    catch (Exception ex)
                    {
                        if (ex.IsFatal())
                        {
                            throw;
                        }
                        Log.WriteError(LogSourceName, "Exception while FTP Push of Invoices.\nException: " + ex.ToString());
                        foreach (var invoice in group)
                        {
                            UpdateUserInvoiceToError(new BillingUserInvoiceData(invoice), "Invoice Ftp Push Error: " + ex.Message, context);
                        }
                    }

                }




            }
        }

        /// <summary>
        /// Logs the message, sets the status to Error, appends the message through
        /// InvoiceProcessor.GetNewMessage and saves the given context, once per invoice.
        /// </summary>
        static void UpdateInvoiceToError(BillingInvoiceData invoice, String errorStr, ISelbeLixBillingRepository context)
        {
            Log.WriteError(LogSourceName, errorStr);
            invoice.ProcessingToFtpServerStatus = InvoiceProcessingStatusEnum.Error;
            invoice.Messages = InvoiceProcessor.GetNewMessage(invoice, errorStr);
            context.SaveChanges();
        }

        /// <summary>
        /// User-invoice counterpart of UpdateInvoiceToError, with the same steps.
        /// </summary>
        static void UpdateUserInvoiceToError(BillingUserInvoiceData invoice, String errorStr, ISelbeLixBillingRepository context)
        {
            Log.WriteError(LogSourceName, errorStr);
            invoice.ProcessingToFtpServerStatus = InvoiceProcessingStatusEnum.Error;
            invoice.Messages = InvoiceProcessor.GetNewMessage(invoice, errorStr);
            context.SaveChanges();
        }

        /// <summary>
        /// An FtpMode of exactly "SFTP" uses UploadSftpFile with port 22 by default; any other
        /// value, including empty, uses UploadFtpFile with port 21. A Port setting that parses as
        /// an integer replaces either default, so "2222" gives 2222 and "abc" keeps 22 or 21.
        /// Upload exceptions are not caught here and reach the per-group handler.
        /// </summary>
        private void SendFtp(string fileName, byte[] content)
        {
            // In debug builds with the core log level set to Debug, the content is passed to
            // WriteLogFile under FtpInvoices both before and after the send, prefixed Sending- and
            // Sent-.
            if (BillingBuildConfigurationHelper.IsDebug())
            {
                if (this._coreSettings.LogLevel == Common.LogLevel.Debug.ToString())
                {
                    Log.WriteInfo(LogSourceName, "FtpPushInvoiceProcessor: SendFtp Starting..");

                    WriteLogFile("Sending-"+ fileName, content, "FtpInvoices");
                }
            }


            if (this._ftpPushSettings.FtpMode == "SFTP")
            {
                int port = 22;
                int parsedPort;
                if (int.TryParse(_ftpPushSettings.Port, out parsedPort)) port = parsedPort;
                FtpHelper.UploadSftpFile(_ftpPushSettings.FtpServer, _ftpPushSettings.UserName, _ftpPushSettings.Password,
                        fileName, _ftpPushSettings.DestinationFolder, content, port);
            }
            else
            {
                int port = 21;
                int parsedPort;
                if (int.TryParse(_ftpPushSettings.Port, out parsedPort)) port = parsedPort;
                FtpHelper.UploadFtpFile(_ftpPushSettings.FtpServer, _ftpPushSettings.UserName, _ftpPushSettings.Password,
                        fileName, _ftpPushSettings.DestinationFolder, content, port);
            }

            if (BillingBuildConfigurationHelper.IsDebug())
            {
                if (this._coreSettings.LogLevel == Common.LogLevel.Debug.ToString())
                {
                    WriteLogFile("Sent-" + fileName, content, "FtpInvoices");

                    Log.WriteInfo(LogSourceName, "FtpPushInvoiceProcessor: SendFtp Completed.");
                }
            }
        }

        /// <summary>
        /// The InvoiceFileFormat setting is the template.
        /// </summary>
        string GetFileName(DateTime invoiceCycle)
        {
            return GetFileName(invoiceCycle, _ftpPushSettings.InvoiceFileFormat);
        }

        /// <summary>
        /// Every [InvoiceCycleDate:format] placeholder is replaced with the cycle date formatted by
        /// that .NET format string; other text is kept. "Inv_[InvoiceCycleDate:yyyyMM].csv" becomes
        /// "Inv_", six digits of year and month, then ".csv". A blank or whitespace template falls
        /// back to MonthlyInvoices_ with a yyyy-MM date and .csv.
        /// </summary>
        public static string GetFileName(DateTime invoiceCycle, string fileFormat)
        {
            string fileName;
            if (!string.IsNullOrWhiteSpace(fileFormat))
            {
                fileName = fileFormat;
                // The Format group captures everything up to the next closing bracket, so a format
                // string cannot itself contain one.
                var regEx = @"\[InvoiceCycleDate:(?<Format>[^\]]*)\]";

                foreach (Match currMatch in Regex.Matches(fileFormat, regEx))
                {
                    var group = currMatch.Groups["Format"];
                    // Replace swaps every occurrence of the matched text, so repeated identical
                    // placeholders are all handled on the first match.
                    fileName = fileName.Replace(currMatch.Value, invoiceCycle.ToString(group.Value));
                }
            }
            else
            {
                fileName = $"MonthlyInvoices_{invoiceCycle.ToString("yyyy-MM")}.csv";
            }
            return fileName;
        }



        #endregion
    }
}
