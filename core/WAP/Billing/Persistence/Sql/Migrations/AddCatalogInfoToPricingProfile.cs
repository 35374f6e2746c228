/*
 * Adds three nullable string columns to the pricing profiles table on upgrade and drops them on
 * downgrade.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCatalogInfoToPricingProfile : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.PricingProfiles", "CatalogName", c => c.String(maxLength: 128));
            AddColumn("dbo.PricingProfiles", "CatalogAmount", c => c.String(maxLength: 128));
            // No maxLength is given, so Advertisement becomes an unbounded string column, unlike
            // the two 128-character catalog columns above.
            AddColumn("dbo.PricingProfiles", "Advertisement", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.PricingProfiles", "Advertisement");
            DropColumn("dbo.PricingProfiles", "CatalogAmount");
            DropColumn("dbo.PricingProfiles", "CatalogName");
        }
    }
}
