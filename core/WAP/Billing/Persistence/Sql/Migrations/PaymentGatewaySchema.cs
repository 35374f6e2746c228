namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class PaymentGatewaySchema : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(PaymentGatewaySchema));

        public override void Up()
        {
            CreateTable(
                "dbo.Countries",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Code = c.String(nullable: false, maxLength: 2, unicode: false),
                        Name = c.String(nullable: false, maxLength: 150, unicode: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Code, unique: true);
            
            CreateTable(
                "Payment.PaymentMethods",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        AccountNumberMask = c.String(nullable: false, maxLength: 20, unicode: false),
                        Enabled = c.Boolean(nullable: false),
                        Name = c.String(nullable: false, maxLength: 400),
                        CreatedOnUtc = c.DateTime(nullable: false),
                        CreatedBy = c.String(nullable: false, maxLength: 400),
                        LastModifiedOnUtc = c.DateTime(nullable: false),
                        LastModifiedBy = c.String(nullable: false, maxLength: 400),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.AccountNumberMask, unique: true);
            
            CreateTable(
                "Payment.PaymentGatewayConnections",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 128, unicode: false),
                        DisplayName = c.String(nullable: false, maxLength: 500),
                        Description = c.String(nullable: false, maxLength: 1000),
                        Enabled = c.Boolean(nullable: false),
                        CreatedOnUtc = c.DateTime(nullable: false),
                        CreatedBy = c.String(nullable: false, maxLength: 400),
                        LastModifiedOnUtc = c.DateTime(nullable: false),
                        LastModifiedBy = c.String(nullable: false, maxLength: 400),
                        Properties = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            CreateTable(
                "Payment.PaymentTransactions",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        PaymentGatewayConnectionId = c.Long(nullable: false),
                        Type = c.Int(nullable: false),
                        ExternalTransactionId = c.Long(nullable: false),
                        InternalTransactionId = c.String(nullable: false, maxLength: 50, unicode: false),
                        InternalResourceId = c.String(nullable: false, maxLength: 50, unicode: false),
                        BillingPeriod = c.Decimal(nullable: false, precision: 18, scale: 2),
                        InvoiceNumber = c.String(maxLength: 25, unicode: false),
                        PurchaseOrderNumber = c.String(maxLength: 50, unicode: false),
                        Description = c.String(maxLength: 255, unicode: false),
                        CreatedOnUtc = c.DateTime(nullable: false),
                        CreatedBy = c.String(nullable: false, maxLength: 400),
                        LastModifiedOnUtc = c.DateTime(nullable: false),
                        LastModifiedBy = c.String(nullable: false, maxLength: 400),
                        TenantPaymentProfileId = c.Long(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.PaymentGatewayConnectionId, unique: false, name: "IX_PaymentGatewayConnectionId")
                .Index(t => t.TenantPaymentProfileId);
            
            CreateTable(
                "dbo.TenantBasicProfiles",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Active = c.Boolean(nullable: false),
                        Address1 = c.String(nullable: false, maxLength: 60, unicode: false),
                        Address2 = c.String(maxLength: 60, unicode: false),
                        City = c.String(nullable: false, maxLength: 40, unicode: false),
                        CompanyName = c.String(nullable: false, maxLength: 60, unicode: false),
                        CompleteBillingAddress = c.String(maxLength: 60, unicode: false),
                        CompleteShippingAddress = c.String(maxLength: 60, unicode: false),
                        ContactFirstName = c.String(nullable: false, maxLength: 50, unicode: false),
                        ContactLastName = c.String(nullable: false, maxLength: 60, unicode: false),
                        ContactPhone = c.String(nullable: false, maxLength: 10, unicode: false),
                        BillingCountryId = c.Long(nullable: false),
                        BillingEmailAddress = c.String(nullable: false, maxLength: 15, unicode: false),
                        ExternalOrganizationId = c.String(nullable: false, maxLength: 255, unicode: false),
                        PostalCode = c.String(nullable: false, maxLength: 60, unicode: false),
                        ShippingAddress1 = c.String(maxLength: 60, unicode: false),
                        ShippingAddress2 = c.String(maxLength: 60, unicode: false),
                        ShippingCity = c.String(maxLength: 40, unicode: false),
                        ShippingCompanyName = c.String(maxLength: 60, unicode: false),
                        ShippingCountryId = c.Long(nullable: false),
                        ShippingEmailAddress = c.String(maxLength: 50, unicode: false),
                        ShippingPhoneNumber = c.String(maxLength: 10, unicode: false),
                        ShippingPostalCode = c.String(maxLength: 60, unicode: false),
                        ShippingRegion = c.String(maxLength: 60, unicode: false),
                        ShippingSubRegion = c.String(maxLength: 60, unicode: false),
                        State = c.String(maxLength: 60, unicode: false),
                        TenantName = c.String(nullable: false, maxLength: 15, unicode: false),
                        VATRegistrationNumber = c.String(maxLength: 255, unicode: false),
                        CreatedOnUtc = c.DateTime(nullable: false),
                        CreatedBy = c.String(nullable: false, maxLength: 400),
                        LastModifiedOnUtc = c.DateTime(nullable: false),
                        LastModifiedBy = c.String(nullable: false, maxLength: 400),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Countries", t => t.BillingCountryId)
                .ForeignKey("dbo.Countries", t => t.ShippingCountryId)
                .Index(t => t.BillingCountryId)
                .Index(t => t.BillingEmailAddress, unique: true)
                .Index(t => t.ShippingCountryId);
            
            CreateTable(
                "Payment.TenantPaymentProfiles",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        PaymentGatewayConnectionId = c.Long(nullable: false),
                        PaymentMethodId = c.Long(nullable: false),
                        PaymentGatewayUserProfileIdentifier = c.String(nullable: false, maxLength: 15, unicode: false),
                        Description = c.String(maxLength: 255, unicode: false),
                        CreatedOnUtc = c.DateTime(nullable: false),
                        CreatedBy = c.String(nullable: false, maxLength: 400),
                        LastModifiedOnUtc = c.DateTime(nullable: false),
                        LastModifiedBy = c.String(nullable: false, maxLength: 400),
                        TenantBasicProfileId = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Payment.PaymentGatewayConnections", t => t.PaymentGatewayConnectionId)
                .ForeignKey("Payment.PaymentMethods", t => t.PaymentMethodId)
                .ForeignKey("dbo.TenantBasicProfiles", t => t.TenantBasicProfileId)
                .Index(t => new { t.TenantBasicProfileId, t.PaymentMethodId }, unique: true, name: "IX_TenantProfileId_PaymentMethodId")
                .Index(t => t.PaymentGatewayConnectionId)
                .Index(t => t.PaymentGatewayUserProfileIdentifier, unique: true);
            
            CreateTable(
                "Payment.TenantPayments",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        TenantPaymentProfileId = c.Long(nullable: false),
                        BillingPeriod = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PurchaseOrderNumber = c.String(nullable: false, maxLength: 500),
                        Description = c.String(nullable: false, maxLength: 1000),
                        CreatedOnUtc = c.DateTime(nullable: false),
                        CreatedBy = c.String(nullable: false, maxLength: 400),
                        LastModifiedOnUtc = c.DateTime(nullable: false),
                        LastModifiedBy = c.String(nullable: false, maxLength: 400),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Payment.TenantPaymentProfiles", t => t.TenantPaymentProfileId)
                .Index(t => t.TenantPaymentProfileId);
            
            CreateTable(
                "Payment.CreditCardPaymentMethods",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        CardType = c.String(nullable: false, maxLength: 3, unicode: false),
                        CardHolderName = c.String(nullable: false, maxLength: 50, unicode: false),
                        ExpirationMonthAndYear = c.String(nullable: false, maxLength: 50, unicode: false),
                        CustomerName = c.String(maxLength: 50, unicode: false),
                        ExpirationYear = c.String(nullable: false, maxLength: 7, unicode: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Payment.PaymentMethods", t => t.Id)
                .Index(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropForeignKey("Payment.CreditCardPaymentMethods", "Id", "Payment.PaymentMethods");
            DropForeignKey("Payment.TenantPayments", "TenantPaymentProfileId", "Payment.TenantPaymentProfiles");
            DropForeignKey("Payment.TenantPaymentProfiles", "TenantBasicProfileId", "dbo.TenantBasicProfiles");
            DropForeignKey("dbo.TenantBasicProfiles", "ShippingCountryId", "dbo.Countries");
            DropForeignKey("dbo.TenantBasicProfiles", "BillingCountryId", "dbo.Countries");
            DropForeignKey("Payment.TenantPaymentProfiles", "PaymentMethodId", "Payment.PaymentMethods");
            DropForeignKey("Payment.TenantPaymentProfiles", "PaymentGatewayConnectionId", "Payment.PaymentGatewayConnections");
            DropIndex("Payment.CreditCardPaymentMethods", new[] { "Id" });
            DropIndex("Payment.TenantPayments", new[] { "TenantPaymentProfileId" });
            DropIndex("dbo.TenantBasicProfiles", new[] { "ShippingCountryId" });
            DropIndex("dbo.TenantBasicProfiles", new[] { "BillingEmailAddress" });
            DropIndex("dbo.TenantBasicProfiles", new[] { "BillingCountryId" });
            DropIndex("Payment.TenantPaymentProfiles", new[] { "PaymentGatewayUserProfileIdentifier" });
            DropIndex("Payment.TenantPaymentProfiles", new[] { "PaymentGatewayConnectionId" });
            DropIndex("Payment.TenantPaymentProfiles", "IX_TenantProfileId_PaymentMethodId");
            DropIndex("Payment.PaymentTransactions", new[] { "TenantPaymentProfileId" });
            DropIndex("Payment.PaymentTransactions", new[] { "PaymentGatewayConnectionId" });
            DropIndex("Payment.PaymentGatewayConnections", new[] { "Name" });
            DropIndex("Payment.PaymentMethods", new[] { "AccountNumberMask" });
            DropIndex("dbo.Countries", new[] { "Code" });
            DropTable("Payment.CreditCardPaymentMethods");
            DropTable("Payment.TenantPayments");
            DropTable("dbo.TenantBasicProfiles");
            DropTable("Payment.TenantPaymentProfiles");
            DropTable("Payment.PaymentTransactions");
            DropTable("Payment.PaymentGatewayConnections");
            DropTable("Payment.PaymentMethods");
            DropTable("dbo.Countries");
        }

        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "201605231722113_PaymentGatewaySchema"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
