using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Common.UsageTracker;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
namespace SelbeLix.WAP.VConnect.Common.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WAP.VConnect.Platforms.SpfVmCloud;
    using WAP.VConnect.ScriptExtensions.SpfVmCloud;

    /// <summary>
    /// Provides services for managing hosts in the WAP VConnect system.
    /// </summary>
    /// <remarks>
    /// The SpfHostLicenseService class offers functionality to interact with hosts managed by the VirtualConnect system.
    /// It includes methods for retrieving host information, filtering hosts based on their license status, and updating host details.
    /// This service is crucial for maintaining an accurate overview of hosts, ensuring that licensing requirements are met,
    /// and that host information is up-to-date in the system.
    /// </remarks>
    public class SpfHostLicenseService
    {
        private readonly IVConnectRepositoryFactory repositoryFactory;

        /// <summary>
        /// Initializes a new instance of the SpfHostLicenseService class.
        /// </summary>
        /// <param name="repositoryFactory">The factory that creates repository instances for data access.</param>
        public SpfHostLicenseService(IVConnectRepositoryFactory repositoryFactory)
        {
            this.repositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// Retrieves information about all hosts from registered SpfVm clouds in WAP Vconnect.
        /// </summary>
        /// <returns>A dictionary of host details.</returns>
        public Dictionary<string, SPFVmHostDetails> GetAllHosts()
        {
            DateTime methodStart = DateTime.Now;
            Dictionary<string, SPFVmHostDetails> allHosts = this.GetAllHostInfo();
            TimeSpan methodExecutionTime = DateTime.Now - methodStart;

            return allHosts;
        }

        /// <summary>
        /// Checks the license validity for a collection of hosts.
        /// </summary>
        /// <param name="allHosts">Dictionary containing details of all hosts to be checked.</param>
        /// <remarks>
        /// This method checks the number of hosts and the total number of CPU sockets across all provided hosts
        /// against the license quota.
        /// </remarks>
        public void CheckLicenseValidityForHosts(Dictionary<string, SPFVmHostDetails> allHosts)
        {
            CheckValidity(allHosts);
        }

        /// <summary>
        /// Retrieves a summary of usage tracking information containing host information with CPU core/socket counts.
        /// </summary>
        /// <returns>Returns a UsageTrackerHostSummary containing details about hosts and their CPU counts.</returns>
        public UsageTrackerHostSummary GetUsageTrackerHostSummary()
        {
            UsageTrackerHostSummary summary = new UsageTrackerHostSummary();

            Dictionary<string, SPFVmHostDetails> hostDetails = this.GetAllHostInfo();

            // Min and Max below throw on an empty sequence, so a summary with no reachable hosts
            // does not complete.
            summary.TotalHosts = hostDetails.Count;

            // CPU socket counts

            summary.TotalHostCpus = hostDetails.Values.Sum((host) => host.CpuCount);

            // Min and Max are per-host socket counts; for hosts with 2, 2 and 4 sockets they are 2
            // and 4, with a total of 8.
            summary.MinHostCpus = hostDetails.Values.Min((host) => host.CpuCount);

            summary.MaxHostCpus = hostDetails.Values.Max((host) => host.CpuCount);

            return summary;
        }

        #region Packages

        /// <summary>
        /// Checks the validity of a list of hosts including hosts across all Spf Vm clouds in vConnect against license constraints.
        /// </summary>
        /// <param name="allHosts">A Dictionary of hosts to be checked for license validity.</param>
        /// <remarks>
        /// This method checks the total number of hosts and the total number of CPU sockets (across all these hosts)
        /// against the license limits.
        /// </remarks>
        public static void CheckValidity(Dictionary<string, SPFVmHostDetails> allHosts)
        {
            // Host count and socket count are checked separately, host count first, against their
            // own quotas.
            VConnectLicenseManager.CheckHostCountQuota(allHosts.Count, "");
            // The socket total is the sum of NoOfProcessorSockets; for example, three hosts with
            // 2, 2 and 4 sockets count as 8 packages.
            VConnectLicenseManager.CheckCpuPackagesQuota(allHosts.Values.Sum((Func<SPFVmHostDetails, int>)(host => host.CpuCount)), "");
        }

        /// <summary>
        /// Retrieves information about all hosts across Spf Vm clouds in vConnect.
        /// </summary>
        /// <returns>
        /// A Dictionary where each entry is a key-value pair; the key is the name of the host,
        /// and the value is the host information.
        /// </returns>
        public Dictionary<string, SPFVmHostDetails> GetAllHostInfo()
        {
            using (IVConnectRepository Vrepo = repositoryFactory.Create())
            {
                Dictionary<string, SPFVmHostDetails> allHostsInfo = new Dictionary<string, SPFVmHostDetails>();

                // Only SpfVm cloud connections are read; other platform types contribute no hosts.
                foreach (var conn in Vrepo.PlatformConnections.Where(p => p.ConnectionType == Public.Contracts.ConnectionTypeEnum.SpfVmCloud))
                {
                    var connection = new SpfVmCloudConnection(conn);

                    // A failing connection is skipped so that one unreachable cloud does not hide
                    // the hosts of the others; those hosts then go missing from the totals and the
                    // quota checks.
                    try
                    {
                        // When two connections report a host with the same name, the first one
                        // read wins and later duplicates are dropped, so each host counts once
                        // towards the quotas.
                        foreach (var host in GetHosts(connection))
                        {
                            if (!allHostsInfo.ContainsKey(host.Name))
                            {
                                allHostsInfo.Add(host.Name, host);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //skip connection if any error in execution, either due to cast error
                        //or because scriptactions is not running, or script errors, etc.
                    }
                }

                return allHostsInfo;
            }
        }

        /// <summary>
        /// Retrieves the license information and host information for a Spf Vm cloud
        /// and check license.
        /// </summary>
        /// <remarks>
        /// This method checks if the license of all hosts including the one associated with a given Spf Vm cloud connection is compliant.
        /// It calculates the total number of sockets (CPUs) across all hosts and compares this with the license quota.
        /// </remarks>
        public void CheckLicenseValidityForHost(SpfVmCloudConnection spfConnection)
        {
            // Starts from the hosts already registered so that the quota covers the whole estate
            // plus the cloud being added, not that cloud alone.
            Dictionary<string, SPFVmHostDetails> licenseCheckHosts = this.GetAllHostInfo();
            var hosts = GetHosts(spfConnection);
            if (hosts != null)
            {
                foreach (var host in hosts)
                {
                    // A host already known by name keeps its stored details, so it adds no extra
                    // host or sockets.
                    if (!licenseCheckHosts.ContainsKey(host.Name))
                    {
                        licenseCheckHosts.Add(host.Name, host);
                    }
                }
            }

            CheckValidity(licenseCheckHosts);
        }

        /// <summary>
        /// Retrieves information about all hosts in a cloud associated with an Spf Vm cloud connection.
        /// </summary>
        /// <param name="spfConnection">The connection object representing an Spf Vm cloud connection.</param>
        /// <returns>
        /// A list where each item is information about a host in the cloud associated with Spf Vm cloud connection passsed in.
        /// In case of errors, an empty list is returned.
        /// </returns>
        public List<SPFVmHostDetails> GetHosts(SpfVmCloudConnection spfConnection)
        {
            try
            {
                List<SPFVmHostDetails> hosts = new List<SPFVmHostDetails>();
                GetSpfVmHostDetails script = new GetSpfVmHostDetails(null, spfConnection);

                // Runs the host-details script through the shared script runner, using the server
                // information resolved from the repository factory.
                ExecutionTaskResult result = SpfVmScriptExecutionHelper.ExecuteScriptOperation<SpfVmHostResult>(
                    scriptCommand: script,
                    serverInfo: ServerInfoFactory.GetInstance(repositoryFactory).GetServerInfo());

                // A failed script run is logged and gives an empty list, so callers cannot tell a
                // failure from a cloud with no hosts.
                if (!result.IsSuccess)
                {
                    EventLogLogger.LogError("Failed to get host information for SpfVm cloud. Message: {0}", result.Message);
                }
                else
                {
                    var hostResult = result.GetResult<SpfVmHostResult>().Details;
                    // A successful result without details also gives an empty list, so callers can
                    // always enumerate the result.
                    if (hostResult != null)
                    {
                        hosts = hostResult;
                    }
                }

                return hosts;
            }
            catch (Exception exception)
            {
                EventLogLogger.LogError("Failed to get host information for SpfVm cloud. Message: {0}, {1}", exception.Message, exception.StackTrace);
                return new List<SPFVmHostDetails>();
            }
        }

        #endregion
    }
}
