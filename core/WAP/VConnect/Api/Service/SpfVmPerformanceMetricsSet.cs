/*
 * Fetches CPU, memory and network performance history for one VM through an SPF client and
 * reshapes it into three ResourceMetricSet graphs. The constructor fixes the repository,
 * subscription and VM config id. GetSpfVmPerformanceMetricsSet then loads the VM config and opens
 * a client for the config's platform connection. It maps the requested time span to a view type
 * and queries the VM's data by its UniqueId. TransformSpfVmPerfMetricsToResourceMetricSet takes
 * the response, picks one series per counter and has TransformBatchInfoToWarpMetric turn each
 * series into samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.Common.VConnect;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class SpfVmPerformanceMetricsSet
    {
        private readonly IVConnectRepository _context;
        private readonly string _subscriptionId;
        private readonly int _vmConfigId;

        public SpfVmPerformanceMetricsSet(IVConnectRepository context, string subscriptionId, int vmConfigId)
        {
            _context = context;
            _subscriptionId = subscriptionId;
            _vmConfigId = vmConfigId;
        }

        /// <summary>
        /// Returns the CPU, memory and network sets in that order. It returns an empty list when
        /// the VM has no UniqueId or when the span matches no view type. countersIdMap is only
        /// handed on to the transform.
        /// </summary>
        public List<ResourceMetricSet> GetSpfVmPerformanceMetricsSet(DateTime validStartTime, DateTime validEndTime, TimeSpan timeGrain,
            Dictionary<string, int> countersIdMap)
        {
            // Get the VM config details based on VM config Id, which has the DS VM name and DS VM Id
            IVMConfigData vmConfigData = _context.GetVMConfig(_subscriptionId, _vmConfigId);

            // Without a UniqueId the SPF query has no VM to address, so the call stops here.
            if (string.IsNullOrEmpty(vmConfigData.UniqueId))
            {
                SelbeLix.WAP.Common.EventLogLogger.LogWarning(Localized.SpfDsVmIdIsNull);
                return new List<ResourceMetricSet>();
            }

            // The stamp id comes back through the out parameter, read from the same platform
            // connection that built the client.
            ICASpfClient spfClient = GetSpfClient(vmConfigData, _context, out string spfStampId);

            TimeSpan dateDiff = validEndTime - validStartTime;
            string viewType = string.Empty;

            // The TimeSpan components are compared, not the totals, and Hours is checked first. A
            // one-hour span gives Hours 1 and AnHour. A 24-hour span gives Hours 0 and Days 1, so
            // ADay. A 48-hour span gives Days 2 and Hours 0, so no view type is set.
            if (dateDiff.Hours == 1)
            {
                viewType = VMPerformanceViewType.AnHour;
            }
            else if (dateDiff.Days == 1)
            {
                viewType = VMPerformanceViewType.ADay;
            }
            else if (dateDiff.Days == 30)
            {
                viewType = VMPerformanceViewType.AMonth;
            }

            // An empty viewType means none of the three spans matched, so no query is sent.
            if (string.IsNullOrEmpty(viewType))
            {
                SelbeLix.WAP.Common.EventLogLogger.LogWarning(Localized.SpfViewTypeIsNull);
                return new List<ResourceMetricSet>();
            }

            // Get the VM Performance data from DS VMs
            List<SpfPerformanceData> spfDataResponse = spfClient.GetVmPerformanceData(spfStampId, vmConfigData.UniqueId, viewType);

            // A null response only logs a warning. The null is still passed on, and the transform
            // answers it with placeholder samples.
            if (spfDataResponse == null)
            {
                SelbeLix.WAP.Common.EventLogLogger.LogWarning(
                    string.Format(Localized.SpfServiceBusReponseIncorrectForVMPerformanceQuery));
            }

            // based on what warp expects for list of graphs,
            // transform the above spfDataResponse to SpfPerformanceData object created on the VCA side
            return TransformSpfVmPerfMetricsToResourceMetricSet(spfDataResponse,validStartTime,validEndTime,timeGrain,countersIdMap);
        }

        /// <summary>
        /// Wraps the repository's platform connection for the VM's ConnectionId and reads its stamp
        /// id as a string for the caller. SpfClientFactory then builds the client from that
        /// connection.
        /// </summary>
        private static ICASpfClient GetSpfClient(IVMConfigData vmConfigData, IVConnectRepository context, out string spfStampId)
        {
            SpfVmCloudConnection platformConnection =
                new SpfVmCloudConnection(context.GetPlatformConnection(vmConfigData.ConnectionId));
            spfStampId = platformConnection.StampId().ToString();
            return SpfClientFactory.GetSpfClient(platformConnection);
        }

        private List<ResourceMetricSet> TransformSpfVmPerfMetricsToResourceMetricSet(List<SpfPerformanceData> spfPerformanceDataArray,
            DateTime validStartTime, DateTime validEndTime, TimeSpan timeGrain, Dictionary<string, int> countersIdMap)
        {
            List<ResourceMetricSample> cpuResourceMetricSamples = new List<ResourceMetricSample>();
            List<ResourceMetricSample> memoryResourceMetricSamples = new List<ResourceMetricSample>();
            List<ResourceMetricSample> networkResourceMetricSamples = new List<ResourceMetricSample>();

            // For a null response, each of the three lists gets the same single sample object. It
            // is zero-valued and stamped 300 seconds after validStartTime, so every graph still
            // has one point.
            if (spfPerformanceDataArray ==  null)
            {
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
                networkResourceMetricSamples.Add(metricsSample);
            }
            else
            {
                // Filter SCVMM CPU perf metrics
                SpfPerformanceData cpuPerfMetrics = spfPerformanceDataArray.FirstOrDefault(metrics => Constants.Metrics.SpfCpuMetric.Equals(metrics.PerformanceCounter));
                // Only the first entry whose PerformanceCounter equals the CPU constant is used.
                // If none matches, the CPU list stays empty, and its set is still built below.
                if (cpuPerfMetrics != null)
                {
                    TransformBatchInfoToWarpMetric(cpuPerfMetrics, cpuResourceMetricSamples);
                }

                // Filter SCVMM Memory perf metrics
                SpfPerformanceData memoryPerfMetrics = spfPerformanceDataArray.FirstOrDefault(metrics => Constants.Metrics.SpfMemoryMetric.Equals(metrics.PerformanceCounter));
                if (memoryPerfMetrics != null)
                {
                    TransformBatchInfoToWarpMetric(memoryPerfMetrics, memoryResourceMetricSamples);
                }

                // Filter SCVMM Network perf metrics
                SpfPerformanceData networkPerfMetrics = spfPerformanceDataArray.FirstOrDefault(metrics => Constants.Metrics.SpfNetworkMetric.Equals(metrics.PerformanceCounter));
                if (networkPerfMetrics != null)
                {
                    TransformBatchInfoToWarpMetric(networkPerfMetrics, networkResourceMetricSamples);
                }
            }

            // Each list, empty or not, is wrapped with its metric name, its display name, the
            // requested range and timeGrain.
            ResourceMetricSet cpuResourceMetricSet = VMResourceMetricSet.GetVmResourceMetricSamples(Constants.Metrics.PercentageCpuName,
                    cpuResourceMetricSamples, validStartTime, validEndTime, timeGrain, Constants.Metrics.PercentageCpuDisplayName);

            ResourceMetricSet memResourceMetricSet = VMResourceMetricSet.GetVmResourceMetricSamples(Constants.Metrics.AvailableMemBytesName,
                    memoryResourceMetricSamples, validStartTime, validEndTime, timeGrain, Constants.Metrics.AvailableMemoryBytesDisplayName);

            ResourceMetricSet networkResourceMetricSet = VMResourceMetricSet.GetVmResourceMetricSamples(Constants.Metrics.NetworkInName,
                    networkResourceMetricSamples, validStartTime, validEndTime, timeGrain, Constants.Metrics.NetworkInput);

            return new List<ResourceMetricSet>()
            {
                cpuResourceMetricSet,
                memResourceMetricSet,
                networkResourceMetricSet
            };
        }

        /// <summary>
        /// Appends one sample per entry of TimeSamples, pairing TimeSamples[i] with
        /// PerformanceHistory[i] as Total. The loop is bounded by TimeSamples, so
        /// PerformanceHistory needs at least as many entries.
        /// </summary>
        private void TransformBatchInfoToWarpMetric(SpfPerformanceData spfPerfMetricArray, List<ResourceMetricSample> warpMetricArray)
        {
            for (int index = 0; index < spfPerfMetricArray.TimeSamples.Count(); index++)
            {
                // Minimum and Maximum stay at zero and Count at 1, so each sample carries its
                // single value only in Total.
                ResourceMetricSample metricsSample = new ResourceMetricSample()
                {
                    Count = 1,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    TimeCreated = spfPerfMetricArray.TimeSamples[index],
                    Total = spfPerfMetricArray.PerformanceHistory[index],
                };

                warpMetricArray.Add(metricsSample);
            }
        }
    }
}
