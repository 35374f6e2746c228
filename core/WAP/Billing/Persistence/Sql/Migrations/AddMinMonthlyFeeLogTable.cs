/*
 * Creates a log table of minimum-monthly-fee records, each tied to a pricing profile and a
 * subscription, and adds a flag column to pricing profiles. Down removes both again.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddMinMonthlyFeeLogTable : DbMigration
    {
        public override void Up()
        {
            // Every column except StartEvent and Status is non-nullable, and both fee amounts are
            // decimal(18,2), so they keep two digits after the point. Deleting a pricing profile
            // also deletes its log rows. The subscription key has no cascade, so a subscription
            // that still has log rows cannot be deleted.
            CreateTable(
                "dbo.SubscriptionMinimumMonthlyFeeLog",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        StartEvent = c.String(maxLength: 128),
                        EventProviderId = c.Int(nullable: false),
                        Status = c.String(maxLength: 128),
                        SubscriptionActivationTime = c.DateTime(nullable: false),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                        MinimumMonthlyFee = c.Decimal(nullable: false, precision: 18, scale: 2),
                        ReconProfilingApplicable = c.Boolean(nullable: false),
                        HistoryRevised = c.Boolean(nullable: false),
                        RevisionDate = c.DateTime(nullable: false),
                        CreationDate = c.DateTime(nullable: false),
                        ModificationDate = c.DateTime(nullable: false),
                        ChargedAmount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PricingProfileId = c.Int(nullable: false),
                        SubscriptionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PricingProfiles", t => t.PricingProfileId, cascadeDelete: true)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.PricingProfileId)
                .Index(t => t.SubscriptionId);
            
            // This adds a non-nullable bit column to a table that may already hold rows, so EF6's
            // SQL Server generator gives those rows a default of false.
            AddColumn("dbo.PricingProfiles", "IsMinimumMonthlyFeeApplicable", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Undoes Up in reverse order: the foreign keys and indexes go first, then the added
            // column, then the table.
            DropForeignKey("dbo.SubscriptionMinimumMonthlyFeeLog", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionMinimumMonthlyFeeLog", "PricingProfileId", "dbo.PricingProfiles");
            DropIndex("dbo.SubscriptionMinimumMonthlyFeeLog", new[] { "SubscriptionId" });
            DropIndex("dbo.SubscriptionMinimumMonthlyFeeLog", new[] { "PricingProfileId" });
            DropColumn("dbo.PricingProfiles", "IsMinimumMonthlyFeeApplicable");
            DropTable("dbo.SubscriptionMinimumMonthlyFeeLog");
        }
    }
}
