/*
 * Adds nullable, unbounded ServiceType and Provider text columns to both BillingInvoiceLineItems
 * and BillingUserInvoiceLineItems, so existing rows get null in each; Down drops the four columns
 * in the reverse order of creation.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddServiceTypeAndProviderColumnsInLineItemTables : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.BillingInvoiceLineItems", "ServiceType", c => c.String());
            AddColumn("dbo.BillingInvoiceLineItems", "Provider", c => c.String());
            AddColumn("dbo.BillingUserInvoiceLineItems", "ServiceType", c => c.String());
            AddColumn("dbo.BillingUserInvoiceLineItems", "Provider", c => c.String());
        }
        
        public override void Down()
        {
            // Dropping a column discards its stored values, so running Down and then Up leaves
            // every line item with null in these columns.
            DropColumn("dbo.BillingUserInvoiceLineItems", "Provider");
            DropColumn("dbo.BillingUserInvoiceLineItems", "ServiceType");
            DropColumn("dbo.BillingInvoiceLineItems", "Provider");
            DropColumn("dbo.BillingInvoiceLineItems", "ServiceType");
        }
    }
}
