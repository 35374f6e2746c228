/*
 * Adds an IsNotifiedToUser flag to both invoice tables and attachment columns to the email
 * dispatch queue; Down drops the same four columns in the reverse order of Up.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddInvoiceNotificationRelatedFieldsInDatabase : DbMigration
    {
        public override void Up()
        {
            // The column is non-nullable, so false is the value that existing rows receive when it
            // is added.
            AddColumn("dbo.BillingInvoices", "IsNotifiedToUser", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.BillingUserInvoices", "IsNotifiedToUser", c => c.Boolean(nullable: false, defaultValue: false));
            // Both attachment columns allow null.
            AddColumn("dbo.EmailDispatchQueue", "Attachments", c => c.Binary());
            AddColumn("dbo.EmailDispatchQueue", "AttachmentsFileName", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.EmailDispatchQueue", "AttachmentsFileName");
            DropColumn("dbo.EmailDispatchQueue", "Attachments");
            DropColumn("dbo.BillingUserInvoices", "IsNotifiedToUser");
            DropColumn("dbo.BillingInvoices", "IsNotifiedToUser");
        }
    }
}
