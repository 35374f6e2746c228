/*
 * Lists the Entity Framework entity sets that make up the VConnect SQL store, plus a context key
 * string. Each DbSet property gives LINQ query and change-tracking access to one entity type, from
 * agent health and deployments to subscriptions, usage records, discovery jobs and performance
 * metrics. No save method is declared here, so changes made through these sets reach the database
 * only when the implementing context saves them. Element types come from API, common and
 * persistence data namespaces, so one context spans them all.
 */
using System.Data.Entity;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceTemplates;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Workflows;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Backups;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Common.Data;
using SelbeLix.WAP.VConnect.Api.Data.Quota;
using SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Assets;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.UserGroups;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;

namespace SelbeLix.WAP.VConnect.Persistence.Sql
{
    public interface IVConnectDataContext
    {
        /// <summary>
        /// This is the only member that is not a DbSet; IVConnectRepositoryFactory exposes a string
        /// of the same name, though nothing here ties the two values together.
        /// </summary>
        string ContextKey { get; }

        /// <summary>
        /// Each set has a public setter, the shape Entity Framework's DbContext looks for when it
        /// fills DbSet properties on a derived context.
        /// </summary>
        DbSet<AgentHealthData> AgentHealths { get; set; }
        DbSet<AppSettingData> AppSettings { get; set; }
        DbSet<AutomationAssetData> AutomationAssets { get; set; }
        DbSet<BackupScheduleData> BackupSchedules { get; set; }
        DbSet<CallLogData> CallLogs { get; set; }
        DbSet<ComputeInstanceData> ComputeInstances { get; set; }
        DbSet<ComputeInstanceGroupData> ComputeInstanceGroups { get; set; }
        DbSet<ConnectionDeploymentTemplatesData> ConnectionDeploymentTemplates { get; set; }
        DbSet<DeploymentData> Deployments { get; set; }
        DbSet<DeploymentRequestData> DeploymentRequests { get; set; }
        DbSet<GlobalDeploymentTemplatesData> GlobalDeploymentTemplates { get; set; }
        DbSet<ConnectionPolicyData> ConnectionPolicies { get; set; }
        /// <summary>
        /// Property and type names differ here and at ResourceGroupRoles and SubscriptionRoles,
        /// whose element types are UserIdentity and two UserIdentity role types rather than Data
        /// classes.
        /// </summary>
        DbSet<UserIdentity> Identities { get; set; }
        DbSet<IpAddressAllocationData> IpAddressAllocations { get; set; }
        DbSet<IpAddressPoolData> IpAddressPools { get; set; }
        DbSet<IpAddressRangeData> IpAddressRanges { get; set; }
        DbSet<LicenseData> Licenses { get; set; }
        DbSet<OperationData> Operations { get; set; }
        DbSet<OperationsTemplateStoreData> OperationsTemplateStore { get; set; }
        DbSet<OperationLogData> OpLogs { get; set; }
        DbSet<ParamSpecData> ParamSpecs { get; set; }
        DbSet<PlatformConnectionData> PlatformConnections { get; set; }
        DbSet<QuotaData> Quotas { get; set; }
        DbSet<RawUsageData> RawUsages { get; set; }
        DbSet<ResourceCommandData> ResourceCommands { get; set; }
        DbSet<ResourceConfigData> ResourceConfigs { get; set; }
        DbSet<UserIdentityResourceGroupRole> ResourceGroupRoles { get; set; }
        DbSet<ResourceGroupData> ResourceGroups { get; set; }
        DbSet<ResourceGroupTagData> ResourceGroupTags { get; set; }
        DbSet<ResourceTemplateData> ResourceTemplates { get; set; }
        DbSet<RoleData> Roles { get; set; }
        DbSet<SubscriptionConnectionsData> SubscriptionConnections { get; set; }
        DbSet<SubscriptionQuotas> SubscriptionQuotas { get; set; }
        DbSet<SubscriptionHostData> SubscriptionHosts { get; set; }
        DbSet<SubscriptionResourceTemplateData> SubscriptionResourceTemplates { get; set; }
        DbSet<UserIdentitySubscriptionRole> SubscriptionRoles { get; set; }
        DbSet<SubscriptionData> Subscriptions { get; set; }
        /// <summary>
        /// The first word is pluralised, unlike the other names; callers bind to these property
        /// names, so renaming one breaks them.
        /// </summary>
        DbSet<SubscriptionPermissionData> SubscriptionsPermissions { get; set; }
        DbSet<SubscriptionVUserData> SubscriptionVUsers { get; set; }
        DbSet<TagData> Tags { get; set; }
        DbSet<UsageRecordData> UsageRecords { get; set; }
        DbSet<UsageReportingAuditLogData> UsageReportingAuditLogs { get; set; }
        DbSet<UserGroupData> UserGroups { get; set; }
        DbSet<UserGroupUsersData> UserGroupUsers { get; set; }
        DbSet<VmConfigTagData> VmConfigTags { get; set; }
        /// <summary>
        /// VMConfigDatas and VMRuntimeDatas keep the Data suffix in the property name, unlike most
        /// sets.
        /// </summary>
        DbSet<VMConfigData> VMConfigDatas { get; set; }
        DbSet<VMRuntimeData> VMRuntimeDatas { get; set; }
        DbSet<VMRuntimeDevicesData> VMRuntimeDevices { get; set; }
        DbSet<VMTemplateDefData> VMTemplateDefs { get; set; }
        DbSet<VMTemplateParamSpecData> VMTemplateParamSpecs { get; set; }
        /// <summary>
        /// EmailDispatchQueue, like OperationsTemplateStore, uses a singular name for a set of
        /// rows.
        /// </summary>
        DbSet<EmailDispatchQueueData> EmailDispatchQueue { get; set; }
        DbSet<DiscoveryJobData> DiscoveryJobs { get; set; }
        DbSet<DiscoveredResourceData> DiscoveredResources { get; set; }
        DbSet<ResourcePerformanceMetricData> ResourcePerformanceMetrics { get; set; }
        DbSet<ResourceStatusChangeData> ResourceStatusChanges { get; set; }
    }
}
