/*
 * Creates the ComputeInstanceGroups table, keyed by a required Name of up to 128 characters and
 * holding creation and modification times, and adds nullable string columns to ComputeInstances
 * and SubscriptionConnections; Down reverses each step.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ComputeInstanceGroup : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.ComputeInstanceGroups",
                c => new
                    {
                        Name = c.String(nullable: false, maxLength: 128),
                        CreateTime = c.DateTime(nullable: false),
                        ModifiedTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Name);
            
            // The group name is stored as plain text with no foreign key to ComputeInstanceGroups,
            // so the database does not check that the named group exists.
            AddColumn("dbo.ComputeInstances", "ComputeInstanceGroup", c => c.String());
            AddColumn("dbo.SubscriptionConnections", "CustomPropertiesString", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.SubscriptionConnections", "CustomPropertiesString");
            DropColumn("dbo.ComputeInstances", "ComputeInstanceGroup");
            DropTable("dbo.ComputeInstanceGroups");
        }
    }
}
