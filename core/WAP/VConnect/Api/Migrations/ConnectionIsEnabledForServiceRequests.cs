/*
 * Adds an IsEnabledForServiceRequests flag, defaulting to false, to both the platform and vSphere
 * connection tables. Down removes them in reverse order.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ConnectionIsEnabledForServiceRequests : DbMigration
    {
        public override void Up()
        {
            // With default false, every connection that existed before stays off until it is
            // enabled.
            AddColumn("dbo.PlatformConnections", "IsEnabledForServiceRequests", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.VSphereConnections", "IsEnabledForServiceRequests", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.VSphereConnections", "IsEnabledForServiceRequests");
            DropColumn("dbo.PlatformConnections", "IsEnabledForServiceRequests");
        }
    }
}
