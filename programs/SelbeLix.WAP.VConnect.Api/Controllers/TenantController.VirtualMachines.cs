/*
 * Exposes tenant-facing Web API actions for backups and restore points, VM configurations, VM
 * creation and update options, VM name checks, VM lookups, console URLs and connection networks,
 * each scoped by a subscription id from the route. Most actions check licensing or the database
 * setting first, then hand off to a service, a connection-specific VM controller resolved through
 * ConnectionManager, or a data context that is opened and disposed inside the action. Reads are
 * cached by WebAPI.OutputCache, and writes clear the cached output of the actions they affect.
 * GetConnectionNetworks merges stored network lists with networks found per connection type.
 */
namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Http;
    using SelbeLix.Api;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.Api.DataContext;
    using SelbeLix.WAP.VConnect.Api.License;
    using SelbeLix.WAP.VConnect.Api.Service;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.Azure;
    using SelbeLix.WAP.VConnect.DataContracts.Deployments;
    using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
    using SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations;
    using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
    using SelbeLix.WAP.VConnect.Public.Contracts;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
    using Newtonsoft.Json;
    using WebAPI.OutputCache;
    using ConnectionManager = SelbeLix.WAP.VConnect.Common.Service.ConnectionManager;
    using ValidateVMNameInput = SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.ValidateVMNameInput;

    public sealed partial class TenantController : AdminTenantCommonController
    {
        /// <summary>
        /// Clears the cached output of the action named GetBackupSchedules, so the schedule change
        /// shows up on the next read.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("GetBackupSchedules")]
        public OperationResultOut OperateBackupSchedule(string subscriptionId, BackupScheduleIn input)
        {
            // The license check runs before the service call, so a license violation stops the
            // operation before any schedule is touched.
            VConnectLicenseManager.CheckLicenseViolations();
            return BackupSchedulesService.OperateBackupSchedule(subscriptionId, input, CurrentUserName);
        }

        /// <summary>
        /// ServerTimeSpan is in seconds, so restore point lists are cached on the server for 5 * 60
        /// = 300 seconds. DeleteRestorePoint clears this cache.
        /// </summary>
        [HttpPost]
        [CacheOutput(ServerTimeSpan = 5 * 60)]
        public async Task<List<BackupRestorePointOut>> GetRestorePoints(string subscriptionId,
            [FromBody] int connectionId)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            // The service call is synchronous, so Task.Run moves it to a thread-pool thread and
            // the action awaits it.
            return await Task.Run(() => RestorePointsService.GetRestorePoints(subscriptionId, connectionId));
        }

        [HttpPost]
        public async Task<LongRunningJobInfo> RestoreVM(string subscriptionId, BackupRestorePointIn restorePointIn)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            // The current user name is passed along with the restore point. The returned job info
            // describes a long-running job rather than a finished restore.
            return await Task.Run(() => RestorePointsService.RestoreVM(subscriptionId, restorePointIn, CurrentUserName));
        }

        /// <summary>
        /// Clears the cached restore point lists, so a deleted point does not stay visible for up
        /// to five minutes.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput(nameof(GetRestorePoints))]
        public OperationResultOut DeleteRestorePoint(string subscriptionId, RestorePointIn restorePointIn)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            return RestorePointsService.Delete(subscriptionId, restorePointIn, CurrentUserName);
        }

        [HttpGet]
        public List<VMCloudBackupConnectionBasicInfo> GetVMCloudBackupConnections(string subscriptionId)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            return BackupSchedulesService.GetVMCloudBackupConnections();
        }

        [HttpGet]
        public List<SubscriptionBackupConnectionInfo> GetDetailedSubscriptionConnections(string subscriptionId,
            string vmPlatform, int connectionId)
        {
            // When the database setting check fails, the action returns null instead of data. The
            // other actions that use this guard do the same.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;
            return BackupSchedulesService.GetSubscriptionConnectionInfo(subscriptionId, vmPlatform, connectionId, true);
        }

        private static void CheckConnectionTypeFeature(ConnectionTypeEnum connectionType)
        {
            // The connection type is mapped to its product feature through
            // VConnectConstants.ProductFeatures, and that feature's license is then checked.
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.ProductFeatures[connectionType]);
        }

        [HttpGet]
        public List<IVMConfigData> GetVMConfigs(string subscriptionId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var dataContext = GetDataContext())
            {
                // The data context takes an array of subscription ids, so the one route
                // subscription is wrapped in a single-element array.
                return dataContext.GetVMConfigs(
                    new[] {subscriptionId}).ToList();
            }
        }

        /// <summary>
        /// Clears the cached VirtualMachines list and both VirtualMachine lookups, because a new
        /// configuration changes what they return.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput(nameof(GetVirtualMachines))]
        [InvalidateCacheOutput("VirtualMachine")]
        public VMConfigOut CreateVMConfig(string subscriptionId,
            CreateVMConfigInput input)
        {
            // The feature license for the requested connection type is checked before a controller
            // is resolved or any input is examined.
            VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[input.ConnectionType]);
            var controller = ConnectionManager.GetTenantVMController(RepositoryFactory,
                input.ConnectionId);
            var userName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);

            // The template parameter values are checked before they reach the controller's create
            // call. This check runs after the controller has been resolved.
            CheckInputParamsForSafePowerShellUse(input.TemplateParamValues);
            return new VMConfigOut(controller.CreateVmConfig(subscriptionId, userName, input));
        }


        [InvalidateCacheOutput("VirtualMachine")]
        [InvalidateCacheOutput(nameof(GetVirtualMachines))]
        [HttpPost]
        public override async Task<VMConfigDataInfo> UpdateVMConfig(string subscriptionId,
            UpdateVMConfigInput input)
        {
            // Runs the base implementation on a thread-pool thread. The attributes above clear the
            // VM caches once the update completes.
            return await Task.Run(() => base.UpdateVMConfig(subscriptionId, input));
        }

        [InvalidateCacheOutput("VirtualMachine")]
        [InvalidateCacheOutput(nameof(GetVirtualMachines))]
        [HttpPost]
        public WorkFlowOperationResultOut UpdateVMConfigRequest(string subscriptionId,
            UpdateVMConfigInput input)
        {
            // The route subscription id is copied into the input, so the stored workflow request
            // carries it.
            input.SubscriptionId = subscriptionId;
            // The license and quota check is done for the compute instance and config being
            // changed, before any request is recorded.
            CheckFeatureLicenseAndSubscriptionQuota(subscriptionId, null, 0,
                input.ComputeInstanceId, input.VmConfigDataId);
            // Records a workflow operation for this update, named by the UpdateVMConfig enum value
            // and keyed by the config id, instead of changing the VM here.
            return CreateWorkFlowOperationRequest(subscriptionId, input,
                WorkFlowOperationsEnum.UpdateVMConfig.ToString(), input.VmConfigDataId);
        }

        [InvalidateCacheOutput("VirtualMachine")]
        [HttpPost]
        [InvalidateCacheOutput(nameof(GetVirtualMachines))]
        public void DeleteVMConfig(string subscriptionId, DeleteVMConfigInput input)
        {
            // Delegates to the three-argument overload with false as the last argument.
            DeleteVMConfig(subscriptionId, input, false);
        }


        [HttpGet]
        public List<SubscriptionConnectionInfo> GetSubscriptionConnectionInfos(string subscriptionId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;
            // Passing true as the second argument is the tenant-side variant of this lookup.
            return VMService.GetSubscriptionConnectionInfos(subscriptionId, true);
        }

        [HttpGet]
        public override CreateVMOptions GetCreateVMOptions(string subscriptionId, int subscriptionConnectionId)
        {
            return base.GetCreateVMOptions(subscriptionId, subscriptionConnectionId);
        }

        /// <summary>
        /// Returns the create options for one VM template. Compute instances can be narrowed by
        /// size name, size id and CPU or memory bounds, and every filter is optional.
        /// </summary>
        [HttpGet]
        public CreateVMOptions GetCreateVMOptionsForVMTemplate(string subscriptionId, int vmTemplateId,
            string sizeName = null,
            int? sizeId = null, int? minCpuCores = null, int? minMemoryMb = null, int? maxCpuCores = null,
            int? maxMemoryMb = null)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var dbContext = GetDataContext())
            {
                // The template's own connection is used to find the subscription's connection
                // record, whose Id is then passed to the base options lookup.
                var vmTemplateDef = dbContext.GetVMTemplateDef(vmTemplateId);
                // A subscription that has no connection to the template's platform connection is
                // rejected. The error names the template, its id, its connection and the
                // connection type.
                if (!dbContext.IsSubscriptionConnectionExists(subscriptionId, vmTemplateDef.ConnectionId))
                    throw new SelbeLixOpError(
                        $"Subscription {subscriptionId} is not valid for VMTemplate {vmTemplateDef.Name}[{vmTemplateDef.VMTemplateId}], belonging to connection {vmTemplateDef.ConnectionId} of type {vmTemplateDef.ConnectionType}");

                var connectionId = dbContext.GetSubscriptionConnectionInfo(subscriptionId, vmTemplateDef.ConnectionId,
                    vmTemplateDef.ConnectionType).Id;
                
                var result = base.GetCreateVMOptions(subscriptionId, connectionId);
                // If the template is not among the options returned for that connection,
                // TemplateDefs ends up empty instead of listing other templates.
                var vmTemplate = result.TemplateDefs.FirstOrDefault(p=>p.VMTemplateId == vmTemplateId);
                result.TemplateDefs = 
                new List<VMTemplateDef>();
                if (vmTemplate != null)
                {
                    result.TemplateDefs.Add(vmTemplate);
                }

                // A null or empty instance list is left as it is.
                if (result.ComputeInstances?.Count > 0)
                {
                    // A compute instance is kept only if it meets every given criterion; a
                    // criterion that is not given keeps every instance, so with no filter the
                    // list stays whole.
                    var filteredInstances = result.ComputeInstances.Where(p => (string.IsNullOrWhiteSpace(sizeName) || p.Name == sizeName) &&
                                                                                     (!sizeId.HasValue || p.Id == sizeId ) && 
                                                                                     (!minCpuCores.HasValue || 
                                                                                      p.CPUCores >= minCpuCores) &&
                                                                                     (!minMemoryMb.HasValue || 
                                                                                      p.MemoryMB >= minMemoryMb) &&
                                                                                     (!maxCpuCores.HasValue || 
                                                                                      p.CPUCores <= maxCpuCores) &&
                                                                                     (!maxMemoryMb.HasValue || 
                                                                                      p.MemoryMB <= maxMemoryMb));
                    
                    // The query is materialized here so the result holds a concrete list instead
                    // of a deferred query.
                    result.ComputeInstances = filteredInstances.ToList();
                }
                return result;
            }
        }

        [HttpGet]
        public List<ComputeInstanceOut> GetComputeInstances(string subscriptionId)
        {
            return base.GetComputeInstances(null);
        }

        [HttpGet]
        public UpdateVMOptions GetUpdateVMOptions(string subscriptionId, int vmConfigId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;
            using (var dataContext = GetDataContext())
            {
                // The config is looked up within the subscription. Its ConnectionId picks the
                // platform controller that builds the update options.
                var vmConfig = dataContext.GetVMConfig(subscriptionId,
                    vmConfigId);
                var controller = ConnectionManager.GetTenantVMController(RepositoryFactory,
                    vmConfig.ConnectionId);
                var userName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);
                // The controller receives the config's database id and the caller's user name, not
                // the vmConfigId route value.
                return controller.GetUpdateVMOptions(subscriptionId, vmConfig.Id, userName);
            }
        }

        [HttpPost]
        public VMNameValidationOut ValidateVMName(string subscriptionId, ValidateVMNameInput input)
        {
            using (var dataContext = GetDataContext())
            {
                // Subscription data is loaded before any platform call. When it is missing, the
                // name is rejected without contacting the controller.
                var subscription = dataContext.GetSubscriptionData(subscriptionId);
                if (subscription == null)
                {
                    var message = $"VM Name '{input.VMName}' is reserved and cannot be used. Please try another name.";
                    return new VMNameValidationOut
                    {
                        IsValid = false,
                        VMName = input.VMName,
                        Message = message
                    };
                }
            }

            // Checks run in order: subscription data, then whether the name is in use on the
            // connection, then the controller's own prevalidation. The first failure returns an
            // invalid result.
            var controller = ConnectionManager.GetTenantVMController(RepositoryFactory,
                input.ConnectionId);
            if ((controller.IsVMNameInUse(input)))
            {
                var message = $"VM Name '{input.VMName}' is already in use";
                return new VMNameValidationOut
                {
                    IsValid = false,
                    VMName = input.VMName,
                    Message = message
                };
            }

            // The controller's prevalidation result is returned as it stands, whether valid or
            // not.
            return controller.PreValidateVMName(input);
        }

        [HttpPost]
        public void UpdateTenantDeploymentParams(string subscriptionId, VMConfigTenantParamsInput input)
        {
            // Hands the tenant deployment parameters to the shared base method for this
            // subscription.
            UpdateVMDeploymentTenantParams(subscriptionId, input);
        }

        /// <summary>
        /// ActionName exposes the method as AddWaitingVMConfig. The method runs synchronously
        /// despite its Async suffix.
        /// </summary>
        [HttpPost]
        [ActionName("AddWaitingVMConfig")]
        public VMConfigOut AddWaitingVMConfigAsync(string subscriptionId, CreateVMConfigInput input)
        {
            using (var dataContext = GetDataContext())
            {
                // Stores the configuration as one waiting for approval, recording the current
                // user, and wraps the stored record in a VMConfigOut.
                return new VMConfigOut(dataContext.AddApprovalVMConfig(subscriptionId, input, CurrentUserName));
            }
        }

        [ActionName("DeleteWaitingVMConfig")]
        [HttpPost]
        public void DeleteWaitingVMConfigAsync(string subscriptionId, DeleteVMConfigInput input)
        {
            using (var dataContext = GetDataContext())
            {
                // All configs of the subscription are loaded once, and each requested VM name is
                // then checked against that list.
                var vmList = dataContext.GetVMConfigs(new[] {subscriptionId}).ToList();
                input.VmsList.ForEach(vmItem=>DuplicateApprovalVmRequests(vmList, input, vmItem));
            }
        }

        private void DuplicateApprovalVmRequests(List<IVMConfigData> vmList, DeleteVMConfigInput input, string vmName)
        {
            // Names are compared ordinal and case-insensitive. A name that matches no config
            // throws, and the message names the input's SubscriptionId.
            if (vmList.All(p => !String.Equals(p.VMName, vmName, StringComparison.OrdinalIgnoreCase)))
                throw new SelbeLixOpError(
                    $"Vm '{vmName}' is not present in subscription '{input.SubscriptionId}'.");
        }

        [HttpDelete]
        public void RemoveDuplicateVcenterVmsForSubscription(string subscriptionId)
        {
            VMService.RemoveDuplicateVcenterVmsForSubscription(subscriptionId);
        }

        /// <summary>
        /// Each access builds a new VirtualMachinesService from the current repository factory and
        /// IsAdmin value, so no service state is kept between calls.
        /// </summary>
        public IVirtualMachinesService VMService =>
            new VirtualMachinesService(RepositoryFactory, IsAdmin);

        [HttpGet]
        public ProductFeatures GetEnabledFeatures(string subscriptionId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The enabled feature set comes from the product license service and does not depend
            // on the subscription id.
            return ProductLicenseService.GetEnabledFeatures();
        }

        /// <summary>
        /// Cached for 30 seconds under the VirtualMachine action name. That name is shared with the
        /// name-based overload below, so both are cleared together by the write actions.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 30)]
        [ActionName("VirtualMachine")]
        [HttpGet]
        public VMInfoOut GetVirtualMachine(string subscriptionId, int id)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // VMProducer and VMProvider are passed through, so the service can build the tenant
            // view of the VM with id as the key.
            return VMService.GetVirtualMachineTenant(subscriptionId, id, VMProducer, VMProvider);
        }

        [CacheOutput(ServerTimeSpan = 30)]
        [HttpGet]
        [ActionName("VirtualMachine")]
        public VMInfoOut GetVirtualMachine(string subscriptionId, string resourceGroup, string vmName)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Looks up the VM by resource group and VM name instead of by numeric id.
            return VMService.GetVirtualMachineTenantByName(subscriptionId, resourceGroup, vmName, VMProducer, VMProvider);
        }

        [CacheOutput(ServerTimeSpan = 30)]
        [HttpGet]
        [ActionName("VirtualMachines")]
        public List<VMInfoOut> GetVirtualMachinesByState(string subscriptionId, string userId,
            Public.Contracts.Provider.ResourceConfigState state)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Returns only the subscription's VMs in the requested resource configuration state.
            return VMService.GetVirtualMachinesTenantByState(subscriptionId, state, VMProducer, VMProvider);
        }

        [CacheOutput(ServerTimeSpan = 30)]
        [HttpGet]
        public List<VMInfoOut> GetVirtualMachines(string subscriptionId, string userId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The current user's info is passed to the service together with the subscription.
            var currentUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            return VMService.GetVirtualMachinesTenant(subscriptionId, VMProducer, VMProvider, currentUserInfo);
        }

        [InvalidateCacheOutput("VirtualMachine")]
        [InvalidateCacheOutput(nameof(GetVirtualMachines))]
        [HttpPost]
        public override void ResetVirtualMachineState(string subscriptionId, DeleteVMConfigInput input)
        {
        }

        [CacheOutput(ServerTimeSpan = 3 * 60)]
        [HttpGet]
        public List<string> GetVMCustomProperties(string subscriptionId)
        {
            // Custom property names are cached for 3 * 60 = 180 seconds.
            using (var dataContext = GetDataContext())
                return dataContext.GetVMCustomPropertiesToDisplay();
        }

        [HttpGet]
        public string GetVMConsoleConnectUrl(string subscriptionId, int vmConfigId, string ipAddress, string protocol,
            string userName, string password, string security, string ignoreCert)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The console parameters from the query string are bundled into GuacamoleProperties.
            // Here UserName and Password are the console login, not the API caller.
            var props = new GuacamoleProperties
            {
                VMConfigId = vmConfigId,
                IPAddress = ipAddress,
                IgnoreCert = ignoreCert,
                Password = password,
                Protocol = protocol,
                Security = security,
                UserName = userName
            };
            using( var dataContext = GetDataContext())
            {
                // This is the API caller's name, kept apart from the console userName parameter.
                var userName1 = SelbeLixApi.GetCurrentUserName(HttpContext.Current);
                return VMService.GetVMConsoleConnectUrl(dataContext, subscriptionId, props,
                    userName1);
            }
        }

        /// <summary>
        /// Network names are cached for 180 seconds per subscription and connection.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 3 * 60)]
        public List<string> GetConnectionNetworks(string subscriptionId, int connectionId)
        {
            using (var dataContext = GetDataContext())
            {
                var result = new List<string>();
                var connectionData = dataContext.GetPlatformConnection(connectionId);
                // The subscription-level list, stored as a JSON array of names, takes precedence
                // over the connection-level list.
                var networkJson =
                    dataContext.GetSubscriptionConnectionNetworksJson(subscriptionId, connectionId,
                        connectionData.ConnectionType);
                // An empty value or exactly "[]" falls back to the connection's network JSON,
                // which is parsed per connection type. Any other spelling of an empty array is
                // deserialized instead.
                if (string.IsNullOrEmpty(networkJson) || string.Equals(networkJson, "[]"))
                {
                    networkJson = dataContext.GetConnectionNetworksJson(connectionId, connectionData.ConnectionType);
                    result = ParseConnectionNetworks(connectionData.ConnectionType, networkJson);
                }
                else
                {
                    result = JsonConvert.DeserializeObject<List<string>>(networkJson);
                }

                var ntwkList = new List<string>();
                // Extra tenant networks come either from VirtualNetwork resource configs or from
                // the per-type network services, depending on this setting.
                if (dataContext.IsListTenantNetworksFromResourceConfigs())
                {
                    ntwkList = new ResourceConfigsRepository(dataContext)
                          .GetResourcesName(subscriptionId, connectionData.ConnectionId,
                        ResourceConfigType.VirtualNetwork);
                }
                else
                {
                    // Only VSphere, SpfVmCloud and Azure connections get extra networks here.
                    // Other types add an empty list.
                    switch (connectionData.ConnectionType)
                    {
                        case ConnectionTypeEnum.VSphere:
                            ntwkList = new VSphereNetworksService(RepositoryFactory, isAdmin: false)
                                .GetTenantNetworks(connectionData, subscriptionId);
                            break;
                        case ConnectionTypeEnum.SpfVmCloud:
                            ntwkList = new SpfVmCloudNetworksService(RepositoryFactory, isAdmin: false)
                                .GetTenantNetworks(connectionData, subscriptionId);
                            break;
                        case ConnectionTypeEnum.Azure:
                            ntwkList = new AzureNetworksService(RepositoryFactory, isAdmin: false)
                                .GetTenantNetworks(connectionData, subscriptionId);
                            break;
                    }
                }

                // Both sources are appended with no de-duplication, so a name found in both
                // appears twice.
                result.AddRange(ntwkList);
                // Sorting ignores case, so for example net-b and Net-A come back as Net-A then
                // net-b.
                result.Sort(StringComparer.OrdinalIgnoreCase);
                return result;

            }
        }

        /// <summary>
        /// Turns connection-level network JSON into plain names, using the shape stored for each
        /// connection type. VSphere entries give NetworkName, while Azure and SpfVmCloud entries
        /// give Name.
        /// </summary>
        private List<string> ParseConnectionNetworks(ConnectionTypeEnum architype, string networkJson)
        {
            var result = new List<string>();
            switch (architype)
            {
                case ConnectionTypeEnum.VSphere:
                    var vsphereNtwk = JsonConvert.DeserializeObject<List<VSphereNetworkInfo>>(networkJson);
                    // A JSON null deserializes to a null list, which is skipped here and leaves
                    // the result empty.
                    if (vsphereNtwk != null)
                    {
                        result.AddRange(vsphereNtwk.Select(p => p.NetworkName));
                    }
                    break;
                case ConnectionTypeEnum.Azure:
                    var azureNtwk = JsonConvert.DeserializeObject<List<AzureNetworkInfo>>(networkJson);
                    if (azureNtwk != null)
                    {
                        result.AddRange(azureNtwk.Select(p => p.Name));
                    }
                    break;
                case ConnectionTypeEnum.SpfVmCloud:
                    var spfNtwk = JsonConvert.DeserializeObject<List<SpfNetworkInfo>>(networkJson);
                    if (spfNtwk != null)
                    {
                        result.AddRange(spfNtwk.Select(p => p.Name));
                    }
                    break;
            }

            // Any connection type not handled above returns an empty list.
            return result;
        }
    }
}
