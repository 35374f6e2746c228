/*
 * Each run opens one repository and walks the queued e-mails it returns, skipping any already
 * marked Error. Each e-mail is sent through a new SmtpClient built from the notification settings.
 * A successful send marks the item Dispatched with a timestamp. Any exception marks it Error with
 * the message and logs a warning. In both cases the change is saved before the next item, so a
 * later failure does not lose an earlier status. Stopping the scheduler ends the walk after the
 * current item.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    /// <summary>
    /// Sends the e-mails waiting in the database's dispatch queue through the SMTP server of the
    /// notification settings and marks each Dispatched, or Error with the failure's message.
    /// </summary>
    internal class EmailDispatchQueueProcessor : BillingJobProcessorBase
    {
        private readonly NotificationsSettings _notificationSettings;

        public EmailDispatchQueueProcessor(EmailDispatchQueueProcessorSettings settings, NotificationsSettings notificationSettings,
            string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _notificationSettings = notificationSettings;
        }

        internal override Task<bool> DoProcessing()
        {
            var start = DateTime.UtcNow;
            var count = 0;
            using (var db = RepoFactory.Create())
            {
                // Items already in Error are filtered out here, so this loop never retries them.
                foreach (var item in db.GetItemsToDispatchFromEmailQueue().Where(i => i.Status != DispatchStatus.Error))
                {
                    if (scheduler.IsStopping)
                        break;
                    try
                    {
                        Send(item);
                        item.Status = DispatchStatus.Dispatched;
                        item.DispatchTimestamp = DateTime.UtcNow;
                        // Clearing the message means a Dispatched item never keeps an error from
                        // an earlier state.
                        item.DispatchErrorMessage = null;
                    }
                    catch (Exception e)
                    {
                        item.Status = DispatchStatus.Error;
                        item.DispatchErrorMessage = e.Message;
                        Log.WriteWarning(TypeName, "Email {0} to '{1}' not sent: {2}", item.Id, item.To, e.Message);
                    }
                    item.LastUpdatedTimestamp = DateTime.UtcNow;
                    // Saving after each item means a crash partway through still keeps the outcome
                    // of every item sent so far.
                    db.SaveChanges();
                    // The count includes failed sends as well as dispatched ones.
                    count++;
                }
            }
            LogRecordsProcessedInfo(count, DateTime.UtcNow - start);
            return Task.FromResult(false);
        }

        private void Send(INotificationQueueInfo item)
        {
            using (var message = new MailMessage())
            using (var smtp = new SmtpClient(_notificationSettings.SMTPHost, _notificationSettings.SMTPPort.TryParseInt(25)))
            {
                // An empty sender falls back to the SMTP user. A malformed address throws here and
                // takes the Error path.
                message.From = new MailAddress(string.IsNullOrWhiteSpace(item.From) ? _notificationSettings.SMTPUser : item.From);
                AddAddresses(message.To, item.To);
                // The additional recipients go to the same To list.
                AddAddresses(message.To, item.AdditionalTos);
                AddAddresses(message.CC, item.CC);
                AddAddresses(message.Bcc, item.BCC);
                AddAddresses(message.ReplyToList, item.ReplyTo);
                message.Subject = item.Subject;
                message.Body = item.EmailBody;
                // A missing content type counts as HTML. Any type containing "html" in any case is
                // HTML, and anything else, such as text/plain, is sent as plain text.
                message.IsBodyHtml = item.ContentType == null || item.ContentType.IndexOf("html", StringComparison.OrdinalIgnoreCase) >= 0;
                if (item.Attachments != null && item.Attachments.Length > 0)
                {
                    // All the attachment bytes become one attachment, named "attachment" when no
                    // file name is set.
                    message.Attachments.Add(new Attachment(new MemoryStream(item.Attachments), item.AttachmentsFileName ?? "attachment"));
                }

                smtp.EnableSsl = _notificationSettings.SMTPIsSSL.TryParseBool(false);
                // Credentials are set only when a user is configured.
                if (!string.IsNullOrWhiteSpace(_notificationSettings.SMTPUser))
                {
                    smtp.Credentials = new NetworkCredential(_notificationSettings.SMTPUser, _notificationSettings.SMTPPassword);
                }
                smtp.Send(message);
            }
        }

        /// <summary>
        /// Splits on commas and semicolons, drops empty pieces and trims each one, so "a; b,," adds
        /// two entries. An entry MailAddressCollection cannot parse throws, and the item is marked
        /// Error.
        /// </summary>
        private static void AddAddresses(MailAddressCollection addresses, string list)
        {
            if (string.IsNullOrWhiteSpace(list))
                return;
            foreach (var address in list.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                addresses.Add(address.Trim());
            }
        }
    }
}
