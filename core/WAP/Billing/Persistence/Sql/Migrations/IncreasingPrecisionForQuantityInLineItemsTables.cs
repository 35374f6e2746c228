/*
 * Raises the scale of the Quantity column in both invoice line item tables from 4 to 10 decimal
 * places, keeping the precision at 22.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IncreasingPrecisionForQuantityInLineItemsTables : DbMigration
    {
        public override void Up()
        {
            // With precision 22 and scale 10, a quantity keeps 12 digits before the decimal point,
            // down from 18 at scale 4.
            AlterColumn("dbo.BillingInvoiceLineItems", "Quantity", c => c.Decimal(nullable: false, precision: 22, scale: 10));
            AlterColumn("dbo.BillingUserInvoiceLineItems", "Quantity", c => c.Decimal(nullable: false, precision: 22, scale: 10));
        }
        
        public override void Down()
        {
            // Going back to scale 4 drops fractional digits beyond the fourth place, for example
            // 1.2345678.
            AlterColumn("dbo.BillingUserInvoiceLineItems", "Quantity", c => c.Decimal(nullable: false, precision: 22, scale: 4));
            AlterColumn("dbo.BillingInvoiceLineItems", "Quantity", c => c.Decimal(nullable: false, precision: 22, scale: 4));
        }
    }
}
