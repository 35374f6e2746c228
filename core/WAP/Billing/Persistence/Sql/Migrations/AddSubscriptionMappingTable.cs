/*
 * Creates a table that pairs a first-version subscription id with a second-version id, and drops
 * it on rollback.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSubscriptionMappingTable : DbMigration
    {
        public override void Up()
        {
            // SubscriptionIdV1 is required while SubscriptionIdV2 may be null, so a row can exist
            // before its counterpart is known.
            CreateTable(
                "dbo.SubscriptionMapper",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionIdV1 = c.String(nullable: false),
                        SubscriptionIdV2 = c.String(),
                    })
                .PrimaryKey(t => t.Id);
        }
        
        public override void Down()
        {
            DropTable("dbo.SubscriptionMapper");
        }
    }
}
