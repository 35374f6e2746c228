/*
 * Replaces the QuotaId column on Subscriptions with a new SubscriptionQuotas table keyed by an
 * identity Id, where each row pairs a string QuotaId with a required ResourceConfigId; Down
 * restores the column and drops the table.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSubscriptionQuotasTable : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.SubscriptionQuotas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        QuotaId = c.String(),
                        ResourceConfigId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Existing QuotaId values are not copied into the new table, so they are lost when
            // this column is dropped.
            DropColumn("dbo.Subscriptions", "QuotaId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Subscriptions", "QuotaId", c => c.Int(nullable: false));
            DropTable("dbo.SubscriptionQuotas");
        }
    }
}
