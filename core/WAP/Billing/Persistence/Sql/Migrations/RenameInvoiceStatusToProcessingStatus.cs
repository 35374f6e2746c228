/*
 * Renames BillingInvoices.Status to ProcessingStatus, keeping its data, and adds a nullable
 * ProcessingStatusString of up to 128 characters.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RenameInvoiceStatusToProcessingStatus : DbMigration
    {
        public override void Up()
        {
            // RenameColumn keeps the existing values, unlike dropping the column and adding a new
            // one.
            RenameColumn("dbo.BillingInvoices", "Status", "ProcessingStatus");
            AddColumn("dbo.BillingInvoices", "ProcessingStatusString", c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            RenameColumn("dbo.BillingInvoices", "ProcessingStatus", "Status");
            // The string column's contents are lost on rollback, while the renamed column keeps
            // its data.
            DropColumn("dbo.BillingInvoices", "ProcessingStatusString");
        }
    }
}
