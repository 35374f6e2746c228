/*
 * Migration that creates a ParamSpec table of named parameter definitions and a
 * VMTemplateParamSpec link table that joins those specs to rows in VMTemplateDefs. Down undoes
 * this in dependency order: the link table's foreign keys and indexes go first, then the link
 * table, and ParamSpec goes last because the link table referenced it.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddParamSpecsTable : DbMigration
    {
        public override void Up()
        {
            // IsEncrypted is an int here, not the boolean that other migrations use for columns of
            // that name. Val has no maxLength, so its string column is unbounded.
            CreateTable(
                "dbo.ParamSpec",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(maxLength: 300),
                        Val = c.String(),
                        IsEncrypted = c.Int(nullable: false),
                        DataType = c.String(maxLength: 50),
                        Description = c.String(maxLength: 50),
                        DefaultValue = c.String(maxLength: 50),
                        Metadata = c.String(maxLength: 50),
                        Constraints = c.String(maxLength: 100),
                    })
                .PrimaryKey(t => t.Id);
            
            // Both foreign keys cascade, so deleting a ParamSpec or a VMTemplateDefs row also
            // deletes the link rows that point to it.
            CreateTable(
                "dbo.VMTemplateParamSpec",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ParamSpecId = c.Int(nullable: false),
                        VMTemplateId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ParamSpec", t => t.ParamSpecId, cascadeDelete: true)
                .ForeignKey("dbo.VMTemplateDefs", t => t.VMTemplateId, cascadeDelete: true)
                .Index(t => t.VMTemplateId)
                .Index(t => t.ParamSpecId);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.VMTemplateParamSpec", "VMTemplateId", "dbo.VMTemplateDefs");
            DropForeignKey("dbo.VMTemplateParamSpec", "ParamSpecId", "dbo.ParamSpec");
            DropIndex("dbo.VMTemplateParamSpec", new[] { "ParamSpecId" });
            DropIndex("dbo.VMTemplateParamSpec", new[] { "VMTemplateId" });
            DropTable("dbo.VMTemplateParamSpec");
            DropTable("dbo.ParamSpec");
        }
    }
}
