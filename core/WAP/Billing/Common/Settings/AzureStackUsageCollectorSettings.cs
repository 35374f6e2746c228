/*
 * Holds the connection and collection settings for the Azure Stack usage record processor: an
 * admin subscription, a service principal identity with a certificate thumbprint, ARM and
 * authority endpoints, and the usage time windows. Every property is tagged with the same category
 * and no explicit key. The reader-based constructors hand all loading to BillingSettings.
 */
using SelbeLix.WAP.Common;
using System;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    public class AzureStackUsageCollectorSettings : BillingSettings
    {
        #region authentication and authorization
        [AppSettingKey(Category = "AzureStackUsageRecordProcessor")]
        public string AdminSubscriptionId { get; set; }

        [AppSettingKey(Category = "AzureStackUsageRecordProcessor")]
        public string TenantId { get; set; }

        [AppSettingKey(Category = "AzureStackUsageRecordProcessor")]
        public string ApplicationId { get; set; }

        [AppSettingKey(Category = "AzureStackUsageRecordProcessor")]
        public string CertificateThumbprint { get; set; }
        #endregion

        [AppSettingKey(Category = "AzureStackUsageRecordProcessor")]
        public string AzureStackAdminArmEndpointUrl { get; set; }

        [AppSettingKey(Category = "AzureStackUsageRecordProcessor")]
        public string AzureStackAuthorityEndpointUrl { get; set; }

        /// <summary>
        /// The day and hour counts are kept as strings, so any numeric parsing happens wherever
        /// they are consumed.
        /// </summary>
        [AppSettingKey(Category = "AzureStackUsageRecordProcessor")]
        public string NumberOfDaysOfUsage { get; set; }

        [AppSettingKey(Category = "AzureStackUsageRecordProcessor")]
        public string NumberOfHoursOfNoUsage { get; set; }

        [AppSettingKey(Category = "AzureStackUsageRecordProcessor")]
        public string AzureStackTokenRequestResourceUrl { get;  set; }

        [AppSettingKey(Category = "AzureStackUsageRecordProcessor")]
        public bool IsAdfs { get; set; }

        /// <summary>
        /// Equivalent to calling the two-argument constructor with isMAS set to false.
        /// </summary>
        public AzureStackUsageCollectorSettings(ISettingsReader sr) : base(sr, false)
        {
        }

        public AzureStackUsageCollectorSettings(ISettingsReader sr, bool isMAS) : base(sr, isMAS)
        {
        }

        public AzureStackUsageCollectorSettings()
        {

        }
    }
}
