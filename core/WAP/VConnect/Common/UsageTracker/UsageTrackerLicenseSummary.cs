/*
 * Collects product and per-feature license details from an activation record into a flat summary
 * for usage reporting. The activation constructor chains to the default one, so the Licenses list
 * exists before features are added, and each level of the activation data is null-checked before
 * it is read.
 */
namespace SelbeLix.WAP.VConnect.Common.UsageTracker
{
    using global::SelbeLix.License;

    using System.Collections.Generic;

    public class UsageTrackerLicenseSummary
    {
        public UsageTrackerLicenseSummary()
        {
            // Created here so Licenses is never null after construction, even for a null
            // activation.
            Licenses = new List<UsageTrackerFeatureLicense>();
        }

        public UsageTrackerLicenseSummary(ActivationInfo activation)
            : this()
        {
            // With a null activation every string property stays null and Licenses stays empty.
            if (activation != null)
            {
                MachineKey = activation.MachineId;

                if (activation.ProductInfo != null)
                {
                    ProductEdition = activation.ProductInfo.ProductEdition;                    
                    ProductId = activation.ProductInfo.ProductId;
                    ProductName = activation.ProductInfo.ProductName;
                    ProductMaxVersion = activation.ProductInfo.ProductMaxVersion;

                    if (activation.ProductInfo.Features != null)
                    {
                        // Each feature yields exactly one entry in order, so a null Features
                        // collection gives an empty list and duplicate feature names give
                        // duplicate entries.
                        foreach (Feature feature in activation.ProductInfo.Features)
                        {
                            UsageTrackerFeatureLicense usageTrackerFeatureLicense = new UsageTrackerFeatureLicense();                            
                            usageTrackerFeatureLicense.Name = feature.Name;

                            // A feature without a license is still listed, but its Expiration
                            // keeps DateTime's default value and Type keeps the enum's default
                            // value.
                            if (feature.License != null)
                            {
                                usageTrackerFeatureLicense.Expiration = feature.License.Expiration;
                                usageTrackerFeatureLicense.Type = feature.License.Type;
                            }

                            Licenses.Add(usageTrackerFeatureLicense);
                        }
                    }
                }
            }
        }

        public string ProductName {get; set;}

        public string ProductId {get; set;}

        public string ProductEdition {get; set;}

        public string ProductMaxVersion { get; set; }

        public string MachineKey { get; set; }

        public List<UsageTrackerFeatureLicense> Licenses { get; set; }
    }
}
