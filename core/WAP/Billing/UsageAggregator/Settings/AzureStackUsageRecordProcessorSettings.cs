/*
 * Job settings that carry the identity, certificate thumbprint and endpoint URLs used to collect
 * usage, plus the usage look-back windows.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class AzureStackUsageRecordProcessorSettings : JobProcessorBaseSettings
    {
        public string AdminSubscriptionId { get; set; }
        public string TenantId { get; set; }
        public string ApplicationId { get; set; }
        public string CertificateThumbprint { get; set; }
        public string AzureStackAdminArmEndpointUrl { get; set; }
        public string AzureStackTokenRequestResourceUrl { get; set; }
        public string AzureStackAuthorityEndpointUrl { get; set; }
        /// <summary>
        /// This flag is held as text rather than a bool, so its readers must parse it. The two
        /// window settings below are text as well.
        /// </summary>
        public string IsADFS { get; set; }
        public string NumberOfDaysOfUsage { get; set; }
        public string NumberOfHoursOfNoUsage { get; set; }
        public AzureStackUsageRecordProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
