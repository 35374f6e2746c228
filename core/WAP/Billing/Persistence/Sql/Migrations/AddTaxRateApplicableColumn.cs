/*
 * Adds a required boolean IsStandardTaxRateApplicable column to dbo.PricingProfiles and removes it
 * on rollback.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddTaxRateApplicableColumn : DbMigration
    {
        public override void Up()
        {
            // Because nullable is false, the column can never hold null for any pricing profile.
            AddColumn("dbo.PricingProfiles", "IsStandardTaxRateApplicable", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Dropping the column discards the stored flags, and running Up again does not bring
            // them back.
            DropColumn("dbo.PricingProfiles", "IsStandardTaxRateApplicable");
        }
    }
}
