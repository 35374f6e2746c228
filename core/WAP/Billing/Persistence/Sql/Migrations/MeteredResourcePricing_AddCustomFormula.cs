/*
 * Adds a nullable CustomFormula column to MeteredResourcePricing, and Down drops it again.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class MeteredResourcePricing_AddCustomFormula : DbMigration
    {
        public override void Up()
        {
            // With no maxLength the column is an unbounded string, and existing rows get null.
            AddColumn("dbo.MeteredResourcePricing", "CustomFormula", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.MeteredResourcePricing", "CustomFormula");
        }
    }
}
