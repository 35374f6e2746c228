/*
 * Adds a required GUID column, TransactionUniqueId, to Payment.PaymentTransactions, and Down drops
 * it.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PaymentTransactions_TransactionUniqueId : DbMigration
    {
        public override void Up()
        {
            // No unique index is created here, so values are not forced to differ.
            AddColumn("Payment.PaymentTransactions", "TransactionUniqueId", c => c.Guid(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("Payment.PaymentTransactions", "TransactionUniqueId");
        }
    }
}
