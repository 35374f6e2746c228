/*
 * Adds a nullable string column, Datastores, to the VSphereConnections table; Down removes it
 * again, discarding any values stored in it.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddDatastoresFieldInVSphereConnectionsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.VSphereConnections", "Datastores", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.VSphereConnections", "Datastores");
        }
    }
}
