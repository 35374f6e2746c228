/*
 * Replaces the DueEmailStatus pair on dbo.BillingInvoices with separate payment and notification
 * status pairs. Each pair is a required integer plus an optional string of up to 128 characters.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InvoiceTable_AddEmailStatusColumn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.BillingInvoices", "PaymentStatus", c => c.Int(nullable: false));
            AddColumn("dbo.BillingInvoices", "NotificationStatus", c => c.Int(nullable: false));
            AddColumn("dbo.BillingInvoices", "PaymentStatusString", c => c.String(maxLength: 128));
            AddColumn("dbo.BillingInvoices", "NotificationStatusString", c => c.String(maxLength: 128));
            // The old values are dropped without being copied into the new columns, so existing
            // due-email statuses are lost when Up runs.
            DropColumn("dbo.BillingInvoices", "DueEmailStatus");
            DropColumn("dbo.BillingInvoices", "DueEmailStatusString");
        }
        
        /// <summary>
        /// Recreates the old pair and removes the four new columns. The new columns' values are
        /// discarded, and the recreated columns do not recover the earlier data.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.BillingInvoices", "DueEmailStatusString", c => c.String(maxLength: 128));
            AddColumn("dbo.BillingInvoices", "DueEmailStatus", c => c.Int(nullable: false));
            DropColumn("dbo.BillingInvoices", "NotificationStatusString");
            DropColumn("dbo.BillingInvoices", "PaymentStatusString");
            DropColumn("dbo.BillingInvoices", "NotificationStatus");
            DropColumn("dbo.BillingInvoices", "PaymentStatus");
        }
    }
}
