/*
 * Widens two required string columns of Payment.TenantPaymentProfiles to 1000 characters and
 * rebuilds the unique index on the gateway user profile identifier around the change; Down shrinks
 * them back.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IncreaseLengthsOfPaymentProfileFeilds : DbMigration
    {
        public override void Up()
        {
            // The index is dropped first because SQL Server will not alter a column that an index
            // depends on.
            DropIndex("Payment.TenantPaymentProfiles", new[] { "PaymentGatewayUserProfileIdentifier" });
            AlterColumn("Payment.TenantPaymentProfiles", "PaymentGatewayUserProfileIdentifier", c => c.String(nullable: false, maxLength: 1000));
            AlterColumn("Payment.TenantPaymentProfiles", "PaymentGatewayImplTypeName", c => c.String(nullable: false, maxLength: 1000));
            // Recreated as unique, so duplicate identifiers are still rejected after the widening.
            CreateIndex("Payment.TenantPaymentProfiles", "PaymentGatewayUserProfileIdentifier", unique: true);
        }
        
        public override void Down()
        {
            DropIndex("Payment.TenantPaymentProfiles", new[] { "PaymentGatewayUserProfileIdentifier" });
            AlterColumn("Payment.TenantPaymentProfiles", "PaymentGatewayImplTypeName", c => c.String(nullable: false, maxLength: 500));
            // Shrinking back to 500 and 16 characters fails if any stored value is longer than the
            // new limit.
            AlterColumn("Payment.TenantPaymentProfiles", "PaymentGatewayUserProfileIdentifier", c => c.String(nullable: false, maxLength: 16));
            CreateIndex("Payment.TenantPaymentProfiles", "PaymentGatewayUserProfileIdentifier", unique: true);
        }
    }
}
