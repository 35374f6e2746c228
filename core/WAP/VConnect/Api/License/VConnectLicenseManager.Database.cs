namespace SelbeLix.WAP.VConnect.Api.License
{
    using System;
    using System.Linq;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;

    /// <summary>
    /// The licence checks that read or write the vConnect database.
    /// </summary>
    public static partial class VConnectLicenseManager
    {
        /// <summary>
        /// Clears the recorded violations and the stored licence invalidation date.
        /// </summary>
        public static void ClearLicenseInvalidation(IVConnectRepository repository)
        {
            ClearLicenseInvalidation();
            repository.UpdateLicenseInvalidatedDate(DateTime.MinValue);
        }

        /// <summary>
        /// False with the reason in message when the licence is missing, expired or violated; the
        /// first failure is stored as the licence invalidation date.
        /// </summary>
        public static bool ValidateLicense(IVConnectRepository repository, out string message)
        {
            try
            {
                CheckLicenseViolations();
                message = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                if (repository.GetLicenseInvalidatedDateString() == null)
                {
                    repository.UpdateLicenseInvalidatedDate(DateTime.UtcNow);
                }
                return false;
            }
        }

        public static void UpdateLatestVersionAppsettingsKey(IVConnectRepositoryFactory repositoryFactory, string latestVersion)
        {
            using (var repository = repositoryFactory.Create())
            {
                repository.UpdateAvailableLatestVersionSetting(latestVersion);
            }
        }

        /// <summary>
        /// The licensed features of the activation; null when there is no activation.
        /// </summary>
        public static ProductFeatures GetProductFeatures(IVConnectRepositoryFactory repositoryFactory)
        {
            var product = Activation?.ProductInfo;
            if (product == null)
            {
                return null;
            }

            var features = new ProductFeatures
            {
                ProductName = product.ProductName,
                ProductId = product.ProductId,
                ProductEdition = product.ProductEdition,
                ProductVersion = product.ProductMaxVersion,
                Expiration = product.Features.Where(f => f.License != null).Select(f => f.License.Expiration).DefaultIfEmpty(DateTime.MinValue).Max()
            };
            using (var repository = repositoryFactory.Create())
            {
                features.InstalledVersion = repository.GetAvailableProductLatestVersion();
            }
            foreach (var feature in product.Features.Where(f => IsFeatureEnabled(f.Name)))
            {
                var enabled = new ProductFeature(feature.Name)
                {
                    License = new ProductFeatureLicense { LicenseType = feature.License.Type.ToString(), Expiration = feature.License.Expiration }
                };
                enabled.Quotas.AddRange(feature.Quotas.Select(q => new FeatureQuota { Name = q.Name, Value = q.Value }));
                features.EnabledFeatures.Add(enabled);
            }
            return features;
        }
    }

    /// <summary>
    /// The banner text shown while a trial licence runs out or no licence is present.
    /// </summary>
    public static class TrialExpirationBannerManager
    {
        private static string bannerText;

        public static void Init(IVConnectRepositoryFactory repositoryFactory)
        {
            using (var repository = repositoryFactory.Create())
            {
                string invalidated = null;
                try
                {
                    invalidated = repository.GetLicenseInvalidatedDateString();
                }
                catch (System.Data.Entity.Core.EntityCommandExecutionException)
                {
                    // First start on an empty database: the start builds the schema right after this.
                }
                if (VConnectLicenseManager.Activation == null || VConnectLicenseManager.IsLicenseExpired())
                {
                    bannerText = "No valid product licence is activated" + (invalidated == null ? "." : " since " + invalidated + ".");
                }
                else if (VConnectLicenseManager.IsTrialLicense())
                {
                    bannerText = "Trial licence.";
                }
            }
            if (bannerText != null)
            {
                System.Diagnostics.Trace.TraceWarning(bannerText);
            }
        }

        public static void Clear()
        {
            bannerText = null;
        }
    }
}
