/*
 * Adds a PromotionTypeString text column of up to 128 characters to dbo.PricingProfiles on
 * upgrade, and drops it again on downgrade, discarding its values.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPromotionTypeColumnToPricingProfile : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.PricingProfiles", "PromotionTypeString", c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            DropColumn("dbo.PricingProfiles", "PromotionTypeString");
        }
    }
}
