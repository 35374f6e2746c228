/*
 * Entity Framework migration that creates four agent tables and changes the invoice send info
 * table by adding an Exception column and capping three external columns at fixed lengths. Up
 * applies these changes. Down undoes them in reverse order, widening the columns back to unbounded
 * strings before dropping the new column and tables. The migration's Id and target model come from
 * the partial class's metadata half.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    
    public partial class AgentAndExceptionToInvoiceSendInfo : DbMigration
    {
        public override void Up()
        {
            // Each command row gets an identity long key. EnqueuedAt and DequeuedAt are both
            // non-nullable, so every insert must supply both timestamps.
            CreateTable(
                "dbo.AgentCommands",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        CommandName = c.String(),
                        ComputerName = c.String(),
                        UserName = c.String(),
                        UserDisplayName = c.String(),
                        UserSubscriptionAdName = c.Int(nullable: false),
                        Parameters = c.String(),
                        EnqueuedAt = c.DateTime(nullable: false),
                        DequeuedAt = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.AgentHeartbeats",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ComputerName = c.String(),
                        ComputerDomain = c.String(),
                        HeartbeatAt = c.DateTime(nullable: false),
                        IsRunningInSrv = c.Boolean(nullable: false),
                        AgentVersion = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.AgentLogs",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ComputerName = c.String(),
                        LogMessage = c.String(),
                        CreatedAt = c.DateTime(nullable: false),
                        ContextId = c.String(),
                        Index = c.Int(nullable: false),
                        StackTrace = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // Agents is keyed by ComputerName instead of a surrogate id. Its maxLength of 128
            // keeps the key column below nvarchar(max), which SQL Server cannot use as a primary
            // key.
            CreateTable(
                "dbo.Agents",
                c => new
                    {
                        ComputerName = c.String(nullable: false, maxLength: 128),
                        ComputerDomain = c.String(),
                        LastHeartbeatIndex = c.Int(nullable: false),
                        CommandName = c.String(),
                        LastLogIndex = c.Int(nullable: false),
                        LastWriteAt = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.ComputerName);
            
            // Exception is an unbounded nullable string, so existing rows simply get null.
            AddColumn("dbo.BillingInvoiceSendInfos", "Exception", c => c.String());
            // Narrowing a column to 1000 or 128 characters makes SQL Server reject the alter if
            // any stored value is longer.
            AlterColumn("dbo.BillingInvoiceSendInfos", "ExternalInvoiceProvider", c => c.String(maxLength: 1000));
            AlterColumn("dbo.BillingInvoiceSendInfos", "ExternalClientId", c => c.String(maxLength: 128));
            AlterColumn("dbo.BillingInvoiceSendInfos", "ExternalInvoiceResultId", c => c.String(maxLength: 128));
        }
        
        /// <summary>
        /// Steps mirror Up in reverse, so the columns are restored before the tables disappear.
        /// </summary>
        public override void Down()
        {
            AlterColumn("dbo.BillingInvoiceSendInfos", "ExternalInvoiceResultId", c => c.String());
            AlterColumn("dbo.BillingInvoiceSendInfos", "ExternalClientId", c => c.String());
            AlterColumn("dbo.BillingInvoiceSendInfos", "ExternalInvoiceProvider", c => c.String());
            DropColumn("dbo.BillingInvoiceSendInfos", "Exception");
            // No foreign keys link these four tables, so their drop order among themselves carries
            // no constraint.
            DropTable("dbo.Agents");
            DropTable("dbo.AgentLogs");
            DropTable("dbo.AgentHeartbeats");
            DropTable("dbo.AgentCommands");
        }
    }
}
