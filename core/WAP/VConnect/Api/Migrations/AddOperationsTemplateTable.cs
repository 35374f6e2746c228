/*
 * Adds three tables: a store of operation templates, plus two tables of deployment templates that
 * point at it by OperationTemplateId. One of them is tied to a platform connection and the other
 * is not. Down removes everything Up adds, working in reverse dependency order. Applying this
 * migration needs the existing dbo.PlatformConnections table, because one of the new foreign keys
 * references it.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddOperationsTemplateTable : DbMigration
    {
        public override void Up()
        {
            // Each row links one stored operation template to one platform connection.
            // ConnectionId and OperationTemplateId are both required foreign keys and are each
            // indexed for lookups from either side.
            CreateTable(
                "dbo.ConnectionDeploymentTemplates",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        OperationTemplateId = c.Int(nullable: false),
                        ConnectionId = c.Int(nullable: false),
                        Type = c.Int(nullable: false),
                        Status = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.OperationsTemplateStore", t => t.OperationTemplateId)
                .ForeignKey("dbo.PlatformConnections", t => t.ConnectionId)
                .Index(t => t.ConnectionId)
                .Index(t => t.OperationTemplateId);
            
            // Parent table for both deployment-template tables; its identity key is the
            // OperationTemplateId they reference, and all other columns are optional.
            CreateTable(
                "dbo.OperationsTemplateStore",
                c => new
                    {
                        OperationTemplateId = c.Int(nullable: false, identity: true),
                        ResourceProviderNamespace = c.String(),
                        ChangeFeedTimestamp = c.DateTime(),
                        TimeStamp = c.DateTime(),
                        ResourceCollectionUri = c.String(),
                        ResourceUri = c.String(),
                    })
                .PrimaryKey(t => t.OperationTemplateId);
            
            // Like the connection table, but with no connection column, so each row refers only to
            // a stored operation template.
            CreateTable(
                "dbo.GlobalDeploymentTemplates",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        OperationTemplateId = c.Int(nullable: false),
                        Type = c.Int(nullable: false),
                        Status = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.OperationsTemplateStore", t => t.OperationTemplateId)
                .Index(t => t.OperationTemplateId);
            
        }
        
        public override void Down()
        {
            // Foreign keys are dropped first, so that no remaining constraint still references a
            // table when it is removed below.
            DropForeignKey("dbo.GlobalDeploymentTemplates", "OperationTemplateId", "dbo.OperationsTemplateStore");
            DropForeignKey("dbo.ConnectionDeploymentTemplates", "ConnectionId", "dbo.PlatformConnections");
            DropForeignKey("dbo.ConnectionDeploymentTemplates", "OperationTemplateId", "dbo.OperationsTemplateStore");
            // These indexes belong to the foreign-key columns and are removed before their tables.
            DropIndex("dbo.GlobalDeploymentTemplates", new[] { "OperationTemplateId" });
            DropIndex("dbo.ConnectionDeploymentTemplates", new[] { "OperationTemplateId" });
            DropIndex("dbo.ConnectionDeploymentTemplates", new[] { "ConnectionId" });
            // Only after every constraint and index is gone can the tables be dropped, including
            // the OperationsTemplateStore parent.
            DropTable("dbo.GlobalDeploymentTemplates");
            DropTable("dbo.OperationsTemplateStore");
            DropTable("dbo.ConnectionDeploymentTemplates");
        }
    }
}
