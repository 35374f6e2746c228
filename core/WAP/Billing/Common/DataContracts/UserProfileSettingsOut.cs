/*
 * Carries the user-profile settings group as flat string properties, one per setting, including
 * the auto-approval flag, which is stored as text rather than as a bool.
 */
using SelbeLix.Billing.AppSettings.Model;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// The "UserProfile" settings group (default company details, sign-up notification texts)
    /// as the billing API reads and stores it.
    /// </summary>
    public class UserProfileSettingsOut
    {
        /// <summary>
        /// Leaves every property null until it is set.
        /// </summary>
        public UserProfileSettingsOut()
        {
        }

        /// <summary>
        /// Passes settings and this instance to DataMapper.Map to fill the properties.
        /// </summary>
        public UserProfileSettingsOut(UserProfileSettings settings)
        {
            DataMapper.Map(settings, this);
        }

        public string CompanyName { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }
        public string EmailId { get; set; }
        /// <summary>
        /// Held as a string, so any yes/no meaning depends on how callers read the text.
        /// </summary>
        public string IsAutoApproveSignupRequestsWithValidPaymentProfile { get; set; }
        public string SignupDefaultNotification { get; set; }
        public string SignupPendingNotification { get; set; }
        public string SignupApprovalNotification { get; set; }
        public string SignupRejectionNotification { get; set; }
    }
}
