/*
 * Describes an installed product: identity, versions, license state, enabled features and a
 * settings dictionary, with helpers to look up and remove an enabled feature by name. Both helpers
 * return quietly when the feature list is null.
 */
using System.Collections.Generic;
using Microsoft.Portal.TypeMetadata;
using System.Linq;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(ProductFeaturesDataModel), "BillingExtension.DataModels")]
    public sealed class ProductFeaturesDataModel
    {
        public string ProductName { get; set; }

        public string ProductId { get; set; }

        public string ProductEdition { get; set; }

        public string InstalledVersion { get; set; }

        public string LicensedVersion { get; set; }

        public List<ProductFeatureDataModel> EnabledFeatures { get; set; }

        public Dictionary<string, string> Settings { get; set; }

        public bool IsLicenseExpired { get; set; }

        public int LicenseRemainingDays { get; set; }

        public ProductFeaturesDataModel()
        {
            this.EnabledFeatures = new List<ProductFeatureDataModel>();
            this.Settings = new Dictionary<string, string>();
        }

        public ProductFeatureDataModel GetEnabledFeatureIfExists(string featureName)
        {
            if (this.EnabledFeatures == null)
            {
                return null;
            }

            // Matches names exactly and case-sensitively, returning the first match or null; a
            // null featureName matches a feature whose Name is null.
            return this.EnabledFeatures.FirstOrDefault(f => f.Name == featureName);
        }

        public void RemoveEnabledFeatureIfExists(string featureName)
        {
            if (this.EnabledFeatures == null)
            {
                return;
            }

            // Removes only the first match, so a duplicated name leaves later copies in the list.
            var f = this.GetEnabledFeatureIfExists(featureName);
            if (f != null)
            {
                this.EnabledFeatures.Remove(f);
            }
        }
    }
}
