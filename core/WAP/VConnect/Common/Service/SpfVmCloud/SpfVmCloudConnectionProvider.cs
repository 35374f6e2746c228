/*
 * Reads the VMs of one SPF/VMM cloud connection and submits power and disk operations on them. The
 * constructor builds the connection from its stored data and picks an SPF client, which is shared
 * across all providers per connection and credentials when useCache is set. Every lookup and power
 * call then goes through that client, while disk operations run a PowerShell script on the script
 * server instead. Lookups are mapped into VMInfoOut by one helper. Power operations write their
 * outcome to both the VM config and the call log through one repository context. Every
 * Task-returning method finishes its work synchronously before it returns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud;
using SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Common.Service.SpfVmCloud
{
    /// <summary>
    /// The VMs of an SPF/VMM cloud connection, read and commanded through the SPF client on the
    /// connection's VMM stamp. With useCache the SPF client of the connection is kept and shared.
    /// </summary>
    public partial class SpfVmCloudConnectionProvider
    {
        /// <summary>
        /// Process-wide and shared by every provider instance; no code here removes an entry, so a
        /// client stays cached for the life of the process once it is added.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CASpfClient> CachedClients = new ConcurrentDictionary<string, CASpfClient>();

        private readonly IVConnectRepositoryFactory _vConnectRepoFactory;
        private readonly IOperationsDBContextFactory _operationsDBFactory;
        private readonly SpfVmCloudConnection _connection;
        private readonly CASpfClient _spfClient;

        protected bool IsAdmin { get; set; }

        public SpfVmCloudConnectionProvider(IConnectionData connectionData, IVConnectRepositoryFactory vConnectRepoFactory,
            IOperationsDBContextFactory operationsDBFactory, bool isAdmin = false, bool useCache = false)
        {
            IsAdmin = isAdmin;
            _vConnectRepoFactory = vConnectRepoFactory;
            _operationsDBFactory = operationsDBFactory;
            _connection = new SpfVmCloudConnection(connectionData);
            // The key joins connection id, server URL, user name, password and domain with '|', so
            // changing any credential or the server yields a new key and a new client instead of
            // the old one.
            string key = string.Join("|", _connection.ConnectionId, _connection.SpfServerUrl, _connection.SpfUserName, _connection.SpfPassword, _connection.SpfDomain);
            // GetOrAdd returns the stored client when the key exists; if two threads race, the
            // factory may run more than once, but only one client is kept and returned to both.
            // Without useCache each provider gets a client of its own.
            _spfClient = useCache
                ? CachedClients.GetOrAdd(key, k => (CASpfClient)SpfClientFactory.GetSpfClient(_connection))
                : (CASpfClient)SpfClientFactory.GetSpfClient(_connection);
        }

        /// <summary>
        /// The stamp's VMs granted to the owner unit (user role) or owned by the subscription.
        /// </summary>
        public List<SpfVirtualMachine> GetVirtualMachines(string stampId, string ownerUnitId, string subscriptionId)
        {
            return _spfClient.GetUserRoleVirtualMachines(stampId, ownerUnitId, subscriptionId);
        }

        public void UpdateOwner(Guid subscriptionId, string vmName)
        {
            _spfClient.UpdateOwner(subscriptionId, vmName);
        }

        public Task<VMInfoOut> GetVirtualMachine(string subscriptionId, string resourceGroup, string userName, int vmConfigId, string vmName)
        {
            // Looks the VM up by name on the connection's VMM stamp; a VM the client does not
            // return ends as a completed task whose result is null.
            return Task.FromResult(GetVmInfoOut(subscriptionId, vmConfigId, _spfClient.GetVirtualMachineByVMName(_connection.VmmStampId, subscriptionId, vmName)));
        }

        public Task<VMInfoOut> GetVirtualMachineByVmUniqueId(string subscriptionId, string resourceGroup, string userName, int vmConfigId, string vmUniqueId)
        {
            // Same as the name lookup, but keyed by the VM's unique id.
            return Task.FromResult(GetVmInfoOut(subscriptionId, vmConfigId, _spfClient.GetVirtualMachineById(_connection.VmmStampId, subscriptionId, vmUniqueId)));
        }

        private VMInfoOut GetVmInfoOut(string subscriptionId, int vmConfigId, SpfVirtualMachine spfVm)
        {
            // A missing VM passes through as null rather than an exception, so callers must check
            // the result.
            if (spfVm == null)
                return null;
            // Both name fields come from spfVm.Name and both id fields from UniqueId. Configured
            // memory is Memory, while runtime memory is MemoryAssignedMB, and the CPU count fills
            // both. NumDisks counts only devices whose Type is exactly "VirtualDisk"
            // (case-sensitive), so RuntimeDevices must be set. IsRuntimeDataValid is always true
            // and LastUpdatedTime is the mapping time in UTC.
            return new VMInfoOut
            {
                VMConfigDataId = vmConfigId,
                VMName = spfVm.Name,
                Name = spfVm.Name,
                UniqueId = spfVm.UniqueId,
                VMId = spfVm.UniqueId,
                ComputerName = spfVm.ComputerName,
                SubscriptionId = subscriptionId,
                ConnectionId = _connection.ConnectionId,
                ConnectionType = ConnectionTypeEnum.SpfVmCloud,
                ConfigNumCpu = spfVm.CPUCount,
                ConfigMemoryMB = spfVm.Memory,
                RuntimeConfigNumCpu = spfVm.CPUCount,
                RuntimeConfigMemoryMB = spfVm.MemoryAssignedMB,
                RuntimePowerState = GetRuntimeState(spfVm.Status),
                GuestGuestState = spfVm.Status,
                GuestFullName = spfVm.GuestFullName,
                GuestFamily = spfVm.GuestFamily,
                HostName = spfVm.VMHostName,
                VMRuntimeHostName = spfVm.VMRuntimeHostName,
                Location = spfVm.Location,
                IpAddress = spfVm.IpAddress,
                IsHostAllowPowerOnOperations = spfVm.IsHostAllowPowerOnOperations,
                IsShowRDPConnect = spfVm.IsShowRDPConnect,
                IsRuntimeDataValid = true,
                RuntimeDevices = spfVm.RuntimeDevices,
                NumDisks = spfVm.RuntimeDevices.Count(d => d.Type == "VirtualDisk"),
                LastUpdatedTime = DateTime.UtcNow
            };
        }

        /// <summary>VMM's VM status as a runtime state: Running, PowerOff/Stopped, Paused/Saved.</summary>
        private static ResourceRuntimeState GetRuntimeState(string status)
        {
            // A null status becomes empty and matching ignores case: "PowerOff" lowers to
            // "poweroff" and maps to Stopped, while any unlisted status, empty included, maps to
            // Unknown.
            switch ((status ?? string.Empty).ToLowerInvariant())
            {
                case "running":
                    return ResourceRuntimeState.Running;
                case "poweroff":
                case "stopped":
                    return ResourceRuntimeState.Stopped;
                case "paused":
                case "saved":
                    return ResourceRuntimeState.Suspended;
                default:
                    return ResourceRuntimeState.Unknown;
            }
        }

        /// <summary>
        /// Submits the power operation (on, off, suspend, resume, reset, ...) as a VMM job on the
        /// VM and records the job on the VM config and the call log.
        /// </summary>
        public Task<VMOperationResultOut> VMPowerOperation(string subscriptionId, string userName, VMOperationInput vmOperationInput)
        {
            // One context serves the call log, the VM config and the save, and it is disposed when
            // the method returns.
            using (IVConnectRepository context = _vConnectRepoFactory.Create())
            {
                var callLogRepo = new CallLogsRepository((VConnectDataContext)context);
                // The call log is written before the SPF call, so the attempt is recorded even
                // when it fails; its TrackingId closes the entry at the end.
                ICallLogData callLog = callLogRepo.AddCallLog(subscriptionId, userName, vmOperationInput.Operation, vmOperationInput.VMName);
                IVMConfigData vmConfig = context.GetVMConfig(subscriptionId, vmOperationInput.VMConfigId);
                var result = new VMOperationResultOut { Operation = vmOperationInput.Operation, VMName = vmOperationInput.VMName };
                try
                {
                    // Both Guid.Parse calls run inside the try, so a malformed subscription or VM
                    // id is reported as a failed operation instead of escaping to the caller.
                    SpfVmOperationResponse response = _spfClient.VirtualMachineOp(_connection.StampId(), Guid.Parse(subscriptionId),
                        Guid.Parse(vmConfig.UniqueId), vmOperationInput.Operation, userName);
                    // IsSuccess is set only here; after any exception it keeps its default of
                    // false.
                    result.IsSuccess = true;
                    result.Message = string.Format("{0} submitted on VM '{1}'. SPF job: {2}", vmOperationInput.Operation, vmOperationInput.VMName, response.JobId);
                }
                catch (Exception ex)
                {
                    // The exception is logged and turned into the result message but not rethrown,
                    // so callers learn of failure only through IsSuccess.
                    EventLogLogger.LogError("SPF VM operation {0} on '{1}' failed: {2}", vmOperationInput.Operation, vmOperationInput.VMName, ex);
                    result.Message = string.Format("{0} could not be executed on VM '{1}': {2}", vmOperationInput.Operation, vmOperationInput.VMName, ex.Message);
                }

                // This runs after either branch, so the VM config always holds the latest outcome
                // message and its UTC time, success or failure.
                vmConfig.LastOperationMessage = result.Message;
                vmConfig.LastOperationTime = DateTime.UtcNow;
                context.SaveChanges();
                // The error flag is the inverse of IsSuccess, and the call log is closed only
                // after the VM config changes are saved.
                callLogRepo.UpdateCallLog(callLog.TrackingId, !result.IsSuccess, result.Message);
                return Task.FromResult(result);
            }
        }

        /// <summary>
        /// The subscription comes from the input, and the call is recorded under the user name
        /// "administrator".
        /// </summary>
        public Task<VMOperationResultOut> VMPowerOperation(VMOperationInput vmOperationInput)
        {
            return VMPowerOperation(vmOperationInput.SubscriptionId, "administrator", vmOperationInput);
        }

        /// <summary>
        /// Runs the disk operation's script (SpfVmCloud\DiskOperation\&lt;op&gt;-Disk-&lt;op&gt;.ps1) on the
        /// script server against the VM on the SPF cloud; a failed script is an error.
        /// </summary>
        public Task<VMDiskOperationResult> VMDiskOperation(string subscriptionId, SpfVMDiskOperationInput input, string userName, IConnectionData connection, IVMConfigData vmConfig)
        {
            var paramValues = new ParameterValues();
            // Each parameter is passed as name, value and type text; DiskSize is sent as its
            // string form, marked "int".
            paramValues.Values.Add(new ParamVal("VMId", vmConfig.UniqueId, "string"));
            paramValues.Values.Add(new ParamVal("DiskName", input.DiskName, "string"));
            paramValues.Values.Add(new ParamVal("DiskSize", input.DiskSize.ToString(), "int"));
            paramValues.Values.Add(new ParamVal("LUN", input.LUN, "string"));
            ServerInfoFactory serverInfo = ServerInfoFactory.GetInstance(_vConnectRepoFactory);
            // The script path is relative to the scripts base directory and repeats the operation
            // name: an operation "Add" gives SpfVmCloud\DiskOperation\Add-Disk-Add.ps1. The
            // connection used here comes from the connection argument, not from the provider's
            // own.
            var script = new SpfVmScriptCommand(subscriptionId, new SpfVmCloudConnection(connection), paramValues,
                string.Format("SpfVmCloud\\DiskOperation\\{0}-Disk-{0}.ps1", input.DiskOperation), serverInfo.ScriptsBaseDir);
            var result = SpfVmScriptExecutionHelper.ExecuteScriptOperation<OnVMDiskOperationResult>(script, serverInfo.GetServerInfo());
            // A failed script raises SelbeLixOpError carrying the script's message; on success the
            // result's Details are returned.
            if (!result.IsSuccess)
                throw new SelbeLixOpError(string.Format("Disk operation {0} has failed. Reason: {1}", input.DiskOperation, result.Message));
            return Task.FromResult(result.GetResult<OnVMDiskOperationResult>().Details);
        }
    }
}
