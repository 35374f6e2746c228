/*
 * Collects the hypervisors reported by the stored OpenStack platform connections and checks their
 * count and total vCPUs against the license quotas for the OpenStack feature. GetAllHostInfo
 * queries each connection through GetHosts and merges the results into one dictionary keyed by
 * host IP and name, so a host seen through several connections counts once. CheckValidity sends
 * the count and vCPU sum to VConnectLicenseManager. GetUsageTrackerHostSummary reduces the same
 * dictionary to the host count and the total, minimum and maximum vCPUs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common.UsageTracker;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using System.Data.Entity;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Platforms.OpenStack;

namespace SelbeLix.WAP.VConnect.Common.Service
{
    internal class OpenStackHostLicenseService
    {
        private readonly IVConnectRepositoryFactory _repoFactory;

        public OpenStackHostLicenseService(IVConnectRepositoryFactory repoFactory)
        {
            _repoFactory = repoFactory;
        }

        public Dictionary<string, HypervisorDetail> GetAllHosts()
        {
            var start = DateTime.Now;

            var allHostInfo = GetAllHostInfo();

            var _ = DateTime.Now - start;

            return allHostInfo;
        }

        public void CheckLicenseValidityForHosts(Dictionary<string, HypervisorDetail> allHosts)
        {
            CheckValidity(allHosts);
        }

        public UsageTrackerHostSummary GetUsageTrackerHostSummary()
        {
            var allHostInfo = GetAllHostInfo();

            var hostSummary = new UsageTrackerHostSummary()
            {
                TotalHosts = allHostInfo.Count,
                TotalHostCpus = allHostInfo.Values.Sum(v => v.TotalVcpus),
                MinHostCpus = allHostInfo.Values.Min(v => v.TotalVcpus),
                MaxHostCpus = allHostInfo.Values.Max(v => v.TotalVcpus),
            };

            return hostSummary;
        }

        public void CheckValidity(Dictionary<string, HypervisorDetail> allHostInfo)
        {
            VConnectLicenseManager.CheckHostCountQuota(allHostInfo.Count, VConnectConstants.OpenStackConnectFeature);

            // The CPU quota is checked against the summed TotalVcpus of the deduplicated hosts;
            // for example, hosts with 16 and 32 vCPUs give 48.
            VConnectLicenseManager.CheckCpuPackagesQuota(allHostInfo.Values.Sum(v => v.TotalVcpus), VConnectConstants.OpenStackConnectFeature);
        }

        public Dictionary<string, HypervisorDetail> GetAllHostInfo()
        {
            using (var context = _repoFactory.Create())
            {
                var allHostInfo = new Dictionary<string, HypervisorDetail>();
                // Only OpenStack connections are read, and the query is enumerated inside the
                // using block before the context is disposed.
                IEnumerable<VConnect.Api.Data.PlatformConnectionData> openStackConnections = context.PlatformConnections
                                                                                            .Where(c => c.ConnectionType == ConnectionTypeEnum.OpenStack);

                foreach (VConnect.Api.Data.PlatformConnectionData connection in openStackConnections)
                {
                    var osConnection = new OpenStackConnection(connection);
                    var hostSummary = GetHosts(osConnection);
                    // GetHosts returns null when fetching fails, so that connection adds no hosts
                    // and the scan goes on with the next one.
                    if (hostSummary != null)
                    {
                        foreach (HypervisorDetail host in hostSummary.HypervisorsList)
                        {
                            string hostKey = GetHostKey(host.HostIp, host.HypervisorHostname);
                            if (!allHostInfo.ContainsKey(hostKey))
                            {
                                allHostInfo.Add(hostKey, host);
                            }
                        }
                    }
                }

                return allHostInfo;
            }
        }

        public void CheckLicenseValidityForHost(OpenStackConnection connection)
        {
            var allHostInfo = GetAllHostInfo();

            // The given connection is queried on its own after the stored ones, so its hosts are
            // counted even if it is not a stored OpenStack connection; duplicates fall out by the
            // same key rule.
            var hostSummary = GetHosts(connection);
            if (hostSummary != null)
            {
                foreach (HypervisorDetail host in hostSummary.HypervisorsList)
                {
                    string hostKey = GetHostKey(host.HostIp, host.HypervisorHostname);
                    if (!allHostInfo.ContainsKey(hostKey))
                    {
                        allHostInfo.Add(hostKey, host);
                    }
                }
            }

            CheckValidity(allHostInfo);
        }

        public OpenStackHypervisors GetHosts(OpenStackConnection osConnection)
        {
            OpenStackHypervisors result = null;
            try
            {
                var client = new VConnectOpenStackClient(osConnection, null);
                // Task.Run moves the asynchronous call onto the thread pool, so blocking on Result
                // does not wait on the caller's synchronization context; any failure, including
                // the AggregateException from Result, reaches the catch below.
                result = Task.Run(async () => await client.GetHypervisors()).Result;
                return result;
            }
            catch (Exception ex)
            {
                // The error is logged and null is returned rather than thrown; callers treat null
                // as a connection with no hosts.
                EventLogLogger.LogError($"Exception occurred while fetching count of vCpus. Exception:{ex.Message}-{ex}");
                return result;
            }
        }

        private static string GetHostKey(string hostIp, string hostName)
        {
            return $"{hostIp}:{hostName}";
        }
    }
}
