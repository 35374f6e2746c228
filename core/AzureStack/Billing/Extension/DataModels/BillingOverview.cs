/*
 * Describes a billing overview resource: an id marked as the data key, a location, and a nested
 * properties object holding its name and status.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(BillingOverview), "BillingExtension.DataModels", isDefaultType: true)]
    public sealed class BillingOverview
    {
        [Key]
        public string id { get; set; }
        public string location { get; set; }
        public BillingOverviewProperties Properties { get; set; }
    }
}
