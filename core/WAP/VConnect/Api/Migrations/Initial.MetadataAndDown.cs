namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed partial class Initial : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(Initial));

        string IMigrationMetadata.Id
        {
            get { return "201410170946076_Initial"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Down()
        {
            DropForeignKey("dbo.VMTemplateDefs", "VSphereConnectionId", "dbo.VSphereConnections");
            DropForeignKey("dbo.UsageRecordResources", "UsageRecordId", "dbo.UsageRecords");
            DropForeignKey("dbo.UsageRecordProperties", "UsageRecordId", "dbo.UsageRecords");
            DropForeignKey("dbo.SubscriptionHosts", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionHosts", "VSphereConnectionId", "dbo.VSphereConnections");
            DropForeignKey("dbo.RawUsages", "VMConfigId", "dbo.VMConfigs");
            DropForeignKey("dbo.VMConfigs", "VMRuntime_VMConfigDataId", "dbo.VMRuntimes");
            DropForeignKey("dbo.VMRuntimes", "VMConfigDataId", "dbo.VMConfigs");
            DropForeignKey("dbo.VMConfigs", "VSphereConnectionId", "dbo.VSphereConnections");
            DropForeignKey("dbo.VMConfigs", "ComputeInstanceId", "dbo.ComputeInstances");
            DropForeignKey("dbo.VSphereConnections", "LicenseId", "dbo.Licenses");
            DropIndex("dbo.VMTemplateDefs", new[] { "VSphereConnectionId" });
            DropIndex("dbo.UsageRecordResources", new[] { "UsageRecordId" });
            DropIndex("dbo.UsageRecordProperties", new[] { "UsageRecordId" });
            DropIndex("dbo.UsageRecords", "IX_ResourceSubscriptionStartEnd");
            DropIndex("dbo.SubscriptionHosts", new[] { "VSphereConnectionId" });
            DropIndex("dbo.SubscriptionHosts", new[] { "SubscriptionId" });
            DropIndex("dbo.VMRuntimes", new[] { "VMConfigDataId" });
            DropIndex("dbo.VMConfigs", new[] { "VMRuntime_VMConfigDataId" });
            DropIndex("dbo.VMConfigs", new[] { "ComputeInstanceId" });
            DropIndex("dbo.VMConfigs", new[] { "VSphereConnectionId" });
            DropIndex("dbo.VMConfigs", new[] { "SubscriptionId" });
            DropIndex("dbo.RawUsages", new[] { "VMConfigId" });
            DropIndex("dbo.VSphereConnections", new[] { "LicenseId" });
            DropTable("dbo.VMTemplateDefs");
            DropTable("dbo.UsageRecordResources");
            DropTable("dbo.UsageRecordProperties");
            DropTable("dbo.UsageRecords");
            DropTable("dbo.SubscriptionVUsers");
            DropTable("dbo.Subscriptions");
            DropTable("dbo.SubscriptionHosts");
            DropTable("dbo.VMRuntimes");
            DropTable("dbo.VMConfigs");
            DropTable("dbo.RawUsages");
            DropTable("dbo.Licenses");
            DropTable("dbo.VSphereConnections");
            DropTable("dbo.ComputeInstances");
            DropTable("dbo.CallLogs");
        }
    }
}
