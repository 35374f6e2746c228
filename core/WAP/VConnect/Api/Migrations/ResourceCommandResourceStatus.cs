/*
 * Adds a nullable, unbounded ResourceStatus text column to ResourceCommands, so existing rows get
 * nulls; Down drops the column again.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ResourceCommandResourceStatus : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ResourceCommands", "ResourceStatus", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ResourceCommands", "ResourceStatus");
        }
    }
}
