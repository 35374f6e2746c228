/*
 * Adds a nullable DateTime column LastSeenTime to dbo.UsageProcessingStates on upgrade, leaving
 * existing rows null; Down drops the column again.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
	using System;
	using System.Data.Entity.Migrations;
	
	public sealed partial class AddLastSeenTimeToUsageProcessingStates : DbMigration
	{
		public override void Up()
		{
			AddColumn("dbo.UsageProcessingStates", "LastSeenTime", c => c.DateTime());
		}
		
		public override void Down()
		{
			DropColumn("dbo.UsageProcessingStates", "LastSeenTime");
		}
	}
}
