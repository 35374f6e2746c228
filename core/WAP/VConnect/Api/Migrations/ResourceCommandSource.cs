/*
 * Extends the ResourceCommands table with two required columns, an integer Source and a boolean
 * IsDisabled, and removes both on rollback.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    public partial class ResourceCommandSource : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ResourceCommands", "Source", c => c.Int(nullable: false));
            AddColumn("dbo.ResourceCommands", "IsDisabled", c => c.Boolean(nullable: false));
        }

        public override void Down()
        {
            // Columns are dropped in the reverse order from Up, so the rollback mirrors the
            // upgrade step by step.
            DropColumn("dbo.ResourceCommands", "IsDisabled");
            DropColumn("dbo.ResourceCommands", "Source");
        }
    }
}
