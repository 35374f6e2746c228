/*
 * Creates the BackupSchedules table, keyed by an identity Id and linked to dbo.Subscriptions
 * through SubscriptionId. Down takes off the foreign key and its index before dropping the table.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddBackupSchedulesTable : DbMigration
    {
        public override void Up()
        {
            // Besides Id, only RetentionPool and CreatedDate are required. SubscriptionId is
            // nullable and capped at 50 characters, so a schedule row can exist with no
            // subscription.
            CreateTable(
                "dbo.BackupSchedules",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Name = c.String(),
                        VirtualMachineUrlId = c.String(maxLength: 128),
                        ScheduleName = c.String(maxLength: 30),
                        TimeToTrigger = c.String(maxLength: 30),
                        RetentionPool = c.Int(nullable: false),
                        SubscriptionId = c.String(maxLength: 50),
                        ResourceGroupName = c.String(maxLength: 128),
                        CreatedDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
        }
        
        public override void Down()
        {
            // The constraint and index go first, mirroring Up in reverse, so the table itself is
            // dropped last.
            DropForeignKey("dbo.BackupSchedules", "SubscriptionId", "dbo.Subscriptions");
            DropIndex("dbo.BackupSchedules", new[] { "SubscriptionId" });
            DropTable("dbo.BackupSchedules");
        }
    }
}
