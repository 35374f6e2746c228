/*
 * Fetches CPU and memory performance history for one VM from vCenter and reshapes it into two
 * ResourceMetricSet graphs. GetVCenterVmPerformanceMetricsSet loads the VM config, its vSphere
 * connection and the subscription, then queries the VM through VSphereClient using the caller's
 * counter id map. It hands the PerfEntityMetric result to
 * TransformEntityMetricsToResourceMetricSet. That method picks each series by counter id and has
 * SetResourceMetricSamples scale every value into a sample. A missing connection or subscription,
 * or a failed query, ends the call with an empty list.
 */
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SimpleClient;
using Vim25Api;


namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class VCenterVmPerformanceMetricsSet
    {
        private IVConnectRepository _context;
        private string _subscriptionId;
        private int _vmConfigId;

        public VCenterVmPerformanceMetricsSet(IVConnectRepository context, string subscriptionId, int vmConfigId)
        {
            _context = context;
            _subscriptionId = subscriptionId;
            _vmConfigId = vmConfigId;
        }

        /// <summary>
        /// countersIdMap maps counter names to vCenter counter ids. It goes to the query and is
        /// used again to find each series in the result.
        /// </summary>
        public List<ResourceMetricSet> GetVCenterVmPerformanceMetricsSet(DateTime validStartTime, DateTime validEndTime, TimeSpan timeGrain, Dictionary<string, int> countersIdMap)
        {
            // Get the VM config details based on VM config Id
            IVMConfigData vmConfigData = _context.GetVMConfig(_subscriptionId, _vmConfigId);

            IVSphereConnectionData vsphereData = _context.GetVSphereConnection(vmConfigData.ConnectionId);
            // Without the VM's vSphere connection there is nothing to query, so a warning is
            // logged and an empty list returned.
            if (vsphereData == null)
            {
                SelbeLix.WAP.Common.EventLogLogger.LogWarning(Localized.VSphereConnectionNotFoundForPerformanceMetrics);
                return new List<ResourceMetricSet>();
            }

            ISubscriptionData subscriptionData = _context.GetSubscriptionData(_subscriptionId);
            // A missing subscription returns an empty list without logging, unlike the connection
            // check above.
            if (subscriptionData == null)
            {
                return new List<ResourceMetricSet>();
            }

            // Prepare vm location object
            VMwareVMLocation vLocation = new VMwareVMLocation(vmConfigData, subscriptionData);

            // Call VSphereClient GetVMPerformanceData API
            VSphereClient vSphereClient = new VSphereClient(vsphereData, vLocation);
            string vmName = vmConfigData.VMName;

            string vmUniqueId = vmConfigData.UniqueId;
            var vmPerfMetricsResult = vSphereClient.GetVMPerformanceData(vmName, validStartTime, validEndTime, countersIdMap, vmUniqueId);
            // A failed result logs its Message and returns empty. Only a successful result is read
            // as a PerfEntityMetric.
            if (!vmPerfMetricsResult.IsSuccess)
            {
                SelbeLix.WAP.Common.EventLogLogger.LogWarning(string.Format(Localized.VMwarePerformanceMetricsError, vmPerfMetricsResult.Message));
                return new List<ResourceMetricSet>();
            }
            
            PerfEntityMetric vmPerfMetrics = vmPerfMetricsResult.GetResult<PerfEntityMetric>();
            // based on what warp expects for list of graphs,
            // transform the above vmPerfMetrics to vmResourceMetricSet object created on the VCA side
            return TransformEntityMetricsToResourceMetricSet(vmPerfMetrics, validStartTime, validEndTime,
                    timeGrain, countersIdMap);

        }
        
        private List<ResourceMetricSet> TransformEntityMetricsToResourceMetricSet(PerfEntityMetric perfEntityMetric, DateTime validStartTime, DateTime validEndTime, 
            TimeSpan timeGrain, Dictionary<string, int> counterIdMap)
        {
            List<ResourceMetricSample> cpuResourceMetricSamples = new List<ResourceMetricSample>();
            List<ResourceMetricSample> memoryResourceMetricSamples = new List<ResourceMetricSample>();
            
            // With neither values nor entity there is nothing to draw, so no sets at all are
            // returned, not even empty ones.
            if (perfEntityMetric.value == null && perfEntityMetric.entity == null)
            {
                return new List<ResourceMetricSet>();
            }
            // Incase vm is not powered on, no values will be there
            // so assign default always so that its not empty while pushing to warp for collection
            else if (perfEntityMetric.value == null)
            {
                // When values are missing but the entity is present, both lists get one shared
                // zero sample, 300 seconds after validStartTime, so each graph has a point.
                ResourceMetricSample metricsSample = new ResourceMetricSample()
                {
                    Count = 1,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    TimeCreated = validStartTime.AddSeconds(300),
                    Total = 0.0
                };
                cpuResourceMetricSamples.Add(metricsSample);
                memoryResourceMetricSamples.Add(metricsSample);
            }
            else
            {
                // A counter absent from the map leaves its list empty. A counter that is in the
                // map must have a matching series, since First throws InvalidOperationException
                // when none matches. That series must also be a PerfMetricIntSeries, or the cast
                // fails.
                if (counterIdMap.ContainsKey(Constants.Metrics.VCenterCpuMetric))
                {
                    PerfMetricIntSeries cpuSeries = (PerfMetricIntSeries)perfEntityMetric.value.First(v => v.id.counterId == counterIdMap[Constants.Metrics.VCenterCpuMetric]);
                    // CPU values are divided by 100, so a raw 2500 becomes 25.0.
                    SetResourceMetricSamples(perfEntityMetric, cpuSeries, cpuResourceMetricSamples, 100.0);
                }

                if (counterIdMap.ContainsKey(Constants.Metrics.VCenterMemoryMetric))
                {
                    PerfMetricIntSeries memorySeries = (PerfMetricIntSeries)perfEntityMetric.value.First(v => v.id.counterId == counterIdMap[Constants.Metrics.VCenterMemoryMetric]);
                    // Memory values are divided by 1000, so a raw 2048000 becomes 2048.0.
                    SetResourceMetricSamples(perfEntityMetric, memorySeries, memoryResourceMetricSamples, 1000.0);
                }
            }

            if (cpuResourceMetricSamples == null && memoryResourceMetricSamples == null)
            {
                return new List<ResourceMetricSet>();
            }

            // Both sets are built even from empty lists, and the result holds CPU then memory.
            ResourceMetricSet cpuResourceMetricSet = VMResourceMetricSet.GetVmResourceMetricSamples(Constants.Metrics.PercentageCpuName,
                cpuResourceMetricSamples, validStartTime, validEndTime, timeGrain, Constants.Metrics.PercentageCpuDisplayName);

            ResourceMetricSet memResourceMetricSet = VMResourceMetricSet.GetVmResourceMetricSamples(Constants.Metrics.AvailableMemBytesName,
                memoryResourceMetricSamples, validStartTime, validEndTime, timeGrain, Constants.Metrics.AvailableMemoryBytesDisplayName);

            return new List<ResourceMetricSet>() {cpuResourceMetricSet, memResourceMetricSet};
        }

        /// <summary>
        /// Walks sampleInfo and reads intSeries.value at the same index, so the series needs at
        /// least as many values as there are timestamps.
        /// </summary>
        private void SetResourceMetricSamples(PerfEntityMetric perfEntityMetric, PerfMetricIntSeries intSeries,
            List<ResourceMetricSample> resourceMetricSamples, double conversionFactor)
        {
            for (int index = 0; index < perfEntityMetric.sampleInfo.Length; index++)
            {
                DateTime timestamp = perfEntityMetric.sampleInfo[index].timestamp;
                // The raw value is narrowed to int and then divided by a double, so the division
                // keeps its fraction: 2550 over 100.0 gives 25.5.
                int valueOrig = (int)intSeries.value[index];
                resourceMetricSamples.Add(new ResourceMetricSample()
                {
                    Count = 1,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    TimeCreated = timestamp,
                    Total = valueOrig / conversionFactor
                });
            }
        }
    }
}
