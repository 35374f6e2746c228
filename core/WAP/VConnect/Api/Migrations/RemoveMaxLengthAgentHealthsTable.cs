/*
 * Migration that removes the 4000-character limit on AgentHealths.Message in Up so the column is
 * unbounded, and puts that limit back in Down.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoveMaxLengthAgentHealthsTable : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.AgentHealths", "Message", c => c.String());
        }
        
        public override void Down()
        {
            AlterColumn("dbo.AgentHealths", "Message", c => c.String(maxLength: 4000));
        }
    }
}
