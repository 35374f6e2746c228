namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed partial class CreateTable_SubscriptionAddOns : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.SubscriptionAddOns",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        AddOnId = c.String(),
                        AddOnInstanceId = c.String(),
                        IsDeleted = c.Boolean(nullable: false),
                        AddOnName = c.String(),
                        AdminId = c.String(),
                        ExtraResource = c.Decimal(nullable: false, precision: 18, scale: 2),
                        AddOnCreatedDate = c.DateTime(),
                        AddOnModifiedDate = c.DateTime(nullable: false),
                        AddOnDeletionDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.SubscriptionAddOns", "SubscriptionId", "dbo.Subscriptions");
            DropIndex("dbo.SubscriptionAddOns", new[] { "SubscriptionId" });
            DropTable("dbo.SubscriptionAddOns");
        }
    }
}
