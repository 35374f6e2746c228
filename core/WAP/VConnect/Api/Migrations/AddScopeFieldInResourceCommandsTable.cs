/*
 * Adds a nullable integer Scope column and a ScopeString column of up to 128 characters to
 * ResourceCommands. Down drops them in reverse order.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;

    public sealed partial class AddScopeFieldInResourceCommandsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ResourceCommands", "Scope", c => c.Int());
            AddColumn("dbo.ResourceCommands", "ScopeString", c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ResourceCommands", "ScopeString");
            DropColumn("dbo.ResourceCommands", "Scope");
        }
    }
}
