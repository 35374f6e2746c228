/*
 * Adds a nullable SuspendedBy text column of at most 100 characters to dbo.Subscriptions, and
 * drops it again on rollback.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class SubscriptionTable_SuspendedByColumn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Subscriptions", "SuspendedBy", c => c.String(maxLength: 100));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Subscriptions", "SuspendedBy");
        }
    }
}
