/*
 * Adds a nullable string column TemplateParametersJson to the resource templates table; Down drops
 * that column, discarding any values stored in it.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddResourceTemplateParametersJson : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ResourceTemplates", "TemplateParametersJson", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ResourceTemplates", "TemplateParametersJson");
        }
    }
}
