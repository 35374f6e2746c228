/*
 * Adds three Entity Framework 6 tables for resource credits, for allocations, definitions and
 * operations, and removes them again. The other half of this partial class supplies the migration
 * Id and the stored Target model. The migrations runner calls Up when applying this step and Down
 * when rolling it back. The tables share no foreign keys; they are tied together only by their
 * SubscriptionId columns, which each table indexes.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddResourceCreditsTables : DbMigration
    {
        /// <summary>
        /// Creates each table with an identity bigint primary key, then adds its indexes in the
        /// same fluent chain.
        /// </summary>
        public override void Up()
        {
            // SubscriptionId is capped at 128 characters, so as nvarchar(128) its index key takes
            // 256 bytes. The two amount columns use precision 19 and scale 10, which leaves 9
            // digits before the decimal point.
            CreateTable(
                "dbo.ResourceCreditAllocations",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        AllocationAudit = c.Long(nullable: false),
                        CreditAmount = c.Int(nullable: false),
                        CreditType = c.String(),
                        CpuSecondsAmount = c.Decimal(nullable: false, precision: 19, scale: 10),
                        MibiByteSecondsAmount = c.Decimal(nullable: false, precision: 19, scale: 10),
                        StartDate = c.DateTime(nullable: false),
                        EndDate = c.DateTime(nullable: false),
                        EventId = c.String(maxLength: 200),
                        EventDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId)
                .Index(t => t.CreditType)
                .Index(t => t.StartDate, name: "IX_StartTime")
                .Index(t => t.EndDate);
            
            // The composite index on SubscriptionId and MeteredResourcePricingName spans two
            // 128-character columns, 512 bytes in total. StartDate and EndDate may be null here,
            // unlike in the allocations table. The StartDate index has the same explicit name as
            // in the allocations table; SQL Server scopes index names to their table, so the two
            // do not clash.
            CreateTable(
                "dbo.ResourceCreditDefinitions",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        ResourceCreditDefinitionName = c.String(),
                        CreditFrequency = c.String(),
                        MeteredResourcePricingName = c.String(maxLength: 128),
                        PurchasedAmount = c.Int(nullable: false),
                        CreditType = c.String(),
                        MibiByteHoursPerUnit = c.Int(nullable: false),
                        Description = c.String(),
                        AllowablePlanSkus = c.String(maxLength: 4000),
                        AllowedBillingCycles = c.Decimal(nullable: false, precision: 19, scale: 10),
                        StartDate = c.DateTime(),
                        EndDate = c.DateTime(),
                        EventId = c.String(maxLength: 200),
                        EventDate = c.DateTime(nullable: false),
                        LastAllocationEventId = c.String(maxLength: 200),
                        LastAllocationDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId)
                .Index(t => new { t.SubscriptionId, t.MeteredResourcePricingName })
                .Index(t => t.CreditFrequency)
                .Index(t => t.StartDate, name: "IX_StartTime")
                .Index(t => t.EndDate);
            
            // These amounts use precision 18 and scale 2, coarser than the 19 and 10 used for
            // allocations. A value with more than two decimal places is rounded when stored.
            CreateTable(
                "dbo.ResourceCreditOperations",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        AllocationAudit = c.Long(nullable: false),
                        OperationEventId = c.Long(nullable: false),
                        OperationType = c.String(),
                        CpuSecondsAmount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        MibiByteSecondsAmount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        EventDate = c.DateTime(nullable: false),
                        ReferenceNumber = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId);
            
        }
        
        /// <summary>
        /// Reverses Up, removing each table's indexes before the table itself.
        /// </summary>
        public override void Down()
        {
            // Passing column names lets Entity Framework derive the default index name, such as
            // IX_SubscriptionId.
            DropIndex("dbo.ResourceCreditOperations", new[] { "SubscriptionId" });
            DropIndex("dbo.ResourceCreditDefinitions", new[] { "EndDate" });
            // The StartDate index was created under an explicit name, so it must be dropped by
            // that name. The derived default would have been IX_StartDate.
            DropIndex("dbo.ResourceCreditDefinitions", "IX_StartTime");
            DropIndex("dbo.ResourceCreditDefinitions", new[] { "CreditFrequency" });
            DropIndex("dbo.ResourceCreditDefinitions", new[] { "SubscriptionId", "MeteredResourcePricingName" });
            DropIndex("dbo.ResourceCreditDefinitions", new[] { "SubscriptionId" });
            DropIndex("dbo.ResourceCreditAllocations", new[] { "EndDate" });
            DropIndex("dbo.ResourceCreditAllocations", "IX_StartTime");
            DropIndex("dbo.ResourceCreditAllocations", new[] { "CreditType" });
            DropIndex("dbo.ResourceCreditAllocations", new[] { "SubscriptionId" });
            // Tables are dropped in the reverse of their creation order; since no foreign keys
            // link them, no constraint forces this order.
            DropTable("dbo.ResourceCreditOperations");
            DropTable("dbo.ResourceCreditDefinitions");
            DropTable("dbo.ResourceCreditAllocations");
        }
    }
}
