/*
 * Lets ResourceStatusChanges.EndTime hold null, and makes it required again when rolled back.
 */
using System;
using System.Data.Entity.Migrations;

namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    public partial class VMStatusChangeEndDateNullableField : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.ResourceStatusChanges", "EndTime", c => c.DateTime());
        }
        
        public override void Down()
        {
            // Fails while any row still has a null EndTime.
            AlterColumn("dbo.ResourceStatusChanges", "EndTime", c => c.DateTime(nullable: false));
        }
    }
}
