/*
 * Adds a nullable Description text column, capped at 2048 characters, to the ResourceCommands
 * table, and removes it on rollback.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddDescriptionFieldInResourceCommandsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ResourceCommands", "Description", c => c.String(maxLength: 2048));
        }
        
        public override void Down()
        {
            // Rolling back discards any descriptions already stored.
            DropColumn("dbo.ResourceCommands", "Description");
        }
    }
}
