/*
 * A named sequence of CPU data points; both this type and the point type are marked as entity
 * types for type metadata.
 */
using System.Collections.Generic;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(VmCpuDataSeries), "BillingExtension.DataModels")]
    [EntityType]
    public class VmCpuDataSeries
    {
        public string Name { get; set; }
        public IEnumerable<VmCpuDataPoint> DataPoints { get; set; }
    }
}
