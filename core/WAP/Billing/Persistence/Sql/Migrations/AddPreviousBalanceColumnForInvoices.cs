/*
 * Adds a PreviousBalance decimal column to both invoice tables, and Down drops them in the reverse
 * order of Up.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPreviousBalanceColumnForInvoices : DbMigration
    {
        public override void Up()
        {
            // The column is non-nullable with a default of 0, so existing invoices read a zero
            // previous balance. Its precision of 22 and scale of 10 match LatePaymentFee.
            AddColumn("dbo.BillingInvoices", "PreviousBalance", c => c.Decimal(nullable: false, precision: 22, scale: 10, defaultValue: 0));
            AddColumn("dbo.BillingUserInvoices", "PreviousBalance", c => c.Decimal(nullable: false, precision: 22, scale: 10, defaultValue: 0));
        }
        
        public override void Down()
        {
            DropColumn("dbo.BillingUserInvoices", "PreviousBalance");
            DropColumn("dbo.BillingInvoices", "PreviousBalance");
        }
    }
}
