/*
 * Pairs a license type string with its expiration time; nothing here checks whether it has
 * expired.
 */
using System;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(ProductFeatureLicenseDataModel), "BillingExtension.DataModels")]
    public sealed class ProductFeatureLicenseDataModel
    {
        public string LicenseType { get; set; }

        public DateTime Expiration { get; set; }
    }
}
