/*
 * License state for installed products: each ProductFeatures holds expiry, version and settings
 * plus a list of enabled features, and each feature has its own license, sub-features and quotas.
 * Feature lookup and removal match the name exactly and case-sensitively, and act on the first
 * match only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.Common.License
{
    public class ProductFeatures
    {
        public DateTime Expiration { get; set; }
        public string ProductName { get; set; }
        public string ProductId { get; set; }
        public string ProductEdition { get; set; }
        public string InstalledVersion { get; set; }
        public string LicensedVersion { get; set; }
        public List<ProductFeature> EnabledFeatures { get; set; }
        public Dictionary<string, string> Settings { get; set; }
        public bool IsLicenseExpired { get; set; }
        public int LicenseRemainingDays { get; set; } 

        public ProductFeatures()
        {
           this.EnabledFeatures = new List<ProductFeature>();
           this.Settings = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns the first feature whose Name equals featureName, or null when the list is null
        /// or nothing matches; a null featureName matches a feature whose Name is null.
        /// </summary>
        public ProductFeature GetEnabledFeatureIfExists(string featureName)
        {
            if (this.EnabledFeatures == null)
            {
                return null;
            }

            return EnabledFeatures.FirstOrDefault(f => f.Name == featureName);
        }

        public void RemoveEnabledFeatureIfExists(string featureName)
        {
            if (this.EnabledFeatures == null)
            {
                return;
            }

            // List.Remove below drops this exact instance, so when names are duplicated one call
            // removes only the first; call again to remove the rest.
            var feature = this.GetEnabledFeatureIfExists(featureName);
            if (feature != null)
            {
                this.EnabledFeatures.Remove(feature);
            }
        }
    }

    public class ProductFeature
    {
        public string Name { get; set; }
        public ProductFeatureLicense License { get; set; }
        public List<string> SubFeatures { get; set; }
        public List<FeatureQuota> Quotas { get; set; }

        /// <summary>
        /// SubFeatures and License are not set here and stay null until assigned, unlike Quotas.
        /// </summary>
        public ProductFeature(string name = null)
        {
            this.Name = name;
            this.Quotas = new List<FeatureQuota>();
        }
    }

    public class ProductFeatureLicense
    {
        public string LicenseType { get; set; }
        public DateTime Expiration { get; set; }
    }

    public class FeatureQuota
    {
        public string Name { get; set;}
        public double Value { get; set; }
        public int Consumed {get; set;}
    }

    public class UploadFileContent
    {
        public byte[] Content
        {
            get;
            set;
        }
    
    }
    
}
