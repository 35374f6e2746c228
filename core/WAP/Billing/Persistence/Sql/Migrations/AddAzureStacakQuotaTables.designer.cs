namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAzureStacakQuotaTables : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.AzureStackQuotaDailyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        MeteredResourceId = c.String(maxLength: 128),
                        LocationName = c.String(maxLength: 128),
                        OfferName = c.String(maxLength: 128),
                        PlanName = c.String(maxLength: 128),
                        QuotaName = c.String(maxLength: 128),
                        EndValue = c.Decimal(nullable: false, precision: 18, scale: 2),
                        StartValue = c.Decimal(nullable: false, precision: 18, scale: 2),
                        HostName = c.String(),
                        IsProcessed = c.Boolean(nullable: false),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                        RecordedTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId, name: "IX_SubscriptionId_MeteredResourceId")
                .Index(t => t.IsProcessed)
                .Index(t => t.StartTime);
            
            CreateTable(
                "dbo.AzureStackQuotaHourlyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        MeteredResourceId = c.String(maxLength: 128),
                        LocationName = c.String(maxLength: 128),
                        OfferName = c.String(maxLength: 128),
                        PlanName = c.String(maxLength: 128),
                        QuotaName = c.String(maxLength: 128),
                        EndValue = c.Decimal(nullable: false, precision: 18, scale: 2),
                        StartValue = c.Decimal(nullable: false, precision: 18, scale: 2),
                        HostName = c.String(),
                        IsProcessed = c.Boolean(nullable: false),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                        RecordedTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId, name: "IX_SubscriptionId_MeteredResourceId")
                .Index(t => t.IsProcessed)
                .Index(t => t.StartTime);
            
            CreateTable(
                "dbo.AzureStackQuotaMonthlyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        MeteredResourceId = c.String(maxLength: 128),
                        LocationName = c.String(maxLength: 128),
                        OfferName = c.String(maxLength: 128),
                        PlanName = c.String(maxLength: 128),
                        QuotaName = c.String(maxLength: 128),
                        EndValue = c.Decimal(nullable: false, precision: 18, scale: 2),
                        StartValue = c.Decimal(nullable: false, precision: 18, scale: 2),
                        HostName = c.String(),
                        IsProcessed = c.Boolean(nullable: false),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                        RecordedTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId, name: "IX_SubscriptionId_MeteredResourceId")
                .Index(t => t.IsProcessed)
                .Index(t => t.StartTime);
        }
        
        public override void Down()
        {
            DropIndex("dbo.AzureStackQuotaMonthlyRecords", new[] { "StartTime" });
            DropIndex("dbo.AzureStackQuotaMonthlyRecords", new[] { "IsProcessed" });
            DropIndex("dbo.AzureStackQuotaMonthlyRecords", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.AzureStackQuotaHourlyRecords", new[] { "StartTime" });
            DropIndex("dbo.AzureStackQuotaHourlyRecords", new[] { "IsProcessed" });
            DropIndex("dbo.AzureStackQuotaHourlyRecords", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.AzureStackQuotaDailyRecords", new[] { "StartTime" });
            DropIndex("dbo.AzureStackQuotaDailyRecords", new[] { "IsProcessed" });
            DropIndex("dbo.AzureStackQuotaDailyRecords", "IX_SubscriptionId_MeteredResourceId");
            DropTable("dbo.AzureStackQuotaMonthlyRecords");
            DropTable("dbo.AzureStackQuotaHourlyRecords");
            DropTable("dbo.AzureStackQuotaDailyRecords");
        }
    }
}
