/*
 * Makes ComputerName and ComponentId in dbo.AgentHeartbeats required, then allows each pair only
 * once; Down reverses the steps in opposite order.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
	using System;
	using System.Data.Entity.Migrations;
	
	public sealed partial class AgentHeartbeatsTableUniqueIndex : DbMigration
	{
		public override void Up()
		{
			// Capping at 128 must come before the index, which cannot key unbounded strings;
			// existing nulls or duplicate pairs make Up fail.
			AlterColumn("dbo.AgentHeartbeats", "ComputerName", c => c.String(nullable: false, maxLength: 128));
			AlterColumn("dbo.AgentHeartbeats", "ComponentId", c => c.String(nullable: false, maxLength: 128));
			CreateIndex("dbo.AgentHeartbeats", new[] { "ComputerName", "ComponentId" }, unique: true, name: "IX_ComputerNameComponentId");
		}
		
		public override void Down()
		{
			DropIndex("dbo.AgentHeartbeats", "IX_ComputerNameComponentId");
			AlterColumn("dbo.AgentHeartbeats", "ComponentId", c => c.String());
			AlterColumn("dbo.AgentHeartbeats", "ComputerName", c => c.String());
		}
	}
}
