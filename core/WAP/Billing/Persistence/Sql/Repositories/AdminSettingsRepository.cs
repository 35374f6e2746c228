using SelbeLix.Billing.AppSettings.Utilities;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    /// <summary>
    /// Saves each settings type to app settings through the same repository.
    /// </summary>
    public class AdminSettingsRepository
    {
        private readonly BillingDbContext db;
        private readonly ISelbeLixBillingRepository _repo;

        public AdminSettingsRepository(ISelbeLixBillingRepository repo)
        {
            this._repo = repo;
            // The constructor casts the repository to BillingDbContext, so any other
            // ISelbeLixBillingRepository implementation throws here.
            db = (BillingDbContext)repo;
        }

        /// <summary>
        ///  Save ProductFeaturesSettings to the database. Updates settings if they already exist. 
        /// </summary>
        /// <param name="productFeatureSettings"></param>
        public void UpdateProductFeaturesSettings(ProductFeaturesSettings productFeatureSettings)
        {
            // Each Update method saves its whole settings object through AppSettingsPersistor with
            // the same repository; the summaries state that settings already stored are updated.
            AppSettingsPersistor.SaveAppSettings<ProductFeaturesSettings>(productFeatureSettings, _repo);
        }

        /// <summary>
        ///  Save InvoicePdfSettings to the database. Updates settings if they already exist. 
        /// </summary>
        public void UpdateInvoicePdfSettings(InvoicePdfSettings invoicePdfSettings)
        {
            AppSettingsPersistor.SaveAppSettings<InvoicePdfSettings>(invoicePdfSettings, _repo);
        }

        /// <summary>
        ///  Save NotificationsSettings to the database. Updates settings if they already exist. 
        /// </summary>
        public void UpdateNotificationsSettings(NotificationsSettings notificationsSettings)
        {
            AppSettingsPersistor.SaveAppSettings<NotificationsSettings>(notificationsSettings, _repo);
        }

        /// <summary>
        ///  Save CspSettings to the database. Updates settings if they already exist. 
        /// </summary>
        /// <param name="cspSettings"></param>
        public void UpdateCspSettings(CspSettings cspSettings)
        {
            AppSettingsPersistor.SaveAppSettings<CspSettings>(cspSettings, _repo);
        }

        /// <summary>
        ///  Save StripeSettings to the database. Updates settings if they already exist. 
        /// </summary>
        public void UpdateStripeSettings(StripeSettings stripeSettings)
        {
            AppSettingsPersistor.SaveAppSettings<StripeSettings>(stripeSettings, _repo);
        }

        /// <summary>
        /// Save the MiscSettings to the database. Updates settings if they already exist. 
        /// </summary>
        public void UpdateMiscSettings(MiscSettings miscSettings)
        {
            AppSettingsPersistor.SaveAppSettings<MiscSettings>(miscSettings, _repo);
        }

        /// <summary>
        /// Save the DomainUserSettings to the database. Updates settings if they already exist. 
        /// </summary>
        /// <param name="domainUserSettings"></param>
        public void UpdateDomainUserSettings(DomainUserSettings domainUserSettings)
        {
            AppSettingsPersistor.SaveAppSettings<DomainUserSettings>(domainUserSettings, _repo);
        }

        public void UpdateAzureStackUsageCollectorSettings(AzureStackUsageCollectorSettings azureStackUsageCollectorSettings)
        {
            AppSettingsPersistor.SaveAppSettings<AzureStackUsageCollectorSettings>(azureStackUsageCollectorSettings, _repo);
        }

        /// <summary>
        /// Save the CspUsageRecordProcessorSettings to the database. Updates settings if they already exist. 
        /// </summary>
        /// <param name="cspUsageRecordProcessorSettings"></param>
        public void UpdateCspUsageRecordProcessorSettings(CspUsageRecordSettings cspUsageRecordProcessorSettings)
        {
            AppSettingsPersistor.SaveAppSettings<CspUsageRecordSettings>(cspUsageRecordProcessorSettings, _repo);
        }
    }
}
