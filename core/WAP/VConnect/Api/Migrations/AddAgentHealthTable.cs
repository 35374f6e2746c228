/*
 * Entity Framework migration that creates the AgentHealths table on Up and drops it on Down. The
 * partial class in the Designer file supplies the migration Id, which sets its place in the
 * migration order, and the stored Target model.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAgentHealthTable : DbMigration
    {
        public override void Up()
        {
            // The unique index on AgentId plus MachineName allows at most one health row per agent
            // per machine, so inserting a second row with the same pair fails.
            CreateTable(
                "dbo.AgentHealths",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        AgentId = c.String(maxLength: 128),
                        MachineName = c.String(maxLength: 128),
                        ServiceName = c.String(maxLength: 128),
                        LastStatus = c.Int(nullable: false),
                        IsHealthy = c.Boolean(nullable: false),
                        Detail = c.String(maxLength: 4000),
                        LastError = c.Int(nullable: false),
                        LastErrorDetail = c.String(maxLength: 50),
                        LastErrorTimestamp = c.DateTime(nullable: false),
                        LastUpdatedTimestamp = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.AgentId, t.MachineName }, unique: true);
            
        }
        
        public override void Down()
        {
            // The index is dropped before its table, undoing Up in reverse order.
            DropIndex("dbo.AgentHealths", new[] { "AgentId", "MachineName" });
            DropTable("dbo.AgentHealths");
        }
    }
}
