/*
 * An Entity Framework migration that adds two SQL tables, one for billing events and one for
 * deployment triggers. Up creates both tables and four lookup indexes on the events table, and
 * Down undoes that work in reverse order.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddBillingEventsAndDeploymentTriggersTable : DbMigration
    {
        /// <summary>
        /// Applies the migration by creating the events table first and the triggers table second.
        /// </summary>
        public override void Up()
        {
            // EventId is a database-generated identity key. Each of the four indexes covers a
            // single column. ResourceName has no maximum length, so it is not indexed.
            CreateTable(
                "dbo.BillingEvents",
                c => new
                    {
                        EventId = c.Long(nullable: false, identity: true),
                        RequestActivityId = c.String(maxLength: 128),
                        SubscriptionId = c.String(maxLength: 128),
                        ProviderName = c.String(maxLength: 128),
                        ProviderVersion = c.String(maxLength: 128),
                        ProviderEvent = c.Int(nullable: false),
                        ResourceType = c.String(maxLength: 128),
                        ResourceOrder = c.Int(nullable: false),
                        ResourceName = c.String(),
                        ResourceDescription = c.String(maxLength: 4000),
                        ResourceId = c.String(maxLength: 100),
                        StartTimeUtc = c.DateTime(nullable: false),
                        EndTimeUtc = c.DateTime(),
                        ErrorCode = c.String(maxLength: 100),
                        ErrorDescription = c.String(maxLength: 1000),
                    })
                .PrimaryKey(t => t.EventId)
                .Index(t => t.SubscriptionId)
                .Index(t => t.ProviderName)
                .Index(t => t.ResourceType)
                .Index(t => t.ResourceId);
            
            // BillingEventId and DeploymentId are plain non-null long columns, and no foreign key
            // or index is declared for them here.
            CreateTable(
                "dbo.DeploymentTriggers",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        DeploymentId = c.Long(nullable: false),
                        BillingEventId = c.Long(nullable: false),
                        ResourceType = c.String(maxLength: 100),
                        CreatedAt = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        /// <summary>
        /// Reverts Up by removing the indexes first and then the tables.
        /// </summary>
        public override void Down()
        {
            DropIndex("dbo.BillingEvents", new[] { "ResourceId" });
            DropIndex("dbo.BillingEvents", new[] { "ResourceType" });
            DropIndex("dbo.BillingEvents", new[] { "ProviderName" });
            DropIndex("dbo.BillingEvents", new[] { "SubscriptionId" });
            // The triggers table is dropped first, the reverse of the order in which Up created
            // the tables.
            DropTable("dbo.DeploymentTriggers");
            DropTable("dbo.BillingEvents");
        }
    }
}
