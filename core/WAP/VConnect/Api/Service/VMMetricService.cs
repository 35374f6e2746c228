/*
 * Returns performance metric sets for one VM, choosing the source by the VM's stored connection
 * type. It reads the VM config from the repository, then hands the time window, grain and counter
 * map to a vSphere or SPF metric builder created for that subscription and VM. An empty list comes
 * back when the config is missing or the type is neither.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class VMMetricService
    {
        private readonly IVConnectRepository context;

        public VMMetricService(IVConnectRepository context)
        {
            this.context = context;
        }

        public List<ResourceMetricSet> GetVmPerformanceMetricSets(string subscriptionId, int vmConfigId,
            DateTime validStartTime, DateTime validEndTime, TimeSpan timeGrain,
            Dictionary<string, int> countersIdMap)
        {
            var config = context.GetVMConfig(subscriptionId, vmConfigId);
            // A missing config logs a warning and returns an empty list rather than throwing, so
            // callers see no metrics instead of an error.
            if (config == null)
            {
                EventLogLogger.LogWarning("VM Config found to be null in GetVmPerformanceMetricSet.");
                return new List<ResourceMetricSet>();
            }
            switch (config.ConnectionType)
            {
                case ConnectionTypeEnum.VSphere:
                    {
                        // A new builder is created on every call, sharing this service's
                        // repository.
                        var vmPmSet = new VCenterVmPerformanceMetricsSet(context, subscriptionId, vmConfigId);
                        return vmPmSet.GetVCenterVmPerformanceMetricsSet(validStartTime, validEndTime, timeGrain, countersIdMap);
                    }
                case ConnectionTypeEnum.Spf:
                    {
                        var vmPmSet = new SpfVmPerformanceMetricsSet(context, subscriptionId, vmConfigId);
                        return vmPmSet.GetSpfVmPerformanceMetricsSet(validStartTime, validEndTime, timeGrain, countersIdMap);
                    }
                // Any other connection type returns an empty list without logging.
                default:
                    return new List<ResourceMetricSet>();
            }
        }
    }
}
