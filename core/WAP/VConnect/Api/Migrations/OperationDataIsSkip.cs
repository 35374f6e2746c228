/*
 * Adds a required IsSkip flag to dbo.Operations, and Down removes it.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class OperationDataIsSkip : DbMigration
    {
        public override void Up()
        {
            // The defaultValue of false gives existing rows false when this non-nullable column is
            // added.
            AddColumn("dbo.Operations", "IsSkip", c => c.Boolean(nullable: false, defaultValue:false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Operations", "IsSkip");
        }
    }
}
