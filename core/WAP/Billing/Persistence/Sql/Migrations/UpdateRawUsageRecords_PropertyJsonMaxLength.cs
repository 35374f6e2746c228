/*
 * Lifts the 4000-character limit on dbo.RawUsageRecords.PropertiesJson on upgrade and restores it
 * on downgrade.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class UpdateRawUsageRecords_PropertyJsonMaxLength : DbMigration
    {
        public override void Up()
        {
            // With no maxLength, the string column maps to nvarchar(max) on SQL Server.
            AlterColumn("dbo.RawUsageRecords", "PropertiesJson", c => c.String());
        }
        
        public override void Down()
        {
            // This fails if any stored value is longer than 4000 characters.
            AlterColumn("dbo.RawUsageRecords", "PropertiesJson", c => c.String(maxLength: 4000));
        }
    }
}
