/*
 * Runs every nine minutes to recheck host licensing and, at a longer configurable interval, to
 * upload a usage summary. DoProcess first checks each licensed connection type (vCenter, SPF VM
 * cloud, OpenStack). For each one it loads all hosts, writes their host and CPU counts into the
 * license manager's shared used-host record under a static lock, validates them, and sets or
 * clears that type's license violation. It then decides whether an upload is due, using static
 * state kept for the life of the process plus the last-attempt time stored in the database. When
 * the tracker endpoint responds, it sends the summary and writes the new attempt time back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.Common.UsageTracker;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using Newtonsoft.Json;
using SimpleClient.Info;
using HostCountInfo = SelbeLix.WAP.VConnect.DataContracts.HostCountInfo;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using UsageTrackerRestClient = SelbeLix.WAP.Billing.Common.UsageTracker.UsageTrackerRestClient;
using OSPlatform = SelbeLix.WAP.VConnect.Public.Contracts.OSPlatform;
using VConfigOperationStatus = SelbeLix.WAP.VConnect.Public.Contracts.Provider.ResourceConfigOperationStatus;

namespace SelbeLix.WAP.VConnect.Api.Engine
{
    /// <summary>
    /// All usage-upload state lives in static fields, so every instance in the process shares one
    /// upload schedule.
    /// </summary>
    public class LicenseValidationScheduledTask : VConnectScheduledTaskBase
    {
        /// <summary>
        /// Tick period handed to the base scheduler; the license checks run on every tick, while
        /// uploads are gated separately by UsageUploadInterval.
        /// </summary>
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(9);
        /// <summary>
        /// DateTime.MinValue means the stored last-attempt time has not been loaded since startup;
        /// after that it holds the latest attempt made here or read from the database.
        /// </summary>
        private static DateTime LastUsageUploadAttemptTimestamp = DateTime.MinValue;
        /// <summary>
        /// Default upload period, replaced from the database only when the tracker is enabled.
        /// </summary>
        private static TimeSpan UsageUploadInterval = TimeSpan.FromHours(12);
        private static bool isUsageTrackerEnabled = true;
        /// <summary>
        /// Once true, the tracker settings are not read again for the life of the process, so
        /// configuration changes take effect only after a restart.
        /// </summary>
        private static bool isUsageTrackerInfoInitialized;
        private static string usageTrackerUrl = "https://usage.example/api/Usage";
        /// <summary>
        /// Serializes this task's writes to the license manager's shared used-host counts; each
        /// connection type holds it only around its count update, not around host loading or
        /// validation.
        /// </summary>
        private static readonly object hostQuotaLock = new object();

        public LicenseValidationScheduledTask(IVConnectRepositoryFactory repositoryFactory) : 
            base(repositoryFactory, "LicenseValidationScheduledTask", Interval)
        {
            // NOP
        }

        /// <summary>
        /// Demo mode and an invalid database setting end the tick before any license check. The
        /// upload logic runs only after all enabled license checks, each of which catches its own
        /// errors.
        /// </summary>
        public override void DoProcess()
        {
            if(Utils.IsDemoMode)
            {
                // return if running under demo mode - no UT
                return;
            }

            // Without valid database settings, neither the license checks nor the usage upload run
            // on this tick.
            if (!this._repositoryFactory.ValidateDbSetting())
            {
                return;
            }

            using (IVConnectRepository context = GetDataContext())
            {
                // Set only when LastUsageUploadAttemptTimestamp changed and must be written back
                // to the database at the end of the tick.
                bool timeToUploadUsageData = false;

                if (VConnectLicenseManager.IsFeatureEnabled("Core"))
                {
                    CheckVCenterLicenseValidityForHosts();
                }

                if (VConnectLicenseManager.IsFeatureEnabled("SpfVmCloudConnect"))
                {
                    CheckSpfVmCloudLicenseValidityForHosts();
                }

                if (VConnectLicenseManager.IsFeatureEnabled("OpenStackConnect"))
                {
                    CheckOpenStackLicenseValidityForHosts();
                }

                try
                {
                    if (!isUsageTrackerInfoInitialized)
                    {
                        // Initialize config properties about the usage tracker, once.
                        isUsageTrackerEnabled = context.IsUsageTrackerEnabled();
                        // Marked done before the URL and interval are read, so if either read
                        // throws, initialization is not retried and the catch below stamps an
                        // attempt time.
                        isUsageTrackerInfoInitialized = true;
                        usageTrackerUrl = context.UsageTrackerUrl();
                        if (isUsageTrackerEnabled)
                        {
                            // When the tracker is disabled the interval keeps its 12-hour default,
                            // which has no effect because no upload is attempted.
                            UsageUploadInterval = context.UsageTrackerUploadInterval();
                        }
                    }

                    if (isUsageTrackerEnabled)
                    {
                        // Init LastUsageUploadAttemptTimestamp for the very first attempt after the service startup. 
                        if (LastUsageUploadAttemptTimestamp == DateTime.MinValue)
                        {
                            // Loading the stored time on the first tick keeps a service restart
                            // from uploading again while the last attempt, possibly by another
                            // machine, is still within the interval.
                            LastUsageUploadAttemptTimestamp = context.UsageTrackerLastUploadAttemptedTimestamp();
                        }

                        // check if it is time to upload (again) 
                        if (DateTime.UtcNow - LastUsageUploadAttemptTimestamp >= UsageUploadInterval)
                        {
                            LastUsageUploadAttemptTimestamp = context.UsageTrackerLastUploadAttemptedTimestamp();
                            // re-check the timestamp obtained from DB (potential, a latest attempt by another machine in MSP environment)
                            if (DateTime.UtcNow - LastUsageUploadAttemptTimestamp >= UsageUploadInterval)
                            {
                                // check if we have internet connection, only then send data and mark as successful attempt, 
                                // otherwise it retry once in this scheduled interval again until successful send.
                                if (CheckForInternetConnection(usageTrackerUrl))
                                {
                                    // Send usage
                                    SendUsageTrackerInfo(context);
                                    // SendUsageTrackerInfo swallows its own errors, so once the
                                    // connectivity check passes the attempt counts as made even if
                                    // the post itself failed.
                                    LastUsageUploadAttemptTimestamp = DateTime.UtcNow;
                                    timeToUploadUsageData = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Mark successful attempt at first sight of an unhandled error to avoid repeated uploads
                    LastUsageUploadAttemptTimestamp = DateTime.UtcNow;
                    timeToUploadUsageData = true;
                }

                // Errors while saving are ignored. The in-memory timestamp still holds off further
                // uploads from this process, but another machine or a restarted service reading
                // the database may upload again.
                if (timeToUploadUsageData)
                {
                    try
                    {
                        context.UpdateUsageTrackerLastUploadAttemptedTimestamp(LastUsageUploadAttemptTimestamp);
                        context.SaveChanges();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A failure anywhere in loading, counting or validating marks the vCenter feature as in
        /// violation with the exception message, while a full successful pass clears it, so the
        /// violation state follows the latest tick.
        /// </summary>
        private void CheckVCenterLicenseValidityForHosts()
        {
            var CONNECTION_TYPE_NAME = VConnectConstants.ProductFeatures[Public.Contracts.ConnectionTypeEnum.VCenter];

            try
            {
                var vcenterAllHostsInfo = new VCenterHostLicenseService(_repositoryFactory).GetAllHosts();

                lock (hostQuotaLock)
                {
                    // Counts are updated before validation, so they reflect the current host list
                    // even when validation then throws.
                    UpdateVCenterUsedHostQuota(vcenterAllHostsInfo);
                }

                new VCenterHostLicenseService(_repositoryFactory).CheckLicenseValidityForHosts(vcenterAllHostsInfo);
                VConnectLicenseManager.ClearLicenseViolation(CONNECTION_TYPE_NAME);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                VConnectLicenseManager.SetLicenseViolation(CONNECTION_TYPE_NAME, ex.Message);
            }
        }

        /// <summary>
        /// Does nothing until the license manager has a used-host record. Example: three hosts with
        /// 2, 2 and 1 CPU packages give HostCount 3 and HostCpuCount 5.
        /// </summary>
        private static void UpdateVCenterUsedHostQuota(Dictionary<string, HostInfo> vcenterAllHostsInfo)
        {
            if (VConnectLicenseManager.usedHostInfo == null)
                return;

            HostCountInfo vcenterHostCountInfo = VConnectLicenseManager.usedHostInfo.VCenterHostInfo;
            vcenterHostCountInfo.HostCount = vcenterAllHostsInfo.Count;
            vcenterHostCountInfo.HostCpuCount = vcenterAllHostsInfo.Sum(h => h.Value.NumCpuPackages);
        }

        /// <summary>
        /// Same pattern as the vCenter check, for SPF VM cloud hosts and their own violation entry.
        /// </summary>
        private void CheckSpfVmCloudLicenseValidityForHosts()
        {
            var CONNECTION_TYPE_NAME = VConnectConstants.ProductFeatures[Public.Contracts.ConnectionTypeEnum.SpfVmCloud];

            try
            {
                var spfAllHostsInfo = new SpfHostLicenseService(_repositoryFactory).GetAllHosts();

                lock (hostQuotaLock)
                {
                    UpdateHostCountUsedQuota(spfAllHostsInfo);
                }

                new SpfHostLicenseService(_repositoryFactory).CheckLicenseValidityForHosts(spfAllHostsInfo);
                VConnectLicenseManager.ClearLicenseViolation(CONNECTION_TYPE_NAME);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                VConnectLicenseManager.SetLicenseViolation(CONNECTION_TYPE_NAME, ex.Message);
            }
        }

        /// <summary>
        /// CPU usage here comes from each host's CpuCount; hosts with 8 and 16 give HostCount 2 and
        /// HostCpuCount 24.
        /// </summary>
        private static void UpdateHostCountUsedQuota(Dictionary<string, SPFVmHostDetails> spfAllHostsInfo)
        {
            if (VConnectLicenseManager.usedHostInfo == null)
                return;

            HostCountInfo spfHostCountInfo = VConnectLicenseManager.usedHostInfo.SpfHostInfo;
            spfHostCountInfo.HostCount = spfAllHostsInfo.Count;
            spfHostCountInfo.HostCpuCount = spfAllHostsInfo.Sum(h => h.Value.CpuCount);
        }

        /// <summary>
        /// Same pattern again, for OpenStack hypervisors.
        /// </summary>
        private void CheckOpenStackLicenseValidityForHosts()
        {
            var CONNECTION_TYPE_NAME = VConnectConstants.ProductFeatures[Public.Contracts.ConnectionTypeEnum.OpenStack];

            try
            {
                var openStackAllHostsInfo = new OpenStackHostLicenseService(_repositoryFactory).GetAllHosts();

                lock (hostQuotaLock)
                {
                    UpdateOpenStackHostUsedQuota(openStackAllHostsInfo);
                }

                new OpenStackHostLicenseService(_repositoryFactory).CheckLicenseValidityForHosts(openStackAllHostsInfo);
                VConnectLicenseManager.ClearLicenseViolation(CONNECTION_TYPE_NAME);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                VConnectLicenseManager.SetLicenseViolation(CONNECTION_TYPE_NAME, ex.Message);
            }
        }

        /// <summary>
        /// The CPU figure sums each hypervisor's VcpusUsed, so it follows virtual CPUs in use;
        /// hypervisors using 10 and 6 give HostCount 2 and HostCpuCount 16.
        /// </summary>
        private static void UpdateOpenStackHostUsedQuota(Dictionary<string, HypervisorDetail> openStackAllHostsInfo)
        {
            if (VConnectLicenseManager.usedHostInfo == null)
                return;

            HostCountInfo spfHostCountInfo = VConnectLicenseManager.usedHostInfo.OpenStackHostInfo;
            spfHostCountInfo.HostCount = openStackAllHostsInfo.Count;
            spfHostCountInfo.HostCpuCount = openStackAllHostsInfo.Sum(h => h.Value.VcpusUsed);
        }

        /// <summary>
        /// Builds a summary of license, host and environment figures, serializes it to JSON,
        /// encodes it and posts it to the tracker URL. Every exception is swallowed, so the caller
        /// cannot tell whether the upload succeeded.
        /// </summary>
        private void SendUsageTrackerInfo(IVConnectRepository context)
        {
            // Send Usage tracker data to webservice.
            try
            {
                UsageTrackerSummary summary = new UsageTrackerSummary();
                summary.HostSummary = new VCenterHostLicenseService(_repositoryFactory).GetUsageTrackerHostSummary();
                summary.HostSummary = new SpfHostLicenseService(_repositoryFactory).GetUsageTrackerHostSummary();
                summary.HostSummary = new OpenStackHostLicenseService(_repositoryFactory).GetUsageTrackerHostSummary();
                // License details are taken from the license manager's current activation.
                summary.LicenseSummary = new UsageTrackerLicenseSummary(VConnectLicenseManager.Activation);

                // The environment figures are written into the summary's own env object, so they
                // are included when the summary is serialized.
                UsageTrackerEnvSummary envSummary = summary.EnvSummary;
                envSummary.AssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                envSummary.DatabaseVersion = (context.GetCurrentConfiguredDBVersion()).ToString();

                envSummary.TotalConnections = context.PlatformConnections.Count();
                // Configurations in either Blocked or Error state count as errored.
                envSummary.TotalErrorVMConfigs = context.VMConfigDatas.Count(vm => vm.OperationStatus == VConfigOperationStatus.Blocked || vm.OperationStatus == VConfigOperationStatus.Error);
                envSummary.TotalVMConfigs = context.VMConfigDatas.Count();

                envSummary.TotalLinuxTemplates = context.VMTemplateDefs.Count(t => t.Platform == OSPlatform.Linux);
                envSummary.TotalWindowsTemplates = context.VMTemplateDefs.Count(t => t.Platform == OSPlatform.Windows);

                envSummary.TotalAzureStackSubscriptions = context.Subscriptions.Count(t => "Azure Stack".Contains(t.SubscriptionName));

                // Kept in its own try so that a failure reading the additional settings leaves the
                // backup flags at their defaults while the rest of the summary is still sent.
                try
                {
                    var additionalConfig = context.GetAdditionalSettings();
                    envSummary.IsHyperVBackupsEnabled = additionalConfig.IsHyperVBackupsEnabled;
                    envSummary.IsVMwareBackupsEnabled = additionalConfig.IsVMwareBackupsEnabled;
                    envSummary.IsVMwareBackupsEnabled = additionalConfig.IsVMwareBackupsEnabled;
                }
                catch (Exception)
                {
                }

                string usageData = JsonConvert.SerializeObject(summary);
                // The JSON is sent as Base64 of its UTF-8 bytes; for example the text {} becomes
                // e30=.
                usageData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(usageData));
                var client = new UsageTrackerRestClient(usageTrackerUrl, "<USAGE_SERVICE_USER>", "<USAGE_SERVICE_KEY>", null);
                // Waits at most one minute. On timeout the method returns without knowing the
                // outcome, and a post that faults within the wait surfaces as an exception that
                // the catch below absorbs.
                client.PostAsync<string>(new Uri(usageTrackerUrl), usageData).Wait(TimeSpan.FromMinutes(1));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks whether the given URL can be reached.
        /// </summary>
        public static bool CheckForInternetConnection(string url)
        {
            // Returns true as soon as a response stream can be opened, closing it unread; any
            // failure, such as a name resolution, connection or HTTP error status, returns false.
            try
            {
                using (var client = new System.Net.WebClient())
                using (client.OpenRead(url))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
