/*
 * Adds an unbounded, nullable string column UnitMultiplierFormula to dbo.MeteredResourcePricing on
 * upgrade, so existing rows hold null, and removes it on downgrade.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
	using System;
	using System.Data.Entity.Migrations;
	
	public sealed partial class AddedUnitMultiplierFormula : DbMigration
	{
		public override void Up()
		{
			AddColumn("dbo.MeteredResourcePricing", "UnitMultiplierFormula", c => c.String());
		}
		
		public override void Down()
		{
			DropColumn("dbo.MeteredResourcePricing", "UnitMultiplierFormula");
		}
	}
}
