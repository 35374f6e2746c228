/*
 * Adds a SubscriptionsPermissions table whose rows point to Subscriptions by string key, and
 * removes it on rollback.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddSubscriptionsPermissionsTable : DbMigration
    {
        public override void Up()
        {
            // SubscriptionId is nullable and its foreign key has no cascade, so a row may have no
            // subscription, and a subscription that still has permission rows cannot be deleted.
            // VSphereConnectionId is required but gets no constraint here.
            CreateTable(
                "dbo.SubscriptionsPermissions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        AuthorizeSet = c.String(maxLength: 300),
                        VSphereConnectionId = c.Int(nullable: false),
                        QuotaSet = c.String(maxLength: 50),
                        VMFolderSelection = c.String(maxLength: 300),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
        }
        
        public override void Down()
        {
            // The foreign key and index are removed before the table itself is dropped.
            DropForeignKey("dbo.SubscriptionsPermissions", "SubscriptionId", "dbo.Subscriptions");
            DropIndex("dbo.SubscriptionsPermissions", new[] { "SubscriptionId" });
            DropTable("dbo.SubscriptionsPermissions");
        }
    }
}
