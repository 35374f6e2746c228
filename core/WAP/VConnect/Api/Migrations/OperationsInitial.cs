/*
 * Entity Framework migration that creates the Deployments and Operations tables and removes them
 * again. Up creates Deployments first because each Operations row points to a deployment through a
 * foreign key. Down undoes the same steps in reverse order. Each table has a rowversion column
 * that SQL Server changes on every write to a row, so updates can check it for concurrency.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class OperationsInitial : DbMigration
    {
        public override void Up()
        {
            // DeploymentId is an identity bigint, so the database assigns it. String columns given
            // no maxLength, such as ResourceGroup and Parameters, have no length limit. State is a
            // required int.
            CreateTable(
                "dbo.Deployments",
                c => new
                    {
                        DeploymentId = c.Long(nullable: false, identity: true),
                        HubName = c.String(maxLength: 128),
                        TemplateName = c.String(maxLength: 128),
                        ParametersTemplateName = c.String(maxLength: 128),
                        ResourceGroup = c.String(),
                        Location = c.String(maxLength: 50),
                        State = c.Int(nullable: false),
                        ResourceProperties = c.String(),
                        Parameters = c.String(),
                        TimestampCreatedUtc = c.DateTime(nullable: false),
                        TimestampLastUpdatedUtc = c.DateTime(nullable: false),
                        TimestampCompletedUtc = c.DateTime(nullable: false),
                        FingerPrint = c.String(),
                        rowversion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.DeploymentId);
            
            // DeploymentId is required, so every operation must belong to an existing deployment.
            // Because of cascadeDelete, deleting a deployment also deletes all of its operations.
            // The index on DeploymentId speeds up finding a deployment's operations and the
            // cascade checks.
            CreateTable(
                "dbo.Operations",
                c => new
                    {
                        OperationId = c.Long(nullable: false, identity: true),
                        GroupId = c.String(maxLength: 128),
                        ActionType = c.Int(nullable: false),
                        DeploymentId = c.Long(nullable: false),
                        ClientRequestId = c.String(maxLength: 1000),
                        DeploymentState_DeploymentState = c.String(),
                        DeploymentState_DeploymentParameters = c.String(),
                        DeploymentState_DeploymentCustomState = c.String(),
                        DeploymentState_TimestampCreatedUtc = c.DateTime(nullable: false),
                        OperationState = c.String(),
                        ConditionalExecutionFlags = c.Long(nullable: false),
                        Sequence = c.Int(nullable: false),
                        Status = c.String(maxLength: 50),
                        RetryAttempt = c.Int(nullable: false),
                        TimestampCreatedUtc = c.DateTime(nullable: false),
                        TimestampLastUpdatedUtc = c.DateTime(nullable: false),
                        ErrorMessage = c.String(),
                        Inputs = c.String(),
                        InputsAtService = c.String(),
                        Outputs = c.String(),
                        Duration = c.Double(nullable: false),
                        RunnerInstanceId = c.String(maxLength: 50),
                        Progress = c.Int(nullable: false),
                        PingTimestampUtc = c.DateTime(nullable: false),
                        ChunkedLongOutput = c.Int(nullable: false),
                        LongOutputSize = c.Int(nullable: false),
                        rowversion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.OperationId)
                .ForeignKey("dbo.Deployments", t => t.DeploymentId, cascadeDelete: true)
                .Index(t => t.DeploymentId);
        }
        
        /// <summary>
        /// Runs the steps of Up backwards, so the foreign key and index go before the tables they
        /// use.
        /// </summary>
        public override void Down()
        {
            // The constraint is removed while both tables still exist, using the same column and
            // table names that Up gave it.
            DropForeignKey("dbo.Operations", "DeploymentId", "dbo.Deployments");
            DropIndex("dbo.Operations", new[] { "DeploymentId" });
            DropTable("dbo.Operations");
            // Deployments is dropped last, because no foreign key may still point to it when it
            // goes.
            DropTable("dbo.Deployments");
        }
    }
}
