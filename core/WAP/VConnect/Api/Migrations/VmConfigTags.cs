/*
 * Creates the join table that links VM configs to tags, one row per config and tag pair, and drops
 * it on revert.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VmConfigTags : DbMigration
    {
        public override void Up()
        {
            // VmConfigId is an int while TagId is a long, and each must match the key type of the
            // table it references. Cascade delete removes tag links when a config or a tag is
            // deleted.
            CreateTable(
                "dbo.VmConfigTags",
                c => new
                    {
                        VmConfigId = c.Int(nullable: false),
                        TagId = c.Long(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.VmConfigId, t.TagId })
                .ForeignKey("dbo.Tags", t => t.TagId, cascadeDelete: true)
                .ForeignKey("dbo.VMConfigs", t => t.VmConfigId, cascadeDelete: true)
                .Index(t => t.VmConfigId)
                .Index(t => t.TagId);
            
        }
        
        /// <summary>
        /// Removes the foreign keys and indexes and then the table, undoing Up in reverse order.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.VmConfigTags", "VmConfigId", "dbo.VMConfigs");
            DropForeignKey("dbo.VmConfigTags", "TagId", "dbo.Tags");
            DropIndex("dbo.VmConfigTags", new[] { "TagId" });
            DropIndex("dbo.VmConfigTags", new[] { "VmConfigId" });
            DropTable("dbo.VmConfigTags");
        }
    }
}
