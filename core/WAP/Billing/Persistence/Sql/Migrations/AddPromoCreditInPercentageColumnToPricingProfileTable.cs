/*
 * Adds a PromoCreditInPercentage flag to pricing profiles and drops it on downgrade.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPromoCreditInPercentageColumnToPricingProfileTable : DbMigration
    {
        public override void Up()
        {
            // Existing profiles get false because the column is non-nullable.
            AddColumn("dbo.PricingProfiles", "PromoCreditInPercentage", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.PricingProfiles", "PromoCreditInPercentage");
        }
    }
}
