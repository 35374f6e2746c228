/*
 * Holds a base URL and credentials. Its properties carry no AppSettingKey attribute, and its
 * single constructor requires a reader and passes false.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    public class SpfServerSettings : BillingSettings
    {
        public string SpfBaseUrl { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        public SpfServerSettings(ISettingsReader sr) : base(sr, false)
        {
        }
    }
}
