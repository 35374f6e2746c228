/*
 * Adds a plan type to pricing profiles in two forms, an integer and a string, and drops both in
 * reverse order on downgrade.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPlanType_PricingProfileTable : DbMigration
    {
        public override void Up()
        {
            // The column is non-nullable and has no explicit default, so existing rows need a
            // value; the SQL Server generator supplies 0.
            AddColumn("dbo.PricingProfiles", "PlanType", c => c.Int(nullable: false));
            AddColumn("dbo.PricingProfiles", "PlanTypeString", c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            DropColumn("dbo.PricingProfiles", "PlanTypeString");
            DropColumn("dbo.PricingProfiles", "PlanType");
        }
    }
}
