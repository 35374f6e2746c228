/*
 * Replaces CustomPropertiesString on Payment.PaymentTransactions with the required
 * GatewayTransactionType and Payload columns, and drops the foreign key from
 * Payment.TenantPaymentProfiles to dbo.TenantBasicProfiles; Down undoes each step in reverse
 * order.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PaymentTransactions : DbMigration
    {
        public override void Up()
        {
            DropForeignKey("Payment.TenantPaymentProfiles", "TenantBasicProfileId", "dbo.TenantBasicProfiles");
            AddColumn("Payment.PaymentTransactions", "GatewayTransactionType", c => c.String(nullable: false, maxLength: 50));
            AddColumn("Payment.PaymentTransactions", "Payload", c => c.String(nullable: false));
            // Values in CustomPropertiesString are dropped, not copied into Payload.
            DropColumn("Payment.PaymentTransactions", "CustomPropertiesString");
        }
        
        public override void Down()
        {
            AddColumn("Payment.PaymentTransactions", "CustomPropertiesString", c => c.String());
            DropColumn("Payment.PaymentTransactions", "Payload");
            DropColumn("Payment.PaymentTransactions", "GatewayTransactionType");
            // The key is restored with cascade delete, so deleting a basic profile also deletes
            // its payment profiles.
            AddForeignKey("Payment.TenantPaymentProfiles", "TenantBasicProfileId", "dbo.TenantBasicProfiles", "Id", cascadeDelete: true);
        }
    }
}
