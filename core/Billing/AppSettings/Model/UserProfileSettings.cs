/*
 * Holds one group of user-profile settings: company contact fields, an auto-approve switch and
 * four sign-up notification texts. Each is a string property tagged with an AppSettingKey
 * attribute in the "UserProfile" category, with a display label. The class builds on
 * BillingSettings and can be created empty or from an ISettingsReader.
 */
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    /// <summary>
    /// Default company details and sign-up notification texts for user profiles.
    /// </summary>
    public class UserProfileSettings : BillingSettings, ISettingsGroupModel
    {
        /// <summary>
        /// Adds no setup of its own, so any initialisation comes from the base class's
        /// parameterless constructor.
        /// </summary>
        public UserProfileSettings()
        {
        }

        /// <summary>
        /// Passes the reader and a false flag to the BillingSettings constructor and does nothing
        /// else, so any reading of these properties happens in the base class.
        /// </summary>
        public UserProfileSettings(ISettingsReader sr) : base(sr, false)
        {
        }

        /// <summary>
        /// Each attribute's Label is independent of the property name and can differ from it, as
        /// with EmailId and the auto-approve setting below.
        /// </summary>
        [AppSettingKey(Category = "UserProfile", Label = "Company Name")]
        public string CompanyName { get; set; }

        [AppSettingKey(Category = "UserProfile", Label = "Address Line 1")]
        public string AddressLine1 { get; set; }

        [AppSettingKey(Category = "UserProfile", Label = "Address Line 2")]
        public string AddressLine2 { get; set; }

        [AppSettingKey(Category = "UserProfile", Label = "City")]
        public string City { get; set; }

        [AppSettingKey(Category = "UserProfile", Label = "Country")]
        public string Country { get; set; }

        [AppSettingKey(Category = "UserProfile", Label = "Postal Code")]
        public string PostalCode { get; set; }

        [AppSettingKey(Category = "UserProfile", Label = "Phone Number")]
        public string PhoneNumber { get; set; }

        [AppSettingKey(Category = "UserProfile", Label = "Fax Number")]
        public string FaxNumber { get; set; }

        [AppSettingKey(Category = "UserProfile", Label = "Email Id")]
        public string EmailId { get; set; }
        

        /// <summary>
        /// Kept as a string rather than a bool, unlike the other yes/no settings, so readers must
        /// parse the stored text.
        /// </summary>
        [AppSettingKey(Category = "UserProfile", Label = "Is Auto Approve Signup Requests with Credit Card Payment?")]
        public string IsAutoApproveSignupRequestsWithValidPaymentProfile { get; set; }

        /// <summary>
        /// Only the four notification texts set Type to UIFieldTypeEnum.RichTextArea; the other
        /// attributes leave Type unset.
        /// </summary>
        [AppSettingKey(Category = "UserProfile", Label = "Signup Default Notification", Type = UIFieldTypeEnum.RichTextArea)]
        public string SignupDefaultNotification { get; set; }

        [AppSettingKey(Category = "UserProfile", Label = "Signup Pending Notification", Type = UIFieldTypeEnum.RichTextArea)]
        public string SignupPendingNotification { get; set; }

        [AppSettingKey(Category = "UserProfile", Label = "Signup Approval Notification", Type = UIFieldTypeEnum.RichTextArea)]
        public string SignupApprovalNotification { get; set; }

        [AppSettingKey(Category = "UserProfile", Label = "Signup Rejection Notification", Type = UIFieldTypeEnum.RichTextArea)]
        public string SignupRejectionNotification { get; set; }
    }
}
