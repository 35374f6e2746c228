/*
 * Adds a TierDiscountJson text column of up to 4000 characters to MeteredResourcePricing, and a
 * MeteredResourcePricingDataId long to both invoice line-item tables; Down drops all three in
 * reverse order.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddTierDiscountRateJsonInMRPTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MeteredResourcePricing", "TierDiscountJson", c => c.String(maxLength: 4000));
            // The id column is nullable, so existing line-item rows can take the new column
            // without a value.
            AddColumn("dbo.BillingInvoiceLineItems", "MeteredResourcePricingDataId", c => c.Long());
            AddColumn("dbo.BillingUserInvoiceLineItems", "MeteredResourcePricingDataId", c => c.Long());
        }
        
        public override void Down()
        {
            DropColumn("dbo.BillingUserInvoiceLineItems", "MeteredResourcePricingDataId");
            DropColumn("dbo.BillingInvoiceLineItems", "MeteredResourcePricingDataId");
            DropColumn("dbo.MeteredResourcePricing", "TierDiscountJson");
        }
    }
}
