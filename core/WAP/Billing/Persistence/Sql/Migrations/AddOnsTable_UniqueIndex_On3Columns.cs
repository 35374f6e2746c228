namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed partial class AddOnsTable_UniqueIndex_On3Columns : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.SubscriptionAddOns", "AddOnId", c => c.String(maxLength: 128));
            AlterColumn("dbo.SubscriptionAddOns", "AddOnInstanceId", c => c.String(maxLength: 128));
            AlterColumn("dbo.SubscriptionAddOns", "AddOnName", c => c.String(maxLength: 600));
            AlterColumn("dbo.SubscriptionAddOns", "AdminId", c => c.String(maxLength: 128));
            CreateIndex("dbo.SubscriptionAddOns", new[] { "SubscriptionId", "AddOnId", "AddOnInstanceId" }, unique: true, name: "IX_SubscriptionId_AddOnId_InstanceId");
        }
        
        public override void Down()
        {
            DropIndex("dbo.SubscriptionAddOns", "IX_SubscriptionId_AddOnId_InstanceId");
            AlterColumn("dbo.SubscriptionAddOns", "AdminId", c => c.String());
            AlterColumn("dbo.SubscriptionAddOns", "AddOnName", c => c.String());
            AlterColumn("dbo.SubscriptionAddOns", "AddOnInstanceId", c => c.String());
            AlterColumn("dbo.SubscriptionAddOns", "AddOnId", c => c.String());
        }
    }
}
