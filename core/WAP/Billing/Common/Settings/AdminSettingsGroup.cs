/*
 * Groups all eight admin settings sections into one object so they can be built or loaded
 * together. The parameterless constructor builds each section with its own parameterless
 * constructor. The other constructor passes the same ISettingsReader and true to each section in
 * turn. Both constructors assign every section, so none is null right after construction.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    public class AdminSettingsGroup
    {
        public ProductFeaturesSettings ProductFeaturesSettings { get; set; }
        public InvoicePdfSettings InvoicePdfSettings { get; set; }
        /// <summary>
        /// The notifications section is exposed under the name EmailNotificationSettings, not under
        /// its type name.
        /// </summary>
        public NotificationsSettings EmailNotificationSettings { get; set; }
        public CspSettings CspSettings { get; set; }
        public StripeSettings StripeSettings { get; set; }
        public DomainUserSettings DomainUserSettings { get; set; }
        public MiscSettings MiscSettings { get; set; }

        public AzureStackUsageCollectorSettings AzureStackUsageCollectorSettings { get; set; }

        public AdminSettingsGroup()
        {
            ProductFeaturesSettings = new ProductFeaturesSettings();
            InvoicePdfSettings = new InvoicePdfSettings();
            EmailNotificationSettings = new NotificationsSettings();
            CspSettings = new CspSettings();
            StripeSettings = new StripeSettings();
            DomainUserSettings = new DomainUserSettings();
            MiscSettings = new MiscSettings();
            AzureStackUsageCollectorSettings = new AzureStackUsageCollectorSettings();
        }

        /// <summary>
        /// All sections read through one shared reader, and an exception from any section
        /// constructor stops the whole group from being created.
        /// </summary>
        public AdminSettingsGroup(ISettingsReader sr)
        {
            ProductFeaturesSettings = new ProductFeaturesSettings(sr, true);
            InvoicePdfSettings = new InvoicePdfSettings(sr, true);
            EmailNotificationSettings = new NotificationsSettings(sr, true);
            CspSettings = new CspSettings(sr, true);
            StripeSettings = new StripeSettings(sr, true);
            DomainUserSettings = new DomainUserSettings(sr, true);
            MiscSettings = new MiscSettings(sr, true);
            AzureStackUsageCollectorSettings = new AzureStackUsageCollectorSettings(sr, true);
        }
    }


}
