/*
 * Adds a non-nullable IsLowCreditsCheckerEnabled flag to dbo.UserCredits on upgrade and drops it
 * again on downgrade.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddIsLowCreditsCheckerEnabledColumn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.UserCredits", "IsLowCreditsCheckerEnabled", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Rollback loses every row's stored flag.
            DropColumn("dbo.UserCredits", "IsLowCreditsCheckerEnabled");
        }
    }
}
