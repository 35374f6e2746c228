/*
 * Adds a nullable, unbounded ResourceType text column to ResourceCommands, so existing rows get
 * nulls; Down drops the column again.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ResourceCommandResourceType : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ResourceCommands", "ResourceType", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ResourceCommands", "ResourceType");
        }
    }
}
