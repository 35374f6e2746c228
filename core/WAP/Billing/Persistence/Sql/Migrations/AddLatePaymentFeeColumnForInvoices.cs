/*
 * Adds a LatePaymentFee decimal column to both invoice tables, and Down drops them in the reverse
 * order of Up.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddLatePaymentFeeColumnForInvoices : DbMigration
    {
        public override void Up()
        {
            // Precision 22 with scale 10 leaves 12 digits before the decimal point, and existing
            // rows are set to 0.
            AddColumn("dbo.BillingInvoices", "LatePaymentFee", c => c.Decimal(nullable: false, precision: 22, scale: 10, defaultValue: 0));
            AddColumn("dbo.BillingUserInvoices", "LatePaymentFee", c => c.Decimal(nullable: false, precision: 22, scale: 10, defaultValue: 0));
        }
        
        public override void Down()
        {
            DropColumn("dbo.BillingUserInvoices", "LatePaymentFee");
            DropColumn("dbo.BillingInvoices", "LatePaymentFee");
        }
    }
}
