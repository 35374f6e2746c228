/*
 * Adds a non-nullable boolean column IsNotReadyForProcessing to dbo.BillingHourlyRecords when
 * migrating up, and drops that column again when migrating down.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
	using System;
	using System.Data.Entity.Migrations;
	
	public sealed partial class AddIsReadyForProcessingToHourlyRecordData : DbMigration
	{
		public override void Up()
		{
			AddColumn("dbo.BillingHourlyRecords", "IsNotReadyForProcessing", c => c.Boolean(nullable: false));
		}
		
		public override void Down()
		{
			DropColumn("dbo.BillingHourlyRecords", "IsNotReadyForProcessing");
		}
	}
}
