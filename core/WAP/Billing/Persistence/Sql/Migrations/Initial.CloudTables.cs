/*
 * Creates and drops the Cloud schema tables of the Initial migration: channels, the resources
 * billed under plans, billing cycles and a sync log keyed by channel. UpCloudTables and
 * DownCloudTables are private members of the partial Initial class and run only when another
 * member of it calls them. None of these tables declares a foreign key, so rows refer to each
 * other only through plain values such as PlanId or ChannelId, and nothing in the database stops a
 * value that matches no row.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    public sealed partial class Initial : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Queues four CreateTable operations; nothing reaches the database until the migration is
        /// applied.
        /// </summary>
        private void UpCloudTables()
        {
            // Name is required and unique. Domain and AccountName are unique yet nullable, and SQL
            // Server treats NULLs as equal in a unique index, so only one channel may leave each
            // of them empty; a second channel with a null Domain fails to insert. ExternalId and
            // SubscriptionId get plain indexes and may repeat. Margins are Double, while the
            // markup slabs are Decimal(19,10), which holds at most 9 integer digits, i.e. up to
            // 999,999,999.9999999999.
            CreateTable(
                "Cloud.Channels",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ExternalId = c.String(maxLength: 500),
                        Type = c.Int(nullable: false),
                        Name = c.String(nullable: false, maxLength: 128),
                        AccountName = c.String(maxLength: 128),
                        Domain = c.String(maxLength: 128),
                        CloudPassword = c.String(maxLength: 128),
                        SubscriptionId = c.String(maxLength: 128),
                        TenantId = c.Long(nullable: false),
                        Description = c.String(maxLength: 4000),
                        DailyMargin = c.Double(nullable: false),
                        MarkupSlab1 = c.Decimal(nullable: false, precision: 19, scale: 10),
                        MonthlyMargin = c.Double(nullable: false),
                        MarkupSlab2 = c.Decimal(nullable: false, precision: 19, scale: 10),
                        LastSyncTime = c.DateTime(nullable: false),
                        LastModificationTime = c.DateTime(nullable: false),
                        LastBillingStart = c.DateTime(nullable: false),
                        SyncAutoInvoice = c.Boolean(nullable: false),
                        SyncCompletedResources = c.Boolean(nullable: false),
                        BillingSystemBaseUrl = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true, name: "UIX_Name_Channels")
                .Index(t => t.Domain, unique: true, name: "IX_Domain_Channels")
                .Index(t => t.AccountName, unique: true, name: "IX_AccountName_Channels")
                .Index(t => t.ExternalId, name: "IX_ExternalId_Channels")
                .Index(t => t.SubscriptionId, name: "IX_SubscriptionId_Channels");
            
            // The unique index keys on ChannelResourceId first and PlanId second, so a resource id
            // appears at most once per plan even though the index name lists PlanId first. The
            // separate PlanId index serves filters on the plan alone, which the composite index
            // cannot seek on because its leading column is ChannelResourceId.
            CreateTable(
                "Cloud.Resources",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        PlanId = c.Long(nullable: false),
                        MarkupPercentage = c.Double(nullable: false),
                        ChannelResourceId = c.String(nullable: false, maxLength: 128),
                        ChannelDescription = c.String(maxLength: 128),
                        ChannelResourceCategory = c.String(maxLength: 128),
                        ChannelResourceEncodedLocation = c.String(maxLength: 128),
                        ChannelResourceGroup = c.String(maxLength: 128),
                        ChannelSubscriptionId = c.String(maxLength: 128),
                        Quantity = c.Long(nullable: false),
                        UnitType = c.String(maxLength: 4000),
                        ResourceType = c.Int(nullable: false),
                        CostInBillingCurrency = c.Double(nullable: false),
                        CostInLocalCurrency = c.Decimal(nullable: false, precision: 19, scale: 10),
                        CostInUSCurrency = c.Double(nullable: false),
                        CostInIndianCurrency = c.Decimal(nullable: false, precision: 19, scale: 10),
                        ProcurementTimestamp = c.DateTime(nullable: false),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                        IsActive = c.Boolean(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        ActiveMinutes = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.ChannelResourceId, t.PlanId }, unique: true, name: "UIX_PlanId_ChannelResourceId_Resources")
                .Index(t => t.PlanId, name: "IX_PlanId_Resources");
            
            // Cycles are keyed only by the identity Id; Name is required but not unique, so
            // several cycles may share a name, and Status is a bare integer.
            CreateTable(
                "Cloud.BillingCycles",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 128),
                        Description = c.String(maxLength: 400),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                        LastModificationTime = c.DateTime(nullable: false),
                        Status = c.Int(nullable: false),
                        CreatedBy = c.String(),
                        ModifiedBy = c.String(),
                        InvoicePrefix = c.String(maxLength: 20),
                        CurrencyCode = c.String(maxLength: 10),
                    })
                .PrimaryKey(t => t.Id);
            
            // ChannelId is the primary key and not an identity, so the caller supplies it and the
            // table holds at most one row per channel; a second insert for the same channel
            // violates the key, so a later sync must update the existing row.
            CreateTable(
                "Cloud.ChannelSyncLogs",
                c => new
                    {
                        ChannelId = c.Long(nullable: false),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                        LastModificationTime = c.DateTime(nullable: false),
                        Status = c.Int(nullable: false),
                        Message = c.String(),
                        ErrorMessage = c.String(),
                        ErrorDetails = c.String(),
                        CreatedBy = c.String(),
                    })
                .PrimaryKey(t => t.ChannelId);
            
        }
        
        /// <summary>
        /// Every index here has a custom name, so each is dropped by that name before the tables;
        /// with no foreign keys among these tables, the table drops need no particular order.
        /// </summary>
        private void DownCloudTables()
        {
            DropIndex("Cloud.Resources", "IX_PlanId_Resources");
            DropIndex("Cloud.Resources", "UIX_PlanId_ChannelResourceId_Resources");
            DropIndex("Cloud.Channels", "IX_SubscriptionId_Channels");
            DropIndex("Cloud.Channels", "IX_ExternalId_Channels");
            DropIndex("Cloud.Channels", "IX_AccountName_Channels");
            DropIndex("Cloud.Channels", "IX_Domain_Channels");
            DropIndex("Cloud.Channels", "UIX_Name_Channels");
            DropTable("Cloud.ChannelSyncLogs");
            DropTable("Cloud.BillingCycles");
            // Resources is dropped with removedColumnAnnotations naming the annotation carried by
            // its Id column, so the migration pipeline and any SQL generator that handles that
            // annotation see it removed along with the table.
            DropTable("Cloud.Resources",
                removedColumnAnnotations: new Dictionary<string, IDictionary<string, object>>
                {
                    {
                        "Id",
                        new Dictionary<string, object>
                        {
                            { "DynamicFilter_&QUOTNotSharded&QUOT", null },
                        }
                    },
                });
            DropTable("Cloud.Channels");
        }
    }
}
