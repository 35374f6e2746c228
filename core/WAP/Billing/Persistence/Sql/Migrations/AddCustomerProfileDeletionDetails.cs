/*
 * Adds a required soft-delete flag and deletion timestamp to Csp.CustomerProfile; Down removes
 * both columns again.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCustomerProfileDeletionDetails : DbMigration
    {
        public override void Up()
        {
            AddColumn("Csp.CustomerProfile", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("Csp.CustomerProfile", "DeletedTime", c => c.DateTime(nullable: false));
        }
        
        public override void Down()
        {
            // Columns are dropped in the reverse of the order Up added them, so Down undoes Up
            // step by step.
            DropColumn("Csp.CustomerProfile", "DeletedTime");
            DropColumn("Csp.CustomerProfile", "IsDeleted");
        }
    }
}
