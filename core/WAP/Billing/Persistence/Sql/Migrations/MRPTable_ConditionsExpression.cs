/*
 * Entity Framework migration: Up adds a nullable, unbounded string column ConditionsExpression to
 * dbo.MeteredResourcePricing; Down drops it again, losing any stored values.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class MRPTable_ConditionsExpression : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MeteredResourcePricing", "ConditionsExpression", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.MeteredResourcePricing", "ConditionsExpression");
        }
    }
}
