/*
 * Entity Framework 6 code-first migration that adds the dbo.WorkFlowOperations table in Up and
 * removes it in Down.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class WorkFlowOperation : DbMigration
    {
        public override void Up()
        {
            // The primary key pairs the identity column with OperationName, so OperationName must
            // be non-null and is capped at 256 characters; Version is a SQL Server rowversion,
            // changed by the server on every row update.
            CreateTable(
                "dbo.WorkFlowOperations",
                c => new
                    {
                        WorkFlowOperationId = c.Long(nullable: false, identity: true),
                        OperationName = c.String(nullable: false, maxLength: 256),
                        WorkFlowId = c.Int(nullable: false),
                        ApprovalUniqueId = c.String(maxLength: 256),
                        Choice = c.String(),
                        IsOperationApproved = c.Boolean(nullable: false),
                        IsApprovalSend = c.Boolean(nullable: false),
                        IsApprovalMailSend = c.Boolean(nullable: false),
                        CreatedOn = c.DateTime(nullable: false),
                        ModifiedOn = c.DateTime(nullable: false),
                        Version = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.WorkFlowOperationId, t.OperationName });
            
        }
        
        public override void Down()
        {
            // Dropping the table discards every stored row, so rolling back loses all workflow
            // operation data.
            DropTable("dbo.WorkFlowOperations");
        }
    }
}
