/*
 * Declares the one data-access contract that callers of the VConnect persistence layer code
 * against. It gathers application settings, platform and subscription connections, VM
 * configuration and runtime data, usage, backups, resource templates and discovery queries behind
 * a single interface. It inherits three further contracts, so any code holding this type can reach
 * their members too. Results come back in several shapes: composable IQueryable queries, lazy
 * IEnumerable sequences, materialised Lists, raw JSON strings, and filters passed as expression
 * trees. ConnectionContext can be read through the property but changed only through
 * SetConnectionContext.
 */
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Backups;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.UserGroups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Assets;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Transactions;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Because this interface inherits IVConnectDataContext, IVConnectOpsProviderRepository and
    /// IBaseRepository, every implementation or test double must satisfy all three as well as the
    /// members below. Adding a member here leaves each implementer failing to compile until it
    /// supplies that member.
    /// </summary>
    public interface IVConnectRepository : IVConnectDataContext, IVConnectOpsProviderRepository, IBaseRepository
    {
        /// <summary>
        /// Only a getter is declared, so code that depends on this interface alone cannot assign
        /// the value directly and must call SetConnectionContext.
        /// </summary>
        string ConnectionContext { get; }

        void SetConnectionContext(string connectionContext);

        void AddAgentHealth(IAgentHealthData ahInput);

        void AddAppSetting(IAppSettingData setting);

        void AddBackupConnectionFromSettingsTab();

        void AddBackupSchedule(BackupScheduleData data);

        void AddCallLogData(DeploymentData data, string message);

        IComputeInstanceData AddComputeInstance(ComputeInstanceInput input);

        IVSphereConnectionData AddConnectionAndLicenseAndSave(VSphereConnectionInfo connection);

        ResourceCommandData AddCustomCommand(ResourceCommandInput command);

        void AddCustomConnectionForCSP();

        void AddDefaultResourceGroupAndRolesForSubscription(string subscriptionId);

        void UpdateListTenantNetworksSetting();

        void AddDefaultResourceGroupRoles();

        void AddDefaultResourceGroups();

        DeploymentData AddDeployment(DeploymentData data);
        
        void AddOperationTemplate(OperationsTemplateStoreData data);

        void AddOrUpdateAgentHealth(IAgentHealthData ah);

        void AddOrUpdateVMRuntimeDevices(IVMRuntimeDevicesData runtimeDevice);

        /// <summary>
        /// isValidateOpsTemplatePath defaults to true. C# copies optional-parameter defaults into
        /// each call site at compile time, so changing the default here affects existing callers
        /// only after they are recompiled.
        /// </summary>
        IConnectionData AddPlatformConnection(IConnection connection, bool isValidateOpsTemplatePath = true);

        void AddRawUsage(IRawUsageData rawUsageData);

        void AddResourceGroupRole(long resourceGroupId, UserIdentity userIdentity, RoleData role);

        /// <summary>
        /// When scope is omitted it defaults to Global here, while GetResourceTemplate,
        /// IsResourceTemplateExists, GetArmTemplates and GetVmResourceTemplates default to UnKnown.
        /// An add and a lookup that both omit scope therefore pass different enum values. The
        /// global:: prefix makes the default resolve from the root namespace, so no other visible
        /// ResourceTemplates name can capture it.
        /// </summary>
        ResourceTemplates.ResourceTemplateData AddResourceTemplate(string name, string manifestJson, 
                                        ResourceTemplates.ResourceTemplateType templateType, string userId, 
                                        string templateParametersJson = null, string scopeId = null, 
                                        ResourceTemplates.ResourceTemplateScopeType scope = global::SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates.ResourceTemplateScopeType.Global);

        SubscriptionConnectionsData AddSubscriptionConnection(string subscriptionId, ConnectionBasicInfo connectionInfo);

        void AddUsageAuditLog(string subscriptionId, DateTime theUtcHourToProcess, string serviceType, bool isSuccess, string message);

        void AddUsageRecord(IUsageRecordData usageRecord);

        /// <summary>
        /// The argument is an IEnumerable, so a deferred LINQ query passed here runs whenever the
        /// implementation enumerates it, not at the call.
        /// </summary>
        void AddUsageRecords(IEnumerable<IUsageRecordData> usageRecords);

        UserGroupData AddUserGroup(UserGroupData userGroupData);

        IVMConfigData AddVMConfig(string subscriptionId, CreateVMConfigInput input,
                                           SubscriptionQuotaUsage quotaUsage, string currentUser);

        /// <summary>
        /// This is the batch form of AddVMConfig: it takes the same subscription, quota usage and
        /// current user for a List of inputs, and returns an IEnumerable of IVMConfigData.
        /// </summary>
        IEnumerable<IVMConfigData> AddVMConfigs(string subscriptionId, List<CreateVMConfigInput> input,
                                               SubscriptionQuotaUsage quotaUsage, string currentUser);

        IVMRuntimeData AddVMRuntimeData(IVMRuntimeData runtimeData);

        void AddVMTemplateParamSpec(int vmTemplateId, int paramSpecId);

        UserIdentity AddWildCardUserIdentity();

        void CleanupSubscriptionResources(string subscriptionId);

        void DeleteAgentHealthsOfMachine(string machineName);

        void DeleteBackupConnection(int connectionId);

        void DeleteConnection(int connectionId);

        void DeleteCustomCommand(List<int> commandIds);

        void DeletePlatformConnection(int connectionId);

        void DeleteResourceTemplate(long templateId);

        /// <summary>
        /// The two DeleteResourceTemplate overloads differ only by the leading subscriptionId, so a
        /// call with a single long binds to the overload without it.
        /// </summary>
        void DeleteResourceTemplate(string subscriptionId, long templateId);

        void ValidateResourceTemplateName(string subscriptionId, string templateName);

        /// <summary>
        /// The three delete overloads key differently. The first takes an int named
        /// subscriptionConnectionId, the second a subscription plus an int named connectionId, and
        /// the third a subscription plus a ConnectionBasicInfo. The lone int and the paired int are
        /// therefore different kinds of identifier.
        /// </summary>
        void DeleteSubscriptionConnection(int subscriptionConnectionId);

        void DeleteSubscriptionConnection(string subscriptionId, int connectionId);

        void DeleteSubscriptionConnection(string subscriptionId, ConnectionBasicInfo connectionInfo);

        IAdditionalConfigSettings GetAdditionalSettings();

        IAdditionalConfigSettings GetAdditionalAndSmtpSettings();

        IAgentHealthData GetAgentHealth(int id);

        IAgentHealthData GetAgentHealth(string agentId, string machineName);

        IEnumerable<IAgentHealthData> GetAllAgentHealths();

        /// <summary>
        /// The filter is an expression tree rather than a compiled delegate, so the implementation
        /// receives it as data that a LINQ provider can translate. Omitting it passes null.
        /// </summary>
        IEnumerable<ConnectionBasicInfo> GetAllConnectionBasicInfos(Expression<Func<IConnectionData, bool>> filter = null);

        IEnumerable<ResourceTemplates.ResourceTemplateData> GetAllTenantResourceTemplates(string scopeId);

        /// <summary>
        /// These return IQueryable, so any further Where, Select or paging a caller adds extends
        /// the query expression, and execution is left to the query provider at enumeration. Both
        /// filters of the second method are optional, so a bare call passes null for each.
        /// </summary>
        IQueryable<IVMConfigData> GetAllVMConfigs();

        IQueryable<VMConfigSubscription> GetAllVMConfigsWithSubscription(string subscriptionId = null, long? resourceGroupId = null);

        IAppSettingData GetAppSetting(string settingsGroup, string key);

        Email.SmtpSettings GetSmtpAppSettings(string settingsGroup);

        IEnumerable<IAppSettingData> GetAppSettings(string settingsGroup);

        /// <summary>
        /// The class, new() constraint guarantees the implementation can construct a T. The
        /// object-taking overload below returns only a bool and places no constraint on T.
        /// </summary>
        T GetAppSettings<T>() where T : class, new();

        bool GetAppSettings<T>(object obj);

        IEnumerable<AppSettingInfo> GetAppSettingsInfo(string settingsGroup);

        List<string> GetBillingMeterNames();

        List<string> GetBillingPropertyNames();

        List<string> GetUserPropertiesForAnnotations();

        string GetLicenseInvalidatedDateString();

        void UpdateLicenseInvalidatedDate(DateTime timestamp);

        /// <summary>
        /// Both parameters are optional: omitting them passes ResourceTemplateScopeType.UnKnown and
        /// a null scopeId.
        /// </summary>
        IEnumerable<ResourceTemplates.ResourceTemplateData> GetArmTemplates(ResourceTemplates.ResourceTemplateScopeType scope = global::SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates.ResourceTemplateScopeType.UnKnown, string scopeId = null);
        
        IEnumerable<IAutomationAssetData> GetAssets();

        IEnumerable<IAutomationAssetData> GetAssets(AssetType type, AssetScopeType scope, string scopeId = null);

        List<BackupScheduleData> GetBackupSchedulesInCreatingStatus(string subscriptionId, int connectionId);

        List<BackupScheduleData> GetBackupSchedulesInDB(int connectionId);

        IComputeInstanceData GetComputeInstance(int computeInstanceId);

        /// <summary>
        /// A call with a single int binds to the id overload above. This overload needs cores, a
        /// long memory size and a group string.
        /// </summary>
        IComputeInstanceData GetComputeInstance(int cpuCores, long memoryMB, string ciGroup);

        IEnumerable<IComputeInstanceData> GetComputeInstances(List<int> computeInstanceIds);

        IEnumerable<IComputeInstanceData> GetComputeInstances(Expression<Func<IComputeInstanceData, bool>> filter);

        /// <summary>
        /// A call with no arguments binds here with computeInstanceGroup null. A literal null
        /// argument also converts to List&lt;int&gt; and to the expression type, so it must be cast
        /// to pick an overload.
        /// </summary>
        IEnumerable<IComputeInstanceData> GetComputeInstances(string computeInstanceGroup = null);

        IEnumerable<IComputeInstanceData> GetComputeInstances(string computeInstanceGroup, int prevComputeInstanceId);

        IEnumerable<IComputeInstanceData> GetComputeInstancesForCreateVM(string computeInstanceGroup = null);

        string GetComputeinstanceGroupFromConenctionType(string connectionType);

        /// <summary>
        /// These connection getters take both an id and a ConnectionTypeEnum and return plain
        /// strings rather than typed data, so any parsing is left to the caller.
        /// </summary>
        string GetConnectionBackupJson(int connectionId, ConnectionTypeEnum connectionType);

        ConnectionBasicInfo GetConnectionBasicInfo(string subscriptionId, int subscriptionConnectionId);

        List<ConnectionBasicInfo> GetConnectionBasicInfos(string subscriptionId);

        string GetConnectionDVSwitchesJson(int connectionId, ConnectionTypeEnum connectionType);

        string GetConnectionNetworksJson(int connectionId, ConnectionTypeEnum connectionType);

        string GetVCenterConnectionDatastoresString(int connectionId, ConnectionTypeEnum connectionType);

        List<ParamSpecInfo> GetConnectionParamSpecs(ConnectionTypeEnum connectionType);

        /// <summary>
        /// The filter defaults to null when omitted.
        /// </summary>
        List<ConnectionPolicyData> GetConnectionPolicies(Expression<Func<ConnectionPolicyData, bool>> filter = null);

        ConnectionPolicyData GetConnectionPolicy(long id);

        int GetCurrentConfiguredDBVersion();

        IEnumerable<IResourceCommandData> GetCustomCommandsForConnection(int connectionId);
        
        ResourceGroupData GetDefaultResourceGroup(string subscriptionId);

        IEnumerable<ResourceTemplates.ResourceTemplateData> GetGlobalResourceTemplates();

        IEnumerable<IIpAddressAllocationData> GetIpAddressAllocations();

        IEnumerable<IIpAddressAllocationData> GetIpAddressAllocations(int linkedVMConfigDataId, bool isAllocated, bool isReserved);

        IEnumerable<string> GetIpPoolNames();

        DateTime? GetLastProcessedBillingUsageTime();

        IRawUsageData GetLastRawUsage(long vmConfigId);

        /// <summary>
        /// Each parameterless slider getter has an overload that takes an IAppSettingData named
        /// configured. The CPU-cores maximum is declared only in the form that takes a configured
        /// setting.
        /// </summary>
        int GetMemorySliderIncrementValue();
        int GetMemorySliderMinimumValue();
        int GetMemorySliderMaximumValue();
        int GetMemorySliderIncrementValue(IAppSettingData configured);
        int GetMemorySliderMinimumValue(IAppSettingData configured);
        int GetCpuCoresMaximumValue(IAppSettingData configured);
        int GetMemorySliderMaximumValue(IAppSettingData configured);

        IIpAddressAssignmentInfo GetNextAvailableIp(IVMConfigData v, string ipAddressPoolName);

        OperationsTemplateOut GetOperationTemplate(int opId);

        string GetOperationTemplatesDir(int connectionId, ConnectionTypeEnum connectionType);

        IEnumerable<IParamSpecData> GetParamSpecs();

        IParamSpecData GetParamSpecs(int id);

        IConnectionData GetPlatformConnection(int connectionId);

        /// <summary>
        /// The one-argument overload takes only the id. The two-argument form also takes the
        /// ConnectionTypeEnum.
        /// </summary>
        PlatformConnectionData GetPlatformConnectionData(int connectionId);

        PlatformConnectionData GetPlatformConnectionData(int connectionId, ConnectionTypeEnum connectionType);

        IEnumerable<IConnectionData> GetPlatformConnections(ConnectionTypeEnum connectionType);

        int GetPlatformConnectionsCount(ConnectionTypeEnum connectionType);

        /// <summary>
        /// A call with no arguments binds to this overload with a null filter, because the
        /// ConnectionTypeEnum overload above has no default.
        /// </summary>
        IEnumerable<IConnectionData> GetPlatformConnections(Expression<Func<IConnectionData, bool>> filter = null);

        IEnumerable<IRawUsageData> GetRawUsages();

        IEnumerable<IRawUsageData> GetRawUsages(Expression<Func<IRawUsageData, bool>> filter);

        /// <summary>
        /// The count uses the same filter type as GetRawUsages, so one expression can drive both
        /// the list and its count.
        /// </summary>
        int GetRawUsagesCount(Expression<Func<IRawUsageData, bool>> filter);

        int GetEnabledCommandsCount(ConnectionTypeEnum connectionType);

        IResourceCommandData GetResourceCommand(int commmandId);

        /// <summary>
        /// Looking up by id returns the IResourceCommandData interface. This name-based overload
        /// returns the concrete ResourceCommandData.
        /// </summary>
        ResourceCommandData GetResourceCommand(string commandName, int connectionId, ConnectionTypeEnum connectionType);

        UserIdentityResourceGroupRole GetResourceGroupRole(long resourceGroupId, UserIdentity userIdentity, string roleName);

        ResourceTemplates.ResourceTemplateData GetResourceTemplate(long templateId);

        ResourceTemplates.ResourceTemplateData GetResourceTemplate(string templateName, ResourceTemplates.ResourceTemplateScopeType scope = global::SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates.ResourceTemplateScopeType.UnKnown, string scopeId = null);

        ParamDef GetSpecParamDef(int paramSpecId);

        long GetStorageUsedForVM(int vmConfigDataId);

        string GetSubscriptionConnectionBackupsJson(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType);

        string GetSubscriptionConnectionStoragesJson(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType);

        bool IsSubscriptionConnectionExists(string subscriptionId, int connectionId);

        ISubscriptionConnectionsData GetSubscriptionConnectionData(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType);

        /// <summary>
        /// The int here is named subscriptionConnectionId. The overloads below pair a subscription
        /// with a plain connectionId and a ConnectionTypeEnum, in two different parameter orders.
        /// </summary>
        SubscriptionConnectionInfo GetSubscriptionConnectionInfo(string subscriptionId, int subscriptionConnectionId);

        ISubscriptionConnectionsData GetSubscriptionConnectionInfo(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType);

        /// <summary>
        /// This overload takes the type before a name string, while the one above takes an int id
        /// before the type, so argument order selects between them.
        /// </summary>
        ISubscriptionConnectionsData GetSubscriptionConnectionInfo(string subscriptionId, ConnectionTypeEnum connectionType, string connectionName);

        /// <summary>
        /// GetSubscriptionConnectionInfos("x") binds to this overload. C# prefers a candidate that
        /// needs no default values over the optional-parameter overloads, so the List-returning
        /// forms are reached only with more arguments.
        /// </summary>
        IEnumerable<ISubscriptionConnectionsData> GetSubscriptionConnectionInfos(string subscriptionId);

        /// <summary>
        /// To reach this overload, pass a ConnectionTypeEnum? value. A plain ConnectionTypeEnum
        /// binds to the IEnumerable overload two lines down instead, because an exact match beats a
        /// conversion to a nullable type.
        /// </summary>
        List<SubscriptionConnectionInfo> GetSubscriptionConnectionInfos(string subscriptionId, ConnectionTypeEnum? connectionType = default(ConnectionTypeEnum?));

        IEnumerable<ISubscriptionConnectionsData> GetSubscriptionConnectionInfos(string subscriptionId, ConnectionTypeEnum connectionType);

        /// <summary>
        /// The enum comes first here and there is no subscription, so this overload cannot be
        /// confused with the string-led forms.
        /// </summary>
        IEnumerable<ISubscriptionConnectionsData> GetSubscriptionConnectionInfos(ConnectionTypeEnum connectionType, int connectionId);

        /// <summary>
        /// Only a bool second argument reaches this overload. isEnabledOnly defaults to false and
        /// connectionType to null.
        /// </summary>
        List<SubscriptionConnectionInfo> GetSubscriptionConnectionInfos(string subscriptionId, bool isEnabledOnly = false, ConnectionTypeEnum? connectionType = default(ConnectionTypeEnum?));

        string GetSubscriptionConnectionNetworksJson(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType);

        int GetActiveSubscriptionsCount();

        List<string> GetActiveUsers();

        ISubscriptionData GetSubscriptionData(string subscriptionId);

        SubscriptionPermissionData GetSubscriptionPermissionData(string subscriptionId, string permissionName);

        List<SubscriptionPermissionData> GetSubscriptionPermissionsData(string subscriptionId);

        SubscriptionQuotaUsage GetSubscriptionQuotaUsage(string subscriptionId);

        ISubscriptionQuotaUsage GetSubscriptionQuotaUsageInfo(string subscriptionId);

        List<ResourceGroups.ResourceGroupInfo> GetSubscriptionResourceGroups(string subscriptionId);

        SubscriptionVUserOut GetSubscriptionVUser(string subscriptionId);

        IEnumerable<ResourceTemplates.ResourceTemplateData> GetTenantOnlyResourceTemplates(string scopeId = null);

        ResourceTemplates.ResourceTemplateData GetTenantResourceTemplate(ResourceTemplates.ResourceTemplateType templateType, string scopeId, long templateId);

        IEnumerable<ResourceTemplates.ResourceTemplateData> GetTenantResourceTemplates(ResourceTemplates.ResourceTemplateType templateType, string scopeId);

        UserGroupData GetUserGroupData(long id);

        List<UserGroupData> GetUserGroupsData(string subscriptionId);

        UserIdentity GetUserIdentity(string userIdentity, Roles.IdentityType identityType);

        /// <summary>
        /// The three GetVMConfig overloads look up by int id, by resource-group name and VM name
        /// strings, or by long resource-group id, long platform connection id and name. The
        /// platform connection id is long here, while connection ids elsewhere in this interface
        /// are int.
        /// </summary>
        IVMConfigData GetVMConfig(string subscriptionId, int vmConfigDataId);

        IVMConfigData GetVMConfig(string subscriptionId, string resourceGroup, string vmName);

        IVMConfigData GetVMConfig(string subscriptionId, long tenantResourceGroupId, long platformConnectionId, string vmName);

        /// <summary>
        /// Because the parameter is params, a call with no arguments passes an empty array. An
        /// explicit null passes a null array instead.
        /// </summary>
        IQueryable<IVMConfigData> GetVMConfigs(params string[] subscriptionIds);

        IQueryable<IVMConfigData> GetVMConfigsInCreatingStatus(ConnectionTypeEnum connectionType);

        IQueryable<IVMConfigData> GetVMConfigsWithName(string vmName, int connectionId);

        /// <summary>
        /// This overload adds a subscription between the name and the connection id. The overload
        /// above takes only the name and connection id.
        /// </summary>
        IQueryable<IVMConfigData> GetVMConfigsWithName(string vmName, string subscriptionId, int connectionId);

        string GetVMCustomCommandParameters(int commandId);

        List<string> GetVMCustomPropertiesToDisplay();

        string GetDeploymentRequestDefaultCustomParams();

        /// <summary>
        /// With no arguments this passes UnKnown scope and a null scopeId, like GetArmTemplates.
        /// </summary>
        IEnumerable<ResourceTemplates.ResourceTemplateData> GetVmResourceTemplates(ResourceTemplates.ResourceTemplateScopeType scope = global::SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates.ResourceTemplateScopeType.UnKnown, string scopeId = null);

        IVMRuntimeData GetVMRuntimeData(int vmConfigDataId);

        VMRuntimeDevicesData GetVMRuntimeDeviceData(int vmConfigDataId, string deviceName, string deviceType);

        List<VMRuntimeDeviceInfo> GetVMRuntimeDevices(string subscriptionId, int vmConfigDataId);

        IEnumerable<IVMRuntimeDevicesData> GetVMRuntimeDevicesData(int vmConfigDataId);

        IVSphereVMTemplateDefData GetVMTemplateDef(string templateName);

        IVSphereVMTemplateDefData GetVMTemplateDef(int templateId);

        /// <summary>
        /// The parameterless and List&lt;int&gt; forms return IEnumerable, while the forms filtered
        /// by isEnabled, optionally with connection and type, return IQueryable that callers can
        /// compose further. GetUITemplateDefs follows the same split.
        /// </summary>
        IEnumerable<IVSphereVMTemplateDefData> GetVMTemplateDefs();

        IEnumerable<IVSphereVMTemplateDefData> GetUITemplateDefs();

        IEnumerable<IVSphereVMTemplateDefData> GetVMTemplateDefs(List<int> vmTemplateIds);

        IQueryable<IVSphereVMTemplateDefData> GetVMTemplateDefs(bool isEnabled);

        IQueryable<IVSphereVMTemplateDefData> GetVMTemplateDefs(int connectionId, bool isEnabled);

        IQueryable<IVSphereVMTemplateDefData> GetVMTemplateDefs(ConnectionTypeEnum connectionType, int connectionId, bool isEnabled);

        IQueryable<IVSphereVMTemplateDefData> GetUITemplateDefs(ConnectionTypeEnum connectionType, int connectionId, bool isEnabled);

        IVMTemplateParamSpecData GetVMTemplateParamSpec(int vmTemplateId);

        IEnumerable<IVMTemplateParamSpecData> GetVMTemplatesParamSpecs();

        IVSphereConnectionData GetVSphereConnection(int connectionId);

        IEnumerable<IVSphereConnectionData> GetVSphereConnections();

        void UpdateConnectionDatastores(IVSphereConnectionData c);

        /// <summary>
        /// Most feature checks from here on take no arguments and return bool, so which setting
        /// each reads is decided inside the implementation. ConvertAppSettingValueToBool exposes
        /// the conversion of a raw setting string.
        /// </summary>
        bool IsAllowTenantToRetryDeployment();

        List<string> GetSupportedFileFormatsToUpload();

        string GetAvailableProductLatestVersion();

        void UpdateAvailableLatestVersionSetting(string latestVersion);

        bool IsShowVMDecommissionFeature();

        bool IsShowVMExpiryFeature();

        bool IsAutoRemoveNotFoundVMs();

        bool IsAutoSuspendIdleVM();

        bool IsAutoSyncSubscriptionAssets();

        bool IsSyncVMsOnSubFolder();

        bool IsBackupSettingsMigrated();

        bool IsRequestManagementWorkflowsEnabled();

        bool IsAllowDocumentUploadInDeploymentRequest();

        bool ConvertAppSettingValueToBool(string value);

        bool IsCreateResourcePoolPerTenant();

        bool IsDeleteVMsOnSubscriptionDelete();

        bool IsDisableTenantVMCreation();

        bool IsEnableAzureStorageClient();

        bool IsHideTenantDeploymentsTab();

        bool IsHideTenantNetworksTab();

        string GetVMwareVimSignedAssemblyLocation();

        bool IsHideVMNameInputFieldForTenants();

        bool IsHideCpuAndMemoryInputFieldForTenants();

        bool IsListTenantNetworksFromResourceConfigs();

        bool IsBackupSchedulesMigrated();

        bool IsRestorePointsMigrated();

        /// <summary>
        /// This is an int setting among the bool checks, and it takes no arguments.
        /// </summary>
        int GetApprovalRequestsForPastDaysSetting();

        bool IsResourceTemplateExists(string templateName, ResourceTemplates.ResourceTemplateScopeType scope = global::SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates.ResourceTemplateScopeType.UnKnown, string scopeId = null);

        bool IsSelectDataStoreUsingRealFreeSpace();

        bool IsUsageTrackerEnabled();

        bool IsVmNameExists(string subscriptionId, string vmName);

        IEnumerable<IOperationsTemplateStoreData> ListOperationTemplate();

        void PurgeUsageRecords();

        void Remove(int templateId);
        
        void RemoveOperationTemplateJson(int opId);
        
        void RemoveParamSpec(int id);

        void RemoveVMRuntimeDevices(IVMRuntimeDevicesData devicesData);

        /// <summary>
        /// This is the only member that takes a VConnectDataContext argument, so the caller
        /// supplies the context used for the removal.
        /// </summary>
        void RemoveVMTemplateParamSpec(int id, VConnectDataContext context);

        void SaveAdditionalSettings(AdditionalConfigSettings settings);

        void SaveSmtpSettings(Email.SmtpSettings smtpSettings);

        /// <summary>
        /// Unlike the parameterless GetAppSettings&lt;T&gt;, this method places no constraint on T,
        /// and it returns a T.
        /// </summary>
        T SaveAppSettings<T>(T settings);

        void SeedRolesToDb();

        void UpdateAzureConnectionNetworks(AzureNetworksInfo input);

        /// <summary>
        /// The two UpdateAzureConnectionNetworks overloads, like the two UpdateConnectionNetworks
        /// overloads below, are chosen by the static type of the input object.
        /// </summary>
        void UpdateAzureConnectionNetworks(AzureConnection.AzureConnectionNetworksIn input);

        void UpdateBackupScheduleResources(List<int> attachedVMs, string JobId);

        void UpdateBackupScheduleStatus(string subscriptionId, string jobId, ResourceConfigOperationStatus status, string scheduleId = null);
        
        /// <summary>
        /// Argument order differs from the overload above: status comes first, and scheduleId is
        /// required here but optional, defaulting to null, there.
        /// </summary>
        void UpdateBackupScheduleStatus(ResourceConfigOperationStatus status, string scheduleId);

        void UpdateBackupSettingsToMigrated();

        void UpdateIsBackupSchedulesMigratedSettings();

        void UpdateIsRestorePointsMigratedSettings();

        void UpdateConnection(VSphereConnectionInfo connection);

        void UpdateConnectionDVSwitches(ConnectionDVSwitchesIn input);

        void UpdateConnectionNetworks(SystemCenter.ConnectionSpfNetworksIn input);

        void UpdateConnectionNetworks(ConnectionNetworksIn input);

        void UpdateCurrentConfiguredDBVersion(int newDBVersion);

        void UpdateCustomCommand(ResourceCommandInput command);

        void UpdateLicense(int vSphereConnectionId, LicenseInfoOut license);

        void UpdateOpenStackConnectionNetworks(OpenStack.OpenStackConnectionNetworks input);

        int UpdateOperationTemplate(OperationsTemplateStoreData data);

        void UpdatePlatformConnection(IConnection connection);

        bool UpdateSubscriptionVUserPassword(string subscriptionId, string newPassowrd);

        void UpdateUsageTrackerLastUploadAttemptedTimestamp(DateTime timestamp);

        /// <summary>
        /// A call with only vmConfig and opMessage passes a null stackTrace, opTime and server, and
        /// the string "INFO" as logLevel.
        /// </summary>
        void UpdateVMConfigLastOperation(IVMConfigData vmConfig, string opMessage,
                                string stackTrace = null, DateTime? opTime = null, string logLevel = "INFO", string server = null);

        DateTime UsageTrackerLastUploadAttemptedTimestamp();

        TimeSpan UsageTrackerUploadInterval();

        /// <summary>
        /// This returns a TimeSpan rather than a raw count, so callers compare or add it as a
        /// duration. The CPU threshold below returns a plain int.
        /// </summary>
        TimeSpan AutoSuspendIdleVMIntervalMinutes();

        void AddResourcePerformanceMetrics(VMConfigData vmConfig, List<ResourceMetricSet> resourceMetrics);

        void AnalyseAddResourceStatusChange(int resourceConfigId, ResourceMetricSet resourceMetrics);

        int AutoSuspendIdleVMCPUThreshold();

        string UsageTrackerUrl();

        void ValidateConnectionName(IConnection connection);

        int GetSubscriptionBackupJobsCount(string subscriptionId);

        int GetTotalBackupJobsCount(ConnectionTypeEnum connectionType);

        void AddVMImages(VMImageDetails vmImage);

        /// <summary>
        /// A call that supplies only the query and ids gets skipCount 0 and take 100. A caller
        /// wanting a different window passes both, for example skipCount 100 and take 100.
        /// </summary>
        DataTablesQueryResult<DiscoveredResourceOut> GetFilteredPlatformDiscoveredResources(DiscoveredResourceQuery query, int platformConnectionId, long jobId, int skipCount = 0, int take = 100);

        DataTablesQueryResult<DiscoveredResourceOut> GetAllFilteredDiscoveredResources(DiscoveredResourceQuery query, int skipCount = 0, int take = 100);

        DataTablesQueryResult<DiscoveredResourceOut> GetFilteredDiscoveredResources(DiscoveredResourceQuery query, long jobId, int skipCount = 0, int take = 100);

        DataTablesQueryResult<DiscoveredResourceOut> GetFilteredDiscoveredResourcesLatest(DiscoveredResourceQuery query, int skipCount = 0, int take = 100);

        /// <summary>
        /// Unlike the discovered-resource queries above, this method takes no skip or take
        /// parameters, so any paging must travel inside the DiscoveryJobQuery.
        /// </summary>
        DataTablesQueryResult<DiscoveryJobOut> GetDiscoveredJobsLatest(DiscoveryJobQuery query);
    }
}
