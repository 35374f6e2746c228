/*
 * Adds two optional text columns to dbo.Operations, a label of up to 512 characters and a
 * description of up to 2048, and Down drops them in reverse order.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class OperationDataLabels : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Operations", "OperationLabel", c => c.String(maxLength: 512));
            AddColumn("dbo.Operations", "OperationDesc", c => c.String(maxLength: 2048));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Operations", "OperationDesc");
            DropColumn("dbo.Operations", "OperationLabel");
        }
    }
}
