/*
 * Reverts the initial billing schema migration by removing its constraints, indexes and tables in
 * an order SQL Server accepts. The partial Initial class pairs this Down with its migration
 * metadata, whose Id names the step Entity Framework rolls back. Removal runs from dependents
 * outward: foreign keys first, then indexes, then tables, and finally four helper methods for
 * further table groups.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        public override void Down()
        {
            // Foreign keys go first because a table still referenced by a constraint cannot be
            // dropped; for example, PricingProfiles is referenced from Subscriptions until this
            // call.
            DropForeignKey("dbo.Subscriptions", "PricingProfileId", "dbo.PricingProfiles");
            DropForeignKey("dbo.MeteredResourcePricing", "PricingProfileId", "dbo.PricingProfiles");
            DropForeignKey("dbo.SubscriptionAddOnReferences", "SubscriptionID", "dbo.BillingSubscriptions");
            DropForeignKey("dbo.BillingInvoiceSendInfos", "InvoiceId", "dbo.BillingInvoices");
            // The column-array overload derives the index name by convention, so new[] {
            // "PricingProfileId" } targets IX_PricingProfileId; the string overloads below pass
            // explicit names, such as the composite IX_SubscriptionId_MeteredResourceId.
            DropIndex("dbo.Subscriptions", new[] { "PricingProfileId" });
            DropIndex("dbo.RawUsageRecords", new[] { "SubscriptionId" });
            DropIndex("dbo.NotificationEvents", "IX_SubscriptionId");
            DropIndex("dbo.MeteredResourcePricing", new[] { "PricingProfileId" });
            DropIndex("dbo.SubscriptionAddOnReferences", new[] { "SubscriptionID" });
            DropIndex("dbo.BillingMonthlyRunningSummary", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.BillingMonthlyResourceSummaries", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.BillingMonthlyRecords", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.BillingInvoiceSendInfos", new[] { "InvoiceId" });
            DropIndex("dbo.BillingInvoices", new[] { "SubscriptionId" });
            DropIndex("dbo.BillingHourlyRecords", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.BillingDailyRecords", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.AppSettings", "IX_SettingKey");
            DropIndex("dbo.AlertRules", new[] { "NextCheck" });
            DropIndex("dbo.AlertRules", "IX_SubscriptionId");
            // Tables drop only after their keys and indexes are gone, which is why Subscriptions
            // can precede PricingProfiles here without a constraint error.
            DropTable("dbo.Subscriptions");
            DropTable("dbo.UsageProcessingStates");
            DropTable("dbo.RawUsageRecords");
            DropTable("dbo.NotificationEvents");
            DropTable("dbo.PricingProfiles");
            DropTable("dbo.MeteredResourcePricing");
            DropTable("dbo.MasterSlaveDetails");
            DropTable("dbo.EmailDispatchQueue");
            DropTable("dbo.SubscriptionAddOnReferences");
            DropTable("dbo.BillingSubscriptions");
            DropTable("dbo.BillingMonthlyRunningSummary");
            DropTable("dbo.BillingMonthlyResourceSummaries");
            DropTable("dbo.BillingMonthlyRecords");
            DropTable("dbo.BillingInvoiceSendInfos");
            DropTable("dbo.BillingInvoices");
            DropTable("dbo.BillingHourlyRecords");
            DropTable("dbo.BillingDailyRecords");
            DropTable("dbo.AppSettings");
            DropTable("dbo.AlertRules");
            // The helper calls run last, after every table above has been dropped.
            DownCloudTables();
            DownBillingInformationTables();
            DownBillingSchemaTables();
            DownCspBillingTables();
        }
    }
}
