/*
 * Builds VMInfoOut view objects from stored VM configuration records. It combines each record with
 * its subscription, runtime, deployment, resource-group, tag, custom-command and connection data.
 * GetVMInfo walks the config/subscription pairs in input order and calls GetHostVMInfo for each
 * one. It then adds runtime devices, the compute instance, backup connection ids and a guest name
 * taken from the template when none is set. GetHostVMInfo builds the core object, filters commands
 * by subscription permissions, fills host fields by connection type, overlays runtime data and
 * appends the SDN network IP for SPF clouds. The static helpers map command records to
 * ResourceCommandOut and merge parameter definitions with the values a caller supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.Common.VmRuntime;
using SelbeLix.WAP.VConnect.Common.Permissions;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using Newtonsoft.Json;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Common.Cache;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;

namespace SelbeLix.WAP.VConnect.Api.Service.Misc
{
    public class VirtualMachineInfoMapper
    {
        /// <summary>
        /// Walks every Section, Category and Parameter of the parsed definition in order. A
        /// non-configurable parameter always receives its default. A configurable one takes the
        /// input value matched on both Name and Type, falls back to the default, and is dropped
        /// when the chosen value is null or empty. Example: configurable "Port" with default "80"
        /// and no input gives Port=80. If the input holds Port with value "", the input wins and
        /// Port is omitted.
        /// </summary>
        public static ParameterValues GetFinalizedParamDefValues(VMCustomCommandInput input, string paramDefJson, bool isEncrypted)
        {
            ParameterValues result = new ParameterValues();
            // A blank definition returns an empty list, not null, and leaves the input untouched.
            if (string.IsNullOrWhiteSpace(paramDefJson))
            {
                return result;
            }

            ParamDef paramDef = ParamDefHelper.GetParamDef(paramDefJson, isEncrypted);
            if (paramDef == null || paramDef.Sections == null)
            {
                return result;
            }

            // Changes the caller's input object, so the Values lookup below does not read a null
            // ParamValues.
            if (input.ParamValues == null)
            {
                input.ParamValues = new ParameterValues();
            }

            foreach (Section section in paramDef.Sections)
            {
                if (section.Categories != null)
                {
                    foreach (Category category in section.Categories)
                    {
                        if (category.Parameters != null)
                        {
                            foreach (var parameter in category.Parameters)
                            {
                                // Fixed parameters ignore any supplied value and are added even
                                // when their default is null or empty.
                                if (!parameter.IsConfigurable)
                                {
                                    result.Values.Add(new ParamVal() { Name = parameter.Name, Type = parameter.Type, Value = parameter.DefaultValue });
                                    continue;
                                }

                                // If the input holds duplicate name/type pairs, only the first one
                                // is used.
                                var vInput = input.ParamValues.Values.FirstOrDefault(v => v.Name == parameter.Name && v.Type == parameter.Type);
                                string value = vInput != null ? vInput.Value : parameter.DefaultValue;
                                if (!string.IsNullOrEmpty(value))
                                {
                                    result.Values.Add(new ParamVal() { Name = parameter.Name, Type = parameter.Type, Value = value });
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one VMInfoOut per config, in the same order. Each item costs several repository
        /// reads: runtime devices, compute instance, backup JSON and possibly the template.
        /// </summary>
        public List<VMInfoOut> GetVMInfo(IVConnectRepositoryFactory repositoryFactory, List<VMConfigSubscription> configs, IVConnectRepository context, string screenshotBase, string imageBase, ConnectedUserInfo connectedUser = null)
        {
            List<VMInfoOut> gridViewData = new List<VMInfoOut>();
            VMInfoOut vmInfo;
            foreach (VMConfigSubscription vmInfoWithSubscription in configs)
            {
                VMConfigData vmData = vmInfoWithSubscription.VMConfig;
                vmInfo = GetHostVMInfo(repositoryFactory, vmInfoWithSubscription, context, screenshotBase, imageBase, connectedUser);
                List<VMRuntimeDeviceInfo> vmRuntimeDeviceInfos = context.GetVMRuntimeDevices(vmData.SubscriptionId, vmData.Id);
                vmInfo.RuntimeDevices = vmRuntimeDeviceInfos;

                IComputeInstanceData computeInstanceData = context.GetComputeInstance(vmData.ComputeInstanceId);
                vmInfo.ComputeInstance = new ComputeInstanceOut(computeInstanceData);
                // Uses vmInfo.ConnectionType, which GetHostVMInfo has already defaulted to VSphere
                // when the config has no type. This call must therefore come after GetHostVMInfo.
                string jsonConnIds = context.GetSubscriptionConnectionBackupsJson(vmData.SubscriptionId, vmData.ConnectionId, vmInfo.ConnectionType);
                var backupConnections = new List<int>();
                // When no ids are stored and backup is enabled in the additional settings, falls
                // back to the Veeam connection created by "System Configured". Otherwise the list
                // stays empty.
                if (string.IsNullOrEmpty(jsonConnIds))
                {
                    if (BackupJobHelper.IsBackupEnabledInAdditionalSettings(context, vmInfo.ConnectionType))
                    {
                        var backupVCCon = context.PlatformConnections.FirstOrDefault(
                        t => (int)t.ConnectionType == (int)ConnectionTypeEnum.Veeam
                        && t.CreatedByUser == "System Configured");
                        if (backupVCCon != null)
                        {
                            backupConnections.Add(backupVCCon.ConnectionId);
                        }
                    }
                }
                else
                {
                    // The stored JSON is read as an array of ints, so "[3,7]" yields connection
                    // ids 3 and 7.
                    backupConnections = JsonConvert.DeserializeObject<List<int>>(jsonConnIds);
                }
                vmInfo.BackupConnectionIds = backupConnections;
                // SetVMRuntimeInfo fills GuestFullName from runtime data, so the template is
                // consulted only when that left it empty. Example: Platform rendering as "Windows"
                // and DisplayName "2019" produce "Windows:Microsoft Windows Server 2019(64-bit)".
                if (string.IsNullOrEmpty(vmInfo.GuestFullName))
                {
                    if (vmData.VMTemplateId.HasValue)
                    {
                        IVMTemplateDefData vmTemplateDef = context.GetVMTemplateDef(vmData.VMTemplateId.Value);
                        if (vmTemplateDef == null)
                        {
                            // A missing template is only logged, and the guest fields stay empty.
                            EventLogLogger.LogWarning("vmTemplateDef == null data.VMTemplateId =" + vmData.VMTemplateId.Value);
                        }
                        else
                        {
                            vmInfo.GuestFullName = vmTemplateDef.Platform + ":Microsoft Windows Server " + vmTemplateDef.DisplayName + "(64-bit)";
                            vmInfo.GuestFamily = vmTemplateDef.Platform.ToString();
                        }
                    }
                }
                gridViewData.Add(vmInfo);
            }

            return gridViewData;
        }

        /// <summary>
        /// Builds the VMInfoOut for one config. The connection type, resource group and runtime
        /// data decide which fields are filled. It reads the repository and the permission caches,
        /// and in one case it changes the passed-in VMConfigData.
        /// </summary>
        public VMInfoOut GetHostVMInfo(IVConnectRepositoryFactory repositoryFactory, VMConfigSubscription vmConfigSub, IVConnectRepository context, string screenshotBase, string imageBase, ConnectedUserInfo connectedUser = null, Microsoft.WindowsAzure.Management.Models.Query gridOptions = null)
        {
            VMConfigData data = vmConfigSub.VMConfig;
            SubscriptionData sub = vmConfigSub.Sub;

            // Only configs that are not pending deploy, approval or reschedule are registered with
            // the status updater's access list.
            if (data.OperationStatus != ResourceConfigOperationStatus.PendingDeploy
                && data.OperationStatus != ResourceConfigOperationStatus.PendingApproval
                && data.OperationStatus != ResourceConfigOperationStatus.PendingRescheduled)
            {
                VMStatusUpdaterScheduledTask.AddToAccessList(data);
            }

            ComputeInstanceData instanceData = data.ComputeInstance;
            int configNumCpu = instanceData.CPUCores;
            long configMemoryMb = instanceData.MemoryMB;

            EntitityCommandsOut entityCommandsOutDetails = SubscriptionPermissionsHelper.GetTenantVMOperations(context, data.SubscriptionId);

            // When console access is Hide, the console command is removed from the tenant command
            // list only for Azure connections. Other connection types keep it.
            if (SubscriptionPermissionsCache.Instance.GetOrFetchItem(context, data.SubscriptionId, ResourceCommandType.Console.ToString()) == SubscriptionPermission.Hide)
            {
                if (data.ConnectionType != null && data.ConnectionType == ConnectionTypeEnum.Azure)
                {
                    CommandDetails consoleCommand = entityCommandsOutDetails.EntityCommands.FirstOrDefault(c => c.CommandType == ResourceCommandType.Console.ToString());
                    if (consoleCommand != null)
                    {
                        entityCommandsOutDetails.EntityCommands.Remove(consoleCommand);
                    }
                }
            }
            // LastUpdatedTime starts at the SQL minimum datetime and changes only when runtime
            // data is found. Memory is narrowed from long to int here.
            VMInfoOut vmInfo = new VMInfoOut
            {
                VMName = data.VMName,
                ComputeInstanceId = data.ComputeInstanceId,
                ComputeInstanceName = instanceData.Name,
                ConfigNumCpu = configNumCpu,
                ConfigMemoryMB = (int)configMemoryMb,
                Subscription_Id = data.SubscriptionId,
                SubscriptionName = sub.SubscriptionName,
                TenantVMOperationCommands = entityCommandsOutDetails,
                VMConfigDataId = data.Id,
                ConfigStatus = data.OperationStatus,
                LastOperationMessage = data.LastOperationMessage,
                LastUpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value,
                UniqueId = data.UniqueId,
                CreatedByUser = data.CreatedByUser
            };

            vmInfo.AddOrUpdateCustomProperties(data.GetCustomProperties());

            // Deployment fields stay unset when the tenant deployments tab is hidden.
            if (!context.IsHideTenantDeploymentsTab())
            {
                SetDeploymentInfo(context, data, vmInfo);
            }

            //Add ResourceGroup
            List<ITagInfo> ipTags = GetTags(context, data);

            // Without a connected user, every access flag on the resource group comes back true.
            vmInfo.ResourceGroup = GetResourceGroupUserRoleInfo(repositoryFactory, connectedUser, data, ipTags, sub.AdminId);

            //Custom Commands
            var resourceGroupCommands = new Dictionary<int, List<ResourceCommandOut>>();
            // The dictionary is created empty on every call, so this branch always runs and the
            // commands are read for each VM.
            if (!resourceGroupCommands.TryGetValue(data.ConnectionId, out var cloudCommands))
            {
                // Drops commands whose ResourceStatus contains "Read Only". Under ReadOnly
                // resource-group permission, only VM-scoped commands remain.
                var commands = context.GetCustomCommandsForConnection(data.ConnectionId).Where(a => !a.ResourceStatus.Contains("Read Only"));

                if (SubscriptionPermissionsCache.Instance.GetOrFetchItem(context, data.SubscriptionId, SubscriptionPermissionsCache.CacheRscGrpOpPermissions) == SubscriptionPermission.ReadOnly)
                {
                    commands = commands.Where(a => a.Scope == ResourceCommandScope.VM);
                }
                // Maps without scripts, so each parameter definition is cut down to its
                // configurable parameters.
                cloudCommands = commands.Select(MapResourceCommandFromDb).ToList();

                resourceGroupCommands.Add(data.ConnectionId, cloudCommands);
            }

            vmInfo.CustomCommands = cloudCommands;
            vmInfo.IsHostAllowPowerOnOperations = true;
            vmInfo.IsVCenterHost = true;
            vmInfo.ConnectionId = data.ConnectionId;

            // A null type is shown as VSphere. The branch below tests data.ConnectionType, though,
            // so a null type takes the non-vSphere path.
            vmInfo.ConnectionType = data.ConnectionType ?? ConnectionTypeEnum.VSphere;

            // Single throws unless exactly one platform connection has this id. That connection is
            // also needed later for the SPF check.
            var vconnection = context.PlatformConnections.Single(a => a.ConnectionId == data.ConnectionId);

            if (data.ConnectionType != null && data.ConnectionType == ConnectionTypeEnum.VSphere)
            {
                IVSphereConnectionData vsoData = context.GetVSphereConnection(data.ConnectionId);

                // For vSphere, both HostName and HostServerUrl are the connection name.
                // HostServerUrl later becomes part of the screenshot URL.
                vmInfo.HostName = vsoData.ConnectionName;
                vmInfo.HostServerUrl = vsoData.ConnectionName;
                vmInfo.Datacenter = vsoData.Datacenter;
                vmInfo.Cluster = vsoData.Cluster;
                vmInfo.IsHostAllowPowerOnOperations = true;

            }
            else // nOT VSPHERE
            {
                // Non-vSphere connections have no datacenter or cluster, so "N/A" is shown
                // instead. The URL comes from the generic platform connection.
                vmInfo.HostName = "N/A";
                vmInfo.HostServerUrl = vconnection.ConnectionName;
                vmInfo.Datacenter = "N/A";
                vmInfo.Cluster = "N/A";
                vmInfo.IsHostAllowPowerOnOperations = true;
            }

            // Tries the runtime cache first, then the first runtime row in the repository for this
            // config. Without either, IsRuntimeDataValid stays unset.
            IVMRuntimeData runtimedata = VMRuntimeCache.TryGetVMRuntimeData(repositoryFactory, data.Id);

            if (runtimedata == null)
            {
                runtimedata = context.VMRuntimeDatas.FirstOrDefault(a => a.VMConfigDataId == data.Id);
            }

            if (runtimedata != null)
            {
                // Resets a Reconfigured/Success config to Unknown/Discovered on the data object.
                // vmInfo already copied ConfigStatus and LastOperationMessage, so the returned
                // object still shows the earlier values.
                if (data.CurrentState == ResourceConfigState.Reconfigured && data.OperationStatus == ResourceConfigOperationStatus.Success)
                {
                    data.CurrentState = ResourceConfigState.Unknown;
                    data.OperationStatus = ResourceConfigOperationStatus.Discovered;
                    data.LastOperationMessage = null;

                }
                SetVMRuntimeInfo(vmInfo, runtimedata, screenshotBase, imageBase, context);
            }

            // SDN network info is added only for SPF VM cloud connections configured for SDN. It
            // runs after the runtime IP is set so the two can be combined.
            if (vconnection.ConnectionType == ConnectionTypeEnum.SpfVmCloud)
            {
                var platformConnection = new SpfVmCloudConnection(vconnection);
                if (platformConnection.IsSDNConfigured)
                {
                    SetVMNetworkInfo(data, vmInfo);
                }
            }

            return vmInfo;
        }

        private void SetVMNetworkInfo(VMConfigData data, VMInfoOut vmInfo)
        {
            var nwAddress = data.GetCustomProperty(VmCustomProperty.InternalNetworkIP);
            if (!string.IsNullOrEmpty(nwAddress))
            {
                vmInfo.IpAddress = string.IsNullOrEmpty(vmInfo.IpAddress) ? string.Format("{0}", nwAddress) : string.Format("{0},{1}", nwAddress, vmInfo.IpAddress);
            }
        }

        /// <summary>
        /// The access flags cascade: owner implies contributor, which implies read. Later checks
        /// are skipped once an earlier one passes. Example: a contributor who is not an owner gets
        /// Owner false, Contributor true and Read true. With no resource group, or no user, all
        /// three flags stay true.
        /// </summary>
        private ResourceGroupUserRoleInfo GetResourceGroupUserRoleInfo(IVConnectRepositoryFactory repositoryFactory, ConnectedUserInfo userinfo, VMConfigData data, List<ITagInfo> ipTags, string adminId)
        {
            ResourceGroupUserRoleInfo resourceGroup=null;
            bool isOwner = true, isContributor = true, isReadOnly = true;
            if (data.ResourceGroup == null)
            {
                // VMs outside any resource group get the subscription's default group info, built
                // with the admin id.
                resourceGroup = ResourceGroupInfo.GetDefaultResourceGroupUserRoleInfo(data.SubscriptionId, adminId);

            }
            else
            {
                ResourceGroupData rgd = data.ResourceGroup;

                resourceGroup = new ResourceGroupUserRoleInfo(new ResourceGroupInfo(rgd, ipTags), null) { };

                if (userinfo != null)
                {
                    isOwner = new ResourceGroupUserRolePermissionManager(repositoryFactory).IsOwner(rgd.SubscriptionId, rgd.Id, userinfo);
                    isContributor = isOwner || new ResourceGroupUserRolePermissionManager(repositoryFactory).IsContributor(rgd.SubscriptionId, rgd.Id, userinfo);
                    isReadOnly = isContributor || new ResourceGroupUserRolePermissionManager(repositoryFactory).IsReadOnly(rgd.SubscriptionId, rgd.Id, userinfo);
                }
            }
            resourceGroup.HasOwnerAccess = isOwner;
            resourceGroup.HasContributorAccess = isContributor;
            resourceGroup.HasReadAccess = isReadOnly;

            return resourceGroup;
        }

        //SetDeploymentInfo
        private static void SetDeploymentInfo(IVConnectRepository repository, VMConfigData data, VMInfoOut vmInfo)
        {
            var deploymentDataItems =
                repository.Deployments
                    .Where(a => a.ResourceId == data.Id.ToString()
                                && a.ResourceType == "VM")
                    .OrderByDescending(a => a.CreatedOn)
                    .ToList();

            DeploymentData DeploymentDataObj = deploymentDataItems.FirstOrDefault();

            if (DeploymentDataObj != null)
            {
                vmInfo.DeploymentId = DeploymentDataObj.DeploymentId;
                vmInfo.DeploymentName = DeploymentDataObj.DeploymentName;
                vmInfo.DeploymentStatus = DeploymentDataObj.Status;

                // Progress is computed only while the VM is pending deploy, because that needs an
                // extra operations query.
                if (data.OperationStatus == ResourceConfigOperationStatus.PendingDeploy) //transient state
                {
                    vmInfo.DeploymentPercentage = GetDeploymentPercentage(repository, DeploymentDataObj);
                }
                vmInfo.DeploymentStatusDisplayString = DeploymentDataObj.Status.ToString();
                // The display string is the status name plus " successfully" for Succeeded, giving
                // "Succeeded successfully".
                if (DeploymentDataObj.Status == SelbeLix.Operations.Common.DeploymentStatus.Succeeded)
                {
                    vmInfo.DeploymentStatusDisplayString += " successfully";
                }
                // For cancelled, failed, errored or rolled-back deployments, Message and Exception
                // are joined with no separator. The error is set only if the result is non-empty.
                if (DeploymentDataObj.Status == SelbeLix.Operations.Common.DeploymentStatus.CanceledByUser
                    || DeploymentDataObj.Status == SelbeLix.Operations.Common.DeploymentStatus.Failed
                    || DeploymentDataObj.Status == SelbeLix.Operations.Common.DeploymentStatus.Error
                    || DeploymentDataObj.Status == SelbeLix.Operations.Common.DeploymentStatus.RolledBack)
                {
                    string errMessage = DeploymentDataObj.Message ?? string.Empty;

                    if (!string.IsNullOrEmpty(DeploymentDataObj.Exception))
                    {
                        errMessage += DeploymentDataObj.Exception ?? string.Empty;
                    }

                    if (!string.IsNullOrEmpty(errMessage))
                    {
                        vmInfo.DeploymentErrorMessage = errMessage;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the share of completed operations as a rounded percent. Example: 3 of 7 completed
        /// gives 300/7 = 42.86, rounded to 43. With no completed operations it returns 0 early,
        /// which also avoids dividing by zero when there are no operations.
        /// </summary>
        private static long GetDeploymentPercentage(IVConnectRepository repository, SelbeLix.Operations.Common.IDeploymentData deploymentData)
        {
            var operationData =
                repository.Operations.Where(a => a.DeploymentId == deploymentData.DeploymentId).ToList();
            var nooperations = operationData.Count;
            var nosuccessOperations = operationData.Count(a => a.ExecutionStatus == SelbeLix.Operations.Common.OperationExecutionStatus.Completed);
            if (nosuccessOperations == 0)
            {
                return 0;
            }
            return (int)Math.Round((100 * nosuccessOperations) / ((double)nooperations));
        }

        /// <summary>
        /// Runs one tag query per resource-group tag link and copies each match into a new TagData.
        /// Returns an empty list when there is no group or no tag links.
        /// </summary>
        private static List<ITagInfo> GetTags(IVConnectRepository context, VMConfigData data)
        {
            List<ITagInfo> ipTags = new List<ITagInfo>();
            if (data.ResourceGroup != null)
            {
                if (data.ResourceGroup.Tags != null)
                {
                    foreach (ResourceGroupTagData rgTag in data.ResourceGroup.Tags.ToList())
                    {
                        var tagData = context.Tags.Where(t => t.SubscriptionId == data.ResourceGroup.SubscriptionId && t.Id == rgTag.TagId);
                        List<TagData> tags = tagData.Select(t => new TagData { SubscriptionId = t.SubscriptionId, Id = t.Id, CreatedTime = t.CreatedTime, TagName = t.TagName, TagValue = t.TagValue }).ToList();
                        ipTags.AddRange(tags);
                    }
                }
            }
            return ipTags;
        }

        /// <summary>
        /// Passes includeScript true. This adds ScriptPath, changes the scope as shown below, and
        /// leaves ParamDef unset.
        /// </summary>
        public static ResourceCommandOut MapResourceCommandFromDbForAdminEdit(IResourceCommandData command)
        {
            return MapResourceCommandFromDb(command, true);
        }
        
        //Convert from IResourceCommandData to ResourceCommandOut
        public static ResourceCommandOut MapResourceCommandFromDb(IResourceCommandData command)
        {
            return MapResourceCommandFromDb(command, false);
        }

        private static ResourceCommandOut MapResourceCommandFromDb(IResourceCommandData command, bool includeScript)
        {
            // Custom properties that are missing or not numeric leave the workflow and template
            // ids at 0.
            bool isCommandPublished = command.GetCustomProperty(VConnectConstants.CustomProperties.IsCommandPublishedToGallery).TryParseBool();
            string publishedName = command.GetCustomProperty(VConnectConstants.CustomProperties.PublishedName);
            int workFlowDefinitionId = command.GetCustomProperty(VConnectConstants.CustomProperties.WorkFlowDefinitionId).TryParseInt(0);
            int operationTemplateId = command.GetCustomProperty(VConnectConstants.CustomProperties.OperationTemplateId).TryParseInt(0);

            var result = new ResourceCommandOut
            {
                CommandId = command.CommandId,
                DisplayName = command.DisplayName,
                IsApprovalRequired = command.IsApprovalRequired,
                IsAutoDeployOnApproval = command.IsAutoDeployOnApproval,
                CommandTypeString = command.Type.ToString(),
                CommandScopeString = command.Scope.ToString(),
                ConnectionId = command.ConnectionId,
                ConnectionType = command.ConnectionType,
                Description = command.Description,
                ResourceType = command.ResourceType,
                ResourceStatus = command.ResourceStatus,
                Source = command.Source,
                IsDisabled = command.IsDisabled,
                IsCommandPublished = isCommandPublished,
                PublishedName = publishedName,
                WorkFlowDefinitionId = workFlowDefinitionId,
                OperationTemplateId = operationTemplateId
            };

            if (includeScript)
            {
                result.ScriptPath = command.ScriptPath;
                // In the script path, the scope becomes VM unless the command is both
                // Resource-scoped and of type MiscellaneousOperations. Example: a Resource-scoped
                // Console command is shown as VM.
                if (result.CommandScopeString != ResourceCommandScope.Resource.ToString() ||
                    result.CommandTypeString != ResourceCommandType.MiscellaneousOperations.ToString())
                {
                    result.CommandScopeString = ResourceCommandScope.VM.ToString();
                }
            }

            if (!string.IsNullOrWhiteSpace(command.ParamDefJson))
            {
                // Secure strings are cleaned before the definition leaves the method. The trimmed
                // definition is attached only in the non-script path.
                ParamDef paramDef = ParamDefHelper.SanitizeSecureString(ParamDefHelper.GetParamDef(command.ParamDefJson, command.IsEncrypted));
                if (!includeScript)
                {
                    foreach (Section section in paramDef.Sections)
                    {
                        foreach (var category in section.Categories)
                        {
                            category.Parameters = category.Parameters.Where(p => p.IsConfigurable).ToList();
                        }
                    }
                    result.ParamDef = paramDef;
                }
            }
            return result;
        }

        /// <summary>
        /// Copies runtime fields onto vmInfo and merges the custom-property JSON. It then decides
        /// whether RDP is offered, builds the image URL and, for AWS, replaces CPU and memory. It
        /// must run after HostServerUrl and ConnectionType are set, because it reads both.
        /// </summary>
        private void SetVMRuntimeInfo(VMInfoOut vmInfo, IVMRuntimeData runTimeData, string screenshotBase, string imageBase, IVConnectRepository repository)
        {
            vmInfo.ComputerName = runTimeData.ComputerName;
            vmInfo.GuestFamily = runTimeData.GuestFamily;
            vmInfo.GuestFullName = runTimeData.GuestFullName;
            vmInfo.NumDisks = runTimeData.NumDisks;
            vmInfo.GuestGuestState = runTimeData.GuestGuestState;
            vmInfo.GuestOperationsReady = runTimeData.GuestOperationsReady;
            vmInfo.IpAddress = runTimeData.IpAddress;
            vmInfo.LastUpdatedTime = runTimeData.LastUpdatedTime;
            vmInfo.QuickStatUptimeSeconds = runTimeData.QuickStatUptimeSeconds;
            vmInfo.QuickStatUsedPrivateMemoryMB = runTimeData.QuickStatUsedPrivateMemoryMB;
            vmInfo.RuntimePowerState = runTimeData.RuntimePowerState;
            vmInfo.RuntimeConfigNumCpu = runTimeData.ConfigNumCpu;
            vmInfo.RuntimeConfigMemoryMB = runTimeData.ConfigMemoryMB;
            vmInfo.VMId = runTimeData.VMId;
            vmInfo.ToolsStatus = runTimeData.ToolsStatus;
            // Sets IsRuntimeDataValid, which marks that live runtime values were applied, not just
            // config defaults.
            vmInfo.VMRuntimeHostName = runTimeData.GetCustomProperty(VMCustomProperty.RuntimeVMHostName);
            vmInfo.IsRuntimeDataValid = true;

            // update from custom propertys
            var customData = GetCustomPropertys(runTimeData.CustomPropertiesString);
            // Runtime custom properties override same-named entries taken earlier from the config.
            vmInfo.AddOrUpdateCustomProperties(customData);

            // This is a plain prefix check, so any address starting with "169", such as a
            // 169.254.x.x link-local one, hides the RDP option.
            if (!string.IsNullOrEmpty(vmInfo.IpAddress) && !vmInfo.IpAddress.StartsWith("169"))
            {
                vmInfo.IsShowRDPConnect = true;
            }
            if (vmInfo.RuntimePowerState == ResourceRuntimeState.Running)
            {
                // The path is built from base, host, config id, name and subscription. Example:
                // host "vc1", id 12, name "web01" and subscription "abc" give
                // "{base}/vc1/12/web01/abc".
                vmInfo.ImageUrl = string.Format("{0}/{1}/{2}/{3}/{4}", screenshotBase, vmInfo.HostServerUrl, vmInfo.VMConfigDataId, vmInfo.VMName, vmInfo.Subscription_Id);
            }
            else
            {
                // Non-running VMs get a static error image, not a live screenshot.
                vmInfo.ImageUrl = imageBase + "/Content/themes/base/images/ScreenshotError.png";
            }

            // update CPU and Memory
            if (vmInfo.ConnectionType == ConnectionTypeEnum.Aws)
            {
                IComputeInstanceData instanceData = null;

                ConnectionTypeEnum connectionType = vmInfo.ConnectionType;
                string instanceId;
                // A missing key leaves instanceId null, and the lookup is skipped.
                customData.TryGetValue(VmCustomProperty.ProviderInstanceId, out instanceId);
                if (instanceId != null)
                {
                    instanceData = repository.GetComputeInstance(instanceId.Replace(CommandRunInputAttripute.AttributeGroupPrefixEC2, string.Empty), VConnectConstants.ComputeInstanceGroup.AwsDefault);
                }
                if (instanceData != null)
                {
                    vmInfo.RuntimeConfigNumCpu = instanceData.CPUCores;
                    vmInfo.RuntimeConfigMemoryMB = (int)instanceData.MemoryMB;
                }
            }
        }

        /// <summary>
        /// Null or empty JSON gives an empty dictionary. Otherwise the JSON is read as a flat
        /// string-to-string object.
        /// </summary>
        private static Dictionary<string, string> GetCustomPropertys(string json)
        {
            Dictionary<string, string> customPropertys = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(json))
            {
                return customPropertys;
            }

            customPropertys = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            return customPropertys;
        }

    }
}
