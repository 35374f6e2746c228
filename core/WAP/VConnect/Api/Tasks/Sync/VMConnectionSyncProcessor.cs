/*
 * Reconciles the VMs reported by one platform connection with the stored VM configuration records
 * of one subscription. SyncForSubscription narrows vCenter lists by folder and resource pool, then
 * matches each VM against the subscription's active configs by asset id and then by name.
 * Unmatched VMs go through ToVMConfigData, which checks the license quota and subscription limits,
 * finds or creates a compute instance, and builds the type-specific properties. New configs are
 * saved one at a time, and raw usage is then recorded for the whole batch. Operation logs go into
 * a list supplied by the caller, and this class only adds to that list.
 */
namespace SelbeLix.WAP.VConnect.Api.Tasks.Sync
{
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.Api.Data;
    using SelbeLix.WAP.VConnect.Api.DataContext;
    using SelbeLix.WAP.VConnect.Api.License;
    using SelbeLix.WAP.VConnect.Api.Service;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
    using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
    using SelbeLix.WAP.VConnect.Public.Contracts;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
    using Newtonsoft.Json;
    using SimpleClient;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    /// <summary>
    /// Works with one connection, one subscription and one repository passed in at construction, so
    /// one instance serves one sync pass for that pair.
    /// </summary>
    class VMConnectionSyncProcessor
    {
        private readonly PlatformConnectionData _connection;
        private readonly SubscriptionData _subscription;
        /// <summary>
        /// Supplied by the caller. ToVMConfigData appends one entry for each config it builds, and
        /// nothing in this class saves or clears the list.
        /// </summary>
        private readonly List<OperationLogData> _opLogs;
        private readonly IVConnectRepository _repository;

        public VMConnectionSyncProcessor(
            PlatformConnectionData connection,
            SubscriptionData subscription,
            List<OperationLogData> opLogs,
            IVConnectRepository repository)
        {
            _connection = connection;
            _subscription = subscription;
            _opLogs = opLogs;
            _repository = repository;
        }

