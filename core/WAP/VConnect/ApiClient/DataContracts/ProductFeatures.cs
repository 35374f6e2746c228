using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    /// <summary>
    /// The licensed feature set of an installation, its settings and the buffer periods around
    /// expiry.
    /// </summary>
    public class ProductFeatures
    {
        //Common
        //--------
        public string ProductName { get; set; }
        public string ProductId { get; set; }   //This is unique number for the installation
        public string ProductEdition { get; set; }
        public string ProductVersion { get; set; }
        public string InstalledVersion { get; set; }
        public DateTime Expiration { get; set; }
        public Int32 ExpiryBufferPeriod { get; set; }
        public Int32 InvalidationBufferPeriod { get; set; }

        //List of features enabled
        //---------------------------
        public List<ProductFeature> EnabledFeatures { get; set; }

        //Product Settings
        //-------------------
        public List<ProductSetting> ProductSettings { get; set; }

        /// <summary>
        /// Both lists start empty so callers can add to them without a null check.
        /// </summary>
        public ProductFeatures()
        {
            EnabledFeatures = new List<ProductFeature>();
            ProductSettings = new List<ProductSetting>();
        }
    }

    public class ProductFeature
    {
        //Feature name
        //-------------
        public string Name { get; set; }

        //License associated with this feature
        //--------------------
        public ProductFeatureLicense License { get; set; }

        //List of sub features of this feature
        //--------------------------------------
        public List<string> SubFeatures { get; set; }

        //List of Quotas on a feature
        //-----------------------------
        public List<FeatureQuota> Quotas { get; set; }

        /// <summary>
        /// Quotas starts empty, but SubFeatures and License stay null until they are set.
        /// </summary>
        public ProductFeature(string name = null)
        {
            Name = name;
            Quotas = new List<FeatureQuota>();
        }
    }

    public class ProductFeatureLicense
    {
        //Type of license
        //---------------
        public string LicenseType { get; set; }

        //License expiration
        //--------------------
        public DateTime Expiration { get; set; }
    }

    /// <summary>
    /// A numeric limit on a feature. Used is 0 where usage is not tracked.
    /// </summary>
    public class FeatureQuota
    {
        //Quota name
        //---------------
        public string Name { get; set; }

        //Quota value               
        //----------------
        public Double Value { get; set; }

        //Used (0 if not applicable)
        //---------------
        public Double Used { get; set; }
    }

    /// <summary>
    /// A single product setting, stored as a string name and value.
    /// </summary>
    public class ProductSetting
    {
        //Setting name
        //---------
        public string Name { get; set; }

        //Value
        //------
        public string Value { get; set; }
    }
}
