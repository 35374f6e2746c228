/*
 * Widens the operation name and label columns to 2048 characters. Down narrows them back to their
 * smaller sizes.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class OperationNameExpand : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Operations", "OperationName", c => c.String(maxLength: 2048));
            AlterColumn("dbo.Operations", "OperationLabel", c => c.String(maxLength: 2048));
        }
        
        public override void Down()
        {
            // SQL Server refuses this narrowing while any stored label is longer than 512
            // characters or any name is longer than 128.
            AlterColumn("dbo.Operations", "OperationLabel", c => c.String(maxLength: 512));
            AlterColumn("dbo.Operations", "OperationName", c => c.String(maxLength: 128));
        }
    }
}
