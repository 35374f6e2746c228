using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Linq.Expressions;
using System.Resources;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class AddPricingProfileTypeInPricingProfileTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddPricingProfileTypeInPricingProfileTable));

        public override void Up()
        {
            AddColumn("dbo.PricingProfiles", "PricingProfileType", c => c.Int(nullable: false));
            AddColumn("dbo.PricingProfiles", "PricingProfileTypeString", c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            DropColumn("dbo.PricingProfiles", "PricingProfileTypeString");
            DropColumn("dbo.PricingProfiles", "PricingProfileType");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201707190434394_AddPricingProfileTypeInPricingProfileTable"; }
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
