/*
 * Sends subscription-related emails. Each public method builds an EmailHelper from the
 * repository's app settings and asks it whether mail should go out for the subscription. Only if
 * it says yes does the method read what it needs from the repository and pass those fields to the
 * matching EmailHelper send method. A fresh helper and settings snapshot is built on every call,
 * so calls share no state. The VAC deletion paths also require a non-empty VacService subscription
 * property. The tenant-creation path reads a credentials flag, and the quota path resolves an
 * add-on name.
 */
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.DataContracts.VAC;
using SelbeLix.Billing.WAP.Settings;


namespace SelbeLix.Billing.WAP.Services
{
    internal class SubscriptionEmailNotificationHelper
    {
        /// <summary>
        /// Reads all app settings once into a list and wraps them in one SettingsReader, so
        /// CoreSettings and NotificationsSettings are built from the same snapshot; every public
        /// method starts here.
        /// </summary>
        private static SelbeLix.WAP.Billing.Common.EmailHelper GetEmailHelper(ISelbeLixBillingRepository repo)
        {
            var appSettings = repo.GetAppSettings().ToList();
            var reader = new SettingsReader(appSettings);
            var coreSettings = new CoreSettings(reader);
            EmailHelper emailHelper = new EmailHelper(new NotificationsSettings(reader), coreSettings, repo);
            return emailHelper;
        }

        public static void SendNewSubscriptionEmailNotification(string subscriptionId, ISelbeLixBillingRepository repo)
        {
			EmailHelper emailHelper = GetEmailHelper(repo);
            // ShouldSendEmail gets null as its second argument here and in every other method;
            // when it returns false, nothing is loaded and no email is sent.
            if(emailHelper.ShouldSendEmail(subscriptionId, null))
            {
                // The subscription is loaded only after the send check passes, so suppressed
                // notifications cost no lookup.
                ISubscriptionData subscriptionData = repo.GetSubscriptionById(subscriptionId);
				// Arguments are positional, so their order must match
				// SendNewSubscriptionEmailMessage's parameters; State is sent as its string form.
				emailHelper.SendNewSubscriptionEmailMessage(
					subscriptionData.AdminId,
				    subscriptionData.PlanName,
				    subscriptionData.SubscriptionId,
				    subscriptionData.SubscriptionName,
				    subscriptionData.State.ToString(),
				    null,
				    false
                    );
            }
        }

        public static void SendDeleteSubscriptionEmailNotification(string subscriptionId, ISelbeLixBillingRepository repo)
        {
			EmailHelper emailHelper = GetEmailHelper(repo);
            if(emailHelper.ShouldSendEmail(subscriptionId, null))
            {
                ISubscriptionData subscriptionData = repo.GetSubscriptionById(subscriptionId);
				emailHelper.SendDeleteSubscriptionEmailMessage(
					subscriptionData.AdminId,
				    subscriptionData.PlanName,
				    subscriptionData.SubscriptionId,
				    subscriptionData.SubscriptionName,
				    subscriptionData.State.ToString(),
				    null
                    );
            }
        }

        public static void SendDeletedVacSubscriptionEmailNotification(string subscriptionId, ISelbeLixBillingRepository repo)
        {
			EmailHelper emailHelper = GetEmailHelper(repo);
            if(emailHelper.ShouldSendEmail(subscriptionId, null))
            {
                // The tenant name is the Value of the subscription property keyed VacService; the
                // first match is used if several exist, and a missing property or null value
                // becomes an empty string.
                var vac = repo.GetSubscriptionProperties(s => s.SubscriptionId == subscriptionId && s.Key == "VacService").FirstOrDefault();
                var vacTenantName = vac?.Value ?? string.Empty;
                // With no tenant name there is nothing to report, so the subscription is not
                // loaded and no email is sent.
                if(!vacTenantName.IsNullOrEmpty())
                {
                    var subscriptionData = repo.GetSubscriptionById(subscriptionId);
                    emailHelper.SendDeletedVacSubscriptionEmailMessage(
                        subscriptionData.AdminId,
                        subscriptionData.SubscriptionId,
                        vacTenantName
                        );
                }
            }
        }

