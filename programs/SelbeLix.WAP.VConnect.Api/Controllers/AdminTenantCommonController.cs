/*
 * Shared base for the admin and tenant API controllers; the IsAdmin flag is fixed by the derived
 * constructor and passed to every service it builds. The VM endpoints open a data context, load
 * the VM config for the subscription and check the feature licence for its connection type. For
 * non-admin callers they also check subscription operation permission and resource-group access.
 * They then resolve the platform VM manager from the config's ConnectionId and delegate to it.
 * Quick commands and power operations can instead be turned into workflow requests for non-admin
 * callers when that workflow operation is enabled.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using SelbeLix.Api;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Permissions;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Platforms.Aws;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Platforms.SqlServer;
using SelbeLix.WAP.VConnect.Platforms.WapWebsites;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.ScriptExtensions;
using SelbeLix.WAP.VConnect.Services;
using SelbeLix.WAP.VConnect.Api.Service;
using WebApi.OutputCache.Core.Cache;
using WebAPI.OutputCache;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public abstract partial class AdminTenantCommonController : VConnectCommonController
    {
        /// <summary>
        /// Derived controllers state here whether they serve the admin or the tenant side; the
        /// value cannot change afterwards except through the protected setter.
        /// </summary>
        protected AdminTenantCommonController(bool isAdmin)
        {
            IsAdmin = isAdmin;
        }

        /// <summary>
        /// When true, the VM methods skip the subscription operation-permission and resource-group
        /// access checks, and each service below is built in admin mode.
        /// </summary>
        protected bool IsAdmin { get; set; }

        /// <summary>
        /// Virtual so a derived controller can supply the output-cache key; it is handed unchanged
        /// to BackupSchedulesService together with the cache provider.
        /// </summary>
        protected virtual string GetBackupSchedulesCacheKey { get; set; }

        /// <summary>
        /// Each of these expression-bodied properties builds a new service on every read, so no
        /// service state survives between two reads; keep a local if one instance must be reused.
        /// </summary>
        protected IVirtualMachinesService VMService => new VirtualMachinesService(RepositoryFactory, IsAdmin);

        /// <summary>
        /// The current user is read from HttpContext.Current when the property is read, so it is
        /// only meaningful while a request is being handled.
        /// </summary>
        protected SnapshotsService SnapshotsService => new SnapshotsService(RepositoryFactory, IsAdmin, SelbeLixApi.GetCurrentUserInfo(HttpContext.Current));

        protected ResourceGroupsService ResourceGroupsService => new ResourceGroupsService(RepositoryFactory, IsAdmin, SelbeLixApi.GetCurrentUserInfo(HttpContext.Current));

        protected BackupSchedulesService BackupSchedulesService
        {
            get
            {
                // The output-cache provider comes from the Web API configuration for the current
                // Request, so this property also has to be read inside a request.
                var apiOutputCache = Configuration.CacheOutputConfiguration().GetCacheOutputProvider(Request);
                return new BackupSchedulesService(RepositoryFactory, IsAdmin, apiOutputCache, GetBackupSchedulesCacheKey);
            }
        }

        protected RestorePointsService RestorePointsService => new RestorePointsService(RepositoryFactory, IsAdmin);

        protected NetworksService NetworksService => new NetworksService(RepositoryFactory, IsAdmin);

        protected VirtualMachineDisksService VirtualMachineDisksService => new VirtualMachineDisksService(RepositoryFactory, IsAdmin);

        protected ProductLicenseService ProductLicenseService => new ProductLicenseService(RepositoryFactory, IsAdmin);

        protected ResourceTemplatesService ResourceTemplatesService => new ResourceTemplatesService(RepositoryFactory, IsAdmin);

        /// <summary>
        /// Static, and resolved from HttpContext.Current on every read; it may be null or empty
        /// outside a request, which is why some methods fall back to "System".
        /// </summary>
        public static string CurrentUserName
        {
            get { return SelbeLixApi.GetCurrentUserName(HttpContext.Current); }
        }

        /// <summary>
        /// Only DeleteVMConfig uses the admin manager, resolving it by the config's ConnectionId
        /// through ConnectionManager.
        /// </summary>
        private IAdminVirtualMachineManager GetAdminVMManager(IVMConfigData vmConfig)
        {
            var adminVmController = ConnectionManager.GetAdminVMController(RepositoryFactory, vmConfig.ConnectionId);
            return adminVmController;
        }

        /// <summary>
        /// Used by every other VM operation here; the manager is chosen by the platform connection
        /// stored on the VM config.
        /// </summary>
        private ITenantVirtualMachineManager GetTenantVMManager(IVMConfigData vmConfig)
        {
            var tenantVmController = ConnectionManager.GetTenantVMController(RepositoryFactory, vmConfig.ConnectionId);
            return tenantVmController;
        }

        /// <summary>
        /// Loads the platform connection and reads its Azure settings: application id, password,
        /// subscription GUID and directory tenant id. It builds a fresh ArmHelper from them on each
        /// call, with nothing cached.
        /// </summary>
        protected ArmHelper GetArmHelper(IVConnectRepository context, int platformConnectionId)
        {
            var platformConnection = context.GetPlatformConnection(platformConnectionId);
            var azureConnection = new VConnect.DataContracts.AzureConnection(platformConnection);

            var clientHelper = new ArmHelper(azureConnection.AADApplicationId,
                azureConnection.AADApplicationPassword, azureConnection.SubscriptionGuid,
                azureConnection.AADSubscriptionTenantId);

            return clientHelper;
        }

        /// <summary>
        /// Credentials are set only when both a context and a positive id are given. GetAwsClient()
        /// returns a client with no credentials, while GetAwsClient(ctx, 5) loads connection 5 and
        /// sets its key id, secret and region.
        /// </summary>
        protected VConnectAwsClient GetAwsClient(IVConnectRepository context = null, int platformConnectionId = 0)
        {
            var awsClient = new VConnectAwsClient();

            if (context != null && platformConnectionId > 0)
            {
                var platformConnection = context.GetPlatformConnection(platformConnectionId);
                var awsConnection = new VConnect.DataContracts.Aws.AwsConnection(platformConnection);

                awsClient.SetCreds(awsConnection.AwsAccessKeyId, awsConnection.AwsSecretAccessKey, awsConnection.RegionName);
            }

            return awsClient;
        }

        /// <summary>
        /// Resolves the current user from the request and delegates to the permission manager; use
        /// the overload below when the user is already at hand.
        /// </summary>
        protected static void CheckIfUserHasAccess(VConnectDataContext context, string subscriptionId, long? resourceGroupId)
        {
            var connectedUser = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            ResourceGroupUserRolePermissionManager.CheckIfUserHasAccess(context, subscriptionId, resourceGroupId, connectedUser);
        }

        protected static void CheckIfUserHasAccess(VConnectDataContext context, ConnectedUserInfo connectedUser, string subscriptionId, long? resourceGroupId)
        {
            ResourceGroupUserRolePermissionManager.CheckIfUserHasAccess(context, subscriptionId, resourceGroupId, connectedUser);
        }

        /// <summary>
        /// Single throws when no resource group has this id. The list stays empty unless the
        /// current user is owner or contributor of the group; in that case every role row of the
        /// group is returned.
        /// </summary>
        public virtual List<UserIdentityResourceGroupRoleInfo> GetResourceGroupRoleInfos(long resourceGroupId)
        {
            var userIdentityResourceGroupRoleInfos = new List<UserIdentityResourceGroupRoleInfo>();
            var connectedUser = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            using (var context = GetDataContext())
            {
                var resourceGroupData = context.ResourceGroups.Single(s => s.Id == resourceGroupId);

                var isOwner = ResourceGroupUserRolePermissionManager.IsOwner(context, resourceGroupData.SubscriptionId, resourceGroupId, connectedUser);
                var isContributor = ResourceGroupUserRolePermissionManager.IsContributor(context, resourceGroupData.SubscriptionId, resourceGroupId, connectedUser);

                if (isOwner || isContributor)
                {
                    var resourceGroupRoles = context.ResourceGroupRoles.Where(w => w.ResourceGroupId == resourceGroupId).ToList();
                    userIdentityResourceGroupRoleInfos.AddRange(resourceGroupRoles.Select(hc=> new UserIdentityResourceGroupRoleInfo(hc)));
                }
            }

            return userIdentityResourceGroupRoleInfos;
        }

        #region VM

        /// <summary>
        /// Order matters: the licence for the VM's platform is checked first, then (for tenants)
        /// permission and group access, and only then is the RDP content produced.
        /// </summary>
        public virtual string DownloadRDP(string subscriptionId, DownloadRDPInput input)
        {
            using (var context = GetDataContext())
            {
                var vmConfig = context.GetVMConfig(subscriptionId, input.VMConfigId);
                // ProductFeatures is indexed by connection type, mapping the VM's platform to the
                // licensed feature that gates the call.
                VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[vmConfig.ConnectionType]);
                var vmController = GetTenantVMManager(vmConfig);

                // Admin controllers bypass both the operation permission and the
                // per-resource-group access check.
                if (!IsAdmin)
                {
                    SubscriptionPermissionsHelper.CheckOperationPermission(context, subscriptionId, "download RDP file");
                    CheckIfUserHasAccess(context, subscriptionId, vmConfig.ResourceGroupId);
                }

                return vmController.DownloadRDP(subscriptionId, CurrentUserName, input);
            }
        }

        public virtual string GetAwsWindowsVMPassword(string subscriptionId, AwsVMOperationInput input)
        {
            using (var context = GetDataContext())
            {
                // GetVMConfigOrThrow turns a missing config into a localized SelbeLixOpError
                // before any licence lookup touches it.
                var vmConfig = GetVMConfigOrThrow(subscriptionId, input.VMConfigId, context);
                VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[vmConfig.ConnectionType]);

                if (!IsAdmin)
                {
                    SubscriptionPermissionsHelper.CheckOperationPermission(context, subscriptionId, "get windows password");
                    CheckIfUserHasAccess(context, subscriptionId, vmConfig.ResourceGroupId);
                }

                var vmController = GetTenantVMManager(vmConfig);

                // The input's own ConnectionId is passed alongside the config, and the open
                // context is shared with the manager so it reads within the same context.
                return vmController.GetAwsWindowsVMPassword(subscriptionId, vmConfig, input.ConnectionId, context);
            }
        }

        public virtual string DownloadAwsKeyPair(string subscriptionId, AwsVMOperationInput input)
        {
            using (var context = GetDataContext())
            {
                var vmConfig = GetVMConfigOrThrow(subscriptionId, input.VMConfigId, context);
                VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[vmConfig.ConnectionType]);

                if (!IsAdmin)
                {
                    SubscriptionPermissionsHelper.CheckOperationPermission(context, subscriptionId, "download key pair");
                    CheckIfUserHasAccess(context, subscriptionId, vmConfig.ResourceGroupId);
                }

                var vmController = GetTenantVMManager(vmConfig);
                return vmController.DownloadAwsKeyPair(subscriptionId, vmConfig, input.ConnectionId, context);
            }
        }

        /// <summary>
        /// Throws SelbeLixOpError with the "invalid_vm_config_id" text key and the subscription id
        /// when no config matches the subscription and id.
        /// </summary>
        private static IVMConfigData GetVMConfigOrThrow(string subscriptionId, int vmConfigId, VConnectDataContext context)
        {
            var vmConfig = context.GetVMConfig(subscriptionId, vmConfigId);
            if (vmConfig == null)
            {
                throw new SelbeLixOpError("VM config was not found".T("invalid_vm_config_id"), subscriptionId);
            }
            return vmConfig;
        }

        public virtual string DownloadConsoleConnect(string subscriptionId, VMOperationInput input)
        {
            using (var context = GetDataContext())
            {
                var vmConfig = context.GetVMConfig(subscriptionId, input.VMConfigId);
                // Console access uses CheckFeatureValidity, whereas the sibling operations use
                // CheckFeatureLicenseViolations.
                VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.ProductFeatures[vmConfig.ConnectionType]);

                if (!IsAdmin)
                {
                    SubscriptionPermissionsHelper.CheckOperationPermission(context, subscriptionId, "download console");
                    CheckIfUserHasAccess(context, subscriptionId, vmConfig.ResourceGroupId);
                }

                var vmController = GetTenantVMManager(vmConfig);
                return vmController.DownloadConsoleConnect(subscriptionId, CurrentUserName, input);
            }
        }

        /// <summary>
        /// Tenant calls with the ExecuteQuickCommand workflow enabled do not run the command. They
        /// check permission, group access and quota, then create a workflow request and map its
        /// result into CustomCommandResultOut. Admin calls and tenant calls without that workflow
        /// go straight to BaseExecuteVMCustomCommand.
        /// </summary>
        public virtual CustomCommandResultOut ExecuteVMCustomCommand(string subscriptionId, VMCustomCommandInput input)
        {
            if (!IsAdmin && IsWorkFlowOperationEnabled(WorkFlowOperationsEnum.ExecuteQuickCommand.ToString()))
            {

                // This context is used only for the permission and access checks; it is disposed
                // before the quota check and the workflow request are made.
                using (var context = GetDataContext())
                {
                    var vmConfig = context.GetVMConfig(subscriptionId, input.VMConfigId);
                    SubscriptionPermissionsHelper.CheckOperationPermission(context, subscriptionId, "execute quick command");
                    CheckIfUserHasAccess(context, subscriptionId, vmConfig.ResourceGroupId);
                }

                CheckFeatureLicenseAndSubscriptionQuota(subscriptionId, null, 0, 0, input.VMConfigId);
                var result = CreateWorkFlowOperationRequest(subscriptionId, input, WorkFlowOperationsEnum.ExecuteQuickCommand.ToString(),
                    input.VMConfigId, null);
                var customCommandResultOut = new CustomCommandResultOut();
                DataMapper.Map(result, customCommandResultOut);
                return customCommandResultOut;
            }
            
            // Reached by admins and by tenants whose workflow operation is disabled.
            return this.BaseExecuteVMCustomCommand(subscriptionId, input);
        }

        /// <summary>
        /// Runs the command at once. It repeats the licence, permission and access checks itself,
        /// so calling it directly does not skip them for tenant controllers.
        /// </summary>
        public CustomCommandResultOut BaseExecuteVMCustomCommand(string subscriptionId, VMCustomCommandInput input)
        {
            using (var context = GetDataContext())
            {
                var vmConfig = context.GetVMConfig(subscriptionId, input.VMConfigId);
                VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[vmConfig.ConnectionType]);
                if (!IsAdmin)
                {
                    SubscriptionPermissionsHelper.CheckOperationPermission(context, subscriptionId, "execute quick command");
                    CheckIfUserHasAccess(context, subscriptionId, vmConfig.ResourceGroupId);
                }

                var vmController = GetTenantVMManager(vmConfig);
                // The command definition is looked up by CommandId alone; its Type decides how the
                // manager runs it.
                var resourceCommandData = context.GetResourceCommand(input.CommandId);

                // A missing user name is recorded as "System", e.g. when the request carries no
                // authenticated user.
                var userName = String.IsNullOrEmpty(CurrentUserName) ? "System" : CurrentUserName;
                // PowerShell commands run as a script and OperationTemplate commands as an
                // operation template. DSC is rejected explicitly, and any other type falls through
                // to the "unknown" error below.
                switch (resourceCommandData.Type)
                {
                    case ResourceCommandType.PowerShell:
                        return vmController.ExecuteVMCustomCommandAsScript(subscriptionId, userName, input,
                            resourceCommandData);
                    case ResourceCommandType.DSC:
                        throw new SelbeLixOpError("Unsupported Quick Command type.".T("unsupported_quick_command_type"));

                    case ResourceCommandType.OperationTemplate:
                        return vmController.ExecuteVMCustomCommandAsOperationTemplate(subscriptionId, userName, input,
                            resourceCommandData);
                }
                throw new SelbeLixOpError("Unknown quick command type.".T("unknown_quick_command_type"));
            }
        }

        /// <summary>
        /// Unlike quick commands, permission and access are checked before the workflow decision.
        /// The workflow switch is looked up by the requested operation name, so each power
        /// operation can be routed on its own, while the request is filed as
        /// PowerOperationVirtualMachine.
        /// </summary>
        public virtual async Task<VMOperationResultOut> VMPowerOperation(string subscriptionId, VMOperationInput vmOperationInput)
        {
            using (var context = GetDataContext())
            {
                var vmConfig = context.GetVMConfig(subscriptionId, vmOperationInput.VMConfigId);
                VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[vmConfig.ConnectionType]);

                if (!IsAdmin)
                {
                    SubscriptionPermissionsHelper.CheckOperationPermission(context, subscriptionId, "execute VM operations");
                    CheckIfUserHasAccess(context, subscriptionId, vmConfig.ResourceGroupId);
                }

                if (!IsAdmin && IsWorkFlowOperationEnabled(vmOperationInput.Operation))
                {
                    CheckFeatureLicenseAndSubscriptionQuota(subscriptionId, null, 0, 0, vmOperationInput.VMConfigId);
                    
                    var result = CreateWorkFlowOperationRequest(subscriptionId, vmOperationInput, WorkFlowOperationsEnum.PowerOperationVirtualMachine.ToString(), 
                        vmOperationInput.VMConfigId, null);

                    var vmOperationResultOut = new VMOperationResultOut();
                    DataMapper.Map(result, vmOperationResultOut);
                    return vmOperationResultOut;
                }

                var vmController = GetTenantVMManager(vmConfig);

                // The await sits inside the using block, so the context stays alive until the
                // manager's operation completes.
                return await vmController.VMPowerOperation(subscriptionId, CurrentUserName, vmOperationInput);
            }
        }

        /// <summary>
        /// After the licence and access checks, the subscription must own at least one resource
        /// group before the update is delegated.
        /// </summary>
        public virtual async Task<VMConfigDataInfo> UpdateVMConfig(string subscriptionId, UpdateVMConfigInput input)
        {
            using (var context = GetDataContext())
            {
                var vmConfig = context.GetVMConfig(subscriptionId, input.VmConfigDataId);

                VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[vmConfig.ConnectionType]);

                if (!IsAdmin)
                {
                    SubscriptionPermissionsHelper.CheckOperationPermission(context, subscriptionId, "update VM configurations");
                    CheckIfUserHasAccess(context, subscriptionId, vmConfig.ResourceGroupId);
                }

                var vmController = GetTenantVMManager(vmConfig);

                // Groups are read for input.SubscriptionId from the request body, while the VM
                // config was loaded with the subscriptionId argument.
                var resourceGroups = context.GetSubscriptionResourceGroups(input.SubscriptionId);
                if (resourceGroups == null || resourceGroups.Count == 0)
                {
                    throw new SelbeLixOpError("No Server Group exists for this subscription".T("no_resource_group_exists_for_this_subscription"));
                }

                var userName = String.IsNullOrEmpty(CurrentUserName) ? "System" : CurrentUserName;
                return await vmController.UpdateVMConfig(subscriptionId, userName, input);
            }
        }

        /// <summary>
        /// The isAdmin parameter is separate from the IsAdmin property. Only the parameter lets a
        /// force delete through; otherwise IsForceDelete is cleared on the caller's input object,
        /// which the caller will see afterwards.
        /// </summary>
        public virtual void DeleteVMConfig(string subscriptionId, DeleteVMConfigInput input, bool isAdmin = false)
        {
            var isForceDelete = input.IsForceDelete;
            if (isForceDelete && !isAdmin)
            {
                input.IsForceDelete = false;
            }

            using (var context = GetDataContext())
            {
                // The permission check runs before the demo-mode exit. In demo mode an unpermitted
                // caller is still rejected, but nothing is deleted and no cache is invalidated.
                if (!isAdmin)
                {
                    SubscriptionPermissionsHelper.CheckOperationPermission(context, subscriptionId, "delete VM configuration");
                }

                if (Utils.IsDemoMode)
                {
                    return;
                }

                var vmConfig = context.GetVMConfig(subscriptionId, input.VmConfigDataId);
                VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[vmConfig.ConnectionType]);

                // The admin path deletes through the admin manager with the whole input. The
                // tenant path checks resource-group access unless this is an admin controller,
                // then deletes through the tenant manager.
                if (isAdmin)
                {
                    var adminVmController = GetAdminVMManager(vmConfig);
                    adminVmController.DeleteVirtualMachine(input);
                }
                else
                {
                    var vmController = GetTenantVMManager(vmConfig);

                    if (!IsAdmin)
                    {
                        CheckIfUserHasAccess(context, subscriptionId, vmConfig.ResourceGroupId);
                    }

                    vmController.DeleteVMConfig(subscriptionId, CurrentUserName, input);
                }

                // Runs after either delete path so later reads do not serve the removed VM config;
                // it is skipped if the delete throws.
                SubscriptionConfigUpdater.InvalidateVMConfigCache(subscriptionId);
            }
        }

        /// <summary>
        /// Returns null when the database setting is not valid. A non-positive connection id throws
        /// a plain Exception.
        /// </summary>
        public virtual CreateVMOptions GetCreateVMOptions(string subscriptionId, int subscriptionConnectionId)
        { 
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var context = GetDataContext())
            {
                if (subscriptionConnectionId <= 0)
                {
                    throw new Exception("Invalid subscriptionConnectionId:" + subscriptionConnectionId);
                }

                // Single matches on both id and subscription, so a connection id from another
                // subscription throws rather than leaking options.
                var subscriptionConnection =
                    context.SubscriptionConnections.Single(
                        w => w.Id == subscriptionConnectionId && w.SubscriptionId == subscriptionId);
                VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[subscriptionConnection.ConnectionType]);
                // No VM config exists yet, so the manager is resolved from the subscription
                // connection's ConnectionId directly.
                var vmController = ConnectionManager.GetTenantVMController(RepositoryFactory, subscriptionConnection.ConnectionId);
                return vmController.GetCreateVMOptions(subscriptionId, CurrentUserName, subscriptionConnection);
            }
        }

        /// <summary>
        /// Returns null when the database setting is not valid; otherwise groupName is passed
        /// unchanged to VMService with an open context.
        /// </summary>
        public virtual List<ComputeInstanceOut> GetComputeInstances(string groupName = null)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var context = GetDataContext())
            {
                var computeInstances = VMService.GetComputeInstancesForCreateVM(context, groupName);
                return computeInstances;
            }
        }

        #endregion
    }
}
