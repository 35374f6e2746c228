/*
 * Adds a required double CatalogSequenceNumber column to dbo.PricingProfiles, removed again by
 * Down.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PricingProfilesTable_AddCatalogSequenceNumberColumn : DbMigration
    {
        public override void Up()
        {
            // The column is a double rather than an integer, so sequence values can hold
            // fractions.
            AddColumn("dbo.PricingProfiles", "CatalogSequenceNumber", c => c.Double(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.PricingProfiles", "CatalogSequenceNumber");
        }
    }
}
