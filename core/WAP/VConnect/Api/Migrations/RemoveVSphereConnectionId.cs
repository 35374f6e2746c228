/*
 * Runs an embedded SQL script and then drops the VSphereConnectionIdQuota column from
 * Subscriptions; Down re-adds the column as a required int but runs no script.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoveVSphereConnectionId : DbMigration
    {
        public override void Up()
        {
            // Executing the Migration Script (RemoveVSphereConnectionIdMigration.sql)
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            string path = "SelbeLix.WAP.VConnect.Persistence.Sql.Migrations.RemoveVSphereConnectionIdMigration.sql";
            System.IO.Stream fromStream = assembly.GetManifestResourceStream(path);
            // If the resource is missing, the exception stops the migration before anything is
            // queued, so the column is never dropped without the script.
            if (fromStream == null)
            {
                throw new Exception("Migrations.RemoveVSphereConnectionId: Error getting migration script from embedded resource:" + path);
            }
            using (System.IO.StreamReader streamReader = new System.IO.StreamReader(fromStream))
            {
                string script = streamReader.ReadToEnd();
                SelbeLix.WAP.Common.EventLogLogger.LogInfo("Running Migration: RemoveVSphereConnectionId. Script: " + script);
                // Sql queues the script ahead of the DropColumn, so it runs while the column still
                // exists; both log entries are written as Up builds that list, not when the script
                // executes.
                Sql(script);
                SelbeLix.WAP.Common.EventLogLogger.LogInfo("Completed Migration: RemoveVSphereConnectionId");
            }
            DropColumn("dbo.Subscriptions", "VSphereConnectionIdQuota");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Subscriptions", "VSphereConnectionIdQuota", c => c.Int(nullable: false));
        }
    }
}
