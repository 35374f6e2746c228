/*
 * Sends signup-related emails for one tenant profile, reading every needed setting fresh from the
 * repository's app settings on each call. Each method loads the profile by id, chooses the message
 * content, and passes everything to EmailHelper along with the same repository. The repository
 * belongs to the caller and is not disposed here. The approval/rejection method handles only those
 * two states and throws for any other. The pending-request method adds the billing country and a
 * payment option label.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Linq;

namespace SelbeLix.Billing.WAP.Services
{
    internal class UserSignupNotificationHelper
    {
        public static void SendSignupEmailNotification(long tenantProfileId, ISelbeLixBillingRepository db)
        {
            // All three settings objects share one reader built from a materialized list, so the
            // app settings are queried once per call.
            var settingsReader = new SettingsReader(db.GetAppSettings().ToList());
            var coreSettings = new CoreSettings(settingsReader);
            var notificationsSettings = new NotificationsSettings(settingsReader);
            var userProfileSettings = new UserProfileSettings(settingsReader);

            var userProfile = db.GetTenantProfileById(tenantProfileId);
            string userNotification;
            switch (userProfile.SignupState)
            {
                case TenantSignupStateEnum.Approved:
                    userNotification = userProfileSettings.SignupApprovalNotification;
                    break;
                case TenantSignupStateEnum.Rejected:
                    userNotification = userProfileSettings.SignupRejectionNotification;
                    break;
                // Any state other than Approved or Rejected, such as a still-pending signup,
                // throws before any email is built or sent.
                default:
                    throw new ArgumentException("Unknown signup state: " + userProfile.SignupState);
            }

            new EmailHelper(notificationsSettings, coreSettings, db).SendSignupNotificationMessage(
                userProfile, 
                userNotification,
                userProfileSettings);
        }

        public static void SendPendingSignupRequestEmailNotification(long tenantProfileId, ISelbeLixBillingRepository db)
        {
            var settingsReader = new SettingsReader(db.GetAppSettings().ToList());
            var coreSettings = new CoreSettings(settingsReader);
            var notificationsSettings = new NotificationsSettings(settingsReader);
            var userProfileSettings = new UserProfileSettings(settingsReader);

            var userProfile = db.GetTenantProfileById(tenantProfileId);
            // FirstOrDefault yields null when no country matches BillingCountryId, and that null
            // is passed on to the email unchanged.
            var country = db.GetCountries().FirstOrDefault(c => c.Id == userProfile.BillingCountryId);
            var paymentOption = "Credit Card";

            // Only a value of exactly true switches the label to "Offline", and anything else
            // keeps "Credit Card".
            if (userProfile.IsInvoiceManual == true)
                paymentOption = "Offline";

            new EmailHelper(notificationsSettings, coreSettings, db).SendUserSignUpRequestNotificationEmailMessage(
                userProfile,
                country,
                paymentOption,
                userProfileSettings);
        }
    }
}
