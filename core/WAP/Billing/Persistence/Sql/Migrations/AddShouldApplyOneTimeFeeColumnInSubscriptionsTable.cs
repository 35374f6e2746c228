/*
 * Migration that adds two non-nullable columns to Subscriptions and drops them in reverse order on
 * Down.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddShouldApplyOneTimeFeeColumnInSubscriptionsTable : DbMigration
    {
        public override void Up()
        {
            // The false default fills this column for rows that already exist.
            AddColumn("dbo.Subscriptions", "ShouldApplyOneTimeFee", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Subscriptions", "OneTimeFeeExpiryDate", c => c.DateTime(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Subscriptions", "OneTimeFeeExpiryDate");
            DropColumn("dbo.Subscriptions", "ShouldApplyOneTimeFee");
        }
    }
}
