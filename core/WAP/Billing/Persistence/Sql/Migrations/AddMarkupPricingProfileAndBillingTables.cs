/*
 * Entity Framework migration that gives pricing profiles three markup settings and gives each of
 * the five billing tables, from daily records through the monthly running summary, a pricing
 * profile hierarchy text column and a markup percent column. Up adds thirteen columns and Down
 * removes the same thirteen in reverse order, returning the schema to its state before Up ran.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddMarkupPricingProfileAndBillingTables : DbMigration
    {
        public override void Up()
        {
            // Stored as decimal with precision 18 and scale 2, so a markup is held to two decimal
            // places, for example 12.5 is kept as 12.50.
            AddColumn("dbo.PricingProfiles", "MarkupPercent", c => c.Decimal(nullable: false, precision: 18, scale: 2));
            AddColumn("dbo.PricingProfiles", "ApplyMarkupOnlyToBasePP", c => c.Boolean(nullable: false));
            AddColumn("dbo.PricingProfiles", "IsAggregateBaseMarkups", c => c.Boolean(nullable: false));
            // Unbounded text column left nullable, so billing rows that already exist read null
            // here after the migration.
            AddColumn("dbo.BillingDailyRecords", "PricingProfileHierarchy", c => c.String());
            // Uses the same non-nullable decimal(18,2) shape as the PricingProfiles markup column,
            // and each billing table below repeats this pair.
            AddColumn("dbo.BillingDailyRecords", "MarkupPercent", c => c.Decimal(nullable: false, precision: 18, scale: 2));
            AddColumn("dbo.BillingHourlyRecords", "PricingProfileHierarchy", c => c.String());
            AddColumn("dbo.BillingHourlyRecords", "MarkupPercent", c => c.Decimal(nullable: false, precision: 18, scale: 2));
            AddColumn("dbo.BillingMonthlyRecords", "PricingProfileHierarchy", c => c.String());
            AddColumn("dbo.BillingMonthlyRecords", "MarkupPercent", c => c.Decimal(nullable: false, precision: 18, scale: 2));
            AddColumn("dbo.BillingMonthlyResourceSummaries", "PricingProfileHierarchy", c => c.String());
            AddColumn("dbo.BillingMonthlyResourceSummaries", "MarkupPercent", c => c.Decimal(nullable: false, precision: 18, scale: 2));
            AddColumn("dbo.BillingMonthlyRunningSummary", "PricingProfileHierarchy", c => c.String());
            AddColumn("dbo.BillingMonthlyRunningSummary", "MarkupPercent", c => c.Decimal(nullable: false, precision: 18, scale: 2));
        }
        
        public override void Down()
        {
            // Drops run from the last table Up touched back to PricingProfiles, mirroring Up step
            // for step.
            DropColumn("dbo.BillingMonthlyRunningSummary", "MarkupPercent");
            DropColumn("dbo.BillingMonthlyRunningSummary", "PricingProfileHierarchy");
            DropColumn("dbo.BillingMonthlyResourceSummaries", "MarkupPercent");
            DropColumn("dbo.BillingMonthlyResourceSummaries", "PricingProfileHierarchy");
            DropColumn("dbo.BillingMonthlyRecords", "MarkupPercent");
            DropColumn("dbo.BillingMonthlyRecords", "PricingProfileHierarchy");
            DropColumn("dbo.BillingHourlyRecords", "MarkupPercent");
            DropColumn("dbo.BillingHourlyRecords", "PricingProfileHierarchy");
            DropColumn("dbo.BillingDailyRecords", "MarkupPercent");
            DropColumn("dbo.BillingDailyRecords", "PricingProfileHierarchy");
            DropColumn("dbo.PricingProfiles", "IsAggregateBaseMarkups");
            DropColumn("dbo.PricingProfiles", "ApplyMarkupOnlyToBasePP");
            DropColumn("dbo.PricingProfiles", "MarkupPercent");
        }
    }
}
