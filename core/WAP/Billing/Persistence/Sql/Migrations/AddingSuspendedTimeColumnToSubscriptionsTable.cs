/*
 * Adds a nullable SuspendedTime column to subscriptions and drops it on downgrade.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddingSuspendedTimeColumnToSubscriptionsTable : DbMigration
    {
        public override void Up()
        {
            // No default is set, so existing subscriptions hold null.
            AddColumn("dbo.Subscriptions", "SuspendedTime", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Subscriptions", "SuspendedTime");
        }
    }
}
