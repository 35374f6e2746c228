/*
 * Sends license notification emails through an EmailHelper built from the repository's current app
 * settings. One kind covers a quota that has just been used up; the others cover an expired or
 * soon-to-expire license.
 */
using System.Linq;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.WAP.Services
{
    internal class LicenseEmailNotificationHelper
    {
        private readonly ISelbeLixBillingRepository _repo;

        public LicenseEmailNotificationHelper(ISelbeLixBillingRepository repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// Quota names match by substring, so "Users" also matches "MaxUsers", and the first
        /// feature holding a match supplies the quota. The email goes out only when consumption
        /// equals the limit exactly: Value 10 with Consumed 10 sends, Consumed 11 does not.
        /// </summary>
        public void SendEmailNotificationForConsumedQuota(string quotaName,ProductFeatures activeFeatures = null)
        {
            // Without passed-in features they are loaded through a ProductLicenseService created
            // with isAdmin true.
            var features = activeFeatures ?? GetEnabledProductFeatures();
            var quota = features.EnabledFeatures.Find(s => s.Quotas.Contains(s.Quotas.Find(q => q.Name.Contains(quotaName))))
                ?.Quotas.Find(s => s.Name.Contains(quotaName));
            if (quota != null && quota.Value == quota.Consumed)
            {
                var emailHepler = GetEmailHelper(_repo);
                emailHepler.SendLicenseQuotaConsumptionNotification(quota.Name,quota.Value,quota.Consumed);
            }
        }

        private ProductFeatures GetEnabledProductFeatures()
        {
            var svc = new ProductLicenseService(isAdmin: true);
            return svc.GetEnabledFeatures(_repo);
        }

        public void SendEmailNotificationForLicenseExpiry(int expiryDays)
        {
            var emailHelper = GetEmailHelper(_repo);
            // Zero means expired. Any other value, negatives included, is sent as a
            // days-before-expiry warning.
            if (expiryDays == 0)
            {
                emailHelper.SendLicenseExpiredNotification(); 
            }
            else
            {
                emailHelper.SendPriorLicenseExpireNotification(expiryDays);
                
            }
        }

        /// <summary>
        /// Settings are read fresh from the repository on every call, so notification setting
        /// changes apply to the next email.
        /// </summary>
        private static EmailHelper GetEmailHelper(ISelbeLixBillingRepository repo)
        {
            var settingsReader = new SettingsReader(repo.GetAppSettings().ToList());
            var coreSettings = new CoreSettings(settingsReader);
            var notificationSettings = new NotificationsSettings(settingsReader);
            return new EmailHelper(notificationSettings, coreSettings, repo);
        }
    }
}
