namespace SelbeLix.License
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A product activation as issued by the licensing server: the machine and licence it was
    /// issued for, and the product with its licensed features.
    /// </summary>
    public class ActivationInfo
    {
        public string MachineId { get; set; }

        public string LicenseKey { get; set; }

        public ProductInfo ProductInfo { get; set; }
    }

    public class ProductInfo
    {
        public string ProductId { get; set; }

        public string ProductName { get; set; }

        public string ProductEdition { get; set; }

        public string ProductMaxVersion { get; set; }

        public List<Feature> Features { get; set; } = new List<Feature>();
    }

    public class Feature
    {
        public string Name { get; set; }

        /// <summary>
        /// Null when the feature is listed but not licensed.
        /// </summary>
        public FeatureLicense License { get; set; }

        public List<FeatureQuota> Quotas { get; set; } = new List<FeatureQuota>();
    }

    public class FeatureLicense
    {
        public LicenseType Type { get; set; }

        public DateTime Expiration { get; set; }
    }

    public class FeatureQuota
    {
        public string Name { get; set; }

        public double Value { get; set; }
    }

    /// <summary>
    /// What is sent to the licensing server to activate or sync a licence.
    /// </summary>
    public class ProductLicenseInput
    {
        public string MachineId { get; set; }

        public string LicenseId { get; set; }

        public string ProductId { get; set; }

        public string ConvertToString(bool encode)
        {
            return Lutil.ConvertToString(this, encode);
        }
    }

}
