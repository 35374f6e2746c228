/*
 * Describes one enabled product feature: name, license, sub-feature names and quotas. Both
 * constructors start Quotas and SubFeatures as empty lists and leave License null.
 */
using System.Collections.Generic;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(ProductFeatureDataModel), "BillingExtension.DataModels")]
    public sealed class ProductFeatureDataModel
    {
        public string Name { get; set; }

        public ProductFeatureLicenseDataModel License { get; set; }

        public List<string> SubFeatures { get; set; }

        public List<FeatureQuotadataModel> Quotas { get; set; }

        public ProductFeatureDataModel(string name = null)
        {
            this.Name = name;
            this.Quotas = new List<FeatureQuotadataModel>();
            this.SubFeatures = new List<string>();
        }

        /// <summary>
        /// A call with no arguments binds to this parameterless constructor rather than the
        /// optional-parameter one; both give the same state.
        /// </summary>
        public ProductFeatureDataModel()
        {
            this.Name = null;
            this.Quotas = new List<FeatureQuotadataModel>();
            this.SubFeatures = new List<string>();
        }
    }
}
