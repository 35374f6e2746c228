/*
 * Reads and writes app settings through short-lived repositories. The constructor loads every app
 * setting once into a SettingsReader snapshot, and GetAdminSettingsGroup is built from that
 * snapshot. Each Update method opens its own repository, delegates to AdminSettingsRepository and
 * disposes the repository, so a write is not seen by this instance's snapshot. A new
 * SettingsService is needed to read fresh values through GetAdminSettingsGroup.
 */
using SelbeLix.WAP.Billing.Common;
using System.Linq;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.Contracts;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.CommonServices.API;

namespace SelbeLix.Billing.WAP.Services.Settings
{
    class SettingsService
    {
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        private readonly SettingsReader settingsReader;
        public SettingsService(ISelbeLixBillingRepositoryFactory repoFactory)
        {
            _repoFactory = repoFactory;
            IList<IAppSettingData> settings;
            // The settings are materialized with ToList before the repository is disposed, because
            // the reader keeps using them afterwards.
            using (var repo = repoFactory.Create())
            {
                settings = repo.GetAppSettings().ToList();
            }
            settingsReader = new SettingsReader(settings);
        }

        public AdminSettingsGroup GetAdminSettingsGroup()
        {
            // Built from the constructor-time snapshot, so it does not reflect Update calls made
            // through this same instance.
            return new AdminSettingsGroup(settingsReader);
        }

        public void UpdateProductFeaturesSettings(ProductFeaturesSettings productFeatureSettings)
        {
            // Each update method below follows this pattern: one repository per call, wrapped in
            // AdminSettingsRepository, disposed when the write returns.
            using (var repo = _repoFactory.Create())
            {
                new AdminSettingsRepository(repo).UpdateProductFeaturesSettings(productFeatureSettings);
            }
        }

        public void UpdateInvoicePdfSettings(InvoicePdfSettings invoicePdfSettings)
        {
            using (var repo = _repoFactory.Create())
            {
                new AdminSettingsRepository(repo).UpdateInvoicePdfSettings(invoicePdfSettings);
            }
        }
        public void UpdateNotificationsSettings(NotificationsSettings notificationsSettings)
        {
            using (var repo = _repoFactory.Create())
            {
                new AdminSettingsRepository(repo).UpdateNotificationsSettings(notificationsSettings);
            }
        }
        public void UpdateCspSettings(CspSettings cspSettings)
        {
            using (var repo = _repoFactory.Create())
            {
                new AdminSettingsRepository(repo).UpdateCspSettings(cspSettings);
            }
        }

        public void UpdateStripeSettings(StripeSettings stripeSettings)
        {
            using (var repo = _repoFactory.Create())
            {
                new AdminSettingsRepository(repo).UpdateStripeSettings(stripeSettings);
            }
        }

        public void UpdateMiscSettings(MiscSettings miscSettings)
        {
            using (var repo = _repoFactory.Create())
            {
                new AdminSettingsRepository(repo).UpdateMiscSettings(miscSettings);
            }
        }

        public void UpdateDomainUserSettings(DomainUserSettings domainUserSettings)
        {
            using (var repo = _repoFactory.Create())
            {
                new AdminSettingsRepository(repo).UpdateDomainUserSettings(domainUserSettings);
            }
        }

        public void UpdateAzureStackUsageCollectorSettings(AzureStackUsageCollectorSettings azureStackUsageCollectorSettings)
        {
            using (var repo = _repoFactory.Create())
            {
                new AdminSettingsRepository(repo).UpdateAzureStackUsageCollectorSettings(azureStackUsageCollectorSettings);
            }
        }


        public void UpdateCspUsageRecordProcessorSettings(CspUsageRecordSettings cspUsageRecordProcessorSettings)
        {
            using (var repo = _repoFactory.Create())
            {
                new AdminSettingsRepository(repo).UpdateCspUsageRecordProcessorSettings(cspUsageRecordProcessorSettings);
            }
        }

        CspSettingsOut GetCspAdminSettingsOut()
        {
            using (var repo = _repoFactory.Create())
            {
                // Reads only the "Csp" group directly from the store, not from the snapshot, so it
                // returns current values.
                var cspSettings = new CspSettings(new SettingsReader(repo.GetAppSettings(settingsGroup: "Csp")));
                var retVal=new CspSettingsOut();
                DataMapper.Map<CspSettings, CspSettingsOut>(cspSettings, retVal);
                // The mapped password is blanked so the stored secret is never part of the
                // returned object.
                retVal.Password = string.Empty;
                return retVal;
            }
        }

        public IAppSettingData GetAppSetting(string settingsGroup, string key)
        {
            using (var repo = _repoFactory.Create())
            {
                // The value is returned from inside the using block, so the repository is disposed
                // after the lookup completes.
                return repo.GetAppSetting(settingsGroup, key);
            }
        }
        public MFAParams GetMFASettings()
        {
            using (var repo = _repoFactory.Create())
            {
                // Reads the MFA parameters through a repository opened just for this call.
                return repo.GetMFASettings();
            }
        }

        public void AddAppSetting(AppSettingInfo input)
        {
            using (var repo = _repoFactory.Create())
            {
                // Writes the new setting through its own repository; the constructor-time snapshot
                // is not refreshed.
                repo.AddAppSetting(input);
            }

        }
    }
}
