/*
 * Adds a MinimumMonthlyFee price to metered resource pricing. Each of three monthly billing tables
 * gets a UsageCost amount and an IsMinimumMonthlyFeeApplied flag. Down drops all seven columns in
 * the reverse order of Up.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddMinimumMonthlyFeeInMRPTable : DbMigration
    {
        public override void Up()
        {
            // Precision 19 with scale 10 leaves 9 integer digits, fewer than the 12 of the
            // UsageCost columns below, so a fee above 999999999.9999999999 cannot be stored.
            AddColumn("dbo.MeteredResourcePricing", "MinimumMonthlyFee", c => c.Decimal(nullable: false, precision: 19, scale: 10, defaultValue: 0));
            // Every column added here is non-nullable with a default, so rows already in these
            // tables get 0 or false and the schema change does not fail.
            AddColumn("dbo.BillingMonthlyRecords", "UsageCost", c => c.Decimal(nullable: false, precision: 22, scale: 10, defaultValue: 0));
            AddColumn("dbo.BillingMonthlyRecords", "IsMinimumMonthlyFeeApplied", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.BillingMonthlyResourceSummaries", "UsageCost", c => c.Decimal(nullable: false, precision: 22, scale: 10, defaultValue: 0));
            AddColumn("dbo.BillingMonthlyResourceSummaries", "IsMinimumMonthlyFeeApplied", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.BillingMonthlyRunningSummary", "UsageCost", c => c.Decimal(nullable: false, precision: 22, scale: 10, defaultValue: 0));
            AddColumn("dbo.BillingMonthlyRunningSummary", "IsMinimumMonthlyFeeApplied", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.BillingMonthlyRunningSummary", "IsMinimumMonthlyFeeApplied");
            DropColumn("dbo.BillingMonthlyRunningSummary", "UsageCost");
            DropColumn("dbo.BillingMonthlyResourceSummaries", "IsMinimumMonthlyFeeApplied");
            DropColumn("dbo.BillingMonthlyResourceSummaries", "UsageCost");
            DropColumn("dbo.BillingMonthlyRecords", "IsMinimumMonthlyFeeApplied");
            DropColumn("dbo.BillingMonthlyRecords", "UsageCost");
            DropColumn("dbo.MeteredResourcePricing", "MinimumMonthlyFee");
        }
    }
}
