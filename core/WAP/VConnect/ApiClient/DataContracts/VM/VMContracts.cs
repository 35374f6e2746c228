using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    /// <summary>
    /// A VM template as shown to the portals: its definition, the user-input and express
    /// parameter definitions and the parameter specification attached to it.
    /// </summary>
    public class VMTemplateDef
    {
        public int VMTemplateId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool IsEnabled { get; set; }
        public string Platform { get; set; }
        public int ConnectionId { get; set; }
        public ConnectionTypeEnum? ConnectionType { get; set; }
        public string VSphereConnectionName { get; set; }
        public UITemplateType? TemplateType { get; set; }
        public ParamDef TemplateParamDef { get; set; }
        public ParamDef TemplateParamDefExpress { get; set; }
        public ParamSpecOut ParamSpec { get; set; }
        public bool IsVMNameComputed { get; set; }
        public int NumCoresPerSocket { get; set; }
        public long TotalHardDiskSizeGB { get; set; }
        public string SourceTemplateId { get; set; }
        public bool IsVMTemplatePublishedToGallery { get; set; }
        public string PublishedName { get; set; }

        /// <summary>Parameter types of the template's definition.</summary>
        public static class ParamType
        {
            public const string Defined_Password = Parameter.SecureStringType;
        }
    }

    /// <summary>
    /// A VM template to add or update.
    /// </summary>
    public class VMTemplateDefIn : VMTemplateDef
    {
        public bool IsUpdateParamDefOnly { get; set; }
        public int ParamSpecId { get; set; }
        public List<ParameterIn> ParametersIn { get; set; }
    }

    /// <summary>
    /// A virtual machine as listed to the portals: its configuration, runtime state,
    /// deployment progress and the commands the tenant may run on it.
    /// </summary>
    public class VMInfoOut
    {
        public SubscriptionQuotaUsage SubscriptionQuotaUsage { get; set; }

        public int VMConfigDataId { get; set; }
        public string VMName { get; set; }
        public string Name { get; set; }
        public string UniqueId { get; set; }
        public string VMId { get; set; }
        public string ComputerName { get; set; }
        public string SubscriptionId { get; set; }
        public string Subscription_Id { get; set; }
        public string SubscriptionName { get; set; }
        public string CreatedByUser { get; set; }
        public int ConnectionId { get; set; }
        public ConnectionTypeEnum ConnectionType { get; set; }
        public int ComputeInstanceId { get; set; }
        public string ComputeInstanceName { get; set; }
        public ComputeInstanceOut ComputeInstance { get; set; }
        public int ConfigNumCpu { get; set; }
        public int ConfigMemoryMB { get; set; }
        public string Config1 { get; set; }
        public ResourceConfigOperationStatus ConfigStatus { get; set; }
        public string LastOperationMessage { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string ResourceGroupName { get; set; }
        public ResourceGroupUserRoleInfo ResourceGroup { get; set; }
        public string Location { get; set; }
        public string HostName { get; set; }
        public string HostServerUrl { get; set; }
        public string Datacenter { get; set; }
        public string Cluster { get; set; }
        public bool IsVCenterHost { get; set; }
        public bool IsHostAllowPowerOnOperations { get; set; }
        public string IpAddress { get; set; }
        public string GuestFullName { get; set; }
        public string GuestFamily { get; set; }
        public string GuestGuestState { get; set; }
        public bool GuestOperationsReady { get; set; }
        public int NumDisks { get; set; }
        public long QuickStatUptimeSeconds { get; set; }
        public long QuickStatUsedPrivateMemoryMB { get; set; }
        public ResourceRuntimeState RuntimePowerState { get; set; }
        public int RuntimePowerStateDisplay { get; set; }
        public int RuntimeConfigNumCpu { get; set; }
        public int RuntimeConfigMemoryMB { get; set; }
        public VirtualMachineToolsStatus ToolsStatus { get; set; }
        public string VMRuntimeHostName { get; set; }
        public bool IsRuntimeDataValid { get; set; }
        public bool IsShowRDPConnect { get; set; }
        public string ImageUrl { get; set; }
        public List<VMRuntimeDeviceInfo> RuntimeDevices { get; set; }
        public List<int> BackupConnectionIds { get; set; }
        public List<ResourceCommandOut> CustomCommands { get; set; }
        public EntitityCommandsOut TenantVMOperationCommands { get; set; }
        public long DeploymentId { get; set; }
        public string DeploymentName { get; set; }
        public DeploymentStatus DeploymentStatus { get; set; }
        public long DeploymentPercentage { get; set; }
        public string DeploymentStatusDisplayString { get; set; }
        public string DeploymentErrorMessage { get; set; }
        public Dictionary<string, string> CustomProperties { get; set; }

        /// <summary>
        /// Adds the given properties to CustomProperties, replacing the values of keys already there.
        /// </summary>
        public void AddOrUpdateCustomProperties(IDictionary<string, string> properties)
        {
            if (properties == null)
                return;
            if (CustomProperties == null)
                CustomProperties = new Dictionary<string, string>();
            foreach (var property in properties)
                CustomProperties[property.Key] = property.Value;
        }
    }

    /// <summary>
    /// The outcome of a custom command: success, message and the command's result.
    /// </summary>
    public class CustomCommandResultOut
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
        public string ResultJson { get; set; }
    }

    /// <summary>
    /// The outcome of an operation on a virtual machine.
    /// </summary>
    public class VMOperationResultOut : CustomCommandResultOut
    {
        public string VMName { get; set; }
        public string Operation { get; set; }
        public string HostName { get; set; }
        public string HostServerUrl { get; set; }
    }

    /// <summary>
    /// A custom command to run on a virtual machine, with its parameter values.
    /// </summary>
    public class VMCustomCommandInput
    {
        public string SubscriptionId { get; set; }
        public int VMConfigId { get; set; }
        public string VMName { get; set; }
        public int ConnectionId { get; set; }
        public int CommandId { get; set; }
        public ParameterValues ParamValues { get; set; }

        public string GetQueryString()
        {
            return string.Format("subscriptionId={0}&vmConfigId={1}&commandId={2}", Uri.EscapeDataString(SubscriptionId ?? string.Empty), VMConfigId, CommandId);
        }
    }

    /// <summary>
    /// A request for a virtual machine's metrics over a time range.
    /// </summary>
    public class VMMetricRequest
    {
        public string SubscriptionId { get; set; }
        public int VMConfigId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public TimeSpan TimeGrain { get; set; }

        public string GetQueryString()
        {
            var query = string.Format("subscriptionId={0}&vmConfigId={1}", Uri.EscapeDataString(SubscriptionId ?? string.Empty), VMConfigId);
            if (StartTime.HasValue)
                query += "&startTime=" + Uri.EscapeDataString(StartTime.Value.ToUniversalTime().ToString("o"));
            if (EndTime.HasValue)
                query += "&endTime=" + Uri.EscapeDataString(EndTime.Value.ToUniversalTime().ToString("o"));
            if (TimeGrain != TimeSpan.Zero)
                query += "&timeGrain=" + Uri.EscapeDataString(TimeGrain.ToString());
            return query;
        }
    }

    /// <summary>
    /// Where a remote script comes from (named by the tenant extension; no member is read).
    /// </summary>
    public class RemoteScriptSource
    {
    }

    /// <summary>
    /// A tag for a virtual machine's configuration, posted to the dashboard API.
    /// </summary>
    public class VMTagInfo
    {
    }
}
