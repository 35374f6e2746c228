/*
 * Collects the credentials and endpoints the CSP usage record processor needs: customer and Azure
 * subscription identifiers, an Azure AD application with a username and password, resource and
 * authority URLs, and the usage time windows. All properties share one category, and only
 * AadPassword is marked sensitive.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    public class CspUsageRecordSettings : BillingSettings
    {
        [AppSettingKey(Category = "CspUsageRecordProcessor")]
        public string CustomerId
        {
            get;
            set;
        }

        [AppSettingKey(Category = "CspUsageRecordProcessor")]
        public string AzureSubscriptionId
        {
            get;
            set;
        }

        [AppSettingKey(Category = "CspUsageRecordProcessor")]
        public string AadAppId
        {
            get;
            set;
        }

        [AppSettingKey(Category = "CspUsageRecordProcessor")]
        public string AadUsername
        {
            get;
            set;
        }

        [AppSettingKey(Category = "CspUsageRecordProcessor", IsSensitiveData = true)]
        public string AadPassword
        {
            get;
            set;
        }

        [AppSettingKey(Category = "CspUsageRecordProcessor")]
        public string ResourceUrl
        {
            get;
            set;
        }

        [AppSettingKey(Category = "CspUsageRecordProcessor")]
        public string TenantAuthority
        {
            get;
            set;
        }

        [AppSettingKey(Category = "CspUsageRecordProcessor")]
        public string CommonDomain
        {
            get;
            set;
        }

        /// <summary>
        /// These names repeat those in the Azure Stack collector settings but sit under a different
        /// category, so the two sets are separate settings. Both are strings.
        /// </summary>
        [AppSettingKey(Category = "CspUsageRecordProcessor")]
        public string NumberOfDaysOfUsage
        {
            get;
            set;
        }

        [AppSettingKey(Category = "CspUsageRecordProcessor")]
        public string NumberOfHoursOfNoUsage
        {
            get;
            set;
        }

        /// <summary>
        /// Passes false for the base flag, so use the second constructor to pass true.
        /// </summary>
        public CspUsageRecordSettings(ISettingsReader sr) : base(sr, false)
        {
        }

        public CspUsageRecordSettings(ISettingsReader sr, bool isMAS) : base(sr, isMAS)
        {
        }

        public CspUsageRecordSettings()
        {

        }
    }
}
