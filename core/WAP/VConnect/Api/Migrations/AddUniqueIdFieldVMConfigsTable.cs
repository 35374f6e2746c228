/*
 * Adds a UniqueId text column, limited to 100 characters, to the VMConfigs table, and removes it
 * when the migration is rolled back.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    public partial class AddUniqueIdFieldVMConfigsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.VMConfigs", "UniqueId", c => c.String(maxLength: 100));
        }

        public override void Down()
        {
            DropColumn("dbo.VMConfigs", "UniqueId");
        }
    }
}
