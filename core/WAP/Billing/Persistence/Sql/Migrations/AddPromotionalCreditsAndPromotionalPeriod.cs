/*
 * Adds five non-nullable promotion columns when applied: two go to dbo.MeteredResourcePricing and
 * three to dbo.PricingProfiles. It drops the same five when rolled back.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPromotionalCreditsAndPromotionalPeriod : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MeteredResourcePricing", "PromoUnitCredits", c => c.Double(nullable: false));
            AddColumn("dbo.MeteredResourcePricing", "PromoPeriod", c => c.Double(nullable: false));
            // Precision 18 and scale 2 keep two decimal digits and 16 before the point, so the
            // largest credit it holds is 9999999999999999.99.
            AddColumn("dbo.PricingProfiles", "PromoCredit", c => c.Decimal(nullable: false, precision: 18, scale: 2));
            AddColumn("dbo.PricingProfiles", "PromoPercent", c => c.Double(nullable: false));
            AddColumn("dbo.PricingProfiles", "PromoPeriod", c => c.Double(nullable: false));
        }
        
        public override void Down()
        {
            // Drops run in the reverse order of Up.
            DropColumn("dbo.PricingProfiles", "PromoPeriod");
            DropColumn("dbo.PricingProfiles", "PromoPercent");
            DropColumn("dbo.PricingProfiles", "PromoCredit");
            DropColumn("dbo.MeteredResourcePricing", "PromoPeriod");
            DropColumn("dbo.MeteredResourcePricing", "PromoUnitCredits");
        }
    }
}