        /// <summary>
        /// Returns how many new configs were created, and 0 for a null or empty list. Renames and
        /// root folder path updates are not counted.
        /// </summary>
        public int SyncForSubscription(List<VMInfo> vms, bool syncOnlyPreviouslyConfigured = false)
        {
            if (vms == null || vms.Count == 0)
            {
                return 0;
            }

            List<VMConfigData> newConfigsSinceLastSync = new List<VMConfigData>();

            // Only vCenter lists are filtered here, and templates are dropped. Azure and AWS lists
            // are used as given.
            if (_connection.ConnectionType == ConnectionTypeEnum.VCenter)
            {
                // The two branches differ only in how the folder is matched. With subscription
                // folder "Lab", the substring test in the else branch accepts parent folder
                // "Lab-Dev", while this branch requires exactly "Lab". The resource pool always
                // needs an exact match.
                if (syncOnlyPreviouslyConfigured == true)
                {
                    //If customer was unable to filter by target folder filter for resource pool
                    vms = vms.Where(v => !v.IsTemplate && (StringMatches(v.ParentFolderName, _subscription.FolderName) ||
                            StringMatches(v.ParentResourcePoolName, _subscription.ResourcePoolName))).ToList();
                }
                else
                {
                    //If customer was able to filter by target folder filter any resource pool matching partial folder name
                    vms = vms.Where(v => !v.IsTemplate && (StringContains(v.ParentFolderName, _subscription.FolderName) ||
                            StringMatches(v.ParentResourcePoolName, _subscription.ResourcePoolName))).ToList();
                }
            }

            // Loaded once, before the loop, and excludes both deleted states. Configs created
            // during this pass are not added to this list, so each VM is matched only against
            // records that existed before the call.
            var current_configs = _repository.VMConfigDatas.Where(vm =>
                (int)vm.CurrentState != (int)ResourceConfigState.Deleted &&
                (int)vm.CurrentState != (int)ResourceConfigState.VmNotFoundOrDeleted &&
                vm.SubscriptionId == _subscription.SubscriptionId &&
                vm.ConnectionType == _connection.ConnectionType).ToList();

            foreach (var vmInfo in vms)
            {
                // Skipping VMs with zero memory or CPU means the zero-size exception in
                // ToVMConfigData is not reached from this loop.
                if (vmInfo.ConfigMemoryMB == 0 || vmInfo.ConfigNumCpu == 0)
                {
                    continue;
                }

                // An asset id match comes first. The name lookup below runs only when no current
                // config matches by asset id.
                var config = current_configs.FirstOrDefault(v => VMSyncHelper.VerifyAssetId(v, vmInfo));
                if (config == null)
                {
                    // A config with the same name but no matching asset id is treated as the same
                    // VM. It is updated rather than duplicated.
                    var sameNameConfig = current_configs.FirstOrDefault(v => v.VMName == vmInfo.VMName);
                    if (sameNameConfig == null)
                    {
                        var newconfig = ToVMConfigData(vmInfo, _connection.ConnectionType);
                        // Null means the license quota or the subscription limits rejected the VM.
                        // The VM is then skipped without counting.
                        if (newconfig != null)
                        {
                            newConfigsSinceLastSync.Add(newconfig);

                            // Each new config is saved immediately, so configs added before a
                            // later failure in the loop stay stored.
                            VMConfigData result = _repository.VMConfigDatas.Add(newconfig);
                            _repository.SaveChanges();

                            // Writes a call log entry tagged "SYNC_NEW" through LogCall, with no
                            // host server.
                            LogCall(_subscription.SubscriptionId, vmInfo.VMName, "SYNC_NEW", false, null);
                            EventLogLogger.LogInfo("New VM found in Subscription {0} ConnectionName {1} ConnectionId {2} VM Name {3}",
                                _subscription.SubscriptionId, _connection.ConnectionName, _connection.ConnectionId, result.VMName);
                        }
                    }
                    else
                    {
                        EventLogLogger.LogInfo("VM {0} in the platform is now {1} for Subscription {2} ConnectionName {3} ConnectionId {4}",
                            sameNameConfig.VMName, vmInfo.VMName,
                            _subscription.SubscriptionId, _connection.ConnectionName, _connection.ConnectionId);

                        sameNameConfig.VMName = vmInfo.VMName;
                        _repository.SaveChanges();
                    }
                }
                else if (
                    _connection.ConnectionType == ConnectionTypeEnum.VCenter &&
                    config.GetCustomProperty(VConnectConstants.VMPropertyRootFolderPath) != _subscription.RootFolderPathForVMFolders
                    )
                {
                    // For an already known vCenter config, the root folder path property is
                    // rewritten only when it differs from the subscription's current value.
                    // Unchanged configs therefore trigger no save.
                    config.SetCustomProperty(VConnectConstants.VMPropertyRootFolderPath,
                        _subscription.RootFolderPathForVMFolders, false);
                    _repository.SaveChanges();
                }
            }

            // Captured before the list is cleared below, so the return value reflects this pass.
            int syncedCount = newConfigsSinceLastSync.Count;
            if (newConfigsSinceLastSync.Count > 0)
            {
                // Raw usage is added once for the whole batch of new configs, after all of them
                // have been saved.
                RawUsageHelper.AddRawUsageForNewConfigs(_repository, newConfigsSinceLastSync);

                EventLogLogger.LogInfo("Subscription {0} ConnectionName {1} ConnectionId {2}, Synced {3} new VMs",
                    _subscription.SubscriptionId, _connection.ConnectionName, _connection.ConnectionId,
                    newConfigsSinceLastSync.Count);

                newConfigsSinceLastSync.Clear();
            }

            return syncedCount;
        }

