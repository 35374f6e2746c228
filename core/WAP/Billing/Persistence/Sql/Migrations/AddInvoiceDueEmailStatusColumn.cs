/*
 * Adds two columns to dbo.BillingInvoices: a required integer DueEmailStatus and a
 * DueEmailStatusString of up to 128 characters. Both are dropped again on rollback.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddInvoiceDueEmailStatusColumn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.BillingInvoices", "DueEmailStatus", c => c.Int(nullable: false));
            // Only maxLength is given, so this column is nullable.
            AddColumn("dbo.BillingInvoices", "DueEmailStatusString", c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            // Drops the columns in the reverse order of Up; their stored values are lost.
            DropColumn("dbo.BillingInvoices", "DueEmailStatusString");
            DropColumn("dbo.BillingInvoices", "DueEmailStatus");
        }
    }
}
