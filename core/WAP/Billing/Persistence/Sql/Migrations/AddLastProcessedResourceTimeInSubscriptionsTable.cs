namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class AddLastProcessedResourceTimeInSubscriptionsTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddLastProcessedResourceTimeInSubscriptionsTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201801111038394_AddLastProcessedResourceTimeInSubscriptionsTable"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.Subscriptions", "LastProcessedResourceUtilizationTime", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Subscriptions", "LastProcessedResourceUtilizationTime");
        }
    }
}
