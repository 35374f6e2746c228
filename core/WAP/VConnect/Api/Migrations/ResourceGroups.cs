/*
 * Adds storage for resource groups and tags, scoped by subscription, and links them many-to-many
 * through a join table. Up creates the three tables with their keys and indexes, and Down removes
 * them again, leaving dbo.Subscriptions in place. Each table carries a rowversion column that the
 * database changes on every write, which Entity Framework can use as an optimistic concurrency
 * token.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ResourceGroups : DbMigration
    {
        public override void Up()
        {
            // The unique index on (SubscriptionId, Name) stops one subscription from holding two
            // groups with the same name. The Subscriptions foreign key has no cascade, so a
            // subscription that still has groups cannot be deleted.
            CreateTable(
                "dbo.ResourceGroups",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        Name = c.String(maxLength: 1024),
                        Count = c.Int(nullable: false),
                        CreatedTime = c.DateTime(),
                        LastModifiedTime = c.DateTime(),
                        rowversion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => new { t.SubscriptionId, t.Name }, unique: true, name: "IX_ResourceGroupSubscriptionId");
            
            // The composite primary key lets a group carry a given tag only once, and the cascades
            // remove link rows when their group or tag is deleted.
            CreateTable(
                "dbo.ResourceGroupTags",
                c => new
                    {
                        ResourceGroupId = c.Long(nullable: false),
                        TagId = c.Long(nullable: false),
                        rowversion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.ResourceGroupId, t.TagId })
                .ForeignKey("dbo.ResourceGroups", t => t.ResourceGroupId, cascadeDelete: true)
                .ForeignKey("dbo.Tags", t => t.TagId, cascadeDelete: true)
                .Index(t => t.ResourceGroupId)
                .Index(t => t.TagId);
            
            // Tag names are unique within a subscription, and the separate TagName index serves
            // lookups by name alone.
            CreateTable(
                "dbo.Tags",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        TagName = c.String(maxLength: 512),
                        Type = c.String(maxLength: 256),
                        CreatedTime = c.DateTime(),
                        rowversion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => new { t.SubscriptionId, t.TagName }, unique: true, name: "IX_TagSubscriptionIdTagName")
                .Index(t => t.TagName);
            
        }
        
        public override void Down()
        {
            // Foreign keys go first, so the tables can then be dropped without breaking
            // references, including the links into dbo.Subscriptions, which this migration keeps.
            DropForeignKey("dbo.ResourceGroupTags", "TagId", "dbo.Tags");
            DropForeignKey("dbo.Tags", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.ResourceGroupTags", "ResourceGroupId", "dbo.ResourceGroups");
            DropForeignKey("dbo.ResourceGroups", "SubscriptionId", "dbo.Subscriptions");
            DropIndex("dbo.Tags", new[] { "TagName" });
            DropIndex("dbo.Tags", "IX_TagSubscriptionIdTagName");
            DropIndex("dbo.ResourceGroupTags", new[] { "TagId" });
            DropIndex("dbo.ResourceGroupTags", new[] { "ResourceGroupId" });
            DropIndex("dbo.ResourceGroups", "IX_ResourceGroupSubscriptionId");
            DropTable("dbo.Tags");
            DropTable("dbo.ResourceGroupTags");
            DropTable("dbo.ResourceGroups");
        }
    }
}
