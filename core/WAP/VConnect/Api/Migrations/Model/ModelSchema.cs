/*
 * Builds the whole vConnect database in one migration. Up creates every table with its columns,
 * keys, foreign keys and indexes, and Down removes them again. Tables are linked by foreign keys,
 * many with cascade delete. Deleting a subscription, connection, template, VM configuration or
 * deployment can therefore remove dependent rows, or be refused while non-cascading references to
 * it remain.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations.Model
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ModelSchema : DbMigration
    {
        /// <summary>
        /// Each CreateTable lists its columns as c.Type(...) calls. identity: true lets SQL Server
        /// assign the key, nullable: false adds NOT NULL, and maxLength bounds a string column. A
        /// string without maxLength becomes nvarchar(max), which cannot be an index key column;
        /// that is why every indexed or key string here has a maxLength. Columns with timestamp:
        /// true and storeType rowversion are stamped by the server on every insert and update and
        /// are never written by the caller.
        /// </summary>
        public override void Up()
        {
            // Holds one health row per agent and machine: the unique index on (AgentId,
            // MachineName) rejects a second insert of, say, ("a1", "host1"). Both columns are
            // nullable, and a SQL Server unique index treats NULLs as equal, so two rows of ("a1",
            // NULL) also clash. HealthStatus is an int with HealthStatusString beside it, and both
            // timestamps are required.
            CreateTable(
                "dbo.AgentHealths",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        AgentId = c.String(maxLength: 128),
                        MachineName = c.String(maxLength: 128),
                        IPAddress = c.String(maxLength: 128),
                        Port = c.Int(nullable: false),
                        IsEnabled = c.Boolean(nullable: false),
                        Message = c.String(),
                        HealthStatus = c.Int(nullable: false),
                        HealthStatusString = c.String(maxLength: 50),
                        Timestamp = c.DateTime(nullable: false, precision: 6),
                        LastUpdateTimestamp = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.AgentId, t.MachineName }, unique: true);
            
            // Holds key/value settings. Key is required, at most 128 characters and unique through
            // IX_SettingKey, so changing an existing key has to update its row; a second insert
            // fails. Value is capped at 4000 characters, and longer text fails on save. Group is
            // free text with no index, and IsEncrypted is a per-row flag.
            CreateTable(
                "dbo.AppSettings",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Key = c.String(nullable: false, maxLength: 128),
                        Value = c.String(maxLength: 4000),
                        Group = c.String(maxLength: 128),
                        UpdatedByUser = c.String(),
                        LastUpdatedTime = c.DateTime(nullable: false, precision: 6),
                        IsEncrypted = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Key, unique: true, name: "IX_SettingKey");
            
            // Keyed by Name alone (required, 128 characters), so a name is unique across all types
            // and scopes. An asset named "x" in one Scope blocks another "x" in a different Scope.
            // SettingsJson is unbounded, and IsSettingsEncrypted says which form it holds.
            CreateTable(
                "dbo.AutomationAssetData",
                c => new
                    {
                        Name = c.String(nullable: false, maxLength: 128),
                        Type = c.Int(nullable: false),
                        SubType = c.String(maxLength: 128),
                        Scope = c.Int(nullable: false),
                        ScopeId = c.String(maxLength: 128),
                        SettingsJson = c.String(),
                        IsSettingsEncrypted = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Name);
            
            // Uses a bigint identity key. SubscriptionId is an optional foreign key to
            // Subscriptions without cascade, so a subscription row can't be deleted while a
            // schedule points at it, and a NULL SubscriptionId points nowhere. ConnectionId and
            // ConnectionType are plain ints with no foreign key, so they are not checked against
            // any connection table. Resources is capped at 128 characters.
            CreateTable(
                "dbo.BackupSchedules",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        JobId = c.String(),
                        ConnectionId = c.Int(nullable: false),
                        ConnectionType = c.Int(nullable: false),
                        ScheduleName = c.String(maxLength: 128),
                        Type = c.String(maxLength: 30),
                        VMPlatform = c.String(maxLength: 30),
                        Status = c.Int(nullable: false),
                        StatusString = c.String(maxLength: 50),
                        SubscriptionId = c.String(maxLength: 128),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        ScheduleId = c.String(maxLength: 128),
                        Resources = c.String(maxLength: 128),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
            // This is the hub of the schema: SubscriptionId (required, 128 characters) is the key
            // and the target of most subscription foreign keys. Quotas are fixed columns: cores,
            // backup jobs, restore points, snapshots, networks and VM count as int, and memory
            // (MB) and storage (GB) as bigint. IsDeleted and DeletedTime are ordinary columns, so
            // setting them leaves the row and its dependants in place. DeletedTime is required, so
            // every row holds a value there; LastProcessedUsageTime is the only nullable time.
            CreateTable(
                "dbo.Subscriptions",
                c => new
                    {
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        SubscriptionName = c.String(),
                        State = c.Int(nullable: false),
                        LifeCycleState = c.Int(nullable: false),
                        LastErrorMessage = c.String(),
                        AdminId = c.String(),
                        CoAdminIds = c.String(),
                        CoresQuota = c.Int(nullable: false),
                        MemoryMBQuota = c.Long(nullable: false),
                        StorageGBQuota = c.Long(nullable: false),
                        TotalBackupJobsQuota = c.Int(nullable: false),
                        RestorePointsPerBackupQuota = c.Int(nullable: false),
                        SnapshotsPerVMQuota = c.Int(nullable: false),
                        TotalNetworksQuota = c.Int(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        QuotaUpdatedTime = c.DateTime(nullable: false, precision: 6),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                        LastProcessedUsageTime = c.DateTime(precision: 6),
                        IsCleanupCompletedAfterDelete = c.Boolean(nullable: false),
                        RootFolderPathForVMFolders = c.String(maxLength: 2000),
                        TotalVMCountQuota = c.Int(nullable: false),
                        ResourcePoolName = c.String(),
                        FolderName = c.String(maxLength: 128),
                        CustomPropertiesString = c.String(),
                    })
                .PrimaryKey(t => t.SubscriptionId);
            
            // Links a subscription to a platform connection. Deleting the PlatformConnections row
            // cascades here and removes its links, while a subscription that still has links can't
            // be deleted because that key has no cascade. No unique index covers (ConnectionId,
            // SubscriptionId), so the same pair can be stored twice. ConnectionName and the two
            // type columns are copies kept beside the foreign key.
            CreateTable(
                "dbo.SubscriptionConnections",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ConnectionId = c.Int(nullable: false),
                        ConnectionName = c.String(),
                        ConnectionType = c.Int(nullable: false),
                        ConnectionTypeString = c.String(),
                        SubscriptionId = c.String(maxLength: 128),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        CustomPropertiesString = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PlatformConnections", t => t.ConnectionId, cascadeDelete: true)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.ConnectionId)
                .Index(t => t.SubscriptionId);
            
            // Holds connections of every platform, typed by ConnectionType and
            // ConnectionTypeString and scoped by Scope and ScopeId (unbounded, not indexed).
            // IsAllowManagement, IsEnabledForProvisioning, IsEnabledForServiceRequests and
            // IsEncrypted are per-row flags. SubscriptionConnections,
            // ConnectionDeploymentTemplates and ConnectionPolicies all cascade from this key, so
            // deleting a connection deletes their rows too.
            CreateTable(
                "dbo.PlatformConnections",
                c => new
                    {
                        ConnectionId = c.Int(nullable: false, identity: true),
                        ConnectionName = c.String(),
                        ConnectionType = c.Int(nullable: false),
                        ConnectionTypeString = c.String(),
                        Scope = c.Int(nullable: false),
                        ScopeId = c.String(),
                        ScopeString = c.String(),
                        IsAllowManagement = c.Boolean(nullable: false),
                        IsEnabledForProvisioning = c.Boolean(nullable: false),
                        IsEnabledForServiceRequests = c.Boolean(nullable: false),
                        IsEncrypted = c.Boolean(nullable: false),
                        CreatedByUser = c.String(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        LastUpdatedTime = c.DateTime(nullable: false, precision: 6),
                        CustomPropertiesString = c.String(),
                    })
                .PrimaryKey(t => t.ConnectionId);
            
            // A flat log with no foreign keys or secondary indexes. Apart from the key, IsError
            // and Timestamp, every column is unbounded text, so a lookup by TrackingId or
            // SubscriptionId reads the whole table.
            CreateTable(
                "dbo.CallLogs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TrackingId = c.String(),
                        CallingUserId = c.String(),
                        CallingMethodName = c.String(),
                        TargetResourceName = c.String(),
                        TargetData = c.String(),
                        SubscriptionId = c.String(),
                        HostServer = c.String(),
                        Message = c.String(),
                        IsError = c.Boolean(nullable: false),
                        Timestamp = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // Group names are the key (required, 128 characters), so a name can exist once.
            // ComputeInstances.ComputeInstanceGroup is unbounded text with no foreign key, so
            // renaming or deleting a group leaves the instances' values as they were.
            CreateTable(
                "dbo.ComputeInstanceGroups",
                c => new
                    {
                        Name = c.String(nullable: false, maxLength: 128),
                        CreatedDate = c.DateTime(nullable: false, precision: 6),
                        UpdatedDate = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Name);
            
            // Holds instance sizes as CPUCores (int) and MemoryMB (bigint); the seeded Large row,
            // for example, holds 4 and 8192. Category and Name are required but neither is unique,
            // so two rows may share a name. VMConfigs references this table with cascade, so
            // deleting a size deletes its VMConfigs rows and, through them, their VmConfigTags,
            // RawUsages and ResourcePerformanceMetrics rows. That delete is refused while one of
            // those VMConfigs rows still has a VMRuntimes row.
            CreateTable(
                "dbo.ComputeInstances",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Category = c.String(nullable: false),
                        Name = c.String(nullable: false),
                        Description = c.String(),
                        CPUCores = c.Int(nullable: false),
                        MemoryMB = c.Long(nullable: false),
                        ComputeInstanceGroup = c.String(),
                        IsEnabled = c.Boolean(nullable: false),
                        CreatedDate = c.DateTime(nullable: false, precision: 6),
                        UpdatedDate = c.DateTime(nullable: false, precision: 6),
                        IsUserDefined = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Binds an operations template to a platform connection for one
            // DeploymentTemplateType. ConnectionType here is text, not an int as in other tables.
            // Both foreign keys cascade, so deleting either the connection or the template deletes
            // the binding. With no unique index, one connection can hold several rows of the same
            // type.
            CreateTable(
                "dbo.ConnectionDeploymentTemplates",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ConnectionType = c.String(),
                        ConnectionId = c.Int(nullable: false),
                        DeploymentTemplateType = c.Int(nullable: false),
                        OperationTemplateId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.OperationsTemplateStore", t => t.OperationTemplateId, cascadeDelete: true)
                .ForeignKey("dbo.PlatformConnections", t => t.ConnectionId, cascadeDelete: true)
                .Index(t => t.ConnectionId)
                .Index(t => t.OperationTemplateId);
            
            // Stores templates as TemplateJson (unbounded) with TemplatePath beside it; both times
            // are nullable. ConnectionDeploymentTemplates and GlobalDeploymentTemplates both
            // cascade from this key, so deleting a template removes every binding to it.
            CreateTable(
                "dbo.OperationsTemplateStore",
                c => new
                    {
                        OperationTemplateId = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        CreatedTime = c.DateTime(precision: 6),
                        UpdatedTime = c.DateTime(precision: 6),
                        TemplateJson = c.String(),
                        TemplatePath = c.String(),
                    })
                .PrimaryKey(t => t.OperationTemplateId);
            
            // Holds the policies of one platform connection, deleted with it by cascade.
            // PolicyType is an int with its string, and ScheduleJson and SettingJson are
            // unbounded. Name goes up to 300 characters and isn't unique.
            CreateTable(
                "dbo.ConnectionPolicies",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(maxLength: 300),
                        PolicyType = c.Int(nullable: false),
                        PolicyTypeString = c.String(),
                        ScheduleJson = c.String(),
                        SettingJson = c.String(),
                        ConnectionId = c.Int(nullable: false),
                        IsEnabled = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PlatformConnections", t => t.ConnectionId, cascadeDelete: true)
                .Index(t => t.ConnectionId);
            
            // Each request has an optional DeploymentId pointing at Deployments, without cascade,
            // so a deployment referenced by a request can't be deleted first. SubscriptionId is
            // unbounded text with no foreign key or index, and ResourceGroupId is a plain bigint
            // rather than a foreign key. Status is required while Type is nullable, and RowVersion
            // changes on every update.
            CreateTable(
                "dbo.DeploymentRequests",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Name = c.String(),
                        DeploymentTemplateJson = c.String(),
                        SubscriptionId = c.String(),
                        StatusString = c.String(maxLength: 50),
                        Status = c.Int(nullable: false),
                        Type = c.Int(),
                        TypeString = c.String(),
                        IsAutoDeployOnApproval = c.Boolean(nullable: false),
                        IsEncrypted = c.Boolean(nullable: false),
                        ResourceGroupId = c.Long(),
                        CreatedBy = c.String(),
                        CreatedDateTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedDateTime = c.DateTime(precision: 6),
                        Message = c.String(),
                        MessageDetails = c.String(),
                        DeploymentId = c.Long(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Deployments", t => t.DeploymentId)
                .Index(t => t.DeploymentId);
            
            // The only index is the non-unique (ResourceId, ResourceType), so one resource can
            // have several deployments, all found through it. DeploymentRequestId is required but
            // is not a foreign key, while DeploymentRequests.DeploymentId points the other way, so
            // the pairing is kept only by the code that writes both rows. StartTime and
            // CompletedTime are required, so every row holds a value for both.
            CreateTable(
                "dbo.Deployments",
                c => new
                    {
                        DeploymentId = c.Long(nullable: false, identity: true),
                        DeploymentName = c.String(maxLength: 128),
                        OwnerId = c.String(maxLength: 128),
                        OwnerEmailId = c.String(maxLength: 128),
                        ResourceId = c.String(maxLength: 128),
                        ResourceType = c.String(maxLength: 128),
                        ResourceName = c.String(maxLength: 128),
                        OperationTemplateJson = c.String(),
                        InputParametersJson = c.String(),
                        StatusString = c.String(maxLength: 50),
                        Status = c.Int(nullable: false),
                        IsSecureParamsEncrypted = c.Boolean(nullable: false),
                        Message = c.String(),
                        Exception = c.String(),
                        CreatedOn = c.DateTime(nullable: false, precision: 6),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        CompletedTime = c.DateTime(nullable: false, precision: 6),
                        AssignedAgentId = c.String(),
                        DeploymentRequestId = c.Long(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.DeploymentId)
                .Index(t => new { t.ResourceId, t.ResourceType });
            
            // Holds the steps of a deployment, numbered by Order; the Deployments key cascades to
            // this table. ParentOperationId references Operations itself to form a tree without
            // cascade, so a row that still has children can't be deleted directly. Columns cover
            // the run (status, times, timeout, percent, retries, IsSkip) and the result (status,
            // message, exception, JSON data). RowVersion changes on each update.
            CreateTable(
                "dbo.Operations",
                c => new
                    {
                        OperationId = c.Long(nullable: false, identity: true),
                        OperationName = c.String(maxLength: 128),
                        OperationLabel = c.String(maxLength: 512),
                        OperationDesc = c.String(maxLength: 2048),
                        Order = c.Int(nullable: false),
                        DeploymentId = c.Long(nullable: false),
                        ParentOperationId = c.Long(),
                        OperationProviderName = c.String(maxLength: 1000),
                        AssignedAgentId = c.String(),
                        InputParametersJson = c.String(),
                        CreatedOn = c.DateTime(nullable: false, precision: 6),
                        LastOperationTime = c.DateTime(nullable: false, precision: 6),
                        LastOperationMessage = c.String(),
                        LastOperationId = c.Long(nullable: false),
                        HostOutput = c.String(),
                        ExecutionStatus = c.Int(nullable: false),
                        ExecutionStatusString = c.String(maxLength: 50),
                        TimeoutSeconds = c.Int(nullable: false),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        CompletedTime = c.DateTime(nullable: false, precision: 6),
                        AsyncStateJson = c.String(),
                        ResultException = c.String(),
                        ResultMessage = c.String(),
                        ResultDataJson = c.String(),
                        PercentComplete = c.Double(nullable: false),
                        ResultStatusString = c.String(maxLength: 50),
                        ResultStatus = c.Int(nullable: false),
                        ResultTimestamp = c.DateTime(nullable: false, precision: 6),
                        MaxRetryAttempts = c.Int(nullable: false),
                        RetryCount = c.Int(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        IsSkip = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.OperationId)
                .ForeignKey("dbo.Operations", t => t.ParentOperationId)
                .ForeignKey("dbo.Deployments", t => t.DeploymentId, cascadeDelete: true)
                .Index(t => t.DeploymentId)
                .Index(t => t.ParentOperationId);
            
            // The key (DeploymentRequestId, RequestWorkflowInstanceId) lets one request hold
            // several workflow instances, each once. Deleting the request cascades here.
            // RequestFormId is an optional bigint with no foreign key.
            CreateTable(
                "dbo.DeploymentRequestWorkflows",
                c => new
                    {
                        DeploymentRequestId = c.Long(nullable: false),
                        RequestWorkflowInstanceId = c.Guid(nullable: false),
                        RequestFormId = c.Long(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.DeploymentRequestId, t.RequestWorkflowInstanceId })
                .ForeignKey("dbo.DeploymentRequests", t => t.DeploymentRequestId, cascadeDelete: true)
                .Index(t => t.DeploymentRequestId);
            
            // Holds directed links between discovered resources. The key (ParentId,
            // LinkedResourceId) allows each ordered pair once, so A→B and B→A are separate rows.
            // Both columns reference DiscoveredResources with cascade. Mode is an int and LinkedBy
            // goes up to 512 characters.
            CreateTable(
                "dbo.DiscoveredLinkedResources",
                c => new
                    {
                        ParentId = c.Long(nullable: false),
                        LinkedResourceId = c.Long(nullable: false),
                        UpdatedDate = c.DateTime(nullable: false, precision: 6),
                        Mode = c.Int(nullable: false),
                        LinkedBy = c.String(maxLength: 512),
                    })
                .PrimaryKey(t => new { t.ParentId, t.LinkedResourceId })
                .ForeignKey("dbo.DiscoveredResources", t => t.LinkedResourceId, cascadeDelete: true)
                .ForeignKey("dbo.DiscoveredResources", t => t.ParentId, cascadeDelete: true)
                .Index(t => t.ParentId)
                .Index(t => t.LinkedResourceId);
            
            // One row per resource a discovery job found. Ten ConfigNName/ConfigN slots hold extra
            // attributes as name/value text: names up to 24 characters and values up to 64, except
            // Config5, which is unbounded. SourceUniqueId is indexed but not unique; at 450
            // characters it is 900 bytes, within the SQL Server index key size.
            // DiscoveryRootResourceId references this same table and DiscoveryJobId the job,
            // neither with cascade. ManagedResourceId is a plain bigint and ResourceData unbounded
            // binary.
            CreateTable(
                "dbo.DiscoveredResources",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        DiscoveryJobId = c.Long(),
                        DiscoveredDate = c.DateTime(nullable: false, precision: 6),
                        ResourceName = c.String(maxLength: 256),
                        ResourceType = c.Int(nullable: false),
                        ResourceTypeString = c.String(maxLength: 128),
                        ResourceSubType = c.String(maxLength: 128),
                        ResourceSku = c.String(maxLength: 128),
                        ResourceVersion = c.String(maxLength: 128),
                        Location = c.String(maxLength: 128),
                        Datacenter = c.String(maxLength: 128),
                        Cluster = c.String(maxLength: 128),
                        TenantId = c.String(maxLength: 128),
                        ResourceGroup = c.String(maxLength: 128),
                        Config1Name = c.String(maxLength: 24),
                        Config1 = c.String(maxLength: 64),
                        Config2Name = c.String(maxLength: 24),
                        Config2 = c.String(maxLength: 64),
                        Config3Name = c.String(maxLength: 24),
                        Config3 = c.String(maxLength: 64),
                        Config4Name = c.String(maxLength: 24),
                        Config4 = c.String(maxLength: 64),
                        Config5Name = c.String(maxLength: 24),
                        Config5 = c.String(),
                        Config6Name = c.String(maxLength: 24),
                        Config6 = c.String(maxLength: 64),
                        Config7Name = c.String(maxLength: 24),
                        Config7 = c.String(maxLength: 64),
                        Config8Name = c.String(maxLength: 24),
                        Config8 = c.String(maxLength: 64),
                        Config9Name = c.String(maxLength: 24),
                        Config9 = c.String(maxLength: 64),
                        Config10Name = c.String(maxLength: 24),
                        Config10 = c.String(maxLength: 64),
                        SourceUniqueId = c.String(maxLength: 450),
                        SourceContainer = c.String(maxLength: 2048),
                        SourcePath = c.String(maxLength: 2048),
                        ConfigState = c.Int(nullable: false),
                        RuntimeState = c.Int(nullable: false),
                        PlatformConnectionId = c.Int(nullable: false),
                        PlatformConnectionType = c.Int(nullable: false),
                        PlatformConnectionTypeString = c.String(maxLength: 100),
                        ManagedResourceId = c.Long(),
                        ResourceData = c.Binary(),
                        DiscoveryRootResourceId = c.Long(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.DiscoveryJobs", t => t.DiscoveryJobId)
                .ForeignKey("dbo.DiscoveredResources", t => t.DiscoveryRootResourceId)
                .Index(t => t.DiscoveryJobId)
                .Index(t => t.SourceUniqueId)
                .Index(t => t.PlatformConnectionId)
                .Index(t => t.PlatformConnectionType)
                .Index(t => t.DiscoveryRootResourceId);
            
            // Only CreatedDate is required; StartDate and CompletedDate stay null until set.
            // DiscoveredResources point here without cascade, so a job can't be deleted while
            // resources still reference it. DiscoveryJobDeploymentId is a plain bigint with no
            // foreign key.
            CreateTable(
                "dbo.DiscoveryJobs",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        CreatedDate = c.DateTime(nullable: false, precision: 6),
                        StartDate = c.DateTime(precision: 6),
                        CompletedDate = c.DateTime(precision: 6),
                        SubmittedByUser = c.String(maxLength: 512),
                        DiscoveryJobDeploymentId = c.Long(),
                        Messages = c.String(),
                        ConfigJson = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // From and To are capped at 254 characters each, while AdditionalTos, CC, BCC and
            // ReplyTo are unbounded. Attachments is one unbounded binary column with
            // AttachmentsFileName beside it. Only CreatedTimestamp is required among the times.
            // There is no index, so finding rows by Status reads the whole table.
            CreateTable(
                "dbo.EmailDispatchQueue",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        From = c.String(maxLength: 254),
                        To = c.String(maxLength: 254),
                        AdditionalTos = c.String(),
                        CC = c.String(),
                        BCC = c.String(),
                        ReplyTo = c.String(),
                        Subject = c.String(maxLength: 1000),
                        EmailBody = c.String(),
                        ContentType = c.String(),
                        DispatchErrorMessage = c.String(),
                        Attachments = c.Binary(),
                        AttachmentsFileName = c.String(),
                        Status = c.Int(nullable: false),
                        StatusString = c.String(maxLength: 50),
                        CreatedTimestamp = c.DateTime(nullable: false, precision: 6),
                        DispatchTimestamp = c.DateTime(precision: 6),
                        LastUpdatedTimestamp = c.DateTime(precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // Maps a DeploymentTemplateType to an operations template without any connection, and
            // cascades when the template is deleted. DeploymentTemplateType isn't unique, so two
            // rows can claim the same type.
            CreateTable(
                "dbo.GlobalDeploymentTemplates",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        DeploymentTemplateType = c.Int(nullable: false),
                        OperationTemplateId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.OperationsTemplateStore", t => t.OperationTemplateId, cascadeDelete: true)
                .Index(t => t.OperationTemplateId);
            
            // IX_Identity makes (Identity, IdentityType, IdentityGroup) unique. The same identity
            // may therefore appear once per type and group; "u1" of type 1 in groups "g1" and "g2"
            // is two rows. A NULL IdentityGroup counts as one value in that index. Both role-grant
            // tables cascade from this key.
            CreateTable(
                "dbo.UserIdentities",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Identity = c.String(maxLength: 256),
                        IdentityType = c.Int(nullable: false),
                        IdentityTypeString = c.String(maxLength: 200),
                        IdentityGroup = c.String(maxLength: 128),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.Identity, t.IdentityType, t.IdentityGroup }, unique: true, name: "IX_Identity");
            
            // Holds role grants inside a resource group. The three-part key (UserIdentityId,
            // RoleId, ResourceGroupId) allows each user, role and group combination once. All
            // three foreign keys cascade, so deleting a user, a role or a resource group removes
            // the matching grants.
            CreateTable(
                "dbo.UserIdentityResourceGroupRoles",
                c => new
                    {
                        UserIdentityId = c.Long(nullable: false),
                        RoleId = c.Long(nullable: false),
                        ResourceGroupId = c.Long(nullable: false),
                    })
                .PrimaryKey(t => new { t.UserIdentityId, t.RoleId, t.ResourceGroupId })
                .ForeignKey("dbo.UserIdentities", t => t.UserIdentityId, cascadeDelete: true)
                .ForeignKey("dbo.ResourceGroups", t => t.ResourceGroupId, cascadeDelete: true)
                .ForeignKey("dbo.Roles", t => t.RoleId, cascadeDelete: true)
                .Index(t => t.UserIdentityId)
                .Index(t => t.RoleId)
                .Index(t => t.ResourceGroupId);
            
            // IX_ResourceGroupSubscriptionId makes (SubscriptionId, Name) unique, so "rg1" can
            // exist once per subscription and in many subscriptions. The subscription key has no
            // cascade, so a subscription with groups can't be deleted first. ResourceGroupTags,
            // UserIdentityResourceGroupRoles and ResourceConfigs cascade from this key, while
            // VMConfigs references it without cascade.
            CreateTable(
                "dbo.ResourceGroups",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        Name = c.String(maxLength: 1024),
                        ProvisioningStatus = c.Int(nullable: false),
                        CreatedTime = c.DateTime(precision: 6),
                        LastUpdatedTime = c.DateTime(precision: 6),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => new { t.SubscriptionId, t.Name }, unique: true, name: "IX_ResourceGroupSubscriptionId");
            
            // Joins resource groups and tags. The key allows each pair once, and deleting either
            // side removes the row by cascade. It carries its own RowVersion.
            CreateTable(
                "dbo.ResourceGroupTags",
                c => new
                    {
                        ResourceGroupId = c.Long(nullable: false),
                        TagId = c.Long(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.ResourceGroupId, t.TagId })
                .ForeignKey("dbo.ResourceGroups", t => t.ResourceGroupId, cascadeDelete: true)
                .ForeignKey("dbo.Tags", t => t.TagId, cascadeDelete: true)
                .Index(t => t.ResourceGroupId)
                .Index(t => t.TagId);
            
            // Tags are name/value pairs of a subscription. (SubscriptionId, TagName) is unique, so
            // within one subscription a name holds one value: a second "env" row there fails even
            // with a different TagValue. A separate non-unique TagName index covers lookups by
            // name across subscriptions. The subscription key has no cascade.
            CreateTable(
                "dbo.Tags",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        TagName = c.String(maxLength: 512),
                        TagValue = c.String(maxLength: 256),
                        CreatedTime = c.DateTime(precision: 6),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => new { t.SubscriptionId, t.TagName }, unique: true, name: "IX_TagSubscriptionIdTagName")
                .Index(t => t.TagName);
            
            // Joins VM configurations and tags, each pair once; deleting either the VMConfigs row
            // or the tag cascades here. VmConfigId is an int to match VMConfigs.Id, while TagId is
            // a bigint.
            CreateTable(
                "dbo.VmConfigTags",
                c => new
                    {
                        VmConfigId = c.Int(nullable: false),
                        TagId = c.Long(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.VmConfigId, t.TagId })
                .ForeignKey("dbo.Tags", t => t.TagId, cascadeDelete: true)
                .ForeignKey("dbo.VMConfigs", t => t.VmConfigId, cascadeDelete: true)
                .Index(t => t.VmConfigId)
                .Index(t => t.TagId);
            
            // Stores CurrentState and DesiredState side by side, with OperationStatus and the last
            // operation's time, message and id. ComputeInstanceId is a required key with cascade,
            // and ResourceGroupId an optional key without cascade. ConnectionId and VMTemplateId
            // are plain ints with no foreign key. VMRuntime_VMConfigDataId points at a VMRuntimes
            // row while VMRuntimes.VMConfigDataId points back here, so the link between the two
            // tables is held twice.
            CreateTable(
                "dbo.VMConfigs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        VMName = c.String(),
                        UniqueId = c.String(maxLength: 200),
                        VMTemplateId = c.Int(),
                        CreateTime = c.DateTime(nullable: false, precision: 6),
                        LastConfigUpdatedTime = c.DateTime(nullable: false, precision: 6),
                        LastOperationTime = c.DateTime(nullable: false, precision: 6),
                        LastOperationMessage = c.String(),
                        LastOperationId = c.Long(nullable: false),
                        CurrentState = c.Int(nullable: false),
                        DesiredState = c.Int(nullable: false),
                        OperationStatus = c.Int(nullable: false),
                        ConnectionId = c.Int(nullable: false),
                        ComputeInstanceId = c.Int(nullable: false),
                        CreatedByUser = c.String(),
                        UpdatedByUser = c.String(),
                        TemplateDefParamValuesString = c.String(),
                        ResourcePoolName = c.String(),
                        FolderName = c.String(maxLength: 128),
                        VMPathName = c.String(),
                        ResourceGroupId = c.Long(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        ConnectionType = c.Int(),
                        ConnectionTypeString = c.String(),
                        CustomPropertiesString = c.String(),
                        VMRuntime_VMConfigDataId = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ComputeInstances", t => t.ComputeInstanceId, cascadeDelete: true)
                .ForeignKey("dbo.ResourceGroups", t => t.ResourceGroupId)
                .ForeignKey("dbo.VMRuntimes", t => t.VMRuntime_VMConfigDataId)
                .Index(t => t.SubscriptionId)
                .Index(t => t.ComputeInstanceId)
                .Index(t => t.ResourceGroupId)
                .Index(t => t.VMRuntime_VMConfigDataId);
            
            // The key VMConfigDataId is not an identity; it is the VMConfigs Id itself, so a
            // configuration has at most one runtime row. That foreign key has no cascade, so a
            // VMConfigs row can't be deleted while its runtime row exists. Memory appears as
            // ConfigMemoryMB (int) and QuickStatUsedPrivateMemoryMB (bigint), and uptime is in
            // seconds. VMRuntimeDevices cascade from this key.
            CreateTable(
                "dbo.VMRuntimes",
                c => new
                    {
                        VMConfigDataId = c.Int(nullable: false),
                        ConfigMemoryMB = c.Int(nullable: false),
                        ConfigNumCpu = c.Int(nullable: false),
                        QuickStatUsedPrivateMemoryMB = c.Long(nullable: false),
                        QuickStatUptimeSeconds = c.Long(nullable: false),
                        RuntimePowerState = c.Int(nullable: false),
                        GuestGuestState = c.String(),
                        GuestOperationsReady = c.Boolean(nullable: false),
                        GuestFamily = c.String(),
                        GuestFullName = c.String(),
                        ComputerName = c.String(),
                        IpAddress = c.String(),
                        VMId = c.String(),
                        NumDisks = c.Int(nullable: false),
                        LastUpdatedTime = c.DateTime(nullable: false, precision: 6),
                        ToolsStatus = c.Int(nullable: false),
                        VMRuntimeHostName = c.String(),
                        VmMor = c.String(),
                        CustomPropertiesString = c.String(),
                    })
                .PrimaryKey(t => t.VMConfigDataId)
                .ForeignKey("dbo.VMConfigs", t => t.VMConfigDataId)
                .Index(t => t.VMConfigDataId);
            
            // Holds the devices of a runtime row and is deleted with it by cascade through
            // VMConfigDataId, the runtime's key. DeviceName and DeviceType go up to 300 characters
            // each and are neither indexed nor unique.
            CreateTable(
                "dbo.VMRuntimeDevices",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        VMConfigDataId = c.Int(nullable: false),
                        DeviceName = c.String(maxLength: 300),
                        DeviceType = c.String(maxLength: 300),
                        CustomPropertiesString = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.VMRuntimes", t => t.VMConfigDataId, cascadeDelete: true)
                .Index(t => t.VMConfigDataId);
            
            // Role names go up to 256 characters. IX_RoleName is not unique, so two roles may
            // share a name and a lookup by name can return both. Both user-role tables cascade
            // from this key.
            CreateTable(
                "dbo.Roles",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Name = c.String(maxLength: 256),
                        Description = c.String(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, name: "IX_RoleName");
            
            // Holds role grants at subscription level, keyed by (UserIdentityId, RoleId,
            // SubscriptionId) so each grant exists once. Unlike most subscription keys, this one
            // cascades, so deleting a subscription deletes its grants.
            CreateTable(
                "dbo.UserIdentitySubscriptionRoles",
                c => new
                    {
                        UserIdentityId = c.Long(nullable: false),
                        RoleId = c.Long(nullable: false),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => new { t.UserIdentityId, t.RoleId, t.SubscriptionId })
                .ForeignKey("dbo.UserIdentities", t => t.UserIdentityId, cascadeDelete: true)
                .ForeignKey("dbo.Roles", t => t.RoleId, cascadeDelete: true)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId, cascadeDelete: true)
                .Index(t => t.UserIdentityId)
                .Index(t => t.RoleId)
                .Index(t => t.SubscriptionId);
            
            // The unique index on IpAddress (up to 20 characters) lets each address text exist
            // once across every range and pool; the same address in a second pool fails. Deleting
            // the range cascades here. IpAddressPoolId and LinkedVMConfigDataId are plain required
            // ints with no foreign key, and IsAllocated and IsReserved are separate flags.
            CreateTable(
                "dbo.IPAddressAllocations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        IpAddress = c.String(maxLength: 20),
                        IsAllocated = c.Boolean(nullable: false),
                        LinkedVMConfigDataId = c.Int(nullable: false),
                        UpdatedOn = c.DateTime(nullable: false, precision: 6),
                        IsReserved = c.Boolean(nullable: false),
                        IpAddressRangeId = c.Int(nullable: false),
                        IpAddressPoolId = c.Int(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.IpAddressRanges", t => t.IpAddressRangeId, cascadeDelete: true)
                .Index(t => t.IpAddress, unique: true)
                .Index(t => t.IpAddressRangeId);
            
            // StartingIp and EndingIp are unbounded text, so the store neither indexes nor checks
            // them. Deleting a pool cascades to its ranges and then to their allocations, so
            // everything under that pool goes.
            CreateTable(
                "dbo.IpAddressRanges",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        StartingIp = c.String(),
                        EndingIp = c.String(),
                        IpAddressPoolId = c.Int(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.IPAddressPools", t => t.IpAddressPoolId, cascadeDelete: true)
                .Index(t => t.IpAddressPoolId);
            
            // Stores a pool's network settings as text: mask, gateways, DNS, and Wins capped at 35
            // characters, with ReservedIpAddresses unbounded. Name has no cap or index, so names
            // aren't unique.
            CreateTable(
                "dbo.IPAddressPools",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        SubnetMask = c.String(),
                        DefaultGateway = c.String(),
                        AlternateGateway = c.String(),
                        Dns = c.String(),
                        Wins = c.String(maxLength: 35),
                        ReservedIpAddresses = c.String(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id);
            
            // Total and Used are required ints and ExpirationDate a required time.
            // VSphereConnectionId is a plain int; the foreign key runs the other way, from
            // VSphereConnections.LicenseId without cascade, so a license a connection references
            // can't be deleted.
            CreateTable(
                "dbo.Licenses",
                c => new
                    {
                        LicenseId = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        ExpirationDate = c.DateTime(nullable: false, precision: 6),
                        CostUnit = c.String(),
                        EditionKey = c.String(),
                        IsValidLicenseKeySet = c.Boolean(nullable: false),
                        Total = c.Int(nullable: false),
                        Used = c.Int(nullable: false),
                        ProductName = c.String(),
                        ProductVersion = c.String(),
                        FileVersion = c.String(),
                        Evaluation = c.String(),
                        LastUpdatedTime = c.DateTime(nullable: false, precision: 6),
                        VSphereConnectionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.LicenseId);
            
            // Indexed only by SubscriptionId. PreviousOpId is a required bigint with no foreign
            // key, so links between entries aren't checked. OpTime and Timestamp are two separate
            // required times, LogLevel is capped at 20 characters and the resource columns at 128.
            CreateTable(
                "dbo.OperationLogs",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        PreviousOpId = c.Long(nullable: false),
                        SubscriptionId = c.String(maxLength: 128),
                        UserId = c.String(maxLength: 128),
                        ResourceType = c.String(maxLength: 128),
                        ResourceId = c.String(maxLength: 128),
                        ResourceName = c.String(maxLength: 128),
                        OpMessage = c.String(),
                        StackTrace = c.String(),
                        ServerName = c.String(maxLength: 128),
                        OpTime = c.DateTime(nullable: false, precision: 6),
                        Timestamp = c.DateTime(nullable: false, precision: 6),
                        LogLevel = c.String(maxLength: 20),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId);
            
            // Holds parameter definitions as ParamDefJson with Scope, ScopeId and three hints:
            // ConnectionTypeHint, OsTypeHint and VMTemplateHint. Deleting a row cascades to its
            // VMTemplateParamSpec links. Neither Name nor the hints are indexed.
            CreateTable(
                "dbo.ParamSpec",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(maxLength: 300),
                        ParamDefJson = c.String(),
                        Scope = c.Int(nullable: false),
                        ScopeString = c.String(maxLength: 50),
                        ScopeId = c.String(maxLength: 50),
                        ConnectionTypeHint = c.String(maxLength: 50),
                        OsTypeHint = c.String(maxLength: 50),
                        VMTemplateHint = c.String(maxLength: 100),
                    })
                .PrimaryKey(t => t.Id);
            
            // Name (128 characters) is unique, and Version is required with at most 12 characters.
            // QuotaSettings cascade from this key. SubscriptionQuotas refer to a quota only by a
            // plain int, so deleting a quota leaves those rows as they are.
            CreateTable(
                "dbo.Quotas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 128),
                        Version = c.String(nullable: false, maxLength: 12),
                        CreatedDate = c.DateTime(nullable: false, precision: 6),
                        UpdatedDate = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // Holds one JSON value per setting name per quota. The key (Name, QuotaId) rejects a
            // second "cores" row for the same quota, and deleting the quota deletes its settings.
            CreateTable(
                "dbo.QuotaSettings",
                c => new
                    {
                        Name = c.String(nullable: false, maxLength: 128),
                        QuotaId = c.Int(nullable: false),
                        ValueJson = c.String(),
                    })
                .PrimaryKey(t => new { t.Name, t.QuotaId })
                .ForeignKey("dbo.Quotas", t => t.QuotaId, cascadeDelete: true)
                .Index(t => t.QuotaId);
            
            // Records usage intervals per VM configuration: allocated cores and memory, consumed
            // memory and disk size in MB, a required UsageStartTime and a nullable UsageEndTime.
            // Deleting the VMConfigs row cascades here and removes its usage history.
            // ComputeInstanceName is copied as text with no link to ComputeInstances.
            CreateTable(
                "dbo.RawUsages",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        VMConfigId = c.Int(nullable: false),
                        ComputeInstanceName = c.String(),
                        ComputeCores = c.Int(nullable: false),
                        AllocatedCPUCores = c.Int(nullable: false),
                        AllocatedMemoryMB = c.Long(nullable: false),
                        ConsumerMemoryMB = c.Long(nullable: false),
                        DiskSizeMB = c.Long(nullable: false),
                        UsageStartTime = c.DateTime(nullable: false, precision: 6),
                        UsageEndTime = c.DateTime(precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.VMConfigs", t => t.VMConfigId, cascadeDelete: true)
                .Index(t => t.VMConfigId);
            
            // ScriptPath goes up to 1000 characters, next to ParamDefJson. Type, Scope and
            // ConnectionType are nullable, while ConnectionId and Source are required.
            // ConnectionId has no foreign key, and IsDisabled and IsEncrypted are per-row flags
            // beside the two approval flags.
            CreateTable(
                "dbo.ResourceCommands",
                c => new
                    {
                        CommandId = c.Int(nullable: false, identity: true),
                        DisplayName = c.String(maxLength: 128),
                        ScriptPath = c.String(maxLength: 1000),
                        ParamDefJson = c.String(),
                        Type = c.Int(),
                        TypeString = c.String(),
                        Scope = c.Int(),
                        ScopeString = c.String(maxLength: 128),
                        Description = c.String(maxLength: 2048),
                        IsApprovalRequired = c.Boolean(nullable: false),
                        IsAutoDeployOnApproval = c.Boolean(nullable: false),
                        ConnectionId = c.Int(nullable: false),
                        ConnectionType = c.Int(),
                        ResourceType = c.String(),
                        ResourceStatus = c.String(),
                        Source = c.Int(nullable: false),
                        IsDisabled = c.Boolean(nullable: false),
                        IsEncrypted = c.Boolean(nullable: false),
                        CustomPropertiesString = c.String(),
                    })
                .PrimaryKey(t => t.CommandId);
            
            // Shaped like VMConfigs, with the same state and last-operation columns.
            // ResourceGroupId is required and cascades, so deleting a group deletes its rows here.
            // RowVersion is a plain nullable binary without timestamp: true, so the server doesn't
            // stamp it. ResourceName is capped at 100 characters.
            CreateTable(
                "dbo.ResourceConfigs",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        ResourceName = c.String(maxLength: 100),
                        ResourceType = c.Int(nullable: false),
                        ResourceTypeString = c.String(),
                        CreateTime = c.DateTime(nullable: false, precision: 6),
                        LastConfigUpdatedTime = c.DateTime(nullable: false, precision: 6),
                        LastOperationTime = c.DateTime(nullable: false, precision: 6),
                        LastOperationMessage = c.String(),
                        LastOperationId = c.Long(nullable: false),
                        CurrentState = c.Int(nullable: false),
                        DesiredState = c.Int(nullable: false),
                        OperationStatus = c.Int(nullable: false),
                        ConnectionId = c.Int(nullable: false),
                        UITemplateId = c.Int(nullable: false),
                        UpdatedByUser = c.String(),
                        ResourceGroupId = c.Long(nullable: false),
                        RowVersion = c.Binary(),
                        ConnectionType = c.Int(nullable: false),
                        ConnectionTypeString = c.String(),
                        CustomPropertiesString = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ResourceGroups", t => t.ResourceGroupId, cascadeDelete: true)
                .Index(t => t.SubscriptionId)
                .Index(t => t.ResourceGroupId);
            
            // Stores metric values as text with a start and end time. ResourceConfigId references
            // dbo.VMConfigs with cascade, so the metrics go when that VMConfigs row is deleted.
            // Neither the metric name nor the times are indexed.
            CreateTable(
                "dbo.ResourcePerformanceMetrics",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ResourceConfigId = c.Int(nullable: false),
                        ResourceMetricName = c.String(),
                        MetricValue = c.String(),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedByUser = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.VMConfigs", t => t.ResourceConfigId, cascadeDelete: true)
                .Index(t => t.ResourceConfigId);
            
            // A status row with a start and an optional end. ResourceConfigId is a plain int with
            // no foreign key or index, so rows stay after the configuration they name is deleted.
            CreateTable(
                "dbo.ResourceStatusChanges",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ResourceConfigId = c.Int(nullable: false),
                        ResourceStatus = c.Int(nullable: false),
                        ResourceConfigStatus = c.Int(nullable: false),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // Holds template JSON and parameter JSON, with type and scope as int plus text.
            // SubscriptionResourceTemplates cascade from this key, so deleting a template removes
            // its links to every subscription.
            CreateTable(
                "dbo.ResourceTemplates",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Name = c.String(),
                        ResourceTemplateJson = c.String(),
                        TemplateParametersJson = c.String(),
                        TemplateType = c.Int(nullable: false),
                        TemplateTypeString = c.String(),
                        Scope = c.Int(nullable: false),
                        ScopeString = c.String(),
                        ScopeId = c.String(),
                        CreatedBy = c.String(),
                        CreatedDateTime = c.DateTime(precision: 6),
                        UpdatedDateTime = c.DateTime(precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // Holds reservation figures per subscription and vSphere connection: memory in MB as
            // bigint and CPU in MHz as int. Both foreign keys cascade, so deleting the
            // subscription or the connection removes the row. The pair isn't unique, so one
            // subscription can hold two rows for the same connection.
            CreateTable(
                "dbo.SubscriptionHosts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        VSphereConnectionId = c.Int(nullable: false),
                        RPReservedMemoryMB = c.Long(nullable: false),
                        RPReservedCpuMHZ = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.VSphereConnections", t => t.VSphereConnectionId, cascadeDelete: true)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId, cascadeDelete: true)
                .Index(t => t.SubscriptionId)
                .Index(t => t.VSphereConnectionId);
            
            // A connection table of its own beside PlatformConnections, with its own identity key,
            // host URL, account columns and capacity figures (CPU in MHz, memory and datastore
            // space in MB). LicenseId is the optional link to Licenses, without cascade.
            // SubscriptionHosts cascade from this key.
            CreateTable(
                "dbo.VSphereConnections",
                c => new
                    {
                        VSphereConnectionId = c.Int(nullable: false, identity: true),
                        ConnectionName = c.String(),
                        HostServerUrl = c.String(),
                        UserName = c.String(),
                        Password = c.String(),
                        IsNotDisableSSO = c.Boolean(nullable: false),
                        IsNotIgnoreCert = c.Boolean(nullable: false),
                        IsAllowManagement = c.Boolean(nullable: false),
                        IsEnabledForProvisioning = c.Boolean(nullable: false),
                        IsEnabledForServiceRequests = c.Boolean(nullable: false),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        LastUpdatedTime = c.DateTime(nullable: false, precision: 6),
                        CreatedByUser = c.String(),
                        AvailableCPUMHz = c.Int(),
                        AvailableMemoryMB = c.Long(),
                        AvailableDataStoreSpaceMB = c.Long(),
                        Datastores = c.String(),
                        DataStoreName = c.String(),
                        LicenseId = c.Int(),
                        Datacenter = c.String(),
                        Cluster = c.String(),
                        ConnectionType = c.Int(nullable: false),
                        Scope = c.Int(nullable: false),
                        ScopeId = c.String(),
                        IsEncrypted = c.Boolean(nullable: false),
                        CustomPropertiesString = c.String(),
                    })
                .PrimaryKey(t => t.VSphereConnectionId)
                .ForeignKey("dbo.Licenses", t => t.LicenseId)
                .Index(t => t.LicenseId);
            
            // Assigns a quota to a subscription through plain columns only: SubscriptionId is
            // unbounded text and QuotaId an int, with no foreign key or index on either. Nothing
            // stops a row from naming a subscription or quota that doesn't exist.
            CreateTable(
                "dbo.SubscriptionQuotas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(),
                        QuotaId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // The key (SubscriptionId, RequestType) allows one request definition per request type
            // in each subscription, so a second row of the same type fails. Deleting the
            // subscription cascades here. RequestDefinitionId has no foreign key.
            CreateTable(
                "dbo.SubscriptionRequestDefinitions",
                c => new
                    {
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        RequestType = c.String(nullable: false, maxLength: 256),
                        RequestDefinitionId = c.Long(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.SubscriptionId, t.RequestType })
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId, cascadeDelete: true)
                .Index(t => t.SubscriptionId);
            
            // Links subscriptions to resource templates, each pair once, with cascade from both
            // sides.
            CreateTable(
                "dbo.SubscriptionResourceTemplates",
                c => new
                    {
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        ResourceTemplateId = c.Long(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.SubscriptionId, t.ResourceTemplateId })
                .ForeignKey("dbo.ResourceTemplates", t => t.ResourceTemplateId, cascadeDelete: true)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId, cascadeDelete: true)
                .Index(t => t.SubscriptionId)
                .Index(t => t.ResourceTemplateId);
            
            // Holds named permissions of a subscription, with Permission as an int plus text and
            // grouped by Category. The subscription key has no cascade, and nothing makes
            // PermissionName unique within a subscription.
            CreateTable(
                "dbo.SubscriptionsPermissions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        PermissionName = c.String(maxLength: 300),
                        Permission = c.Int(nullable: false),
                        PermissionString = c.String(maxLength: 50),
                        Category = c.String(maxLength: 300),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
            // Per-subscription account rows with current and previous values and an in-progress
            // flag. SubscriptionId is unbounded text with no foreign key or index.
            CreateTable(
                "dbo.SubscriptionVUsers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(),
                        UserName = c.String(),
                        Password = c.String(),
                        PreviousPassword = c.String(),
                        IsPasswordChangeInProgress = c.Boolean(nullable: false),
                        LastUpdatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // IX_ResourceSubscriptionStartEnd makes (ResourceId, SubscriptionId, StartTime,
            // EndTime) unique. Writing the same resource, subscription and period twice fails,
            // while a different StartTime or EndTime makes a new row. ServiceType is unbounded and
            // not indexed.
            CreateTable(
                "dbo.UsageRecords",
                c => new
                    {
                        EventId = c.Long(nullable: false, identity: true),
                        ExternalRecordId = c.String(maxLength: 128),
                        ResourceId = c.String(maxLength: 128),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        ServiceType = c.String(),
                        SubscriptionId = c.String(maxLength: 128),
                    })
                .PrimaryKey(t => t.EventId)
                .Index(t => new { t.ResourceId, t.SubscriptionId, t.StartTime, t.EndTime }, unique: true, name: "IX_ResourceSubscriptionStartEnd");
            
            // Holds key/value pairs of a usage record. The key (Key, UsageRecordId) allows one
            // value per key per record, and deleting the record deletes them.
            CreateTable(
                "dbo.UsageRecordProperties",
                c => new
                    {
                        Key = c.String(nullable: false, maxLength: 128),
                        UsageRecordId = c.Long(nullable: false),
                        Value = c.String(),
                    })
                .PrimaryKey(t => new { t.Key, t.UsageRecordId })
                .ForeignKey("dbo.UsageRecords", t => t.UsageRecordId, cascadeDelete: true)
                .Index(t => t.UsageRecordId);
            
            // Same shape as UsageRecordProperties: a second key/value set of the record, with the
            // same one-value-per-key rule and the same cascade.
            CreateTable(
                "dbo.UsageRecordResources",
                c => new
                    {
                        Key = c.String(nullable: false, maxLength: 128),
                        UsageRecordId = c.Long(nullable: false),
                        Value = c.String(),
                    })
                .PrimaryKey(t => new { t.Key, t.UsageRecordId })
                .ForeignKey("dbo.UsageRecords", t => t.UsageRecordId, cascadeDelete: true)
                .Index(t => t.UsageRecordId);
            
            // Each row holds the subscription, the usage time and type, IsSuccess, and a message
            // capped at 5000 characters. It is indexed by SubscriptionId but has no foreign key,
            // so rows remain after a subscription is deleted.
            CreateTable(
                "dbo.UsageReportingAuditLog",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        UsageForTime = c.DateTime(nullable: false, precision: 6),
                        UsageType = c.String(maxLength: 128),
                        Message = c.String(maxLength: 5000),
                        IsSuccess = c.Boolean(nullable: false),
                        Timestamp = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId);
            
            // Groups belong to a subscription without cascade, and GroupName isn't unique.
            // Deleting a group cascades to its UserGroupUsers.
            CreateTable(
                "dbo.UserGroups",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        GroupName = c.String(maxLength: 128),
                        SubscriptionId = c.String(maxLength: 128),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
            // Members are stored by UserId text with no uniqueness, so the same user can appear
            // twice in one group.
            CreateTable(
                "dbo.UserGroupUsers",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        GroupId = c.Long(nullable: false),
                        UserId = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.UserGroups", t => t.GroupId, cascadeDelete: true)
                .Index(t => t.GroupId);
            
            // Stores Location, Publisher, Offer, Sku and Version as text with an Order int. It has
            // no foreign keys and nothing is unique.
            CreateTable(
                "dbo.VMImages",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Location = c.String(),
                        Publisher = c.String(),
                        Offer = c.String(),
                        Sku = c.String(),
                        Version = c.String(),
                        Order = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Keyed by the identity VMTemplateId. ConnectionId is a required int, and type and
            // connection type are nullable ints with text beside them. The VMTemplateParamSpec
            // table that follows links these definitions to ParamSpec rows; both of its keys
            // cascade, so deleting a definition or a spec removes the link.
            CreateTable(
                "dbo.UITemplateDefs",
                c => new
                    {
                        VMTemplateId = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        DisplayName = c.String(),
                        Description = c.String(),
                        IsEnabled = c.Boolean(nullable: false),
                        Platform = c.Int(nullable: false),
                        TemplateParamDefString = c.String(),
                        IsEncrypted = c.Boolean(nullable: false),
                        ConnectionId = c.Int(nullable: false),
                        ConnectionType = c.Int(),
                        ConnectionTypeString = c.String(),
                        TemplateType = c.Int(),
                        TemplateTypeString = c.String(),
                        CustomPropertiesString = c.String(),
                    })
                .PrimaryKey(t => t.VMTemplateId);
            // No foreign key (nor index) to VSphereConnections: the given chain's VMTemplateDefRemoveFKConnection dropped them, so a
            // definition holds any platform's connection id (an Azure connection's network template, for one).
            
            CreateTable(
                "dbo.VMTemplateParamSpec",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        VMTemplateId = c.Int(nullable: false),
                        ParamSpecId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ParamSpec", t => t.ParamSpecId, cascadeDelete: true)
                .ForeignKey("dbo.UITemplateDefs", t => t.VMTemplateId, cascadeDelete: true)
                .Index(t => t.VMTemplateId)
                .Index(t => t.ParamSpecId);
            
            // The key is (WorkFlowOperationId, OperationName), and WorkFlowOperationId is an
            // identity that gives each row a new id. So the key never stops two rows from sharing
            // an OperationName. IsEnabled and IsDeleted are flags, and RowVersion changes on each
            // update.
            CreateTable(
                "dbo.WorkFlowOperations",
                c => new
                    {
                        WorkFlowOperationId = c.Long(nullable: false, identity: true),
                        OperationName = c.String(nullable: false, maxLength: 256),
                        Operation = c.Int(nullable: false),
                        OperationDisplayName = c.String(maxLength: 256),
                        CallBackAPI = c.String(),
                        IsUserDefinedOperation = c.Boolean(nullable: false),
                        IsEnabled = c.Boolean(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        CreatedDate = c.DateTime(nullable: false, precision: 6),
                        UpdatedDate = c.DateTime(nullable: false, precision: 6),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.WorkFlowOperationId, t.OperationName });
            
        }
        
        /// <summary>
        /// Undoes Up in three passes: every foreign key first, then every index, then every table.
        /// With no constraints left by the time tables are dropped, DropTable order doesn't matter;
        /// dropping a table that a foreign key still referenced would fail. Running Down deletes
        /// all data in these tables.
        /// </summary>
        public override void Down()
        {
            // DropForeignKey gets the dependent table, its column and the principal table. EF
            // builds the constraint name from these, so they must match what Up created.
            DropForeignKey("dbo.VMTemplateParamSpec", "VMTemplateId", "dbo.UITemplateDefs");
            DropForeignKey("dbo.VMTemplateParamSpec", "ParamSpecId", "dbo.ParamSpec");
            DropForeignKey("dbo.UserGroups", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.UserGroupUsers", "GroupId", "dbo.UserGroups");
            DropForeignKey("dbo.UsageRecordResources", "UsageRecordId", "dbo.UsageRecords");
            DropForeignKey("dbo.UsageRecordProperties", "UsageRecordId", "dbo.UsageRecords");
            DropForeignKey("dbo.SubscriptionsPermissions", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionResourceTemplates", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionResourceTemplates", "ResourceTemplateId", "dbo.ResourceTemplates");
            DropForeignKey("dbo.SubscriptionRequestDefinitions", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionHosts", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionHosts", "VSphereConnectionId", "dbo.VSphereConnections");
            DropForeignKey("dbo.VSphereConnections", "LicenseId", "dbo.Licenses");
            DropForeignKey("dbo.ResourcePerformanceMetrics", "ResourceConfigId", "dbo.VMConfigs");
            DropForeignKey("dbo.ResourceConfigs", "ResourceGroupId", "dbo.ResourceGroups");
            DropForeignKey("dbo.RawUsages", "VMConfigId", "dbo.VMConfigs");
            DropForeignKey("dbo.QuotaSettings", "QuotaId", "dbo.Quotas");
            DropForeignKey("dbo.IpAddressRanges", "IpAddressPoolId", "dbo.IPAddressPools");
            DropForeignKey("dbo.IPAddressAllocations", "IpAddressRangeId", "dbo.IpAddressRanges");
            DropForeignKey("dbo.UserIdentitySubscriptionRoles", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.UserIdentitySubscriptionRoles", "RoleId", "dbo.Roles");
            DropForeignKey("dbo.UserIdentitySubscriptionRoles", "UserIdentityId", "dbo.UserIdentities");
            DropForeignKey("dbo.UserIdentityResourceGroupRoles", "RoleId", "dbo.Roles");
            DropForeignKey("dbo.UserIdentityResourceGroupRoles", "ResourceGroupId", "dbo.ResourceGroups");
            // Both links between VMConfigs and VMRuntimes are dropped in this group, so neither
            // table holds the other when the tables go.
            DropForeignKey("dbo.VMConfigs", "VMRuntime_VMConfigDataId", "dbo.VMRuntimes");
            DropForeignKey("dbo.VMRuntimeDevices", "VMConfigDataId", "dbo.VMRuntimes");
            DropForeignKey("dbo.VMRuntimes", "VMConfigDataId", "dbo.VMConfigs");
            DropForeignKey("dbo.VmConfigTags", "VmConfigId", "dbo.VMConfigs");
            DropForeignKey("dbo.VMConfigs", "ResourceGroupId", "dbo.ResourceGroups");
            DropForeignKey("dbo.VMConfigs", "ComputeInstanceId", "dbo.ComputeInstances");
            DropForeignKey("dbo.VmConfigTags", "TagId", "dbo.Tags");
            DropForeignKey("dbo.ResourceGroupTags", "TagId", "dbo.Tags");
            DropForeignKey("dbo.Tags", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.ResourceGroupTags", "ResourceGroupId", "dbo.ResourceGroups");
            DropForeignKey("dbo.ResourceGroups", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.UserIdentityResourceGroupRoles", "UserIdentityId", "dbo.UserIdentities");
            DropForeignKey("dbo.GlobalDeploymentTemplates", "OperationTemplateId", "dbo.OperationsTemplateStore");
            DropForeignKey("dbo.DiscoveredLinkedResources", "ParentId", "dbo.DiscoveredResources");
            DropForeignKey("dbo.DiscoveredLinkedResources", "LinkedResourceId", "dbo.DiscoveredResources");
            // The self-reference of DiscoveredResources is dropped here too, as is that of
            // Operations below.
            DropForeignKey("dbo.DiscoveredResources", "DiscoveryRootResourceId", "dbo.DiscoveredResources");
            DropForeignKey("dbo.DiscoveredResources", "DiscoveryJobId", "dbo.DiscoveryJobs");
            DropForeignKey("dbo.DeploymentRequestWorkflows", "DeploymentRequestId", "dbo.DeploymentRequests");
            DropForeignKey("dbo.DeploymentRequests", "DeploymentId", "dbo.Deployments");
            DropForeignKey("dbo.Operations", "DeploymentId", "dbo.Deployments");
            DropForeignKey("dbo.Operations", "ParentOperationId", "dbo.Operations");
            DropForeignKey("dbo.ConnectionPolicies", "ConnectionId", "dbo.PlatformConnections");
            DropForeignKey("dbo.ConnectionDeploymentTemplates", "ConnectionId", "dbo.PlatformConnections");
            DropForeignKey("dbo.ConnectionDeploymentTemplates", "OperationTemplateId", "dbo.OperationsTemplateStore");
            DropForeignKey("dbo.BackupSchedules", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionConnections", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionConnections", "ConnectionId", "dbo.PlatformConnections");
            // An index given as a column array is found by the default name built from its
            // columns; new[] { "ParamSpecId" } on VMTemplateParamSpec means IX_ParamSpecId.
            DropIndex("dbo.VMTemplateParamSpec", new[] { "ParamSpecId" });
            DropIndex("dbo.VMTemplateParamSpec", new[] { "VMTemplateId" });
            DropIndex("dbo.UserGroupUsers", new[] { "GroupId" });
            DropIndex("dbo.UserGroups", new[] { "SubscriptionId" });
            DropIndex("dbo.UsageReportingAuditLog", new[] { "SubscriptionId" });
            DropIndex("dbo.UsageRecordResources", new[] { "UsageRecordId" });
            DropIndex("dbo.UsageRecordProperties", new[] { "UsageRecordId" });
            // Indexes created with a name, such as this one, IX_SettingKey and IX_Identity, are
            // dropped by that name.
            DropIndex("dbo.UsageRecords", "IX_ResourceSubscriptionStartEnd");
            DropIndex("dbo.SubscriptionsPermissions", new[] { "SubscriptionId" });
            DropIndex("dbo.SubscriptionResourceTemplates", new[] { "ResourceTemplateId" });
            DropIndex("dbo.SubscriptionResourceTemplates", new[] { "SubscriptionId" });
            DropIndex("dbo.SubscriptionRequestDefinitions", new[] { "SubscriptionId" });
            DropIndex("dbo.VSphereConnections", new[] { "LicenseId" });
            DropIndex("dbo.SubscriptionHosts", new[] { "VSphereConnectionId" });
            DropIndex("dbo.SubscriptionHosts", new[] { "SubscriptionId" });
            DropIndex("dbo.ResourcePerformanceMetrics", new[] { "ResourceConfigId" });
            DropIndex("dbo.ResourceConfigs", new[] { "ResourceGroupId" });
            DropIndex("dbo.ResourceConfigs", new[] { "SubscriptionId" });
            DropIndex("dbo.RawUsages", new[] { "VMConfigId" });
            DropIndex("dbo.QuotaSettings", new[] { "QuotaId" });
            DropIndex("dbo.Quotas", new[] { "Name" });
            DropIndex("dbo.OperationLogs", new[] { "SubscriptionId" });
            DropIndex("dbo.IpAddressRanges", new[] { "IpAddressPoolId" });
            DropIndex("dbo.IPAddressAllocations", new[] { "IpAddressRangeId" });
            DropIndex("dbo.IPAddressAllocations", new[] { "IpAddress" });
            DropIndex("dbo.UserIdentitySubscriptionRoles", new[] { "SubscriptionId" });
            DropIndex("dbo.UserIdentitySubscriptionRoles", new[] { "RoleId" });
            DropIndex("dbo.UserIdentitySubscriptionRoles", new[] { "UserIdentityId" });
            DropIndex("dbo.Roles", "IX_RoleName");
            DropIndex("dbo.VMRuntimeDevices", new[] { "VMConfigDataId" });
            DropIndex("dbo.VMRuntimes", new[] { "VMConfigDataId" });
            DropIndex("dbo.VMConfigs", new[] { "VMRuntime_VMConfigDataId" });
            DropIndex("dbo.VMConfigs", new[] { "ResourceGroupId" });
            DropIndex("dbo.VMConfigs", new[] { "ComputeInstanceId" });
            DropIndex("dbo.VMConfigs", new[] { "SubscriptionId" });
            DropIndex("dbo.VmConfigTags", new[] { "TagId" });
            DropIndex("dbo.VmConfigTags", new[] { "VmConfigId" });
            DropIndex("dbo.Tags", new[] { "TagName" });
            DropIndex("dbo.Tags", "IX_TagSubscriptionIdTagName");
            DropIndex("dbo.ResourceGroupTags", new[] { "TagId" });
            DropIndex("dbo.ResourceGroupTags", new[] { "ResourceGroupId" });
            DropIndex("dbo.ResourceGroups", "IX_ResourceGroupSubscriptionId");
            DropIndex("dbo.UserIdentityResourceGroupRoles", new[] { "ResourceGroupId" });
            DropIndex("dbo.UserIdentityResourceGroupRoles", new[] { "RoleId" });
            DropIndex("dbo.UserIdentityResourceGroupRoles", new[] { "UserIdentityId" });
            DropIndex("dbo.UserIdentities", "IX_Identity");
            DropIndex("dbo.GlobalDeploymentTemplates", new[] { "OperationTemplateId" });
            DropIndex("dbo.DiscoveredResources", new[] { "DiscoveryRootResourceId" });
            DropIndex("dbo.DiscoveredResources", new[] { "PlatformConnectionType" });
            DropIndex("dbo.DiscoveredResources", new[] { "PlatformConnectionId" });
            DropIndex("dbo.DiscoveredResources", new[] { "SourceUniqueId" });
            DropIndex("dbo.DiscoveredResources", new[] { "DiscoveryJobId" });
            DropIndex("dbo.DiscoveredLinkedResources", new[] { "LinkedResourceId" });
            DropIndex("dbo.DiscoveredLinkedResources", new[] { "ParentId" });
            DropIndex("dbo.DeploymentRequestWorkflows", new[] { "DeploymentRequestId" });
            DropIndex("dbo.Operations", new[] { "ParentOperationId" });
            DropIndex("dbo.Operations", new[] { "DeploymentId" });
            // A two-column index takes the default name IX_ResourceId_ResourceType.
            DropIndex("dbo.Deployments", new[] { "ResourceId", "ResourceType" });
            DropIndex("dbo.DeploymentRequests", new[] { "DeploymentId" });
            DropIndex("dbo.ConnectionPolicies", new[] { "ConnectionId" });
            DropIndex("dbo.ConnectionDeploymentTemplates", new[] { "OperationTemplateId" });
            DropIndex("dbo.ConnectionDeploymentTemplates", new[] { "ConnectionId" });
            DropIndex("dbo.SubscriptionConnections", new[] { "SubscriptionId" });
            DropIndex("dbo.SubscriptionConnections", new[] { "ConnectionId" });
            DropIndex("dbo.BackupSchedules", new[] { "SubscriptionId" });
            DropIndex("dbo.AppSettings", "IX_SettingKey");
            // Same rule: this drop targets IX_AgentId_MachineName.
            DropIndex("dbo.AgentHealths", new[] { "AgentId", "MachineName" });
            // Tables created in Up without any foreign key, such as WorkFlowOperations, VMImages,
            // CallLogs and EmailDispatchQueue, are dropped the same way as the rest.
            DropTable("dbo.WorkFlowOperations");
            DropTable("dbo.VMTemplateParamSpec");
            DropTable("dbo.UITemplateDefs");
            DropTable("dbo.VMImages");
            DropTable("dbo.UserGroupUsers");
            DropTable("dbo.UserGroups");
            DropTable("dbo.UsageReportingAuditLog");
            DropTable("dbo.UsageRecordResources");
            DropTable("dbo.UsageRecordProperties");
            DropTable("dbo.UsageRecords");
            DropTable("dbo.SubscriptionVUsers");
            DropTable("dbo.SubscriptionsPermissions");
            DropTable("dbo.SubscriptionResourceTemplates");
            DropTable("dbo.SubscriptionRequestDefinitions");
            DropTable("dbo.SubscriptionQuotas");
            DropTable("dbo.VSphereConnections");
            DropTable("dbo.SubscriptionHosts");
            DropTable("dbo.ResourceTemplates");
            DropTable("dbo.ResourceStatusChanges");
            DropTable("dbo.ResourcePerformanceMetrics");
            DropTable("dbo.ResourceConfigs");
            DropTable("dbo.ResourceCommands");
            DropTable("dbo.RawUsages");
            DropTable("dbo.QuotaSettings");
            DropTable("dbo.Quotas");
            DropTable("dbo.ParamSpec");
            DropTable("dbo.OperationLogs");
            DropTable("dbo.Licenses");
            DropTable("dbo.IPAddressPools");
            DropTable("dbo.IpAddressRanges");
            DropTable("dbo.IPAddressAllocations");
            DropTable("dbo.UserIdentitySubscriptionRoles");
            DropTable("dbo.Roles");
            DropTable("dbo.VMRuntimeDevices");
            DropTable("dbo.VMRuntimes");
            DropTable("dbo.VMConfigs");
            DropTable("dbo.VmConfigTags");
            DropTable("dbo.Tags");
            DropTable("dbo.ResourceGroupTags");
            DropTable("dbo.ResourceGroups");
            DropTable("dbo.UserIdentityResourceGroupRoles");
            DropTable("dbo.UserIdentities");
            DropTable("dbo.GlobalDeploymentTemplates");
            DropTable("dbo.EmailDispatchQueue");
            DropTable("dbo.DiscoveryJobs");
            DropTable("dbo.DiscoveredResources");
            DropTable("dbo.DiscoveredLinkedResources");
            DropTable("dbo.DeploymentRequestWorkflows");
            DropTable("dbo.Operations");
            DropTable("dbo.Deployments");
            DropTable("dbo.DeploymentRequests");
            DropTable("dbo.ConnectionPolicies");
            DropTable("dbo.OperationsTemplateStore");
            DropTable("dbo.ConnectionDeploymentTemplates");
            DropTable("dbo.ComputeInstances");
            DropTable("dbo.ComputeInstanceGroups");
            DropTable("dbo.CallLogs");
            DropTable("dbo.PlatformConnections");
            DropTable("dbo.SubscriptionConnections");
            DropTable("dbo.Subscriptions");
            DropTable("dbo.BackupSchedules");
            DropTable("dbo.AutomationAssetData");
            DropTable("dbo.AppSettings");
            DropTable("dbo.AgentHealths");
        }
    }
}
