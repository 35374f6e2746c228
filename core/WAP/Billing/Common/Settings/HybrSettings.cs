/*
 * Groups the Hybr API endpoint and credentials with a service notification event source and a
 * queue SAS URI, all under one category.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    public class HybrSettings : BillingSettings
    {
        [AppSettingKey(Category = "HybrSettings")]
        public string HybrApiEndpoint { get; set; }

        [AppSettingKey(Category = "HybrSettings")]
        public string HybrApiUsername { get; set; }

        [AppSettingKey(Category = "HybrSettings")]
        public string HybrApiPassword { get; set; }

        [AppSettingKey(Category = "HybrSettings")]
        public string HybrServiceNotificationEventSource { get; set; }

        [AppSettingKey(Category = "HybrSettings")]
        public string ServiceNotificationQueueSasUri { get; set; }

        /// <summary>
        /// The only constructor passes true to the base, and there is no parameterless constructor,
        /// so a reader is always required.
        /// </summary>
        public HybrSettings(ISettingsReader sr) : base(sr, true)
        {
        }
    }
}
