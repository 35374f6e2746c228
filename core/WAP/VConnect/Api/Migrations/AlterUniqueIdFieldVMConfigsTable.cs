/*
 * Widens VMConfigs.UniqueId from 100 to 200 characters, and narrows it back when rolled back.
 */
using System;
using System.Data.Entity.Migrations;

namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    public partial class AlterUniqueIdFieldVMConfigsTable : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.VMConfigs", "UniqueId", c => c.String(maxLength: 200));
        }
        
        public override void Down()
        {
            // Fails if any stored UniqueId is longer than 100 characters.
            AlterColumn("dbo.VMConfigs", "UniqueId", c => c.String(maxLength: 100));
        }
    }
}
