/*
 * Stores and queries VM configurations, their runtime data and their operation log entries through
 * a partial data context. Each write adds entities to the context's sets and then calls
 * SaveChanges, except AddVMRuntimeData, which leaves saving to the caller.
 * UpdateVMConfigLastOperation saves a new log entry first and then stamps the VM with that entry's
 * Id, message and time; both saves retry concurrency failures. VM creation goes through
 * GetVMConfigData, which writes a "Created in database" log before the caller adds the VM to
 * VMConfigDatas. The read methods mostly skip VMs whose CurrentState is Deleted, but
 * IsVmNameExists and the lookups by Id or resource group do not.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlTypes;
using System.Linq;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using System.Data.Entity.Migrations;
using System.Data.Entity.SqlServer;
using System.Threading;
using System.Data.Entity.Infrastructure;


namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {
        /// <summary>
        /// Returns up to top entries with Id at most lastId, newest first. Because the Id
        /// comparison is inclusive, a caller paging backward passes one less than the smallest Id
        /// it already has, or that entry comes back again. For example, lastId 500 and top 100
        /// returns Ids 500 down to the 100th matching Id below it.
        /// </summary>
        public IEnumerable<OperationLogInfo> GetOperationLogs(long lastId = long.MaxValue, DateTime? fromDateTime = null, DateTime? toDateTime = null, string logLevel = null, string resourceType = null, string resourceId = null, int top = 100)
        {
            var query = OpLogs.Where(o => o.Id <= lastId);
            // A null resourceId skips this filter, but an empty string still filters on it. This
            // differs from logLevel and resourceType below, where an empty string skips the
            // filter.
            if (resourceId != null)
            {
                query = query.Where(o => o.ResourceId == resourceId);
            }
            if (fromDateTime != null)
            {
                query = query.Where(o => o.Timestamp >= fromDateTime);
            }
            if (toDateTime != null)
            {
                query = query.Where(o => o.Timestamp <= toDateTime);
            }
            
            if (!string.IsNullOrEmpty(logLevel))
            {
                query = query.Where(o => o.LogLevel == logLevel);
            }
            
            if (!string.IsNullOrEmpty(resourceType))
            {
                query = query.Where(o => o.ResourceType == resourceType);
            }
            
            query = query.OrderByDescending(o => o.Id).Take(top);
            // ToList runs the query first, so GetOperationLogInfo runs in memory. The Select is
            // lazy, so each enumeration of the result maps the entries again.
            var result = query.ToList().Select(o => GetOperationLogInfo(o));
            return result;
        }

        

        /// <summary>
        /// Only adds the wrapped entity to the set; nothing reaches the database until SaveChanges
        /// is called.
        /// </summary>
        public IVMRuntimeData AddVMRuntimeData(IVMRuntimeData runtimeData)
        {
            var vmRuntimeData = new VMRuntimeData(runtimeData);
            VMRuntimeDatas.Add(vmRuntimeData);
            return vmRuntimeData;
        }

        public IVMRuntimeData GetVMRuntimeData(int vmConfigDataId)
        {
            // Loads the VMDevices with the runtime row; returns null when no runtime exists for
            // the config.
            return VMRuntimeDatas.Include("VMDevices").FirstOrDefault(vr=> vr.VMConfigDataId == vmConfigDataId);
        }

        /// <summary>
        /// Saves the log entry first, so it has a database Id, and then copies that Id onto the VM
        /// as LastOperationId. The new entry's PreviousOpId holds the VM's previous
        /// LastOperationId, which chains the entries per VM.
        /// </summary>
        public void UpdateVMConfigLastOperation(IVMConfigData vmConfig, string opMessage, string stackTrace = null, DateTime? opTime = null, string logLevel="INFO", string server = null)
        {
            var opLog = GetOpLogForVMConfig(vmConfig, opMessage, stackTrace, opTime, logLevel, server);
            OpLogs.Add(opLog);
            
            // Allows up to four save attempts. The fourth concurrency failure rethrows, so the
            // loop is only left after a successful save.
            for (var retry = 0; retry <= 3; retry++)
            {
                try
                {
                    SaveChanges();
                    break;
                }
                catch (DbUpdateConcurrencyException updateException)
                {
                    if (retry >= 3)
                    {
                        var exceptionDetails = GetExceptionDetails(updateException);
                        EventLogLogger.LogError(string.Format("UpdateVMConfigLastOperation.AddOpLogs DbUpdateConcurrencyException for VM '{0} ({1})': '{2}'. Retry Count: '{3}'", vmConfig.VMName, vmConfig.Id, exceptionDetails, retry + 1));
                        throw;
                    }
                    Thread.Sleep(200);
                    // The retried entry is rebuilt with a prefixed message. opLog now refers to
                    // it, and it is the entry whose Id the VM receives.
                    opLog = GetOpLogForVMConfig(vmConfig, string.Format("[Saved again due to previous DB update error]. {0}", opMessage), stackTrace, opTime, logLevel, server);
                    OpLogs.Add(opLog);
                }
                catch (DbUpdateException dbUpdateException)
                {
                    var exceptionDetails = GetExceptionDetails(dbUpdateException);
                    EventLogLogger.LogError(string.Format("UpdateVMConfigLastOperation.AddOpLogs DbUpdateException for VM '{0} ({1})': '{2}'.", vmConfig.VMName, vmConfig.Id, exceptionDetails));
                    throw;
                }
            }

            // Runs only after the log save has succeeded, so opLog.Id is set by then.
            UpdateVmConfig(vmConfig, opMessage, opLog);
        }

        /// <summary>
        /// Writes the last-operation fields and saves them with the same retry rules as the log
        /// save. The returned instance can differ from the argument after a retry, and
        /// UpdateVMConfigLastOperation ignores it.
        /// </summary>
        IVMConfigData UpdateVmConfig(IVMConfigData vmConfig, string opMessage, OperationLogData opLog)
        {
            
            vmConfig.LastOperationMessage = opMessage;
            vmConfig.LastOperationTime = opLog.OpTime;
            vmConfig.LastOperationId = opLog.Id;
            if (vmConfig.CurrentState == ResourceConfigState.Deleted)
            {
                // Associate with default resource group
                // calling this multiple times for a deleted vm will make no harm
                vmConfig.ResourceGroupId = null;  
            }

            for (var retry = 0; retry <= 3; retry++)
            {
                try
                {
                    SaveChanges();
                    break;
                }
                catch (DbUpdateConcurrencyException updateException)
                {
                    if (retry >= 3)
                    {
                        var exceptionDetails = GetExceptionDetails(updateException);
                        EventLogLogger.LogError(string.Format("UpdateVMConfigLastOperation.UpdateVmConfig DbUpdateConcurrencyException for VM '{0} ({1})': '{2}'. Retry Count: '{3}'", vmConfig.VMName, vmConfig.Id, exceptionDetails, retry + 1));
                        throw;
                    }
                    Thread.Sleep(200);
                    // Find returns the context's copy of the row, and all fields are written again
                    // on it before the next attempt.
                    vmConfig = VMConfigDatas.Find(vmConfig.Id);
                    vmConfig.LastOperationMessage = opMessage;
                    vmConfig.LastOperationTime = opLog.OpTime;
                    vmConfig.LastOperationId = opLog.Id;
                    if (vmConfig.CurrentState == ResourceConfigState.Deleted)
                    {
                        // Associate with default resource group
                        // calling this multiple times for a deleted vm will make no harm
                        vmConfig.ResourceGroupId = null;
                    }
                }
                catch (DbUpdateException dbUpdateException)
                {
                    var exceptionDetails = GetExceptionDetails(dbUpdateException);
                    EventLogLogger.LogError(string.Format("UpdateVMConfigLastOperation.AddOpLogs DbUpdateException for VM '{0} ({1})': '{2}'.", vmConfig.VMName, vmConfig.Id, exceptionDetails));
                    throw;
                }
            }
            return vmConfig;
        }


        /// <summary>
        /// Builds an entry but does not add or save it. Timestamp is always the current UTC time.
        /// OpTime is opTime when it is given, or that same time otherwise. ServerName defaults to
        /// the local machine name.
        /// </summary>
        public static OperationLogData GetOpLogForVMConfig(IVMConfigData vmConfig, string opMessage,
                                                           string stackTrace = null, DateTime? opTime = null, string logLevel="INFO", string server=null)
        {
            var serverTime = DateTime.UtcNow;
            var activityTime = serverTime;
            if (opTime != null)
            {
                activityTime = opTime.Value;
            }

            if (server == null)
            {
                server = System.Environment.MachineName;
            }
            
            var opLog = new OperationLogData
                {
                    PreviousOpId = vmConfig.LastOperationId,
                    ResourceId = vmConfig.Id.ToString(),
                    ResourceName = vmConfig.VMName,
                    ResourceType = "VM",
                    OpMessage = opMessage,
                    OpTime = activityTime,
                    Timestamp = serverTime,
                    ServerName = server,
                    LogLevel = logLevel,
                    StackTrace = stackTrace,
                    SubscriptionId = vmConfig.SubscriptionId,
                    UserId = ""
                };
            return opLog;
        }

        /// <summary>
        /// Rejects a name already used by a non-deleted VM with the same subscription and
        /// connection. Deleted VMs do not block reuse of the name. quotaUsage is not read here.
        /// </summary>
        public IVMConfigData AddVMConfig(string subscriptionId, CreateVMConfigInput input, SubscriptionQuotaUsage quotaUsage, string currentUser)
        {
            var existsCount = VMConfigDatas.Count(v => v.VMName == input.VMName && v.SubscriptionId == subscriptionId && v.ConnectionId == input.ConnectionId && v.CurrentState != ResourceConfigState.Deleted);
            if (existsCount > 0)
            {
                throw new Exception("Duplicate VMName. Try again with a different VMName");
            }

            var vm = GetVMConfigData(subscriptionId, input, currentUser);
            VMConfigDatas.Add(vm);
            SaveChanges();
            return vm;
        }

        /// <summary>
        /// Builds every config and then saves them in one SaveChanges call. Unlike AddVMConfig,
        /// this method does not check names for duplicates.
        /// </summary>
        public IEnumerable<IVMConfigData> AddVMConfigs(string subscriptionId, List<CreateVMConfigInput> input, SubscriptionQuotaUsage quotaUsage, string currentUser)
        {
            var vms = new List<VMConfigData>();
            foreach (var i in input)
            {
                var vm = GetVMConfigData(subscriptionId, i, currentUser);
                vms.Add(vm);
            }
            var vmConfigs = VMConfigDatas.AddRange(vms);
            SaveChanges();
            return vmConfigs;
        }

        /// <summary>
        /// Creates the VM in the same way as AddVMConfig and then overrides all three states with
        /// PendingApproval. The creation log was already saved inside GetVMConfigData, before these
        /// overrides.
        /// </summary>
        public IVMConfigData AddApprovalVMConfig(string subscriptionId, CreateVMConfigInput input, string currentUser)
        {
            var existsCount = VMConfigDatas.Count(v => v.VMName == input.VMName && v.SubscriptionId == subscriptionId && v.ConnectionId == input.ConnectionId && v.CurrentState != ResourceConfigState.Deleted);
            if (existsCount > 0)
            {
                throw new Exception("Duplicate VMName. Try again with a different VMName");
            }

            var vm = GetVMConfigData(subscriptionId, input, currentUser);

            vm.CurrentState = ResourceConfigState.PendingApproval;
            vm.DesiredState = ResourceConfigState.PendingApproval;
            vm.OperationStatus = ResourceConfigOperationStatus.PendingApproval;

            VMConfigDatas.Add(vm);
            SaveChanges();
            return vm;
        }

        /// <summary>
        /// New VMs start with CurrentState Configuring, DesiredState Success and OperationStatus
        /// RunScript. The template parameter values are stored as a JSON string.
        /// </summary>
        VMConfigData GetVMConfigData(string subscriptionId, CreateVMConfigInput input, string currentUser)
        {
            var now = DateTime.UtcNow;
            var templateDefParamValuesString = ParamDefHelper.GetJson(input.TemplateParamValues);
            var vm = new VMConfigData
            {
                SubscriptionId = subscriptionId,
                VMName = input.VMName,
                CreateTime = now,
                CreatedByUser = currentUser,
                VMTemplateId = input.VMTemplateId,
                ComputeInstanceId = input.ComputeInstanceId,

                TemplateDefParamValuesString = templateDefParamValuesString,
                LastConfigUpdatedTime = now,
                CurrentState = ResourceConfigState.Configuring,
                DesiredState = ResourceConfigState.Success,
                OperationStatus = ResourceConfigOperationStatus.RunScript,
                ConnectionId = input.ConnectionId,
                ConnectionType = input.ConnectionType
            };

            // If the group name matches no group in this subscription, the VM is left without a
            // group and no error is raised.
            if (!string.IsNullOrEmpty(input.ResourceGroupName))
            {
                var resGroup = ResourceGroups.FirstOrDefault(rg => rg.SubscriptionId == subscriptionId && rg.Name == input.ResourceGroupName);
                if (resGroup != null)
                {
                    vm.ResourceGroup = resGroup;
                }
            }

            if (input.UserDetailsParamValues != null)
            {
                vm.SetCustomProperties(input.UserDetailsParamValues);
            }
            
            vm.SetCustomProperty("DurationInMonths", input.VMDuration);
            vm.SetCustomProperty("VMExpiryDate", input.VMExpiryDate.ToString());

            var opMessage = "Created in database";
            // Passes the smallest value SQL Server datetime accepts as OpTime, while Timestamp
            // still records the real server time. This call saves the log while vm is not yet in
            // VMConfigDatas; the caller adds it afterwards.
            UpdateVMConfigLastOperation(vm, opMessage, opTime: SqlDateTime.MinValue.Value);
            return vm;
        }

        /// <summary>
        /// A null or empty list returns every non-deleted VM. One Id uses a plain equality filter.
        /// Several Ids use Contains, so ids "a" and "b" return the VMs of either subscription.
        /// </summary>
        public IQueryable<IVMConfigData> GetVMConfigs(params string[] subscriptionIds)
        {
            var allVmConfigs = GetAllVMConfigs();
            if (subscriptionIds == null || subscriptionIds.Length == 0)
            {
                return allVmConfigs;
            }
            if (subscriptionIds.Length == 1)
            {
                var subscriptionId = subscriptionIds[0];
                return allVmConfigs.Where(v => v.SubscriptionId == subscriptionId);
            }
            return allVmConfigs.Where(v => subscriptionIds.Contains(v.SubscriptionId));
        }

        public IVMConfigData GetVMConfig(string subscriptionId, int vmConfigDataId)
        {
            // Also checks the subscription, so an Id that belongs to another subscription yields
            // null. Tags are loaded eagerly, and deleted VMs are not excluded.
            return VMConfigDatas.Include("Tags").FirstOrDefault(v => v.SubscriptionId == subscriptionId && v.Id == vmConfigDataId);
        }

        public IVMConfigData GetVMConfig(string subscriptionId, long tenantResourceGroupId, long platformConnectionId, string vmName)
        {
            // Lowercasing both sides makes the name match case-insensitive. A null vmName throws
            // here.
            var vmNameLower = vmName.ToLower();
            return VMConfigDatas.Include("Tags").FirstOrDefault(v => v.SubscriptionId == subscriptionId 
                                                            && v.ConnectionId == platformConnectionId 
                                                            && v.ResourceGroupId == tenantResourceGroupId 
                                                            && v.VMName.ToLower().Equals(vmNameLower));
        }

        /// <summary>
        /// Case-insensitive, checked across all connections, and it counts deleted VMs too. It is
        /// therefore stricter than the duplicate check in AddVMConfig.
        /// </summary>
        public bool IsVmNameExists(string subscriptionId, string vmName)
        {
            var vmNameLower = vmName.ToLower();
            return VMConfigDatas.Any(v => v.SubscriptionId == subscriptionId && v.VMName.ToLower() == vmNameLower);
        }

        public IVMConfigData GetVMConfig(string subscriptionId, string resourceGroup, string vmName)
        {
            // Filters on the group's name through the navigation property, so VMs with no resource
            // group never match. The name comparison is written as exact equality.
            return VMConfigDatas.FirstOrDefault(v => v.SubscriptionId == subscriptionId && v.VMName == vmName && v.ResourceGroup.Name == resourceGroup);
        }

        public IQueryable<IVMConfigData> GetAllVMConfigs()
        {
            // The base query for GetVMConfigs; excludes deleted VMs and eagerly loads
            // ComputeInstance and VMRuntime.
            return VMConfigDatas.Include("ComputeInstance").Include("VMRuntime").Where(v => v.CurrentState != ResourceConfigState.Deleted);
        }

        public IQueryable<VMConfigSubscription> GetAllVMConfigsWithSubscription(string subscriptionId=null, long? resourceGroupId=null)
        {
            // An inner join, so VMs whose SubscriptionId has no row in Subscriptions are left out.
            var vmsWithSub = VMConfigDatas.Include("VMRuntime").Include("ComputeInstance").Include("ResourceGroup")
                .Join(Subscriptions, vmc => vmc.SubscriptionId, sub => sub.SubscriptionId, (vmc, sub) => new VMConfigSubscription
                    {
                        VMConfig = vmc,
                        Sub = sub
                    } ).Where(v => v.VMConfig.CurrentState != ResourceConfigState.Deleted);
            
            // subscriptionId takes precedence: when it is given, resourceGroupId is ignored.
            if (!string.IsNullOrEmpty(subscriptionId))
            {
                return vmsWithSub.Where(v => v.VMConfig.SubscriptionId == subscriptionId);
            }
            if (resourceGroupId.HasValue)
            {
                return vmsWithSub.Where(v => v.VMConfig.ResourceGroupId == resourceGroupId);
            }
            return vmsWithSub;
        }

        public IQueryable<IVMConfigData> GetVMConfigsWithName(string vmName, string subscriptionId, int connectionId)
        {
            // Narrows the connection-wide name lookup below to one subscription.
            return GetVMConfigsWithName(vmName, connectionId).Where(v => v.SubscriptionId == subscriptionId);
        }

        public IQueryable<IVMConfigData> GetVMConfigsWithName(string vmName, int connectionId)
        {
            // Matches names case-insensitively within one connection and skips deleted VMs, so it
            // can return several rows from different subscriptions.
            return VMConfigDatas
                .Where(v => v.CurrentState != ResourceConfigState.Deleted && v.ConnectionId == connectionId &&
                            (v.VMName.ToLower() == vmName.ToLower()));
        }
    }
}
