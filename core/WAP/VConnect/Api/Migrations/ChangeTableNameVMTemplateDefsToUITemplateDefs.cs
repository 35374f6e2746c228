/*
 * Renames the VMTemplateDefs table to UITemplateDefs, keeping its columns and rows; Down renames
 * it back.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ChangeTableNameVMTemplateDefsToUITemplateDefs : DbMigration
    {
        public override void Up()
        {
            RenameTable("dbo.VMTemplateDefs", "UITemplateDefs");
        }
        
        public override void Down()
        {
            // The new name has no schema prefix, so the table stays in dbo.
            RenameTable("dbo.UITemplateDefs", "VMTemplateDefs");
        }
    }
}
