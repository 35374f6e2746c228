using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Linq.Expressions;
using System.Resources;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class AddLastIdDataColumn : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddLastIdDataColumn));

        public override void Up()
        {
            AddColumn("dbo.UsageProcessingStates", "LastUsageIdData", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.UsageProcessingStates", "LastUsageIdData");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201707241212499_AddLastIdDataColumn"; }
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
