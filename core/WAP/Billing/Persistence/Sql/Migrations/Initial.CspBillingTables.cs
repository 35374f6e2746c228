/*
 * Creates and drops three CSP billing tables for the Initial migration: externally sourced line
 * items, a keyed settings row for synchronisation and monthly adjustments. The up and down halves
 * are private members of the partial Initial class and run only when another member calls them. No
 * foreign keys link these tables, so the down half drops them in plain reverse order.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    public sealed partial class Initial : DbMigration, IMigrationMetadata
    {
		private void UpCspBillingTables()
		{
            // RowVersion is a rowversion column that SQL Server rewrites on every update, so a
            // writer holding an older value can detect that the row changed in between. PlanId is
            // required text here, unlike the Long PlanId of Cloud.Resources.
            CreateTable(
                "dbo.BillingLineItemExternal",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        PlanId = c.String(nullable: false, maxLength: 128),
                        SubPlanId = c.String(maxLength: 128),
                        ServiceId = c.String(maxLength: 128),
                        MeteredUnitId = c.String(maxLength: 128),
                        MeteredResourceId = c.String(maxLength: 128),
                        ExternalRef = c.String(maxLength: 4000),
                        TxHeader = c.String(),
                        CreatedDateTime = c.DateTime(nullable: false),
                        ModifiedDateTime = c.DateTime(nullable: false),
                        UploadDateTime = c.DateTime(nullable: false),
                        TxDateTime = c.DateTime(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id);
            
            // BillingSettingId is a caller-supplied string key, so each setting id maps to exactly
            // one row holding PreviousLedgerTxId and LastSynchronizedDateTime; inserting an
            // existing id fails.
            CreateTable(
                "dbo.BillingSetting",
                c => new
                    {
                        BillingSettingId = c.String(nullable: false, maxLength: 128),
                        PreviousLedgerTxId = c.Long(nullable: false),
                        LastSynchronizedDateTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.BillingSettingId);
            
            // Id is a caller-supplied string rather than an identity; Year and Month are separate
            // integers with no range check, and Version is the only nullable non-text column.
            CreateTable(
                "dbo.CspBillingAdjustment",
                c => new
                    {
                        Id = c.String(nullable: false, maxLength: 128),
                        CspAccountId = c.String(),
                        Year = c.Int(nullable: false),
                        Month = c.Int(nullable: false),
                        Currency = c.String(),
                        Adjustment = c.String(),
                        Note = c.String(),
                        IsActive = c.Boolean(nullable: false),
                        CreatedDateTime = c.DateTime(nullable: false),
                        ModifiedDateTime = c.DateTime(nullable: false),
                        UploadDateTime = c.DateTime(nullable: false),
                        EffectiveDateTime = c.DateTime(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        Version = c.Int(),
                    })
                .PrimaryKey(t => t.Id);
            
		}
		
		/// <summary>
		/// Drops in reverse of creation order; since none of the three tables references another,
		/// any order would succeed.
		/// </summary>
		private void DownCspBillingTables()
		{
			DropTable("dbo.CspBillingAdjustment");
			DropTable("dbo.BillingSetting");
			DropTable("dbo.BillingLineItemExternal");
		}
    }
}
