/*
 * Creates the ResourceUtilization table, whose rows record metered and actual quantities for a
 * tenant and subscription over a usage time window; Down drops the table along with all its rows.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddResourceUtilizationTable : DbMigration
    {
        public override void Up()
        {
            // Id is a database-generated identity primary key. TenantId and Status have length
            // caps, while the other string columns are unbounded. The quantities and both times
            // are required.
            CreateTable(
                "dbo.ResourceUtilization",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        TenantId = c.String(maxLength: 400),
                        SubscriptionId = c.String(),
                        FlowNamespace = c.String(),
                        Instance1Id = c.String(),
                        Instance2Id = c.String(),
                        MeteredQuantity = c.Long(nullable: false),
                        ActualQuantity = c.Long(nullable: false),
                        UsageStartTime = c.DateTime(nullable: false),
                        UsageEndTime = c.DateTime(nullable: false),
                        Status = c.String(maxLength: 200),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.ResourceUtilization");
        }
    }
}
