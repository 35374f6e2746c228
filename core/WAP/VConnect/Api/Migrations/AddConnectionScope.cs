/*
 * Adds scope columns to the platform and vSphere connection tables, and removes them again on
 * rollback; Entity Framework migrations call Up when moving forward and Down when reverting.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddConnectionScope : DbMigration
    {
        public override void Up()
        {
            // Scope is a required integer, while ScopeId and ScopeString are nullable strings;
            // only the platform table gets ScopeString.
            AddColumn("dbo.PlatformConnections", "Scope", c => c.Int(nullable: false));
            AddColumn("dbo.PlatformConnections", "ScopeId", c => c.String());
            AddColumn("dbo.PlatformConnections", "ScopeString", c => c.String());
            AddColumn("dbo.VSphereConnections", "Scope", c => c.Int(nullable: false));
            AddColumn("dbo.VSphereConnections", "ScopeId", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.VSphereConnections", "ScopeId");
            DropColumn("dbo.VSphereConnections", "Scope");
            DropColumn("dbo.PlatformConnections", "ScopeString");
            DropColumn("dbo.PlatformConnections", "ScopeId");
            DropColumn("dbo.PlatformConnections", "Scope");
        }
    }
}
