/*
 * Adds a nullable, unbounded AgentType string column to the agents table and drops it again on
 * downgrade.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AgentType : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Agents", "AgentType", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Agents", "AgentType");
        }
    }
}
