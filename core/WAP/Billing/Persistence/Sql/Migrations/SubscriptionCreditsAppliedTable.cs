/*
 * Renames the promotion table to its plural name and creates dbo.SubscriptionCreditsApplied, which
 * has the same key, subscription link and credit amount plus a text ExpirationTime. It then
 * extends the promotions table with type, period and audit-time columns and makes its start and
 * end times optional. Down undoes each step in reverse order and ends with the rename back,
 * because its earlier steps address the table by its plural name.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class SubscriptionCreditsAppliedTable : DbMigration
    {
        public override void Up()
        {
            // The rename must run first, because every later change to the promotions table in
            // this method uses the new name dbo.SubscriptionPromotions.
            RenameTable("dbo.SubscriptionPromotion", "SubscriptionPromotions");
            CreateTable(
                "dbo.SubscriptionCreditsApplied",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        Credit = c.Decimal(nullable: false, precision: 18, scale: 2),
                        ExpirationTime = c.String(),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
            AddColumn("dbo.SubscriptionPromotions", "PromotionTypeString", c => c.String(maxLength: 128));
            // PromotionPeriod and the two audit times are required columns, so rows already in the
            // table need a value for them when the columns are added.
            AddColumn("dbo.SubscriptionPromotions", "PromotionPeriod", c => c.Int(nullable: false));
            AddColumn("dbo.SubscriptionPromotions", "CreatedTime", c => c.DateTime(nullable: false));
            AddColumn("dbo.SubscriptionPromotions", "UpdatedTime", c => c.DateTime(nullable: false));
            AlterColumn("dbo.SubscriptionPromotions", "StartTime", c => c.DateTime());
            AlterColumn("dbo.SubscriptionPromotions", "EndTime", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.SubscriptionCreditsApplied", "SubscriptionId", "dbo.Subscriptions");
            DropIndex("dbo.SubscriptionCreditsApplied", new[] { "SubscriptionId" });
            // Making these columns required again cannot succeed while any row still holds a null
            // start or end time.
            AlterColumn("dbo.SubscriptionPromotions", "EndTime", c => c.DateTime(nullable: false));
            AlterColumn("dbo.SubscriptionPromotions", "StartTime", c => c.DateTime(nullable: false));
            DropColumn("dbo.SubscriptionPromotions", "UpdatedTime");
            DropColumn("dbo.SubscriptionPromotions", "CreatedTime");
            DropColumn("dbo.SubscriptionPromotions", "PromotionPeriod");
            DropColumn("dbo.SubscriptionPromotions", "PromotionTypeString");
            DropTable("dbo.SubscriptionCreditsApplied");
            RenameTable("dbo.SubscriptionPromotions", "SubscriptionPromotion");
        }
    }
}
