using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Linq.Expressions;
using System.Resources;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class AddBasePricingProfileMappingtable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddBasePricingProfileMappingtable));

        public override void Up()
        {
            CreateTable(
                "dbo.BasePricingProfileMapping",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ProfileId = c.Int(nullable: false),
                        BaseProfileType = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PricingProfiles", t => t.ProfileId, cascadeDelete: true)
                .Index(t => t.ProfileId);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.BasePricingProfileMapping", "ProfileId", "dbo.PricingProfiles");
            DropIndex("dbo.BasePricingProfileMapping", new[] { "ProfileId" });
            DropTable("dbo.BasePricingProfileMapping");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201707201209382_AddBasePricingProfileMappingtable"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
