/*
 * One timestamped integer CPU sample, with a time offset; VmCpuDataSeries groups a named sequence
 * of these points.
 */
using System;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(VmCpuDataPoint), "BillingExtension.DataModels")]
    [EntityType]
    public class VmCpuDataPoint
    {
        public DateTimeOffset Date { get; set; }
        public int Value { get; set; }
    }
}