        /// <summary>
        /// Builds an unsaved config for a new VM, or returns null when the license or the
        /// subscription limits reject it. The compute instance it may create is saved here. The
        /// license count covers every subscription of this connection type and excludes only the
        /// Deleted state. For example, 10 such configs means the quota check asks whether 11 fit.
        /// </summary>
        private VMConfigData ToVMConfigData(VMInfo vmInfo, ConnectionTypeEnum connectionType)
        {
            // Validate license for the new VM config being added
            var count = _repository.VMConfigDatas.Count(e => (int)e.CurrentState != (int)ResourceConfigState.Deleted && e.ConnectionType == connectionType);

            if (!VConnectLicenseManager.IsFeatureWithInQuota(VConnectConstants.ProductFeatures[connectionType], VConnectConstants.PlatformLicenseFeatureName,
                count + 1))
            {
                EventLogLogger.LogError("A new {0} VM has been added but it will not be managed in VirtualLab. Please renew license in order to manage {1} VMs.",
                    VConnectConstants.PlatformLicenseFeatureName, count + 1);

                return null;
            }

            SubscriptionQuotaUsage quotaUsage = _repository.GetSubscriptionQuotaUsage(_subscription.SubscriptionId);

            // Sums the values of runtime devices whose keys start with the prefix. Values "2" and
            // "3" give 5. Int32.Parse throws on a value that is not a number.
            long customvms = 0;
            if (vmInfo.RuntimeDevices != null && vmInfo.RuntimeDevices.Count > 0)
            {
                customvms += vmInfo.RuntimeDevices.Where(e => e.Key.StartsWith(VConnectConstants.VMPropertyRuntimeDevicePrefix)).Select(e => e.Value).Sum(e => Int32.Parse(e));
            }

            string errMsg;
            // Checks this one VM's CPUs, memory, a VM count of 1 and its device total against the
            // subscription's quota usage. errMsg carries the reason into the log.
            if (!quotaUsage.IsWithinLimits(vmInfo.ConfigNumCpu, vmInfo.ConfigMemoryMB, 1, customvms, out errMsg))
            {
                EventLogLogger.LogError("A new VM has been added to the provider connection, however, it will not be managed in VirtualLab Cloud since it is not within subscription limits. Subscription usage: {1}",
                    vmInfo.VMName, errMsg);

                return null;
            }

            // The lookup depends on the connection type. vCenter needs exact CPU and memory among
            // instances with no group, Azure matches the size name in its default group, and AWS
            // matches CPU and memory in its default group. Other types skip the lookup.
            ComputeInstanceData computeInstance = null;
            if (_connection.ConnectionType == ConnectionTypeEnum.VCenter)
            {
                computeInstance = _repository.ComputeInstances.FirstOrDefault(e => e.MemoryMB == vmInfo.ConfigMemoryMB &&
                    e.CPUCores == vmInfo.ConfigNumCpu && e.ComputeInstanceGroup == null);
            }
            else if (_connection.ConnectionType == ConnectionTypeEnum.Azure)
            {
                var size = vmInfo.CustomProperties[VConnectConstants.CustomProperties.ComputeInstanceName];

                computeInstance = _repository.ComputeInstances.FirstOrDefault(e =>
                    e.Name == size && e.ComputeInstanceGroup == VConnectConstants.ComputeInstanceGroup.AzureDefault);
                if (computeInstance == null)
                {
                    EventLogLogger.LogError("VM configuration for VM {0} ignored because compute size {1} is not configured in VirtualLab Cloud",
                    vmInfo.VMName, size);
                }
            }
            else if (_connection.ConnectionType == ConnectionTypeEnum.Aws)
            {
                computeInstance = _repository.ComputeInstances.FirstOrDefault(e =>
                    e.MemoryMB == vmInfo.ConfigMemoryMB &&
                    e.CPUCores == vmInfo.ConfigNumCpu && e.ComputeInstanceGroup == VConnectConstants.ComputeInstanceGroup.AwsDefault);
            }


            // Any type without a match gets a user-defined custom instance. For Azure, this
            // happens even after the missing size has been logged. With 4 CPUs and 8192 MB, the
            // name becomes "4C_8192M".
            if (computeInstance == null)
            {
                // Nothing matching was found. So create a dummy one so the config can be successfully used by the VM.
                if (vmInfo.ConfigNumCpu == 0 || vmInfo.ConfigMemoryMB == 0)
                {
                    throw new SelbeLixOpError("Invalid VM encountered, cannot be synced by Virtual Lab Cloud", vmInfo.VMName);
                }

                computeInstance = new ComputeInstanceData()
                {
                    Category = "CUSTOM",
                    Name = String.Format("{0}C_{1}M", vmInfo.ConfigNumCpu, vmInfo.ConfigMemoryMB),
                    Description = String.Format("{0}C/{1}M VM Compute Configuration", vmInfo.ConfigNumCpu, vmInfo.ConfigMemoryMB),
                    MemoryMB = vmInfo.ConfigMemoryMB,
                    CPUCores = vmInfo.ConfigNumCpu,
                    IsEnabled = true,
                    CreatedDate = DateTime.UtcNow,
                    UpdatedDate = DateTime.UtcNow,
                    IsUserDefined = true,
                };

                computeInstance = _repository.ComputeInstances.Add(computeInstance);
                _repository.SaveChanges();
            }

            // AWS and other types add nothing here, so their properties serialize to an empty JSON
            // object.
            var connectionProperties = new Dictionary<string, string>();
            if (_connection.ConnectionType == ConnectionTypeEnum.VCenter)
            {
                connectionProperties.Add(VConnectConstants.VMPropertyParentResourcePool, vmInfo.ParentResourcePoolName);
                connectionProperties.Add(VConnectConstants.VMPropertyParentFolder, vmInfo.ParentFolderName);
                connectionProperties.Add(VConnectConstants.VMPropertyVMPathName, vmInfo.VMPathName);
                connectionProperties.Add(VConnectConstants.VMPropertyRootFolderPath, _subscription.RootFolderPathForVMFolders);

                if (VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.RequestManagementServiceFeature) && _repository.IsRequestManagementWorkflowsEnabled())
                {
                    // The asset id is stored only when the request management feature is licensed
                    // and workflows are enabled. A missing key yields a null value rather than an
                    // error.
                    var vmassetid = vmInfo.CustomProperties.FirstOrDefault(e => e.Key == VConnectConstants.VMPropertyVMAssetId).Value;
                    connectionProperties.Add(VConnectConstants.VMPropertyVMAssetId, vmassetid);
                }
            }
            else if (_connection.ConnectionType == ConnectionTypeEnum.Azure)
            {
                AzureConnection connection = new AzureConnection((IConnectionData)_connection);

                // Subscription id, a dash and the default location, with every space removed.
                // Subscription "abc" in "West Europe" gives "abc-WestEurope".
                var resourceGroupName = (_subscription.SubscriptionId + '-' + connection.DefaultLocation).Replace(" ", String.Empty);

                connectionProperties.Add(VConnectConstants.CustomProperties.ResourceGroupName, resourceGroupName);
                connectionProperties.Add(VConnectConstants.VMPropertyAzureLocation, connection.DefaultLocation);
            }

