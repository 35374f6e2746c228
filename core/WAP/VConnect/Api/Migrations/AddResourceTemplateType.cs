/*
 * Adds a numeric template type and a text form of it to dbo.ResourceTemplates. Down drops both in
 * reverse order.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddResourceTemplateType : DbMigration
    {
        public override void Up()
        {
            // A required int, with no default given here.
            AddColumn("dbo.ResourceTemplates", "TemplateType", c => c.Int(nullable: false));
            AddColumn("dbo.ResourceTemplates", "TemplateTypeString", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ResourceTemplates", "TemplateTypeString");
            DropColumn("dbo.ResourceTemplates", "TemplateType");
        }
    }
}
