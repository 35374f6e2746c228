/*
 * Adds a Resources string column to dbo.BackupSchedules and removes it again on downgrade.
 */
using System;
using System.Data.Entity.Migrations;

namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    public partial class AddResourcesFieldInBackupSchedulesTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.BackupSchedules", "Resources", c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            // Dropping the column discards any values stored in it.
            DropColumn("dbo.BackupSchedules", "Resources");
        }
    }
}
