/*
 * Adds a required int column, UITemplateId, to ResourceConfigs; Down drops it along with its
 * values.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddUITemplateIdFieldInResourceConfigsTable : DbMigration
    {
        public override void Up()
        {
            // Because nullable is false, every existing row must receive a value when the column
            // is added.
            AddColumn("dbo.ResourceConfigs", "UITemplateId", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ResourceConfigs", "UITemplateId");
        }
    }
}
