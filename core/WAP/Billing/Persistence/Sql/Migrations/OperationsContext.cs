namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class OperationsContext : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(OperationsContext));
        
        string IMigrationMetadata.Id
        {
            get { return "201603220040131_OperationsContext"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            CreateTable(
                "dbo.Deployments",
                c => new
                    {
                        DeploymentId = c.Long(nullable: false, identity: true),
                        ResourceId = c.String(nullable: false, maxLength: 128),
                        ResourceType = c.String(nullable: false, maxLength: 128),
                        DeploymentName = c.String(nullable: false, maxLength: 128),
                        DeploymentStatus = c.String(nullable: false, maxLength: 128),
                        OperationId = c.String(nullable: false, maxLength: 128),
                        OperationStatus = c.String(nullable: false, maxLength: 128),
                        DeploymentEntity = c.String(nullable: false),
                        DeploymentEntityIndexInfo = c.String(maxLength: 50),
                        SubscriptionId = c.Int(nullable: false),
                        BillingPeriod = c.String(nullable: false),
                        CSPSubscriptionId = c.String(nullable: false),
                        CSPOfferId = c.String(nullable: false, maxLength: 50),
                        CreateDateTime = c.DateTime(nullable: false),
                        LastActionDateTime = c.DateTime(nullable: false),
                        CreateByUser = c.String(nullable: false, maxLength: 256),
                        CorrelationId = c.Long(nullable: false),
                        ApiVersion = c.Int(nullable: false),
                        GlobalAdminUser = c.String(nullable: false, maxLength: 256),
                        DeploymentEntityState = c.Int(nullable: false),
                        LastStateAction = c.Int(nullable: false),
                        LastActionDateTimeUTC = c.DateTime(nullable: false),
                        CreateDateTimeUTC = c.DateTime(nullable: false),
                        SID = c.String(maxLength: 512),
                        rowversion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.DeploymentId)
                .Index(t => new { t.ResourceId, t.ResourceType });
            
            CreateTable(
                "dbo.Operations",
                c => new
                    {
                        OperationId = c.Long(nullable: false, identity: true),
                        ResourceId = c.String(nullable: false, maxLength: 128),
                        ActionName = c.String(nullable: false, maxLength: 512),
                        CSPOperationId = c.String(nullable: false, maxLength: 2048),
                        DefinitionId = c.Int(nullable: false),
                        OperationInstanceId = c.Long(nullable: false),
                        OperationInstanceVersion = c.String(nullable: false, maxLength: 1000),
                        OperationInstanceStatus = c.String(nullable: false),
                        OperationInstanceProgress = c.String(nullable: false),
                        StartedTime = c.DateTime(nullable: false),
                        CompletedTime = c.DateTime(nullable: false),
                        ExternalStatusPoller = c.String(nullable: false),
                        ActionId = c.Long(nullable: false),
                        DefinitionSubStatus = c.String(nullable: false, maxLength: 50),
                        OperationInstanceSubStatus = c.Int(nullable: false),
                        Cost = c.Double(nullable: false),
                        ModifiedOn = c.DateTime(nullable: false),
                        Parameters = c.String(nullable: false),
                        AllowedParametersType = c.String(nullable: false),
                        GlobalAdminUser = c.String(nullable: false, maxLength: 256),
                        CSPSubscriptionId = c.String(nullable: false, maxLength: 50),
                        CreateByUser = c.String(nullable: false, maxLength: 256),
                        CorrelationId = c.Long(nullable: false),
                        StateActionId = c.Int(nullable: false),
                        WAPOperationId = c.String(nullable: false),
                        CreateDateTime = c.DateTime(nullable: false),
                        AdditionlResultSet = c.String(),
                        ActionName2 = c.String(),
                        DeploymentId = c.Long(nullable: false),
                        ApiVersion2 = c.Int(nullable: false),
                        CPVersion = c.Int(nullable: false),
                        PaymentInfo = c.String(nullable: false),
                        PluginValidationResult = c.String(nullable: false),
                        OperationDisplayResult = c.String(nullable: false),
                        OperationDisplayResultMD5 = c.Int(nullable: false),
                        LastRefreshTimeInUTC2 = c.DateTime(nullable: false),
                        EvaluatedCPForCPVersion = c.Int(nullable: false),
                        PaymentInfoApiVersion = c.Int(nullable: false),
                        ParametersApiVersion = c.Int(nullable: false),
                        PluginValidationResultApiVersion = c.Int(nullable: false),
                        ParamsChecksum = c.String(nullable: false, maxLength: 50),
                        PaymentEngineReadOnlySource = c.DateTime(nullable: false),
                        ResourceApiInstanceView = c.String(nullable: false),
                        ResourceOperationInstance = c.String(nullable: false),
                        rowversion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        ApiParametersV2 = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.OperationId)
                .ForeignKey("dbo.Deployments", t => t.DeploymentId)
                .Index(t => t.DeploymentId);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Operations", "DeploymentId", "dbo.Deployments");
            DropIndex("dbo.Operations", new[] { "DeploymentId" });
            DropIndex("dbo.Deployments", new[] { "ResourceId", "ResourceType" });
            DropTable("dbo.Operations");
            DropTable("dbo.Deployments");
        }
    }
}
