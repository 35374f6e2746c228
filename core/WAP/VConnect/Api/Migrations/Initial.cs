/*
 * Builds the database schema that the API's Entity Framework 6 model maps onto, through Up, the
 * one migration method defined here. Every CreateTable call names a table and its columns, then
 * chains builders for the primary key, foreign keys and indexes. The tables fall into groups: call
 * logging; vCenter connections with their licenses, templates and host totals; virtual machines
 * with their runtime state and raw usage samples; subscriptions and their users; and usage records
 * with key/value detail rows. Foreign keys tie these groups together, and several of them cascade
 * deletes down to dependent rows.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations {
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    public sealed partial class Initial : DbMigration, IMigrationMetadata {
        /// <summary>
        /// Entity Framework creates any column declared without nullable: false as nullable. A
        /// string column declared without maxLength becomes nvarchar(max). SQL Server cannot use
        /// nvarchar(max) as an index key, so string columns that are indexed or used as keys below
        /// carry maxLength: 128.
        /// </summary>
        public override void Up() {
            // Holds one row for each logged call, with its parameters, return value and exception
            // as text. It has no foreign keys, so rows stay when the users or resources they name
            // are deleted. Success and RequestTime are the only required non-key columns.
            CreateTable(
                "dbo.CallLogs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ClassName = c.String(),
                        MethodName = c.String(),
                        Parameters = c.String(),
                        User = c.String(),
                        Resource = c.String(),
                        Exception = c.String(),
                        ReturnValue = c.String(),
                        CorrelationId = c.String(),
                        Success = c.Boolean(nullable: false),
                        RequestTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // ComputeName and ObjId are both required, so an insert without either one fails.
            // Deleting an instance cascades to the VMConfigs rows that reference it, and through
            // them to their RawUsages rows.
            CreateTable(
                "dbo.ComputeInstances",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ComputeName = c.String(nullable: false),
                        ObjId = c.String(nullable: false),
                        Name = c.String(),
                        VMCount = c.Int(nullable: false),
                        VMMemoryMB = c.Long(nullable: false),
                        Disabled = c.Boolean(nullable: false),
                        Created = c.DateTime(nullable: false),
                        Modified = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // LicenseId is required and references Licenses without cascade delete. A license
            // still referenced by any connection therefore cannot be deleted. Deleting a
            // connection removes its VMConfigs, SubscriptionHosts and VMTemplateDefs rows through
            // their cascading keys. Port, sync versions and host count are nullable, so rows may
            // omit them.
            CreateTable(
                "dbo.VSphereConnections",
                c => new
                    {
                        VSphereConnectionId = c.Int(nullable: false, identity: true),
                        ConnectionId = c.String(),
                        VCenterAddress = c.String(),
                        VCenterUserName = c.String(),
                        VCenterUserPassword = c.String(),
                        UseEncryptedConnection = c.Boolean(nullable: false),
                        IsCustomizationSpecRequired = c.Boolean(nullable: false),
                        IsAgentUpdateRequired = c.Boolean(nullable: false),
                        IsCorrupted = c.Boolean(nullable: false),
                        EntitlementSyncAt = c.DateTime(nullable: false),
                        InventorySyncAt = c.DateTime(nullable: false),
                        VCenterDatacenterName = c.String(),
                        VCenterPort = c.Int(),
                        SyncVersion = c.Long(),
                        UpgradePointVersion = c.Long(),
                        VCenterResourcePoolName = c.String(),
                        HostCount = c.Int(),
                        RdxIPAddress = c.String(),
                        RdxHostName = c.String(),
                        LicenseId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.VSphereConnectionId)
                .ForeignKey("dbo.Licenses", t => t.LicenseId)
                .Index(t => t.LicenseId);
            
            // Each license row carries its limits (VMs, hosts, hypervisors) and its validity
            // window. EffectiveFrom and EffectiveTo are both required, so a row always has both
            // ends of that window.
            CreateTable(
                "dbo.Licenses",
                c => new
                    {
                        LicenseId = c.Int(nullable: false, identity: true),
                        UUID = c.String(),
                        EffectiveFrom = c.DateTime(nullable: false),
                        LicenseKey = c.String(),
                        LicenseType = c.String(),
                        IsExpired = c.Boolean(nullable: false),
                        NumberOfVms = c.Int(nullable: false),
                        NumberOfHosts = c.Int(nullable: false),
                        LicensedTo = c.String(),
                        ContactEmail = c.String(),
                        Signature = c.String(),
                        Remarks = c.String(),
                        EffectiveTo = c.DateTime(nullable: false),
                        NumberOfHypervisors = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.LicenseId);
            
            // Id is a 64-bit identity, unlike the 32-bit Id of most other tables. Each row is one
            // usage sample for one VMConfigs row, and it is deleted with that row through the
            // cascade. RegistrationTime is the only nullable date.
            CreateTable(
                "dbo.RawUsages",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        VMConfigId = c.Int(nullable: false),
                        CallerCorrelationId = c.String(),
                        NumberOfVMs = c.Int(nullable: false),
                        TotalVMMemoryInMB = c.Int(nullable: false),
                        TotalVMStorageInMB = c.Long(nullable: false),
                        TotalVMCores = c.Long(nullable: false),
                        Version = c.Long(nullable: false),
                        Timestamp = c.DateTime(nullable: false),
                        RegistrationTime = c.DateTime(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.VMConfigs", t => t.VMConfigId, cascadeDelete: true)
                .Index(t => t.VMConfigId);
            
            // A VM row must reference both a compute instance and a vCenter connection, and
            // deleting either one removes it. SubscriptionId is indexed but has no foreign key, so
            // it may hold a value absent from Subscriptions. VMRuntime_VMConfigDataId is an
            // optional link to VMRuntimes. TimeStamp is a rowversion that Entity Framework checks
            // as a concurrency token, so an update from a stale read fails.
            CreateTable(
                "dbo.VMConfigs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        Name = c.String(),
                        VMRuntime_VMConfigDataId = c.Int(),
                        MoRef = c.String(),
                        ComputeInstanceId = c.Int(nullable: false),
                        Created = c.DateTime(nullable: false),
                        Modified = c.DateTime(nullable: false),
                        LastSyncTime = c.DateTime(nullable: false),
                        UUID = c.String(),
                        VSphereConnectionId = c.Int(nullable: false),
                        MemorySizeMB = c.Int(nullable: false),
                        StorageSizeMB = c.Int(nullable: false),
                        NumberOfCores = c.Int(nullable: false),
                        NumberOfDisks = c.Int(nullable: false),
                        VmGuestInfoHostName = c.String(),
                        VmGuestInfoIpAddress = c.String(),
                        VmGuestInfoMacAddress = c.String(),
                        VmGuestInfoOsFullName = c.String(),
                        TimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        PowerState = c.Int(),
                        GuestOsId = c.String(),
                        DiskSizeMB = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ComputeInstances", t => t.ComputeInstanceId, cascadeDelete: true)
                .ForeignKey("dbo.VSphereConnections", t => t.VSphereConnectionId, cascadeDelete: true)
                .ForeignKey("dbo.VMRuntimes", t => t.VMRuntime_VMConfigDataId)
                .Index(t => t.SubscriptionId)
                .Index(t => t.VSphereConnectionId)
                .Index(t => t.ComputeInstanceId)
                .Index(t => t.VMRuntime_VMConfigDataId);
            
            // VMConfigDataId is both the primary key and a foreign key to VMConfigs, and it is not
            // an identity. Each runtime row therefore takes the Id of an existing VM, giving at
            // most one runtime per VM. This key does not cascade, so a VM that still has a runtime
            // row cannot be deleted.
            CreateTable(
                "dbo.VMRuntimes",
                c => new
                    {
                        VMConfigDataId = c.Int(nullable: false),
                        Version = c.Int(nullable: false),
                        IsHostAllowPowerOnOperations = c.Boolean(nullable: false),
                        ImageUrl = c.String(),
                        PowerState = c.Int(nullable: false),
                        LastOperationStartTimeSeconds = c.Long(nullable: false),
                        LastOperationEndTimeSeconds = c.Long(nullable: false),
                        ConnectionState = c.Int(nullable: false),
                        HostName = c.String(),
                        IsRunning = c.Boolean(nullable: false),
                        IsSuspended = c.Boolean(nullable: false),
                        LastOperationProgressPercent = c.Int(nullable: false),
                        LastOperationName = c.String(),
                        LastOperationResult = c.String(),
                        LastOperationMessage = c.String(),
                        LastOperationErrorCode = c.String(),
                        LastOperationTaskId = c.String(),
                        LastOperationUser = c.String(),
                        LastOperationRetryCount = c.Int(nullable: false),
                        LastOperationTimeStamp = c.DateTime(nullable: false),
                        LastOperationClientToken = c.String(),
                        LastOperationCallerCorrelationId = c.String(),
                    })
                .PrimaryKey(t => t.VMConfigDataId)
                .ForeignKey("dbo.VMConfigs", t => t.VMConfigDataId)
                .Index(t => t.VMConfigDataId);
            
            // Stores memory and CPU totals for one subscription on one vCenter connection. Both
            // keys cascade, so deleting either the subscription or the connection removes the row.
            // Nothing here stops duplicate rows for the same pair.
            CreateTable(
                "dbo.SubscriptionHosts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        VSphereConnectionId = c.Int(nullable: false),
                        TotalMemoryInMB = c.Long(nullable: false),
                        TotalCpuCores = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.VSphereConnections", t => t.VSphereConnectionId, cascadeDelete: true)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId, cascadeDelete: true)
                .Index(t => t.SubscriptionId)
                .Index(t => t.VSphereConnectionId);
            
            // The primary key is a string of at most 128 characters. SubscriptionHosts and
            // VMConfigs declare their SubscriptionId columns with the same maximum length.
            // Deleting a subscription cascades only to SubscriptionHosts.
            CreateTable(
                "dbo.Subscriptions",
                c => new
                    {
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        AttributesJson = c.String(),
                        AutoAssignNumber = c.Int(nullable: false),
                        CorrelationIdLogLevel = c.Int(nullable: false),
                        SubscriptionName = c.String(),
                        AccountAdminId = c.String(),
                        PlanId = c.String(),
                        NumberOfVms = c.Int(nullable: false),
                        MaxVMsQuota = c.Long(nullable: false),
                        MaxMemoryGbQuota = c.Int(nullable: false),
                        NumberOfHosts = c.Int(nullable: false),
                        UsageDataCollectionEnabled = c.Boolean(nullable: false),
                        AccountCreatedTime = c.DateTime(nullable: false),
                        AccountModifiedTime = c.DateTime(nullable: false),
                        LastLogin = c.DateTime(nullable: false),
                        LastSyncTime = c.DateTime(nullable: false),
                        AccountLocked = c.Boolean(nullable: false),
                        ChargeUsageFromSubscription = c.Int(nullable: false),
                        Notes = c.String(),
                    })
                .PrimaryKey(t => t.SubscriptionId);
            
            // SubscriptionId has no foreign key or index here, so rows are not removed with their
            // subscription, and looking them up by subscription scans the table.
            CreateTable(
                "dbo.SubscriptionVUsers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(),
                        VUserIndex = c.String(),
                        VUserName = c.String(),
                        VMempoolAccoutNum = c.String(),
                        IsActive = c.Boolean(nullable: false),
                        TimeStamp = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // The unique index allows at most one record for each resource, subscription, start
            // time and end time. Inserting the same period again fails. SQL Server treats NULLs as
            // equal in a unique index, so two records with a null ResourceId and otherwise
            // matching values also conflict.
            CreateTable(
                "dbo.UsageRecords",
                c => new
                    {
                        EventId = c.Long(nullable: false, identity: true),
                        ResourceId = c.String(maxLength: 128),
                        SubscriptionId = c.String(maxLength: 128),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                        ValidationStatus = c.String(),
                        ClientToken = c.String(maxLength: 128),
                    })
                .PrimaryKey(t => t.EventId)
                .Index(t => new { t.ResourceId, t.SubscriptionId, t.StartTime, t.EndTime }, unique: true, name: "IX_ResourceSubscriptionStartEnd");
            
            // The composite key lets each property Key appear at most once per usage record.
            // Because the key starts with Key, the separate UsageRecordId index is what serves
            // lookups and cascade deletes by record.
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
            
            // Uses the same layout and rules as UsageRecordProperties: one Value per Key per
            // record, removed with the record through the cascade.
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
            
            // Each template belongs to one vCenter connection and is deleted with it. MemorySizeMB
            // is stored as an integer, while StorageSizeMB is stored as free text.
            CreateTable(
                "dbo.VMTemplateDefs",
                c => new
                    {
                        VMTemplateId = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        Platform = c.String(),
                        DistributionId = c.String(),
                        HasChanges = c.Boolean(nullable: false),
                        MemorySizeMB = c.Int(nullable: false),
                        StorageSizeMB = c.String(),
                        VSphereConnectionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.VMTemplateId)
                .ForeignKey("dbo.VSphereConnections", t => t.VSphereConnectionId, cascadeDelete: true)
                .Index(t => t.VSphereConnectionId);
            
        }
    }
}
