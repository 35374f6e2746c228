/*
 * Creates a quota table and a settings table holding values per quota, with Down removing both in
 * reverse order.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class NamedQuota_Tables : DbMigration
    {
        public override void Up()
        {
            // Quotas get a database-generated identity key, and the unique index on Name rejects
            // two quotas with the same name.
            CreateTable(
                "dbo.Quotas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 128),
                        Type = c.String(nullable: false, maxLength: 12),
                        CreatedAt = c.DateTime(nullable: false),
                        ModifiedAt = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // Each setting is keyed by Name plus QuotaId, so a name appears once per quota;
            // cascade delete removes a quota's settings with it.
            CreateTable(
                "dbo.QuotaSettings",
                c => new
                    {
                        Name = c.String(nullable: false, maxLength: 128),
                        QuotaId = c.Int(nullable: false),
                        Value = c.String(),
                    })
                .PrimaryKey(t => new { t.Name, t.QuotaId })
                .ForeignKey("dbo.Quotas", t => t.QuotaId, cascadeDelete: true)
                .Index(t => t.QuotaId);
            
        }
        
        public override void Down()
        {
            // The foreign key and indexes go before the tables, and QuotaSettings before Quotas,
            // because it references Quotas.
            DropForeignKey("dbo.QuotaSettings", "QuotaId", "dbo.Quotas");
            DropIndex("dbo.QuotaSettings", new[] { "QuotaId" });
            DropIndex("dbo.Quotas", new[] { "Name" });
            DropTable("dbo.QuotaSettings");
            DropTable("dbo.Quotas");
        }
    }
}
