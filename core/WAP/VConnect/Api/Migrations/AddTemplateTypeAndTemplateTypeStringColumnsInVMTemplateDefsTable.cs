/*
 * Adds two nullable columns to VMTemplateDefs: an int, TemplateType, and a string,
 * TemplateTypeString; Down drops both.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddTemplateTypeAndTemplateTypeStringColumnsInVMTemplateDefsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.VMTemplateDefs", "TemplateType", c => c.Int());
            AddColumn("dbo.VMTemplateDefs", "TemplateTypeString", c => c.String());
        }
        
        public override void Down()
        {
            // Drops the columns in the reverse of the order Up added them.
            DropColumn("dbo.VMTemplateDefs", "TemplateTypeString");
            DropColumn("dbo.VMTemplateDefs", "TemplateType");
        }
    }
}
