/*
 * Creates the dbo.SubscriptionPromotion table, where each row holds a credit amount and a required
 * start and end time linked to a subscription, and adds a required LastUpdatedTime column to
 * dbo.SubscriptionProperties; Down reverses both changes.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSubscriptionPromotionTable : DbMigration
    {
        public override void Up()
        {
            // SubscriptionId is not marked nullable: false, so a promotion row may exist without a
            // subscription, and the index supports lookups by subscription.
            CreateTable(
                "dbo.SubscriptionPromotion",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        Credit = c.Decimal(nullable: false, precision: 18, scale: 2),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
            AddColumn("dbo.SubscriptionProperties", "LastUpdatedTime", c => c.DateTime(nullable: false));
        }
        
        public override void Down()
        {
            // The foreign key and its index are removed before DropTable runs, so nothing still
            // depends on the table when it is dropped.
            DropForeignKey("dbo.SubscriptionPromotion", "SubscriptionId", "dbo.Subscriptions");
            DropIndex("dbo.SubscriptionPromotion", new[] { "SubscriptionId" });
            DropColumn("dbo.SubscriptionProperties", "LastUpdatedTime");
            DropTable("dbo.SubscriptionPromotion");
        }
    }
}
