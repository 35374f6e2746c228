/*
 * Creates the EmailDispatchQueue table, where each row holds one email's addresses, subject, body
 * variants, optional binary content and its create, update and send times, keyed by an
 * auto-incrementing long Id; rolling back drops the table.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddEmailDisptachQueueTable : DbMigration
    {
        public override void Up()
        {
            // Only Id, Importance and CreateDate are non-nullable, and the database generates Id.
            // Address columns are capped at 254 characters and Subject at 1000, while strings
            // given no maxLength are unbounded.
            CreateTable(
                "dbo.EmailDispatchQueue",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        FromEmail = c.String(maxLength: 254),
                        ToEmail = c.String(maxLength: 254),
                        CC = c.String(),
                        BCC = c.String(),
                        Sender = c.String(),
                        Replyto = c.String(),
                        Subject = c.String(maxLength: 1000),
                        Body = c.String(),
                        BodyHtmlText = c.String(),
                        ContentType = c.String(),
                        ContentBlob = c.Binary(),
                        TimeStampTicks = c.String(),
                        Importance = c.Int(nullable: false),
                        RecordType = c.String(maxLength: 50),
                        CreateDate = c.DateTime(nullable: false),
                        UpdateDate = c.DateTime(),
                        SendDate = c.DateTime(),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            // Dropping the table deletes every queued email still in it.
            DropTable("dbo.EmailDispatchQueue");
        }
    }
}
