using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Linq.Expressions;
using System.Resources;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class AddBillingInvoiceLineItemsTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddBillingInvoiceLineItemsTable));

        public override void Up()
        {
            CreateTable(
                "dbo.BillingInvoiceLineItems",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        InvoiceId = c.Long(),
                        GroupName = c.String(),
                        Quantity = c.Decimal(nullable: false, precision: 22, scale: 4),
                        MeterName = c.String(maxLength: 400),
                        UnitPrice = c.Decimal(nullable: false, precision: 22, scale: 10),
                        Cost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        StartTime = c.DateTime(),
                        EndTime = c.DateTime(),
                        CreateTime = c.DateTime(nullable: false),
                        ModifyTime = c.DateTime(),
                        DeleteTime = c.DateTime(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.BillingInvoices", t => t.InvoiceId)
                .Index(t => t.InvoiceId);
            
            AddColumn("dbo.BillingInvoices", "RowVersion", c => c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.BillingInvoiceLineItems", "InvoiceId", "dbo.BillingInvoices");
            DropIndex("dbo.BillingInvoiceLineItems", new[] { "InvoiceId" });
            DropColumn("dbo.BillingInvoices", "RowVersion");
            DropTable("dbo.BillingInvoiceLineItems");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201707132221438_AddBillingInvoiceLineItemsTable"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
