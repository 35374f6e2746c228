/*
 * Defines a schema migration that adds role-based access tables: user identities, roles, and two
 * assignment tables that grant a role to an identity either within a resource group or within a
 * subscription. Up builds the tables with their keys, foreign keys and indexes, and Down removes
 * the same objects in reverse dependency order. The assignment tables reference dbo.ResourceGroups
 * and dbo.Subscriptions, which this migration does not create, so those tables must already exist
 * when Up runs.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Roles : DbMigration
    {
        public override void Up()
        {
            // The unique IX_Identity index spans three columns, so one Identity string may appear
            // once for each IdentityType and IdentityGroup pair; the same name stored under two
            // different types gives two rows. RowVersion is a rowversion column that the server
            // changes on every update, so it can serve as a concurrency token.
            CreateTable(
                "dbo.UserIdentities",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Identity = c.String(maxLength: 256),
                        IdentityType = c.Int(nullable: false),
                        IdentityGroup = c.String(maxLength: 200),
                        Alias = c.String(maxLength: 128),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.Identity, t.IdentityType, t.IdentityGroup }, unique: true, name: "IX_Identity");
            
            // The composite primary key lets one identity hold the same role in several resource
            // groups, but only once per group. Cascade deletes remove an assignment when its
            // identity, role or resource group is deleted.
            CreateTable(
                "dbo.UserIdentityResourceGroupRoles",
                c => new
                    {
                        UserIdentityId = c.Long(nullable: false),
                        RoleId = c.Long(nullable: false),
                        ResourceGroupId = c.Long(nullable: false),
                    })
                .PrimaryKey(t => new { t.UserIdentityId, t.RoleId, t.ResourceGroupId })
                .ForeignKey("dbo.UserIdentities", t => t.UserIdentityId, cascadeDelete: true)
                .ForeignKey("dbo.ResourceGroups", t => t.ResourceGroupId, cascadeDelete: true)
                .ForeignKey("dbo.Roles", t => t.RoleId, cascadeDelete: true)
                .Index(t => t.UserIdentityId)
                .Index(t => t.RoleId)
                .Index(t => t.ResourceGroupId);
            
            // IX_RoleName is not unique, so the database allows duplicate role names. NameLower
            // has no length limit and no index.
            CreateTable(
                "dbo.Roles",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Name = c.String(maxLength: 256),
                        NameLower = c.String(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, name: "IX_RoleName");
            
            // Follows the same pattern as the resource group assignments, but is scoped by a
            // string SubscriptionId of up to 128 characters instead of a numeric group id.
            CreateTable(
                "dbo.UserIdentitySubscriptionRoles",
                c => new
                    {
                        UserIdentityId = c.Long(nullable: false),
                        RoleId = c.Long(nullable: false),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => new { t.UserIdentityId, t.RoleId, t.SubscriptionId })
                .ForeignKey("dbo.UserIdentities", t => t.UserIdentityId, cascadeDelete: true)
                .ForeignKey("dbo.Roles", t => t.RoleId, cascadeDelete: true)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId, cascadeDelete: true)
                .Index(t => t.UserIdentityId)
                .Index(t => t.RoleId)
                .Index(t => t.SubscriptionId);
            
        }
        
        /// <summary>
        /// Drops foreign keys first, then indexes, then tables, because a table cannot be dropped
        /// while a constraint still references it.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.UserIdentitySubscriptionRoles", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.UserIdentitySubscriptionRoles", "RoleId", "dbo.Roles");
            DropForeignKey("dbo.UserIdentitySubscriptionRoles", "UserIdentityId", "dbo.UserIdentities");
            DropForeignKey("dbo.UserIdentityResourceGroupRoles", "RoleId", "dbo.Roles");
            DropForeignKey("dbo.UserIdentityResourceGroupRoles", "ResourceGroupId", "dbo.ResourceGroups");
            DropForeignKey("dbo.UserIdentityResourceGroupRoles", "UserIdentityId", "dbo.UserIdentities");
            DropIndex("dbo.UserIdentitySubscriptionRoles", new[] { "SubscriptionId" });
            DropIndex("dbo.UserIdentitySubscriptionRoles", new[] { "RoleId" });
            DropIndex("dbo.UserIdentitySubscriptionRoles", new[] { "UserIdentityId" });
            DropIndex("dbo.Roles", "IX_RoleName");
            DropIndex("dbo.UserIdentityResourceGroupRoles", new[] { "ResourceGroupId" });
            DropIndex("dbo.UserIdentityResourceGroupRoles", new[] { "RoleId" });
            DropIndex("dbo.UserIdentityResourceGroupRoles", new[] { "UserIdentityId" });
            DropIndex("dbo.UserIdentities", "IX_Identity");
            DropTable("dbo.UserIdentitySubscriptionRoles");
            DropTable("dbo.Roles");
            DropTable("dbo.UserIdentityResourceGroupRoles");
            DropTable("dbo.UserIdentities");
        }
    }
}
