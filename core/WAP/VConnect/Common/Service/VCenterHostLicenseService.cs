/*
 * Collects the host inventory from every stored vSphere connection and checks it against license
 * quotas. GetAllHostInfo opens a repository, asks each vSphere connection for its hosts through
 * GetHosts, and merges them into one map keyed by host name, optionally gathering distinct vCenter
 * version strings. CheckValidity turns that map into a host count and a CPU package total for the
 * license manager, and CheckLicenseValidityForHost adds the hosts of a connection not yet stored
 * before checking. GetUsageTrackerHostSummary reduces the same map to aggregate CPU, memory and
 * datastore figures, while AddAvailabilityData fills free-capacity fields on a connection data
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SimpleClient;
using SimpleClient.Info;
using SimpleClient.Providers;
using VMware.Vim;
using SimpleClient.VM;
using SimpleClient.NIC;
using SimpleClient.DVS;
using SimpleClient.DVPortGroup;
using SimpleClient.QueryProperties;
using SimpleClient.Services;
using SimpleClient.Cluster;
using SimpleClient.Template;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using System.Data.Entity;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Common.UsageTracker;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Common.Service
{
    public class VCenterHostLicenseService
    {
        /// <summary>
        /// Repository factory; each GetAllHostInfo call creates its own repository and disposes it
        /// when done.
        /// </summary>
        private readonly IVConnectRepositoryFactory car;

        public VCenterHostLicenseService(IVConnectRepositoryFactory repositoryFactory)
        {
            car = repositoryFactory;
        }

        public Dictionary<string, HostInfo> GetAllHosts()
        {
            DateTime starttime = DateTime.Now;
            var allHosts = GetAllHostInfo();
            var timetaken = DateTime.Now - starttime;

            return allHosts;
        }

        public void CheckLicenseValidityForHosts(Dictionary<string, HostInfo> allHosts)
        {
            CheckValidity(allHosts);
        }

        public UsageTrackerHostSummary GetUsageTrackerHostSummary()
        {
            UsageTrackerHostSummary result = new UsageTrackerHostSummary();
            List<string> versions = null;
            // Passing true makes GetHosts also query each vCenter's version, so versions holds the
            // distinct non-empty strings across all connections.
            var allHosts = GetAllHostInfo(out versions, true);

            result.VCenterVersions = versions;
            result.TotalHosts = allHosts.Count;
            // Each aggregate below walks the same merged host map, where host names repeated
            // across connections were already reduced to the first one seen.
            result.TotalHostCpus = allHosts.Values.Sum(host => host.CpuInfo.MaxCpus);
            result.MinHostCpus = allHosts.Values.Min(host => host.CpuInfo.MaxCpus);
            result.MaxHostCpus = allHosts.Values.Max(host => host.CpuInfo.MaxCpus);
            result.TotalMemorySizeBytes = allHosts.Values.Sum(host => host.MemoryInfo.MemorySize);
            result.TotalCpuCores = allHosts.Values.Sum(host => host.CpuInfo.NoOfCores);
            result.MinCpuCores = allHosts.Values.Min(host => host.CpuInfo.NoOfCores);
            result.MaxCpuCores = allHosts.Values.Max(host => host.CpuInfo.NoOfCores);
            result.MinCpuMhz = allHosts.Values.Min(host => host.CpuInfo.MaxCPUMHz);
            result.MaxCpuMhz = allHosts.Values.Max(host => host.CpuInfo.MaxCPUMHz);
            result.MinAvailableDataStoreSpaceMB = allHosts.Values.Min(host => host.AvailableDataStoreSpaceMB);
            result.MaxAvailableDataStoreSpaceMB = allHosts.Values.Max(host => host.AvailableDataStoreSpaceMB);

            return result;
        }

        public void CheckValidity(Dictionary<string, HostInfo> allHosts)
        {
            // The host count and the CPU package total go to separate quota checks, each tagged
            // with the same caller string.
            VConnectLicenseManager.CheckHostCountQuota(allHosts.Values.Count, "LicenseCheckService.CheckValidity");
            // A host reporting zero CPU packages is still counted as one, so hosts with 2, 0 and 4
            // packages give a total of 7.
            VConnectLicenseManager.CheckCpuPackagesQuota(allHosts.Values.Sum(h => {
                if (h.CpuInfo.MaxCpus == 0)
                {
                    return 1;
                }
                else
                {
                    return h.CpuInfo.MaxCpus;
                }
            }), "LicenseCheckService.CheckValidity");
        }

        public Dictionary<string, HostInfo> GetAllHostInfo()
        {
            List<string> unusedVersions = null;
            return GetAllHostInfo(out unusedVersions);
        }

        public Dictionary<string, HostInfo> GetAllHostInfo(out List<string> vcenterVersions, bool isGetVCenterVersions = false)
        {
            using (var repo = car.Create())
            {
                vcenterVersions = new List<string>();
                var allHosts = new Dictionary<string, HostInfo>();
                // Only connections whose type numerically matches the VSphere enum value are read;
                // both sides are cast to int for the comparison.
                var allConns = repo.PlatformConnections.Where(x => (int)x.ConnectionType == (int)Public.Contracts.ConnectionTypeEnum.VSphere);
                foreach (var conn in allConns)
                {
                    var connData = new VSphereConnectionData(conn);
                    string vcenterVersion = null;
                    var hosts = GetHosts(connData, out vcenterVersion, isGetVCenterVersions);

                    // Versions are collected without duplicates, and null or empty results from
                    // connections that were not asked for a version, or whose lookup failed, are
                    // skipped.
                    if (!String.IsNullOrEmpty(vcenterVersion))
                    {
                        if (!vcenterVersions.Contains(vcenterVersion))
                        {
                            vcenterVersions.Add(vcenterVersion);
                        }
                    }

                    // GetHosts returns null when every attempt fails, so an unreachable connection
                    // contributes no hosts instead of ending the scan.
                    if (hosts != null)
                    {
                        foreach (var host in hosts)
                        {
                            // Host names are the keys; when two connections report the same name,
                            // the host from the earlier connection is kept.
                            if (!allHosts.ContainsKey(host.Name))
                            {
                                allHosts.Add(host.Name, host);
                            }
                        }
                    }
                }
                return allHosts;
            }
        }

        public void CheckLicenseValidityForHost(IVSphereConnectionData hc)
        {
            // The passed connection may not be in the repository yet, so its hosts are merged into
            // the stored ones, with stored entries winning on name clashes, and the combined set
            // is checked.
            var allHosts = GetAllHostInfo();
            var hosts = GetHosts(hc);
            if (hosts != null)
            {
                foreach (var host in hosts)
                {
                    if (!allHosts.ContainsKey(host.Name))
                    {
                        allHosts.Add(host.Name, host);
                    }
                }
            }
            
            CheckValidity(allHosts);
        }

        public List<HostInfo> GetHosts(IVSphereConnectionData hc)
        {
            string unusedVersion = null;
            return GetHosts(hc, out unusedVersion, false);
        }

        /// <summary>
        /// Calls the client up to four times (counter values 0 through 3), swallowing exceptions
        /// and stopping at the first successful result; hosts stays null if none succeeds.
        /// </summary>
        public List<HostInfo> GetHosts(IVSphereConnectionData hc, out string version, bool isGetVersion = false)
        {
            bool success = false;
            int i = 0;
            var vsc = new VSphereClient(hc);
            List<HostInfo> hosts = null;
            version = null;
            do
            {
                VSphereClientResult result = null;
                try
                {
                    result = vsc.GetHosts();
                    if (result != null && result.IsSuccess)
                    {
                        success = true;
                        hosts = result.GetResult<List<HostInfo>>();
                        break;
                    }
                }
                catch (Exception)
                {
                }
                if (success) break;
            } while (i++ < 3);

            // The version loop continues with the same counter i and success flag left by the host
            // loop above, so its attempts depend on how that loop ended.
            if (isGetVersion)
            {
                do
                {
                    VSphereClientResult result = null;
                    try
                    {
                        result = vsc.GetVCenterVersion();
                        if (result != null && result.IsSuccess)
                        {
                            success = true;
                            version = result.GetResult<string>();
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    if (success) break;
                } while (i++ < 3);
            }
            return hosts;
        }
        public void AddAvailabilityData(VSphereConnInfo connection, IVSphereConnectionData data)
        {
            try
            {
                // Opens a separate client with the connection's URL, credentials, SSO and
                // certificate flags, and reads free CPU and memory from the root resource pool.
                var client = new SimpleClient.SimpleClient(data.HostServerUrl, data.UserName, data.Password, data.IsNotDisableSSO, data.IsNotIgnoreCert);
                ResourcePoolData rp = client.GetRootResourcePoolDetails();
                data.AvailableCPUMHz = rp.AvailableCPUMHz;
                data.AvailableMemoryMB = rp.AvailableMemoryMB;
                var dss = client.GetDataStores();
                if (dss != null && dss.Any())
                {
                    // Only the first datastore returned is recorded; its free bytes become whole
                    // megabytes by integer division, so 5,368,709,120 bytes gives 5120.
                    var ds = dss.First();
                    data.DataStoreName = ds.Name;
                    data.AvailableDataStoreSpaceMB = ds.FreespaceBytes / (1024L * 1024L);
                }
            }
            catch (Exception ex)
            {
                // Any failure is traced and swallowed, so fields set before the failure, such as
                // CPU and memory, stay on the data object.
                Trace.TraceError("Exception in VCenterHostLicenseService.AddAvailabilityData(): {0}", ex);
            }
        }
    }
}
