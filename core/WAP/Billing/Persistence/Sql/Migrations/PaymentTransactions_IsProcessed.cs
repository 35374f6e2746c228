/*
 * Adds processing-result and last-update columns to Payment.PaymentTransactions and widens
 * CreatedBySource from 25 to 100 characters; Down narrows the column back and drops the added
 * columns in reverse order.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PaymentTransactions_IsProcessed : DbMigration
    {
        public override void Up()
        {
            // IsProcessedSuccessfully, LastUpdated and LastUpdatedBy are required, so existing
            // rows need a value when they are added; ProcessedMessage is the only nullable column
            // here.
            AddColumn("Payment.PaymentTransactions", "IsProcessedSuccessfully", c => c.Boolean(nullable: false));
            AddColumn("Payment.PaymentTransactions", "ProcessedMessage", c => c.String(maxLength: 255));
            AddColumn("Payment.PaymentTransactions", "LastUpdated", c => c.DateTime(nullable: false));
            AddColumn("Payment.PaymentTransactions", "LastUpdatedBy", c => c.String(nullable: false, maxLength: 400));
            AlterColumn("Payment.PaymentTransactions", "CreatedBySource", c => c.String(nullable: false, maxLength: 100));
        }
        
        public override void Down()
        {
            // Narrowing back to 25 characters can fail if any stored CreatedBySource value is
            // longer than 25.
            AlterColumn("Payment.PaymentTransactions", "CreatedBySource", c => c.String(nullable: false, maxLength: 25));
            DropColumn("Payment.PaymentTransactions", "LastUpdatedBy");
            DropColumn("Payment.PaymentTransactions", "LastUpdated");
            DropColumn("Payment.PaymentTransactions", "ProcessedMessage");
            DropColumn("Payment.PaymentTransactions", "IsProcessedSuccessfully");
        }
    }
}