        public static void SendSuspendedSubscriptionEmailMessage(string subscriptionId, ISelbeLixBillingRepository repo)
        {
            EmailHelper emailHelper = GetEmailHelper(repo);
            if(emailHelper.ShouldSendEmail(subscriptionId, null))
            {
                ISubscriptionData subscriptionData = repo.GetSubscriptionById(subscriptionId);
                emailHelper.SendSuspendedSubscriptionEmailMessage(
                    subscriptionData.AdminId,
                    subscriptionData.SubscriptionId,
                    subscriptionData.SubscriptionName,
                    null
                    );
            }
        }

        public static void SendVacTenantCreationEmailNotification(string subscriptionId, string vacTenantName, string password, ISelbeLixBillingRepository repo)
        {
            EmailHelper emailHelper = GetEmailHelper(repo);
            if(emailHelper.ShouldSendEmail(subscriptionId, null))
            {
                ISubscriptionData subscriptionData = repo.GetSubscriptionById(subscriptionId);
                // A missing VacService/ShouldSendVacCredentialsToAdmin setting yields false
                // without parsing; otherwise its text is parsed with false passed as the fallback.
                var shouldSendVacCredentialsToAdmin = repo.GetAppSetting("VacService", "ShouldSendVacCredentialsToAdmin");
                var shouldSendVacCredentials = shouldSendVacCredentialsToAdmin != null ? shouldSendVacCredentialsToAdmin.Value.TryParseBool(false) : false;
                // The caller's password and the parsed flag are passed through unchanged, together
                // with the subscription's admin and id.
                emailHelper.SendVacTenantCreationEmailMessage(
                    subscriptionData.AdminId,
                    subscriptionData.SubscriptionId,
                    vacTenantName,
                    password,
                    shouldSendVacCredentials
                    );
            }
        }

        public static void SendVacTenantDeletionEmailMessage(string subscriptionId, ISelbeLixBillingRepository repo)
        {
            EmailHelper emailHelper = GetEmailHelper(repo);
            if(emailHelper.ShouldSendEmail(subscriptionId, null))
            {
                // Same property lookup and empty-name guard as the deleted-VAC notification, but
                // this path ends in SendVacTenantDeletedEmailMessage.
                var vac = repo.GetSubscriptionProperties(s => s.SubscriptionId == subscriptionId && s.Key == "VacService").FirstOrDefault();
                var vacTenantName = vac?.Value ?? string.Empty;
                if(!vacTenantName.IsNullOrEmpty())
                {
                    var subscriptionData = repo.GetSubscriptionById(subscriptionId);
                    emailHelper.SendVacTenantDeletedEmailMessage(
                        subscriptionData.AdminId,
                        subscriptionData.SubscriptionId,
                        vacTenantName
                        );
                }
            }
        }

        public static void SendUpdatedVacTenantQuotaEmailNotification(
            string subscriptionId,
            string addOnId,
            VacTenant tenant,
            ISelbeLixBillingRepository repo
           )
        {
            EmailHelper emailHelper = GetEmailHelper(repo);
            if(emailHelper.ShouldSendEmail(subscriptionId, null))
            {
                ISubscriptionData subscriptionData = repo.GetSubscriptionById(subscriptionId);
                // The add-on name comes from the first request status matching both add-on and
                // subscription; if none matches, an empty name is sent.
                var addOnStatus = repo.GetAddOnRequestStatus(a => a.AddOnId == addOnId && a.SubscriptionId == subscriptionId).FirstOrDefault();
                var addOnName = addOnStatus?.AddOnName ?? string.Empty;

                // Quota, bandwidth and WAN fields are read straight from tenant, so tenant must be
                // non-null.
                emailHelper.SendUpdatedVacTenantQuotaEmailNotification(
                    subscriptionData.AdminId,
                    subscriptionData.SubscriptionId,
                    subscriptionData.SubscriptionName,
                    addOnId,
                    addOnName,
                    tenant.VacTenantName,
                    tenant.VacUserQuotaInGB,
                    tenant.VacBandwidth,
                    tenant.IsWanEnabled,
                    tenant.VacWanName
                    );
            }
        }
    }
}
