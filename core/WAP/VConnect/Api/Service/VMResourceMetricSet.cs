/*
 * Wraps one resource's samples in a ResourceMetricSet. The name doubles as display name, the
 * primary aggregation is "sum" and the set is marked not alertable.
 */
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
using System;
using System.Collections.Generic;
namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class VMResourceMetricSet
    {
        public VMResourceMetricSet()
        {
        }

        /// <summary>
        /// TimeGrainAsString comes from TimeSpan.ToString, so a five-minute grain becomes
        /// "00:05:00".
        /// </summary>
        public static ResourceMetricSet GetVmResourceMetricSamples(string resourceName,List<ResourceMetricSample> payload ,DateTime validStartTime,DateTime validEndTime, TimeSpan timeGrain , string unit)
        {
            return new ResourceMetricSet()
            {
                Name = resourceName,
                DisplayName = resourceName,
                StartTime = validStartTime,
                EndTime = validEndTime,
                TimeGrain = timeGrain,
                TimeGrainAsString = timeGrain.ToString(),
                PrimaryAggregationType = "sum",
                Payload = payload,
                Unit = unit,
                IsAlertable = false
            };
        }
    }
}
