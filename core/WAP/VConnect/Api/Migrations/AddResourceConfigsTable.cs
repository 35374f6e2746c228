/*
 * Creates the dbo.ResourceConfigs table on upgrade and removes it on downgrade, as an Entity
 * Framework code-first migration. Up builds the table with an identity key, a cascading foreign
 * key to dbo.ResourceGroups and indexes on SubscriptionId and ResourceGroupId; Down undoes these
 * steps in reverse order.
 */
using System;
using System.Data.Entity.Migrations;

namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    public partial class AddResourceConfigsTable : DbMigration
    {
        /// <summary>
        /// Each row must name an existing dbo.ResourceGroups row, since ResourceGroupId is
        /// non-nullable and bound by the foreign key.
        /// </summary>
        public override void Up()
        {
            // Deleting a resource group also deletes its configs through the cascading key.
            // SubscriptionId is capped at 128 so it can serve as an index key. DeletionTime is
            // optional, so rows need no value before any deletion.
            CreateTable(
                "dbo.ResourceConfigs",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        ResourceGroupName = c.String(maxLength: 100),
                        BackupSchedule = c.Int(nullable: false),
                        ReplicationOption = c.String(),
                        CreationTime = c.DateTime(nullable: false),
                        DeletionTime = c.DateTime(),
                        ModificationTime = c.DateTime(nullable: false),
                        Environment = c.String(),
                        BagId = c.Long(nullable: false),
                        ServiceType = c.Int(nullable: false),
                        TenantId = c.Int(nullable: false),
                        TenantResourceId = c.Int(nullable: false),
                        ResourceGroupId = c.Long(nullable: false),
                        AdditionalTags = c.String(),
                        ExtensionDataId = c.Long(nullable: false),
                        AdditionalData = c.Binary(),
                        UniqueNameType = c.Int(nullable: false),
                        UniqueName = c.String(),
                        ProvisionState = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ResourceGroups", t => t.ResourceGroupId, cascadeDelete: true)
                .Index(t => t.SubscriptionId)
                .Index(t => t.ResourceGroupId);
            
        }
        
        /// <summary>
        /// Reverses Up, returning the schema to its state before this migration.
        /// </summary>
        public override void Down()
        {
            // The constraint and both indexes are dropped before the table, in the reverse of the
            // order Up created them.
            DropForeignKey("dbo.ResourceConfigs", "ResourceGroupId", "dbo.ResourceGroups");
            DropIndex("dbo.ResourceConfigs", new[] { "ResourceGroupId" });
            DropIndex("dbo.ResourceConfigs", new[] { "SubscriptionId" });
            // Dropping the table discards every stored config row, and running Up again does not
            // bring them back.
            DropTable("dbo.ResourceConfigs");
        }
    }
}
