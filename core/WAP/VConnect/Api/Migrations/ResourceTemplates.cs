/*
 * Schema migration that adds a resource template table and a many-to-many link table joining
 * templates to subscriptions. Entity Framework calls Up to apply it and Down to revert it. Down
 * removes the foreign keys and indexes before the tables.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ResourceTemplates : DbMigration
    {
        public override void Up()
        {
            // Id is an identity key assigned by the database. RowVersion is a rowversion column
            // that SQL Server changes on every insert and update, so it can act as an optimistic
            // concurrency token.
            CreateTable(
                "dbo.ResourceTemplates",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        FrontEndName = c.String(),
                        FrontEndDescription = c.String(),
                        Quantity = c.Int(nullable: false),
                        DeploymentCategory = c.String(),
                        TemplateOutputParameter = c.String(),
                        GalleryItemUri = c.String(),
                        TemplateUri = c.String(),
                        CreatedDate = c.DateTime(),
                        ModifiedDate = c.DateTime(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id);
            
            // The subscription and template pair is the primary key, so each pair can appear only
            // once. Cascade delete removes link rows when either the subscription or the template
            // is deleted.
            CreateTable(
                "dbo.SubscriptionResourceTemplates",
                c => new
                    {
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        ResourceTemplateId = c.Long(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.SubscriptionId, t.ResourceTemplateId })
                .ForeignKey("dbo.ResourceTemplates", t => t.ResourceTemplateId, cascadeDelete: true)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId, cascadeDelete: true)
                .Index(t => t.SubscriptionId)
                .Index(t => t.ResourceTemplateId);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.SubscriptionResourceTemplates", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionResourceTemplates", "ResourceTemplateId", "dbo.ResourceTemplates");
            DropIndex("dbo.SubscriptionResourceTemplates", new[] { "ResourceTemplateId" });
            DropIndex("dbo.SubscriptionResourceTemplates", new[] { "SubscriptionId" });
            // The link table is dropped before ResourceTemplates because its foreign key
            // references that table, so swapping these two DropTable calls would fail.
            DropTable("dbo.SubscriptionResourceTemplates");
            DropTable("dbo.ResourceTemplates");
        }
    }
}
