/*
 * Replaces the non-unique two-column index on the monthly running summary with a unique index that
 * also covers StartTime.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RunningSummaryTable_UniqueIndex_On3Columns : DbMigration
    {
        public override void Up()
        {
            DropIndex("dbo.BillingMonthlyRunningSummary", "IX_SubscriptionId_MeteredResourceId");
            // After this, two rows may share a subscription and pricing data only if their
            // StartTime values differ. Creating the index fails if existing rows already repeat a
            // triple.
            CreateIndex("dbo.BillingMonthlyRunningSummary", new[] { "SubscriptionId", "MeteredResourcePricingDataId", "StartTime" }, unique: true, name: "IX_SubscriptionId_MeteredResourceId_StartTime");
        }
        
        public override void Down()
        {
            DropIndex("dbo.BillingMonthlyRunningSummary", "IX_SubscriptionId_MeteredResourceId_StartTime");
            CreateIndex("dbo.BillingMonthlyRunningSummary", new[] { "SubscriptionId", "MeteredResourcePricingDataId" }, name: "IX_SubscriptionId_MeteredResourceId");
        }
    }
}
