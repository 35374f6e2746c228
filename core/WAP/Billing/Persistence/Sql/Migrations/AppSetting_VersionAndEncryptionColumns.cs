/*
 * Adds a version string and an encryption flag to dbo.AppSettings, and removes both on rollback.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AppSetting_VersionAndEncryptionColumns : DbMigration
    {
        public override void Up()
        {
            // Version is nullable and capped at 40 characters; IsEncrypted is not nullable.
            AddColumn("dbo.AppSettings", "Version", c => c.String(maxLength: 40));
            AddColumn("dbo.AppSettings", "IsEncrypted", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.AppSettings", "IsEncrypted");
            DropColumn("dbo.AppSettings", "Version");
        }
    }
}