            var properties = JsonConvert.SerializeObject(connectionProperties, Formatting.Indented);

            // The creation time is passed as a round-trip ISO 8601 string in UTC.
            VMConfigData vmConfig = new VMConfigData(VirtualMachinesService.CreateNewVMConfigData(
                _connection, computeInstance, _subscription.SubscriptionId, vmInfo, properties, DateTime.UtcNow.ToString("o"), _repository, null));


            //Operation Log
            OperationLogData opLog = VConnectDataContext.GetOpLogForVMConfig(vmConfig, "VM configuration added from sync", null, null, "INFO", null);
            // The log is only added to the shared list and is not saved here.
            _opLogs.Add(opLog);

            return vmConfig;
        }

        /// <summary>
        /// A null or empty first value never matches. Otherwise the values must be exactly equal,
        /// so a null second value never matches a non-empty first one.
        /// </summary>
        private static bool StringMatches(string first, string second)
        {
            if (String.IsNullOrEmpty(first))
            {
                return false;
            }
            return (first == second);
        }

        /// <summary>
        /// A case-sensitive substring test of the second value within the first. It is used for
        /// vCenter folder names when not limited to previously configured VMs.
        /// </summary>
        private static bool StringContains(string first, string second)
        {
            if (String.IsNullOrEmpty(first))
            {
                return false;
            }
            // An empty or null subscription folder name matches no machine, as in StringMatches.
            if (String.IsNullOrEmpty(second))
            {
                return false;
            }
            return first.Contains(second);
        }

        /// <summary>
        /// Writes a call log record with a fresh tracking GUID and the process user name. The
        /// repository must be a VConnectDataContext, or the cast throws InvalidCastException.
        /// </summary>
        private void LogCall(string subscriptionId, string itemName, string callingMethod, bool isError, string hostServer)
        {
            CallLogsRepository repo = new CallLogsRepository((VConnectDataContext)_repository);

            CallLogIn data = new CallLogIn
            {
                TrackingId = Guid.NewGuid().ToString(),
                CallingUserId = Environment.UserName,
                CallingMethodName = callingMethod,
                TargetResourceName = itemName,
                SubscriptionId = subscriptionId,
                HostServer = hostServer,
                Message = callingMethod,
                IsError = isError,
                Timestamp = DateTime.UtcNow
            };

            repo.AddCallLogData(data);
        }
    }
}
