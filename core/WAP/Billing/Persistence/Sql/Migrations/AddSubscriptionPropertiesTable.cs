/*
 * Creates a key/value property table linked to subscriptions and adds a promo-period flag to
 * pricing profiles. Down removes the foreign key and index before dropping the table.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSubscriptionPropertiesTable : DbMigration
    {
        public override void Up()
        {
            // Each row holds one key and value for one subscription. SubscriptionId is required
            // and 128 characters long so that it can reference dbo.Subscriptions, and it is
            // indexed for lookups by subscription.
            CreateTable(
                "dbo.SubscriptionProperties",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        PropertyKey = c.String(),
                        PropertyValue = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
            // The explicit false default lets existing profile rows meet the non-nullable
            // constraint.
            AddColumn("dbo.PricingProfiles", "IsMonthlyPromoPeriod", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.SubscriptionProperties", "SubscriptionId", "dbo.Subscriptions");
            DropIndex("dbo.SubscriptionProperties", new[] { "SubscriptionId" });
            DropColumn("dbo.PricingProfiles", "IsMonthlyPromoPeriod");
            DropTable("dbo.SubscriptionProperties");
        }
    }
}
