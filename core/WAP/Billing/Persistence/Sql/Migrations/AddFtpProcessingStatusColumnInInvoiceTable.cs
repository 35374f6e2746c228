namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class AddFtpProcessingStatusColumnInInvoiceTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddFtpProcessingStatusColumnInInvoiceTable));

        string IMigrationMetadata.Id
        {
            get { return "201704171010337_AddFtpProcessingStatusColumnInInvoiceTable"; }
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
            AddColumn(
                "dbo.BillingInvoices",
                "ProcessingToFtpServerStatus",
                c => c.Int(nullable: false));
            AddColumn(
                "dbo.BillingInvoices",
                "ProcessingToFtpServerStatusString",
                c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            DropColumn("dbo.BillingInvoices", "ProcessingToFtpServerStatusString");
            DropColumn("dbo.BillingInvoices", "ProcessingToFtpServerStatus");
        }
    }
}
