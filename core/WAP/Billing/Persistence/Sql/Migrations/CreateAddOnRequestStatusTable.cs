namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class CreateAddOnRequestStatusTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(CreateAddOnRequestStatusTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201706220911127_CreateAddOnRequestStatusTable"; }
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
            CreateTable(
                "dbo.AddOnRequestStatus",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        CorelationId = c.String(maxLength: 128),
                        SubscriptionId = c.String(maxLength: 128),
                        Url = c.String(maxLength: 600),
                        AddOnProductCode = c.String(maxLength: 128),
                        RequestType = c.String(maxLength: 128),
                        LastStatusCode = c.Int(nullable: false),
                        StateMessage = c.String(),
                        Attempts = c.Int(nullable: false),
                        IsCompleted = c.Boolean(nullable: false),
                        ExtraDetails = c.String(),
                        CreatedDate = c.DateTime(nullable: false),
                        UpdatedDate = c.DateTime(nullable: false),
                        RequestTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.AddOnRequestStatus", "SubscriptionId", "dbo.Subscriptions");
            DropIndex("dbo.AddOnRequestStatus", new[] { "SubscriptionId" });
            DropTable("dbo.AddOnRequestStatus");
        }
    }
}
