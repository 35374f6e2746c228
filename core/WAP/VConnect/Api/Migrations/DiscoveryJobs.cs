/*
 * Creates and removes the database schema for discovery jobs, the resources each job finds, and
 * the parent-to-linked pairs between those resources, as an Entity Framework 6 code-first
 * migration. The other half of this partial class supplies the migration's Id and its stored
 * target model through IMigrationMetadata. Up builds three tables with their keys, foreign keys
 * and indexes. Down undoes that by removing every foreign key first, then the indexes, then the
 * tables.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DiscoveryJobs : DbMigration
    {
        /// <summary>
        /// Applies the migration. Foreign keys here may name tables created further down in the
        /// same method.
        /// </summary>
        public override void Up()
        {
            // The composite key (ParentId, LinkedResourceId) allows one row per ordered pair, so
            // inserting the same parent and linked resource twice fails, while the reversed pair
            // is a separate row. Only the LinkedResourceId key cascades. Deleting a resource
            // removes the rows where it is the linked side, but rows where it is the parent are
            // left in place and block that delete until they are removed.
            CreateTable(
                "dbo.DiscoveredLinkedResources",
                c => new
                    {
                        ParentId = c.Long(nullable: false),
                        LinkedResourceId = c.Long(nullable: false),
                        CreationDate = c.DateTime(nullable: false),
                        Relationship = c.Int(nullable: false),
                        RelatedMemberOf = c.String(maxLength: 512),
                    })
                .PrimaryKey(t => new { t.ParentId, t.LinkedResourceId })
                .ForeignKey("dbo.DiscoveredResources", t => t.LinkedResourceId, cascadeDelete: true)
                .ForeignKey("dbo.DiscoveredResources", t => t.ParentId)
                .Index(t => t.ParentId)
                .Index(t => t.LinkedResourceId);
            
            // DiscoveryJobId is nullable, so a resource can exist without a job. When the job is
            // deleted, its resources are deleted with it. DiscoveryRootResourceId points back into
            // this same table without cascade, so a root cannot be deleted while other rows still
            // reference it. Extra attributes go in ten fixed name/value slots, with names up to 24
            // characters and values up to 64. A resource with an eleventh property has no column
            // to hold it.
            CreateTable(
                "dbo.DiscoveredResources",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        DiscoveryJobId = c.Long(),
                        CreationDate = c.DateTime(nullable: false),
                        Name = c.String(maxLength: 256),
                        Status = c.Int(nullable: false),
                        InstanceUniqueId = c.String(maxLength: 128),
                        ParentInstanceUniqueId = c.String(maxLength: 128),
                        SourceResourceId = c.String(maxLength: 128),
                        SourceUniqueId = c.String(maxLength: 128),
                        SubscriptionId = c.String(maxLength: 128),
                        ResourceGroupName = c.String(maxLength: 128),
                        ResourceProviderNamespace = c.String(maxLength: 128),
                        ResourceType = c.String(maxLength: 128),
                        ResourceName = c.String(maxLength: 128),
                        Property1Name = c.String(maxLength: 24),
                        Property1Value = c.String(maxLength: 64),
                        Property2Name = c.String(maxLength: 24),
                        Property2Value = c.String(maxLength: 64),
                        Property3Name = c.String(maxLength: 24),
                        Property3Value = c.String(maxLength: 64),
                        Property4Name = c.String(maxLength: 24),
                        Property4Value = c.String(maxLength: 64),
                        Property5Name = c.String(maxLength: 24),
                        Property5Value = c.String(maxLength: 64),
                        Property6Name = c.String(maxLength: 24),
                        Property6Value = c.String(maxLength: 64),
                        Property7Name = c.String(maxLength: 24),
                        Property7Value = c.String(maxLength: 64),
                        Property8Name = c.String(maxLength: 24),
                        Property8Value = c.String(maxLength: 64),
                        Property9Name = c.String(maxLength: 24),
                        Property9Value = c.String(maxLength: 64),
                        Property10Name = c.String(maxLength: 24),
                        Property10Value = c.String(maxLength: 64),
                        ResourcePath = c.String(maxLength: 450),
                        MemberOf = c.String(maxLength: 2048),
                        Tags = c.String(maxLength: 2048),
                        MonitorCount = c.Int(nullable: false),
                        AlertCount = c.Int(nullable: false),
                        AlertWarningCount = c.Int(nullable: false),
                        AlertHealthErrorCount = c.Int(nullable: false),
                        PlatformConnectionId = c.String(maxLength: 100),
                        PlatformConnectionType = c.Long(),
                        Data = c.Binary(),
                        DiscoveryRootResourceId = c.Long(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.DiscoveryJobs", t => t.DiscoveryJobId, cascadeDelete: true)
                .ForeignKey("dbo.DiscoveredResources", t => t.DiscoveryRootResourceId)
                .Index(t => t.DiscoveryJobId)
                .Index(t => t.SourceUniqueId)
                .Index(t => t.PlatformConnectionId)
                .Index(t => t.PlatformConnectionType)
                .Index(t => t.DiscoveryRootResourceId);
            
            // Command and Result have no maxLength, so they are created as unbounded string
            // columns. StartDate, EndDate and CommandDurationMilliseconds are nullable, so a job
            // row can be written when it is created, before it has run.
            CreateTable(
                "dbo.DiscoveryJobs",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        CreationDate = c.DateTime(nullable: false),
                        StartDate = c.DateTime(),
                        EndDate = c.DateTime(),
                        Properties = c.String(maxLength: 512),
                        CommandDurationMilliseconds = c.Long(),
                        Command = c.String(),
                        Result = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        /// <summary>
        /// Reverses Up. It drops the constraints before the tables, because SQL Server refuses to
        /// drop a table that a foreign key still references.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.DiscoveredLinkedResources", "ParentId", "dbo.DiscoveredResources");
            DropForeignKey("dbo.DiscoveredLinkedResources", "LinkedResourceId", "dbo.DiscoveredResources");
            // This self-reference must go before DiscoveredResources is dropped, or the table
            // would block its own removal.
            DropForeignKey("dbo.DiscoveredResources", "DiscoveryRootResourceId", "dbo.DiscoveredResources");
            DropForeignKey("dbo.DiscoveredResources", "DiscoveryJobId", "dbo.DiscoveryJobs");
            // Removes the five indexes that Up put on DiscoveredResources and the two on
            // DiscoveredLinkedResources.
            DropIndex("dbo.DiscoveredResources", new[] { "DiscoveryRootResourceId" });
            DropIndex("dbo.DiscoveredResources", new[] { "PlatformConnectionType" });
            DropIndex("dbo.DiscoveredResources", new[] { "PlatformConnectionId" });
            DropIndex("dbo.DiscoveredResources", new[] { "SourceUniqueId" });
            DropIndex("dbo.DiscoveredResources", new[] { "DiscoveryJobId" });
            DropIndex("dbo.DiscoveredLinkedResources", new[] { "LinkedResourceId" });
            DropIndex("dbo.DiscoveredLinkedResources", new[] { "ParentId" });
            // Once every foreign key is gone, no table references another, so these three drops
            // succeed in any order.
            DropTable("dbo.DiscoveryJobs");
            DropTable("dbo.DiscoveredResources");
            DropTable("dbo.DiscoveredLinkedResources");
        }
    }
}
