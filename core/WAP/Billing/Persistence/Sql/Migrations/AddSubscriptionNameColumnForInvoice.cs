/*
 * Adds a nullable SubscriptionName column, capped at 128 characters, to BillingInvoices; Down
 * drops the column and any values it holds.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSubscriptionNameColumnForInvoice : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.BillingInvoices", "SubscriptionName", c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            DropColumn("dbo.BillingInvoices", "SubscriptionName");
        }
    }
}
