/*
 * Swaps the unique index on Key in dbo.AppSettings for one on Group plus Key and makes Group
 * required; Down reverses this.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
	using System;
	using System.Data.Entity.Migrations;
	
	public sealed partial class AppSettingsTableIndexChanged : DbMigration
	{
		public override void Up()
		{
			DropIndex("dbo.AppSettings", "IX_SettingKey");
			AlterColumn("dbo.AppSettings", "Group", c => c.String(nullable: false, maxLength: 128));
			CreateIndex("dbo.AppSettings", new[] { "Group", "Key" }, unique: true, name: "IX_SettingGroup_Key");
		}
		
		public override void Down()
		{
			DropIndex("dbo.AppSettings", "IX_SettingGroup_Key");
			AlterColumn("dbo.AppSettings", "Group", c => c.String(maxLength: 128));
			// Restoring this index fails if the same Key now exists in several groups.
			CreateIndex("dbo.AppSettings", "Key", unique: true, name: "IX_SettingKey");
		}
	}
}
