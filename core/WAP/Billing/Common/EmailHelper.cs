/*
 * Billing e-mails are composed here and queued, not sent directly. Most public Send… methods pass
 * a subject and plain-text lines to the private Send, which HTML-encodes each line, joins them
 * with line breaks, appends the tenant portal link and hands the body to SendMail. SendMail writes
 * one Pending item to the repository's dispatch queue. SendSignupNotificationMessage and
 * SendInvoiceNotification call SendMail themselves. ShouldSendEmail and ShouldSendEmailToUser
 * decide from subscription properties whether a subscription or user gets mail. None of the
 * composing methods calls them, so that check is a separate step. The static validators need no
 * instance.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// Billing e-mails: each message is composed here and put on the billing e-mail dispatch
    /// queue (sent later by the dispatch processor) from the SMTP user, with the admin addresses
    /// in BCC. Subscriptions whose plan setting "ShouldSendEmail" is false get no e-mail.
    /// </summary>
    public class EmailHelper
    {
        /// <summary>
        /// The settings give the sender, the admin address list (BCC on every queued mail and
        /// recipient of the admin alerts) and the portal URL. The repository is read for
        /// subscription properties and written for the dispatch queue.
        /// </summary>
        private readonly NotificationsSettings notificationsSettings;
        private readonly CoreSettings coreSettings;
        private readonly ISelbeLixBillingRepository repo;

        public EmailHelper(NotificationsSettings notificationsSettings, CoreSettings coreSettings, ISelbeLixBillingRepository repo)
        {
            this.notificationsSettings = notificationsSettings;
            this.coreSettings = coreSettings;
            this.repo = repo;
        }

        /// <summary>
        /// Returns true only when the trimmed input is a bare address that MailAddress parses back
        /// unchanged.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }
            try
            {
                return new MailAddress(email.Trim()).Address == email.Trim();
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// canBeEmpty decides only the null, empty or whitespace case.
        /// </summary>
        public static bool IsValidEmailsCSV(string emails, bool canBeEmpty)
        {
            if (string.IsNullOrWhiteSpace(emails))
            {
                return canBeEmpty;
            }
            return emails.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).All(IsValidEmail);
        }

        public bool ShouldSendEmail(string subscriptionId, string userId = null)
        {
            // With no subscription: no user means true, otherwise the user-level rule decides.
            if (string.IsNullOrEmpty(subscriptionId))
            {
                return string.IsNullOrEmpty(userId) || ShouldSendEmailToUser(userId);
            }
            // Only the first matching ShouldSendEmail property is read.
            var setting = repo.GetSubscriptionProperties(s => s.SubscriptionId == subscriptionId && s.Key == PlanSettingsConstants.ShouldSendEmail).FirstOrDefault();
            // Mail is blocked only by a value bool.TryParse reads as false. For example "False"
            // gives false, while a missing property or "no" (unparsable) gives true.
            return setting == null || !bool.TryParse(setting.Value, out bool send) || send;
        }

        public bool ShouldSendEmailToUser(string userId)
        {
            // The user's subscriptions are those whose AdminId equals userId.
            var subscriptionIds = repo.GetSubscriptions(s => s.AdminId == userId).Select(s => s.SubscriptionId).ToList();
            // A user with no subscriptions gets mail. Otherwise one subscription that allows mail
            // is enough. The two methods call each other, and the recursion stops: a non-empty id
            // never calls back, and an empty id with no user returns true.
            return subscriptionIds.Count == 0 || subscriptionIds.Any(id => ShouldSendEmail(id));
        }

        /// <summary>
        /// The body goes out as text/html, so callers of this method must pass HTML-safe text. The
        /// item is created Pending with a UTC timestamp.
        /// </summary>
        public void SendMail(string to, string subject, string body, string cc, byte[] attachments, string attachmentFileName)
        {
            repo.AddItemToEmailDispatchQueue(new EmailDispatchQueueItem
            {
                From = notificationsSettings.SMTPUser,
                To = to,
                CC = cc,
                BCC = notificationsSettings.AdminEmailIds,
                Subject = subject,
                EmailBody = body,
                ContentType = "text/html",
                Attachments = attachments,
                AttachmentsFileName = attachmentFileName,
                Status = DispatchStatus.Pending,
                CreatedTimestamp = DateTime.UtcNow
            });
        }

        private void Send(string to, string cc, string subject, params string[] lines)
        {
            // Lines are encoded before joining, so names and other values cannot add markup. The
            // <br/> tags and portal anchor are added afterwards and stay markup. An empty line
            // still adds a break; for example, a null subscription in SendInvoicePaidEmailMessage
            // ends the body with an extra break.
            SendMail(to, subject, string.Join("<br/>", lines.Select(WebUtility.HtmlEncode)) + PortalLine(), cc, null, null);
        }

        private string PortalLine()
        {
            // Without a portal URL nothing is appended. Otherwise the URL is encoded and used as
            // both link target and link text.
            return string.IsNullOrEmpty(notificationsSettings.TenantPortalUrl)
                ? string.Empty
                : string.Format("<br/><br/><a href=\"{0}\">{0}</a>", WebUtility.HtmlEncode(notificationsSettings.TenantPortalUrl));
        }

        public void SendWelcomeEmailMessage(string email, string password, string ccEmails, bool shouldForwardEmailToAdminOnly = false)
        {
            // When forwarding to admins only, the admin list is both To and BCC.
            string to = shouldForwardEmailToAdminOnly ? notificationsSettings.AdminEmailIds : email;
            Send(to, ccEmails, "Welcome", "Your account has been created.", "User name: " + email, "Password: " + password);
        }

        public void SendSignupNotificationMessage(ITenantBasicProfile userProfile, string userNotification, UserProfileSettings userProfileSettings)
        {
            // userNotification is used unencoded, so it is taken as HTML. The user id serves as
            // the address.
            SendMail(userProfile.UserId, "Sign-up request at " + userProfileSettings.CompanyName, userNotification + PortalLine(), null, null, null);
        }

        public void SendUserSignUpRequestNotificationEmailMessage(ITenantBasicProfile userProfile, ICountryData country, string paymentOption, UserProfileSettings userProfileSettings)
        {
            // Empty address parts and a null country are left out. For example, "1 Main St", a
            // null second line and "Paris" give "1 Main St, Paris".
            Send(notificationsSettings.AdminEmailIds, null, "New sign-up request: " + userProfile.UserId,
                "User: " + userProfile.UserId,
                "Name: " + userProfile.BillingFirstName + " " + userProfile.BillingLastName,
                "Company: " + userProfile.BillingCompany,
                "Address: " + string.Join(", ", new[] { userProfile.BillingAddress1, userProfile.BillingAddress2, userProfile.BillingCity,
                    userProfile.BillingState, userProfile.BillingPostalCode, country?.Name }.Where(p => !string.IsNullOrEmpty(p))),
                "Phone: " + userProfile.BillingPhoneNumber,
                "Payment option: " + paymentOption);
        }

        public void SendInvoicePaidEmailMessage(string userId, string subscriptionId, string amount, string invoiceStart, string invoiceEnd, string companyName, string ccEmails)
        {
            // An empty or null companyName leaves the subject as "Invoice paid".
            Send(userId, ccEmails, "Invoice paid" + (string.IsNullOrEmpty(companyName) ? string.Empty : " - " + companyName),
                "Thank you for your payment of " + amount + ".",
                "Invoice period: " + invoiceStart + " to " + invoiceEnd,
                subscriptionId == null ? string.Empty : "Subscription: " + subscriptionId);
        }

        public void SendInvoiceNotification(string userId, DateTime invoiceStartTime, byte[] invoicePdf)
        {
            // Month and year names follow the current culture. The attachment name ("Invoice_"
            // plus the start date as yyyy-MM-dd, ".pdf") is set only when a PDF is given.
            SendMail(userId, "Your invoice for " + invoiceStartTime.ToString("MMMM yyyy"),
                "Your invoice for the period starting " + invoiceStartTime.ToString("yyyy-MM-dd") + " is attached." + PortalLine(),
                null, invoicePdf, invoicePdf == null ? null : string.Format("Invoice_{0:yyyy-MM-dd}.pdf", invoiceStartTime));
        }

        public void SendNewSubscriptionEmailMessage(string adminId, string planName, string subscriptionId, string subscriptionName, string state, string ccEmails = null, bool shouldForwardEmailToAdminOnly = false)
        {
            Send(shouldForwardEmailToAdminOnly ? notificationsSettings.AdminEmailIds : adminId, ccEmails, "New subscription: " + subscriptionName,
                "Subscription: " + subscriptionName + " (" + subscriptionId + ")", "Plan: " + planName, "State: " + state);
        }

        public void SendDeleteSubscriptionEmailMessage(string adminId, string planName, string subscriptionId, string subscriptionName, string state, string ccEmails)
        {
            Send(adminId, ccEmails, "Subscription deleted: " + subscriptionName,
                "Subscription: " + subscriptionName + " (" + subscriptionId + ")", "Plan: " + planName, "State: " + state);
        }

        public void SendSuspendedSubscriptionEmailMessage(string adminId, string subscriptionId, string subscriptionName, string ccEmails)
        {
            Send(adminId, ccEmails, "Subscription suspended: " + subscriptionName, "Subscription " + subscriptionName + " (" + subscriptionId + ") has been suspended.");
        }

        public void SendSubscriptionExpiryWarningEmailMessage(SubscriptionExpirationMailParams mailParams)
        {
            SendExpiration(mailParams, "Subscription expiring: ", "will expire on ");
        }

        public void SendSubscriptionDeletionWarningEmailMessage(SubscriptionExpirationMailParams mailParams)
        {
            SendExpiration(mailParams, "Subscription to be deleted: ", "will be deleted on ");
        }

        public void SendSubscriptionAutoRenewdEmailMessage(SubscriptionExpirationMailParams mailParams)
        {
            SendExpiration(mailParams, "Subscription renewed: ", "has been renewed until ");
        }

        /// <summary>
        /// Shared by the expiry, deletion and renewal notices, which differ only in subject and
        /// verb phrase.
        /// </summary>
        private void SendExpiration(SubscriptionExpirationMailParams p, string subject, string what)
        {
            Send(p.AdminId, p.CCMailIds, subject + p.SubscriptionName,
                "Subscription " + p.SubscriptionName + " (" + p.SubscriptionId + ") " + what + p.ExpiryOrDeletionDate + ".", "Plan: " + p.PlanName, "State: " + p.State);
        }

        public void SendNewAddOnSubscriptionEmailMessage(string adminId, string subscriptionId, string subscriptionName, string addOnName, string addOnInstanceId, string addOnId)
        {
            Send(adminId, null, "Add-on added: " + addOnName, "Add-on " + addOnName + " (" + addOnId + ", instance " + addOnInstanceId + ") was added to subscription " + subscriptionName + " (" + subscriptionId + ").");
        }

        public void SendAddOnDeletionEmailMessage(string adminId, string subscriptionId, string subscriptionName, string addOnName, string addOnInstanceId, string addOnId)
        {
            Send(adminId, null, "Add-on removed: " + addOnName, "Add-on " + addOnName + " (" + addOnId + ", instance " + addOnInstanceId + ") was removed from subscription " + subscriptionName + " (" + subscriptionId + ").");
        }

        public void SendMaxRetryOfAddOnAlert(string adminId, string subscriptionId, string subscriptionName, string addOnName)
        {
            // Sent to the admin list; the subscription's admin appears only in the text.
            Send(notificationsSettings.AdminEmailIds, null, "Add-on request failed: " + addOnName,
                "The add-on " + addOnName + " for subscription " + subscriptionName + " (" + subscriptionId + ") of " + adminId + " failed after the maximum number of retries.");
        }

        public void SendVacTenantCreationEmailMessage(string adminId, string subscriptionId, string vacTenantName, string password, bool shouldSendVacCredentials)
        {
            // When shouldSendVacCredentials is true the mail, password included, goes to the admin
            // list; otherwise it goes to adminId.
            Send(shouldSendVacCredentials ? notificationsSettings.AdminEmailIds : adminId, null, "Backup tenant created: " + vacTenantName,
                "The backup tenant " + vacTenantName + " was created for subscription " + subscriptionId + ".", "Password: " + password);
        }

        public void SendVacTenantDeletedEmailMessage(string adminId, string subscriptionId, string vacTenantName)
        {
            Send(adminId, null, "Backup tenant deleted: " + vacTenantName, "The backup tenant " + vacTenantName + " of subscription " + subscriptionId + " was deleted.");
        }

        public void SendDeletedVacSubscriptionEmailMessage(string adminId, string subscriptionId, string vacTenantName)
        {
            Send(adminId, null, "Backup subscription deleted: " + subscriptionId, "Subscription " + subscriptionId + " with backup tenant " + vacTenantName + " was deleted.");
        }

        public void SendUpdatedVacTenantQuotaEmailNotification(string adminId, string subscriptionId, string subscriptionName, string addOnId, string addOnName,
            string vacTenantName, string quotaInGB, string bandwidth, string isWanEnabled, string wanName)
        {
            Send(adminId, null, "Backup tenant quota updated: " + vacTenantName,
                "Subscription: " + subscriptionName + " (" + subscriptionId + ")", "Add-on: " + addOnName + " (" + addOnId + ")",
                "Storage quota (GB): " + quotaInGB, "Bandwidth: " + bandwidth, "WAN accelerator: " + isWanEnabled + " " + wanName);
        }

        public void SendLicenseQuotaConsumptionNotification(string quotaName, double quotaValue, int consumed)
        {
            // quotaValue and consumed appear in their default numeric text forms.
            Send(notificationsSettings.AdminEmailIds, null, "Licence quota used up: " + quotaName,
                "The licence quota " + quotaName + " is used up (" + consumed + " of " + quotaValue + ").");
        }

        public void SendLicenseExpiredNotification()
        {
            Send(notificationsSettings.AdminEmailIds, null, "Licence expired", "The billing licence has expired.");
        }

        public void SendPriorLicenseExpireNotification(int expiryDays)
        {
            Send(notificationsSettings.AdminEmailIds, null, "Licence expires in " + expiryDays + " days", "The billing licence expires in " + expiryDays + " days.");
        }
    }
}
