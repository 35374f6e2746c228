/*
 * Adds a nullable PlanName string column with no length limit to subscriptions. Existing rows get
 * null, and Down drops the column along with its data.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPlanNameColumnInSubscriptionsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Subscriptions", "PlanName", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Subscriptions", "PlanName");
        }
    }
}
